/*
 * Reads and changes the TCP/IP settings of network adapters through WMI's
 * Win32_NetworkAdapterConfiguration class, picking the adapter by MAC address string.
 * GetNetworkSettings finds the IP-enabled configuration whose MAC matches and copies its values
 * into a NetworkSetting. It passes the configuration's Index to IsNetworkConnected, which looks up
 * the link state in Win32_NetworkAdapter. SetIP takes a NetworkSetting, matches the adapter by MAC
 * again, and either applies static gateway, DNS and address values or switches the adapter to
 * DHCP. ListIP only prints each IP-enabled adapter's values to the console.
 */
using System;
using System.Web;
using System.Net;
using System.Net.Sockets;
using System.Management;

namespace ShotAnalyzer.Utilities
{
    public class NetworkAdapterSetting
    {
        public static NetworkSetting GetNetworkSettings(string mac_address)
        {
          // Dashes become colons so that a dash-separated input can equal the colon-separated
          // MACAddress string in the exact comparison below; SetIP does no such conversion on
          // ns.MAC.
          mac_address = mac_address.Replace( '-', ':');

          // Stays null and is returned as null when no IP-enabled adapter has the requested MAC.
          NetworkSetting ns = null;
          ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
          ManagementObjectCollection objMOC = objMC.GetInstances();
          foreach (ManagementObject objMO in objMOC)
          {
              // Adapters without IP enabled are skipped even if their MAC matches, so such an
              // adapter yields null.
              if ((bool)objMO["ipEnabled"])
              {
                 string macAddress = (string)objMO["MACAddress"];
                  // Plain string equality, so case and separators must match exactly.
                  if ( macAddress == mac_address )
                  {
                      // The configuration's Index is used as the DeviceID key of the matching
                      // Win32_NetworkAdapter row in IsNetworkConnected.
                      string network_adapter_index = objMO["Index"].ToString();

                      bool connected = IsNetworkConnected( network_adapter_index );
                      bool dhcp = Boolean.Parse( objMO["DHCPEnabled"].ToString() );
                      string[] ip = (string[])objMO["IPAddress"];
                      string[] sm = (string[])objMO["IPSubnet"];
                      string[] gw = (string[])objMO["DefaultIPGateway"];
                      string[] dg = (string[])objMO["DefaultIPGateway"];
                      string[] dnss = ( string[] )objMO["DNSServerSearchOrder"];

                      // Only the first entry of the address and subnet arrays is kept. The DNS
                      // search order is stored as the whole array and may be null.
                      ns = new NetworkSetting
                      {
                          IsConnected = connected,
                          EnableDHCP = dhcp,
                          MAC = macAddress,
                          IP = ip[0],
                          SubnetMask = sm[0],
                          DNSServer = dnss
                      };
                  


                      // Gateway and DefaultGateways are assigned only when the adapter reports at
                      // least one gateway; otherwise they keep whatever NetworkSetting initialises
                      // them to.
                      if ( gw != null && gw.Length > 0 ) ns.Gateway = gw[0];
                      if ( dg != null && dg.Length > 0 ) ns.DefaultGateways = dg;
                   

                      // The first matching adapter ends the search, so a later adapter with the
                      // same MAC is never read.
                      break;
                  }
              }


          
          }
          return ns;
        }

        /// <summary>
        /// Returns true as soon as any returned row has NetConnectionStatus equal to 2. Rows with a
        /// null status or any other value leave the result false, and so does a DeviceID that
        /// returns no rows.
        /// </summary>
        static bool IsNetworkConnected( string index )
        {
             bool connected = false;

            ManagementObjectSearcher query_nic = new ManagementObjectSearcher("SELECT NetConnectionStatus FROM Win32_NetworkAdapter where DeviceID='" + index +  "'"  );


            foreach (ManagementObject queryObj in query_nic.Get())
            {
               
                if ( queryObj["NetConnectionStatus"] != null )
                   {
                       int nNetConnectionStatus = int.Parse( queryObj["NetConnectionStatus"].ToString() );
                      
                       if ( nNetConnectionStatus == 2 )
                       {
                           connected = true;
                           break;
                       }
                   }

            }
            query_nic.Dispose();

            return connected;
        }


        /// <summary>
        /// Prints the caption, service name and MAC of every IP-enabled adapter, then its gateway,
        /// address and subnet lists, one value per line. It changes nothing and returns nothing.
        /// </summary>
        public static void ListIP()
        {
            DateTime local = DateTime.Now;

            Console.WriteLine("configurate networkinformation....");
            ManagementClass objMC =
                new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection objMOC = objMC.GetInstances();


            foreach (ManagementObject objMO in objMOC)
            {
                if ((bool)objMO["ipEnabled"])
                {
                        //display network adapter info
                        Console.WriteLine(
                            objMO["Caption"] + "," +
                            objMO["ServiceName"] + "," +
                            objMO["MACAddress"]
                            );

                        string[] addresses = (string[])objMO["IPAddress"];
                        string[] subnets = (string[])objMO["IPSubnet"];
                        string[] IPGateway = (string[])objMO["DefaultIPGateway"];
                    string[] DefaultGateway = (string[])objMO["DefaultIPGateway"];


                    Console.WriteLine("Printing Default Gateway Info:");
                    // print default gateway
                    if (DefaultGateway != null)
                    foreach (string s in DefaultGateway)
                    {

                        Console.WriteLine(s);


                    }

                    Console.WriteLine("Printing IPGateway Info:");
                    // print default gateway
                    if (IPGateway != null)
                    foreach (string s in IPGateway)
                    {

                        Console.WriteLine(s);


                    }


                    Console.WriteLine("Printing Ipaddress Info:");
                        // print IP Address info
                        foreach (string address in addresses)
                        {

                            Console.WriteLine(address);

                 
                        }

                    Console.WriteLine("Printing SubNet Info:");
                        // print subnet info
                        foreach (string subnet in subnets)
                        {

                            Console.WriteLine(subnet);     

                        }

                }
            }
        }

        /// <summary>
        /// Applies ns to the first IP-enabled adapter whose MACAddress equals ns.MAC exactly. If no
        /// adapter matches, nothing is invoked and the method returns silently.
        /// </summary>
        public static void SetIP(NetworkSetting ns)
        {
             DateTime local = DateTime.Now;
            //setting IP Address
            Console.WriteLine("configurate networkinformation....");
            ManagementClass objMC =
                new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection objMOC = objMC.GetInstances();

            foreach (ManagementObject objMO in objMOC)
            {
                if ((bool)objMO["IPEnabled"])
                {
                    string mac_address = (string)objMO["MACAddress"];
                    if ( mac_address == ns.MAC )
                    {

                        try
                        {

                            // In the static branch the gateway is set first, then the DNS servers,
                            // and EnableStatic runs last with the single address and mask. Gateway
                            // and DNS are each skipped when their value in ns is null.
                            if (ns.EnableDHCP == false)
                            {
                                
                                //setting default gateway
                                if ( ns.Gateway != null )
                                {
                                    ManagementBaseObject setDNS_GWAY = null;
                                    setDNS_GWAY = objMO.GetMethodParameters("SetGateways");
                                    //set default gateway
                                    setDNS_GWAY["DefaultIPGateway"] = new string[] { ns.Gateway };
                                    // SetGateways takes parallel arrays, so the one gateway gets
                                    // one metric value of 1.
                                    setDNS_GWAY["GatewayCostMetric"] = new int[] { 1 };

                                    objMO.InvokeMethod("SetGateways", setDNS_GWAY, null);
                                }

                                
                                //setting DNS Server
                                if ( ns.DNSServer != null )
                                {
                                    ManagementBaseObject setDNS = null;
                                    setDNS = objMO.GetMethodParameters("SetDNSServerSearchOrder");
                                    // The whole DNSServer array is passed on, keeping the order
                                    // that GetNetworkSettings read.
                                    setDNS["DNSServerSearchOrder"] = ns.DNSServer;
                                    objMO.InvokeMethod("SetDNSServerSearchOrder", setDNS, null);
                                }

                                //setting subnet and ip address
                                ManagementBaseObject setIP = null;
                                setIP = objMO.GetMethodParameters("EnableStatic");
                                //set IPAddress and subnet
                                setIP["IPAddress"] = new string[] { ns.IP };
                                setIP["SubnetMask"] = new string[] { ns.SubnetMask };
                                objMO.InvokeMethod("EnableStatic", setIP, null);
                            }
                            else //自動切換到 dhcp 設定
                            {
                                  // The DHCP branch ignores every address field of ns. It calls
                                  // EnableDHCP and then SetDNSServerSearchOrder with no
                                  // parameters.
                                  objMO.InvokeMethod("EnableDHCP", null);

                                  //setting DNS Server
                                 objMO.InvokeMethod("SetDNSServerSearchOrder", null);
                                


                            }
                            // Stops after the first matching adapter has been configured; if an
                            // exception occurs, its message is printed and the exception is
                            // passed on to the caller.
                            break;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            throw;
                        }
                    }
                }
            }
        }
    }
}
