using System;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// The body of a real-time packet with a position (126 bytes):
    /// PackageId u8 | ImageState u8 | StartX u16 | StartY u16 | BitmapX f32 | BitmapY f32 |
    /// ImageWidth u16 | ImageHeight u16 | AverageBlack u16 | X f32 | Y f32 | CenterX f32 | CenterY f32 |
    /// XRotated f32 | YRotated f32 | ShutterWidth u16 | Timer i64 | ShockValue u16 | ShockTime i64 |
    /// PiezoAccPreSum i32 | AxisX u16 | AxisY u16 | AxisZ u16 | AccValue i32 | TriggerValue i32 |
    /// Voltage f64 | PowerState i64 | Charge f64 | Temperature f64 | RowBin u8 | AnalogGain u8 |
    /// Vref u8 | ShockDetectionState u8 | Angle f64.
    /// Index is the header's PackageIndex; the distances, IsAiming and IsShot are the W2
    /// processor's. A shorter body is marked IsIncomplete.
    /// </summary>
    public class RealTimeDataConverter : BaseConverter
    {
        /// <summary>
        /// PackageIndex of the response header, set before ConvertBytes.
        /// </summary>
        public UInt16 PackageIndex { get; set; }

        protected override object Convert(object parameter)
        {
            var data = new ElridexWifiRealTimeData
            {
                TotalSize = this.Length,
                PackageId = (ElridexWifiRealTimeDataPackageTypes)this.ReadByte(),
                ImageState = (ElridexWifiRealTimeDataImageStates)this.ReadByte(),
                StartX = this.ReadUInt16(),
                StartY = this.ReadUInt16(),
                BitmapX = this.ReadSingle(),
                BitmapY = this.ReadSingle(),
                ImageWidth = this.ReadUInt16(),
                ImageHeight = this.ReadUInt16(),
                AverageBlack = this.ReadUInt16(),
                X = this.ReadSingle(),
                Y = this.ReadSingle(),
                CenterX = this.ReadSingle(),
                CenterY = this.ReadSingle(),
                XRotated = this.ReadSingle(),
                YRotated = this.ReadSingle(),
                ShutterWidth = this.ReadUInt16(),
                Index = this.PackageIndex,
                Timer = this.ReadInt64(),
                ShockValue = this.ReadUInt16(),
                ShockTime = this.ReadInt64(),
                PiezoAccPreSum = this.ReadInt32(),
                AxisX = this.ReadUInt16(),
                AxisY = this.ReadUInt16(),
                AxisZ = this.ReadUInt16(),
                AccValue = this.ReadInt32(),
                TriggerValue = this.ReadInt32(),
                Voltage = this.ReadDouble(),
                PowerState = this.ReadInt64(),
                Charge = this.ReadDouble(),
                Temperature = this.ReadDouble(),
                RowBin = this.ReadByte(),
                AnalogGain = this.ReadByte(),
                Vref = this.ReadByte(),
                ShockDetectionState = (ElridexWifiRealTimeDataShockDetectionStates)this.ReadByte(),
                Angle = this.ReadDouble()
            };
            data.IsIncomplete = this.IsIncomplete;
            return data;
        }
    }
}
