/*
 * Keeps the pyramid game settings and high-score list in memory and stores them as XML in a
 * ShotAnalyzer folder under the common application data folder. LoadHighScore deserializes the
 * file, drops zero-MinValue entries, then calls CorrectData. CorrectData merges entries that share
 * MinValue and IsRevert. After a merge it saves and reloads, so the order is load, correct, save,
 * then load again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class PyramidGameProvider : BaseProvider
    {
        PyramidGameConfig _actualConfig;

        public PyramidGameProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base (loggerProvider, configurationProvider)
        {
            // These defaults stay in use until a load succeeds.
            _actualConfig = new PyramidGameConfig();
            _actualConfig.MinValue = 10.2;
            _actualConfig.Delay = 3;
        }

        public PyramidGameConfig ActualConfig
        {
            get { return _actualConfig; }
            set { _actualConfig = value; }
        }

        /// <summary>
        /// Returns false when a folder or the file is missing, or when any step throws. In that
        /// case ActualConfig keeps its earlier value unless deserialization had already finished.
        /// </summary>
        public bool LoadHighScore()
        {
            try
            {
                string ProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                
                if (!ProgramDataFolder.EndsWith("\\"))
                    ProgramDataFolder = ProgramDataFolder + "\\";


                if (!Directory.Exists(ProgramDataFolder))
                    return false;

                ProgramDataFolder = ProgramDataFolder + "ShotAnalyzer\\";

                if (!Directory.Exists(ProgramDataFolder))
                    return false;

                ProgramDataFolder = ProgramDataFolder + "PyramidGame.cfg";

                if (!File.Exists(ProgramDataFolder))
                    return false;

                using (StreamReader reader = new StreamReader(ProgramDataFolder))
                {
                    PyramidGameConfig config = (PyramidGameConfig)Serializer.CreateDefaultXmlSerializer(typeof(PyramidGameConfig)).Deserialize(reader);
                    // Entries with MinValue 0 are discarded before duplicates are merged.
                    config.HighScoreList = config.HighScoreList.Where(n => n.MinValue != 0).ToList<PyramidGameHighScore>();
                    ActualConfig = config;
                    
                }

                CorrectData();

                return true;
            }
            catch
            {
            }

            return false;
        }

        void CorrectData()
        {
            bool bChanged = false;

            List<PyramidGameHighScore> newList = new List<PyramidGameHighScore>();

            foreach (PyramidGameHighScore highScore in ActualConfig.HighScoreList)
            {
                // The first entry seen for a pair is kept. For example, two entries with MinValue
                // 10.2 and IsRevert false become one whose Shooter list holds both lists. MinValue
                // is compared as an exact double.
                PyramidGameHighScore newEntry = newList.FirstOrDefault(n => n.MinValue == highScore.MinValue && n.IsRevert == highScore.IsRevert);

                if (newEntry == null)
                    newList.Add(highScore);
                else
                {
                    newEntry.Shooter.AddRange(highScore.Shooter);
                    bChanged = true;
                }
            }
            
            if (!bChanged)
                return;

            ActualConfig.HighScoreList = newList;

            // The reload runs CorrectData again on a list without duplicates, so this second round
            // returns early. If saving throws, the exception reaches the catch in LoadHighScore,
            // which then returns false.
            SaveHighScore();
            LoadHighScore();
        }

        public bool SaveHighScore()
        {
            string ProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            
            if (!ProgramDataFolder.EndsWith("\\"))
                ProgramDataFolder = ProgramDataFolder + "\\";

            if (!Directory.Exists(ProgramDataFolder))
                return false;

            ProgramDataFolder = ProgramDataFolder + "ShotAnalyzer\\";

            // Unlike loading, saving creates the ShotAnalyzer folder. It returns false only when
            // the common data folder is missing.
            if (!Directory.Exists(ProgramDataFolder))
                Directory.CreateDirectory(ProgramDataFolder);

            ProgramDataFolder = ProgramDataFolder + "PyramidGame.cfg";

            XmlSerializer x = Serializer.CreateDefaultXmlSerializer(ActualConfig.GetType());

            // StreamWriter replaces any existing file contents.
            using (StreamWriter reader = new StreamWriter(ProgramDataFolder))
            {
                x.Serialize(reader, ActualConfig);
            }

            return true;
        }
    }
}
