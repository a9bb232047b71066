/*
 * Keeps a ReachTargetGameConfig in ActualConfig and stores it as XML in ReachTargetGame.cfg,
 * inside the ShotAnalyzer folder of the common application data directory. Load turns every
 * failure into a false result, while Save lets I/O and serialization exceptions propagate.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class ReachTargetGameProvider : BaseProvider
    {
        public ReachTargetGameProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) :
            base(loggerProvider, configurationProvider)
        {
        }
        public ReachTargetGameConfig ActualConfig { get; set; }


        /// <summary>
        /// Returns false and leaves ActualConfig unchanged when the base folder, the ShotAnalyzer
        /// folder or the file is missing, or when reading or deserializing throws. ActualConfig is
        /// replaced only after Deserialize succeeds.
        /// </summary>
        public bool Load()
        {
            try
            {
                var filename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Adds a trailing backslash only when it is missing, so the appended pieces always
                // join into one valid path.
                if (!filename.EndsWith(@"\"))
                    filename += @"\";

                if (!Directory.Exists(filename))
                    return false;

                filename += @"ShotAnalyzer\";
                if (!Directory.Exists(filename))
                    return false;

                filename += "ReachTargetGame.cfg";
                if (!File.Exists(filename))
                    return false;

                using (var reader = new StreamReader(filename))
                {
                    var serializer = Serializer.CreateDefaultXmlSerializer(typeof(ReachTargetGameConfig));
                    var config = (ReachTargetGameConfig)serializer.Deserialize(reader);
                    ActualConfig = config;
                }

                return true;
            }
            catch
            {

            }

            return false;
        }

        

        public bool Save()
        {
            var filename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!filename.EndsWith(@"\"))
                filename += @"\";

            if (!Directory.Exists(filename))
                return false;

            filename += @"ShotAnalyzer\";

            // Unlike Load, Save creates a missing ShotAnalyzer folder. Only a missing base folder
            // makes it return false.
            if (!Directory.Exists(filename))
            {
                Directory.CreateDirectory(filename);
            }

            filename += "ReachTargetGame.cfg";

            
                // Serializes using ActualConfig's runtime type, so ActualConfig must be set first,
                // or GetType throws on null. The StreamWriter overwrites any existing file.
                var serializer = Serializer.CreateDefaultXmlSerializer(ActualConfig.GetType());
                using (var writer = new StreamWriter(filename))
                {
                    serializer.Serialize(writer, ActualConfig);
                }
            

            return true;
        }

    }
}
