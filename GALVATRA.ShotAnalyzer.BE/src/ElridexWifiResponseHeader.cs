/*
 * Decoded response header: package index, package type and status, request type, command id and
 * payload length.
 */
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiResponseHeader
    {
        public UInt16 PackageIndex { get; set; }
        public ElridexWifiPackageType PackageType { get; set; }
        public ElridexWifiPackageStatus Status { get; set; }
        public ElridexWifiRequestType RequestType { get; set; }
        public Byte CommandId { get; set; }
        public UInt16 Length { get; set; }
    }
}
