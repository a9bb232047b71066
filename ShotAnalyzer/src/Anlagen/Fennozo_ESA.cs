/*
 * Finds the most recently written herg*.dat file in a directory and turns one shot record from it
 * into an AnlagenShot. Read loads the file with retries, decodes it as ASCII lines and walks them
 * by fixed offsets: first from a "Probe :" header, then from a "Match :" header if one follows.
 * The parsed shot is left in AnlagenShot for the caller to read after Read returns true. If the
 * file yields no bytes, SendDummyShot stores a placeholder instead. Failures return false with
 * AnlagenShot null, and most are logged, but only when the configuration's Debug flag is on.
 */
using ShotAnalyzer.BLL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace ShotAnalyzer.Anlagen
{
    public class Fennozo_ESA
    {
        /// <summary>
        /// Null after a failed Read, otherwise the parsed or dummy shot; reset to null at the start
        /// of every Read.
        /// </summary>
        public BE.AnlagenShot AnlagenShot { get; set; }

        private string mServerDirectory;

        /// <summary>
        /// Parses the whole part and the digits after the point as integers, then divides the
        /// fraction by ten to the power of its trimmed digit count, so "12.05" gives 12 + 5/100 =
        /// 12.05. Text with no point goes to Utilities.Calc.ConvertToDouble, parts after a second
        /// point are ignored, and non-numeric parts make int.Parse throw.
        /// </summary>
        private double StringToDouble(string line)
        {
            string[] parts = line.Split('.');

            if (parts.Length == 1)
                return Utilities.Calc.ConvertToDouble(parts[0]);

            int hoch = int.Parse(parts[0]);
            int unten = int.Parse(parts[1]);
            double rest = 1;

            // Trimming keeps a trailing '\r' left by the line split from counting as a digit, so
            // "3.25\r" still divides by 100.
            for(int i = 0; i < parts[1].Trim().Length; i++)
            {
                rest *= 10;
            }

            // The sign comes from the text rather than from hoch, because "-0.5" parses hoch as 0:
            // 0 - 5/10 gives -0.5.
            if (parts[0].Trim().StartsWith("-"))
                return hoch - (unten / rest);

            return hoch + (unten / rest);
        }

        /// <summary>
        /// Returns true when a shot was parsed or a dummy was built; lane is used only for the
        /// dummy. A line index past the end of the file or an unparsable number throws, and the
        /// outer handler turns that into false.
        /// </summary>
        public bool Read(string path,int lane)
        {
            try
            {
                bool rValue = false;
                string newestFile = "";
                AnlagenShot = null;

                Dictionary<string, DateTime> dates = new Dictionary<string, DateTime>();

                mServerDirectory = path;

                if (!mServerDirectory.EndsWith("\\"))
                    mServerDirectory += "\\";

                if (string.IsNullOrEmpty(mServerDirectory))
                {
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                        ProviderFactory.Instance.LoggerProvider.Log("ESA-Read => Directory not configurated!");
                    return rValue;
                }
                if (!Directory.Exists(mServerDirectory))
                {
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                        ProviderFactory.Instance.LoggerProvider.Log("ESA-Read => Directory not found: " + mServerDirectory);
                    return rValue;
                }

                string[] files = Directory.GetFiles(mServerDirectory, "herg*.dat");

                if (files.Length == 0)
                {
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                        ProviderFactory.Instance.LoggerProvider.Log("ESA-Read => No files found!");
                    return false;
                }

                foreach (string file in files)
                {
                    try
                    {
                        // If any one file's timestamp cannot be read, the whole Read fails rather
                        // than skipping that file.
                        dates.Add(file, File.GetLastWriteTime(file));
                    }
                    catch
                    {
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                            ProviderFactory.Instance.LoggerProvider.Log("ESA-Read => GetLastWriteTime!");
                        return false;
                    }
                }

                // OrderByDescending is stable, so with equal write times the file that GetFiles
                // lists first wins.
                var item = dates.OrderByDescending(n => n.Value).FirstOrDefault();

                if (item.Key == null)
                {
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                        ProviderFactory.Instance.LoggerProvider.Log("ESA-Read => NewestFile is empty!");
                    return rValue;
                }

                newestFile = item.Key;

                if (String.IsNullOrEmpty(newestFile))
                {
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                        ProviderFactory.Instance.LoggerProvider.Log("ESA-Read => File is empty!");
                    return rValue;
                }

                if (!File.Exists(newestFile))
                {
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                        ProviderFactory.Instance.LoggerProvider.Log("ESA-Read => File not exists!");
                    return rValue;
                }

                BE.AnlagenShot lShot = null;

                bool isMatch = false;
                bool foundMatch = false;
                string Content = "";

                byte[] rData = null;

                // Makes up to ten attempts; a successful read breaks out before the sleep, and
                // each failure is logged and followed by a 500 ms pause.
                for (int a = 0; a < 10; a++)
                {
                    try
                    {
                        using (FileStream fsSource = System.IO.File.Open(newestFile, FileMode.Open, FileAccess.Read))
                        {
                            // Read the source file into a byte array.
                            rData = new byte[fsSource.Length];
                            fsSource.Read(rData, 0, rData.Length);
                        }
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                            ProviderFactory.Instance.LoggerProvider.Log("ESA-Read => Read exception: " + ex.Message);
                    }
                    Thread.Sleep(500);
                }
                
                
                // rData stays null if all ten attempts fail, and an empty file gives a zero-length
                // array; both cases build a dummy shot and report success.
                if (rData == null || rData.Length == 0)
                {
                    SendDummyShot(lane);
                    return true;
                }
                
                Content = Encoding.ASCII.GetString(rData);
                

                string line = "";
                string[] parts = Content.Split('\n');

                for (int i = 0; i < parts.Length; i++)
                {
                    line = parts[i];

                    // A "Match :" header is looked for only after a "Probe :" header has been
                    // seen, so a Match section with no Probe before it is never parsed.
                    if (!foundMatch && !isMatch)            // Probe
                    {
                        if (line.IndexOf("\"Probe :\"") != -1)
                        {
                            foundMatch = true;
                        }
                    }

                    if (foundMatch && !isMatch)            // Match
                    {
                        if (line.IndexOf("\"Match :\"") != -1)
                        {
                            isMatch = true;
                        }
                    }

                    // Runs on the Probe header line h itself. The count cnt is at h+4, cnt blocks
                    // of nine lines are skipped, and then Nr is at h+5+9cnt, Result at h+6+9cnt, X
                    // at +8, Y at +9, Time at +12 and TimeInSec at +13. With cnt = 2, Nr is at
                    // h+23 and TimeInSec at h+31.
                    if (foundMatch && lShot == null)
                    {
                        i += 4;

                        line = parts[i];

                        int cnt = int.Parse(line);

                        i += 1;

                        i += (cnt * 9);

                        line = parts[i];

                        i += 1;

                        lShot = new BE.AnlagenShot();
                        lShot.Nr = int.Parse(line);

                        line = parts[i];
                        i += 2;
                        lShot.Result = StringToDouble(line);

                        line = parts[i];
                        i += 1;
                        lShot.X = StringToDouble(line); ;

                        line = parts[i];
                        i += 3;
                        lShot.Y = StringToDouble(line);

                        line = parts[i];
                        i += 1;

                        try
                        {
                            // A time that cannot be parsed leaves the probe shot's Time unset. The
                            // match branch has no such guard, so a bad match time makes Read
                            // return false.
                            lShot.Time = DateTime.Parse(line.Replace("\"", ""));
                        }
                        catch
                        {
                        }

                        line = parts[i];
                        lShot.TimeInSec = StringToDouble(line);
                    }

                    // Runs on the Match header line m. The count is at m+5, and the fields follow
                    // at the same +9cnt offsets as for the probe, from Nr at m+5+9cnt to TimeInSec
                    // at m+13+9cnt. The result replaces the probe shot.
                    if (isMatch)
                    {
                        i += 1;

                        line = parts[i];

                        // Any "-1" on line m+1, even as part of the text, ends the scan and keeps
                        // the probe shot.
                        if (line.IndexOf("-1") != -1)
                        {
                            break;
                        }

                        i += 4;
                        line = parts[i];

                        int cnt = int.Parse(line);

                        i += (cnt * 9);

                        line = parts[i];

                        i += 1;

                        lShot = new BE.AnlagenShot();

                        lShot.Match = true;
                        lShot.Nr = int.Parse(line);

                        line = parts[i];
                        i += 2;

                        lShot.Result = StringToDouble(line);

                        line = parts[i];
                        i += 1;
                        lShot.X = StringToDouble(line);

                        line = parts[i];
                        i += 3;
                        lShot.Y = StringToDouble(line);

                        line = parts[i];
                        i += 1;
                        lShot.Time = DateTime.Parse(line.Replace("\"", ""));

                        line = parts[i];
                        lShot.TimeInSec = StringToDouble(line);

                        break;
                    }


                }

                // lShot is still null only if no "Probe :" header was found; Read then returns
                // false without logging.
                if (lShot != null)
                {
                    AnlagenShot = lShot;
                    rValue = true;
                }

                return rValue;
            }
            catch(Exception ex)
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                {
                    ProviderFactory.Instance.LoggerProvider.Log(ex.Message);
                    ProviderFactory.Instance.LoggerProvider.Log(ex.StackTrace);
                }
                return false;
            }
        }

        /// <summary>
        /// Stores the placeholder in AnlagenShot instead of returning it. Lane is filled only here;
        /// Read never assigns it for parsed shots.
        /// </summary>
        private void SendDummyShot(int lane)
        {
            BE.AnlagenShot lShot = new BE.AnlagenShot();

            lShot.Nr = 1;
            lShot.Result = 10.9;
            lShot.X = 0;
            lShot.Y = 0;
            lShot.Lane = lane.ToString(System.Globalization.CultureInfo.InvariantCulture);
            lShot.Match = false;
            lShot.Time = DateTime.Now.AddDays(-5);
            lShot.ReseiveTime = DateTime.Now.AddDays(-5);
            lShot.IsDummy = true;

            AnlagenShot = lShot;
        }
    }
}
