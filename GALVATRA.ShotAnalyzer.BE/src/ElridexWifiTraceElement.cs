/*
 * One point of an aiming trace in millimetres with its time, package data, centre, bitmap
 * position, distance and angle values, and shot and aiming flags; ToString gives a short display
 * line.
 */
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiTraceElement
    {
        public ElridexWifiTraceElement() { }

        /// <summary>
        /// Both value constructors set IsShot to false explicitly; the parameterless one leaves
        /// every property at its default.
        /// </summary>
        public ElridexWifiTraceElement(DateTime time, Double x, Double y)
        {
            this.Time = time;
            this.Xmm = x;
            this.Ymm = y;
            this.IsShot = false;
        }

        public ElridexWifiTraceElement(DateTime time, Double x, Double y, Double result)
        {
            this.Time = time;
            this.Xmm = x;
            this.Ymm = y;
            this.Result = result;
            this.IsShot = false;
        }

        public Boolean IsMatch { get; set; }
        public DateTime Time { get; set; }
        public Int64 PackageIndex { get; set; }
        public Double Xmm { get; set; }
        public Double Ymm { get; set; }
        public Double CenterX { get; set; }
        public Double CenterY { get; set; }
        public Single BitmapX { get; set; }
        public Single BitmapY { get; set; }
        public Double Result { get; set; }
        public Boolean IsShot { get; set; }
        public Int64 PackageTicks { get; set; }
        public Double Angle { get; set; }
        public Double MaxDistanceFromCenter { get; set; }
        public Double DistanceFromCenter { get; set; }
        public Boolean IsAiming { get; set; }
        public String IpAddressOfSender { get; set; }

        public override String ToString()
        {
            // Time shows only minutes, seconds and milliseconds. X and Y are rounded to two
            // decimals, e.g. 1.236 prints 1.24, and Angle to three.
            return "{0} X: {1} Y: {2} Angle: {3:0.000}".Invariant(this.Time.ToString("mm:ss.fff"), Math.Round(this.Xmm, 2), Math.Round(this.Ymm, 2), Math.Round(Angle, 3));
        }
    }
}
