/*
 * Captures packets from a network adapter picked by its MAC address, filters them by IP, and
 * rebuilds each sender's payload before raising ReceiveEvent. Start must run first: it lists
 * adapters, matches the dash-formatted MAC, opens the adapter, sets a filter from CreateFilter and
 * starts capture; UpdateFilter and Stop act on the adapter Start stored. device_OnPacketArrival
 * appends each payload to a per-sender buffer in mReceivedDatas and raises the event once a frame
 * is shorter than full size. GetAllNetworkDevices lists adapters with the same selection rules and
 * MAC format, so its MAC strings can be passed back to Start.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BE.WinPCap;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using SharpPcap;
using SharpPcap.LibPcap;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class SnifferProvider : BaseProvider, IDisposable
    {
        #region Members
        /// <summary>
        /// Static, so packet handling is serialized across every SnifferProvider instance, not just
        /// within one.
        /// </summary>
        private static readonly object lockObj = new object();

        // key = IP (sender); value = bytes dictionary
        Dictionary<string, byte[]> mReceivedDatas;

        /// <summary>
        /// Set only when Start finds a matching adapter; while it is null, UpdateFilter and Stop do
        /// nothing.
        /// </summary>
        LibPcapLiveDevice mDevice;
        /// <summary>
        /// Replaced by each call to Start or GetAllNetworkDevices, so it holds whichever
        /// enumeration ran last.
        /// </summary>
        CaptureDeviceList mDevices;

        private Stopwatch sw = new Stopwatch();
        #endregion

        #region Constructors
        public SnifferProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
            : base(loggerProvider, configurationProvider)
        {
        }
        #endregion

        #region Properties
        /// <summary> Only packets for sensor from this station regardent
        /// </summary>
        public bool ForSensor { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Dispose(bool) has an empty body, so disposing does not close the adapter; call Stop for
        /// that.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {

        }

        /// <summary> Start Meyton Sniffer
        /// </summary>
        public int Start(string device_name, List<string> iplist, int port)
        {
            // Restarted on every Start, so elapsed time counts from the latest start.
            sw.Stop();
            sw.Reset();
            sw.Start();
            if (this.ConfigurationProvider.ActualConfig.Debug)
            {
                this.LoggerProvider.Log("MeytonSniffer: Selected network device mac address: {0} ".Invariant(device_name));
            }
            // A new enumeration and an empty reassembly dictionary on each start drop any partial
            // data from an earlier capture.
            mDevices = CaptureDeviceList.New();
            mReceivedDatas = new Dictionary<string, byte[]>();
            if (mDevices.Count < 1)
            { // Keine Geräte gefunden. Abbrechen...
                if (this.ConfigurationProvider.ActualConfig.Debug)
                {
                    this.LoggerProvider.Log("MeytonSniffer: No devices were found on this machine");
                }
                // Start returns -1 when no adapters exist, -2 when none matches the MAC, and 0
                // otherwise, even if StartCapture throws.
                return -1;
            }

            if (this.ConfigurationProvider.ActualConfig.Debug)
            {
                foreach (LibPcapLiveDevice dev in mDevices.Cast<LibPcapLiveDevice>())
                {
                    string name = dev.Interface != null ? dev.Interface.FriendlyName : dev.Name;
                    if (dev.Addresses == null)
                    {
                        this.LoggerProvider.Log("MeytonSniffer: DeviceName: {0} Addresses: no".Invariant(name));
                        continue;
                    }
                    // A MAC is logged only for adapters with at least one address whose text has
                    // no "::", which skips compressed IPv6 forms; otherwise it is empty and logged
                    // as "unknown".
                    string mac = dev.Addresses != null && dev.Addresses.Count > 0 && dev.Addresses.Any(m => m.Addr != null && m.Addr.ipAddress != null && !m.Addr.ipAddress.ToString().Contains("::")) && dev.Interface != null && dev.Interface.MacAddress != null ? dev.Interface.MacAddress.ToString() : string.Empty;
                    string friendlymac = string.Empty;
                    // Inserts a dash after every two characters, so a PhysicalAddress string
                    // "001A2B3C4D5E" becomes "00-1A-2B-3C-4D-5E".
                    for (int i = 0; i < mac.Length; i += 2)
                    {
                        friendlymac += mac.Substring(i, 2);
                        if (i + 2 < mac.Length)
                        {
                            friendlymac += "-";
                        }
                    }
                    if (string.IsNullOrEmpty(friendlymac))
                    {
                        friendlymac = "unknown";
                    }

                    this.LoggerProvider.Log("MeytonSniffer: DeviceName: {0} Addresses: yes MAC-Address: {1}".Invariant(name, friendlymac));
                    foreach (PcapAddress address in dev.Addresses)
                    {
                        if (address.Addr != null && address.Addr.ipAddress != null)
                        {
                            this.LoggerProvider.Log("MeytonSniffer: DeviceName: {0} Address: {1}".Invariant(name, address.Addr.ipAddress.ToString()));
                        }
                        if (address.Broadaddr != null && address.Broadaddr.ipAddress != null)
                        {
                            this.LoggerProvider.Log("MeytonSniffer: DeviceName: {0} Broad-Address: {1}".Invariant(name, address.Broadaddr.ipAddress.ToString()));
                        }
                    }
                }
            }

            int device_index = -1;
            // Only adapters with an address that is not in compressed IPv6 form are candidates;
            // device_index refers to positions in this filtered list.
            var devices = mDevices.Cast<LibPcapLiveDevice>().Where(n => n.Addresses != null && n.Addresses.Count > 0 && n.Addresses.Any(m => m.Addr != null && m.Addr.ipAddress != null && !m.Addr.ipAddress.ToString().Contains("::"))).ToList();
            for (int i = 0; i < devices.Count; i++)
            {
                var dev = devices[i];
                string mac = "";
                if (dev.Interface == null || dev.Interface.MacAddress == null)
                {
                    continue;
                }
                string macPlainText = dev.Interface.MacAddress.ToString();
                for (int y = 0; y < macPlainText.Length; y += 2)
                {
                    mac += macPlainText.Substring(y, 2);
                    if (y + 2 < macPlainText.Length)
                    {
                        mac += "-";
                    }
                }
                // Exact, case-sensitive match, so device_name must use the same uppercase,
                // dash-separated form built above.
                if (mac == device_name)
                {
                    device_index = i;
                    // Either way the first match wins; with Debug on the match is logged before
                    // leaving the loop.
                    if (!this.ConfigurationProvider.ActualConfig.Debug)
                    {
                        break;
                    }

                    this.LoggerProvider.Log("MeytonSniffer: Network device found.");
                    break;
                }
            }
            if (device_index == -1)
            {
                if (this.ConfigurationProvider.ActualConfig.Debug)
                {
                    this.LoggerProvider.Log("MeytonSniffer: No network device found which matched with mac address.");
                }
                return -2;
            }

            mDevice = devices[device_index];
            // The handler is attached before opening and capturing, so no arriving packet is
            // missed.
            mDevice.OnPacketArrival += new PacketArrivalEventHandler(device_OnPacketArrival);
            // Promiscuous mode also delivers frames addressed to other hosts on the segment.
            mDevice.Open(DeviceModes.Promiscuous);

            // The filter is applied after Open because the capture library compiles it against an
            // open adapter.
            string filter = CreateFilter(iplist);
            mDevice.Filter = filter;

            // A capture failure is only logged; callers still get 0 and no packets arrive.
            try
            {
                mDevice.StartCapture();
            }
            catch (Exception ex)
            {
                this.LoggerProvider.Log("StartCapture doesn't work");
                this.LoggerProvider.Log(ex);
            }

            return 0;
        }

        /// <summary>
        /// Capture is stopped while the filter changes and then restarted; errors are logged, not
        /// thrown.
        /// </summary>
        public void UpdateFilter(List<string> iplist)
        {
            try
            {
                if (mDevice != null)
                {
                    mDevice.StopCapture();
                    mDevice.Filter = CreateFilter(iplist);
                    this.LoggerProvider.Log("Update filter: " + mDevice.Filter);
                    mDevice.StartCapture();
                }
            }
            catch (Exception ex)
            {
                this.LoggerProvider.Log(ex);
            }
        }

        private string CreateFilter(List<string> iplist)
        {
            string filter = "dst host " + this.ConfigurationProvider.ActualConfig.MeytonDestinationIP; // discovery
            if (iplist.Count == 1)
            {
                filter += " and src host " + iplist[0];
            }
            else if (iplist.Count > 1)
            {
                filter += " and ( ";
                foreach (var ip in iplist)
                {
                    filter += "src host " + ip + " or ";
                }
                // Removes the trailing "or " (three characters) left by the loop; the space before
                // it stays before ")".
                filter = filter.Substring(0, filter.Length - 3);
                filter += ")";
            }
            // ForSensor drops the destination clause entirely, keeping only the source list; with
            // an empty list the filter is "", which pcap treats as matching every packet.
            if (this.ForSensor)
            {
                filter = "";
                if (iplist.Count == 1)
                {
                    filter += " src host " + iplist[0];
                }
                else if (iplist.Count > 1)
                {
                    filter += " ( ";
                    foreach (var ip in iplist)
                    {
                        filter += "src host " + ip + " or ";
                    }
                    filter = filter.Substring(0, filter.Length - 3);
                    filter += ")";
                }
            }
            return filter;
        }

        /// <summary>
        /// Detaching works with a new delegate instance because delegates compare equal by target
        /// and method; mDevice is not cleared, and close errors are ignored.
        /// </summary>
        public void Stop()
        {
            if (mDevice != null)
            {
                try
                {
                    mDevice.OnPacketArrival -= new PacketArrivalEventHandler(device_OnPacketArrival);
                    mDevice.Close();
                }
                catch (Exception)
                { }
            }
        }

        /// <summary> get all network devices
        /// </summary>
        public IList<NetworkDevices> GetAllNetworkDevices()
        {
            // If enumeration throws, the exception is logged and the list gathered so far,
            // possibly empty, is returned.
            IList<NetworkDevices> network_devices = new List<NetworkDevices>();
            try
            {
                mDevices = CaptureDeviceList.New();
                if (this.ConfigurationProvider.ActualConfig.Debug)
                {
                    foreach (LibPcapLiveDevice dev in mDevices.Cast<LibPcapLiveDevice>())
                    {
                        string name = dev.Interface != null ? dev.Interface.FriendlyName : dev.Name;
                        // Unnamed adapters are skipped only in this logging pass; the selection
                        // below does not check names.
                        if (string.IsNullOrEmpty(name)) { continue; }
                        if (dev.Addresses == null || !dev.Addresses.Any())
                        {
                            this.LoggerProvider.Log("GetAllNetworkDevices: DeviceName: {0} Addresses: no".Invariant(name));
                            continue;
                        }
                        this.LoggerProvider.Log("GetAllNetworkDevices: DeviceName: {0} Addresses: yes".Invariant(name));
                        int addr_cnt = 1;
                        foreach (PcapAddress address in dev.Addresses)
                        {
                            this.LoggerProvider.Log("GetAllNetworkDevices: DeviceName: {0} Address-Nbr: {1}".Invariant(name, addr_cnt));
                            if (address.Addr != null && address.Addr.ipAddress != null)
                            {
                                this.LoggerProvider.Log("GetAllNetworkDevices: DeviceName: {0} Address: {1}".Invariant(name, address.Addr.ipAddress.ToString()));
                            }
                            if (address.Broadaddr != null && address.Broadaddr.ipAddress != null)
                            {
                                this.LoggerProvider.Log("GetAllNetworkDevices: DeviceName: {0} Broad-Address: {1}".Invariant(name, address.Broadaddr.ipAddress.ToString()));
                            }
                            addr_cnt++;
                        }
                    }
                }

                var devices = mDevices.Cast<LibPcapLiveDevice>().Where(n => n.Addresses != null && n.Addresses.Count > 0 && n.Addresses.Any(m => m.Addr != null && m.Addr.ipAddress != null && !m.Addr.ipAddress.ToString().Contains("::"))).ToList();
                // Counts only adapters actually added, so each index is the position in the
                // returned list.
                int n_ctr = 0;
                foreach (var dev in devices)
                {
                    string mac = string.Empty;
                    if (dev.Interface == null || dev.Interface.MacAddress == null)
                    {
                        continue;
                    }
                    string macPlainText = dev.Interface.MacAddress.ToString();
                    for (int i = 0; i < macPlainText.Length; i += 2)
                    {
                        mac += macPlainText.Substring(i, 2);
                        if (i + 2 < macPlainText.Length)
                        {
                            mac += "-";
                        }
                    }
                    // The MAC is stored in the same dash format Start compares against.
                    network_devices.Add(new NetworkDevices(dev.Interface.FriendlyName, dev.Description, n_ctr, mac));
                    n_ctr++;
                }
            }
            catch (Exception ex)
            {
                this.LoggerProvider.Log(ex);
            }
            return network_devices;
        }

        /// <summary> Test WinPCap / Loaded?!
        /// </summary>
        public bool TestWCap()
        {
            try
            {
                // Reading Instance forces the native capture library to load; any exception means
                // it is unavailable.
                _ = CaptureDeviceList.Instance;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Events

        public delegate void OnReceive(object sender, SnifferEventArgs e);
        public event OnReceive ReceiveEvent;

        /// <summary> Called when device catches a packet....aufruf beim Datenempfang?!
        /// </summary>
        private void device_OnPacketArrival(object sender, PacketCapture e)
        {
            try
            {
                // Offsets assume an Ethernet frame carrying IPv4 without options: bytes 26 to 29
                // are the source address and the payload starts at 42, after the 14-byte Ethernet,
                // 20-byte IPv4 and 8-byte UDP headers.
                RawCapture packet = e.GetPacket();
                // The reassembly dictionary is not thread-safe, so every read and update happens
                // inside this lock.
                lock (lockObj)
                {
                    DateTime now = DateTime.Now;

                    // Data start at offset 42
                    byte[] data = new byte[packet.Data.Length - 42];
                    string ip = packet.Data[26] + "." + packet.Data[27] + "." + packet.Data[28] + "." + packet.Data[29];

                    if (string.IsNullOrEmpty(ip))
                    {
                        return;
                    }

                    // A frame shorter than 42 bytes has already thrown at the array allocation
                    // above and is dropped by the catch.
                    Array.Copy(packet.Data, 42, data, 0, packet.Data.Length - 42);

                    // The first frame from a sender creates a null entry that is filled just
                    // below.
                    if (!mReceivedDatas.ContainsKey(ip))
                    {
                        mReceivedDatas.Add(ip, null);
                    }

                    // The first payload is kept whole; each later payload loses its first 8 bytes
                    // before being appended, e.g. 100 cached bytes plus a 50-byte payload give
                    // 142.
                    if (mReceivedDatas[ip] == null)
                    {
                        mReceivedDatas[ip] = data;
                    }
                    else
                    {
                        // Math.Max keeps the size valid for payloads of 8 bytes or fewer, which
                        // add nothing.
                        byte[] newCacheData = new byte[Math.Max(data.Length - 8, 0) + mReceivedDatas[ip].Length];
                        Array.Copy(mReceivedDatas[ip], 0, newCacheData, 0, mReceivedDatas[ip].Length);
                        if (data.Length > 8)
                        {
                            Array.Copy(data, 8, newCacheData, mReceivedDatas[ip].Length, data.Length - 8);
                        }
                        mReceivedDatas[ip] = newCacheData;
                    }

                    // 1514 is a full Ethernet frame for a 1500-byte MTU without checksum;
                    // full-size frames keep accumulating and a shorter one completes the message.
                    // With no subscriber, data keeps accumulating per sender.
                    if (ReceiveEvent != null && packet.Data.Length < 1514)
                    {
                        // The handler gets its own copy, and the entry is then removed so the next
                        // frame from this sender starts a new message.
                        var pds = new byte[mReceivedDatas[ip].Length];
                        Array.Copy(mReceivedDatas[ip], 0, pds, 0, mReceivedDatas[ip].Length);
                        // Time is the clock when the handler ran, not the capture timestamp, and
                        // sender is null.
                        ReceiveEvent(null, new SnifferEventArgs { PacketDatas = pds, IP = ip, Time = now });
                        mReceivedDatas.Remove(ip);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure drops the frame silently; fragments already cached for that sender
                // remain.
                string mMessage = ex.Message;
            }
        }
        #endregion
    }
}
