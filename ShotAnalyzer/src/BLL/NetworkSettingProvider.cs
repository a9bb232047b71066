/*
 * Reads and changes the IPv4 settings of network adapters through WMI, picking out an adapter by
 * its MAC address among the IP-enabled Win32_NetworkAdapterConfiguration instances.
 * GetNetworkSettings finds the adapter and builds a NetworkSetting from its configuration. It
 * checks the link state with a second query against Win32_NetworkAdapter, keyed by the
 * configuration's Index. SetIP takes such a setting and applies it either as a static
 * configuration or as a switch to DHCP. ListIP writes every IP-enabled adapter's addresses to the
 * console.
 */
using System;
using System.Management;
using ShotAnalyzer.BE;

namespace ShotAnalyzer.BLL
{
    public class NetworkSettingProvider
    {
        public NetworkSetting OriginalNetworkSetting { get; set; }
        public NetworkSetting CustomerNetworkSetting { get; set; }

        /// <summary>
        /// Returns true as soon as a matching adapter reports NetConnectionStatus 2, which WMI
        /// defines as Connected. It returns false when the query finds no row or no such status.
        /// </summary>
        private bool IsNetworkConnected(string index)
        {
            bool isConnected = false;

            // The index goes inside a quoted WQL string literal, so backslashes and single quotes
            // are escaped first. A null index becomes an empty literal, which matches no adapter.
            string escapedIndex = (index ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");

            ManagementObjectSearcher searcher = new  ManagementObjectSearcher("SELECT NetConnectionStatus FROM Win32_NetworkAdapter where DeviceID='" + escapedIndex + "'");

            foreach (ManagementObject mo in searcher.Get())
            {
                if (mo["NetConnectionStatus"] != null)
                {
                    // The status is a WMI numeric value, read through its text form.
                    var status = int.Parse(mo["NetConnectionStatus"].ToString());

                    if (status == 2)
                    {
                        isConnected = true;
                        break;
                    }
                }
            }
            searcher.Dispose();
            return isConnected;
        }

        /// <summary>
        /// Accepts the MAC in dash form or colon form. It returns null when no IP-enabled adapter
        /// matches exactly.
        /// </summary>
        public NetworkSetting  GetNetworkSettings(String mac_address)
        {
            // WMI reports MACAddress with colons, so "AA-BB-CC-DD-EE-FF" becomes
            // "AA:BB:CC:DD:EE:FF" before the comparison. The comparison is case-sensitive.
            mac_address = mac_address.Replace('-', ':');
            NetworkSetting adapterSetting = null;
            
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if ((bool)mo["ipEnabled"])
                {
                    String MAC = (string)mo["MACAddress"];

                    if (MAC == mac_address)
                    {
                        String index = mo["Index"].ToString();
                        // The configuration Index is passed as the adapter DeviceID for the
                        // link-state lookup.
                        bool isNetworkConnected = IsNetworkConnected(index);

                        bool isDHCP = bool.Parse(mo["DHCPEnabled"].ToString());
                        string[] addresses = (string[])mo["IPAddress"];
                        string[] subnets = (string[])mo["IPSubnet"];
                        string[] defaultGateways = (string[])mo["DefaultIPGateway"];
                        string[] getDefaultGateway = (string[])mo["DefaultIPGateway"];
                        string[] dns = (string[])mo["DNSServerSearchOrder"];

                        // Only the first address and subnet mask are kept, while all DNS servers
                        // are kept as an array.
                        adapterSetting = new NetworkSetting
                        {
                            IsConnected= isNetworkConnected,
                            EnableDHCP=  isDHCP,
                            MAC = MAC,
                            IP = addresses[0],
                            SubnetMask = subnets[0],
                            DNSServer = dns
                        };
                        // Gateway holds only the first default gateway, for SetIP's single-gateway
                        // call, and stays unset when the adapter has no gateway.
                        if (defaultGateways != null && defaultGateways.Length > 0)
                        {
                            adapterSetting.Gateway = defaultGateways[0];
                        }

                        if(getDefaultGateway != null && getDefaultGateway.Length > 0)
                        {
                            // DefaultGateways holds the full gateway list read from the same WMI
                            // property.
                            adapterSetting.DefaultGateways = getDefaultGateway;
                        }
                        // Stops at the first matching adapter.
                        break;
                    }
                }
            }

            return adapterSetting;
        }

        /// <summary>
        /// Prints caption, service name and MAC for each IP-enabled adapter, then its gateways,
        /// addresses and subnets. Both gateway headings list the DefaultIPGateway property.
        /// </summary>
        public void ListIP()
        {
            DateTime start = DateTime.Now;

            Console.WriteLine("configurate networkinformation....");
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if ((bool)mo["ipEnabled"] == true)
                {
                    Console.WriteLine(mo["Caption"] + "," + mo["ServiceName"] + "," + mo["MACAddress"]);

                    String[] addresses = (string[])mo["IPAddress"];
                    String[] subnets = (string[])mo["IPSubnet"];
                    String[] defaultGateways = (string[])mo["DefaultIPGateway"];
                    String[] getDefaultGateway = (string[])mo["DefaultIPGateway"];

                    Console.WriteLine("Printing Default Gateway Info:");
                    // An adapter without a gateway returns null here, so the loop is guarded.
                    if (getDefaultGateway != null)
                    {
                        foreach (string gate in getDefaultGateway)
                        {
                            Console.WriteLine(gate);
                        }
                    }

                    Console.WriteLine("Printing IPGateway Info:");
                    if (defaultGateways != null)
                    {
                        foreach (string gate in defaultGateways)
                        {
                            Console.WriteLine(gate);
                        }
                    }

                    Console.WriteLine("Printing Ipaddress Info:");
                    foreach (String address in addresses)
                    {
                        Console.WriteLine(address);
                    }

                    Console.WriteLine("Printing SubNet Info:");
                    foreach (String subnetaddress in subnets)
                    {
                        Console.WriteLine(subnetaddress);
                    }
                }
            }
        }

        /// <summary>
        /// ns.MAC is compared directly with the colon form WMI reports, with no dash conversion. A
        /// setting built by GetNetworkSettings fits this. Only the first matching IP-enabled
        /// adapter is changed.
        /// </summary>
        public void SetIP(NetworkSetting ns)
        {
            DateTime start = DateTime.Now;

            Console.WriteLine("configurate networkinformation....");
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if ((bool)mo["IPEnabled"] == true)
                {
                    string mac = (string)mo["MACAddress"];

                    if (mac == ns.MAC)
                    {
                        try
                        {
                            // The static path sets the gateway and the DNS servers before
                            // EnableStatic assigns the address. A null Gateway or DNSServer leaves
                            // that part as it is.
                            if (!ns.EnableDHCP)
                            {
                                ManagementBaseObject gateways;

                                if (ns.Gateway != null)
                                {
                                    gateways = null;

                                    gateways = mo.GetMethodParameters("SetGateways");

                                    gateways["DefaultIPGateway"] = new[] { ns.Gateway };
                                    // Each gateway needs a matching metric entry, so the single
                                    // gateway gets metric 1.
                                    gateways["GatewayCostMetric"] = new[] { 1 };

                                    mo.InvokeMethod("SetGateways", gateways, null);
                                }

                                if (ns.DNSServer != null)
                                {
                                    ManagementBaseObject dnsses = null;

                                    dnsses = mo.GetMethodParameters("SetDNSServerSearchOrder");

                                    dnsses["DNSServerSearchOrder"] = ns.DNSServer;

                                    mo.InvokeMethod("SetDNSServerSearchOrder", dnsses, null);
                                }

                                ManagementBaseObject IPaddress;

                                IPaddress = null;

                                IPaddress = mo.GetMethodParameters("EnableStatic");
                                // EnableStatic takes parallel arrays, here holding a single
                                // address and a single mask.
                                IPaddress["IPAddress"] = new[] { ns.IP };
                                IPaddress["SubnetMask"] = new[] { ns.SubnetMask };

                                mo.InvokeMethod("EnableStatic", IPaddress, null);
                            }
                            else
                            {
                                mo.InvokeMethod("EnableDHCP", null);
                                // Calls SetDNSServerSearchOrder with no arguments, right after
                                // DHCP is switched on.
                                mo.InvokeMethod("SetDNSServerSearchOrder", null);
                            }
                            break;
                        }
                        catch(Exception e)
                        {
                            // The message is printed and the exception rethrown with its original
                            // stack, so the caller still sees the failure.
                            Console.WriteLine(e.Message);
                            throw;
                        }
                    }
                }
            }
        }
    }
}
