/*
 * Queued email job for a template and an object id. It records success and when it happened, the
 * retry count, and the last error with its time.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class EmailTask
    {
        public System.Guid Id { get; set; }
        public int TemplateId { get; set; }
        public long ObjectId { get; set; }
        public string Comment { get; set; }
        public bool SuccessfullySent { get; set; }
        public Nullable<System.DateTimeOffset> SuccessfullySentOn { get; set; }
        public System.DateTimeOffset Created { get; set; }
        public string CreatedBy { get; set; }
        public int RetryCount { get; set; }    
        public Nullable<System.DateTimeOffset> LastErrorOn { get; set; }
        public string LastError { get; set; }
    }
}
