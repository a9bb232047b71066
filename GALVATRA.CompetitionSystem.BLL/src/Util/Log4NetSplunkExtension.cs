/*
 * Adds an ILog extension that logs at a custom QueueMessage level valued 35000, between log4net's
 * Debug and Info, so an Info threshold filters it out.
 */
using log4net;
using log4net.Core;
using System.Reflection;

namespace GALVATRA.CompetitionSystem.BLL.Util
{
    public static class Log4NetSplunkExtension
    {
        public static void QueueMessageInfo(this ILog log, string message) => log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, queueMessageLevel, message, null);
        static readonly Level queueMessageLevel = new Level(35000, "QueueMessage");
    }
}
