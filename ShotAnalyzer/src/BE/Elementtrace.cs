/*
 * Serializable record of one trace sample: time, position, colour, gap flag and result. It also
 * carries shot data, a link to the matching AnlagenShot, manual corrections and per-phase
 * measurements, all filled in from outside. Both constructors start with IsShot false and LWert 0;
 * they differ only in whether LParam is stored.
 */
using ShotAnalyzer.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ShotAnalyzer.BE
{
    [Serializable]
    public class ElementTrace
    {
        public ElementTrace(DateTime time, double x, double y, System.Drawing.Color rgb, bool gap, double result, IntPtr lparam)
        {
            Time = time;
            X = x;
            Y = y;
            RGB = rgb;
            GAP = gap;
            Result = result;
            IsShot = false;
            LParam = lparam;
            LWert = 0.0;
        }

        /// <summary>
        /// LParam stays IntPtr.Zero here; IsMatch, Trigger, Zielzeit and all the phase values keep
        /// their defaults in both constructors.
        /// </summary>
        public ElementTrace(DateTime time, double x, double y, System.Drawing.Color rgb, bool gap, double result)
        {
            Time = time;
            X = x;
            Y = y;
            RGB = rgb;
            GAP = gap;
            Result = result;
            IsShot = false;
            LWert = 0.0;
        }

        public bool IsMatch { get; set; }
        public DateTime Time { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Trigger { get; set; }
        public System.Drawing.Color RGB { get; set; }
        public bool GAP { get; set; }
        public double Result { get; set; }
        public bool IsShot { get; set; }
        public IntPtr LParam { get; set; }
        /// <summary>
        /// Null until assigned, because neither constructor sets it.
        /// </summary>
        public AnlagenShot AnlagenShot { get; set; }
        public double LWert { get; set; }
        public double Zielzeit { get; set; }
        /// <summary>
        /// Holds PointF (0,0) while unset.
        /// </summary>
        public PointF ManuellVerschiebung { get; set; }
        public double ManuellResult { get; set; }
        public int ShotIndex { get; set; }
        public bool HasNoElridexShot { get; set; }

        public double Phase1Speed { get; set; }
        public double Phase1Winkel { get; set; }
        public double Phase1Pendelwert { get; set; }
        public Utilities.Point Phase1GeradeStart { get; set; }
        public Utilities.Point Phase1GeradeEnd { get; set; }
        public double Phase1PendelwertFromShot { get; set; }
        public Utilities.Point Phase1GeradeStartFromShot { get; set; }
        public Utilities.Point Phase1GeradeEndFromShot { get; set; }
        
        public double Phase2Halteflaeche { get; set; }
        public Utilities.Point Phase2HalteflaecheMiddlePoint { get; set; }
        public double Phase2Halteflaeche200 { get; set; }
        public double Phase2ShotDistance { get; set; }
        public double Phase2Speed { get; set; }
        public double Phase2DeepPoint { get; set; }
        public double Phase3Halteflaeche { get; set; }
        public double Phase3ShotDistance { get; set; }
        public double AllgemRythmus { get; set; }
        /// <summary>
        /// Null until assigned, so callers must create the list before adding feedback.
        /// </summary>
        public List<Feedback> Feedbacks { get; set; }
    }
}
