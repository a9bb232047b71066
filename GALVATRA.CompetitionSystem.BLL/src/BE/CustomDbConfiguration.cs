using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using log4net;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    using System.Data.Entity;
    using GALVATRA.ShotAnalyzer.Core.Extensions;

    // EFCache is not served; nothing names this configuration (the context is EF Core).
#if EFCACHE
    /// <summary>
    /// Adds an in-memory EFCache query cache; it takes effect only if a context names this
    /// configuration.
    /// </summary>
    public class CacheDbConfiguration : DbConfiguration
    {
        public CacheDbConfiguration()
        {
            // The same transaction handler is given to the provider wrapper, so cached results can
            // take open transactions into account.
            var transactionHandler = new EFCache.CacheTransactionHandler(new EFCache.InMemoryCache());
            this.AddInterceptor(transactionHandler);

            var cachingPolicy = new EFCache.CachingPolicy();

            // The provider is wrapped once the configuration has loaded, keeping the original
            // provider services underneath.
            Loaded += (sender, args) => {
                args.ReplaceService<System.Data.Entity.Core.Common.DbProviderServices>(
                    (s, _) => new EFCache.CachingProviderServices(s, transactionHandler, cachingPolicy));                
            };
        }
    }

#endif

    public class CustomDbConfiguration : DbConfiguration
    {
        public CustomDbConfiguration()
        {
            // Applies only to the System.Data.SqlClient provider: up to 30 retries with delays
            // capped at 10 seconds.
            SetExecutionStrategy("System.Data.SqlClient", () => new CustomExecutionStrategy(maxRetryCount: 30, maxDelay: TimeSpan.FromSeconds(10)));
        }
    }


    public class CustomExecutionStrategy :
     DbExecutionStrategy
    {
        /// <summary>
        /// -2 is the timeout number raised by the client side, not by the server.
        /// </summary>
        public const int TimeoutExpired = -2;
        public const int Deadlock = 1205;
        public const int CouldNotOpenConnection = 53;
        public const int TransportFail = 121;
        public const int PhysicalConnectionError = 19;

        private readonly List<int> errorCodesToRetry;

        internal ILog Log { get; set; }

        public CustomExecutionStrategy(int maxRetryCount, TimeSpan maxDelay)
            : base(maxRetryCount, maxDelay)
        {
            Log = LogManager.GetLogger(GetType().Name);

            errorCodesToRetry = new List<int>
        {
          Deadlock, 
          TimeoutExpired, 
          CouldNotOpenConnection, 
          TransportFail,
          PhysicalConnectionError
        };
        }

        /// <summary>
        /// Walks the InnerException chain and returns the first SqlException, or null when there is
        /// none.
        /// </summary>
        private SqlException GetSqlException(Exception ex)
        {
            if (ex == null)
                return null;

            var sqlException = ex as SqlException;
            if (sqlException != null)
                return sqlException;

            if (ex.InnerException == null)
                return null;

            return GetSqlException(ex.InnerException);
        }

        /// <summary>
        /// Retries when any listed error number, or a message matching physical connection error
        /// 19, appears; anything else is logged and not retried.
        /// </summary>
        protected override bool ShouldRetryOn(Exception exception)
        {
            var sqlException = GetSqlException(exception);

            if(sqlException == null || sqlException.Errors == null)
            {
                return false;
            }

            // Collects the errors for logging, joining messages that share one error number with
            // line breaks.
            var dict = new Dictionary<int, string>();

            foreach (SqlError err in sqlException.Errors)
            {
                if (errorCodesToRetry.Contains(err.Number))
                {
                    Log.Info("CustomExecutionStrategy: Retry because the exception error number was '{0}'.".Invariant(err.Number));
                    return true;
                }

                if(err.Message.Contains("19 - Physical connection is not usable"))
                {
                    Log.Info("CustomExecutionStrategy: Retry because the exception error number was '19'.");
                    return true;
                }

                if (!dict.ContainsKey(err.Number))
                {
                    dict.Add(err.Number,err.Message);
                }
                else
                {
                    var text = dict[err.Number];
                    text += "\r\n";
                    text += err.Message;
                    dict[err.Number] = text;
                }
            }

            // The word "errors" is used only when more than one distinct error number was seen.
            if (dict.Count > 1)
            {
                Log.Info("CustomExecutionStrategy: No retry because the exception errors were:");
            }
            else
            {
                Log.Info("CustomExecutionStrategy: No retry because the exception error was:");
            }
            foreach (var keyValue in dict)
            {
                Log.Info("CustomExecutionStrategy: {0} {1}".Invariant(keyValue.Key, keyValue.Value));
            }

            return false;
        }
    }
}
