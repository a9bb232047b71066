/*
 * Bundles one sample the device loop hands to listeners: raw status, massaged offsets, stored
 * reference status, computed shot data and the frame bitmap.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ShotAnalyzer.BLL
{
    public class ElridexData
    {
        /// <summary>
        /// Static: one pair of lists shared by all instances.
        /// </summary>
        public static List<double> FilterDataX = new List<double>();
        public static List<double> FilterDataY = new List<double>();

        public ElridexMXProvider.ElridexStatus Status
        { get; set; }
        public ElridexMXProvider.ElridexMassagedData MassageData
        { get; set; }
        public ElridexMXProvider.ElridexStatus SaveStatus
        { get; set; }
        public ElridexMXProvider.ElridexCalcData CalcElridex
        { get; set; }
        public Bitmap Image
        { get; set; }
        public int ImageComplete
        { get; set; }
        public double FilterX
        { get; set; }
        public double FilterY
        { get; set; }
    }
}
