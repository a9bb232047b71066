/*
 * Holds the current Configuration and stores it as XML in a ShotAnalyzer folder under the common
 * application data directory. Save stamps the current version and serializes ActualConfig,
 * creating the folder if needed. Load reads the same file, lets the configuration extend its
 * properties and fills defaults for unset values. The lock covers only swapping the ActualConfig
 * reference, not changes to the configuration's members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using ShotAnalyzer.BE;

namespace ShotAnalyzer.BLL
{

    public class ConfigurationProvider
    {
        private object lock_obj = new object();

        private Configuration mConfig;
        public Configuration ActualConfig
        {
            get
            {
                lock (lock_obj)
                {
                    return mConfig;
                }
            }
            set
            {
                lock (lock_obj)
                {
                    mConfig = value;
                }
            }
        }

        public RubyConfig RubyConfig
        { get; set; }


        /// <summary>
        /// Overwrites the stored file with default settings.
        /// </summary>
        public void CreateTestCfg()
        {
            var newConfig = new Configuration();
            newConfig.SetDefault();
            ActualConfig = newConfig;
            Save();
        }

        /// <summary>
        /// Returns false only when the common application data folder is missing. A null
        /// ActualConfig or an IO failure throws, because nothing here catches it.
        /// </summary>
        public bool Save()
        {
            string workpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!workpath.EndsWith("\\"))
                workpath += "\\";

            if (!Directory.Exists(workpath))
                return false;

            workpath += "ShotAnalyzer\\";

            if (!Directory.Exists(workpath))
                System.IO.Directory.CreateDirectory(workpath);

            var filePath = workpath + "ShotAnalyzer.cfg";

            ActualConfig.Version = Configuration.ActualVersion;

            var XmlSer = new XmlSerializer(ActualConfig.GetType());
            using (var W = new StreamWriter(filePath))
                XmlSer.Serialize(W, ActualConfig);


            return true;
        }

        /// <summary>
        /// Returns false when a folder or the file is missing or any exception occurs, including
        /// malformed XML, and it never creates the folder. ActualConfig is replaced before defaults
        /// are applied, so an exception after deserializing leaves the new object in place, partly
        /// defaulted.
        /// </summary>
        public bool Load()
        {
            try
            {
                string workpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!workpath.EndsWith("\\"))
                    workpath += "\\";

                if (!Directory.Exists(workpath))
                    return false;

                workpath += "ShotAnalyzer\\";

                if (!Directory.Exists(workpath))
                    return false;

                var filePath = workpath + "ShotAnalyzer.cfg";

                if (!File.Exists(filePath))
                    return false;

                using (var R = new StreamReader(filePath))
                {
                    var XmlSer = new XmlSerializer(typeof(Configuration));
                    var result = (Configuration)XmlSer.Deserialize(R);
                    ActualConfig = result;
                    ActualConfig.ExtendProperties();
                }


                // Zero counts as unset here, so a stored 0 cannot survive a load:
                // SecondsAfterShotMax 0 becomes 1000 and MillisecondsBeforeShot 0 becomes 200.
                if (ActualConfig.DeepPointBeforeShot == 0)
                    ActualConfig.DeepPointBeforeShot = 4;

                if (ActualConfig.SecondsBeforeShot == 0)
                    ActualConfig.SecondsBeforeShot = 1;

                if (ActualConfig.MillisecondsBeforeShot == 0)
                    ActualConfig.MillisecondsBeforeShot = 200;

                if (ActualConfig.SecondsAfterShotMax == 0)
                    ActualConfig.SecondsAfterShotMax = 1000;

                if (ActualConfig.SecondsAfterShotMin == 0)
                    ActualConfig.SecondsAfterShotMin = 300;

                if (ActualConfig.ReplayDelay == 0)
                    ActualConfig.ReplayDelay = 1;

                if (string.IsNullOrEmpty(ActualConfig.Language))
                    ActualConfig.Language = "German";

                // Phase1Winkel is always reset to false on load, whatever the file holds.
                ActualConfig.Phase1Winkel = false;

                // Guarantees a non-null list, so the Meyton addresses can be handed on and counted
                // without a null check.
                if (ActualConfig.MeytonIps == null)
                {
                    ActualConfig.MeytonIps = new List<string>();
                }


                return true;
            }
            catch
            {

            }
            return false;
        }
    }
}
