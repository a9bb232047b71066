/*
 * Finds the Inband Scoring logfile.txt, reads the newest block of semicolon-separated shot lines
 * from it, and publishes one shot through the AnlagenShot property. ReadFile clears AnlagenShot
 * first, so callers read it only after ReadFile returns true. When the file is unreadable, empty,
 * or has no parseable lines, SendDummyShot puts a placeholder shot there instead and ReadFile
 * still returns true. ConvertShotLine turns each line into an AnlagenShot, using CalcProvider and
 * TargetProvider to score lines that carry no score of their own.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    public class InBandProvider : BaseProvider

    {
        
        private CalcProvider CalcProvider { get; set; }
        private TargetProvider TargetProvider { get; set; }
        public AnlagenShot AnlagenShot { get; set; }

        public InBandProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, CalcProvider calcProvider, TargetProvider targetProvider) : base(loggerProvider, configurationProvider) 
        {
            this.CalcProvider = calcProvider;
            this.TargetProvider = targetProvider;
        }
        public bool ReadFile()
        {
            try
            {
                var isOk = false;
                AnlagenShot = null;
                var localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var inBandDirectory = ConfigurationProvider.ActualConfig.InBandDirectory;
                // A configured InBandDirectory is used as is. Otherwise the first subfolder of
                // Program Files (x86) whose name ends with "Inband Scoring" is taken.
                var logfilepath = !string.IsNullOrEmpty(inBandDirectory) ? inBandDirectory : Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)).FirstOrDefault(n => n.EndsWith("Inband Scoring"));

                if (string.IsNullOrEmpty(logfilepath))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        LoggerProvider.Log($"InBand-Read => Couldn't find the 'Inband Scoring' folder!!");
                    }
                    return isOk;
                }

                // Without a configured folder, the install path is mapped into the per-user
                // VirtualStore. For example, "C:\Program Files (x86)\Inband Scoring" is
                // lowercased, loses "c:", and becomes LocalApplicationData\VirtualStore\program
                // files (x86)\inband scoring. Only a "c:" prefix is removed.
                var folder = !string.IsNullOrEmpty(inBandDirectory) ? inBandDirectory : Path.Combine(localFolder, $"VirtualStore{logfilepath.ToLowerInvariant().Replace("c:", string.Empty)}");
                if (!Directory.Exists(folder))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        LoggerProvider.Log($"InBand-Read => Couldn't find the folder '{folder}'!");
                    }
                    return isOk;
                }
                var filePath = Path.Combine(folder, "logfile.txt");
                if (!File.Exists(filePath)) 
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        LoggerProvider.Log($"InBand-Read => File not exists!");
                    }
                    return isOk;
                }

                
                var shot = (AnlagenShot)null;
                var lane = string.Empty; 
                
                byte[] buffer1 = null;
                // Up to 10 attempts with 500 ms pauses after each failure, about 5 s in all.
                // FileShare.ReadWrite allows the read while another process still has the file
                // open for writing. A successful read breaks out before the pause.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        using (FileStream fileStream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // The buffer is sized to the file length at open time and filled with
                            // a single Read call.
                            buffer1 = new byte[fileStream.Length];
                            fileStream.Read(buffer1, 0, buffer1.Length);
                        }
                        break;
                    }
                    catch (IOException ioe)
                    {

                    }
                    catch (Exception ex)
                    {
                        if (ConfigurationProvider.ActualConfig.Debug)
                        {
                            LoggerProvider.Log($"InBand-Read => Read exception: {ex.ToString()}");
                        }
                    }
                    Thread.Sleep(500);

                }

                // After 10 failed attempts buffer1 is still null, so the dummy shot is published
                // instead.
                if (buffer1 == null || buffer1.Length == 0)
                {
                    SendDummyShot(1);
                    return true;
                }

                var inhalt = Encoding.ASCII.GetString(buffer1);
                string line = string.Empty;
                var lines = inhalt.Split('\n');
                var list = new List<string>();
                // Walks backwards from the last line and stops at the first marker line
                // (containing "Connection" or "---", or starting with "score"). As a result, list
                // holds only the lines after the last marker, newest first, with blank lines
                // skipped.
                for (int i = lines.Length -1 ; i >= 0; i--)
                {
                    line = lines[i];
                    if (line.Contains("Connection") || line.StartsWith("score") || line.Contains("---"))
                    {
                        break;
                    };
                    if (!string.IsNullOrEmpty(line.Trim()))
                    {
                        list.Add(line); 
                    }              
                }

                var shots = new List<AnlagenShot>();

                // The list index becomes lineNbr, so 0 is the last shot line in the file.
                for (int i = 0; i <= list.Count -1 ; i++)
                {
                    shot = ConvertShotLine(list[i], i);
                    if (shot != null)
                        shots.Add(shot);
                }

                var inValied = shots.Where(n => n.Match == false);
                var valid = shots.Where(n => n.Match == true);
                // Prefers the newest match shot and numbers it with the count of match shots in
                // the block. For example, with 3 match and 2 other shots, the newest match shot
                // gets Nr 3. With no match shots, the newest other shot is used, numbered by the
                // count of other shots.
                shot = valid.FirstOrDefault(n => n.Match == true);
                if (shot == null)
                {
                    shot = inValied.FirstOrDefault(n => n.Match == false);
                    if (shot == null)
                    {
                        SendDummyShot(1);
                        return true;
                    }

                    shot.Nr = inValied.Count();
                }
                else
                {
                    shot.Nr = valid.Count();
                }
                
                if (shot != null)
                {
                    this.AnlagenShot = shot;
                    isOk = true;
                }

                return isOk;
            }
            catch (Exception ex)
            {
                // Any exception yields false with AnlagenShot still null from the reset above.
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    LoggerProvider.Log(ex.Message);
                    LoggerProvider.Log(ex.StackTrace);
                }
                return false;
            }

        }

        /// <summary>
        /// Returns null unless the line has exactly six fields and fields 1 and 2 parse as X and Y
        /// in the current culture. Fields 3 and 4 are not read.
        /// </summary>
        private AnlagenShot ConvertShotLine(string line, int lineNbr)
        {
            var dataArray = line.Replace("\r", "").Split(';');
            if (dataArray.Length != 6)
            {
                return null;
            }

            var result = -1d;
            // Field 0 counts as a score only if it contains '.' or ','. Otherwise result stays -1
            // and the score is computed from X/Y below.
            if (dataArray[0].Contains(".") || dataArray[0].Contains(","))
            {
                if (!double.TryParse(dataArray[0], NumberStyles.Float, CultureInfo.CurrentCulture, out result))
                {
                    return null;
                }
            }


            double ScoreX;
            if (!double.TryParse(dataArray[1], NumberStyles.Float, CultureInfo.CurrentCulture, out ScoreX))
            {
                return null;
            }

            double ScoreY;
            if (!double.TryParse(dataArray[2], NumberStyles.Float, CultureInfo.CurrentCulture, out ScoreY))
            {
                return null;
            }

            var matchShot = dataArray[5];

            {
                // Lane is fixed to "1" here, whatever the log line holds.
                var anlagenShot = new AnlagenShot
                {
                    X = ScoreX,
                    Y = ScoreY,
                    Lane = "1",
                };
                // With a '.' decimal culture, "10.4;1.2;-0.5;a;b;match shot" gives Result 10.4, X
                // 1.2, Y -0.5, Match true. With "10;..." the Result comes from getSchusswert for
                // the current target type and caliber.
                anlagenShot.Result = result != - 1d ? result : CalcProvider.getSchusswert(new PointF((float)ScoreX, (float)ScoreY), TargetProvider.ActualTargetType, TargetProvider.ActualKaliber);
                anlagenShot.Match = matchShot == "match shot";
                // Times are synthetic: lineNbr seconds after DateTime.MinValue, so newer lines get
                // smaller times.
                anlagenShot.Time = DateTime.MinValue.AddSeconds(lineNbr);
                anlagenShot.HitTime = DateTime.MinValue.AddSeconds(lineNbr);
                anlagenShot.TimeInSec = lineNbr;
                return anlagenShot;
            }
            
        }

        private void SendDummyShot(int lane)
        {
            // Placeholder shot: Nr 1, Result 10.9 at the center, IsDummy true, times five days
            // before now. It is only stored in AnlagenShot.
            var shot = new AnlagenShot();
            shot.Nr = 1;
            shot.Result = 10.9;
            shot.X = 0.0;
            shot.Y = 0.0;
            shot.Lane = lane.ToString(CultureInfo.InvariantCulture);
            shot.Match = false;
            shot.Time = System.DateTime.Now.AddDays(-5);
            shot.ReseiveTime = System.DateTime.Now.AddDays(-5);
            shot.IsDummy = true;
            this.AnlagenShot = shot;
        }
    }
}
