using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ShotAnalyzer.Anlagen;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;

namespace ShotAnalyzer.BLL
{
    /// <summary>
    /// OnlineFeedBackProvider für direktes feedback.
    /// </summary>
    public class OnlineFeedBackProvider : IDisposable
    {
        #region Public Events

        /// <summary>
        /// OnStart-Event wenn angefangen wird.
        /// </summary>
        public event StartOnlineFeedback OnStart;
        /// <summary>
        /// OnReceive-Event wenn von der Anlage Daten und Schussdaten erhalten wird.
        /// </summary>
        public event ReceiveOnlineFeedback OnReceive;
        /// <summary>
        /// OnEnd wenn angehalten wird.
        /// </summary>
        public event StopOnlineFeedback OnEnd;

        #endregion Public Events

        #region Fields

        /// <summary>
        /// ThreadStop-Object
        /// </summary>
        private object mLockObject = new object();
        /// <summary>
        /// Guards only TempConfig, so GetActualConfig never waits on the Feedbacks and
        /// CalcFeedbacks lock held during a tick.
        /// </summary>
        private object mLockTempObject = new object(); 

        /// <summary>
        /// Für Berechnung
        /// </summary>
        private bool stopCopy;
        /// <summary>
        /// Startflag
        /// </summary>
        private bool mStart;
        /// <summary>
        /// AutoResetEvent zum Stoppen
        /// </summary>
        private AutoResetEvent mStopWorker;
        /// <summary>
        /// Timer für das anfahren der Kurve.
        /// </summary>
        private System.Threading.Timer mTimer;
        /// <summary>
        /// Thread für die Berechnung
        /// </summary>
        private Thread mCalcThread;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Default-Konstruktor
        /// </summary>
        public OnlineFeedBackProvider()
        {
            // CalcFeedbacks stays null until StartRecord, so GetCalcFeedbackArrays throws if
            // called before the first start.
            Feedbacks = new HashSet<Feedback>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Getter/Setter für CalcFeedbacks
        /// </summary>
        public List<Feedback> CalcFeedbacks { get; set; }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate while the timer thread
        /// keeps adding and pruning.
        /// </summary>
        public List<Feedback> GetCalcFeedbackArrays()
        {
            lock (mLockObject)
            {
                return this.CalcFeedbacks.ToList();
            }
        }

        /// <summary>
        /// Gets or sets Feedbacks.
        /// </summary>
        public HashSet<Feedback> Feedbacks { get; set; }

        /// <summary>
        /// Input
        /// </summary>
        public RubyInput Input { get; set; }

        /// <summary>
        /// Output
        /// </summary>
        public RubyOutput Output { get; set; }

        /// <summary>
        /// Setting-Object, alle Variables von Ruby Scripting
        /// </summary>
        public RubyConfig Config { get; set; }
        /// <summary>
        /// Snapshot of Config after the last script run, handed out through GetActualConfig while
        /// Config itself may be changing.
        /// </summary>
        private RubyConfig TempConfig { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// StartRecorden
        /// </summary>
        public void StartRecord()
        {
            // A second start while running is ignored, so only one calc thread and one timer chain
            // exist.
            if (mStart)
            {
                return;
            }

            // Fresh collections per session, so values from a previous recording never reach the
            // script.
            Feedbacks = new HashSet<Feedback>();
            CalcFeedbacks = new List<Feedback>();
            Input = new RubyInput();
            Output = new RubyOutput();

            mStart = true;

            // Created before the thread starts, so a stop issued right after this call is kept.
            lock (mLockObject)
            {
                mStopWorker = new AutoResetEvent(false);
            }

            // The thread itself only waits for the stop signal; the work runs on timer callbacks
            // started from it.
            mCalcThread = new Thread(DoWork);
            mCalcThread.Start(this);
        }

        /// <summary>
        /// Stopprocess.
        /// </summary>
        public void StopRecord()
        {
            // Cleared before signalling, so a tick already running sees it and does not reschedule
            // its timer.
            mStart = false;

            // mStopWorker is created by StartRecord, so it is null only before the first start.
            if (mStopWorker != null)
            {
                try
                {
                    mStopWorker.Set();
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Fügt ein Schuss zur Liste hinzu. Löscht uch alle Elridex-Schuss-Daten,
        /// die noch nicht berechnet worden sind. Bereits Berechnete Werte, erhält man aus
        /// Feedbacks mit IsPrecleculcation == False. Nach einem Folge-Schuss werden 
        /// auch die alten Werte gelöscht.
        /// </summary>
        /// <param name="et">Schussdaten</param>
        public void AddElridex(ElementTrace et)
        {
            lock (mLockObject)
            {
                // Drops older precalculated elridex entries before adding the new shot, so only the
                // newest uncalculated trace remains.
                this.Feedbacks.RemoveWhere(n => n.IsElridex && n.IsPrecalculation);
            }

            Feedback feedback = new Feedback
            {
                Time = et.Time,
                IsElridex = true,
                Values = 
                {
                    [0] = Math.Round(et.AnlagenShot != null ? et.AnlagenShot.X : et.X, 2),
                    [1] = Math.Round(et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y, 2),
                    [2] = et.Trigger
                }
            };

            lock (mLockObject)
            {
                this.Feedbacks.Add(feedback);
                // Keeps a two-minute window measured from the new entry's time, not from the
                // clock; an entry older by exactly two minutes stays.
                this.Feedbacks.RemoveWhere(n => (feedback.Time.Subtract(n.Time).TotalMinutes) > 2d);
            }
        }
        
        /// <summary>
        /// Fügt ein Sensorarray zur Liste hinzu, löscht alle Daten,
        /// die älter als zwei Minuten sind.
        /// </summary>
        /// <param name="array">Sensorarray</param>
        public void AddPhysicalValues(SensorData array)
        {
            Feedback feedback = new Feedback
            {
                Time = array.Time,
                IsSensor = true
            };

            // Each sensor channel gets a block of six slots starting at index 3, e.g. channel 2
            // starts at 3 + 2*6 = 15. A channel with more than six values spills into the next
            // block, and channels beyond the array length throw.
            int index = 0;
            foreach (KeyValuePair<int, List<int>> keyValuePair in array.Datas)
            {
                Array.Copy(keyValuePair.Value.ToArray(), 0, feedback.Values, 3 + (index * 6), keyValuePair.Value.Count);
                ++index;
            }

            lock (mLockObject)
            {
                this.Feedbacks.Add(feedback);
                this.Feedbacks.RemoveWhere(n => (feedback.Time.Subtract(n.Time).TotalMinutes) > 2d);
            }
        }

        #endregion Public Methods
                
        #region Private Methods

        /// <summary>
        /// Thread-Target für den Timer
        /// </summary>
        /// <param name="param"></param>
        private void DoWork(object param)
        {
            OnlineFeedBackProvider provider = param as OnlineFeedBackProvider;
            if (provider == null)
            {
                return;
            }

            // The event made by StartRecord for this session; this thread keeps its own reference
            // and releases only that one.
            AutoResetEvent stopWorker = provider.mStopWorker;

            // Called on this instance, not on provider; both are the same object because
            // StartRecord passes this.
            this.StartCalc();

            try
            {
                // Blocks until StopRecord sets the event; the timer chain runs meanwhile.
                stopWorker.WaitOne();
                stopWorker.Close();
            }
            catch (Exception)
            {
            }
            
            if (provider.OnEnd != null)
            {
                provider.OnEnd(provider, provider.Config);
            }

            // Disposes the current timer; a tick already running may still create one more timer,
            // but since mStart is false the chain then ends. A newer session's timer is left alone.
            lock (provider.mLockObject)
            {
                if ((provider.mStopWorker == null || provider.mStopWorker == stopWorker) && provider.mTimer != null)
                {
                    provider.mTimer.Dispose();
                    provider.mTimer = null;
                }
            }
        }

        /// <summary>
        /// Startet den Timer
        /// </summary>
        private void StartCalc()
        {
            this.stopCopy = false;
            // Asks the compiled script for a fresh config each start; if no script is loaded this
            // is an empty RubyConfig.
            this.Config = ProviderFactory.Instance.RoslynProvider.GetRubyConfig();
            this.SetTempConfig(this.Config);

            if (OnStart != null)
            {
                OnStart(this, this.Config);
            }

            // One-shot timer, 10 ms delay, no period; each tick creates its successor, so ticks
            // never overlap.
            mTimer = new Timer(OnTimerTick, this, 10, 0);
        }
        /// <summary>
        /// Setzt das Temporär Object
        /// </summary>
        /// <param name="tmp">Neues Object</param>
        private void SetTempConfig(RubyConfig tmp)
        {
            lock (mLockTempObject)
            {
                this.TempConfig = tmp;
            }
        }
        /// <summary>
        /// Gibt das aktuelle RubyConfig zurück
        /// </summary>
        /// <returns></returns>
        public RubyConfig GetActualConfig()
        {
            lock (mLockTempObject)
            {
                return this.TempConfig;
            }
        }
        
        /// <summary>
        /// Timer-Tick der direktes feedback erzeugt
        /// </summary>
        /// <param name="obj"></param>
        private static void OnTimerTick(object obj)
        {
            try
            {
                OnlineFeedBackProvider provider = obj as OnlineFeedBackProvider;
                if (provider == null)
                {
                    return;
                }

                // Disposes the timer that fired this tick, since a new one is created at the end.
                if (provider.mTimer != null)
                {
                    provider.mTimer.Dispose();
                }

                // Read without the lock; with nothing recorded it only reschedules and waits.
                if (provider.Feedbacks.Count == 0)
                {
                    if (provider.mStart)
                    {
                        provider.mTimer = new Timer(OnTimerTick, provider, 10, 0);
                    }
                    return;
                }

                // Starts from the Feedback defaults for every slot; only slots filled below
                // change.
                Feedback feedback = new Feedback {Time = DateTime.Now};

                #region Get ElridexFeedback

                List<Feedback> list;

                lock (provider.mLockObject)
                {
                    // Takes the two newest entries in ascending order, so Last() is always the
                    // newest.
                    list =
                        provider.Feedbacks.Where(n => n.IsElridex)
                            .OrderByDescending(n => n.Time)
                            .Take(2)
                            .OrderBy(n => n.Time)
                            .ToList();
                }

                // With a single shot its x and y are copied only if both are finite; with two
                // shots they are copied unchecked.
                if (list.Count == 1)
                {
                    Double x = list.Last().Values[0];
                    Double y = list.Last().Values[1];

                    if (!Double.IsInfinity(x) && !Double.IsNaN(x) && !Double.IsPositiveInfinity(x) &&
                        !Double.IsPositiveInfinity(x) && !Double.IsInfinity(y) && !Double.IsNaN(y) &&
                        !Double.IsPositiveInfinity(y) && !Double.IsPositiveInfinity(y))
                    {
                        Array.Copy(list.Last().Values, 0, feedback.Values, 0, 3);
                    }
                }

                if (list.Count == 2)
                {
                    var last = list.Last();

                    feedback.Values[0] = last.Values[0];
                    feedback.Values[1] = last.Values[1];
                    feedback.Values[2] = last.Values[2];
                }

                #endregion Get ElridexFeedback

                #region Get SensorData Feedback

                lock (provider.mLockObject)
                {
                    list =
                        provider.Feedbacks.Where(n => n.IsSensor)
                            .OrderByDescending(n => n.Time)
                            .Take(2)
                            .OrderBy(n => n.Time)
                            .ToList();
                }

                if (list.Count == 1)
                {
                    // Slots 3 to 38 hold the sensor blocks, six blocks of six.
                    Array.Copy(list.Last().Values, 3, feedback.Values, 3, 36);
                }

                if (list.Count == 2)
                {
                    var last = list.Last();
                    for (int i = 3; i < 39; i++)
                    {
                        feedback.Values[i] = last.Values[i];
                    }
                }

                #endregion Get SensorData Feedback

                // Runs the script only if at least one slot holds a real finite value rather than
                // Double.MaxValue.
                if (feedback.Values.Any(n => Math.Abs(n - Double.MaxValue) > 0 && !Double.IsInfinity(n) && !Double.IsNegativeInfinity(n) && !Double.IsPositiveInfinity(n) && !Double.IsNaN(n)))
                {
                    // The script writes its results back into feedback.Values, so the array is
                    // read again after this call.
                    ProviderFactory.Instance.RoslynProvider.Run(feedback, provider, provider.Config);
                    lock (provider.mLockObject)
                    {
                        provider.CalcFeedbacks.Add(feedback);
                        // Calculated values are kept for 180000 ms, i.e. three minutes, counted
                        // from this tick's time.
                        provider.CalcFeedbacks.RemoveAll(n => feedback.Time.Subtract(n.Time).TotalMilliseconds > 180000);
                    }
                    // Copy, so readers of GetActualConfig do not see the next script run modify
                    // the object.
                    provider.SetTempConfig(provider.Config.Copy());

                    // The last four slots are the tone outputs: frequency, left volume, right
                    // volume and amplitude. Double.MaxValue means leave the current setting
                    // unchanged.
                    if (feedback.Values[feedback.Values.Length - 4] != Double.MaxValue)
                        ProviderFactory.Instance.SoundProvider.Frequence = (float)feedback.Values[feedback.Values.Length - 4];
                    if (feedback.Values[feedback.Values.Length - 3] != Double.MaxValue)
                        ProviderFactory.Instance.SoundProvider.LeftVolume = (float)feedback.Values[feedback.Values.Length - 3];
                    if (feedback.Values[feedback.Values.Length - 2] != Double.MaxValue)
                        ProviderFactory.Instance.SoundProvider.RightVolume = (float)feedback.Values[feedback.Values.Length - 2];
                    if (feedback.Values[feedback.Values.Length - 1] != Double.MaxValue)
                        ProviderFactory.Instance.SoundProvider.Amplitude = (short)feedback.Values[feedback.Values.Length - 1];
                }

                // On an exception this is skipped, so a failing tick ends the timer chain for this
                // session.
                if (provider.mStart)
                {
                    provider.mTimer = new Timer(OnTimerTick, provider, 10, 0);
                }
            }
            catch (Exception ex)
            {
                ProviderFactory.Instance.LoggerProvider.Log(ex.Message);
                ProviderFactory.Instance.LoggerProvider.Log(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    ProviderFactory.Instance.LoggerProvider.Log(ex.InnerException.Message);
                    ProviderFactory.Instance.LoggerProvider.Log(ex.InnerException.StackTrace);
                }
            }
        }

        #endregion Private Methods
               
        #region IDisposable Members

        /// <summary>
        /// Disposed alles.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Genericimplementierung
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            // A running recording is stopped first, which ends the timer chain and the calc
            // thread; then the stop event is released.
            if (disposing)
            {
                StopRecord();
            }

            if (disposing && mStopWorker != null)
            {
                mStopWorker.Close();
                mStopWorker.Dispose();
                mStopWorker = null;
            }
        }

        #endregion IDisposable Members
    }
}
