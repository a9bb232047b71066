/*
 * Keeps user accounts and their credit and promotion records in the competition database, with
 * each public method opening its own CompetitionSystemContext, turning lazy loading off where it
 * reads users, and saving before the context is disposed. Create writes the user, an empty credit
 * row, an optional profile image and a history entry, then re-reads the user through GetById so
 * the returned entity carries its included relations. IsAlive, Login and Logout stamp
 * LastIsAliveTime and IsOnline, which GetAllTimedOutUsers later reads to switch idle users
 * offline. ReduceCredit and UnuseCredit move one credit at a time, and AddPromotionCode turns a
 * code into either a subscription or extra credits.
 */
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace GALVATRA.CompetitionSystem.BLL.Services
{
    /// <summary>
    /// Every lookup by id or email throws a plain Exception when no active user matches, except
    /// Update, which returns null for an unknown id.
    /// </summary>
    public class UserService : BaseService
    {
        /// <summary>
        /// The argument is matched against the stored EmailHash, not Email, so it only finds a user
        /// when it is in the form Create stores through GetMD5Hash.
        /// </summary>
        public User GetByEmail(string email)
        {
            using (var context = new CompetitionSystemContext())
            {
                // With lazy loading off, only the navigations named in Include are filled; any
                // other relation stays unloaded once the context is disposed at the end of the
                // using block.
                context.Configuration.LazyLoadingEnabled = false;            

                User dbUser =  context.Users.Include("Country").Include("Role").Include("Subscriptions").Include("Credits").FirstOrDefault(n => n.IsActive && n.EmailHash == email);

                if (dbUser == null)
                {
                    throw new Exception("Couldn't find the user with email '{0}'.".Invariant(email));
                }

                // Profile images are queried separately and attached only when at least one
                // exists; otherwise ProfileImages keeps whatever value the loaded entity already
                // had.
                var dbProfileImages = context.ProfileImages.Where(n => n.UserId == dbUser.Id).ToList();

                if (dbProfileImages.Any())
                {
                    dbUser.ProfileImages = dbProfileImages;
                }

                    return dbUser;
            }
        }

        public User GetById(long userId)
        {
            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;

                // Unlike GetByEmail, profile images are not loaded here.
                User dbUser = context.Users.Include("Country").Include("Role").Include("Subscriptions").Include("Credits").FirstOrDefault(n => n.IsActive && n.Id == userId);

                if (dbUser == null)
                {
                    throw new Exception("Couldn't find the user with Id '{0}'.".Invariant(userId));
                }

                return dbUser;
            }
        }

        /// <summary>
        /// Each SaveChanges below commits on its own, so if a later step throws, the rows saved
        /// before it stay in the database.
        /// </summary>
        public User Create(UserModel user)
        {
            long userId = 0;

            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;

                // The uniqueness checks on email and nickname cover inactive users too, since
                // neither query filters on IsActive.
                User dbUser = context.Users.FirstOrDefault(n => n.Email == user.Email);

                if (dbUser != null)
                {
                    throw new Exception("A user with the same email address exists.");
                }

                dbUser = context.Users.FirstOrDefault(n => n.Nickname == user.Nickname);

                if (dbUser != null)
                {
                    throw new Exception("The nickname exists! Please chose another nickname.");
                }

                dbUser = new User
                {
                    Created = DateTime.Now.ToUniversalTime(),
                    Email = user.Email,
                    EmailHash = user.Email.GetMD5Hash(),
                    IsActive = true,
                    Modified = DateTime.Now.ToUniversalTime(),
                    Nickname = user.Nickname,
                    Password = user.Password,
                    RoleId = 1,
                };

                // An empty NationIso, or an Iso3 value with no matching country, leaves CountryId
                // unset instead of failing.
                if (!string.IsNullOrEmpty(user.NationIso))
                {
                    Country dbNation = context.Countries.FirstOrDefault(n => n.Iso3 == user.NationIso);

                    if (dbNation != null)
                    {
                        dbUser.CountryId = dbNation.Id;
                    }
                }

                context.Users.Add(dbUser);
                // The user must be saved first so that the database-generated Id is available for
                // the credit, image and history rows.
                context.SaveChanges();
                userId = dbUser.Id;

                // Every new user starts with one credit row whose Count is 0; ReduceCredit and
                // UnuseCredit later work on the oldest non-deleted row.
                var credit = new Credit
                {
                    UserId = userId,
                    Count = 0,
                    Created = DateTime.Now.ToUniversalTime(),
                    IsDeleted = false
                };

                context.Credits.Add(credit);
                context.SaveChanges();

                // The image is stored only when content is present and non-empty; a null model,
                // null content or zero-length array all skip it.
                if (user.UserProfileImage != null && user.UserProfileImage.Content != null && user.UserProfileImage.Content.Length > 0)
                {
                    var profileImage = new ProfileImage
                    {
                        Image = user.UserProfileImage.Content,
                        ImageType = 0,
                        UserId = userId,
                    };

                    context.ProfileImages.Add(profileImage);
                    context.SaveChanges();
                }

                var history = new History
                {
                    HistoryTypeId = 5,
                    ObjectId = dbUser.Id,
                    Created = DateTime.Now.ToUniversalTime(),
                    Message = "User successfully created.",
                };

                context.Histories.Add(history);
                context.SaveChanges();
            }

            // Reloads through a fresh context so the result carries Country, Role, Subscriptions
            // and Credits, which the entity built above does not have.
            return GetById(userId);
        }

        public User Update(UserModel user)
        {
            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;

                // The nickname check ignores a match on the user's own row, so keeping the current
                // nickname is allowed while taking another user's is rejected.
                User dbUser = context.Users.FirstOrDefault(n => n.Nickname == user.Nickname);

                if (dbUser != null)
                {
                    if (dbUser.Id != user.Id)
                    {
                        throw new Exception("The nickname exists! Please chose another nickname.");
                    }
                }

                // This lookup has no IsActive filter, and the assignment below sets IsActive to
                // true, so updating an inactive user reactivates it.
                dbUser = context.Users.Include("Country").Include("Role").FirstOrDefault(n => n.Id == user.Id);

                if (dbUser == null)
                {
                    return dbUser;
                }

                dbUser.IsActive = true;
                dbUser.Modified = DateTime.Now.ToUniversalTime();
                dbUser.Nickname = user.Nickname;
                dbUser.Password = user.Password;
                dbUser.CountryId = user.NationId;
                // user.Role must be non-null here, otherwise reading Id throws a
                // NullReferenceException after the nickname check has passed.
                dbUser.RoleId = user.Role.Id;
                context.SaveChanges();

                return dbUser;
            }
        }

        /// <summary>
        /// Acts as a heartbeat: the LastIsAliveTime written here is what GetAllTimedOutUsers
        /// compares against its cutoff.
        /// </summary>
        public void IsAlive(long userId)
        {
            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;

                User dbUser = context.Users.Include("Country").FirstOrDefault(n => n.IsActive && n.Id == userId);

                if (dbUser == null)
                {
                    throw new Exception("Couldn't find the user with Id '{0}'.".Invariant(userId));
                }

                dbUser.LastIsAliveTime = DateTime.Now.ToUniversalTime();
                dbUser.IsOnline = true;
                context.SaveChanges();
            }
        }

        public User Login(long userId)
        {
            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;

                User dbUser = context.Users.Include("Country").FirstOrDefault(n => n.IsActive && n.Id == userId);

                if (dbUser == null)
                {
                    throw new Exception("Couldn't find the user with Id '{0}'.".Invariant(userId));
                }

                // Logging in clears PasswordCode and its expiration time, and it also counts as a
                // heartbeat.
                dbUser.LastLogin = DateTime.Now.ToUniversalTime();
                dbUser.PasswordCode = null;
                dbUser.PasswordCodeExpirationTime = null;
                dbUser.LastIsAliveTime = DateTime.Now.ToUniversalTime();
                dbUser.IsOnline = true;
                context.SaveChanges();

                return dbUser;
            }
        }

        public User Logout(long userId)
        {
            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;

                User dbUser = context.Users.Include("Country").FirstOrDefault(n => n.IsActive && n.Id == userId);

                if (dbUser == null)
                {
                    throw new Exception("Couldn't find the user with Id '{0}'.".Invariant(userId));
                }

                dbUser.LastIsAliveTime = DateTime.Now.ToUniversalTime();
                dbUser.IsOnline = false;
                dbUser.LastLogout = DateTime.Now.ToUniversalTime();
                context.SaveChanges();

                return dbUser;
            }
        }

        public List<User> GetAllTimedOutUsers()
        {
            List<User> dbUsers = new List<User>();

            // The cutoff is computed once before the query: 120000 ms is 120 seconds, so at
            // 12:00:00 UTC a user last seen at 11:57:59 is switched offline and one seen at
            // 11:58:30 is not.
            DateTime maxTimeout = DateTime.Now.ToUniversalTime().AddMilliseconds(-120000);

            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;

                // Users with no LastIsAliveTime are never selected, even when IsOnline is true.
                var users = context.Users.Where(n => n.IsOnline && n.LastIsAliveTime.HasValue && n.LastIsAliveTime.Value < maxTimeout).ToList();

                foreach (User dbUser in users)
                {
                    dbUser.IsOnline = false;
                    dbUser.LastLogout = DateTime.Now.ToUniversalTime();

                    // One history row is added for each user switched offline, all with the same
                    // ObjectId of -1 and type id 3.
                    var history = new History
                    {
                        HistoryTypeId = 3,
                        ObjectId = -1,
                        Created = DateTime.Now.ToUniversalTime(),
                        Message = "User logged out by the system.",
                    };

                    context.Histories.Add(history);

                    dbUsers.Add(dbUser);
                }

                // A single SaveChanges commits every user change and history row together; with no
                // matching users the list comes back empty and nothing is written.
                context.SaveChanges();
            }

            return dbUsers;
        }

        public bool ReduceCredit(long userId)
        {
            using (var context = new CompetitionSystemContext())
            {
                // Takes the oldest non-deleted row that still has a positive Count; the return
                // value reports whether any such row was found, so false means no credit was used.
                var credit = context.Credits.Where(n => n.UserId == userId && !n.IsDeleted && n.Count > 0).OrderBy(n => n.Created).FirstOrDefault();

                if (credit != null)
                {
                    credit.Count--;
                    context.SaveChanges();
                    LogInfo("Reduce credit for user id '{0}'. CreditId: '{1}'".Invariant(userId, credit.Id));
                    return true;
                }
                return false;
            }
        }

        public void UnuseCredit(long userId)
        {
            using (var context = new CompetitionSystemContext())
            {
                // Unlike ReduceCredit, this ignores Count, so the increment goes to the oldest
                // non-deleted row; with rows A (oldest, Count 0) and B (Count 2), ReduceCredit
                // lowers B to 1 and UnuseCredit then raises A to 1.
                var credit = context.Credits.Where(n => n.UserId == userId && !n.IsDeleted).OrderBy(n => n.Created).FirstOrDefault();

                // With no credit row at all, nothing changes and no error is raised.
                if(credit != null)
                {
                    credit.Count++;
                    context.SaveChanges();
                    LogInfo("Get credit back to id '{0}'. UserId: '{1}'".Invariant(credit.Id, userId));
                }
            }
        }

        /// <summary>
        /// The branches are tried in order (EndDate, then MaxDays, then Credits), and only the
        /// first that applies runs; a code with no EndDate, MaxDays of 0 or less and Credits of 0
        /// or less returns without any change or error.
        /// </summary>
        public void AddPromotionCode(long userId, string code)
        {
            using (var context = new CompetitionSystemContext())
            {
                var dbPromotionCode = context.PromotionCodes.FirstOrDefault(n => !n.IsDeleted && n.Code == code);

                if(dbPromotionCode == null)
                {
                    LogWarn("The promotion code doesn't exists. Code: '{0}' UserId: '{1}'".Invariant(code, userId));
                    throw new Exception("The promotion code doesn't exists.");
                }

                // Only a CountOfUsage of exactly 0 is rejected here; the decrements below clamp
                // the value at 0.
                if (dbPromotionCode.CountOfUsage == 0)
                {
                    LogWarn("The promotion code is no longer valid. The usage count is 0. Code: '{0}' UserId: '{1}'".Invariant(code, userId));
                    throw new Exception("The promotion code is no longer valid.");
                }

                if (dbPromotionCode.EndDate.HasValue)
                {
                    // The comparison is by UTC calendar date, so a code stays usable for the whole
                    // of its end date and fails from the next day on.
                    if (dbPromotionCode.EndDate.Value.ToUniversalTime().Date < DateTime.Now.ToUniversalTime().Date)
                    {
                        LogWarn("The promotion code is no longer valid. Code: '{0}' UserId: '{1}'".Invariant(code, userId));
                        throw new Exception("The promotion code is no longer valid.");
                    }

                    // The subscription ends on the code's own EndDate. Unlike the MaxDays branch,
                    // no earlier PromotionCodeUsers entry for this user is checked.
                    Subscription subscription = new Subscription
                    {
                        UserId = userId,
                        EndDate = dbPromotionCode.EndDate.Value.ToUniversalTime(),
                        Created = DateTime.Now.ToUniversalTime(),
                        IsDeleted = false,
                    };

                    context.Subscriptions.Add(subscription);

                    dbPromotionCode.CountOfUsage--;

                    if(dbPromotionCode.CountOfUsage < 0)
                    {
                        dbPromotionCode.CountOfUsage = 0;
                    }

                    var promotionCodeUser = new PromotionCodeUser
                    {
                        PromotionCodeId = dbPromotionCode.Id,
                        UserId = userId,
                        Created = DateTime.Now.ToUniversalTime(),
                    };

                    context.PromotionCodeUsers.Add(promotionCodeUser);

                    context.SaveChanges();

                    return;
                }

                // The reuse check matches on the code string through the PromotionCode navigation,
                // so an earlier use of any promotion code row with the same Code blocks this one.
                if(dbPromotionCode.MaxDays > 0)
                {
                    var dbExistingPromotionCodeUsage = context.PromotionCodeUsers.Include("PromotionCode").FirstOrDefault(
                        n => n.UserId == userId && n.PromotionCode != null && n.PromotionCode.Code == dbPromotionCode.Code);

                    if(dbExistingPromotionCodeUsage != null)
                    {
                        LogWarn("The promotion code was already used. Code: '{0}' UserId: '{1}'".Invariant(code, userId));
                        throw new Exception("You have already used the promotion code.");
                    }

                    Subscription subscription = new Subscription
                    {
                        UserId = userId,
                        EndDate = DateTime.Now.Date.AddDays(dbPromotionCode.MaxDays).ToUniversalTime(),
                        Created = DateTime.Now.ToUniversalTime(),
                        IsDeleted = false,
                    };

                    context.Subscriptions.Add(subscription);

                    dbPromotionCode.CountOfUsage--;

                    if (dbPromotionCode.CountOfUsage < 0)
                    {
                        dbPromotionCode.CountOfUsage = 0;
                    }

                    var promotionCodeUser = new PromotionCodeUser
                    {
                        PromotionCodeId = dbPromotionCode.Id,
                        UserId = userId,
                        Created = DateTime.Now.ToUniversalTime(),
                    };

                    context.PromotionCodeUsers.Add(promotionCodeUser);

                    context.SaveChanges();

                    return;
                }

                // Credits go onto the user's oldest non-deleted credit row, or onto a new row when
                // the user has none; this branch records the use but does not check for an earlier
                // one.
                if(dbPromotionCode.Credits > 0)
                {
                    var dbCredit = context.Credits.Where(n => !n.IsDeleted && n.UserId == userId).OrderBy(n => n.Created).FirstOrDefault();

                    if(dbCredit == null)
                    {
                        dbCredit = new Credit
                        {
                            UserId = userId,
                            Count = dbPromotionCode.Credits,
                            Created = DateTime.Now.ToUniversalTime(),
                            IsDeleted = false,
                        };

                        context.Credits.Add(dbCredit);
                    }
                    else
                    {
                        dbCredit.Count += dbPromotionCode.Credits;
                    }

                    dbPromotionCode.CountOfUsage--;

                    if (dbPromotionCode.CountOfUsage < 0)
                    {
                        dbPromotionCode.CountOfUsage = 0;
                    }

                    var promotionCodeUser = new PromotionCodeUser
                    {
                        PromotionCodeId = dbPromotionCode.Id,
                        UserId = userId,
                        Created = DateTime.Now.ToUniversalTime(),
                    };

                    context.PromotionCodeUsers.Add(promotionCodeUser);

                    // The credit change, the decremented CountOfUsage and the PromotionCodeUsers
                    // row are committed together by this single SaveChanges.
                    context.SaveChanges();
                }
            }
        }
    }
}
