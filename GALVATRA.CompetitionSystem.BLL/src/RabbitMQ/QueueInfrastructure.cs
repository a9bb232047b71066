/*
 * Holds process-wide RabbitMQ settings read from this assembly's own .config file: the queue host
 * and an environment prefix. It builds a ConnectionFactory and, in the background, checks the
 * server is reachable by opening and closing one connection, retrying every 100 ms. Callers such
 * as RpcClient and BaseWorker use AdjustQueueName, and RpcClient takes its connections from
 * GetNewConnection. The factory, the probe connection and the instance are static, so each new
 * instance replaces them for everyone.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using RabbitMQ.Client;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public class QueueInfrastructure : IDisposable
    {
        /// <summary>
        /// Static and never replaced; once Dispose has cancelled it, a later instance's background
        /// check makes a single attempt.
        /// </summary>
        private static CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private static ConnectionFactory factory = null;
        private static IConnection connection = null;

        private static QueueInfrastructure mInstance;
        private static string environmentPrefix = string.Empty;

        public IConnection Connection => connection;

        public string EnvironmentPrefix => environmentPrefix;

        public QueueInfrastructure()
        {
            // Assigned before the config is read, so Instance already returns this object while
            // the constructor is still running.
            mInstance = this;

            // The config file sits beside this DLL: for Bll.dll it is Bll.dll.config.
            var applicationFile = Assembly.GetExecutingAssembly().Location;
            var configrationFile = $"{applicationFile}.config";
            var configrationFileMap = new ExeConfigurationFileMap() { ExeConfigFilename = configrationFile };
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(configrationFileMap, ConfigurationUserLevel.None);

            // A missing "Environment" key makes Settings return null and .Value throw, so the key
            // must exist, though its value may be empty.
            environmentPrefix = configuration.AppSettings.Settings["Environment"].Value;

            var setting = configuration.AppSettings.Settings["QueueManagerAddress"];
            factory = new ConnectionFactory { HostName = setting.Value, UserName = "<queue-user>", Password = "<queue-password>" };
            // Only a reachability probe; GetNewConnection does not wait for it to finish.
            Task.Factory.StartNew(() =>
            {
                Init();
            });
        }

        /// <summary>
        /// Created on first access; an explicit new QueueInfrastructure() also becomes the
        /// instance.
        /// </summary>
        public static QueueInfrastructure Instance => mInstance ?? (mInstance = new QueueInfrastructure());

        public IConnection GetNewConnection()
        {
            try
            {
                // Each call opens a separate connection that the caller owns and must close; a
                // failed connect returns null instead of throwing.
                return factory.CreateConnection();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string AdjustQueueName(string queueName)
        {
            if (string.IsNullOrEmpty(environmentPrefix))
            {
                return queueName;
            }

            // With prefix "test", the name ending "_user" comes back with "test_" inserted after
            // the common prefix, ending "_test_user". A name without that common prefix comes back
            // unchanged.
            return queueName.Replace("galvatra_competitionsystem_", "galvatra_competitionsystem_{0}_".Invariant(environmentPrefix));
        }

        private void Init()
        {
            while (!InitInfrastructure() && !cancellationTokenSource.IsCancellationRequested)
            {
                Thread.Sleep(100);
            }
        }

        private bool InitInfrastructure()
        {
            try
            {
                // Stored in the static field that Connection exposes and closed right after, so
                // after a successful check Connection holds a closed connection.
                connection = factory.CreateConnection();

                Console.WriteLine("Successful connected to the queue server.");

                connection.Close();

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Couldn't connect to the queue server. Error: {0}".Invariant(ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Stops the startup retry loop and closes the probe connection; connections handed out by
        /// GetNewConnection are unaffected.
        /// </summary>
        public void Dispose()
        {
            cancellationTokenSource.Cancel();

            connection?.Close();
        }
    }
}
