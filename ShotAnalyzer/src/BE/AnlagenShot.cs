using System;

namespace ShotAnalyzer.BE
{
    /// <summary>
    /// A shot as received from a scoring system. Meyton fills X and Y after scaling and puts the
    /// source IP in Lane.
    /// </summary>
    public class AnlagenShot
    {
        /// <summary>
        /// if false shot is probe
        /// </summary>
        public bool Match { get; set; }
        
        /// <summary>
        /// shot number
        /// </summary>
        public int Nr { get; set; }
        
        /// <summary>
        /// x Position
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// y position
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// shot result
        /// </summary>
        public double Result { get; set; }

        /// <summary>
        /// Time when the shot is arrived
        /// </summary>
        public DateTime Time { get; set; }

        public double TimeInSec { get; set; }

        /// <summary>
        /// Shot connect to which server, maybe you have multiple servers configured
        /// </summary>
        public string Lane { get; set; }

        public bool IsManualCorrection { get; set; }

        public bool IsDummy { get; set; }

        /// <summary>
        /// Meyton sets this and Time to DateTime.Now when the shot arrives.
        /// </summary>
        public DateTime ReseiveTime { get; set; }
    }
}
