using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    /// <summary>
    /// Context that points to a database named with the queue environment prefix.
    /// </summary>
    public class CompetitionSystemContext : CompetitionSystemEntities
    {
        public CompetitionSystemContext() : base()
        {
            var cs = this.Database.Connection.ConnectionString;

            // Only works when the catalog appears exactly as "catalog=GALVATRACompetitionSystem;";
            // any other spelling or case leaves the string unchanged.
            this.Database.Connection.ConnectionString =
                cs.Replace("catalog=GALVATRACompetitionSystem;", "catalog=GALVATRACompetitionSystem_{0};".Invariant(QueueInfrastructure.Instance.EnvironmentPrefix));
        }
    }
}
