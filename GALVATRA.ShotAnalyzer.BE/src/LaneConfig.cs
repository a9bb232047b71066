using System;
using System.Globalization;

namespace GALVATRA.ShotAnalyzer.BE
{
    /// <summary>
    /// One lane entry: the lane number plus a directory or detail text.
    /// </summary>
    [Serializable()]
    public class LaneConfig
    {
        public int LaneNbr { get; set; }
        public string LaneDetail { get; set; }
        public bool WithoutPath { get; set; }

        /// <summary>
        /// Display text for lists. Example: lane 3 with a 50-character path shows as "3  " followed
        /// by the first 40 characters and "...". With WithoutPath set, it shows only "3".
        /// </summary>
        public override string ToString()
        {
            string text = LaneDetail;
            // LaneDetail may be null; its Length is read only when it is set, before WithoutPath is
            // checked.
            if (text != null && text.Length > 40)
                text = text.Substring(0, 40) + "...";
            return !WithoutPath ? LaneNbr + "  " + text : LaneNbr.ToString(CultureInfo.InvariantCulture);
        }
    }
}
