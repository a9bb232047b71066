/*
 * Finds devices in two ways. The UDP path sends a find command to port 5002 from each usable local
 * IPv4 address, or from loopback alone. Answers of 29 or 34 bytes are converted and raised through
 * OnDeviceFound. The USB path asks WMI for PnP entities whose address names the PID or VID, then
 * scans the USBPcap enumeration text for lines that name each entity's description, raising an
 * event for each valid device id. UDP sockets sit in a static list shared by every instance and
 * guarded by a lock; each expires two seconds after its UdpState is created and is dropped by a
 * later Search. Stop only sets a flag that the receive callback checks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Elridex.Converter;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using USBPcapLib;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    public class ElridexDeviceFinder : IDisposable
    {
        internal const int PORT = 5002;
        /// <summary>
        /// Sent as UTF-8 bytes to PORT; answers must come back to the sending socket, because that
        /// socket is the one receiving.
        /// </summary>
        internal const string FIND_COMMAND = "ELRIDEX-SEARCH\r\nUUID:CD48899B-E825-4A14-BB08-3151E87E6B9E\r\n";
        private readonly DiscoveryAnswerConverter converter;
        /// <summary>
        /// Matched as uppercase hex with no padding, so 0x2017 becomes "PID_2017" and 0x1224
        /// becomes "VID_1224".
        /// </summary>
        private static int pid = 0x2017;
        private static int vid = 0x1224;
        // Where the find command goes: the broadcast address, or the app setting
        // "ElridexDiscoveryAddress" (a run on this machine points it at 127.0.0.1).
        internal static readonly IPAddress discoveryAddress = IPAddress.Parse(ConfigurationManager.AppSettings["ElridexDiscoveryAddress"] ?? IPAddress.Broadcast.ToString());
        /// <summary>
        /// Set by Stop and read after each completed receive, so answers that arrive later are
        /// dropped and the receive loop is not rearmed.
        /// </summary>
        private bool stopReceiving;

        private static object lockObj = new object();
        /// <summary>
        /// Static, so sockets opened by any finder instance are tracked and swept together.
        /// </summary>
        private static List<UdpState> openClients = new List<UdpState>();

        /// <summary>
        /// Raised from the async receive callback for UDP answers, and on the caller's thread for
        /// USB devices.
        /// </summary>
        public event EventElridexDeviceFound OnDeviceFound;

        /// <summary>
        /// ctor
        /// </summary>
        public ElridexDeviceFinder()
        {
            this.converter = new DiscoveryAnswerConverter();
        }

        /// <summary>
        /// Sends a find command over all local network adapter.
        /// </summary>
        public void Search()
        {
            var findBytes = System.Text.Encoding.UTF8.GetBytes(FIND_COMMAND);
            var broadcastEndpoint = new IPEndPoint(discoveryAddress, PORT);

            // A search on the loopback address is sent from the loopback address alone.
            var addresses = IPAddress.IsLoopback(discoveryAddress) ? new[] { discoveryAddress.ToString() } : GetAddressesFromMultipleInterfaces();
            foreach (var s in addresses)
            {
                UdpClient client = null;
                if (IPAddress.TryParse(s, out var ipAddress))
                {
                    // Port 0 lets the OS choose a free port, so each local address gets its own
                    // socket.
                    var endpoint = new IPEndPoint(ipAddress, 0);
                    try
                    {
                        client = new UdpClient(endpoint);
                    }
                    catch (Exception e)
                    {
                        // If the address can't be bound, it is skipped and the search goes on with
                        // the next one.
                        continue;
                    }
                    var state = new UdpState { udpClient = client, endPoint = endpoint };

                    lock (lockObj)
                    {
                        openClients.Add(state);
                    }

                    // Sweeps states left by earlier searches; the state just added has a fresh
                    // timestamp and survives. ToList copies the matches so that removing them
                    // doesn't break the enumeration.
                    foreach (var openClient in openClients.Where(n => n.IsExpired).ToList())
                    {
                        lock (lockObj)
                        {
                            openClients.Remove(openClient);
                            openClient.Dispose();
                        }
                    }

                    // Needed so the socket may send to the broadcast address.
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    client.Client.ReceiveTimeout = 500;

                    // The receive is armed before sending so an early answer isn't missed. WaitOne
                    // blocks up to 500 ms per address, so searching from three addresses can take
                    // about 1.5 s.
                    client.BeginReceive(ReceiveCallback, state).AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(500), false);
                    client.Send(findBytes, findBytes.Length, broadcastEndpoint);
                }
            }
        }

        /// <summary>
        /// For each matching WMI entity, enumerates every USBPcap filter again and keeps trimmed
        /// lines that start with "[Port" and contain the entity's Description. Any exception ends
        /// the whole scan silently.
        /// </summary>
        public void SearchForUsbDevices()
        {
            try
            {
                var deviceList = GetUsbDevices();

                foreach (var mo in deviceList)
                {
                    string description = (string)mo.GetPropertyValue("Description");

                    var usbPcapFilters = USBPcapClient.find_usbpcap_filters();

                    foreach (var usbPcapFilter in usbPcapFilters)
                    {
                        var usbPcapLogs = USBPcapClient.enumerate_print_usbpcap_interactive(usbPcapFilter, false);

                        var devices = usbPcapLogs.Split(new[] { "\r\n" }, StringSplitOptions.None)
                            .Select(n => n.Trim())
                            .Where(n => n.StartsWith("[Port") && n.Contains(description))
                            .ToList();

                        foreach (var device in devices)
                        {
                            // A line such as "[Port 3] ... device id: 7)" gives port 3 and device
                            // id 7, which becomes serial number "USB(7)".
                            var port = ExtractPort(device);
                            var deviceId = ExtractDeviceId(device);

                            // Skips ids of 0 and the failure codes -1 and -2; the port result is
                            // not checked, so it may be passed on as -1 or -2.
                            if (deviceId <= 0)
                            {
                                continue;
                            }
                            
                            OnDeviceFound?.Invoke((object)this, new ElridexWifiDiscoveryAnswer
                            {
                                IsUsbDevice = true,
                                UsbFilter = usbPcapFilter,
                                UsbDeviceId = deviceId,
                                UsbPort = port,
                                SerialNumber = StringExtension.Invariant("USB({0})", deviceId)
                            });

                        }
                    }
                }
            }
            catch (Exception e)
            {
                //ignore
            }
        }

        public void Stop()
        {
            // Closes no socket; open clients stay listed until a later Search sweeps them after
            // they expire.
            this.stopReceiving = true;
        }

        public void Dispose()
        {
            this.Stop();
        }

        private static int ExtractDeviceId(string text)
        {
            // The marker must appear exactly once, or -1 is returned; the text up to the next ")"
            // must parse as an int, or -2 is returned.
            var split = text.Split(new[] { "device id:" }, StringSplitOptions.None);
            if (split.Length != 2)
            {
                return -1;
            }

            var endIndex = split[1].IndexOf(")");
            if (!int.TryParse(split[1].Substring(0, endIndex).Trim(), out var value))
            {
                return -2;
            }

            return value;
        }

        private static int ExtractPort(string text)
        {
            // Same scheme as ExtractDeviceId: "[Port 3]" yields 3, a missing or repeated marker
            // yields -1, and a non-numeric value yields -2.
            var split = text.Split(new[] { "[Port " }, StringSplitOptions.None);
            if (split.Length != 2)
            {
                return -1;
            }

            var endIndex = split[1].IndexOf("]");
            if (!int.TryParse(split[1].Substring(0, endIndex).Trim(), out var value))
            {
                return -2;
            }

            return value;
        }

        /// <summary>
        /// Gets all Management <see cref="ManagementBaseObject"/>.
        /// </summary>
        /// <returns></returns>
        private static IList<ManagementBaseObject> GetUsbDevices()
        {
            var deviceAddresses = LookUpUsbDeviceAddresses();

            // Search all Win32_PnPEntity with specific DeviceId (address from Win32_USBControllerDevice)
            var devices = new List<ManagementBaseObject>();
            foreach (var deviceAddress in deviceAddresses)
            {
                // An address is skipped only when it has neither the PID nor the VID; either one
                // alone is enough to query it.
                if (!deviceAddress.Contains("PID_" + pid.ToString("X")) && !deviceAddress.Contains("VID_" + vid.ToString("X")))
                {
                    continue;
                }

                // The address comes from the text after "DeviceID=" in the WMI reference path and
                // is placed into the query as it stands.
                foreach (var device in QueryMi("Select * from Win32_PnPEntity where PNPDeviceID = " + deviceAddress))
                {
                    devices.Add(device);
                }
            }
            return devices;
        }

        /// <summary>
        /// Returns a list of device addresses searching within Win32_USBControllerDevice.
        /// </summary>
        /// <returns></returns>
        private static IList<string> LookUpUsbDeviceAddresses()
        {
            // Search all USB controllers
            var usbControllerDevices = QueryMi("Select * from Win32_USBControllerDevice");

            var deviceAddresses = new List<string>();
            foreach (var device in usbControllerDevices)
            {
                // Clean the string dependent, we don't need the USB controller's address    
                string dependent = (string)device.GetPropertyValue("Dependent");
                // Keeps only the part after the first "DeviceID="; if the marker is absent,
                // indexing [1] throws, and SearchForUsbDevices catches the exception.
                dependent = dependent.Split(new[] { "DeviceID=" }, 2, StringSplitOptions.None)[1];
                deviceAddresses.Add(dependent);
            }

            return deviceAddresses;
        }

        /// <summary>
        /// Queries WMI with <see cref="ManagementObjectSearcher"/> dor a specific query.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private static ManagementObjectCollection QueryMi(string query)
        {
            var moSearcher = new ManagementObjectSearcher(query);
            var moCollection = moSearcher.Get();
            moSearcher.Dispose();
            // The caller enumerates the collection after the searcher has been disposed.
            return moCollection;
        }

        /// <summary>
        /// Runs when a receive completes. An expired state returns without EndReceive and without
        /// rearming, which ends that socket's receive loop.
        /// </summary>
        private void ReceiveCallback(IAsyncResult result)
        {
            var state = (UdpState)(result.AsyncState);

            if (state.IsExpired)
            {
                return;
            }

            var e = state.endPoint;

            try
            {
                // On return, e holds the sender's endpoint; only the payload is used.
                var bytes = state.udpClient.EndReceive(result, ref e);

                if (this.stopReceiving) { return; }

                // Only answers of 29 or 34 bytes are converted; other datagrams are ignored, but
                // the loop still rearms.
                if (bytes.Length == 29 || bytes.Length == 34)
                {
                    var received = converter.ConvertBytes<ElridexWifiDiscoveryAnswer>(bytes);
                    this.OnDeviceFound?.Invoke(this, received);
                }

                if (!this.stopReceiving && !state.IsExpired)
                {
                    state.udpClient.BeginReceive(ReceiveCallback, state);
                    // If the state expired while rearming, the socket is closed. The pending
                    // receive then completes, and the expiry check at the top returns.
                    if (state.IsExpired)
                    {
                        state.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a receive on a closed socket, closes this client; the
                // state stays in openClients until a sweep removes it.
                state.Dispose();
            }
        }

        /// <summary>
        /// Returns the IPv4 unicast addresses of Ethernet and Wi-Fi adapters that are up. If none
        /// qualify, Search sends nothing.
        /// </summary>
        private static IEnumerable<string> GetAddressesFromMultipleInterfaces()
        {
            var found = new List<string>();

            var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in networkInterfaces)
            {
                if (networkInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 &&
                    networkInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                {
                    continue;
                }

                if (networkInterface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    continue;
                }

                foreach (var unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    // filter IPv6 / InterNetwork==IPv4
                    if (unicastAddress.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        continue;
                    }

                    found.Add(unicastAddress.Address.ToString());
                }
            }

            return found;
        }

    }

    /// <summary>
    /// Pairs a client with its bound local endpoint and its creation time, which drives the
    /// two-second expiry.
    /// </summary>
    internal class UdpState : IDisposable
    {
        public UdpState()
        {
            this.Timestamp = DateTime.Now;
        }

        public DateTime Timestamp { get; private set; }

        public UdpClient udpClient { get; set; }
        public IPEndPoint endPoint { get; set; }

        /// <summary>
        /// Both times are converted to UTC before subtracting. A state created at time t reports
        /// expired only once more than 2000 ms have passed.
        /// </summary>
        public bool IsExpired => DateTime.Now.ToUniversalTime().Subtract(this.Timestamp.ToUniversalTime()).TotalMilliseconds > 2000;

        public void Dispose()
        {
            // Close runs only while the client still has an underlying socket.
            if (this.udpClient?.Client != null)
            {
                this.udpClient.Close();
            }
        }
    }
}
