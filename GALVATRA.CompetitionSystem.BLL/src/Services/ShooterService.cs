/*
 * Manages a shooter's membership in a competition and the shots recorded for it, backed by Entity
 * Framework. Each public method opens its own CompetitionSystemContext, so no tracked entities are
 * shared between calls. Joining checks the competition and user before inserting a membership row
 * and a History entry; leaving refunds a credit and deletes shots. Shots arrive one at a time
 * (AddShot), from an uploaded file parsed by SaveShotProvider (AddFile), or as a prepared list
 * (AddRecordedShots). Every shot-writing path numbers shots into series of ten per match or
 * sighter kind, then recomputes the shooter's Total, CountOfShots, TotalInnerTens and HasFinished
 * from the match shots alone.
 */
using Autofac;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Text;

namespace GALVATRA.CompetitionSystem.BLL.Services
{
    /// <summary>
    /// Service for competition membership and shot storage; the read methods time themselves with
    /// one shared Stopwatch and print the result to the console.
    /// </summary>
    public class ShooterService : BaseService
    {
        /// <summary>
        /// One Stopwatch per service instance, reset and restarted at the top of each timed read,
        /// so overlapping calls on the same instance share and overwrite its reading.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        #region Api
        /// <summary>
        /// Loads one membership row by its own primary key, with its User, the user's Country and
        /// its Competition; returns null when no row has that id.
        /// </summary>
        public CompetitionShooter GetById(long competitionShooterId)
        {
            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                // The read runs between BeginReadUncommited and EndReadUncommited on this context;
                // the same pair wraps every read-only query in this class.
                context.BeginReadUncommited();
                // With lazy loading off, only the navigation properties named in Include are
                // filled on the returned entity, so callers must not rely on any other navigation
                // being loaded.
                context.Configuration.LazyLoadingEnabled = false;
                CompetitionShooter shooter = context.CompetitionShooters.Include("User").Include("User.Country").Include("Competition").FirstOrDefault(n => n.Id == competitionShooterId);
                context.EndReadUncommited(false);
                return shooter;
            }
        }

        /// <summary>
        /// Finds the membership for a user in a competition without loading any navigation
        /// properties; returns null when the user has not joined.
        /// </summary>
        public CompetitionShooter GetByIds(long userId, long competitionId)
        {


            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();

            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                context.BeginReadUncommited();
                context.Configuration.LazyLoadingEnabled = false;
                CompetitionShooter shooter = context.CompetitionShooters.FirstOrDefault(n => n.CompetitionId == competitionId && n.UserId == userId);
                context.EndReadUncommited(false);



                // The stopwatch is not stopped here, so the printed figure is the time since the
                // reset at the top, read at this moment.
                Console.WriteLine("GetByIds => ElapsedMilliseconds: {0}ms".Invariant(stopwatch.ElapsedMilliseconds));
                return shooter;
            }
        }

        /// <summary>
        /// Joins a user to a competition and returns the membership row; calling it again for an
        /// existing member returns the stored row as it is, so the credit and subscription flags
        /// passed on the later call are ignored.
        /// </summary>
        public CompetitionShooter AddShooterToCompetition(long userId, long competitionId, bool jointWithCredit, bool joinWithSubscription)
        {
            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;
                // The existing-member lookup uses the same includes as GetById, so both return a
                // shooter with User, Country and Competition filled.
                CompetitionShooter shooter = context.CompetitionShooters.Include("User").Include("User.Country").Include("Competition").FirstOrDefault(n => n.CompetitionId == competitionId && n.UserId == userId);

                if (shooter != null)
                {
                    return shooter;
                }

                // Checks run in a fixed order: competition exists, not deleted, not full, user
                // exists, user active; the first failing check logs and throws, and nothing has
                // been written yet at that point.
                var competition = context.Competitions.FirstOrDefault(n => n.Id == competitionId);

                if (competition == null)
                {
                    LogError("AddShooterToCompetition: Couldn't find a competition with Id '{0}'.".Invariant(competitionId));
                    throw new Exception("Couldn't find a competition with Id '{0}'.".Invariant(competitionId));
                }

                if (competition.IsDeleted)
                {
                    LogWarn("AddShooterToCompetition: The competition with id '{0}' doesn't exists anymore. The owner deleted the competition.".Invariant(competitionId));
                    throw new Exception("The competition doesn't exists anymore. The owner deleted the competition.");
                }

                var count = context.CompetitionShooters.Count(n => n.CompetitionId == competitionId);

                // The join is refused when the current member count equals MaxCountOfShooters,
                // e.g. a limit of 8 with 8 members already joined.
                if (competition.MaxCountOfShooters == count)
                {
                    LogWarn("AddShooterToCompetition: The count of shooters is reached. CompetitionId: {0}".Invariant(competitionId));
                    throw new Exception("The count of shooters is reached.");
                }

                var user = context.Users.Include("Country").FirstOrDefault(n => n.Id == userId);

                if (user == null)
                {
                    LogWarn("AddShooterToCompetition: Couldn't find the user. CompetitionId: {0} ShooterId: {1}".Invariant(competitionId, userId));
                    throw new Exception("Couldn't find the user with Id '{0}'.".Invariant(userId));
                }

                if (user.IsActive == false)
                {
                    LogInfo("AddShooterToCompetition: The user is inactive. CompetitionId: {0} ShooterId: {1}".Invariant(competitionId, userId));
                    throw new Exception("The user with Id '{0}' is inactive.".Invariant(userId));
                }

                // Created is stored as UTC; the two join flags are kept so that
                // RemoveShooterFromCompetition knows whether to refund a credit.
                shooter = new CompetitionShooter()
                {
                    CompetitionId = competitionId,
                    UserId = userId,
                    Created = DateTime.Now.ToUniversalTime(),
                    JoinWithCredit = jointWithCredit,
                    JoinWithSubscription =  joinWithSubscription
                };

                context.CompetitionShooters.Add(shooter);
                // The membership is saved before the History row is built, so a failure while
                // saving the history leaves the user joined without a log entry.
                context.SaveChanges();

                // ObjectId holds the competition id and the message carries the user's nickname
                // from the user loaded above.
                var history = new History()
                {
                    HistoryTypeId = (int)BE.Enum.HistoryTypes.AddShooterToCompetition,
                    ObjectId = competitionId,
                    Created = DateTime.Now.ToUniversalTime(),
                    Message = "User '{0}' joins the competition.".Invariant(user.Nickname)
                };

                context.Histories.Add(history);
                context.SaveChanges();

                return shooter;
            }
        }

        /// <summary>
        /// Removes a user from a competition, deleting their shots and refunding one credit when
        /// they joined with credit; a user who is not a member is ignored without error.
        /// </summary>
        public void RemoveShooterFromCompetition(long userId, long competitionId)
        {
            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;
                var shooter = context.CompetitionShooters.FirstOrDefault(n => n.CompetitionId == competitionId && n.UserId == userId);

                if (shooter == null)
                {
                    return;
                }

                var shots = context.Shots.Where(n => n.CompetitionShooterId == shooter.Id).ToList();

                // Any match shot blocks leaving, so only a shooter who has fired sighters alone,
                // or no shots at all, can leave.
                if (shots.Any(n => n.IsMatch))
                {
                    throw new Exception("You cannot leave the competition because you started the match.");
                }

                if (shooter.JoinWithCredit)
                {
                    // The refund goes to the oldest non-deleted credit row of the user by Created,
                    // raising its Count by one; when the user has no such row nothing is refunded.
                    var credit = context.Credits.Where(n => n.IsDeleted == false && n.UserId == shooter.UserId).OrderBy(n => n.Created).FirstOrDefault();
                    if (credit != null)
                    {
                        credit.Count += 1;
                    }
                }

                if (shots.Any())
                {
                    context.Shots.RemoveRange(shots);
                }

                context.CompetitionShooters.Remove(shooter);
                // The credit change, shot deletion and membership removal are saved together in
                // this one call, before the history entry is added.
                context.SaveChanges();

                // The user is read again here because the membership was loaded without its User
                // navigation.
                var user = context.Users.FirstOrDefault(n => n.Id == userId);

                var history = new History()
                {
                    HistoryTypeId = (int)BE.Enum.HistoryTypes.RemoveShooterFromCompetition,
                    ObjectId = competitionId,
                    Created = DateTime.Now.ToUniversalTime(),
                    Message = "User '{0}' left the competition.".Invariant(user.Nickname)
                };

                context.Histories.Add(history);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Stores one live shot for a user in a running competition and returns all of the
        /// shooter's shots sorted by timestamp together with the membership id. A resent shot with
        /// a known TransferShotId is not added again.
        /// </summary>
        public Tuple<List<Shot>, long> AddShot(long userId, long competitionId, ShotModel shot)
        {
            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                // The status filter is part of the query, so a competition that is not Running
                // gives a null shooter and the same "not a member" error as a missing membership.
                var shooter = context.CompetitionShooters.Include("Competition").FirstOrDefault(n => n.UserId == userId && n.CompetitionId == competitionId && n.Competition.CompetitionStatusId == (long)BE.Enum.CompetitionStatusType.Running);

                if (shooter == null)
                {
                    LogWarn("AddShot: The user isn't member of the competition anymore. CompetitionId: {0} ShooterId: {1} TransferShotId: '{2}'".Invariant(competitionId, userId, shot.TransferShotId));
                    throw new Exception("The user isn't member of the competition anymore.");
                }

                if (shooter.HasFinished)
                {
                    LogWarn("AddShot: The shooter has finished the competition. CompetitionId: {0} ShooterId: {1} TransferShotId: '{2}'".Invariant(competitionId, userId, shot.TransferShotId));
                    throw new Exception("The shooter finished the competition. You cannot add more shots!");
                }

                if (shooter.Competition.IsDeleted)
                {
                    LogWarn("AddShot: The competition doesn't exists anymore. The owner deleted the competition. CompetitionId: {0} ShooterId: {1} TransferShotId: '{2}'".Invariant(competitionId, userId, shot.TransferShotId));
                    throw new Exception("The competition doesn't exists anymore. The owner deleted the competition.");
                }

                // Existing shots are read through GetShots, which uses its own context, so they
                // serve only as an in-memory list here and are not tracked by this context.
                var shots = GetShots(shooter.Id);

                //check if already added
                if (shots.Any(n => n.TransferShotId == shot.TransferShotId))
                {
                    // A resent shot is treated as already stored: totals are recomputed from the
                    // stored shots and the same sorted list is returned, so a client can retry
                    // without creating duplicates.
                    LogWarn("AddShot: Couldn't add shot because the shot was added. CompetitionId: {0} ShooterId: {1}  TransferShotId: '{2}'".Invariant(competitionId, userId, shot.TransferShotId));

                    shots = shots.OrderBy(n => n.Timestamp.Ticks).ToList();

                    var allMatchShots = shots.Where(n => n.IsMatch == true).ToList();

                    if (allMatchShots.Any())
                    {
                        shooter.Total = Math.Round(allMatchShots.Sum(n => n.Value), 1);
                        shooter.CountOfShots = allMatchShots.Count;
                        shooter.TotalInnerTens = allMatchShots.Sum(n => n.IsInnerTen == false ? 0 : 1);
                        if (allMatchShots.Count >= shooter.Competition.CountOfShots)
                        {
                            shooter.HasFinished = true;
                        }
                    }
                  

                    context.SaveChanges();

                    return new Tuple<List<Shot>, long>(shots, shooter.Id);
                }

                // Once the first match shot exists, sighter shots are refused for the rest of the
                // competition.
                if (shots.Any(n => n.IsMatch == true) && shot.IsMatch == false)
                {
                    LogWarn("AddShot: Couldn't add sighter shot because the competition is in match mode. CompetitionId: {0} ShooterId: {1}  TransferShotId: '{2}'".Invariant(competitionId, userId, shot.TransferShotId));
                    throw new Exception("Couldn't add sighter shot because the competition is in match mode.");
                }

                if (shots.Any(n => n.IsMatch == true))
                {
                    // Match shots are refused once their count equals the competition's
                    // CountOfShots, e.g. the 61st shot of a 60-shot match.
                    if (shots.Count(n => n.IsMatch == true) == shooter.Competition.CountOfShots)
                    {
                        LogWarn("AddShot: Couldn't add match shot because the competition count is reached. CompetitionId: {0} ShooterId: {1} TransferShotId: '{2}'".Invariant(competitionId, userId, shot.TransferShotId));
                        throw new Exception("Couldn't add match shot because the competition count is reached.");
                    }
                }

                // Series are counted separately for match and sighter shots: the highest series of
                // the same kind is taken, or 1 when none exists. For example, with ten match shots
                // in series 1, the count reaches 10, 10 + 1 > 10 holds, and the new match shot
                // goes to series 2; with nine, it stays in series 1.
                int maxSerieNbr = shots.Any(n => n.IsMatch == shot.IsMatch) ? shots.Where(n => n.IsMatch == shot.IsMatch).Max(n => n.Serie) : 1;

                int nbr = 1;

                if (maxSerieNbr > 0)
                {
                    nbr = maxSerieNbr;
                    var countOfShotsInCurrentSerie = shots.Any(n => n.IsMatch == shot.IsMatch) ? shots.Where(n => n.IsMatch == shot.IsMatch).Count(n => n.Serie == maxSerieNbr) : 0;

                    if (countOfShotsInCurrentSerie + 1 > 10)
                    {
                        nbr = nbr + 1;
                    }
                }

                // Number counts all existing shots of both kinds plus one, so sighters and match
                // shots share one running number while series restart per kind.
                var currentShot = new Shot()
                {
                    Number = shots.Count + 1,
                    CompetitionShooterId = shooter.Id,
                    IsMatch = shot.IsMatch,
                    Value = shot.Result,
                    PositionX = shot.PositionX,
                    PositionY = shot.PositionY,
                    Timestamp = shot.Timestamp,
                    Serie = nbr,
                    IsInnerTen = shot.Result > 10.1,
                    TransferShotId = shot.TransferShotId
                };

                context.Shots.Add(currentShot);

                // A trace is stored only when it has more than two points; the points are
                // converted to ElementTraceLightModel and saved as one JSON string linked to the
                // new shot.
                if (shot.ElridexData != null && shot.ElridexData.Points != null && shot.ElridexData.Points.Count > 2)
                {
                    string data = JsonConvert.SerializeObject(shot.ElridexData.Points.Select(n => ElementTraceLightModel.Convert(n)).ToList());

                    var elridexData = new ElridexData()
                    {
                        Shot = currentShot,
                        Data = data
                    };

                    context.ElridexDatas.Add(elridexData);
                }

                // The new shot is appended to the in-memory list so the totals below include it
                // without another query.
                shots.Add(currentShot);

                shots = shots.OrderBy(n => n.Timestamp.Ticks).ToList();

                var allMatchShots2 = shots.Where(n => n.IsMatch == true).ToList();

                // Totals come only from match shots: with 10.4, 9.8 and 10.3 the Total is 30.5
                // after rounding to one decimal, CountOfShots is 3 and TotalInnerTens is 2. When
                // no match shots exist the shooter's totals are left unchanged.
                if (allMatchShots2.Any())
                {
                    shooter.Total = Math.Round(allMatchShots2.Sum(n => n.Value), 1);
                    shooter.CountOfShots = allMatchShots2.Count;
                    shooter.TotalInnerTens = allMatchShots2.Sum(n => n.IsInnerTen == false ? 0 : 1);
                    // HasFinished is set once the match count reaches CountOfShots; from then on
                    // AddShot, AddFile and AddRecordedShots all refuse this shooter.
                    if (allMatchShots2.Count >= shooter.Competition.CountOfShots)
                    {
                        shooter.HasFinished = true;
                    }
                }

                context.SaveChanges();
                return new Tuple<List<Shot>, long>(shots, shooter.Id);
            }
        }

        /// <summary>
        /// Reports whether any upload with this hash value has been stored; AddFile and
        /// AddRecordedShots record the hash for every file they accept.
        /// </summary>
        public bool ExistsFile(string fileHashValue)
        {
            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                var file = context.FileUploads.FirstOrDefault(n => n.HashValue == fileHashValue);
                return file != null;
            }
        }

        /// <summary>
        /// Replaces all of a shooter's shots with those parsed from an uploaded file and records
        /// the upload; returns the new shots sorted by timestamp and the membership id.
        /// </summary>
        public Tuple<List<Shot>, long> AddFile(long userId, long competitionId, string fileName, string fileHashValue, string fileContent)
        {
            // The content arrives as a Base64 string; it is decoded and parsed before any database
            // work, so a file that cannot be decoded or parsed fails without touching stored data.
            var fileStream = Convert.FromBase64String(fileContent);

            var provider = DependencyInjection.Container.Resolve<SaveShotProvider>();
            LoadResults loadResults = provider.Load(fileStream, fileName);

            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                var shooter = context.CompetitionShooters.Include("Competition").FirstOrDefault(n => n.UserId == userId && n.CompetitionId == competitionId && n.Competition.CompetitionStatusId == (long)BE.Enum.CompetitionStatusType.Running);

                if (shooter == null)
                {
                    LogWarn("AddShot: The user isn't member of the competition anymore. CompetitionId: {0} ShooterId: {1}".Invariant(competitionId, userId));
                    throw new Exception("The user isn't member of the competition anymore.");
                }

                if (shooter.HasFinished)
                {
                    LogWarn("AddRecordedShots: The shooter has finished the competition. CompetitionId: {0} ShooterId: {1}".Invariant(competitionId, userId));
                    throw new Exception("The shooter finished the competition. You cannot import more shots!");
                }

                if (shooter.Competition.IsDeleted)
                {
                    LogWarn("AddShot: The competition doesn't exists anymore. The owner deleted the competition. CompetitionId: {0} ShooterId: {1}".Invariant(competitionId, userId));
                    throw new Exception("The competition doesn't exists anymore. The owner deleted the competition.");
                }

                // All existing shots of the shooter are marked for deletion here; the deletion
                // takes effect only with the single SaveChanges at the end, together with the new
                // shots and the upload record.
                var shots = context.Shots.Where(n => n.CompetitionShooterId == shooter.Id).ToList();
                if (shots.Any())
                {
                    context.Shots.RemoveRange(shots);
                }

                int nbr = 1;

                //remove shooter shot cache
                shots.Clear();

                DependencyInjection.Container.Resolve<CalcProvider>();

                // Each parsed entry holds a list of readings; the first one whose Result is not -1
                // is taken as the shot.
                foreach (var item in loadResults.Shots)
                {
                    var shot = item.Value.FirstOrDefault(n => n.Result != -1);

                    // Import stops silently once the match count equals the competition's
                    // CountOfShots, so extra shots in the file are dropped rather than raising an
                    // error.
                    if (shots.Any(n => n.IsMatch == true))
                    {
                        if (shots.Count(n => n.IsMatch == true) == shooter.Competition.CountOfShots)
                        {
                            break;
                        }
                    }

                    // Same series rule as AddShot: a new series starts for the shot's kind when
                    // the current highest series of that kind already holds ten shots.
                    int maxSerieNbr = shots.Any(n => n.IsMatch == shot.IsMatch) ? shots.Where(n => n.IsMatch == shot.IsMatch).Max(n => n.Serie) : 1;

                    nbr = 1;

                    if (maxSerieNbr > 0)
                    {
                        nbr = maxSerieNbr;
                        var countOfShotsInCurrentSerie = shots.Any(n => n.IsMatch == shot.IsMatch) ? shots.Where(n => n.IsMatch == shot.IsMatch).Count(n => n.Serie == maxSerieNbr) : 0;

                        if (countOfShotsInCurrentSerie + 1 > 10)
                        {
                            nbr = nbr + 1;
                        }
                    }

                    // When the reading carries an AnlagenShot, its result, position and time are
                    // stored instead of the reading's own values.
                    var currentShot = new Shot()
                    {
                        Number = shots.Count + 1,
                        CompetitionShooterId = shooter.Id,
                        IsMatch = shot.IsMatch,
                        Value = (shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result),
                        PositionX = (shot.AnlagenShot != null ? shot.AnlagenShot.X : shot.X),
                        PositionY = (shot.AnlagenShot != null ? shot.AnlagenShot.Y : shot.Y),
                        Timestamp = (shot.AnlagenShot != null ? shot.AnlagenShot.Time : shot.Time),
                        Serie = nbr,
                        IsInnerTen = shot.Result > 10.1
                    };

                    context.Shots.Add(currentShot);

                    // All readings of the entry, not only the chosen one, are serialized as the
                    // trace when there are more than two of them.
                    if (item.Value.Count > 2)
                    {
                        string data = JsonConvert.SerializeObject(item.Value.Select(n => ElementTraceLightModel.Convert(n)).ToList());

                        var elridexData = new ElridexData()
                        {
                            Shot = currentShot,
                            Data = data
                        };

                        context.ElridexDatas.Add(elridexData);
                    }

                    shots.Add(currentShot);
                }

                // Shots are sorted by timestamp before totals are built and before return, while
                // Number keeps the order in which the file listed them.
                shots = shots.OrderBy(n => n.Timestamp.Ticks).ToList();

                var allMatchShots = shots.Where(n => n.IsMatch == true).ToList();

                if (allMatchShots.Any())
                {
                    shooter.Total = Math.Round(allMatchShots.Sum(n => n.Value), 1);
                    shooter.CountOfShots = allMatchShots.Count;
                    shooter.TotalInnerTens = allMatchShots.Sum(n => n.IsInnerTen == false ? 0 : 1);
                    if (allMatchShots.Count >= shooter.Competition.CountOfShots)
                    {
                        shooter.HasFinished = true;
                    }
                }

                // The upload row ties the file name and hash to the membership, which is what
                // ExistsFile later looks up.
                var fu = new FileUpload()
                {
                    CompetitionShooterId = shooter.Id,
                    FileName = fileName,
                    HashValue = fileHashValue,
                    Created = DateTime.Now.ToUniversalTime(),
                    IsDeleted = false
                };

                context.FileUploads.Add(fu);

                // One SaveChanges commits the deletions, new shots, traces, shooter totals and
                // upload row together.
                context.SaveChanges();
                return new Tuple<List<Shot>, long>(shots, shooter.Id);
            }
        }

        /// <summary>
        /// Same replace-and-record flow as AddFile, but takes shots already parsed by the caller as
        /// ShotModel items and stores no trace data.
        /// </summary>
        public Tuple<List<Shot>, long> AddRecordedShots(long userId, long competitionId, List<ShotModel> recordedShots, string fileName, string fileHashValue)
        {
            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                var shooter = context.CompetitionShooters.Include("Competition").FirstOrDefault(n => n.UserId == userId && n.CompetitionId == competitionId && n.Competition.CompetitionStatusId == (long)BE.Enum.CompetitionStatusType.Running);

                if (shooter == null)
                {
                    LogWarn("AddShot: The user isn't member of the competition anymore. CompetitionId: {0} ShooterId: {1}".Invariant(competitionId, userId));
                    throw new Exception("The user isn't member of the competition anymore.");
                }

                if (shooter.HasFinished)
                {
                    LogWarn("AddRecordedShots: The shooter has finished the competition. CompetitionId: {0} ShooterId: {1}".Invariant(competitionId, userId));
                    throw new Exception("The shooter finished the competition. You cannot import more shots!");
                }

                if (shooter.Competition.IsDeleted)
                {
                    LogWarn("AddShot: The competition doesn't exists anymore. The owner deleted the competition. CompetitionId: {0} ShooterId: {1}".Invariant(competitionId, userId));
                    throw new Exception("The competition doesn't exists anymore. The owner deleted the competition.");
                }

                // Existing shots are deleted and the in-memory list cleared, so the series and
                // numbering start over from the recorded list alone.
                var shots = context.Shots.Where(n => n.CompetitionShooterId == shooter.Id).ToList();
                if (shots.Any())
                {
                    context.Shots.RemoveRange(shots);
                }

                int nbr = 1;

                //remove shooter shot cache
                shots.Clear();

                foreach (var item in recordedShots)
                {
                    //stop when count is reached
                    if (shots.Any(n => n.IsMatch == true))
                    {
                        if (shots.Count(n => n.IsMatch == true) == shooter.Competition.CountOfShots)
                        {
                            break;
                        }
                    }

                    // Series are kept per kind as in AddShot: ten shots fill a series, the
                    // eleventh of the same kind starts the next one.
                    int maxSerieNbr = shots.Any(n => n.IsMatch == item.IsMatch) ? shots.Where(n => n.IsMatch == item.IsMatch).Max(n => n.Serie) : 1;

                    nbr = 1;

                    if (maxSerieNbr > 0)
                    {
                        nbr = maxSerieNbr;
                        var countOfShotsInCurrentSerie = shots.Any(n => n.IsMatch == item.IsMatch) ? shots.Where(n => n.IsMatch == item.IsMatch).Count(n => n.Serie == maxSerieNbr) : 0;

                        if (countOfShotsInCurrentSerie + 1 > 10)
                        {
                            nbr = nbr + 1;
                        }
                    }

                    var currentShot = new Shot()
                    {
                        Number = shots.Count + 1,
                        CompetitionShooterId = shooter.Id,
                        IsMatch = item.IsMatch,
                        Value = item.Result,
                        PositionX = item.PositionX,
                        PositionY = item.PositionY,
                        Timestamp = item.Timestamp,
                        Serie = nbr,
                        IsInnerTen = item.Result > 10.1
                    };

                    context.Shots.Add(currentShot);
                    // Each shot is added to the list straight away so the count check and series
                    // rule for the next item see it.
                    shots.Add(currentShot);
                }

                // Totals and HasFinished follow the same match-only rule as in AddShot and
                // AddFile, computed over the imported shots only.
                shots = shots.OrderBy(n => n.Timestamp.Ticks).ToList();

                var allMatchShots = shots.Where(n => n.IsMatch == true).ToList();

                if (allMatchShots.Any())
                {
                    shooter.Total = Math.Round(allMatchShots.Sum(n => n.Value), 1);
                    shooter.CountOfShots = allMatchShots.Count;
                    shooter.TotalInnerTens = allMatchShots.Sum(n => n.IsInnerTen == false ? 0 : 1);
                    if (allMatchShots.Count >= shooter.Competition.CountOfShots)
                    {
                        shooter.HasFinished = true;
                    }
                }

                var fu = new FileUpload()
                {
                    CompetitionShooterId = shooter.Id,
                    FileName = fileName,
                    HashValue = fileHashValue,
                    Created = DateTime.Now.ToUniversalTime(),
                    IsDeleted = false
                };

                context.FileUploads.Add(fu);

                // Deletions, new shots, totals and the upload row are committed in one
                // SaveChanges.
                context.SaveChanges();
                return new Tuple<List<Shot>, long>(shots, shooter.Id);
            }
        }

        /// <summary>
        /// Returns all shots of one membership, both sighters and match shots, in the order the
        /// query returns them; AddShot relies on it for its duplicate check and series numbering.
        /// </summary>
        public List<Shot> GetShots(long competitionShooterId)
        {

            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();

            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                context.BeginReadUncommited();
                context.Configuration.LazyLoadingEnabled = false;
                var shots = context.Shots.Where(n => n.CompetitionShooterId == competitionShooterId).ToList();
                // The stopwatch is stopped right after the query, so the printed time covers only
                // the read and not the cleanup.
                stopwatch.Stop();
                context.EndReadUncommited(false);
               


                Console.WriteLine("GetShots => ElapsedMilliseconds: {0}ms".Invariant(stopwatch.ElapsedMilliseconds));

                return shots;
            }
        }

        /// <summary>
        /// Checks for at least one match shot of a membership without loading any shot rows, and
        /// prints how long the check took.
        /// </summary>
        public bool HasMatchShots(long competitionShooterId)
        {


            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();
            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                context.BeginReadUncommited();
                context.Configuration.LazyLoadingEnabled = false;
                var exists = context.Shots.Any(n => n.CompetitionShooterId == competitionShooterId && n.IsMatch == true);

                stopwatch.Stop();
                context.EndReadUncommited(false);



                Console.WriteLine("HasMatchShots => ElapsedMilliseconds: {0}ms".Invariant(stopwatch.ElapsedMilliseconds));

                return exists;               

            }
        }

        /// <summary>
        /// Returns the stored trace of one shot, or null when none was saved, which happens
        /// whenever the shot had two or fewer trace points.
        /// </summary>
        public ElridexData GetElridexData(long shotId)
        {
            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();

            using (CompetitionSystemContext context = new CompetitionSystemContext())
            {
                context.BeginReadUncommited();
                context.Configuration.LazyLoadingEnabled = false;
                var data = context.ElridexDatas.FirstOrDefault(n => n.ShotId == shotId);
                stopwatch.Stop();

                context.EndReadUncommited(false);


            // The elapsed time is printed while the context is still open, after the stopwatch was
            // stopped following the query.
            Console.WriteLine("GetElridexData => ElapsedMilliseconds: {0}ms".Invariant(stopwatch.ElapsedMilliseconds));

                return data;
            }
        }
        #endregion
    }
}
