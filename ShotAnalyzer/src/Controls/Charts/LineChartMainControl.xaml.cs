/*
 * Lays out a grid of LineChartControl instances built from the online charts of a RubyConfig, and
 * also offers a single-chart mode that plots trigger sensor readings. ReInit creates one chart per
 * online chart and places it with the step's rows and columns, and MakeSmall/MakeOverview re-place
 * those charts from mActualStep. JustPlay, JustBreak, JustStop and MovePoint drive the animation
 * of every animated chart in turn. In trigger mode, RunTriggerSensor replaces the grid with one
 * chart and starts a 10 ms DispatcherTimer that pulls sensor data and redraws it until Stop sets
 * mStopChartUpdate. Selecting a shot row stops that live polling, draws a fixed window around the
 * shot and, if the sensor is connected, restarts polling after a configured delay. Mouse wheel and
 * pinch gestures change MTriggerChartRange in the shared configuration and redraw the stored
 * selection with it.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using ShotAnalyzer.BE.Ruby;
using ShotAnalyzer.BLL;
using Cursors = System.Windows.Input.Cursors;
using FontStyle = System.Windows.FontStyle;
using Point = System.Windows.Point;
using Timer = System.Windows.Forms.Timer;
using UserControl = System.Windows.Controls.UserControl;

#endregion

namespace ShotAnalyzer.Controls.Charts
{
    public partial class LineChartMainControl : UserControl
    {
        #region Trigger

        /// <summary>
        /// UpdateSensorCharts sets this to true and both row-selection methods set it to false.
        /// ZoomIn and ZoomOut read it to decide whether only the range changes, for the next live
        /// tick to use, or whether the stored selection is redrawn at once.
        /// </summary>
        public bool MTriggerLiveModus { get; set; }
        private int mMTriggerTimerDelay = 10;
        /// <summary>
        /// These three are static, so every instance of this control shares the axis that was
        /// computed last. When a redraw finds no points to scale from, it keeps the previous
        /// values, so these starting values only reach a chart if no scaled redraw has run before.
        /// </summary>
        private static double TriggerMinY = 1;
        private static double TriggerMaxY = 0;
        private static double TriggerStep = 0.2;

        /// <summary>
        /// RunTriggerSensor and both row-selection methods set this to true. While it is true, size
        /// changes leave the grid layout alone and mouse wheel and pinch gestures zoom the trigger
        /// chart.
        /// </summary>
        private bool mIsMTrigger;
        /// <summary>
        /// The arguments of the last row selection are kept here so that ZoomIn and ZoomOut can
        /// redraw the same selection with the new range. _MTriggerIsSingleRow decides which of the
        /// two selection methods is called again.
        /// </summary>
        private ElementTrace _MTriggerShot;
        private List<ElementTrace> _MTriggerShots;
        private DateTime _MTriggerShotTime;
        private bool _MTriggerIsSingleShot;
        private List<ElementTrace> _MTriggerElridexDatas;
        private bool _MTriggerIsSingleRow;

        #endregion

        private System.Threading.Timer mChartUpdateTimer;
        /// <summary>
        /// This is the live polling timer. Each tick stops it before the work and restarts it
        /// afterwards unless mStopChartUpdate is set, so the 10 ms interval is counted from the end
        /// of a redraw and ticks cannot pile up while a redraw is slow.
        /// </summary>
        private DispatcherTimer mTriggerChartUpdateTimer;
        /// <summary>
        /// This is a one-shot delay started after a row selection. When it fires, it builds a new
        /// polling timer, so the selected shot stays on screen for MTriggerDisplayGraphAfterAddShot
        /// seconds before the live view returns.
        /// </summary>
        private DispatcherTimer mTriggerActivateChartUpdate;
        private Timer mAutoRun;

        /// <summary>
        /// Holds the charts that have reported a finished resize. Because it is a set, a chart that
        /// reports more than once is counted once, and lineChart_OnResizeFinish compares its count
        /// with Charts.Count to detect the moment every chart has finished.
        /// </summary>
        private HashSet<LineChartControl> mDrawedCharts = new HashSet<LineChartControl>();
        /// <summary>
        /// Holds the last step that ReInit walked over. MakeSmall takes the grid's row and column
        /// counts and each chart's position from this step, so with several steps only the last
        /// step's layout is used when charts are re-placed.
        /// </summary>
        private ShotAnalyzer.BE.Ruby.RubyConfigStep mActualStep;

        public event ShowWaitPanel ShowWaitPanelForScriptEvent;
        public event HideWaitPanel HideWaitPanelForScriptEvent;
        public event ChartResize AllChartsResized;
        private event ChartSetPosition ChartSetPositionEvent;

        private LineChartControl mTriggerChart;
        /// <summary>
        /// Starts as true. ReInit and RunTriggerSensor clear it and Stop sets it. The trigger
        /// polling tick reads it after each redraw to decide whether to schedule the next tick.
        /// </summary>
        private bool mStopChartUpdate = true;

        /// <summary>
        /// This only sets the flag. A polling tick that is already running finishes its redraw and
        /// then does not restart the timer, so live updating ends after at most one more redraw.
        /// </summary>
        public void Stop()
        {
            mStopChartUpdate = true;
        }

        /// <summary>
        /// Steps the marker of every animated chart one position forward or back. Each chart keeps
        /// its own CurrentLineIndex and CurrentPointIndex, where -1 means it has not started yet.
        /// startPosition is shared by all charts: once it is set, points are found by
        /// AnimationTime, and while it is still MinValue they are found by stepping the point
        /// index.
        /// </summary>
        public void MovePoint(bool moveToRight)
        {
            // With no charts there is nothing to move, so the shared startPosition is not shifted
            // either.
            if (Charts != null && Charts.Any())
            {
                // The shared time cursor moves by 10 ms per call, but only after some chart has
                // set it. Until then, charts step by index instead.
                if (startPosition != DateTime.MinValue)
                {
                    startPosition = startPosition.AddMilliseconds(moveToRight ? 10 : -10);
                }
                // Charts without output are skipped. Ordering descending on a bool puts the charts
                // with UseTime set to true first, so time-based charts run before the others on
                // each call.
                foreach (LineChartControl chart in Charts.Where(n => n.RubyOutput != null)
                                                       .OrderByDescending(n => n.RubyOutput.UseTime))
                {
                    if (chart.UseAnimation)
                    {
                        RubyLine line = null;
                        // On a chart's first call it takes the first line and resets the shared
                        // startPosition to that line's first AnimationTime, so later charts in the
                        // same loop and later calls search from that moment.
                        if (chart.CurrentLineIndex == -1)
                        {
                            line = chart.RubyOutput.Lines.FirstOrDefault();
                            chart.CurrentLineIndex = 0;
                            startPosition = line.Points.First().AnimationTime;
                        }
                        else
                        {
                            // Clamps the stored line index into 0 .. Count-1 before it is used.
                            // For example, 3 lines and an index of 5 give index 2, and an index of
                            // -2 gives index 0.
                            if (chart.CurrentLineIndex >= chart.RubyOutput.Lines.Count)
                            {
                                chart.CurrentLineIndex = chart.RubyOutput.Lines.Count - 1;
                            }

                            if (chart.CurrentLineIndex < 0)
                            {
                                chart.CurrentLineIndex = 0;
                            }

                            line = chart.RubyOutput.Lines[chart.CurrentLineIndex];
                        }
                        if (line != null && line.Points.Any())
                        {
                            RubyPoint point = null;
                            // On the first point of a line, time mode takes the first point at or
                            // after startPosition. If there is none, point stays null and no move
                            // happens, although the index is still set to 0.
                            if (chart.CurrentPointIndex == -1)
                            {
                                if (startPosition != DateTime.MinValue)
                                {
                                    point = line.Points.FirstOrDefault(n => n.AnimationTime >= startPosition);
                                }
                                else
                                {
                                    point = line.Points.First();
                                }
                                chart.CurrentPointIndex = 0;
                            }
                            else if (startPosition == DateTime.MinValue && chart.CurrentPointIndex >= line.Points.Count ||
                                     line.Points.Last().AnimationTime < startPosition)
                            {
                                // Reached when, in index mode, the index has run past the line, or
                                // when startPosition lies after the line's last point. Because &&
                                // binds tighter than ||, the time test alone is enough. The marker
                                // is shown at the last point and the line index advances.
                                point = line.Points.Last();
                                chart.CurrentPointIndex = line.Points.Count;
                                chart.CurrentLineIndex++;
                                if (chart.CurrentLineIndex < chart.RubyOutput.Lines.Count)
                                {
                                    chart.CurrentPointIndex = chart.RubyOutput.Lines.Count - 1;
                                }
                            }
                            else if (startPosition == DateTime.MinValue && chart.CurrentPointIndex < 0 ||
                                     startPosition < line.Points.First().AnimationTime)
                            {
                                // The mirror case: either the index fell below 0 in index mode, or
                                // startPosition lies before the line's first point. The marker is
                                // shown at the first point and the line index steps back, but not
                                // below 0.
                                point = line.Points.First();
                                chart.CurrentPointIndex = line.Points.Count - 1;
                                chart.CurrentLineIndex--;
                                if (chart.CurrentLineIndex < 0)
                                {
                                    chart.CurrentLineIndex = 0;
                                }
                            }
                            else
                            {
                                // Inside the line, time mode finds the first point at or after
                                // startPosition. Index mode advances four points per call, so an
                                // index of 0 becomes 4 and the marker is shown at Points[4].
                                if (startPosition != DateTime.MinValue)
                                {
                                    point = line.Points.FirstOrDefault(n => n.AnimationTime >= startPosition);
                                }
                                else
                                {
                                    chart.CurrentPointIndex += 4;
                                    point = line.Points[chart.CurrentPointIndex];
                                }
                            }

                            if (point != null)
                            {
                                // Time charts place the marker by XTime and the others by the
                                // numeric X, with the same Y in both cases.
                                if (chart.RubyOutput.UseTime)
                                {
                                    chart.MovePoint(point.XTime, point.Y);
                                }
                                else
                                {
                                    chart.MovePoint(point.X, point.Y);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only JustPlay sets this, to true.
        /// </summary>
        public bool IsPlay { get; set; }

        /// <summary>
        /// True when at least one chart reports that it is playing. An empty Charts list gives
        /// false.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (Charts.Any())
                {
                    return Charts.Any(n => n.IsPlaying);
                }
                return false;
            }
        }

        /// <summary>
        /// JustBreak and JustStop set this to true and JustPlay sets it to false, so it does not
        /// tell a pause apart from a stop.
        /// </summary>
        public bool IsBreaking { get; set; }

        /// <summary>
        /// Copies exactly two values, so the caller's array needs at least two elements. Both the
        /// write and GetActualElridexDiverence lock mLockObj, so a reader never gets one new value
        /// and one old one.
        /// </summary>
        public void UpdateElridexDiverence(double[] diverence)
        {
            lock (mLockObj)
            {
                Array.Copy(diverence, 0, mElridexDiverence, 0, mElridexDiverence.Length);
            }
        }

        /// <summary>
        /// A two-element buffer of divergence values. It is guarded by mLockObj, and it is only
        /// written by copying into it and only read by copying out of it.
        /// </summary>
        private double[] mElridexDiverence = new double[2];
        private object mLockObj = new object();

        /// <summary>
        /// Returns a new array that is filled under the lock, so the caller can read both values
        /// without holding the lock, and later updates do not change what the caller got.
        /// </summary>
        private double[] GetActualElridexDiverence()
        {
            double[] divergence = new double[2];
            lock (mLockObj)
            {
                Array.Copy(mElridexDiverence, 0, divergence, 0, divergence.Length);
            }
            return divergence;
        }

        /// <summary>
        /// The charts this control owns, in creation order. MakeSmall adds them back to ChartBox in
        /// this order, and lineChart_OnResizeFinish compares its count with mDrawedCharts.
        /// </summary>
        private List<LineChartControl> Charts { get; set; }

        /// <summary>
        /// DateTime.MinValue means that no shared time cursor has been set yet. While it has that
        /// value, MovePoint steps by index instead of by time.
        /// </summary>
        private System.DateTime startPosition = DateTime.MinValue;
        private System.DateTime endPosition = DateTime.MinValue;

        /// <summary>
        /// Charts is created before InitializeComponent runs, so handlers that fire during setup
        /// find a list. A Zoom of -1 means the overview with no enlarged chart. The wheel and pinch
        /// handlers act only in trigger mode.
        /// </summary>
        public LineChartMainControl()
        {
            Charts = new List<LineChartControl>();
            InitializeComponent();
            Zoom = -1;
            MouseWheel += OnMouseWheel;
            ManipulationDelta += OnManipulationDelta;
        }

        /// <summary>
        /// The cursor is restored and AllChartsResized is raised only when every chart in Charts
        /// has reported at least once. mDrawedCharts is only cleared by ReInit, so after that point
        /// each further report from an already counted chart raises the event again.
        /// </summary>
        private void lineChart_OnResizeFinish(object sender, EventArgs e)
        {
            LineChartControl chart = sender as LineChartControl;
            if (chart == null)
            {
                return;
            }

            mDrawedCharts.Add(chart);
            if (mDrawedCharts.Count != Charts.Count)
            {
                return;
            }

            Cursor = Cursors.Arrow;

            if (this.AllChartsResized == null)
            {
                return;
            }
            this.AllChartsResized(this, EventArgs.Empty);

            watch.Stop();
        }

        /// <summary>
        /// Builds a fresh output through a new RubyConfigStep with a one-second time axis that
        /// starts now, a Y range of -23 to 23 and no target. Every caller in this control then
        /// overrides the title, the axes and the format as it needs.
        /// </summary>
        private static RubyOutput CreateTimeChart(string title)
        {
            RubyConfigStep step = new RubyConfigStep();
            RubyOutput output = step.CreateOnlineChart();
            output.Title = title;
            output.XAxisCaption = "Time";
            output.YAxisCaption = "Elridex X and Y";
            output.DisableGrid = true;
            output.AxisVisibility = true;
            output.ChartXAxisTimeMin = DateTime.Now;
            output.ChartXAxisTimeMax = output.ChartXAxisTimeMin.AddSeconds(1.0);
            output.ChartXAxisTimeStep = DateTime.MinValue;
            output.ChartXAxisTimeStep = output.ChartXAxisTimeStep.AddSeconds(1.0);
            output.ChartYAxisMin = -23.0;
            output.ChartYAxisMax = 23.0;
            output.ChartYAxisStep = 1.0;
            output.UseTime = true;
            output.DrawTarget = false;
            output.ChartColor = Colors.Gray;
            output.AspectRatioEqual = false;
            return output;
        }

        /// <summary>
        /// Throws away all charts and rebuilds them from config. The online charts are counted over
        /// all steps first, and when there are none the wait panel is hidden and the method
        /// returns. Each step clears and re-adds the row and column definitions, but its charts are
        /// added to ChartBox without removing those of earlier steps. An exception is logged with
        /// its message and stack trace, and whatever had been built until then stays in place.
        /// </summary>
        public void ReInit(RubyConfig config)
        {
            try
            {
                mStopChartUpdate = false;
                Charts.Clear();
                mDrawedCharts.Clear();
                ChartBox.Children.Clear();
                int count = 0;
                foreach (RubyConfigStep step in config.Steps)
                {
                    count += step.OnlineCharts.Count;
                }

                if (count == 0)
                {
                    if (this.HideWaitPanelForScriptEvent != null)
                    {
                        this.HideWaitPanelForScriptEvent(this, null);
                    }
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                foreach (RubyConfigStep step in config.Steps)
                {
                    mActualStep = step;
                    ChartBox.RowDefinitions.Clear();
                    ChartBox.ColumnDefinitions.Clear();
                    // Star-sized rows and columns share the space equally. For example, 2 rows and
                    // 3 columns give six equal cells.
                    for (int i = 0; i < step.Rows; i++)
                    {
                        ChartBox.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    }

                    for (int i = 0; i < step.Columns; i++)
                    {
                        ChartBox.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    }

                    foreach (RubyOutput chartTiming in step.OnlineCharts)
                    {
                        // Create new Ruby chart object
                        LineChartControl newLineChart = new LineChartControl { Number = chartTiming.Number };
                        // Add Make big event to user control.
                        newLineChart.MakeBigEvent += lineChart_MakeBigEvent;
                        // Add Make small event to user control.
                        newLineChart.MakeSmallEvent += lineChart_MakeSmallEvent;
                        // Each chart reports its finished resize here so that AllChartsResized can
                        // be raised once every chart has reported.
                        newLineChart.OnResizeFinish += lineChart_OnResizeFinish;
                        // Set flag if this Ruby chart use a big view
                        newLineChart.IsBig = false;
                        // Set chart parameter
                        newLineChart.Tag = chartTiming.Number;
                        // Set Ruby chart
                        newLineChart.RubyOutput = chartTiming.Copy();
                        // Add new Ruby chart to chart box
                        ChartBox.Children.Add(newLineChart);
                        // The grid position comes from the output definition. A span of 0 or less
                        // is treated as 1.
                        Grid.SetRow(newLineChart, chartTiming.Row);
                        Grid.SetColumn(newLineChart, chartTiming.Column);
                        Grid.SetRowSpan(newLineChart, chartTiming.RowSpan > 0 ? chartTiming.RowSpan : 1);
                        Grid.SetColumnSpan(newLineChart, chartTiming.ColumnSpan > 0 ? chartTiming.ColumnSpan : 1);
                        newLineChart.InitControl(chartTiming, true, true, false);
                        Charts.Add(newLineChart);
                    }
                }

                // MakeOverview calls MakeSmall(-1), which places every chart again from
                // mActualStep, the last step that was processed.
                MakeOverview();
            }
            catch (Exception ex)
            {
                ProviderFactory.Instance.LoggerProvider.Log(ex.Message);
                ProviderFactory.Instance.LoggerProvider.Log(ex.StackTrace);
            }
        }

        /// <summary>
        /// Stops the sending timer first so that it fires only once, then runs AutoRun
        /// synchronously through this control's Dispatcher at Normal priority. A sender that is not
        /// a Timer is ignored.
        /// </summary>
        private void mAutoRun_Tick(object sender, EventArgs e)
        {
            Timer timer = sender as Timer;
            if (timer == null)
            {
                return;
            }
            timer.Stop();
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action) AutoRun);
        }

        /// <summary>
        /// Starts every animated chart that is currently in ChartBox. Unlike JustPlay, it does not
        /// touch IsPlay or IsBreaking.
        /// </summary>
        private void AutoRun()
        {
            foreach (object child in ChartBox.Children)
            {
                if (child is LineChartControl)
                {
                    LineChartControl lineChart = child as LineChartControl;
                    if (lineChart.UseAnimation)
                    {
                        lineChart.Play();
                    }
                }
            }
        }

        /// <summary>
        /// Walks ChartBox.Children rather than Charts, so only the charts that are in the grid at
        /// the moment are started. Charts without animation are skipped.
        /// </summary>
        public void JustPlay()
        {
            IsPlay = true;
            IsBreaking = false;
            foreach (object child in ChartBox.Children)
            {
                if (child is LineChartControl)
                {
                    LineChartControl lineChart = child as LineChartControl;
                    if (lineChart.UseAnimation)
                    {
                        lineChart.Play();
                    }
                }
            }
        }

        /// <summary>
        /// Pauses the animated charts in ChartBox and sets IsBreaking, leaving IsPlay as it was.
        /// </summary>
        public void JustBreak()
        {
            IsBreaking = true;
            foreach (object child in ChartBox.Children)
            {
                if (child is LineChartControl)
                {
                    LineChartControl lineChart = child as LineChartControl;
                    if (lineChart.UseAnimation)
                    {
                        lineChart.Break();
                    }
                }
            }
        }

        /// <summary>
        /// Stops the animated charts with Stop(false). It records the state with IsBreaking, the
        /// same flag that a pause sets.
        /// </summary>
        public void JustStop()
        {
            IsBreaking = true;
            foreach (object child in ChartBox.Children)
            {
                if (child is LineChartControl)
                {
                    LineChartControl lineChart = child as LineChartControl;
                    if (lineChart.UseAnimation)
                    {
                        lineChart.Stop(false);
                    }
                }
            }
        }

        /// <summary>
        /// A RubyChartScript tag gives its Number, and any other tag that is not null is unboxed as
        /// an int. ReInit stores chartTiming.Number in Tag, and a null tag does nothing.
        /// </summary>
        private void lineChart_MakeSmallEvent(object sender, EventArgs e)
        {
            if ((sender as LineChartControl).Tag is RubyChartScript)
            {
                MakeSmall(((sender as LineChartControl).Tag as RubyChartScript).Number);
            }
            else if ((sender as LineChartControl).Tag != null)
            {
                MakeSmall((int) (sender as LineChartControl).Tag);
            }
        }

        private void lineChart_MakeBigEvent(object sender, EventArgs e)
        {
            if ((sender as LineChartControl).Tag is RubyChartScript)
            {
                MakeBig(((sender as LineChartControl).Tag as RubyChartScript).Number);
            }
            else if ((sender as LineChartControl).Tag != null)
            {
                MakeBig((int) (sender as LineChartControl).Tag);
            }
        }

        /// <summary>
        /// Maps the digit keys 1 to 8, on either the main row or the numeric keypad, to chart
        /// numbers. Any other key, including 0 and 9, falls through to 1.
        /// </summary>
        private int GetNumber(Key key)
        {
            switch (key)
            {
                case Key.D1:
                case Key.NumPad1:
                    return 1;
                case Key.D2:
                case Key.NumPad2:
                    return 2;
                case Key.D3:
                case Key.NumPad3:
                    return 3;
                case Key.D4:
                case Key.NumPad4:
                    return 4;
                case Key.D5:
                case Key.NumPad5:
                    return 5;
                case Key.D6:
                case Key.NumPad6:
                    return 6;
                case Key.D7:
                case Key.NumPad7:
                    return 7;
                case Key.D8:
                case Key.NumPad8:
                    return 8;
            }
            return 1;
        }

        public void MakeBig(int number)
        {
            Cursor = Cursors.Wait;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Rebuilds the grid from mActualStep and adds every chart in Charts back to it, matching
        /// each chart by number to its definition in that step to set row, column and spans.
        /// Cursors.Wait is set only for the length of this synchronous rebuild.
        /// </summary>
        public void MakeSmall(int number)
        {
            Cursor = Cursors.Wait;
            ChartBox.Children.Clear();
            ChartBox.RowDefinitions.Clear();
            ChartBox.ColumnDefinitions.Clear();
            if (mActualStep != null)
            {
                for (int i = 0; i < mActualStep.Rows; i++)
                {
                    ChartBox.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                }

                for (int i = 0; i < mActualStep.Columns; i++)
                {
                    ChartBox.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                }
            }
            foreach (LineChartControl chart in Charts)
            {
                ChartBox.Children.Add(chart);
                if (chart.RubyOutput != null)
                {
                    // The chart number is read from Tag in the same way as in the make-big and
                    // make-small handlers. A tag of any other type leaves the number at 0.
                    int chartNumber = 0;
                    if (chart.Tag is RubyChartScript)
                    {
                        chartNumber = (chart.Tag as RubyChartScript).Number;
                    }
                    else if (chart.Tag is int)
                    {
                        chartNumber = (int)chart.Tag;
                    }
                    // mIsOnlineFeedback picks which list is searched: the step's OnlineCharts
                    // (RubyOutput) or its Charts (RubyChartScript). When no definition matches,
                    // continue skips this chart, so it keeps its earlier grid position and its
                    // Visibility and IsBig are not reset.
                    if (this.mIsOnlineFeedback)
                    {
                        RubyOutput timingChart = mActualStep.OnlineCharts.FirstOrDefault(n => n.Number == chartNumber);
                        if (timingChart == null)
                        {
                            continue;
                        }
                        Grid.SetRow(chart, timingChart.Row);
                        Grid.SetColumn(chart, timingChart.Column);
                        Grid.SetRowSpan(chart, timingChart.RowSpan > 0 ? timingChart.RowSpan : 1);
                        Grid.SetColumnSpan(chart, timingChart.ColumnSpan > 0 ? timingChart.ColumnSpan : 1);
                    }
                    else
                    {
                        RubyChartScript timingChart = mActualStep.Charts.FirstOrDefault(n => n.Number == chartNumber);
                        if (timingChart == null)
                        {
                            continue;
                        }
                        Grid.SetRow(chart, timingChart.Row);
                        Grid.SetColumn(chart, timingChart.Column);
                        Grid.SetRowSpan(chart, timingChart.RowSpan > 0 ? timingChart.RowSpan : 1);
                        Grid.SetColumnSpan(chart, timingChart.ColumnSpan > 0 ? timingChart.ColumnSpan : 1);
                    }
                }
                // Every matched chart, and every chart without output, ends up visible and marked
                // as not enlarged.
                chart.Visibility = Visibility.Visible;
                chart.IsBig = false;
            }
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Stores the chosen number in Zoom so that LineChartMainControl_OnSizeChanged applies it
        /// again after each resize.
        /// </summary>
        public void MakeBig(Key key)
        {
            Cursor = Cursors.Wait;
            int number = GetNumber(key);
            Zoom = number;
            MakeBig(number);
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Sets Zoom back to -1 so that later resizes show the overview only. The key is still
        /// mapped, but MakeSmall places all charts either way.
        /// </summary>
        public void MakeSmall(Key key)
        {
            Cursor = Cursors.Wait;
            Zoom = -1;
            int number = GetNumber(key);
            MakeSmall(number);
            Cursor = Cursors.Arrow;
        }

        public void MakeOverview()
        {
            MakeSmall(-1);
        }

        /// <summary>
        /// In trigger mode the single sensor chart is left as it is. Otherwise the overview is
        /// rebuilt first and then, if a chart was chosen with a key, MakeBig is applied on top of
        /// it.
        /// </summary>
        private void LineChartMainControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mIsMTrigger)
            {
                return;
            }
            this.MakeOverview();
            if (Zoom != -1)
            {
                this.MakeBig(Zoom);
            }
        }

        /// <summary>
        /// Replaces every chart with one trigger chart numbered 1, with a transparent background, a
        /// Y axis from 0 to 1 with a step of 0.2, and animation turned on. The grid definitions are
        /// not cleared here, so the chart sits in row 0, column 0 of whatever grid is present.
        /// </summary>
        public void InitTriggerSensorChart()
        {
            Charts.Clear();
            ChartBox.Children.Clear();
            mTriggerChart = new LineChartControl() { Number = 1 };
            RubyOutput chartOutPut = LineChartMainControl.CreateTimeChart("Trigger sensor");
            chartOutPut.YAxisCaption = "Sensor values";
            chartOutPut.Number = 1;
            chartOutPut.ChartBackgroundColor = Colors.Transparent;
            chartOutPut.ChartYAxisMin = 0;
            chartOutPut.ChartYAxisMax = 1.0;
            chartOutPut.ChartYAxisStep = 0.2;
            chartOutPut.ChartYFormat = "{0:0.0}";
            chartOutPut.UseAnimation = true;
            mTriggerChart.RubyOutput = chartOutPut;
            ChartBox.Children.Add(mTriggerChart);
            mTriggerChart.InitControl(chartOutPut, true, false, false);
            Charts.Add(mTriggerChart);
        }

        /// <summary>
        /// Chooses which definitions MakeSmall matches charts against: OnlineCharts when it is
        /// true, and the step's Charts when it is false.
        /// </summary>
        private bool mIsOnlineFeedback = false;
        private bool mIsAnalyse = false;
        private bool mIsAnalyseGroup = false;

        /// <summary>
        /// Clears mStopChartUpdate before the timer starts, so the first tick schedules the next
        /// one. The chart must exist before the first tick, because UpdateSensorCharts draws into
        /// mTriggerChart.
        /// </summary>
        public void RunTriggerSensor()
        {
            mIsMTrigger = true;
            mStopChartUpdate = false;
            InitTriggerSensorChart();
            mTriggerChartUpdateTimer = new DispatcherTimer();
            mTriggerChartUpdateTimer.Tick += mTriggerChartUpdateTimer_Tick;
            // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, which
            // gives 10 ms.
            mTriggerChartUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            mTriggerChartUpdateTimer.Start();
        }

        private void mTriggerChartUpdateTimer_Tick(object sender, EventArgs e)
        {
            mTriggerChartUpdateTimer.Stop();
            // MTriggerChartRange is passed to the sensor provider. The same value sets the width
            // of the X axis in UpdateSensorCharts, so zoom changes take effect on the next tick.
            List<SerialSensorData> sensorDatas = ProviderFactory.Instance.SensorProvider.GetCurrentSensorDatas(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange);
            if (sensorDatas != null)
            {
                // When the provider returns null, the redraw is skipped but polling still
                // continues.
                this.UpdateSensorCharts(sensorDatas);
            }
            if (!mStopChartUpdate)
            {
                mTriggerChartUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Hands the redraw to the UI thread asynchronously at Send priority, the highest
        /// dispatcher priority, so that callers on other threads can feed data without touching the
        /// chart directly.
        /// </summary>
        public void UpdateTriggerSensorChartsDispatch(List<SerialSensorData> sensorDatas)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<List<SerialSensorData>>(this.UpdateSensorCharts), sensorDatas);
        }

        /// <summary>
        /// Builds a new output from channel 1 samples on every call and re-initializes the trigger
        /// chart with it. X positions count backwards from the newest sample, and the Y axis is
        /// rescaled from the largest reading. The title shows the average over the last 500 ms. Any
        /// exception is logged and leaves the previous drawing in place.
        /// </summary>
        private void UpdateSensorCharts(List<SerialSensorData> sensorDatas)
        {
            try
            {
                MTriggerLiveModus = true;
                List<double> maxValues = new List<double>();
                List<double> minValues = new List<double>();
                RubyOutput chartOutPut = LineChartMainControl.CreateTimeChart("MTrigger sensor");
                chartOutPut.YAxisCaption = "Sensor values";
                chartOutPut.Number = 1;
                chartOutPut.ChartBackgroundColor = Colors.Transparent;
                chartOutPut.ChartYAxisMin = 0;
                chartOutPut.ChartYAxisMax = 1.0;
                chartOutPut.ChartYAxisStep = 0.2;
                chartOutPut.Lines.Clear();
                chartOutPut.ChartYFormat = "{0:0}";
                // Channel 1
                RubyLine triggerLine1 = new RubyLine() { ZIndex = 2000, Color = Colors.Blue };
                // zeroTime is today's midnight plus the range in seconds. With a range of 10 it is
                // 00:00:10, and the X axis runs from midnight up to that value.
                DateTime zeroTime = DateTime.Now.Date.AddSeconds(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange);
                // Without channel 1 data the method returns before the chart is touched, so the
                // last drawing stays. It still sets MTriggerLiveModus first.
                if (sensorDatas.FirstOrDefault(n => n.Channel == 1) == null)
                {
                    return;
                }
                // The last channel 1 entry in list order is taken as the reference, and each
                // sample's X is measured from it.
                SerialSensorData firstSensor = sensorDatas.LastOrDefault(n => n.Channel == 1);
                if (firstSensor == null)
                {
                    return;
                }
                foreach (SerialSensorData sensorData in sensorDatas.Where(n => n.Channel == 1))
                {
                    // X is midnight plus the age of the sample relative to the reference. A sample
                    // 2.5 s older than the reference lands at 00:00:02.5, and the reference itself
                    // lands at midnight. Samples older than the range fall beyond the axis
                    // maximum.
                    RubyPoint newPoint = new RubyPoint() { XTime = zeroTime.Date.AddTicks(firstSensor.Time.Subtract(sensorData.Time).Ticks), Y = sensorData.Trigger };
                    triggerLine1.Points.Add(newPoint);
                }
                if (triggerLine1.Points.Count > 0)
                {
                    chartOutPut.Lines.Add(triggerLine1);
                    minValues.Add(0);
                    maxValues.Add(triggerLine1.Points.Max(n => n.Y));
                }
                //Setup the new over all chart structure
                TriggerMinY = 0;
                // Y scaling, worked through: a largest reading of 1234 gives a max of 1244. The
                // step is 124.4, which is not a multiple of 50, so it rounds up to 150. Then 1244
                // % 150 = 44, so the max rises to 1350. This gives an axis of 0 to 1350 in steps
                // of 150. A largest reading of 300 gives 310, which is raised to 1000 with a step
                // of 100.
                if (maxValues.Count > 0 && minValues.Count > 0)
                {
                    TriggerMinY = 0.0;
                    TriggerMaxY = maxValues.Max() + 10.0;
                    if (TriggerMaxY < 1000)
                    {
                        TriggerMaxY = 1000;
                    }
                    TriggerStep = Math.Round((TriggerMaxY - TriggerMinY) / 10.0, 6);
                    if (TriggerStep % 50.0 != 0.0)
                    {
                        TriggerStep = TriggerStep - TriggerStep % 50.0 + 50.0;
                    }
                    if (TriggerMaxY % TriggerStep != 0.0)
                    {
                        TriggerMaxY = TriggerMaxY - TriggerMaxY % TriggerStep + TriggerStep;
                    }
                }
                chartOutPut.ChartYAxisStep = TriggerStep;
                chartOutPut.ChartYAxisMax = TriggerMaxY;
                chartOutPut.ChartYAxisMin = TriggerMinY;
                chartOutPut.InvertXAxisLabels = true;
                chartOutPut.ZeroTime = zeroTime;
                chartOutPut.DisableGrid = false;
                // The X axis starts at today's midnight whenever the list has at least one entry.
                if (sensorDatas.FirstOrDefault() != null)
                {
                    chartOutPut.ChartXAxisTimeMin = DateTime.Now.Date;
                }
                SerialSensorData actSensor = sensorDatas.LastOrDefault();
                if (actSensor != null)
                {
                    // The average is taken over every entry in the last 500 ms before the final
                    // entry, across all channels, not only channel 1. The final entry is inside
                    // that window, so the count is at least 1. The channel in the title is the
                    // channel of that final entry.
                    DateTime minDate = actSensor.Time.AddMilliseconds(-500);
                    var actList = sensorDatas.Where(n => n.Time >= minDate).ToList();
                    double average = actList.Sum(n => n.Trigger) / actList.Count();
                    chartOutPut.Title = "MTrigger sensor (Channel " + actSensor.Channel + ") - average from last 500ms = " + average;
                    chartOutPut.ChartXAxisTimeMax = zeroTime;
                }
                // mTriggerChart must already exist, which means RunTriggerSensor or
                // InitTriggerSensorChart has run. Otherwise the call throws and the exception is
                // logged.
                mTriggerChart.InitControl(chartOutPut, true, false, false);
            }
            catch (Exception e)
            {
                ProviderFactory.Instance.LoggerProvider.Log(e);
            }
        }

        /// <summary>
        /// Overlays one line per shot, each shifted so that every shot time falls on the same X,
        /// plus a vertical marker at that X. The arguments are stored for zoom. Live polling and
        /// any pending reactivation are stopped and their handlers detached, so an old timer cannot
        /// redraw over this view. Animation is turned off for this chart.
        /// </summary>
        public void UpdateSensorChartAfterSelectASumRow(List<ElementTrace> shots, DateTime shotTime, bool isSingleShot)
        {
            try
            {
                _MTriggerIsSingleShot = isSingleShot;
                _MTriggerShotTime = shotTime;
                _MTriggerShots = shots;
                _MTriggerIsSingleRow = false;
                MTriggerLiveModus = false;
                this.Cursor = Cursors.Wait;
                if (mTriggerChartUpdateTimer != null)
                {
                    mTriggerChartUpdateTimer.Stop();
                    mTriggerChartUpdateTimer.Tick -= mTriggerChartUpdateTimer_Tick;
                }
                if (mTriggerActivateChartUpdate != null)
                {
                    mTriggerActivateChartUpdate.Stop();
                    mTriggerActivateChartUpdate.Tick -= this.TriggerActivateChartUpdate_Tick;
                }
                mIsMTrigger = true;
                List<double> maxValues = new List<double>();
                List<double> minValues = new List<double>();
                RubyOutput chartOutPut = LineChartMainControl.CreateTimeChart("MTrigger sensor");
                chartOutPut.YAxisCaption = "Sensor values";
                chartOutPut.Number = 1;
                chartOutPut.ChartBackgroundColor = Colors.Transparent;
                chartOutPut.ChartYAxisMin = 0;
                chartOutPut.ChartYAxisMax = 1.0;
                chartOutPut.ChartYAxisStep = 0.2;
                chartOutPut.Lines.Clear();
                chartOutPut.ChartYFormat = "{0:0}";
                chartOutPut.UseAnimation = false;
                chartOutPut.ChartXAxisTimeStep = DateTime.MinValue.AddMilliseconds(200);
                chartOutPut.InvertXAxisLabels = true;
                chartOutPut.ZeroTime = shotTime.Date.AddSeconds(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange);
                chartOutPut.DisableGrid = false;
                // The window is MTriggerChartRange seconds before the shot and
                // MTriggerSecAfterShot seconds after it, both converted to milliseconds.
                int beforeTime = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange * 1000;
                int afterTime = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerSecAfterShot * 1000;
                foreach (ElementTrace shot in shots)
                {
                    DateTime firstDate = shot.Time.AddMilliseconds(-beforeTime);
                    DateTime endDate = shot.Time.AddMilliseconds(afterTime);
                    // Channel 1
                    RubyLine triggerLine1 = new RubyLine() { ZIndex = 100, Color = Colors.Blue };
                    foreach (SerialSensorData sensorData in shot.SerialSensorDatas.Where(n => n.Time >= firstDate && n.Time <= endDate))
                    {
                        DateTime timeStamp;
                        // Both branches give midnight plus beforeTime plus the signed offset of
                        // the sample from the shot. With a range of 5 s, a sample 1.5 s before a
                        // shot lands at 00:00:03.5, and a sample 1 s after it lands at 00:00:06.
                        if (sensorData.Time <= shot.Time)
                        {
                            timeStamp = shot.Time.Date.AddMilliseconds(beforeTime).AddMilliseconds(-shot.Time.Subtract(sensorData.Time).TotalMilliseconds);
                        }
                        else 
                        {
                            timeStamp = shot.Time.Date.AddMilliseconds(beforeTime).AddMilliseconds(sensorData.Time.Subtract(shot.Time).TotalMilliseconds);
                        }
                        RubyPoint newPoint = new RubyPoint() { XTime = timeStamp, Y = sensorData.Trigger, AnimationTime = timeStamp };
                        triggerLine1.Points.Add(newPoint);
                    }
                    // A shot with no samples in its window adds no line and does not count toward
                    // the Y scale.
                    if (triggerLine1.Points.Count > 0)
                    {
                        chartOutPut.Lines.Add(triggerLine1);
                        minValues.Add(0);
                        maxValues.Add(triggerLine1.Points.Max(n => n.Y));
                    }

                }
                //Setup the new over all chart structure
                if (maxValues.Count > 0 && minValues.Count > 0)
                {
                    TriggerMinY = 0;
                    TriggerMaxY = maxValues.Max() + 10.0;
                    if (TriggerMaxY < 1000)
                    {
                        TriggerMaxY = 1000;
                    }
                    TriggerStep = Math.Round((TriggerMaxY - TriggerMinY) / 10.0, 6);
                    if (TriggerStep % 50.0 != 0.0)
                    {
                        TriggerStep = TriggerStep - TriggerStep % 50.0 + 50.0;
                    }
                    if (TriggerMaxY % TriggerStep != 0.0)
                    {
                        TriggerMaxY = TriggerMaxY - TriggerMaxY % TriggerStep + TriggerStep;
                    }
                }
                chartOutPut.ChartYAxisStep = TriggerStep;
                chartOutPut.ChartYAxisMax = TriggerMaxY;
                chartOutPut.ChartYAxisMin = TriggerMinY;
                RubyLine shotLine = new RubyLine() { ZIndex = 90, Color = Colors.BurlyWood };
                // The shot marker is drawn at midnight plus beforeTime, the X where every aligned
                // shot time falls. Its two points span the full Y axis.
                shotTime = shotTime.Date.AddMilliseconds(beforeTime);
                RubyPoint point = new RubyPoint() { XTime = shotTime, Y = TriggerMinY, AnimationTime = shotTime };
                shotLine.Points.Add(point);
                point = new RubyPoint() { XTime = shotTime, Y = TriggerMaxY, AnimationTime = shotTime };
                shotLine.Points.Add(point);
                chartOutPut.Lines.Add(shotLine);
                chartOutPut.ChartXAxisTimeMin = shotTime.Date;
                chartOutPut.AnimationTime = shotTime.Date;
                // Recomputing from Date gives the shot position again, and adding afterTime makes
                // it the axis end. With a range of 5 and 2 seconds after the shot, the axis runs
                // from 00:00:00 to 00:00:07 with the marker at 00:00:05.
                shotTime = shotTime.Date.AddMilliseconds(beforeTime);
                shotTime = shotTime.AddMilliseconds(afterTime);
                chartOutPut.ChartXAxisTimeMax = shotTime;
                chartOutPut.Title = "MTrigger sensor";
                mTriggerChart.InitControl(chartOutPut, true, false, false);
                mTriggerChart.Update();
            }
            catch (Exception e)
            {
                ProviderFactory.Instance.LoggerProvider.Log(e);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
                // This runs even after an exception. While the sensor is connected, live polling
                // comes back after MTriggerDisplayGraphAfterAddShot seconds.
                if (ProviderFactory.Instance.SensorProvider.IsConnected)
                {
                    mTriggerActivateChartUpdate = new DispatcherTimer();
                    mTriggerActivateChartUpdate.Tick += this.TriggerActivateChartUpdate_Tick;
                    mTriggerActivateChartUpdate.Interval = TimeSpan.FromSeconds(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerDisplayGraphAfterAddShot);
                    mTriggerActivateChartUpdate.Start();
                }
            }
        }

        /// <summary>
        /// Draws one shot on its real timestamps, with no shifting: the samples from
        /// MTriggerChartRange seconds before shot.Time to MTriggerSecAfterShot seconds after it, a
        /// marker at the given shotTime, and a title giving the relative change in the 200 ms
        /// before the shot. Arguments are stored and timers are stopped as in the sum-row case, and
        /// animation is turned on.
        /// </summary>
        public void UpdateSensorChartAfterSelectASingleRow(ElementTrace shot, DateTime shotTime, bool isSingleShot, List<ElementTrace> elridexDatas)
        {
            try
            {
                _MTriggerIsSingleShot = isSingleShot;
                _MTriggerElridexDatas = elridexDatas;
                _MTriggerShot = shot;
                _MTriggerShotTime = shotTime;
                _MTriggerIsSingleRow = true;

                MTriggerLiveModus = false;
                this.Cursor = Cursors.Wait;
                if (mTriggerChartUpdateTimer != null)
                {
                    mTriggerChartUpdateTimer.Stop();
                    mTriggerChartUpdateTimer.Tick -= mTriggerChartUpdateTimer_Tick;
                }
                if (mTriggerActivateChartUpdate != null)
                {
                    mTriggerActivateChartUpdate.Stop();
                    mTriggerActivateChartUpdate.Tick -= this.TriggerActivateChartUpdate_Tick;
                }
                mIsMTrigger = true;
                List<double> maxValues = new List<double>();
                List<double> minValues = new List<double>();
                RubyOutput chartOutPut = LineChartMainControl.CreateTimeChart("MTrigger sensor");
                chartOutPut.YAxisCaption = "Sensor values";
                chartOutPut.Number = 1;
                chartOutPut.ChartBackgroundColor = Colors.Transparent;
                chartOutPut.ChartYAxisMin = 0;
                chartOutPut.ChartYAxisMax = 1.0;
                chartOutPut.ChartYAxisStep = 0.2;
                chartOutPut.Lines.Clear();
                chartOutPut.ChartYFormat = "{0:0}";
                chartOutPut.UseAnimation = true;

                chartOutPut.ChartXAxisTimeStep = DateTime.MinValue.AddMilliseconds(200);
                chartOutPut.InvertXAxisLabels = true;
                chartOutPut.ZeroTime = shotTime;
                chartOutPut.DisableGrid = false;

                DateTime firstTime = DateTime.MaxValue;
                DateTime endTime = DateTime.MinValue;
                // Channel 1
                RubyLine triggerLine1 = new RubyLine() { ZIndex = 100, Color = Colors.Blue };
                DateTime startDate = shot.Time.AddSeconds(-ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange);
                DateTime endDate = shot.Time.AddSeconds(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerSecAfterShot);
                foreach (SerialSensorData sensorData in shot.SerialSensorDatas.Where(n => n.Time.Ticks >= startDate.Ticks && n.Time.Ticks <= endDate.Ticks))
                {
                    if (firstTime > sensorData.Time)
                    {
                        firstTime = sensorData.Time;
                    }
                    if (endTime < sensorData.Time)
                    {
                        endTime = sensorData.Time;
                    }
                    RubyPoint newPoint = new RubyPoint() { XTime = sensorData.Time, Y = sensorData.Trigger, AnimationTime = sensorData.Time };
                    triggerLine1.Points.Add(newPoint);
                }
                // When no samples fall in the window, the method returns and the previous drawing
                // stays. The finally block still runs, so reactivation is still scheduled.
                if (triggerLine1.Points.Count <= 0)
                {
                    return;
                }
                chartOutPut.Lines.Add(triggerLine1);
                minValues.Add(0);
                maxValues.Add(triggerLine1.Points.Max(n => n.Y));

                //Setup the new over all chart structure
                if (maxValues.Count > 0 && minValues.Count > 0)
                {
                    TriggerMinY = 0;
                    TriggerMaxY = maxValues.Max() + 10.0;
                    if (TriggerMaxY < 1000)
                    {
                        TriggerMaxY = 1000;
                    }
                    TriggerStep = Math.Round((TriggerMaxY - TriggerMinY) / 10.0, 6);
                    if (TriggerStep % 50.0 != 0.0)
                    {
                        TriggerStep = TriggerStep - TriggerStep % 50.0 + 50.0;
                    }
                    if (TriggerMaxY % TriggerStep != 0.0)
                    {
                        TriggerMaxY = TriggerMaxY - TriggerMaxY % TriggerStep + TriggerStep;
                    }
                }
                chartOutPut.ChartYAxisStep = TriggerStep;
                chartOutPut.ChartYAxisMax = TriggerMaxY;
                chartOutPut.ChartYAxisMin = TriggerMinY;
                RubyLine shotLine = new RubyLine() { ZIndex = 90, Color = Colors.BurlyWood };

                RubyPoint point = new RubyPoint() { XTime = shotTime, Y = TriggerMinY, AnimationTime = shot.Time };
                shotLine.Points.Add(point);
                point = new RubyPoint() { XTime = shotTime, Y = TriggerMaxY, AnimationTime = shot.Time };
                shotLine.Points.Add(point);
                chartOutPut.Lines.Add(shotLine);
                DateTime minDate = shotTime.AddSeconds(-ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange);
                TimeSpan totalTimeSpan = shotTime.Subtract(minDate);
                // Pads the span to the next whole 100 ms. A range of 5 s gives 5000 / 100 = 50,
                // then 5000 + 100 = 5100, so the axis starts 5.1 s before shotTime. Whole-second
                // ranges always gain exactly 100 ms.
                int milliSeconds = (int)(totalTimeSpan.TotalMilliseconds / 100.0) * 100 + 100;;
                chartOutPut.ChartXAxisTimeMin = shotTime.AddMilliseconds(-milliSeconds);
                // For a single shot, animation starts at the axis start; otherwise it starts at
                // the first elridex entry. elridexDatas must then hold an element, or First throws and
                // the exception is logged.
                chartOutPut.AnimationTime = isSingleShot ? shotTime.AddMilliseconds(-milliSeconds) : elridexDatas.First().Time;

                DateTime maxDate = shotTime.AddSeconds(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerSecAfterShot);
                var totalTimeSpan2 = maxDate.Subtract(shotTime);
                milliSeconds = (int)(totalTimeSpan2.TotalMilliseconds / 100.0) * 100 + 100;;
                // The axis end uses the same padding after the shot. For 2 seconds after the shot,
                // it ends 2.1 s after shotTime.
                chartOutPut.ChartXAxisTimeMax = shotTime.AddMilliseconds(milliSeconds);
                DateTime start = shotTime.AddMilliseconds(-200);
                DateTime end = shotTime;
                // Both values come from the samples in the 200 ms up to shotTime, ordered newest
                // first. maxValue is the newest sample's reading and minValue is the oldest's, by
                // position and not by size. When that window is empty, First throws and the
                // exception is logged, so the chart keeps its previous drawing.
                double maxValue = (double)shot.SerialSensorDatas.Where(n => n.Time >= start && n.Time <= end).OrderByDescending(n => n.Time).First().Trigger;
                double minValue = (double)shot.SerialSensorDatas.Where(n => n.Time >= start && n.Time <= end).OrderByDescending(n => n.Time).Last().Trigger;
                // The change is measured against the larger of the two readings. Newest 800 and
                // oldest 1000 give (1 - 800/1000) * 100 = 20.0, and newest 1000 and oldest 800
                // also give 20.0, so the sign of the change is lost.
                double val = maxValue >= minValue ? Math.Round((1 - minValue / maxValue) * 100, 1) : Math.Round((1 - maxValue / minValue) * 100, 1);
                chartOutPut.Title = "MTrigger sensor - percentage (200ms -> shot time): " + val + "%";
                mTriggerChart.InitControl(chartOutPut, true, false, false);
                mTriggerChart.Update();
            }
            catch (Exception e)
            {
                ProviderFactory.Instance.LoggerProvider.Log(e);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
                if (ProviderFactory.Instance.SensorProvider.IsConnected)
                {
                    mTriggerActivateChartUpdate = new DispatcherTimer();
                    mTriggerActivateChartUpdate.Tick += this.TriggerActivateChartUpdate_Tick;
                    mTriggerActivateChartUpdate.Interval = TimeSpan.FromSeconds(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerDisplayGraphAfterAddShot);
                    mTriggerActivateChartUpdate.Start();
                }
            }
        }

        /// <summary>
        /// Fires once, because it stops itself, and then starts a new 10 ms polling timer. It does
        /// not clear mStopChartUpdate, so after a Stop the new timer redraws once and then stops.
        /// MTriggerLiveModus turns true again on the first redraw.
        /// </summary>
        private void TriggerActivateChartUpdate_Tick(object sender, EventArgs e)
        {
            this.mTriggerActivateChartUpdate.Stop();
            this.mTriggerChartUpdateTimer = new DispatcherTimer();
            this.mTriggerChartUpdateTimer.Tick += this.mTriggerChartUpdateTimer_Tick;
            this.mTriggerChartUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            this.mTriggerChartUpdateTimer.Start();
        }

        #region Zoom

        /// <summary>
        /// Acts only in trigger mode. A positive wheel delta narrows the range and any other delta
        /// widens it.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (mIsMTrigger)
            {
                if (e.Delta > 0)
                {
                    this.ZoomIn();
                }
                else
                {
                    this.ZoomOut();
                }
            }
        }

        /// <summary>
        /// A pinch counts only when both expansion components share a sign and the vector length is
        /// over 2. Spreading zooms in and pinching zooms out, and mixed signs are ignored. Each
        /// delta event changes the range by at most one step.
        /// </summary>
        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (mIsMTrigger)
            {
                ManipulationDelta delta = e.DeltaManipulation;
                if (delta.Expansion.X > 0)
                {
                    if (delta.Expansion.Y > 0)
                    {
                            if (delta.Expansion.Length > 2)
                            {
                                this.ZoomIn();
                            }
                    }
                }
                else if (delta.Expansion.X < 0)
                {
                    if (delta.Expansion.Y < 0)
                    {
                        if (delta.Expansion.Length > 2)
                        {
                            this.ZoomOut();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Narrows the shared configuration range by one second, down to 1. In live mode the next
        /// polling tick uses the new range. Otherwise the stored selection is redrawn at once, even
        /// when the range was already at its lower limit.
        /// </summary>
        private void ZoomIn()
        {
            if (MTriggerLiveModus)
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange > 1)
                {
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange--;
                }
            }
            else
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange > 1)
                {
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange--;
                }
                if (_MTriggerIsSingleRow)
                {
                    this.UpdateSensorChartAfterSelectASingleRow(_MTriggerShot, _MTriggerShotTime, _MTriggerIsSingleShot,
                        _MTriggerElridexDatas);
                }
                else
                {
                    this.UpdateSensorChartAfterSelectASumRow(_MTriggerShots, _MTriggerShotTime, _MTriggerIsSingleShot);
                }
            }
        }

        /// <summary>
        /// Widens the range by one second, up to 120, and handles live mode and stored selections
        /// the same way as ZoomIn.
        /// </summary>
        private void ZoomOut()
        {
            if (MTriggerLiveModus)
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange < 120)
                {
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange++;
                }
            }
            else
            {
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange < 120)
                {
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MTriggerChartRange++;
                }
                if (_MTriggerIsSingleRow)
                {
                    this.UpdateSensorChartAfterSelectASingleRow(_MTriggerShot, _MTriggerShotTime, _MTriggerIsSingleShot,
                        _MTriggerElridexDatas);
                }
                else
                {
                    this.UpdateSensorChartAfterSelectASumRow(_MTriggerShots, _MTriggerShotTime, _MTriggerIsSingleShot);
                }
            }
        }

        #endregion

        #region Actual settings

        private System.Diagnostics.Stopwatch watch {get; set;}

        /// <summary>
        /// -1 means the overview. Any other value is a chart number from 1 to 8 from GetNumber,
        /// which is applied again after each resize.
        /// </summary>
        public int Zoom { get; set; }

        #endregion
    }
}
