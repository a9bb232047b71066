/*
 * Holds one user's subscription end date. User.HasSubscription and User.SubscriptionDate count
 * only rows whose IsDeleted is false.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class Subscription
    {
        public long Id { get; set; }

        public long UserId { get; set; }

        public DateTimeOffset EndDate { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime Created { get; set; }

        public virtual User User { get; set; }
    }
}
