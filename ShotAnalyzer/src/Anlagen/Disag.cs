/*
 * Reads the Disag log.txt in a lane's directory and reports whether it holds a shot for that lane
 * that has not been reported yet. Read loads the file, retrying while it cannot be opened, and
 * wraps the content in an XML declaration and a logs root. ReadXMLPerLinq then walks the shot
 * entries from newest to oldest, and ReadShotNodeContent parses the labelled text of each entry.
 * The last shot reported for each lane is kept in mLastShots, and the shot to report is left in
 * AnlagenShot. When there is no file, no readable content or no usable shot, a dummy shot is
 * reported instead.
 */
using ShotAnalyzer.BE;
using ShotAnalyzer.Anlagen.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Net.NetworkInformation;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Utilities;
using System.Xml;
using System.Xml.XPath;

using System.Xml.Linq;
using System.Xml.Schema;

namespace ShotAnalyzer.Anlagen
{
    public class Disag
    {
        #region Members

        /// <summary>
        /// Lane of the current Read call; ReadShotNodeContent keeps only entries whose Stand value
        /// equals it.
        /// </summary>
        private int mLineNr = 0;
        private readonly System.DateTime mStartTime = DateTime.Now;
        private System.DateTime mLastShotTime = DateTime.Now;

        private String mServerDirectory;
        /// <summary>
        /// Last reported shot for each lane, matched by its Lane string; the list is created on
        /// first use.
        /// </summary>
        private List<AnlagenShot> mLastShots = null;


        #endregion


        

        #region Properties


        /// <summary>
        /// Set to null at the start of each Read and set to the shot to report when one is found.
        /// </summary>
        public AnlagenShot AnlagenShot { get; set; }

        #endregion

        /// <summary>
        /// Returns null when the entry has no Stand label, belongs to another lane, or has a later
        /// field that fails to parse (logged in debug mode). A malformed Stand value throws out of
        /// the method.
        /// </summary>
        private AnlagenShot ReadShotNodeContent(XElement node)
        {
            AnlagenShot anlagenShot = null;

            string value = node.Value;
            if (value.IndexOf("Stand:") != -1)
            {
                // Each field is the text between its label and a closing label, with tabs removed:
                // Stand ends at Schusswert, Schusswert at IZ, Zähler at Scheibenart, X at Y, Y at
                // Teiler, and Typ runs to the end. For example, "Stand:\t3\tSchusswert:" gives
                // lane 3.
                int residentType = int.Parse(value.Substring(value.IndexOf("Stand:") + "Stand:".Length, value.IndexOf("Schusswert:") - value.IndexOf("Stand:") - "Stand:".Length).Replace("\t", "").Trim());
                if (residentType == this.mLineNr)
                {
                    try
                    {
                        int ScoringRingValue = int.Parse(value.Substring(value.IndexOf("Zähler:") + "Zähler:".Length, value.IndexOf("Scheibenart:") - value.IndexOf("Zähler:") - "Zähler:".Length).Replace("\t", "").Trim());
                        Double Result = Calc.ConvertToDouble(value.Substring(value.IndexOf("Schusswert:") + "Schusswert:".Length, value.IndexOf("IZ:") - value.IndexOf("Schusswert:") - "Schusswert:".Length).Replace("\t", "").Trim()); ;
                        // X and Y stay raw here; AnlagenWorker divides them by 100 and flips the
                        // sign of Y.
                        Double X = Calc.ConvertToDouble(value.Substring(value.IndexOf("X:") + "X:".Length, value.IndexOf("Y:") - value.IndexOf("X:") - "X:".Length).Replace("\t", "").Trim());
                        Double Y = Calc.ConvertToDouble(value.Substring(value.IndexOf("Y:") + "Y:".Length, value.IndexOf("Teiler:") - value.IndexOf("Y:") - "Y:".Length).Replace("\t", "").Trim());
                        string shotKind = value.Substring(value.IndexOf("Typ:") + "Typ:".Length, value.Length - value.IndexOf("Typ:") - "Typ:".Length).Replace("\t", "").Trim();

                        anlagenShot = new AnlagenShot();
                        anlagenShot.Nr = ScoringRingValue;
                        anlagenShot.Result = Result;
                        anlagenShot.X = X;
                        anlagenShot.Y = Y;
                        anlagenShot.Lane = this.mLineNr.ToString(CultureInfo.InvariantCulture);

                        // Any Typ other than Probe counts as a match shot.
                        if (shotKind != "Probe")
                        {
                            anlagenShot.Match = true;
                        }

                        var datestring = node.Attribute("timestamp").Value;

                        // The timestamp attribute is read by fixed character positions: day 0 to
                        // 1, month 3 to 4, year 6 to 9, hour 11 to 12, minute 14 to 15, second 17
                        // to 18 and milliseconds 20 to 22. Both Time and ReseiveTime get this
                        // value.
                        anlagenShot.ReseiveTime = anlagenShot.Time = new DateTime(int.Parse(datestring.Substring(6, 4)),
                                                                    int.Parse(datestring.Substring(3, 2)),
                                                                    int.Parse(datestring.Substring(0, 2)),
                                                                    int.Parse(datestring.Substring(11, 2)),
                                                                    int.Parse(datestring.Substring(14, 2)),
                                                                    int.Parse(datestring.Substring(17, 2)),
                                                                    int.Parse(datestring.Substring(20, 3)));

                    }
                    catch (Exception exc)
                    {
                        if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                        {
                            ProviderFactory.Instance.LoggerProvider.Log(exc.Message);
                            ProviderFactory.Instance.LoggerProvider.Log(exc.StackTrace);
                        }
                    }
                }
            }

            return anlagenShot;
        }

        private void WriteXml(List<XElement> nodes)
        {
            if (File.Exists(@"d:\Shots.txt")) return;
            using (StreamWriter sw = File.CreateText(@"d:\Shots.txt"))
            {
                foreach (XElement node in nodes)
                {
                    string value = node.Value;
                    if (value.IndexOf("Stand:") != -1)
                    {
                        int residentType = int.Parse(value.Substring(value.IndexOf("Stand:") + "Stand:".Length, value.IndexOf("Schusswert:") - value.IndexOf("Stand:") - "Stand:".Length).Replace("\t", "").Trim());
                        if (residentType == this.mLineNr)
                        {
                            sw.WriteLine(node.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a new shot for mLineNr was stored in AnlagenShot or a dummy shot was
        /// created.
        /// </summary>
        private bool ReadXMLPerLinq(MemoryStream ms)
        {
            bool newShot = false;
            AnlagenShot shot = null;

            using (XmlReader reader = XmlReader.Create(new StreamReader(ms)))
            {

                var doc = XDocument.Load(reader);
                var nodes = doc.Descendants("log").ToList();
                if (nodes != null && nodes.Count > 0)
                {
                    var shotNodes = nodes.Where(n => n.Attribute("contenttype").Value == "shot").ToList();
                    if (shotNodes != null && shotNodes.Count > 0)
                    {
                        bool SameShotWasRead = false;
                        // Walks from the newest entry back to the oldest; entries for other lanes
                        // give null and are skipped.
                        for (int i = shotNodes.Count - 1; i >= 0; i--)
                        {
                            shot = ReadShotNodeContent(shotNodes[i]);
                            if (shot != null)
                            {
                                if (mLastShots == null)
                                {
                                    mLastShots = new List<AnlagenShot>();
                                }

                                var readedShot = mLastShots.SingleOrDefault(n => n.Lane == shot.Lane);
                                if (readedShot == null)
                                {
                                    mLastShots.Add(shot);
                                    AnlagenShot = shot;
                                    newShot = true;
                                }
                                else
                                {
                                    if (shot.ReseiveTime > readedShot.ReseiveTime)
                                    {
                                        // The stored shot was scaled by AnlagenWorker, so the raw
                                        // values are scaled the same way before comparing. A newer
                                        // entry with the same position, match flag and number
                                        // counts as a repeat, and the search goes on to older
                                        // entries.
                                        if (shot.X / 100 != readedShot.X || shot.Y /100 * -1 != readedShot.Y || shot.Match != readedShot.Match || shot.Nr != readedShot.Nr)
                                        {
                                            mLastShots.Remove(readedShot);
                                            mLastShots.Add(shot);
                                            AnlagenShot = shot;
                                            newShot = true;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // An entry no newer than the stored shot, with the same
                                        // timestamp and position, shows the stored shot is still
                                        // the latest; older entries are still checked.
                                        if (shot.ReseiveTime == readedShot.ReseiveTime && shot.X / 100 == readedShot.X && shot.Y /100 * -1 == readedShot.Y)
                                        {
                                            SameShotWasRead = true;
                                        }
                                        continue;
                                    }                                  
                                }

                                // Reached only after a new shot was stored, so the search stops at
                                // the newest one.
                                SameShotWasRead = true;
                                break;
                            }
                        }

                        // After a full pass, shot holds the result for the oldest entry. If no
                        // entry matched the stored shot and the oldest entry belongs to another
                        // lane, a dummy shot is reported.
                        if (!SameShotWasRead)
                        {
                            if (shot == null)
                            {
                                SendDummyShot();
                                newShot = true;
                            }

                        }
                    }
                }
            }

            return newShot;
        }

        /// <summary>
        /// Logs unexpected errors in debug mode and rethrows them; AnlagenWorker catches them.
        /// </summary>
        public bool Read(string path, int laneNbr)
        {
            try
            {
                AnlagenShot = null;
                mServerDirectory = path;                
                // Adds a trailing backslash so the file search works in the right directory.
                if (!mServerDirectory.EndsWith("\\")) mServerDirectory += "\\";

                this.mLineNr = laneNbr;
                bool newShot = false;                                
                if (String.IsNullOrEmpty(mServerDirectory)) return false;

                if (!Directory.Exists(mServerDirectory)) return false;

                string fileName = "";

                    string[] files = Directory.GetFiles(mServerDirectory, "log.txt");
                    // Picks the most recently written log.txt among the matches; the starting
                    // value is earlier than any expected write time.
                    DateTime newestFileDate = new DateTime(1977, 1, 1);
                    DateTime fileTimeStamp;
                    foreach (string file in files)
                    {
                        fileTimeStamp = File.GetLastWriteTime(file);
                        if (fileTimeStamp > newestFileDate)
                        {
                            newestFileDate = File.GetLastWriteTime(file);
                            fileName = file;
                        }
                    }

                    // No log file was found: a dummy shot is reported and counts as new.
                    if (String.IsNullOrEmpty(fileName))
                    {                       
                        SendDummyShot();
                        return true;
                    }

                    if (!File.Exists(fileName)) return false;

                    const string xmlDocTop = "<?xml version=\"1.0\" encoding=\"utf-8\"?><logs>";
                    const string xmlDocBottom = "</logs>";
                    byte[] contentBytes = null;


                    // Makes up to 10 attempts, 100 ms apart. This File.Open overload allows no
                    // sharing, so it fails while another process has the file open.
                    for (int i = 0; i < 10; i++)
                    {
                        try
                        {
                            using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
                            {
                                contentBytes = new byte[stream.Length];
                                stream.Read(contentBytes, 0, contentBytes.Length);
                            }
                            break;
                        }
                        catch { }
                        Thread.Sleep(100);
                    }
                    
                    // All attempts failed or the file is empty, so a dummy shot is reported.
                    if (contentBytes == null || contentBytes.Length == 0)
                    {
                        SendDummyShot();
                        return true;
                    }

                    // The log holds log elements with no root, so a declaration and a logs root
                    // are added around them. Both constants are ASCII, so their byte counts equal
                    // their lengths.
                    var xmlDoc = new MemoryStream(xmlDocTop.Length + xmlDocBottom.Length + contentBytes.Length);
                    xmlDoc.Write(Encoding.ASCII.GetBytes(xmlDocTop), 0, xmlDocTop.Length);
                    xmlDoc.Write(contentBytes, 0, contentBytes.Length);
                    xmlDoc.Write(Encoding.ASCII.GetBytes(xmlDocBottom), 0, xmlDocBottom.Length);
                    xmlDoc.Seek(0, SeekOrigin.Begin);

                    newShot = ReadXMLPerLinq(xmlDoc);

                    xmlDoc.Close();

                return newShot;
            }
            catch (Exception e)
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                {
                    ProviderFactory.Instance.LoggerProvider.Log("DISAG-Read => " + e.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Resets the lane history to only this dummy, dropping the entries of other lanes. The
        /// dummy is dated five days back, so the next real shot for the lane has a newer timestamp.
        /// </summary>
        private void SendDummyShot()
        {
            mLastShots = new List<AnlagenShot>();

            var anlagenShot = new AnlagenShot();
            anlagenShot.Nr = 1;
            anlagenShot.Result = 10.9;
            anlagenShot.X = 00;
            anlagenShot.Y = 00;
            anlagenShot.Lane = this.mLineNr.ToString(CultureInfo.InvariantCulture);
            anlagenShot.Match = false;
            anlagenShot.Time = DateTime.Now.AddDays(-5);
            anlagenShot.ReseiveTime = DateTime.Now.AddDays(-5);
            // IsDummy lets consumers tell this shot from a real one; its number, result and
            // position are fixed values.
            anlagenShot.IsDummy = true;

            mLastShots.Add(anlagenShot);

            this.AnlagenShot = anlagenShot;
        }

    }
}
