/*
 * Uploaded file of a competition entry, stored by name with a hash value and a soft-delete flag.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class FileUpload
    {
        public long Id { get; set; }
        public string FileName { get; set; }
        public string HashValue { get; set; }
        public long CompetitionShooterId { get; set; }
        public DateTimeOffset Created { get; set; }
        public bool IsDeleted { get; set; }
        public virtual CompetitionShooter CompetitionShooter { get; set; }
    }
}
