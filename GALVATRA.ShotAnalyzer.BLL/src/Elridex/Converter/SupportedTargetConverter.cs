using System;
using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// The data of the "read supported target" command (0xc0), 21 bytes:
    /// Id (16 bytes, as Guid(byte[])) | Distance i32 | Mode u8.
    /// </summary>
    public class SupportedTargetConverter : BaseConverter
    {
        protected override int MinLength => 21;

        protected override object Convert(object parameter)
        {
            return new ElridexWifiSupportedTarget
            {
                Id = new Guid(this.Read(16)),
                Distance = this.ReadInt32(),
                Mode = this.ReadByte()
            };
        }
    }
}
