/*
 * Runs a shooting game inside a WPF control: each counted hit adds to a running total until the
 * run ends, and a table keeps the ten best totals for each setting. InitControl builds one value
 * box per shot plus a subtotal box per block of ten, and resets the counters. AddShot is gated by
 * CanShotReceive; it scores each hit, fills those boxes and decides whether the run goes on,
 * enters rescue mode or ends. A hit below BorderValue makes the next hit a rescue shot, and a
 * rescue shot below RescueValue ends the run, as does reaching ShotCount. Two background workers,
 * a test feeder and an auto-restart countdown, share mTestThread and mTestThreadStop and reach the
 * UI only through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls.PyramidGame;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System.Threading;
using Label = System.Windows.Controls.Label;
using System.Windows.Media.Animation;

namespace ShotAnalyzer.Controls.FallDownGame
{
    public partial class FallDownGameControl
    {
        #region Fields 

        /// <summary>
        /// Side length of each ShotControl placed by AddShotControl. InitControl sets it to half of
        /// one fifth of the smaller of ActualWidth and ActualHeight.
        /// </summary>
        private double mControlWidth;
        /// <summary>
        /// Picks the horizontal position of each ShotControl in AddShotControl.
        /// </summary>
        private Random mRand = new Random();
        /// <summary>
        /// InitControl sets this on the UI thread, and DoTestWork reads it between shots. Only
        /// TestBtn_OnClick sets it back to false.
        /// </summary>
        private bool mTestThreadStop = false;
        /// <summary>
        /// Holds whichever worker was started last, the test feeder or the restart countdown, so
        /// that InitControl can abort it.
        /// </summary>
        private Thread mTestThread;
        
        /// <summary>
        /// InitHighScoreContent creates this anew each time the table is shown. Its selected text
        /// names the setting whose table is drawn.
        /// </summary>
        private ComboBox HighScoreMinValues;
        /// <summary>
        /// True after a hit below BorderValue; the next counted hit is then judged against
        /// RescueValue.
        /// </summary>
        private bool IsRescueShot = false;
        
        /// <summary>
        /// When set, InitControl removes it from GameContent and clears it; mNewRecord below is
        /// handled the same way.
        /// </summary>
        private FinishGame mFinishGame;
        private FinishGame mNewRecord; 

        private LanguageProvider langProvider;

        #region Shot

        /// <summary>
        /// One value box per shot in firing order; mShotCount - 1 indexes the box of the latest
        /// hit.
        /// </summary>
        private List<DiaboloToShotValueControl> mDiabolos;
        /// <summary>
        /// One subtotal box per block of ten shots; shot n writes to index (n - 1) / 10.
        /// </summary>
        private List<DiaboloToShotValueControl> mSum;
        /// <summary>
        /// Holds the ShotControls added by AddShotControl. InitControl creates the list once and
        /// empties it on each init, and its count numbers the next control.
        /// </summary>
        private List<ShotControl> mShots;
        /// <summary>
        /// Hits counted in the current run; NoHit traces are not counted.
        /// </summary>
        private int mShotCount;

        #endregion

        #region Sums

        /// <summary>
        /// Sum of all counted hit values in the run; this is the score stored in the high score
        /// table.
        /// </summary>
        private double mTotalSum;
        /// <summary>
        /// Sum of the current block of ten, reset after every tenth hit.
        /// </summary>
        private double mSubTotalSum;

        #endregion
 
        #endregion

        #region Ctor

        /// <summary>
        /// Loads the stored high scores. If loading reports failure, a fresh provider config is
        /// created with border 10.2, rescue 10.3 and an empty table, and saved at once. These
        /// defaults go into the provider config, not into this control's BorderValue and
        /// RescueValue properties.
        /// </summary>
        public FallDownGameControl()
        {
            InitializeComponent();
            SetLanguage();

            if (!ProviderFactory.Instance.FallDownGameProvider.LoadHighScore())
            {
                ProviderFactory.Instance.FallDownGameProvider.ActualConfig = new FallDownGameConfig();
                ProviderFactory.Instance.FallDownGameProvider.ActualConfig.BorderValue = 10.2;
                ProviderFactory.Instance.FallDownGameProvider.ActualConfig.RescueValue = 10.3;
                ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList = new List<FallDownGameHighScore>();
                ProviderFactory.Instance.FallDownGameProvider.SaveHighScore();
            }
             
        }

        #endregion

        #region Properties

        /// <summary>
        /// AddShot checks this gate first. StartShotReceive sets it; init, test start, countdown,
        /// finish and new record clear it.
        /// </summary>
        private bool CanShotReceive { get; set; }

        /// <summary>
        /// Used with Kaliber to compute a hit's value when the trace carries no AnlagenShot. The
        /// target display takes its type from TargetProvider instead.
        /// </summary>
        public GALVATRA.ShotAnalyzer.BE.Enums.Target TargetType { get; set; }

        public Kaliber Kaliber { get; set; }

        public Shooter ActualShooterName { get; set; }

        /// <summary>
        /// Hits below this value start rescue mode. Together with RescueValue and ShotCount it keys
        /// the high score table.
        /// </summary>
        public double BorderValue { get; set; }

        public double RescueValue { get; set; }

        /// <summary>
        /// Number of value boxes InitControl builds, and the hit count at which a run ends.
        /// </summary>
        public int ShotCount { get; set; }

        /// <summary>
        /// Every InitControl call sets this to true, including the one from Stop; the provider
        /// config carries its own separate IsStarted flag.
        /// </summary>
        public bool IsStarted { get; set; }

        #endregion
       
        #region Private Methods

        #region SetLanguage()

        /// <summary>
        /// Labels come from LanguageProvider by key; langProvider is kept for the texts set during
        /// play.
        /// </summary>
        private void SetLanguage()
        {
            langProvider = ProviderFactory.Instance.LanguageProvider;
            HighScoreBtn.Content = langProvider.GetText("Text210");
            NewGame.Content = langProvider.GetText("Text102"); 
        }

        #endregion

        #region Init

        /// <summary>
        /// Resets the run: stops a running worker, clears overlays and boxes, rebuilds the score
        /// row for ShotCount shots, and resets the target display and counters. Shots are enabled
        /// afterwards unless isstop is true.
        /// </summary>
        private void InitControl(bool isstop)
        {
            // Closed first so that no shot is taken while the row is rebuilt.
            CanShotReceive = false;
            if (mTestThread != null)
            {
                // Abort ends the worker; the flag also stops a test worker that reaches one of its
                // checks.
                mTestThreadStop = true;
                mTestThread.Abort();
                mTestThread = null;
            }

            lbRestartInfo.Content = "";
            // Example: ActualWidth 1000 and ActualHeight 600 give 200 and 120. The smaller, 120,
            // wins, so mControlWidth is 60. Both values are truncated to int before halving.
            var width1 = (int)(ActualHeight / 5d);
            var width2 = (int)(ActualWidth / 5d);
            if (width1 < width2) width2 = width1;
                 mControlWidth = width2 / 2d;
            if (mFinishGame != null)
            {
                GameContent.Children.Remove(mFinishGame);
                mFinishGame = null;
            }

            if(mNewRecord != null)
            {
                GameContent.Children.Remove(mNewRecord);
                mNewRecord = null;
            }

            if (mShots == null)
            {
                mShots = new List<ShotControl>();
            }
            mShots.Clear();

            mDiabolos = new List<DiaboloToShotValueControl>();
            mSum = new List<DiaboloToShotValueControl>();
            DisplayShots.Children.Clear();
            // Example for ShotCount 20: the boxes run subtotal 1, shots 1 to 10, subtotal 2, shots
            // 11 to 20. That gives mSum two entries and mDiabolos twenty.
            for (int i = 1; i <= ShotCount; i++)
            {
                // A subtotal box opens each block of ten, at shots 1, 11, 21 and so on. Its blue
                // text shows the block's running sum.
                if (i == 1 || (i - 1) % 10 == 0)
                {
                    DiaboloToShotValueControl dts = new DiaboloToShotValueControl()
                    {
                        Width = 45,
                        Height = 16
                    };
                    dts.Margin = new System.Windows.Thickness(0,2,5, 0);
                    dts.Diabolo.Visibility = Visibility.Collapsed;
                    dts.ShotValue.Visibility = Visibility.Visible;
                    dts.ShotValue.Foreground = new SolidColorBrush(Color.FromArgb(255,75,122,171));
                    DisplayShots.Children.Insert(DisplayShots.Children.Count, dts);
                    mSum.Add(dts);
                }
                DiaboloToShotValueControl dt = new DiaboloToShotValueControl()
                {
                    Width = 29,
                    Height = 16
                };
                // Shots 6, 16, 26 and so on get a 52 wide left margin, which splits each block of
                // ten into two halves of five.
                if ((i - 1) % 5 == 0 && (i - 1) % 10 != 0)
                {
                    dt.Margin = new System.Windows.Thickness(52, 2, 0, 0);
                }
                else
                {
                    dt.Margin = new System.Windows.Thickness(2,2,0,0);
                }
                DisplayShots.Children.Insert(DisplayShots.Children.Count, dt);
                mDiabolos.Add(dt); 
            }

            Target.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            Target.ZoomStep = Key.D8;

            // The empty list clears the hits shown from the last run.
            Target.Elemente = new List<ElementTrace>();

            IsStarted = true;
            mShotCount = 0;
            mTotalSum = 0;
            mSubTotalSum = 0;
            IsRescueShot = false;
            ScorePart.Content = "0";
            lbBorderValue.Foreground = new SolidColorBrush(Color.FromArgb(255, 75, 122, 171));
            // The border text is the localized prefix followed by BorderValue to one decimal, such
            // as 10.2.
            lbBorderValue.Content = string.Format(langProvider.GetText("Text62") + " {0:0.0}", BorderValue);
             
            // Applies layout to the rebuilt boxes at once.
            UpdateLayout();

            // Stop passes true here: the row is reset, but shots stay blocked until
            // StartShotReceive or StartNewGame.
            if(isstop)
                return;

            StartShotReceive();
        }

        /// <summary>
        /// Only opens the gate and does not reset the run. DoTestWork calls it on the UI thread
        /// before feeding shots.
        /// </summary>
        public void StartShotReceive()
        {
            CanShotReceive = true;
        }

        #endregion

        #region AddShot

        /// <summary>
        /// Scores one trace on the UI thread and advances the game state. Calls made while the gate
        /// is closed, such as after the run ended, are ignored.
        /// </summary>
        public void AddShot(ElementTrace et)
        {
            if (!CanShotReceive)
                return;

            // The target shows only the latest trace. A NoHit trace is still shown there but is
            // not counted.
            Target.Elemente = new List<ElementTrace>() { et };

            if (et.Result == ShotValue.NoHit)
                return;

            // A value from the device shot is used when present. Otherwise getSchusswert computes
            // it from the X and Y position, using this control's TargetType and Kaliber.
            var shotValue = et.AnlagenShot != null
                ? et.AnlagenShot.Result
                : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), TargetType, Kaliber);

            mTotalSum += shotValue;
            mShotCount++;
            mSubTotalSum += shotValue;
            // Example: the 13th hit gives (13 - 1) / 10 = 1, so the second subtotal box shows the
            // sum of hits 11 to 13.
            mSum[(mShotCount - 1) / 10].ShotValue.Content = string.Format("{0:0.0}", mSubTotalSum);
            if (mShotCount % 10 == 0)
                mSubTotalSum = 0;

            // The run ends when a rescue shot falls below RescueValue or when the last planned
            // shot is counted. Example with 10.2 and 10.3: a 10.0 starts rescue mode, then a 10.4
            // clears it, while a 10.1 would end the run.
            if ((IsRescueShot && shotValue < RescueValue) || mShotCount == ShotCount)
            {
                // Tables are matched by exact equality of shot count and of both double values; if
                // none matches, a new one is created and added.
                var highScore = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList
                    .FirstOrDefault(n => n.ShotCount == ShotCount && n.BorderValue == BorderValue && n.RescueValue == RescueValue);

                if (highScore == null)
                {
                    highScore = new FallDownGameHighScore();
                    highScore.BorderValue = BorderValue;
                    highScore.RescueValue = RescueValue;
                    highScore.ShotCount = ShotCount;
                    ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList.Add(highScore);
                }

                // Both values are taken before this run is added. On an empty table both are 0, so
                // any total counts as a new record.
                var minScore = highScore.Shooter.Count > 0 ? highScore.Shooter.Min(n => n.Score) : 0;
                var maxScore = highScore.Shooter.Count > 0 ? highScore.Shooter.Max(n => n.Score) : 0;
                var isListFull = highScore.Shooter.Count >= 10;

                // A run is recorded only if the table has fewer than ten entries or the total
                // beats its lowest score.
                if (mTotalSum > minScore || !isListFull)
                {
                    // A full table is cut to its nine best before the new entry is added, so it
                    // keeps ten.
                    if (isListFull)
                    {
                        // The Shooter list is cut and refilled in place and is not kept sorted;
                        // InitHighScoreContent sorts by score when drawing. Example: with a lowest
                        // score of 95.0 and a total of 100.0, the nine best stay and 100.0 is
                        // added.
                        var bestShooters = highScore.Shooter.OrderByDescending(n => n.Score).Take(9).ToList();
                        highScore.Shooter.Clear();
                        foreach (var shooter in bestShooters)
                        {
                            highScore.Shooter.Add(shooter);
                        }
                    }

                    var newShooter = new FallDownGameHighScoreShooter();
                    // The name is the first and last name of ActualShooterName, trimmed so a
                    // missing part leaves no stray space. Without a shooter, a localized fallback
                    // text is used.
                    newShooter.Name = ActualShooterName != null
                        ? (ActualShooterName.Vorname + " " + ActualShooterName.Nachname).Trim()
                        : langProvider.GetText("Text109");
                    newShooter.Score = mTotalSum;
                    // The stored count is the hits taken in this run, which is below ShotCount
                    // when the run ended early.
                    newShooter.ShotCount = mShotCount;
                    highScore.Shooter.Add(newShooter);
                    // The table is saved only when this run was entered.
                    ProviderFactory.Instance.FallDownGameProvider.SaveHighScore();
                }

                // GameFinish, and NewRecord when due, overwrite this label next, so their text is
                // what stays shown. The last hit is drawn red whichever way the run ended.
                lbBorderValue.Foreground = Brushes.Red;
                lbBorderValue.Content = string.Format(langProvider.GetText("Text214"), RescueValue);
                ShowShotValue(shotValue, Brushes.Red);

                GameFinish();
                // A tie with the best stored score also counts as a record.
                if (mTotalSum >= maxScore)
                    NewRecord();

                // The countdown starts only when the run ended early and auto restart is on. A run
                // that reached ShotCount waits for NewGame or StartNewGame.
                if (mShotCount != ShotCount && ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HasAutoRestart)
                {
                    ParameterizedThreadStart restartStart = new ParameterizedThreadStart(ReStartGame);
                    // Stored in mTestThread so that InitControl can abort the countdown if a new
                    // game starts first.
                    mTestThread = new Thread(restartStart);
                    mTestThread.Start();
                }
            }
            else if (shotValue < BorderValue && !IsRescueShot)
            {
                // A hit below BorderValue only arms rescue mode; the run goes on.
                IsRescueShot = true;
                lbBorderValue.Foreground = Brushes.Red;
                lbBorderValue.Content = string.Format(langProvider.GetText("Text214"), RescueValue);
                ShowShotValue(shotValue, Brushes.Red);
            }
            else
            {
                // Reached by a normal hit at or above BorderValue, and by a rescue shot at or
                // above RescueValue, which ends rescue mode.
                IsRescueShot = false;
                lbBorderValue.Foreground = new SolidColorBrush(Color.FromArgb(255, 75, 122, 171));
                lbBorderValue.Content = string.Format(langProvider.GetText("Text62") + " {0:0.0}", BorderValue);
                ShowShotValue(shotValue, Brushes.LawnGreen);
            }

            ScorePart.Content = string.Format("{0:0.0}", mTotalSum);
        }

        private void ShowShotValue(double shotValue, Brush foreground)
        {
            // Relies on AddShot having counted the hit first, so mShotCount lies between 1 and
            // mDiabolos.Count.
            var diabolo = mDiabolos[mShotCount - 1];
            diabolo.Diabolo.Visibility = Visibility.Collapsed;
            diabolo.ShotValue.Visibility = Visibility.Visible;
            diabolo.ShotValue.Content = string.Format("{0:0.0}", shotValue);
            diabolo.ShotValue.Foreground = foreground;
        }

        #endregion

        #region StartNewGame

        /// <summary>
        /// Runs on a worker thread. It shows a countdown from 10 to 1, one second apart, then
        /// starts a new game. Each step goes through Dispatcher.Invoke, which waits for the UI
        /// thread.
        /// </summary>
        private void ReStartGame(object param)
        {
            for (int i = 10; i > 0; i--)
            {
                Dispatcher.Invoke(
                   System.Windows.Threading.DispatcherPriority.Normal,
                    new Action<int>(AutoRestartGame), i);
                Thread.Sleep(1000);
            }
            // StartNewGame runs InitControl, which finds this thread still held in mTestThread and
            // calls Abort on it.
            Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(StartNewGame));
        }

        private void NewGame_OnClick(object sender, RoutedEventArgs e)
        {
            StartNewGame();
        }

        #endregion

        #region Resize

        /// <summary>
        /// This has no body, so size changes rescale nothing; mControlWidth follows the size only
        /// when InitControl runs.
        /// </summary>
        private void ReSize()
        {
        }

        private void Grid_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            ReSize();
        }

        #endregion

        #region TestBtn

        /// <summary>
        /// Worker thread that replays the collected traces into AddShot on the UI thread, one every
        /// three seconds. It stops early once mTestThreadStop is set, and AddShot ignores shots
        /// after the run has ended.
        /// </summary>
        private void DoTestWork(Object param)
        {
            // TestBtn_OnClick closed the gate before starting this worker, so it is opened here
            // first.
            Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(StartShotReceive));

            List<ElementTrace> e = (List<ElementTrace>)param;
            for (int i = 0; i < e.Count; i++)
            {
                if(mTestThreadStop)
                    break;

                Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action<ElementTrace>(AddShot), e[i]);

                // Checked again after AddShot so that a reset during the call ends the loop before
                // the sleep.
                if (mTestThreadStop)
                    break;

                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// Feeds the stored shots through the game as a test run; does nothing when the shot source
        /// has no shots.
        /// </summary>
        private void TestBtn_OnClick(object sender, RoutedEventArgs e)
        {
            if( ProviderFactory.Instance.ShotSourceProvider.Shots ==  null)
                return;

            List<ElementTrace> lst = new List<ElementTrace>();
            foreach (var pair in ProviderFactory.Instance.ShotSourceProvider.Shots.ToList())
            {
                // Each key contributes its first hit trace, tagged with the key as ShotIndex; keys
                // with only NoHit traces are skipped.
                var et = pair.Value.Where(a => a.Result != ShotValue.NoHit).FirstOrDefault();
                if(et != null)
                {
                    et.ShotIndex = pair.Key;
                    lst.Add(et);
                }
            }


            // Receipt stays closed until DoTestWork opens it, and the stop flag is cleared so the
            // new worker can run.
            CanShotReceive = false;
            mTestThreadStop = false;
            ParameterizedThreadStart parStart = new ParameterizedThreadStart(DoTestWork);
            mTestThread = new Thread(parStart);
            mTestThread.Start(lst);           
        }
        #endregion 

        #region High Score

        /// <summary>
        /// Toggles the high score panel, rebuilding it from the provider each time it is shown.
        /// </summary>
        private void HighScoreBtn_OnClick(object sender, RoutedEventArgs e)
        {
            if (HighScoreContent.Visibility == Visibility.Collapsed)
            {

                InitHighScoreContent();
                HighScoreContent.Visibility = Visibility.Visible;
            }
            else
            {
                HighScoreContent.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds a selector row of distinct setting headers and selects the first one. That
        /// selection fires SelectionChanged, which draws that setting's table below the row.
        /// </summary>
        private void InitHighScoreContent()
        {
            HighScoreContent.Children.Clear();

            // Example: 20 shots, border 10.2 and rescue 10.3 give "S: 20 G: 10.2 R: 10.3".
            // HighScoreMinValues_SelectionChanged parses this text back, so both must use the same
            // format.
            var lstHeaderHighScoreLines = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList.Select(n => string.Format("S: {0:00} G: {1:00.0} R: {2:00.0}", n.ShotCount, n.BorderValue, n.RescueValue)).Distinct().ToList();
           
            StackPanel sp = new StackPanel();
            sp.Margin = new System.Windows.Thickness(0,0,0,5);
            sp.Orientation = Orientation.Horizontal;
            Label l = new Label();
            l.Content = "Grenzwert: ";
            l.FontSize = 14;
            l.FontWeight = FontWeights.Bold;
            l.Foreground = Brushes.White;
            sp.Children.Add(l); 

            HighScoreMinValues = new ComboBox();
            HighScoreMinValues.HorizontalContentAlignment = HorizontalAlignment.Center;
            HighScoreMinValues.FontSize = 14;
            HighScoreMinValues.FontWeight = FontWeights.Bold;
            HighScoreMinValues.Width = 100;
           
            // Subscribed before selecting, so the first selection already draws a table.
            HighScoreMinValues.SelectionChanged += HighScoreMinValues_SelectionChanged;
            HighScoreMinValues.ItemsSource = lstHeaderHighScoreLines;
            sp.Children.Add(HighScoreMinValues);
            HighScoreContent.Children.Add(sp);

            // With no stored tables, nothing is selected and no table is drawn.
            if (lstHeaderHighScoreLines.Count > 0)
                HighScoreMinValues.SelectedIndex = 0;   
        }

        /// <summary>
        /// Replaces the drawn table with the one for the selected header, sorted by score from
        /// highest to lowest.
        /// </summary>
        private void HighScoreMinValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var count = HighScoreContent.Children.Count;
            for (int i = 0; i < count; i++)
            {
                // Removes only the first Grid child, which is the table added by the previous
                // call.
                if ((HighScoreContent.Children[i] as Grid) != null)
                {
                    HighScoreContent.Children.RemoveAt(i);
                    break;
                }
            }

            var str = HighScoreMinValues.SelectedItem.ToString();
            // Example: in "S: 20 G: 10.2 R: 10.3" the count is read from index 3 up to "G:",
            // giving "20". The border is read from index 9 up to "R:", giving "10.2", and the
            // rescue value from index 17 to the end, giving "10.3".
            var shotCount = str.Substring(str.IndexOf("S:") + 3, str.IndexOf("G:") - (str.IndexOf("S:") + 3)).Trim();
            var borderValue = str.Substring(str.IndexOf("G:") + 3, str.IndexOf("R:") - (str.IndexOf("G:") + 3)).Trim();
            var rescueValue = str.Substring(str.IndexOf("R:") + 3, str.Length - (str.IndexOf("R:") + 3)).Trim(); 

            // The parsed values must equal the stored doubles exactly. First throws when no table
            // matches, for example when a stored value has more than one decimal place.
            var lstHighScore = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList
                .Where(n => n.ShotCount == int.Parse(shotCount) 
                         && n.BorderValue == ProviderFactory.Instance.CalcProvider.ConvertToDouble(borderValue) 
                         && n.RescueValue == double.Parse(rescueValue)).First().Shooter.OrderByDescending(n => n.Score).ToList();

            int index = 0;


            var grid = new Grid();
            grid.Name = "HighScoreGrid";
            // The rank, score and shot count columns size to their content; the name column takes
            // the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto});
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            for (int i = 0; i < 10; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }

            // Added first so it draws behind the labels, as a rounded blue gradient spanning all
            // ten rows and four columns.
            System.Windows.Shapes.Rectangle rec = new System.Windows.Shapes.Rectangle();
            rec.RadiusX = 10;
            rec.RadiusY = 10;
            rec.SetValue(Grid.RowSpanProperty, 10);
            rec.SetValue(Grid.ColumnSpanProperty, 4);
            LinearGradientBrush lgb = new LinearGradientBrush();
            lgb.StartPoint = new Point(0.5, 0);
            lgb.EndPoint = new Point(0.5, 1);
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(255, 34, 59, 132), 0));
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(255, 75, 148, 236), 1));
            rec.Fill = lgb;
            grid.Children.Add(rec);

            // Each row shows rank, name, score to one decimal and shots taken; at most ten rows
            // are filled.
            foreach (var score in lstHighScore.Take(10))
            {
                Label lb = new Label();
                lb.Margin = new System.Windows.Thickness(5,0,0,0);
                lb.Padding = new System.Windows.Thickness(0, 2, 0, 2);
                lb.FontSize = 10;
                lb.Foreground = Brushes.White;
                lb.Name = "Rank" + (index + 1).ToString();
                lb.Content = string.Format("{0:00}.", (index + 1));
                lb.HorizontalContentAlignment = HorizontalAlignment.Left;
                lb.SetValue(Grid.RowProperty, index);
                lb.SetValue(Grid.ColumnProperty, 0);
                grid.Children.Add(lb);

                lb = new Label();
                lb.Margin = new System.Windows.Thickness(2, 0, 5, 0);
                lb.Padding = new System.Windows.Thickness(0, 2, 0, 2);
                lb.FontSize = 10;
                lb.Foreground = Brushes.White;
                lb.Name = "ShooterName" + (index + 1).ToString();
                lb.Content = string.Format("{0}", score.Name);
                lb.HorizontalContentAlignment = HorizontalAlignment.Left;
                lb.SetValue(Grid.RowProperty, index);
                lb.SetValue(Grid.ColumnProperty, 1);
                grid.Children.Add(lb);

                lb = new Label();
                lb.Margin = new System.Windows.Thickness(0, 0, 5, 0);
                lb.Padding = new System.Windows.Thickness(0, 2, 0, 2);
                lb.FontSize = 10;
                lb.Foreground = Brushes.White;
                lb.Name = "HighScore" + (index + 1).ToString();
                lb.Content = string.Format("{0:0.0}", score.Score);
                lb.HorizontalContentAlignment = HorizontalAlignment.Right;
                lb.SetValue(Grid.RowProperty, index);
                lb.SetValue(Grid.ColumnProperty, 2);
                grid.Children.Add(lb);

                lb = new Label();
                lb.Margin = new System.Windows.Thickness(0, 0, 5, 0);
                lb.Padding = new System.Windows.Thickness(0, 2, 0, 2);
                lb.FontSize = 10;
                lb.Foreground = Brushes.White;
                lb.Name = "Shots" + (index + 1).ToString();
                lb.Content = string.Format("{0:00}", score.ShotCount);
                lb.HorizontalContentAlignment = HorizontalAlignment.Right;
                lb.SetValue(Grid.RowProperty, index);
                lb.SetValue(Grid.ColumnProperty, 3);
                grid.Children.Add(lb);
                index++;
            }

            // Rows left empty get a rank, a blank name, score 0.0 and 0 shots, so the table always
            // shows ten ranks.
            if (index < 10)
            {
                for (int i = index; i < 10; i++)
                {
                    Label lb = new Label();
                    lb.Margin = new System.Windows.Thickness(5, 0, 0, 0);
                    lb.Padding = new System.Windows.Thickness(0, 2, 0, 2);
                    lb.FontSize = 10;
                    lb.Foreground = Brushes.White;
                    lb.Name = "Rank" + (index + 1).ToString();
                    lb.Content = string.Format("{0:00}.", (index + 1));
                    lb.HorizontalContentAlignment = HorizontalAlignment.Left;
                    lb.SetValue(Grid.RowProperty, index);
                    lb.SetValue(Grid.ColumnProperty, 0);
                    grid.Children.Add(lb);

                    lb = new Label();
                    lb.Margin = new System.Windows.Thickness(2, 0, 5, 0);
                    lb.Padding = new System.Windows.Thickness(0, 2, 0, 2);
                    lb.FontSize = 10;
                    lb.Foreground = Brushes.White;
                    lb.Name = "ShooterName" + (index + 1).ToString();
                    lb.Content = "";
                    lb.HorizontalContentAlignment = HorizontalAlignment.Left;
                    lb.SetValue(Grid.RowProperty, index);
                    lb.SetValue(Grid.ColumnProperty, 1);
                    grid.Children.Add(lb);

                    lb = new Label();
                    lb.Margin = new System.Windows.Thickness(0, 0, 5, 0);
                    lb.Padding = new System.Windows.Thickness(0, 2, 0, 2);
                    lb.FontSize = 10;
                    lb.Foreground = Brushes.White;
                    lb.Name = "HighScore" + (index + 1).ToString();
                    lb.Content = "0.0";
                    lb.HorizontalContentAlignment = HorizontalAlignment.Right;
                    lb.SetValue(Grid.RowProperty, index);
                    lb.SetValue(Grid.ColumnProperty, 2);
                    grid.Children.Add(lb);

                    lb = new Label();
                    lb.Margin = new System.Windows.Thickness(0, 0, 5, 0);
                    lb.Padding = new System.Windows.Thickness(0, 2, 0, 2);
                    lb.FontSize = 10;
                    lb.Foreground = Brushes.White;
                    lb.Name = "Shots" + (index + 1).ToString();
                    lb.Content = "0";
                    lb.HorizontalContentAlignment = HorizontalAlignment.Right;
                    lb.SetValue(Grid.RowProperty, index);
                    lb.SetValue(Grid.ColumnProperty, 3);
                    grid.Children.Add(lb);
                    index++;
                }
            }
            HighScoreContent.Children.Add(grid); 
        }

        #endregion

        #endregion

        #region public Methods

        /// <summary>
        /// Marks the provider game as started and resets with shots enabled. Called by the NewGame
        /// button and at the end of the restart countdown.
        /// </summary>
        public void StartNewGame()
        {
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.IsStarted = true;
            InitControl(false);
        }

        /// <summary>
        /// Resets the board but leaves shots blocked.
        /// </summary>
        public void Stop()
        {
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.IsStarted = false;
            InitControl(true);
        }
        public void StopAnimation()
        { 
        }

        public void StartAnimation()
        { 
        }

        /// <summary>
        /// ReStartGame calls this on the UI thread once a second with the seconds left. It blocks
        /// shots and shows the localized countdown text with that count.
        /// </summary>
        public void AutoRestartGame(int count)
        {
            CanShotReceive = false;
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.IsStarted = false;
 
            lbRestartInfo.Foreground = Brushes.OrangeRed;
            lbRestartInfo.Content = string.Format(langProvider.GetText("Text211"), count);
  
        }

        /// <summary>
        /// Stops shot receipt and shows the localized finish text in green.
        /// </summary>
        public void GameFinish()
        {
            CanShotReceive = false;
            lbBorderValue.Foreground = Brushes.LawnGreen;
            lbBorderValue.Content = langProvider.GetText("Text212");
        }

        /// <summary>
        /// Works like GameFinish but shows the record text; AddShot calls it after GameFinish, so
        /// this text is the one that stays.
        /// </summary>
        public void NewRecord()
        {
            CanShotReceive = false;
            lbBorderValue.Foreground = Brushes.LawnGreen;
            lbBorderValue.Content = langProvider.GetText("Text213");
        }

        /// <summary>
        /// Places a ShotControl of side mControlWidth at a random horizontal spot. InitControl must
        /// have run first, since it creates mShots, and the control needs a parent.
        /// </summary>
        public void AddShotControl(ElementTrace et)
        {
            ShotControl sc = new ShotControl();
            sc.Width = mControlWidth;
            sc.Height = mControlWidth;
            var width = (double)Parent.GetValue(ActualWidthProperty);
            // x is drawn from 0 to one less than the parent's width, and the left edge is shifted
            // back by mControlWidth, so a control can start up to mControlWidth left of zero.
            // Random.Next(0) returns 0.
            var x = mRand.Next((int)width);
            sc.SetValue(Canvas.LeftProperty, x - mControlWidth);
            sc.Treffer.StartShotNumber = mShots.Count + 1;
            sc.Shot = et;
            mShots.Add(sc);
            // A Z index of 100 draws the control above children left at the default index.
            sc.SetValue(Panel.ZIndexProperty, 100);
            GameContent.Children.Add(sc);
        }

        #endregion 
    }
}
