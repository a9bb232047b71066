/*
 * Reads and applies an adapter's IPv4 settings through WMI, choosing the adapter by MAC address.
 * GetNetworkSettings scans Win32_NetworkAdapterConfiguration for the IP-enabled entry with that
 * MAC. It then asks Win32_NetworkAdapter, by that entry's Index, whether the adapter is connected,
 * and packs the addresses into a NetworkSetting. SetIP takes such a NetworkSetting and either
 * switches the matching adapter to DHCP or applies a static address, gateway and DNS list. It does
 * this through Invoke, which turns failing WMI return codes into exceptions. The shown methods
 * neither read nor write OriginalNetworkSetting or CustomerNetworkSetting.
 */
using GALVATRA.ShotAnalyzer.BE;
using System;
using System.Management;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class NetworkSettingProvider : BaseProvider
    {
        public NetworkSetting OriginalNetworkSetting { get; set; }
        public NetworkSetting CustomerNetworkSetting { get; set; }
        public NetworkSettingProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(loggerProvider, configurationProvider)
        {
        }

        /// <summary>
        /// The configuration Index is used as the DeviceID of Win32_NetworkAdapter. Returns false
        /// when no row matches or when the status is null.
        /// </summary>
        private bool IsNetworkConnected(string index)
        {
            bool ret = false;
            // The value sits inside a quoted WQL literal, so backslashes and single quotes are
            // escaped; a null index is treated as empty.
            string safeIndex = (index ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObjectSearcher adapter = new ManagementObjectSearcher("SELECT NetConnectionStatus FROM Win32_NetworkAdapter where DeviceID='" + safeIndex + "'");

            foreach (ManagementObject mo in adapter.Get())
            {
                // Win32_NetworkAdapter reports NetConnectionStatus 2 for a connected adapter.
                if ((mo["NetConnectionStatus"] != null) && (int.Parse(mo["NetConnectionStatus"].ToString()) == 2))
                {
                    ret = true;
                    break;
                }
            }

            adapter.Dispose();
            return ret;
        }
        public NetworkSetting GetNetworkSettings(string mac_address)
        {
            // WMI gives MACAddress colon-separated, and == below is an exact, case-sensitive
            // compare, so "00-1A-2B-3C-4D-5E" becomes "00:1A:2B:3C:4D:5E" before matching.
            mac_address = mac_address.Replace('-', ':');
            NetworkSetting ret = null;
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            // Only the first matching IP-enabled adapter is used because of the break; null is
            // returned when none matches.
            foreach (ManagementObject mo in mc.GetInstances())
            {
                if ((bool)mo["ipEnabled"])
                {
                    string address = (string)mo["MACAddress"];
                    if (address == mac_address)
                    {
                        string index = mo["Index"].ToString();
                        bool isConnect = IsNetworkConnected(index);
                        bool enDHCP = bool.Parse(mo["DHCPEnabled"].ToString());
                        string[] _IpArr = (string[])mo["IPAddress"];
                        string[] _MaskArr = (string[])mo["IPSubnet"];
                        string[] _GateArr = (string[])mo["DefaultIPGateway"];
                        // Reads the same WMI property as _GateArr: Gateway keeps the first entry,
                        // DefaultGateways the whole list.
                        string[] _DefaultGatewaysArr = (string[])mo["DefaultIPGateway"];
                        string[] _DNSArr = (string[])mo["DNSServerSearchOrder"];
                        // Only the first IP address and mask are kept, while the DNS list is kept
                        // whole.
                        ret = new NetworkSetting() { IsConnected = isConnect, EnableDHCP = enDHCP, MAC = address, IP = _IpArr[0], SubnetMask = _MaskArr[0], DNSServer = _DNSArr };
                        // Gateway and DefaultGateways keep NetworkSetting's defaults when the
                        // adapter reports no gateway.
                        if ((_GateArr != null) && (_GateArr.Length > 0))
                        {
                            ret.Gateway = _GateArr[0];
                        }
                        if ((_DefaultGatewaysArr != null) && (_DefaultGatewaysArr.Length > 0))
                            ret.DefaultGateways = _DefaultGatewaysArr;
                        break;
                    }
                }
            }


            return ret;
        }
        public void ListIP()
        {
            DateTime start = DateTime.Now;
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in mc.GetInstances())
            {
                if ((bool)mo["ipEnabled"])
                {
                    string[] _IpArr = (string[])mo["IPAddress"];
                    string[] _MaskArr = (string[])mo["IPSubnet"];
                    string[] _GateArr = (string[])mo["DefaultIPGateway"];
                    string[] _DefaultGatewaysArr = (string[])mo["DefaultIPGateway"];
                }
            }
        }
        /// <summary>
        /// Matches ns.MAC exactly with no dash conversion, so it expects the colon form that
        /// GetNetworkSettings returns; only the first match is changed, and nothing happens when
        /// none matches.
        /// </summary>
        public void SetIP(NetworkSetting ns)
        {
            DateTime start = DateTime.Now;
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in mc.GetInstances())
            {
                if ((bool)mo["IPEnabled"] && ((string)mo["MACAddress"] == ns.MAC))
                {
                    try
                    {
                        // EnableStatic comes first: an adapter still on DHCP refuses a gateway.
                        // The gateway metric array holds one entry per gateway.
                        if (!ns.EnableDHCP)
                        {
                            ManagementBaseObject _EnableStaticP = mo.GetMethodParameters("EnableStatic");
                            // Each array wraps one value, so the adapter ends up with exactly one
                            // static address and mask.
                            _EnableStaticP["IPAddress"] = new string[] { ns.IP };
                            _EnableStaticP["SubnetMask"] = new string[] { ns.SubnetMask };
                            Invoke(mo, "EnableStatic", _EnableStaticP);

                            if (ns.Gateway != null)
                            {
                                ManagementBaseObject _GatewayP = mo.GetMethodParameters("SetGateways");
                                _GatewayP["DefaultIPGateway"] = new string[] { ns.Gateway };
                                // One gateway gets one metric, here 1.
                                _GatewayP["GatewayCostMetric"] = new int[] { 1 };
                                Invoke(mo, "SetGateways", _GatewayP);
                            }
                            // A null DNS list leaves the adapter's DNS servers unchanged.
                            if (ns.DNSServer != null)
                            {
                                ManagementBaseObject _DNSP = mo.GetMethodParameters("SetDNSServerSearchOrder");

                                _DNSP["DNSServerSearchOrder"] = ns.DNSServer;
                                Invoke(mo, "SetDNSServerSearchOrder", _DNSP);
                            }
                        }
                        else
                        {
                            // This branch ignores the IP, mask, gateway and DNS in ns. Calling
                            // SetDNSServerSearchOrder with no list clears static DNS so that DHCP
                            // supplies it. These calls go straight to InvokeMethod, so their
                            // return values never pass through Invoke.
                            mo.InvokeMethod("EnableDHCP", null);
                            mo.InvokeMethod("SetDNSServerSearchOrder", null);
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        // A failure is printed and passed on to the caller.
                        Console.WriteLine(e.Message);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The adapter methods report a failure in ReturnValue (0 is done, 1 done after a reboot).
        /// </summary>
        private static void Invoke(ManagementObject mo, string method, ManagementBaseObject parameters)
        {
            // ReturnValue is unboxed as uint; for example, 0 returns normally, while 66 from
            // EnableStatic throws "EnableStatic: 66".
            uint returnValue = (uint)mo.InvokeMethod(method, parameters, null)["ReturnValue"];
            if (returnValue > 1)
                throw new InvalidOperationException(method + ": " + returnValue);
        }
    }
}
