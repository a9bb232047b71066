/*
 * A worker on the isalive queue. It supplies only that queue name and a named logger for the
 * messages it receives.
 */
using log4net;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public class IsAliveMessageDistributorWorker : BaseWorker
    {
        public const string QUEUENAME = "galvatra_competitionsystem_isalive";

        public IsAliveMessageDistributorWorker() : base(QUEUENAME)
        {
            loggerQueueMessage = LogManager.GetLogger("IsAliveQueueMessageLogger");
        }
    }
}
