/*
 * Serializable settings for the tenths game: running flag, border value, shot count and
 * auto-restart flag.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    [Serializable]
    public class TenthsGameConfig 
    {
        public Boolean IsStarted { get; set; }
        public Double BorderValue { get; set; }
        public int ShotCount { get; set; }
        public Boolean HasAutoRestart { get; set; }
    }
}
