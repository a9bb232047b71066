/*
 * Runs a tenths-scoring game. StartNewGame asks Calc for target values from the configured border
 * value and shot count, groups equal values highest first, and calls InitControl, which rebuilds a
 * grid with one row of slot icons per value plus a rest row. AddShot accepts shots only while
 * CanShotReceive is set. It scores each shot, turns the first open slot of the highest row not
 * above the score green or adds a red icon to the rest row, and shows the running total with its
 * projected gap to the border value. When ShotCount shots are scored the game finishes, and with
 * auto restart on and the total under the border value, a background thread counts down and starts
 * a new game. A test button replays stored shots on a worker thread; both threads do UI work
 * through the Dispatcher and are aborted by InitControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls.PyramidGame;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.Controls.TenthsGame
{
    /// <summary>
    /// Interaktionslogik für TenthsGameControl.xaml
    /// </summary>
    public partial class TenthsGameControl
    {
        /// <summary>
        /// Checked first in AddShot. InitControl clears it, StartShotReceive sets it, and finishing
        /// or the restart countdown clears it again, so shots arriving then are dropped.
        /// </summary>
        private bool CanShotReceive { get; set; }
        /// <summary>
        /// Side length for ShotControl items, set in InitControl to half of one fifth of the
        /// smaller of the control's width and height.
        /// </summary>
        private double mControlWidth;

        /// <summary>
        /// Polled by DoTestWork before and after each replayed shot so the replay can end early.
        /// </summary>
        private bool mTestThreadStop;
        /// <summary>
        /// Holds the replay thread or the restart countdown thread, whichever started last, so
        /// InitControl can abort it.
        /// </summary>
        private Thread mTestThread;
        private Random mRand = new Random();

        /// <summary>
        /// Target values grouped by value, highest first; each group's size sets how many slots its
        /// row gets.
        /// </summary>
        private IOrderedEnumerable<IGrouping<double, double>> valueList;
        /// <summary>
        /// Maps each target value to its slot icons in display order; a slot is open while its
        /// Diabolo part is visible and filled once it shows DiaboloGreen.
        /// </summary>
        private Dictionary<double, List<ShotValueControl>> shotValueList;

        #region Properties

        public Target TargetType { get; set; }
        public Kaliber Kaliber { get; set; }
        public Shooter ActualShooterName { get; set; }
        public double BorderValue { get; set; }
        public double RescueValue { get; set; }
        /// <summary>
        /// Drives both the slot count per row and the finish check; it is separate from the
        /// config's ShotCount used for the target values.
        /// </summary>
        public int ShotCount { get; set; }
        public bool IsStarted { get; set; }
        #endregion
        public TenthsGameControl()
        {
            this.InitializeComponent();

            // Must follow InitializeComponent because it writes to the NewGame button.
            SetLanguage();

            // If no saved config loads, a default of border 400 over 40 shots is created and
            // saved, so later code can always read ActualConfig.
            if (ProviderFactory.Instance.TenthsGameProvider.Load() == false)
            {
                ProviderFactory.Instance.TenthsGameProvider.ActualConfig = new TenthsGameConfig();

                ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue = 400;
                ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 40;
                ProviderFactory.Instance.TenthsGameProvider.Save();
            }
        }

        #region Language

        private LanguageProvider langProvider;

        private void SetLanguage()
        {
            langProvider = ProviderFactory.Instance.LanguageProvider;

            NewGame.Content = langProvider.GetText("Text102");
        }
        #endregion

        public void StartNewGame()
        {
            var rand = new Random();
            // With the defaults, the first argument is a list holding Math.Round(400 / 40, 1) -
            // 0.5 = 9.5 and the second is 400 / (40 / 10d) = 100; the last two are each random
            // integers from 0 to 2.
            var shotvalues = Calc.CalcShotValues(new List<double>()
            { Math.Round(ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue / ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount, 1) - 0.5 }, ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue / (ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount / 10d), rand.Next(0, 3), rand.Next(0, 3));

            // Grouping lets InitControl build one row per distinct value; values 10.0, 10.0, 9.5
            // give the groups 10.0 (two) and 9.5 (one).
            valueList = from n in shotvalues
                        group n by n into m
                        orderby m.Key descending
                        select m;

            shotValueList = new Dictionary<double, List<ShotValueControl>>();

            InitControl(false);
        }

        public void Stop()
        {
            // Resets the board like a new game but leaves reception closed, so no shot counts
            // until StartShotReceive is called.
            InitControl(true);
        }

        public void StopAnimation()
        {
        }

        public void StartAnimation()
        {
        }

        /// <summary>
        /// Needs mShots, which InitControl creates, so a game must have been initialised first.
        /// </summary>
        public void AddShotControl(ElementTrace et)
        {
            ShotControl newShotControl = new ShotControl();
            newShotControl.Width = mControlWidth;
            newShotControl.Height = mControlWidth;

            var w = (double)this.Parent.GetValue(ActualWidthProperty);

            // x runs from 0 up to the parent's width, and the shift by mControlWidth lets an item
            // start partly past the left edge.
            var x = mRand.Next((int)w);

            newShotControl.SetValue(Canvas.LeftProperty, (double)x - mControlWidth);
            // Numbers shots from 1 in the order they were added since the last InitControl.
            newShotControl.Treffer.StartShotNumber = mShots.Count + 1;
            newShotControl.Shot = et;     
            mShots.Add(newShotControl);         
            newShotControl.SetValue(Panel.ZIndexProperty, 100);

            GameContent.Children.Add(newShotControl);
        }

        #region Update

        private void InitControl(bool isstop)
        {
            CanShotReceive = false;

            // A running replay or countdown thread is stopped first so it cannot feed shots or
            // restart a game into the board being rebuilt.
            if (mTestThread != null)
            {
                mTestThreadStop = true;
                mTestThread.Abort();
                mTestThread = null;
            }

            // For an 800 by 600 control, w = 160 and h = 120, so 120 is kept and mControlWidth
            // becomes 60.
            var h = (int)(ActualHeight / 5);
            var w = (int)(ActualWidth / 5);

            if (h < w)
                w = h;

            mControlWidth = w / 2d;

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

            lbBorderValue.Content = "";
            lbRestartInfo.Content = "";

            if (mShots == null)
                mShots = new List<ShotControl>();

            mShots.Clear();

            DisplayShots.Children.Clear();
            DisplayShots.RowDefinitions.Clear();
            DisplayShots.ColumnDefinitions.Clear();

            if (shotValueList != null)
                shotValueList.Clear();

            // Rows are built only when the public ShotCount is positive, and this path reads
            // valueList and shotValueList, so StartNewGame must have set them.
            if (ShotCount > 0)
            {
                DisplayShots.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                DisplayShots.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                foreach (var vl in valueList)
                {
                    shotValueList.Add(vl.Key, new List<ShotValueControl>());

                    DisplayShots.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                    var sp = new StackPanel();

                    var svc = new ShotValueControl()
                    {
                        Width = 45,
                        Height = 16,
                        Margin = new Thickness(0, 2, 5, 0),

                        Diabolo = { Visibility = Visibility.Collapsed },
                        DiaboloGreen = { Visibility = Visibility.Collapsed },
                        DiaboloRed = { Visibility = Visibility.Collapsed },
                        ShotValue = { Visibility = Visibility.Visible, Foreground = new SolidColorBrush(Color.FromArgb(255, 75, 122, 171)), Content = string.Format("{0:#0.0}", vl.Key)}
                    };

                    sp.Children.Add(svc);

                    sp.Margin = new Thickness(0, -2, 20, 0);

                    sp.SetValue(Grid.ColumnProperty, 0);
                    sp.SetValue(Grid.RowProperty, DisplayShots.RowDefinitions.Count() - 1);
                    DisplayShots.Children.Add(sp);

                    var wrapPanel = new WrapPanel();
                    wrapPanel.Width = 220;

                    // Each occurrence of a value yields ShotCount / 10 slots in integer division,
                    // so with ShotCount 40 a value occurring twice gets 8 slots, and a ShotCount
                    // below 10 gives none.
                    for(int i = 0; i < vl.Count() * (ShotCount / 10) ; i++)
                    {
                        var svc1 = new ShotValueControl()
                        {
                            Width = 16,
                            Height = 16,
                            Margin = new Thickness(0, 2, 5, 0),

                            Diabolo = { Visibility = Visibility.Visible },
                            DiaboloGreen = { Visibility = Visibility.Collapsed },
                            DiaboloRed = { Visibility = Visibility.Collapsed },
                            ShotValue = { Visibility = Visibility.Collapsed }
                        };

                        // Slots 5, 15, 25 and so on get an extra 10 left margin to split each line
                        // into fives. Ten icons 16 wide with a 5 right margin, plus that one extra
                        // 10, fill the 220 width exactly, so slots 0 and multiples of 10 start a
                        // line and are skipped.
                        if (i % 5 == 0 && i > 1 && i % 10 != 0)
                        {
                            svc1.Margin = new Thickness(10, 2, 5, 0);
                        }
                        
                        wrapPanel.Children.Insert(wrapPanel.Children.Count, svc1);

                        shotValueList[vl.Key].Add(svc1);
                    }

                    wrapPanel.Margin = new Thickness(0, 0,0, 10);
                    wrapPanel.SetValue(Grid.ColumnProperty, 1);
                    wrapPanel.SetValue(Grid.RowProperty, DisplayShots.RowDefinitions.Count() - 1);
                    DisplayShots.Children.Add(wrapPanel);
                }

                // The last row collects red icons for shots that found no open slot;
                // wrapPanelError is kept for AddShot.
                DisplayShots.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                //restpanel
                var sp1 = new StackPanel();

                var svc2 = new ShotValueControl()
                {
                    Width = 45,
                    Height = 16,
                    Margin = new Thickness(0, 2, 5, 0),

                    Diabolo = { Visibility = Visibility.Collapsed },
                    DiaboloGreen = { Visibility = Visibility.Collapsed },
                    DiaboloRed = { Visibility = Visibility.Collapsed },
                    ShotValue = { Visibility = Visibility.Visible, Foreground = new SolidColorBrush(Color.FromArgb(255, 75, 122, 171)), Content = string.Format("Rest") }
                };

                sp1.Children.Add(svc2);

                sp1.Margin = new Thickness(0, -2, 10, 0);

                sp1.SetValue(Grid.ColumnProperty, 0);
                sp1.SetValue(Grid.RowProperty, DisplayShots.RowDefinitions.Count() - 1);
                DisplayShots.Children.Add(sp1);

                wrapPanelError = new WrapPanel();
                wrapPanelError.Width = 220;
                
                wrapPanelError.Margin = new Thickness(0, 0,0, 10);
                wrapPanelError.SetValue(Grid.ColumnProperty, 1);
                wrapPanelError.SetValue(Grid.RowProperty, DisplayShots.RowDefinitions.Count() - 1);
                DisplayShots.Children.Add(wrapPanelError);

            }

            Target.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            Target.ZoomStep = Key.D8;
            Target.Elemente = new List<ElementTrace>();
            IsStarted = true;
            mShotCount = 0;
            mTotalSum = 0;
            ScorePart.Content = "0";

            // Runs a layout pass at once so the rebuilt grid is measured before shots arrive.
            this.UpdateLayout();

            // Stop passes true and ends here with reception still closed.
            if (isstop)
                return;

            StartShotReceive();
        }

        private List<ShotControl> mShots;
        private int mShotCount;
        private double mTotalSum;
        private ShotAnalyzer.Controls.PyramidGame.FinishGame mFinishGame;
        private ShotAnalyzer.Controls.PyramidGame.FinishGame mNewRecord;

        public void StartShotReceive()
        {
            CanShotReceive = true;
        }

        private WrapPanel wrapPanelError;

        public void AutoRestartGame(int count)
        {
            CanShotReceive = false;
            lbRestartInfo.Foreground = Brushes.OrangeRed;
            // count is passed as the first format argument of the Text211 string.
            lbRestartInfo.Content = string.Format(langProvider.GetText("Text211"), count);
        }

        public void GameFinish()
        {
            CanShotReceive = false;
            lbBorderValue.Foreground = Brushes.LawnGreen;
            lbBorderValue.Content = langProvider.GetText("Text212");

        }

        public void AddShot(ElementTrace et)
        {
            if (CanShotReceive == false) return;

            // Only the latest shot is shown on the target, since the list is replaced each time.
            Target.Elemente = new List<ElementTrace>() { et };

            // Shots with Result -1 are ignored entirely: no score, count or display change.
            if (et.Result != -1)
            {

                // A shot carrying an AnlagenShot uses that result; otherwise the value is computed
                // from X and Y with this control's TargetType and Kaliber properties, not those of
                // Target.
                double val = et.AnlagenShot != null ? et.AnlagenShot.Result : Calc.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y),
                             TargetType, Kaliber);

                mTotalSum += val;

                mShotCount++;

                // The shot fills the first open slot in the highest row whose value does not
                // exceed it, falling to lower rows when that row is full. With rows 10.0 and 9.5,
                // a 10.2 tries 10.0 and then 9.5, while a 9.3 fits no row and turns red.
                if (shotValueList.Any(n => n.Key <= val))
                {
                    bool hasShow = false;
                    foreach (var list in shotValueList.Where(n => n.Key <= val).OrderByDescending(m => m.Key))
                    {
                        var sc = list.Value.FirstOrDefault(n => n.Diabolo.Visibility == Visibility.Visible);

                        if (sc != null)
                        {
                            sc.DiaboloGreen.Visibility = Visibility.Visible;
                            sc.Diabolo.Visibility = Visibility.Collapsed;

                            hasShow = true;

                            break;
                        }
                    }

                    // Every qualifying row was full, so the shot goes to the rest row.
                    if (hasShow == false)
                    { 
                        var sc1 = new ShotValueControl()
                        {
                            Width = 16,
                            Height = 16,
                            Margin = new Thickness(0, 2, 5, 0),

                            Diabolo = { Visibility = Visibility.Collapsed },
                            DiaboloGreen = { Visibility = Visibility.Collapsed },
                            DiaboloRed = { Visibility = Visibility.Visible },
                            ShotValue = { Visibility = Visibility.Collapsed }
                        };

                        // Same grouping in fives as the slot rows, using the icon count before
                        // this icon is added.
                        if (wrapPanelError.Children.Count % 5 == 0 && wrapPanelError.Children.Count > 1 && wrapPanelError.Children.Count % 10 != 0)
                        {
                            sc1.Margin = new Thickness(10, 2, 5, 0);
                        }

                        wrapPanelError.Children.Add(sc1);
                    }
                }
                else
                {
                    var sc1 = new ShotValueControl()
                    {
                        Width = 16,
                        Height = 16,
                        Margin = new Thickness(0, 2, 5, 0),

                        Diabolo = { Visibility = Visibility.Collapsed },
                        DiaboloGreen = { Visibility = Visibility.Collapsed },
                        DiaboloRed = { Visibility = Visibility.Visible },
                        ShotValue = { Visibility = Visibility.Collapsed }
                    };

                    if (wrapPanelError.Children.Count % 5 == 0 && wrapPanelError.Children.Count > 1 && wrapPanelError.Children.Count % 10 != 0)
                    {
                        sc1.Margin = new Thickness(10, 2, 5, 0);
                    }

                    wrapPanelError.Children.Add(sc1);
                }

                // The equality check fires only once, when the count reaches ShotCount.
                if (mShotCount == ShotCount)
                {
                    GameFinish();

                    // The countdown thread is stored in mTestThread so a manual new game can abort
                    // it.
                    if (ProviderFactory.Instance.TenthsGameProvider.ActualConfig.HasAutoRestart == true && mTotalSum < ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue)
                    {
                        ParameterizedThreadStart threadStart = new ParameterizedThreadStart(ReStartGame);
                        mTestThread = new Thread(threadStart);
                        mTestThread.Start();
                    }
                }

                // With the defaults, 400 / (40 / 10) / 10 = 10, the average per shot needed to
                // reach the border value.
                var minShotValue = ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue / (ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount / 10) / 10;
                // Keeps one decimal by truncation, not rounding: 10.47 becomes 10 + 4 / 10d =
                // 10.4.
                minShotValue = (int)minShotValue + (int)((minShotValue - (int)minShotValue) * 10) / 10d;

                // Projects the final total as if every remaining shot scored minShotValue; after
                // 10 of 40 shots totalling 102.3 this gives 102.3 + 30 * 10 = 402.3.
                var differenz = mTotalSum + (ShotCount - mShotCount) * minShotValue;

                // Rounding before and after the subtraction keeps floating error out of the zero
                // test, so 402.3 against 400 shows +2.3 and an exact projection shows ±0.0.
                differenz = Math.Round(Math.Round(differenz, 1) - ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue, 1);

                if(differenz == 0)
                    ScorePart.Content = string.Format("{0:0.0} (±0.0)", mTotalSum);
                else if (differenz > 0)
                    ScorePart.Content = string.Format("{0:0.0} (+{1:0.0})", mTotalSum, differenz);
                else
                    ScorePart.Content = string.Format("{0:0.0} ({1:0.0})", mTotalSum, differenz);
            }
        }

        private void DoTestWork(object param)
        {
            // Runs on the worker thread, so each UI call goes through Dispatcher.Invoke, which
            // waits until the UI thread has run it.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(StartShotReceive));

            var shots = (List<ElementTrace>)param;

            for (int i = 0; i < shots.Count; i++)
            {
                // Checked on both sides of AddShot so a stop set during the call or the pause ends
                // the loop at the next check.
                if (mTestThreadStop == true) return;

                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<ElementTrace>(AddShot), shots[i]);

                if (mTestThreadStop == true) return;

                Thread.Sleep(3000);
            }
        }

        #endregion

        private void TestBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Does nothing until a game has built its rows and a shot source exists.
            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null || shotValueList == null || wrapPanelError == null) return;

            var list = new List<ElementTrace>();

            var shotlist = ProviderFactory.Instance.ShotSourceProvider.Shots.ToList();

            foreach (var kvp in shotlist)
            {
                // Only the first element with a result from each source entry is replayed, and its
                // ShotIndex is set to the entry's key.
                var et = kvp.Value.Where(n => n.Result != -1).FirstOrDefault();

                if (et != null)
                {
                    et.ShotIndex = kvp.Key;

                    list.Add(et);
                }
            }

            // Live shots are refused until DoTestWork reopens reception as its first step.
            CanShotReceive = false;

            mTestThreadStop = false;
            ParameterizedThreadStart threadStart = new ParameterizedThreadStart(DoTestWork);
            mTestThread = new Thread(threadStart);
            mTestThread.Start(list);
        }

        private void ReStartGame(object param)
        {
            // Counts 10 down to 1 at one-second intervals, so the new game starts about ten
            // seconds after the finish.
            for (int i = 10; i > 0; i--)
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<int>(AutoRestartGame), i);

                Thread.Sleep(1000);
            }

            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(StartNewGame));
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
