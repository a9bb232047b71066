/*
 * Answers the GetAvailableCompetitions queue command. It checks that four parameters are present,
 * then queries the competition service with the user id, page position and a search filter decoded
 * from JSON. The reply is one page of converted competitions plus a total, serialized and tagged
 * with the result model's full type name.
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
    /// <summary>
    /// Lists competitions available to the user one page at a time, with the total count for
    /// paging.
    /// </summary>
    public class GetAvailableCompetitionsCommand : BaseCommand
    {
        public GetAvailableCompetitionsCommand() : base(new QueueCommand("GetAvailableCompetitions"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            // These checks only test that each key exists, so a present key with a null or wrongly
            // typed value gets past them and fails later, at a cast or during deserialization.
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

            // The filter is deserialized before the other parameters are cast, so malformed filter
            // JSON fails first.
            var filter = JsonConvert.DeserializeObject<CompetitionSearchFilter>((string)Parameters["Filter"]);
            var userId = (long)Parameters["UserId"];
            // PageSize and PageIndex must be boxed ints, so a boxed long of the same value throws
            // InvalidCastException.
            var pageSize = (int)Parameters["PageSize"];
            var pageIndex = (int)Parameters["PageIndex"];

            // pageIndex goes before pageSize in the service signature.
            var result = CompetitionService.GetAvailableCompetitions(userId, pageIndex, pageSize, filter);

            // Total comes from Item1 of the service's tuple, and each item of Item2 is mapped
            // through the base Convert.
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
