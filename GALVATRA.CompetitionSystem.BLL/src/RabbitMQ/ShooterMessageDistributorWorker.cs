/*
 * A worker on the shooter queue. It supplies only that queue name and a named logger for the
 * messages it receives.
 */
using log4net;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public class ShooterMessageDistributorWorker : BaseWorker
    {
        public const string QUEUENAME = "galvatra_competitionsystem_shooter";

        public ShooterMessageDistributorWorker() : base(QUEUENAME)
        {
            loggerQueueMessage = LogManager.GetLogger("ShooterQueueMessageLogger");
        }
    }
}
