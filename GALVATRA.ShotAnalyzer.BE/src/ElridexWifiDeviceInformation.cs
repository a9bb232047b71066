/*
 * Holds the identity and configuration answer of an Elridex device as text fields and raw byte
 * fields; ToString prints only the vendor, product, version, serial and protocol fields.
 */
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiDeviceInformation
    {
        /// <summary>
        /// Pre-sizes MacAddress to six bytes and ApSsid to fourteen so both arrays exist before
        /// anything fills them; ApSsidLength is a separate value.
        /// </summary>
        public ElridexWifiDeviceInformation()
        {
            MacAddress = new Byte[6];
            ApSsid = new Byte[14];
        }

        public String Vendor { get; set; }
        public String Product { get; set; }
        public String HardwareVersion { get; set; }
        public String FirmwareVersion { get; set; }
        public String SerialNumber { get; set; }
        public String Model { get; set; }
        public String Regions { get; set; }
        public String ProtocolVersionMajor { get; set; }
        public String ProtocolVersionMinor { get; set; }
        public Byte Locked { get; set; }
        public Byte Function { get; set; }
        public Byte[] MacAddress { get; set; }
        public Byte ApSsidLength { get; set; }
        public Byte[] ApSsid { get; set; }

        public override String ToString()
        {
            return "Vendor:\t\t {0}\nProduct:\t {1}\nHardwareVersion: {2}\nFirmwareVersion:\t {3}\nSerialNumber:\t {4}\nProtocolVersionMajor\t{5}\nProtocolVersionMinor:\t{6}"
                .Invariant(Vendor, Product, HardwareVersion, FirmwareVersion, SerialNumber, ProtocolVersionMajor, ProtocolVersionMinor);
        }
    }
}
