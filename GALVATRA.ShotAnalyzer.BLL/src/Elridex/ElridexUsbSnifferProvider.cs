using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using SharpPcap;
using SharpPcap.LibPcap;
using System;
using System.Linq;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// Captures an Elridex Expert on USB: the USBPcap capture of its root hub (UsbFilter, as the
    /// device search found it), read through libpcap. The transfers of the device (UsbDeviceId)
    /// carry the packets that the WiFi link carries in TCP, so they are decoded and raised the
    /// same way.
    /// </summary>
    public class ElridexUsbSnifferProvider : ElridexSnifferProvider
    {
        private ElridexWifiDiscoveryAnswer usbDevice;

        public ElridexUsbSnifferProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(loggerProvider, configurationProvider)
        {
        }

        /// <summary>
        /// -33 = not defined error, -1 = no capture device for the filter, 0 = started
        /// </summary>
        public new int Start(ElridexWifiDiscoveryAnswer elridexDevice)
        {
            try
            {
                this.usbDevice = elridexDevice;
                mDevice = CaptureDeviceList.New().OfType<LibPcapLiveDevice>().FirstOrDefault(n => n.Name == elridexDevice.UsbFilter);
                if (mDevice == null)
                {
                    return -1;
                }
                mDevice.OnPacketArrival += Device_OnUsbPacketArrival;
                mDevice.Open(DeviceModes.None);
                mDevice.StartCapture();
                return 0;
            }
            catch (Exception ex)
            {
                LoggerProvider.Log(ex);
                return -33;
            }
        }

        public new void Stop()
        {
            if (mDevice != null)
            {
                mDevice.OnPacketArrival -= Device_OnUsbPacketArrival;
            }
            base.Stop();
        }

        /// <summary>
        /// A USBPcap packet: its header (headerLen u16 | irpId u64 | status u32 | function u16 |
        /// info u8, bit 0 set from the device | bus u16 | device u16 | endpoint u8 | transfer u8 |
        /// dataLength u32, and a stage byte for control transfers), then the transfer's data.
        /// </summary>
        private void Device_OnUsbPacketArrival(object sender, PacketCapture e)
        {
            var rawCapture = e.GetPacket();
            var data = rawCapture.Data;
            if (data.Length < 27)
            {
                return;
            }
            var headerLength = BitConverter.ToUInt16(data, 0);
            if (data.Length <= headerLength || BitConverter.ToUInt16(data, 19) != usbDevice.UsbDeviceId)
            {
                return;
            }
            var payload = new byte[data.Length - headerLength];
            Array.Copy(data, headerLength, payload, 0, payload.Length);
            ProcessPackage(payload, (data[16] & 1) == 0, rawCapture.Timeval.Date.ToLocalTime());
        }
    }
}
