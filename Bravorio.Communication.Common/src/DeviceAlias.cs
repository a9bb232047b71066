/*
 * Alias names for the LON driver and LON interface devices.
 */
namespace Bravorio.Communication.Common
{
    public class DeviceAlias
    {
        public const string cLonDriver = "LonDriver";
        public const string cLonInterface = "LonInterface";
    }
}
