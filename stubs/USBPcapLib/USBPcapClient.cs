// Replaces USBPcapLib (the .NET wrapper of the Windows USBPcap capture driver; not served, Windows
// only) for the Elridex USB search (ElridexDeviceFinder.SearchForUsbDevices). There is no USBPcap
// driver here: no capture filter is found and none lists a device.
using System.Collections.Generic;

namespace USBPcapLib
{
    public class USBPcapClient
    {
        /// <summary>
        /// The USBPcap capture filters (one per root hub) of this machine: none without the driver.
        /// </summary>
        public static List<string> find_usbpcap_filters()
        {
            return new List<string>();
        }

        /// <summary>
        /// The text listing of the devices behind a filter ("[Port n] description (device id: m)"
        /// lines): empty without the driver.
        /// </summary>
        public static string enumerate_print_usbpcap_interactive(string filter, bool printAll)
        {
            return string.Empty;
        }
    }
}
