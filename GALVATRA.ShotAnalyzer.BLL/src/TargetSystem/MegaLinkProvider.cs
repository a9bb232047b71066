/*
 * Reads shots from the binary Shot.MLD file of a MegaLink directory and reports, lane by lane, the
 * shots not seen before. GetNewShots picks the Comp* subfolder whose Shot.MLD was written most
 * recently. GetShots then loads the whole file through GetBuffer, decodes its 81-byte records and
 * scores each shot with CalcProvider against TargetProvider's current target type and calibre. The
 * latest shot of each lane is compared with the one remembered in mLastShots, which persists
 * between calls until ClearLastShots empties it. GetShotsEx and ReadFile hold a second decoder
 * that splits the file into fixed 48854-byte blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.Core.Extensions;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    /// <summary>
    /// This class is responsible for communication with the MegaLink.
    /// </summary>
    public class MegaLinkProvider : BaseProvider
    {
        #region member variables

        /// <summary>
        /// Last reported shot per lane, with at most one entry per lane; GetNewShots compares
        /// against it and replaces a lane's entry whenever it reports a different shot for that
        /// lane.
        /// </summary>
        private List<MegaLinkShot> mLastShots = new List<MegaLinkShot>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MegaLinkProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, CalcProvider calcProvider, TargetProvider targetProvider) : base(loggerProvider, configurationProvider)
        {
            // Kept for the decoders, which score each decoded shot through CalcProvider using
            // TargetProvider's current target type and calibre.
            CalcProvider = calcProvider;
            TargetProvider = targetProvider;
        }

        #endregion

        #region Private Properties
        
        private CalcProvider CalcProvider { get; set; }

        private TargetProvider TargetProvider { get; set; }

        #endregion

        /// <summary>
        /// Checks if there are new shots.
        /// </summary>
        /// <returns>A list of new shots</returns>
        public List<MegaLinkShot> GetNewShots(List<LaneConfig> laneNumbers = null)
        {
            var newShots = new List<MegaLinkShot>();
            string actualDirectory = FindCurrentFolder();
            
            // An empty path means either the configured MegaLink directory is missing or no Comp*
            // subfolder holds a Shot.MLD file; the caller then gets an empty list.
            if (string.IsNullOrEmpty(actualDirectory))
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    LoggerProvider.Log("MegaLink-GetNewShots => Couldn't find the current folder!");
                }

                return newShots;
            }

            if (ConfigurationProvider.ActualConfig.Debug)
            {
                LoggerProvider.Log("Current folder is: " + actualDirectory);
            }

            var actualShots = GetShots(actualDirectory, laneNumbers);

            if (!actualShots.Any())
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    LoggerProvider.Log("MegaLink-GetNewShots => Couldn't find any shots!");
                }

                return newShots;
            }

            // Lanes are visited in ascending number, so the result is ordered by lane. At most one
            // shot per lane is returned per call, even if several shots arrived since the previous
            // call; only the one with the latest Timestamp counts.
            foreach (var lane in actualShots.Select(n => n.Lane).Distinct().OrderBy(n => n))
            {
                var lastShotOfLane = actualShots.Where(n => n.Lane == lane).OrderByDescending(n => n.Timestamp).FirstOrDefault();
                // A shot is new when it equals none of the remembered shots, as decided by
                // MegaLinkShot.Equals. Example: if lane 3's latest shot is the one already
                // returned last call, lane 3 adds nothing.
                if (mLastShots.All(n => !n.Equals(lastShotOfLane)))
                {
                    newShots.Add(lastShotOfLane);

                    if (ConfigurationProvider.ActualConfig.Debug)
                    {
                        LoggerProvider.Log("Add shot: " + lastShotOfLane.ToString());
                    }

                    // Removing the lane's previous entry before adding keeps one shot per lane;
                    // when the lane had no entry, FirstOrDefault returns the default value and
                    // nothing matching is removed.
                    mLastShots.Remove(mLastShots.FirstOrDefault(n => n.Lane == lane));
                    mLastShots.Add(lastShotOfLane);
                }
            }

            return newShots;
        }

        /// <summary>
        /// Deletes all saved shots.
        /// </summary>
        public void ClearLastShots()
        {
            // After clearing, the next GetNewShots call treats the latest shot of every lane as
            // new again.
            mLastShots.Clear();
        }

        #region Private Methodes

        /// <summary>
        /// Searches only the immediate Comp* subfolders of the configured directory and picks the
        /// one whose Shot.MLD has the latest last-write time; because the comparison is strict, a
        /// tie keeps the folder enumerated first.
        /// </summary>
        private string FindCurrentFolder()
        {
            if (!Directory.Exists(ConfigurationProvider.ActualConfig.MegaLinkDirectory))
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    LoggerProvider.Log("MegaLink-FindCurrentFolder => The configured 'MegaLink' folder doesn't exists. Folder: '{0}'".Invariant(ConfigurationProvider.ActualConfig.MegaLinkDirectory));
                }
                return string.Empty;
            }

            string[] directories = Directory.GetDirectories(ConfigurationProvider.ActualConfig.MegaLinkDirectory, "Comp*");

            DateTime lastTime = DateTime.MinValue;
            string finalDirectory = string.Empty;
            foreach (var directory in directories)
            {
                string fileName = Directory.GetFiles(directory, "Shot.MLD").FirstOrDefault();

                // Subfolders without a Shot.MLD file are ignored.
                if (fileName != null && !string.IsNullOrEmpty(fileName))
                {
                    DateTime actualTime = File.GetLastWriteTime(fileName);
                    if (actualTime > lastTime)
                    {
                        lastTime = actualTime;
                        finalDirectory = directory;
                    }
                }
            }

            if (ConfigurationProvider.ActualConfig.Debug && string.IsNullOrEmpty(finalDirectory))
            {
                LoggerProvider.Log("MegaLink-FindCurrentFolder => Couldn't find a 'Shot.MLD' file.");
            }

            return !string.IsNullOrEmpty(finalDirectory) ? finalDirectory : string.Empty;
        }

        /// <summary>
        /// Decodes the file held in memory: an 8-byte header whose bytes 4 and 5 give the block
        /// size, followed by blocks of that size, each starting with a 4-byte count and then
        /// 81-byte records.
        /// </summary>
        private List<MegaLinkShot> GetShots(string actualDirectory, List<LaneConfig> laneNumbers = null)
        {
            var returnList = new List<MegaLinkShot>();
            var buffer = GetBuffer(actualDirectory);
            if (buffer == null)
            {
                return returnList;
            }

            int readPosition = 0;
            string log = string.Empty;
            byte[] block81 = new byte[81];
            byte[] block4 = new byte[4];
            byte[] block2 = new byte[2];

            try
            {
                // The first 4 header bytes are skipped; the next two give the size of every block,
                // read in machine byte order like every BitConverter call here. The last two are
                // skipped, leaving readPosition at 8.
                System.Array.Copy(buffer, readPosition, block4, 0, block4.Length);
                readPosition += block4.Length;

                System.Array.Copy(buffer, readPosition, block2, 0, block2.Length);
                ushort size = BitConverter.ToUInt16(block2, 0);
                readPosition += block2.Length;

                System.Array.Copy(buffer, readPosition, block2, 0, block2.Length);
                readPosition += block2.Length;

                int count = 1;
                // Each pass consumes one block; if the final block is shorter than size,
                // Array.Copy throws and the catch below ends parsing with the shots collected so
                // far.
                while (readPosition < buffer.Length)
                {
                    byte[] bufferPartial = new byte[size];
                    System.Array.Copy(buffer, readPosition, bufferPartial, 0, bufferPartial.Length);
                    readPosition += size;

                    int positionPartial = 0;
                    System.Array.Copy(bufferPartial, positionPartial, block4, 0, block4.Length);
                    int shotCount = BitConverter.ToInt32(block4, 0);
                    positionPartial += 4;

                    count++;
                    // Only half the stored count is walked as 81-byte records starting right after
                    // the count. Example: a count of 6 reads records at block offsets 4, 85 and
                    // 166.
                    for (int i = 0; i < shotCount / 2; i++)
                    {
                        System.Array.Copy(bufferPartial, positionPartial + (i * 81), block81, 0, block81.Length);

                        // Records whose first byte is not 0x80 are skipped, and the loop goes on
                        // to the next record.
                        if (block81[0] != 0x80)
                        {
                            continue;
                        }

                        // Record layout from here: X at bytes 3-6, Y at 7-10, radius at 11-14,
                        // four skipped bytes, temperature at 19-22, number at 23-26, timestamp at
                        // 27-34, match time at 35-38, match flag at 39 and lane at 45.
                        int position = 3;
                        System.Array.Copy(block81, position, block4, 0, 4);
                        float x = BitConverter.ToSingle(block4, 0);
                        position += 4;

                        System.Array.Copy(block81, position, block4, 0, 4);
                        float y = BitConverter.ToSingle(block4, 0);
                        position += 4;

                        System.Array.Copy(block81, position, block4, 0, 4);
                        float radius = BitConverter.ToSingle(block4, 0);
                        position += 4;

                        position += 4;// bullet diameter

                        System.Array.Copy(block81, position, block4, 0, 4);
                        int temperature = BitConverter.ToInt32(block4, 0);
                        position += 4;

                        System.Array.Copy(block81, position, block4, 0, 4);
                        int number = BitConverter.ToInt32(block4, 0);
                        position += 4;

                        // A zero first timestamp byte drops the record. Otherwise the year is the
                        // first byte times 100 plus the second, followed by month, day, hour,
                        // minute and second, and the last byte is hundredths, so 45 becomes 450
                        // ms; out-of-range values make the constructor throw, ending the whole
                        // parse in the catch.
                        if (block81[position] != 0)
                        {
                            DateTime timestamp = new DateTime((block81[position] * 100) + block81[position + 1],
                                block81[position + 2],
                                block81[position + 3],
                                block81[position + 4],
                                block81[position + 5],
                                block81[position + 6],
                                block81[position + 7] * 10);
                            position += 8;

                            System.Array.Copy(block81, position, block4, 0, 4);
                            uint matchTime = BitConverter.ToUInt32(block4, 0);
                            // One tick is 100 ns, so each stored unit is 100000 ticks, or 10 ms; a
                            // stored 6000 becomes 60 seconds added to DateTime.MinValue.
                            DateTime matchTimeDate = new DateTime().AddTicks(matchTime * 100000);
                            position += 4;

                            // An even, nonzero flag byte marks a match shot: 2 gives true, while 1
                            // and 0 give false.
                            var isMatch = block81[position] % 2 == 0 && block81[position] != 0;
                            position += 6; // + 6 bytes unknown

                            var laneNbr = block81[position];

                            // A lane outside the requested list stops reading the rest of this
                            // block, not only this record; the next block is still read.
                            if (laneNumbers != null && laneNumbers.All(n => n.LaneNbr != laneNbr))
                            {
                                break;
                            }

                            // Y is stored with its sign flipped, while the score uses the raw X
                            // and Y. Temperature is divided with integer truncation, so 2375
                            // becomes 23.
                            var result = new MegaLinkShot
                            {
                                Lane = laneNbr,
                                Number = number,
                                X = x,
                                Y = y * -1,
                                Radius = radius,
                                Timestamp = timestamp,
                                MatchTime = matchTimeDate,
                                Temperature = (short)(temperature / 100),
                                IsMatch = isMatch,
                                Result = CalcProvider.getSchusswert(new System.Drawing.PointF(x, y), TargetProvider.ActualTargetType, TargetProvider.ActualKaliber),
                            };

                            returnList.Add(result);
                            log += ByteArrayToHexString(block81) + "\t" + result.ToString() + "\r\n";
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            // Returns whatever was collected, which is a partial list when an exception cut
            // parsing short.
            return returnList;
        }

        /// <summary>
        /// Reads the entire Shot.MLD into memory; FileShare.ReadWrite allows opening it while
        /// another process still has it open for writing.
        /// </summary>
        private byte[] GetBuffer(string actualDirectory)
        {
            using (FileStream fileStream = new FileStream(Path.Combine(actualDirectory, "Shot.MLD"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                {
                    return binaryReader.ReadBytes((int)fileStream.Length);
                }
            }
        }

        /// <summary>
        /// Decodes fixed-size blocks from ReadFile. Records start at the beginning of each block
        /// with no count prefix, and their fields lie 12 bytes further in than in GetShots: marker
        /// at 12, X at 15, lane at 57.
        /// </summary>
        private List<MegaLinkShot> GetShotsEx(string actualDirectory, List<LaneConfig> laneNumbers = null)
        {
            var returnList = new List<MegaLinkShot>();

            var finalFileName = Path.Combine(actualDirectory, "Shot.MLD");
            // ReadFile returns an empty dictionary when the file does not exist, which leads to
            // the early return below.
            var blocks = ReadFile(finalFileName, 48854);
            if (!blocks.Any())
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    LoggerProvider.Log("MegaLink-GetShots => No lane blocks in the 'Shot.MLD' file!");
                }

                return returnList;
            }

            try
            {
                // Maps each requested lane to whether it has appeared; once every requested lane
                // has been seen, later blocks are not read. Without a lane list the map stays
                // empty and all blocks are read.
                var laneDependantShotList = new Dictionary<int, bool>();
                if (laneNumbers != null)
                {
                    foreach (LaneConfig item in laneNumbers)
                    {
                        laneDependantShotList.Add(item.LaneNbr, false);
                    }
                }

                foreach (var block in blocks)
                {
                    byte[] dst = new byte[81];
                    byte[] blockBuffer4 = new byte[4];

                    if (laneDependantShotList.Count > 0)
                    {
                        if (laneDependantShotList.All(n => n.Value))
                        {
                            break;
                        }
                    }

                    // Walks up to 601 records, 0 through 600, which fit in a 48854-byte block as
                    // 601 × 81 = 48681 bytes.
                    for (int shotCount = 0; shotCount <= 600; shotCount++)
                    {
                        int blockPosition = shotCount * 81;
                        System.Array.Copy(block.Value, blockPosition, dst, 0, dst.Length);

                        // Here a missing 0x80 marker ends the block rather than skipping the
                        // record.
                        if (dst[12] != 0x80)
                        {
                            break;
                        }

                        var laneNbr = dst[57];

                        // A lane outside the requested list is logged and ends this block; later
                        // blocks are still read.
                        if (laneNumbers != null && laneNumbers.All(n => n.LaneNbr != laneNbr))
                        {
                            if (ConfigurationProvider.ActualConfig.Debug)
                            {
                                LoggerProvider.Log("MegaLink-GetShots => Lane is not configured! Lane: " + laneNbr);
                            }

                            break;
                        }

                        if (laneDependantShotList.ContainsKey(laneNbr))
                        {
                            laneDependantShotList[laneNbr] = true;
                        }

                        int position = 15; //byte0 significance, byte 1 direction, byte 2 shot application
                        System.Array.Copy(dst, position, blockBuffer4, 0, 4);
                        float x = BitConverter.ToSingle(blockBuffer4, 0);

                        position += 4;
                        System.Array.Copy(dst, position, blockBuffer4, 0, 4);
                        float y = BitConverter.ToSingle(blockBuffer4, 0);

                        position += 4;
                        System.Array.Copy(dst, position, blockBuffer4, 0, 4);
                        float radius = BitConverter.ToSingle(blockBuffer4, 0);

                        position += 4; // bullet diameter

                        position += 4;
                        System.Array.Copy(dst, position, blockBuffer4, 0, 4);
                        int temperature = BitConverter.ToInt32(blockBuffer4, 0);

                        position += 4;
                        System.Array.Copy(dst, position, blockBuffer4, 0, 4);
                        int number = BitConverter.ToInt32(blockBuffer4, 0);

                        position += 4;
                        // The timestamp is decoded without GetShots' zero check, so a record whose
                        // year bytes are zero makes the constructor throw, and the catch below
                        // ends the whole read.
                        DateTime timestamp = new DateTime((dst[position] * 100) + dst[position + 1],
                                                          dst[position + 2],
                                                          dst[position + 3],
                                                          dst[position + 4],
                                                          dst[position + 5],
                                                          dst[position + 6],
                                                          dst[position + 7] * 10);
                        position += 8;

                        System.Array.Copy(dst, position, blockBuffer4, 0, 4);
                        uint matchTimeTicks = BitConverter.ToUInt32(blockBuffer4, 0);
                        DateTime matchTime = new DateTime().AddTicks(matchTimeTicks * 100000);

                        position += 4;

                        var match = dst[position] % 2 == 0 && dst[position] != 0;

                        // The record's raw bytes are kept on the shot as hex text.
                        string hexText = ByteArrayToHexString(dst);

                        var currentShot = new MegaLinkShot
                        {
                            Lane = laneNbr,
                            Number = number,
                            X = x,
                            Y = y * -1,
                            Radius = radius,
                            Timestamp = timestamp,
                            MatchTime = matchTime,
                            Temperature = (short)(temperature / 100),
                            IsMatch = match,
                            Result = CalcProvider.getSchusswert(new System.Drawing.PointF(x, y), TargetProvider.ActualTargetType, TargetProvider.ActualKaliber),
                            HexText = hexText
                        };

                        if (ConfigurationProvider.ActualConfig.Debug)
                        {
                            LoggerProvider.Log("Shot: " + currentShot.ToString());
                        }

                        returnList.Add(currentShot);
                    }
                }

                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    LoggerProvider.Log("Count of shots: " + returnList.Count);
                }
            }
            catch (Exception ex)
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    LoggerProvider.Log("MegaLink-GetShots => " + ex.ToString());
                }
            }

            return returnList;
        }

        /// <summary>
        /// Splits the file into consecutive blocks of nBites bytes keyed 0, 1, 2 and so on. The
        /// block count is the file length divided by nBites, rounded to nearest with halves going
        /// to even. With 48854: 80000 bytes gives 2 blocks, the second only 31146 bytes; 70000
        /// gives 1 and leaves the tail unread; under half a block gives none.
        /// </summary>
        private Dictionary<int, byte[]> ReadFile(string fileName, int nBites)
        {
            Dictionary<int, byte[]> fileBlockList = new Dictionary<int, byte[]>();

            if (!File.Exists(fileName))
            {
                return fileBlockList;
            }

            try
            {
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (BinaryReader binaryReader = new BinaryReader(fileStream))
                    {
                        int numFixedLength = (int)(Math.Round((double)binaryReader.BaseStream.Length / (double)nBites) - 1);
                        for (int j = 0; j <= numFixedLength; j++)
                        {
                            byte[] lane = binaryReader.ReadBytes(nBites);
                            fileBlockList.Add(j, lane);
                        }
                    }
                }

                return fileBlockList;
            }
            catch (Exception ex)
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                {
                    LoggerProvider.Log("MegaLink-ReadFile => " + ex.ToString());
                }
                // A read error returns null, whereas a missing file returns an empty dictionary.
                return null;
            }
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, high nibble first, so 0x0A becomes 0A and 0x80
        /// becomes 80; the result is twice the array length.
        /// </summary>
        private static string ByteArrayToHexString(byte[] Bytes)
        {
            var result = new System.Text.StringBuilder(Bytes.Length * 2);
            string HexAlphabet = "0123456789ABCDEF";

            foreach (byte B in Bytes)
            {
                result.Append(HexAlphabet[B >> 4]);
                result.Append(HexAlphabet[B & 0xF]);
            }

            return result.ToString();
        }

        #endregion
    }
}
