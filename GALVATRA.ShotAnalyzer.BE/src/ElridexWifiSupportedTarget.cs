/*
 * Target descriptor identified by a Guid, with integer distance and byte mode.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiSupportedTarget
    {
        public Guid Id { get; set; }
        public Int32 Distance { get; set; }
        public Byte Mode { get; set; }
    }
}
