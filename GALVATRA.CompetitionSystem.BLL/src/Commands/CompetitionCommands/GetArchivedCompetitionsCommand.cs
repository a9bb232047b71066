/*
 * Serves the "GetArchivedCompetitions" queue command. It reads the user id, the paging values and
 * a JSON filter from Parameters, asks CompetitionService for one page of archived competitions,
 * and returns them as a JSON GetCompetitionsResultModel. All four parameters are required, and the
 * first one missing raises ArgumentNullException before any service call. The service returns a
 * pair: the total count, and the page's competitions, which are converted one by one.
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
    public class GetArchivedCompetitionsCommand : BaseCommand
    {
        public GetArchivedCompetitionsCommand() : base(new QueueCommand("GetArchivedCompetitions"))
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

            var userId = (long)Parameters["UserId"];
            var pageSize = (int)Parameters["PageSize"];
            var pageIndex = (int)Parameters["PageIndex"];
            // Filter is stored as a JSON string, not as an object, so the cast fails if any other
            // type is stored under that key.
            var filter = JsonConvert.DeserializeObject<CompetitionSearchFilter>((string)Parameters["Filter"]);

            // The service takes the index before the size, which is the reverse of the order they
            // are read above.
            var result = CompetitionService.GetArchivedCompetitions(userId, pageIndex, pageSize, filter);

            var resultmodel = new GetCompetitionsResultModel
            {
                Total = result.Item1,
                Competitions = result.Item2.Select(Convert).ToList()
            };

            var json = resultmodel.ToJson();

            // Type holds the full runtime type name next to the serialized payload.
            var qmo = new QueueMessageObject
            {
                Json = json,
                Type = resultmodel.GetType().FullName
            };

            return qmo;
        }
    }
}
