/*
 * Join record linking one user to one promotion code.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class PromotionCodeUser
    {
        public long Id { get; set; }

        public long PromotionCodeId { get; set; }

        public long UserId { get; set; }

        /// <summary>
        /// Created is a plain DateTime, so unlike the DateTimeOffset fields elsewhere it stores no
        /// offset.
        /// </summary>
        public DateTime Created { get; set; }

        public virtual PromotionCode PromotionCode { get; set; }
        public virtual User User { get; set; }
    }
}
