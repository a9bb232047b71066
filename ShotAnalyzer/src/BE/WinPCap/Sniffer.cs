/*
 * Captures packets on one network adapter chosen by its MAC address, rebuilds each sender's
 * payload and hands finished messages to subscribers. Start looks up the adapter, attaches the
 * arrival handler, opens it in promiscuous mode and sets a filter on the given source hosts before
 * capturing. The arrival handler strips the frame headers and appends pieces per source IPv4
 * address in mReceivedDatas. It raises ReceiveEvent when a frame shorter than a full-size Ethernet
 * frame arrives. Stop detaches the handler and closes the device, and GetAllNetworkDevices lists
 * adapters in the same dashed MAC form that Start matches against.
 */
using System;
using System.Collections.Generic;
using SharpPcap.LibPcap;
using SharpPcap.WinPcap;
using SharpPcap;

namespace ShotAnalyzer.BE.WinPCap
{
    public class Sniffer : IDisposable
    {
        #region public fields

        /// <summary>
        /// When true, Start drops the destination condition and filters on source hosts only. It is
        /// read only inside Start, so set it before calling.
        /// </summary>
        public bool ForSensor
        { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// Dispose does nothing to the capture; Stop is the call that detaches the handler and
        /// closes the device.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public event OnReceive ReceiveEvent;

        /// <summary>
        /// Returns -1 when no capture devices exist, -2 when no adapter's MAC matches device_name,
        /// and 0 once capture has begun. Each call replaces the reassembly buffers, so partial data
        /// from an earlier run is dropped.
        /// </summary>
        public int Start(string device_name, List<string> iplist, int port)
        { 
            mDevices = CaptureDeviceList.Instance;
            mReceivedDatas = new Dictionary<string, byte[]>();

            if (mDevices.Count < 1)
                return -1;

            var result = -1;
            var i = 0;
            for (i = 0; i < mDevices.Count; i++)
            {
                var pcap = (PcapDevice)mDevices[i];
                var pda = "";
                if (pcap.Interface == null || pcap.Interface.MacAddress == null)
                    continue;
                var n = pcap.Interface.MacAddress.ToString();
                // Turns the twelve hex digits of the MAC into six pairs joined by five dashes; the
                // comparison with device_name is exact and case-sensitive.
                for (int k = 0; k < n.Length; k += 2)
                {
                    pda += n.Substring(k, 2);
                    if (k + 2 < n.Length)
                        pda += "-";
                }
                if (pda == device_name)
                {
                    result = i;
                    break;
                }
            }
            if (result == -1)
                return -2;

            mDevice = (WinPcapDevice)mDevices[result];

            // The handler is attached before the device is opened and capture starts, so the first
            // arriving packet already reaches it.
            mDevice.OnPacketArrival +=
                device_OnPacketArrival;
            mDevice.Open(SharpPcap.DeviceMode.Promiscuous);

            string filter = "dst host 224.0.0.1";

            // With hosts A and B the filter becomes the destination condition followed by "and (
            // src host A or src host B )". The Substring cuts the trailing "or " left by the loop,
            // and an empty list keeps only the destination condition.
            if (iplist.Count == 1)
                filter += " and src host " + iplist[0];         
            else if (iplist.Count > 1)
            {
                filter += " and ( ";
                foreach (var item in iplist)
                {
                    filter += "src host " + item + " or ";
                }
                filter = filter.Substring(0, filter.Length - 3);
                filter += ")";
            }
            // In sensor mode the filter is rebuilt from scratch without the destination condition,
            // so an empty iplist leaves an empty filter string.
            if (ForSensor)
            {
                filter = "";
                if (iplist.Count == 1)
                    filter += " src host " + iplist[0];
                else if (iplist.Count > 1)
                {
                    filter += " ( ";
                    foreach (var item in iplist)
                    {
                        filter += "src host " + item + " or ";
                    }
                    filter = filter.Substring(0, filter.Length - 3);
                    filter += ")";
                }
            }

            mDevice.Filter = filter; 

            mDevice.StartCapture();
            return 0;
        }

        /// <summary>
        /// Detaching first keeps late arrivals out of the buffers. Exceptions from closing are
        /// ignored, and mDevice stays set, so a repeated Stop closes it again.
        /// </summary>
        public void Stop()
        {
            if (mDevice != null)
            {
                try
                {
                    mDevice.OnPacketArrival -=
                        device_OnPacketArrival;
                    mDevice.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Skips adapters without a MAC, adapters whose description or friendly name marks them as
        /// tunnel, USB driver, VMware, VirtualBox or Bluetooth devices, and adapters with no
        /// non-null address. The index given to NetworkDevices counts only listed adapters, so it
        /// can differ from the position in CaptureDeviceList; Start selects by MAC instead.
        /// </summary>
        public static IList<NetworkDevices> GetAllNetworkDevices()
        {
            IList<NetworkDevices> devices = new List<NetworkDevices>();
            var dev = CaptureDeviceList.Instance;
            var i = 0;
            foreach (var item in dev)
            {
                var dev2 = (PcapDevice)item;
                if (dev2.Interface == null || dev2.Interface.MacAddress == null)
                    continue;
                if ((dev2.Description.IndexOf("MS Tunnel") == -1)
                    && (dev2.Description.IndexOf("USB Driver") == -1)
                    && (dev2.Description.IndexOf("VMware") == -1)
                    && (dev2.Interface.FriendlyName.IndexOf("VirtualBox") == -1)
                    && (dev2.Description.IndexOf("Bluetooth") == -1))
                {
                    if (dev2.Interface.Addresses != null)
                    {
                        if (dev2.Interface.Addresses.Count > 0)
                        { 
                            var iplist = false;
                            foreach (var ipitem in dev2.Interface.Addresses)
                            {
                                if ((ipitem.Addr != null))
                                {
                                    iplist = true;
                                    break;
                                }
                            }
                            if (iplist)
                            {
                                var pda = "";
                                var n = dev2.Interface.MacAddress.ToString();
                                for (int k = 0; k < n.Length; k += 2)
                                {
                                    pda += n.Substring(k, 2);
                                    if (k + 2 < n.Length)
                                        pda += "-";
                                }
                                devices.Add(new NetworkDevices(dev2.Interface.FriendlyName, dev2.Description, i, pda));
                                i++;
                            }
                        }
                    }
                }
            }
            return devices;
        }

        #endregion

        #region private methods

        /// <summary>
        /// The fixed offsets assume an Ethernet II frame carrying IPv4 with a 20-byte header and
        /// UDP: 14 + 20 + 8 = 42 bytes come before the payload, and bytes 26 to 29 hold the IPv4
        /// source address. Any exception, such as a frame under 42 bytes giving a negative array
        /// size, is swallowed and the packet is dropped.
        /// </summary>
        private void device_OnPacketArrival(object sender, CaptureEventArgs e)
        {
            try
            {
                var receive_time = DateTime.Now;
                var data = new byte[e.Packet.Data.Length - 42];
                var ip = e.Packet.Data[26].ToString() + '.' +
                    e.Packet.Data[27].ToString() + '.' +
                    e.Packet.Data[28].ToString() + '.' +
                    e.Packet.Data[29].ToString();
                Array.Copy(e.Packet.Data, 42, data, 0, e.Packet.Data.Length - 42);
                if (!mReceivedDatas.ContainsKey(ip))
                {
                    mReceivedDatas.Add(ip, null);
                }
                var ipdata = mReceivedDatas[ip];
                if (ipdata == null)
                        mReceivedDatas[ip] = data;
                else
                {
                    // Continuation pieces lose their first 8 bytes before being appended. Frames
                    // of 1514, 1514 and 600 bytes give payloads of 1472, 1472 and 558, so the
                    // buffer grows to 1472, then 2936, then 3486, and the third, shorter frame
                    // raises the event.
                    var newdata = new byte[(Math.Max(data.Length - 8, 0) + ipdata.Length)];
                    Array.Copy(ipdata, 0, newdata, 0, ipdata.Length);

                    if(data.Length > 8)
                    System.Array.Copy(data, 8, newdata, ipdata.Length, data.Length - 8);
                    mReceivedDatas[ip] = newdata;
                }
                // 1514 bytes is a full Ethernet frame without its checksum, so only a shorter
                // frame ends a message. The buffer is then removed so that sender's next message
                // starts fresh.
                if ((ReceiveEvent != null) && (e.Packet.Data.Length < 1514))
                {
                    ReceiveEvent(this, new SnifferEventArgs
                    {
                        PacketDatas = mReceivedDatas[ip],
                        IP = ip,
                        Time = receive_time
                    });
                    mReceivedDatas.Remove(ip);
                }
            }
            catch (Exception ex)
            {
                var s = ex.Message;
            }
        }

        #endregion

        #region private fields

        /// <summary>
        /// Maps each source IPv4 address to the payload collected so far for its message in
        /// progress.
        /// </summary>
        private Dictionary<string, byte[]> mReceivedDatas;
        private WinPcapDevice mDevice;
        private CaptureDeviceList mDevices;
        public delegate void OnReceive(object sender, SnifferEventArgs e);
        #endregion

        /// <summary>
        /// Reports whether the capture device list can be enumerated; any exception gives false.
        /// </summary>
        public static bool TestWCap()
        {
            try
            {
                var dev = CaptureDeviceList.Instance;
                return true;

            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
