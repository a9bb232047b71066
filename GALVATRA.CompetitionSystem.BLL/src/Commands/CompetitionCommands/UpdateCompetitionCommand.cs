/*
 * Applies the "UpdateCompetition" queue command. It takes a CompetitionModel and the acting user's
 * id from Parameters, passes both to CompetitionService.Update, and replies with a boolean success
 * message.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Commands.CompetitionCommands
{
    public class UpdateCompetitionCommand : BaseCommand
    {
        public UpdateCompetitionCommand() : base(new QueueCommand("UpdateCompetition"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("Competition"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("Competition"));
            }
            if (!Parameters.ContainsKey("UserId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));
            }

            // The value under Competition must already be a CompetitionModel instance, or the cast
            // throws, and this same object is what Update receives.
            var oldCompetition = (CompetitionModel)Parameters["Competition"];
            var userId = (long)Parameters["UserId"];

            CompetitionService.Update(oldCompetition, userId);

            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
