/*
 * Checks for and applies a newer build of the running program over HTTP. CheckUpdate starts
 * HasUpdate on a new thread. HasUpdate downloads update.txt, compares its four-part version with
 * the entry assembly's file version and reports through HasNewVersion. Update starts an
 * asynchronous download of ShotAnalyzerUpdate.exe. ProgressChanged records each percentage, and a
 * five-second timer in CheckProgress raises ProgressError when that percentage stops moving.
 * Completed then either reports the download error or runs the downloaded program and kills the
 * current process. These callbacks share mTimer, mLastProgress, mActualProgress and mTempFile.
 */
using System;
using System.Linq;
using GALVATRA.ShotAnalyzer.BE.Events;
using System.Threading;
using System.Reflection;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class UpdateProvider : BaseProvider, IDisposable
    {
        public UpdateProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
            : base(loggerProvider, configurationProvider)
        {
        }

        public UpdateProgress Progress;
        public UpdateProgressError ProgressError;
        public HasNewVersion HasNewVersion;

        // Where update.txt and ShotAnalyzerUpdate.exe are downloaded from: the app setting
        // "UpdateAddress" (a run on this machine points it at the stand-in stubs/UpdateServer).
        private static readonly string updateAddress = ConfigurationManager.AppSettings["UpdateAddress"] ?? "http://updates.example/download/";

        #region Fields

        /// <summary>
        /// Timer, dieser regelmäßig prüft, ob der Downloader hängt.
        /// </summary>
        private Timer mTimer;

        #endregion

        #region PublicMethods
     
        /// <summary>
        /// Prüft ob es ein neues Update gibt
        /// </summary>
        public void CheckUpdate()
        {
            // HasUpdate runs on its own thread so the web request does not block the caller, which
            // means HasNewVersion is raised on that thread and a UI handler must marshal back
            // itself.
            Thread _checkThread = new Thread(HasUpdate);
            _checkThread.Start();
        }

        /// <summary>
        /// Prüft im Hintergrund ob es einen Update gibt.
        /// </summary>
        private void HasUpdate()
        {
            Boolean newVersionFound = false;
            // Failures such as no network or an unreadable download are swallowed here and end as
            // a false result at the bottom of the method.
            try
            {
                // 1. Hole die aktuelle Version (des Programms, nicht dieser Bibliothek)
                Object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true);
                // Reads the version of the executable that started the process; when it carries no
                // file version attribute no comparison is made and false is reported below.
                AssemblyFileVersionAttribute fileVersion = attributes.FirstOrDefault() as AssemblyFileVersionAttribute;
                if (fileVersion != null)
                {
                    String actualVersion = fileVersion.Version;

                    // 2. Suche nach einer neueren Version.
                    WebClient client = new WebClient();
                    // GetTempFileName creates an empty file that DownloadFile overwrites; the file
                    // is removed after the comparison.
                    string tempFile = Path.GetTempFileName();
                    client.DownloadFile(updateAddress + "update.txt", tempFile);
                    var checkVersion = File.ReadAllText(tempFile);
                    if (!String.IsNullOrEmpty(checkVersion))
                    {

                        // 3. Wenn es eine neuere Version gibt, 
                        var actVersion = actualVersion.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                        var checkVersions = checkVersion.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);

                        if (checkVersions.Length == 4)
                        {
                            for (int i = 0; i < 4; ++i)
                            {
                                int checkV = 0;
                                int actV=0;
                                // A part that fails to parse on either side is skipped and the
                                // next one compared; Int32.TryParse accepts surrounding
                                // whitespace, so a trailing newline in update.txt still parses.
                                if (Int32.TryParse(checkVersions[i], out checkV))
                                {
                                    if (Int32.TryParse(actVersion[i], out actV))
                                    {
                                        if (actV > checkV)
                                            break;
                                        if (actV < checkV)
                                        {
                                            if (this.HasNewVersion != null)
                                                this.HasNewVersion(this, true);
                                            newVersionFound = true;
                                            break;
                                        }
                                    }
                                }

                                
                            }
                        }
                    }

                    // Lösche die temporäre Datei
                    if (File.Exists(tempFile))
                    {
                        try
                        {
                            File.Delete(tempFile);
                        }
                        catch { }
                    }
                }
            }
            catch { }

            // wenn bis hier hin noch nichts war, dann gibt es keinen Updatebedarf
            if (!newVersionFound && this.HasNewVersion != null)
                this.HasNewVersion(this, false);
        }

        /// <summary>
        /// Startet den Downloader
        /// </summary>
        public void Update()
        {
            try
            {
                // Errors while starting the download are swallowed; failures during the transfer
                // arrive through ProgressError instead.
                this.StartDownload();
            }
            catch
            {}
        }
        #endregion

        #region PrivateMethods

        /// <summary>
        /// Startet den Downloader
        /// </summary>
        private void StartDownload()
        {
            // Stall watchdog: it first ticks after five seconds and then every five seconds on a
            // thread-pool thread, so ProgressError can be raised off the UI thread. It is created
            // before the download starts so that Completed finds it set.
            this.mTimer = new Timer(this.CheckProgress, null, 5000, 5000);

            WebClient client = new WebClient();
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
            var tempFolder = Path.GetTempFileName();
            // Keeps the unique temp name but gives it an .exe extension, so Process.Start in
            // Completed runs the download as a program.
            tempFolder = Path.Combine(Path.GetDirectoryName(tempFolder), Path.GetFileNameWithoutExtension(tempFolder) + ".exe");
            this.mTempFile = tempFolder;
            // Returns at once; ProgressChanged and Completed are raised as the transfer proceeds.
            client.DownloadFileAsync(new Uri(updateAddress + "ShotAnalyzerUpdate.exe"), tempFolder);
            
        }

        /// <summary>
        /// Prüft ob der Prozess hängt.
        /// </summary>
        /// <param name="param"></param>
        private void CheckProgress(Object param)
        {
            // mLastProgress starts at -1, so the first tick never counts as a stall even at 0
            // percent. Progress is judged in whole percent: 37 at one tick and still 37 five
            // seconds later disposes the timer and raises ProgressError, while the download itself
            // keeps running.
            if (this.mLastProgress == this.mActualProgress)
            {
                this.mTimer.Dispose();
                if (this.ProgressError != null)
                    this.ProgressError(this, new Exception("Verbindung wurde unterbrochen."));
            }
            else
                this.mLastProgress = this.mActualProgress;
            
        }

        /// <summary>
        /// Status des Downloads
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressChanged(Object sender, DownloadProgressChangedEventArgs e)
        {
            // Latest percentage, compared by the watchdog on its next tick.
            this.mActualProgress = e.ProgressPercentage;
            if (this.Progress != null)
                this.Progress(this, e.ProgressPercentage);
        }

        /// <summary>
        /// Download ist fertig
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Completed(Object sender, AsyncCompletedEventArgs e)
        {
            // Stops the watchdog first so it cannot report a stall after the transfer has ended.
            this.mTimer.Dispose();

            if (File.Exists(this.mTempFile))
            {
                // On error the partial file is deleted and the error passed on; a failed delete is
                // ignored so the report still happens.
                if (e.Error != null)
                {
                    try
                    {
                        File.Delete(this.mTempFile);
                    }
                    catch { }

                    if (this.ProgressError != null)
                        this.ProgressError(this, e.Error);
                    return;
                }

                // Runs the downloaded program and ends this process immediately, so nothing after
                // this line runs and Dispose is never reached.
                Process.Start(this.mTempFile);
                Process.GetCurrentProcess().Kill();

            }

        }
        #endregion

        #region IDisposable Member

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // The timer is null when no download was started; resetting it to null makes a
                // second Dispose skip it.
                if (this.mTimer != null)
                {
                    this.mTimer.Dispose();
                    this.mTimer = null;
                }
            }
        }          
        #endregion

        /// <summary>
        /// Letzte Prozent
        /// </summary>
        private int mLastProgress = -1;
        /// <summary>
        /// Latest percentage from ProgressChanged, which CheckProgress compares against
        /// mLastProgress.
        /// </summary>
        private int mActualProgress;
        /// <summary>
        /// Path of the downloaded executable, set in StartDownload and used by Completed.
        /// </summary>
        private string mTempFile;
    }
}
