/*
 * Produces computer shots for a game played against the shooter, and keeps the game config, stored
 * as XML in TennisGame.cfg inside a ShotAnalyzer folder under common application data.
 * GetRandomShotZehntel takes one score per shot series from ShotSourceProvider and picks a target
 * score from the last two. SetStaerke then shifts that score at random according to the configured
 * strength. The score is turned into a distance from the target center, and a shot is placed at
 * that distance in a random direction. Its score is recomputed by CalcProvider from the position.
 * ActualConfig starts out null, so LoadHighScore must succeed, or ActualConfig be set, before a
 * shot is generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class TennisGameProvider : BaseProvider
    {
        #region Konstruktor
        public TennisGameProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider,
                                  ShotSourceProvider shotSourceProvider,
                                  TargetProvider targetProvider, CalcProvider calcProvider)
            : base(loggerProvider, configurationProvider)
        {
            ShotSourceProvider = shotSourceProvider;
            TargetProvider = targetProvider;
            CalcProvider = calcProvider;
        }
        #endregion Konstruktor

        #region Eigenschaften
        private readonly Random rand = new Random();
        private CalcProvider CalcProvider { get; set; }
        private TargetProvider TargetProvider { get; set; }
        private ShotSourceProvider ShotSourceProvider { get; set; }

        private BE.TennisGameConfig actualConfig;
        public BE.TennisGameConfig ActualConfig
        {
            get {return actualConfig;}
            set {actualConfig = value;}
        }
        #endregion Eigenschaften

        #region Interne function
        /// <summary>
        /// Returns false when a folder or the file is missing or when reading throws, and then
        /// leaves ActualConfig unchanged. ExtendProperties runs on the newly read config before it
        /// replaces ActualConfig.
        /// </summary>
        public bool LoadHighScore()
        {
            try
            {
                string shotanalyzerPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!shotanalyzerPath.EndsWith("\\")) shotanalyzerPath += "\\";
                if (!Directory.Exists(shotanalyzerPath)) return false;

                shotanalyzerPath += "ShotAnalyzer\\";
                if (!Directory.Exists(shotanalyzerPath)) return false;

                shotanalyzerPath += "TennisGame.cfg";
                if (!File.Exists(shotanalyzerPath)) return false;


                using (StreamReader rd = new StreamReader(shotanalyzerPath))
                {
                    BE.TennisGameConfig rtnConfig = (BE.TennisGameConfig)Serializer.CreateDefaultXmlSerializer(typeof(BE.TennisGameConfig)).Deserialize(rd);
                    rtnConfig.ExtendProperties();

                    ActualConfig = rtnConfig;
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Creates the ShotAnalyzer folder when it is absent. Only a missing common data folder
        /// gives false; exceptions from writing reach the caller.
        /// </summary>
        public bool SaveHighScore()
        {
            string shotanalyzerPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!shotanalyzerPath.EndsWith("\\")) shotanalyzerPath += "\\";
            if (!Directory.Exists(shotanalyzerPath)) return false;

            shotanalyzerPath += "ShotAnalyzer\\";
            if (!Directory.Exists(shotanalyzerPath)) Directory.CreateDirectory(shotanalyzerPath);

            shotanalyzerPath += "TennisGame.cfg";

            XmlSerializer serializer = Serializer.CreateDefaultXmlSerializer(ActualConfig.GetType());
            using (StreamWriter wr = new StreamWriter(shotanalyzerPath))
            {
                serializer.Serialize(wr, ActualConfig);
            }
            return true;
        }
        /// <summary>
        /// Erstellt den nächsten Computerschuss
        /// </summary>
        /// <returns></returns>
        public ElementTrace GetRandomShotZehntel(BE.Enums.Target type)
        {
            double randShot = 0;

            // One value per series: the Result of the first trace whose Result is not -1. A series
            // with no such trace makes First throw.
            List<double> tSourceList = ShotSourceProvider.Shots.Select<KeyValuePair<int, List<ElementTrace>>, double>(n => n.Value.Where(m => m.Result != -1).First().Result).ToList();

            // With no series at all, randShot stays 0 before the strength shift.
            if (tSourceList.Count == 1)
            {
                randShot = tSourceList.First();
            }
            else if (tSourceList.Count > 1)
            {
                double actualShot = tSourceList[tSourceList.Count - 1];
                double oldShot = tSourceList[tSourceList.Count - 2];
                // When the last two values differ by at least 1.0 the higher one is used,
                // otherwise the latest. For example, 8.2 then 9.5 gives 9.5, 9.5 then 8.2 gives
                // 9.5, and 9.1 then 9.4 gives 9.4.
                if (Math.Abs(oldShot - actualShot) >= 1.0)
                {
                    randShot = actualShot > oldShot ? actualShot : oldShot;
                }
                else
                    randShot = actualShot;
            }

            randShot = SetStaerke(randShot);

            // The distance is half the maximum radius of the integer score, plus half the caliber
            // value, minus pixelproz (caliber value / 20) times the tenths digit plus one, all
            // divided by 10. For caliber value 45 and score 9.3 this is about (getMaxRadius(9)/2 +
            // 22.5 − 2.25·4) / 10.
            double pixelproz = (int)TargetProvider.ActualKaliber / 2.0 / 10.0;
            double preRandWert = ((CalcProvider.getMaxRadius((int)randShot, type) / 2.0) +
                                ((int)TargetProvider.ActualKaliber / 2.0) -
                                (pixelproz * (((randShot - (int)randShot) * 10.0) + 1)))
                                / 10.0;

            // rand.Next(0, 359) yields 0 to 358. The shot lies at distance preRandWert from the
            // origin in the direction given by that value.
            double randyNew = rand.Next(0, 359);
            double rndX = (Math.Cos(randyNew) * preRandWert);
            double rndY = (Math.Sin(randyNew) * preRandWert);
            // The returned score is computed from the final position, not taken from randShot.
            double rndWert = CalcProvider.getSchusswert(new PointF((float)rndX, (float)rndY), type, TargetProvider.ActualKaliber);
            return new ElementTrace(DateTime.Now, rndX, rndY, Color.FromArgb(255, 255, 255, 255), false, rndWert, IntPtr.Zero);
        }

        /// <summary>
        /// Prozentuale Berechnung der Stärke
        /// </summary>
        /// <param name="randShot"></param>
        /// <returns></returns>
        private double SetStaerke(double randShot)
        {
            // Draws w uniformly from 1 to 4·Staerke and shifts the score in tenths. With Staerke
            // 1, w = 1 to 4 shifts by −0.2, 0, 0 and +0.1. Otherwise the neutral draw is
            // 2·Staerke+2 and the shift is (w minus that) / 10; Staerke 2 gives w from 1 to 8 and
            // shifts from −0.5 to +0.2.
            int staerkeBound = ActualConfig.Staerke * 2;
            int weGotOne = rand.Next(1, (staerkeBound * 2) + 1);
            if (ActualConfig.Staerke == 1)
            {
                if (weGotOne < staerkeBound)
                {
                    randShot -= (staerkeBound - (weGotOne - 1)) / 10.0;
                }
                if (weGotOne > staerkeBound)
                {
                    randShot += ((weGotOne - 1) - staerkeBound) / 10.0;
                }
            }
            else
            {
                if (weGotOne < (staerkeBound + 2))
                {
                    randShot -= ((staerkeBound + 2) - weGotOne) / 10.0;
                }
                if (weGotOne > (staerkeBound + 2))
                {
                    randShot += (weGotOne - (staerkeBound + 2)) / 10.0;
                }
            }
            // The result is capped at 10.9 minus one tenth per strength step (Staerke 3 caps at
            // 10.6) and is floored at 0.
            if (randShot > 10.9 - (ActualConfig.Staerke / 10.0))
            {
                randShot = 10.9 - (ActualConfig.Staerke / 10.0);
            }
            if (randShot < 0)
            {
                randShot = 0;
            }
            return randShot;
        }
        #endregion Interne function
    }
}
