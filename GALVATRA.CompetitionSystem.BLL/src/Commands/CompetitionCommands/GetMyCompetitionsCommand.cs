/*
 * Handles the "GetMyCompetitions" queue command, the paged query of one user's competitions.
 * UserId, PageSize, PageIndex and Filter must all be present before CompetitionService is called.
 * CompetitionService.GetMyCompetitions returns a total and one page of competitions. These become
 * a GetCompetitionsResultModel, whose JSON and type name form the reply.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace GALVATRA.CompetitionSystem.BLL.Commands.CompetitionCommands
{
    public class GetMyCompetitionsCommand : BaseCommand
    {
        public GetMyCompetitionsCommand() : base(new QueueCommand("GetMyCompetitions"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("UserId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));
            }

            if (!Parameters.ContainsKey("PageSize"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("PageSize"));
            }

            if (!Parameters.ContainsKey("PageIndex"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("PageIndex"));
            }

            if (!Parameters.ContainsKey("Filter"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("Filter"));
            }

            // UserId must be a boxed long and the two paging values must be boxed ints, because
            // unboxing to any other type throws InvalidCastException.
            var userId = (long)Parameters["UserId"];
            var pageSize = (int)Parameters["PageSize"];
            var pageIndex = (int)Parameters["PageIndex"];
            var filter = JsonConvert.DeserializeObject<CompetitionSearchFilter>((string)Parameters["Filter"]);

            var result = CompetitionService.GetMyCompetitions(userId, pageIndex, pageSize, filter);

            // Total comes from the first tuple item and does not depend on how many competitions
            // the page holds, for example Total 42 with a page of 10.
            var resultmodel = new GetCompetitionsResultModel
            {
                Total = result.Item1,
                Competitions = result.Item2.Select(Convert).ToList()
            };

            var json = resultmodel.ToJson();

            var qmo = new QueueMessageObject
            {
                Json = json,
                Type = resultmodel.GetType().FullName
            };

            return qmo;
        }
    }
}
