/*
 * Serializable high-score entry: name, score, shot count and a MinValue.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    [Serializable]
    public class TennisGameHighScore
    {
        public String Name { get; set; }
        public Double Score { get; set; }
        public Int32 ShootCount { get; set; }
        public Double MinValue { get; set; }
    }
}
