/*
 * Groups one series: a match flag, traces keyed by int, and a target image.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace ShotAnalyzer.BE
{
    public class Serie
    {
        public bool IsMatch { get; set; }

        public Dictionary<int, List<ElementTrace>> Shots { get; set; }

        public BitmapSource TargetImage { get; set; }
    }
}
