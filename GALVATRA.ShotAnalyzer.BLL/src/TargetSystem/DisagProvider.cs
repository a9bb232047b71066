/*
 * Polls a shot log file written by a target system and turns its newest entry for one lane into an
 * AnlagenShot. Read finds log.txt in the given directory and reads it with retries, since another
 * process may still be writing it. It wraps the raw log elements in a root element and hands the
 * stream to ReadXmlPerLinq, which walks the shot entries from newest to oldest and parses each one
 * with ReadShotNodeContent. mLastShots remembers the last published shot per lane, so an unchanged
 * entry is not reported twice, while a new one is cloned into AnlagenShot. When nothing can be
 * read, SendDummyShot may publish a placeholder shot instead.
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
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using MessageBox = System.Windows.MessageBox;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    public class DisagProvider
    {
        #region Variables
        /// <summary>
        /// Buffer size given to the StreamReader that wraps the log file; the bytes themselves are
        /// copied from its base stream.
        /// </summary>
        private const int BufferSize = 128;
        /// <summary>
        /// Lane whose entries are parsed; ReadShotNodeContent drops entries of any other lane.
        /// Reset sets it to -1 and Read overwrites it.
        /// </summary>
        private int mLineNr;
        private string mServerDirectory;
        /// <summary>
        /// Last published shot per lane, at most one per lane, because an entry is only added when
        /// SingleOrDefault finds none or after the old one is removed. It is null until the first
        /// shot and after Reset.
        /// </summary>
        private List<AnlagenShot> mLastShots;
        
        #endregion

        public DisagProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, CalcProvider calcProvider)
        {
            this.LoggerProvider = loggerProvider;
            this.ConfigurationProvider = configurationProvider;
            this.CalcProvider = calcProvider;
        }

        #region Properties

        /// <summary>
        /// ILogger instance for logging
        /// </summary>
        private LoggerProvider LoggerProvider { get; set; }
        private ConfigurationProvider ConfigurationProvider { get; set; }
        private CalcProvider CalcProvider { get; set; }

        /// <summary>
        /// Only consulted by SendDummyShot: while its provider reports a connection, no placeholder
        /// is sent.
        /// </summary>
        public AnlagenWorker AnlagenWorker { get; set; }

        /// <summary>
        /// Result of the latest Read: set to null at its start, then to a clone of a new shot or to
        /// the placeholder.
        /// </summary>
        public AnlagenShot AnlagenShot { get; set; }
        
        #endregion

        /// <summary>
        /// Parses an entry's text, where each field is the text between its label and the next
        /// label (the score lies between Schusswert: and IZ:), with tabs removed and trimmed. The
        /// field after Typ: runs to the end of the text. Returns null for entries without Stand: or
        /// for another lane.
        /// </summary>
        private AnlagenShot ReadShotNodeContent(XElement node)
        {           
            AnlagenShot shot = null;

            String value = node.Value;
            if (value.IndexOf("Stand:") == -1)
            {
                return shot;
            }

            // This lane check sits outside the try, so a lane value that is not a number, or
            // labels in another order, throws to the caller instead of being handled here.
            if (int.Parse(value.Substring(value.IndexOf("Stand:") + "Stand:".Length, value.IndexOf("Schusswert:") - value.IndexOf("Stand:") - "Stand:".Length).Replace("\t", "").Trim()) != this.mLineNr)
            {
                return shot;
            }
                
            try 
            {
                int zaehler = int.Parse(value.Substring(value.IndexOf("Zähler:") + "Zähler:".Length, value.IndexOf("Scheibenart:") - value.IndexOf("Zähler:") - "Zähler:".Length).Replace("\t", "").Trim());                                    
                double score = this.CalcProvider.ConvertToDouble(value.Substring(value.IndexOf("Schusswert:") + "Schusswert:".Length, value.IndexOf("IZ:") - value.IndexOf("Schusswert:") - "Schusswert:".Length).Replace("\t", "").Trim());
                double x = this.CalcProvider.ConvertToDouble(value.Substring(value.IndexOf("X:") + "X:".Length, value.IndexOf("Y:") - value.IndexOf("X:") - "X:".Length).Replace("\t", "").Trim());
                double y = this.CalcProvider.ConvertToDouble(value.Substring(value.IndexOf("Y:") + "Y:".Length, value.IndexOf("Teiler:") - value.IndexOf("Y:") - "Y:".Length).Replace("\t", "").Trim());
                String typ = value.Substring(value.IndexOf("Typ:") + "Typ:".Length, value.Length - value.IndexOf("Typ:") - "Typ:".Length).Replace("\t", "").Trim();

                shot = new AnlagenShot()
                {
                    Nr = zaehler,
                    Result = score,
                    X = x,
                    Y = y,
                    Lane = this.mLineNr.ToString(CultureInfo.InvariantCulture)
                };
                
                // Every type other than Probe counts as a match shot.
                if (typ != "Probe")
                {
                    shot.Match = true;
                }

                // The timestamp is read by fixed character positions: day at 0, month at 3, year
                // at 6 to 9, hour at 11, minute at 14, second at 17 and milliseconds at 20 to 22.
                // The separators between them are not checked.
                String timestamp = node.Attribute("timestamp").Value;
                shot.ReseiveTime = shot.Time = new DateTime(
                    int.Parse(timestamp.Substring(6,4)),
                    int.Parse(timestamp.Substring(3, 2)),
                    int.Parse(timestamp.Substring(0, 2)), 
                    int.Parse(timestamp.Substring(11,2)),
                    int.Parse(timestamp.Substring(14, 2)),
                    int.Parse(timestamp.Substring(17, 2)),
                    int.Parse(timestamp.Substring(20, 3)));

            }
            catch (Exception ex)
            {
                // A failure after the shot object was created, such as a bad timestamp, still
                // returns that shot with its times unset. The debug setting only decides whether
                // the error is logged.
                if (!ConfigurationProvider.ActualConfig.Debug)
                {
                    return shot;
                }
                this.LoggerProvider.Log(ex.Message);
                this.LoggerProvider.Log(ex.StackTrace);
            }
            return shot;

        }

        /// <summary>
        /// Returns true only when a shot not yet published for this lane was found or a placeholder
        /// was sent; AnlagenShot then holds it.
        /// </summary>
        private Boolean ReadXmlPerLinq(Stream ms)
        { 
            Boolean foundShot = false;

            AnlagenShot shot = null;

            using (XmlReader xr = XmlReader.Create(new StreamReader(ms)))
            {
                List<XElement> logs = XDocument.Load(xr).Descendants("log").ToList();
                if (logs.Count <= 0)
                {
                    return false;
                }
                List<XElement> shotLogs = logs.Where(n => n.Attribute("contenttype").Value == "shot").ToList();
                if (shotLogs.Count <= 0)
                {
                    return false;
                }
                Boolean doubledOldShot = false;
                Boolean laneShotSeen = false;

                // Walks from the end of the file, where the newest entries lie, so the first
                // parsed entry of this lane is the most recent one.
                for (int i = shotLogs.Count - 1; i >= 0; i--)
                {
                    shot = this.ReadShotNodeContent(shotLogs[i]);
                    if(shot != null)
                    {
                        laneShotSeen = true;
                        if (this.mLastShots == null)
                        {
                            this.mLastShots = new List<AnlagenShot>();
                        }
                        var lastShot = this.mLastShots.SingleOrDefault(n => n.Lane == shot.Lane);
                        // With no stored shot for the lane, the newest entry is published at once
                        // and the loop ends below.
                        if (lastShot == null)
                        {
                            this.mLastShots.Add(shot);
                            this.AnlagenShot = shot.Clone();
                            foundShot = true;
                        }
                        else
                        {
                            //Read the first position!!
                            if (shot.ReseiveTime > lastShot.ReseiveTime)
                            {
                                // The stored shot is compared with the new shot by its raw X
                                // and Y, its match flag and its number.
                                if (shot.X != lastShot.X ||
                                    shot.Y != lastShot.Y ||
                                    shot.Match != lastShot.Match ||
                                    shot.Nr != lastShot.Nr)
                                {
                                    // The replacement becomes the reference for the next Read.
                                    // Example: stored at 10:00:01.000 with X 1.2, new entry at
                                    // 10:00:05.200 with X -0.4; it is newer and differs, so it is
                                    // published and the scan stops.
                                    this.mLastShots.Remove(lastShot);
                                    this.mLastShots.Add(shot);
                                    this.AnlagenShot = shot.Clone();
                                    foundShot = true;
                                    break;
                                }
                            }

                            //Set flag if old shot are doubled
                            if ((shot.ReseiveTime == lastShot.ReseiveTime) &&
                                (shot.X == lastShot.X) &&
                                shot.Y == lastShot.Y)
                            {
                                doubledOldShot = true;
                            }

                            // An entry that is not newer, or is newer but identical, is skipped
                            // and the scan goes on with older entries. If none qualifies,
                            // foundShot stays false and Read reports no new shot.
                            continue;
                        }
                        // Reached only after a lane seen for the first time was stored above.
                        doubledOldShot = true;
                        break;
                    }
                }

                // The placeholder is sent only when no entry of this lane was found and no
                // repeat was detected.
                if (doubledOldShot || laneShotSeen)
                {
                    return foundShot;
                }

                foundShot = this.SendDummyShot();
            }

            return foundShot;
        }

        /// <summary>
        /// Copies the rest of the stream into memory and returns the bytes.
        /// </summary>
        private byte[] ReadFully(Stream input)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Forgets the stored shots and the lane, so the next Read treats the newest entry of its
        /// lane as new.
        /// </summary>
        public void Reset()
        {
            this.mLastShots = null;
            mServerDirectory = string.Empty;
            this.mLineNr = -1;
        }

        /// <summary>
        /// Returns true when a new shot or a placeholder is in AnlagenShot. Exceptions are logged
        /// in debug mode and then rethrown.
        /// </summary>
        public Boolean Read(string path, int laneNbr)
        {
            try
            {
                this.AnlagenShot = null;

                mServerDirectory = path;
                if (!mServerDirectory.EndsWith("\\"))
                {
                    mServerDirectory = mServerDirectory + "\\";
                }
                
                mLineNr = laneNbr;

                if (String.IsNullOrEmpty(mServerDirectory))
                {
                    return false;
                }

                if (!System.IO.Directory.Exists(mServerDirectory))
                {
                    return false;
                }
                              
                string newestPath = "";
                // The pattern names the file exactly, so at most one file is returned; the loop
                // still keeps the one with the latest write time.
                string[] searchResult = System.IO.Directory.GetFiles(mServerDirectory, "log.txt");                
                // Any write time after the 1977 seed wins, so newestPath stays empty only when no
                // log.txt exists.
                DateTime newestFile = new DateTime(1977, 1, 1);
                foreach (string searchFile in searchResult)
                {
                    if (System.IO.File.GetLastWriteTime(searchFile) > newestFile)
                    {
                        newestFile = System.IO.File.GetLastWriteTime(searchFile);
                        newestPath = searchFile;
                    }
                }

                if (string.IsNullOrEmpty(newestPath))
                {
                    return this.SendDummyShot();
                }

                if (!System.IO.File.Exists(newestPath))
                {
                    return false;
                }

                string xml_head = "<?xml version=\"1.0\" encoding=\"utf-8\"?><logs>";
                string xml_tail = "</logs>";

                byte[] dat = null;
                // Up to ten attempts, pausing 100 ms after each failed one, since opening or
                // reading may fail while the target system writes the file. FileShare.ReadWrite
                // lets the file stay open for writing elsewhere.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        using (var fs = System.IO.File.Open(newestPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            dat = new byte[fs.Length];
                            using (var sr = new StreamReader(fs, System.Text.Encoding.ASCII, true, BufferSize))
                            {
                                dat = ReadFully(sr.BaseStream);
                            }
                        }

                        break;
                    }
                    catch
                    {

                    }
                    System.Threading.Thread.Sleep(100);
                }

                // No data after all attempts, or an empty file, is treated like a missing log.
                if (dat == null || dat.Length == 0)
                {
                    return this.SendDummyShot();
                }

                // The log holds a sequence of log elements without a root, so a declaration and a
                // logs root are added around it to form one XML document. Head and tail are ASCII,
                // so their character counts equal their byte counts.
                var ms = new MemoryStream(xml_head.Length + xml_tail.Length + dat.Length);
                ms.Write(Encoding.ASCII.GetBytes(xml_head), 0, xml_head.Length);
                ms.Write(dat, 0, dat.Length);
                ms.Write(Encoding.ASCII.GetBytes(xml_tail), 0, xml_tail.Length);

                ms.Seek(0, SeekOrigin.Begin);

                Boolean result = this.ReadXmlPerLinq(ms);

                ms.Close();


                return result;


            }
            catch(Exception ex)
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    this.LoggerProvider.Log("DISAG-Read => " + ex.Message);
                }
                throw;
            }
            
        }

        /// <summary>
        /// Publishes a placeholder shot unless the worker's provider is connected, in which case it
        /// returns false. The stored shots are replaced by this one entry, so other lanes are
        /// forgotten. Its time five days back makes any real entry of the lane compare as newer. An
        /// entry that differs in X, Y, match flag or number then replaces it.
        /// </summary>
        private Boolean SendDummyShot()
        {
            if(this.AnlagenWorker != null)
            {
                if(this.AnlagenWorker.AnlagenProvider != null)
                {
                    if(this.AnlagenWorker.AnlagenProvider.IsConnected)
                    {
                        return false;
                    }
                }
            }

            this.mLastShots = new List<AnlagenShot>();
            AnlagenShot dummy = new AnlagenShot()
            {
                Nr = 1,
                Result = 10.9,
                X = 0,
                Y = 0,
                Lane = this.mLineNr.ToString(CultureInfo.InvariantCulture),
                Match = false,
                Time = DateTime.Now.AddDays(-5),
                ReseiveTime = DateTime.Now.AddDays(-5),
                IsDummy = true
            };
            this.mLastShots.Add(dummy);
            // Unlike real shots, the placeholder itself is published, not a clone.
            this.AnlagenShot = dummy;
            return true;
        }
    }
}
