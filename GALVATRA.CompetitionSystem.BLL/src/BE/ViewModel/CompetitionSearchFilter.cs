/*
 * Holds competition search criteria. A new filter starts with -1 for Status and Discipline and an
 * empty Name, never null.
 */
namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class CompetitionSearchFilter
    {
        public CompetitionSearchFilter()
        {
            // -1 matches no CompetitionStatusType value, since those start at 1.
            Status = -1;
            Discipline = -1;
            Name = string.Empty;
        }

        public int Status { get; set; }

        public string Name { get; set; }

        public int Discipline { get; set; }
    }
}
