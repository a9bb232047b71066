using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// The answer to "device information" (0x50), 43 bytes:
    /// Vendor u16 | Product u16 (shown in hex) | HardwareVersion u8.u8 | FirmwareVersion u8.u8 |
    /// SerialNumber 8 ASCII | Model u8 | Regions u8 | ProtocolVersionMajor u8 | ProtocolVersionMinor u8 |
    /// Locked u8 | Function u8 | MacAddress 6 | ApSsidLength u8 | ApSsid 14.
    /// </summary>
    public class DeviceInformationConverter : BaseConverter
    {
        protected override int MinLength => 43;

        protected override object Convert(object parameter)
        {
            return new ElridexWifiDeviceInformation
            {
                Vendor = this.ReadId(),
                Product = this.ReadId(),
                HardwareVersion = this.ReadVersion(),
                FirmwareVersion = this.ReadVersion(),
                SerialNumber = this.ReadString(8),
                Model = this.ReadByte().ToString(),
                Regions = this.ReadByte().ToString(),
                ProtocolVersionMajor = this.ReadByte().ToString(),
                ProtocolVersionMinor = this.ReadByte().ToString(),
                Locked = this.ReadByte(),
                Function = this.ReadByte(),
                MacAddress = this.Read(6),
                ApSsidLength = this.ReadByte(),
                ApSsid = this.Read(14)
            };
        }
    }
}
