/*
 * Handles the queued AddFile command for a shooter. It checks that all five parameters are
 * present, rejects a file whose hash value is already stored, hands the content to
 * ShooterService.AddFile, and then recalculates the competition ranking. When the ranking has
 * entries, it publishes a PlacementChanged message with the shooters converted without their
 * shots. It then publishes a NewShot message with the converted shots to a topic built from the
 * competition id and the second item returned by AddFile. Both publishes are started on background
 * tasks, so the command returns success without waiting for them.
 */
using System;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Commands;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using GALVATRA.CompetitionSystem.BLL.Extension;
using System.Threading.Tasks;
using System.Linq;

namespace GALVATRA.CompetitionSystem.BLL.Commands.ShooterCommands
{
    public class AddFileCommand : BaseCommand
    {
        public AddFileCommand() : base(new QueueCommand("AddFile"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            // Each key is checked before any cast, so a missing one surfaces as an
            // ArgumentNullException naming it rather than as a KeyNotFoundException from the
            // indexer.
            if (!Parameters.ContainsKey("UserId")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));
            if (!Parameters.ContainsKey("CompetitionId")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionId"));
            if (!Parameters.ContainsKey("FileName")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("FileName"));
            if (!Parameters.ContainsKey("FileContent")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("FileContent"));
            if (!Parameters.ContainsKey("FileHashValue")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("FileHashValue"));

            // These are unboxing casts, so the ids must have been stored as long and the rest as
            // string; a boxed int here throws InvalidCastException.
            var userId = (long)Parameters["UserId"];
            var competitionId = (long)Parameters["CompetitionId"];
            var fileName = (string)Parameters["FileName"];
            var fileHash = (string)Parameters["FileHashValue"];
            var fileContent = (string)Parameters["FileContent"];

            // Duplicates are found by hash value alone, so the same content under another file
            // name or from another user is rejected too.
            if (ShooterService.ExistsFile(fileHash))
            {
                LogWarn("The file was uploaded. FileName: '{0}' FileHashValue: '{1}' UserId: '{2}' CompetitionId: '{3}'".Invariant(fileName, fileHash, userId, competitionId));
                throw new Exception("The file was uploaded. Please use another file.");
            }

            var shots = ShooterService.AddFile(userId, competitionId, fileName, fileHash, fileContent);
            // The rank is calculated after AddFile has run, so it is computed after the new shots
            // are stored.
            var rank = CompetitionService.CalculateRank(competitionId);

            if (rank.Any())
            {
                var messageChanged = MessageHelper.Create("PlacementChanged");
                var competitionShooters = rank.Select(ConvertWithoutShots).ToList();
                messageChanged.MessageObject = new QueueMessageObject() { Json = competitionShooters.ToJson(), Type = competitionShooters.GetType().FullName };
                // The send runs on a separate task so the command need not wait on the broker;
                // competition 7 gives the topic competition.7.placementchange.
                Task.Factory.StartNew(() =>
                {
                    SendMessageAsync("galvatra_competitionsystem_shooter", "competition.{0}.placementchange".Invariant(competitionId), messageChanged);
                });
            }

            var message = MessageHelper.Create("NewShot");
            var result = shots.Item1.Select(Convert).ToList();
            message.MessageObject = new QueueMessageObject() { Json = result.ToJson(), Type = result.GetType().FullName };

            Task.Factory.StartNew(() =>
            {
                // The second item from AddFile fills the shooter slot of the topic; competition 7
                // and item 15 give competition.7.shooter.15.shots.
                SendMessageAsync("galvatra_competitionsystem_shooter", "competition.{0}.shooter.{1}.shots".Invariant(competitionId, shots.Item2), message);
            });

            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
