/*
 * Runs a two-sided shooting duel on two targets. The left side takes live shots through LeftShot.
 * The right side takes a second live shooter through RightShot or, in computer mode, shots
 * replayed on a timer from a loaded shot file. A game goes from StartNewGame through a probe phase
 * (btnStartProbe_Click), a break started by FinishProbe, a match (btnStartMatch_Click) and
 * FinishMatch. Three System.Threading timers drive the computer's shots, the phase clock and the
 * break, and their callbacks marshal onto the UI thread through the Dispatcher before touching
 * scores or controls. Each side keeps a running total and six ten-shot series sums; during the
 * match a projected final total drives the winner sign.
 */
namespace ShotAnalyzer.Controls.BuliGame
{
    using BLL;
    using GALVATRA.ShotAnalyzer.BLL.Provider;
    using GALVATRA.ShotAnalyzer.BE;
    using GALVATRA.ShotAnalyzer.BE.Enums;
    using Controls.PyramidGame;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Media;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Effects;
    using System.Windows.Resources;
    using Key = System.Windows.Input.Key;
    using Shooter = GALVATRA.ShotAnalyzer.BE.Shooter;

    /// <summary>
    /// Interaction logic for BuliGameControl.xaml
    /// </summary>
    public partial class BuliGameControl : UserControl, IDisposable
    {
        #region Fields

        /// <summary>
        /// Source of the random horizontal positions used by AddShotControl.
        /// </summary>
        private readonly Random mRand = new Random();
        private double mControlWidth;
        private List<ShotControl> mShots;
        private LanguageProvider langProvider;

        /// <summary>
        /// Fires once per second while the computer opponent is active and drives ShotCounterEvent;
        /// it is null whenever the computer is not shooting.
        /// </summary>
        private Timer mTimer;
        /// <summary>
        /// One-second tick of the phase clock (probe or match time) handled by TimerCounterEvent.
        /// </summary>
        private Timer mTimerCounter;
        /// <summary>
        /// One-second tick of the break between probe and match; when it runs out, the match
        /// starts.
        /// </summary>
        private Timer mTimerWait;
        /// <summary>
        /// Position of the computer's next shot in mProbe or mMatch; only ShotCounterEventAction
        /// advances it, and it is reset to 0 at each game and match start.
        /// </summary>
        private int actualShotIndex;
        /// <summary>
        /// Countdown until the computer fires its next shot; a shot fires on the tick where its
        /// whole seconds reach zero.
        /// </summary>
        private TimeSpan actualShotTime;
        /// <summary>
        /// Remaining time of the current phase; set from ProbeTime at game start and from MatchTime
        /// when the probe ends.
        /// </summary>
        private TimeSpan actualTime;
        /// <summary>
        /// Remaining break time; set to one minute only in StartNewGame.
        /// </summary>
        private TimeSpan breakTime;
        /// <summary>
        /// Computer shots for the probe phase, each the first hit of one non-empty entry in the
        /// loaded shot source.
        /// </summary>
        private List<ElementTrace> mProbe;
        private List<ElementTrace> mMatch;
        /// <summary>
        /// False during the probe, true from FinishProbe on, so the break already counts as match
        /// for the score logic.
        /// </summary>
        private bool mIsMatch;
        private bool mGameFinished;
        /// <summary>
        /// Projected final totals; -1 means no projection, and UpdateValues then shows only the
        /// plain total.
        /// </summary>
        private int TotalRightFuture = -1;
        private int TotalLeftFuture = -1;
        private int TotalRight;
        private int TotalLeft;
        /// <summary>
        /// Six series sums per side, one per ten shots, so shots 1 to 10 land in index 0 and shot
        /// 11 in index 1; six slots hold at most 60 shots.
        /// </summary>
        private int[] mLeftSerien;
        private int[] mRightSerien;
        private int mLeftShotCount;
        private int mRightShotCount;
        List<ElementTrace> mLeftShotList;
        List<ElementTrace> mRightShotList;
        /// <summary>
        /// Set by FinishMatch when the computer still has shots left, so the countdown skips to
        /// zero and the remaining shots fire one per tick.
        /// </summary>
        private bool finishGegner;

        private ElementTrace mLeftShot;
        private ElementTrace mRightShot;

        private StreamResourceInfo mStreamResourceInfo;
        private SoundPlayer mSoundPlayer;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Loads the stored game settings and, if loading fails, writes fresh defaults with 40
        /// shots, so ActualConfig is usable by every later call.
        /// </summary>
        public BuliGameControl()
        {
            this.InitializeComponent();

            this.SetLanguage();

            if (ProviderFactory.Instance.BuliGameProvider.Load() == false)
            {
                ProviderFactory.Instance.BuliGameProvider.ActualConfig = new BuliGameConfig();
                ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount = 40;
                ProviderFactory.Instance.BuliGameProvider.Save();
            }
        }

        /// <summary>
        /// Dispose(false) releases nothing, because only managed timers and players are held.
        /// </summary>
        ~BuliGameControl()
        {
            this.Dispose(false);
        }

        #endregion Constructors

        #region Set Language & Changed Values

        /// <summary>
        /// Fills button and label captions from the language provider; InitControl calls this again
        /// on every reset.
        /// </summary>
        private void SetLanguage()
        {
            this.langProvider = ProviderFactory.Instance.LanguageProvider;
            this.btnStartProbe.Content = this.langProvider.GetText("Text243");
            this.btnStartMatch.Content = this.langProvider.GetText("Text243");
            this.btnStart.Content = this.langProvider.GetText("Text245");
            this.btnJumpToMatch.Content = this.langProvider.GetText("Text246");
            this.lblProbe.Content = this.langProvider.GetText("Text241");
            this.LeftShooter.Content = this.langProvider.GetText("Text109");
            this.RightShooter.Content = this.langProvider.GetText("Text247");
        }

        #endregion Set Language & Changed Values

        #region Properties

        private bool CanShotReceive { get; set; }

        /// <summary>
        /// 1 while running and 0 while paused by BtnStart_OnClick; both timer handlers return early
        /// at 0.
        /// </summary>
        private int HasStarted { get; set; }

        public Target TargetType { get; set; }

        public Kaliber Kaliber { get; set; }

        public Shooter ActualShooterName { get; set; }

        public double BorderValue { get; set; }

        public double RescueValue { get; set; }

        public int ShotCount { get; set; }

        public bool IsStarted { get; set; }

        public Shooter ActualShooterLeft { get; set; }

        public ElementTrace LeftShot
        {
            get
            {
                return this.mLeftShot;
            }

            set
            {
                // Shots are dropped while receiving is off, but null still passes so the target
                // can be cleared at any time.
                if (this.CanShotReceive == false && value != null)
                {
                    return;
                }

                // Shots beyond the configured count are ignored, so the count never exceeds
                // ShotCount.
                if (!mGameFinished && mLeftShotCount < ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount)
                {
                    if (value != null)
                    {
                        // The target shows only the latest shot, while mLeftShotList keeps all of
                        // them for the projection.
                        this.mLeftShot = value;
                        mLeftShotList.Add(mLeftShot);
                        this.LeftTarget.Elemente = new List<ElementTrace>() { mLeftShot };
                        mLeftShotCount++;

                        // A machine-side result, when present, takes precedence over the shot's
                        // own result; the cast keeps only the whole rings, e.g. 9.7 adds 9.
                        int wert = (int)(mLeftShot.AnlagenShot != null ? mLeftShot.AnlagenShot.Result : mLeftShot.Result);
                        // Maps the 1-based shot count to a series slot: shot 10 gives (10-1)/10 =
                        // 0, shot 11 gives 1.
                        int serienIndex = (mLeftShotCount - 1) / 10;

                        this.mLeftSerien[serienIndex] += wert;
                        // A full series of 100 in the match plays the shot sound followed by
                        // applause.
                        if (mIsMatch && this.mLeftSerien[serienIndex] == 100)
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(Play100));
                        }

                        this.TotalLeft += wert;

                        if (mIsMatch)
                        {
                            // The projection starts only after seven match shots, and until then
                            // the display shows the bare total.
                            if (mLeftShotList.Count() >= 7)
                            {
                                TotalLeftFuture = calculateTrendTotalRing(mLeftShotList, mLeftShotList.Count());
                            }
                        }

                        // UpdateValues goes through the Dispatcher so the labels are updated on
                        // the UI thread.
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.UpdateValues));

                        // Once the left side has all its match shots, its projection is dropped
                        // and the finished notice is shown.
                        if (mIsMatch && mLeftShotCount >= ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount)
                        {
                            this.TotalLeftFuture = -1;
                            this.LeftInfo.Content = this.langProvider.GetText("Text250");
                            this.LeftInfo.Visibility = Visibility.Visible;
                            // The match ends at once against the computer, which then fires its
                            // remaining shots quickly; against a human it ends only when the right
                            // side is also complete.
                            if ((ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer == false && mRightShotCount >= ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount) || ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer)
                            {
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.FinishMatch));
                            }
                        }
                    }
                    else
                    {
                        // Null clears the target without changing any count or score.
                        this.LeftTarget.Elemente = new List<ElementTrace>();
                    }
                }
            }
        }
        public ElementTrace RightShot
        {
            get
            {
                return this.mRightShot;
            }

            set
            {
                // Mirrors LeftShot for a live right-hand shooter: same gate, count limit, series,
                // projection and finish rules.
                if (this.CanShotReceive == false && value != null)
                {
                    return;
                }

                if (!mGameFinished && mRightShotCount < ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount)
                {
                    if (value != null)
                    {
                        this.mRightShot = value;
                        mRightShotList.Add(mRightShot);
                        this.RightTarget.Elemente = new List<ElementTrace>() { mRightShot };
                        mRightShotCount++;

                        // Same result choice and series mapping as the left side, using
                        // mRightShotCount.
                        int wert = (int)(mRightShot.AnlagenShot != null ? mRightShot.AnlagenShot.Result : mRightShot.Result);
                        int serienIndex = (mRightShotCount - 1) / 10;

                        this.mRightSerien[serienIndex] += wert;
                        if (mIsMatch && this.mRightSerien[serienIndex] == 100)
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.Play100));
                        }

                        this.TotalRight += wert;

                        if (mIsMatch)
                        {
                            if (mRightShotList.Count() >= 7)
                            {
                                TotalRightFuture = calculateTrendTotalRing(mRightShotList, mRightShotList.Count());
                            }
                        }

                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.UpdateValues));
                        if (mIsMatch && mRightShotCount >= ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount)
                        {
                            TotalRightFuture = -1;
                            this.RightInfo.Content = this.langProvider.GetText("Text250");
                            this.RightInfo.Visibility = Visibility.Visible;
                            // The match ends when the left side is also complete, or at once in
                            // computer mode.
                            if ((ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer == false && mLeftShotCount >= ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount) || ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer)
                            {
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.FinishMatch));
                            }
                        }
                    }
                    else
                    {
                        this.RightTarget.Elemente = new List<ElementTrace>();
                    }
                }
            }
        }

        #endregion Properties

        #region Start

        /// <summary>
        /// Resets everything for a new game and leaves the control in the probe phase, waiting for
        /// btnStartProbe_Click. Shots stay blocked here because CanShotReceive is set false after
        /// InitControl has enabled it.
        /// </summary>
        public void StartNewGame()
        {
            this.LeftTarget.ManuelProbeSign = true;
            this.RightTarget.ManuelProbeSign = true;
            this.LeftTarget.IsProbe = true;
            this.RightTarget.IsProbe = true;

            this.InitControl(false);
            // Dropping the cached player makes PlayShot load the sound again on its next use.
            this.mSoundPlayer = null;

            if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer)
            {
                // Loads the shot file whose shots the computer replays; it must be loaded before
                // SecurityShots is read below.
                ProviderFactory.Instance.FileProvider.LoadSecurityFile(ProviderFactory.Instance.BuliGameProvider.ActualConfig.FileName);
            }

            // The game's target type must match the target currently selected; otherwise the user
            // is told and Stop is called.
            if (this.TargetType != ProviderFactory.Instance.TargetProvider.ActualTargetType)
            {
                MessageBox.Show(string.Format(this.langProvider.GetText("Text249"), ProviderFactory.Instance.TargetProvider.ActualTargetType.ToString()), this.langProvider.GetText("Text182"));
                this.Stop();
            }

            this.mLeftSerien = new int[6];
            this.mRightSerien = new int[6];
            this.mLeftShotCount = 0;
            this.mRightShotCount = 0;
            this.actualShotIndex = 0;
            this.CanShotReceive = false;
            if (this.mTimer != null)
            {
                this.mTimer.Dispose();
                this.mTimer = null;
            }

            if (this.mTimerCounter != null)
            {
                this.mTimerCounter.Dispose();
                this.mTimerCounter = null;
            }

            if (this.mTimerWait != null)
            {
                this.mTimerWait.Dispose();
                this.mTimerWait = null;
            }

            finishGegner = false;

            this.TotalRight = 0;
            this.TotalLeft = 0;
            TotalRightFuture = -1;
            TotalLeftFuture = -1;
            mLeftShotList = new List<ElementTrace>();
            mRightShotList = new List<ElementTrace>();

            this.RightShooter.Content = this.langProvider.GetText("Text247");
            // Delay before the computer's first probe shot.
            this.actualShotTime = TimeSpan.FromSeconds(20);

            if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer)
            {
                // Each non-empty entry contributes its first non-NoHit shot, and First throws if
                // an entry holds only NoHit shots. The shots are then split by their IsMatch flag
                // into probe and match lists.
                var shots = ProviderFactory.Instance.ShotSourceProvider.SecurityShots.Where(n => n.Value.Count > 0).Select(n => new[] { n.Value.Where(m => m.Result != ShotValue.NoHit).First() }).ToList();
                this.mProbe = shots.Where(n => n[0].Result != ShotValue.NoHit && !n[0].IsMatch).Select(n => n.First()).ToList();
                this.mMatch = shots.Where(n => n[0].Result != ShotValue.NoHit && n[0].IsMatch).Select(n => n.First()).ToList();
            }

            this.mIsMatch = false;
            this.lblProbe.Content = this.langProvider.GetText("Text241");

            this.RightTimer.Visibility = Visibility.Hidden;
            this.RightInfo.Content = this.langProvider.GetText("Text248");
            this.RightInfo.Visibility = Visibility.Hidden;
            this.LeftInfo.Visibility = Visibility.Hidden;
            this.btnStartProbe.Visibility = Visibility.Visible;
            this.btnStartMatch.Visibility = Visibility.Hidden;
            this.btnStart.Visibility = Visibility.Hidden;
            this.btnJumpToMatch.Visibility = Visibility.Visible;
            this.LeftTarget.ShowWinnerSign = false;
            this.RightTarget.ShowWinnerSign = false;

            // The break between probe and match is always one minute.
            this.breakTime = TimeSpan.FromMinutes(1);
            this.UpdateValues();
            this.actualTime = TimeSpan.FromMinutes(ProviderFactory.Instance.BuliGameProvider.ActualConfig.ProbeTime);
            this.lblTime.Content = string.Format("{0:00}:{1:00}", this.actualTime.Minutes, this.actualTime.Seconds);
        }

        /// <summary>
        /// Refreshes both scores and all twelve series labels. A left projection is shown before
        /// the total, e.g. "(385) 120", and a right one after it, e.g. "118 (379)". During the
        /// match it also updates the winner signs.
        /// </summary>
        private void UpdateValues()
        {
            if (this.TotalLeftFuture == -1)
            {
                this.ScoreShooter1.Content = this.TotalLeft;
            }
            else
            {
                this.ScoreShooter1.Content = "(" + this.TotalLeftFuture + ") " + this.TotalLeft;
            }


            if (this.TotalRightFuture == -1)
            {
                this.ScoreShooter2.Content = this.TotalRight;
            }
            else
            {
                this.ScoreShooter2.Content = this.TotalRight + " (" + this.TotalRightFuture + ")";
            }


            this.RightSerie1Value.Content = this.mRightSerien[0];
            this.RightSerie2Value.Content = this.mRightSerien[1];
            this.RightSerie3Value.Content = this.mRightSerien[2];
            this.RightSerie4Value.Content = this.mRightSerien[3];
            this.RightSerie5Value.Content = this.mRightSerien[4];
            this.RightSerie6Value.Content = this.mRightSerien[5];

            this.LeftSerie1Value.Content = this.mLeftSerien[0];
            this.LeftSerie2Value.Content = this.mLeftSerien[1];
            this.LeftSerie3Value.Content = this.mLeftSerien[2];
            this.LeftSerie4Value.Content = this.mLeftSerien[3];
            this.LeftSerie5Value.Content = this.mLeftSerien[4];
            this.LeftSerie6Value.Content = this.mLeftSerien[5];
            if (this.mIsMatch)
            {
                this.SetShowWinner();
            }
        }

        /// <summary>
        /// While both projections exist, the higher one gets the winner sign and a tie clears both.
        /// Otherwise the signs are set from the real totals, with applause, only when both sides
        /// have finished.
        /// </summary>
        private void SetShowWinner()
        {
            if (this.TotalLeftFuture != -1 && this.TotalRightFuture != -1)
            {
                if (this.TotalLeftFuture > this.TotalRightFuture)
                {
                    this.LeftTarget.ShowWinnerSign = true;
                    this.RightTarget.ShowWinnerSign = false;
                }
                else if (this.TotalLeftFuture < this.TotalRightFuture)
                {
                    this.LeftTarget.ShowWinnerSign = false;
                    this.RightTarget.ShowWinnerSign = true;
                }
                else
                {
                    this.LeftTarget.ShowWinnerSign = false;
                    this.RightTarget.ShowWinnerSign = false;
                }
                return;
            }

            if (mLeftShotList.Count == ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount)
            {
                // The computer counts as finished when its shot index reaches ShotCount; a human
                // right shooter counts as finished when his list holds ShotCount shots.
                if ((ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer && actualShotIndex == ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount)
                   || (!ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer && mRightShotList.Count == ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount))
                {
                    if (this.TotalLeft > this.TotalRight)
                    {
                        this.LeftTarget.ShowWinnerSign = true;
                        this.RightTarget.ShowWinnerSign = false;
                    }
                    else if (this.TotalLeft < this.TotalRight)
                    {
                        this.LeftTarget.ShowWinnerSign = false;
                        this.RightTarget.ShowWinnerSign = true;
                    }
                    else
                    {
                        this.LeftTarget.ShowWinnerSign = false;
                        this.RightTarget.ShowWinnerSign = false;
                    }

                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.PlayApplause));
                }
            }
        }

        /// <summary>
        /// Timer callback on a pool thread; the work itself runs on the UI thread.
        /// </summary>
        private void ShotCounterEvent(object param)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.ShotCounterEventAction));
        }

        /// <summary>
        /// One tick of the computer opponent: while the countdown is above zero it counts down and
        /// shows the remaining time, and at zero it fires the shot at actualShotIndex and schedules
        /// the next one from the recorded shot times.
        /// </summary>
        private void ShotCounterEventAction()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.UpdateValues));
            // While paused, only the display is refreshed and the countdown stands still.
            if (this.HasStarted == 0)
            {
                return;
            }

            if ((int)this.actualShotTime.TotalSeconds == 0)
            {
                // In the match, a computer shot updates series and total exactly like a live shot,
                // including the 100-series sound.
                if (this.mIsMatch && this.actualShotIndex < this.mMatch.Count)
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.PlayShot));
                    var shot = this.mMatch.Skip(actualShotIndex).First();
                    int wert = (int)(shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result);
                    int serienIndex = (actualShotIndex) / 10;

                    this.mRightSerien[serienIndex] += wert;
                    if (this.mRightSerien[serienIndex] == 100)
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.Play100));
                    }

                    this.TotalRight += wert;
                    this.RightTarget.Elemente = new List<ElementTrace>() { shot };
                    // The projection starts from the eighth shot (index 7) and uses index + 1
                    // shots; it is not computed for the last match shot.
                    if (actualShotIndex >= 7 && actualShotIndex + 1 < mMatch.Count)
                    {
                        TotalRightFuture = calculateTrendTotalRing(this.mMatch, actualShotIndex + 1);
                    }
                    this.SetShowWinner();
                }
                else if (this.actualShotIndex < this.mProbe.Count)
                {
                    var shot = this.mProbe.Skip(actualShotIndex).First();

                    int wert = (int)(shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result);
                    int serienIndex = (actualShotIndex) / 10;

                    this.mRightSerien[serienIndex] += wert;
                    this.TotalRight += wert;

                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.PlayShot));
                    this.RightTarget.Elemente = new List<ElementTrace>() { shot };
                }

                // The next delay is the recorded time between this shot and the following one. For
                // shots recorded 35 seconds apart, the countdown is set to 35 and the next shot
                // fires on the 36th tick after this one.
                if (this.actualShotIndex + 1 < ProviderFactory.Instance.ShotSourceProvider.SecurityShots.Count)
                {
                    ElementTrace firstShot = null;

                    if (mIsMatch && actualShotIndex < mMatch.Count)
                    {
                        firstShot = this.mMatch.Skip(actualShotIndex).First();
                    }
                    else if (this.actualShotIndex < this.mProbe.Count)
                    {
                        firstShot = this.mProbe.Skip(actualShotIndex).First();
                    }

                    this.actualShotIndex++;
                    ElementTrace nextShot = null;
                    if (mIsMatch && actualShotIndex < mMatch.Count)
                    {
                        nextShot = this.mMatch.Skip(actualShotIndex).First();
                    }
                    else if (actualShotIndex < mProbe.Count)
                    {
                        nextShot = this.mProbe.Skip(actualShotIndex).First();
                    }

                    if (nextShot != null && firstShot != null)
                    {
                        this.actualShotTime = nextShot.Time.Subtract(firstShot.Time);

                    }
                    else
                    {
                        // With no following shot, the computer is done: its timer is stopped, and
                        // the name label shows the finished notice (match) or the probe notice.
                        if (mIsMatch)
                        {
                            this.TotalRightFuture = -1;
                            this.RightTimer.Visibility = Visibility.Hidden;
                            this.RightInfo.Content = this.langProvider.GetText("Text250");
                            this.RightShooter.Content = this.langProvider.GetText("Text247") + " - " + this.langProvider.GetText("Text250");
                            this.RightInfo.Visibility = Visibility.Hidden;
                            if (this.mTimer != null)
                            {
                                this.mTimer.Dispose();
                                this.mTimer = null;
                            }
                        }
                        else
                        {
                            this.RightTimer.Visibility = Visibility.Hidden;
                            this.RightInfo.Content = this.langProvider.GetText("Text248");
                            this.RightShooter.Content = this.langProvider.GetText("Text247") + " - " + this.langProvider.GetText("Text248");
                            this.RightInfo.Visibility = Visibility.Hidden;
                            if (this.mTimer != null)
                            {
                                this.mTimer.Dispose();
                                this.mTimer = null;
                            }
                        }
                    }
                }
                else
                {
                    // At the end of the source list the index still advances past the last shot,
                    // which lets the completion checks compare it with ShotCount.
                    this.actualShotIndex++;
                    if (this.mTimer != null)
                    {
                        this.mTimer.Dispose();
                        this.mTimer = null;
                    }
                }

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.UpdateValues));
            }
            else
            {
                // finishGegner overrides the countdown with zero, so after FinishMatch the
                // remaining computer shots fire one per second.
                this.actualShotTime = this.actualShotTime.Subtract(TimeSpan.FromSeconds(1));
                if (finishGegner)
                {
                    this.actualShotTime = TimeSpan.FromSeconds(0);
                }

                if (finishGegner)
                {
                    this.RightTimer.Content = this.langProvider.GetText("Text251");
                    this.RightShooter.Content = this.langProvider.GetText("Text247") + " - " + this.langProvider.GetText("Text251");
                }
                else if ((int)this.actualShotTime.TotalSeconds > 60)
                {
                    this.RightTimer.Content = string.Format("{0:00}:{1:00}", this.actualShotTime.Minutes, this.actualShotTime.Seconds);
                    this.RightShooter.Content = this.langProvider.GetText("Text247") + " - " + string.Format("{0:00}:{1:00}", this.actualShotTime.Minutes, this.actualShotTime.Seconds);
                }
                else
                {
                    this.RightShooter.Content = this.langProvider.GetText("Text247") + " - " + ((int)this.actualShotTime.TotalSeconds).ToString();
                    this.RightTimer.Content = (int)this.actualShotTime.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// Loads the shot sound from the application resources only once and reuses the player; any
        /// failure while loading or playing is swallowed, so no sound error stops the game.
        /// </summary>
        private void PlayShot()
        {
            try
            {
                if (this.mSoundPlayer == null)
                {
                    this.mStreamResourceInfo = Application.GetResourceStream(new Uri("pack://application:,,,/ShotAnalyzer;component/Sound/Shot.wav"));
                    if (this.mStreamResourceInfo != null)
                    {
                        var stream = this.mStreamResourceInfo.Stream;
                        this.mSoundPlayer = new SoundPlayer(stream);
                    }
                }

                if (this.mSoundPlayer != null)
                {
                    this.mSoundPlayer.Play();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a new player for the applause on every call instead of caching it; errors are
        /// swallowed as in PlayShot.
        /// </summary>
        private void PlayApplause()
        {
            try
            {
                var streamResourceInfo = Application.GetResourceStream(new Uri("pack://application:,,,/ShotAnalyzer;component/Sound/Applause.wav"));
                if (streamResourceInfo != null)
                {
                    SoundPlayer player = new SoundPlayer(streamResourceInfo.Stream);
                    player.Play();
                }
            }
            catch
            {
            }
        }

        private void Play100()
        {
            PlayShot();
            PlayApplause();
        }

        /// <summary>
        /// Timer callback on a pool thread; the phase-clock work runs on the UI thread.
        /// </summary>
        private void TimerCounterEvent(object param)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.TimerCounterEventAction));
        }

        /// <summary>
        /// Counts the phase clock down by one second. At zero it ends the probe (into the break) or
        /// the match. During the match it also stops the clock early once both sides are complete.
        /// </summary>
        private void TimerCounterEventAction()
        {
            if (this.HasStarted == 0)
            {
                return;
            }

            this.actualTime -= TimeSpan.FromSeconds(1);
            this.lblTime.Content = string.Format("{0:00}:{1:00}", this.actualTime.Minutes, this.actualTime.Seconds);

            if (actualTime.TotalSeconds <= 0)
            {
                this.mTimerCounter.Dispose();
                this.mTimerCounter = null;
                // The clock is already disposed here, so FinishProbe and FinishMatch find it null.
                if (this.mIsMatch == false)
                {
                    this.FinishProbe();
                }
                else
                {
                    this.FinishMatch();
                    this.TotalRightFuture = -1;
                    this.TotalLeftFuture = -1;
                    // Applause plays when time runs out only if the computer and the left shooter
                    // both finished and the left side did not lose.
                    if (this.mIsMatch && this.actualShotIndex >= ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount && this.mLeftShotCount >= ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount && this.TotalLeft >= this.TotalRight)
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.PlayApplause));
                    }
                }
            }
            else
            {
                // actualShotIndex advances only in computer mode, so this early stop applies to a
                // game against the computer.
                if (this.mIsMatch && this.actualShotIndex >= ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount && this.mLeftShotCount >= ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount)
                {
                    this.TotalRightFuture = -1;
                    this.TotalLeftFuture = -1;
                    this.mTimerCounter.Dispose();
                    this.mTimerCounter = null;
                    if (this.TotalLeft >= this.TotalRight)
                    {

                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.PlayApplause));
                    }
                }
            }
        }

        private void TimerWaitEvent(object param)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.TimerWaitEventAction));
        }

        /// <summary>
        /// Counts the break down each second; when it reaches zero the timer is released and the
        /// match starts.
        /// </summary>
        private void TimerWaitEventAction()
        {
            this.breakTime -= TimeSpan.FromSeconds(1);
            this.btnStartMatch.Visibility = Visibility.Hidden;
            this.lblTime.Content = string.Format("{0:00}:{1:00}", this.breakTime.Minutes, this.breakTime.Seconds);
            if (this.breakTime.TotalSeconds <= 0)
            {
                this.mTimerWait.Dispose();
                this.mTimerWait = null;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.StartMatch));
            }
        }

        /// <summary>
        /// Starts the match as if the start-match button had been clicked; the handler does not use
        /// its arguments.
        /// </summary>
        private void StartMatch()
        {
            this.btnStartMatch_Click(this, null);
        }

        /// <summary>
        /// Ends the probe: blocks shots, stops the computer and the clock, switches to match mode
        /// and starts the break timer. actualTime is set to the match length now so the clock
        /// starts from it when the match begins.
        /// </summary>
        private void FinishProbe()
        {
            this.CanShotReceive = false;
            if (this.mTimer != null)
            {
                this.mTimer.Dispose();
                this.mTimer = null;
            }

            if (this.mTimerCounter != null)
            {
                this.mTimerCounter.Dispose();
                this.mTimerCounter = null;
            }

            this.mIsMatch = true;
            this.btnStartProbe.Visibility = Visibility.Hidden;
            this.btnJumpToMatch.Visibility = Visibility.Hidden;
            this.btnStart.Visibility = Visibility.Hidden;
            this.btnStartMatch.Visibility = Visibility.Hidden;
            this.actualTime = TimeSpan.FromMinutes(ProviderFactory.Instance.BuliGameProvider.ActualConfig.MatchTime);
            // The clock label shows the break time, which TimerWaitEventAction keeps updating.
            this.lblTime.Content = string.Format("{0:00}:{1:00}", this.breakTime.Minutes, this.breakTime.Seconds);
            this.lblProbe.Content = this.langProvider.GetText("Text245");
            this.RightShooter.Content = this.langProvider.GetText("Text247");
            this.mTimerWait = new Timer(TimerWaitEvent, null, 1000, 1000);
        }

        /// <summary>
        /// Ends the match for scoring: blocks shots, hides the buttons and refreshes values and
        /// winner signs. Against the computer it lets the remaining computer shots fire quickly
        /// instead of stopping them. The phase clock is stopped.
        /// </summary>
        private void FinishMatch()
        {
            this.CanShotReceive = false;
            this.btnStartProbe.Visibility = Visibility.Hidden;
            this.btnJumpToMatch.Visibility = Visibility.Hidden;
            this.btnStartMatch.Visibility = Visibility.Hidden;
            this.btnStart.Visibility = Visibility.Hidden;
            this.UpdateValues();
            if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer)
            {
                if (this.actualShotIndex < ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount)
                {
                    this.finishGegner = true;
                }
                else if (this.mTimer != null)
                {
                    this.mTimer.Dispose();
                    this.mTimer = null;
                }
            }

            if (this.mTimerCounter != null)
            {
                this.mTimerCounter.Dispose();
                this.mTimerCounter = null;
            }
        }

        /// <summary>
        /// Projects a final total from the first index + 1 shots. The rounded mean m is taken for
        /// six shots at its whole part and for four shots at m minus 0.1 to 0.4, then multiplied by
        /// the number of ten-shot series. For m = 9.5 and 40 shots that is (54 + 9 + 9 + 9 + 9) * 4
        /// = 360.
        /// </summary>
        private int CalcFutureEndValue(List<ElementTrace> shotlist, int index)
        {
            index++;
            var anz = shotlist.Take(index).Count(n => (n.AnlagenShot != null ? n.AnlagenShot.Result : n.Result) < 10);
            var sum = shotlist.Take(index).Sum(n => n.AnlagenShot != null ? n.AnlagenShot.Result : n.Result);

            double futureValue = (double)((int)Math.Round(sum / index, 1) * 6 + (int)(Math.Round(sum / index, 1) - 0.1) + (int)(Math.Round(sum / index, 1) - 0.2) + (int)(Math.Round(sum / index, 1) - 0.3) + (int)(Math.Round(sum / index, 1) - 0.4)) * (ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount / 10);

            // The projection is capped so it never exceeds the maximum still reachable: with two
            // shots of 8 among 40, at most 400 - 4 = 396.
            if (anz > 0)
            {
                int sum10 = 0;
                foreach (ElementTrace shot in shotlist.Take(index))
                {
                    if ((shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result) < 10)
                    {
                        sum10 += (int)(shot != null && shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result);
                    }
                }

                int maxvalue = ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount * 10;

                if ((maxvalue - futureValue) < (anz * 10 - sum10))
                {
                    futureValue = maxvalue - (anz * 10 - sum10);
                }
            }

            return (int)futureValue;
        }

        /// <summary>
        /// Projects a 40-shot total from the first index shots, or returns their exact whole-ring
        /// sum once 40 or more shots are given.
        /// </summary>
        private int calculateTrendTotalRing(List<ElementTrace> shotlist, int index)
        {
            double resultSum = 0;
            double rate = 0;
            double shotsLeft = 0;
            int erg = 0;
            int restSchuss = 0;
            int maxValue = 0;
            int sum = 0;
            if (index < 40)
            {
                foreach (var shot in shotlist.Take(index))
                {
                    resultSum += (shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result);
                    sum += (int)(shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result);
                }

                // resultSum keeps the raw results and sum their integer parts, both scaled to tenths.
                resultSum *= 10;
                sum *= 10;
                // The per-shot rate averages a damped mean (resultSum / 1.05 * 0.75) with a boosted one
                // (sum * 1.25). For ten shots of 9: resultSum = sum = 900, so rate = (642.86 + 1125) / 2
                // / 10 = 88.39.
                rate = (resultSum / 1.05 * 0.75 + sum * 1.25) / 2 / index;
                // The remaining shots are projected at the rate and rounded to whole rings (tenths
                // to multiples of 10), then added to the sum so far. Continuing the example: 30 *
                // 88.39 + 5 = 2656.8 becomes 2650, so erg is 3550.
                shotsLeft = 40 - index;
                erg = (int)(sum + (long)(rate * shotsLeft + 5) / 10 * 10);
                // Tenths already lost against 10 per shot; with that loss the best possible total
                // is 4000 - 100 = 3900 in the example, which caps erg.
                restSchuss = index * 100 - sum;
                maxValue = 4000 - restSchuss;
                if (erg > maxValue)
                {
                    erg = maxValue;
                }

                // Back from tenths to whole rings: 3550 gives a projection of 355.
                erg /= 10;
            }
            else
            {
                erg = shotlist.Take(index).Sum(n => (int)(n.AnlagenShot != null ? n.AnlagenShot.Result : n.Result));
            }

            return erg;
        }

        #endregion Start

        #region Stop

        /// <summary>
        /// Marks the game as stopped and resets targets and timers, leaving shots blocked.
        /// </summary>
        public void Stop()
        {
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsStarted = false;
            this.InitControl(true);
        }

        #endregion Stop

        #region Animation

        public void StopAnimation()
        {
        }

        public void StartAnimation()
        {
        }

        #endregion Animation

        #region Methods

        /// <summary>
        /// Adds a shot marker to the game canvas at a random left offset, between minus the marker
        /// width and the parent's width minus the marker width. Markers are numbered in the order
        /// they were added and drawn above other content at Z-index 100.
        /// </summary>
        public void AddShotControl(ElementTrace et)
        {
            ShotControl shotC = new ShotControl();
            shotC.Width = mControlWidth;
            shotC.Height = mControlWidth;
            double windowwidth = (double)this.Parent.GetValue(ActualWidthProperty);

            int left = mRand.Next((int)windowwidth);

            shotC.SetValue(Canvas.LeftProperty, left - mControlWidth);
            shotC.Treffer.StartShotNumber = mShots.Count + 1;
            shotC.Shot = et;

            this.mShots.Add(shotC);
            shotC.SetValue(Panel.ZIndexProperty, 100);
            this.GameContent.Children.Add(shotC);
        }

        /// <summary>
        /// Resets the control: blocks shots, removes one FinishGame overlay, stops all three timers
        /// and reconfigures both targets from the current settings. Only a non-stop reset enables
        /// shot receiving again at the end.
        /// </summary>
        private void InitControl(bool isstop)
        {
            this.CanShotReceive = false;

            this.SetLanguage();

            // Walks the children from the end so RemoveAt does not shift indexes still to be
            // checked; only the last FinishGame found is removed.
            for (int i = this.GameContent.Children.Count - 1; i >= 0; i--)
            {
                if (this.GameContent.Children[i] is FinishGame)
                {
                    this.GameContent.Children.RemoveAt(i);
                    break;
                }
            }

            if (this.mTimer != null)
            {
                this.mTimer.Dispose();
                this.mTimer = null;
            }

            if (this.mTimerCounter != null)
            {
                this.mTimerCounter.Dispose();
                this.mTimerCounter = null;
            }

            if (this.mTimerWait != null)
            {
                this.mTimerWait.Dispose();
                this.mTimerWait = null;
            }

            this.LeftTarget.ManuelProbeSign = true;
            this.RightTarget.ManuelProbeSign = true;
            // The probe flag is forced only outside the match, so a reset during the match keeps
            // the targets in match mode.
            if (!this.mIsMatch)
            {
                this.LeftTarget.IsProbe = true;
                this.RightTarget.IsProbe = true;
            }

            this.LeftTarget.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.LeftTarget.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.LeftTarget.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            this.LeftTarget.ZoomStep = Key.D8;
            this.LeftTarget.Elemente = new List<ElementTrace>();
            this.LeftTarget.ReInit(false);

            this.RightTarget.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.RightTarget.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.RightTarget.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            this.RightTarget.ZoomStep = Key.D8;
            this.RightTarget.Elemente = new List<ElementTrace>();
            this.RightTarget.ReInit(false);

            if (isstop)
            {
                return;
            }

            this.StartShotReceive();
        }

        public void StartShotReceive()
        {
            this.CanShotReceive = true;
        }

        public void GameFinish()
        {
            this.CanShotReceive = false;
        }

        /// <summary>
        /// Only shows the shot on the left target; unlike LeftShot it changes no count, series or
        /// total.
        /// </summary>
        public void AddShot(ElementTrace et)
        {
            if (this.CanShotReceive == false)
            {
                return;
            }

            this.LeftTarget.Elemente = new List<ElementTrace>() { et };
        }

        /// <summary>
        /// Toggles pause: pausing blocks shots and makes both timer handlers return early, while
        /// resuming accepts shots again. The button then shows the start text while paused and
        /// Text245 while running.
        /// </summary>
        private void BtnStart_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.HasStarted == 1)
            {
                this.btnStart.Content = this.langProvider.GetText("Text243");
                this.HasStarted = 0;
                this.CanShotReceive = false;
            }
            else
            {
                this.btnStart.Content = this.langProvider.GetText("Text245");
                this.HasStarted = 1;
                this.CanShotReceive = true;
            }
        }

        /// <summary>
        /// Starts the probe: accepts shots, starts the computer's shot timer in computer mode and
        /// starts the phase clock, both ticking every second after a one-second delay.
        /// </summary>
        private void btnStartProbe_Click(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsStarted = true;

            this.LeftTarget.IsProbe = true;
            this.RightTarget.IsProbe = true;

            this.mLeftShotCount = 0;
            this.CanShotReceive = true;

            if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer)
            {
                this.mTimer = new Timer(ShotCounterEvent, null, 1000, 1000);
            }
            this.mTimerCounter = new Timer(this.TimerCounterEvent, null, 1000, 1000);
            this.HasStarted = 1;
            this.btnStartProbe.Visibility = Visibility.Hidden;
            this.btnStart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts the match, from the button or at the end of the break: stops any remaining break
        /// timer and clears all shots, series, totals, projections and the computer's shot index.
        /// In computer mode the computer's first match shot comes after 30 seconds, and the clock
        /// counts down the match time set in FinishProbe.
        /// </summary>
        private void btnStartMatch_Click(object sender, RoutedEventArgs e)
        {
            if (this.mTimerWait != null)
            {
                this.mTimerWait.Dispose();
                this.mTimerWait = null;
            }

            this.LeftTarget.IsProbe = false;
            this.RightTarget.IsProbe = false;
            this.LeftTarget.ManuelProbeSign = true;
            this.RightTarget.ManuelProbeSign = true;

            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsStarted = true;
            this.LeftTarget.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.LeftTarget.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.LeftTarget.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            this.LeftTarget.ZoomStep = Key.D8;
            this.LeftTarget.Elemente = new List<ElementTrace>();
            this.LeftTarget.ReInit(false);

            this.RightTarget.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.RightTarget.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.RightTarget.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            this.RightTarget.ZoomStep = Key.D8;
            this.RightTarget.Elemente = new List<ElementTrace>();
            this.RightTarget.ReInit(false);

            mLeftShotList = new List<ElementTrace>();
            mRightShotList = new List<ElementTrace>();

            this.CanShotReceive = true;
            this.mLeftShot = null;
            this.mRightShot = null;
            this.LeftTarget.Elemente = null;
            this.RightTarget.Elemente = null;
            this.TotalRight = 0;
            this.TotalLeft = 0;
            this.mLeftSerien = new int[6];
            this.mRightSerien = new int[6];
            this.mLeftShotCount = 0;
            this.mRightShotCount = 0;
            this.actualShotIndex = 0;
            this.lblProbe.Content = this.langProvider.GetText("Text242");
            this.actualShotIndex = 0;
            TotalRightFuture = -1;
            TotalLeftFuture = -1;
            if (ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer)
            {
                this.actualShotTime = TimeSpan.FromSeconds(30);
                this.mTimer = new Timer(ShotCounterEvent, null, 1000, 1000);
            }

            this.mTimerCounter = new Timer(this.TimerCounterEvent, null, 1000, 1000);

            this.UpdateValues();
            // Setting HasStarted to 1 also resumes a game that was paused before the match.
            this.HasStarted = 1;
            this.btnStartMatch.Visibility = Visibility.Hidden;
            this.RightTimer.Visibility = Visibility.Hidden;
            this.RightInfo.Visibility = Visibility.Hidden;
            this.btnStart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Skips the rest of the probe and goes straight to the break. Unless the settings allow
        /// playing without the electronic machine, the machine must be connected, otherwise a
        /// message is shown and nothing changes.
        /// </summary>
        private void btnJumpToMatch_Click(object sender, RoutedEventArgs e)
        {
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine == false && ProviderFactory.Instance.AnlagenProvider.IsConnected == false)
            {
                MessageBox.Show(this.langProvider.GetText("Text252"), this.langProvider.GetText("Text182"));
                return;
            }
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsStarted = true;
            this.FinishProbe();
        }
        #endregion Methods

        #region Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path stops and releases the sound player and the three timers;
        /// the finalizer path releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.mSoundPlayer != null)
                {
                    this.mSoundPlayer.Stop();
                    this.mSoundPlayer.Dispose();
                }

                if (this.mTimer != null)
                {
                    this.mTimer.Dispose();
                }

                if (this.mTimerCounter != null)
                {
                    this.mTimerCounter.Dispose();
                }

                if (this.mTimerWait != null)
                {
                    this.mTimerWait.Dispose();
                }
            }
        }

        #endregion Dispose
    }
}
