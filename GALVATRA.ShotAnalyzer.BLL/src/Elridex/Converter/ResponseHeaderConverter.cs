using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// The 8-byte header in front of every packet from the device:
    /// PackageIndex u16 | PackageType u8 | Status u8 | RequestType u8 | CommandId u8 | Length u16 (of the body after it).
    /// </summary>
    public class ResponseHeaderConverter : BaseConverter
    {
        protected override int MinLength => 8;

        protected override object Convert(object parameter)
        {
            return new ElridexWifiResponseHeader
            {
                PackageIndex = this.ReadUInt16(),
                PackageType = (ElridexWifiPackageType)this.ReadByte(),
                Status = (ElridexWifiPackageStatus)this.ReadByte(),
                RequestType = (ElridexWifiRequestType)this.ReadByte(),
                CommandId = this.ReadByte(),
                Length = this.ReadUInt16()
            };
        }
    }
}
