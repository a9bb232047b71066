using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.Elridex.Converter;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// Captures the sensor's TCP traffic on the local adapter that shares its subnet, decodes each
    /// frame and raises typed events. Handlers run on the capture thread that SharpPcap starts in
    /// StartCapture, not on the caller's thread.
    /// </summary>
    public class ElridexSnifferProvider : BaseProvider, IDisposable
    {
        private ElridexWifiDiscoveryAnswer elridexDevice;

        public delegate void OnReceive(object sender, SnifferEventArgs e);
        public delegate void RealtimeDataReceived(object sender, ElridexWifiRealTimeData e);
        public delegate void RealtimeNoDataReceived(object sender, ElridexWifiRealTimeNoData e);
        public delegate void CalibrationDataReceived(object sender, ElridexWifiRealTimeData e);
        public delegate void EventCommandAnswerReceived(object sender, ElridexWifiCommandAnswer e);
        public delegate void EventDataReceived(object sender, ElridexWifiEventData e);

        public event EventDataReceived OnEventDataReceived;
        public event RealtimeDataReceived OnRealtimeDataReceived;
        public event RealtimeNoDataReceived OnRealtimeNoDataReceived;
        public event CalibrationDataReceived OnCalibrationDataReceived;
        public event EventCommandAnswerReceived OnCommandAnswerReceived;

        protected LibPcapLiveDevice mDevice = null;
        private CaptureDeviceList mDevices;

        public ElridexSnifferProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(loggerProvider, configurationProvider)
        {
        }

        /// <summary>
        /// -33 = not defined error, -3 = no device found, -2 = no active interface, -1 = no devices found, 0 = started
        /// </summary>
        public int Start(ElridexWifiDiscoveryAnswer elridexDevice)
        {
            try
            {
                if (this.ConfigurationProvider.ActualConfig.Debug)
                {
                    this.LoggerProvider.Log(
                        elridexDevice.ToString()
                        );
                }
                this.elridexDevice = elridexDevice;

                // Each Start takes a fresh snapshot of the capture devices, so adapters added
                // since the last call are found.
                this.mDevices = CaptureDeviceList.New();
                if (mDevices.Count < 1)
                {
                    if (this.ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log(
                             "ElridexSniffer: No network devices were found.");

                    }
                    return -1;
                }

                // A device on this machine's loopback (127.0.0.1: the stand-in that a run here
                // talks to) is captured on the loopback adapter, which has no broadcast address.
                var isLoopback = IPAddress.IsLoopback(IPAddress.Parse(this.elridexDevice.IpAddress));

                //Example 192.168.64
                var elridexDeviceNetworkWithoutDot = this.elridexDevice.IpAddress.Substring(0, this.elridexDevice.IpAddress.LastIndexOf("."));

                // Get the list of network interfaces
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                networkInterfaces = networkInterfaces
                    .Where(o =>
                    {
                        if (isLoopback)
                        {
                            return o.NetworkInterfaceType == NetworkInterfaceType.Loopback;
                        }
                        return o.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                               o.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                               o.NetworkInterfaceType != NetworkInterfaceType.Loopback;
                    })
                    .ToArray();

                if (!networkInterfaces.Any())
                {
                    if (this.ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log(
                             "ElridexSniffer: No active network devices were found."
                             );
                    }
                    return -2;
                }
                if (this.ConfigurationProvider.ActualConfig.Debug)
                {
                    this.LoggerProvider.Log(
                        "ElridexSniffer: Active network interfaces:"
                        );
                    foreach (var oNetworkInterface in networkInterfaces)
                    {
                        this.LoggerProvider.Log("ElridexSniffer: Id: {0} Name: {1}".Invariant(oNetworkInterface.Id, oNetworkInterface.Name));
                    }

                    foreach (LibPcapLiveDevice device in mDevices.AsQueryable().Cast<LibPcapLiveDevice>())
                    {

                        string name = device.Name;

                        if (device.Addresses == null)
                        {
                            this.LoggerProvider.Log("ElridexSniffer: DeviceName: {0} Addresses: no".Invariant(device.Name)
                        );
                            continue;
                        }


                        this.LoggerProvider.Log("ElridexSniffer: DeviceName: {0} Addresses: yes".Invariant(device.Name)
                        );
                        foreach (var oAddress in device.Addresses)
                        {
                            if (oAddress.Addr != null && oAddress.Addr.ipAddress != null)
                            {
                                this.LoggerProvider.Log("ElridexSniffer: DeviceName: {0} Address: {1}".Invariant(device.Name, oAddress.Addr.ipAddress.ToString()));
                            }

                            if (oAddress.Broadaddr != null && oAddress.Broadaddr.ipAddress != null)
                            {
                                this.LoggerProvider.Log("ElridexSniffer: DeviceName: {0} Broad-Address: {1}".Invariant(device.Name, oAddress.Broadaddr.ipAddress.ToString()));
                            }
                        }
                    }
                }

                var networkByte = elridexDevice.IpAddress.Split(new string[] { "." }, StringSplitOptions.None);
                var mainIpAddress = "{0}.{1}.{2}.".Invariant(networkByte[0], networkByte[1], networkByte[2]);

                // Npcap device names contain the adapter GUID that NetworkInterface.Id returns on
                // Windows, so this ties the capture device to an interface that is up and is not a
                // tunnel or loopback. Only addresses that also have a broadcast address are taken
                // into account.
                mDevice = mDevices.AsQueryable().Cast<LibPcapLiveDevice>().FirstOrDefault(
                            n => networkInterfaces.Any(w => n.Name.Contains(w.Id))

                            && n.Addresses != null && n.Addresses.Count > 0 &&
                            n.Addresses.Any(
                            m => m.Addr != null && m.Addr.ipAddress != null &&
                            m.Addr.ipAddress.ToString().StartsWith(mainIpAddress) &&
                            (isLoopback || m.Broadaddr != null && m.Broadaddr.ipAddress != null))
                            );




                if (mDevice == null)
                {
                    if (this.ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log(
                             "ElridexSniffer: No network device found which match with the ip address of the ELRIDEX device.");

                    }
                    return -3;
                }

                // The handler is attached before the device is opened and capture starts, so no
                // packet arrives without it.
                mDevice.OnPacketArrival +=
                    new PacketArrivalEventHandler(Device_OnPacketArrival);
                mDevice.Open(DeviceModes.None);

                if (this.ConfigurationProvider.ActualConfig.Debug)
                {
                    // Addresses[1] needs at least two entries on the chosen device. With fewer the
                    // indexer throws and Start returns -33.
                    this.LoggerProvider.Log("ElridexSniffer: Create filter for ip address: {0}".Invariant(mDevice.Addresses[1].Addr.ToString()));
                }

                string filter = this.CreateFilter(mDevice.Addresses[1].Addr.ToString(),
                    elridexDevice.IpAddress
          );

                mDevice.Filter = filter;

                mDevice.StartCapture();
                return 0;
            }
            catch (Exception ex)
            {
                LoggerProvider.Log(ex);
                return -33;
            }
        }

        public void Stop()
        {
            if (mDevice != null)
            {
                try
                {
                    // The handler is detached before Close so no callback reaches this instance
                    // after Stop. Errors while closing are ignored, so Stop never throws.
                    mDevice.OnPacketArrival -=
                         new PacketArrivalEventHandler(Device_OnPacketArrival);
                    mDevice.Close();
                }
                catch
                {

                }
            }
        }

        private string CreateFilter(string destinationIp, string sourceIp)
        {
            // Traffic in both directions is captured so that requests sent to the sensor reach
            // Device_OnPacketArrival along with its answers; only TCP on port 5001 is taken.
            return "(tcp and port 5001 and (dst host " + sourceIp + " or src host " + sourceIp + "))";
        }

        private void Device_OnPacketArrival(object sender, PacketCapture e)
        {
            try
            {
                var rawCapture = e.GetPacket();

                // PacketDotNet reads the link layer the adapter has (Ethernet on Npcap and on
                // Linux's lo) and the TCP header with its options (Linux sends timestamps), so
                // the payload is found without a fixed 54-byte offset. A segment without payload,
                // such as a bare acknowledgement, carries no ElridexWifiPackage.
                var tcpPacket = Packet.ParsePacket(rawCapture.LinkLayerType, rawCapture.Data).Extract<TcpPacket>();
                if (tcpPacket == null || tcpPacket.PayloadData == null || tcpPacket.PayloadData.Length == 0)
                {
                    return;
                }

                // A packet whose source is not the device was sent to it.
                var toDevice = ((IPPacket)tcpPacket.ParentPacket).SourceAddress.ToString() != elridexDevice.IpAddress;
                this.ProcessPackage(tcpPacket.PayloadData, toDevice, rawCapture.Timeval.Date.ToLocalTime());
            }
            catch (Exception ex)
            {
                var e2 = ex.Message;
            }
        }

        /// <summary>
        /// Decodes one ElridexWifiPackage (incl. ElridexWifiResponseHeader), or a request sent to
        /// the device, and raises its event.
        /// </summary>
        protected void ProcessPackage(byte[] bHeader, bool toDevice, DateTime receiveTime)
        {
            try
            {
                var headerConverter = new ResponseHeaderConverter();

                //Packet sent to the Elridex Device...
                if (toDevice)
                {
                    ElridexWifiRequestHeader requestHeader;
                    var commandConverter = new ElridexWifiCommandConverter();
                    requestHeader = commandConverter.ConvertBytes<ElridexWifiRequestHeader>(bHeader);

                    if (OnCommandAnswerReceived != null)
                    {
                        var header = new ElridexWifiResponseHeader();
                        // CommandId is read from the second payload byte. Data and RawCommand
                        // share the same array, which holds the whole payload.
                        var command = new ElridexWifiCommandAnswer
                        {
                            ReceiveTime = receiveTime,
                            CommandId = bHeader[1],
                            Data = bHeader,
                            RawCommand = bHeader,
                            CommandToDevice = true,
                            ElridexWifiRequestHeader = requestHeader
                        };
                        OnCommandAnswerReceived.Invoke(this, command);
                    }
                    return;
                }
                else
                {
                    var answerHeader = headerConverter.ConvertBytes<ElridexWifiResponseHeader>(bHeader);

                    switch (answerHeader.PackageType)
                    {
                        // The response header takes the first 8 payload bytes and its Length gives
                        // the body size. For example, a header with Length 12 means payload bytes
                        // 8 to 19 are the body.
                        case ElridexWifiPackageType.GolfShotResult:
                            {
                                byte[] b = new byte[answerHeader.Length];
                                if (answerHeader.Length > 0)
                                {
                                    System.Array.Copy(bHeader, 8, b, 0, b.Length);
                                }

                                var convEventData = new EventDataConverter();
                                var eventData = convEventData.ConvertBytes<ElridexWifiEventData>(b);

                                if (eventData != null)
                                {
                                    eventData.ReceiveTime = receiveTime;
                                    if (answerHeader.CommandId == (byte)ElridexWifiEventPackageTypes.InDownEvent)
                                    {
                                        // An in/down event is raised only for bodies of 12 or 14
                                        // bytes. Release and out/up events are raised only with an
                                        // empty body. Any other id or length is dropped without an
                                        // event.
                                        if (answerHeader.Length == 12 || answerHeader.Length == 14) // IN Event
                                        {
                                            eventData.PackageId = ElridexWifiEventPackageTypes.InDownEvent;
                                            OnEventDataReceived?.Invoke(this, eventData);
                                        }
                                    }
                                    else if (answerHeader.CommandId == (byte)ElridexWifiEventPackageTypes.ReleaseEvent)
                                    {
                                        if (answerHeader.Length == 0)
                                        {
                                            eventData.PackageId = ElridexWifiEventPackageTypes.ReleaseEvent;
                                            OnEventDataReceived?.Invoke(this, eventData);
                                        }
                                    }
                                    else if (answerHeader.CommandId == (byte)ElridexWifiEventPackageTypes.OutUpEvent)
                                    {
                                        if (answerHeader.Length == 0)
                                        {
                                            eventData.PackageId = ElridexWifiEventPackageTypes.OutUpEvent;
                                            OnEventDataReceived?.Invoke(this, eventData);
                                        }
                                    }
                                }
                                break;
                            }
                        // Realtime packages are split three ways. Calibration goes to
                        // OnCalibrationDataReceived, play results go to OnRealtimeDataReceived,
                        // and no-data packages are decoded again with their own converter for
                        // OnRealtimeNoDataReceived. Other package ids raise nothing.
                        case ElridexWifiPackageType.RealTimeData:
                            {
                                if (bHeader.Length >= answerHeader.Length)
                                {
                                    var convRealtimeData = new RealTimeDataConverter();
                                    // The converter is given the header's package index before
                                    // decoding the body.
                                    convRealtimeData.PackageIndex = answerHeader.PackageIndex;

                                    byte[] b = new byte[answerHeader.Length];
                                    System.Array.Copy(bHeader, 8, b, 0, b.Length);

                                    var simMode = convRealtimeData.ConvertBytes<ElridexWifiRealTimeData>(b);

                                    if (simMode.PackageId != ElridexWifiRealTimeDataPackageTypes.NoDataPackage)
                                    {
                                        simMode.ReceiveTime = receiveTime;
                                        if (simMode != null)
                                        {
                                            if (simMode.PackageId == ElridexWifiRealTimeDataPackageTypes.CalibrationInProcess)
                                            {
                                                OnCalibrationDataReceived(
                                                       this, simMode);
                                            }
                                            else if (simMode.PackageId == ElridexWifiRealTimeDataPackageTypes.PlayResultData)
                                            {
                                                OnRealtimeDataReceived(
                                                       this, simMode);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var convRealtimeNoData = new RealTimeNoDataConverter();
                                        var dataNoData = convRealtimeNoData.ConvertBytes<ElridexWifiRealTimeNoData>(b);
                                        dataNoData.ReceiveTime = receiveTime;


                                        if (dataNoData != null)
                                        {
                                            OnRealtimeNoDataReceived(
                                                   this, dataNoData);
                                        }
                                    }
                                }

                                break;
                            }
                        case ElridexWifiPackageType.Result:
                            {
                                // The body is copied only when a listener exists, because the copy
                                // is used for nothing but this event.
                                if (OnCommandAnswerReceived != null)
                                {
                                    byte[] b = new byte[answerHeader.Length];
                                    if (answerHeader.Length > 0)
                                    {
                                        System.Array.Copy(bHeader, 8, b, 0, (int)answerHeader.Length);
                                    }

                                    var command = new ElridexWifiCommandAnswer
                                    {
                                        ReceiveTime = receiveTime,
                                        CommandId = answerHeader.CommandId,
                                        Data = b,
                                        PackageIndex = answerHeader.PackageIndex,
                                        ElridexWifiResponseHeader = answerHeader,
                                        RawCommand = bHeader
                                    };

                                    OnCommandAnswerReceived.Invoke(this, command);
                                }
                            }
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                var e2 = ex.Message;

            }

            return;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {

        }
    }
}
