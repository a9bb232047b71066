using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core;
using System;
using System.IO;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// Stores the Elridex Expert settings (ElridexExpertConfig) as XML in ElridexExpert.cfg beside
    /// the other settings files.
    /// </summary>
    public class ElridexExpertConfigurationProvider
    {
        private readonly string configFile;

        public ElridexExpertConfigurationProvider()
        {
            configFile = string.Empty;
        }

        /// <summary>
        /// An empty or null path falls back to ShotAnalyzer\ElridexExpert.cfg under the machine-wide
        /// application data folder.
        /// </summary>
        public ElridexExpertConfigurationProvider(string configFile)
        {
            this.configFile = configFile;
        }

        public ElridexExpertConfig ActualConfig { get; set; }

        /// <summary>
        /// Without a readable file the defaults are taken and false is returned, so ActualConfig is
        /// set after every Load.
        /// </summary>
        public bool Load()
        {
            try
            {
                string path = GetPath(false);
                if (path != null && File.Exists(path))
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
                        this.ActualConfig = (ElridexExpertConfig)Serializer.CreateDefaultXmlSerializer(typeof(ElridexExpertConfig)).Deserialize(reader);
                    }
                    return true;
                }
            }
            catch
            {

            }
            this.ActualConfig = new ElridexExpertConfig();
            return false;
        }

        public bool Save()
        {
            string path = GetPath(true);
            if (path == null)
            {
                return false;
            }
            var x = Serializer.CreateDefaultXmlSerializer(this.ActualConfig.GetType());
            using (StreamWriter writer = new StreamWriter(path))
            {
                x.Serialize(writer, this.ActualConfig);
            }
            return true;
        }

        private string GetPath(bool create)
        {
            if (!string.IsNullOrEmpty(configFile))
            {
                return configFile;
            }
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }
            if (!Directory.Exists(path))
            {
                return null;
            }
            path += "ShotAnalyzer\\";
            if (!Directory.Exists(path) && create)
            {
                Directory.CreateDirectory(path);
            }
            return path + "ElridexExpert.cfg";
        }
    }
}
