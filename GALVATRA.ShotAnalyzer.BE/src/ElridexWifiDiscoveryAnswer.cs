/*
 * Describes one Elridex device found over the network or USB, with its identity, endpoint and
 * power readings. The power flags are derived from bits of PowerState. IsActive depends on how
 * recently LastFoundTimestamp was set, and it is compared against local time. Ssid,
 * ConfigDisplayName and ToString build display text from SerialNumber.
 */
using GALVATRA.ShotAnalyzer.BE.Extension;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;
using System.Xml.Serialization;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiDiscoveryAnswer
    {
        public String Vendor { get; set; }
        public String Product { get; set; }
        public String HardwareVersion { get; set; }
        public String FirmwareVersion { get; set; }
        public String SerialNumber { get; set; }
        [XmlIgnore] // a device saved in ElridexExpert.cfg: XmlSerializer takes no enum without members
        public ElridexWifiDeviceMode DeviceMode { get; set; }
        public String IpAddress { get; set; }
        public Int32 Port { get; set; }
        public String ClientIpAddress { get; set; }
        public Int32 Busy { get; set; }
        public Int32 Reserved { get; set; }
        public int Model { get; set; }
        public Int64 PowerState { get; set; }
        public Double Voltage { get; set; }
        public Double Temperature { get; set; }

        /// <summary>
        /// Bits 13, 14 and 15 of PowerState, read through IsBitSet, back this flag and the next
        /// two; the event and real-time packet classes use the same bit numbers.
        /// </summary>
        public Boolean IsTriggerSensorIsConnectedAndPowered
        {
            get
            {
                return this.PowerState.IsBitSet(13);
            }
        }

        public Boolean IsCableConnected
        {
            get
            {
                return this.PowerState.IsBitSet(14);
            }
        }

        public Boolean IsChargingInProcess
        {
            get
            {
                return this.PowerState.IsBitSet(15);
            }
        }

        public Boolean IsMockDevice { get; set; }
        public DateTime? LastFoundTimestamp { get; set; }
        /// <summary>
        /// True only when the device was seen within the last five seconds. For example, a device
        /// found at 12:00:00 still counts at 12:00:05 but not at 12:00:05.1. A null timestamp means
        /// inactive.
        /// </summary>
        public Boolean IsActive
        {
            get
            {
                if (!this.LastFoundTimestamp.HasValue)
                    return false;
                if (DateTime.Now.Subtract(this.LastFoundTimestamp.Value).TotalSeconds > 5)
                    return false;
                return true;
            }
        }
        public Boolean IsUsbDevice { get; set; }
        /// <summary>
        /// A WiFi device uses only the first eight characters of its serial, which must then be at
        /// least eight long or Substring throws. A USB device uses the whole serial, e.g. serial
        /// "12345678AB" over WiFi gives "ELRIDEX_12345678".
        /// </summary>
        public String Ssid
        {
            get
            {
                if (String.IsNullOrEmpty(this.SerialNumber))
                    return "not selected";
                return "ELRIDEX_" + (this.IsUsbDevice ? this.SerialNumber : this.SerialNumber.Substring(0, 8));
            }
        }

        public String UsbFilter { get; set; }
        public Int32 UsbDeviceId { get; set; }
        public Int32 UsbPort { get; set; }

        /// <summary>
        /// Unlike Ssid, this ignores IsUsbDevice and has no empty check, so it always cuts the
        /// serial to eight characters and needs at least eight to exist.
        /// </summary>
        public String ConfigDisplayName
        {
            get
            {
                return "ELRIDEX_{0}"
                    .Invariant(this.SerialNumber.Substring(0, 8));
            }
        }

        /// <summary>
        /// USB devices get a short port and id line; every other device needs a serial of at least
        /// eight characters for the Network line.
        /// </summary>
        public override String ToString()
        {
            if (this.IsUsbDevice)
                return "USB Port: {0} DeviceId: {1}".Invariant(this.UsbPort, this.UsbDeviceId);
            return "Vendor:\t\t {0}\nProduct:\t {1}\nHardwareVersion: {2}\nFirmwareVersion: {3}\nDeviceMode:\t {4}\nSerialNumber:\t {5}\nNetwork:\t ELRIDEX_{6}\nIP-Address:\t {7}"
                .Invariant(this.Vendor, this.Product, this.HardwareVersion, this.FirmwareVersion, this.DeviceMode.ToString(), this.SerialNumber, this.SerialNumber.Substring(0, 8), this.IpAddress);
        }
    }
}
