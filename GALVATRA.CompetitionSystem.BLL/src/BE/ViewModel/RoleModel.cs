/*
 * Carries a role's id and name for UserModel.
 */
namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class RoleModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
