using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    /// <summary>
    /// Retry strategy for SQL Server comes from CustomDbConfiguration, applied through this
    /// attribute.
    /// </summary>
    [DbConfigurationType(typeof(CustomDbConfiguration))]
    public class CompetitionSystemEntities : DbContext
    {
        private DbContextTransaction transaction;

        /// <summary>
        /// The connection string is read from the configuration entry "CompetitionSystemEntities".
        /// </summary>
        public CompetitionSystemEntities()
            : base("name=CompetitionSystemEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The model comes from the configured mapping, so code-first model building is refused
            // with this exception.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Competition> Competitions { get; set; }
        public virtual DbSet<CompetitionShooter> CompetitionShooters { get; set; }
        public virtual DbSet<CompetitionStatus> CompetitionStatus1 { get; set; }
        public virtual DbSet<CompetitionType> CompetitionTypes { get; set; }
        public virtual DbSet<History> Histories { get; set; }
        public virtual DbSet<HistoryType> HistoryTypes { get; set; }
        public virtual DbSet<Shot> Shots { get; set; }
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<Friend> Friends { get; set; }
        public virtual DbSet<Country> Countries { get; set; }
        public virtual DbSet<Role> Roles { get; set; }
        public virtual DbSet<EmailTask> EmailTasks { get; set; }
        public virtual DbSet<ProfileImage> ProfileImages { get; set; }
        public virtual DbSet<FileUpload> FileUploads { get; set; }
        public virtual DbSet<ElridexData> ElridexDatas { get; set; }
        public virtual DbSet<Subscription> Subscriptions { get; set; }
        public virtual DbSet<Credit> Credits { get; set; }
        public virtual DbSet<PromotionCode> PromotionCodes { get; set; }
        public virtual DbSet<PromotionCodeUser> PromotionCodeUsers { get; set; }
        public virtual DbSet<EloNumber> EloNumbers { get; set; }
        public virtual DbSet<EloNumberCompetition> EloNumberCompetitions { get; set; }

        /// <summary>
        /// Starts a read-uncommitted transaction that later queries on this context run in, so they
        /// may see uncommitted rows; it has to be closed with EndReadUncommited.
        /// </summary>
        public void BeginReadUncommited()
        {
            // Calling this again while a transaction is open overwrites the field and loses the
            // reference to the earlier transaction.
            this.transaction = this.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
        }

        /// <summary>
        /// Doing nothing when no transaction is open allows calls without a matching begin and
        /// repeated calls.
        /// </summary>
        public void EndReadUncommited(bool isRollback = false)
        {
            if (this.transaction == null)
            {
                return;
            }
            if (isRollback)
            {
                // In both branches the field is reset to null, so the next begin starts fresh.
                this.transaction.Rollback();
                this.transaction.Dispose();
                this.transaction = null;
            }
            else
            {
                this.transaction.Commit();
                this.transaction.Dispose();
                this.transaction = null;
            }
        }
    }
}
