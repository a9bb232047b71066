/*
 * Implements a RabbitMQ request/reply worker. The constructor fixes the environment-adjusted queue
 * name, and Start connects on a background task, retrying every 100 ms. Each delivery is decoded
 * as UTF-16 JSON and run through the command that CommandFactory returns. The result is published
 * to the sender's ReplyTo queue under the request's CorrelationId. Connections come from
 * QueueInfrastructureAsync, whose factory enables the async dispatch that
 * AsyncEventingBasicConsumer needs. Subclasses only pick the queue name and the logger for
 * received messages.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.Commands;
using GALVATRA.CompetitionSystem.BLL.Util;
using Newtonsoft.Json;
using RabbitMQ.Client;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using RabbitMQ.Client.Events;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public class BaseWorker
    {
        /// <summary>
        /// Shared by Stop and the retry loop in Init. It is never replaced, so once Stop has
        /// cancelled it, a later Start leaves the loop at once without connecting.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private readonly ILog log;
        /// <summary>
        /// Set by each subclass constructor; while null, LogQueueMessageInfo logs nothing because
        /// of the null-conditional call.
        /// </summary>
        internal ILog loggerQueueMessage;

        /// <summary>
        /// A random id put in front of every log line, so entries from several worker instances can
        /// be told apart.
        /// </summary>
        private readonly Guid workerId;
        private IConnection connection;
        private IModel channel;
        private AsyncEventingBasicConsumer consumer;

        private string queueName { get; set; }

        public BaseWorker(string queueName)
        {
            // Inserts the configured environment segment, so workers for different environments on
            // one broker use separate queues.
            this.queueName = QueueInfrastructure.Instance.AdjustQueueName(queueName);

            workerId = Guid.NewGuid();

            log = LogManager.GetLogger(GetType().Name);
        }

        public void Start()
        {
            // Start returns at once, and the worker may not be consuming yet when it does.
            Task.Factory.StartNew(() =>
            {
                Init();
            });
        }

        public void Stop()
        {
            // Cancelling first makes the retry loop in Init exit at its next check.
            cancellationTokenSource.Cancel();
            // channel and connection are null if Init never succeeded; the null-conditional calls
            // let Stop run in that state too.
            channel?.Close();
            // the worker's own connection: left open, it keeps the process alive
            connection?.Close();

            LogInfo("Worker stopped.");
        }

        internal void LogQueueMessageInfo(string msg)
        {
            // Sets the log4net context property Class to the concrete worker type, so log layouts
            // can show which subclass wrote each entry.
            LogicalThreadContext.Properties["Class"] = GetType().Name;

            loggerQueueMessage?.QueueMessageInfo(msg);
        }
        internal void LogInfo(string msg)
        {
            LogicalThreadContext.Properties["Class"] = GetType().Name;

            // Every line reads "<workerId> | <msg>", e.g. "<guid> | Worker started.".
            log.Info("{0} | {1}".Invariant(workerId, msg));
        }

        internal void LogError(string msg)
        {
            LogicalThreadContext.Properties["Class"] = GetType().Name;

            log.Error("{0} | {1}".Invariant(workerId, msg));
        }

        internal void LogError(Exception ex)
        {
            LogicalThreadContext.Properties["Class"] = GetType().Name;

            log.Error("{0} | {1}".Invariant(workerId, ex.ToString()));
        }

        internal void LogWarning(string msg)
        {
            LogicalThreadContext.Properties["Class"] = GetType().Name;

            log.Warn("{0} | {1}".Invariant(workerId, msg));
        }

        private void Init()
        {
            // Ends on success or cancellation; a failed attempt waits 100 ms and tries again, with
            // no limit on attempts.
            while (!cancellationTokenSource.IsCancellationRequested && !InitInfrastructure())
            {
                Thread.Sleep(100);
            }
        }

        private bool InitInfrastructure()
        {
            try
            {
                connection = QueueInfrastructureAsync.Instance.GetNewConnection();

                // GetNewConnection returns null when the connect fails, so this counts as a failed
                // attempt for the retry loop.
                if (connection == null)
                {
                    return false;
                }

                channel = connection.CreateModel();
                // Any other declaration of this queue must use the same flags (non-durable,
                // shared, not auto-deleted), or the broker rejects it.
                channel.QueueDeclare(queue: queueName,
                                     durable: false, exclusive: false,
                                     autoDelete: false, arguments: null);
                channel.BasicQos(0, 1, false);
                consumer = new AsyncEventingBasicConsumer(channel);
                consumer.Received += Consumer_Received;
                // With autoAck true the broker treats each message as done on delivery; failures
                // are reported only through the reply.
                channel.BasicConsume(queue: queueName,
                                             autoAck: true, consumer: consumer);

                LogInfo("Worker started.");
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                // Disposes the half-built connection so a failed attempt leaves nothing open
                // before the next try.
                connection?.Dispose();
                connection = null;
                return false;
            }
        }

        /// <summary>
        /// Runs once per delivery; all work is synchronous, so it returns an already completed
        /// Task.
        /// </summary>
        private Task Consumer_Received(object sender, BasicDeliverEventArgs @event)
        {
            QueueMessage resultMessage = null;
            var body = @event.Body.ToArray();
            var props = @event.BasicProperties;
            // The body is read as UTF-16 (Encoding.Unicode), the same encoding RpcClient uses when
            // it sends.
            var message = Encoding.Unicode.GetString(body);
            var queueMessage = JsonConvert.DeserializeObject<QueueMessage>(message);
            var workerName = GetType().Name;

            Console.WriteLine("Worker: {0} MsgId: {1} Received command: {2}",
                workerName, queueMessage.MessageId, queueMessage.Command.Name);

            LogQueueMessageInfo("| {0} | {1} | {2} | {3}".Invariant(queueMessage.ClientId, queueMessage.MessageId,
                queueMessage.Command.Name, message));

            // The reply reuses the request's CorrelationId; RpcClient accepts only a reply whose
            // id matches the one it sent.
            var replyProps = channel.CreateBasicProperties();
            replyProps.CorrelationId = props.CorrelationId;

            try
            {
                // Any exception from lookup or execution becomes an Error reply, so the caller
                // gets an answer instead of waiting until its timeout.
                resultMessage = CommandFactory.Instance.GetCommand(queueMessage).Execute(queueMessage, workerName);
            }
            catch (Exception ex)
            {
                LogError(ex);
                resultMessage = CreateExceptionMessage(ex, queueMessage);
            }
            finally
            {
                // Inside finally, so a reply is published whether the command succeeded or threw.
                // It goes through the default exchange straight to the caller's ReplyTo queue.
                message = JsonConvert.SerializeObject(resultMessage);
                var responseBytes = Encoding.Unicode.GetBytes(message);
                channel.BasicPublish(exchange: "", routingKey: props.ReplyTo,
                                             basicProperties: replyProps, body: responseBytes);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds an Error reply carrying the exception, and copies MessageId and Command from the
        /// request when there is one so the caller can relate the error to it.
        /// </summary>
        private QueueMessage CreateExceptionMessage(Exception ex, QueueMessage requestMessage)
        {
            var result = new QueueMessage
            {
                Exception = ex,
                MessageType = BE.Enum.MessageTypes.Error
            };
            if (requestMessage != null)
            {
                result.MessageId = requestMessage.MessageId;
                result.Command = requestMessage.Command;
            }

            return result;
        }
    }
}
