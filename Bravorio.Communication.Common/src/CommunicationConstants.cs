/*
 * Shared string names for the LON driver, USB board driver and standard LON interface, plus a
 * buffer size.
 */
namespace Bravorio.Communication.Common
{
    public class CommunicationConstants
    {
        public const int cBufferSize = 1000;

        public const string cLonDriverName = "LonDriver";
        public const string cUsbBoardDriverName = "UsbBoardDriver";
        public const string cStandardLonInterfaceName = "StdLonInterface";
    }
}
