/*
 * Loads and saves a FallDownGameConfig as XML in a ShotAnalyzer folder under the machine-wide
 * common application data directory. The file goes through ActualConfig: LoadHighScore replaces it
 * on success, and SaveHighScore writes whatever it currently holds.
 */
using System;
using System.Windows;
using GALVATRA.ShotAnalyzer.BE;
using System.Xml.Serialization;
using System.IO;

using GALVATRA.ShotAnalyzer.Core;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class FallDownGameProvider:BaseProvider
    {
        public FallDownGameConfig ActualConfig { get; set; }
        public FallDownGameProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
            : base(loggerProvider, configurationProvider)
        {
        }

        public bool LoadHighScore()
        {
            try
            {
                String strSpecial = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Adds a trailing separator so the later appends produce, for example,
                // "C:\ProgramData\ShotAnalyzer\FallDownGame.cfg".
                if (!strSpecial.EndsWith("\\"))
                    strSpecial += "\\";
                if (!Directory.Exists(strSpecial))
                    return false;
                strSpecial += "ShotAnalyzer\\";
                // A missing folder or file is not an error here; the method returns false and
                // leaves ActualConfig as it was.
                if (!Directory.Exists(strSpecial))
                    return false;
                strSpecial += "FallDownGame.cfg";
                if (!File.Exists(strSpecial))
                    return false;
                using (StreamReader sr = new StreamReader(strSpecial))
                {
                    FallDownGameConfig config = (FallDownGameConfig)Serializer.CreateDefaultXmlSerializer(typeof(FallDownGameConfig)).Deserialize(sr);
                    // ActualConfig is assigned only after deserialization succeeds, so malformed
                    // XML leaves the previous value in place.
                    ActualConfig = config;
                }
                return true;
            }
            catch (Exception)
            {
            }
            // Any exception, including an I/O or XML error, is swallowed and reported only as
            // false.
            return false;
        }

        public bool SaveHighScore()
        {
            String strSpecial = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!strSpecial.EndsWith("\\"))
                strSpecial += "\\";
            if (!Directory.Exists(strSpecial))
                return false;
            strSpecial += "ShotAnalyzer\\";
            // Only the ShotAnalyzer subfolder is created, while a missing common data folder
            // returns false. Unlike loading, I/O or serialization errors propagate to the caller.
            if (!Directory.Exists(strSpecial))
                Directory.CreateDirectory(strSpecial);
            strSpecial += "FallDownGame.cfg";

            XmlSerializer serializer = Serializer.CreateDefaultXmlSerializer(ActualConfig.GetType());
            // StreamWriter overwrites any existing file.
            using (StreamWriter sr = new StreamWriter(strSpecial))
            {
                serializer.Serialize(sr, ActualConfig);
            }
            return true;
        }
    }
}
