using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    /// <summary>
    /// A command packet seen on the Elridex WiFi link: a request to the device (CommandToDevice,
    /// with its request header) or the device's answer (with its response header).
    /// </summary>
    public class ElridexWifiCommandAnswer
    {
        public DateTime ReceiveTime { get; set; }
        public Boolean CommandToDevice { get; set; }
        public Byte CommandId { get; set; }
        public UInt16 PackageIndex { get; set; }
        /// <summary>
        /// The body after the header for an answer; the whole payload for a request.
        /// </summary>
        public Byte[] Data { get; set; }
        public Byte[] RawCommand { get; set; }
        public ElridexWifiRequestHeader ElridexWifiRequestHeader { get; set; }
        public ElridexWifiResponseHeader ElridexWifiResponseHeader { get; set; }

        /// <summary>
        /// One line of the command log: time, direction, command id and the raw bytes in hex.
        /// </summary>
        public String CsvLine
        {
            get
            {
                return "{0};{1};0x{2:x2};{3}\r\n".Invariant(
                    this.ReceiveTime.ToString("HH:mm:ss.fff"),
                    this.CommandToDevice ? "OUT" : "IN",
                    this.CommandId,
                    this.RawCommand == null ? String.Empty : BitConverter.ToString(this.RawCommand));
            }
        }
    }
}
