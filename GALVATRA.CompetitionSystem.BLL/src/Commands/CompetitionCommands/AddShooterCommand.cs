/*
 * Queue command "AddShooter" that enters a user into a competition. It first checks that all four
 * parameters exist. It then adds the shooter through ShooterService, loads the user, and sends a
 * "ShooterAdded" message with the user's view model on a background task. It returns the service
 * result as a JSON view model, without waiting for that message.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;
using System.Threading.Tasks;

namespace GALVATRA.CompetitionSystem.BLL.Commands.CompetitionCommands
{
    public class AddShooterCommand : BaseCommand
    {
        public AddShooterCommand()
        : base(new QueueCommand("AddShooter"))
        {

        }
        internal override QueueMessageObject ExecuteExtend()
        {
            // Every one of the four keys must be present before any casting or service call, so a
            // missing key leaves nothing changed.
            if (!Parameters.ContainsKey("CompetitionId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionId"));
            }
            if (!Parameters.ContainsKey("UserId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));
            }
            if (!Parameters.ContainsKey("HasJointWithCredit"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("HasJointWithCredit"));
            }
            if (!Parameters.ContainsKey("HasJointWithSubscription"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("HasJointWithSubscription"));
            }


            // Each value must be boxed as exactly this type; a boxed int here, for example, throws
            // InvalidCastException.
            long competitionId = (long)Parameters["CompetitionId"];
            long userId = (long)Parameters["UserId"];
            // The key names read "HasJointWith…", and callers must use that spelling.
            bool joinWithCredit = (bool)Parameters["HasJointWithCredit"];
            bool joinWithSubscription = (bool)Parameters["HasJointWithSubscription"];

            // The shooter is added before the user is loaded and the notification is built.
            var result = ShooterService.AddShooterToCompetition(userId, competitionId, joinWithCredit, joinWithSubscription);

            var user = UserService.GetById(userId);
            var message = MessageHelper.Create("ShooterAdded");
            var userModel = Convert(user);
            message.MessageObject = new QueueMessageObject { Json = userModel.ToJson(), Type = userModel.GetType().FullName };

            // Fire-and-forget: the command does not wait for the send, and a failure inside this
            // task does not reach the caller.
            Task.Factory.StartNew(() =>
            {
                // The competition id fills the placeholder, so competition 7 sends on
                // "competition.7.shooterchange".
                SendMessageAsync("galvatra_competitionsystem_shooter", "competition.{0}.shooterchange".Invariant(competitionId), message);
            });

            var resultViewModel = Convert(result);
            return new QueueMessageObject { Json = resultViewModel.ToJson(), Type = resultViewModel.GetType().FullName };
        }
    }
}
