/*
 * Gives derived services a log4net logger named after the runtime subclass, plus helpers that tag
 * each entry with that class name before writing it.
 */
using log4net;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Services
{
    public class BaseService
    {
        private readonly ILog log = null;
        public BaseService()
        {
            log = log4net.LogManager.GetLogger(this.GetType().Name);
        }

        internal void LogInfo(string msg)
        {
            // The property is set on every call because logical thread context belongs to the
            // current call flow, so a value set once in the constructor would not reach other
            // threads.
            LogicalThreadContext.Properties["Class"] = this.GetType().Name;
            log.Info(msg);
        }

        internal void LogError(string msg)
        {
            LogicalThreadContext.Properties["Class"] = this.GetType().Name;
            log.Error(msg);

        }

        internal void LogError(Exception ex)
        {
            LogicalThreadContext.Properties["Class"] = this.GetType().Name;
            log.Error(ex);

        }
        internal void LogWarn(string msg)
        {
            LogicalThreadContext.Properties["Class"] = this.GetType().Name;
            log.Warn(msg);
        }
    }
}
