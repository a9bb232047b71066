/*
 * Draws a chart onto BackgroundCanvas from a RubyOutput. It contains a title, axes with ticks,
 * labels and dashed grid lines, polylines with filled deviation bands, rectangles, ellipses and
 * images with fitted text, and optional concentric target rings. InitControl clears the canvas,
 * sizes the drawing, makes a fresh Storyboard and calls DrawChart. DrawChart computes margins and
 * pixel scales, stores them in the L-prefixed properties and passes them to the axis, line, image,
 * shape and target drawing. UpdateLines removes line polylines and X-axis items by name and
 * redraws them from a newly computed layout. Play redraws the data hidden and runs opacity steps;
 * when the storyboard completes, Stop redraws everything visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Utilities;
using Point=System.Windows.Point;

namespace ShotAnalyzer.Controls.Charts
{
    /// <summary>
    /// Interaction logic for LineChartControl.xaml
    /// </summary>
    public partial class LineChartControl
    {
        /// <summary>
        /// Taken from the output's Number each time InitControl gets past its size and null checks.
        /// While the control has no size or no output, it keeps its previous value.
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// Flipped on every left mouse button release over the control. It records which of
        /// MakeBigEvent and MakeSmallEvent was raised last, and so decides which one the next
        /// release raises.
        /// </summary>
        public bool IsBig { get; set; }
        /// <summary>
        /// Set by Play before the storyboard starts and cleared by Stop. animationBtn_Click and
        /// Play use it to choose between starting and stopping playback.
        /// </summary>
        public bool IsPlaying { get; set; }
        /// <summary>
        /// Copied from the output in InitControl. The drawing methods read output.UseAnimation
        /// directly rather than this property.
        /// </summary>
        public bool UseAnimation { get; set; }
        /// <summary>
        /// Raised with a null argument when a release turns IsBig on; subscribers receive this
        /// control as the sender.
        /// </summary>
        public event MakeBig MakeBigEvent;
        /// <summary>
        /// Raised with a null argument when a release turns IsBig off.
        /// </summary>
        public event MakeSmall MakeSmallEvent;

        /// <summary>
        /// The L-prefixed properties hold the layout of the most recent pass. DrawChart and
        /// UpdateLines each write all fourteen right after computing them, and UpdateLines hands
        /// them straight to LDrawAxis and LDrawLines.
        /// </summary>
        private double LMargin { get; set; }
        private double LLeftMargin { get; set; }
        private double LTopMargin { get; set; }
        private double LLineHeight { get; set; }
        /// <summary>
        /// LXMax and LYMax are the plot width and height in pixels: the axis span from minimum to
        /// maximum multiplied by the pixel scale.
        /// </summary>
        private double LXMax { get; set; }
        private double LYMax { get; set; }
        /// <summary>
        /// Pixels per data unit. In time mode LXPixelPerValue is pixels per DateTime tick, so it is
        /// a very small number.
        /// </summary>
        private double LXPixelPerValue { get; set; }
        private double LYPixelPerValue { get; set; }
        /// <summary>
        /// The measurement of the widest X tick label, which decides how much space is reserved
        /// below the axis.
        /// </summary>
        private FormattedText LXMaxValueSize { get; set; }
        private FormattedText LSizeYAxis { get; set; }
        private FormattedText LSizeXAxis { get; set; }
        private double LXSteps { get; set; }
        private double LYSteps { get; set; }
        /// <summary>
        /// The DateTime format for time-mode X labels; in numeric mode it stays empty.
        /// </summary>
        private string LTimeFormat { get; set; }


        public LineChartControl()
        {
            InitializeComponent();

            // With a null output, InitControl here only sets the bitmap cache and clears the
            // canvas, because it returns before anything is drawn. Real content comes from a later
            // InitControl call that passes an output.
            InitControl(null);
        }

        /// <summary>
        /// Full rebuild entry point, used on load, on resize, by Play and by Stop. visibility
        /// becomes the starting opacity (1 or 0) of lines, shapes and images; the title, axes and
        /// target are drawn visible regardless. The output is kept in mOutput before any early
        /// return, so a later resize or Stop redraws the same data.
        /// </summary>
        public void InitControl(RubyOutput output, bool visibility = true)
        {
            // Caching the canvas as a bitmap lets WPF reuse its rendered image instead of
            // re-rendering every child each frame.
            BackgroundCanvas.CacheMode = new BitmapCache();
            BackgroundCanvas.Children.Clear();
            mOutput = output;

            // Before the first layout pass ActualWidth and ActualHeight are 0, so the explicitly
            // set Width and Height are used instead. The result is truncated to whole pixels.
            mWidth = (int) ((ActualWidth == 0) ? Width : ActualWidth);
            mHeight = (int) ((ActualHeight == 0) ? Height : ActualHeight);

            // A control without a positive size or without an output keeps an empty canvas,
            // because the clear above has already removed the previous drawing.
            if (mWidth <= 0 || mHeight <= 0 ) return;
            if (output == null) return;

            // Any exception thrown while drawing is caught below and dropped, so a failure leaves
            // whatever children were already added to the canvas.
            try
            {
                Number = output.Number;

                BackgroundCanvas.Background = new SolidColorBrush(output.ChartBackgroundColor);
                UseAnimation = output.UseAnimation;

                if (mAnimateControls != null)
                {
                    mAnimateControls.Clear();
                    mAnimateControls = null;
                }
                mAnimateControls = new Dictionary<double, List<Shape>>();

                // A new storyboard per rebuild drops the animations that targeted the children
                // just cleared. It must exist before DrawChart, because the Create*Animation
                // helpers add nothing while mStoryboard is null.
                CreateStoryboard();

                // The plot is made square by cutting the larger dimension to the smaller one; for
                // example, 400 by 300 becomes 300 by 300 before any margins are taken off.
                if (output.AspectRatioEqual)
                {
                    if (mHeight < mWidth)
                    {
                        mWidth = mHeight;
                    }
                    else
                    {
                        mHeight = mWidth;
                    }
                }
                // DrawChart subtracts its margins from mWidth and mHeight, so afterwards they hold
                // the plot size rather than the control size. DrawAxis relies on that reduced
                // mHeight when it places the X caption.
                DrawChart(output, visibility);
                // The play button is added after all chart elements, so at equal ZIndex it draws
                // on top of them.
                AddAnimationButton(output);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Partial redraw for new line data, without rebuilding the title, Y axis, shapes, images
        /// or target. Old data polylines and X-axis items are removed by name. The layout is
        /// recomputed the same way DrawChart does it, and the X axis and the lines are drawn again
        /// fully visible. Y labels and Y grid lines stay as the last full draw left them, so a
        /// changed Y range is not reflected in them.
        /// </summary>
        public void UpdateLines(RubyOutput output)
        {
            // Replacing mOutput means that a later resize, Play or Stop rebuilds from this output.
            mOutput = output;

            // Walking the children backwards keeps the remaining indices valid while RemoveAt
            // shifts later elements down.
            for (int n = BackgroundCanvas.Children.Count - 1; n >= 0; n--)
            {
                UIElement uie = BackgroundCanvas.Children[n];
                if (uie is Polyline)
                {
                    var cap = uie as Polyline;
                    // Only polylines whose name contains "MeasureLine_" or "XAxisCaption" are
                    // removed, and among labels only those containing "XAxisCaption". Anything
                    // named otherwise survives this redraw, so the name prefixes used by the
                    // drawing methods are part of this contract. Labels need the "XAxisCaption_"
                    // form, so the axis caption label itself is kept.
                    if (cap.Name.IndexOf("MeasureLine_", StringComparison.Ordinal) != -1)
                    {
                        // Deviation bands are named "MeasureLine_SDMinus" and
                        // "MeasureLine_SDPlus", so they are removed here too; LDrawLines does not
                        // draw them again.
                        BackgroundCanvas.Children.RemoveAt(n);
                    }
                    if (cap.Name.IndexOf("XAxisCaption", StringComparison.Ordinal) != -1)
                    {
                        BackgroundCanvas.Children.RemoveAt(n);
                    }
                }

                if (uie is Label)
                {
                    var cap = uie as Label;
                    if (cap.Name.IndexOf("XAxisCaption_", StringComparison.Ordinal) != -1)
                    {
                        BackgroundCanvas.Children.RemoveAt(n);
                    }
                }
            }

            // The size is read from the control again because the previous layout pass left mWidth
            // and mHeight reduced by its margins.
            mWidth = (int)((ActualWidth == 0) ? Width : ActualWidth);
            mHeight = (int)((ActualHeight == 0) ? Height : ActualHeight);

            if (output.AspectRatioEqual)
            {
                if (mHeight < mWidth)
                {
                    mWidth = mHeight;
                }
                else
                {
                    mHeight = mWidth;
                }
            }

            var chartColorBrush = new SolidColorBrush(output.ChartColor);
            // From here the layout computation follows DrawChart step for step. A change to one
            // must be made to the other, or the redrawn lines and X axis stop lining up with the Y
            // axis, shapes and target from the full pass.
            double margin = 5;
            double topMargin = 0;
            double bottomMargin = 0;
            double leftMargin = 0;
            // The title is measured at one and a half times the default Label font size, the same
            // size DrawChart gives the title label, so topMargin comes out the same in both
            // passes.
            double titleFontSize = new Label().FontSize; 
            titleFontSize *= 1.5;
            mWidth -= margin * 2;
            mHeight -= margin * 2;

            FormattedText sizeTitle = GetTextSize(output.Title, titleFontSize, /*bold*/true);
            topMargin += sizeTitle.Height;

            FormattedText sizeXAxis = GetTextSize(output.XAxisCaption, 0, /*bold*/true);
            bottomMargin += sizeXAxis.Height;

            FormattedText sizeYAxis = GetTextSize(output.YAxisCaption, 0, /*bold*/true);
            leftMargin += sizeYAxis.Height;

            // Number of Y steps. For example, a range of 0 to 10 with step 2.5 gives 4, so the
            // five labels 0, 2.5, 5, 7.5 and 10 are measured below.
            double ySteps = (output.ChartYAxisMax - output.ChartYAxisMin) / output.ChartYAxisStep;
            FormattedText xMaxValueSize = null;
            string timeFormat = string.Empty;

            double xSteps = 0;
            // X tick labels always take vertical space, as in DrawChart.
            {
                if (!output.UseTime)
                {
                    // The numeric step count is not rounded. (10 - 0) / 3 = 3.33 lets the loop run
                    // for i = 0 through 3, giving ticks at 0, 3, 6 and 9 and none at 10.
                    xSteps = (output.ChartXAxisMax - output.ChartXAxisMin) / output.ChartXAxisStep;
                    xMaxValueSize = GetTextSize(output.ChartXAxisMin.ToString(CultureInfo.InvariantCulture));
                    for (double i = 0; i <= xSteps; i++)
                    {
                        double value = output.ChartXAxisMin + (i * output.ChartXAxisStep);
                        FormattedText temp = GetTextSize(value.ToString(CultureInfo.InvariantCulture));
                        if (temp.Width > xMaxValueSize.Width)
                            xMaxValueSize = temp;
                    }
                    // Numeric X labels lie flat, so their height plus the 5 px margin is what is
                    // reserved below the axis.
                    bottomMargin += xMaxValueSize.Height + margin;

                }
                else
                {
                    // The division is done on whole ticks (long by long), so the remainder is
                    // dropped. A 10 s range with a 3 s step gives 3, and ticks fall at 0, 3, 6 and
                    // 9 s.
                    xSteps = (output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin).Ticks /
                              output.ChartXAxisTimeStep.Ticks);
                    // The format starts at the largest non-zero unit of the axis maximum. A
                    // maximum of 00:01:30.250 has Minute > 0, so it gives "mm:ss.fff" and labels
                    // like "01:30.250". If every component is zero, the format stays empty.
                    if (output.ChartXAxisTimeMax.Hour > 0) timeFormat = "HH:mm:ss.fff";
                    else if (output.ChartXAxisTimeMax.Minute > 0) timeFormat = "mm:ss.fff";
                    else if (output.ChartXAxisTimeMax.Second > 0) timeFormat = "ss.fff";
                    else if (output.ChartXAxisTimeMax.Millisecond > 0) timeFormat = "fff";

                    xMaxValueSize = GetTextSize(output.ChartXAxisTimeMin.ToString(timeFormat));
                    for (double i = 0; i <= xSteps; i++)
                    {
                        double value = output.ChartXAxisMin + (i * output.ChartXAxisStep);
                        FormattedText temp = GetTextSize(value.ToString(timeFormat));
                        if (temp.Width > xMaxValueSize.Width)
                            xMaxValueSize = temp;
                    }
                    // Time labels are drawn rotated by -90 degrees, so their width, not their
                    // height, is the vertical space reserved below the axis.
                    bottomMargin += xMaxValueSize.Width + margin;

                }
            }
            // Y labels sit to the left of the Y axis, so the widest one sets the horizontal space.
            // leftMargin becomes the rotated Y caption's height plus that width plus 5.
            FormattedText ySize = GetTextSize(output.ChartYAxisMin.ToString(CultureInfo.InvariantCulture));
            for (double i = 0; i <= ySteps; i++)
            {
                double value = output.ChartYAxisMin + (i * output.ChartYAxisStep);
                FormattedText temp = GetTextSize(value.ToString(CultureInfo.InvariantCulture));
                if (temp.Width > ySize.Width)
                    ySize = temp;
            }
            leftMargin += ySize.Width + margin;

            // Worked example: a 400 px wide control drops to 390 after the first margin pair. With
            // a leftMargin of 41 it becomes 400 - 10 - 10 - 41 = 339, and after subtracting
            // lineHeight (6 when the default font size is 12) the plot is 333 px wide.
            mWidth -= margin*2 + leftMargin;
            mHeight -= margin*2 + topMargin + bottomMargin;

            double pixelPerXValue = 0;
            double pixelPerYValue = 0;

            // This scale is replaced further down, once lineHeight has been taken off the height.
            pixelPerYValue = mHeight/(output.ChartYAxisMax - output.ChartYAxisMin);
            
            // lineHeight is half the default Label font size. It offsets the plot from the axes
            // and sets the length of the tick marks.
            double lineHeight = new Label().FontSize / 2d;
            mWidth -= lineHeight;
            mHeight -= lineHeight ;

            double yMax = 0;
            double xMax = 0;
            if (output.UseTime)
            {
                // In time mode x is measured in ticks, and xMax equals the remaining width. For
                // example, 333 px over a 10 s range (100,000,000 ticks) gives about 3.3e-6 px per
                // tick.
                pixelPerXValue = mWidth/(output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin)).Ticks;
                xMax = pixelPerXValue*(output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin)).Ticks;
            }
            else
            {
                // With a range of 0 to 100 and 333 px, the scale is 3.33 px per unit and xMax is
                // again 333. A zero range makes the scale infinite and xMax NaN.
                pixelPerXValue = mWidth/(output.ChartXAxisMax - output.ChartXAxisMin);
                xMax = pixelPerXValue*(output.ChartXAxisMax - output.ChartXAxisMin);
            }
            pixelPerYValue = mHeight/(output.ChartYAxisMax - output.ChartYAxisMin);
            yMax = pixelPerYValue*(output.ChartYAxisMax - output.ChartYAxisMin);


            // Stored before drawing so that the L-properties describe exactly this pass when they
            // are handed on below.
            LMargin = margin;
            LLeftMargin = leftMargin;
            LLineHeight = lineHeight;
            LXPixelPerValue = pixelPerXValue;
            LYPixelPerValue = pixelPerYValue;
            LTopMargin = topMargin;
            LYMax = yMax;
            LXMax = xMax;
            LXMaxValueSize = xMaxValueSize;
            LSizeXAxis = sizeXAxis;
            LSizeYAxis = sizeYAxis;
            LXSteps = xSteps;
            LYSteps = ySteps;
            LTimeFormat = timeFormat;

            // With AxisVisibility off, no X axis is drawn here, although the removal loop above
            // has already taken the old one away.
            if (output.AxisVisibility)
            {
                LDrawAxis(output, LMargin, LLeftMargin, LXMax, LSizeXAxis, LTopMargin, LXMaxValueSize, LLineHeight, LYMax, LSizeYAxis, LXSteps,
                      LTimeFormat, LXPixelPerValue, LYSteps, LYPixelPerValue);
            }


            // Lines are redrawn fully opaque and without animations, whatever the playback state.
            LDrawLines(output, LMargin, LLeftMargin, LLineHeight, LXPixelPerValue, LTopMargin, LYMax, LYPixelPerValue, /*visibility*/ true);
        }

        /// <summary>
        /// Creates the Play/Stop button only for outputs with UseAnimation; otherwise mPlayButton
        /// keeps whatever it held before. FindResource throws when the "RoundedButton" style is not
        /// found, and InitControl's catch then absorbs the exception before the button is added.
        /// </summary>
        private void AddAnimationButton(RubyOutput output)
        {
            if (output.UseAnimation)
            {
                mPlayButton = new Button();
                mPlayButton.Name = "AnimationButton";
                mPlayButton.Click += new RoutedEventHandler(animationBtn_Click);
                mPlayButton.Content = "Play";
                mPlayButton.Width = 35;
                mPlayButton.Height = 20;
                mPlayButton.FontSize = 12;
                mPlayButton.Margin = new Thickness(2, 2, 1, 1);
                mPlayButton.Foreground = Brushes.White;

                mPlayButton.Background = new SolidColorBrush(Colors.DarkGreen);
                mPlayButton.BorderBrush = new SolidColorBrush(Color.FromArgb(149, 255, 255, 255));
                mPlayButton.Style = FindResource("RoundedButton") as Style;
                mPlayButton.SetValue(Canvas.TopProperty, 0d);
                // The button is pinned to the top-right corner of the control: Left = ActualWidth
                // - 35 - 5, which is 355 for a 400 px control.
                mPlayButton.SetValue(Canvas.LeftProperty, ActualWidth - mPlayButton.Width - 5);
                BackgroundCanvas.Children.Add(mPlayButton);
            }
        }

        /// <summary>
        /// Toggles playback. Play rebuilds the chart hidden before starting; Stop rebuilds it
        /// visible.
        /// </summary>
        private void animationBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsPlaying)
                Play();
            else
                Stop();
        }

        /// <summary>
        /// Full layout and drawing pass. It shrinks mWidth and mHeight by two margin pairs, by the
        /// title height above, by the X caption and tick labels below, by the Y caption and widest
        /// Y label on the left, and finally by lineHeight. Pixel scales are derived from what
        /// remains. Drawing then runs title, axes, lines, images, shapes, target; within equal
        /// ZIndex values, later children draw on top.
        /// </summary>
        private void DrawChart(RubyOutput output, bool visibility = true)
        {
            var chartColorBrush = new SolidColorBrush(output.ChartColor);
            double margin = 5;
            double topMargin = 0;
            double bottomMargin = 0;
            double leftMargin = 0;
            double titleFontSize = new Label().FontSize;
            titleFontSize *= 1.5;
            // Each dimension loses the 5 px margin twice here and twice more in the subtraction
            // further down, so 20 px in total go before the captions are taken off.
            mWidth -= margin * 2;
            mHeight -= margin * 2;

            // The title height alone forms topMargin; no extra spacing is added between the title
            // and the plot.
            FormattedText sizeTitle = GetTextSize(output.Title, titleFontSize, /*bold*/true);
            topMargin += sizeTitle.Height;

            // Both axis captions are measured bold at the default size. The X caption's height
            // goes below the plot; the Y caption's height goes to the left, because that caption
            // is drawn rotated.
            FormattedText sizeXAxis = GetTextSize(output.XAxisCaption, 0, /*bold*/true);
            bottomMargin += sizeXAxis.Height;

            FormattedText sizeYAxis = GetTextSize(output.YAxisCaption, 0, /*bold*/true);
            leftMargin += sizeYAxis.Height;

            // ySteps is not rounded. A range of 0 to 10 with step 3 gives 3.33, so the labels stop
            // at 9.
            double ySteps = (output.ChartYAxisMax - output.ChartYAxisMin)/output.ChartYAxisStep;
            FormattedText xMaxValueSize = null;
            string timeFormat = string.Empty;

            double xSteps = 0;
            // In time mode the X values are DateTimes, and both the tick count and the label
            // format come from the time properties instead of the numeric ones.
            if (!output.UseTime)
            {
                xSteps = (output.ChartXAxisMax - output.ChartXAxisMin)/output.ChartXAxisStep;
                xMaxValueSize = GetTextSize(output.ChartXAxisMin.ToString(CultureInfo.InvariantCulture));
                for (double i = 0; i <= xSteps; i++)
                {
                    double value = output.ChartXAxisMin + (i*output.ChartXAxisStep);
                    FormattedText temp = GetTextSize(value.ToString(CultureInfo.InvariantCulture));
                    if (temp.Width > xMaxValueSize.Width)
                        xMaxValueSize = temp;
                }
                bottomMargin += xMaxValueSize.Height + margin;

            }
            else
            {
                // A zero ChartXAxisTimeStep makes this long division throw. InitControl's catch
                // absorbs the exception before the title or anything else has been drawn.
                xSteps = (output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin).Ticks/
                          output.ChartXAxisTimeStep.Ticks);
                // A maximum of 02:00:00 selects "HH:mm:ss.fff", so every label then shows hours,
                // even those near a zero minimum.
                if (output.ChartXAxisTimeMax.Hour > 0) timeFormat = "HH:mm:ss.fff";
                else if (output.ChartXAxisTimeMax.Minute > 0) timeFormat = "mm:ss.fff";
                else if (output.ChartXAxisTimeMax.Second > 0) timeFormat = "ss.fff";
                else if (output.ChartXAxisTimeMax.Millisecond > 0) timeFormat = "fff";

                xMaxValueSize = GetTextSize(output.ChartXAxisTimeMin.ToString(timeFormat));
                for (double i = 0; i <= xSteps; i++)
                {
                    double value = output.ChartXAxisMin + (i*output.ChartXAxisStep);
                    FormattedText temp = GetTextSize(value.ToString(timeFormat));
                    if (temp.Width > xMaxValueSize.Width)
                        xMaxValueSize = temp;
                }
                bottomMargin += xMaxValueSize.Width + margin;

            }
            // Y labels are formatted with InvariantCulture, so the decimal separator is '.', as in
            // 2.5, whatever the current culture.
            FormattedText ySize = GetTextSize(output.ChartYAxisMin.ToString(CultureInfo.InvariantCulture));
            for (double i = 0; i <= ySteps; i++)
            {
                double value = output.ChartYAxisMin + (i*output.ChartYAxisStep);
                FormattedText temp = GetTextSize(value.ToString(CultureInfo.InvariantCulture));
                if (temp.Width > ySize.Width)
                    ySize = temp;
            }
            leftMargin += ySize.Width + margin;

            // Height example: a 300 px control with a 24 px title and a bottom band of 16 + 16 + 5
            // = 37 px keeps 300 - 10 - 10 - 24 - 37 = 219 px. After lineHeight 6 this leaves 213
            // px of plot height.
            mWidth -= margin*2 + leftMargin;
            mHeight -= margin*2 + topMargin + bottomMargin;

            double pixelPerXValue = 0;
            double pixelPerYValue = 0;


            pixelPerYValue = mHeight/(output.ChartYAxisMax - output.ChartYAxisMin);
            
            double lineHeight = new Label().FontSize / 2d;
            mWidth -= lineHeight;
            mHeight -= lineHeight ;


            double yMax = 0;
            double xMax = 0;
            if (output.UseTime)
            {
                pixelPerXValue = mWidth/(output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin)).Ticks;
                xMax = pixelPerXValue*(output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin)).Ticks;
            }
            else
            {
                pixelPerXValue = mWidth/(output.ChartXAxisMax - output.ChartXAxisMin);
                xMax = pixelPerXValue*(output.ChartXAxisMax - output.ChartXAxisMin);
            }
            // yMax is computed from the scale recomputed on the line before it.
            pixelPerYValue = mHeight/(output.ChartYAxisMax - output.ChartYAxisMin);
            yMax = pixelPerYValue*(output.ChartYAxisMax - output.ChartYAxisMin);

            // Add Chart Title
            var titleCaptionControl = new Label
                                         {
                                             Content = output.Title,
                                             FontSize = titleFontSize,
                                             FontWeight = FontWeights.Bold,
                                             Foreground = chartColorBrush,
                                             Name = "ChartTitle",
                                             Padding = new Thickness(0),
                                             Margin = new Thickness(0)
                                         };
            // The title is measured again at the same size and weight so it can be centred over
            // the plot. For a 60 px wide title: left = 5 + 41 + 333/2 - 60/2 = 182.5.
            FormattedText ftChartTitle = GetTextSize(output.Title, titleFontSize, /*bold*/true);
            titleCaptionControl.SetValue(Canvas.LeftProperty, margin + leftMargin + xMax/2 - ftChartTitle.Width/2);
            // The title's top sits at the 5 px margin, inside the band that topMargin reserved.
            titleCaptionControl.SetValue(Canvas.TopProperty, margin);
            BackgroundCanvas.Children.Add(titleCaptionControl);

            LMargin = margin;
            LLeftMargin = leftMargin;
            LLineHeight = lineHeight;
            LXPixelPerValue = pixelPerXValue;
            LYPixelPerValue = pixelPerYValue;
            LTopMargin = topMargin;
            LYMax = yMax;
            LXMax = xMax;
            LXMaxValueSize = xMaxValueSize;
            LSizeXAxis = sizeXAxis;
            LSizeYAxis = sizeYAxis;
            LXSteps = xSteps;
            LYSteps = ySteps;
            LTimeFormat = timeFormat;

            // DrawAxis receives the same local values that were just stored. It also reads
            // mHeight, which at this point holds the reduced plot height.
            DrawAxis(output, margin, leftMargin, xMax, sizeXAxis, topMargin, xMaxValueSize, lineHeight, yMax, sizeYAxis, xSteps,
                     timeFormat, pixelPerXValue, ySteps, pixelPerYValue);


            // Lines, images and shapes take visibility as their starting opacity. Play can
            // therefore draw them at 0 and let the storyboard reveal each one.
            DrawLines(output, margin, leftMargin, lineHeight, pixelPerXValue, topMargin, yMax, pixelPerYValue, visibility);
            DrawImage(output, margin, leftMargin, lineHeight, pixelPerXValue, topMargin, pixelPerYValue, visibility);
            DrawShape(output, margin, leftMargin, lineHeight, pixelPerXValue, topMargin, pixelPerYValue, visibility);

            // Target rings use the same scales and are centred on the data point (0, 0). They
            // appear inside the plot only when both axis ranges include it.
            if (output.DrawTarget)
                CreateTarget(output, margin, leftMargin, topMargin, lineHeight, xMax, yMax, pixelPerXValue, pixelPerYValue);
        }

        /// <summary>
        /// Draws each non-image entry flagged as a rectangle or an ellipse and skips the others.
        /// Each is centred on its X/Y (or XTime) with a Width/Height in data units. Unlike lines,
        /// shapes are placed with Y growing downward from the top of the plot, without a flip. Each
        /// shape can carry text shrunk to fit, plus show and hide steps timed from
        /// output.AnimationTime.
        /// </summary>
        private void DrawShape(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue, double topMargin, double yPixelPerValue, bool visibility)
        {
            int counter = 0;
            Shape shape = null;
            foreach (RubyShape rubyRect in output.Shapes.Where(n => !n.IsImage))
            {
                if (rubyRect.IsRectangle)
                {
                    shape = new Rectangle();
                }
                else if (rubyRect.IsEllipse)
                {
                    shape = new Ellipse();
                }
                else continue;
                // Ellipses also get the "Rectangle_" prefix. The counter rises twice per drawn
                // shape, so the first shape is Rectangle_0 with text RectangleText_2, and the
                // second is Rectangle_2 with text RectangleText_4.
                shape.Name = "Rectangle_" + counter;
                shape.Opacity = visibility ? 1 : 0;

                double xValue = 0;
                if (output.UseTime)
                {
                    // The left edge is the centre minus half the width. A shape at X 50 with Width
                    // 10, on an axis starting at 0 with 3.33 px per unit, starts 45 * 3.33 = 150
                    // px right of the plot's left edge.
                    xValue = rubyRect.XTime.Ticks - (rubyRect.WidthTime.Ticks/2);
                    xValue = margin + leftMargin + lineHeight + (xPixelPerValue*(xValue - output.ChartXAxisTimeMin.Ticks));
                }
                else
                {
                    xValue = rubyRect.X - (rubyRect.Width/2);
                    xValue = margin + leftMargin + lineHeight + (xPixelPerValue*(xValue - output.ChartXAxisMin));
                }
                double yValue = rubyRect.Y - (rubyRect.Height/2);
                // Y is mapped downward from margin + topMargin + 2 * lineHeight. A shape at Y 20
                // with Height 4, at 2 px per unit, gets its top (20 - 2) * 2 = 36 px below that
                // line.
                yValue = margin + topMargin + lineHeight*2 + (yPixelPerValue*(yValue - output.ChartYAxisMin));
                shape.SetValue(Canvas.LeftProperty, xValue);
                shape.SetValue(Canvas.TopProperty, yValue);
                shape.SetValue(System.Windows.Controls.Panel.ZIndexProperty, rubyRect.ZIndex);

                counter++;
                
                // The bounds map both edges with the same offsets, which cancel when subtracted,
                // so the pixel size is the data size times the scale. Width 10 at 3.33 px per unit
                // gives 33.3 px.
                double boundxValue = 0;
                double boundxValue2 = 0;
                if (output.UseTime)
                {
                    boundxValue = rubyRect.XTime.Ticks - (rubyRect.WidthTime.Ticks / 2);
                    boundxValue = margin + leftMargin + lineHeight + (xPixelPerValue * (boundxValue - output.ChartXAxisTimeMin.Ticks));
                    boundxValue2 = rubyRect.XTime.Ticks + (rubyRect.WidthTime.Ticks / 2);
                    boundxValue2 = margin + leftMargin + lineHeight + (xPixelPerValue * (boundxValue2 - output.ChartXAxisTimeMin.Ticks));
                }
                else
                {
                    boundxValue = rubyRect.X - (rubyRect.Width / 2);
                    boundxValue = margin + leftMargin + lineHeight + (xPixelPerValue * (boundxValue - output.ChartXAxisMin));
                    boundxValue2 = rubyRect.X + (rubyRect.Width / 2);
                    boundxValue2 = margin + leftMargin + lineHeight + (xPixelPerValue * (boundxValue2 - output.ChartXAxisMin));
                }
                double boundyValue = rubyRect.Y - (rubyRect.Height / 2);
                boundyValue = margin + topMargin + lineHeight + (yPixelPerValue * (boundyValue - output.ChartYAxisMin));
                double boundyValue2 = rubyRect.Y + (rubyRect.Height / 2);
                boundyValue2 = margin + topMargin + lineHeight + (yPixelPerValue * (boundyValue2 - output.ChartYAxisMin));

                // When the Width and Height properties aren't explicity set, they
                // default to NaN, which means "automatically size yourself."
                shape.Width = boundxValue2 - boundxValue;
                shape.Height = boundyValue2 - boundyValue;

                shape.StrokeThickness = rubyRect.Thickness;

                // The shape turns by Angle degrees around its own centre, using the pixel size
                // just computed.
                var rotateTransform = new RotateTransform(rubyRect.Angle);
                rotateTransform.CenterX = shape.Width / 2;
                rotateTransform.CenterY = shape.Height / 2;
                shape.SetValue(UIElement.RenderTransformProperty, rotateTransform);
                
                //Filled
                if (rubyRect.Fill)
                {
                    // Without Fill the interior stays transparent and only the border stroke
                    // shows.
                    shape.Fill = new SolidColorBrush(rubyRect.Color);
                }
                shape.Stroke = new SolidColorBrush(rubyRect.BorderColor);

                counter++;
                BackgroundCanvas.Children.Add(shape);

                #region Animation
                if (output.UseAnimation)
                {
                    // A MinValue AnimationTime means no show step is added. In a hidden draw, such
                    // a shape then stays invisible for the whole playback.
                    if (rubyRect.AnimationTime != DateTime.MinValue)
                    {
                        // The begin time is the offset from output.AnimationTime divided by
                        // AnimationSpeed. A shape 3000 ms after the output's start, at speed 2,
                        // appears at 1500 ms; an offset before that start gives a negative begin
                        // time.
                        CreateShowAnimation(shape, rubyRect.AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds /
                                              rubyRect.AnimationSpeed);
                    }

                    if (rubyRect.AnimationHideTime != DateTime.MinValue)
                    {
                        CreateHideAnimation(shape, rubyRect.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds /
                                              rubyRect.AnimationSpeed); 
                    }
                }
                #endregion

                #region Text
                // The font search starts at the shape's pixel width and drops by 1 until the
                // measured text is strictly narrower and shorter than the shape. A 40 by 20 shape
                // cannot accept size 40, since that text is taller than 20. If no size of 1 or
                // more fits, no label is added.
                if (!string.IsNullOrEmpty(rubyRect.Text))
                {
                    double CURRENT_FONT_SIZE = shape.Width; // Start with a font the same size as the Ellipse's width

                    // Shrink the font until we find one that fits. Ellipse are weird - the small they get
                    // the less usable space there is inside of them reletive to their bounds!
                    while (CURRENT_FONT_SIZE >= 1)
                    {
                        //-- 1: Create an instance of the TextBlock we want to insert into the Ellipse
                        var theLabel = new Label
                                         {
                                             FontSize = CURRENT_FONT_SIZE,
                                             Content = rubyRect.Text,
                                             Foreground = new SolidColorBrush(rubyRect.TextColor),
                                             Name = "RectangleText_" + counter,
                                             Padding = new Thickness(0),
                                             Margin = new Thickness(0),
                                             Opacity = visibility ? 1 : 0
                                         };


                        //-- 2: Figure out if our TextBlock will fit using a FormattedText ------------------
                        // Even very long text mesures height according to font size - Width = Any Wrapping Width
                        FormattedText ftext = new FormattedText(theLabel.Content.ToString(),
                                                                CultureInfo.CurrentCulture,
                                                                System.Windows.FlowDirection.LeftToRight,
                                                                new Typeface(
                                                                    theLabel.FontFamily.FamilyNames.First().Value),
                                                                theLabel.FontSize,
                                                                theLabel.Foreground);

                        // The FormattedText tells us if things are going to fit.
                        if (ftext.Width < shape.Width && ftext.Height < shape.Height)
                        {
                            //-- If we're here we found it!  Just complete the insert as planned.
                            theLabel.SetValue(Canvas.LeftProperty, xValue + shape.Width / 2 - ftext.Width / 2);
                            // The label is centred on the shape using the measured text size, not
                            // the label's own rendered size.
                            theLabel.SetValue(Canvas.TopProperty, yValue + shape.Height / 2 - ftext.Height / 2);
                            // The label shares the shape's ZIndex but still draws over it, because
                            // it is added to the canvas after the shape.
                            theLabel.SetValue(System.Windows.Controls.Panel.ZIndexProperty, rubyRect.ZIndex);

                            // Rotates based on the top left corner, so must be adjusted
                            var textRotateTransform = new RotateTransform(rubyRect.Angle);
                            textRotateTransform.CenterX = ftext.Width / 2;
                            textRotateTransform.CenterY = ftext.Height / 2;
                            theLabel.SetValue(UIElement.RenderTransformProperty, textRotateTransform);


                            BackgroundCanvas.Children.Add(theLabel);

                            #region Animation
                            if (output.UseAnimation)
                            {
                                if (rubyRect.AnimationTime != DateTime.MinValue)
                                {
                                    // The text gets the same show and hide times as its shape, so
                                    // both appear and vanish together.
                                    CreateShowAnimation(theLabel, rubyRect.AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds /
                                        rubyRect.AnimationSpeed);
                                }
                                if (rubyRect.AnimationHideTime != DateTime.MinValue)
                                {
                                    CreateHideAnimation(theLabel, rubyRect.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds /
                                        rubyRect.AnimationSpeed);
                                }
                            }
                            #endregion
                            // The first size that fits wins; leaving the loop here keeps smaller
                            // copies of the label from being added too.
                            break;
                        }
                        else
                        {
                            CURRENT_FONT_SIZE -= 1;
                        }
                    }
                }
                #endregion

            }
        }

        /// <summary>
        /// Draws image entries from the file at ImagePath, stretched to fill the same box a shape
        /// would get. Entries with an empty path or a file that does not exist are skipped.
        /// Positioning, rotation, fitted text and animation follow DrawShape, with "Image_" and
        /// "ImageText_" name prefixes and a counter of their own.
        /// </summary>
        private void DrawImage(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue, double topMargin, double yPixelPerValue, bool visibility)
        {
            int counter = 0;
            Image shape = null;
            foreach (RubyShape rubyRect in output.Shapes.Where(n => n.IsImage))
            {
                if (string.IsNullOrEmpty(rubyRect.ImagePath)) continue;
                if (!System.IO.File.Exists(rubyRect.ImagePath)) continue;
                shape = new Image();
                shape.Source = new BitmapImage(new Uri(rubyRect.ImagePath));
                // Stretch.Fill scales the bitmap to the computed box and does not keep its aspect
                // ratio.
                shape.Stretch = Stretch.Fill;

                shape.Name = "Image_" + counter;
                shape.Opacity = visibility ? 1 : 0; 

                double xValue = 0;
                if (output.UseTime)
                {
                    xValue = rubyRect.XTime.Ticks - (rubyRect.WidthTime.Ticks/2);
                    xValue = margin + leftMargin + lineHeight + (xPixelPerValue*(xValue - output.ChartXAxisTimeMin.Ticks));
                }
                else
                {
                    xValue = rubyRect.X - (rubyRect.Width/2);
                    xValue = margin + leftMargin + lineHeight + (xPixelPerValue*(xValue - output.ChartXAxisMin));
                }
                double yValue = rubyRect.Y - (rubyRect.Height/2);
                yValue = margin + topMargin + lineHeight*2 + (yPixelPerValue*(yValue - output.ChartYAxisMin));
                shape.SetValue(Canvas.LeftProperty, xValue);
                shape.SetValue(Canvas.TopProperty, yValue);
                shape.SetValue(System.Windows.Controls.Panel.ZIndexProperty, rubyRect.ZIndex);

                // As in DrawShape, the counter rises twice per image. Names run Image_0, Image_2,
                // and the text of the first image is ImageText_2.
                counter++;

                double boundxValue = 0;
                double boundxValue2 = 0;
                if (output.UseTime)
                {
                    boundxValue = rubyRect.XTime.Ticks - (rubyRect.WidthTime.Ticks / 2);
                    boundxValue = margin + leftMargin + lineHeight + (xPixelPerValue * (boundxValue - output.ChartXAxisTimeMin.Ticks));
                    boundxValue2 = rubyRect.XTime.Ticks + (rubyRect.WidthTime.Ticks / 2);
                    boundxValue2 = margin + leftMargin + lineHeight + (xPixelPerValue * (boundxValue2 - output.ChartXAxisTimeMin.Ticks));
                }
                else
                {
                    boundxValue = rubyRect.X - (rubyRect.Width / 2);
                    boundxValue = margin + leftMargin + lineHeight + (xPixelPerValue * (boundxValue - output.ChartXAxisMin));
                    boundxValue2 = rubyRect.X + (rubyRect.Width / 2);
                    boundxValue2 = margin + leftMargin + lineHeight + (xPixelPerValue * (boundxValue2 - output.ChartXAxisMin));
                }
                double boundyValue = rubyRect.Y - (rubyRect.Height / 2);
                boundyValue = margin + topMargin + lineHeight + (yPixelPerValue * (boundyValue - output.ChartYAxisMin));
                double boundyValue2 = rubyRect.Y + (rubyRect.Height / 2);
                boundyValue2 = margin + topMargin + lineHeight + (yPixelPerValue * (boundyValue2 - output.ChartYAxisMin));

                // When the Width and Height properties aren't explicity set, they
                // default to NaN, which means "automatically size yourself."
                shape.Width = boundxValue2 - boundxValue;
                // The pixel height is Height times the Y scale; 4 units at 2 px per unit give an 8
                // px tall image.
                shape.Height = boundyValue2 - boundyValue;

                // The image rotates by Angle degrees around its centre, like a shape.
                var rotateTransform = new RotateTransform(rubyRect.Angle);
                rotateTransform.CenterX = shape.Width / 2;
                rotateTransform.CenterY = shape.Height / 2;
                shape.SetValue(UIElement.RenderTransformProperty, rotateTransform);
                counter++;
                BackgroundCanvas.Children.Add(shape);

                #region Animation
                if (output.UseAnimation)
                {
                    if (rubyRect.AnimationTime != DateTime.MinValue)
                    {
                        // Because an Image is not a Shape, the Image overloads of the animation
                        // helpers are chosen here.
                        CreateShowAnimation(shape, rubyRect.AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds /
                                              rubyRect.AnimationSpeed);
                    }
                    if (rubyRect.AnimationHideTime != DateTime.MinValue)
                    {
                        CreateHideAnimation(shape, rubyRect.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds /
                                              rubyRect.AnimationSpeed);
                    }
                }
                #endregion

                #region Text
                // The same fitting loop as in DrawShape, starting at the image's pixel width.
                if (!string.IsNullOrEmpty(rubyRect.Text))
                {
                    double CURRENT_FONT_SIZE = shape.Width; // Start with a font the same size as the Ellipse's width

                    // Shrink the font until we find one that fits. Ellipse are weird - the small they get
                    // the less usable space there is inside of them reletive to their bounds!
                    while (CURRENT_FONT_SIZE >= 1)
                    {
                        //-- 1: Create an instance of the TextBlock we want to insert into the Ellipse
                        var theLabel = new Label
                                         {
                                             FontSize = CURRENT_FONT_SIZE,
                                             Content = rubyRect.Text,
                                             Foreground = new SolidColorBrush(rubyRect.TextColor),
                                             Name = "ImageText_" + counter,
                                             Padding = new Thickness(0),
                                             Margin = new Thickness(0),
                                             Opacity = visibility ? 1 : 0
                                         };


                        //-- 2: Figure out if our TextBlock will fit using a FormattedText ------------------
                        // Even very long text mesures height according to font size - Width = Any Wrapping Width
                        FormattedText ftext = new FormattedText(theLabel.Content.ToString(),
                                                                CultureInfo.CurrentCulture,
                                                                System.Windows.FlowDirection.LeftToRight,
                                                                new Typeface(
                                                                    theLabel.FontFamily.FamilyNames.First().Value),
                                                                theLabel.FontSize,
                                                                theLabel.Foreground);

                        // The FormattedText tells us if things are going to fit.
                        if (ftext.Width < shape.Width && ftext.Height < shape.Height)
                        {
                            //-- If we're here we found it!  Just complete the insert as planned.
                            theLabel.SetValue(Canvas.LeftProperty, xValue + shape.Width / 2 - ftext.Width / 2);
                            // The text is centred on the image box from its measured size.
                            theLabel.SetValue(Canvas.TopProperty, yValue + shape.Height / 2 - ftext.Height / 2);
                            theLabel.SetValue(System.Windows.Controls.Panel.ZIndexProperty, rubyRect.ZIndex);

                            // Rotates based on the top left corner, so must be adjusted
                            var textRotateTransform = new RotateTransform(rubyRect.Angle);
                            textRotateTransform.CenterX = ftext.Width / 2;
                            textRotateTransform.CenterY = ftext.Height / 2;
                            theLabel.SetValue(UIElement.RenderTransformProperty, textRotateTransform);


                            // The label is added after the image, so at the shared ZIndex it draws
                            // on top of the picture.
                            BackgroundCanvas.Children.Add(theLabel);

                            #region Animation
                            if (output.UseAnimation)
                            {
                                if (rubyRect.AnimationTime != DateTime.MinValue)
                                {
                                    // The text shares the image's show and hide times.
                                    CreateShowAnimation(theLabel, rubyRect.AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds /
                                        rubyRect.AnimationSpeed);
                                }
                                if (rubyRect.AnimationHideTime != DateTime.MinValue)
                                {
                                    CreateHideAnimation(theLabel, rubyRect.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds /
                                        rubyRect.AnimationSpeed);
                                }
                            }
                            #endregion
                            break;
                        }
                        else
                        {
                            CURRENT_FONT_SIZE -= 1;
                        }
                    }
                }
                #endregion

            }
        }

        /// <summary>
        /// Redraw path used by UpdateLines: one polyline per line, with no deviation bands and no
        /// animations. output.Lines is copied to a list first, so the loop walks a snapshot. A line
        /// is added to the canvas only if at least one of its points passes the checks.
        /// </summary>
        private void LDrawLines(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue,
                                double topMargin, double yMax, double yPixelPerValue, bool visibility)
        {
            int counter = 0;

            List<RubyLine> items = output.Lines.ToList();
            foreach (RubyLine rubyLine in items)
            {
                // The counter is raised before the empty-line check, so names follow each line's
                // position in output.Lines. The third line is MeasureLine_3 even when the second
                // is empty.
                counter++;
                if (rubyLine.Points.Count == 0) continue;

                Polyline measureLine = new Polyline();
                measureLine.Name = "MeasureLine_" + counter;
                measureLine.Opacity = visibility ? 1 : 0;
                measureLine.Stroke = new SolidColorBrush(rubyLine.Color);
                measureLine.StrokeThickness = rubyLine.LineThickness;
                measureLine.SetValue(Panel.ZIndexProperty, rubyLine.ZIndex);
                measureLine.StrokeEndLineCap = PenLineCap.Round;
                measureLine.StrokeStartLineCap = PenLineCap.Round;
                measureLine.StrokeLineJoin = PenLineJoin.Round;

                for (int i = 0; i < rubyLine.Points.Count; i++)
                {
                    double xValue = 0;
                    // A point is skipped when X or Y is NaN, infinite, double.MaxValue or
                    // double.MinValue. The check reads X even in time mode, so a time-based point
                    // also needs a finite numeric X.
                    if (!double.IsNaN(rubyLine.Points[i].X) && !double.IsNaN(rubyLine.Points[i].Y) &&
                        rubyLine.Points[i].X != double.NegativeInfinity && rubyLine.Points[i].Y !=
                        double.NegativeInfinity
                        && rubyLine.Points[i].X != double.PositiveInfinity && rubyLine.Points[i].Y !=
                        double.PositiveInfinity
                        && rubyLine.Points[i].X != double.MaxValue && rubyLine.Points[i].Y !=
                        double.MaxValue
                        && rubyLine.Points[i].X != double.MinValue && rubyLine.Points[i].Y != double.MinValue)
                    {
                        if (output.UseTime)
                        {
                            // A point at 2.5 s, on an axis starting at 0 with 333 px over 10 s,
                            // lands 83.25 px right of the Y axis.
                            xValue = rubyLine.Points[i].XTime.Ticks;
                            xValue = margin + leftMargin + lineHeight +
                                     (xPixelPerValue*(xValue - output.ChartXAxisTimeMin.Ticks));
                        }
                        else
                        {
                            xValue = rubyLine.Points[i].X;
                            xValue = margin + leftMargin + lineHeight +
                                     (xPixelPerValue*(xValue - output.ChartXAxisMin));
                        }

                        double yValue = rubyLine.Points[i].Y;
                        // Y is flipped. ChartYAxisMin lands on the X axis at margin + topMargin +
                        // lineHeight + yMax, and ChartYAxisMax lands yMax pixels above it. Y 5 on
                        // a 0 to 10 axis with yMax 200 sits 100 px above the axis.
                        yValue = margin + topMargin + lineHeight + yMax -
                                 (yPixelPerValue*(yValue - output.ChartYAxisMin));

                        if (xValue != double.NaN && yValue != double.NaN &&
                            xValue != double.NegativeInfinity && yValue != double.NegativeInfinity
                            && xValue != double.PositiveInfinity && yValue != double.PositiveInfinity
                            && xValue != double.MaxValue && yValue != double.MaxValue && xValue !=
                            double.MinValue && yValue != double.MinValue)
                        {
                            Point newPoint = new Point(xValue, yValue);
                            measureLine.Points.Add(newPoint);
                        }
                    }
                }

                // A line whose points were all rejected adds nothing to the canvas.
                if (measureLine.Points.Count > 0)
                {
                    BackgroundCanvas.Children.Add(measureLine);
                }
            }
        }

        /// <summary>
        /// Line drawing for the full pass. Without animation, each line becomes one polyline, and
        /// every pair of consecutive points gets deviation bands. With animation, a line is cut
        /// into growing polylines, each revealed at the time of its last point, so the line appears
        /// to be traced during playback.
        /// </summary>
        private void DrawLines(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue,
                               double topMargin, double yMax, double yPixelPerValue, bool visibility)
        {
            int counter = 0;

            // As in LDrawLines, the counter follows each line's position in output.Lines,
            // including empty lines that are skipped.
            foreach (RubyLine rubyLine in output.Lines)
            {
                counter++;
                if (rubyLine.Points.Count == 0) continue;

                List<Point> points = new List<Point>();
                List<int> lastPointIndex = new List<int>();

                if (output.UseAnimation)
                {
                    // The DateTime.Now start value is replaced by the first point's AnimationTime
                    // at i = 0, before any comparison reads it.
                    DateTime animationTimestamp =DateTime.Now;
                    for (int i = 0; i < rubyLine.Points.Count; i++)
                    {
                        if (i == 0)
                            animationTimestamp = rubyLine.Points[i].AnimationTime;

                        // The same rejection rules as in LDrawLines; a rejected point adds no
                        // vertex and never closes a piece.
                        if (!double.IsNaN(rubyLine.Points[i].X) && !double.IsNaN(rubyLine.Points[i].Y) &&
                            rubyLine.Points[i].X != double.NegativeInfinity && rubyLine.Points[i].Y != double.NegativeInfinity
                            && rubyLine.Points[i].X != double.PositiveInfinity && rubyLine.Points[i].Y != double.PositiveInfinity
                            && rubyLine.Points[i].X != double.MaxValue && rubyLine.Points[i].Y != double.MaxValue
                            && rubyLine.Points[i].X != double.MinValue && rubyLine.Points[i].Y != double.MinValue)
                        {
                            double xValue = 0;
                            if (output.UseTime)
                            {
                                xValue = rubyLine.Points[i].XTime.Ticks;
                                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                            }
                            else
                            {
                                xValue = rubyLine.Points[i].X;
                                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                            }

                            double yValue = rubyLine.Points[i].Y;
                            yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));

                            if (xValue != double.NaN && yValue != double.NaN &&
                                xValue != double.NegativeInfinity && yValue != double.NegativeInfinity
                                && xValue != double.PositiveInfinity && yValue != double.PositiveInfinity
                                && xValue != double.MaxValue && yValue != double.MaxValue && xValue != double.MinValue && yValue != double.MinValue)
                            {
                                Point newPoint = new Point(xValue, yValue);
                                // points is never cleared, so each emitted polyline holds every
                                // accepted point so far. lastPointIndex holds only the points
                                // accepted since the previous emission.
                                points.Add(newPoint);
                                lastPointIndex.Add(i);

                                bool isnew = false;
                                // A piece is emitted when the next point is at least 20 ms after
                                // the current boundary time, or at the last point. Times 0, 5, 25
                                // and 30 ms emit points 0 to 1 (25 - 0 >= 20, and the boundary
                                // moves to 25), then points 0 to 3 at the end.
                                if (i + 1 < rubyLine.Points.Count)
                                {
                                    TimeSpan ret = rubyLine.Points[i + 1].AnimationTime.Subtract(animationTimestamp);
                                    if (ret.TotalMilliseconds >= 20d)
                                    {
                                        isnew = true;
                                        animationTimestamp = rubyLine.Points[i+1].AnimationTime;
                                    }
                                }
                                else if (i + 1 == rubyLine.Points.Count)
                                    isnew = true;

                                if (isnew)
                                {
                                    Polyline line = new Polyline();
                                    line.StrokeEndLineCap = PenLineCap.Round;
                                    line.StrokeStartLineCap = PenLineCap.Round;
                                    line.StrokeLineJoin = PenLineJoin.Round;

                                    line.Opacity = visibility ? 1 : 0;
                                    line.Stroke = new SolidColorBrush(rubyLine.Color);
                                    line.StrokeThickness = rubyLine.LineThickness;
                                    line.SetValue(Panel.ZIndexProperty, rubyLine.ZIndex);
                                    // Every piece of a line gets the same name, so UpdateLines'
                                    // name check removes all of them together.
                                    line.Name = "MeasureLine_" + counter;
                                    foreach (Point point in points)
                                        line.Points.Add(point);

                                    // Only add it if It was drawn correctly
                                    if (line.Points.Count > 0)
                                    {
                                        BackgroundCanvas.Children.Add(line);
                                        // A piece is revealed at the AnimationTime of the point
                                        // that closed it, divided by the line's AnimationSpeed. In
                                        // the 0, 5, 25, 30 ms example at speed 1, with times
                                        // measured from output.AnimationTime, pieces appear at 5
                                        // ms and 30 ms. Hiding uses the line-wide
                                        // AnimationHideTime, so all pieces vanish together.
                                        if (rubyLine.Points[i].AnimationTime != DateTime.MinValue)
                                        {
                                            CreateShowAnimation(line, rubyLine.Points[i].AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyLine.AnimationSpeed);
                                        }
                                        if (rubyLine.AnimationHideTime != DateTime.MinValue)
                                        {
                                            CreateHideAnimation(line, rubyLine.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyLine.AnimationSpeed);
                                        }
                                    }

                                    if (lastPointIndex.Count > 0)
                                    {
                                        foreach (int p in lastPointIndex)
                                        {
                                            // Bands need a previous point, so index 0 gets none.
                                            // Each band spans point p-1 to p and appears with
                                            // point p.
                                            if (p != 0)
                                            {
                                                // A null result means no band was drawn for that
                                                // pair; the null checks below avoid adding
                                                // animations for it.
                                                Polyline ylinePlus = DrawSDPlus(output, margin, leftMargin, lineHeight, xPixelPerValue, topMargin,
                                                        yMax, yPixelPerValue, rubyLine, p, visibility);
   
                                                Polyline ylineMinus = DrawSDMinus(output, margin, leftMargin, lineHeight, xPixelPerValue, topMargin,
                                                        yMax, yPixelPerValue, rubyLine, p, visibility);


                                                if (rubyLine.Points[p].AnimationTime != DateTime.MinValue)
                                                {
                                                    if (ylineMinus != null)
                                                        CreateShowAnimation(ylineMinus, rubyLine.Points[p].AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyLine.AnimationSpeed);
                                                    if (ylinePlus != null)
                                                        CreateShowAnimation(ylinePlus, rubyLine.Points[p].AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyLine.AnimationSpeed);
                                                }
                                                if (rubyLine.AnimationHideTime != DateTime.MinValue)
                                                {
                                                    if (ylinePlus != null)
                                                        CreateHideAnimation(ylinePlus, rubyLine.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyLine.AnimationSpeed);
                                                    if (ylineMinus != null)
                                                        CreateHideAnimation(ylineMinus, rubyLine.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyLine.AnimationSpeed);
                                                
                                                }
                                            }
                                        }
                                    }
                                    // Clearing here means each band is created once, with the
                                    // first piece that contains its end point.
                                    lastPointIndex.Clear();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Non-animated path: one polyline per line that holds every accepted point.
                    Polyline line = new Polyline();
                    line.StrokeEndLineCap = PenLineCap.Round;
                    line.StrokeStartLineCap = PenLineCap.Round;
                    line.StrokeLineJoin = PenLineJoin.Round;

                    line.Opacity = visibility ? 1 : 0;
                    line.Stroke = new SolidColorBrush(rubyLine.Color);
                    line.StrokeThickness = rubyLine.LineThickness;
                    line.SetValue(Panel.ZIndexProperty, rubyLine.ZIndex);
                    line.Name = "MeasureLine_" + counter;

                    for (int i = 0; i < rubyLine.Points.Count; i++)
                    {
                        double xValue = 0;
                        // On this path, only points whose X or Y equals double.MaxValue are left
                        // out; other values are added as they are.
                        if (rubyLine.Points[i].X != double.MaxValue && rubyLine.Points[i].Y != double.MaxValue)
                        {
                            if (output.UseTime)
                            {
                                xValue = rubyLine.Points[i].XTime.Ticks;
                                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                            }
                            else
                            {
                                xValue = rubyLine.Points[i].X;
                                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                            }

                            double yValue = rubyLine.Points[i].Y;
                            yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
                            Point newPoint = new Point(xValue, yValue);
                            line.Points.Add(newPoint);

                            // Bands are drawn for every point after the first. Their return values
                            // are not kept, because no animation is attached on this path.
                            if (i > 0)
                            {
                                DrawSDPlus(output, margin, leftMargin, lineHeight, xPixelPerValue, topMargin, yMax, yPixelPerValue, rubyLine, i, visibility);
                                DrawSDMinus(output, margin, leftMargin, lineHeight, xPixelPerValue, topMargin, yMax, yPixelPerValue, rubyLine, i, visibility);
                            }
                        }
                    }

                    // The line is added after its bands, so at the shared ZIndex it draws over
                    // them.
                    if (line.Points.Count > 0)
                    {
                        BackgroundCanvas.Children.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the minus deviation band between points i-1 and i as a filled four-corner
        /// polygon. The corners are point i on the line, point i's deviation corner, point i-1's
        /// deviation corner and point i-1 on the line. Fill and stroke use point i-1's
        /// SDMinusColor. Only when all four corners are produced is the band added to the canvas
        /// and returned; otherwise null is returned. i must be at least 1.
        /// </summary>
        private Polyline DrawSDMinus(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue,
                                   double topMargin, double yMax, double yPixelPerValue, RubyLine rubyLine, int i, bool visibility)
        {
            // No band is drawn when either endpoint has no minus deviation at all, that is,
            // YSDMinus and XSDMinus are both NaN and XTimeSDMinus equals DateTime.MinValue.
            if ((double.IsNaN(rubyLine.Points[i].YSDMinus) && double.IsNaN(rubyLine.Points[i].XSDMinus) && rubyLine.Points[i].XTimeSDMinus == DateTime.MinValue) 
                    || (double.IsNaN(rubyLine.Points[i-1].YSDMinus) && double.IsNaN(rubyLine.Points[i-1].XSDMinus) && rubyLine.Points[i-1].XTimeSDMinus == DateTime.MinValue))
                return null;

            Polyline line = new Polyline();
            line.Opacity = visibility ? 1 : 0;
            line.Stroke = new SolidColorBrush(rubyLine.Points[i - 1].SDMinusColor);
            line.Name = "MeasureLine_SDMinus";
            line.Fill = new SolidColorBrush(rubyLine.Points[i - 1].SDMinusColor);
            // The band takes the line's ZIndex. DrawLines adds the line after its bands, so the
            // line stays visible on top.
            line.SetValue(Panel.ZIndexProperty, rubyLine.ZIndex);

            double xValue;
            if (output.UseTime)
            {
                xValue = rubyLine.Points[i].XTime.Ticks;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                xValue = rubyLine.Points[i].X;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
            }
            double yValue = rubyLine.Points[i].Y;
            yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
            // First corner: point i itself, mapped exactly as DrawLines maps line points.
            Point newPoint = new Point(xValue, yValue);
            line.Points.Add(newPoint);

            // Y-only deviation: the corner keeps point i's x and moves to YSDMinus, giving the
            // band a vertical edge.
            if (!double.IsNaN(rubyLine.Points[i].YSDMinus) &&
                    double.IsNaN(rubyLine.Points[i].XSDMinus) && rubyLine.Points[i].XTimeSDMinus == DateTime.MinValue)
            {
                yValue = rubyLine.Points[i].YSDMinus;
                // Both branches give the same pixel: the baseline minus the scale times (value -
                // min). A value 2 units below ChartYAxisMin, at 20 px per unit, lands 40 px below
                // the X axis.
                if (yValue - output.ChartYAxisMin > 0)
                    yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
                else
                    yValue = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(yValue - output.ChartYAxisMin));
                newPoint = new Point(xValue, yValue);
                line.Points.Add(newPoint);
            }
            else
            {
                // X-only deviation: the corner keeps point i's pixel y and moves sideways to
                // XSDMinus, or to XTimeSDMinus in time mode.
                if (double.IsNaN(rubyLine.Points[i].YSDMinus) && (
                        !double.IsNaN(rubyLine.Points[i].XSDMinus) || rubyLine.Points[i].XTimeSDMinus != DateTime.MinValue))
                {
                    if (output.UseTime)
                    {
                        xValue = rubyLine.Points[i].XTimeSDMinus.Ticks;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        xValue = rubyLine.Points[i].XSDMinus;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                    }
                    newPoint = new Point(xValue, yValue);
                    line.Points.Add(newPoint);
                }
                else if (!double.IsNaN(rubyLine.Points[i].YSDMinus) && (
                    !double.IsNaN(rubyLine.Points[i].XSDMinus) || rubyLine.Points[i].XTimeSDMinus != DateTime.MinValue))
                {
                    if (output.UseTime)
                    {
                        xValue = rubyLine.Points[i].XTimeSDMinus.Ticks;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        xValue = rubyLine.Points[i].XSDMinus;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                    }
                    yValue = rubyLine.Points[i].YSDMinus;
                    if (yValue - output.ChartYAxisMin > 0)
                        yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
                    else
                        yValue = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(yValue - output.ChartYAxisMin));
                    newPoint = new Point(xValue, yValue);
                    line.Points.Add(newPoint);
                }
            }

            // Point i-1's line position is computed from scratch, so nothing left over from point
            // i carries into its corner.
            if (output.UseTime)
            {
                xValue = rubyLine.Points[i - 1].XTime.Ticks;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                xValue = rubyLine.Points[i - 1].X;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
            }

            yValue = rubyLine.Points[i - 1].Y;
            yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));

            // Point i-1's corner is chosen by similar tests. If no corner can be formed, no point
            // is added, and the count check at the end drops the band.
            if (!double.IsNaN(rubyLine.Points[i - 1].YSDMinus) &&
                    double.IsNaN(rubyLine.Points[i - 1].XSDMinus) && rubyLine.Points[i - 1].XTimeSDMinus == DateTime.MinValue)
            {
                yValue = rubyLine.Points[i - 1].YSDMinus;
                if (yValue - output.ChartYAxisMin > 0)
                    yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
                else
                    yValue = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(yValue - output.ChartYAxisMin));
                newPoint = new Point(xValue, yValue);
                line.Points.Add(newPoint);
            }
            else
            {
                if (double.IsNaN(rubyLine.Points[i - 1].YSDMinus) && (
                        !double.IsNaN(rubyLine.Points[i - 1].XSDMinus) || rubyLine.Points[i - 1].XTimeSDMinus != DateTime.MinValue))
                {
                    if (output.UseTime)
                    {
                        xValue = rubyLine.Points[i - 1].XTimeSDMinus.Ticks;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        xValue = rubyLine.Points[i - 1].XSDMinus;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                    }
                    newPoint = new Point(xValue, yValue);
                    line.Points.Add(newPoint);
                }
                else if (double.IsNaN(rubyLine.Points[i - 1].XSDMinus) &&
                    double.IsNaN(rubyLine.Points[i - 1].YSDMinus) && rubyLine.Points[i - 1].XTimeSDMinus == DateTime.MinValue)
                {
                    return null;
                }
                else if (!double.IsNaN(rubyLine.Points[i - 1].XSDMinus) && (
                        !double.IsNaN(rubyLine.Points[i - 1].YSDMinus) || rubyLine.Points[i - 1].XTimeSDMinus != DateTime.MinValue))
                {
                    if (output.UseTime)
                    {
                        xValue = rubyLine.Points[i - 1].XTimeSDMinus.Ticks;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        xValue = rubyLine.Points[i - 1].XSDMinus;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                    }
                    yValue = rubyLine.Points[i - 1].YSDMinus;
                    if (yValue - output.ChartYAxisMin > 0)
                        yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
                    else
                        yValue = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(yValue - output.ChartYAxisMin));
                    newPoint = new Point(xValue, yValue);
                    line.Points.Add(newPoint);
                }
            }


            // The closing corner returns to the line at point i-1. Together with point i, this
            // gives the four vertices that Polyline fills as a closed area.
            if (output.UseTime)
            {
                xValue = rubyLine.Points[i - 1].XTime.Ticks;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                xValue = rubyLine.Points[i - 1].X;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
            }

            yValue = rubyLine.Points[i - 1].Y;
            yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
            newPoint = new Point(xValue, yValue);
            line.Points.Add(newPoint);

            // Exactly four points mean a complete band; fewer mean a corner could not be formed,
            // and nothing is added.
            if (line.Points.Count == 4)
            {
                BackgroundCanvas.Children.Add(line);
                return line;
            }
            return null;
        }
        /// <summary>
        /// Mirror of DrawSDMinus that uses the plus deviation fields and point i-1's SDPlusColor,
        /// and names its polygon "MeasureLine_SDPlus". It has the same preconditions, corner order
        /// and null result.
        /// </summary>
        private Polyline DrawSDPlus(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue,
                                   double topMargin, double yMax, double yPixelPerValue, RubyLine rubyLine, int i, bool visibility)
        {
            // Both endpoints need some plus deviation, in Y, X or time, before any polygon is
            // built.
            if ((double.IsNaN(rubyLine.Points[i].YSDPlus) && double.IsNaN(rubyLine.Points[i].XSDPlus) && rubyLine.Points[i].XTimeSDPlus == DateTime.MinValue) 
                    || (double.IsNaN(rubyLine.Points[i-1].YSDPlus) && double.IsNaN(rubyLine.Points[i-1].XSDPlus) && rubyLine.Points[i-1].XTimeSDPlus == DateTime.MinValue))
                return null;

            Polyline line = new Polyline();
            line.Opacity = visibility ? 1 : 0;
            line.Stroke = new SolidColorBrush(rubyLine.Points[i - 1].SDPlusColor);
            line.Name = "MeasureLine_SDPlus";
            line.Fill = new SolidColorBrush(rubyLine.Points[i - 1].SDPlusColor);
            line.SetValue(Panel.ZIndexProperty, rubyLine.ZIndex);

            double xValue;
            if (output.UseTime)
            {
                xValue = rubyLine.Points[i].XTime.Ticks;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                xValue = rubyLine.Points[i].X;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
            }
            double yValue = rubyLine.Points[i].Y;
            yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
            Point newPoint = new Point(xValue, yValue);
            line.Points.Add(newPoint);

            // Worked Y-only band: points at Y 5 and 6 with YSDPlus 6 and 7, at 20 px per unit,
            // give corners 100, 120, 140 and 120 px above the baseline. That is a 20 px tall strip
            // following the line.
            if (!double.IsNaN(rubyLine.Points[i].YSDPlus) &&
                    double.IsNaN(rubyLine.Points[i].XSDPlus) && rubyLine.Points[i].XTimeSDPlus == DateTime.MinValue)
            {
                yValue = rubyLine.Points[i].YSDPlus;
                if (yValue - output.ChartYAxisMin > 0)
                    yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
                else
                    yValue = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(yValue - output.ChartYAxisMin));
                newPoint = new Point(xValue, yValue);
                line.Points.Add(newPoint);
            }
            else
            {
                // With only an X or time plus deviation, the corner slides horizontally at point
                // i's height.
                if (double.IsNaN(rubyLine.Points[i].YSDPlus) && (
                        !double.IsNaN(rubyLine.Points[i].XSDPlus) || rubyLine.Points[i].XTimeSDPlus != DateTime.MinValue))
                {
                    if (output.UseTime)
                    {
                        xValue = rubyLine.Points[i].XTimeSDPlus.Ticks;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        xValue = rubyLine.Points[i].XSDPlus;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                    }
                    newPoint = new Point(xValue, yValue);
                    line.Points.Add(newPoint);
                }
                else if (!double.IsNaN(rubyLine.Points[i].YSDPlus) && (
                    !double.IsNaN(rubyLine.Points[i].XSDPlus) || rubyLine.Points[i].XTimeSDPlus != DateTime.MinValue))
                {
                    // When both are given, the corner is offset in x and y together.
                    if (output.UseTime)
                    {
                        xValue = rubyLine.Points[i].XTimeSDPlus.Ticks;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        xValue = rubyLine.Points[i].XSDPlus;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                    }
                    yValue = rubyLine.Points[i].YSDPlus;
                    if (yValue - output.ChartYAxisMin > 0)
                        yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
                    else
                        yValue = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(yValue - output.ChartYAxisMin));
                    newPoint = new Point(xValue, yValue);
                    line.Points.Add(newPoint);
                }
            }


            // The second half of the polygon starts again from point i-1 on the line.
            if (output.UseTime)
            {
                xValue = rubyLine.Points[i - 1].XTime.Ticks;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                xValue = rubyLine.Points[i - 1].X;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
            }

            yValue = rubyLine.Points[i - 1].Y;
            yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));

            // Point i-1's plus corner is picked by similar tests; an unmatched case leaves the
            // polygon short of four points.
            if (!double.IsNaN(rubyLine.Points[i - 1].YSDPlus) &&
                    double.IsNaN(rubyLine.Points[i - 1].XSDPlus) && rubyLine.Points[i - 1].XTimeSDPlus == DateTime.MinValue)
            {
                yValue = rubyLine.Points[i - 1].YSDPlus;
                if (yValue - output.ChartYAxisMin > 0)
                    yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
                else
                    yValue = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(yValue - output.ChartYAxisMin));
                newPoint = new Point(xValue, yValue);
                line.Points.Add(newPoint);
            }
            else
            {
                if (double.IsNaN(rubyLine.Points[i - 1].YSDPlus) && (
                        !double.IsNaN(rubyLine.Points[i - 1].XSDPlus) || rubyLine.Points[i - 1].XTimeSDPlus != DateTime.MinValue))
                {
                    if (output.UseTime)
                    {
                        xValue = rubyLine.Points[i - 1].XTimeSDPlus.Ticks;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        xValue = rubyLine.Points[i - 1].XSDPlus;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                    }
                    newPoint = new Point(xValue, yValue);
                    line.Points.Add(newPoint);
                }
                else if (double.IsNaN(rubyLine.Points[i - 1].XSDPlus) &&
                    double.IsNaN(rubyLine.Points[i - 1].YSDPlus) && rubyLine.Points[i - 1].XTimeSDPlus == DateTime.MinValue)
                {
                    return null;
                }
                else if (!double.IsNaN(rubyLine.Points[i - 1].XSDPlus) && (
                        !double.IsNaN(rubyLine.Points[i - 1].YSDPlus) || rubyLine.Points[i - 1].XTimeSDPlus != DateTime.MinValue))
                {
                    if (output.UseTime)
                    {
                        xValue = rubyLine.Points[i - 1].XTimeSDPlus.Ticks;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        xValue = rubyLine.Points[i - 1].XSDPlus;
                        xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                    }
                    yValue = rubyLine.Points[i - 1].YSDPlus;
                    if (yValue - output.ChartYAxisMin > 0)
                        yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
                    else
                        yValue = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(yValue - output.ChartYAxisMin));
                    newPoint = new Point(xValue, yValue);
                    line.Points.Add(newPoint);
                }
            }


            // Closing vertex on the line at point i-1, completing the four-point outline.
            if (output.UseTime)
            {
                xValue = rubyLine.Points[i - 1].XTime.Ticks;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                xValue = rubyLine.Points[i - 1].X;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
            }

            yValue = rubyLine.Points[i - 1].Y;
            yValue = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (yValue - output.ChartYAxisMin));
            newPoint = new Point(xValue, yValue);
            line.Points.Add(newPoint);

            // A band is added and returned only when it has four points; the caller treats null as
            // nothing drawn.
            if (line.Points.Count == 4)
            {
                BackgroundCanvas.Children.Add(line);
                return line;
            }
            return null;
        }
        
        /// <summary>
        /// X-axis part of DrawAxis, used by UpdateLines: the axis line, dashed vertical grid lines,
        /// tick marks and tick labels. All of them are named so that the next UpdateLines removal
        /// finds them. The Y axis and both captions are not touched. Its own AxisVisibility checks
        /// gate the axis line, tick marks and labels, while grid lines depend only on DisableGrid.
        /// </summary>
        private void LDrawAxis(RubyOutput output, double margin, double leftMargin, double xMax, FormattedText sizeXAxis,
                              double topMargin, FormattedText xMaxValueSize, double lineHeight, double yMax, FormattedText sizeYAxis,
                              double xSteps, string timeFormat, double xPixelPerValue, double ySteps, double yPixelPerValue)
        {
            var chartColorBrush = new SolidColorBrush(output.ChartColor);
            // ZIndex 1100 places axis items above data elements with lower ZIndex values, such as
            // the target rings at i - 9000.
            const int ZIndex = 1100;

            Polyline xline = new Polyline();
            xline.Name = "XAxisCaption_Line";
            xline.Stroke = new SolidColorBrush(output.ChartColor);
            // The axis line sits at margin + topMargin + yMax + lineHeight, the same height where
            // lines put ChartYAxisMin.
            xline.Points.Add(
                new Point(margin + leftMargin + lineHeight, margin +topMargin + yMax + lineHeight));
            xline.Points.Add(
                new Point(margin + leftMargin + lineHeight + xMax, margin + topMargin + yMax + lineHeight));
            xline.SetValue(Panel.ZIndexProperty, ZIndex);
            if (output.AxisVisibility)
            {
                BackgroundCanvas.Children.Add(xline);
            }

            for (double i = 0; i <= xSteps; i++)
            {
                string captionValue = string.Empty;
                double pixelXPos = 0;

                if (output.UseTime)
                {
                    // Each tick is computed as the minimum plus i steps rather than by repeated
                    // addition, so rounding does not pile up. In time mode, i is cast to long
                    // before the multiplication.
                    var tempTime = output.ChartXAxisTimeMin.AddTicks((long) i*output.ChartXAxisTimeStep.Ticks);
                    captionValue = tempTime.ToString(timeFormat);

                    pixelXPos = xPixelPerValue*(tempTime.Subtract(output.ChartXAxisTimeMin).Ticks);
                }
                else
                {
                    var tempValue = output.ChartXAxisMin + (i*output.ChartXAxisStep);
                    captionValue = tempValue.ToString(CultureInfo.InvariantCulture);

                    pixelXPos = xPixelPerValue*(tempValue - output.ChartXAxisMin);
                }

                // The first tick lies on the Y axis, so it gets no grid line and no tick mark.
                if (i > 0)
                {
                    if (!output.DisableGrid)
                    {
                        Polyline xlinevalue = new Polyline();
                        xlinevalue.Name = "XAxisCaption_Line_" + i;
                        xlinevalue.SetValue(Panel.ZIndexProperty, ZIndex);
                        xlinevalue.Stroke = new SolidColorBrush(output.ChartColor);
                        xlinevalue.StrokeDashArray = new DoubleCollection {2};
                        // Grid lines run from the top of the plot down to margin + topMargin +
                        // yMax, stopping lineHeight above the X axis.
                        xlinevalue.Points.Add(new Point(margin + leftMargin + lineHeight + pixelXPos,
                                                        margin + topMargin + lineHeight));
                        xlinevalue.Points.Add(new Point(margin + leftMargin + lineHeight + pixelXPos,
                                                        margin + topMargin + yMax));

                        BackgroundCanvas.Children.Add(xlinevalue);
                    }

                    // Tick marks span 2 * lineHeight starting at the end of the grid line, so they
                    // cross the axis line centred on it.
                    Polyline xlinevaluenull = new Polyline();
                    xlinevaluenull.SetValue(Panel.ZIndexProperty, ZIndex);
                    xlinevaluenull.Stroke = new SolidColorBrush(output.ChartColor);
                    xlinevaluenull.Points.Add(new Point(margin + leftMargin + lineHeight + pixelXPos,
                                                        margin + topMargin + yMax));
                    xlinevaluenull.Points.Add(new Point(margin + leftMargin + lineHeight + pixelXPos,
                                                        margin + topMargin + yMax + lineHeight*2));
                    if (output.AxisVisibility) {
                        // A tick mark is named only when it is added, which is enough for
                        // UpdateLines to find it later.
                        xlinevaluenull.Name = "XAxisCaption_XLine_" + i;
                        BackgroundCanvas.Children.Add(xlinevaluenull);
                    }
                }

                var xCaptionControl = new Label
                                          {
                                              Content = captionValue,
                                              Foreground = chartColorBrush,
                                              Name = "XAxisCaption_" + i,
                                              Padding = new Thickness(0),
                                              Margin = new Thickness(0)
                                          };
                xCaptionControl.SetValue(Panel.ZIndexProperty, ZIndex);

                FormattedText ftCaption = GetTextSize(captionValue);
                if (output.UseTime)
                {
                    // Time labels turn -90 degrees about their top-left corner. Left moves back by
                    // half the text height to centre the text on the tick, and Top adds the text
                    // width so the rotated text fills the band starting 2 px below the tick.
                    xCaptionControl.SetValue(Canvas.LeftProperty, margin + leftMargin + lineHeight + pixelXPos - ftCaption.Height/2);
                    xCaptionControl.SetValue(Canvas.TopProperty,
                                             margin + 2 + topMargin + yMax + lineHeight*2 + ftCaption.Width);
                    xCaptionControl.SetValue(UIElement.RenderTransformProperty, new RotateTransform(-90));
                }
                else
                {
                    // Numeric labels lie flat and are centred horizontally under their tick.
                    xCaptionControl.SetValue(Canvas.LeftProperty,
                                             margin + leftMargin + lineHeight + pixelXPos - ftCaption.Width/2);
                    xCaptionControl.SetValue(Canvas.TopProperty, margin + topMargin + yMax + lineHeight*2);
                }

                if (output.AxisVisibility)
                {
                    BackgroundCanvas.Children.Add(xCaptionControl);
                }
            }
        }

        /// <summary>
        /// Full axis drawing: the X and Y captions, both axis lines, and for each step a dashed
        /// grid line, a tick mark crossing the axis and a label. Everything uses ChartColor at
        /// ZIndex 1100. Captions, axis lines, tick marks and labels are added only with
        /// AxisVisibility; grid lines follow DisableGrid alone.
        /// </summary>
        private void DrawAxis(RubyOutput output, double margin, double leftMargin, double xMax, FormattedText sizeXAxis,
                              double topMargin, FormattedText xMaxValueSize, double lineHeight, double yMax, FormattedText sizeYAxis,
                              double xSteps, string timeFormat, double xPixelPerValue, double ySteps, double yPixelPerValue)
        {
            var chartColorBrush = new SolidColorBrush(output.ChartColor);
            const int ZIndex = 1100;

            var captionControl = new Label
                                     {
                                         Content = output.XAxisCaption,
                                         Foreground = chartColorBrush,
                                         FontWeight = FontWeights.Bold,
                                         Name = "XAxisCaption",
                                         Padding = new Thickness(0),
                                         Margin = new Thickness(0)
                                     };
            captionControl.SetValue(System.Windows.Controls.Panel.ZIndexProperty, ZIndex);
            if (output.UseTime)
            {
                captionControl.SetValue(Canvas.LeftProperty, margin + leftMargin + xMax/2 - sizeXAxis.Width/2);
                // The X caption goes below the tick labels. Its top adds the reduced mHeight, the
                // space the labels used (their width when rotated in time mode, their height
                // otherwise), twice lineHeight and a margin.
                captionControl.SetValue(Canvas.TopProperty, margin + topMargin + mHeight + xMaxValueSize.Width + lineHeight*2 + margin);
            }
            else
            {
                captionControl.SetValue(Canvas.LeftProperty, margin + leftMargin + xMax/2 - sizeXAxis.Width/2);
                captionControl.SetValue(Canvas.TopProperty, margin + topMargin + mHeight + xMaxValueSize.Height + lineHeight*2 + margin);
            }

            if (output.AxisVisibility)
            {
                BackgroundCanvas.Children.Add(captionControl);
            }

            //Y-Achsen
            var yAxisCaptionControl = new Label
                                          {
                                              Content = output.YAxisCaption,
                                              Foreground = chartColorBrush,
                                              FontWeight = FontWeights.Bold,
                                              Name = "YAxisCaption",
                                              Padding = new Thickness(0),
                                              Margin = new Thickness(0)
                                          };
            yAxisCaptionControl.SetValue(Panel.ZIndexProperty, ZIndex);
            // The Y caption is rotated -90 degrees about its top-left corner at Left 0, so it
            // rises upward from its Top. Top at the plot's middle plus half the text width centres
            // it; yMax 213 and a 50 px caption give a Top 131.5 px below margin + topMargin.
            yAxisCaptionControl.SetValue(Canvas.LeftProperty, (double) (0));
            yAxisCaptionControl.SetValue(Canvas.TopProperty, margin + topMargin + yMax/2 + sizeYAxis.Width/2);
            yAxisCaptionControl.SetValue(UIElement.RenderTransformProperty, new RotateTransform(-90));

            if (output.AxisVisibility)
            {
                BackgroundCanvas.Children.Add(yAxisCaptionControl);
            }

            Polyline yline = new Polyline();
            yline.Name = "YAxisCaption_Line";
            yline.Stroke = new SolidColorBrush(output.ChartColor);
            // The Y axis runs at x = margin + leftMargin + lineHeight, from lineHeight below the
            // title band down to the X axis line.
            yline.Points.Add(new Point(margin + leftMargin + lineHeight, margin + topMargin + lineHeight));
            yline.Points.Add(
                new Point(margin + leftMargin + lineHeight, margin + topMargin + lineHeight + yMax));
            yline.SetValue(Panel.ZIndexProperty, ZIndex);
            if (output.AxisVisibility)
            {
                BackgroundCanvas.Children.Add(yline);
            }

            Polyline xline = new Polyline();
            xline.Name = "XAxisCaption_Line";
            xline.Stroke = new SolidColorBrush(output.ChartColor);
            xline.Points.Add(
                new Point(margin + leftMargin + lineHeight, margin + topMargin + yMax + lineHeight));
            xline.Points.Add(
                new Point(margin + leftMargin + lineHeight + xMax, margin + topMargin + yMax + lineHeight));
            xline.SetValue(Panel.ZIndexProperty, ZIndex);
            if (output.AxisVisibility)
            {
                BackgroundCanvas.Children.Add(xline);
            }

            // Tick, grid and label construction is the same as in LDrawAxis, with the same names,
            // so UpdateLines can replace these items one for one.
            for (double i = 0; i <= xSteps; i++)
            {
                string captionValue = string.Empty;
                double pixelXPos = 0;

                if (output.UseTime)
                {
                    var tempTime = output.ChartXAxisTimeMin.AddTicks((long) i*output.ChartXAxisTimeStep.Ticks);
                    captionValue = tempTime.ToString(timeFormat);

                    pixelXPos = xPixelPerValue*(tempTime.Subtract(output.ChartXAxisTimeMin).Ticks);
                }
                else
                {
                    var tempValue = output.ChartXAxisMin + (i*output.ChartXAxisStep);
                    captionValue = tempValue.ToString(CultureInfo.InvariantCulture);

                    pixelXPos = xPixelPerValue*(tempValue - output.ChartXAxisMin);
                }

                if (i > 0)
                {
                    if (!output.DisableGrid)
                    {
                        Polyline xlinevalue = new Polyline();
                        xlinevalue.Name = "XAxisCaption_Line_" + i;
                        xlinevalue.SetValue(Panel.ZIndexProperty, ZIndex);
                        xlinevalue.Stroke = new SolidColorBrush(output.ChartColor);
                        xlinevalue.StrokeDashArray = new DoubleCollection {2};
                        xlinevalue.Points.Add(new Point(margin + leftMargin + lineHeight + pixelXPos,
                                                        margin + topMargin + lineHeight));
                        xlinevalue.Points.Add(new Point(margin + leftMargin + lineHeight + pixelXPos,
                                                        margin + topMargin + yMax));

                        BackgroundCanvas.Children.Add(xlinevalue);
                    }

                    Polyline xlinevaluenull = new Polyline();
                    xlinevaluenull.SetValue(Panel.ZIndexProperty, ZIndex);
                    xlinevaluenull.Stroke = new SolidColorBrush(output.ChartColor);
                    xlinevaluenull.Points.Add(new Point(margin + leftMargin + lineHeight + pixelXPos,
                                                        margin + topMargin + yMax));
                    xlinevaluenull.Points.Add(new Point(margin + leftMargin + lineHeight + pixelXPos,
                                                        margin + topMargin + yMax + lineHeight*2));
                    if (output.AxisVisibility) {
                        xlinevaluenull.Name = "XAxisCaption_XLine_" + i;
                        BackgroundCanvas.Children.Add(xlinevaluenull);
                    }
                }

                var xCaptionControl = new Label
                                          {
                                              Content = captionValue,
                                              Foreground = chartColorBrush,
                                              Name = "XAxisCaption_" + i,
                                              Padding = new Thickness(0),
                                              Margin = new Thickness(0)
                                          };
                xCaptionControl.SetValue(Panel.ZIndexProperty, ZIndex);

                FormattedText ftCaption = GetTextSize(captionValue);
                if (output.UseTime)
                {
                    xCaptionControl.SetValue(Canvas.LeftProperty, margin + leftMargin + lineHeight + pixelXPos - ftCaption.Height/2);
                    xCaptionControl.SetValue(Canvas.TopProperty,
                                             margin + 2 + topMargin + yMax + lineHeight*2 + ftCaption.Width);
                    xCaptionControl.SetValue(UIElement.RenderTransformProperty, new RotateTransform(-90));
                }
                else
                {
                    xCaptionControl.SetValue(Canvas.LeftProperty,
                                             margin + leftMargin + lineHeight + pixelXPos - ftCaption.Width/2);
                    xCaptionControl.SetValue(Canvas.TopProperty, margin + topMargin + yMax + lineHeight*2);
                }

                if (output.AxisVisibility)
                {
                    BackgroundCanvas.Children.Add(xCaptionControl);
                }
            }

            // Y ticks use min + i * step, and each sits scale * (value - min) above the baseline.
            // With step 2.5 at 20 px per unit, that is 50 px per step.
            for (double i = 0; i <= ySteps; i++)
            {
                double tempValue = output.ChartYAxisMin + (i*output.ChartYAxisStep);
                string captionValue = tempValue.ToString(CultureInfo.InvariantCulture);
                double pixelYPos = yPixelPerValue*(tempValue - output.ChartYAxisMin);

                if (i > 0)
                {
                    if (!output.DisableGrid)
                    {
                        Polyline ylinevalue = new Polyline();
                        ylinevalue.Name = "YAxisCaption_Line_" + i;
                        ylinevalue.SetValue(Panel.ZIndexProperty, ZIndex);
                        ylinevalue.Stroke = new SolidColorBrush(output.ChartColor);
                        ylinevalue.StrokeDashArray = new DoubleCollection {2};
                        // Horizontal grid lines span the full plot width xMax at each tick height.
                        ylinevalue.Points.Add(new Point(margin + leftMargin + lineHeight,
                                                        margin + topMargin + lineHeight + yMax - pixelYPos));
                        ylinevalue.Points.Add(new Point(margin + leftMargin + lineHeight + xMax,
                                                        margin + topMargin + lineHeight + yMax - pixelYPos));

                        BackgroundCanvas.Children.Add(ylinevalue);
                    }
                    Polyline ylinevaluenull = new Polyline();
                    ylinevaluenull.SetValue(Panel.ZIndexProperty, ZIndex);
                    ylinevaluenull.Stroke = new SolidColorBrush(output.ChartColor);
                    // Y tick marks reach lineHeight to either side of the Y axis.
                    ylinevaluenull.Points.Add(new Point(margin + leftMargin + lineHeight - lineHeight,
                                                        margin + topMargin + lineHeight + yMax - pixelYPos));
                    ylinevaluenull.Points.Add(new Point(margin + leftMargin + lineHeight + lineHeight,
                                                        margin + topMargin + lineHeight + yMax - pixelYPos));
                    if (output.AxisVisibility) {
                        ylinevaluenull.Name = "YAxisCaption_YLine_" + i;
                        BackgroundCanvas.Children.Add(ylinevaluenull);
                    }
                }

                var yCaptionControl = new Label
                                          {
                                              Content = captionValue,
                                              Foreground = chartColorBrush,
                                              Name = "YAxisCaption_" + i,
                                              Padding = new Thickness(0),
                                              Margin = new Thickness(0)
                                          };

                FormattedText ftCaption = GetTextSize(captionValue);
                yCaptionControl.SetValue(Panel.ZIndexProperty, ZIndex);
                // Labels end 5 px left of margin + leftMargin, right-aligned in the space reserved
                // for the widest label, and vertically centred on their tick.
                yCaptionControl.SetValue(Canvas.LeftProperty, margin + leftMargin - ftCaption.Width - margin);
                yCaptionControl.SetValue(Canvas.TopProperty,
                                         margin + topMargin + lineHeight + yMax - pixelYPos - ftCaption.Height/2);
                if (output.AxisVisibility)
                {
                    BackgroundCanvas.Children.Add(yCaptionControl);
                }
            }
        }

        /// <summary>
        /// Draws eleven concentric ellipses around the data point (0, 0) for the target type
        /// currently set in ProviderFactory's target provider, plus numbers in rings one to eight.
        /// Sizes come from Calc and are divided by 20 for radii and by 10 for the ring distance.
        /// Rings sit at ZIndex i - 9000, below every other element drawn here.
        /// </summary>
        private void CreateTarget(RubyOutput output, double margin, double leftMargin, double topMargin, double lineHeight, double xMax,
            double yMax, double xPixelPerValue, double yPixelPerValue)
        {
            // Get committed target type
            Target targetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            double firstBlackNumberTargetSize = Calc.getFirstBlackNumberTargetSize(targetType) / 2;
            Kaliber kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            double kaliberSize = Calc.getKaliberSize(kaliber);
            bool firstBlackNumberTargetBlack = false;
            int counter = 0;

            SolidColorBrush redColor = Brushes.Black;
            redColor.Freeze();

            double blackTargetSize = Calc.getBlackTargetSize(targetType) / 2;

            for (int i = 1; i <= 11; i++)
            {
                // Each ring's box spans -radius to radius in data units and uses the downward Y
                // mapping of shapes. Its width is therefore 2 * radius * x scale and its height 2
                // * radius * y scale.
                double radius = Calc.getMaxRadius(i, targetType) / 20;
                double distance = Calc.getDistance(targetType) / 10;
                Ellipse circle = new Ellipse();
                circle.Name = "TargetEllipse_" + counter;

                double xValue = -radius;
                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                double yValue = -radius;
                yValue = margin + topMargin + (lineHeight * 2) + (yPixelPerValue * (yValue - output.ChartYAxisMin));
                circle.SetValue(Canvas.LeftProperty, xValue);
                circle.SetValue(Canvas.TopProperty, yValue);
                circle.SetValue(System.Windows.Controls.Panel.ZIndexProperty, i - 9000);

                double boundxValue = margin + leftMargin + lineHeight + (xPixelPerValue * (-radius - output.ChartXAxisMin));
                double boundxValue2 = margin + leftMargin + lineHeight + (xPixelPerValue * (radius - output.ChartXAxisMin));

                double boundyValue = margin + topMargin + (lineHeight * 2) + (yPixelPerValue * (-radius - output.ChartYAxisMin));
                double boundyValue2 = margin + topMargin + (lineHeight * 2) + (yPixelPerValue * (radius - output.ChartYAxisMin));

                // When the Width and Height properties aren't explicity set, they
                // default to NaN, which means "automatically size yourself."
                circle.Width = boundxValue2 - boundxValue;
                circle.Height = boundyValue2 - boundyValue;

                // The outline is white for rings with a radius below blackTargetSize and black for
                // the others.
                circle.Stroke = (blackTargetSize > radius) ? Brushes.White : Brushes.Black;
                // Only the first ring, in loop order, whose radius does not exceed
                // firstBlackNumberTargetSize gets a black fill; the flag stops later ones. Later
                // rings have no fill and draw over it with higher ZIndex, so the black shows
                // through them.
                if (firstBlackNumberTargetSize >= radius && !firstBlackNumberTargetBlack)
                {
                    if (!firstBlackNumberTargetBlack)
                        circle.Fill = new SolidColorBrush(Colors.Black);
                    
                    circle.Fill = redColor;
                    firstBlackNumberTargetBlack = true;
                }
                // For the default Target value, rings 10 and 11 get a white fill over whatever
                // lies beneath them.
                if (i >= 10 && targetType == default(Target)) circle.Fill = Brushes.White; 

                BackgroundCanvas.Children.Add(circle);

                // Circle number
                if (i <= 8)
                {
                    // Number size is the pixel height of half a ring distance. A distance of 8 at
                    // 2 px per unit gives a font size of 8.
                    double yStart = (-radius) ;
                    yStart = margin + topMargin + (lineHeight * 2) + (yPixelPerValue * (yStart - output.ChartYAxisMin));

                    double yEnd = (-radius + (distance / 2));
                    yEnd = margin + topMargin + (lineHeight * 2) + (yPixelPerValue * (yEnd - output.ChartYAxisMin));

                    double fontHeight = yEnd - yStart;
                    // Numbers are white inside the black-filled range and black outside it.
                    Brush fontColor = (firstBlackNumberTargetSize >= radius) ? Brushes.White : Brushes.Black;

                    Label labelText = new Label();
                    labelText = new Label
                                    {
                                        Content = i + "",
                                        FontSize = fontHeight,
                                        Foreground = fontColor,
                                        Name = "TargetText_" + i + "_" + (i + 1),
                                        Padding = new Thickness(0),
                                        Margin = new Thickness(0),
                                        HorizontalContentAlignment = HorizontalAlignment.Left,
                                        VerticalContentAlignment = VerticalAlignment.Top
                                    };

                    // The number is measured once per ring, and the size is used to centre all
                    // four copies.
                    FormattedText ftext = new FormattedText(i + "", CultureInfo.CurrentCulture,
                                                            System.Windows.FlowDirection.LeftToRight,
                                                            new Typeface(labelText.FontFamily.FamilyNames.First().Value),
                                                            fontHeight, fontColor);

                    // Four copies per ring, at left, right, top and bottom of the centre. Each
                    // sits half a ring distance inside the ring's edge, on the horizontal or
                    // vertical line through the origin.
                    for (int pos = 0; pos < 4; pos++)
                    {
                        labelText = new Label
                                        {
                                            Content = i + "",
                                            FontSize = fontHeight,
                                            Foreground = fontColor,
                                            Name = "TargetText_" + i + "_" + (i + 1),
                                            Padding = new Thickness(0),
                                            Margin = new Thickness(0),
                                            HorizontalContentAlignment = HorizontalAlignment.Left,
                                            VerticalContentAlignment = VerticalAlignment.Top
                                        };
                        labelText.SetValue(System.Windows.Controls.Panel.ZIndexProperty, i - 9000);
                        switch (pos)
                        {
                            case 0:
                                xValue = (-radius + (distance / 2));
                                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                                yValue = 0;
                                yValue = margin + topMargin + (lineHeight * 2) + (yPixelPerValue * (yValue - output.ChartYAxisMin));
                                labelText.SetValue(Canvas.LeftProperty, xValue - ftext.Width/2);
                                labelText.SetValue(Canvas.TopProperty, yValue - ftext.Height/2);
                                break;
                            case 1:
                                xValue = (radius - (distance / 2));
                                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                                yValue = 0;
                                yValue = margin + topMargin + (lineHeight * 2) + (yPixelPerValue * (yValue - output.ChartYAxisMin));

                                labelText.SetValue(Canvas.LeftProperty, xValue - ftext.Width/2);
                                labelText.SetValue(Canvas.TopProperty, yValue - ftext.Height/2);
                                break;
                            case 2:
                                xValue = 0;
                                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                                yValue = (-radius + (distance / 2));
                                yValue = margin + topMargin + (lineHeight * 2) + (yPixelPerValue * (yValue - output.ChartYAxisMin));

                                labelText.SetValue(Canvas.LeftProperty, xValue - ftext.Width/2);
                                labelText.SetValue(Canvas.TopProperty, yValue - ftext.Height/2);
                                break;
                            case 3:
                                xValue = 0;
                                xValue = margin + leftMargin + lineHeight + (xPixelPerValue * (xValue - output.ChartXAxisMin));
                                yValue = (radius - (distance / 2));
                                yValue = margin + topMargin + (lineHeight * 2) + (yPixelPerValue * (yValue - output.ChartYAxisMin));

                                labelText.SetValue(Canvas.LeftProperty, xValue - ftext.Width/2);
                                labelText.SetValue(Canvas.TopProperty, yValue - ftext.Height/2);
                                break;
                        }

                        BackgroundCanvas.Children.Add(labelText);
                    }
                }
            }
        }

        /// <summary>
        /// Measures text with the default Label font family, the current culture and left-to-right
        /// flow. The size is fontSize, or the default Label font size when it is 0. Callers use
        /// only Width and Height, to reserve space and to centre labels. The Label built here is
        /// never added to the canvas.
        /// </summary>
        private FormattedText GetTextSize(string txt, double fontSize = 0, bool bold = false)
        {
            double CURRENT_FONT_SIZE = fontSize == 0 ? new Label().FontSize : fontSize;

            var theLabel = new Label
                               {
                                   Content = txt, FontSize = CURRENT_FONT_SIZE, Name = "Test_Textbox",
                                   Padding = new Thickness(0), Margin = new Thickness(0)
                               };
            if (bold)
                theLabel.FontWeight = FontWeights.Bold;

            // Even very long text mesures height according to font size - Width = Any Wrapping Width
            return new FormattedText(theLabel.Content.ToString(),
                                     CultureInfo.CurrentCulture,
                                     System.Windows.FlowDirection.LeftToRight,
                                     new Typeface(
                                         theLabel.FontFamily.FamilyNames.First().Value),
                                     theLabel.FontSize,
                                     theLabel.Foreground);
        }

        /// <summary>
        /// Every size change triggers a full rebuild with everything visible; playback is not
        /// restarted.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitControl(mOutput);
        }

        #region Big/Small Changing
        /// <summary>
        /// Each release flips IsBig. The matching event is raised only when a handler is attached,
        /// but the flag changes either way.
        /// </summary>
        private void LineChartControl_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsBig)
            {
                IsBig = false;
                if (MakeSmallEvent != null)
                    MakeSmallEvent(this, null);
            }
            else
            {
                IsBig = true;
                if (MakeBigEvent != null)
                    MakeBigEvent(this, null);
            }
        }
        #endregion

        #region Animation Player
        #region Vars
        /// <summary>
        /// Working dimensions: set from the control size, made square when required, then reduced
        /// by each layout pass to the plot size.
        /// </summary>
        private double mWidth;
        private double mHeight;
        /// <summary>
        /// Holds all show and hide steps of the current drawing and is replaced on every
        /// InitControl.
        /// </summary>
        private Storyboard mStoryboard;
        private Button mPlayButton;
        /// <summary>
        /// Recreated empty on each InitControl.
        /// </summary>
        private Dictionary<double, List<Shape>> mAnimateControls;
        /// <summary>
        /// The last output given to InitControl or UpdateLines; resize, Play and Stop redraw from
        /// it.
        /// </summary>
        private RubyOutput mOutput = null;
        #endregion

        /// <summary>
        /// A Play call while not playing first rebuilds the chart with its data at opacity 0. The
        /// storyboard built during that rebuild then reveals each element at its own time, and
        /// mPlayButton now refers to the button that rebuild created. Seeking to 0 before Begin
        /// starts the timeline from its start; exceptions from Begin are ignored.
        /// </summary>
        public void Play()
        {
            if (!IsPlaying)
                InitControl(mOutput, false);

            IsPlaying = true;

            mPlayButton.Content = "Stop";
            mPlayButton.Background = Brushes.Red;
            mStoryboard.Seek(TimeSpan.FromSeconds(0), TimeSeekOrigin.BeginTime);
            try
            {
                mStoryboard.Begin();
            }
            catch
            {}
        }

        /// <summary>
        /// Stops the storyboard and clears IsPlaying; with no storyboard, IsPlaying is left as it
        /// is. Unless noinit is true, the chart is rebuilt visible, which also replaces the
        /// storyboard and the button.
        /// </summary>
        public void Stop(bool noinit = false)
        {
            if(mStoryboard != null)
            {
                mStoryboard.Stop();
                IsPlaying = false;
            }
            if (noinit) return;
            InitControl(mOutput);
        }

        /// <summary>
        /// Runs when the storyboard's timeline ends, so playback finishes with a visible rebuild
        /// through Stop.
        /// </summary>
        void mStoryboard_Completed(object sende, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Unhooking Completed from the old storyboard stops it from calling Stop once it has been
        /// replaced.
        /// </summary>
        private void CreateStoryboard()
        {
            if (mStoryboard != null)
            {
                mStoryboard.Completed -= new EventHandler(mStoryboard_Completed);
                mStoryboard = null;
            }

            mStoryboard = new Storyboard();
            mStoryboard.Completed += new EventHandler(mStoryboard_Completed);
        }

        /// <summary>
        /// Adds a 1 ms opacity animation to 0 that begins starttime ms into the storyboard, acting
        /// as a step that makes the element vanish. After it ends, the element keeps opacity 0
        /// until the storyboard is stopped. Nothing is added while mStoryboard is null.
        /// </summary>
        private void CreateHideAnimation(Shape shape, double starttime)
        {
            if (mStoryboard == null) return;
            DoubleAnimation ani = new DoubleAnimation()
                                      {
                                          To = 0,
                                          Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                                          BeginTime = TimeSpan.FromMilliseconds(starttime)
                                      };
            Storyboard.SetTarget(ani, shape);
            Storyboard.SetTargetProperty(ani, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(ani);
        }

        /// <summary>
        /// The reveal counterpart: a 1 ms step to opacity 1 at starttime ms. It undoes the 0
        /// opacity that Play's hidden rebuild gave the element.
        /// </summary>
        private void CreateShowAnimation(Shape shape, double starttime)
        {
            if (mStoryboard == null) return;
            DoubleAnimation ani = new DoubleAnimation
                                      {
                                          To = 1,
                                          Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                                          BeginTime = TimeSpan.FromMilliseconds(starttime)
                                      };
            Storyboard.SetTarget(ani, shape);
            Storyboard.SetTargetProperty(ani, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(ani);
        }

        /// <summary>
        /// Overload for Image elements, which are not Shapes; it adds the same 1 ms step to opacity
        /// 0.
        /// </summary>
        private void CreateHideAnimation(Image shape, double starttime)
        {
            if (mStoryboard == null) return;
            DoubleAnimation ani = new DoubleAnimation()
                                      {
                                          To = 0,
                                          Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                                          BeginTime = TimeSpan.FromMilliseconds(starttime)
                                      };
            Storyboard.SetTarget(ani, shape);
            Storyboard.SetTargetProperty(ani, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(ani);
        }

        /// <summary>
        /// Overload for Image elements that adds the 1 ms reveal step to opacity 1.
        /// </summary>
        private void CreateShowAnimation(Image shape, double starttime)
        {
            if (mStoryboard == null) return;
            DoubleAnimation ani = new DoubleAnimation
                                      {
                                          To = 1,
                                          Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                                          BeginTime = TimeSpan.FromMilliseconds(starttime)
                                      };
            Storyboard.SetTarget(ani, shape);
            Storyboard.SetTargetProperty(ani, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(ani);
        }

        /// <summary>
        /// Overload for the text labels of shapes and images; it hides them with the same step.
        /// </summary>
        private void CreateHideAnimation(Label label, double starttime)
        {
            if (mStoryboard == null) return;
            DoubleAnimation ani = new DoubleAnimation()
            {
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };
            Storyboard.SetTarget(ani, label);
            Storyboard.SetTargetProperty(ani, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(ani);
        }

        /// <summary>
        /// Overload for the text labels; it reveals them at starttime so they appear together with
        /// their shape or image.
        /// </summary>
        private void CreateShowAnimation(Label label, double starttime)
        {
            if (mStoryboard == null) return;
            DoubleAnimation ani = new DoubleAnimation
            {
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };
            Storyboard.SetTarget(ani, label);
            Storyboard.SetTargetProperty(ani, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(ani);
        }
        #endregion
    }
}
