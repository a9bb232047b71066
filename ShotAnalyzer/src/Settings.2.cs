/*
 * Holds process-wide settings in one lazily created instance: the error logger, the registration
 * status and the start-up path. Product constants are read directly as static members without
 * going through the instance.
 */
using System.Windows;
using System.Management;
using System.Security.Cryptography;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer
{
    sealed class Settings
    {
    public const string PRODUKTNAME = "ShotAnalyzer"; 
    public const string VERSION_PRODUKT = "01.00.00";
    public const string RELEASE_DATE_PRODUKT = "01.04.2013";

        private static volatile Settings instance = null;
        private static object m_lock = new object();

        private Settings() 
        {
            // The logger is fetched once here, so every caller of getInstance shares the same
            // ErrorLogger.
            Logger = log4net.LogManager.GetLogger("ErrorLogger");
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test under m_lock stops two threads that both saw null from each creating one. The
        /// volatile field makes the new reference visible to other threads.
        /// </summary>
        public static Settings getInstance()
        {
            if (instance == null)
            {
                lock (m_lock)
                {
                    if (instance == null)
                        instance = new Settings();
                }
            }
            return instance;
        }

        #region Properties

        public const string LOGO_PATH = "ShotAnalyzer.Images.logoprint_dark.png";

        public const bool ForGarneLix = false;
        public const bool ForGarneLixBlack = false;
        public const bool ForFentaza = false;

        public log4net.ILog Logger { get; private set; }
        public LanveRex.EnumStatus RegStatus { get; set; }
        public string StartUpPath { get; set; }

        public bool OpenFromStartpPath { get; set; }
        #endregion

        public const int VALIDATE = 1;
    }

}
