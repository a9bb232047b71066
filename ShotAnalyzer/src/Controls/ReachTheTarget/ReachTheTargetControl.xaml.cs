/*
 * Runs a scoring game in which shot values are summed. The game is won when the total reaches the
 * configured border value and lost when the configured shot count is used up first. InitControl
 * resets the sums and builds a grid with one subtotal cell and two rows of five shot cells for
 * each started block of ten shots. AddShot fills the next cell, updates the block subtotal and the
 * total, then checks the end conditions. With auto-restart on, a background thread counts down ten
 * seconds through the Dispatcher before calling StartNewGame. CanShotReceive gates shots between
 * games.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls.PyramidGame;
using ShotAnalyzer.Controls.TenthsGame;
using System.Threading;
using ShotAnalyzer.Controls.FallDownGame;

namespace ShotAnalyzer.Controls.ReachTheTarget
{
  /// <summary>
  /// Interaktionslogik für ReachTheTargetControl.xaml
  /// </summary>
  public partial class ReachTheTargetControl: UserControl
  {
    private LanguageProvider langProvider = null;
    private List<ShotControl> mShots = null;

    private Thread mTestThread = null;

    /// <summary>
    /// mShotCount counts scored shots and indexes mDiabolos; mSubTotalSum holds the sum of the
    /// current ten-shot block.
    /// </summary>
    private int mShotCount = 0;
    private double mTotalSum = 0.0;

    private double mSubTotalSum = 0.0;


    private IOrderedEnumerable<IGrouping<double, double>> valueList;
    private Dictionary<double, List<ShotValueControl>> shotValueList;

    /// <summary>
    /// mDiabolos holds one cell per shot in shot order; mSum holds one subtotal cell per ten-shot
    /// block.
    /// </summary>
    private List<DiaboloToShotValueControl> mDiabolos = null;
    private List<DiaboloToShotValueControl> mSum = null;

    public ReachTheTargetControl()
    {
      InitializeComponent();

      // If the saved game config cannot be loaded, defaults of border 100.0 and 10 shots are
      // created and saved.
      if (!ProviderFactory.Instance.ReachTargetGameProvider.Load())
      {
        ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig = new ReachTargetGameConfig();
        ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.BorderValue = 100.0;
        ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.ShotCount = 10;
        ProviderFactory.Instance.ReachTargetGameProvider.Save();
      }

      InitControl();
    }

    private bool CanShotReceive
    {
      get;
      set;
    }

    public bool IsStarted { get; set; }

    private void InitControl()
    {
      // InitControl leaves input closed; shots are accepted only after StartNewGame or
      // StartShotReceive.
      CanShotReceive = false;

      mTotalSum = 0.0;
      mShotCount = 0;
      mSubTotalSum = 0.0;

      // Stops a pending auto-restart countdown so it cannot start a game after this reset.
      if (mTestThread != null)
      {
        mTestThread.Abort();
        mTestThread = null;
      }



      lbBorderValue.Content = "";
      lbRestartInfo.Content = "";

      ScorePart.Content = string.Format("{0:0.0}", mTotalSum);
      Target.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
      Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
      Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
      Target.ZoomStep = System.Windows.Input.Key.D8;
      Target.Elemente = new List<ElementTrace>();
      langProvider = ProviderFactory.Instance.LanguageProvider;

      if (ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig == null && ProviderFactory.Instance.ReachTargetGameProvider.Load())
      {
        ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig = new ReachTargetGameConfig();
        ProviderFactory.Instance.ReachTargetGameProvider.Save();
      }

      if (mShots == null)
      {
        mShots = new List<ShotControl>();
      }
      mShots.Clear();

      mDiabolos = new List<DiaboloToShotValueControl>();
      mSum = new List<DiaboloToShotValueControl>();

      DisplayShots.Children.Clear();
      DisplayShots.RowDefinitions.Clear();
      DisplayShots.ColumnDefinitions.Clear();

      DisplayShots.ColumnDefinitions.Add(new ColumnDefinition());
      DisplayShots.ColumnDefinitions.Add(new ColumnDefinition());

      // Two grid rows per started block of ten: ShotCount 25 starts blocks at shots 1, 11 and 21,
      // giving 6 rows.
      for (int i = 1; i <= ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.ShotCount; i++)
      {
        if (i == 1 || (i - 1) % 10 == 0)
        {
          DisplayShots.RowDefinitions.Add(new RowDefinition());
          DisplayShots.RowDefinitions.Add(new RowDefinition());
        }
      }

      int rowCounter = 0;
      StackPanel diaboPanel = new StackPanel() { Orientation = Orientation.Horizontal };
      Thickness shotMargin = new Thickness(2, 0, 0, 0);
      Thickness sumMargin = new Thickness(0, 0, 5, 0);

      for (int i = 1; i <= ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.ShotCount; i++)
      {
        // At each block start a subtotal cell goes in column 0 and a shot row in column 1; blocks
        // after the first get a top margin of 10.
        if (i == 1 || (i - 1) % 10 == 0)
        {
          if (i != 1)
          {
            rowCounter++;
            sumMargin = new Thickness(0, 10, 5, 0);
            shotMargin = new Thickness(2, 10, 0, 0);
          }

          DiaboloToShotValueControl SubSum = new DiaboloToShotValueControl() { Width = 55, Height = 20 };
          SubSum.Margin = sumMargin;
          SubSum.Diabolo.Visibility = System.Windows.Visibility.Hidden;
          SubSum.ShotValue.Visibility = System.Windows.Visibility.Visible;
          SubSum.ShotValue.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 75, 122, 171));
          SubSum.ShotValue.FontSize = 18;
          SubSum.SetValue(Grid.ColumnProperty, 0);
          SubSum.SetValue(Grid.RowProperty, rowCounter);
          DisplayShots.Children.Add(SubSum);

          mSum.Add(SubSum);


          diaboPanel = new StackPanel { Orientation = Orientation.Horizontal };
          diaboPanel.SetValue(Grid.ColumnProperty, 1);
          diaboPanel.SetValue(Grid.RowProperty, rowCounter);

          DisplayShots.Children.Add(diaboPanel);
        }

        DiaboloToShotValueControl newDiabolo = new DiaboloToShotValueControl() { Width = 40, Height = 20 };
        newDiabolo.ShotValue.FontSize = 18;

        // Shots 6, 16, 26 and so on begin the second row of their block, so each row holds five
        // cells.
        if ((i - 1) % 5 == 0 && (i - 1) % 10 != 0)
        {
          rowCounter++;
          diaboPanel = new StackPanel { Orientation = Orientation.Horizontal };
          diaboPanel.SetValue(Grid.ColumnProperty, 1);
          diaboPanel.SetValue(Grid.RowProperty, rowCounter);

          DisplayShots.Children.Add(diaboPanel);
          shotMargin = new Thickness(2, 5, 0, 0);
        }

        newDiabolo.Margin = shotMargin;
        diaboPanel.Children.Add(newDiabolo);
        mDiabolos.Add(newDiabolo);
      }
    }

    public void StartNewGame()
    {
      InitControl();
      CanShotReceive = true;
    }

    private void NewGame_Click(object sender, RoutedEventArgs e)
    {
      StartNewGame();
    }

    private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    public void StartShotReceive()
    {
      CanShotReceive = true;
    }

    /// <summary>
    /// Only the latest shot is shown on the target. A NoHit shot is neither scored nor counted, but
    /// still passes through the end checks below.
    /// </summary>
    public void AddShot(ElementTrace et)
    {
      if (!CanShotReceive)
      {
        return;
      }

      Target.Elemente = new List<ElementTrace> { et };

      if (et.Result != ShotValue.NoHit)
      {
        // A result already supplied by AnlagenShot is used directly; otherwise the value is
        // computed from X/Y with the current target type and calibre.
        double result = et.AnlagenShot ==  null 
                        ? ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber) 
                        : et.AnlagenShot.Result;

        mTotalSum += result;
        mShotCount++;
        mSubTotalSum += result;

        // Block index from the shot number: shot 13 gives (13 - 1) / 10 = 1, the second subtotal
        // cell; the subtotal restarts after shots 10, 20 and so on.
        mSum[(mShotCount - 1) / 10].ShotValue.Content = string.Format("{0:0.0}", mSubTotalSum);

        if (mShotCount % 10 == 0)
        {
          mSubTotalSum = 0.0;
        }

        mDiabolos[mShotCount - 1].Diabolo.Visibility = System.Windows.Visibility.Hidden;
        mDiabolos[mShotCount - 1].ShotValue.Visibility = System.Windows.Visibility.Visible;


        mDiabolos[mShotCount - 1].ShotValue.Content = string.Format("{0:0.0}", result);

        ScorePart.Content = string.Format("{0:0.0}", mTotalSum);
      }


      // The border is checked before the shot limit, so reaching it on the last shot counts as a
      // finish, and no auto-restart follows a finish.
      if (mTotalSum >= ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.BorderValue)
      {
        GameFinish();
        
        return;
      }

      if (mShotCount >= ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.ShotCount)
      {
        GameOver();

        if (ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.HasAutoRestart)
        {
          // The countdown runs on its own thread so the UI is not blocked during the ten
          // one-second sleeps.
          ParameterizedThreadStart pts = new ParameterizedThreadStart(ReStartGame);
          mTestThread = new Thread(pts);
          mTestThread.Start();
        }
      }
    }

    public void GameFinish()
    {
      CanShotReceive = false;
      lbBorderValue.Foreground = System.Windows.Media.Brushes.Red;
      lbBorderValue.Content = langProvider.GetText("Text212");
    }

    /// <summary>
    /// Shows the seconds left before restart, formatted into the language text, and keeps input
    /// closed meanwhile.
    /// </summary>
    public void AutoRestartGame(int count)
    {
      CanShotReceive = false;
      lbRestartInfo.Foreground = System.Windows.Media.Brushes.OrangeRed;
      lbRestartInfo.Content = string.Format(langProvider.GetText("Text211"), count);
    }

    private void ReStartGame(object param)
    {
      // Counts 10 down to 1, marshalling each update to the UI thread because the labels belong to
      // it, then starts a new game.
      for (int i = 10; i > 0; i--)
      {
        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                    new Action<int>(AutoRestartGame), i);
        Thread.Sleep(1000);
      }

      this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                    new Action(StartNewGame));
    }

    public void GameOver()
    {
      CanShotReceive = false;
      lbBorderValue.Foreground = System.Windows.Media.Brushes.Red;
      lbBorderValue.Content = langProvider.GetText("Text215");
    }
  }
}
