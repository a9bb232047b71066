/*
 * Runs a score game in which each hit fills a target slot on a sheet. StartNewGame gets a list of
 * target values from the calculation provider and groups them into descending rows. InitControl
 * rebuilds the sheet from those rows and from the ShotCount property, resets the totals, and only
 * starts accepting shots when it is not called as a stop. AddShot fills slots, checks for the end
 * of the game and updates the running projection. Test and auto-restart threads call back into the
 * UI thread through the Dispatcher and are stopped again by InitControl.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using ShotAnalyzer.Controls.PyramidGame;
using ShotAnalyzer.BLL;

using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BE;

using Brushes = System.Windows.Media.Brushes;
using Point = System.Drawing.Point;
using UserControl = System.Windows.Controls.UserControl;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace ShotAnalyzer.Controls.TenthsGame
{
  /// <summary>
  /// Interaktionslogik für TenthsGameControl.xaml
  /// </summary>
  public partial class TenthsGameControl : UserControl
  {
    #region Contructor

    /// <summary>
    /// Side length for the shot symbols added by AddShotControl. InitControl sets it to half of one
    /// fifth of the control's smaller dimension.
    /// </summary>
    private double mControlWidth;
    /// <summary>
    /// The stop flag and the thread are shared by the test feed and the restart countdown.
    /// InitControl sets the flag and aborts the thread before it rebuilds the sheet.
    /// </summary>
    private bool mTestThreadStop;
    private Thread mTestThread;

    public TenthsGameControl()
    {
      InitializeComponent();
      SetLanguage();
      // If no saved configuration loads, a default of border 400 over 40 shots is created and
      // saved, so later code can read ActualConfig.
      if (!ProviderFactory.Instance.TenthsGameProvider.Load())
      {
        ProviderFactory.Instance.TenthsGameProvider.ActualConfig = new TenthsGameConfig();
        ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue = 400;
        ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 40;

        ProviderFactory.Instance.TenthsGameProvider.Save();
      }
      // Builds an empty sheet with shot intake off. A game only accepts shots after StartNewGame.
      InitControl(true);
    }

    private void SetLanguage()
    {
      // The cached provider is also used by AutoRestartGame and GameFinish, so this must run
      // before either of them.
      langProvider = ProviderFactory.Instance.LanguageProvider;
      NewGame.Content = langProvider.GetText("Text102");
    }
    #endregion Public

    #region ShotStructure value
    /// <summary>
    /// Gate for AddShot. It is off while the sheet is rebuilt, after the game ends and during the
    /// restart countdown.
    /// </summary>
    private bool CanShotReceive { get; set; }
    public Target TargetType { get; set; }
    public Kaliber Kaliber { get; set; }
    public Shooter ActualShooterName { get; set; }
    public double BorderValue { get; set; }
    public double RescueValue { get; set; }
    public int ShotCount { get; set; }
    public bool IsStarted { get; set; }

    private Random mRand = new Random();

    #region Game
    public void StartNewGame()
    {
      Random tRand = new Random();
      ProviderFactory.Instance.TenthsGameProvider.ActualConfig.IsStarted = true;

      // First argument: the per-shot average rounded to one decimal, minus 0.5. Second argument:
      // the border per ten shots. For 400 over 40 these are 9.5 and 100. Each random value is 0, 1
      // or 2, because the upper bound of Next is exclusive.
      List<double> tList = ProviderFactory.Instance.CalcProvider.CalcShotValues(
        new List<double>() { Math.Round(ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue / ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount, 1) - 0.5 },
        ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue / (ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount / 10d),
        tRand.Next(0, 3), tRand.Next(0, 3));

      // Equal values are grouped, and each group becomes one sheet row, highest value first.
      valueList = tList.GroupBy(n => n).OrderByDescending(n => n.Key);

      // A fresh dictionary is needed because InitControl only clears and fills it, keyed by row
      // value.
      shotValueList = new Dictionary<double, List<ShotValueControl>>();
      InitControl(false);
    }

    public void Stop()
    {
      ProviderFactory.Instance.TenthsGameProvider.ActualConfig.IsStarted = false;

      // Rebuilds without re-enabling intake, so shots arriving after a stop are ignored.
      InitControl(true);
    }
    #endregion Game

    #endregion ShotStructur value

    #region Animation

    public void StopAnimation()
    {
    }
    public void StartAnimation()
    {
    }
    #endregion Animation

    #region ShotAnimation

    private FinishGame mFinishGame;
    private FinishGame mNewRecord;

    /// <summary>
    /// Shot symbols added by AddShotControl. Their count gives the start number of the next symbol,
    /// and InitControl clears the list.
    /// </summary>
    private List<ShotControl> mShots;
    private int mShotCount;
    private double mTotalSum;

    /// <summary>
    /// The last sheet row, which collects a red symbol for every hit that found no free slot.
    /// </summary>
    private WrapPanel wrapPanelError;

    private IOrderedEnumerable<IGrouping<double, double>> valueList;
    /// <summary>
    /// Maps each row value to its slot symbols in display order. AddShot turns the first slot still
    /// showing the plain symbol green.
    /// </summary>
    private Dictionary<double, List<ShotValueControl>> shotValueList;
    private LanguageProvider langProvider;

    public void AddShotControl(ElementTrace et)
    {
      ShotControl sc = new ShotControl();

      sc.Width = mControlWidth;
      sc.Height = mControlWidth;
      // The left edge is random between minus one symbol width and the parent's width minus one
      // symbol width, so a symbol can start partly off the left side.
      double x = (double)Parent.GetValue(ActualWidthProperty);

      int startPos = mRand.Next((int)x);
      sc.SetValue(Canvas.LeftProperty, startPos - mControlWidth);
      sc.Treffer.StartShotNumber = mShots.Count + 1;

      sc.Shot = et;

      mShots.Add(sc);

      // Z-index 100 keeps the symbol above the other children of GameContent.
      sc.SetValue(Panel.ZIndexProperty, 100);
      GameContent.Children.Add(sc);
    }
    #endregion ShotAnimation

    #region Control Handling
    private void InitControl(bool isstop)
    {
      this.CanShotReceive = false;
      if (this.mTestThread != null)
      {
        this.mTestThreadStop = true;
        this.mTestThread.Abort();
        this.mTestThread = null;
      }

      // Example: a 600x800 control gives h=120 and w=160. The smaller value, 120, is halved, so
      // symbols are 60 wide.
      double h = (int)(ActualHeight / 5);
      double w = (int)(ActualWidth / 5);
      if (h < w)
        w = h;

      this.mControlWidth = w / 2;

      if (this.mFinishGame != null)
      {
        GameContent.Children.Remove(this.mFinishGame);
        this.mFinishGame = null;
      }
      if (this.mNewRecord != null)
      {
        GameContent.Children.Remove(this.mNewRecord);
        this.mNewRecord = null;
      }

      this.lbBorderValue.Content = "";
      this.lbRestartInfo.Content = "";

      if (this.mShots == null)
        this.mShots = new List<ShotControl>();
      this.mShots.Clear();

      this.DisplayShots.Children.Clear();
      this.DisplayShots.RowDefinitions.Clear();
      this.DisplayShots.ColumnDefinitions.Clear();

      if(this.shotValueList != null)
        this.shotValueList.Clear();

      // Rows are only built when the ShotCount property is positive. In that case StartNewGame
      // must already have set valueList and shotValueList, because both are read here.
      if (ShotCount > 0)
      {
        this.DisplayShots.ColumnDefinitions.Add(
          new ColumnDefinition() { Width = GridLength.Auto });
        this.DisplayShots.ColumnDefinitions.Add(
          new ColumnDefinition() { Width = GridLength.Auto });


        foreach (IGrouping<double, double> i in valueList)
        {
          this.shotValueList.Add(i.Key, new List<ShotValueControl>());

          #region Erstelle alle Zeilen
          this.DisplayShots.RowDefinitions.Add(
            new RowDefinition() { Height = GridLength.Auto });

          var rowHeader = new StackPanel();

          var header = new ShotValueControl()
          {
            Width = 45,
            Height = 16,
            Margin = new Thickness(0, 2, 5, 0),
            Diabolo = { Visibility = Visibility.Collapsed },
            DiaboloGreen = { Visibility = Visibility.Collapsed },
            DiaboloRed = { Visibility = Visibility.Collapsed },
            ShotValue =
            {
              Visibility = Visibility.Visible,
              Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 75, 122, 171)),
              Content = String.Format("{0:#0.0}", i.Key),
            }
          };
          rowHeader.Children.Add(header);

          rowHeader.Margin = new Thickness(0, -2, 20, 0);
          rowHeader.SetValue(Grid.ColumnProperty, 0);
          rowHeader.SetValue(Grid.RowProperty, this.DisplayShots.RowDefinitions.Count() - 1);

          this.DisplayShots.Children.Add(rowHeader);

          WrapPanel wrapPanel = new WrapPanel();
          wrapPanel.Width = 220;

          // Slots per row are the group size times ShotCount/10, using integer division. A value
          // that occurs twice with 40 shots gives 8 slots.
          for (int j = 0; j < i.Count() * (ShotCount/10); j++)
          {
            var headerShot = new ShotValueControl()
            {
              Width = 16,
              Height = 16,
              Margin = new Thickness(0, 2, 5, 0),
              Diabolo = { Visibility = Visibility.Visible },
              DiaboloGreen = { Visibility = Visibility.Collapsed },
              DiaboloRed = { Visibility = Visibility.Collapsed },
              ShotValue = { Visibility = Visibility.Collapsed }
            };

            // Slots 5, 15, 25 and so on get an extra 10 of left margin, splitting each line into
            // fives. Ten slots of 16+5 plus that 10 come to 220, the panel width. The j%10 test
            // keeps the gap off slots 10, 20 and so on.
            if (j % 5 == 0 && j > 1 && j % 10 != 0)
              headerShot.Margin = new Thickness(10, 2, 5, 0);

            wrapPanel.Children.Insert(wrapPanel.Children.Count, headerShot);
            this.shotValueList[i.Key].Add(headerShot);
          }

          wrapPanel.Margin = new Thickness(0, 0, 0, 10);
          wrapPanel.SetValue(Grid.ColumnProperty, 1);
          wrapPanel.SetValue(Grid.RowProperty, this.DisplayShots.RowDefinitions.Count() - 1);

          this.DisplayShots.Children.Add(wrapPanel);
          #endregion Erstelle alle Zeilen
        }

        #region letzte Reihe links
        // A final "Rest" row holds wrapPanelError, which AddShot fills with red symbols.
        this.DisplayShots.RowDefinitions.Add(
            new RowDefinition() { Height = GridLength.Auto });

        var stackPanel = new StackPanel();

        var lastHeader = new ShotValueControl()
        {
          Width = 45,
          Height = 16,
          Margin = new Thickness(0, 2, 5, 0),
          Diabolo = { Visibility = Visibility.Collapsed },
          DiaboloGreen = { Visibility = Visibility.Collapsed },
          DiaboloRed = { Visibility = Visibility.Collapsed },
          ShotValue =
          {
            Visibility = Visibility.Visible,
            Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 75, 122, 171)),
            Content = String.Format("Rest"),
          }
        };
        stackPanel.Children.Add(lastHeader);
        stackPanel.Margin = new Thickness(0, -2, 10, 0);
        stackPanel.SetValue(Grid.ColumnProperty, 0);
        stackPanel.SetValue(Grid.RowProperty, this.DisplayShots.RowDefinitions.Count() - 1);
        this.DisplayShots.Children.Add(stackPanel);
        #endregion letzte Reihe links

        #region letzte Reihe - wrapPanelError

        this.wrapPanelError = new WrapPanel();
        this.wrapPanelError.Width = 220;
        this.wrapPanelError.Margin = new Thickness(0, 0, 0, 10);
        this.wrapPanelError.SetValue(Grid.ColumnProperty, 1);
        this.wrapPanelError.SetValue(Grid.RowProperty, this.DisplayShots.RowDefinitions.Count() - 1);

        this.DisplayShots.Children.Add(this.wrapPanelError);

        #endregion letzte Reihe - wrapPanelError
      }

      this.Target.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

      this.Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
      this.Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
      this.Target.ZoomStep = Key.D8;

      this.Target.Elemente = new List<ElementTrace>();

      // Counter and score are reset on every rebuild, so a new game always starts from 0.
      this.IsStarted = true;



      this.mShotCount = 0;
      this.mTotalSum = 0;
      this.ScorePart.Content = "0";

      this.UpdateLayout();

      // With isstop set, intake stays off. Only a game start calls this with false and so enables
      // shots.
      if (isstop)
        return;

      StartShotReceive();
    }

    public void StartShotReceive()
    {
      this.CanShotReceive = true;
    }

    public void AutoRestartGame(int count)
    {
      // Called once per second by ReStartGame with the seconds remaining. It keeps intake off and
      // shows the countdown.
      this.CanShotReceive = false;

      lbRestartInfo.Foreground = Brushes.OrangeRed;
      lbRestartInfo.Content = String.Format(langProvider.GetText("Text211"), count);
    }

    public void GameFinish()
    {
      // Disables intake so that shots after the last one are ignored. The label shows the finish
      // text.
      this.CanShotReceive = false;

      lbBorderValue.Foreground = Brushes.LawnGreen;
      lbBorderValue.Content = langProvider.GetText("Text212");
    }

    public void AddShot(ElementTrace et)
    {
      if (!CanShotReceive)
        return;

      // The target display shows only the latest shot.
      this.Target.Elemente = new List<ElementTrace>() { et };


      // Misses are not counted and change neither the sheet nor the score.
      if (et.Result != ShotValue.NoHit)
      {
        // A value already attached to the trace takes precedence. Otherwise it is computed from
        // the coordinates using this control's TargetType and Kaliber.
        double shotValue = et.AnlagenShot != null
              ? et.AnlagenShot.Result
              : ProviderFactory.Instance.CalcProvider.getSchusswert(new PointF((float)et.X, (float)et.Y), this.TargetType, this.Kaliber);

        mTotalSum += shotValue;
        this.mShotCount++;

        // Only rows whose value does not exceed the shot are eligible, searched from the highest
        // down. Example: with rows 10.5, 10.0 and 9.5, a 10.2 tries 10.0 and then 9.5. If both are
        // full, or the shot is below every row, a red symbol goes to the error row.
        if (shotValueList.Where(n => n.Key <= shotValue).OrderByDescending(m => m.Key).Any())
        {
          bool isOk = false;
          foreach (var listValue in shotValueList.Where(n => n.Key <= shotValue).OrderByDescending(m => m.Key))
          {
            var setControl = listValue.Value.FirstOrDefault(n => n.Diabolo.Visibility == Visibility.Visible);

            if (setControl != null)
            {
              setControl.DiaboloGreen.Visibility = Visibility.Visible;
              setControl.Diabolo.Visibility = Visibility.Collapsed;

              isOk = true;
              break;
            }
          }

          if (!isOk)
          {
            var headerShot = new ShotValueControl()
            {
              Width = 16,
              Height = 16,
              Margin = new Thickness(0, 2, 5, 0),
              Diabolo = { Visibility = Visibility.Collapsed },
              DiaboloGreen = { Visibility = Visibility.Collapsed },
              DiaboloRed = { Visibility = Visibility.Visible },
              ShotValue = { Visibility = Visibility.Collapsed }
            };

            // Same grouping-by-five spacing as the slot rows, based on how many red symbols are
            // already shown.
            if (wrapPanelError.Children.Count % 5 == 0 && wrapPanelError.Children.Count > 1 && wrapPanelError.Children.Count % 10 != 0)
              headerShot.Margin = new Thickness(10, 2, 5, 0);

            wrapPanelError.Children.Add(headerShot);
          }
        }
        else
        {
          var headerShot = new ShotValueControl()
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
            headerShot.Margin = new Thickness(10, 2, 5, 0);

          wrapPanelError.Children.Add(headerShot);
        }

        // The end of the game is measured against the ShotCount property. If auto-restart is on
        // and the total fell short of the border, a 10-second countdown thread starts a new game.
        if (this.mShotCount == ShotCount)
        {
          GameFinish();

          if (ProviderFactory.Instance.TenthsGameProvider.ActualConfig.HasAutoRestart
            && this.mTotalSum < ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue)
          {
            ParameterizedThreadStart pts =
                    new ParameterizedThreadStart(ReStartGame);
            this.mTestThread = new Thread(pts);
            this.mTestThread.Start(10);
          }
        }

        // Projection per remaining shot: the border per ten shots, divided by 10. For 400 over 40
        // this is 400/4/10 = 10.0. It uses the configuration's ShotCount, while the remaining-shot
        // count below uses the property.
        double neededValue = ((ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue / (ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount/10))/10);

        // Truncates to one decimal without rounding. For example, 9.87 becomes 9 + 8/10 = 9.8.
        neededValue = ((int)neededValue) + ((int)((neededValue - ((int)neededValue))*10)) / 10.0;
        // Expected final total if every remaining shot scores neededValue. For example, 102.3
        // after 10 of 40 shots gives 102.3 + 30*10.0 = 402.3.
        var sum = this.mTotalSum + (ShotCount - this.mShotCount) * neededValue;

        // The difference from the border, rounded to one decimal. The example above gives +2.3,
        // shown as "102.3 (+2.3)". An exact zero is shown as "±0.0".
        sum = Math.Round(Math.Round(sum, 1) - ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue, 1);

        if (sum == 0)
          ScorePart.Content = String.Format("{0:0.0} ({1})", mTotalSum, "±0.0");
        else if (sum > 0)
          ScorePart.Content = String.Format("{0:0.0} ({1})", mTotalSum, $"+{sum.ToString("0.0")}");
        else
          ScorePart.Content = String.Format("{0:0.0} ({1})", mTotalSum, sum.ToString("0.0"));
      }
    }

    private void DoTestWork(object param)
    {
      // Runs on the background thread. Every UI change goes through Dispatcher.Invoke, which waits
      // until the UI thread has handled it.
      this.Dispatcher.Invoke(DispatcherPriority.Normal,
        new Action(StartShotReceive));

      var testList = (List<ElementTrace>)param;

      for (int i = 0; i < testList.Count; i++)
      {
        // The stop flag is checked both before and after each shot, so InitControl can end the
        // feed between steps. Shots are replayed three seconds apart.
        if (this.mTestThreadStop)
          break;

        this.Dispatcher.Invoke(DispatcherPriority.Normal,
          new Action<ElementTrace>(AddShot), testList[i]);

        if (this.mTestThreadStop)
          break;

        Thread.Sleep(3000);
      }
    }

    private void TestBtn_OnClick(object sender, RoutedEventArgs e)
    {
      // Needs recorded shots and a built sheet. Without a started game the test does nothing.
      if (ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.Shots == null
        || this.shotValueList == null || this.wrapPanelError == null)
        return;

      List<ElementTrace> testList = new List<ElementTrace>();

      List<KeyValuePair<int, List<ElementTrace>>> tempList = ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.Shots.ToList();
      foreach (KeyValuePair<int, List<ElementTrace>> keyValuePair in tempList)
      {
        // Takes the first hit of each recorded entry and stamps it with the entry's key as
        // ShotIndex. Entries without a hit are skipped.
        ElementTrace elementTrace = keyValuePair.Value.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
        if (elementTrace != null)
        {
          elementTrace.ShotIndex = keyValuePair.Key;
          testList.Add(elementTrace);
        }
      }
      // Intake is turned off here and turned back on by DoTestWork on the UI thread before the
      // first shot.
      this.CanShotReceive = false;
      this.mTestThreadStop = false;
      ParameterizedThreadStart pts =
              new ParameterizedThreadStart(DoTestWork);
      this.mTestThread = new Thread(pts);
      this.mTestThread.Start(testList);
    }

    private void ReStartGame(object param)
    {
      // Counts down from the given number of seconds to 1, updating the label once a second, then
      // starts a new game on the UI thread.
      for (int i = (int)param; i > 0; i--)
      {
        this.Dispatcher.Invoke(
          DispatcherPriority.Normal, new Action<int>(AutoRestartGame), i);
        Thread.Sleep(1000);
      }

      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(StartNewGame));
    }
    #endregion Control Handling

    /// <summary>
    /// Resizing has no effect. Symbol size is only recalculated in InitControl.
    /// </summary>
    private void ReSize()
    {
    }

    #region Handling

    private void Grid_SizeChanged_1(object sender, SizeChangedEventArgs e)
    {
      ReSize();
    }

    #endregion Handling

    private void NewGame_OnClick(object sender, RoutedEventArgs e)
    {
      this.StartNewGame();
    }
  }
}
