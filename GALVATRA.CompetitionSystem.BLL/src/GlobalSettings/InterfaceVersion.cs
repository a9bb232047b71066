/*
 * A process-wide, writable static Version number, starting at 4.
 */
namespace GALVATRA.CompetitionSystem.BLL.GlobalSettings
{
    public static class InterfaceVersion
    {
        public static int Version = 4;
    }
}
