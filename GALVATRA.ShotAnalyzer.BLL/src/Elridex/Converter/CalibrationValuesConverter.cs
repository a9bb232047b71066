using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// The answer to "read calibration from unit" (0x52), 8 bytes:
    /// LensDistance i32 | CenterX u16 | CenterY u16 (the centre in sensor pixels, as the
    /// "write center" command 0x8c sends it in Value and Index). Target is not sent.
    /// </summary>
    public class CalibrationValuesConverter : BaseConverter
    {
        protected override int MinLength => 8;

        protected override object Convert(object parameter)
        {
            return new ElridexWifiCalibrationValues
            {
                LensDistance = this.ReadInt32(),
                CenterX = this.ReadUInt16(),
                CenterY = this.ReadUInt16()
            };
        }
    }
}
