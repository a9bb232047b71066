/*
 * Returns every shot of one competition shooter as JSON for the "GetShotsOfShooter" queue command.
 * The shots are converted first. Only the highest-numbered shot then has its stored trace points
 * loaded and attached, so the reply holds the full trace for the latest shot and plain data for
 * the rest.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALVATRA.CompetitionSystem.BLL.Commands.ShooterCommands
{
    public class GetShotsOfShooterCommand : BaseCommand
    {
        public GetShotsOfShooterCommand() : base(new QueueCommand("GetShotsOfShooter"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("CompetitionShooterId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionShooterId"));
            }

            var shooterId = (long)Parameters["CompetitionShooterId"];
            
            var data = ShooterService.GetShots(shooterId).Select(Convert).ToList();

            // With shots numbered 4, 5 and 6, shot 6 is chosen. For an empty list, FirstOrDefault
            // gives null, which skips the trace lookup and returns the empty list.
            var shot = data.OrderByDescending(n => n.Number).FirstOrDefault();

            if (shot != null)
            {
                var elridexData = ShooterService.GetElridexData(shot.Id);

                // Shots without stored trace data, or with null Data, are sent with ElridexData left
                // as it is.
                if (elridexData != null && elridexData.Data != null)
                {
                    // The points are parsed into ElementTraceLightModel items and attached through
                    // a new ElridexDataModel, on the chosen shot only.
                    var dataItems = JsonConvert.DeserializeObject<List<ElementTraceLightModel>>(elridexData.Data);
                    shot.ElridexData = new ElridexDataModel
                    {
                        Points = dataItems
                    };
                }
            }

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
