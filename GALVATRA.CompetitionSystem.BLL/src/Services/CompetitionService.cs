/*
 * Manages competition records through a database context: creation, owner-checked update and soft
 * delete, time-based status transitions, paged listings and the ranking of shooters. Each method
 * opens its own CompetitionSystemContext, turns lazy loading off so that only navigations named in
 * Include are loaded, and disposes the context before returning. Create and Update save the
 * competition, then add a History row and save again, and finally reload the result through
 * GetById in a fresh context. The two transition methods first collect matching ids and then
 * change each competition in its own context. CalculateRank loads the shooters, computes averages
 * and placements, saves them and returns the shooters whose placement changed.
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
    /// Every public method here works with a context it creates and disposes, so entities it
    /// returns are detached from any context once the method ends.
    /// </summary>
    public class CompetitionService : BaseService
    {
        #region Methods

        /// <summary>
        /// Returns null when no competition has the id; otherwise the entity comes with its
        /// shooters, country and status already loaded.
        /// </summary>
        public Competition GetById(long competitionId)
        {
            using (var ctx = new CompetitionSystemContext())
            {
                // With lazy loading off, navigation properties not named in Include stay unloaded,
                // and they cannot be filled later because the context is disposed on return.
                ctx.Configuration.LazyLoadingEnabled = false;

                var competition = ctx.Competitions.Include("CompetitionShooters")
                    .Include("Country")
                    .Include("CompetitionStatus")
                    .FirstOrDefault(n => n.Id == competitionId);

                return competition;
            }
        }

        public Competition Create(CompetitionModel competitionModel)
        {
            long competitionId = 0;

            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                // Creation is refused when a competition already carries the model's Id.
                var competition = ctx.Competitions.FirstOrDefault(n => n.Id == competitionModel.Id);

                if (competition != null)
                {
                    throw new Exception("A competition with the same Id '{0}' exists.".Invariant(competitionModel.Id));
                }

                // Created and Modified are stored in UTC. IdHash is first built from the model's
                // Id and is replaced once the saved Id is known.
                competition = new Competition
                {
                    Name = competitionModel.Name,
                    CompetitionTypeId = (byte)competitionModel.CompetitionType,
                    CompetitionStatusId = competitionModel.StatusId,
                    Created = DateTime.Now.ToUniversalTime(),
                    Modified = DateTime.Now.ToUniversalTime(),
                    MaxCountOfShooters = competitionModel.MaxCountOfShooters,
                    OwnerUserId = competitionModel.OwnerId,
                    StartDate = competitionModel.StartDate,
                    EndDate = competitionModel.EndDate,
                    Discipline = competitionModel.DisciplineId,
                    CountOfShots = (byte)competitionModel.CountOfShots,
                    IdHash = competitionModel.Id.ToString().GetMD5Hash(),
                    CountryId = competitionModel.NationId
                };

                ctx.Competitions.Add(competition);
                ctx.SaveChanges();
                // The Id is read only after SaveChanges, because it is the value the save assigns
                // to the new row.
                competitionId = competition.Id;
                // IdHash is recomputed from the saved Id. This change is written by the
                // SaveChanges below, together with the History row.
                competition.IdHash = competition.Id.ToString().GetMD5Hash();

                var h = new History
                {
                    HistoryTypeId = (int)BE.Enum.HistoryTypes.CreateCompetiton,
                    ObjectId = competition.Id,
                    Created = DateTimeOffset.Now.ToUniversalTime(),
                    Message = "Competition successfully created."
                };

                ctx.Histories.Add(h);
                ctx.SaveChanges();
            }

            // Reloading through GetById returns the competition with its includes, since the
            // context used here is already disposed.
            return GetById(competitionId);
        }

        public void Delete(long competitionId, long userId)
        {
            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                var competition = ctx.Competitions.FirstOrDefault(n => n.Id == competitionId);

                if (competition == null)
                {
                    throw new Exception("Couldn't find the competition with Id '{0}'.".Invariant(competitionId));
                }

                // Only the owner may delete; any other user gets an exception before anything
                // changes.
                if (competition.OwnerUserId != userId)
                {
                    throw new Exception("The user isn't allowed to delete the competition.");
                }

                // A public competition that is Running or Finished cannot be deleted while another
                // user has at least one shot in it. Shooters with no shots, and the owner's own
                // shots, do not block the delete.
                if (competition.CompetitionTypeId == (byte)BE.Enum.CompetitionType.Public)
                {
                    if (competition.CompetitionStatusId == (byte)BE.Enum.CompetitionStatusType.Running ||
                        competition.CompetitionStatusId == (byte)BE.Enum.CompetitionStatusType.Finished)
                    {
                        var shooter = ctx.CompetitionShooters.Include("Shots")
                            .Any(n => n.CompetitionId == competitionId && n.UserId != userId && n.Shots.Any());

                        if (shooter)
                        {
                            throw new Exception("You cannot delete the competition because the competition has other active shooters.");
                        }
                    }
                }

                // A private competition that is Running cannot be deleted while any other user is
                // registered in it, whether or not that user has shots.
                if (competition.CompetitionTypeId == (byte)BE.Enum.CompetitionType.Private)
                {
                    if (competition.CompetitionStatusId == (byte)BE.Enum.CompetitionStatusType.Running)
                    {
                        var shooter = ctx.CompetitionShooters.Any(n => n.CompetitionId == competitionId && n.UserId != userId);
                        if (shooter)
                        {
                            throw new Exception("You cannot delete the competition because the competition has other active shooters.");
                        }
                    }
                }

                // The delete is soft: the row remains and is only flagged. The listing methods
                // skip it through their IsDeleted filter.
                competition.IsDeleted = true;
                competition.DeletedOn = DateTime.Now.ToUniversalTime();
                competition.DeletedBy = userId.ToString();
                // The soft delete is saved before the history step, so it stays in place even if
                // that later step fails.
                ctx.SaveChanges();

                // The deleting user is loaded only to put their Nickname into the history message.
                var u = ctx.Users.FirstOrDefault(n => n.Id == userId);
                var history = new History
                {
                    HistoryTypeId = (int)BE.Enum.HistoryTypes.DeleteCompetition,
                    ObjectId = competitionId,
                    Created = DateTime.Now.ToUniversalTime(),
                    Message = "User '{0}' deleted the competition.".Invariant(u.Nickname)
                };

                ctx.Histories.Add(history);
                ctx.SaveChanges();
            }
        }

        public Competition Update(CompetitionModel competitionModel, long userId)
        {
            long competitionId = 0;
            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                var competition = ctx.Competitions.FirstOrDefault(n => n.Id == competitionModel.Id);

                if (competition == null)
                {
                    throw new Exception("Couldn't find the competition with Id '{0}'.".Invariant(competitionModel.Id));
                }

                // Only the owner may modify the competition. OwnerUserId, Created and IdHash are
                // never taken from the model.
                if (competition.OwnerUserId != userId)
                {
                    throw new Exception("The user hasn't rights to modify the competition.");
                }

                competition.Name = competitionModel.Name;
                competition.CountOfShots = (byte)competitionModel.CountOfShots;
                competition.CompetitionTypeId = (byte)competitionModel.CompetitionType;
                competition.MaxCountOfShooters = competitionModel.MaxCountOfShooters;
                competition.StartDate = competitionModel.StartDate;
                competition.EndDate = competitionModel.EndDate;
                competition.Discipline = competitionModel.DisciplineId;
                competition.CountryId = competitionModel.NationId;

                // Status is derived from the new dates against the current UTC time. A start still
                // in the future gives NotStarted.
                if (competition.StartDate > DateTime.Now.ToUniversalTime())
                {
                    competition.CompetitionStatusId = (byte)BE.Enum.CompetitionStatusType.NotStarted;
                }

                // This check runs second, so an end date in the past gives Finished even if the
                // start check matched. When neither date matches, the stored status is kept.
                if (competition.EndDate < DateTime.Now.ToUniversalTime())
                {
                    competition.CompetitionStatusId = (byte)BE.Enum.CompetitionStatusType.Finished;
                }

                competition.Modified = DateTime.Now.ToUniversalTime();

                ctx.SaveChanges();
                competitionId = competition.Id;

                // The user is read only for the Nickname in the history message. ObjectId is taken
                // from the model's Id, which equals competitionId here.
                var u = ctx.Users.FirstOrDefault(n => n.Id == userId);
                var history = new History
                {
                    HistoryTypeId = (int)BE.Enum.HistoryTypes.UpdateCompetition,
                    ObjectId = competitionModel.Id,
                    Created = DateTime.Now.ToUniversalTime(),
                    Message = "User '{0}' modified the competition.".Invariant(u.Nickname)
                };

                ctx.Histories.Add(history);
                ctx.SaveChanges();
            }

            return GetById(competitionId);
        }

        public void SetCompetitionsFromNotStartetToRunning()
        {
            // One timestamp is taken up front. It is used both in the query and as the Created
            // time of every history row this run writes.
            var currentDate = DateTime.Now.ToUniversalTime();
            var competitionIds = new List<long>();

            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                // Selects competitions still NotStarted whose StartDate has passed; e.g. a start
                // at 09:00 is picked up by any run at 09:00 or later.
                competitionIds = ctx.Competitions.Where(n => n.CompetitionStatusId == (int)BE.Enum.CompetitionStatusType.NotStarted && n.StartDate <= currentDate)
                    .Select(n => n.Id)
                    .ToList();

                // With nothing to change, the method returns before doing any per-competition
                // work.
                if (!competitionIds.Any())
                {
                    return;
                }
            }

            foreach (var competitionId in competitionIds)
            {
                // Each competition is changed in its own context and saved on its own, so an error
                // on one leaves the earlier ones already saved.
                using (var ctx = new CompetitionSystemContext())
                {
                    ctx.Configuration.LazyLoadingEnabled = false;

                    var competition = ctx.Competitions.FirstOrDefault(n => n.Id == competitionId);

                    if (competition == null)
                    {
                        continue;
                    }

                    // The status is checked again because it may have changed since the ids were
                    // collected. The history row and the status change go out in one SaveChanges.
                    if (competition.CompetitionStatusId == (int)BE.Enum.CompetitionStatusType.NotStarted)
                    {
                        competition.CompetitionStatusId = (int)BE.Enum.CompetitionStatusType.Running;
                    }

                    var history = new History
                    {
                        HistoryTypeId = (int)BE.Enum.HistoryTypes.CompetitionStatusChanged,
                        ObjectId = competitionId,
                        Created = currentDate,
                        Message = "Status changed from '{0}' to '{1}'.".Invariant(BE.Enum.CompetitionStatusType.NotStarted, BE.Enum.CompetitionStatusType.Running)
                    };

                    ctx.Histories.Add(history);
                    ctx.SaveChanges();
                }
            }
        }

        public void SetCompetitionsFromRunningToFinished()
        {
            var currentDate = DateTime.Now.ToUniversalTime();
            var competitionIds = new List<long>();

            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                // Same pattern as the NotStarted pass, this time for Running competitions whose
                // EndDate has passed.
                competitionIds = ctx.Competitions.Where(n => n.CompetitionStatusId == (int)BE.Enum.CompetitionStatusType.Running && n.EndDate <= currentDate)
                    .Select(n => n.Id)
                    .ToList();

                if (!competitionIds.Any())
                {
                    return;
                }
            }

            foreach (var competitionId in competitionIds)
            {
                using (var ctx = new CompetitionSystemContext())
                {
                    ctx.Configuration.LazyLoadingEnabled = false;

                    var competition = ctx.Competitions.FirstOrDefault(n => n.Id == competitionId);

                    if (competition == null)
                    {
                        continue;
                    }

                    // The status is checked again after reloading, because another caller may have
                    // changed it between the two reads.
                    if (competition.CompetitionStatusId == (int)BE.Enum.CompetitionStatusType.Running)
                    {
                        competition.CompetitionStatusId = (int)BE.Enum.CompetitionStatusType.Finished;
                    }

                    var history = new History
                    {
                        HistoryTypeId = (int)BE.Enum.HistoryTypes.CompetitionStatusChanged,
                        ObjectId = competitionId,
                        Created = currentDate,
                        Message = "Status changed from '{0}' to '{1}'.".Invariant(BE.Enum.CompetitionStatusType.Running, BE.Enum.CompetitionStatusType.Finished)
                    };

                    ctx.Histories.Add(history);
                    ctx.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Writes any status byte as given. No ownership check is made and no history row is
        /// written.
        /// </summary>
        public void SetStatus(long competitionId, byte competitionStatusId)
        {
            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                var competition = ctx.Competitions.FirstOrDefault(n => n.Id == competitionId);

                if (competition == null)
                {
                    throw new Exception("Couldn't find a competition with Id '{0}'.".Invariant(competitionId));
                }

                competition.CompetitionStatusId = competitionStatusId;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Returns Item1 as the number of all matching rows and Item2 as one page of them.
        /// pageIndex is zero-based: pageIndex 2 with pageSize 10 skips 20 rows and takes rows 21 to
        /// 30.
        /// </summary>
        public Tuple<int, List<Competition>> GetAvailableCompetitions(long userId, int pageIndex, int pageSize, CompetitionSearchFilter filter)
        {
            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                // Matches public competitions plus the caller's own private ones, but only Running
                // and not deleted ones. A Status filter of -1 or a Discipline filter of -1 means
                // no filter, and an empty Name means no name filter; Name matches on a substring.
                var competitionCount = ctx.Competitions.Count(n => ((n.CompetitionTypeId == (int)BE.Enum.CompetitionType.Public
                        || (n.CompetitionTypeId == (int)BE.Enum.CompetitionType.Private && n.OwnerUserId == userId))
                    && n.CompetitionStatusId == (int)BE.Enum.CompetitionStatusType.Running
                    && !n.IsDeleted)

                    && (filter.Status == -1 ? true : n.CompetitionStatusId == (byte)filter.Status)
                    && (filter.Discipline == -1 ? true : n.Discipline == (byte)filter.Discipline)
                    && (string.IsNullOrEmpty(filter.Name) ? true : n.Name.Contains(filter.Name)));

                // Uses the same predicate as the count so that Item1 and the paging agree. Results
                // are ordered by StartDate, earliest first.
                var competitions = ctx.Competitions.Include("CompetitionShooters")
                    .Include("Country")
                    .Include("CompetitionStatus")
                    .Where(n => ((n.CompetitionTypeId == (int)BE.Enum.CompetitionType.Public
                        || (n.CompetitionTypeId == (int)BE.Enum.CompetitionType.Private && n.OwnerUserId == userId))
                    && n.CompetitionStatusId == (int)BE.Enum.CompetitionStatusType.Running
                    && !n.IsDeleted)

                    && (filter.Status == -1 ? true : n.CompetitionStatusId == (byte)filter.Status)
                    && (filter.Discipline == -1 ? true : n.Discipline == (byte)filter.Discipline)
                    && (string.IsNullOrEmpty(filter.Name) ? true : n.Name.Contains(filter.Name)))
                    .OrderBy(n => n.StartDate)
                    .Skip(pageIndex * pageSize)
                    .Take(pageSize)
                    .ToList();

                return new Tuple<int, List<Competition>>(competitionCount, competitions);
            }
        }

        public Tuple<int, List<Competition>> GetMyCompetitions(long userId, int pageIndex, int pageSize, CompetitionSearchFilter filter)
        {
            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                // Lists the caller's own non-deleted competitions in any status, with the same
                // optional filters as the other listings.
                var competitionCount = ctx.Competitions.Count(n => n.OwnerUserId == userId
                    && !n.IsDeleted

                    && (filter.Status == -1 ? true : n.CompetitionStatusId == (byte)filter.Status)
                    && (filter.Discipline == -1 ? true : n.Discipline == (byte)filter.Discipline)
                    && (string.IsNullOrEmpty(filter.Name) ? true : n.Name.Contains(filter.Name)));

                var competitions = ctx.Competitions.Include("CompetitionShooters")
                    .Include("Country")
                    .Include("CompetitionStatus")
                    .Where(n => n.OwnerUserId == userId
                    && !n.IsDeleted

                    && (filter.Status == -1 ? true : n.CompetitionStatusId == (byte)filter.Status)
                    && (filter.Discipline == -1 ? true : n.Discipline == (byte)filter.Discipline)
                    && (string.IsNullOrEmpty(filter.Name) ? true : n.Name.Contains(filter.Name)))
                    .OrderBy(n => n.Created)
                    .Skip(pageIndex * pageSize)
                    .Take(pageSize)
                    .ToList();

                return new Tuple<int, List<Competition>>(competitionCount, competitions);
            }
        }

        public Tuple<int, List<Competition>> GetArchivedCompetitions(long userId, int pageIndex, int pageSize, CompetitionSearchFilter filter)
        {
            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                // Lists finished, non-deleted competitions of every owner and type. A Status
                // filter other than -1 or Finished therefore yields an empty result.
                var competitionCount = ctx.Competitions.Count(n => !n.IsDeleted
                    && n.CompetitionStatusId == (int)BE.Enum.CompetitionStatusType.Finished

                    && (filter.Status == -1 ? true : n.CompetitionStatusId == (byte)filter.Status)
                    && (filter.Discipline == -1 ? true : n.Discipline == (byte)filter.Discipline)
                    && (string.IsNullOrEmpty(filter.Name) ? true : n.Name.Contains(filter.Name)));

                var competitions = ctx.Competitions.Include("CompetitionShooters")
                    .Include("Country")
                    .Include("CompetitionStatus")
                    .Where(n => !n.IsDeleted
                        && n.CompetitionStatusId == (int)BE.Enum.CompetitionStatusType.Finished

                        && (filter.Status == -1 ? true : n.CompetitionStatusId == (byte)filter.Status)
                        && (filter.Discipline == -1 ? true : n.Discipline == (byte)filter.Discipline)
                        && (string.IsNullOrEmpty(filter.Name) ? true : n.Name.Contains(filter.Name)))
                    .OrderByDescending(n => n.Id)
                    .Skip(pageIndex * pageSize)
                    .Take(pageSize)
                    .ToList();

                return new Tuple<int, List<Competition>>(competitionCount, competitions);
            }
        }

        public List<CompetitionShooter> GetShooters(long competitionId)
        {
            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                // Loads every shooter of the competition, with the user, the user's country and
                // the shots, ordered by stored Placement ascending.
                var shooters = ctx.CompetitionShooters.Include("User")
                    .Include("User.Country")
                    .Include("Shots")
                    .Where(n => n.CompetitionId == competitionId)
                    .OrderBy(n => n.Placement)
                    .ToList();

                return shooters;
            }
        }

        public List<CompetitionShooter> CalculateRank(long competitionId)
        {
            using (var ctx = new CompetitionSystemContext())
            {
                ctx.Configuration.LazyLoadingEnabled = false;

                // The shooter and competition reads happen between BeginReadUncommited and
                // EndReadUncommited; everything after that works on the loaded entities.
                ctx.BeginReadUncommited();

                // Only shooters with at least one shot where IsMatch is true are ranked. All other
                // shooters keep the placement they already have.
                var shooters = ctx.CompetitionShooters.Include("Shots")
                    .Where(n => n.CompetitionId == competitionId && n.Shots.Any(m => m.IsMatch))
                    .ToList();

                var competition = ctx.Competitions.FirstOrDefault(n => n.Id == competitionId);

                ctx.EndReadUncommited(false);

                foreach (var shooter in shooters.OrderByDescending(n => n.CountOfShots).ThenByDescending(n => n.Total))
                {
                    // The average is rounded to three decimals; e.g. a Total of 95.4 over 10 shots
                    // gives 9.54. Exact equality of these rounded values is what later defines a
                    // tie.
                    shooter.AverageOfShot = Math.Round(shooter.Total / (double)shooter.CountOfShots, 3);
                }

                var listShooters = new List<CompetitionShooter>();
                // The array is sorted ascending, so the loop below walks it from the end to visit
                // the best average first and give it position 1.
                var shootersSorted = shooters.OrderBy(n => n.AverageOfShot).ToArray();
                var position = 1;

                // Place hands out consecutive positions starting at 1. A shooter is added to the
                // returned list only when its stored Placement differs from the new one.
                void Place(CompetitionShooter shooter)
                {
                    if (shooter.Placement != position)
                    {
                        listShooters.Add(shooter);
                    }

                    shooter.Placement = position;
                    position += 1;
                }

                for (int i = (shootersSorted.Length - 1); i >= 0; i--)
                {
                    var currentShooter = shootersSorted[i];

                    // Finds every other shooter with exactly the same average. Equal averages sit
                    // next to each other in the sorted array, which the index skips further down
                    // depend on.
                    var sameAverageShooters = shootersSorted.Where(n => n.AverageOfShot == currentShooter.AverageOfShot && n.Id != currentShooter.Id)
                        .ToList();

                    if (!sameAverageShooters.Any())
                    {
                        Place(currentShooter);
                    }

                    else
                    {
                        sameAverageShooters.Add(currentShooter);
                        // The tied group is ordered by CountOfShots descending. When no series
                        // breaks the tie, this is the order in which the group is placed.
                        sameAverageShooters = sameAverageShooters.OrderByDescending(n => n.CountOfShots).ToList();

                        // Integer division gives the number of full ten-shot series; e.g. 60 shots
                        // give 6 and 25 shots give 2. Under 10 shots the result is 0, the series
                        // loop never runs, and the tie is decided by group order.
                        var maxSeries = competition.CountOfShots / 10;

                        // For each tied shooter this keeps the per-series values returned by
                        // Series, keyed by series number. The lookup below throws if a shooter
                        // lacks an entry for a series.
                        var rankedShooters = sameAverageShooters.ToDictionary(x => x, y => y.Series(maxSeries));
                        var placed = false;

                        // Series are compared from the last one backwards, so the final series
                        // decides first and earlier series are used only while ties remain.
                        for (int serieNbr = maxSeries; serieNbr > 0; serieNbr--)
                        {
                            // Tied shooters are grouped by their value in this series; a group
                            // with more than one shooter means the tie is still unbroken.
                            var rankedShooter = new Dictionary<double, List<CompetitionShooter>>();

                            foreach (var item in rankedShooters)
                            {
                                var serieValue = item.Value.First(n => n.Key == serieNbr).Value;
                                if (!rankedShooter.ContainsKey(serieValue))
                                    rankedShooter.Add(serieValue, new List<CompetitionShooter> { item.Key });
                                else
                                    rankedShooter[serieValue].Add(item.Key);
                            }

                            // The tie is settled only when every shooter has a distinct value in
                            // this series. They are then placed from the highest value down; e.g.
                            // values 97 and 95 give positions p and p+1.
                            if (!rankedShooter.Values.Any(n => n.Count > 1))
                            {
                                foreach (var item in rankedShooter.OrderByDescending(n => n.Key))
                                {
                                    Place(item.Value.First());
                                }

                                // The loop's own i-- already counts the current shooter, so the
                                // index skips only the remaining members of the group. For a group
                                // of 3 at i = 7, i becomes 5 and then 4.
                                i -= (rankedShooter.Count - 1);
                                placed = true;
                                break;

                            }
                        }

                        if (!placed)
                        {
                            // No series breaks the tie: they are placed in the group's order.
                            foreach (var tiedShooter in sameAverageShooters)
                            {
                                Place(tiedShooter);
                            }

                            // The same skip applies when the group is placed in CountOfShots
                            // order.
                            i -= (sameAverageShooters.Count - 1);
                        }
                    }
                }

                // The shooters loaded at the top are still tracked by this context, so one save
                // stores every new average and placement.
                ctx.SaveChanges();

                // Only shooters whose placement changed are returned, not the full ranking.
                return listShooters;
            }
        }
        #endregion Methods
    }
}
