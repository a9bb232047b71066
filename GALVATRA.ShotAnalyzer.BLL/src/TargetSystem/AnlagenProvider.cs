/*
 * Sets up one or more scoring systems on a shared AnlagenWorker from a Configuration. It passes
 * the worker's shot and connection events on to its own public delegates and drops repeated shots.
 * Start first calls Stop to detach earlier handlers, then checks system-specific folders,
 * configures the worker, subscribes its handlers and, unless Meyton is selected, runs the worker's
 * DoWork on a new thread. Incoming shots pass through IsNewShot or IsMeytonNewShot, which compare
 * each shot with the last one kept per lane in mLastShots. Start sets IsConnected for some
 * systems; for the others it is switched by worker connection events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    public class AnlagenProvider : BaseProvider, IDisposable
    {
        /// <summary>
        /// These delegates are raised by the private handlers below with this provider as sender,
        /// except ShotReceive, which passes the worker on as sender.
        /// </summary>
        public ShotHandler ShotReceive;
        public MeytonEvent MeytonReceiveShot;
        public BravorioEvent BravorioReceiveShot;
        public ConnectedToBravorioData BravorioIsConnected;
        public ConnectedToBravorioData BravorioReConnect;
        public ConnectedToBravorioClub BravorioClubIsConnected;

        public ConnectedToIrosa IrosaIsConnected;
        public ConnectedToIrosa IrosaIsDisconnected;

        private AnlagenWorker AnlagenWorker { get; set; }
        public bool IsConnected 
        {
            get;
            set;
        }
        public bool IgnoreIsNewMeytonShot { get; set; }
        public bool IsMeytonCheck { get; set; }

        //the thread object for anlagenworker
        private Thread mThreadAnlagenWorker;
        /// <summary>
        /// Holds at most one cloned shot per lane, because both filter methods remove the old entry
        /// before adding, or add only when the lane has none. It is recreated on each Start, so
        /// shot history does not carry over a restart.
        /// </summary>
        private List<AnlagenShot> mLastShots;

        public AnlagenProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, AnlagenWorker anlagenWorker)
            : base(loggerProvider, configurationProvider)
        {
            AnlagenWorker = anlagenWorker;
        }

        /// <summary>
        /// Returns false and shows a message box when a selected system cannot be used; returns
        /// true once the worker is running or, for Meyton, configured.
        /// </summary>
        public bool Start(Configuration cfg)
        {
            AnlagenWorker.AnlagenProvider = this;
            mLastShots = new List<AnlagenShot>();
            IsConnected = false;
            Stop();
            // A Meyton setup that uses an electronic machine cannot start without a network device
            // name.
            if (!cfg.WithoutElectronicMachine && cfg.IsMeytonDefault && cfg.NetworkDeviceName == null) return false;
            if (cfg.IsMeytonDefault)
            {
                // With IsMeytonCheck only the single MeytonIP is used, otherwise the whole
                // MeytonIps list; both come from the active configuration, not from cfg.
                if (IsMeytonCheck)
                    AnlagenWorker.SetMeyton(new List<string> { ConfigurationProvider.ActualConfig.MeytonIP }, cfg.NetworkDeviceName);      
                else
                    AnlagenWorker.SetMeyton(ConfigurationProvider.ActualConfig.MeytonIps, cfg.NetworkDeviceName);  
            }

            if (cfg.IsESADefault)
            {
                // The entry whose LaneNbr equals ESALine supplies the folder the ESA system reads
                // from.
                var lanes = cfg.ESALaneNbrs.FirstOrDefault(n => n.LaneNbr == cfg.ESALine);
                if (lanes != null && Directory.Exists(lanes.LaneDetail))
                {
                    try
                    {
                        // The file list is discarded; the call only probes read access, so a
                        // permissions problem is reported before the worker is configured.
                        Directory.GetFiles(lanes.LaneDetail);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        MessageBox.Show(
                            "Auf das Verzeichnis \"" + lanes.LaneDetail + "\" kann nicht zugegriffen werden.\n" +
                            "Bitte überprüfen Sie, ob Sie die benötigten Rechte besitzen (Leserecht).\n\n" +
                            "Error:" + ex.Message, "!! Achtung !!");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(
                            "Auf das Verzeichnis \"" + lanes.LaneDetail + "\" kann nicht zugegriffen werden.\n\n" +
                            "Error: " + ex.Message, "!! Achtung !!");
                        return false;
                    }
                    AnlagenWorker.SetESA();
                }
                else
                {
                    MessageBox.Show("Das angegebene Verzeichnis existiert nicht.\n\n" +
                                    "Bitte ändern Sie das Verzeichnis unter \"Konfiguration\" -> \"Anlage einrichten\".",
                                    "!! Achtung !!");
                    return false;
                }
            }
            if(cfg.IsInBandDefault)
            {

                string localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Without InBandDirectory, searches only the direct subfolders of the 32-bit Program
                // Files folder.
                string inbandScoringPath = !string.IsNullOrEmpty(cfg.InBandDirectory) ? cfg.InBandDirectory : Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)).FirstOrDefault(n => n.EndsWith("Inband Scoring"));
                // if inband scoring is not installed
                if (inbandScoringPath == null)
                {
                    MessageBox.Show(
                        "Couldn't find the 'Inband Scoring' folder!",
                        "!! Attention  !!");
                    return false;
                }

                // Without InBandDirectory the path is built from the install path, lower-cased,
                // with "c:" removed, under LocalAppData\VirtualStore, e.g. "C:\Program Files
                // (x86)\Inband Scoring" becomes ...\VirtualStore\program files (x86)\inband
                // scoring.
                var vsFolderPath = !string.IsNullOrEmpty(cfg.InBandDirectory) ? cfg.InBandDirectory : Path.Combine(localAppDataFolder, "VirtualStore" + inbandScoringPath.ToLowerInvariant().Replace("c:", string.Empty));

                // if VirtualStore folder doesn't exist
                if (!Directory.Exists(vsFolderPath))
                {
                    MessageBox.Show(
                        "Couldn't find the folder '" + vsFolderPath + "'!",
                        "!! Attention  !!");
                    return false;
                }
                AnlagenWorker.SetInBand();
            }
            if (cfg.IsMegaLinkDefault)
            {
                AnlagenWorker.SetMegaLink();
            }
            if (cfg.IsDisagDefault)
            {
                AnlagenWorker.SetDisag(cfg.DisagDirectory, cfg.DisagLine);
            }
            if (cfg.IsBravorioDefault)
            {
                // A Bravorio failure ends Start before any handlers are subscribed and before
                // Working is set, even if earlier systems were already configured.
                if (!AnlagenWorker.SetBravorio())
                {
                    return false;
                }
            }
            if (cfg.IsBravorioClubDefault)
            {
                AnlagenWorker.SetBravorioClub();
            }
            if (cfg.IsIrosaDefault)
            {
                AnlagenWorker.SetIrosa();
            }
            if (cfg.IsInBandDefault)
            {
                AnlagenWorker.SetInBand();
            }
            if (cfg.IsSetaDefault)
            {
                AnlagenWorker.SetSeta();
            }
            // Stop at the top of Start removes these same handlers, so restarting does not attach
            // them twice.
            AnlagenWorker.ShotReceiveEvent += OnShotReceive;
            AnlagenWorker.MeytonReseiveShot += OnMeytonReseiveShot;
            AnlagenWorker.BravorioIsConnected += OnBravorioIsConnected;
            AnlagenWorker.BravorioReConnect += OnBravorioReConnect;
            AnlagenWorker.BravorioClubIsConnected += OnBravorioClubIsConnected;

            AnlagenWorker.IrosaIsConnected += AnlagenWorker_IrosaIsConnected;
            AnlagenWorker.IrosaIsDisconnected += AnlagenWorker_IrosaIsDisconnected;

            // These systems count as connected at once; Bravorio, BravorioClub and Irosa only become
            // connected through their worker events.
            if (cfg.IsESADefault || cfg.IsDisagDefault || cfg.IsMegaLinkDefault)
            {
                IsConnected = true;
            }
            // Working is set before the thread starts; Stop clears it to end the work.
            AnlagenWorker.Working = true;

            // For Meyton no worker thread is created here.
            if (cfg.IsMeytonDefault)
            {
                return true;
            }

            // A new thread is created on every Start; Stop signals it through Working and
            // StopWorker rather than through this field.
            mThreadAnlagenWorker = new Thread(AnlagenWorker.DoWork) {};
            mThreadAnlagenWorker.Start();
            return true;
        }

        private void OnBravorioClubIsConnected(object sender, EventArgs e)
        {
            IsConnected = true;
            if (BravorioClubIsConnected != null) BravorioClubIsConnected(this, e);
        }

        /// <summary>
        /// Returns after clearing IsConnected if the worker has been disposed. Whether Meyton
        /// receiving is stopped depends on the active configuration, not on the cfg last passed to
        /// Start.
        /// </summary>
        public void Stop()
        {
            IsConnected = false;
            if (AnlagenWorker == null) return;
            AnlagenWorker.Working = false;
            if (AnlagenWorker.StopWorker != null) AnlagenWorker.StopWorker.Set();
            if (ConfigurationProvider.ActualConfig.IsMeytonDefault) AnlagenWorker.MeytonProvider.StopReceive();
            AnlagenWorker.ShotReceiveEvent -= OnShotReceive;
            AnlagenWorker.MeytonReseiveShot -= OnMeytonReseiveShot;
            AnlagenWorker.BravorioIsConnected -= OnBravorioIsConnected;
            AnlagenWorker.BravorioReConnect -= OnBravorioReConnect;
            AnlagenWorker.BravorioClubIsConnected -= OnBravorioClubIsConnected;

            AnlagenWorker.IrosaIsConnected -= AnlagenWorker_IrosaIsConnected;
            AnlagenWorker.IrosaIsDisconnected -= AnlagenWorker_IrosaIsDisconnected;
        }

        private void AnlagenWorker_IrosaIsDisconnected(object sender, EventArgs e)
        {
            IsConnected = false;
            if (IrosaIsDisconnected != null) IrosaIsDisconnected(this, e);
        }

        private void AnlagenWorker_IrosaIsConnected(object sender, EventArgs e)
        {
            IsConnected = true;
            if (IrosaIsConnected != null) IrosaIsConnected(this, e);
        }

        /// <summary>
        /// Static, so Meyton shot handling and its updates to mLastShots are serialized across
        /// every provider instance; IsNewShot does not take this lock.
        /// </summary>
        private static object meytonLockObj = new object();

        private void OnMeytonReseiveShot(Object sender, ShotEventArgs e)
        {
            lock (meytonLockObj)
            {
                // Subscribers get a clone; the entry stored in mLastShots is a further clone.
                e.Shot = e.Shot.Clone();

                // Bypasses the duplicate check entirely and leaves mLastShots unchanged.
                if (IgnoreIsNewMeytonShot)
                {
                    if (MeytonReceiveShot != null)
                        MeytonReceiveShot(this, e);
                    return;
                }
                if (IsMeytonNewShot(e))
                {
                    if (MeytonReceiveShot != null)
                        MeytonReceiveShot(this, e);
                }
            }
        }

        private void OnBravorioIsConnected(object sender, EventArgs e)
        {
            IsConnected = true;
            if (BravorioIsConnected != null)
                BravorioIsConnected(this, e);
        }

        private void OnBravorioReConnect(object sender, EventArgs e)
        {
            if (BravorioReConnect != null) BravorioReConnect(this, e);
        }

        private void OnShotReceive(Object sender, ShotEventArgs e)
        {
            // IsNewShot runs first, so a dummy shot, or one arriving with no subscriber, still
            // updates the stored last shot for its lane.
            if (IsNewShot(e.Shot) && ShotReceive != null && !e.Shot.IsDummy)
            {
                if (ConfigurationProvider.ActualConfig.Debug)
                    LoggerProvider.Log("Fire ShotReceive");
                ShotReceive((AnlagenWorker)sender, e);
            }
        }

        /// <summary>
        /// Returns true when the Meyton shot should be passed on and updates the per-lane last shot
        /// as a side effect.
        /// </summary>
        public bool IsMeytonNewShot(ShotEventArgs shotEvent)
        {

            var shot = shotEvent.Shot;

            if (ConfigurationProvider.ActualConfig.Debug)
                LoggerProvider.Log(String.Format("IsNewShot => New Shot Lane: {0} Nbr: {1} Match: {4} ReceiveTime: {5} X: {2:0.00} Y: {3:0.00}", shot.Lane, shot.Nr, shot.X, shot.Y, shot.Match, shot.ReseiveTime.ToString("HH:mm:ss.fff")));

            // Check mode accepts every shot and records nothing.
            if (IsMeytonCheck) return true;

            var lastShot = mLastShots.FirstOrDefault(n => n != null && n.Lane == shot.Lane);
            // A shot older than the stored one for its lane is dropped, unless either shot has its
            // time flagged as wrong.
            if (lastShot != null && !lastShot.IsShotTimeWrong && !shot.IsShotTimeWrong && lastShot.HitTime > shot.HitTime)
            {
                return false;
            }
            // Shot number 0 is always accepted but stored only when the lane has no entry, so it
            // never replaces an existing shot.
            if (shot.Nr == 0)
            {
                if (lastShot == null)
                    mLastShots.Add(shot.Clone());
                return true;
            }
            // && binds tighter than ||: accepted if the lane has no entry, or if number, position
            // or match differs and Nr is positive. Example: stored Nr 3 at (1.20, -0.50); an
            // identical Nr 3 is rejected, while Nr 4 is accepted and replaces it.
            if (lastShot == null || (shot.X != lastShot.X || shot.Y != lastShot.Y || shot.Match != lastShot.Match || shot.Nr != lastShot.Nr) && shot.Nr > 0)
            {
                if (lastShot != null)
                {
                    // The same number and position under a different match is rejected, and the
                    // stored shot stays.
                    if (shot.Nr == lastShot.Nr && shot.X == lastShot.X && shot.Y == lastShot.Y && shot.Match != lastShot.Match)
                    {
                        return false;
                    }
                    if (ConfigurationProvider.ActualConfig.Debug)
                        LoggerProvider.Log(String.Format("IsNewShot => Last Shot Lane: {0} Nbr: {1} Match: {4} ReceiveTime: {5} X: {2:0.00} Y: {3:0.00}", lastShot.Lane, lastShot.Nr, lastShot.X, lastShot.Y, lastShot.Match, lastShot.ReseiveTime.ToString("HH:mm:ss.fff")));
                    mLastShots.Remove(lastShot);
                }

                mLastShots.Add(shot.Clone());
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns true when a shot from the worker thread differs from the last one kept for its
        /// lane, updating that entry.
        /// </summary>
        public bool IsNewShot(AnlagenShot shot)
        {
            if (ConfigurationProvider.ActualConfig.Debug)
                LoggerProvider.Log(String.Format("IsNewShot => New Shot Lane: {0} Nbr: {1} Match: {4} ReceiveTime: {5} X: {2:0.00} Y: {3:0.00}", shot.Lane, shot.Nr, shot.X, shot.Y, shot.Match, shot.ReseiveTime.ToString("HH:mm:ss.fff")));

            // A shot at the origin with result 0 counts as empty and is never stored.
            if ((shot.X == 0 && shot.Y == 0 && shot.Result == 0))
                return false;

            // SingleOrDefault throws if a lane had two entries; the one-per-lane rule on
            // mLastShots prevents that.
            var lastShot = mLastShots.SingleOrDefault(n => n.Lane == shot.Lane);
            if (lastShot == null || (shot.X != lastShot.X || shot.Y != lastShot.Y || shot.Match != lastShot.Match || shot.Nr != lastShot.Nr))
            {
                if (lastShot != null)
                {
                    if (ConfigurationProvider.ActualConfig.Debug)
                        LoggerProvider.Log(String.Format("IsNewShot => Last Shot Lane: {0} Nbr: {1} Match: {4} ReceiveTime: {5} X: {2:0.00} Y: {3:0.00}", lastShot.Lane, lastShot.Nr, lastShot.X, lastShot.Y, lastShot.Match, lastShot.ReseiveTime.ToString("HH:mm:ss.fff")));
                    mLastShots.Remove(lastShot);
                }
                else if (ConfigurationProvider.ActualConfig.IsESADefault ||
                        ConfigurationProvider.ActualConfig.IsBravorioClubDefault ||
                        ConfigurationProvider.ActualConfig.IsDisagDefault ||
                        ConfigurationProvider.ActualConfig.IsMegaLinkDefault ||
                        ConfigurationProvider.ActualConfig.IsInBandDefault ||
                        ConfigurationProvider.ActualConfig.IsSetaDefault)
                {
                    // For these systems the first shot seen per lane after Start is only kept as a
                    // baseline and not passed on. Example: the first reading on lane 5 is stored,
                    // and only a later, different lane-5 shot fires ShotReceive. Other systems
                    // pass their first shot on.
                    mLastShots.Add(shot.Clone());
                    return false;
                }

                mLastShots.Add(shot.Clone());
                return true;
            }

            return false;
        }
        /// <summary>
        /// Lanes are forwarded only when Bravorio is the active system; otherwise the call does
        /// nothing.
        /// </summary>
        public void AddLane(string lane)
        {
            if (AnlagenWorker != null)
            {
                if (ConfigurationProvider.ActualConfig.IsBravorioDefault)
                {
                    AnlagenWorker.AddBravorioLane(lane);
                }
            }
        }
        /// <summary>
        /// Meyton lanes reach the worker's filter only when Meyton is the active system; otherwise
        /// the call does nothing.
        /// </summary>
        public void AddMeytonLanes(List<string> lanes)
        {
            if (AnlagenWorker != null)
            {
                if (ConfigurationProvider.ActualConfig.IsMeytonDefault)
                {
                    AnlagenWorker.UpdateMeytonFilter(lanes);
                }
            }
        }

        #region Member for Dispose implemented

        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected void Dispose(bool disposing)
        {
            // Dispose does not call Stop; it disposes the worker and drops the reference, after
            // which Start cannot be used, and Stop, AddLane and AddMeytonLanes do nothing beyond
            // clearing IsConnected.
            if (disposing && AnlagenWorker != null)
            {
                AnlagenWorker.Dispose();
                AnlagenWorker = null;
            }
        }
        #endregion
    }
}
