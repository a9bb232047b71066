/*
 * Handles AddPromotionCode. It requires UserId and Code, passes them to
 * UserService.AddPromotionCode and replies with a true payload. Any exception, including a missing
 * parameter, reaches the caller as an error reply through BaseCommand.Execute.
 */
using System;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;
using GALVATRA.CompetitionSystem.BLL.Extension;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class AddPromotionCodeCommand : BaseCommand
    {

        public AddPromotionCodeCommand() : base(new QueueCommand("AddPromotionCode"))
        {

        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("UserId"))
            {
                // The text passed here becomes ArgumentNullException's parameter name. Execute
                // returns the exception in an error reply.
                throw new ArgumentNullException(StringExtension.Invariant("Missing parameter '{0}'", "UserId"));
            }
            if(!Parameters.ContainsKey("Code"))
            {
                throw new ArgumentNullException(StringExtension.Invariant("Missing parameter '{0}'", "Code"));
            }
            // An unboxing cast, so the value must be boxed as exactly long; a boxed int throws
            // InvalidCastException.
            var userId = (long)Parameters["UserId"];
            string code = (string)Parameters["Code"];

            this.UserService.AddPromotionCode(userId, code);

            return CreateSuccessBooleanMessageObject(true);
        }

    }
}
