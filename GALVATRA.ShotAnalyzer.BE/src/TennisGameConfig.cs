/*
 * Serializable settings for the tennis game: thresholds, delay, high scores, game count, strength,
 * which scoring system is the default with its lane or IP, and a version number. ExtendProperties
 * raises an older stored config to the current version.
 */
using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE
{
    [Serializable]
    public class TennisGameConfig
    {
        /// <summary>
        /// Mutable static fields rather than constants; ActualVersion is the target that
        /// ExtendProperties raises Version to.
        /// </summary>
        public static int Version100 = 100;
        public static int ActualVersion = 101;

        public Double MinValue { get; set; }
        public Double PCDelay { get; set; }
        public List<TennisGameHighScore> HighScoreList { get; set; }
        public Int32 Games { get; set; }
        public Int32 Staerke { get; set; }
        public Int32 Version { get; set; }
        public Boolean IsMeytonDefault { get; set; }
        public Boolean IsESADefault { get; set; }
        public Boolean IsDisagDefault { get; set; }
        public Boolean IsMegaLinkDefault { get; set; }
        public Boolean IsBravorioDefault { get; set; }
        public Boolean IsBravorioClubDefault { get; set; }
        public Boolean IsComputer { get; set; }
        public Boolean IsIrosaDefault { get; set; }
        public String MeytonIP { get; set; }
        public String BravorioLane { get; set; }
        public String BravorioClubLane { get; set; }
        public Int32 ESALane { get; set; }
        public Int32 DisagLane { get; set; }
        public Int32 MegaLinkLane { get; set; }
        public Boolean IsStarted { get; set; }

        /// <summary>
        /// Any Version below ActualVersion, e.g. 100 or 0, is raised to 101 and turns IsComputer
        /// on; a config already at 101 keeps its stored IsComputer.
        /// </summary>
        public void ExtendProperties()
        {
            TennisGameConfig thisObj = this;
            if (thisObj.Version < TennisGameConfig.ActualVersion)
            {
                thisObj.Version = TennisGameConfig.ActualVersion;
                thisObj.IsComputer = true;
            }
        }
    }
}
