/*
 * Bundles one shot with the user and competition ids it belongs to.
 */
namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class ShotFileModel
    {
        public long UserId { get; set; }

        public long CompetitionId { get; set; }

        public ShotModel Shot { get; set; }
    }
}
