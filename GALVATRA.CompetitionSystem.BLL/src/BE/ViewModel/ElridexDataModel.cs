/*
 * Carries the list of trace points that ShotModel attaches as ElridexData.
 */
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class ElridexDataModel
    {
        public List<ElementTraceLightModel> Points { get; set; }
    }
}
