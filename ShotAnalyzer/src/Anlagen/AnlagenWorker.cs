/*
 * Drives one shot source at a time. A Set method picks ESA, Disag, Bravorio or Meyton by setting
 * that flag and clearing the other three, then builds the reader for that source. Bravorio and
 * Meyton push their shots, which the private handlers pass on with the worker as sender; ESA and
 * Disag are polled instead. DoWork must come after a Set call, because it starts polling only if
 * IsESA or IsDisag is already true; it then blocks until StopWorker is signalled. Each polling
 * tick calls Check, which receives each shot from CheckESAFiles or CheckDisagFiles through the
 * shared mAnlagenShot field.
 */
using ShotAnalyzer.BE;
using ShotAnalyzer.Anlagen.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.Net.NetworkInformation;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Anlagen
{
    /// <summary>
    /// Polls ESA or Disag lanes on a one-shot timer and forwards shots from Meyton and Bravorio sources
    /// as events. Only one source kind is active at a time.
    /// </summary>
    public sealed class AnlagenWorker : IDisposable
    {
        

        #region events

        /// <summary>
        /// Raised for ESA, Disag and Bravorio shots. Meyton shots use MeytonReseiveShot instead.
        /// </summary>
        public event ShotHandler ShotReceiveEvent;

        /// <summary>
        /// Raised for each Meyton shot that MeytonReceiveShot passes on, with the worker as sender.
        /// </summary>
        public event MeytonEvent MeytonReseiveShot;

        /// <summary>
        /// Passed on from the IsConnected event of whichever Bravorio client SetBravorio created.
        /// </summary>
        public event ConnectedToBravorioData BravorioIsConnected;

        /// <summary>
        /// Passed on from the Reconnect event of whichever Bravorio client SetBravorio created.
        /// </summary>
        public event ConnectedToBravorioData BravorioReConnect;
        #endregion

        #region members
        #endregion

        #region properties

        /// <summary>
        /// Check creates the next polling timer only while this is true; it starts true and Dispose
        /// clears it.
        /// </summary>
        public bool Working
        {
            get { return mWorking; }
            set { mWorking = value; }
        }

        /// <summary>
        /// DoWork blocks on this event, so setting it ends DoWork; it is null until DoWork creates
        /// it.
        /// </summary>
        public System.Threading.AutoResetEvent StopWorker
        {
            get { return mStopWorker; }
        }

        public bool IsESA
        {
            get { return mIsESA; }
        }

        public bool IsMeyton
        {
            get { return mIsMeyton; }
        }

        public bool IsDisag
        {
            get { return mIsDisag; }
        }

        public bool IsBravorio
        {
            get { return mIsBravorio; }
        }


        #endregion

        #region ctor

        public AnlagenWorker()
        {
        }

        #endregion ctor

        #region Dtor

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the Bravorio, BravorioAPI and Meyton readers, the stop event and the timer, and
        /// sets each field to null, so a second call finds nothing left to dispose.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mBravorio != null)
                {
                    mBravorio.Dispose();
                    mBravorio = null;
                }

                if (mBravorioAPI != null)
                {
                    mBravorioAPI.Dispose();
                    mBravorioAPI = null;
                }

                if (mStopWorker != null)
                {
                    mStopWorker.Close();
                    mStopWorker.Dispose();
                    mStopWorker = null;
                }

                // Cleared before the timer is disposed, so a Check already running on a timer
                // thread does not create a new timer.
                Working = false;
                if (mMeyton != null)
                {
                    mMeyton.Dispose();
                    mMeyton = null;
                }

                if (mTimer != null)
                {
                    mTimer.Dispose();
                    mTimer = null;
                }
            }
        }

        #endregion Dtor

        #region - public Functions -

        /// <summary>
        /// Runs on the calling thread until stopped. Every call creates a new stop event, so
        /// StopWorker must be read after DoWork has started; an instance read earlier is not the
        /// one DoWork waits on.
        /// </summary>
        public void DoWork()
        {
            mStopWorker = new AutoResetEvent(false);
            mStopWorker.Reset();
            // Only the polled sources need the timer; the Meyton and Bravorio readers were already
            // wired by their Set method.
            if (IsDisag || IsESA)
            {
                StartWatcher();
            }

            // Blocks until another thread calls Set on StopWorker; the source readers and the
            // timer are disposed afterwards.
            mStopWorker.WaitOne();
            mStopWorker.Close();

            if (mMeyton != null)
            {
                mMeyton.Dispose();
            }

            if (mBravorio != null)
            {
                mBravorio.Dispose();
            }

            if (mBravorioAPI != null)
            {
                mBravorioAPI.Dispose();
            }

            if (mTimer != null)
            {
                mTimer.Dispose();
            }
        }

        /// <summary>
        /// Selects ESA polling. Check reads the lanes listed in ESALaneNbrs through the ESA reader
        /// created here.
        /// </summary>
        public void SetESA()
        {
            mIsESA = true;
            mIsMeyton = false;
            mIsDisag = false;
            mIsBravorio = false;

            mESA = new Fennozo_ESA();
        }

        /// <summary>
        /// Selects Disag polling. Check takes the lanes and their directories from DisagLaneNbrs.
        /// </summary>
        public void SetDisag(string path, int linie)
        {
            mIsESA = false;
            mIsMeyton = false;
            mIsDisag = true;
            mIsBravorio = false;

            mDisag = new Disag();
        }

        /// <summary>
        /// Selects Bravorio. When BravorioPerBravorioAPI is set, the API client is wired and
        /// started, and no lane list is built; otherwise a Bravorio reader gets the lanes to watch
        /// and its events are wired.
        /// </summary>
        public void SetBravorio()
        {
            mIsESA = false;
            mIsMeyton = false;
            mIsDisag = false;
            mIsBravorio = true;

            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioPerBravorioAPI)
            {
                mBravorioAPI = new BravorioAPI();
                mBravorioAPI.NewShotEvent += new FennozoEvent(BravorioReceiveShot);
                mBravorioAPI.IsConnected += new ConnectedToBravorioData(IsConnectedToBravorioData);
                mBravorioAPI.Reconnect += new ConnectedToBravorioData(ReconnectToBravorioData);
                mBravorioAPI.Start();
                return;
            }

            mBravorio = new Bravorio();            
            // The configured BravorioLine is always watched. The game lane is added only if it parses
            // and is not already in the list.
            mBravorio.Lanes.Add(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLine);

            if(!String.IsNullOrEmpty(ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane))
            {
                int intValue = -1;
                // Example: BravorioLine 3 and game lane "5" give lanes 3 and 5, while game lane
                // "3" or "x" leaves only lane 3.
                if (Int32.TryParse(ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane, out intValue) && !mBravorio.Lanes.Contains(intValue))
                {
                    mBravorio.Lanes.Add(intValue);
                }

                // When preview is active, the list built above is replaced with BravorioLaneNbrs,
                // which applies only if a game lane is set.
                if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                {
                    mBravorio.Lanes = new List<int>();
                    foreach (String laneStr in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs)
                    {
                        intValue = -1;
                        // Duplicates and entries that do not parse are skipped, so "1", "2", "2",
                        // "a" give lanes 1 and 2.
                        if (Int32.TryParse(laneStr, out intValue) && !mBravorio.Lanes.Contains(intValue))
                        {
                            mBravorio.Lanes.Add(intValue);
                        }
                    }
                }
            }

            // Both Bravorio clients feed the same handlers, so subscribers get the same events
            // whichever client is used.
            mBravorio.NewShotEvent += new FennozoEvent(BravorioReceiveShot);
            mBravorio.IsConnected += new ConnectedToBravorioData(IsConnectedToBravorioData);
            mBravorio.Reconnect += new ConnectedToBravorioData(ReconnectToBravorioData);
        }

        /// <summary>
        /// Selects Meyton and starts receiving at once on the named network device from the listed
        /// source addresses, so MeytonReseiveShot can fire before DoWork is called.
        /// </summary>
        public void SetMeyton(List<string> iplist, String NetworkDeviceName)
        {
            mIsESA = false;
            mIsMeyton = true;
            mIsDisag = false;
            mIsBravorio = false;

            mMeyton = new Meyton();
            mMeyton.SourceIPList = iplist;
            mMeyton.SourcePort = 49497;

            mMeyton.ReceiveShot += new MeytonEvent(MeytonReceiveShot);

            mMeyton.StartReceive(NetworkDeviceName);
        }

        #endregion - public Functions -

        #region - private Functions -

        /// <summary>
        /// Passes the shot on with the worker as sender; nothing is raised when there are no
        /// subscribers.
        /// </summary>
        private void MeytonReceiveShot(object sender, ShotEventArgs e)
        {
            if (this.MeytonReseiveShot != null)
            {
              this.MeytonReseiveShot(this, e);
            }
        }

        /// <summary>
        /// Bravorio shots go out through ShotReceiveEvent, the same event the polled sources use.
        /// </summary>
        private void BravorioReceiveShot(object sender, ShotEventArgs e)
        {
            if (this.ShotReceiveEvent != null)
            {
                this.ShotReceiveEvent(this, e);
            }
        }

        private void IsConnectedToBravorioData(object sender, EventArgs e)
        {
            if (this.BravorioIsConnected != null)
            {
                this.BravorioIsConnected(this, e);
            }
        }

        private void ReconnectToBravorioData(object sender, EventArgs e)
        {
            if (this.BravorioReConnect != null)
            {
                this.BravorioReConnect(this, e);
            }
        }

        private void StartWatcher()
        {
            // A due time of 50 ms with period 0 fires the timer once. Check creates the next timer
            // only when it finishes, so ticks never overlap.
            mTimer = new Timer(OnTimerTick, this, 50, 0);
        }

        /// <summary>
        /// Runs on a timer thread. It disposes the timer that fired, reads every active lane of the
        /// current source, raises ShotReceiveEvent for each lane that returns a new shot, and
        /// schedules the next tick.
        /// </summary>
        public void Check()
        {
            try
            {
                // The current timer is disposed first. If an exception occurs before the re-arm
                // below, the catch re-arms it while Working is set.
                mTimer.Dispose();

                ShotEventArgs shotEventArgs;

                if (IsESA)
                {                    
                    foreach (LaneConfig item in ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALaneNbrs)
                    {
                        // && binds tighter than ||. A lane is read if it is the configured
                        // ESALine, the Buli game's ESA lane while that game is started, or the
                        // tennis game's ESA lane while that game is started. Example: with ESALine
                        // 1 and a stopped Buli game on lane 4, only lane 1 is read.
                        if (item.LaneNbr == ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALine ||
                            item.LaneNbr == ProviderFactory.Instance.BuliGameProvider.ActualConfig.ESALane &&
                            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsStarted ||
                            item.LaneNbr == ProviderFactory.Instance.TennisGameProvider.ActualConfig.ESALane &&
                            ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsStarted)
                        {
                            // mAnlagenShot is replaced only when CheckESAFiles reports a new shot,
                            // so a false result sends nothing for this lane.
                            if (CheckESAFiles(item.LaneDetail, item.LaneNbr) && mAnlagenShot != null)
                            {
                                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                                {
                                    ProviderFactory.Instance.LoggerProvider.Log(string.Format("Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4}", item.LaneNbr, mAnlagenShot.Nr, mAnlagenShot.X, mAnlagenShot.Y, mAnlagenShot.Match));
                                }

                                shotEventArgs = new ShotEventArgs();
                                // The same shot object goes to subscribers with its Lane
                                // overwritten. IP carries the lane number, because file-based
                                // sources have no address.
                                mAnlagenShot.Lane = item.LaneNbr.ToString(CultureInfo.InvariantCulture);
                                shotEventArgs.Shot = mAnlagenShot;
                                shotEventArgs.Lane = item.LaneNbr.ToString(CultureInfo.InvariantCulture);
                                shotEventArgs.IP = item.LaneNbr.ToString(CultureInfo.InvariantCulture);

                                if (ShotReceiveEvent != null)
                                {
                                    ShotReceiveEvent(this, shotEventArgs);
                                }
                            }
                        }
                    }

                    if (Working)
                    {
                        // ESA lanes are polled again after 500 ms.
                        mTimer = new Timer(OnTimerTick, this, 500, 0);
                    }
                }

                if (IsDisag)
                {
                    ShotEventArgs shotEventArgs2;
                    foreach (LaneConfig item in ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLaneNbrs)
                    {
                        // Same lane choice as for ESA, using the Disag line and lane settings.
                        if (item.LaneNbr == ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLine ||
                            item.LaneNbr == ProviderFactory.Instance.BuliGameProvider.ActualConfig.DisagLane &&
                            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsStarted ||
                            item.LaneNbr == ProviderFactory.Instance.TennisGameProvider.ActualConfig.DisagLane &&
                            ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsStarted)
                        {
                            if (CheckDisagFiles(item.LaneDetail, item.LaneNbr) && mAnlagenShot != null)
                            {
                                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                                {
                                    ProviderFactory.Instance.LoggerProvider.Log(string.Format("Lane: {0} Nbr: {1} X: {2} Y: {3} Match: {4} ReceiveTime: {5}", item.LaneNbr, mAnlagenShot.Nr, mAnlagenShot.X, mAnlagenShot.Y, mAnlagenShot.Match, mAnlagenShot.ReseiveTime.ToString("HH:mm:ss.fff")));
                                }

                                shotEventArgs2 = new ShotEventArgs();
                                mAnlagenShot.Lane = item.LaneNbr.ToString(CultureInfo.InvariantCulture);
                                shotEventArgs2.Shot = mAnlagenShot;
                                shotEventArgs2.Lane = item.LaneNbr.ToString(CultureInfo.InvariantCulture);
                                shotEventArgs2.IP = item.LaneNbr.ToString(CultureInfo.InvariantCulture);

                                if (ShotReceiveEvent != null)
                                {
                                    ShotReceiveEvent(this, shotEventArgs2);
                                }
                            }
                        }
                    }

                    if (Working)
                    {
                        // Disag lanes are polled again after 50 ms.
                        mTimer = new Timer(OnTimerTick, this, 50, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                {
                    ProviderFactory.Instance.LoggerProvider.Log(ex.Message);
                    ProviderFactory.Instance.LoggerProvider.Log(ex.StackTrace);
                }

                if (Working && (IsESA || IsDisag))
                {
                    // Sets the next tick with the active source's interval, so one failing tick
                    // does not end polling.
                    mTimer = new Timer(OnTimerTick, this, IsESA ? 500 : 50, 0);
                }
            }
        }

        /// <summary>
        /// Returns true only when the ESA reader reports a new shot for the lane. Exceptions are
        /// logged in debug mode and give false, so the lane is skipped for this tick.
        /// </summary>
        private bool CheckESAFiles(string path, int lane)
        {
            try
            {
                bool fileTimeStamp = mESA.Read(path, lane);
                if (fileTimeStamp)
                {
                    // Divides the reader's coordinates by 100 and flips the sign of Y: X 250, Y
                    // -120 become X 2.5, Y 1.2.
                    mESA.AnlagenShot.X /= 100;
                    mESA.AnlagenShot.Y /= 100;
                    mESA.AnlagenShot.Y *= -1;
                    mAnlagenShot = mESA.AnlagenShot;
                    // ESA shots are stamped with the local time at which they were received.
                    mAnlagenShot.ReseiveTime = DateTime.Now;
                }

                return fileTimeStamp;
            }
            catch (Exception ex)
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                {
                    ProviderFactory.Instance.LoggerProvider.Log(ex.Message);
                    ProviderFactory.Instance.LoggerProvider.Log(ex.StackTrace);
                }
            }
            
            return false;
        }

        /// <summary>
        /// Disag.Read rethrows its exceptions. They are caught and logged here, and the lane counts
        /// as having no new shot.
        /// </summary>
        private bool CheckDisagFiles(string path, int laneNbr)
        {
            try
            {
                bool newShot = mDisag.Read(path, laneNbr);
                if (newShot)
                {
                    // Scales in place the object Disag also keeps as the lane's last shot, and
                    // Disag compares later reads against these scaled values. The receive time
                    // keeps the log timestamp.
                    mDisag.AnlagenShot.X /= 100;
                    mDisag.AnlagenShot.Y /= 100;
                    mDisag.AnlagenShot.Y *= -1;
                    mDisag.AnlagenShot.Lane = laneNbr.ToString(CultureInfo.InvariantCulture);

                    mAnlagenShot = mDisag.AnlagenShot;                    
                }

                return newShot;                
            }
            catch (Exception ex)
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                {
                    ProviderFactory.Instance.LoggerProvider.Log(ex.Message);
                    ProviderFactory.Instance.LoggerProvider.Log(ex.StackTrace);
                }
            }

            return false;                     
        }

        /// <summary>
        /// Static callback that receives the worker as the timer state. All exceptions are
        /// swallowed, so none escapes on the timer thread.
        /// </summary>
        private static void OnTimerTick(object obj)
        {
            try
            {
                AnlagenWorker sm = obj as AnlagenWorker;
                if (sm != null)
                {
                    sm.Check();
                }
            }
            catch { }
        }

        #endregion - private Functions -

        #region - Members -

        /// <summary>
        /// Holds the result of the last successful CheckESAFiles or CheckDisagFiles call; Check
        /// reads it right after that call.
        /// </summary>
        private AnlagenShot mAnlagenShot = new AnlagenShot();
        /// <summary>
        /// Starts true, so polling keeps rescheduling until Working is set to false.
        /// </summary>
        private bool mWorking = true;
        private AutoResetEvent mStopWorker;
        private Fennozo_ESA mESA;
        private bool mIsESA = false;
        private Disag mDisag;
        private bool mIsDisag = false;
        private bool mIsMeyton = false;
        private Meyton mMeyton;
        private bool mIsBravorio = false;
        private Bravorio mBravorio;
        private BravorioAPI mBravorioAPI;

        private System.Threading.Timer mTimer;

        #endregion - Members -
    }
}
