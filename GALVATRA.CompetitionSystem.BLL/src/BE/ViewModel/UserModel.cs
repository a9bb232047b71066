/*
 * Flattens a user for display and transport, with nation, role and profile image. It carries
 * User's derived subscription and credit values as plain settable properties.
 */
using GALVATRA.CompetitionSystem.BLL.Extension;
namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class UserModel
    {
        public long Id { get; set; }

        public bool IsOnline { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string Nickname { get; set; }

        public int NationId { get; set; }

        public string NationIso { get; set; }

        public string NationIso2 {  get; set; }

        public string NationDisplayName { get; set; }

        /// <summary>
        /// These three are stored values rather than computed ones, so they reflect the moment they
        /// were assigned.
        /// </summary>
        public bool HasSubscription { get; set; }

        public System.DateTimeOffset? SubscriptionDate { get; set; }

        public int CountOfCredits { get; set; }

        public RoleModel Role {  get; set; }

        /// <summary>
        /// Not initialized here, so it is null until a caller assigns an image.
        /// </summary>
        public ProfileImageModel UserProfileImage {  get; set; }
    }
}
