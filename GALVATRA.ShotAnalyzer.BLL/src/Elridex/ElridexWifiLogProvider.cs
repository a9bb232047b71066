using GALVATRA.ShotAnalyzer.BE;
using System;
using System.IO;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// Debug log of the Elridex WiFi packets: one CSV file per shot (the CsvLine of every real-time,
    /// no-data and event packet under ElridexWifiRealTimeData.CsvHeader) and one file of the
    /// commands, in ShotAnalyzer\ElridexWifi under the user's documents.
    /// </summary>
    public class ElridexWifiLogProvider
    {
        private readonly string folder;
        private readonly object lockObj = new object();
        private string file;
        private string commandFile;

        public ElridexWifiLogProvider()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ShotAnalyzer", "ElridexWifi"))
        {
        }

        public ElridexWifiLogProvider(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Starts the packet file of shot shotNr, e.g. ElridexWifi_20240131_101500_3.csv; later Log
        /// calls write there.
        /// </summary>
        public void CreateNewFile(int shotNr)
        {
            lock (lockObj)
            {
                file = Create("ElridexWifi_{0:yyyyMMdd_HHmmss}_{1}.csv", shotNr, ElridexWifiRealTimeData.CsvHeader);
            }
        }

        public void CreateNewCommandFile()
        {
            lock (lockObj)
            {
                commandFile = Create("ElridexWifiCommands_{0:yyyyMMdd_HHmmss}.csv", 0, "Timestamp;Direction;CommandId;Data\r\n");
            }
        }

        /// <summary>
        /// Lines logged before the first CreateNewFile are dropped.
        /// </summary>
        public void Log(string csvLine)
        {
            Append(ref file, csvLine);
        }

        public void LogCommand(string csvLine)
        {
            Append(ref commandFile, csvLine);
        }

        private string Create(string format, int shotNr, string header)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, string.Format(format, DateTime.Now, shotNr));
            File.WriteAllText(path, header);
            return path;
        }

        private void Append(ref string path, string csvLine)
        {
            lock (lockObj)
            {
                if (path != null)
                {
                    File.AppendAllText(path, csvLine);
                }
            }
        }
    }
}
