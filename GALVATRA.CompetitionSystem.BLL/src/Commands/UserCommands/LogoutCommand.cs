/*
 * Logs a user out through UserService.Logout, then publishes a ShooterOffline message carrying
 * false to the live-state topic of every competition entry belonging to that user, and logs the
 * logout. The publishes are started on background tasks, so the command returns success without
 * waiting for them.
 */
using System;
using System.Configuration;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System.Linq;
using System.Threading.Tasks;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Commands;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using Newtonsoft.Json;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class LogoutCommand : BaseCommand
    {
        public LogoutCommand() : base(new QueueCommand("Logout"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("UserId")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));

            var userId = (long)Parameters["UserId"];
            // The logout itself happens here, before any message is built; the returned user is
            // used only in the log line at the end.
            var user = UserService.Logout(userId);

            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;

                // The entries are loaded in full, so a user in several competitions gets one
                // message per entry.
                var competitionShooters = context.CompetitionShooters.Where(n => n.UserId == userId).ToList();
                foreach (var competitionShooter in competitionShooters)
                {
                    var message = MessageHelper.Create("ShooterOffline");
                    var isOnline = false;
                    message.MessageObject = new QueueMessageObject() {Json = JsonConvert.SerializeObject(isOnline), Type = isOnline.GetType().FullName};

                    // Each entry yields its own topic string; competition 3 and entry 42 give
                    // competition.3.shooter.42.shooterlivestate.
                    var topic = "competition.{0}.shooter.{1}.shooterlivestate".Invariant(competitionShooter.CompetitionId, competitionShooter.Id);

                    Task.Factory.StartNew(() =>
                    {
                        SendMessageAsync("galvatra_competitionsystem_shooter", topic, message);
                    });
                }
            }

            LogInfo("User '{0}' logged out. UserId: '{1}' UserEmail: '{2}'".Invariant(user.Nickname, user.Id, user.Email));
            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
