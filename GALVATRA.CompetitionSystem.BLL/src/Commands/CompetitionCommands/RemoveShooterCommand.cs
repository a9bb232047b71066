/*
 * Removes a user from a competition for the "RemoveShooter" queue command, then publishes a
 * "ShooterRemoved" message carrying the user's converted data. The removal runs first and the user
 * is loaded afterwards, so the message reflects the state after removal. Publishing runs on a
 * background task, and the boolean success reply is returned without waiting for it.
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
    public class RemoveShooterCommand : BaseCommand
    {
        public RemoveShooterCommand() : base(new QueueCommand("RemoveShooter"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("CompetitionId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionId"));
            }

            if (!Parameters.ContainsKey("UserId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));
            }

            var competitionid = (long)Parameters["CompetitionId"];
            var userId = (long)Parameters["UserId"];

            // The user id comes first here and the competition id second, which is the reverse of
            // the order they are read above.
            ShooterService.RemoveShooterFromCompetition(userId, competitionid);

            var u = UserService.GetById(userId);

            var msg = MessageHelper.Create("ShooterRemoved");
            var data = Convert(u);

            msg.MessageObject = new QueueMessageObject
            {
                Json = data.ToJson(),
                Type = data.GetType().FullName
            };

            Task.Factory.StartNew(() =>
            {
                // The routing key embeds the competition id, so competition 7 gives
                // "competition.7.shooterchange" on "galvatra_competitionsystem_shooter".
                SendMessageAsync("galvatra_competitionsystem_shooter", "competition.{0}.shooterchange".Invariant(competitionid), msg);
            });

            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
