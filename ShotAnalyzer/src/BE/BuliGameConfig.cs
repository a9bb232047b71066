/*
 * Holds serializable game settings: shot count, probe and match times, which device type is the
 * default together with its IP or lane, and whether the game has started, plus a version used to
 * upgrade stored configurations.
 */
using System;

namespace ShotAnalyzer.BE
{
    [Serializable]
    public class BuliGameConfig
    {
        public static int Version100 = 100;
        public static int ActualVersion = 101;

        /// <summary>
        /// Version is left at 0 here, so a new object counts as outdated until ExtendProperties
        /// runs.
        /// </summary>
        public BuliGameConfig()
        {
            ShotCount = 40;
            FileName = string.Empty;
            ProbeTime = 15;
            MatchTime = 50;
            IsComputer = true;
        }

        public int ShotCount { get; set; }

        public string FileName { get; set; }

        public int ProbeTime { get; set; }

        public int MatchTime { get; set; }

        public int Version { get; set; }

        public bool IsMeytonDefault { get; set; }
        public bool IsESADefault { get; set; }
        public bool IsDisagDefault { get; set; }
        public bool IsBravorioDefault { get; set; }

        public bool IsComputer { get; set; }
        public string MeytonIP { get; set; }
        public string BravorioLane { get; set; }
        public int ESALane { get; set; }
        public int DisagLane { get; set; }

        public bool IsStarted { get; set; }

        /// <summary>
        /// Any configuration below version 101, whether at 100 or a fresh object at 0, is raised to
        /// 101 and has IsComputer forced to true; one already at 101 keeps its value.
        /// </summary>
        public void ExtendProperties()
        {
            BuliGameConfig c = this;
            if (c.Version < BuliGameConfig.ActualVersion)
            {
                c.Version = BuliGameConfig.ActualVersion;
                c.IsComputer = true;
            }
        }
    }
}
