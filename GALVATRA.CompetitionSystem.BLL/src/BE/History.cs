/*
 * Log message about an object id, typed by HistoryTypeId and stamped with its creation time.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class History
    {
        public long Id { get; set; }
        public int HistoryTypeId { get; set; }
        public long ObjectId { get; set; }
        public string Message { get; set; }
        public DateTimeOffset Created { get; set; }
        public virtual HistoryType HistoryType { get; set; }
    }
}
