/*
 * Selects one shooting-target system at a time and turns its shot data into ShotReceiveEvent
 * notifications; Meyton shots go out through MeytonReseiveShot instead. A Set method sets its own
 * selection flag and clears the others. For Bravorio, Meyton and Irosa it also wires up and starts
 * the matching provider, whose events are forwarded. SetESAEx can also feed ESA shots through
 * per-lane file watchers. DoWork must be called after the selection: it reads the flags once,
 * starts a one-shot timer chain for the polled systems, then blocks its thread until StopWorker is
 * signalled and stops the providers. Each tick runs Check, which reads shots for the active lanes,
 * converts them, raises the event and schedules the next tick while Working is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BE;
using System.Threading;
using System.IO;
using GALVATRA.ShotAnalyzer.BE.Events;
using System.Globalization;
using System.Windows;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
   public sealed class AnlagenWorker : IDisposable
   {
      #region private Member

      /// <summary>
      /// Created fresh by each DoWork call and exposed through StopWorker; signalling it releases
      /// DoWork's wait. It is null before DoWork runs and after DoWork or Dispose has cleared it.
      /// </summary>
      private AutoResetEvent mStopWorker;
      /// <summary>
      /// Selection flags, all false at start. Each Set method sets its own flag and clears the
      /// other eight, so at most one is true. Check reads them on every tick, while DoWork reads
      /// them only once when it starts.
      /// </summary>
      private bool mIsESA = false;
      private bool mIsDisag = false;
      private bool mIsMeyton = false;
      private bool mIsIrosa = false;
      private bool mIsInBand = false;
      private bool mIsSeta = false;
      private bool mIsMegaLink = false;
      private bool mIsBravorio = false;
      private bool mIsBravorioClub = false;
      /// <summary>
      /// Written only by SetBravorioClub and by the database check in Check.
      /// </summary>
      private bool mBravorioClubIsConnected = false;
      /// <summary>
      /// Holds one watcher per ESA lane directory. SetESAEx fills the list and Dispose turns off
      /// and disposes every entry.
      /// </summary>
      private List<NetFileSystemWatcher> mWatcherList = new List<NetFileSystemWatcher>();
      /// <summary>
      /// The current one-shot timer of the polling chain. Each tick disposes it and, while Working
      /// is true, replaces it with a new timer.
      /// </summary>
      private System.Threading.Timer mTimer;
      /// <summary>
      /// The last shot read from any source. The read helpers replace it with a fresh clone, and
      /// the Irosa handler with a new object, so handlers that received an earlier shot keep their
      /// own instance.
      /// </summary>
      private AnlagenShot mAnlagenShot = new AnlagenShot();

      /// <summary>
      /// Path and time of the last watcher event that was actually handled. Watcher_Changed uses
      /// them to drop repeated events on the same file.
      /// </summary>
      private string mLastFileChange = string.Empty;
      private DateTime mLastFileChangeTime = DateTime.MinValue;
      private List<LaneConfig> mNewLanes = new List<LaneConfig>();


      #endregion

      #region Ereignisse

      /// <summary>
      /// Event zum Empfangen eines neuen Schusses
      /// </summary>
      public event ShotHandler ShotReceiveEvent;

      /// <summary>
      /// Event zum Empfangen eines neuen Schusses von Meyton
      /// </summary>
      public event MeytonEvent MeytonReseiveShot;

      /// <summary>
      /// Event zur Prüfung der Verbindung zum Bravorio
      /// </summary>
      public event ConnectedToBravorioData BravorioIsConnected;

      /// <summary>
      /// Event zum erneuten verbinden vom Bravorio
      /// </summary>
      public event ConnectedToBravorioData BravorioReConnect;

      /// <summary>
      /// Event zur Prüfung der Verbindung zum BravorioClub 
      /// </summary>
      public event ConnectedToBravorioClub BravorioClubIsConnected;

      /// <summary>
      /// Event zur Prüfung der Verbindung zum Irosa
      /// </summary>
      public event ConnectedToIrosa IrosaIsConnected;

      /// <summary>
      /// Event zur Prüfung der Verbindung zum Irosa
      /// </summary>
      public event ConnectedToIrosa IrosaIsDisconnected;

      #endregion

      #region Propertys

      /// <summary>
      /// Keeps the polling chain alive. When false, Check finishes its current pass but schedules
      /// no further tick. Dispose sets it to false.
      /// </summary>
      private bool mWorking = true;

      private PreviewProvider PreviewProvider { get; set; }
      public MeytonProvider MeytonProvider { get; set; }
      private BravorioClubProvider BravorioClubProvider { get; set; }
      private BravorioApiProvider BravorioApiProvider { get; set; }
      private BravorioProvider BravorioProvider { get; set; }
      private IrosaCommunicationProvider IrosaCommunicationProvider { get; set; }
      private FennozoEsaProvider FennozoEsaProvider { get; set; }
      private DisagProvider DisagProvider { get; set; }
      private FinalGameProvider FinalGameProvider { get; set; }
      private TennisGameProvider TennisGameProvider { get; set; }
      private BuliGameProvider BuliGameProvider { get; set; }

      private LoggerProvider LoggerProvider { get; set; }
      private ConfigurationProvider ConfigurationProvider { get; set; }
      private CalcProvider CalcProvider { get; set; }
      private TargetProvider TargetProvider { get; set; }
      private InBandProvider InBandProvider { get; set; }
      private MegaLinkProvider MegaLinkProvider { get; set; }
      private SetaProvider SetaProvider { get; set; }


      /// <summary>
      /// Set from outside the class. CheckDisagFiles marks it connected after a successful Disag
      /// read and skips it when it is null.
      /// </summary>
      public AnlagenProvider AnlagenProvider { get; set; }
      /// <summary>
      /// Read by SetBravorio to choose between the full lane list from BravorioLaneNbrs and the
      /// main line plus the game lanes.
      /// </summary>
      public bool IsLiga { get; set; }
      public bool Working
      {
         get { return mWorking; }
         set
         {
            mWorking = value;

         }
      }

      public AutoResetEvent StopWorker
      {
         get { return mStopWorker; }
      }

      /// <summary>
      /// Read-only views of the selection flags, which only the Set methods write.
      /// </summary>
      public bool IsESA
      { get { return mIsESA; } }

      public bool IsMeyton
      { get { return mIsMeyton; } }

      public bool IsDisag
      { get { return mIsDisag; } }

      public bool IsBravorio
      { get { return mIsBravorio; } }

      public bool IsBravorioClub
      { get { return mIsBravorioClub; } }

      public bool IsIrosa
      { get { return mIsIrosa; } }

      public bool IsInBand
      { get { return mIsInBand; } }

      public bool IsMegaLink
      { get { return mIsMegaLink; } }

      public bool IsSeta
      { get { return mIsSeta; } }


      #endregion

      #region Construction

      /// <summary>
      /// Stores the providers and nothing more; no provider is started and no handler is attached
      /// until a Set method or DoWork runs.
      /// </summary>
      public AnlagenWorker(
         LoggerProvider loggerProvider,
         ConfigurationProvider configurationProvider,
         BuliGameProvider buliGameProvider,
         GALVATRA.ShotAnalyzer.BLL.Provider.TennisGameProvider tennisGameProvider,
         GALVATRA.ShotAnalyzer.BLL.Provider.FinalGameProvider finalGameProvider,
         DisagProvider disagProvider,
         BravorioProvider bravorioProvider,
         BravorioApiProvider bravorioApiProvider, 
         BravorioClubProvider bravorioClubProvider,
         FennozoEsaProvider fennozoEsaProvider,
      PreviewProvider previewProvider,
         MeytonProvider meytonProvider,
         IrosaCommunicationProvider irosaCommunicationProvider,
         CalcProvider calcProvider,
         TargetProvider targetProvider,
         InBandProvider inBandProvider,
         MegaLinkProvider megaLinkProvider,
         SetaProvider setaProvider
         )
      {
         this.LoggerProvider = loggerProvider;
         this.ConfigurationProvider = configurationProvider;
         this.BuliGameProvider = buliGameProvider;
         this.TennisGameProvider = tennisGameProvider;
         this.FinalGameProvider = finalGameProvider;
         this.DisagProvider = disagProvider;
         this.BravorioProvider = bravorioProvider;
         this.BravorioApiProvider = bravorioApiProvider;
         this.BravorioClubProvider = bravorioClubProvider;
         this.PreviewProvider = previewProvider;
         this.MeytonProvider = meytonProvider;
         this.IrosaCommunicationProvider = irosaCommunicationProvider;
         this.CalcProvider = calcProvider;
         this.TargetProvider = targetProvider;
         this.FennozoEsaProvider = fennozoEsaProvider;
         this.InBandProvider = inBandProvider;
         this.MegaLinkProvider = megaLinkProvider;
         this.SetaProvider = setaProvider;
      }


      #endregion
      /// <summary>
      /// Start of Worker
      /// </summary>
      public void DoWork()
      {
         // Runs on the calling thread and blocks it until StopWorker is set. Call it after the Set
         // method, because the flags below are read only at this point.
         mNewLanes.Clear();
         // A new event for each run, initially unsignalled. The StopWorker getter returns it, so a
         // caller can stop the worker only once DoWork has reached this line.
         mStopWorker = new AutoResetEvent(false);
         mStopWorker.Reset();

         // Only these systems are polled by the timer chain. Bravorio, Meyton and Irosa deliver shots
         // through provider events and need no timer.
         if (IsDisag || IsESA || IsBravorioClub || IsInBand || IsMegaLink || IsSeta)
         {
            StartWatcher();
         }
         // Blocks here while shots keep arriving from the timer chain and from provider events on
         // other threads.
         mStopWorker.WaitOne();
         mStopWorker.Close();
         mStopWorker = null;
         // The Bravorio providers and Irosa are stopped regardless of which system was selected.
         BravorioApiProvider.Stop();
         BravorioProvider.Stop();
         IrosaCommunicationProvider.Stop();

         // mTimer is still null if no polled system was ever selected, because only StartWatcher
         // and Check create it.
         if (mTimer != null)
         {
            mTimer.Dispose();
         }

      }
      /// <summary>
      /// Set ESA Target
      /// </summary>
      public void SetESA()
      {
         // Selects ESA polling through the timer chain in Check, without setting up file watchers.
         mIsSeta = false;
         mIsMegaLink = false;
         mIsInBand = false;
         mIsESA = true;
         mIsMeyton = false;
         mIsDisag = false;
         mIsBravorio = false;
         mIsBravorioClub = false;
         mIsIrosa = false;
      }

      /// <summary>
      /// Selects ESA as SetESA does and also watches each configured ESA lane directory for files
      /// matching herg*.dat. Shots can then arrive through Watcher_Changed, and also through the
      /// timer chain if DoWork is running.
      /// </summary>
      public void SetESAEx()
      {
         mIsSeta = false;
         mIsMegaLink = false;
         mIsInBand = false;
         mIsESA = true;
         mIsMeyton = false;
         mIsDisag = false;
         mIsBravorio = false;
         mIsBravorioClub = false;
         mIsIrosa = false;
         mWatcherList.Clear();
         foreach (var laneItem in ConfigurationProvider.ActualConfig.ESALaneNbrs)
         {
            TimeSpan span = TimeSpan.FromSeconds(10);
            string path = laneItem.LaneDetail;
            string filter = "herg*.dat";
            try
            {
               // If the constructor throws for a lane directory, that lane gets no watcher and the
               // remaining lanes are still set up. The failure is logged only in debug mode.
               NetFileSystemWatcher watcher = new NetFileSystemWatcher(span, path, filter);
               watcher.IncludeSubdirectories = false;
               // Created, Renamed and last-write Changed notifications all go to Watcher_Changed.
               // A single file write can therefore raise several events, which the handler
               // filters.
               watcher.NotifyFilter = NotifyFilters.LastWrite
                | NotifyFilters.CreationTime
                | NotifyFilters.FileName;
               watcher.Changed += Watcher_Changed;
               watcher.Created += Watcher_Changed;
               watcher.Renamed += Watcher_Changed;
               watcher.EnableRaisingEvents = true;
               mWatcherList.Add(watcher);
            }
            catch (Exception ex)
            {
               if (ConfigurationProvider.ActualConfig.Debug)
               {
                  LoggerProvider.Log(ex);
               }
            }
         }

      }

      /// <summary>
      /// Runs on the watcher's callback threads for every event: it drops repeats, finds the lane
      /// by directory, reads the file and raises ShotReceiveEvent with a copy of the shot.
      /// </summary>
      private void Watcher_Changed(object sender, FileSystemEventArgs e)
      {

         DateTime now = DateTime.Now.JustNow();
         // Only a repeat of the same full path within 500 ms is dropped. An event for a different
         // file is handled and becomes the new reference.
         if (mLastFileChange == e.FullPath)
         {
            if (now.Subtract(mLastFileChangeTime).TotalMilliseconds <= 500)
            {
               return;
            }
         }
         if (ConfigurationProvider.ActualConfig.Debug)
         {
            LoggerProvider.Log("Watcher_Changed => Type: " + e.ChangeType.ToString() + " File: " + e.FullPath);
         }
         // The window counts from the last handled event, not the last dropped one. Events at 0,
         // 300, 450 and 700 ms on one file therefore give reads at 0 and 700 ms.
         mLastFileChange = e.FullPath;
         mLastFileChangeTime = now;
         string directoryName = Path.GetDirectoryName(e.FullPath);
         // The lane's LaneDetail must equal the string returned by Path.GetDirectoryName, which
         // has no trailing separator. If no entry matches, lane is null and the event is ignored.
         var lane = ConfigurationProvider.ActualConfig.ESALaneNbrs.FirstOrDefault(n => n.LaneDetail == directoryName);

         // CheckESAFilesEx parses this single file and, on success, replaces mAnlagenShot with a
         // converted copy. A false return raises nothing.
         if (lane != null && CheckESAFilesEx(e.FullPath, lane.LaneNbr))
         {
            if (mAnlagenShot != null)
            {
               if (ConfigurationProvider.ActualConfig.Debug)
               {
                  LoggerProvider.Log(string.Format("Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4}",
                                 lane.LaneNbr, 
                                 mAnlagenShot.Nr, 
                                 mAnlagenShot.X, 
                                 mAnlagenShot.Y, 
                                 mAnlagenShot.Match));
               }
               ShotEventArgs args = new ShotEventArgs();
               // The shared field gets the lane number, and the event carries a clone, so later
               // overwrites of mAnlagenShot do not change what handlers received. IP carries the
               // lane number as well.
               mAnlagenShot.Lane = lane.LaneNbr.ToString(CultureInfo.InvariantCulture);
               args.Shot = mAnlagenShot.Clone();
               args.Lane = lane.LaneNbr.ToString(CultureInfo.InvariantCulture);
               args.IP = lane.LaneNbr.ToString(CultureInfo.InvariantCulture);

               if (ShotReceiveEvent != null)
               {
                  ShotReceiveEvent(this, args);
               }
            }

         }
      }
      /// <summary>
      /// Set Inband
      /// </summary>
      public void SetInBand()
      {
         // Selects InBand. Check then reads a single source whose shots are reported as lane "1".
         mIsSeta = false;
         mIsMegaLink = false;
         mIsInBand = true;
         mIsESA = false;
         mIsMeyton = false;
         mIsDisag = false;
         mIsBravorio = false;
         mIsBravorioClub = false;
         mIsIrosa = false;
      }

      /// <summary>
      /// Set Seta
      /// </summary>
      public void SetSeta()
      {
         // Selects Seta, which Check reads as a single source reported as lane "1" every 200 ms.
         mIsSeta = true;
         mIsMegaLink = false;
         mIsInBand = false;
         mIsESA = false;
         mIsMeyton = false;
         mIsDisag = false;
         mIsBravorio = false;
         mIsBravorioClub = false;
         mIsIrosa = false;
      }
      /// <summary>
      /// Set MegaLink
      /// </summary>
      public void SetMegaLink()
      {
         this.mIsSeta = false;
         this.mIsMegaLink = true;
         this.mIsInBand = false;
         this.mIsESA = false;
         this.mIsMeyton = false;
         this.mIsDisag = false;
         this.mIsBravorio = false;
         this.mIsBravorioClub = false;
         this.mIsIrosa = false;
         // Clears the MegaLink provider's stored last shots each time MegaLink is selected. Check
         // later asks that provider for shots lane by lane.
         MegaLinkProvider.ClearLastShots();
      }
      /// <summary>
      /// Set Disag Target
      /// </summary>
      public void SetDisag(string path, int linie)
      {
         mIsSeta = false;
         mIsMegaLink = false;
         mIsInBand = false;
         mIsESA = false;
         mIsMeyton = false;
         mIsDisag = true;
         mIsBravorio = false;
         mIsBravorioClub = false;
         mIsIrosa = false;
         // Resets the Disag provider and gives it a reference back to this worker before the timer
         // chain reads lanes through it.
         DisagProvider.Reset();
         DisagProvider.AnlagenWorker = this;
      }

      /// <summary>
      /// Set Bravorio Target
      /// </summary>
      public bool SetBravorio()
      {
         // Returns false only when the API provider reports a start error; the BravorioProvider
         // branch always returns true.
         mIsSeta = false;
         mIsMegaLink = false;
         mIsInBand = false;
         mIsESA = false;
         mIsMeyton = false;
         mIsBravorioClub = false;
         mIsDisag = false;
         mIsBravorio = true;
         mIsIrosa = false;
         // Each branch removes the handlers before adding them. Calling SetBravorio repeatedly
         // therefore never attaches a second copy, which would raise every shot twice.
         if (ConfigurationProvider.ActualConfig.BravorioPerBravorioAPI)
         {
            BravorioApiProvider.NewShotEvent -= BravorioReceiveShot;
            BravorioApiProvider.Reconnect -= ReconnectToBravorioData;
            BravorioApiProvider.IsConnected -= IsConnectedToBravorioData;
            BravorioApiProvider.NewShotEvent += BravorioReceiveShot;
            BravorioApiProvider.IsConnected += IsConnectedToBravorioData;
            BravorioApiProvider.Reconnect += ReconnectToBravorioData;
            // A non-empty return is treated as an error message. The handlers are detached again
            // and false is returned, so the caller knows Bravorio is not running, although mIsBravorio
            // stays set.
            string ex = BravorioApiProvider.Start();
            if (!string.IsNullOrEmpty(ex))
            {
               BravorioApiProvider.NewShotEvent -= BravorioReceiveShot;
               BravorioApiProvider.IsConnected -= IsConnectedToBravorioData;
               BravorioApiProvider.Reconnect -= ReconnectToBravorioData;
               MessageBox.Show(ex, "Attention");
               return false;
            }
         }
         else
         {
            // In league mode the lane list is rebuilt from BravorioLaneNbrs. Entries that do not parse
            // as int are skipped, and duplicates are added only once.
            if (IsLiga)
            {
               // Lanes is cleared and refilled on each call, so lanes added earlier through
               // AddBravorioLane are dropped here.
               BravorioProvider.Lanes.Clear();
               foreach (string l in ConfigurationProvider.ActualConfig.BravorioLaneNbrs)
               {
                  // For example, BravorioLaneNbrs "3", "x", "3" and "5" give Lanes 3 and 5.
                  int lane = -1;
                  if (int.TryParse(l, out lane) && !BravorioProvider.Lanes.Contains(lane))
                     BravorioProvider.Lanes.Add(lane);
               }

            }
            else
            {
               BravorioProvider.Lanes.Clear();
               // The main line comes first. For example, BravorioLine 2 and a Buli BravorioLane of
               // "4" give Lanes 2 and 4.
               BravorioProvider.Lanes.Add(ConfigurationProvider.ActualConfig.BravorioLine);
               if (BuliGameProvider.ActualConfig != null && !string.IsNullOrEmpty(BuliGameProvider.ActualConfig.BravorioLane))
               {
                  int lane = -1;
                  if (int.TryParse(BuliGameProvider.ActualConfig.BravorioLane, out lane) && !BravorioProvider.Lanes.Contains(lane))
                     BravorioProvider.Lanes.Add(lane);
                  // With an active preview, the list built so far is replaced by all configured
                  // lanes. The main line survives only if it is among BravorioLaneNbrs.
                  if (PreviewProvider.ActualConfig.IsActive)
                  {
                     // This is reached only when the Buli configuration names a Bravorio lane. For
                     // example, Lanes 2 and 4 with BravorioLaneNbrs "4" and "6" become Lanes 4 and
                     // 6.
                     BravorioProvider.Lanes = new List<int>();
                     foreach (string l in ConfigurationProvider.ActualConfig.BravorioLaneNbrs)
                     {
                        lane = -1;
                        if (int.TryParse(l, out lane) && !BravorioProvider.Lanes.Contains(lane))
                           BravorioProvider.Lanes.Add(lane);
                     }

                  }
               }
               // This runs after the preview replacement, so final-game ranges are added in both
               // cases. int.Parse throws on a range number that is not an integer, and the
               // exception leaves SetBravorio.
               if (FinalGameProvider.ActualConfig != null && FinalGameProvider.ActualConfig.RangeDatas.Any())
               {
                  foreach (var rangeNbr in FinalGameProvider.ActualConfig.RangeDatas.Select(n => n.RangeNbr))
                  {
                     BravorioProvider.Lanes.Add(int.Parse(rangeNbr));
                  }
               }
            }

            this.BravorioProvider.NewShotEvent -= BravorioReceiveShot;
            this.BravorioProvider.IsConnected -= IsConnectedToBravorioData;
            this.BravorioProvider.Reconnect -= ReconnectToBravorioData;
            // Lanes is fully built before Start is called.
            this.BravorioProvider.Start();
            this.BravorioProvider.NewShotEvent += BravorioReceiveShot;
            this.BravorioProvider.IsConnected += IsConnectedToBravorioData;
            this.BravorioProvider.Reconnect += ReconnectToBravorioData;
         }
         return true;
      }

      /// <summary>
      /// Set BravorioClub Target
      /// </summary>
      public void SetBravorioClub()
      {
         // Selects BravorioClub, which Check polls from the database. Clearing the connection flag
         // makes the next tick test database availability again.
         this.mIsSeta = false;
         this.mIsMegaLink = false;
         this.mIsInBand = false;
         this.mIsESA = false;
         mIsBravorioClub = true;
         mIsMeyton = false;
         mIsDisag = false;
         mIsBravorio = false;
         mIsIrosa = false;
         mBravorioClubIsConnected = false;
      }
      /// <summary>
      /// Lane Bravorio hinzufügen
      /// </summary>
      /// <param name="lane">LaneNbr als string</param>
      public void AddBravorioLane(string lane)
      {
         if (this.BravorioProvider != null)
         {
            // int.Parse throws on a lane that is not a number. The BravorioApiProvider branch is
            // reached only when BravorioProvider is null, for example after Dispose. That branch
            // stores the lane as text in the configuration.
            var n = int.Parse(lane);
            if (!this.BravorioProvider.Lanes.Contains(n))
            {
               this.BravorioProvider.Lanes.Add(n);
            }
         }
         else
         {
            if (this.BravorioApiProvider != null)
            {
               // Lanes are stored as text in this branch, so "7" and "07" become two separate
               // entries.
               if (!ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Contains(lane))
                  ConfigurationProvider.ActualConfig.BravorioLaneNbrs.Add(lane);
            }
         }
      }
      /// <summary>
      /// Set Meyton Target
      /// </summary>
      /// <param name="iplist">IP Adressliste der geünschten Lanes</param>
      /// <param name="NetworkDeviceName">Name des Netzwerkhardware</param>
      public void SetMeyton(List<string> iplist, string NetworkDeviceName)
      {
         mIsSeta = false;
         mIsMegaLink = false;
         mIsInBand = false;
         mIsESA = false;
         mIsBravorioClub = false;
         mIsMeyton = true;
         mIsDisag = false;
         mIsBravorio = false;
         mIsIrosa = false;
         // SourceIPList and the fixed SourcePort are set before StartReceive opens reception on
         // the named network device.
         MeytonProvider.SourceIPList = iplist;
         MeytonProvider.SourcePort = 49497;
         // Detaching before attaching keeps a single subscription across repeated calls, so each
         // Meyton shot is forwarded once through MeytonReseiveShot.
         MeytonProvider.ReceiveShot -= MeytonReceiveShot;
         MeytonProvider.ReceiveShot += MeytonReceiveShot;
         this.MeytonProvider.StartReceive(NetworkDeviceName);
      }

      /// <summary> 
      /// Set Irosa Target
      /// </summary>
      public void SetIrosa()
      {
         mIsSeta = false;
         mIsMegaLink = false;
         mIsInBand = false;
         mIsESA = false;
         mIsMeyton = false;
         mIsBravorioClub = false;
         mIsDisag = false;
         mIsBravorio = false;
         mIsIrosa = true;
         IrosaCommunicationProvider.OnConnected -= IrosaCommunicationProvider_OnConnected;
         IrosaCommunicationProvider.OnDisconnected -= IrosaCommunicationProvider_OnDisconnected;
         IrosaCommunicationProvider.OnReceived -= IrosaCommunicationProvider_OnReceived;
         // As with BravorioProvider, handlers are detached before Start and attached after it.
         // Repeated calls keep a single subscription, and events raised during Start are not
         // forwarded.
         IrosaCommunicationProvider.Start();
         IrosaCommunicationProvider.OnConnected += IrosaCommunicationProvider_OnConnected;
         IrosaCommunicationProvider.OnDisconnected += IrosaCommunicationProvider_OnDisconnected;
         IrosaCommunicationProvider.OnReceived += IrosaCommunicationProvider_OnReceived;


      }

      /// <summary>
      /// Event OnReceived vom IrosaCommunicationProvider.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void IrosaCommunicationProvider_OnReceived(object sender, string e)
      {
         // Only messages of the form MC:number:x:y are accepted, after CR and LF are removed. For
         // example, "MC:12:1500:2000" gives shot 12, x 1.5 and y -2.0. A message with another
         // prefix or another number of parts is ignored.
         e = e.Replace("\r", "").Replace("\n", "").Trim();
         if (string.IsNullOrEmpty(e) || !e.StartsWith("MC:"))
            return;
         // Replace removes every "MC:", not just the prefix. Because of RemoveEmptyEntries,
         // "12::1500:2000" still splits into three parts.
         e = e.Replace("MC:", "").Trim();
         string[] split = e.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
         if (split.Length != 3)
            return;
         double x = 0;
         double y = 0;
         int shotNbr = 0;

         // double.TryParse without a culture uses the current culture, so the decimal separator
         // follows the machine settings. If any part fails to parse, the message is dropped.
         if (int.TryParse(split[0], out shotNbr) &&
            double.TryParse(split[1], out x) &&
            double.TryParse(split[2], out y))
         {
            // Only upper limits are tested: x above 100000 or y above 1000000 drops the message,
            // while negative values pass.
            if (x > 100000 || y > 1000000)
            {
               return;
            }
            // The raw values become x/1000 and -y/1000, which flips the vertical axis. The ring
            // value is then computed from these coordinates with the current target type and
            // calibre.
            x /= 1000;
            y *= -1;
            y /= 1000;
            double ring = CalcProvider.getSchusswert(new System.Drawing.PointF((float)x, (float)y), TargetProvider.ActualTargetType, TargetProvider.ActualKaliber);

            // A new object is stored, with Lane fixed to "999". The event carries that same
            // object, and args.IP stays unset.
            this.mAnlagenShot = new AnlagenShot()
            {
               Time = DateTime.Now,
               Lane = "999",
               ReseiveTime = DateTime.Now,
               Result = ring,
               X = x,
               Y = y,
               Match = false,
               Nr = shotNbr
            };

            ShotEventArgs args = new ShotEventArgs();
            args.Shot = this.mAnlagenShot;
            args.Lane = "999";
            if (ShotReceiveEvent != null)
            {
               ShotReceiveEvent(this, args);
            }
         }
      }

      /// <summary>
      /// Event OnDisconnected vom IrosaCommunicationProvider.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void IrosaCommunicationProvider_OnDisconnected(object sender, EventArgs e)
      {
         // Forwarded with null arguments; the provider's EventArgs are not passed on.
         if (IrosaIsDisconnected != null)
         {
            IrosaIsDisconnected(this, null);
         }
      }

      /// <summary>
      /// Event OnConnected vom IrosaCommunicationProvider.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void IrosaCommunicationProvider_OnConnected(object sender, EventArgs e)
      {
         if (this.IrosaIsConnected != null)
         {
            IrosaIsConnected(this, null);
         }
      }

      /// <summary>
      /// Aktualiserung der IP-Liste im MeytonProvider: SourceIPList
      /// </summary>
      /// <param name="iplist"></param>
      public void UpdateMeytonFilter(List<string> iplist)
      {
         // After Dispose, MeytonProvider is null and this call does nothing.
         if (this.MeytonProvider != null)
         {
            this.MeytonProvider.SourceIPList = iplist;
            this.MeytonProvider.UpdateFilter();
         }
      }

      /// <summary>
      /// Event, aufgrund des ReceiveShot events vom MeytonProvider
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void MeytonReceiveShot(object sender, ShotEventArgs e)
      {
         // Re-raised with the worker as sender and the provider's arguments unchanged, on an event
         // separate from ShotReceiveEvent.
         if (MeytonReseiveShot != null)
         {
            MeytonReseiveShot(this, e);
         }
      }
      /// <summary>
      /// Event, aufgrund des NewShotEvent events vom BravorioProvider
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void BravorioReceiveShot(object sender, ShotEventArgs e)
      {
         // Both Bravorio providers share this handler, and their shots reach ShotReceiveEvent with
         // the provider's original arguments.
         if (ShotReceiveEvent != null)
         {
            ShotReceiveEvent(this, e);
         }

      }
      void IsConnectedToBravorioData(object sender, EventArgs e)
      {
         // Passes the provider's connection signal on together with its EventArgs.
         if (BravorioIsConnected != null)
         {
            BravorioIsConnected(this, e);
         }
      }

      void ReconnectToBravorioData(object sender, EventArgs e)
      {
         if (BravorioReConnect != null)
         {
            BravorioReConnect(this, e);
         }
      }



      private void StartWatcher()
      {
         // The first tick fires after 50 ms. A period of 0 makes the timer fire only once, and
         // Check creates each following timer. The worker is passed as state because OnTimerTick
         // is static.
         mTimer = new System.Threading.Timer(OnTimerTick, this, 50, 0);

      }

      /// <summary>
      /// Polling step for the file- and database-based systems. The timer is one-shot (period 0),
      /// so each call disposes it and each branch schedules the next tick only while Working is
      /// true. An exception anywhere in a branch is logged in the catch below, which schedules the
      /// next tick after 500 ms while Working is true. Called from the timer, so
      /// ShotReceiveEvent handlers run off the UI thread.
      /// </summary>
      public void Check()
      {
         try
         {
            // Disposes the timer that just fired; the active branch below replaces it at its end.
            this.mTimer.Dispose();
            if (IsBravorioClub)
            {
               // While the database is unavailable, the connection is retried every 500 ms and no
               // lanes are read. BravorioClubIsConnected is raised once, on the first successful
               // check. SetBravorioClub resets the flag, so it fires again after a new selection.
               if (!this.mBravorioClubIsConnected)
               {
                  mBravorioClubIsConnected = BravorioClubProvider.IsDbAvailable();
                  if (!this.mBravorioClubIsConnected)
                  {
                     if (Working)
                        mTimer = new System.Threading.Timer(OnTimerTick, this, 500, 0);
                     return;
                  }
                  if (this.BravorioClubIsConnected != null)
                  {
                     this.BravorioClubIsConnected(this, null);
                  }
               }
               foreach (string laneConfig in ConfigurationProvider.ActualConfig.BravorioClubLaneNbrs)
               {
                  // A lane is read only if it is the main line, the lane of a started Buli or
                  // Tennis game, or a BravorioClub range of a started final game. The comparisons
                  // are on text, so with BravorioClubLine 7 an entry "07" does not count as the
                  // main line.
                  if (laneConfig != ConfigurationProvider.ActualConfig.BravorioClubLine.ToString(CultureInfo.InvariantCulture) &&
                     (laneConfig != BuliGameProvider.ActualConfig.BravorioClubLane || !BuliGameProvider.ActualConfig.IsStarted) &&
                     (laneConfig != TennisGameProvider.ActualConfig.BravorioClubLane || !TennisGameProvider.ActualConfig.IsStarted) &&
                     (!FinalGameProvider.ActualConfig.RangeDatas.Where(n => n.IsBravorioClub).Any(n => n.LaneConfig != null && n.LaneConfig.LaneNbr.ToString() == laneConfig) ||
                     !FinalGameProvider.ActualConfig.IsStarted))
                     continue;

                  // One query per active lane on each tick. A null result raises nothing for that
                  // lane.
                  BravorioClubTreffer shot = BravorioClubProvider.GetLastShotFromLane(laneConfig);
                  if (shot != null)
                  {
                     // The database values are taken as they are: X and Y are neither scaled nor
                     // flipped, unlike ESA and Disag.
                     this.mAnlagenShot = new AnlagenShot
                     {
                        Time = shot.Zeitstempel,
                        Lane = laneConfig,
                        ReseiveTime = shot.Zeitstempel,
                        Result = shot.Zehntel,
                        X = shot.Xrahmeninmm,
                        Y = shot.Yrahmeninmm,
                        Match = shot.IsMatch,
                        Nr = shot.Schussnummer
                     };
                     if (ConfigurationProvider.ActualConfig.Debug)
                     {
                        LoggerProvider.Log(string.Format("Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4}",
                           laneConfig,
                           this.mAnlagenShot.Nr,
                           this.mAnlagenShot.X, 
                           this.mAnlagenShot.Y, 
                           this.mAnlagenShot.Match));
                     }
                     ShotEventArgs args = new ShotEventArgs();
                     mAnlagenShot.Lane = laneConfig.ToString(CultureInfo.InvariantCulture);
                     args.Shot = mAnlagenShot.Clone();
                     args.Lane = laneConfig.ToString(CultureInfo.InvariantCulture);
                     args.IP = laneConfig.ToString(CultureInfo.InvariantCulture);
                     if (ShotReceiveEvent != null)
                     {
                        this.ShotReceiveEvent(this, args);
                     }
                  }
               }

               // BravorioClub is polled every 500 ms, the same as the retry interval used while
               // the database is unavailable.
               if (Working)
                  mTimer = new System.Threading.Timer(OnTimerTick, this, 500, 0);
            }

            if (IsESA)
            {
               foreach (LaneConfig laneConfig in ConfigurationProvider.ActualConfig.ESALaneNbrs)
               {
                  // For example, with ESALine 3 and a Buli ESALane 5 whose game has not started,
                  // lane 3 is read and lane 5 is skipped. Once the Buli game starts, lane 5 is
                  // read as well.
                  if ((laneConfig.LaneNbr != ConfigurationProvider.ActualConfig.ESALine) &&
                     (laneConfig.LaneNbr != BuliGameProvider.ActualConfig.ESALane || !BuliGameProvider.ActualConfig.IsStarted) &&
                     (laneConfig.LaneNbr != TennisGameProvider.ActualConfig.ESALane || !TennisGameProvider.ActualConfig.IsStarted) &&
                      (!FinalGameProvider.ActualConfig.RangeDatas.Where(n => n.IsESA).Any(n => n.LaneConfig.LaneNbr == laneConfig.LaneNbr) ||
                     !FinalGameProvider.ActualConfig.IsStarted))
                     continue;

                  // CheckESAFiles reads through the lane directory, unlike the watcher path, which
                  // reads one named file.
                  if (CheckESAFiles(laneConfig.LaneDetail, laneConfig.LaneNbr))
                  {
                     if (this.mAnlagenShot != null)
                     {
                        if (ConfigurationProvider.ActualConfig.Debug)
                        {
                           LoggerProvider.Log(string.Format("Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4}",
                              laneConfig.LaneNbr, 
                              this.mAnlagenShot.Nr, 
                              this.mAnlagenShot.X, 
                              this.mAnlagenShot.Y,
                              this.mAnlagenShot.Match));
                        }
                        ShotEventArgs args = new ShotEventArgs();
                        mAnlagenShot.Lane = laneConfig.LaneNbr.ToString(CultureInfo.InvariantCulture);
                        args.Shot = mAnlagenShot.Clone();
                        args.Lane = laneConfig.LaneNbr.ToString(CultureInfo.InvariantCulture);
                        args.IP = laneConfig.LaneNbr.ToString(CultureInfo.InvariantCulture);

                        if (ShotReceiveEvent != null)
                        {
                           this.ShotReceiveEvent(this, args);
                        }
                     }
                  }

               }
               // ESA lanes are polled every 500 ms.
               if (Working)
                  mTimer = new System.Threading.Timer(OnTimerTick, this, 500, 0);
            }

            if (IsDisag)
            {
               foreach (LaneConfig laneConfig in ConfigurationProvider.ActualConfig.DisagLaneNbrs)
               {
                  if ((laneConfig.LaneNbr != ConfigurationProvider.ActualConfig.DisagLine) &&
                     (laneConfig.LaneNbr != BuliGameProvider.ActualConfig.DisagLane || !BuliGameProvider.ActualConfig.IsStarted) &&
                     (laneConfig.LaneNbr != TennisGameProvider.ActualConfig.DisagLane || !TennisGameProvider.ActualConfig.IsStarted) &&
                      (!FinalGameProvider.ActualConfig.RangeDatas.Where(n => n.IsDisag).Any(n => n.LaneConfig.LaneNbr == laneConfig.LaneNbr) ||
                     !FinalGameProvider.ActualConfig.IsStarted))
                     continue;

                  // Besides reading the shot, CheckDisagFiles marks AnlagenProvider as connected
                  // after a successful read.
                  if (CheckDisagFiles(laneConfig.LaneDetail, laneConfig.LaneNbr))
                  {
                     if (this.mAnlagenShot != null)
                     {
                        if (ConfigurationProvider.ActualConfig.Debug)
                        {
                           LoggerProvider.Log(string.Format("Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4} ReceiveTime: {5}",
                                          laneConfig.LaneNbr, 
                                          this.mAnlagenShot.Nr, 
                                          this.mAnlagenShot.X, 
                                          this.mAnlagenShot.Y, 
                                          this.mAnlagenShot.Match,
                                          this.mAnlagenShot.ReseiveTime.ToString("HH:mm:ss.fff")));
                        }
                        ShotEventArgs args = new ShotEventArgs();
                        this.mAnlagenShot.Lane = laneConfig.LaneNbr.ToString(CultureInfo.InvariantCulture);
                        // No clone is made here: CheckDisagFiles already stored a fresh clone for
                        // this read, and handlers get that object, which is also the current
                        // mAnlagenShot.
                        args.Shot = this.mAnlagenShot;
                        args.Lane = laneConfig.LaneNbr.ToString(CultureInfo.InvariantCulture);
                        args.IP = laneConfig.LaneNbr.ToString(CultureInfo.InvariantCulture);
                        if (ShotReceiveEvent != null)
                        {
                           this.ShotReceiveEvent(this, args);
                        }
                     }
                  }

               }
               // Disag is polled every 50 ms, more often than ESA.
               if (Working)
                  mTimer = new System.Threading.Timer(OnTimerTick, this, 50, 0);
            }

            if (IsInBand)
            {
               // InBand has no per-lane configuration: one source is read, and its shots get Lane
               // and IP "1".
               if (CheckInBandFile())
               {
                  if (this.mAnlagenShot != null)
                  {

                     if (ConfigurationProvider.ActualConfig.Debug)
                     {
                        LoggerProvider.Log(string.Format("Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4} ReceiveTime: {5}",
                                       "1",
                                       this.mAnlagenShot.Nr,
                                       this.mAnlagenShot.X,
                                       this.mAnlagenShot.Y,
                                       this.mAnlagenShot.Match,
                                       this.mAnlagenShot.ReseiveTime.ToString("HH:mm:ss.fff")));
                     }
                     ShotEventArgs args = new ShotEventArgs();
                     mAnlagenShot.Lane = "1";
                     args.Shot = this.mAnlagenShot;
                     args.Lane = "1";
                     args.IP = "1";
                     if (ShotReceiveEvent != null)
                     {
                        this.ShotReceiveEvent(this, args);
                     }
                  }
               }
               // InBand is polled every 50 ms.
               if (Working)
                  mTimer = new System.Threading.Timer(OnTimerTick, this, 50, 0);
            }

            if (IsSeta)
            {
               if (CheckSetaFile())
               {
                  if (this.mAnlagenShot != null)
                  {

                     if (ConfigurationProvider.ActualConfig.Debug)
                     {
                        LoggerProvider.Log(string.Format("Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4} ReceiveTime: {5}",
                                       "1",
                                       this.mAnlagenShot.Nr,
                                       this.mAnlagenShot.X,
                                       this.mAnlagenShot.Y,
                                       this.mAnlagenShot.Match,
                                       this.mAnlagenShot.ReseiveTime.ToString("HH:mm:ss.fff")));
                     }
                     ShotEventArgs args = new ShotEventArgs();
                     mAnlagenShot.Lane = "1";
                     args.Shot = this.mAnlagenShot;
                     args.Lane = "1";
                     args.IP = "1";
                     if (ShotReceiveEvent != null)
                     {
                        this.ShotReceiveEvent(this, args);
                     }
                  }
               }
               // Seta is polled every 200 ms.
               if (Working)
                  mTimer = new System.Threading.Timer(OnTimerTick, this, 200, 0);
            }

            if (IsMegaLink)
            {
               // Collects the MegaLink lanes to query: the main line, the lanes of started Buli
               // and Tennis games, and the MegaLink ranges of a started final game, each LaneNbr
               // at most once. For example, MegaLinkLine 2, a started Buli lane 2 and a started
               // Tennis lane 4 give lanes 2 and 4.
               List<LaneConfig> tmplanes = new List<LaneConfig>();
               // A value of 0 means no main line is configured. A lane number that is missing from
               // MegaLinkLaneNbrs is not queried either.
               if (ConfigurationProvider.ActualConfig.MegaLinkLine != 0)
               {
                  var mainLane = ConfigurationProvider.ActualConfig.MegaLinkLaneNbrs.FirstOrDefault(n => n.LaneNbr == ConfigurationProvider.ActualConfig.MegaLinkLine);
                  if (mainLane != null)
                     tmplanes.Add(mainLane);
               }
               if (BuliGameProvider.ActualConfig.MegaLinkLane != 0 && BuliGameProvider.ActualConfig.IsStarted)
               {
                  var mainLane = ConfigurationProvider.ActualConfig.MegaLinkLaneNbrs.FirstOrDefault(n => n.LaneNbr == BuliGameProvider.ActualConfig.MegaLinkLane);
                  if (mainLane != null && tmplanes.All(n => n.LaneNbr != mainLane.LaneNbr))
                  {
                     tmplanes.Add(mainLane);
                  }
               }
               if (TennisGameProvider.ActualConfig.MegaLinkLane != 0 && TennisGameProvider.ActualConfig.IsStarted)
               {
                  var mainLane = ConfigurationProvider.ActualConfig.MegaLinkLaneNbrs.FirstOrDefault(n => n.LaneNbr == TennisGameProvider.ActualConfig.MegaLinkLane);
                  if (mainLane != null && tmplanes.All(n => n.LaneNbr != mainLane.LaneNbr))
                  {
                     tmplanes.Add(mainLane);
                  }
               }
               if (FinalGameProvider.ActualConfig.IsStarted)
               {
                  // Final-game ranges bring their own LaneConfig, so they do not need an entry in
                  // MegaLinkLaneNbrs.
                  foreach (var lane in FinalGameProvider.ActualConfig.RangeDatas.Where(n => n.IsMegaLink))
                  {
                     if (tmplanes.All(n => n.LaneNbr != lane.LaneConfig.LaneNbr))
                     {
                        tmplanes.Add(lane.LaneConfig);
                     }
                  }
               }
               // Each item returned for these lanes becomes one ShotReceiveEvent.
               var shots = this.MegaLinkProvider.GetNewShots(tmplanes);
               foreach (var megalinkItem in shots)
               {
                  ShotEventArgs args = new ShotEventArgs();
                  // The event carries a new AnlagenShot built from the item, with Time,
                  // ReseiveTime and HitTime all set to its timestamp. The shared field only has
                  // its Lane updated.
                  this.mAnlagenShot.Lane = megalinkItem.Lane.ToString();
                  args.Shot = new AnlagenShot { Lane = megalinkItem.Lane.ToString(), Nr = megalinkItem.Number, Match = megalinkItem.IsMatch, ReseiveTime = megalinkItem.Timestamp, HitTime = megalinkItem.Timestamp, Result = megalinkItem.Result, Time = megalinkItem.Timestamp, X = megalinkItem.X, Y = megalinkItem.Y };
                  args.Lane = megalinkItem.Lane.ToString();
                  args.IP = megalinkItem.Lane.ToString();
                  if (ShotReceiveEvent != null)
                  {
                     this.ShotReceiveEvent(this, args);
                  }

               }
               if (Working)
                  mTimer = new System.Threading.Timer(OnTimerTick, this, 500, 0);
            }
         }
         catch (Exception ex)
         {
            // The message and stack trace are logged only in debug mode; otherwise the failure is
            // silent.
            if (ConfigurationProvider.ActualConfig.Debug)
            {
               LoggerProvider.Log(ex.Message);
               LoggerProvider.Log(ex.StackTrace);
            }
            if (Working)
            {
               // mTimer may be the timer already disposed at the top of Check, and disposing it
               // again has no effect. Any timer a branch created before the exception is replaced,
               // so only this new 500 ms tick remains scheduled.
               if (mTimer != null)
                  mTimer.Dispose();
               mTimer = new System.Threading.Timer(OnTimerTick, this, 500, 0);
            }
         }
      }


      /// <summary>
      /// Reads the lane directory through FennozoEsaProvider. On success it converts the provider's
      /// shot in place to X/100 and -Y/100, so 250 and 120 become 2.5 and -1.2. It then stores a
      /// clone stamped with the current time. Exceptions are logged in debug mode and give false.
      /// </summary>
      private bool CheckESAFiles(string path, int lane)
      {
         try
         {
            bool retVal = FennozoEsaProvider.Read(path, lane);
            if (retVal)
            {
               FennozoEsaProvider.AnlagenShot.X /= 100.0;
               FennozoEsaProvider.AnlagenShot.Y /= 100.0;
               FennozoEsaProvider.AnlagenShot.Y *= -1;
               this.mAnlagenShot = this.FennozoEsaProvider.AnlagenShot.Clone();
               this.mAnlagenShot.ReseiveTime = DateTime.Now;
            }

            return retVal;
         }
         catch (Exception ex)
         {
            if (ConfigurationProvider.ActualConfig.Debug)
            {
               LoggerProvider.Log(ex.Message);
               LoggerProvider.Log(ex.StackTrace);
            }
         }
         return false;
      }
      /// <summary>
      /// Works like CheckESAFiles but reads the single file path passed in by Watcher_Changed, and
      /// it logs the whole exception object.
      /// </summary>
      private bool CheckESAFilesEx(string file, int lane)
      {
         try
         {
            bool retVal = FennozoEsaProvider.ReadFile(file, lane);
            if (retVal)
            {
               FennozoEsaProvider.AnlagenShot.X /= 100.0;
               FennozoEsaProvider.AnlagenShot.Y /= 100.0;
               FennozoEsaProvider.AnlagenShot.Y *= -1;
               this.mAnlagenShot = this.FennozoEsaProvider.AnlagenShot.Clone();
               this.mAnlagenShot.ReseiveTime = DateTime.Now;
            }

            return retVal;
         }
         catch (Exception ex)
         {
            if (ConfigurationProvider.ActualConfig.Debug)
            {
               LoggerProvider.Log(ex);
            }
         }
         return false;
      }
      /// <summary>
      /// InBand coordinates are only flipped vertically, not scaled, so a Y of 3.2 becomes -3.2.
      /// The clone is stamped with the current time.
      /// </summary>
      private bool CheckInBandFile()
      {
         try
         {
            bool retVal = InBandProvider.ReadFile();
            if (retVal)
            {
               this.InBandProvider.AnlagenShot.Y *= -1;
               this.mAnlagenShot = this.InBandProvider.AnlagenShot.Clone();

               this.mAnlagenShot.ReseiveTime = DateTime.Now;
            }
            return retVal;
         }
         catch (Exception ex)
         {
            if (ConfigurationProvider.ActualConfig.Debug)
            {
               LoggerProvider.Log(ex);
            }
         }
         return false;
      }

      /// <summary>
      /// Seta coordinates get the same treatment as InBand: Y is negated, no scaling is applied,
      /// and the receive time is set to now.
      /// </summary>
      private bool CheckSetaFile()
      {
         try
         {
            bool retVal = SetaProvider.ReadFile();
            if (retVal)
            {
               this.SetaProvider.AnlagenShot.Y *= -1;
               this.mAnlagenShot = this.SetaProvider.AnlagenShot.Clone();

               this.mAnlagenShot.ReseiveTime = DateTime.Now;
            }
            return retVal;
         }
         catch (Exception ex)
         {
            if (ConfigurationProvider.ActualConfig.Debug)
            {
               LoggerProvider.Log(ex);
            }
         }
         return false;
      }



      /// <summary>
      /// On a failed read it returns false at once and leaves mAnlagenShot unchanged. On success it
      /// scales X and Y by 1/100, negates Y and writes the lane onto the provider's shot before
      /// cloning it. ReseiveTime is not set here, so it keeps the value the provider reported,
      /// which Check logs.
      /// </summary>
      private bool CheckDisagFiles(string path, int laneNbr)
      {
         try
         {
            bool retVal = DisagProvider.Read(path, laneNbr);
            if (retVal)
            {
               if ((AnlagenProvider != null) && !AnlagenProvider.IsConnected)
               {
                  AnlagenProvider.IsConnected = true;
               }
            }
            else
            {
               return retVal;
            }

            this.DisagProvider.AnlagenShot.X /= 100.0;
            this.DisagProvider.AnlagenShot.Y /= 100.0;
            this.DisagProvider.AnlagenShot.Y *= -1;
            this.DisagProvider.AnlagenShot.Lane = laneNbr.ToString(CultureInfo.InvariantCulture);
            this.mAnlagenShot = this.DisagProvider.AnlagenShot.Clone();

            return retVal;
         }
         catch (Exception ex)
         {
            if (ConfigurationProvider.ActualConfig.Debug)
            {
               LoggerProvider.Log(ex.Message);
               LoggerProvider.Log(ex.StackTrace);
            }
         }
         return false;
      }

      /// <summary>
      /// Timer callback on a thread-pool thread. Any exception that escapes Check is discarded
      /// here; Check's own catch already handles rescheduling.
      /// </summary>
      private static void OnTimerTick(object obj)
      {
         try
         {
            AnlagenWorker worker = obj as AnlagenWorker;
            if (worker != null)
            {
               worker.Check();
            }
         }
         catch
         {


         }

      }






      #region IDisposable Members

      /// <summary>
      /// Dispose Method
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Dispose Method
      /// </summary>
      /// <param name="disposing"></param>
      protected void Dispose(bool disposing)
      {
         // Releases the providers, stops the polling chain and turns off and disposes every ESA
         // watcher.
         if (disposing)
         {
            if (this.IrosaCommunicationProvider != null)
            {
               this.IrosaCommunicationProvider = null;
            }
            if (this.BravorioProvider != null)
            {
               this.BravorioProvider.Dispose();
               this.BravorioProvider = null;
            }
            if (this.BravorioApiProvider != null)
            {
               this.BravorioApiProvider.Stop();
               this.BravorioApiProvider.Dispose();
               this.BravorioApiProvider = null;
            }
            if (mStopWorker != null)
            {
               mStopWorker.Close();
               mStopWorker.Dispose();
               mStopWorker = null;
            }
            // Working is cleared before the timer is disposed, so a tick that is already running
            // does not schedule another one.
            this.Working = false;
            if (MeytonProvider != null)
            {
               MeytonProvider.Dispose();
               MeytonProvider = null;
            }
            if (this.mTimer != null)
            {
               this.mTimer.Dispose();
               this.mTimer = null;
            }
            if (mWatcherList != null && mWatcherList.Any())
            {
               foreach (var watcher in mWatcherList)
               {
                  watcher.EnableRaisingEvents = false;
                  watcher.Dispose();
               }
               mWatcherList.Clear();
            }

         }
      }

      #endregion
   }
}
