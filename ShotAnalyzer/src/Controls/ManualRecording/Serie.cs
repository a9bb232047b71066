/*
 * Data holder for one series of shots: index and series number, first shot number, a match flag, a
 * note, the shots, two diameters and shots grouped under integer keys.
 */
using GALVATRA.ShotAnalyzer.BE;
using System.Collections.Generic;

namespace ShotAnalyzer.Controls.ManualRecording
{
    public class Serie
    {
        public int Index { get; set; }
        public int SerienNbr { get; set; }
        public int FirstShotNbr { get; set; }
        public bool IsMatch { get; set; }
        public string Note { get; set; }
        public List<ElementTrace> shots { get; set; }
        public double Diametre { get; set; }
        public double TotalDiametre { get; set; }
        public Dictionary<int, List<ElementTrace>> ElridexShots { get; set; }

    }
}
