/*
 * Lookup row naming a kind of history entry, holding the History rows of that kind.
 */
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class HistoryType
    {
        public HistoryType()
        {
            Histories = new HashSet<History>();
        }

        public int Id { get; set; }
        public string Name { get; set; }

        public virtual ICollection<History> Histories { get; set; }
    }
}
