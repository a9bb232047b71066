/*
 * Collects shot records into a numbered dictionary and pairs sensor recordings with the shot
 * reported by the scoring system. AddShot stores a single system shot directly, filing it into
 * Shots or OtherShots depending on whether its lane matches the line of a configured default
 * system. For full records, Step1Completed delivers the sensor trace and Step2Completed the system
 * shot, in either order. The second of these calls triggers MergeRecordSteps, which aligns the
 * two, attaches recent feedback and measure values, appends the record and raises RecordCompleted.
 * StartRecord clears the shared pending fields and flags so the next pair of steps begins empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.BLL
{
    public class ShotSourceProvider
    {
        /// <summary>
        /// Der EventHandler wenn ein Record beendet wurde
        /// </summary>
        public RecordCompletedHandler RecordCompleted;

        /// <summary>
        /// Alle Schuss bzw Schussaufzeichnungsdaten eines Typen
        /// </summary>
        #region[Public Properties]

        public Dictionary<int, List<ElementTrace>> Shots { get; set; }

        public Dictionary<int, RubyConfig> OnlineFeedback { get; set; }
        /// <summary>
        /// Receives shots whose lane differs from the line of a configured default system.
        /// </summary>
        public List<OtherShot> OtherShots { get; set; }
        public Dictionary<int, List<ElementTrace>> SecurityShots { get; set; }
        #endregion

        public bool IsElridexMatch { get; set; } = false;

        public int SelectedShotIndex { get; set; }

        public void Reset()
        {
            // Replacing both dictionaries also restarts the shot key numbering at 1.
            OnlineFeedback = new Dictionary<int, RubyConfig>();
            Shots = new Dictionary<int, List<ElementTrace>>();
        }

        public void ResetOther()
        {
            ProviderFactory.Instance.ShotSourceProvider.OtherShots = new List<OtherShot>();
        }

        /// <summary>
        /// Erzeugt das Dictionary für die Sicherheitsscheibe neu
        /// </summary>
        public void ResetSecurity()
        {
            ProviderFactory.Instance.ShotSourceProvider.SecurityShots = new Dictionary<int, List<ElementTrace>>();
        }

        /// <summary>
        /// Stellt einen Anlagenschuß in die Liste der Schüsse
        /// </summary>
        /// <param name="shot"></param>
        public void AddShot(AnlagenShot shot, bool isConvert = false)
        {
            bool isOTB = false;
            if (Shots != null && Shots.Count > 0)
            {
                // Takes the first trace with Result != -1 of each stored record. If any of these
                // is a match shot, every shot added afterwards is marked as a match too, even when
                // the incoming shot reports no match.
                var lastStartElementLis = Shots.Select(n => n.Value.Where(m => m.Result != -1).First()).ToList();
                var firstMatchShot = lastStartElementLis.Where(n => n.IsMatch).FirstOrDefault();
                isOTB = (firstMatchShot != null);
            }

            var elem = new ElementTrace(shot.Time, shot.X, shot.Y, System.Drawing.Color.Green, false, shot.Result) { AnlagenShot = shot, IsMatch = isOTB || shot.Match };
            if (Shots != null && Shots.Count > 0)
            {
                var lastPair = Shots.Last();
                if (lastPair.Value != null)
                {
                    var last = Shots.Last();
                    if (last.Value.Count > 0)
                    {
                        var lp = Shots.Last();
                        // The rhythm is only computed between shots of the same kind (match or
                        // not). For example, a previous trace at 10:00:05 and a new shot at
                        // 10:00:12 give AllgemRythmus 7.
                        if (lp.Value.Last().IsMatch == elem.IsMatch)
                        {
                            elem.AllgemRythmus = (elem.Time - Shots.Last().Value.Last().Time).TotalSeconds;
                        }
                    }
                }
            }

            // Shots may still be unset when AddShot is called first, so it is created here before
            // a shot is stored.
            if (Shots == null)
                Reset();
            // A shot goes into Shots when it comes from a conversion. Otherwise IsOnlyShot must be
            // set and the shot's lane must equal the line (or, for Meyton, the IP) of at least one
            // system flagged as default, compared as invariant-culture text.
            if (isConvert || (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot && ((ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsBravorioDefault && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLine.ToString(System.Globalization.CultureInfo.InvariantCulture) == shot.Lane)
                || (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsESADefault && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALine.ToString(System.Globalization.CultureInfo.InvariantCulture) == shot.Lane)
                || (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsDisagDefault && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLine.ToString(System.Globalization.CultureInfo.InvariantCulture) == shot.Lane)
                || (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsMeytonDefault && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP.ToString(System.Globalization.CultureInfo.InvariantCulture) == shot.Lane))))
            {
                Shots.Add(Shots.Count + 1, new List<ElementTrace>() { elem });
            }

            if (OtherShots == null)
                ResetOther();

            // This test is separate from the one above, so a shot whose lane matches one default
            // system but not another can land in both Shots and OtherShots.
            if ((ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsBravorioDefault && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLine.ToString(System.Globalization.CultureInfo.InvariantCulture) != shot.Lane)
            || (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsESADefault && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALine.ToString(System.Globalization.CultureInfo.InvariantCulture) != shot.Lane)
            || (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsDisagDefault && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLine.ToString(System.Globalization.CultureInfo.InvariantCulture) != shot.Lane)
            || (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsMeytonDefault && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP.ToString(System.Globalization.CultureInfo.InvariantCulture) != shot.Lane))
            {
                OtherShots.Add(new OtherShot() { Number = OtherShots.Count + 1, Data = new List<ElementTrace>() { elem }, Lane = shot.Lane });
            }
        }

        /// <summary>
        /// Fügt eine Datensatzes in die Liste der aufgezeichneten Schüsse hinzu
        /// </summary>
        /// <param name="shotdatas"></param>
        public void AddShotDatas(List<ElementTrace> shotdatas)
        {
            // Shots must already exist here, since this method does not call Reset.
            Shots.Add(Shots.Count + 1, shotdatas);
        }

        /// <summary>
        /// Index 0 marks the finished sensor recording and index 1 the finished system transfer; a
        /// merge runs only once both are true.
        /// </summary>
        private readonly bool[] steps = new bool[2];

        /// <summary>
        /// Die Aufzeichnung der Sensordaten ist abgeschlossen
        /// </summary>
        /// <param name="shotdatas"></param>
        public void Step1Completed(List<ElementTrace> shotdatas)
        {
            // If Step2Completed already ran, the merge uses the stand it stored; otherwise
            // mRecordStand is null and the merge runs later from Step2Completed with its own
            // stand.
            mRecordDatas = shotdatas;
            steps[0] = true;
            MergeRecordSteps(mRecordStand);
        }

        /// <summary>
        /// Die Datenübermittlung an die Kampfrichteranlage ist abgeschlossen
        /// </summary>
        /// <param name="shot"></param>
        public void Step2Completed(AnlagenShot shot, string stand)
        {
            mRecordAnlagenShot = shot;
            mRecordStand = stand;
            steps[1] = true;
            MergeRecordSteps(stand);
        }

        /// <summary>
        /// Die Daten der Sensorik und der Anlage werden zusammengeführt
        /// </summary>
        void MergeRecordSteps(string stand = "")
        {
            // Whichever step arrives first only stores its data and returns here; the second step
            // performs the merge.
            if (!steps[0] || !steps[1])
            {
                return;
            }

            try
            {
                Stopwatch mMWatch = new Stopwatch();
                mMWatch.Start();
                // The scoring element is the first trace with a real result (Result != -1). If
                // there is none, the trace has to be matched to the system shot by time instead.
                var anlagenShot = mRecordDatas.FirstOrDefault(n => n.Result != -1);
                ElementTrace lastShot;
                if (anlagenShot == null)
                {
                    lastShot = mRecordDatas.Last();
                    var shotTime = mRecordAnlagenShot.Time;
                    // This picks the earliest trace at or after the system shot's time and copies
                    // the system position and result into it.
                    anlagenShot = mRecordDatas.Where(n => n.Time >= shotTime).OrderBy(n => n.Time).FirstOrDefault();

                    if (anlagenShot == null)
                    {
                        // If no trace is that late, a red element is inserted one second before
                        // the last trace. The list is then re-sorted so the order by time still
                        // holds.
                        anlagenShot = new ElementTrace(lastShot.Time.AddSeconds(-1), mRecordAnlagenShot.X, mRecordAnlagenShot.Y, System.Drawing.Color.Red, false, mRecordAnlagenShot.Result);
                        mRecordDatas.Add(anlagenShot);
                        mRecordDatas = mRecordDatas.OrderBy(n => n.Time).ToList();
                    }
                    else
                    {
                        anlagenShot.X = mRecordAnlagenShot.X;
                        anlagenShot.Y = mRecordAnlagenShot.Y;
                        anlagenShot.Result = mRecordAnlagenShot.Result;
                    }

                    anlagenShot.HasNoElridexShot = true;
                }

                if (Shots == null)
                    Reset();
                // On an empty dictionary this is the default pair whose Value is null, which the
                // null checks below rely on.
                var lastKeyPair = Shots.LastOrDefault();
                var feedbacks = ProviderFactory.Instance.OnlineFeedBackProvider.CalcFeedbacks;
                if (feedbacks != null && feedbacks.Count > 0)
                {
                    var last = mRecordDatas.Last();
                    // Feedback is taken from at most 60 seconds before the shot up to the last
                    // trace, but never from before the previous record ended. For example, with
                    // the shot at 12:00:30 and the previous record ending at 11:59:50, the window
                    // starts at 11:59:50 instead of 11:59:30.
                    var endTime = anlagenShot.Time.AddMilliseconds(-60000);
                    var pair = lastKeyPair;
                    if (pair.Value != null)
                    {
                        if (endTime < pair.Value.Last().Time)
                        {
                            endTime = pair.Value.Last().Time;
                        }
                    }

                    var lastFeedBacks = feedbacks.Where(n => n.Time <= last.Time && n.Time >= endTime).ToList();
                    anlagenShot.Feedbacks = new List<Feedback>();
                    foreach (var clone in lastFeedBacks)
                    {
                        clone.Clone();
                        anlagenShot.Feedbacks.Add(clone);
                    }
                }
                // This equals the key the record receives at Shots.Add below.
                anlagenShot.ShotIndex = Shots.Count + 1;
                anlagenShot.IsShot = true;
                anlagenShot.AnlagenShot = mRecordAnlagenShot;
                var firstElem = mRecordDatas.FirstOrDefault();

                if (lastKeyPair.Value != null)
                {
                    if (firstElem != null)
                    {
                        var secondlast = lastKeyPair.Value.LastOrDefault();
                        if (secondlast != null)
                        {
                            // The rhythm here runs from the start of this recording to the end of
                            // the previous record.
                            anlagenShot.AllgemRythmus = (firstElem.Time - secondlast.Time).TotalSeconds;
                        }
                    }
                }

                if (mRecordAnlagenShot != null)
                {
                    anlagenShot.IsMatch = mRecordAnlagenShot.Match;
                }
                Shots.Add(Shots.Count + 1, mRecordDatas);
                mMWatch.Stop();
                mMWatch.Reset();
                mMWatch.Start();
                // Shots.Count - 1 is the zero-based position of the record just added.
                Calc.CalcAllMeasureValues(anlagenShot, mRecordDatas, Shots.Count - 1);
                mMWatch.Stop();
                mMWatch.Reset();
                mMWatch.Start();
                if (RecordCompleted != null)
                {
                    var args = new ShotEventArgs();
                    if (!string.IsNullOrEmpty(stand))
                        args.IP = stand;
                    args.IsMeytonPackedS = false;
                    args.ShotDatas = mRecordDatas;
                    if (mRecordAnlagenShot != null)
                        args.Shot = mRecordAnlagenShot;
                    else
                    {
                        args.Shot = new AnlagenShot();
                        args.Shot.Match = anlagenShot.IsMatch;
                        // Without a system shot, the event shot is built from the second trace, or
                        // from the first when the recording holds only one.
                        var start = mRecordDatas.Count == 1 ? mRecordDatas[0] : mRecordDatas[1];
                        args.Shot.Nr = start.ShotIndex;
                        args.Shot.Result = start.Result;
                        args.Shot.Time = start.Time;
                        args.Shot.X = start.X;
                        args.Shot.Y = start.Y;
                    }
                    RecordCompleted(this, args);
                    mMWatch.Stop();
                }
                mMWatch.Stop();
            }
            catch (Exception ec)
            {
                // Exceptions are swallowed; they are logged only when Debug is on.
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                {
                    ProviderFactory.Instance.LoggerProvider.Log(ec.Message);
                    ProviderFactory.Instance.LoggerProvider.Log(ec.StackTrace);
                }
            }
            finally
            {
                // Runs even after a failure, so a broken merge never leaves the flags set and the
                // next record starts from empty state.
                StartRecord();
            }
        }

        /// <summary>
        /// Initialisiert die Daten für einen Record (Aufzeichnung der Sensordaten & Übermittlung des Anlagenschusses)
        /// </summary>
        public void StartRecord()
        {

            for (int i = 0; i < steps.Length; i++)
            {
                steps[i] = false;
            }

            mRecordDatas = null;
            mRecordAnlagenShot = null;
            mRecordStand = null;
        }
        /// <summary>
        /// These pending values are shared by Step1Completed, Step2Completed and MergeRecordSteps,
        /// and they live only until StartRecord clears them.
        /// </summary>
        List<ElementTrace> mRecordDatas;
        AnlagenShot mRecordAnlagenShot;
        string mRecordStand;
    }
}
