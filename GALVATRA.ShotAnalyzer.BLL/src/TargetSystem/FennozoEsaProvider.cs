/*
 * Turns the newest herg*.dat result file of a directory, or one given file, into a single
 * AnlagenShot stored in the AnlagenShot property. Read picks the file with the latest write time
 * and ReadFile takes a path; both retry opening the file, split its ASCII text into lines and walk
 * fixed line offsets after the quoted "Probe :" and "Match :" markers, turning number lines into
 * doubles through StringToDouble. A match shot replaces the sighting shot read before it. An empty
 * or unreadable file yields a placeholder from SendDummyShot, and any exception thrown while
 * parsing ends the call with false.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    /// <summary>
    /// Reads the newest herg*.dat file as a newline-separated list of values and takes the shot
    /// that follows the "Probe :" or "Match :" section marker.
    /// </summary>
    public class FennozoEsaProvider : BaseProvider
    {
        #region Variables
        private const int BufferSize = 128;
        /// <summary>
        /// Set only by Read, always with a trailing backslash; ReadFile leaves it untouched.
        /// </summary>
        private string mServerDirectory;

        #endregion

        /// <summary>
        /// The logger and configuration go to BaseProvider, which supplies the LoggerProvider and
        /// ConfigurationProvider used below; the calc provider is kept for StringToDouble.
        /// </summary>
        public FennozoEsaProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, CalcProvider calcProvider)
            :base(loggerProvider,configurationProvider)
        {            
            this.CalcProvider = calcProvider;            
        }

        #region Properties

        private CalcProvider CalcProvider { get; set; }

        /// <summary>
        /// Cleared at the start of Read and ReadFile, so a false return never leaves a shot from an
        /// earlier call; it is filled only on success or with a placeholder.
        /// </summary>
        public AnlagenShot AnlagenShot { get; set; }

        #endregion

        /// <summary>
        /// Splits at the first "." or "," and builds the number by hand. Example: "3.25" gives 3 +
        /// 25/100 = 3.25, and "-1.5" gives -1 - 0.5 = -1.5.
        /// </summary>
        private double StringToDouble(string line)
        {
            string[] splits;
            // "." is tried before ",", and only the first two parts are used. Example: "1.2.3"
            // splits into three parts and gives 1 + 2/10 = 1.2.
            if (line.IndexOf(".") != -1)
            {
                splits = line.Split('.');
            }
            else if (line.IndexOf(",") != -1)
            {
                splits = line.Split(',');
            }
            else
            {
                splits = new[] {line};
            }
            // Text with no separator goes whole to CalcProvider.ConvertToDouble.
            if (splits.Length == 1)
            {
                return this.CalcProvider.ConvertToDouble(splits[0]);
            }
            // Both parts must be integer text; int.Parse allows surrounding whitespace, so
            // "3.25\r" works, but an empty whole part such as ".5" throws and the caller's catch
            // returns false.
            int wholePart = int.Parse(splits[0]);
            int fractionPart = int.Parse(splits[1]);
            double divisor = 1.0;
            // The divisor is 10 raised to the fractional digit count, ignoring surrounding
            // whitespace such as a trailing "\r". Example: "25\r" has two digits, so the divisor
            // is 100.
            for (int i = 0; i < splits[1].Trim().Length; i++)
            {
                divisor *= 10.0;
            }
            // The sign is taken from the text because "-0" parses to 0 and would lose the sign of
            // the fraction.
            if (splits[0].Trim().StartsWith("-"))
            {
                // Example: "-0.5" gives wholePart 0, fractionPart 5 and divisor 10, so the result
                // is 0 - 0.5 = -0.5.
                return (wholePart - (((double) fractionPart) / divisor));
            }
            return (wholePart + (((double) fractionPart) / divisor));
        }

        /// <summary>
        /// Same parsing as Read, but for one given file. A missing or unreadable file yields a
        /// placeholder and true.
        /// </summary>
        public bool ReadFile(string file,int lane)
        {
            try
            {
                bool ok = false;

                this.AnlagenShot = null;

                // An empty name or a missing file returns false with no placeholder, unlike an
                // empty file, which returns true.
                if (String.IsNullOrEmpty(file))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log("ESA-Read => File is empty!");
                    }
                    return ok;
                }

                if (!System.IO.File.Exists(file))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log("ESA-Read => File not exists!");
                    }
                    return ok;
                }

                AnlagenShot shot = null;
                bool probeFound = false;
                bool matchFound = false;
                byte[] data = null;

                // Up to 10 attempts, 500 ms apart. Only non-IO exceptions are logged.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        // File.Open with no FileShare argument opens without sharing, so a file
                        // held open by its writer throws an IOException and the loop waits and
                        // tries again, about five seconds in all.
                        using (FileStream fs = System.IO.File.Open(file, FileMode.Open, FileAccess.Read))
                        {                            
                            data = new byte[fs.Length];
                            fs.Read(data, 0, data.Length);
                        }
                        break;
                    }
                    catch (IOException)
                    {
                    }
                    catch (Exception ex)
                    {
                        if (ConfigurationProvider.ActualConfig.Debug)
                        {
                            this.LoggerProvider.Log($"ESA-Read => Read exception: {ex.ToString()}");
                        }
                    }
                    Thread.Sleep(500);
                }

                // Reached when the file is zero bytes long or all ten attempts failed; the
                // placeholder counts as a result, so the call returns true.
                if (data == null || data.Length == 0)
                {
                    SendDummyShot(lane);
                    return true;
                }

                var convString = System.Text.Encoding.ASCII.GetString(data);
                var line = "";
                // Splitting on '\n' alone leaves a trailing "\r" on each line of a CRLF file;
                // int.Parse and the digit count in StringToDouble both tolerate it.
                string[] lines = convString.Split('\n');


                for (int j = 0; j < lines.Length; j++)
                {
                    line = lines[j];
                    // The probe marker counts only before either flag is set, and the match marker
                    // only after the probe marker, so a file with a match section but no probe
                    // marker yields no shot and false.
                    if ((!probeFound && !matchFound) && (line.IndexOf("\"Probe :\"") != -1))
                    {
                        probeFound = true;
                    }

                    if ((probeFound && !matchFound) && (line.IndexOf("\"Match :\"") != -1))
                    {
                        matchFound = true;
                    }

                    // Fixed line offsets: four lines after the marker comes a count, and that many
                    // 9-line records are skipped. Then come the shot number, the result, X, then Y
                    // two lines later, then the time three lines later, then the seconds value.
                    if ((probeFound) && (shot == null))
                    {
                        j += 4;
                        line = lines[j];
                        // The count line may carry a trailing "\r"; int.Parse accepts the
                        // surrounding whitespace.
                        int recordCount = int.Parse(line);
                        j++;
                        j += recordCount * 9;
                        line = lines[j];
                        j++;
                        shot = new AnlagenShot() { Nr = int.Parse(line) };                        
                        line = lines[j];
                        j += 2;
                        shot.Result = this.StringToDouble(line);
                        line = lines[j];
                        j++;
                        shot.X = this.StringToDouble(line);
                        line = lines[j];
                        j += 3;
                        shot.Y = this.StringToDouble(line);
                        line = lines[j];
                        j++;
                        try
                        {
                            // A probe time that fails to parse is ignored, so the shot keeps
                            // whatever Time it had on creation and is still returned.
                            shot.Time = DateTime.Parse(line.Replace("\"", ""));
                        }
                        catch
                        {
                        }
                        line = lines[j];
                        shot.TimeInSec = this.StringToDouble(line);
                    }
                    // The match section is read from the next line. A line containing "-1" means
                    // there is no match shot, so the sighting shot already read is kept.
                    if (matchFound)
                    {
                        // With the match marker on line k, the "-1" test reads line k + 1, the
                        // count sits on k + 5, and the shot number is read at k + 5 + 9 × count.
                        j++;
                        line = lines[j];
                        if (line.IndexOf("-1") != -1)
                        {
                            break;
                        }
                        j += 4;
                        line = lines[j];
                        int recordCount = int.Parse(line);
                        j += recordCount * 9;
                        line = lines[j];
                        j++;

                        shot = new AnlagenShot()
                        {
                            Match = true,
                            Nr = int.Parse(line)
                        };

                        line = lines[j];
                        j += 2;
                        shot.Result = this.StringToDouble(line);
                        line = lines[j];
                        j++;
                        shot.X = this.StringToDouble(line);
                        line = lines[j];
                        j += 3;
                        shot.Y = this.StringToDouble(line);
                        line = lines[j];
                        j++;
                        DateTime dt;
                        string timeString = line.Replace("\"", "");
                        var timeSplits = timeString.Split(':');
                        // The first parse attempt only decides whether to rebuild the text;
                        // DateTime.Parse then runs on the result and throws if it is still
                        // invalid, which ends the call with false. Example: "12:30:45:5" becomes
                        // "12:30:45.5".
                        if (!DateTime.TryParse(timeString, out dt) && timeSplits.Length == 4)
                        {
                            timeString = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}.{3}", timeSplits[0], timeSplits[1], timeSplits[2], timeSplits[3]);
                        }
                        shot.Time = DateTime.Parse(timeString);
                        line = lines[j];
                        shot.TimeInSec = this.StringToDouble(line);
                        // The match shot ends the scan, so later lines of the file are never read.
                        break;
                    }
                }
                // shot stays null only when no probe marker was found; the "-1" exit keeps the
                // probe shot read earlier.
                if (shot != null)
                {
                    this.AnlagenShot = shot;
                    ok = true;
                }
                return ok;
            }
            catch (Exception ex)
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    this.LoggerProvider.Log(ex.Message);
                    this.LoggerProvider.Log(ex.StackTrace);
                }
                return false;
            }
        }

        /// <summary>
        /// Picks the herg*.dat file with the latest write time and parses it like ReadFile. The
        /// match-time parsing here falls back to a fourth colon-separated part, read as fractional
        /// seconds.
        /// </summary>
        public Boolean Read(string path, int lane)
        {
            try
            {
                bool ok = false;
                string newestPath = "";
                this.AnlagenShot = null;
                // Maps each found path to its last write time so the newest can be chosen after
                // all lookups succeed.
                Dictionary<string, DateTime> writeTimes = new Dictionary<string, DateTime>();
                mServerDirectory = path;
                // Appending the separator first means the empty check below never triggers for an
                // empty path.
                if (!mServerDirectory.EndsWith("\\"))
                {
                    mServerDirectory = mServerDirectory + "\\";
                }
                if (string.IsNullOrEmpty(mServerDirectory))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log("ESA-Read => Directory not configurated!");
                    }
                    return ok;
                }
                if (!System.IO.Directory.Exists(mServerDirectory))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log("ESA-Read => Directory not found: " + mServerDirectory);
                    }
                    return ok;
                }
                // Only the top directory is searched; a missing match returns false, not a
                // placeholder.
                string[] files = System.IO.Directory.GetFiles(mServerDirectory, "herg*.dat");
                if (files.Length == 0)
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log("ESA-Read => No files found!");
                    }
                    return false;
                }
                foreach (string file in files)
                {
                    try
                    {
                        // Any failure while reading a write time aborts the whole read with false.
                        writeTimes.Add(file, System.IO.File.GetLastWriteTime(file));
                    }
                    catch (Exception)
                    {
                        if (ConfigurationProvider.ActualConfig.Debug)
                        {
                            this.LoggerProvider.Log("ESA-Read => GetLastWriteTime!");
                        }
                        return false;
                    }
                }

                // FirstOrDefault on an empty dictionary yields a default pair with a null Key,
                // which the check below catches.
                var fileStruct = writeTimes.OrderByDescending(n => n.Value).FirstOrDefault();

                if (fileStruct.Key == null)
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log("ESA-Read => NewestFile is empty!");
                    }
                    return ok;
                }
                newestPath = fileStruct.Key;
                if (string.IsNullOrEmpty(newestPath))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log("ESA-Read => File is empty!");
                    }
                    return ok;
                }
                // The newest file can vanish between the listing and this check; that case returns
                // false without a placeholder.
                if (!System.IO.File.Exists(newestPath))
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log("ESA-Read => File not exists!");
                    }
                    return ok;
                }
                AnlagenShot shot = null;
                bool probeFound = false;
                bool matchFound = false;
                byte[] data = null;

                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        // Here every failed open is logged in debug mode, including the
                        // IOException of a file locked by its writer.
                        using (FileStream fs = System.IO.File.Open(newestPath, FileMode.Open, FileAccess.Read))
                        {
                            data = new byte[fs.Length];
                            fs.Read(data, 0, data.Length);
                        }

                        break;
                    }
                    catch (Exception ex)
                    {
                        if (ConfigurationProvider.ActualConfig.Debug)
                        {
                            this.LoggerProvider.Log($"ESA-Read => Read exception: {ex.Message}");
                        }
                    }
                    System.Threading.Thread.Sleep(500);
                }

                // Ten failed opens or a zero-length file both lead to the placeholder and true.
                if (data == null || data.Length == 0)
                {
                    SendDummyShot(lane);
                    return true;
                }

                var value = System.Text.Encoding.ASCII.GetString(data);
                var line = "";
                string[] lines = value.Split('\n');
                
                for (int j = 0; j < lines.Length; j++)
                {
                    line = lines[j];
                    if ((!probeFound && !matchFound) && (line.IndexOf("\"Probe :\"") != -1))
                    {
                        probeFound = true;
                    }

                    if ((probeFound && !matchFound) && (line.IndexOf("\"Match :\"") != -1))
                    {
                        matchFound = true;
                    }

                    // Runs in the same pass that set probeFound, starting from the marker line; j is
                    // advanced past the parsed record.
                    if ((probeFound) && (shot == null))
                    {
                        j += 4;
                        line = lines[j];
                        int recordCount = int.Parse(line);
                        j++;
                        j += recordCount * 9;
                        line = lines[j];
                        j++;

                        shot = new AnlagenShot()
                        {
                            Nr = int.Parse(line)
                        };

                        line = lines[j];
                        j += 2;
                        shot.Result = this.StringToDouble(line);
                        line = lines[j];
                        j++;
                        shot.X = this.StringToDouble(line);
                        line = lines[j];
                        j += 3;
                        shot.Y = this.StringToDouble(line);
                        line = lines[j];
                        j++;
                        try
                        {
                            shot.Time = DateTime.Parse(line.Replace("\"", ""));
                        }
                        catch
                        {
                        }
                        line = lines[j];
                        shot.TimeInSec = this.StringToDouble(line);
                    }
                    if (matchFound)
                    {
                        // With the match marker on line k and a count of 1: k = 50 gives the "-1"
                        // test on 51, the count on 55, the shot number on 65, the result on 66, X
                        // on 68, Y on 69, the time on 72 and the seconds value on 73.
                        j++;
                        line = lines[j];
                        if (line.IndexOf("-1") != -1)
                        {
                            break;
                        }
                        j += 4;
                        line = lines[j];
                        int recordCount = int.Parse(line);
                        j++;
                        j += recordCount * 9;
                        line = lines[j];
                        j++;
                        // Replaces any probe shot already parsed, so a file with both sections
                        // reports the match shot.
                        shot = new AnlagenShot()
                        {
                            Match = true,
                            Nr = int.Parse(line)
                        };
                        line = lines[j];
                        j += 2;
                        shot.Result = this.StringToDouble(line);
                        line = lines[j];
                        j++;
                        shot.X = this.StringToDouble(line);
                        line = lines[j];
                        j += 3;
                        shot.Y = this.StringToDouble(line);
                        line = lines[j];
                        j++;

                        DateTime dt;
                        string timeString = line.Replace("\"", "");
                        // This fallback handles times like h:m:s:f by turning the last colon into
                        // a dot. Example: "12:30:45:120" becomes "12:30:45.120".
                        if (DateTime.TryParse(timeString, out dt))
                        {
                            shot.Time = dt;
                        }
                        else
                        {
                            var splits = timeString.Split(new []{":"}, StringSplitOptions.None);
                            
                            if(splits.Length == 4)
                            {
                                timeString = string.Format(CultureInfo.InvariantCulture,"{0}:{1}:{2}.{3}", splits[0], splits[1], splits[2], splits[3]);

                                if(DateTime.TryParse(timeString, out dt))
                                {
                                    shot.Time = dt;
                                }
                                else
                                {
                                    // These two logs are written regardless of the Debug setting,
                                    // and the call returns false with AnlagenShot still null.
                                    LoggerProvider.Log("Couldn't parse the line into 'DateTime'. Value: " + line);
                                    return false;                                         
                                }
                            }
                            else
                            {
                                LoggerProvider.Log("Couldn't parse the line into 'DateTime'. Value: " + line);
                                return false;
                            }
                        }

                        line = lines[j];
                        shot.TimeInSec = this.StringToDouble(line);
                        break;
                    }
                }
                // Parsed shots leave Lane unset; the lane parameter reaches only the placeholder.
                if (shot != null)
                {
                    this.AnlagenShot = shot;
                    ok = true;
                }
                return ok;
            }
            catch (Exception ex)
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    this.LoggerProvider.Log(ex.Message);
                    this.LoggerProvider.Log(ex.StackTrace);
                }
                return false;
            }
        }

        private byte[] ReadFully(Stream input)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The placeholder is dated five days back and marked IsDummy. It sets only AnlagenShot; no
        /// per-lane history is kept.
        /// </summary>
        private void SendDummyShot(int lane)
        {
            AnlagenShot shot = new AnlagenShot();
            shot.Nr = 1;
            shot.Result = 10.9;
            shot.X = 0;
            shot.Y = 0;
            // The only use of the lane number; it is formatted with the invariant culture,
            // matching Lane values built elsewhere from integers.
            shot.Lane = lane.ToString(CultureInfo.InvariantCulture);
            shot.Match = false;
            // DateTime.Now is read twice, so Time and ReseiveTime may differ by a few ticks.
            shot.Time = DateTime.Now.AddDays(-5);
            shot.ReseiveTime = DateTime.Now.AddDays(-5);
            shot.IsDummy = true;
            this.AnlagenShot = shot;
        }
    }
}
