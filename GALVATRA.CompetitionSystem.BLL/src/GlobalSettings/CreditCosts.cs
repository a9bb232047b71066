/*
 * A process-wide, writable static setting CompetitionJoinCost, starting at 1.
 */
namespace GALVATRA.CompetitionSystem.BLL.GlobalSettings
{
    public static class CreditCosts
    {
        public static int CompetitionJoinCost = 1;
    }
}
