/*
 * Represents an account: login, profile and soft-deletion data, plus its related competitions,
 * friends, images, subscriptions, credits, promotion code links and EloNumber rows. Three derived
 * properties, all excluded from Newtonsoft JSON, read the loaded Subscriptions and Credits
 * collections. They report whether a subscription is active, its latest end date and a credit
 * count. The constructor fills every collection with an empty set, so these properties see empty
 * input rather than null unless a collection is reassigned.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class User
    {
        [JsonIgnore]
        public string ConnectionId { get; set; }

        /// <summary>
        /// Recomputed on every read from the Subscriptions collection.
        /// </summary>
        [JsonIgnore]
        public bool HasSubscription
        {
            get
            {
                // Both sides are converted to UTC and compared by calendar date only. A
                // subscription ending at 10:00 UTC today therefore still counts until the UTC day
                // ends.
                var now = DateTime.Now.ToUniversalTime();
                if (Subscriptions == null)
                {
                    return false;
                }
                else
                {
                    // Deleted rows are ignored, and an empty collection gives false.
                    return Subscriptions.Any(n => !n.IsDeleted && n.EndDate.ToUniversalTime().Date >= now.Date);
                }
            }
        }

        [JsonIgnore]
        public DateTimeOffset? SubscriptionDate
        {
            get
            {
                var now = DateTime.Now.ToUniversalTime();
                if (Subscriptions == null)
                {
                    return null;
                }
                else
                {
                    // Uses the same filter as HasSubscription, then takes the row with the latest
                    // EndDate. It returns that EndDate with its stored offset, not the
                    // UTC-converted value used for the comparison.
                    var subscA = Subscriptions.Where(n => !n.IsDeleted && n.EndDate.ToUniversalTime().Date >= now.Date).OrderByDescending(n => n.EndDate).FirstOrDefault();
                    if (subscA == null)
                    {
                        return null;
                    }
                    else
                    {
                        return subscA.EndDate;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from the Credits collection.
        /// </summary>
        [JsonIgnore]
        public int CountOfCredits
        {
            get
            {
                if (Credits == null)
                {
                    return 0;
                }
                else
                {
                    // Returns the Count of the earliest-created row that is not deleted and has a
                    // positive Count, not a sum over rows. For example, rows created in the order
                    // Count 0, 5, 3 give 5.
                    var creditA = Credits.Where(n => !n.IsDeleted && n.Count > 0).OrderBy(n => n.Created).FirstOrDefault();
                    if (creditA == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return creditA.Count;
                    }
                }
            }
        }

        public User()
        {
            Competitions = new HashSet<Competition>();
            CompetitionShooters = new HashSet<CompetitionShooter>();
            FriendUsers = new HashSet<Friend>();
            Friends = new HashSet<Friend>();
            ProfileImages = new HashSet<ProfileImage>();
            Subscriptions = new HashSet<Subscription>();
            Credits = new HashSet<Credit>();
            PromotionCodeUsers = new HashSet<PromotionCodeUser>();
            EloNumbers = new HashSet<EloNumber>();
            EloNumberCompetitions = new HashSet<EloNumberCompetition>();
        }

        public long Id { get; set; }

        public string Email { get; set; }

        public string Nickname { get; set; }

        public string Password { get; set; }

        public bool IsActive { get; set; }

        public DateTimeOffset Created { get; set; }

        public DateTimeOffset Modified { get; set; }

        public DateTimeOffset? LastLogin { get; set; }

        public DateTimeOffset? LastLogout { get; set; }

        public string EmailHash { get; set; }

        /// <summary>
        /// Nullable, so a user may have no Country.
        /// </summary>
        public int? CountryId { get; set; }

        public int RoleId { get; set; }

        public bool IsDeleted { get; set; }

        public DateTimeOffset? DeletedOn { get; set; }

        public string DeletedBy { get; set; }

        public string PasswordCode { get; set; }

        public DateTimeOffset? PasswordCodeExpirationTime { get; set; }

        public DateTimeOffset? LastIsAliveTime { get; set; }

        public bool IsOnline { get; set; }

        public virtual ICollection<Competition> Competitions { get; set; }
        public virtual ICollection<CompetitionShooter> CompetitionShooters { get; set; }
        public virtual ICollection<Friend> FriendUsers { get; set; }
        public virtual ICollection<Friend> Friends { get; set; }
        public virtual Country Country { get; set; }
        public virtual Role Role { get; set; }
        public virtual ICollection<ProfileImage> ProfileImages { get; set; }
        public virtual ICollection<Subscription> Subscriptions { get; set; }
        public virtual ICollection<Credit> Credits { get; set; }
        public virtual ICollection<PromotionCodeUser> PromotionCodeUsers { get; set; }
        public virtual ICollection<EloNumber> EloNumbers { get; set; }
        public virtual ICollection<EloNumberCompetition> EloNumberCompetitions { get; set; }
    }
}
