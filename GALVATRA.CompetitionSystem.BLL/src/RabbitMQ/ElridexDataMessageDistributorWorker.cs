/*
 * A worker on its own data queue. It supplies only that queue name and a named logger for the
 * messages it receives.
 */
using log4net;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public class ElridexDataMessageDistributorWorker : BaseWorker
    {
        public const string QUEUENAME = "galvatra_competitionsystem_scattdata";

        public ElridexDataMessageDistributorWorker() : base(QUEUENAME)
        {
            loggerQueueMessage = LogManager.GetLogger("ElridexDataQueueMessageLogger");
        }
    }
}
