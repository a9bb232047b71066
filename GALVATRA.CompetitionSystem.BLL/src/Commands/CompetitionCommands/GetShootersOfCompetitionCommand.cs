/*
 * Returns all shooters of one competition, each with their shots, as JSON for the
 * "GetShootersOfCompetition" queue command. After the shooters are converted, the highest-numbered
 * shot of each shooter that has shots gets its stored trace points loaded through ShooterService
 * and attached as ElridexData. This adds one trace lookup for each shooter with shots, on top of
 * the shooter query.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GALVATRA.CompetitionSystem.BLL.Commands.CompetitionCommands
{
    public class GetShootersOfCompetitionCommand : BaseCommand
    {
        public GetShootersOfCompetitionCommand() : base(new QueueCommand("GetShootersOfCompetition"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("CompetitionId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionId"));
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            var competitionId = (long)Parameters["CompetitionId"];
            
            var data = CompetitionService.GetShooters(competitionId).Select(Convert).ToList();

            // Shooters whose Shots list is null or empty are left unchanged.
            foreach(var item in data)
            {
                if (item.Shots != null && item.Shots.Any())
                {
                    // The newest shot is the one with the highest Number. With shots numbered 1, 2
                    // and 3, only shot 3 gets trace data, and on a tie the first in list order
                    // wins because the sort is stable.
                    var shot = item.Shots.OrderByDescending(n => n.Number).FirstOrDefault();

                    if (shot != null)
                    {
                        var elridexData = ShooterService.GetElridexData(shot.Id);

                        if (elridexData != null && elridexData.Data != null)
                        {
                            // Data holds a JSON array of trace points, which is parsed here and
                            // replaces any ElridexData the converted shot already had.
                            var dataItems = JsonConvert.DeserializeObject<List<ElementTraceLightModel>>(elridexData.Data);
                            shot.ElridexData = new ElridexDataModel
                            {
                                Points = dataItems
                            };
                        }
                    }
                }
            }

            var json = data.ToJson();
            sw.Stop();
            var qmo = new QueueMessageObject
            {
                Json = json,
                Type = data.GetType().FullName
            };

            return qmo;
        }
    }
}
