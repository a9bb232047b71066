/*
 * Describes one shot: its X and Y position, its Result, several timestamps, the lane and flags
 * such as dummy, skipped, manual entry or manual correction. Clone builds a copy with its own
 * ManualCorrection array, so the copy can be changed without touching the original.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class AnlagenShot
    {
        public AnlagenShot()
        {
            // The constructor gives ManualCorrection two zeroed slots; Clone relies on this when
            // it writes indices 0 and 1 of the new object.
            this.ManualCorrection = new double[2];
        }

        public bool Match { get; set; }

        public int Nr { get; set; }

        public int ManualEntryShotNr { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Result { get; set; }

        public DateTime Time { get; set; }
        public double TimeInSec { get; set; }

        public DateTime ReseiveTime { get; set; }

        public string Lane { get; set; }

        public bool IsManualCorrection
        {
            get;
            set;
        }

        public bool IsDummy { get; set; }

        public bool SkippedShot { get; set; }

        public bool IsManualEntryShot { get; set; }

        public DateTime HitTime
        {
            get;
            set;
        }

        public bool IsShotTimeWrong { get; set; }

        public double[] ManualCorrection { get; set; }

        public AnlagenShot Clone()
        {
            AnlagenShot result = new AnlagenShot();
            result.IsDummy = IsDummy;
            result.IsManualCorrection = IsManualCorrection;
            result.Lane = Lane;
            result.Match = Match;
            result.Nr = Nr;
            result.ManualEntryShotNr = ManualEntryShotNr;
            result.ReseiveTime = ReseiveTime;
            result.Result = Result;
            result.Time = Time;
            result.TimeInSec = TimeInSec;
            result.X = X;
            result.Y = Y;
            result.SkippedShot = SkippedShot;
            result.IsManualEntryShot = IsManualEntryShot;
            result.HitTime = HitTime;
            result.IsShotTimeWrong = IsShotTimeWrong;
            // Elements go into the clone's own array instead of sharing the reference; the source
            // array must be non-null with at least two entries or this throws, and any further
            // entries are dropped.
            result.ManualCorrection[0] = ManualCorrection[0];
            result.ManualCorrection[1] = ManualCorrection[1];
            return result;
        }
    }
}
