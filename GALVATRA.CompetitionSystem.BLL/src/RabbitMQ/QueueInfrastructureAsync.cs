/*
 * Sets up RabbitMQ like QueueInfrastructure, but its factory sets DispatchConsumersAsync, which
 * the AsyncEventingBasicConsumer in BaseWorker and QueueSubscriber needs. It reads only the host
 * from this assembly's .config file and has no environment prefix. In the background it probes the
 * server by opening and closing one connection, retrying every 100 ms.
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
    public class QueueInfrastructureAsync : IDisposable
    {
        private static CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private static ConnectionFactory factory = null;
        private static IConnection connection = null;

        private static QueueInfrastructureAsync mInstance;

        public IConnection Connection => connection;

        public QueueInfrastructureAsync()
        {
            mInstance = this;

            var applicationFile = Assembly.GetExecutingAssembly().Location;
            var configFile = $"{applicationFile}.config";
            var map = new ExeConfigurationFileMap() { ExeConfigFilename = configFile };
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            var setting = configuration.AppSettings.Settings["QueueManagerAddress"];
            // Connections from this factory are the ones used with AsyncEventingBasicConsumer.
            // RpcClient pairs QueueInfrastructure connections with the synchronous
            // EventingBasicConsumer.
            factory = new ConnectionFactory { HostName = setting.Value, UserName = "<queue-user>", Password = "<queue-password>", DispatchConsumersAsync = true };
            Task.Factory.StartNew(() =>
            {
                Init();
            });
        }

        /// <summary>
        /// The caller owns the returned connection; null means the connect attempt failed.
        /// </summary>
        public IConnection GetNewConnection()
        {
            try
            {
                return factory.CreateConnection();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Created on first use, so the first worker or subscriber that asks triggers the config
        /// read and the background probe.
        /// </summary>
        public static QueueInfrastructureAsync Instance => mInstance ?? (mInstance = new QueueInfrastructureAsync());

        private void Init()
        {
            // The attempt runs before the cancellation check, so even after Dispose one more
            // attempt is made.
            while (!InitInfrastructure() && !cancellationTokenSource.IsCancellationRequested)
            {
                Thread.Sleep(100);
            }
        }

        private bool InitInfrastructure()
        {
            try
            {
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

        public void Dispose()
        {
            cancellationTokenSource.Cancel();

            // Closes only the probe connection; connections from GetNewConnection stay with their
            // callers.
            connection?.Close();
        }
    }
}
