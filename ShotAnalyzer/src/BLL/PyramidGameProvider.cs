/*
 * Stores a PyramidGameConfig as XML in PyramidGame.cfg, inside a ShotAnalyzer folder under the
 * common application data directory, and keeps the working copy in ActualConfig. The constructor
 * sets defaults. LoadHighScore replaces them only when the file exists and can be read, and
 * SaveHighScore writes ActualConfig back to the same path.
 */
using System;
using System.Linq;
using ShotAnalyzer.BE;
using System.IO;
using System.Xml.Serialization;

namespace ShotAnalyzer.BLL
{
    public class PyramidGameProvider
    {
        PyramidGameConfig _actualConfig;

        public PyramidGameConfig ActualConfig
        {
            get { return _actualConfig; }
            set { _actualConfig = value; }
        }


        public PyramidGameProvider()
        {
            // These defaults stay in effect whenever LoadHighScore returns false, because it
            // assigns ActualConfig only after a successful read.
            _actualConfig = new PyramidGameConfig();
            _actualConfig.MinValue = 10.2;
            _actualConfig.Delay = 3;
        }

        public bool LoadHighScore()
        {
            try
            {
                string prgDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Makes sure there is one trailing separator, so the folder and file names below
                // append correctly.
                prgDataRoot = prgDataRoot.EndsWith(@"\") ? prgDataRoot : prgDataRoot + @"\";

                if (!Directory.Exists(prgDataRoot)) return false;
                prgDataRoot = prgDataRoot + "ShotAnalyzer\\";
                if (!Directory.Exists(prgDataRoot)) return false;
                prgDataRoot = prgDataRoot + "PyramidGame.cfg";
                if (!File.Exists(prgDataRoot)) return false;

                using (StreamReader stream = new StreamReader(prgDataRoot))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(PyramidGameConfig));
                    PyramidGameConfig pg = (PyramidGameConfig)xs.Deserialize(stream);
                    // Removes high score entries whose MinValue is exactly zero before the config
                    // is exposed.
                    pg.HighScoreList = pg.HighScoreList.Where(n => n.MinValue != 0).ToList();
                    ActualConfig = pg;
                }

                return true;
            }
            catch { }
            // Any exception while reading or deserializing is swallowed and reported as false, and
            // ActualConfig is left unchanged.
            return false;
        }

        public bool SaveHighScore()
        {

            string prgDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            prgDataRoot = prgDataRoot.EndsWith(@"\") ? prgDataRoot : prgDataRoot + @"\";

            if (!Directory.Exists(prgDataRoot)) return false;
            prgDataRoot = prgDataRoot + "ShotAnalyzer\\";
            // Saving creates the ShotAnalyzer folder if it is missing, whereas loading returns
            // false; write exceptions reach the caller.
            if (!Directory.Exists(prgDataRoot)) Directory.CreateDirectory(prgDataRoot);
            prgDataRoot = prgDataRoot + "PyramidGame.cfg";

            XmlSerializer xs = new XmlSerializer(ActualConfig.GetType());

            using (var sw = new StreamWriter(prgDataRoot))
            {
                xs.Serialize(sw, ActualConfig);
            }

            return true;
        }

    }
}
