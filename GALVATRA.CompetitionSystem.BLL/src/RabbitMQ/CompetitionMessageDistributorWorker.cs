/*
 * A worker on the competition queue. It supplies only its queue name and a named logger for the
 * messages it receives.
 */
using log4net;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public class CompetitionMessageDistributorWorker : BaseWorker
    {
        public const string QUEUENAME = "galvatra_competitionsystem_competition";

        public CompetitionMessageDistributorWorker() : base(QUEUENAME)
        {
            loggerQueueMessage = LogManager.GetLogger("CompetitionQueueMessageLogger");
        }
    }
}
