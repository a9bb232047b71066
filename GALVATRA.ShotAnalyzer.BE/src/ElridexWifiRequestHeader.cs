/*
 * Request header fields: request type, command id, value, index, a length, and payload bytes in
 * Datas, held as independent properties.
 */
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiRequestHeader
    {
        public ElridexWifiRequestType RequestType { get; set; }
        public Byte CommandId { get; set; }
        public UInt16 Value { get; set; }
        public UInt16 Index { get; set; }
        public UInt16 Length { get; set; }
        public Byte[] Datas { get; set; }
    }
}
