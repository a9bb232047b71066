/*
 * Updates each shooter's per-discipline rating number after a finished competition, in an
 * Elo-style scheme. CalculateCompetitions finds finished competitions whose EloCalculationFinished
 * flag is still false and passes each id to CalculateEloNumberForCompetition. That method loads or
 * creates a number for every finished shooter in the competition's discipline. It then rates each
 * pair of shooters once and records one EloNumberCompetition for each shooter and opponent. All
 * records, the changed numbers and the flag are saved together at the end.
 */
using GALVATRA.CompetitionSystem.BLL.BE;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALVATRA.CompetitionSystem.BLL.Services
{
    public class EloNumberService : BaseService
    {
        public void CalculateCompetitions()
        {
            using (var db = new CompetitionSystemContext())
            {
                db.BeginReadUncommited();
                // Selects competitions that are Finished but not yet flagged as calculated; each
                // one is then handled by its own call, which opens its own context.
                var result = db.Competitions.Where(n => n.CompetitionStatusId == (int)BE.Enum.CompetitionStatusType.Finished && n.EloCalculationFinished == false);
                db.EndReadUncommited();

                foreach (var item in result)
                {
                    // The return value is ignored, so a competition rejected there keeps its flag
                    // false and is selected again on the next run.
                    this.CalculateEloNumberForCompetition(item.Id);
                }
            }
        }

        /// <summary>
        /// Returns false when the competition is missing, is not Finished, or has exactly one
        /// finished shooter. Otherwise it applies the rating changes, marks the competition
        /// calculated and returns true.
        /// </summary>
        public bool CalculateEloNumberForCompetition(long competitionId)
        {
            using (var db = new CompetitionSystemContext())
            {
                db.BeginReadUncommited();
                var competition = db.Competitions.FirstOrDefault(n => n.Id == competitionId);
                if (competition == null || competition.CompetitionStatusId != (int)BE.Enum.CompetitionStatusType.Finished)
                {
                    return false;
                }

                // Only shooters with HasFinished set take part. With none, the loops below do
                // nothing and the competition is still marked calculated.
                var competitionShooters = db.CompetitionShooters.Where(n => n.CompetitionId == competitionId && n.HasFinished == true).ToList();
                if(competitionShooters.Count == 1)
                {
                    return false;
                }
                db.EndReadUncommited();

                var eloNumberCollection = new List<EloNumber>();
                // Ordering by Placement puts better-placed shooters first, so on the first visit
                // of a pair (cnt below j), A is placed before or tied with B.
                foreach (var shooter in competitionShooters.OrderBy(n => n.Placement))
                {
                    var eloNumber = db.EloNumbers.FirstOrDefault(n => n.UserId == shooter.UserId && n.Discipline == competition.Discipline);

                    // Create a new EloNumber
                    if (eloNumber == null)
                    {
                        // A shooter with no number in this discipline starts at 100. The row is
                        // saved at once so that its Id exists for the EloNumberCompetition rows
                        // written later.
                        eloNumber = new EloNumber()
                        {
                            UserId = shooter.UserId,
                            Discipline = competition.Discipline,
                            Number = 100,
                            Created = DateTime.Now.ToUniversalTime(),
                            IsDeleted = false
                        };
                        db.EloNumbers.Add(eloNumber);
                        db.SaveChanges();
                    }
                    // EloNumber already exists
                    else
                    {
                        // Records already stored for this competition are loaded, so the opponent
                        // checks below skip pairs counted in an earlier run.
                        var competitions = db.EloNumberCompetitions.Where(n => n.EloNumberId == eloNumber.Id && n.CompetitionId == competitionId).ToList();
                        eloNumber.EloNumberCompetitions = competitions;
                    }

                    eloNumberCollection.Add(eloNumber);
                }

                // Every ordered pair is visited, but only the first visit of a pair writes
                // records; on the second visit both records exist. Numbers are updated in place,
                // so later pairs use ratings already changed by earlier ones.
                for (int cnt = 0; cnt < eloNumberCollection.Count; cnt++)
                {
                    for (int j = 0; j < eloNumberCollection.Count; j++)
                    {
                        if (j == cnt)
                        {
                            continue;
                        }

                        var numberA = eloNumberCollection[cnt].Number;
                        var numberB = eloNumberCollection[j].Number;

                        // The gap is capped at ±400, so the expected score stays between 1/11 and
                        // 10/11.
                        var difference = numberB - numberA;
                        if (difference > 400)
                        {
                            difference = 400;
                        }
                        else if (difference < -400)
                        {
                            difference = -400;
                        }

                        // A's expected score: with both numbers at 100 the difference is 0, giving
                        // 0.5; with B 400 above A, it gives 1/11, about 0.09.
                        var percentage = 1d / (1d + Math.Pow(10d, difference / 400d));

                        var eloNumberPoints = 10;

                        var csA = competitionShooters.FirstOrDefault(n => n.UserId == eloNumberCollection[cnt].UserId);
                        var csB = competitionShooters.FirstOrDefault(n => n.UserId == eloNumberCollection[j].UserId);

                        // A scores 1 only when it is placed before B (CalculateRank gives the best
                        // placement 1), and 0.5 on a tie.
                        var s1 = csA.Placement < csB.Placement ? 1 : (csA.Placement == csB.Placement ? 0.5 : 0);
                        var s2 = csB.Placement < csA.Placement ? 1 : (csB.Placement == csA.Placement ? 0.5 : 0);

                        // Example: both at 100 and A placed first gives s1 = 1, so 100 + 10 × (1 −
                        // 0.5) = 105.
                        var newEloNumberA = (int)Math.Round(numberA + eloNumberPoints * (s1 - percentage), 0);

                        // B's expectation uses the old numberA, not newEloNumberA, so both sides
                        // are computed from the numbers before this pair.
                        difference = numberA - numberB;
                        if (difference > 400)
                        {
                            difference = 400;
                        }
                        else if (difference < -400)
                        {
                            difference = -400;
                        }

                        percentage = 1d / (1d + Math.Pow(10d, difference / 400d));

                        // Kept as a double and rounded only when stored. In the example above it
                        // is 100 + 10 × (0 − 0.5) = 95.
                        var newEloNumberB = numberB + eloNumberPoints * (s2 - percentage);

                        // EloNumber A
                        if (!eloNumberCollection[cnt].EloNumberCompetitions.Any(n => n.OpponentUserId == eloNumberCollection[j].UserId))
                        {
                            var eloNumberCompetition = new EloNumberCompetition()
                            {
                                EloNumberId = eloNumberCollection[cnt].Id,
                                CompetitionId = competitionId,
                                OpponentUserId = eloNumberCollection[j].UserId,
                                OldEloNumber = eloNumberCollection[cnt].Number,
                                NewEloNumber = newEloNumberA,
                                Created = DateTime.Now.ToUniversalTime(),
                                IsDeleted = false
                            };
                            db.EloNumberCompetitions.Add(eloNumberCompetition);
                            eloNumberCollection[cnt].EloNumberCompetitions.Add(eloNumberCompetition);
                            eloNumberCollection[cnt].Number = eloNumberCompetition.NewEloNumber;
                        }

                        // EloNumber B
                        if (!eloNumberCollection[j].EloNumberCompetitions.Any(n => n.OpponentUserId == eloNumberCollection[cnt].UserId))
                        {
                            var eloNumberCompetition = new EloNumberCompetition()
                            {
                                EloNumberId = eloNumberCollection[j].Id,
                                CompetitionId = competitionId,
                                OpponentUserId = eloNumberCollection[cnt].UserId,
                                OldEloNumber = eloNumberCollection[j].Number,
                                NewEloNumber = (int)Math.Round(newEloNumberB, 0),
                                Created = DateTime.Now.ToUniversalTime(),
                                IsDeleted = false
                            };
                            db.EloNumberCompetitions.Add(eloNumberCompetition);
                            eloNumberCollection[j].EloNumberCompetitions.Add(eloNumberCompetition);
                            eloNumberCollection[j].Number = eloNumberCompetition.NewEloNumber;
                        }
                    }
                }

                // A single SaveChanges commits the new records, the changed numbers and this flag
                // together.
                competition.EloCalculationFinished = true;
                db.SaveChanges();
                return true;
            }
        }
    }
}
