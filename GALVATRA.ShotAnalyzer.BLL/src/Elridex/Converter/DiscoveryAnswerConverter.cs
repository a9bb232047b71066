using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// The device's answer to the find command (ElridexDeviceFinder takes 29 or 34 bytes):
    /// Vendor u16 | Product u16 (shown in hex) | HardwareVersion u8.u8 | FirmwareVersion u8.u8 |
    /// SerialNumber 8 ASCII | DeviceMode u8 | IpAddress 4 | Port u16 | ClientIpAddress 4 | Busy u8 |
    /// Reserved u8, and in the 34-byte answer also Model u8 | PowerState u16 |
    /// Voltage u8 (tenths of a volt) | Temperature s8 (degrees).
    /// </summary>
    public class DiscoveryAnswerConverter : BaseConverter
    {
        protected override int MinLength => 29;

        protected override object Convert(object parameter)
        {
            var answer = new ElridexWifiDiscoveryAnswer
            {
                Vendor = this.ReadId(),
                Product = this.ReadId(),
                HardwareVersion = this.ReadVersion(),
                FirmwareVersion = this.ReadVersion(),
                SerialNumber = this.ReadString(8),
                DeviceMode = (ElridexWifiDeviceMode)this.ReadByte(),
                IpAddress = this.ReadIpAddress(),
                Port = this.ReadUInt16(),
                ClientIpAddress = this.ReadIpAddress(),
                Busy = this.ReadByte(),
                Reserved = this.ReadByte(),
                LastFoundTimestamp = System.DateTime.Now
            };
            if (this.Length >= 34)
            {
                answer.Model = this.ReadByte();
                answer.PowerState = this.ReadUInt16();
                answer.Voltage = this.ReadByte() / 10.0;
                answer.Temperature = (sbyte)this.ReadByte();
            }
            return answer;
        }
    }
}
