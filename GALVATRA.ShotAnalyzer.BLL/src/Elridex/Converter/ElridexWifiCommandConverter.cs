using System;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// A command sent to the device: the 8-byte request header
    /// RequestType u8 | CommandId u8 | Value u16 | Index u16 | Length u16,
    /// then Datas, the bytes after it (at most Length; null when there are none).
    /// </summary>
    public class ElridexWifiCommandConverter : BaseConverter
    {
        protected override int MinLength => 8;

        protected override object Convert(object parameter)
        {
            var header = new ElridexWifiRequestHeader
            {
                RequestType = (ElridexWifiRequestType)this.ReadByte(),
                CommandId = this.ReadByte(),
                Value = this.ReadUInt16(),
                Index = this.ReadUInt16(),
                Length = this.ReadUInt16()
            };
            var count = Math.Min(header.Length, this.Length - 8);
            if (count > 0)
            {
                header.Datas = this.Read(count);
            }
            return header;
        }
    }
}
