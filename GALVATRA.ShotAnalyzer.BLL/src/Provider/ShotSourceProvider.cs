/*
 * Collects shots into a numbered store, Shots, keyed from 1 upward, where each entry holds the
 * trace points recorded for that shot. AddShot takes a single shot from a scoring system, attaches
 * sensor samples and webcam frames from time windows around it, runs CalcProvider's measurements
 * and files it in Shots or, for a foreign lane, in OtherShots. A recorded trace arrives in two
 * steps, Step1Completed with the trace points and Step2Completed with the matching AnlagenShot, in
 * either order. Once both have arrived, MergeRecordSteps picks the scored trace, enriches and
 * stores the record, raises RecordCompleted and clears the record state through StartRecord.
 * StartMatch is shared by both paths and marks when match shooting began.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Point = System.Windows.Point;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// Derives from BaseProvider, which supplies the LoggerProvider and ConfigurationProvider used
    /// throughout; the other providers come in through the constructor.
    /// </summary>
    public class ShotSourceProvider : BaseProvider
    {
        #region Variables
        /// <summary>
        /// Raised synchronously at the end of MergeRecordSteps; an exception thrown by a handler is
        /// caught and logged there, and the record state is still cleared afterwards.
        /// </summary>
        public RecordCompletedHandler RecordCompleted = null;

        /// <summary>
        /// Trace points of the record in progress, set by Step1Completed and cleared by
        /// StartRecord.
        /// </summary>
        private List<ElementTrace> _mRecordDatas = null;

        /// <summary>
        /// Scoring-system shot of the record in progress, set by Step2Completed and cleared by
        /// StartRecord.
        /// </summary>
        private AnlagenShot _mRecordAnlagenShot = null;

        /// <summary>
        /// Stand passed to Step2Completed, kept so that a later Step1Completed can hand it on to
        /// the merge.
        /// </summary>
        private string _mRecordStand = string.Empty;

        private readonly object _lockObj = new object();

        /// <summary>
        /// Arrival flags, with index 0 for the trace points of Step1Completed and index 1 for the
        /// shot of Step2Completed; the merge runs only when both are true, and StartRecord replaces
        /// the array.
        /// </summary>
        private bool[] _steps = new bool[2];

        /// <summary>
        /// Backing store of Shots; keys are expected to run 1..Count, since new entries are always
        /// added under Count + 1.
        /// </summary>
        private Dictionary<int, List<ElementTrace>> _mShots = new Dictionary<int, List<ElementTrace>>();
        #endregion

        #region Properties
        public ShotSourceProvider(
            LoggerProvider loggerProvider,
            ConfigurationProvider configurationProvider,
            SensorProvider sensorProvider,
            CalcProvider calcProvider,
            WebCamProvider webcamProvider,
            TargetProvider targetProvider,
            ShooterProvider shooterProvider) : base(loggerProvider, configurationProvider)
        {
            SensorProvider = sensorProvider;
            CalcProvider = calcProvider;
            WebCamProvider = webcamProvider;
            TargetProvider = targetProvider;
            ShooterProvider = shooterProvider;
            // Initializes Shots and both start times; OtherShots and SecurityShots stay null until
            // ResetOther or ResetSecurity runs, and AddShot calls ResetOther itself when needed.
            Reset();
        }

        private ShooterProvider ShooterProvider { get; set; }

        private TargetProvider TargetProvider { get; set; }

        private SensorProvider SensorProvider { get; set; }

        private CalcProvider CalcProvider { get; set; }

        private WebCamProvider WebCamProvider { get; set; }

        public bool IsAmmunitionTest { get; set; }

        private Point _ammunitionTestStartShot = new Point(double.MinValue, double.MinValue);
        public Point AmmunitionTestStartShot { get => _ammunitionTestStartShot; set => _ammunitionTestStartShot = value; }

        public Dictionary<int, List<ElementTrace>> Shots
        {
            get
            {
                // The lock covers only reading or replacing the dictionary reference; callers use
                // the returned dictionary outside it.
                lock (_lockObj)
                {
                    return _mShots;
                }
            }
            set
            {
                lock (_lockObj)
                {
                    _mShots = value;
                }
            }
        }

        public List<OtherShot> OtherShots { get; set; }

        public Dictionary<int, List<ElementTrace>> SecurityShots { get; set; }

        public bool IsElridexMatch { get; set; }

        public int SelectedShotIndex { get; set; }

        public DateTime StartProbe { get; set; }

        public DateTime StartMatch { get; set; }
        #endregion

        #region Public
        public void Reset()
        {
            // DateTime.MinValue marks a start time as not yet set; AddShot and MergeRecordSteps
            // set StartMatch only while it still has this value.
            StartProbe = DateTime.MinValue;

            StartMatch = DateTime.MinValue;

            Shots = new Dictionary<int, List<ElementTrace>>();
        }

        public void ResetOther()
        {
            OtherShots = new List<OtherShot>();
        }

        public void ResetSecurity()
        {
            SecurityShots = new Dictionary<int, List<ElementTrace>>();
        }

        /// <summary>
        /// isConvert forces the shot into Shots regardless of its lane and the configured default
        /// systems.
        /// </summary>
        public void AddShot(AnlagenShot shot, bool isConvert = false)
        {
            bool isMatch = false;
            if (Shots != null && Shots.Count > 0)
            {
                // True once any stored shot's first scored trace (Result != -1) is a match shot,
                // so after the first match shot every following shot counts as a match shot, even
                // if the incoming shot is not flagged as one.
                isMatch = Shots.Select(n => n.Value.FirstOrDefault(m => m.Result != -1)).ToList().FirstOrDefault(n => n != null && n.IsMatch) != null;
            }

            if (isMatch && StartMatch == DateTime.MinValue)
            {
                // The time of the first match shot becomes the match start.
                StartMatch = shot.Time;
            }

            var ownShot = new ElementTrace(DateTime.Now, shot.X, shot.Y, Color.Green, false, shot.Result)
            {
                AnlagenShot = shot,
                IsMatch = isMatch || shot.Match,
                SkippedShot = shot.SkippedShot,
                ManualEntryShotNbr = shot.ManualEntryShotNr,
            };

            #region Calc LastRythmus
            if (Shots != null && Shots.Count > 0)
            {
                if (Shots.Last().Value != null)
                {
                    if (Shots.Last().Value.Count > 0)
                    {
                        // The rhythm is the gap in seconds to the last trace of the previous shot;
                        // it is left unset when the previous shot has the other match flag, so the
                        // first match shot after trial shots gets no gap.
                        if(Shots.Last().Value.Last().IsMatch == ownShot.IsMatch) 
                        { 
                            ownShot.AllgemRythmus = ownShot.Time.Subtract(Shots.Last().Value.Last().Time).TotalSeconds;
                        }
                    }
                }
            }
            #endregion

            if (Shots == null)
            {
                Reset();
            }

            if (SensorProvider.IsConnected)
            {
                // The sensor window starts MTriggerSecBeforeShot seconds before the shot but never
                // overlaps the previous shot's window. Example with 2 s before and 1 s after: a
                // shot at 10.0 s gives 8.0 s, but if the previous shot's last trace is at 7.5 s
                // its window ended at 8.5 s, so the start moves to 8.501 s.
                var positiveTime = ownShot.Time.AddSeconds(-ConfigurationProvider.ActualConfig.MTriggerSecBeforeShot);
                var lastShot = Shots.LastOrDefault();
                if (lastShot.Value != null && lastShot.Value.Any())
                {
                    var last = lastShot.Value.Last();
                    if (positiveTime.Ticks < last.Time.AddSeconds(ConfigurationProvider.ActualConfig.MTriggerSecAfterShot).Ticks)
                    {
                        positiveTime = last.Time.AddSeconds(ConfigurationProvider.ActualConfig.MTriggerSecAfterShot).AddMilliseconds(1);
                    }
                }
                var negativeTime = ownShot.Time.AddSeconds(ConfigurationProvider.ActualConfig.MTriggerSecAfterShot);
                // Blocks the calling thread in 10 ms steps until the window end has passed, so the
                // sensor samples after the shot exist before they are read.
                while (DateTime.Now.Ticks < negativeTime.Ticks)
                {
                    System.Threading.Thread.Sleep(10);
                }
                var sensorDatas = SensorProvider.GetSensorDatas(positiveTime, negativeTime);
                if (sensorDatas.Any())
                {
                    ownShot.SerialSensorDatas = sensorDatas;
                }
            }
            if (WebCamProvider.IsConnected)
            {
                // Frames are taken from SecondsBeforeShot seconds before the shot to 100 ms after
                // it.
                var negativeTime = ownShot.Time.AddSeconds(-ConfigurationProvider.ActualConfig.SecondsBeforeShot);
                var positiveTime = ownShot.Time.AddMilliseconds(100);
                var images = WebCamProvider.GetImages(negativeTime, positiveTime);
                if (images.Any())
                {
                    // The newest frame is flagged as the shot frame before the frames are cloned
                    // into the trace's own list.
                    images.OrderByDescending(n => n.Ticks).First().IsShot = true;
                    List<WebCamImage> list = new List<WebCamImage>();
                    foreach (var item in images)
                    {
                        list.Add(item.Clone());
                    }
                    ownShot.WebCamImages = list;
                }
            }

            if (Shots != null)
            {
                // Measures the shot on its own, with an empty trace list and the index Shots.Count
                // - 1 taken before the shot is added; with three stored shots the index is 2.
                CalcProvider.CalcAllMeasureValues(ownShot, new List<ElementTrace>(), Shots.Count - 1, this, ConfigurationProvider.ActualConfig.Phase2_TT_ShotValue);

               
                // The shot goes into Shots when converting, or when IsOnlyShot is set and the lane
                // equals the configured line of an enabled default system; with InBand, Seta or
                // Irosa as default, any lane is accepted.
                if (isConvert || (ConfigurationProvider.ActualConfig.IsOnlyShot &&
                    ((ConfigurationProvider.ActualConfig.IsBravorioDefault && ConfigurationProvider.ActualConfig.BravorioLine.ToString(CultureInfo.InvariantCulture) == shot.Lane) ||
                     (ConfigurationProvider.ActualConfig.IsBravorioClubDefault && ConfigurationProvider.ActualConfig.BravorioClubLine.ToString(CultureInfo.InvariantCulture) == shot.Lane) ||
                     (ConfigurationProvider.ActualConfig.IsESADefault && ConfigurationProvider.ActualConfig.ESALine.ToString(CultureInfo.InvariantCulture) == shot.Lane) ||
                     (ConfigurationProvider.ActualConfig.IsDisagDefault && ConfigurationProvider.ActualConfig.DisagLine.ToString(CultureInfo.InvariantCulture) == shot.Lane) ||
                     (ConfigurationProvider.ActualConfig.IsMeytonDefault && ConfigurationProvider.ActualConfig.MeytonIP.ToString(CultureInfo.InvariantCulture) == shot.Lane) ||
                     (ConfigurationProvider.ActualConfig.IsMegaLinkDefault && ConfigurationProvider.ActualConfig.MegaLinkLine.ToString(CultureInfo.InvariantCulture) == shot.Lane) ||
                     (ConfigurationProvider.ActualConfig.IsInBandDefault || ConfigurationProvider.ActualConfig.IsSetaDefault || ConfigurationProvider.ActualConfig.IsIrosaDefault))))
                {
                    // Keyed Count + 1, which relies on the keys running 1..Count; Dictionary.Add
                    // throws on an existing key.
                    Shots.Add(Shots.Count + 1, new List<ElementTrace>() { ownShot });
                }
            }

            if (OtherShots == null)
            {
                ResetOther();
            }
            // A shot whose lane differs from the configured line of any enabled default system is
            // kept in OtherShots, numbered from 1 in its own sequence; a null lane never goes
            // there.
            if (shot.Lane != null &&
                ((ConfigurationProvider.ActualConfig.IsBravorioDefault && ConfigurationProvider.ActualConfig.BravorioLine.ToString(CultureInfo.InvariantCulture) != shot.Lane) ||
                (ConfigurationProvider.ActualConfig.IsBravorioClubDefault && ConfigurationProvider.ActualConfig.BravorioClubLine.ToString(CultureInfo.InvariantCulture) != shot.Lane) ||
                (ConfigurationProvider.ActualConfig.IsESADefault && ConfigurationProvider.ActualConfig.ESALine.ToString(CultureInfo.InvariantCulture) != shot.Lane) ||
                (ConfigurationProvider.ActualConfig.IsDisagDefault && ConfigurationProvider.ActualConfig.DisagLine.ToString(CultureInfo.InvariantCulture) != shot.Lane) ||
                (ConfigurationProvider.ActualConfig.IsMeytonDefault && ConfigurationProvider.ActualConfig.MeytonIP.ToString(CultureInfo.InvariantCulture) != shot.Lane) ||
                (ConfigurationProvider.ActualConfig.IsMegaLinkDefault && ConfigurationProvider.ActualConfig.MegaLinkLine.ToString(CultureInfo.InvariantCulture) != shot.Lane)))
            {
                if (OtherShots != null)
                {
                    OtherShots.Add(new OtherShot()
                    {
                        Number = OtherShots.Count + 1,
                        Data = new List<ElementTrace>() { ownShot },
                        Lane = shot.Lane
                    });
                }
            }
        }

        /// <summary>
        /// Closes the gap by moving each later entry down one key and then removing the highest
        /// key. Example: with keys 1..4, deleting 2 moves 3 to 2 and 4 to 3, then removes 4. An
        /// unknown number changes nothing.
        /// </summary>
        public void DeleteShot(int number)
        {
            if (Shots.ContainsKey(number))
            {
                var first = Shots[number];
                var max = Shots.Keys.Max(n => n);
                var min = Shots.Keys.Min(n => n);
                for (int i = number; i <= max; i++)
                {
                    if (!Shots.ContainsKey(i + 1))
                    {
                        Shots.Remove(i);
                        continue;
                    }
                    Shots[i] = Shots[i + 1];
                }
            }
        }

        /// <summary>
        /// Stores a trace list under the next number without measuring it; Dictionary.Add throws if
        /// that key already exists.
        /// </summary>
        public void AddShotDatas(List<ElementTrace> shotdatas)
        {
            Shots.Add(Shots.Count + 1, shotdatas);
        }

        /// <summary>
        /// Either step may come first; each one records its part, sets its flag and tries the
        /// merge, which returns at once until the other step has arrived.
        /// </summary>
        public void Step1Completed(List<ElementTrace> shotdatas)
        {
            _mRecordDatas = shotdatas;
            _steps[0] = true;
            // Passes the stand already stored by Step2Completed, which is still empty if step 2
            // has not come yet; in that case step 2 later triggers the merge with its own stand.
            MergeRecordSteps(_mRecordStand);
        }

        public void Step2Completed(AnlagenShot shot, string stand)
        {
            _mRecordAnlagenShot = shot;
            _mRecordStand = stand;
            _steps[1] = true;
            MergeRecordSteps(stand);
        }

        private void MergeRecordSteps(string stand = "")
        {
            if (!_steps[0] || !_steps[1])
            {
                return;
            }

            try
            {
                LoggerProvider.Log("call MergeRecord");

                Stopwatch TestWatch = new Stopwatch();
                TestWatch.Start();
                // Takes the last scored trace (Result != -1) of the record as the shot trace,
                // despite the variable name.
                var firstShot = _mRecordDatas.LastOrDefault(n => n.Result != -1);

                #region If no projected shot, create own one
                // Without a scored trace, the earliest trace at or after the scoring shot's time
                // takes over its position and result. If every trace is older, a new red trace one
                // second before the last trace is inserted and the list is re-sorted by time. An
                // empty record list throws here, which the catch logs and the finally clears.
                if (firstShot == null)
                {
                    var lastScanTrace = _mRecordDatas.Last();
                    var shotTime = _mRecordAnlagenShot.Time;
                    firstShot = _mRecordDatas.Where(n => n.Time >= shotTime).OrderBy(n => n.Time).FirstOrDefault();
                    if (firstShot == null)
                    {
                        firstShot = new ElementTrace(lastScanTrace.Time.AddSeconds(-1), _mRecordAnlagenShot.X, _mRecordAnlagenShot.Y, Color.Red, false, _mRecordAnlagenShot.Result);
                        _mRecordDatas.Add(firstShot);
                        _mRecordDatas = _mRecordDatas.OrderBy(n => n.Time).ToList();
                    }
                    else
                    {
                        firstShot.X = _mRecordAnlagenShot.X;
                        firstShot.Y = _mRecordAnlagenShot.Y;
                        firstShot.Result = _mRecordAnlagenShot.Result;
                    }
                    // Marks that the record held no scored trace of its own.
                    firstShot.HasNoElridexShot = true;
                }
                #endregion

                if (Shots == null)
                {
                    Reset();
                }

                var last = Shots.LastOrDefault();
                if (SensorProvider.IsConnected)
                {
                    // Sensor samples cover the whole record, from its first trace time to its
                    // last.
                    var negativeTime = _mRecordDatas.Last().Time;
                    var positiveTime = _mRecordDatas.First().Time;
                    var sensorDatas = SensorProvider.GetSensorDatas(positiveTime, negativeTime);
                    if (sensorDatas.Any())
                    {
                        firstShot.SerialSensorDatas = sensorDatas;
                    }
                }
                if (WebCamProvider.IsConnected)
                {
                    var negativeTime = firstShot.Time.AddSeconds(-ConfigurationProvider.ActualConfig.SecondsBeforeShot);
                    var positiveTime = firstShot.Time.AddMilliseconds(100);
                    var images = WebCamProvider.GetImages(negativeTime, positiveTime);
                    if (images.Any())
                    {
                        images.OrderByDescending(n => n.Ticks).First().IsShot = true;
                        List<WebCamImage> list = new List<WebCamImage>();
                        foreach (var item in images)
                        {
                            list.Add(item.Clone());
                        }
                        firstShot.WebCamImages = list;
                    }
                }

                // The current shooter's holding area points are copied into a new list on the shot
                // trace.
                if (TargetProvider.IsHoldingAreaActive && ShooterProvider.CurrentShooter != null)
                {
                    firstShot.HoldingAreaTargetType = ShooterProvider.CurrentShooter.HoldingAreaTargetType;
                    firstShot.HoldingAreaPoints = new List<Point>();
                    foreach (var item in ShooterProvider.CurrentShooter.HoldingAreaPoints)
                    {
                        firstShot.HoldingAreaPoints.Add(new Point(item.X, item.Y));
                    }
                }

                if (Shots != null)
                {
                    // ShotIndex equals the key the record is stored under a few lines below.
                    firstShot.ShotIndex = Shots.Count + 1;
                    firstShot.IsShot = true;
                    firstShot.AnlagenShot = _mRecordAnlagenShot;

                    var firstRecord = _mRecordDatas.FirstOrDefault();
                    if (_mRecordAnlagenShot != null)
                    {
                        // The match flag from the scoring target overrides the flag on the trace.
                        // IsElridexMatch can still force it to true.
                        firstShot.IsMatch = _mRecordAnlagenShot.Match;
                    }
                    if (!firstShot.IsMatch && IsElridexMatch)
                    {
                        firstShot.IsMatch = true;
                    }
                    if (firstShot.IsMatch && StartMatch == DateTime.MinValue)
                    {
                        // The match start is the record's first trace time, falling back to the
                        // shot trace's time.
                        StartMatch = firstRecord?.Time ?? firstShot.Time;
                    }
                    // When the previous shot's scored trace has the other match flag, the rhythm
                    // is the seconds since StartMatch, which is 0 if StartMatch was just set from
                    // this first trace. Otherwise it is the gap from the previous record's last
                    // trace to this record's first trace; 12.0 s and 15.5 s give 3.5.
                    if (last.Value != null && firstRecord != null)
                    {
                        var lastRecord = last.Value.LastOrDefault();
                        if(lastRecord != null)
                        {
                            var lastShot = last.Value.FirstOrDefault(n => n.Result != -1);
                            if (lastShot != null && lastShot.IsMatch != firstShot.IsMatch)
                            {
                                firstShot.AllgemRythmus = firstRecord.Time.Subtract(StartMatch).TotalSeconds;
                            }
                            else
                            {
                                firstShot.AllgemRythmus = firstRecord.Time.Subtract(lastRecord.Time).TotalSeconds;
                            } 
                        }
                    }

                    // Without an electronic machine, the offset of the previous manually corrected
                    // shot is carried over. Example: a previous trace at (10, 5) with its scoring
                    // shot at (12, 4) gives the offset (2, -1), so a new trace at (3, 3) gets a
                    // cloned scoring shot at (5, 2), stamped with the trace time and scored by
                    // getSchusswert for the current target and caliber.
                    if (ConfigurationProvider.ActualConfig.WithoutElectronicMachine)
                    {
                        last = Shots.LastOrDefault();
                        if (last.Value != null)
                        {
                            var lastshot = last.Value.FirstOrDefault(n => n.Result != -1 && n.AnlagenShot != null && n.AnlagenShot.IsManualCorrection);
                            if (lastshot != null)
                            {
                                var x = lastshot.AnlagenShot.X - lastshot.X;
                                var y = lastshot.AnlagenShot.Y - lastshot.Y;
                                firstShot.AnlagenShot = lastshot.AnlagenShot.Clone();
                                firstShot.AnlagenShot.X = firstShot.X + x;
                                firstShot.AnlagenShot.Y = firstShot.Y + y;
                                firstShot.AnlagenShot.Time = firstShot.Time;
                                firstShot.AnlagenShot.ReseiveTime = firstShot.Time;
                                firstShot.AnlagenShot.Result = CalcProvider.getSchusswert(new PointF((float)firstShot.AnlagenShot.X, (float)firstShot.AnlagenShot.Y), TargetProvider.ActualTargetType, TargetProvider.ActualKaliber);
                                // The event below then reports this derived shot instead of the
                                // received one.
                                _mRecordAnlagenShot = firstShot.AnlagenShot;
                            }
                        }
                    }
                    else
                    {
                        // With automatic correction off, the previous shot's two manual correction
                        // values are copied into this shot's existing correction array.
                        if (!ConfigurationProvider.ActualConfig.IsAutomaticCorrection && firstShot.AnlagenShot != null)
                        {
                            var last1 = Shots.LastOrDefault();
                            if (last1.Value != null)
                            {
                                var lastshot = last1.Value.FirstOrDefault(n => n.Result != -1);
                                if (lastshot != null && lastshot.AnlagenShot != null)
                                {
                                    firstShot.AnlagenShot.ManualCorrection[0] = lastshot.AnlagenShot.ManualCorrection[0];
                                    firstShot.AnlagenShot.ManualCorrection[1] = lastshot.AnlagenShot.ManualCorrection[1];
                                }
                            }
                        }
                    }
                    // The whole record list is stored, not only the shot trace.
                    Shots.Add(Shots.Count + 1, _mRecordDatas);

                    TestWatch.Stop();
                    TestWatch.Reset();
                    TestWatch.Start();
                    // Runs after the Add, so the index is the new key minus one; with three
                    // earlier shots the key is 4 and the index 3.
                    CalcProvider.CalcAllMeasureValues(firstShot, _mRecordDatas, Shots.Count - 1, this, ConfigurationProvider.ActualConfig.Phase2_TT_ShotValue);
                }
                TestWatch.Stop();

                TestWatch.Reset();
                TestWatch.Start();
                if (RecordCompleted != null)
                {
                    ShotEventArgs e = new ShotEventArgs();
                    // IP stays unset when the stand is empty.
                    if (!string.IsNullOrEmpty(stand))
                    {
                        e.IP = stand;
                    }
                    e.IsMeytonPackedS = false;
                    e.ShotDatas = _mRecordDatas;
                    if (_mRecordAnlagenShot != null)
                    {
                        e.Shot = _mRecordAnlagenShot;
                    }
                    else
                    {
                        // Without a scoring shot, the event gets one built from a record trace,
                        // carrying the shot trace's match flag.
                        e.Shot = new AnlagenShot()
                        {
                            Match = firstShot.IsMatch,
                        };
                        // Takes the trace at index 1, or index 0 when the record has a single
                        // entry.
                        var tr = _mRecordDatas.Count == 1
                            ? _mRecordDatas[0]
                            : _mRecordDatas[1];
                        e.Shot.Nr = tr.ShotIndex;
                        e.Shot.Result = tr.Result;
                        e.Shot.Time = tr.Time;
                        e.Shot.X = tr.X;
                        e.Shot.Y = tr.Y;
                    }
                    LoggerProvider.Log("Call RecordCompleted");
                    RecordCompleted(this, e);
                    TestWatch.Stop();
                }
                TestWatch.Stop();
            }
            catch (Exception exc)
            {
                LoggerProvider.Log(exc);
            }
            finally
            {
                // State is cleared for the next record, whether the merge succeeded, failed or
                // found no RecordCompleted handler.
                StartRecord();
            }
        }

        /// <summary>
        /// Clears both step flags and the record data; it runs after every merge and, being public,
        /// also drops a half-received record.
        /// </summary>
        public void StartRecord()
        {
            _steps = new bool[2];
            _mRecordDatas = null;
            _mRecordAnlagenShot = null;
            _mRecordStand = string.Empty;
        }

        /// <summary>
        /// Trims a trace list in place to the run of entries around its first scored entry, cutting
        /// at the first gap over 100 ms on each side. A list with no scored entry or with at most
        /// two entries is left as it is.
        /// </summary>
        public void CleanUp(List<ElementTrace> list)
        {
            var firstShot = list.FirstOrDefault(n => n.Result != -1);
            if (firstShot == null)
            {
                return;
            }
            if (list.Count <= 2)
            {
                return;
            }
            int index = -1;
            DateTime lastElridex = DateTime.MinValue;
            // Walks from the end down to 0, so index and lastElridex end on the first scored entry,
            // not the last one.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].Result != -1)
                {
                    index = i;
                    lastElridex = list[i].Time;
                }
            }

            double totalMilliSeconds = -1;
            int tempIndex = -1;
            // Forward pass: finds the first gap over 100 ms after the scored entry and drops
            // everything after it. Example: times 0, 10, 20, 200, 210 ms with the scored entry at
            // index 1 are cut after index 2, leaving 0, 10, 20.
            for (int i = index; i < list.Count - 1; i++)
            {
                totalMilliSeconds = list[i + 1].Time.Subtract(list[i].Time).TotalMilliseconds;
                if (totalMilliSeconds > 100)
                {
                    tempIndex = i;
                    break;
                }
            }
            if (tempIndex != -1)
            {
                for (int i = list.Count - 1; i > tempIndex; i--)
                {
                    list.RemoveAt(i);
                }
            }

            // Backward pass, run after the forward trim so index still points at the scored entry:
            // the first gap over 100 ms before it drops every earlier entry. Example: times 0,
            // 300, 310 with the scored entry at index 2 find the gap at index 1 and remove one
            // entry, leaving 300, 310.
            tempIndex = -1;
            for (int i = index; i > 0; i--)
            {
                totalMilliSeconds = list[i].Time.Subtract(list[i - 1].Time).TotalMilliseconds;
                if (totalMilliSeconds > 100)
                {
                    tempIndex = i;
                    break;
                }
            }
            if (tempIndex != -1)
            {
                for (int i = tempIndex - 1; i >= 0; i--)
                {
                    // Removing at 0 exactly tempIndex times makes the old entry at tempIndex the
                    // new first one.
                    list.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Sets the last stored shot's correction to the offset from its first scored trace to its
        /// scoring shot. The old correction cancels out of the formula, so each axis is AnlagenShot
        /// minus trace; a scoring shot at (12, 4) and a trace at (10, 5) give (2, -1).
        /// </summary>
        public void SyncLastElridexTraceWithRealShot()
        {
            // Reads the backing field directly, outside the lock used by Shots.
            if (!_mShots.Any())
                return;

            var lastKey = _mShots.LastOrDefault().Key;
            var lastElridexTrace = _mShots[lastKey].FirstOrDefault(n => n.Result != -1);
            if (lastElridexTrace == null)
                return;

            var dif2 = new double[] { 0, 0 };
            if (lastElridexTrace.AnlagenShot != null)
            {
                dif2[0] = lastElridexTrace.AnlagenShot.X - (lastElridexTrace.X + lastElridexTrace.AnlagenShot.ManualCorrection[0]) + lastElridexTrace.AnlagenShot.ManualCorrection[0];
                dif2[1] = lastElridexTrace.AnlagenShot.Y - (lastElridexTrace.Y + lastElridexTrace.AnlagenShot.ManualCorrection[1]) + lastElridexTrace.AnlagenShot.ManualCorrection[1];
                // A new array replaces the old one, so the previous array object keeps its values.
                lastElridexTrace.AnlagenShot.ManualCorrection = dif2;
            }
        }
        #endregion
    }
}
