/*
 * Describes a promotion code with an optional end date, the MaxDays, CountOfUsage and Credits
 * numbers, a soft-delete flag, and the PromotionCodeUser records that link it to users.
 */
using System;
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class PromotionCode
    {
        /// <summary>
        /// Starts with an empty set, so callers can add link records without a null check.
        /// </summary>
        public PromotionCode()
        {
            PromotionCodeUsers = new HashSet<PromotionCodeUser>();
        }
        public long Id { get; set; }

        public DateTimeOffset? EndDate { get; set; }

        public int MaxDays { get; set; }

        public int CountOfUsage { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime Created { get; set; }

        public string Code { get; set; }

        public int Credits { get; set; }

        public virtual ICollection<PromotionCodeUser> PromotionCodeUsers { get; set; }
    }
}
