/*
 * Runs a shooting game in which each incoming shot is scored, and the run ends either when the
 * configured number of shots is reached or when a shot below the border value is followed by a
 * shot below the rescue value. InitControl resets the per-game state and builds a row of per-shot
 * cells and per-ten-shot sum cells. AddShot then scores each shot, fills those cells and the
 * running totals, and at game end records the result in a high score list keyed by shot count,
 * border value and rescue value. The CanShotReceive flag gates AddShot, so shots are scored only
 * after StartShotReceive and until the game ends. A background thread either counts down to an
 * automatic restart or replays stored shots for testing, and both send their UI work back through
 * Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls.PyramidGame;
using ShotAnalyzer.Utilities;
using Point = System.Windows.Point;

namespace ShotAnalyzer.Controls.FallDownGame
{
    /// <summary>
    /// Interaction logic for FallDownGameControl.xaml
    /// </summary>
    public partial class FallDownGameControl
    {
        /// <summary>
        /// Side length of the shot markers placed by AddShotControl, recalculated by InitControl
        /// from the control's current size.
        /// </summary>
        private double mControlWidth;
        /// <summary>
        /// Stop signal for the replay loop in DoTestWork, which checks it before and after each
        /// shot; InitControl sets it and TestBtn_OnClick clears it.
        /// </summary>
        private bool mTestThreadStop;

        /// <summary>
        /// Background thread running either the ReStartGame countdown or the DoTestWork replay;
        /// InitControl stops it and sets it back to null.
        /// </summary>
        private Thread mTestThread;

        private FinishGame mFinishGame;
        private FinishGame mNewRecord;
        /// <summary>
        /// One cell per shot, indexed by shot number minus one; a cell switches from the diabolo
        /// icon to the shot value once that shot is scored.
        /// </summary>
        private List<DiaboloToShotValueControl> mDiabolos;
        /// <summary>
        /// One sum cell per block of ten shots, indexed by (shot number - 1) / 10.
        /// </summary>
        private List<DiaboloToShotValueControl> mSum;
        private List<ShotControl> mShots;
        /// <summary>
        /// Number of shots scored in the current game, as opposed to ShotCount, which is the
        /// planned game length.
        /// </summary>
        private int mShotCount;
        private double mTotalSum;
        /// <summary>
        /// Sum of the current block of ten shots, reset to zero after every tenth shot.
        /// </summary>
        private double mSubTotalSum;
        private LanguageProvider langProvider;
        
        public FallDownGameControl()
        {
            InitializeComponent();
            SetLanguage();

            // If no high score data can be loaded, a default configuration with an empty list is
            // created and saved straight away, so later lookups in AddShot and
            // InitHighScoreContent have a config and a list to work on.
            if (!ProviderFactory.Instance.FallDownGameProvider.LoadHighScore())
            {
                ProviderFactory.Instance.FallDownGameProvider.ActualConfig = new FallDownGameConfig();
                ProviderFactory.Instance.FallDownGameProvider.ActualConfig.BorderValue = 10.2;
                ProviderFactory.Instance.FallDownGameProvider.ActualConfig.RescueValue = 10.3;
                ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList = new List<FallDownGameHighScore>();
                ProviderFactory.Instance.FallDownGameProvider.SaveHighScore();
            }
        }

        private void SetLanguage()
        {
            langProvider = ProviderFactory.Instance.LanguageProvider;
            HighScoreBtn.Content = langProvider.GetText("Text210");
            NewGame.Content = langProvider.GetText("Text102");
        }

        private readonly Random mRand = new Random();

        /// <summary>
        /// Recreated by InitHighScoreContent each time the high score view is opened; its
        /// SelectionChanged handler reads the selected entry text.
        /// </summary>
        private ComboBox HighScoreMinValues;

        #region Properties

        /// <summary>
        /// Set after a shot below BorderValue; the next shot must then reach RescueValue, otherwise
        /// the game ends.
        /// </summary>
        private bool IsRescueShot;

        /// <summary>
        /// Checked first in AddShot; a shot that arrives while this is false is ignored completely
        /// and is not even drawn on the target.
        /// </summary>
        private bool CanShotReceive { get; set; }

        public Target TargetType { get; set; }

        public Kaliber Kaliber { get; set; }

        public Shooter ActualShooterName { get; set; }

        /// <summary>
        /// A shot below this value moves the game into rescue state.
        /// </summary>
        public double BorderValue { get; set; }

        /// <summary>
        /// While in rescue state, a shot below this value ends the game.
        /// </summary>
        public double RescueValue { get; set; }

        /// <summary>
        /// Planned game length; InitControl creates this many shot cells, and AddShot ends the game
        /// when this many shots are scored.
        /// </summary>
        public int ShotCount { get; set; }

        public bool IsStarted { get; set; }
        #endregion

        #region public Methods

        public void StartNewGame()
        {
            // Resets the board and accepts shots at once. Stop, by contrast, resets the board but
            // leaves CanShotReceive false until StartShotReceive is called.
            InitControl(false);
        }

        public void Stop ()
        {
            InitControl(true);
        }

        public void StopAnimation()
        {
            
        }

        public void StartAnimation()
        {
            
        }

        public void AutoRestartGame(int count)
        {
            // Called once per second from ReStartGame with the seconds left, e.g. 10 down to 1; it
            // also blocks scoring during the countdown.
            CanShotReceive = false;
            lbRestartInfo.Foreground = Brushes.OrangeRed;
            lbRestartInfo.Content = string.Format(langProvider.GetText("Text211"), count);
        }

        public void GameFinish()
        {
            CanShotReceive = false;
            lbBorderValue.Foreground = Brushes.LawnGreen;
            lbBorderValue.Content = langProvider.GetText("Text212");
           
        }

        public void NewRecord()
        {
            // AddShot calls this after GameFinish when the result reaches the previous best, so
            // its text replaces the finish text in the same label.
            CanShotReceive = false;
            lbBorderValue.Foreground = Brushes.LawnGreen;
            lbBorderValue.Content = langProvider.GetText("Text213");
        }
        #endregion

        #region private Methods

        public void AddShotControl(ElementTrace et)
        {
            // Places a marker at a random horizontal position within the parent's width. Left is
            // set to the random value minus the marker width, so a marker can start partly left of
            // the canvas: with a parent width of 400, a marker width of 30 and a random value of
            // 10, left is -20. mShots must already exist, so InitControl has to run first.
            var newShot = new ShotControl();
            newShot.Width = mControlWidth;
            newShot.Height = mControlWidth;
            var width = (double)Parent.GetValue(ActualWidthProperty);
            
            var xvalue = mRand.Next((int)width);
            newShot.SetValue(Canvas.LeftProperty, xvalue - mControlWidth);
            // The start number is one more than the number of markers placed so far in this game.
            newShot.Treffer.StartShotNumber = mShots.Count +1;
            newShot.Shot = et;
            mShots.Add(newShot);
            newShot.SetValue(Panel.ZIndexProperty, 100);
            GameContent.Children.Add(newShot);
        }

        private void InitControl(bool isstop)
        {
            // Scoring is switched off first, so no shot is counted while the board is being
            // rebuilt.
            CanShotReceive = false;
            if (mTestThread != null)
            {
                // The flag lets the replay loop end on its own, and Abort covers a thread that is
                // sleeping; both the countdown and the replay thread are cleared this way.
                mTestThreadStop = true;
                mTestThread.Abort();
                mTestThread = null;
            }

            lbRestartInfo.Content = "";
            // Marker size is half of the smaller fifth of height and width. For example, a 500
            // wide and 300 high control gives 60 and 100, so 60 is used and mControlWidth becomes
            // 30.
            var height = (int)(ActualHeight / 5);
            var width = (int)(ActualWidth / 5);
            if (height < width)
            {
                width = height;
            }
            mControlWidth = width / 2.0;

            // Removes any finish or new-record overlays left from the previous game.
            if (mFinishGame != null)
            {
                GameContent.Children.Remove(mFinishGame);
                mFinishGame = null;
            }
            if (mNewRecord != null)
            {
                GameContent.Children.Remove(mNewRecord);
                mNewRecord = null;
            }

            if (mShots == null)
            {
                mShots = new List<ShotControl>();
            }
            mShots.Clear();
            // The cell lists are replaced rather than cleared, and the panel is emptied, because
            // the number of cells depends on the current ShotCount.
            mDiabolos = new List<DiaboloToShotValueControl>();
            mSum = new List<DiaboloToShotValueControl>();
            DisplayShots.Children.Clear();
            // A sum cell is inserted before shots 1, 11, 21 and so on, and shots 6, 16 and so on
            // get a wider left gap. For ShotCount 20 the row reads: sum, shots 1 to 5, gap, shots
            // 6 to 10, sum, shots 11 to 15, gap, shots 16 to 20.
            for (var x = 1; x <= ShotCount; x++)
            {
                if (x == 1 || (x - 1)%10 == 0)
                {
                    var sumControl = new DiaboloToShotValueControl
                    {
                        Width = 45,
                        Height = 16,
                    };
                    sumControl.Margin = new Thickness(0, 2, 5, 0);
                    sumControl.Diabolo.Visibility = Visibility.Hidden;
                    sumControl.ShotValue.Visibility = Visibility.Visible;
                    sumControl.ShotValue.Foreground = new SolidColorBrush(Color.FromArgb(255, 75, 122, 171));

                    DisplayShots.Children.Insert(DisplayShots.Children.Count, sumControl);
                    mSum.Add(sumControl);
                }

                var control = new DiaboloToShotValueControl
                                  {
                                      Width = 29,
                                      Height = 16
                                  };
                if ((x - 1)%5 == 0 && (x - 1)%10 != 0)
                {
                    control.Margin = new Thickness(52, 2, 0, 0);    
                }
                else
                {
                    control.Margin = new Thickness(2, 2, 0, 0);
                }
                DisplayShots.Children.Insert(DisplayShots.Children.Count, control);
                mDiabolos.Add(control);
            }

            Target.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            Target.ZoomStep = Key.D8;
            // An empty list clears any shot still drawn on the target from the previous game.
            Target.Elemente = new List<ElementTrace>();
            IsStarted = true;
            // Per-game counters and rescue state are reset here, so every game starts from zero
            // whether it was started or only stopped.
            mShotCount = 0;
            mTotalSum = 0.0;
            mSubTotalSum = 0.0;
            IsRescueShot = false;
            ScorePart.Content = "0";

            lbBorderValue.Foreground = new SolidColorBrush(Color.FromArgb(255, 75, 122, 171));
            lbBorderValue.Content = string.Format(langProvider.GetText("Text62") + " {0:0.0}", BorderValue);
            UpdateLayout();
            // For Stop, the board stays reset but shots stay blocked.
            if (isstop)
            {
                return;
            }
            StartShotReceive();
        }



        public void StartShotReceive()
        {
            CanShotReceive = true;
        }

        public void AddShot(ElementTrace et)
        {
            // Shots that arrive before the start, after the end or during the countdown are
            // dropped here.
            if (!CanShotReceive)
            {
                return;
            }

            // The target is given a new single-item list, so it shows only the latest shot.
            var et1 = new List<ElementTrace> {et};
            Target.Elemente = et1;
            // A shot with Result -1 is still drawn on the target but is neither scored nor
            // counted.
            if (et.Result == -1)
            {
                return;
            }
            // The value comes from the attached shot's result when there is one; otherwise it is
            // calculated from the X and Y position using this control's TargetType and Kaliber.
            var schussWert = et.AnlagenShot != null ? et.AnlagenShot.Result : Calc.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), TargetType, Kaliber);
            mTotalSum += schussWert;
            mShotCount++;
            mSubTotalSum += schussWert;
            // The block sum goes into the sum cell of the current ten. For example, shot 13 writes
            // into mSum[1], and after shot 20 the block sum starts again from zero.
            mSum[(mShotCount - 1) / 10].ShotValue.Content = string.Format("{0:0.0}", mSubTotalSum);
            if (mShotCount %10 == 0)
            {
                mSubTotalSum = 0;
            }
            ScorePart.Content = string.Format("{0:0.0}", mTotalSum);
            // Because && binds tighter than ||, the game ends either when a rescue shot misses
            // RescueValue or when the last planned shot is scored.
            if (IsRescueShot && schussWert < RescueValue || mShotCount == ShotCount)
            {
                // Results are grouped by the exact combination of shot count, border value and
                // rescue value; a new group is created and added the first time a combination
                // finishes.
                var highScore = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList.Where(n => n.ShotCount == ShotCount && n.BorderValue == BorderValue && n.RescueValue == RescueValue).FirstOrDefault();
                if (highScore == null)
                {
                    highScore = new FallDownGameHighScore();
                    highScore.BorderValue = BorderValue;
                    highScore.RescueValue = RescueValue;
                    highScore.ShotCount = ShotCount;
                    ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList.Add(highScore);
                }
                // Both values default to 0.0 for an empty group, so the first finisher of a new
                // combination gets NewRecord whenever the total is at least zero.
                var minHighScore = highScore.Shooter.Count > 0 ? highScore.Shooter.Min(n => n.Score) : 0.0;
                var maxHighScore = highScore.Shooter.Count > 0 ? highScore.Shooter.Max(n => n.Score) : 0.0;
                
                // A result is stored when the group has fewer than ten entries or when it beats
                // the lowest stored score.
                if (mTotalSum > minHighScore || highScore.Shooter.Count < 10) 
                {
                    // A full group is cut to its nine best scores before the new entry is added,
                    // which keeps the group at ten entries.
                    if (highScore.Shooter.Count >= 10)
                    {
                        var shooter = highScore.Shooter.OrderByDescending(n => n.Score).Take(9).ToList();
                        highScore.Shooter.Clear();
                        foreach (var shoot in shooter)
                        {
                            highScore.Shooter.Add(shoot);
                        }
                    }
                    var shooterHighScore = new FallDownGameHighScoreShooter();
                    // The name is first and last name trimmed, or a language text when no shooter
                    // is set.
                    shooterHighScore.Name = ActualShooterName != null ? (ActualShooterName.Vorname + " " + ActualShooterName.Nachname).Trim() : langProvider.GetText("Text109");
                    shooterHighScore.Score = mTotalSum;
                    shooterHighScore.ShotCount = mShotCount;
                    highScore.Shooter.Add(shooterHighScore);
                    ProviderFactory.Instance.FallDownGameProvider.SaveHighScore();
                }

                // The last scored cell is styled red and the label shows the rescue text,
                // whichever way the game ended.
                lbBorderValue.Foreground = Brushes.Red;
                lbBorderValue.Content = string.Format(langProvider.GetText("Text214"), RescueValue);
                mDiabolos[mShotCount - 1].Diabolo.Visibility = Visibility.Hidden;
                mDiabolos[mShotCount - 1].ShotValue.Visibility = Visibility.Visible;
                mDiabolos[mShotCount - 1].ShotValue.Content = string.Format("{0:0.0}", schussWert);
                mDiabolos[mShotCount - 1].ShotValue.Foreground = Brushes.Red;
                GameFinish();
                if (mTotalSum >= maxHighScore)
                {
                    NewRecord();
                }
                // An automatic restart happens only when the game ended early and the config
                // allows it; a game played to the last shot waits for New Game.
                if (mShotCount != ShotCount)
                {
                    if (ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HasAutoRestart)
                    {
                        var st = new ParameterizedThreadStart(ReStartGame);
                        mTestThread = new Thread(st);
                        mTestThread.Start();
                    }
                }
                return;
            }
            // First shot below the border: the game enters rescue state and the cell is marked
            // red.
            if (schussWert < BorderValue && !IsRescueShot)
            {
                IsRescueShot = true;
                lbBorderValue.Foreground = Brushes.Red;
                lbBorderValue.Content = string.Format(langProvider.GetText("Text214"), RescueValue);
                mDiabolos[mShotCount - 1].Diabolo.Visibility = Visibility.Hidden;
                mDiabolos[mShotCount - 1].ShotValue.Visibility = Visibility.Visible;
                mDiabolos[mShotCount - 1].ShotValue.Content = string.Format("{0:0.0}", schussWert);
                mDiabolos[mShotCount - 1].ShotValue.Foreground = Brushes.Red;
            }
            else
            {
                // Covers normal shots at or above the border and successful rescue shots; both
                // clear the rescue state and show the border text again.
                IsRescueShot = false;
                lbBorderValue.Foreground = new SolidColorBrush(Color.FromArgb(255, 75, 122, 171));
                lbBorderValue.Content = string.Format(langProvider.GetText("Text62") + " {0:0.0}", BorderValue);
                mDiabolos[mShotCount - 1].Diabolo.Visibility = Visibility.Hidden;
                mDiabolos[mShotCount - 1].ShotValue.Visibility = Visibility.Visible;
                mDiabolos[mShotCount - 1].ShotValue.Content = string.Format("{0:0.0}", schussWert);
                mDiabolos[mShotCount - 1].ShotValue.Foreground = Brushes.LawnGreen;
            }
        }

        private void InitHighScoreContent()
        {
            HighScoreContent.Children.Clear();
            // One entry per distinct combination, formatted like "S: 20 G: 10.2 R: 10.3";
            // HighScoreMinValues_SelectionChanged parses this text back.
            var grids = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList.Select(n => string.Format("S: {0:00} G: {1:00.0} R: {2:00.0}", n.ShotCount,  n.BorderValue, n.RescueValue)).Distinct().ToList();

            var panel = new StackPanel();
            panel.Margin = new Thickness(0, 0, 0, 5);
            panel.Orientation = Orientation.Horizontal;
            var l = new Label();
            l.Content = "Grenzwert: ";
            l.FontSize = 14;
            l.FontWeight = FontWeights.Bold;
            l.Foreground = Brushes.White;
            panel.Children.Add(l);
            HighScoreMinValues = new ComboBox();
            HighScoreMinValues.HorizontalContentAlignment = HorizontalAlignment.Center;
            HighScoreMinValues.FontSize = 14;
            HighScoreMinValues.FontWeight = FontWeights.Bold;
            HighScoreMinValues.Width = 100;
            // The handler is attached before SelectedIndex is set, so selecting the first entry
            // builds the ranking table at once; with no saved groups no table is shown.
            HighScoreMinValues.SelectionChanged += HighScoreMinValues_SelectionChanged;
            HighScoreMinValues.ItemsSource = grids;
            panel.Children.Add(HighScoreMinValues);
            HighScoreContent.Children.Add(panel);
            if (grids.Count > 0)
            {
                HighScoreMinValues.SelectedIndex = 0;
            }
        }

        void ReStartGame(object param)
        {
            // Counts down from 10 on this background thread, updating the label through the
            // dispatcher once per second, then starts a new game on the UI thread.
            for (var x = 10; x > 0; x--)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action<int>(AutoRestartGame),
                            x);
                Thread.Sleep(1000);
            }
            Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(StartNewGame));
        }

        void DoTestWork(object param)
        {
            // Opens scoring on the UI thread before replaying; each shot is then passed to AddShot
            // on the UI thread, with a three second pause between shots.
            Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(StartShotReceive));
            var list = (List<ElementTrace>) param;
            for (var i = 0; i < list.Count; i++)
            {
                // The stop flag is checked on both sides of each dispatched shot, so a reset in
                // InitControl ends the replay without scoring further shots.
                if (mTestThreadStop)
                {
                    return;
                }
                Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action<ElementTrace>(AddShot),
                            list[i]);
                if (mTestThreadStop)
                {
                    return;
                }
                Thread.Sleep(3000);
            }
        }

        private void TestBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Builds a replay list from the shot source, taking for each key the first entry whose
            // Result is not -1 and tagging it with that key as ShotIndex; keys with no such entry
            // are skipped.
            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
            {
                return;
            }
            List<ElementTrace> list = new List<ElementTrace>();
            var l = ProviderFactory.Instance.ShotSourceProvider.Shots.ToList();
            foreach (var sh in l)
            {
                var shot = sh.Value.Where(n=> n.Result != -1).FirstOrDefault();
                if(shot == null)
                {
                    continue;
                }
                shot.ShotIndex = sh.Key;
                list.Add(shot);
            }
            // Scoring stays off until DoTestWork enables it from the thread, and the stop flag is
            // cleared so the new replay is not ended at once.
            CanShotReceive = false;
            mTestThreadStop = false;
            var st = new ParameterizedThreadStart(DoTestWork);
            mTestThread = new Thread(st);
            mTestThread.Start(list);
        }

        #endregion
        private void HighScoreBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // The content is rebuilt each time the view is opened, so it reflects results saved
            // since it was last shown.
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

        private void HighScoreMinValues_SelectionChanged( object sender, SelectionChangedEventArgs e)
        {
            // Removes the previous ranking table; only the first Grid child is removed, and the
            // combo box panel is a StackPanel, so it stays.
            var count = HighScoreContent.Children.Count;
            for (var x = 0; x < count; x++)
            {
                if (HighScoreContent.Children[x] is Grid)
                {
                    HighScoreContent.Children.RemoveAt(x);
                    break;
                }
            }
            // Parses the entry text back into its three parts. For "S: 20 G: 10.2 R: 10.3", the
            // text after "S:" plus three characters up to "G:" gives "20", the same pattern gives
            // "10.2", and the rest after "R:" gives "10.3".
            var s = HighScoreMinValues.SelectedItem.ToString();

            var shotCount = s.Substring(s.IndexOf("S:")+3, s.IndexOf("G:") - (s.IndexOf("S:") +3)).Trim();
            var borderValue = s.Substring(s.IndexOf("G:") + 3, s.IndexOf("R:") - (s.IndexOf("G:") + 3)).Trim();
            var rescueValue = s.Substring(s.IndexOf("R:") + 3, s.Length - (s.IndexOf("R:") + 3)).Trim();
            // The group is found by comparing the parsed values with the stored ones, and its
            // shooters are sorted by score with the highest first.
            var l =
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HighScoreList.Where(
                n => n.ShotCount == Int32.Parse(shotCount) && n.BorderValue == Calc.ConvertToDouble(borderValue) && n.RescueValue == Double.Parse(rescueValue)).First().Shooter.OrderByDescending(n => n.Score).ToList();

            var rank = 0;
            var grid = new Grid();
            grid.Name = "HighScoreGrid";
            // Columns hold rank, name, score and shot count; only the name column stretches, and
            // the others size to their content.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            for (var x = 0; x < 10; x++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }

            // A rounded rectangle spanning all ten rows and four columns is added first, so it is
            // drawn behind the labels as the table background.
            var rect = new Rectangle();
            rect.RadiusX = 10;
            rect.RadiusY = 10;
            rect.SetValue(Grid.RowSpanProperty, 10);
            rect.SetValue(Grid.ColumnSpanProperty, 4);
            var brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0.5, 0);
            brush.EndPoint = new Point(0.5, 1);
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 34, 59, 132), 0));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 75, 148, 236), 1));
            rect.Fill = brush;
            grid.Children.Add(rect);
            // At most ten shooters are listed, one row each, ranked from 01 in score order.
            foreach (var g in l.Take(10))
            {
                var label = new Label();
                label.Margin = new Thickness(5, 0, 0, 0);
                label.Padding = new Thickness(0, 2,0, 2);
                label.FontSize = 10;
                label.Foreground = Brushes.White;
                label.Name = "Rank" + (rank + 1);
                label.Content = string.Format("{0:00}.", rank + 1);
                label.HorizontalContentAlignment = HorizontalAlignment.Left;
                label.SetValue(Grid.RowProperty, rank);
                label.SetValue(Grid.ColumnProperty, 0);
                grid.Children.Add(label);

                label = new Label();
                label.Margin = new Thickness(2, 0, 5, 0);
                label.Padding = new Thickness(0, 2, 0, 2);
                label.FontSize = 10;
                label.Foreground = Brushes.White;
                label.Name = "ShooterName" + (rank + 1);
                label.Content = string.Format("{0}", g.Name);
                label.HorizontalContentAlignment = HorizontalAlignment.Left;
                label.SetValue(Grid.RowProperty, rank);
                label.SetValue(Grid.ColumnProperty, 1);
                grid.Children.Add(label);

                label = new Label();
                label.Margin = new Thickness(0, 0, 5, 0);
                label.Padding = new Thickness(0, 2, 0, 2);
                label.FontSize = 10;
                label.Foreground = Brushes.White;
                label.Name = "HighScore" + (rank + 1);
                label.Content = string.Format("{0:0.0}", g.Score);
                label.HorizontalContentAlignment = HorizontalAlignment.Right;
                label.SetValue(Grid.RowProperty, rank);
                label.SetValue(Grid.ColumnProperty, 2);
                grid.Children.Add(label);

                label = new Label();
                label.Margin = new Thickness(0, 0, 5, 0);
                label.Padding = new Thickness(0, 2, 0, 2);
                label.FontSize = 10;
                label.Foreground = Brushes.White;
                label.Name = "Shots" + (rank + 1);
                label.Content = string.Format("{0:00}", g.ShotCount);
                label.HorizontalContentAlignment = HorizontalAlignment.Right;
                label.SetValue(Grid.RowProperty, rank);
                label.SetValue(Grid.ColumnProperty, 3);
                grid.Children.Add(label);
                rank++;
            }
            // Remaining rows are filled with empty placeholders showing a blank name, 0.0 and 0,
            // so the table always has ten rows.
            if (rank < 10)
            {
                for (var x = rank; x < 10; x++)
                {
                    var label = new Label();
                    label.Margin = new Thickness(5, 0, 0, 0);
                    label.Padding = new Thickness(0, 2, 0, 2);
                    label.FontSize = 10;
                    label.Foreground = Brushes.White;
                    label.Name = "Rank" + (rank + 1);
                    label.Content = string.Format("{0:00}.", rank + 1);
                    label.HorizontalContentAlignment = HorizontalAlignment.Left;
                    label.SetValue(Grid.RowProperty, rank);
                    label.SetValue(Grid.ColumnProperty, 0);
                    grid.Children.Add(label);

                    label = new Label();
                    label.Margin = new Thickness(2, 0, 5, 0);
                    label.Padding = new Thickness(0, 2, 0, 2);
                    label.FontSize = 10;
                    label.Foreground = Brushes.White;
                    label.Name = "ShooterName" + (rank + 1);
                    label.Content = "";
                    label.HorizontalContentAlignment = HorizontalAlignment.Left;
                    label.SetValue(Grid.RowProperty, rank);
                    label.SetValue(Grid.ColumnProperty, 1);
                    grid.Children.Add(label);

                    label = new Label();
                    label.Margin = new Thickness(0, 0, 5, 0);
                    label.Padding = new Thickness(0, 2, 0, 2);
                    label.FontSize = 10;
                    label.Foreground = Brushes.White;
                    label.Name = "HighScore" + (rank + 1);
                    label.Content = "0.0";
                    label.HorizontalContentAlignment = HorizontalAlignment.Right;
                    label.SetValue(Grid.RowProperty, rank);
                    label.SetValue(Grid.ColumnProperty, 2);
                    grid.Children.Add(label);

                    label = new Label();
                    label.Margin = new Thickness(0, 0, 5, 0);
                    label.Padding = new Thickness(0, 2, 0, 2);
                    label.FontSize = 10;
                    label.Foreground = Brushes.White;
                    label.Name = "Shots" + (rank + 1);
                    label.Content = "0";
                    label.HorizontalContentAlignment = HorizontalAlignment.Right;
                    label.SetValue(Grid.RowProperty, rank);
                    label.SetValue(Grid.ColumnProperty, 3);
                    grid.Children.Add(label);
                    rank++;
                }
            }
            // The new table is added after the combo box panel, below it in HighScoreContent.
            HighScoreContent.Children.Add(grid);
        }

        private void ReSize()
        {
        }

        private void Grid_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            ReSize();
        }

        private void NewGame_OnClick(object sender, RoutedEventArgs e)
        {
            StartNewGame();
        }

    }
}
