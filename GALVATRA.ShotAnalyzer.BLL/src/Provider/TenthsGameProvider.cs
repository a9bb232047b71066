/*
 * Reads and writes ActualConfig as XML in TenthsGame.cfg under a ShotAnalyzer folder in the common
 * application data directory. Load returns false and leaves ActualConfig unchanged if a folder or
 * the file is missing or reading fails; Save creates the ShotAnalyzer folder when needed and
 * overwrites the file.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core;
using System;
using System.IO;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class TenthsGameProvider : BaseProvider
    {
        public TenthsGameProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
            : base(loggerProvider, configurationProvider)
        {
        }
        public TenthsGameConfig ActualConfig { get; set; }

        /// <summary>
        /// Every exception, including malformed XML, is swallowed and reported as false.
        /// </summary>
        public bool Load()
        {
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // The path is built with backslashes, so a trailing one is added before appending
                // folder names.
                if (!path.EndsWith("\\"))
                {
                    path += "\\";
                }
                if (!Directory.Exists(path))
                {
                    return false;
                }
                path += "ShotAnalyzer\\";
                if (!Directory.Exists(path))
                {
                    return false;
                }
                path += "TenthsGame.cfg";
                if (!File.Exists(path))
                {
                    return false;
                }

                using (StreamReader reader = new StreamReader(path))
                {
                    var x = Serializer.CreateDefaultXmlSerializer(typeof(TenthsGameConfig));
                    var tenthsGameConfig = (TenthsGameConfig)x.Deserialize(reader);
                    this.ActualConfig = tenthsGameConfig;
                }
                return true;
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Unlike Load, errors are not caught: a null ActualConfig or an I/O failure throws to the
        /// caller, and false is returned only when the common data folder is missing.
        /// </summary>
        public bool Save()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }
            if (!Directory.Exists(path))
            {
                return false;
            }
            path += "ShotAnalyzer\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path += "TenthsGame.cfg";
            // The serializer uses the runtime type, so a subclass instance is written with its own
            // members, while Load always reads a TenthsGameConfig.
            var x = Serializer.CreateDefaultXmlSerializer(this.ActualConfig.GetType());
            using (StreamWriter writer = new StreamWriter(path))
            {
                x.Serialize(writer, this.ActualConfig);
            }
            return true;
        }
    }
}
