/*
 * Carries profile image bytes as Content, with the numeric image kind.
 */
namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class ProfileImageModel
    {
        public long Id { get; set; }

        public byte[] Content { get; set; }

        public short ImageType { get; set; }
    }
}
