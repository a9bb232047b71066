/*
 * Keeps the current PreviewConfig and reads or writes it as XML in the file Preview.cfg, inside a
 * ShotAnalyzer folder under the common application data directory. The constructor starts with a
 * new PreviewConfig, so ActualConfig is not null even when Load is never called or fails. Load
 * replaces ActualConfig only after a complete read. Save writes whatever ActualConfig holds at
 * that moment.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class PreviewProvider : BaseProvider
    {
        #region Konstruktor
        public PreviewProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) :
            base(loggerProvider, configurationProvider)
        {
            ActualConfig = new PreviewConfig();
        }
        #endregion Konstruktor

        #region Eigenschaften
        public PreviewConfig ActualConfig { get; set; }
        #endregion Eigenschaften

        #region Interne function
        /// <summary>
        /// Returns false and leaves ActualConfig as it was in three cases: the base folder is
        /// absent, the ShotAnalyzer folder or the file is absent, or opening or deserializing
        /// throws, because the empty catch swallows every exception.
        /// </summary>
        public bool Load()
        {
            try
            {
                string shotanalyzerPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // The path is joined by plain string concatenation, so a trailing backslash is
                // added first when missing.
                if (!shotanalyzerPath.EndsWith("\\")) shotanalyzerPath += "\\";
                if (!Directory.Exists(shotanalyzerPath)) return false;

                shotanalyzerPath += "ShotAnalyzer\\";
                if (!Directory.Exists(shotanalyzerPath)) return false;

                shotanalyzerPath += "Preview.cfg";
                if (!File.Exists(shotanalyzerPath)) return false;

                using (StreamReader rd = new StreamReader(shotanalyzerPath))
                {
                    PreviewConfig rtnConfig = (PreviewConfig)Serializer.CreateDefaultXmlSerializer(typeof(PreviewConfig)).Deserialize(rd);
                    ActualConfig = rtnConfig;
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Creates the ShotAnalyzer folder when it is absent and overwrites any existing file. Only
        /// a missing common data folder gives false; exceptions from creating or writing are not
        /// caught and reach the caller.
        /// </summary>
        public bool Save()
        {
            string shotanalyzerPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!shotanalyzerPath.EndsWith("\\")) shotanalyzerPath += "\\";
            if (!Directory.Exists(shotanalyzerPath)) return false;

            shotanalyzerPath += "ShotAnalyzer\\";
            if (!Directory.Exists(shotanalyzerPath)) Directory.CreateDirectory(shotanalyzerPath);

            shotanalyzerPath += "Preview.cfg";

            XmlSerializer serializer = Serializer.CreateDefaultXmlSerializer(ActualConfig.GetType());
            using (StreamWriter wr = new StreamWriter(shotanalyzerPath))
            {
                serializer.Serialize(wr, ActualConfig);
            }
            return true;
        }
        #endregion Interne function
    }
}
