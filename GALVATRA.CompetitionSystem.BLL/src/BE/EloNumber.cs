/*
 * Elo rating of a user in one discipline, with a soft-delete flag. EloNumberCompetitions holds the
 * rating changes recorded for each competition.
 */
using System;
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class EloNumber
    {
        public EloNumber()
        {
            EloNumberCompetitions = new HashSet<EloNumberCompetition>();
        }

        public long Id { get; set; }
        public long UserId { get; set; }
        public int Discipline { get; set; }
        public int Number { get; set; }
        public bool IsDeleted { get; set; }
        public DateTimeOffset Created { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<EloNumberCompetition> EloNumberCompetitions { get; set; }
    }
}
