/*
 * Loads and saves the TenthsGameConfig as XML in ShotAnalyzer\TenthsGame.cfg under the common
 * application data folder, keeping it in ActualConfig. Load fills ActualConfig only when folder,
 * file and XML are all valid, and Save writes the current ActualConfig, creating the folder when
 * needed.
 */
using System;
using System.IO;
using ShotAnalyzer.BE;
using System.Xml.Serialization;

namespace ShotAnalyzer.BLL
{
    public class TenthsGameProvider
    {
        #region Properties

        /// <summary>
        /// Liefert bzw. setzt die aktuelle Konfiguration
        /// </summary>
        public TenthsGameConfig ActualConfig
        {
            get;
            set;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Lädt die 10 Sekunden-Spiel Konfiguration
        /// </summary>
        /// <returns></returns>
        public Boolean Load()
        {
            try
            {
                String pathApp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Adds the separator only when GetFolderPath omits it, so the joined path has one
                // backslash.
                if (!pathApp.EndsWith("\\"))
                    pathApp += "\\";
                if (!Directory.Exists(pathApp))
                    return false;
                pathApp += "ShotAnalyzer\\";
                if (!Directory.Exists(pathApp))
                    return false;

                pathApp += "TenthsGame.cfg";

                if (!File.Exists(pathApp))
                    return false;

                
                using (StreamReader reader = new StreamReader(pathApp))
                {
                    var xSerializer = new XmlSerializer(typeof(TenthsGameConfig));
                    var config = (TenthsGameConfig)xSerializer.Deserialize(reader);
                    // Assigned only after a complete read; any failure returns false and keeps the
                    // previous value.
                    this.ActualConfig = config;
                }
                return true;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Speichert die 10 Sekunden-Spiel Konfiguration
        /// </summary>
        /// <returns></returns>
        public Boolean Save()
        {
            String pathApp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!pathApp.EndsWith("\\"))
                pathApp += "\\";
            if (!Directory.Exists(pathApp))
                return false;

            pathApp += "ShotAnalyzer\\";
            // Save creates the ShotAnalyzer folder, whereas Load returns false when it is missing.
            if (!Directory.Exists(pathApp))
                Directory.CreateDirectory(pathApp);

            pathApp += "TenthsGame.cfg";

            // GetType requires ActualConfig to be set; with no try block, a null value or a write
            // failure reaches the caller as an exception rather than false.
            XmlSerializer xSerializer = new XmlSerializer(this.ActualConfig.GetType());
            // StreamWriter truncates an existing file, so each save replaces the whole
            // configuration.
            using (StreamWriter writer = new StreamWriter(pathApp))
            {
                xSerializer.Serialize(writer, this.ActualConfig);
            }

            return true;
        }
        #endregion

    }
}
