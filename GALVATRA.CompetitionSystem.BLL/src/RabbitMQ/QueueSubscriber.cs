/*
 * Subscribes to a topic exchange. On a background task it takes a connection from
 * QueueInfrastructureAsync, declares the exchange, and binds a fresh server-named queue with the
 * given routing pattern. OnNewMessage is raised for each delivery. Setup retries every 100 ms
 * until it succeeds or the subscriber is stopped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public class QueueSubscriber : IDisposable
    {
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private IConnection connection;
        private IModel model;
        private AsyncEventingBasicConsumer consumer;

        /// <summary>
        /// Handlers get the raw delivery; MessageHelper.GetMessage can decode its body into a
        /// QueueMessage.
        /// </summary>
        public delegate void NewMessageEvent(object sender, BasicDeliverEventArgs e);
        public event NewMessageEvent OnNewMessage;

        public QueueSubscriber(string exchange, string topic)
        {
            // The constructor returns before subscribing, and messages published before the
            // binding exists are not received.
            Task.Factory.StartNew(() =>
            {
                Init(exchange, topic);
            });
        }

        public void Stop()
        {
            cancellationTokenSource?.Cancel();
            model?.Close();
            connection?.Dispose();
        }

        private void Init(string exchange, string topic)
        {
            while (!cancellationTokenSource.IsCancellationRequested && !InitInfrastructure(exchange, topic))
            {
                Thread.Sleep(100);
            }
        }

        private bool InitInfrastructure(string exchange, string topic)
        {
            try
            {
                connection = QueueInfrastructureAsync.Instance.GetNewConnection();

                // A null from a failed connect makes this line throw, and the catch below turns
                // that into another retry.
                model = connection.CreateModel();

                // In a topic exchange, * matches one word and # zero or more, e.g. "competition.*"
                // matches "competition.started".
                model.ExchangeDeclare(exchange, "topic");

                // With no arguments the queue is server-named, exclusive and auto-delete, so each
                // subscriber gets its own copy of matching messages and the queue goes away with
                // the connection.
                var queueName = model.QueueDeclare().QueueName;

                model.QueueBind(queueName, exchange, topic);

                consumer = new AsyncEventingBasicConsumer(model);
                consumer.Received += Consumer_Received;

                model.BasicConsume(
                    queue: queueName,
                    autoAck: true,
                    consumer: consumer);

                return true;
            }
            catch (Exception)
            {
                connection?.Dispose();
                connection = null;
                Console.WriteLine("Couldn't connect to the queue server.");
                return false;
            }
        }

        private Task Consumer_Received(object sender, BasicDeliverEventArgs e)
        {
            // Handlers run synchronously inside the delivery callback; the completed Task is
            // returned only after all of them finish.
            OnNewMessage?.Invoke(sender, e);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Differs from Stop only in disposing the model rather than closing it; both cancel the
        /// retry loop first.
        /// </summary>
        public void Dispose()
        {
            cancellationTokenSource.Cancel();
            model?.Dispose();
            connection?.Dispose();
        }
    }
}
