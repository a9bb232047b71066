using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// The body of a real-time packet without a position (NoDataPackage, 64 bytes):
    /// PackageId u8 | Reserved u8 | Index u16 | Timer i64 | AccValue i32 | PowerOffTimer i64 |
    /// ShockValue u16 | AxisX u16 | AxisY u16 | AxisZ u16 | Voltage f64 | PowerState i64 |
    /// Charge f64 | Temperature f64. A shorter body is marked IsIncomplete.
    /// </summary>
    public class RealTimeNoDataConverter : BaseConverter
    {
        protected override object Convert(object parameter)
        {
            var data = new ElridexWifiRealTimeNoData
            {
                TotalSize = this.Length,
                PackageId = (ElridexWifiRealTimeDataPackageTypes)this.ReadByte(),
                Reserved = this.ReadByte(),
                Index = this.ReadUInt16(),
                Timer = this.ReadInt64(),
                AccValue = this.ReadInt32(),
                PowerOffTimer = this.ReadInt64(),
                ShockValue = this.ReadUInt16(),
                AxisX = this.ReadUInt16(),
                AxisY = this.ReadUInt16(),
                AxisZ = this.ReadUInt16(),
                Voltage = this.ReadDouble(),
                PowerState = this.ReadInt64(),
                Charge = this.ReadDouble(),
                Temperature = this.ReadDouble()
            };
            data.IsIncomplete = this.IsIncomplete;
            return data;
        }
    }
}
