/*
 * Holds app-wide state: a lazily created single instance with per-run flags and paths, the static
 * Autofac container that App fills at startup, and product constants. getInstance uses
 * double-checked locking. The volatile field lets calls skip the lock once the instance exists,
 * and the second null test inside the lock stops two threads from each creating an instance.
 */
using GALVATRA.ShotAnalyzer.BLL;
using ShotAnalyzer.BLL;
using System;
using Autofac;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace ShotAnalyzer
{
    internal sealed class Settings
    {
        #region CTORS
        private static volatile Settings instance = null;
        private static object m_lock = new object();
        private Settings()
        {

        }
        #endregion

        #region PUBLIC METHODS
        public static Settings getInstance()
        {
            if (instance == null)
            {
                lock (m_lock)
                {
                    if (instance == null)
                    {
                        instance = new Settings();
                    }
                }
            }
            return instance;
        }

        #endregion

        #region PROPERTIES
        /// <summary>
        /// Static and set by App.RegisterAutofacComponents during OnStartup. It reads null before
        /// that.
        /// </summary>
        public static IContainer Container { get; set; }

        public Boolean IsOnlyCompetitionRecord { get; set; }
        /// <summary>
        /// Checked when the settings are first made, so nothing reads the licence status before
        /// the check has run (the enum's default value would read as Unlock).
        /// </summary>
        public GALVATRA.ShotAnalyzer.BLL.Registration.EnumStatus RegStatus { get; set; } = GALVATRA.ShotAnalyzer.BLL.Registration.RegistrationManager.StatusRegistration(PRODUKTNAME, VERSION_PRODUKT);

        public string StartUpPath { get; set; }
        public bool OpenFromStartpPath { get; set; }

        #endregion

        #region CONSTANTS
        // About 
        public const string PRODUKTNAME = "ShotAnalyzer";
        /// <summary>
        /// PRODUKTNAME and VERSION_PRODUKT are passed as a pair to every RegistrationManager call
        /// shown here, including the status read above and the calls in the registration window.
        /// </summary>
        public const string VERSION_PRODUKT = "01.00.00";
        public const string RELEASE_DATE_PRODUKT = "07.04.2020";
        public const string LOGO_PATH = "ShotAnalyzer.Images.logoprint_dark.png";

        public const bool IsProduction = true;
        public const bool WithMXElridex = false;
        public const bool TestPuls = false;
        public const bool ManualEntry = true;
        public const bool WithMTrigger = false;
        public const bool WithElridexExpert = true;
        public const bool WithManuelCorrection = true;


        public const int VALIDATE = 1;

        #endregion
    }
}
