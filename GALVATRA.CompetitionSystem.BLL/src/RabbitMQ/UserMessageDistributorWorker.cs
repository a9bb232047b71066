/*
 * A worker on the user queue. It supplies only that queue name and a named logger for the messages
 * it receives.
 */
using log4net;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public class UserMessageDistributorWorker : BaseWorker
    {
        public const string QUEUENAME = "galvatra_competitionsystem_user";

        public UserMessageDistributorWorker() : base(QUEUENAME)
        {
            loggerQueueMessage = LogManager.GetLogger("UserQueueMessageLogger");
        }
    }
}
