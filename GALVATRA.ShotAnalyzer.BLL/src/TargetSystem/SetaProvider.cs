/*
 * Reads the newest SETA .tch file from the configured folder and exposes its last shot through
 * AnlagenShot. ReadFile clears AnlagenShot, picks the file with the latest write time and loads it
 * as XML. It takes the match flag from Game_information and builds a shot from the last data
 * element under each GameData, or a dummy shot when a GameData is empty. It returns true when a
 * shot was set, and false when the folder or file is missing or any exception occurs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.Core.Extensions;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    public class SetaProvider : BaseProvider
    {
        /// <summary>
        /// Updated with the write time and path of each file that is read.
        /// </summary>
        private DateTime lastFileChangeTimeUsed = DateTime.Now;
        private string lastShotFileUsed = string.Empty;

        public SetaProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, CalcProvider calcProvider, TargetProvider targetProvider) : base(loggerProvider, configurationProvider)
        {
            CalcProvider = calcProvider;
            TargetProvider = targetProvider;
        }

        private CalcProvider CalcProvider { get; set; }
        private TargetProvider TargetProvider { get; set; }
        public AnlagenShot AnlagenShot { get; set; }

        public bool ReadFile()
        {
            try
            {
                var isOk = false;
                // Cleared first, so a false result from a missing folder or file leaves it null.
                AnlagenShot = null;

                if (!Directory.Exists(ConfigurationProvider.ActualConfig.SetaDirectory))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        LoggerProvider.Log("SETA-Folder => The configured 'SETA' folder doesn't exists. Folder: '{0}'".Invariant(ConfigurationProvider.ActualConfig.SetaDirectory));
                    }

                    return isOk;
                }

                var mostActualFile = string.Empty;
                var mostActualWriteTime = DateTime.MinValue;
                var filesInTargetPath = Directory.GetFiles(ConfigurationProvider.ActualConfig.SetaDirectory, "*.tch");
                // Only a strictly later write time replaces the candidate, so among files with
                // equal times the first one listed stays. With no .tch files the path stays empty
                // and the existence check below fails.
                foreach (var file in filesInTargetPath)
                {
                    var lastWriteTime = File.GetLastWriteTime(file);
                    if (lastWriteTime <= mostActualWriteTime)
                    {
                        continue;
                    }

                    mostActualWriteTime = lastWriteTime;
                    mostActualFile = file;
                }

                var shotFile = mostActualFile;
                if (!File.Exists(shotFile))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        LoggerProvider.Log("SETA-Read => File not exists!");
                    }

                    return isOk;
                }

                lastFileChangeTimeUsed = mostActualWriteTime;
                lastShotFileUsed = shotFile;

                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (var fileStream = new FileStream(shotFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var xDoc = XDocument.Load(fileStream);

                    var isMatch = false;
                    // When several Game_information elements have a game_type, the last one
                    // decides; a game_type of 0 sets the match flag, and any other value leaves it
                    // false.
                    foreach (var gameInfo in xDoc.Descendants("Game_information"))
                    {
                        var mGameType = gameInfo.Elements("game_type");
                        if (!mGameType.Any())
                        {
                            continue;
                        }

                        var firstOrDefaultGameType = mGameType.First();
                        isMatch = firstOrDefaultGameType.Value == "0";
                    }

                    foreach (var gameData in xDoc.Descendants("GameData"))
                    {
                        // Each GameData overwrites AnlagenShot, so the last one in the document
                        // wins. A GameData with no child, or whose last node is not an element,
                        // yields a dummy shot on lane 1.
                        var lastNode = gameData.LastNode as XElement;

                        if (lastNode == null)
                        {
                            SendDummyShot(1);
                            isOk = true;
                            continue;
                        }

                        // get number
                        int.TryParse(lastNode.Name.LocalName.Replace("data_", string.Empty).Trim(), out int number);

                        // x, y
                        var x = lastNode.Element("x_data").Value;
                        // A data element without x_data or y_data makes Value throw, and the catch
                        // returns false.
                        var y = lastNode.Element("y_data").Value;

                        if (ConfigurationProvider.ActualConfig.Debug)
                        {
                            LoggerProvider.Log("x_text: " + x);
                        }

                        // Commas become points before invariant parsing, so 1,25 reads as 1.25;
                        // text that does not parse gives 0.
                        double.TryParse(x.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double realX);
                        double.TryParse(y.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double realY);

                        // TimeInSec holds the number from the element name, so data_12 gives 12
                        // and a name without a number gives 0. Lane is always 1, and Result comes
                        // from CalcProvider for the point with the current target type and
                        // calibre.
                        AnlagenShot = new AnlagenShot
                        {
                            X = realX,
                            Y = realY,
                            Lane = "1",
                            Result = CalcProvider.getSchusswert(new System.Drawing.PointF((float) realX, (float) realY), TargetProvider.ActualTargetType, TargetProvider.ActualKaliber),
                            Match = isMatch,
                            Time = DateTime.Now,
                            HitTime = DateTime.Now,
                            TimeInSec = number,
                            ReseiveTime = DateTime.Now
                        };
                        isOk = true;
                    }
                }

                return isOk;
            }
            catch (Exception ex)
            {
                // Logging happens only in debug mode; the caller sees just false.
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    LoggerProvider.Log(ex.Message);
                    LoggerProvider.Log(ex.StackTrace);
                }

                return false;
            }
        }

        /// <summary>
        /// Stores a placeholder shot flagged IsDummy on the given lane, scored 10.9 at the origin,
        /// with both timestamps five days in the past.
        /// </summary>
        private void SendDummyShot(int lane)
        {
            var shot = new AnlagenShot();
            shot.Nr = 1;
            shot.Result = 10.9;
            shot.X = 0.0;
            shot.Y = 0.0;
            shot.Lane = lane.ToString(CultureInfo.InvariantCulture);
            shot.Match = false;
            shot.Time = DateTime.Now.AddDays(-5.0);
            shot.ReseiveTime = DateTime.Now.AddDays(-5.0);
            shot.IsDummy = true;
            AnlagenShot = shot;
        }
    }
}
