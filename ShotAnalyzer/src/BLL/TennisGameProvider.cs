/*
 * Loads and saves a TennisGameConfig as XML in TennisGame.cfg, using the same path logic as the
 * pyramid provider. Loading returns false when a folder or the file is missing or reading fails;
 * otherwise it stores the result in ActualConfig.
 */
using System;
using ShotAnalyzer.BE;
using System.IO;
using System.Xml.Serialization;

namespace ShotAnalyzer.BLL
{
    public class TennisGameProvider
    {
        /// <summary>
        /// No default is assigned, so this stays null until it is set or loaded; SaveHighScore
        /// calls GetType on it and needs a non-null value.
        /// </summary>
        public TennisGameConfig ActualConfig { get; set; }

        public bool LoadHighScore()
        {
            try
            {
                string prgDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                prgDataRoot = prgDataRoot.EndsWith(@"\") ? prgDataRoot : prgDataRoot + @"\";

                if (!Directory.Exists(prgDataRoot)) return false;
                prgDataRoot = prgDataRoot + "ShotAnalyzer\\";
                if (!Directory.Exists(prgDataRoot)) return false;
                prgDataRoot = prgDataRoot + "TennisGame.cfg";
                if (!File.Exists(prgDataRoot)) return false;

                using (StreamReader stream = new StreamReader(prgDataRoot))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(TennisGameConfig));
                    TennisGameConfig pg = (TennisGameConfig)xs.Deserialize(stream);
                    // ExtendProperties runs on the freshly deserialized config before it becomes
                    // ActualConfig.
                    pg.ExtendProperties();
                    ActualConfig = pg;
                }

                return true;
            }
            catch { }
            return false;
        }

        public bool SaveHighScore()
        {

            string prgDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            prgDataRoot = prgDataRoot.EndsWith(@"\") ? prgDataRoot : prgDataRoot + @"\";

            if (!Directory.Exists(prgDataRoot)) return false;
            prgDataRoot = prgDataRoot + "ShotAnalyzer\\";
            // The folder is created on save, and write errors are not caught here.
            if (!Directory.Exists(prgDataRoot)) Directory.CreateDirectory(prgDataRoot);
            prgDataRoot = prgDataRoot + "TennisGame.cfg";

            XmlSerializer xs = new XmlSerializer(ActualConfig.GetType());

            using (var sw = new StreamWriter(prgDataRoot))
            {
                xs.Serialize(sw, ActualConfig);
            }

            return true;
        }
    }
}
