/*
 * Answers the "GetCompetitionById" queue command. It reads the required CompetitionId, loads that
 * competition from CompetitionService, converts it to its view model, and returns it as JSON with
 * its full type name.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Commands.CompetitionCommands
{
    public class GetCompetitionByIdCommand : BaseCommand
    {
        public GetCompetitionByIdCommand() : base(new QueueCommand("GetCompetitionById"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("CompetitionId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionId"));
            }

            var competitionId = (long)Parameters["CompetitionId"];
            // Whatever GetById returns is passed straight to Convert, with no check made here.
            var data = Convert(CompetitionService.GetById(competitionId));

            var json = data.ToJson();

            var qmo = new QueueMessageObject
            {
                Json = json,
                Type = data.GetType().FullName
            };

            return qmo;
        }
    }
}
