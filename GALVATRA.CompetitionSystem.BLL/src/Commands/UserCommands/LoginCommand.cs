/*
 * Logs a user in through UserService.Login, then publishes a ShooterOffline message carrying true
 * to the live-state topic of every competition entry the user has, and finally logs the login.
 * Each publish runs on its own background task, so success is returned without waiting for the
 * broker.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Commands;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using Newtonsoft.Json;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class LoginCommand : BaseCommand
    {
        public LoginCommand() : base(new QueueCommand("Login"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("UserId")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));

            var userId = (long) Parameters["UserId"];
            // Login runs before the entries are read; the user it returns supplies the nickname,
            // id and email for the closing log line.
            var user = UserService.Login(userId);

            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;

                // ToList loads all entries before the loop starts; a user with no entries
                // publishes nothing.
                var competitionShooters = context.CompetitionShooters.Where(n => n.UserId == userId).ToList();
                foreach (var competitionShooter in competitionShooters)
                {
                    var message = MessageHelper.Create("ShooterOffline");
                    var isOnline = true;
                    message.MessageObject = new QueueMessageObject() {Json = JsonConvert.SerializeObject(isOnline), Type = isOnline.GetType().FullName};

                    // The topic is built per entry before the task starts; competition 3 and entry
                    // 42 give competition.3.shooter.42.shooterlivestate.
                    var topic = "competition.{0}.shooter.{1}.shooterlivestate".Invariant(competitionShooter.CompetitionId, competitionShooter.Id);

                    Task.Factory.StartNew(() =>
                    {
                        SendMessageAsync("galvatra_competitionsystem_shooter", topic, message);
                    });
                }
            }

            LogInfo("User '{0}' logged in. UserId: '{1}' UserEmail: '{2}'".Invariant(user.Nickname, user.Id, user.Email));
            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
