/*
 * Builds and lays out a set of LineChartControl children inside ChartBox. Charts come either from
 * configured Ruby scripts run through one shared RubyEngine, or from online-feedback step results
 * that a one-shot thread-pool timer keeps refreshing. Up to four charts share one row at full
 * height, and more than four use quarter-width, half-height tiles. One chart can be enlarged to
 * fill the area while the rest collapse, and Zoom records that choice so a resize or RunAll can
 * reapply it. Any update arriving from a background thread is marshalled to the UI thread through
 * Dispatcher.Invoke before it touches a chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Uni;

namespace ShotAnalyzer.Controls.Charts
{
  public partial class LineChartMainControl : UserControl
  {
    public event ShowWaitPanel ShowWaitPanelForScriptEvent;
    public event HideWaitPanel HideWaitPanelForScriptEvent;

    /// <summary>
    /// Number of the chart currently enlarged, or 0 for the tiled overview; RunAll and the
    /// size-changed handler reapply it when it is nonzero.
    /// </summary>
    public int Zoom { get; set; }

    /// <summary>
    /// Single engine shared by every run path; each run overwrites ScriptUsing.ScriptFile, so after
    /// RunAll or Run it holds the last script that was executed.
    /// </summary>
    private RubyEngine mRubyEngine;

    /// <summary>
    /// True while animations are playing; PlayAnimation_OnClick reads it to choose between Play and
    /// Stop, then flips it.
    /// </summary>
    public bool IsPlay { get; set; }

    #region overrides (Canvas)

    /// <summary>
    /// Starts with an empty script path both in the text box and in the engine, and calls Save so
    /// the engine also holds that empty value.
    /// </summary>
    public LineChartMainControl()
    {
      Charts = new List<LineChartControl>();
      this.InitializeComponent();
      mRubyEngine = new RubyEngine();
      RubyScriptPath.Text = "";
      mRubyEngine.ScriptUsing.ScriptFile = "";
      mRubyEngine.Save();
      Zoom = 0;
    }

    #endregion

    #region methods

    /// <summary>
    /// Checked by OnTimerTick both before and after an update; once true, the polling timer is not
    /// re-armed. RunOnlineFeedback and ReInit clear it again.
    /// </summary>
    private bool mStopChartUpdate = false;

    #region events (C#)

    /// <summary>
    /// One-shot timer (20 ms due time, period 0) that OnTimerTick disposes and recreates on every
    /// tick, so a new poll starts only after the previous update has finished.
    /// </summary>
    private System.Threading.Timer mChartUpdateTimer;
    /// <summary>
    /// Started at the end of RunAll with a 50 ms interval; its tick stops it at once, so animations
    /// start a single time after the charts are laid out.
    /// </summary>
    private System.Windows.Forms.Timer mAutoRun;

    #endregion

    #region events


    private void RubyOpen_OnClick(object sender, RoutedEventArgs e)
    {
      var d = new System.Windows.Forms.OpenFileDialog();
      d.Filter = "Files (*.rb)|*.rb";
      // The dialog opens in the folder of the current script when one is set; otherwise it uses
      // its default folder.
      if (!string.IsNullOrEmpty(mRubyEngine.ScriptUsing.ScriptFile))
      {
        d.InitialDirectory = System.IO.Path.GetDirectoryName(mRubyEngine.ScriptUsing.ScriptFile);
      }
      if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        mRubyEngine.ScriptUsing.ScriptFile = d.FileName;
        RubyScriptPath.Text = System.IO.Path.GetFileName(mRubyEngine.ScriptUsing.ScriptFile);
        mRubyEngine.Save();
      }
    }

    /// <summary>
    /// Replaces every chart with one large chart and runs the currently selected script into it.
    /// The chart stays empty when no script is set, when Run returns false, or when the output
    /// reports RunOK false.
    /// </summary>
    public void RunRuby_OnClick(object sender, RoutedEventArgs e)
    {
      Cursor = Cursors.Wait;
      if (ShowWaitPanelForScriptEvent != null)
      {
        ShowWaitPanelForScriptEvent.Invoke(this, null);
      }
      ChartBox.Children.Clear();

      var lineChart = new LineChartControl();
      lineChart.IsBig = true;
      lineChart.Width = ActualWidth;
      // The script toolbar's height is subtracted so the chart fits the area below it.
      lineChart.Height = ActualHeight - RunScriptBox.ActualHeight;
      ChartBox.Children.Add(lineChart);

      bool result = false;
      if (!string.IsNullOrEmpty(mRubyEngine.ScriptUsing.ScriptFile))
      {
        result = mRubyEngine.Run(null);
        if (result && mRubyEngine.RubyOutput.RunOK)
        {
          lineChart.InitControl(mRubyEngine.RubyOutput, true);
        }
      }
      if (HideWaitPanelForScriptEvent != null)
      {
        HideWaitPanelForScriptEvent.Invoke(this, null);
      }
      Cursor = Cursors.Arrow;
    }

    /// <summary>
    /// Runs on the UI thread, called through RunAllThread. The Charts list is cleared but never
    /// filled here, so UpdateCharts cannot reach these script charts.
    /// </summary>
    private void RunAll()
    {
      Charts.Clear();
      ChartBox.Children.Clear();
      RubyScriptPath.Text = string.Empty;
      var scriptCount = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.RubyScripts.Count;

      // With no scripts configured, the wait panel and cursor are still reset, and no chart or
      // auto-run timer is created.
      if (scriptCount == 0)
      {
        if (HideWaitPanelForScriptEvent != null)
        {
          HideWaitPanelForScriptEvent.Invoke(this, null);
        }
        Cursor = Cursors.Arrow;
        return;
      }
      double lineChartControlWidth = 0;
      double lineChartControlHeight = 0;
      double width = ActualWidth;
      double height = ActualHeight - RunScriptBox.ActualHeight;
      // Layout rule: for more than four charts, each tile is a quarter of the width and half the
      // height. Otherwise the width is split evenly at full height. For example, 3 scripts across
      // 900 px give tiles 300 px wide, and 6 scripts give tiles 225 px wide at half the height.
      lineChartControlWidth = scriptCount / 4d > 1
                                ? width / 4
                                : width / scriptCount;
      lineChartControlHeight = scriptCount / 4d > 1
                                 ? height / 2
                                 : height;

      foreach (var script in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.RubyScripts.OrderBy(n => n.Number))
      {
        var lineChart = new LineChartControl();
        // Tagging the chart with its script object lets the MakeBig and MakeSmall handlers recover
        // the script number.
        lineChart.Tag = script;
        lineChart.Width = lineChartControlWidth;
        lineChart.Height = lineChartControlHeight;
        lineChart.MakeBigEvent += new MakeBig(this.lineChart_MakeBigEvent);
        lineChart.MakeSmallEvent += new MakeSmall(this.lineChart_MakeSmallEvent);
        ChartBox.Children.Add(lineChart);
        if (!string.IsNullOrEmpty(script.ScriptFile))
        {
          // Scripts run one after another in ascending Number order through the shared engine. A
          // chart whose script has no file, or whose run fails, is left empty.
          mRubyEngine.ScriptUsing.ScriptFile = script.ScriptFile;
          var result = mRubyEngine.Run(null);
          if (result && mRubyEngine.RubyOutput.RunOK)
          {
            lineChart.InitControl(mRubyEngine.RubyOutput, true);
          }
        }
      }
      if (Zoom != 0)
      {
        MakeBig(Zoom);
      }
      if (HideWaitPanelForScriptEvent != null)
      {
        HideWaitPanelForScriptEvent.Invoke(this, null);
      }
      Cursor = Cursors.Arrow;

      // The auto-run timer is created only after layout and zoom, so its tick plays the charts
      // that are already in place.
      mAutoRun = new System.Windows.Forms.Timer();
      mAutoRun.Tick += new EventHandler(mAutoRun_Tick);
      mAutoRun.Interval = 50;
      mAutoRun.Start();

    }

    /// <summary>
    /// Builds one chart for each online result across all steps, registers each chart in Charts
    /// under its result Number, tiles them, and then arms the polling timer. ReInit repeats the
    /// same steps without arming the timer.
    /// </summary>
    public void RunOnlineFeedback(RubyConfig config)
    {
      mStopChartUpdate = false;
      this.Charts.Clear();
      ChartBox.Children.Clear();
      RubyScriptPath.Text = string.Empty;
      var chartCount = 0;

      foreach (var step in config.Steps)
      {
        chartCount += step.OnlineCharts.Count;
      }
      if (chartCount == 0)
      {
        if (HideWaitPanelForScriptEvent != null)
        {
          HideWaitPanelForScriptEvent.Invoke(this, null);
        }
        Cursor = Cursors.Arrow;

        return;
      }
      double lineChartControlWidth = 0;
      double lineChartControlHeight = 0;
      double width = ActualWidth;
      double height = ActualHeight - RunScriptBox.ActualHeight;
      lineChartControlWidth = chartCount / 4d > 1
                                ? width / 4
                                : width / chartCount;
      lineChartControlHeight = chartCount / 4d > 1
                                 ? height / 2
                                 : height;

      foreach (var step in config.Steps)
      {
        foreach (var result in step.OnlineCharts)
        {
          var lineChart = new LineChartControl();
          lineChart.Width = lineChartControlWidth;
          lineChart.Height = lineChartControlHeight;
          lineChart.Number = result.Number;
          lineChart.MakeBigEvent += new MakeBig(this.lineChart_MakeBigEvent);
          lineChart.MakeSmallEvent += new MakeSmall(this.lineChart_MakeSmallEvent);
          lineChart.IsBig = false;
          // An int Tag, rather than a script object, sends this chart through the int branch of
          // the MakeBig and MakeSmall matching.
          lineChart.Tag = result.Number;
          ChartBox.Children.Add(lineChart);
          lineChart.InitControl(result, true);
          this.Charts.Add(lineChart);
        }
      }
      MakeOverview();
      // The first poll fires 20 ms later on a thread-pool thread; OnTimerTick re-arms it after
      // each update.
      mChartUpdateTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimerTick), this, 20, 0);

    }

    /// <summary>
    /// Only sets the stop flag; a tick already running finishes its update but does not schedule
    /// another.
    /// </summary>
    public void StopOnlineFeedback(RubyConfig config)
    {
      mStopChartUpdate = true;
    }

    /// <summary>
    /// Thread-pool callback that receives the control as its state object. It disposes the timer
    /// that fired before doing any work and creates a new one at the end. The stop flag is checked
    /// twice, so a stop request made during an update also prevents re-arming.
    /// </summary>
    static void OnTimerTick(Object obj)
    {
      LineChartMainControl tmr = obj as LineChartMainControl;
      if (tmr == null)
      {
        return;
      }

      if (tmr.mChartUpdateTimer != null)
      {
        tmr.mChartUpdateTimer.Dispose();
      }

      if (tmr.mStopChartUpdate)
      {
        return;
      }

      // A null config skips the update for this tick, but polling continues.
      var config = ProviderFactory.Instance.OnlineFeedBackProvider.GetActualConfig();
      if (config != null)
      {
        tmr.UpdateCharts(config);
      }
      if (!tmr.mStopChartUpdate)
      {
        tmr.mChartUpdateTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimerTick), tmr, 20, 0);
      }
    }

    /// <summary>
    /// Forms-timer variant of the poll. The timer is stopped, and it is restarted only when no
    /// config was available and updates are not stopped; after a successful update it stays
    /// stopped.
    /// </summary>
    private void mChartUpdateTimer_Tick(object sender, EventArgs e)
    {
      var t = sender as System.Windows.Forms.Timer;
      if (t != null)
      {
        t.Stop();
        var config = ProviderFactory.Instance.OnlineFeedBackProvider.GetActualConfig();
        if (config != null)
        {
          UpdateCharts(config);
          return;
        }

        if (!mStopChartUpdate)
        {
          t.Start();
        }
      }
    }

    /// <summary>
    /// Rebuilds the online charts the same way RunOnlineFeedback does but does not arm the polling
    /// timer. Any exception is written to the log as message and stack trace instead of being
    /// rethrown.
    /// </summary>
    public void ReInit(RubyConfig config)
    {
      try
      {
        mStopChartUpdate = false;
        this.Charts.Clear();
        ChartBox.Children.Clear();
        RubyScriptPath.Text = string.Empty;
        var chartCount = 0;

        foreach (var step in config.Steps)
        {
          chartCount += step.OnlineCharts.Count;
        }
        if (chartCount == 0)
        {
          if (HideWaitPanelForScriptEvent != null)
          {
            HideWaitPanelForScriptEvent.Invoke(this, null);
          }
          Cursor = Cursors.Arrow;

          return;
        }
        double lineChartControlWidth = 0;
        double lineChartControlHeight = 0;
        double width = ActualWidth;
        double height = ActualHeight - RunScriptBox.ActualHeight;
        lineChartControlWidth = chartCount / 4d > 1
                                  ? width / 4
                                  : width / chartCount;
        lineChartControlHeight = chartCount / 4d > 1
                                   ? height / 2
                                   : height;
        
          foreach (var step in config.Steps)
        {
          foreach (var result in step.OnlineCharts)
          {
            var lineChart = new LineChartControl();
            lineChart.Width = lineChartControlWidth;
            lineChart.Height = lineChartControlHeight;
            lineChart.Number = result.Number;
            lineChart.MakeBigEvent += new MakeBig(this.lineChart_MakeBigEvent);
            lineChart.MakeSmallEvent += new MakeSmall(this.lineChart_MakeSmallEvent);
            lineChart.IsBig = false;
            lineChart.Tag = result.Number;
            ChartBox.Children.Add(lineChart);
            lineChart.InitControl(result, true);
            this.Charts.Add(lineChart);
          }
        }
        MakeOverview();
      }
      catch (Exception e)
      {
        ProviderFactory.Instance.LoggerProvider.Log(e.Message);
        ProviderFactory.Instance.LoggerProvider.Log(e.StackTrace);
      }
    }

    /// <summary>
    /// Safe to call from a background thread, since each result is handed to the UI thread with a
    /// synchronous Invoke. A result is matched to the first chart in Charts with the same Number,
    /// and results with no matching chart are ignored.
    /// </summary>
    public void UpdateCharts(RubyConfig config)
    {
      foreach (var step in config.Steps)
      {
        foreach (var onLineResult in step.OnlineCharts)
        {
          this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<RubyOutput>(r =>
          {
            var tmp = Charts.FirstOrDefault(n => n.Number == r.Number);
            if (tmp != null)
            {
              tmp.UpdateLines(r);
            }
          }), onLineResult);
        }
      }
    }

    private void mAutoRun_Tick(object sender, EventArgs e)
    {
      var t = sender as System.Windows.Forms.Timer;
      if (t != null)
      {
        t.Stop();
        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(this.AutoRun));
      }
    }

    /// <summary>
    /// Starts only the charts that have UseAnimation set; PlayAnimation_OnClick applies the same
    /// filter.
    /// </summary>
    private void AutoRun()
    {
      foreach (var c in ChartBox.Children)
      {
        if (c is LineChartControl)
        {
          var chart = c as LineChartControl;
          if (chart.UseAnimation)
          {
            chart.Play();
          }
        }
      }
    }

    /// <summary>
    /// Runs on the thread that RunAllScripts starts. During the 25 ms sleep the UI thread is free,
    /// so the wait cursor and panel can render before RunAll blocks it.
    /// </summary>
    private void RunAllThread(object param)
    {
      var me = param as LineChartMainControl;

      if (me != null)
      {
        Thread.Sleep(25);
        me.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(me.RunAll));
      }
    }

    /// <summary>
    /// A chart tagged with a script resolves to that script's Number, and a chart tagged with an
    /// int uses the int. A null Tag does nothing.
    /// </summary>
    void lineChart_MakeSmallEvent(object sender, EventArgs e)
    {
      if ((sender as LineChartControl).Tag is RubyChartScript)
      {
        MakeSmall(((sender as LineChartControl).Tag as RubyChartScript).Number);
      }
      else
      {
        if ((sender as LineChartControl).Tag != null)
        {
          MakeSmall((int) (sender as LineChartControl).Tag);
        }
      }


    }

    void lineChart_MakeBigEvent(object sender, EventArgs e)
    {
      if ((sender as LineChartControl).Tag is RubyChartScript)
      {
        MakeBig(((sender as LineChartControl).Tag as RubyChartScript).Number);
      }
      else
      {
        if ((sender as LineChartControl).Tag != null)
        {
          MakeBig((int) (sender as LineChartControl).Tag);
        }
      }

    }

    public void RunAllScripts()
    {
      Cursor = Cursors.Wait;
      if (ShowWaitPanelForScriptEvent != null)
      {
        ShowWaitPanelForScriptEvent.Invoke(this, null);
      }

      Thread t1 = new Thread(new ParameterizedThreadStart(RunAllThread));
      t1.Start(this);
    }

    /// <summary>
    /// Maps digit keys D1–D8 to 1–8; every other key falls back to 1.
    /// </summary>
    private int GetNumber(Key key)
    {
      var result = 1;
      switch (key)
      {
        case Key.D1:
          result = 1;
          break;
        case Key.D2:
          result = 2;
          break;
        case Key.D3:
          result = 3;
          break;
        case Key.D4:
          result = 4;
          break;
        case Key.D5:
          result = 5;
          break;
        case Key.D6:
          result = 6;
          break;
        case Key.D7:
          result = 7;
          break;
        case Key.D8:
          result = 8;
          break;
        default:
          result = 1;
          break;
      }
      return result;
    }

    /// <summary>
    /// Shows one chart for the script chosen by the key. The chart here takes the full height,
    /// without subtracting the script toolbar.
    /// </summary>
    public void Run(Key key)
    {
      ChartBox.Children.Clear();

      var lineChart = new LineChartControl();
      lineChart.Width = ActualWidth;
      lineChart.Height = ActualHeight;
      ChartBox.Children.Add(lineChart);

      var number = GetNumber(key);
      // SingleOrDefault returns null when no script has this number; if two scripts share the
      // number, it throws instead.
      var script = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.RubyScripts.SingleOrDefault(
        n => n.Number == number);

      // if script is empty use the first script
      if (script == null)
        script = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.RubyScripts.FirstOrDefault();

      if (script != null && !string.IsNullOrEmpty(script.ScriptFile))
      {
        mRubyEngine.ScriptUsing.ScriptFile = script.ScriptFile;
        var result = mRubyEngine.Run(null);
        if (result && mRubyEngine.RubyOutput.RunOK)
        {
          lineChart.InitControl(mRubyEngine.RubyOutput, true);
        }
      }
      if (HideWaitPanelForScriptEvent != null)
      {
        HideWaitPanelForScriptEvent.Invoke(this, null);
      }
      Cursor = Cursors.Arrow;
    }


    /// <summary>
    /// Enlarges the chart with this number and collapses all the others. It only acts when a
    /// configured Ruby script has this number, and that check applies to online charts with int
    /// tags too.
    /// </summary>
    public void MakeBig(int number)
    {
      var script = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.RubyScripts.SingleOrDefault(
        n => n.Number == number);
      if (script != null)
      {
        foreach (var c in ChartBox.Children)
        {
          if (c is LineChartControl)
          {
            var chart = c as LineChartControl;
            // A script-tagged chart matches by reference to the configured script object, and an
            // int-tagged chart matches by value. For example, after pressing 3 under RunAll, the
            // chart tagged with script 3 fills the area.
            if (chart.Tag is RubyChartScript && chart.Tag == script ||
                chart.Tag is int && (int)chart.Tag == number)
            {
              chart.Width = ActualWidth;
              chart.Height = ActualHeight - RunScriptBox.ActualHeight;
              chart.Visibility = Visibility.Visible;
              chart.IsBig = true;
            }
            else
            {
              chart.IsBig = false;
              chart.Visibility = Visibility.Collapsed;
            }
          }
        }
      }
    }

    /// <summary>
    /// Restores the chart with this number to tile size, using the same script-existence check as
    /// MakeBig. The size is copied from the other charts rather than recomputed.
    /// </summary>
    public void MakeSmall(int number)
    {
      var script = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.RubyScripts.SingleOrDefault(
        n => n.Number == number);
      if (script != null)
      {

        double width = this.ActualWidth;
        double height = this.ActualHeight - RunScriptBox.ActualHeight;
        foreach (var c in ChartBox.Children)
        {
          if (c is LineChartControl)
          {
            var chart = c as LineChartControl;
            // Every non-matching chart is made visible again, and the loop keeps the size of the
            // last one it sees. Since all tiles share one size, that is the overview tile size. If
            // no other chart exists, the full area below the toolbar is used.
            if (chart.Tag is RubyChartScript && chart.Tag != script ||
                chart.Tag is int && (int)chart.Tag != number)
            {
              width = chart.Width;
              height = chart.Height;
              chart.Visibility = Visibility.Visible;
              chart.IsBig = false;
            }
          }
        }
        foreach (var c in ChartBox.Children)
        {
          if (c is LineChartControl)
          {
            var chart = c as LineChartControl;
            if (chart.Tag is RubyChartScript && chart.Tag == script ||
                chart.Tag is int && (int)chart.Tag == number)
            {
              // With 6 tiles of 225 px width at half height, the enlarged chart returns to that
              // same 225 px, half-height size.
              chart.Width = width;
              chart.Height = height;
              chart.Visibility = Visibility.Visible;
              chart.IsBig = false;
            }
          }
        }
      }
    }

    /// <summary>
    /// Shows the wait cursor and panel, then runs the keyed script through Run, which hides the
    /// panel again when it finishes.
    /// </summary>
    public void RunSingleScript(Key key)
    {
      Cursor = Cursors.Wait;
      if (ShowWaitPanelForScriptEvent != null)
      {
        ShowWaitPanelForScriptEvent.Invoke(this, null);
      }

      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<Key>(this.Run), key);

    }

    /// <summary>
    /// Recording Zoom keeps this chart enlarged after later resizes and after RunAll.
    /// </summary>
    public void MakeBig(Key key)
    {
      var num = GetNumber(key);
      Zoom = num;
      MakeBig(num);
    }

    public void MakeSmall(Key key)
    {
      // Zoom is cleared first so a later resize shows the tiled overview.
      Zoom = 0;
      var num = GetNumber(key);
      MakeSmall(num);
    }

    /// <summary>
    /// Resets every chart to visible tile size using the layout rule above. The tile size comes
    /// from the ChartBox child count rather than from the Charts list, so it also covers the script
    /// charts that RunAll creates.
    /// </summary>
    public void MakeOverview()
    {
      var count = ChartBox.Children.Count;
      if (count == 0)
      {
        return;
      }
      double width = 0;
      double height = 0;
      var oldWidth = ActualWidth;
      var oldHeight = ActualHeight - RunScriptBox.ActualHeight;
      width = count / 4d > 1
       ? oldWidth / 4
       : oldWidth / count;
      height = count / 4d > 1
                   ? oldHeight / 2
                   : oldHeight;


      foreach (var c in ChartBox.Children)
      {
        if (c is LineChartControl)
        {
          var chart = c as LineChartControl;
          chart.Width = width;
          chart.Height = height;
          chart.Visibility = Visibility.Visible;
          chart.IsBig = false;
        }
      }
    }

    /// <summary>
    /// Holds only online-feedback charts; UpdateCharts uses it to find the target chart by Number.
    /// </summary>
    private List<LineChartControl> Charts { get; set; }

    #endregion

    #endregion

    /// <summary>
    /// Re-tiles on every resize, then re-enlarges the zoomed chart if there is one.
    /// </summary>
    private void LineChartMainControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      MakeOverview();
      if (Zoom != 0)
      {
        MakeBig(Zoom);
      }
    }

    /// <summary>
    /// Stops every animated chart if they are playing, or starts them if they are not. The button
    /// then shows the opposite action, in red while playing and green while stopped.
    /// </summary>
    private void PlayAnimation_OnClick(object sender, RoutedEventArgs e)
    {
      foreach (var c in ChartBox.Children)
      {
        if (c is LineChartControl)
        {
          var chart = c as LineChartControl;
          if (chart.UseAnimation)
          {
            if (IsPlay)
            {
              chart.Stop(false);
            }
            else
            {
              chart.Play();
            }
          }
        }
      }
      if (IsPlay)
      {
        PlayAnimation.Content = "Play";
        PlayAnimation.Background = System.Windows.Media.Brushes.Green;
      }
      else
      {
        PlayAnimation.Content = "Stop";
        PlayAnimation.Background = System.Windows.Media.Brushes.Red;
      }
      IsPlay = !IsPlay;
    }
  }
}
