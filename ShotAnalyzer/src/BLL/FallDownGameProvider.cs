/*
 * Loads and saves the fall-down game configuration as XML in ShotAnalyzer\FallDownGame.cfg under
 * the common application data folder, keeping it in ActualConfig. LoadHighScore fills ActualConfig
 * only when the folders and file exist and deserialise, and SaveHighScore writes whatever
 * ActualConfig currently holds.
 */
using System;
using System.IO;
using ShotAnalyzer.BE;
using System.Xml.Serialization;

namespace ShotAnalyzer.BLL
{
    public class FallDownGameProvider
    {
        #region Properties

        /// <summary>
        /// Liefert bzw. setzt die aktuelle Konfiguration
        /// </summary>
        public FallDownGameConfig ActualConfig
        {
            get;
            set;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Lädt die Highscoreliste.
        /// </summary>
        /// <returns></returns>
        public Boolean LoadHighScore()
        {
            try
            {
                String pathApp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // GetFolderPath normally returns no trailing separator; adding one only when
                // missing keeps the joined path to a single backslash.
                if (!pathApp.EndsWith("\\"))
                    pathApp += "\\";
                if (!Directory.Exists(pathApp))
                    return false;
                pathApp += "ShotAnalyzer\\";
                if (!Directory.Exists(pathApp))
                    return false;

                pathApp += "FallDownGame.cfg";

                if (!File.Exists(pathApp))
                    return false;


                using (StreamReader reader = new StreamReader(pathApp))
                {
                  var xSerializer = new XmlSerializer(typeof(FallDownGameConfig));
                  var config = (FallDownGameConfig)xSerializer.Deserialize(reader);
                  // ActualConfig is replaced only after a complete read; on any failure the method
                  // returns false and the previous value stays.
                  this.ActualConfig = config;
                }
                return true;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Speichert die Highscoreliste.
        /// </summary>
        /// <returns></returns>
        public Boolean SaveHighScore()
        {
            String pathApp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!pathApp.EndsWith("\\"))
                pathApp += "\\";
            if (!Directory.Exists(pathApp))
                return false;

            pathApp += "ShotAnalyzer\\";
            // Unlike loading, saving creates the ShotAnalyzer folder on demand.
            if (!Directory.Exists(pathApp))
                Directory.CreateDirectory(pathApp);
            
            pathApp += "FallDownGame.cfg";

            // Uses the runtime type of ActualConfig, so it must be set before saving; with no try
            // block a null value or a write error reaches the caller as an exception rather than
            // false.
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
