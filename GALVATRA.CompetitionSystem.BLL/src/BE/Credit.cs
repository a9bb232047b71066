/*
 * Count of credits owned by a user, with a creation time and a soft-delete flag.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class Credit
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public int Count { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime Created { get; set; }
        public virtual User User { get; set; }
    }
}
