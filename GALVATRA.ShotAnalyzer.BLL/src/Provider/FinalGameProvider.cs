/*
 * Loads and saves a FinalGameConfig as XML in the file FinalGame.cfg, inside a ShotAnalyzer folder
 * under the machine-wide application data folder. Load deserializes the file into ActualConfig.
 * Save serializes ActualConfig back to the same path, so ActualConfig must be set before Save is
 * called. Load reports every problem, including exceptions, as false. Save creates the
 * ShotAnalyzer folder when it is missing and lets exceptions reach the caller.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core;
using System;
using System.IO;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class FinalGameProvider : BaseProvider
    {
        public FinalGameProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(loggerProvider, configurationProvider)
        {
        }

        /// <summary>
        /// Filled only by a successful Load; Save calls GetType on it, so a null value makes Save
        /// throw.
        /// </summary>
        public FinalGameConfig ActualConfig { get; set; }

        public bool Load()
        {
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Paths are joined by plain concatenation, so the base needs a trailing separator;
                // for example "C:\ProgramData" becomes
                // "C:\ProgramData\ShotAnalyzer\FinalGame.cfg".
                if (!folder.EndsWith("\\"))
                {
                    folder = folder + "\\";
                }
                if (!Directory.Exists(folder))
                {
                    // Each missing folder or file returns false and leaves ActualConfig as it was.
                    return false;
                }
                folder = folder + "ShotAnalyzer\\";
                if (!Directory.Exists(folder))
                {
                    return false;
                }
                string file = folder + "FinalGame.cfg";
                if (!File.Exists(file))
                {
                    return false;
                }
                using (StreamReader reader = new StreamReader(file))
                {
                    var setting = (FinalGameConfig)Serializer.CreateDefaultXmlSerializer(typeof(FinalGameConfig)).Deserialize(reader);
                    // Assigned only after deserialization succeeds, so a malformed file keeps the
                    // previous config.
                    this.ActualConfig = setting;
                }
                return true;
            }
            catch
            {
            }
            // Reached when the catch above swallows any exception.
            return false;
        }
        public bool Save()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!folder.EndsWith("\\"))
            {
                folder = folder + "\\";
            }
            if (!Directory.Exists(folder))
            {
                return false;
            }
            folder = folder + "ShotAnalyzer\\";
            if (!Directory.Exists(folder))
            {
                // Unlike Load, Save creates this subfolder, but it still gives up when the base
                // folder is missing.
                Directory.CreateDirectory(folder);
            }
            folder = folder + "FinalGame.cfg";
            var xml_serializer = Serializer.CreateDefaultXmlSerializer(ActualConfig.GetType());
            // StreamWriter replaces an existing file, and nothing here catches I/O or
            // serialization errors.
            using (StreamWriter writer = new StreamWriter(folder))
            {
                xml_serializer.Serialize(writer, ActualConfig);
            }
            return true;
        }
    }
}
