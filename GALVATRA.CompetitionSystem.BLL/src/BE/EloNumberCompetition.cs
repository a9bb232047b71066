/*
 * One rating change of an EloNumber in a competition, from OldEloNumber to NewEloNumber. The User
 * navigation is mapped to OpponentUserId.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class EloNumberCompetition
    {
        public long Id { get; set; }
        public long EloNumberId { get; set; }
        public long OpponentUserId { get; set; }
        public long CompetitionId { get; set; }
        public int OldEloNumber { get; set; }
        public int NewEloNumber { get; set; }
        public bool IsDeleted { get; set; }
        public DateTimeOffset Created { get; set; }

        public virtual Competition Competition { get; set; }
        public virtual EloNumber EloNumber { get; set; }
        public virtual User User { get; set; }
    }
}
