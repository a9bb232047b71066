/*
 * EF Core context on PostgreSQL that builds its options from the connection string named
 * "CompetitionSystemEntities" in the application config. OnModelCreating renames one table, drops
 * two in-memory properties, and sets the foreign keys that convention cannot infer. Callers can
 * switch lazy loading through Configuration. BeginReadUncommited and EndReadUncommited open and
 * close one explicit transaction, which is kept in a field between the two calls.
 */
using System.Configuration;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    /// <summary>
    /// EF Core context on PostgreSQL (Npgsql). The tables are created by
    /// Database/CompetitionSystem.sql; table and column names are the set and property names.
    /// </summary>
    public class CompetitionSystemEntities : DbContext
    {
        /// <summary>
        /// The single transaction opened by BeginReadUncommited, held until EndReadUncommited
        /// commits or rolls it back and clears it.
        /// </summary>
        private IDbContextTransaction transaction;

        public CompetitionSystemEntities()
            : base()
        {
            // Built once per context and bound to this instance, so changes reach this context's
            // change tracker only.
            Configuration = new ContextConfiguration(this);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // ConnectionStrings returns null for a missing name, so a missing entry ends in a
            // NullReferenceException here.
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["CompetitionSystemEntities"].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Without this, the table name would follow the set name CompetitionStatus1.
            modelBuilder.Entity<CompetitionStatus>().ToTable("CompetitionStatus");
            // ConnectionId has no column; it exists only in memory.
            modelBuilder.Entity<User>().Ignore(n => n.ConnectionId);
            modelBuilder.Entity<CompetitionShooter>().Ignore(n => n.AverageOfShot);

            // Navigations whose foreign key is not named after them
            modelBuilder.Entity<Competition>().HasOne(n => n.User).WithMany(n => n.Competitions).HasForeignKey(n => n.OwnerUserId);
            // Ties this User navigation to OpponentUserId and to the user's EloNumberCompetitions
            // collection.
            modelBuilder.Entity<EloNumberCompetition>().HasOne(n => n.User).WithMany(n => n.EloNumberCompetitions).HasForeignKey(n => n.OpponentUserId);
            // Friend has two User navigations, so each one is paired with its own key and inverse
            // collection to keep the two links apart.
            modelBuilder.Entity<Friend>().HasOne(n => n.User).WithMany(n => n.Friends).HasForeignKey(n => n.UserId);
            modelBuilder.Entity<Friend>().HasOne(n => n.FriendUser).WithMany(n => n.FriendUsers).HasForeignKey(n => n.FriendUserId);
        }

        /// <summary>
        /// EF6's context settings, which the services use to switch lazy loading off before each
        /// query; in EF Core that is the change tracker's switch.
        /// </summary>
        public ContextConfiguration Configuration { get; }

        /// <summary>
        /// Thin wrapper whose only setting is passed straight to the wrapped context's change
        /// tracker.
        /// </summary>
        public class ContextConfiguration
        {
            private readonly DbContext context;

            internal ContextConfiguration(DbContext context)
            {
                this.context = context;
            }

            public bool LazyLoadingEnabled
            {
                get => context.ChangeTracker.LazyLoadingEnabled;
                set => context.ChangeTracker.LazyLoadingEnabled = value;
            }
        }

        public virtual DbSet<Competition> Competitions { get; set; }
        public virtual DbSet<CompetitionShooter> CompetitionShooters { get; set; }
        /// <summary>
        /// The set name differs from the table; OnModelCreating maps it to CompetitionStatus.
        /// </summary>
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

        public void BeginReadUncommited()
        {
            // PostgreSQL runs READ UNCOMMITTED as READ COMMITTED, so dirty reads do not occur.
            this.transaction = this.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
        }

        public void EndReadUncommited(bool isRollback = false)
        {
            // Does nothing when no transaction was begun or it was already ended.
            if (this.transaction == null)
            {
                return;
            }
            // Both branches dispose the transaction and clear the field, so a later
            // BeginReadUncommited starts anew.
            if (isRollback)
            {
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
