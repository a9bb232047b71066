/*
 * A series: match flag, shots keyed by integer with their ElementTrace lists, and a target image.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class Serie
    {
        public Boolean IsMatch { get; set; }
        public Dictionary<Int32, List<ElementTrace>> Shots { get; set; }
        public BitmapSource TargetImage { get; set; }
    }
}
