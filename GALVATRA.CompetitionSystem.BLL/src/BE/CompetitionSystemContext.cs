using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Microsoft.EntityFrameworkCore;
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
            var cs = this.Database.GetDbConnection().ConnectionString;

            // Only works when the database appears exactly as "Database=GALVATRACompetitionSystem;"
            // (the Npgsql keyword); any other spelling or case leaves the string unchanged.
            this.Database.GetDbConnection().ConnectionString =
                cs.Replace("Database=GALVATRACompetitionSystem;", "Database=GALVATRACompetitionSystem_{0};".Invariant(QueueInfrastructure.Instance.EnvironmentPrefix));
        }
    }
}
