/*
 * Holds serializable settings for one game: shot count, probe and match times, a file name, flags
 * choosing the default device type, and the lane or IP entry for each device. Version marks the
 * settings layout; ExtendProperties upgrades any instance below ActualVersion by stamping the
 * current version and turning IsComputer on. The constructor leaves Version at 0, so
 * ExtendProperties on a fresh instance moves it to 101.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    [Serializable]
    public class BuliGameConfig
    {
        public static int Version100 = 100;
        /// <summary>
        /// ExtendProperties compares against this value; instances at or above it are left
        /// unchanged.
        /// </summary>
        public static int ActualVersion = 101;
        //Constructor
        public BuliGameConfig()
        {
            // Defaults are 40 shots, probe time 15 and match time 50; Version is not set here.
            this.ShotCount = 40;
            this.FileName = String.Empty;
            this.ProbeTime = 15;
            this.MatchTime = 50;
            this.IsComputer = true;
        }

        // Properties
        public int ShotCount
        {
            get;
            set;
        }
        public string FileName
        {
            get;
            set;
        }
        public int ProbeTime
        {
            get;
            set;
        }
        public int MatchTime
        {
            get;
            set;
        }

        public int Version
        {
            get;
            set;
        }

        public bool IsMeytonDefault
        {
            get;
            set;
        }

        public bool IsESADefault
        {
            get;
            set;
        }
        public bool IsDisagDefault
        {
            get;
            set;
        }

        public bool IsMegaLinkDefault
        {
            get;
            set;
        }

        public bool IsBravorioDefault
        {
            get;
            set;
        }

        public bool IsBravorioClubDefault
        {
            get;
            set;
        }

        public bool IsComputer
        {
            get; 
            set;
        }

        public string MeytonIP
        {
            get;
            set;
        }

        public string BravorioLane
        {
            get;
            set;
        }

        public string BravorioClubLane
        {
            get;
            set;
        }

        public int ESALane
        {
            get;
            set;
        }

        public int DisagLane
        {
            get;
            set;
        }

        public int MegaLinkLane
        {
            get;
            set;
        }

        public bool IsStarted
        {
            get;
            set;
        }

        public void ExtendProperties()
        {
            BuliGameConfig game = this;
            if (game.Version < BuliGameConfig.ActualVersion)
            {
                game.Version = BuliGameConfig.ActualVersion;
                // Resetting IsComputer is part of the upgrade, so an older config saved with it
                // false comes back with it true.
                game.IsComputer = true;
            }
        }
    }
}
