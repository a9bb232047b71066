using ShotAnalyzer.RegService;
using Xunit;

namespace ShotAnalyzer.Tests
{
    /// <summary>
    /// The online step of the registration wizard (reg_wizard1, Btn_autoReg_OnClick): the service
    /// client made as the wizard makes it, from the endpoint in the config.
    /// </summary>
    public class RegServiceTests
    {
        [Fact]
        public void OnlineRegistrationIsRefusedWithoutAnUnlockNumber()
        {
            var service = global::RegService.Program.Start(8735);
            try
            {
                var client = new GALVATRARegServiceClient();
                RegisterOutParam answer = client.RegisterProduct(new RegisterInParam { Serial = "no serial", ActivateSerial = "no activation", FirstName = "Anna", LastName = "Meier", Mail = "anna@example.org", Gender = false });
                Assert.Equal(-43, answer.ErrorCode);
                Assert.Null(answer.UnLockNbr);
            }
            finally
            {
                service.Stop();
            }
        }
    }
}
