/*
 * Queue command "SetCompetitionStatus" that needs a competition id and a status id. It passes both
 * to CompetitionService.SetStatus and answers with a success boolean once that call returns.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Commands.CompetitionCommands
{
    public class SetCompetitionStatusCommand : BaseCommand
    {
        public SetCompetitionStatusCommand()
        : base(new QueueCommand("SetCompetitionStatus"))
        {

        }
        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("CompetitionId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionId"));
            }
            if (!Parameters.ContainsKey("CompetitionStatusId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionStatusId"));
            }

            long competitionId = (long)Parameters["CompetitionId"];
            // The parameter must be a boxed byte; a boxed int throws InvalidCastException.
            byte competitionStatusId = (byte)Parameters["CompetitionStatusId"];

            CompetitionService.SetStatus(competitionId, competitionStatusId);

            // Reached only when SetStatus returns without throwing, so the reply is always true.
            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
