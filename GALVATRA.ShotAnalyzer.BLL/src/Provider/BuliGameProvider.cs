#region Using Statements
using System;
using System.IO;
using System.Xml.Serialization;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core;
#endregion

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
	/// <summary>
	/// Encapsulates loading and saving of the Buli game configuration.
	/// </summary>
	public class BuliGameProvider : BaseProvider
	{
		#region Construcors
		/// <summary>
		/// Initializes a new instance of the <see cref="BuliGameProvider"/> class.
		/// </summary>
		/// <param name="loggerProvider">The logger provider.</param>
		/// <param name="configurationProvider">The configuration provider.</param>
		public BuliGameProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
			: base(loggerProvider, configurationProvider)
		{

		}
        #endregion Construcors

        #region Properties
        /// <summary>
        /// Aktuelle Konfiguration des Buli-Spiels
        /// </summary>
        public BuliGameConfig ActualConfig { get; set; }
        #endregion

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            // Any failure, such as denied access or malformed XML, ends in false instead of an
            // exception, and ActualConfig then keeps its previous value.
            try
            {
                // Pfad zusammenbasteln
                string sDestPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // The trailing separator lets the folder and file names below be appended
                // directly.
                if (!sDestPath.EndsWith("\\"))
                {
                    sDestPath += "\\";
                }

                // Prüfung der Pfad Gültigkeit
                if (!Directory.Exists(sDestPath))
                {
                    return false;
                }

                // Prüfung auf Unterverzeichnis
                sDestPath += "ShotAnalyzer\\";
                if (!Directory.Exists(sDestPath))
                {
                    return false;
                }

                // Dateiname
                sDestPath += "BuliGame.cfg";
                if (!File.Exists(sDestPath))
                {
                    return false;
                }
                

                // Datei laden
                using (StreamReader swriter = new StreamReader(sDestPath))
                {
                    XmlSerializer xs = Serializer.CreateDefaultXmlSerializer(typeof(BuliGameConfig));
                    BuliGameConfig actualConfig = (BuliGameConfig)xs.Deserialize(swriter);
                    // ActualConfig is replaced only after the whole file has deserialized, so a
                    // broken file never leaves a partial config.
                    ActualConfig = actualConfig;
                }

                // Alles ok!
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Speichert diese Instanz.
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // Pfad zusammenbasteln
            string sDestPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // ActualConfig must be set before saving, because its runtime type selects the
            // serializer.
            if (!sDestPath.EndsWith("\\"))
            {
                sDestPath += "\\";
            }

            // Prüfung der Pfad Gültigkeit
            if (!Directory.Exists(sDestPath))
            {
                return false;
            }

            // Prüfung auf Unterverzeichnis
            sDestPath += "ShotAnalyzer\\";
            if (!Directory.Exists(sDestPath))
            {
                // Save creates the missing subfolder, while Load returns false when it is missing.
                Directory.CreateDirectory(sDestPath);
            }

            // Dateiname
            sDestPath += "BuliGame.cfg";


            // Speichern
            XmlSerializer xs = Serializer.CreateDefaultXmlSerializer(ActualConfig.GetType());
            // Unlike Load, exceptions here reach the caller. An existing file is overwritten, not
            // appended to.
            using (StreamWriter swriter = new StreamWriter(sDestPath))
            {
                xs.Serialize(swriter, ActualConfig);
            }

            return true;
        }
    }
}
