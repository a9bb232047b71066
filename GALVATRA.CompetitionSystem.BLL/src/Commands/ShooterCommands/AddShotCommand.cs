/*
 * Records a new shot for a shooter in a competition and publishes the results for the "AddShot"
 * queue command. ShooterService.AddShot stores the shot and returns the shooter's shots together
 * with a second value used in the shots routing key. For a match shot, the competition ranking is
 * recalculated, and if any shooters come back a "PlacementChanged" message is published. A
 * "NewShot" message then carries the converted shots, with the highest-numbered one holding its
 * trace points. Both sends run on background tasks, so the boolean reply does not wait for them.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALVATRA.CompetitionSystem.BLL.Commands.ShooterCommands
{
    public class AddShotCommand : BaseCommand
    {
        public AddShotCommand() : base(new QueueCommand("AddShot"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("UserId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));
            }

            if (!Parameters.ContainsKey("CompetitionId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionId"));
            }

            if (!Parameters.ContainsKey("Shot"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("Shot"));
            }

            var userId = (long)Parameters["UserId"];
            var competitionId = (long)Parameters["CompetitionId"];
            var shot = (ShotModel)Parameters["Shot"];

            var shots = ShooterService.AddShot(userId, competitionId, shot);

            // Ranking is recalculated only for shots flagged IsMatch, and any other shot skips the
            // placement message entirely.
            if (shot.IsMatch)
            {
                var competitionShooters = CompetitionService.CalculateRank(competitionId);

                if (competitionShooters.Any())
                {
                    var msgChanged = MessageHelper.Create("PlacementChanged");
                    // Shooters are converted with ConvertWithoutShots, so the placement message
                    // carries no shot lists.
                    var data = competitionShooters.Select(ConvertWithoutShots).ToList();

                    msgChanged.MessageObject = new QueueMessageObject
                    {
                        Json = data.ToJson(),
                        Type = data.GetType().FullName
                    };

                    // The lambda captures msgChanged and competitionId, and the send may still be
                    // running when this method returns.
                    Task.Factory.StartNew(() =>
                    {
                        SendMessageAsync("galvatra_competitionsystem_shooter", "competition.{0}.placementchange".Invariant(competitionId), msgChanged);
                    });
                }
            }

            var msg = MessageHelper.Create("NewShot");

            var x = shots.Item1.Select(Convert).ToList();

            // Only the highest-numbered shot gets its trace points attached, which keeps the
            // message small; every other shot goes out without ElridexData.
            var lastNewShot = x.OrderByDescending(n => n.Number).FirstOrDefault();

            if (lastNewShot != null)
            {
                var elridexData = ShooterService.GetElridexData(lastNewShot.Id);

                if (elridexData != null && elridexData.Data != null)
                {
                    var dataItems = JsonConvert.DeserializeObject<List<ElementTraceLightModel>>(elridexData.Data);
                    lastNewShot.ElridexData = new ElridexDataModel
                    {
                        Points = dataItems
                    };
                }
            }

            msg.MessageObject = new QueueMessageObject
            {
                Json = x.ToJson(),
                Type = x.GetType().FullName
            };

            Task.Factory.StartNew(() =>
            {
                // shots.Item2 fills the shooter segment of the key, so competition 7 with Item2 12
                // gives "competition.7.shooter.12.shots".
                SendMessageAsync("galvatra_competitionsystem_shooter", "competition.{0}.shooter.{1}.shots".Invariant(competitionId, shots.Item2), msg);
            });

            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
