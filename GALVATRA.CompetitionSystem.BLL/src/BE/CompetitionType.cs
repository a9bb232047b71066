/*
 * Lookup row for a competition type, holding its byte Id, name and the competitions of that type.
 */
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class CompetitionType
    {
        public CompetitionType()
        {
            Competitions = new HashSet<Competition>();
        }

        public byte Id { get; set; }
        public string Name { get; set; }

        public virtual ICollection<Competition> Competitions { get; set; }
    }
}
