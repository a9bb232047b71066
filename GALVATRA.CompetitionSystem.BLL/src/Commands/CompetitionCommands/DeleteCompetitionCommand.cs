/*
 * Handles the "DeleteCompetition" queue command. It checks that CompetitionId and UserId are both
 * present in Parameters, passes them to CompetitionService.Delete, and replies with a boolean
 * success message.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Commands.CompetitionCommands
{
    public class DeleteCompetitionCommand : BaseCommand
    {
        public DeleteCompetitionCommand() : base(new QueueCommand("DeleteCompetition"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("CompetitionId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionId"));
            }

            if (!Parameters.ContainsKey("UserId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));
            }
            
            // Both values are unboxed directly to long, so a key that holds a boxed int, or null,
            // throws instead of being converted.
            var competitionId = (long)Parameters["CompetitionId"];
            var userId = (long)Parameters["UserId"];

            CompetitionService.Delete(competitionId, userId);

            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
