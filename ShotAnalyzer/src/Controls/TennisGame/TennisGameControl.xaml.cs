/*
 * Runs a two-sided shooting match scored like tennis, with a left shooter against either a
 * computer opponent or a second human on the right. Shots arrive through the LeftShot and
 * RightShot setters. These alternate turns with the LeftShotDisable and RightShotDisable flags and
 * pass each shot to CalcPoint. CalcPoint compares the new shot with the other side's standing shot
 * and then advances the point, game, Einstand, tie-break and set state held in the shared fields.
 * When the opponent is the computer, DoPC starts a one-second countdown timer whose last tick
 * posts a random shot to RightShot on the UI thread, and a test mode feeds left shots into the
 * same timed loop.
 */
namespace ShotAnalyzer.Controls.TennisGame
{
    using ShotAnalyzer.BLL;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using ShotAnalyzer.Controls.PyramidGame;
    /// <summary>
    /// Interaktionslogik für TennisGameControl.xaml
    /// </summary>
    public partial class TennisGameControl : UserControl, IDisposable
    {
        /// <summary>
        /// Each side's standing shot in the current rally. Both are set back to null once a rally
        /// or game is decided, so a non-null value means that shot still has to be answered.
        /// </summary>
        private GALVATRA.ShotAnalyzer.BE.ElementTrace mLeftShot = null;
        private GALVATRA.ShotAnalyzer.BE.ElementTrace mRightShot = null;
        /// <summary>
        /// Set once both sides reach SatzEnde games. From then on rallies count in tie_break
        /// instead of teil, and a one-game lead ends the set.
        /// </summary>
        private bool is_tie_break = false;
        /// <summary>
        /// Set when teil reaches 45 for both sides. While it is true, rallies count in the Einstand
        /// array and teil stays at 45 until one side leads by two.
        /// </summary>
        bool is_Einstand = false;
        /// <summary>
        /// Turn locks: a setter returns without effect while its own flag is true, and each
        /// accepted shot locks its own side and frees the other.
        /// </summary>
        bool LeftShotDisable = false;
        bool RightShotDisable = false;
        private bool TestRunning;
        /// <summary>
        /// Test mode state: the index of the next left shot in TestRunningETList and the one-shot
        /// timer that delivers it.
        /// </summary>
        private int TestRunningActualShotIndex;
        private Timer TestRunningTimer = null;
        private List<GALVATRA.ShotAnalyzer.BE.ElementTrace> TestRunningETList;
        double[] lastshot = new double[2];
        /// <summary>
        /// Per-side rally counters for the tie-break and Einstand phases, with index 0 for left and
        /// 1 for right.
        /// </summary>
        int[] tie_break = new int[2];
        int[] Einstand = new int[2];
        /// <summary>
        /// True when the left side serves the next rally. It is toggled after every game and after
        /// every second tie-break rally.
        /// </summary>
        bool LeftServe = true;

        /// <summary>
        /// Number of games that triggers the set-end check in CalcPoint. InitControl replaces it
        /// with the configured Games value.
        /// </summary>
        private int SatzEnde = 3;
        /// <summary>
        /// Games won per side (gesamt) and points in the current game (teil), counted in steps of
        /// 15 where 60 means the game is won. Index 0 is left, 1 is right.
        /// </summary>
        private int[] gesamt = new int[] { 0, 0 };
        private int[] teil = new int[] { 0, 0 };
        /// <summary>
        /// Gates only non-null left shots; RightShot never checks it.
        /// </summary>
        private bool CanShotReceive { get; set; }
        public double MinValue { get; set; }
        /// <summary>
        /// Seconds the computer waits before its shot. Every use rounds it to whole seconds.
        /// </summary>
        public double PCShotDelay { get; set; }
        public bool IsStarted { get; set; }
        bool GameFinish = false;
        public GALVATRA.ShotAnalyzer.BE.Shooter ActualShooterLeft { get; set; }
        public string Gegner { get; set; }

        /// <summary>
        /// Countdown timer for the computer shot and the whole seconds still to run, ticking once
        /// per second until the count reaches 0.
        /// </summary>
        private Timer mShotCounterTimer = null;
        private int mShotCounterMaxTime = 0;

        #region Constructor
        private System.Threading.Thread mTestThread = null;
        public TennisGameControl()
        {
            InitializeComponent();
            Gegner = "PC";
            langProvider = ProviderFactory.Instance.LanguageProvider;
            // When the high score cannot be loaded, a default config with MinValue 10 and an empty
            // high-score list is created and saved at once, so later reads of ActualConfig find an
            // object.
            if (!ProviderFactory.Instance.TennisGameProvider.LoadHighScore())
            {
                ProviderFactory.Instance.TennisGameProvider.ActualConfig = new GALVATRA.ShotAnalyzer.BE.TennisGameConfig();
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.MinValue = 10;
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.HighScoreList = new List<GALVATRA.ShotAnalyzer.BE.TennisGameHighScore>();
                ProviderFactory.Instance.TennisGameProvider.SaveHighScore();
            }
            this.CanShotReceive = false;
            this.InitControl(false);
        }

        /// <summary>
        /// Resets scores, turn state, targets and animations for a new game and, unless isstop is
        /// true, reopens shot reception.
        /// </summary>
        private void InitControl(bool isstop)
        {
            this.CanShotReceive = false;
            AufschlagLinks.Content = langProvider.GetText("Text324");
            AufschlagRechts.Content = langProvider.GetText("Text324");
            LeftShooter.Content = langProvider.GetText("Text109");
            RightShooter.Content = langProvider.GetText(Gegner == "PC" ? "Text30" : "Text247");
            AufschlagLinks.Visibility = System.Windows.Visibility.Visible;
            AufschlagRechts.Visibility = System.Windows.Visibility.Collapsed;
            // Walks the children backwards and removes only the last FinishGame element, stopping
            // at the first match.
            for (int i = GameContent.Children.Count - 1; i >= 0; i--)
            {
                if (GameContent.Children[i] is FinishGame)
                {
                    GameContent.Children.RemoveAt(i);
                    break;
                }
            }

            if (this.mTestThread != null)
            {
                this.mTestThread.Abort();
            }
            // The finish flag is cleared before the LeftShot and RightShot resets below, because
            // both setters return early while it is set.
            GameFinish = false;
            TestRunning = false;
            LeftServe = true;
            this.mLeftShot = null;
            this.mRightShot = null;
            Array.Clear(Einstand, 0, 2);
            gesamt = new int[] { 0, 0 };
            teil = new int[] { 0, 0 };
            Array.Clear(tie_break, 0, 2);
            this.is_tie_break = false;
            // The set length is read from the tennis config on every reset, so a changed Games
            // value applies from the next game on.
            SatzEnde = ProviderFactory.Instance.TennisGameProvider.ActualConfig.Games;
            ScoreShooter1.Content = gesamt[0];
            ScoreShooter2.Content = gesamt[1];
            if (tie_break[0] > 0 || tie_break[1] > 0)
            {
                ScorePart.Content = string.Format("({2}) {0} / {1} ({3})", teil[0], teil[1], tie_break[0], tie_break[1]);
            }
            else
            {
                ScorePart.Content = string.Format("{0} / {1}", teil[0], teil[1]);
            }
            IsStarted = true;
            // Clearing LeftShot and then RightShot in this order leaves the left side free and the
            // right side locked from any turn state these members produce, because each setter
            // that gets past its guards hands the turn to the other side.
            LeftShot = null;
            RightShot = null;
            // Both targets get the current configuration, target type and Kaliber plus an empty
            // Elemente list, so neither shows a shot from the last game.
            this.LeftTarget.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.LeftTarget.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.LeftTarget.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            this.LeftTarget.ZoomStep = Key.D8;
            this.LeftTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>();
            this.RightTarget.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.RightTarget.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.RightTarget.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            this.RightTarget.ZoomStep = Key.D8;
            this.RightTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>();

            GameInfo.Visibility = Visibility.Visible;

            if (LeftServe)
            {
                AnimationLeft.Source = GetPicture("AufschlagLinks");
                AnimationRight.Source = GetPicture("WartenRechts");
            }
            else
            {
                AnimationLeft.Source = GetPicture("WartenLinks");
                AnimationRight.Source = GetPicture("AufschlagRechts");
            }
            // Stop resets the board but leaves shot reception off. A normal start and the test
            // button accept shots again.
            if (isstop)
            {
                return;
            }
            this.StartShotReceive();
        }

        #endregion

        #region Öffentliche Methoden

        /// <summary>
        /// Only opens the CanShotReceive gate; InitControl calls it when isstop is false, and Stop
        /// leaves the gate closed.
        /// </summary>
        public void StartShotReceive()
        {
            this.CanShotReceive = true;
        }

        /// <summary>
        /// Resets the board and marks the configured game as started.
        /// </summary>
        public void StartNewGame()
        {
            InitControl(false);
            ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsStarted = true;
        }

        GALVATRA.ShotAnalyzer.BLL.Provider.LanguageProvider langProvider;

        /// <summary>
        /// Accepts a left shot only while reception is open, the game is unfinished and it is the
        /// left side's turn, then scores it through CalcPoint and hands the turn to the right. A
        /// null value skips the reception gate and just passes the turn, which InitControl relies
        /// on.
        /// </summary>
        public GALVATRA.ShotAnalyzer.BE.ElementTrace LeftShot
        {
            set
            {
                if (!CanShotReceive && value != null)
                    return;

                if (GameFinish)
                {
                    return;
                }

                if (LeftShotDisable)
                {
                    return;
                }

                mLeftShot = value;
                LeftShotDisable = true;
                RightShotDisable = false;
                if (value != null)
                {
                    LeftTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>() { mLeftShot };
                    CalcPoint(true);
                    // CalcPoint clears mLeftShot when a rally or game is decided, so a non-null
                    // value here means the rally is still open and the computer must answer it.
                    if (mLeftShot != null )
                    {
                        if (Gegner == "PC")
                        {
                            DoPC();
                        }
                    }else
                    {
                        // The rally is decided and the left side serves again, so the turn
                        // hand-over made above is undone.
                        if(LeftServe)
                        {
                            LeftShotDisable = false;
                            RightShotDisable = true;
                        }
                    }
                    
                }
                else
                {
                    if (mLeftShot != null)
                        LeftTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>();
                }
            }
            get
            {
                return mLeftShot;
            }
        }

        /// <summary>
        /// Same turn logic as LeftShot for the right side but without the CanShotReceive gate, so a
        /// computer shot or a second shooter's shot is scored whenever it is the right side's turn.
        /// </summary>
        public GALVATRA.ShotAnalyzer.BE.ElementTrace RightShot
        {
            set
            {
                if (GameFinish)
                {
                    return;
                }

                if (RightShotDisable)
                {
                    return ;
                }

                mRightShot = value;
                LeftShotDisable = false;
                RightShotDisable = true;
                
                if ( value != null )
                {
                    RightTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>() { mRightShot };
                    CalcPoint(false);
                }
                else
                {
                    if (mRightShot != null)
                        RightTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>();
                }

            }
            get
            {
                return mRightShot;
            }
        }
        #endregion

        #region Private Methoden

        /// <summary>
        /// Starts test mode at the first list entry. The first left shot follows after PCShotDelay
        /// rounded to whole seconds, so 2.6 becomes 3000 ms.
        /// </summary>
        private void StartTestRunning()
        {
            TestRunning = true;
            this.TestRunningActualShotIndex = 0;
            this.StartTestRunningTimer((int)(Math.Round(PCShotDelay, 0) * 1000));
        }

        /// <summary>
        /// Any pending test timer is disposed first so only one is ever scheduled. A period of 0
        /// makes the new timer fire once after delay milliseconds.
        /// </summary>
        private void StartTestRunningTimer(int delay)
        {
            if (TestRunningTimer != null)
            {
                TestRunningTimer.Dispose();
                TestRunningTimer = null;
            }

            TestRunningTimer = new System.Threading.Timer(new TimerCallback(TestRunningTimerEvent), null, delay, 0);
        }

        /// <summary>
        /// Timer callbacks run on a thread-pool thread, so the work is marshalled to the UI thread
        /// before any control is touched.
        /// </summary>
        private void TestRunningTimerEvent(object param)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(TestRunningTimerAction));
        }

        /// <summary>
        /// Plays one test shot as the left shooter, then either starts the computer countdown or
        /// ends test mode after the last entry. ShotCounterEventAction restarts the timer for the
        /// next entry once the computer has shot.
        /// </summary>
        private void TestRunningTimerAction()
        {
            if (TestRunningTimer != null)
            {
                TestRunningTimer.Dispose();
                TestRunningTimer = null;
            }

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<GALVATRA.ShotAnalyzer.BE.ElementTrace>(this.SetLeft), TestRunningETList[TestRunningActualShotIndex]);
            TestRunningActualShotIndex++;
            if (TestRunningActualShotIndex < this.TestRunningETList.Count)
            {
                if (Gegner == "PC")
                {
                    DoPC();
                }
            }
            else
            {
                TestRunning = false;
            }
        }

        private void SetLeft(GALVATRA.ShotAnalyzer.BE.ElementTrace et)
        {
            this.LeftShot = et;
        }

        private void SetRight(GALVATRA.ShotAnalyzer.BE.ElementTrace et)
        {
            this.RightShot = et;
        }

        /// <summary>
        /// Loads a PNG by name from the Images/TennisGame folder of the ShotAnalyzer assembly
        /// resources through a pack URI.
        /// </summary>
        private BitmapImage GetPicture(string name)
        {
            return new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/TennisGame/" + name + ".png"));
        }
        /// <summary>
        /// Scores the side's newly stored shot against the other side's standing shot. A shot loses
        /// the rally only when its result is lower than the shot it answers; an equal or higher
        /// result keeps the rally going. Game, tie-break and set rules follow, then the next server
        /// and turn are set and the score display is refreshed. The caller must have stored the new
        /// shot first, since that side's property is read without a null check.
        /// </summary>
        private void CalcPoint(bool isleftshot)
        {
            bool changeserver = false;
            GameInfo.Visibility = Visibility.Hidden;
            if (isleftshot)
            {
                AnimationLeft.Source = GetPicture("WartenLinks");
                AnimationRight.Source = GetPicture("AnnahmeRechts");
                AufschlagLinks.Visibility = Visibility.Hidden;
                AufschlagRechts.Visibility = Visibility.Hidden;
                // A result from AnlagenShot takes precedence over the trace's own Result when one
                // is present.
                double LeftPoint = LeftShot.AnlagenShot != null ? LeftShot.AnlagenShot.Result : LeftShot.Result;
                // With no right shot yet, the left shot opens the rally: nothing is scored and
                // only the right target is cleared.
                if (RightShot != null)
                {
                    GameInfo.Visibility = Visibility.Hidden;
                    double RightPoint = RightShot.AnlagenShot != null ? RightShot.AnlagenShot.Result : RightShot.Result;
                    // The left shot is lower than the right shot it answers, so the right side
                    // wins the rally. Example: right 9.4 and left 8.7 give the right side 15 more
                    // points.
                    if (LeftPoint < RightPoint)
                    {
                        if (!is_tie_break && !is_Einstand)
                        {
                            // Points count 0, 15, 30, 45 and then 60, which wins the game;
                            // reaching 45 to 45 switches to Einstand instead.
                            teil[1] += 15;
                            if (teil[1] == 45 && teil[0] == 45 && !is_Einstand)
                            {
                                GameInfo.Text = langProvider.GetText("Text37");
                                GameInfo.Visibility = Visibility.Visible;
                                is_Einstand = true;
                            }
                            else if (teil[1] == 60)
                            {
                                // This text is replaced at the game check below, which sees teil
                                // at 60 in the same call.
                                GameInfo.Text = Gegner == "PC" ? langProvider.GetText("Text61") : string.Format(langProvider.GetText("Text60"), langProvider.GetText("Text247"));
                                GameInfo.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            // In Einstand each rally adds one to the winner's counter and the lead
                            // decides: 2 wins the game by lifting teil from 45 to 60, 1 is an
                            // advantage, and 0 clears both counters. Example: counters 1 and 0,
                            // right wins to make 1 to 1 and both clear; two more right wins reach
                            // 0 to 2 and the game.
                            if (is_Einstand)
                            {
                                Einstand[1]++;
                                GameInfo.Visibility = Visibility.Visible;
                                switch (Einstand[1] - Einstand[0])
                                {
                                    case 2:
                                        GameInfo.Text = Gegner == "PC" ? langProvider.GetText("Text61") : string.Format(langProvider.GetText("Text60"), langProvider.GetText("Text247"));
                                        teil[1] += 15;
                                        is_Einstand = false;
                                        break;
                                    case 1:
                                        GameInfo.Text = Gegner == "PC" ? langProvider.GetText("Text22") : string.Format(langProvider.GetText("Text21"), langProvider.GetText("Text247"));
                                        break;
                                    case 0:
                                        GameInfo.Text = langProvider.GetText("Text37");
                                        Array.Clear(Einstand, 0, 2);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else if (is_tie_break)
                            {
                                tie_break[1]++;
                                int tiesumme = tie_break[0] + tie_break[1];
                                if (tiesumme > 0 && tiesumme % 2 == 0)
                                {
                                    LeftServe = !LeftServe;
                                }
                            }

                        }

                        // Clearing both shots ends the rally; the LeftShot setter reads the null
                        // to give the serve back to the left side.
                        mLeftShot = null;
                        mRightShot = null;


                        changeserver = true;
                        // Shows the serve animation and marker for whoever serves the next rally.
                        if (LeftServe)
                        {
                            AnimationLeft.Source = GetPicture("AufschlagLinks");
                            AnimationRight.Source = GetPicture("WartenRechts");
                            AufschlagLinks.Visibility = Visibility.Visible;
                            AufschlagRechts.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            AnimationLeft.Source = GetPicture("WartenLinks");
                            AnimationRight.Source = GetPicture("AufschlagRechts");
                            AufschlagLinks.Visibility = Visibility.Hidden;
                            AufschlagRechts.Visibility = Visibility.Visible;
                            RightTarget.Elemente = mRightShot == null ? new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>() : new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>() { mRightShot };
                        }

                    }
                    else
                    {
                        // The left shot matched or beat the right shot, so the rally goes on and
                        // the right target is cleared for the answer.
                        if (!is_tie_break && !is_Einstand)
                        {
                            GameInfo.Visibility = Visibility.Hidden;
                        }
                        RightTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>();
                    }
                }
                else
                {
                    RightTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>();
                }
            }
            else
            {
                // Mirror of the left branch: a right shot lower than the standing left shot gives
                // the left side the rally.
                AnimationLeft.Source = GetPicture("AnnahmeLinks");
                AnimationRight.Source = GetPicture("WartenRechts");
                AufschlagLinks.Visibility = Visibility.Hidden;
                AufschlagRechts.Visibility = Visibility.Hidden;
                double RightPoint = RightShot.AnlagenShot != null ? RightShot.AnlagenShot.Result : RightShot.Result;

                if (LeftShot != null)
                {
                    GameInfo.Visibility = Visibility.Hidden;
                    double LeftPoint = LeftShot.AnlagenShot != null ? LeftShot.AnlagenShot.Result : LeftShot.Result;
                    if (RightPoint < LeftPoint)
                    {
                        if (!is_tie_break && !is_Einstand)
                        {
                            teil[0] += 15;
                            if (teil[1] == 45 && teil[0] == 45 && !is_Einstand)
                            {
                                GameInfo.Text = langProvider.GetText("Text37");
                                GameInfo.Visibility = Visibility.Visible;
                                is_Einstand = true;
                            }
                            else if (teil[0] == 60)
                            {
                                // This text is replaced at the game check below, which sees teil
                                // at 60 in the same call.
                                GameInfo.Text = "Punkt -> " + ActualShooterLeft.Vorname;
                                GameInfo.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            if (is_Einstand)
                            {
                                Einstand[0]++;
                                GameInfo.Visibility = Visibility.Visible;
                                switch (Einstand[0] - Einstand[1])
                                {
                                    case 2:
                                        GameInfo.Text = string.Format(langProvider.GetText("Text60"), ActualShooterLeft.Vorname);
                                        teil[0] += 15;
                                        is_Einstand = false;
                                        break;
                                    case 1:
                                        GameInfo.Text = string.Format(langProvider.GetText("Text21"), ActualShooterLeft.Vorname);
                                        break;
                                    case 0:
                                        GameInfo.Text = langProvider.GetText("Text37");
                                        Array.Clear(Einstand, 0, 2);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else if (is_tie_break)
                            {
                                tie_break[0]++;
                                int tiesumme = tie_break[0] + tie_break[1];
                                if (tiesumme > 0 && tiesumme % 2 == 0)
                                {
                                    LeftServe = !LeftServe;
                                }
                            }

                        }



                        if (LeftServe)
                        {
                            AnimationLeft.Source = GetPicture("AufschlagLinks");
                            AnimationRight.Source = GetPicture("WartenRechts");
                            AufschlagLinks.Visibility = Visibility.Visible;
                            AufschlagRechts.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            AnimationLeft.Source = GetPicture("WartenLinks");
                            AnimationRight.Source = GetPicture("AufschlagRechts");
                            AufschlagLinks.Visibility = Visibility.Hidden;
                            AufschlagRechts.Visibility = Visibility.Visible;
                            // When the right side serves next, the winning left shot stays shown
                            // on its target; this happens before mLeftShot is cleared below.
                            LeftTarget.Elemente = mLeftShot == null ? new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>() : new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>() { mLeftShot };
                        }


                        mLeftShot = null;
                        mRightShot = null;
                        changeserver = true;
                    }
                    else
                    {
                        if (!is_tie_break && !is_Einstand)
                        {
                            GameInfo.Visibility = Visibility.Hidden;
                        }
                        LeftTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>();
                    }
                }
                else
                {
                    LeftTarget.Elemente = new List<GALVATRA.ShotAnalyzer.BE.ElementTrace>();
                }
            }

            // A tie-break is won at 7 or more with a lead of 2, such as 7 to 5 or 9 to 7. Setting
            // teil to 60 lets the game check below award it like a normal game.
            if (is_tie_break)
            {
                if (tie_break[0] >= 7 || tie_break[1] >= 7)
                {
                    if (tie_break[0] - tie_break[1] >= 2)
                    {
                        teil[0] = 60;
                    }
                    else if (tie_break[1] - tie_break[0] >= 2)
                    {
                        teil[1] = 60;
                    }
                }
            }

            // Game won: it is added to gesamt, points and Einstand are cleared, the rally ends,
            // the server swaps and the turn goes to the new server.
            if (teil[0] == 60 || teil[1] == 60)
            {
                if (teil[0] == 60)
                {
                    gesamt[0]++;
                    GameInfo.Text = string.Format(langProvider.GetText("Text60"), ActualShooterLeft.Vorname);
                }
                else
                {
                    gesamt[1]++;
                    if (Gegner == "PC")
                    {
                        GameInfo.Text = langProvider.GetText("Text61");
                    }
                    else
                    {
                        GameInfo.Text = string.Format(langProvider.GetText("Text60"), langProvider.GetText("Text247"));
                    }
                }
                changeserver = true;
                Array.Clear(teil, 0, 2);
                Array.Clear(Einstand, 0, 2);
                mLeftShot = null;
                mRightShot = null;
                LeftServe = !LeftServe;
                if (LeftServe)
                {
                    LeftShotDisable = false;
                    RightShotDisable = true;
                    AnimationLeft.Source = GetPicture("AufschlagLinks");
                    AnimationRight.Source = GetPicture("WartenRechts");
                    AufschlagLinks.Visibility = Visibility.Visible;
                    AufschlagRechts.Visibility = Visibility.Hidden;
                }
                else
                {
                    LeftShotDisable = true;
                    RightShotDisable = false;
                    AnimationLeft.Source = GetPicture("WartenLinks");
                    AnimationRight.Source = GetPicture("AufschlagRechts");
                    AufschlagLinks.Visibility = Visibility.Hidden;
                    AufschlagRechts.Visibility = Visibility.Visible;
                }
            }



            // The set-end check runs once either side reaches SatzEnde games. Example with
            // SatzEnde 3: 3 to 1 ends the set, 3 to 2 plays on, and 3 to 3 starts the tie-break,
            // during which a one-game lead such as 4 to 3 is enough.
            if (gesamt[0] >= SatzEnde || gesamt[1] >= SatzEnde)
            {
                if (gesamt[0] == SatzEnde && gesamt[1] == SatzEnde)
                {
                    GameInfo.Text = langProvider.GetText("Text122");
                    GameInfo.Visibility = Visibility.Visible;
                    this.is_tie_break = true;

                }
                else
                {
                    if (gesamt[0] - gesamt[1] >= 2 || (is_tie_break && gesamt[0] - gesamt[1] == 1))
                    {
                        GameFinish = true;
                        AnimationLeft.Source = GetPicture("Sieger");
                        AnimationRight.Source = GetPicture("Zweiter");
                        GameInfo.Text = string.Format(langProvider.GetText("Text116"), ActualShooterLeft.Vorname);
                        // A finished game must not start the computer countdown below.
                        changeserver = false;
                        if (this.mTestThread != null)
                        {
                            this.mTestThread.Abort();
                            this.mTestThread = null;
                        }
                    }
                    else if (gesamt[1] - gesamt[0] >= 2 || (is_tie_break && gesamt[1] - gesamt[0] == 1))
                    {
                        GameFinish = true;
                        AnimationLeft.Source = GetPicture("Zweiter");
                        AnimationRight.Source = GetPicture("Sieger");
                        GameInfo.Text = Gegner == "PC" ? langProvider.GetText("Text117") : string.Format(langProvider.GetText("Text116"), langProvider.GetText("Text247"));
                        changeserver = false;
                        if (this.mTestThread != null)
                        {
                            this.mTestThread.Abort();
                            this.mTestThread = null;
                        }
                    }
                }
            }
            // After a point or game with the right side serving next, the computer starts its
            // countdown or a human right shooter gets the turn.
            if (!LeftServe && changeserver)
            {
                if (Gegner == "PC")
                {
                    DoPC();
                }
                else
                {
                    LeftShotDisable = true;
                    RightShotDisable = false;
                }
            }
            // Once there is a winner, reception is closed and the configured game is marked as not
            // started; only InitControl reopens it.
            if (GameFinish)
            {
                this.CanShotReceive = false;
                this.IsStarted = false;
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsStarted = false;
            }
            ScoreShooter1.Content = gesamt[0];
            ScoreShooter2.Content = gesamt[1];
            if (is_tie_break)
            {
                ScorePart.Content = string.Format("{0} / {1}", tie_break[0], tie_break[1]);
            }
            else
            {
                // A teil value of 45 is shown as 40, while the tie-break shows the rally counts
                // instead; 60 never appears because teil is cleared once a game is won.
                ScorePart.Content = string.Format("{0} / {1}", teil[0] == 45 ? 40 : teil[0], teil[1] == 45 ? 40 : teil[1]);
            }
        }

        #endregion

        #region Test

        /// <summary>
        /// Resets the board and then feeds left shots from TestRunningETList on a timer.
        /// </summary>
        private void TestBtn_Click(object sender, RoutedEventArgs e)
        {
            this.InitControl(false);
            this.StartTestRunning();
        }

        #endregion
        /// <summary>
        /// Resets the board without reopening reception and marks the configured game as stopped.
        /// </summary>
        public void Stop()
        {
            this.InitControl(true);
            ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsStarted = false;
        }

        #region IDisposable Member

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the test thread and both timers when called from Dispose; with disposing false
        /// nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.mTestThread != null)
                {
                    this.mTestThread.Abort();
                    this.mTestThread = null;
                }

                if (this.mShotCounterTimer != null)
                {
                    this.mShotCounterTimer.Dispose();
                    this.mShotCounterTimer = null;
                }

                if (this.TestRunningTimer != null)
                {
                    this.TestRunningTimer.Dispose();
                    this.TestRunningTimer = null;
                }
            }
        }

        private void DoPC()
        {
            // Any running countdown is disposed first, so a second call restarts the count instead
            // of running two timers.
            if (this.mShotCounterTimer != null)
            {
                this.mShotCounterTimer.Dispose();
                this.mShotCounterTimer = null;
            }

            this.TennisballCounter.Children.Clear();
            // Ball width is the target height divided by the rounded delay, capped at a fifth of
            // the height. Example: height 300 and delay 3 give 100, capped to 60; delay 8 gives
            // 37.
            int max_width = (int)(RightTarget.Height / (Math.Round(PCShotDelay, 0)));
            if (max_width > (int)(RightTarget.Height / 5))
            {
                max_width = (int)RightTarget.Height / 5;
            }
            this.TennisballCounter.Width = max_width;
            for (int i = 0; i < Math.Round(PCShotDelay, 0); i++)
            {
                Image img = new System.Windows.Controls.Image() { Source = GetPicture("Tennisball"), Width = max_width };
                this.TennisballCounter.Children.Add(img);
            }
            this.TennisballCounter.Visibility = System.Windows.Visibility.Visible;
            // The left side stays locked until the computer shot arrives through SetRight.
            LeftShotDisable = true;
            RightShotDisable = false;
            // Multiplying by 1000 and dividing again leaves the rounded delay in whole seconds,
            // which is one tick per ball image.
            this.mShotCounterMaxTime = (int)(Math.Round(PCShotDelay, 0) * 1000) / 1000;
            this.mShotCounterTimer = new Timer(new TimerCallback(ShotCounterEvent), null, 1000, 1000);
        }

        private void ShotCounterEvent(object param)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(ShotCounterEventAction));
        }

        /// <summary>
        /// Each tick removes the last ball image. With 3 seconds, indexes 2, 1 and 0 go in turn and
        /// the shot is sent on the third tick.
        /// </summary>
        private void ShotCounterEventAction()
        {
            this.mShotCounterMaxTime = this.mShotCounterMaxTime - 1;

            if (this.mShotCounterMaxTime >= 0)
                this.TennisballCounter.Children.RemoveAt(this.mShotCounterMaxTime);

            if (this.mShotCounterMaxTime == 0)
            {
                if (this.mShotCounterTimer != null)
                {
                    this.mShotCounterTimer.Dispose();
                    this.mShotCounterTimer = null;
                }
                //Zufallschuss schicken
                this.TennisballCounter.Visibility = System.Windows.Visibility.Collapsed;
                GameInfo.Visibility = Visibility.Hidden;
                // Fetches a random shot for the current target type from the provider and scores
                // it as the right side's shot.
                var et = ProviderFactory.Instance.TennisGameProvider.GetRandomShotZehntel(ProviderFactory.Instance.TargetProvider.ActualTargetType);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<GALVATRA.ShotAnalyzer.BE.ElementTrace>(this.SetRight), et);
                // In test mode the next left test shot is scheduled after the same delay.
                if (this.TestRunning)
                    this.StartTestRunningTimer((int)(Math.Round(PCShotDelay, 0) * 1000));
            }
        }
        #endregion
    }
}
