/*
 * Sends one request to a worker queue and waits for the matching reply. Each Call opens a new
 * connection from QueueInfrastructure and declares a temporary reply queue. It publishes the
 * UTF-16 JSON request with a fresh CorrelationId and ReplyTo, then polls a concurrent queue,
 * filled by the consumer, until a reply arrives or readTimeout passes. Connect failures and
 * timeouts come back as Error messages, not exceptions. The connection, channel, props and
 * consumer fields are rebuilt on each Call.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using Autofac;
using GALVATRA.CompetitionSystem.BLL.BE.Enum;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public class RpcClient
    {
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// The consumer callback fills it on the client's dispatch thread and the polling loop in
        /// Call drains it; the concurrent queue lets both use it without locks.
        /// </summary>
        private readonly ConcurrentQueue<string> respQueue = new ConcurrentQueue<string>();
        private readonly string queueName;

        private IConnection connection;
        private IModel channel;

        private string replyQueueName;
        private IBasicProperties props;
        private EventingBasicConsumer consumer;

        private readonly LoggerProvider logger;

        public RpcClient(string queueName)
        {
            // Uses the same environment adjustment as BaseWorker, so client and worker agree on
            // the queue name.
            this.queueName = QueueInfrastructure.Instance.AdjustQueueName(queueName);

            // Resolved from the Autofac container, which must be built before an RpcClient is
            // constructed.
            logger = DependencyInjection.Container.Resolve<LoggerProvider>();
        }

        private bool Init()
        {
            // Connecting gets 5 seconds in total: attempts repeat every 100 ms, and the first
            // failure after the deadline returns false.
            var timeout = DateTime.Now.AddMilliseconds(5000);

            while (!cancellationTokenSource.IsCancellationRequested && !InitInfrastructure())
            {
                if (timeout.Ticks < DateTime.Now.Ticks)
                {
                    return false;
                }

                Thread.Sleep(100);
            }

            return true;
        }

        private bool InitInfrastructure()
        {
            string correlationId;

            try
            {
                // A null from GetNewConnection makes CreateModel throw, which the catch below
                // handles as a failed attempt.
                connection = QueueInfrastructure.Instance.GetNewConnection();
                channel = connection.CreateModel();
                // A server-named, exclusive, auto-delete reply queue tied to this connection, so
                // closing the connection also removes it.
                replyQueueName = channel.QueueDeclare().QueueName;
                consumer = new EventingBasicConsumer(channel);

                // A new CorrelationId for each setup, and so for each Call; a reply carrying any
                // other id is logged and not queued.
                correlationId = Guid.NewGuid().ToString();

                props = channel.CreateBasicProperties();
                props.CorrelationId = correlationId;
                props.ReplyTo = replyQueueName;

                logger.Log("Create ReplyQueue: '{0}' for MessageId: '{1}'".Invariant(replyQueueName, correlationId));

                // The handler captures this setup's correlationId local, the same value sent in
                // props, so it compares against the id of this request.
                consumer.Received += (model, ea) =>
                {
                    var body = ea.Body.ToArray();
                    var message = Encoding.Unicode.GetString(body);

                    logger.Log("Received a new message.  ReplyQueue: '{0}' MessageId: '{1}' Expected MessageId: '{2}'".Invariant(replyQueueName, ea.BasicProperties.CorrelationId, correlationId));

                    // Only a matching reply reaches respQueue; BaseWorker copies CorrelationId
                    // from request to reply, which is what makes the match possible.
                    if (ea.BasicProperties.CorrelationId == correlationId)
                    {
                        logger.Log("Found the right message.");

                        respQueue.Enqueue(message);
                    }
                    else
                    {
                        logger.Log("Received a message with another message Id!! MessageBody: '{0}'".Invariant(message));
                    }
                };

                return true;
            }
            catch (Exception)
            {
                connection?.Dispose();
                connection = null;
                return false;
            }
        }

        /// <summary>
        /// readTimeout is in milliseconds (10 s by default) and covers only the wait for a reply,
        /// after a connect phase of up to about 5 seconds.
        /// </summary>
        public QueueMessage Call(QueueMessage message, int readTimeout = 10000)
        {
            try
            {


                // Init fails only after about 5 seconds of failed attempts, and the failure is
                // returned as an Error message.
                if (!Init())
                {
                    logger.Log("Command: '{0}' Message: Couldn't connect to the server.".Invariant(message.Command.Name));

                    return new QueueMessage
                    {
                        Command = message.Command,
                        MessageId = message.MessageId,
                        Exception = new Exception("Couldn't connect to the server."),
                        MessageType = MessageTypes.Error
                    };
                }


                var requestMessage = JsonConvert.SerializeObject(message);
                var requestBody = Encoding.Unicode.GetBytes(requestMessage);

                channel.BasicPublish(exchange: string.Empty,
                    routingKey: queueName,
                    basicProperties: props,
                    body: requestBody);

                logger.Log("Send command '{0}' message with id '{1}'.".Invariant(message.Command.Name, message.MessageId));

                // Consuming starts after publishing; the reply queue already exists, so a fast
                // reply waits there until the consumer attaches.
                channel.BasicConsume(
                    queue: replyQueueName,
                    autoAck: true,
                    consumer: consumer);

                var timeoutDateTime = DateTime.Now.AddMilliseconds(readTimeout);

                // Polls every 50 ms and returns the first reply dequeued; with the default 10000
                // ms that is about 200 checks before giving up.
                while (timeoutDateTime.Ticks > DateTime.Now.Ticks)
                {
                    var resultMessageAsJson = string.Empty;
                    bool resultMessageAsJsonExists = respQueue.TryDequeue(out resultMessageAsJson);

                    if (!resultMessageAsJsonExists)
                    {
                        Thread.Sleep(50);
                        continue;
                    }

                    logger.Log("Get back the message with id '{0}'.".Invariant(message.MessageId));

                    // The reply may itself be an Error message built by the worker, so callers
                    // check MessageType, not only for exceptions.
                    return JsonConvert.DeserializeObject<QueueMessage>(resultMessageAsJson);
                }
                logger.Log("Command: '{0}' Message: Operation timed out.".Invariant(message.Command.Name));

                return new QueueMessage
                {
                    Command = message.Command,
                    MessageId = message.MessageId,
                    Exception = new Exception("Operation timed out."),
                    MessageType = MessageTypes.Error
                };
            }
            finally
            {
                // Deletes the reply queue without waiting for the broker; skipped when there is no
                // channel or it is already closed.
                if (channel != null && !channel.IsClosed)
                {
                    logger.Log("Delete queue '{0}'.".Invariant(replyQueueName));
                    channel.QueueDeleteNoWait(replyQueueName, false, false);
                }

                // Each call opens its own connection; left open, they pile up and keep the process alive.
                connection?.Close();
            }
        }
    }
}
