/*
 * Holds a serializable set of ten integer ratings plus two text fields, Targets and Conclutions;
 * the class has no behaviour beyond its constructor, which gives every property a defined starting
 * value.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    [Serializable]
    public class AnalyseData
    {
        public AnalyseData()
        {
            this.Fitness = 0;
            this.Concentration = 0;
            this.Posture = 0;
            this.Relaxation = 0;
            this.EntryOnTheTarget = 0;
            this.Aim = 0;
            this.ZeroPoint = 0;
            this.ShutterTrigger = 0;
            this.Rhythm = 0;
            this.FollowThrough = 0;
            // Text fields start as empty strings rather than null, so a new instance can be read
            // or serialized without null checks.
            this.Targets = string.Empty;
            this.Conclutions = string.Empty;
        }

        public string Targets { get; set; }
        public string Conclutions { get; set; }

        public int Fitness { get; set; }
        public int Concentration { get; set; }
        public int Posture { get; set; }
        public int Relaxation { get; set; }
        public int EntryOnTheTarget { get; set; }
        public int Aim { get; set; }
        public int ZeroPoint { get; set; }
        public int ShutterTrigger { get; set; }
        public int Rhythm { get; set; }
        public int FollowThrough { get; set; }
    }
}
