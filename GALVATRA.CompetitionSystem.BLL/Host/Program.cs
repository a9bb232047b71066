using System;
using System.Configuration;
using System.Threading;
using Autofac;
using GALVATRA.CompetitionSystem.BLL;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using GALVATRA.CompetitionSystem.BLL.Services;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using log4net;

namespace GALVATRA.CompetitionSystem.Host
{
    /// <summary>
    /// Console host of the competition service: starts the five queue workers and runs the
    /// background jobs every JobIntervalSeconds until Ctrl+C.
    /// </summary>
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger("Host");

        public static void Main()
        {
            // The <log4net> section of this program's config
            log4net.Config.XmlConfigurator.Configure();

            // The 004 types the commands resolve (RpcClient: LoggerProvider, AddFile: SaveShotProvider
            // and CalcProvider) with those they take, registered as Bootstrap.Configure does
            // (Bootstrap.cs is not in 004's build yet)
            var builder = new ContainerBuilder();
            builder.RegisterType<CalcProvider>().SingleInstance();
            builder.RegisterType<ConfigurationProvider>().SingleInstance();
            builder.RegisterType<DiaryProvider>().SingleInstance();
            builder.RegisterType<LoggerProvider>().SingleInstance();
            builder.RegisterType<SaveShotProvider>().SingleInstance();
            builder.RegisterType<SensorProvider>().SingleInstance();
            builder.RegisterType<ShotSourceProvider>().SingleInstance();
            builder.RegisterType<ShooterProvider>().SingleInstance();
            builder.RegisterType<TargetProvider>().SingleInstance();
            builder.RegisterType<WebCamProvider>().SingleInstance();
            DependencyInjection.Container = builder.Build();

            BaseWorker[] workers =
            {
                new UserMessageDistributorWorker(),
                new CompetitionMessageDistributorWorker(),
                new ShooterMessageDistributorWorker(),
                new ElridexDataMessageDistributorWorker(),
                new IsAliveMessageDistributorWorker()
            };
            foreach (var worker in workers)
            {
                worker.Start();
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            Console.WriteLine("Competition system started. Ctrl+C stops it.");

            var competitionService = new CompetitionService();
            var userService = new UserService();
            var emailService = new EmailService();
            var eloNumberService = new EloNumberService();
            var interval = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["JobIntervalSeconds"]));
            do
            {
                Run(competitionService.SetCompetitionsFromNotStartetToRunning);
                Run(competitionService.SetCompetitionsFromRunningToFinished);
                Run(() => userService.GetAllTimedOutUsers());
                Run(() =>
                {
                    foreach (var task in emailService.GetOpenTasks())
                    {
                        emailService.SendEmail(task);
                    }
                });
                Run(emailService.DeleteOldEmailTasks);
                Run(eloNumberService.CalculateCompetitions);
            }
            while (!stop.WaitOne(interval));

            foreach (var worker in workers)
            {
                worker.Stop();
            }
            DependencyInjection.Container.Dispose();
            Console.WriteLine("Competition system stopped.");
        }

        /// <summary>
        /// A failing job is logged; the next round runs it again.
        /// </summary>
        private static void Run(Action job)
        {
            try
            {
                job();
            }
            catch (Exception ex)
            {
                log.Error(job.Method.Name, ex);
            }
        }
    }
}
