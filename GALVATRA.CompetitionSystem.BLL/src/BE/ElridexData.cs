/*
 * Stores a text payload for one shot, linked to it by ShotId and the Shot navigation property.
 */
namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class ElridexData
    {
        public long Id { get; set; }

        public long ShotId { get; set; }

        public string Data { get; set; }

        public virtual Shot Shot { get; set; }

    }
}
