/*
 * Returns a competition list with a separate Total; the constructor starts the list empty rather
 * than null.
 */
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class GetCompetitionsResultModel
    {
        public GetCompetitionsResultModel()
        {
            Competitions = new List<CompetitionModel>();
        }

        public long Total { get; set; }
        
        public List<CompetitionModel> Competitions { get; set; }
    }
}
