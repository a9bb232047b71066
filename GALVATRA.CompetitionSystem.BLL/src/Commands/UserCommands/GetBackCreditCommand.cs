/*
 * Handles GetBackCredit. Given a UserId and CompetitionId, it returns a credit to the user through
 * UserService.UnuseCredit unless the user's shooter entry in that competition has match shots. A
 * refusal logs a warning and replies with a false payload; a refund replies with true. Both are
 * success replies.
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
    public class GetBackCreditCommand : BaseCommand
    {
        public GetBackCreditCommand() : base(new QueueCommand("GetBackCredit"))
        {

        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("UserId"))
            {
                throw new ArgumentNullException(StringExtension.Invariant("Missing parameter '{0}'", "UserId"));
            }
            if (!Parameters.ContainsKey("CompetitionId"))
            {
                throw new ArgumentNullException(StringExtension.Invariant("Missing parameter '{0}'", "CompetitionId"));
            }
            var userId = (long)Parameters["UserId"];
            var competitionId = (long)Parameters["CompetitionId"];


            // If no shooter entry exists for the pair, the check below is skipped and the credit
            // is still returned.
            var shooter = this.ShooterService.GetByIds(userId, competitionId);

            // && short-circuits, so HasMatchShots is only called with the Id of an existing
            // shooter.
            if (shooter != null && ShooterService.HasMatchShots(shooter.Id)) 
            {
                this.LogWarn("GetBackCredit => Credit back not possible because the shooter has match shots!");
                return CreateSuccessBooleanMessageObject(false);
            }

            this.UserService.UnuseCredit(userId);

            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
