using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Autofac;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Enum;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Commands.UserCommands;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using netDumbster.smtp;
using Newtonsoft.Json;
using Xunit;

namespace GALVATRA.CompetitionSystem.BLL.Tests
{
    /// <summary>
    /// Fills the container as the desktop program does for RpcClient and, when no host answers on
    /// the queues (README: services.sh and the host's start command), starts the host from its
    /// build output for the tests and stops it after them.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        private readonly Process host;

        public HostFixture()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<LoggerProvider>().SingleInstance();
            DependencyInjection.Container = builder.Build();

            if (Answers(3000))
            {
                return;
            }

            var root = Path.GetDirectoryName(new Uri(typeof(HostFixture).Assembly.CodeBase).LocalPath);
            var info = new ProcessStartInfo("mono", "GALVATRA.CompetitionSystem.Host.exe")
            {
                WorkingDirectory = Path.GetFullPath(Path.Combine(root, "..", "..", "..", "..", "GALVATRA.CompetitionSystem.BLL", "Host", "bin", "Debug")),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            host = Process.Start(info);
            host.BeginOutputReadLine();
            var until = DateTime.Now.AddSeconds(90);
            while (!Answers(5000))
            {
                Assert.True(DateTime.Now < until && !host.HasExited, "The competition system host does not answer.");
            }
        }

        private static bool Answers(int timeout)
        {
            var answer = new RpcClient(UserMessageDistributorWorker.QUEUENAME).Call(MessageHelper.Create("GetInterfaceVersion"), timeout);
            return answer.MessageType == MessageTypes.Success;
        }

        public void Dispose()
        {
            if (host != null && !host.HasExited)
            {
                host.Kill();
            }
        }
    }

    /// <summary>
    /// Each command goes through the queue as a client sends it (RpcClient) to the host, which
    /// answers from PostgreSQL.
    /// </summary>
    public class CompetitionSystemTests : IClassFixture<HostFixture>
    {
        private const string Exchange = "galvatra_competitionsystem_shooter";
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        private static QueueMessage Call(string queue, string command, params (string Name, object Value)[] parameters)
        {
            var message = MessageHelper.Create(command);
            foreach (var parameter in parameters)
            {
                message.AddParameter(parameter.Name, parameter.Value);
            }
            return new RpcClient(queue).Call(message, 30000);
        }

        private static T Result<T>(QueueMessage answer)
        {
            Assert.True(answer.MessageType == MessageTypes.Success, answer.Exception?.Message);
            return (T)answer.GetResultObject();
        }

        private static UserModel CreateUser()
        {
            var name = Guid.NewGuid().ToString("N").Substring(0, 12);
            var user = new UserModel { Email = name + "@example.org", Nickname = name, Password = "secret", NationIso = "AUT" };
            return Result<UserModel>(Call(UserMessageDistributorWorker.QUEUENAME, "CreateUser", ("User", user)));
        }

        private static UserModel GetUser(UserModel user)
        {
            return Result<UserModel>(Call(UserMessageDistributorWorker.QUEUENAME, "GetUserByEmail", ("Email", user.Email.GetMD5Hash())));
        }

        private static CompetitionModel CreateCompetition(UserModel owner, int countOfShots)
        {
            var competition = new CompetitionModel
            {
                Name = "Cup " + owner.Nickname,
                OwnerId = owner.Id,
                NationId = owner.NationId,
                CountOfShots = countOfShots,
                MaxCountOfShooters = 10,
                StatusId = (byte)CompetitionStatusType.Running,
                CompetitionType = (int)BE.Enum.CompetitionType.Public,
                StartDate = DateTimeOffset.UtcNow.AddHours(-1),
                EndDate = DateTimeOffset.UtcNow.AddDays(1)
            };
            return Result<CompetitionModel>(Call(CompetitionMessageDistributorWorker.QUEUENAME, "CreateCompetition", ("Competition", competition)));
        }

        private static CompetitionShooterModel Join(CompetitionModel competition, UserModel user, bool withCredit)
        {
            return Result<CompetitionShooterModel>(Call(CompetitionMessageDistributorWorker.QUEUENAME, "AddShooter",
                ("CompetitionId", competition.Id), ("UserId", user.Id), ("HasJointWithCredit", withCredit), ("HasJointWithSubscription", false)));
        }

        [Fact]
        public void CreatedUserLogsIn()
        {
            var user = CreateUser();

            Assert.True(user.Id > 0);
            Assert.Equal("AUT", user.NationIso);
            Assert.False(GetUser(user).IsOnline);
            // without a login, the logged-in user's code is no mailed code
            var loggedInCode = ("Code", (object)SetNewPasswordCommand.UserChangedPasswordCode);
            Assert.Equal("The code you entered is incorrect.", Call(UserMessageDistributorWorker.QUEUENAME, "SetNewPassword", ("Email", user.Email.GetMD5Hash()), loggedInCode, ("Password", "new secret")).Exception.Message);
            Assert.True(Result<bool>(Call(UserMessageDistributorWorker.QUEUENAME, "Login", ("UserId", user.Id))));
            Assert.True(GetUser(user).IsOnline);
            Assert.True(Result<bool>(Call(UserMessageDistributorWorker.QUEUENAME, "SetNewPassword", ("Email", user.Email.GetMD5Hash()), loggedInCode, ("Password", "new secret"))));
        }

        [Fact]
        public void JoiningWithCreditTakesItAndLeavingGivesItBack()
        {
            var user = CreateUser();
            var code = "CODE" + user.Nickname;
            using (var context = new CompetitionSystemContext())
            {
                context.PromotionCodes.Add(new PromotionCode { Code = code, Credits = 2, CountOfUsage = 1, Created = DateTime.UtcNow });
                context.SaveChanges();
            }
            Assert.True(Result<bool>(Call(UserMessageDistributorWorker.QUEUENAME, "AddPromotionCode", ("UserId", user.Id), ("Code", code))));
            Assert.Equal(2, GetUser(user).CountOfCredits);

            var competition = CreateCompetition(user, 10);
            var filter = JsonConvert.SerializeObject(new CompetitionSearchFilter { Name = competition.Name });
            var available = Result<GetCompetitionsResultModel>(Call(CompetitionMessageDistributorWorker.QUEUENAME, "GetAvailableCompetitions",
                ("UserId", user.Id), ("PageSize", 10), ("PageIndex", 0), ("Filter", filter)));
            Assert.Equal(1, available.Total);
            Assert.Equal(competition.Id, available.Competitions.Single().Id);
            Assert.Equal("Running", available.Competitions.Single().Status);

            Assert.True(Result<bool>(Call(UserMessageDistributorWorker.QUEUENAME, "ReduceCredit", ("UserId", user.Id))));
            var shooter = Join(competition, user, true);
            Assert.Equal(user.Id, shooter.UserId);
            Assert.Equal(1, GetUser(user).CountOfCredits);
            Assert.Single(Result<List<CompetitionShooterModel>>(Call(CompetitionMessageDistributorWorker.QUEUENAME, "GetShootersOfCompetition", ("CompetitionId", competition.Id))));

            Assert.True(Result<bool>(Call(CompetitionMessageDistributorWorker.QUEUENAME, "RemoveShooter", ("CompetitionId", competition.Id), ("UserId", user.Id))));
            Assert.Equal(2, GetUser(user).CountOfCredits);

            // a credit taken for a join that did not happen is given back
            Assert.True(Result<bool>(Call(UserMessageDistributorWorker.QUEUENAME, "ReduceCredit", ("UserId", user.Id))));
            Assert.True(Result<bool>(Call(UserMessageDistributorWorker.QUEUENAME, "GetBackCredit", ("UserId", user.Id), ("CompetitionId", competition.Id))));
            Assert.Equal(2, GetUser(user).CountOfCredits);
            Assert.Empty(Result<List<CompetitionShooterModel>>(Call(CompetitionMessageDistributorWorker.QUEUENAME, "GetShootersOfCompetition", ("CompetitionId", competition.Id))));
        }

        [Fact]
        public void ShotsMakeSeriesAndPlacementsAndAreAnnounced()
        {
            var first = CreateUser();
            var second = CreateUser();
            var competition = CreateCompetition(first, 20);
            var shooterA = Join(competition, first, false);

            var messages = new BlockingCollection<(string Topic, QueueMessage Message)>();
            var subscriber = new QueueSubscriber(Exchange, "competition.{0}.#".Invariant(competition.Id));
            subscriber.OnNewMessage += (sender, e) => messages.Add((e.RoutingKey, e.GetMessage()));
            try
            {
                // joining again changes nothing but announces the shooter: the subscription is bound once one arrives
                var until = DateTime.Now.Add(Wait);
                while (!messages.TryTake(out var added, 500) || added.Message.Command.Name != "ShooterAdded")
                {
                    Assert.True(DateTime.Now < until, "No ShooterAdded notification.");
                    Join(competition, first, false);
                }
                var shooterB = Join(competition, second, false);

                for (int i = 0; i < 11; i++)
                {
                    var shot = new ShotModel { IsMatch = true, Result = 9.0, PositionX = 1, PositionY = -1, Timestamp = DateTimeOffset.UtcNow.AddSeconds(i) };
                    Assert.True(Result<bool>(Call(ShooterMessageDistributorWorker.QUEUENAME, "AddShot", ("UserId", first.Id), ("CompetitionId", competition.Id), ("Shot", shot))));
                }
                var points = Enumerable.Range(0, 3).Select(n => new ElementTraceLightModel { X = n, Y = -n, Time = DateTime.UtcNow, Result = -1 }).ToList();
                var best = new ShotModel { IsMatch = true, Result = 10.5, Timestamp = DateTimeOffset.UtcNow, ElridexData = new ElridexDataModel { Points = points } };
                Assert.True(Result<bool>(Call(ShooterMessageDistributorWorker.QUEUENAME, "AddShot", ("UserId", second.Id), ("CompetitionId", competition.Id), ("Shot", best))));

                var shots = Result<List<ShotModel>>(Call(ShooterMessageDistributorWorker.QUEUENAME, "GetShotsOfShooter", ("CompetitionShooterId", shooterA.CompetitionShooterId)));
                Assert.Equal(Enumerable.Range(1, 11), shots.Select(n => n.Number).OrderBy(n => n));
                Assert.Equal(10, shots.Count(n => n.Serie == 1));
                Assert.Equal(11, shots.Single(n => n.Serie == 2).Number);

                Assert.Equal(2, Result<CompetitionShooterModel>(Call(ShooterMessageDistributorWorker.QUEUENAME, "GetShooterById", ("CompetitionShooterId", shooterA.CompetitionShooterId))).Placement);
                Assert.Equal(1, Result<CompetitionShooterModel>(Call(ShooterMessageDistributorWorker.QUEUENAME, "GetShooterById", ("CompetitionShooterId", shooterB.CompetitionShooterId))).Placement);
                var bestShot = Result<List<ShotModel>>(Call(ShooterMessageDistributorWorker.QUEUENAME, "GetShotsOfShooter", ("CompetitionShooterId", shooterB.CompetitionShooterId))).Single();
                Assert.Equal(3, bestShot.ElridexData.Points.Count);
                Assert.Equal(3, Result<ElridexDataModel>(Call(ElridexDataMessageDistributorWorker.QUEUENAME, "GetElridexDataOfShot", ("ShotId", bestShot.Id))).Points.Count);

                // the last placement change puts the second shooter before the first
                var received = new List<(string Topic, QueueMessage Message)>();
                until = DateTime.Now.Add(Wait);
                while (!received.Any(n => n.Message.Command.Name == "PlacementChanged" && ((List<CompetitionShooterModel>)n.Message.GetResultObject()).Count == 2)
                    || received.Count(n => n.Message.Command.Name == "NewShot") < 12)
                {
                    Assert.True(DateTime.Now < until, "Missing notifications.");
                    if (messages.TryTake(out var item, 500))
                    {
                        received.Add(item);
                    }
                }
                var placements = (List<CompetitionShooterModel>)received.Last(n => n.Message.Command.Name == "PlacementChanged").Message.GetResultObject();
                Assert.Equal("competition.{0}.placementchange".Invariant(competition.Id), received.First(n => n.Message.Command.Name == "PlacementChanged").Topic);
                Assert.Equal(1, placements.Single(n => n.UserId == second.Id).Placement);
                Assert.Equal(2, placements.Single(n => n.UserId == first.Id).Placement);
                var newShot = received.Last(n => n.Topic == "competition.{0}.shooter.{1}.shots".Invariant(competition.Id, shooterB.CompetitionShooterId));
                Assert.Equal(10.5, ((List<ShotModel>)newShot.Message.GetResultObject()).Single().Result);
            }
            finally
            {
                subscriber.Stop();
            }
        }

        [Fact]
        public void TiedShootersTakeTwoPlacesAndTheNextOneTheThird()
        {
            var users = new[] { CreateUser(), CreateUser(), CreateUser() };
            var competition = CreateCompetition(users[0], 10);
            var shooters = users.Select(n => Join(competition, n, false)).ToList();
            var results = new[] { 9.0, 9.0, 8.0 };
            for (int i = 0; i < users.Length; i++)
            {
                var shot = new ShotModel { IsMatch = true, Result = results[i], Timestamp = DateTimeOffset.UtcNow };
                Assert.True(Result<bool>(Call(ShooterMessageDistributorWorker.QUEUENAME, "AddShot", ("UserId", users[i].Id), ("CompetitionId", competition.Id), ("Shot", shot))));
            }

            var placements = shooters.Select(n => Result<CompetitionShooterModel>(Call(ShooterMessageDistributorWorker.QUEUENAME, "GetShooterById", ("CompetitionShooterId", n.CompetitionShooterId))).Placement).ToList();
            Assert.Equal(new[] { 1, 2 }, placements.Take(2).OrderBy(n => n));
            Assert.Equal(3, placements[2]);
        }

        [Fact]
        public void UploadedShotFileReplacesTheShots()
        {
            var user = CreateUser();
            var competition = CreateCompetition(user, 10);
            var shooter = Join(competition, user, false);
            Assert.True(Result<bool>(Call(ShooterMessageDistributorWorker.QUEUENAME, "AddShot", ("UserId", user.Id), ("CompetitionId", competition.Id), ("Shot", new ShotModel { Result = 5, Timestamp = DateTimeOffset.UtcNow }))));

            // the program's shot file, with a sighter traced up to the shot and two match shots
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var logger = new LoggerProvider();
                var config = new ConfigurationProvider(Path.Combine(dir, "ShotAnalyzer.cfg"));
                var target = new TargetProvider { ActualTargetType = Target.Luftgewehr10m, ActualKaliber = Kaliber.Nr45 };
                var saver = new SaveShotProvider(logger, config, target, new DiaryProvider(logger, config), null, new CalcProvider(logger, config, target));
                var t0 = DateTime.Now;
                var shots = new Dictionary<int, List<ElementTrace>>
                {
                    { 1, new List<ElementTrace> { new ElementTrace(t0, 3, 4, Color.Blue, true, -1), new ElementTrace(t0.AddMilliseconds(40), 2, 2, Color.Blue, true, -1), new ElementTrace(t0.AddMilliseconds(80), 1, 1, Color.Blue, true, 9.8) { IsShot = true } } },
                    { 2, new List<ElementTrace> { new ElementTrace(t0.AddSeconds(30), 0.5, 0, Color.Blue, true, 10.2) { IsShot = true, IsMatch = true } } },
                    { 3, new List<ElementTrace> { new ElementTrace(t0.AddSeconds(60), -1, 1.5, Color.Blue, true, 9.1) { IsShot = true, IsMatch = true } } }
                };
                saver.TargetTyp = Target.Luftgewehr10m;
                string file = Path.Combine(dir, user.Nickname + ".dps");
                saver.Save(file, shots, new Shooter { Vorname = user.Nickname }, false, new List<SerieDiaryData>(), new AnalyseData(), config.ActualConfig.Diary);

                Assert.True(Result<bool>(Call(ShooterMessageDistributorWorker.QUEUENAME, "AddFile", ("UserId", user.Id), ("CompetitionId", competition.Id),
                    ("FileName", Path.GetFileName(file)), ("FileContent", Convert.ToBase64String(File.ReadAllBytes(file))), ("FileHashValue", file.GetMD5HashFromFile()))));

                var back = Result<List<ShotModel>>(Call(ShooterMessageDistributorWorker.QUEUENAME, "GetShotsOfShooter", ("CompetitionShooterId", shooter.CompetitionShooterId))).OrderBy(n => n.Number).ToList();
                Assert.Equal(new[] { 9.8, 10.2, 9.1 }, back.Select(n => n.Result));
                Assert.Equal(new[] { false, true, true }, back.Select(n => n.IsMatch));
                Assert.Equal(new[] { 1.0, 0.5, -1.0 }, back.Select(n => n.PositionX));
                Assert.Equal(3, Result<ElridexDataModel>(Call(ElridexDataMessageDistributorWorker.QUEUENAME, "GetElridexDataOfShot", ("ShotId", back[0].Id))).Points.Count);

                // the same file again is refused
                var again = Call(ShooterMessageDistributorWorker.QUEUENAME, "AddFile", ("UserId", user.Id), ("CompetitionId", competition.Id),
                    ("FileName", Path.GetFileName(file)), ("FileContent", Convert.ToBase64String(File.ReadAllBytes(file))), ("FileHashValue", file.GetMD5HashFromFile()));
                Assert.Equal("The file was uploaded. Please use another file.", again.Exception.Message);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PasswordResetSendsTheCodeByMail()
        {
            using (var smtp = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(2525).Build())
            {
                var user = CreateUser();
                Assert.True(Result<bool>(Call(UserMessageDistributorWorker.QUEUENAME, "ResetPassword", ("Email", user.Email.GetMD5Hash()))));

                // the host sends open e-mail tasks every JobIntervalSeconds
                SmtpMessage mail = null;
                var until = DateTime.Now.AddSeconds(40);
                while ((mail = smtp.ReceivedEmail.FirstOrDefault(n => n.ToAddresses.Any(m => m.Address == user.Email))) == null)
                {
                    Assert.True(DateTime.Now < until, "No mail arrived.");
                    Thread.Sleep(200);
                }
                Assert.Equal("Ihr Code zum Zurücksetzen des Passworts", mail.Subject);
                var code = Regex.Match(string.Join("", mail.MessageParts.Select(n => n.BodyData)), "<b>([A-Z0-9]{8})</b>").Groups[1].Value;

                // the code in the mail is the one the user was given
                Assert.True(Result<bool>(Call(UserMessageDistributorWorker.QUEUENAME, "SetNewPassword", ("Email", user.Email.GetMD5Hash()), ("Code", code), ("Password", "new secret"))));
                Assert.Equal("new secret", GetUser(user).Password);
            }
        }

        [Fact]
        public void UnknownCommandAndDuplicateEmailAreAnsweredWithErrors()
        {
            var unknown = Call(UserMessageDistributorWorker.QUEUENAME, "NoSuchCommand");
            Assert.Equal(MessageTypes.Error, unknown.MessageType);
            Assert.Equal("Unsupported command 'NoSuchCommand'.", unknown.Exception.Message);

            var user = CreateUser();
            var again = new UserModel { Email = user.Email, Nickname = user.Nickname + "2", Password = "secret", NationIso = "DEU" };
            var duplicate = Call(UserMessageDistributorWorker.QUEUENAME, "CreateUser", ("User", again));
            Assert.Equal(MessageTypes.Error, duplicate.MessageType);
            Assert.Equal("A user with the same email address exists.", duplicate.Exception.Message);
        }
    }
}
