/*
 * Runs a two-sided shooting game scored like tennis. The left side is the actual shooter and the
 * right side is either a simulated PC opponent or a second shooter. Within a rally, each side must
 * answer the other's shot with an equal or higher value, or the other side wins the point. Shots
 * enter through the LeftShot and RightShot setters, which pass the turn between the sides through
 * the LeftShotDisable/RightShotDisable pair and hand each shot to CalcPoint, which updates score,
 * serve, tie-break and match state. When the opponent is the PC, DoPC runs a once-per-second
 * countdown on a thread-pool timer whose ticks are marshalled onto the dispatcher, and a test run
 * feeds left shots the same way on a second one-shot timer. InitControl resets all state and is
 * called from the constructor and on every restart.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Utilities;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Input;
using ShotAnalyzer.BE;
using ShotAnalyzer.Controls.PyramidGame;

namespace ShotAnalyzer.Controls.TennisGame
{
    /// <summary>
    /// Interaction logic for TennisGameControl.xaml
    /// </summary>
    public partial class TennisGameControl : UserControl, IDisposable
    {
        #region Properties

        /// <summary>
        /// Latest shot of each side in the current rally. CalcPoint nulls both when a point or game
        /// ends, and the setters use that to tell whether the rally is over.
        /// </summary>
        private ElementTrace mLeftShot;
        private ElementTrace mRightShot;
        private Thread mTestThread;
        private LanguageProvider langProvider;
        /// <summary>
        /// Gates incoming shots, but only the LeftShot setter checks it, and only for non-null
        /// values. InitControl clears it, StartShotReceive sets it and a finished match clears it
        /// again.
        /// </summary>
        private bool CanShotReceive
        {
            get;
            set;
        }
        /// <summary>
        /// Set once both sides reach SatzEnde games. From then on points are counted in tie_break
        /// instead of teil, and a one-game lead ends the match.
        /// </summary>
        private bool is_tie_break = false;
        /// <summary>
        /// Set when the game score reaches 45:45. While it is set, points go to the Einstand
        /// counters and a side needs two more of them than the other to finish the game.
        /// </summary>
        private bool is_Einstand = false;
        /// <summary>
        /// Number of games that triggers the end-of-match check. It is replaced from the provider's
        /// ActualConfig.Games on every InitControl.
        /// </summary>
        private int SatzEnde = 3;
        /// <summary>
        /// Games won per side, with index 0 for the left and 1 for the right.
        /// </summary>
        int[] gesamt = new int[2];
        /// <summary>
        /// Points in the current game per side, stepping 0, 15, 30, 45 and 60. 60 means the game is
        /// won, and 45 is displayed as 40.
        /// </summary>
        int[] teil = new int[2];
        double[] lastshot = new double[2];
        /// <summary>
        /// True while the left side serves. It is flipped after each won game and after every
        /// second tie-break point, and it decides which side is unlocked and which pictures show.
        /// </summary>
        private bool LeftServe = true;
        /// <summary>
        /// Tie-break points per side. A side wins the tie-break game at seven or more points with a
        /// lead of at least two.
        /// </summary>
        int[] tie_break = new int[2]; //tiebreak breite
        /// <summary>
        /// Point counters per side during the Einstand state. They are cleared whenever they draw
        /// level.
        /// </summary>
        int[] Einstand = new int[2]; //Einstand
        /// <summary>
        /// Turn lock: the setter of a side whose flag is set ignores values. Every assignment in
        /// this class sets the two flags to opposite values, so after the first assignment exactly
        /// one side is accepted at a time.
        /// </summary>
        private bool LeftShotDisable = false;
        private bool RightShotDisable = false;
        public double MinValue
        {
            get;
            set;
        }
        /// <summary>
        /// Seconds the PC waits before shooting. It is rounded to a whole number wherever it is
        /// used, and it also sets how many ball icons are shown and the delay between test shots.
        /// </summary>
        public double PCShotDelay
        {
            get;
            set;
        }
        public bool IsStarted
        {
            get;
            set;
        }
        /// <summary>
        /// Test-run state. TestRunningActualShotIndex is the next entry of TestRunningETList to
        /// feed to the left side, and TestRunningTimer is the one-shot timer that triggers it.
        /// </summary>
        bool TestRunning = false;
        int TestRunningActualShotIndex = 0;
        private System.Threading.Timer TestRunningTimer;
        private List<ElementTrace> TestRunningETList;
        /// <summary>
        /// Set by CalcPoint when a side wins the match. Both shot setters do nothing while it is
        /// true.
        /// </summary>
        private bool GameFinish = false;
        public Shooter ActualShooterLeft { get; set; }
        /// <summary>
        /// Repeating one-second timer that drives the PC countdown. mShotCounterMaxTime holds the
        /// seconds left, which is also the index of the last ball icon still shown.
        /// </summary>
        private Timer mShotCounterTimer;
        private int mShotCounterMaxTime;

        /// <summary>
        /// Opponent on the right. The value "PC" selects the simulated opponent and its texts; any
        /// other value means a second shooter whose shots come in through RightShot.
        /// </summary>
        public string Gegner
        { get; set; }
        #endregion

        #region Singleton
        /// <summary>
        /// default constructor of page
        /// </summary>
        public TennisGameControl()
        {
            this.InitializeComponent();
            this.Gegner = "PC";
            langProvider = ProviderFactory.Instance.LanguageProvider;
            // When no stored high score can be loaded, a default config with MinValue 10 and an
            // empty high-score list is created and saved, so ActualConfig is set before
            // InitControl reads it below.
            if (!ProviderFactory.Instance.TennisGameProvider.LoadHighScore())
            {
                ProviderFactory.Instance.TennisGameProvider.ActualConfig = new BE.TennisGameConfig();
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.MinValue = 10;
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.HighScoreList = new List<BE.TennisGameHighScore>();
                ProviderFactory.Instance.TennisGameProvider.SaveHighScore();
            }

            this.CanShotReceive = false;
            // Passing false makes the control accept shots right after construction.
            InitControl(false);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// inits the control
        /// </summary>
        private void InitControl(bool isstop)
        {
            CanShotReceive = false;
            this.AufschlagLinks.Content = langProvider.GetText("Text324");
            this.AufschlagRechts.Content = langProvider.GetText("Text324");
            this.LeftShooter.Content = langProvider.GetText("Text109");
            // The right label depends on Gegner, so Gegner must be set before InitControl runs for
            // this text to match.
            if (Gegner == "PC") { this.RightShooter.Content = langProvider.GetText("Text30"); } else { this.RightShooter.Content = langProvider.GetText("Text247"); }


            AufschlagLinks.Visibility = Visibility.Visible;
            AufschlagRechts.Visibility = Visibility.Collapsed;
            // Searches from the end and removes only the last FinishGame element found, clearing
            // the end-of-match display of a previous game.
            for (int i = this.GameContent.Children.Count - 1; i >= 0; i--)
            {
                if (this.GameContent.Children[i] is FinishGame)
                {
                    this.GameContent.Children.RemoveAt(i);
                    break;
                }
            }

            if (mTestThread != null)
            {
                mTestThread.Abort();
            }
            // GameFinish must be cleared before the LeftShot and RightShot null assignments below,
            // because both setters ignore every value while it is true.
            GameFinish = false;
            TestRunning = false;
            LeftServe = true;
            mLeftShot = null;
            mRightShot = null;
            Array.Clear(Einstand, 0, 2);
            Array.Clear(gesamt, 0, 2);
            Array.Clear(teil, 0, 2);
            Array.Clear(tie_break, 0, 2);
            is_tie_break = false;
            is_Einstand = false;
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

            this.IsStarted = true;
            // These go through the setters, so their order sets the turn lock. Because the two
            // lock flags are always opposite, assigning LeftShot = null and then RightShot = null
            // always ends with the left side unlocked and the right side locked, which matches
            // LeftServe = true.
            LeftShot = null;
            RightShot = null;


            // Both targets get the current configuration, target type and Kaliber and start with
            // an empty Elemente list, which is what each target displays.
            this.LeftTarget.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.LeftTarget.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.LeftTarget.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            this.LeftTarget.ZoomStep = Key.D8;
            this.LeftTarget.Elemente = new List<ElementTrace>();

            this.RightTarget.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.RightTarget.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.RightTarget.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            this.RightTarget.ZoomStep = Key.D8;
            this.RightTarget.Elemente = new List<ElementTrace>();
            GameInfo.Visibility = Visibility.Hidden;
            // LeftServe was set true above, so the left-serve pictures are shown here.
            if (LeftServe)
            {
                this.AnimationLeft.Source = GetPicture("AufschlagLinks");
                this.AnimationRight.Source = GetPicture("WartenRechts");
            }
            else
            {
                this.AnimationLeft.Source = GetPicture("WartenLinks");
                this.AnimationRight.Source = GetPicture("AufschlagRechts");
            }

            // With isstop true (Stop, TestBtn_Click), the control stays reset but ignores left
            // shots until StartShotReceive is called.
            if (!isstop)
                StartShotReceive();
        }

        /// <summary>
        /// Starts the shot receive, after this the game is running (can continue with this function after stop)
        /// </summary>
        public void StartShotReceive()
        {
            // Only affects the LeftShot setter; score and turn state are left as they are.
            this.CanShotReceive = true;
        }

        /// <summary>
        /// Starts a new game (reinits the control)
        /// </summary>
        public void StartNewGame()
        {
            // Resets score, serve and displays and accepts shots immediately.
            InitControl(false);
        }

        /// <summary>
        /// Entry point for a left shot. The shot is stored only if shots are being received, the
        /// match is not over and the left side is unlocked. It then passes the turn to the right,
        /// and the shot is shown and scored by CalcPoint. Afterwards the PC is started if the rally
        /// is still open, or the turn goes back to the left if a point ended and the left serves.
        /// </summary>
        public ElementTrace LeftShot
        {
            set
            {
                // A null value passes this check, so InitControl can clear the shot while shots
                // are not being received.
                if (!CanShotReceive && value != null)
                {
                    return;
                }
                if (!GameFinish)
                {
                    if (LeftShotDisable == false)
                    {
                        this.mLeftShot = value;
                        LeftShotDisable = true;
                        RightShotDisable = false;
                        if (value != null)
                        {
                            LeftTarget.Elemente = new List<ElementTrace>() { this.mLeftShot };
                            CalcPoint(true);
                            // CalcPoint clears mLeftShot when the shot ended a point or game, so a
                            // non-null value here means the rally goes on and the PC must answer.
                            if (mLeftShot != null)
                            {
                                if (this.Gegner == "PC") { DoPC(); };
                            }
                            else
                            {
                                // The left side lost the point on this shot. If the left serves
                                // next, the lock set above is reversed so the left can serve
                                // again. If the right serves, CalcPoint has already started the PC
                                // or unlocked the right side.
                                if (LeftServe)
                                {
                                    this.LeftShotDisable = false;
                                    this.RightShotDisable = true;
                                }
                            }
                        }
                        else
                        {
                            if (mLeftShot != null)
                            {
                                LeftTarget.Elemente = new List<ElementTrace>();
                            }
                        }
                    }
                }
            }
            get
            {
                return this.mLeftShot;
            }

        }
        /// <summary>
        /// Entry point for a right shot, from DoPC's countdown or from outside when Gegner is not
        /// "PC". Unlike LeftShot, it does not check CanShotReceive. It respects only GameFinish and
        /// its lock, hands the turn to the left and scores the shot through CalcPoint.
        /// </summary>
        public ElementTrace RightShot
        {
            set
            {
                if (!GameFinish)
                {
                    if (RightShotDisable == false)
                    {
                        this.mRightShot = value;
                        LeftShotDisable = false;
                        RightShotDisable = true;
                        if (value != null)
                        {
                            RightTarget.Elemente = new List<ElementTrace>() { this.mRightShot };
                            CalcPoint(false);
                        }
                        else
                        {
                            if (mRightShot != null)
                            {
                                RightTarget.Elemente = new List<ElementTrace>();
                            }
                        }
                    }
                }
            }
            get
            {
                return this.mRightShot;
            }
        }

        /// <summary>
        /// Calls the shot function for the left
        /// </summary>
        /// <param name="et"></param>
        private void SetLeft(ElementTrace et)
        {
            this.LeftShot = et;
        }

        /// <summary>
        /// Calls the shot function for the right
        /// </summary>
        /// <param name="et"></param>
        private void SetRight(ElementTrace et)
        {
            this.RightShot = et;
        }

        /// <summary>
        /// Loads a PNG from the TennisGame image folder of the ShotAnalyzer assembly through a WPF
        /// pack URI; name is the file name without extension.
        /// </summary>
        private BitmapImage GetPicture(string name)
        {
            return new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/TennisGame/" + name + ".png"));
        }

        /// <summary>
        /// Scores the shot just stored by a setter against the other side's stored shot. A side
        /// wins the point when the other side answers with a lower value; an equal or higher answer
        /// keeps the rally going. It then checks for a tie-break win, a won game and a won match,
        /// passes the serve, starts the next serve and refreshes the score labels.
        /// </summary>
        private void CalcPoint(bool isleftshot)
        {
            // Set when a point or game has ended, so the next serve is started at the end of this
            // method. It is cleared again when the match is won.
            bool repeat = false;
            GameInfo.Visibility = Visibility.Collapsed;
            if (isleftshot)
            {
                this.AnimationLeft.Source = GetPicture("WartenLinks");
                this.AnimationRight.Source = GetPicture("AnnahmeRechts");
                AufschlagLinks.Visibility = Visibility.Collapsed;
                AufschlagRechts.Visibility = Visibility.Collapsed;
                // The compared value is the AnlagenShot result when the trace carries one,
                // otherwise the trace's own Result.
                double leftShotStep = this.LeftShot.AnlagenShot != null ? this.LeftShot.AnlagenShot.Result : this.LeftShot.Result;
                // With no right shot stored, the left shot is a serve and nothing is scored yet.
                if (RightShot != null)
                {
                    GameInfo.Visibility = Visibility.Collapsed;
                    // If the left answer is lower than the right shot, the right side wins the
                    // point. For example, right 9.4 and left 8.7 gives the right side 15 points.
                    double rightShotStep = this.RightShot.AnlagenShot != null ? this.RightShot.AnlagenShot.Result : this.RightShot.Result;
                    //Erneuter Schuss
                    if (leftShotStep < rightShotStep)
                    {
                        if (!is_tie_break && !is_Einstand)
                        {
                            this.teil[1] += 15;
                            // Reaching 45:45 switches to the Einstand state instead of awarding
                            // anything, for example when the right goes from 30 to 45 while the
                            // left has 45.
                            if (teil[1] == 45 && teil[0] == 45 && !is_Einstand)
                            {
                                GameInfo.Text = langProvider.GetText("Text37");
                                GameInfo.Visibility = Visibility.Visible;
                                is_Einstand = true;
                            }
                            else
                            {
                                // The right went from 45 to 60 without the left at 45, so the game
                                // is won. This text is replaced by the game-win message below,
                                // because teil[1] is 60 at that check.
                                if (teil[1] == 60)
                                {
                                    if (this.Gegner == "PC")
                                    {
                                        GameInfo.Text = langProvider.GetText("Text61");
                                    }
                                    else
                                    {
                                        GameInfo.Text = string.Format(langProvider.GetText("Text60"), langProvider.GetText("Text247"));
                                    }
                                    GameInfo.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {

                            // The Einstand counters are cleared whenever they are level, so after
                            // an increment the difference is only 0, 1 or 2.
                            if (is_Einstand)
                            {
                                Einstand[1]++;
                                GameInfo.Visibility = Visibility.Visible;
                                // Case 2 ends the game by raising teil[1] from 45 to 60, case 1
                                // shows the advantage text, and case 0 clears both counters.
                                // Traced: 0:0, right scores, 0:1 is case 1; right scores again,
                                // 0:2 is case 2.
                                switch (Einstand[1] - Einstand[0])
                                {
                                    case 2:
                                        if (this.Gegner == "PC")
                                        {
                                            GameInfo.Text = langProvider.GetText("Text61");
                                        }
                                        else
                                        {
                                            GameInfo.Text = string.Format(langProvider.GetText("Text60"), langProvider.GetText("Text247"));
                                        }
                                        teil[1] += 15;
                                        is_Einstand = false;
                                        break;
                                    case 1:
                                        if (this.Gegner == "PC")
                                        {
                                            GameInfo.Text = langProvider.GetText("Text22");
                                        }
                                        else
                                        {
                                            GameInfo.Text = string.Format(langProvider.GetText("Text21"), langProvider.GetText("Text247"));
                                        }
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
                                // In the tie-break the serve changes whenever the total of
                                // tie-break points is even, i.e. after points 2, 4, 6 and so on.
                                tie_break[1]++;
                                int i = tie_break[0] + tie_break[1];
                                if ((i > 0) && ((i % 2) == 0))
                                {
                                    LeftServe = !LeftServe;
                                }
                            }
                        }

                        // Clearing both shots ends the rally; the setters read this to decide
                        // whether the PC must answer.
                        mLeftShot = null;
                        mRightShot = null;

                        repeat = true;
                        if (LeftServe)
                        {
                            this.AnimationLeft.Source = GetPicture("AufschlagLinks");
                            this.AnimationRight.Source = GetPicture("WartenRechts");
                            AufschlagLinks.Visibility = Visibility.Visible;
                            AufschlagRechts.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.AnimationLeft.Source = GetPicture("WartenLinks");
                            this.AnimationRight.Source = GetPicture("AufschlagRechts");
                            AufschlagLinks.Visibility = Visibility.Collapsed;
                            AufschlagRechts.Visibility = Visibility.Visible;
                            // Both shots were cleared just above, so this branch empties the right
                            // target.
                            if (mRightShot != null)
                            {
                                this.RightTarget.Elemente = new List<ElementTrace>() { this.mRightShot };
                            }
                            else
                            {
                                this.RightTarget.Elemente = new List<ElementTrace>();
                            }
                        }

                    }
                    else
                    {
                        // The left answer was equal or higher. No point is scored, the rally goes
                        // on, and the right target is emptied for the right side's next answer.
                        if (!is_tie_break && !is_Einstand)
                        {
                            GameInfo.Visibility = Visibility.Collapsed;
                        }
                        this.RightTarget.Elemente = new List<ElementTrace>();
                    }
                }
                else
                {
                    // On a left serve, the right side's previous display is cleared before it
                    // answers.
                    this.RightTarget.Elemente = new List<ElementTrace>();
                }
            }
            else
            {
                this.AnimationLeft.Source = GetPicture("AnnahmeLinks");
                this.AnimationRight.Source = GetPicture("WartenRechts");
                AufschlagLinks.Visibility = Visibility.Collapsed;
                AufschlagRechts.Visibility = Visibility.Collapsed;
                // Mirror of the left branch, seen from the right side.
                double rightShotStep = this.RightShot.AnlagenShot != null ? this.RightShot.AnlagenShot.Result : this.RightShot.Result;
                if (LeftShot != null)
                {
                    GameInfo.Visibility = Visibility.Collapsed;
                    double leftShotStep = this.LeftShot.AnlagenShot != null ? this.LeftShot.AnlagenShot.Result : this.LeftShot.Result;
                    // A right answer lower than the left shot gives the point to the left side.
                    if (rightShotStep < leftShotStep)
                    {
                        if (!is_tie_break && !is_Einstand)
                        {
                            this.teil[0] += 15;
                            if (teil[1] == 45 && teil[0] == 45 && !is_Einstand)
                            {
                                GameInfo.Text = langProvider.GetText("Text37");
                                GameInfo.Visibility = Visibility.Visible;
                                is_Einstand = true;
                            }
                            else
                            {
                                // Left reached 60; this text is overwritten by the game-win
                                // message below.
                                if (teil[0] == 60)
                                {
                                    GameInfo.Text = "Punkt -> " + ActualShooterLeft.Vorname;
                                    GameInfo.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {

                            if (is_Einstand)
                            {
                                // Same Einstand counting as for the right side, with the
                                // difference taken from the left's point of view.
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
                                // Same serve-change rule as above, applied on every even tie-break
                                // total.
                                tie_break[0]++;
                                int i = tie_break[0] + tie_break[1];
                                if ((i > 0) && ((i % 2) == 0))
                                {
                                    LeftServe = !LeftServe;
                                }
                            }
                        }

                        // Here the shots are cleared only after this block, so when the right
                        // serves next, the left target keeps showing the last left shot.
                        if (LeftServe)
                        {
                            this.AnimationLeft.Source = GetPicture("AufschlagLinks");
                            this.AnimationRight.Source = GetPicture("WartenRechts");
                            AufschlagLinks.Visibility = Visibility.Visible;
                            AufschlagRechts.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.AnimationLeft.Source = GetPicture("WartenLinks");
                            this.AnimationRight.Source = GetPicture("AufschlagRechts");
                            AufschlagLinks.Visibility = Visibility.Collapsed;
                            AufschlagRechts.Visibility = Visibility.Visible;
                            if (mLeftShot != null)
                            {
                                this.LeftTarget.Elemente = new List<ElementTrace>() { this.mLeftShot };
                            }
                            else
                            {
                                this.LeftTarget.Elemente = new List<ElementTrace>();
                            }
                        }
                        mLeftShot = null;
                        mRightShot = null;
                        repeat = true;
                    }
                    else
                    {
                        // An equal or higher right answer keeps the rally going, and the left
                        // target is emptied for the left side's next answer.
                        if (!is_tie_break && !is_Einstand)
                        {
                            GameInfo.Visibility = Visibility.Collapsed;
                        }
                        this.LeftTarget.Elemente = new List<ElementTrace>();
                    }
                }
                else
                {
                    // On a right serve there is nothing to score, and the left target is cleared.
                    this.LeftTarget.Elemente = new List<ElementTrace>();
                }
            }

            // The tie-break ends at seven or more points with a lead of two, and the winner's teil
            // is set to 60 so the game-win block below awards it. For example, 7:5 ends it and 7:6
            // does not.
            if (is_tie_break && ((tie_break[0] >= 7) || (tie_break[1] >= 7)))
            {
                if ((tie_break[0] - tie_break[1]) >= 2)
                {
                    teil[0] = 60;
                }
                else if ((tie_break[1] - tie_break[0]) >= 2)
                {
                    teil[1] = 60;
                }
            }
            // Game won: the game is awarded, points and Einstand counters are reset, the rally
            // ends and the serve passes to the other side.
            if ((teil[0] == 60) || (teil[1] == 60))
            {
                if (teil[0] == 60)
                {
                    gesamt[0]++;
                    GameInfo.Text = string.Format(langProvider.GetText("Text60"), ActualShooterLeft.Vorname);
                }
                else
                {
                    gesamt[1]++;
                    if (this.Gegner == "PC")
                    {
                        GameInfo.Text = langProvider.GetText("Text61");
                    }
                    else
                    {
                        GameInfo.Text = string.Format(langProvider.GetText("Text60"), langProvider.GetText("Text247"));
                    }
                }
                repeat = true;
                Array.Clear(teil, 0, 2);
                Array.Clear(Einstand, 0, 2);
                mLeftShot = null;
                mRightShot = null;
                LeftServe = !LeftServe;
                // The lock is set so that only the new server's side is accepted for the next
                // shot.
                if (LeftServe)
                {
                    this.LeftShotDisable = false;
                    this.RightShotDisable = true;
                    this.AnimationLeft.Source = GetPicture("AufschlagLinks");
                    this.AnimationRight.Source = GetPicture("WartenRechts");
                    AufschlagLinks.Visibility = Visibility.Visible;
                    AufschlagRechts.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.LeftShotDisable = true;
                    this.RightShotDisable = false;
                    this.AnimationLeft.Source = GetPicture("WartenLinks");
                    this.AnimationRight.Source = GetPicture("AufschlagRechts");
                    AufschlagLinks.Visibility = Visibility.Collapsed;
                    AufschlagRechts.Visibility = Visibility.Visible;
                }
            }
            // Checked after every shot. Worked for SatzEnde 3: 3:1 ends the match, 3:2 plays on
            // until 4:2, and 3:3 starts the tie-break, after which 4:3 ends it with a one-game
            // lead.
            if ((gesamt[0] >= SatzEnde) || (gesamt[1] >= SatzEnde))
            {
                // While both sides stay at SatzEnde, this branch runs again after every tie-break
                // point and shows the Text122 message each time.
                if ((gesamt[0] == SatzEnde) && (gesamt[1] == SatzEnde))
                {
                    GameInfo.Text = langProvider.GetText("Text122");
                    GameInfo.Visibility = Visibility.Visible;
                    is_tie_break = true;
                }
                else if ((gesamt[0] - gesamt[1] >= 2) || (is_tie_break && (gesamt[0] - gesamt[1] == 1)))//Links Sieger
                {
                    // Left wins the match. GameFinish makes both setters ignore further shots, and
                    // repeat is cleared so no next serve is started below.
                    GameFinish = true;
                    this.AnimationLeft.Source = GetPicture("Sieger");
                    this.AnimationRight.Source = GetPicture("Zweiter");
                    GameInfo.Text = string.Format(langProvider.GetText("Text116"), ActualShooterLeft.Vorname);
                    repeat = false;
                    if (mTestThread != null)
                    {
                        mTestThread.Abort();
                        mTestThread = null;
                    }
                }
                else if ((gesamt[1] - gesamt[0] >= 2) || (is_tie_break && (gesamt[1] - gesamt[0] == 1)))//Rechts Sieger
                {
                    // Right wins the match, handled the same way as a left win.
                    GameFinish = true;
                    this.AnimationLeft.Source = GetPicture("Zweiter");
                    this.AnimationRight.Source = GetPicture("Sieger");
                    if (this.Gegner == "PC")
                    {
                        GameInfo.Text = langProvider.GetText("Text117");
                    }
                    else
                    {
                        GameInfo.Text = string.Format(langProvider.GetText("Text116"), langProvider.GetText("Text247"));
                    }
                    repeat = false;
                    if (mTestThread != null)
                    {
                        mTestThread.Abort();
                        mTestThread = null;
                    }
                }
            }
            // After a point or game, a right serve is started here: the PC gets its countdown, or
            // a human right shooter is unlocked. A left serve needs nothing more, because the lock
            // was already set above or in the LeftShot setter.
            if (LeftServe == false)
            {
                if (repeat == true)
                {
                    if (this.Gegner == "PC") { DoPC(); } else
                        {
                            this.LeftShotDisable = true;
                            this.RightShotDisable = false; 
                        }
                } 
            }
            // A finished match stops shot receiving and marks the control as not started, so
            // InitControl must run before another game.
            if (this.GameFinish)
            {
                CanShotReceive = false;
                IsStarted = false;
            }
            ScoreShooter1.Content = gesamt[0];
            ScoreShooter2.Content = gesamt[1];
            // In the tie-break the tie-break points are shown; otherwise 45 is displayed as 40.
            if (is_tie_break)
            {
                ScorePart.Content = string.Format("{0} / {1}", tie_break[0], tie_break[1]);
            }
            else
            {
                ScorePart.Content = string.Format("{0} / {1}", teil[0] == 45 ? 40 : teil[0], teil[1] == 45 ? 40 : teil[1]);
            }
        }


        /// <summary>
        /// Starts a test run. The first left shot from TestRunningETList is fed after PCShotDelay
        /// rounded to whole seconds, e.g. 2.4 gives 2000 ms. The list must already hold at least
        /// one shot.
        /// </summary>
        private void StartTestRunning()
        {
            TestRunning = true;
            TestRunningActualShotIndex = 0;
            StartTestRunningTimer((int)(Math.Round(PCShotDelay, 0) * 1000));

        }
        /// <summary>
        /// Replaces any pending test timer with a new one; a period of 0 makes it fire only once,
        /// after delay milliseconds.
        /// </summary>
        private void StartTestRunningTimer(int delay)
        {
            if (TestRunningTimer != null)
            {
                this.TestRunningTimer.Dispose();
                this.TestRunningTimer = null;
            }
            this.TestRunningTimer = new System.Threading.Timer(TestRunningTimerEvent, null, delay, 0);
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the work is marshalled to the UI thread, and Invoke
        /// blocks this thread until the work is done.
        /// </summary>
        private void TestRunningTimerEvent(Object param)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => TestRunningTimerAction()));
        }

        /// <summary>
        /// Feeds the next test shot to the left side and, while shots remain and the opponent is
        /// the PC, starts the PC countdown. When the PC shoots, ShotCounterEventAction restarts the
        /// test timer, so the left side and the PC alternate until the list is used up.
        /// </summary>
        private void TestRunningTimerAction()
        {
            //dispose the timer
            if (TestRunningTimer != null)
            {
                this.TestRunningTimer.Dispose();
                this.TestRunningTimer = null;
            }
            // This already runs on the UI thread, so Invoke runs SetLeft directly, and the shot
            // still goes through every check of the LeftShot setter.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action<ElementTrace>)SetLeft, this.TestRunningETList[TestRunningActualShotIndex]);

            TestRunningActualShotIndex++;
            // If the LeftShot setter already started DoPC, this second call restarts the
            // countdown, because DoPC first disposes any running counter timer.
            if (TestRunningActualShotIndex < TestRunningETList.Count)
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

        /// <summary>
        /// Starts the pc
        /// </summary>
        private void DoPC()
        {
            // Starts the PC's turn. It shows one ball icon per second of PCShotDelay, locks the
            // left side and starts a one-second timer that removes a ball on each tick and shoots
            // when none are left. Any previous countdown is disposed first, so repeated calls
            // restart it rather than running two.
            if (this.mShotCounterTimer != null)
            {
                this.mShotCounterTimer.Dispose();
                this.mShotCounterTimer = null;
            }
            //clear old tennisballs
            this.TennisballCounter.Children.Clear();

            //the distance of each tennisball in pixel
            int imgw = (int)((RightTarget.Height) / Math.Round(this.PCShotDelay, 0));
            // Ball width is the target height divided by the number of balls, capped at a fifth of
            // the height. For example, height 400 with 3 balls gives 133, capped to 80, and with
            // 10 balls gives 40.
            if (imgw > (int)RightTarget.Height / 5)
            {
                imgw = (int)RightTarget.Height / 5;
            }
            this.TennisballCounter.Width = imgw;
            //Shows the ball counter for pc shot r
            for (int i = 0; i < Math.Round(this.PCShotDelay, 0); i++)
            {
                Image img = new Image();
                img.Source = GetPicture("Tennisball");
                img.Width = imgw;
                this.TennisballCounter.Children.Add(img);
            }
            this.TennisballCounter.Visibility = Visibility.Visible;

            this.LeftShotDisable = true;
            this.RightShotDisable = false;

            // Whole seconds of the countdown. Math.Round rounds halves to even, so 2.5 gives 2 and
            // 3.5 gives 4, and *1000/1000 leaves that count unchanged.
            this.mShotCounterMaxTime = (int)(Math.Round(this.PCShotDelay, 0) * 1000) / 1000;
            //set game time for displaying in UI
            this.mShotCounterTimer = new System.Threading.Timer(ShotCounterEvent, null, 1000, 1000);
        }

        /// <summary>
        /// Timer callback on a thread-pool thread, marshalled to the UI thread the same way as the
        /// test timer.
        /// </summary>
        private void ShotCounterEvent(Object param)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => ShotCounterEventAction()));
        }

        /// <summary>
        /// Each tick counts down and removes the last remaining ball. With 3 seconds, the ticks at
        /// 1, 2 and 3 s leave 2, 1 and 0 and remove the balls at index 2, 1 and 0.
        /// </summary>
        private void ShotCounterEventAction()
        {
            this.mShotCounterMaxTime--;
            if (this.mShotCounterMaxTime >= 0)
            {
                this.TennisballCounter.Children.RemoveAt(this.mShotCounterMaxTime);
            }
            // At zero, the timer is stopped, the counter and info text are hidden, and a random
            // shot for the current target type is passed to the right side.
            if (this.mShotCounterMaxTime == 0)
            {
                if (this.mShotCounterTimer != null)
                {
                    this.mShotCounterTimer.Dispose();
                    this.mShotCounterTimer = null;
                }
                //hide tennisball counter and call the pc shot
                this.TennisballCounter.Visibility = Visibility.Collapsed;
                GameInfo.Visibility = Visibility.Collapsed;

                ElementTrace tempET = Calc.GetRandomShotZehntel(BLL.ProviderFactory.Instance.TargetProvider.ActualTargetType);
                // SetRight runs directly on the UI thread, so the RightShot setter and CalcPoint
                // finish before the test timer is restarted below.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action<ElementTrace>)SetRight, tempET);
                // In a test run the next left shot is scheduled only after the PC has shot, which
                // keeps the two sides in turn.
                if (this.TestRunning == true)
                {
                    //Restart running timer
                    StartTestRunningTimer((int)(Math.Round(this.PCShotDelay, 0) * 1000));
                }
            }
        }

        #endregion

        #region Eventhandler

        /// <summary>
        /// Click event handler for test button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestBtn_Click(object sender, RoutedEventArgs e)
        {
            // Resets without enabling shots, then enables them, then starts feeding test shots.
            InitControl(true);
            StartShotReceive();
            StartTestRunning();
        }


        /// <summary>
        /// Resets the whole game, score included, and leaves shot receiving off until
        /// StartShotReceive or StartNewGame is called.
        /// </summary>
        public void Stop()
        {
            InitControl(true);
        }
        #endregion


        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern; finalization is suppressed because all cleanup is done here.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Aborts the test thread and disposes both timers, so no further countdown or test ticks
        /// are started. Nothing is done when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mTestThread != null)
                {
                    this.mTestThread.Abort();
                    this.mTestThread = null;
                }
                if (mShotCounterTimer != null)
                {
                    this.mShotCounterTimer.Dispose();
                    this.mShotCounterTimer = null;
                }
                if (TestRunningTimer != null)
                {
                    this.TestRunningTimer.Dispose();
                    this.TestRunningTimer = null;
                }
            }
        }

        #endregion
    }
}
