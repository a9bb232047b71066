/*
 * Stores one user's image bytes with a numeric image kind, linked through UserId.
 */
namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class ProfileImage
    {
        public long Id { get; set; }

        public long UserId { get; set; }

        public byte[] Image { get; set; }

        public short ImageType { get; set; }

        public virtual User User { get; set; }
    }
}
