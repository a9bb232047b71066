/*
 * Draws a chart described by a RubyOutput onto WPF canvases: axes with tick labels and a dashed
 * grid, data polylines with optional SD bands, rectangles, ellipses and images with fitted text,
 * and, on resize, a set of target rings. InitControl measures the control and resets the animation
 * state. DrawChart then derives the margins and the pixel-per-value scales and calls the drawing
 * methods in a fixed order. It caches those scales in fields that MovePoint reuses to place a
 * cursor on ForegroundCanvas. With animation enabled, line segments become point key frames and
 * shapes become opacity steps on one Storyboard, which Play, Break and Stop drive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BE.Events;
using Petzold.AnimationExtensions;
using ShotAnalyzer.BE.Ruby;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.Charts
{
    /// <summary>
    /// Interaction logic for LineChartControl.xaml
    /// </summary>
    public partial class LineChartControl
    {
        /// <summary>
        /// MakeBigEvent is raised with null arguments when a left-button release switches IsBig
        /// from false to true, and MakeSmallEvent when it switches back. The handler itself only
        /// flips the flag.
        /// </summary>
        public event MakeBig MakeBigEvent;
        public event MakeSmall MakeSmallEvent;


        /// <summary>
        /// Working drawing size in pixels. InitControl loads it from the control's size and
        /// DrawChart subtracts margins from it in place, so after a draw it holds the plot area.
        /// DrawAxis reads mHeight at that point to place the X caption below the tick labels.
        /// </summary>
        double mHeight;
        double mWidth;
        /// <summary>
        /// Copies of the layout from the most recent DrawChart, kept so that MovePoint can map a
        /// cursor into the same pixel space without redrawing. They stay at zero until a chart with
        /// a non-null output and a positive size has been drawn.
        /// </summary>
        double pointMargin;
        double pointLeftMargin;
        double pointTopMargin;
        double pointLineHeight;
        double pointXPixelPerValue;
        double pointYPixelPerValue;
        double pointYMax;

        //animation
       private  Storyboard mStoryboard;
       /// <summary>
       /// Raised with empty event arguments after the SizeChanged handler has finished redrawing.
       /// </summary>
       public event ChartResize OnResizeFinish; 
        /// <summary>
        /// Play/Stop toggle, rebuilt on every InitControl whose output has UseAnimation. A new
        /// button always starts with the text Play, which is how the redraw in Stop resets its
        /// caption.
        /// </summary>
        Button mPlayButton;
        Dictionary<double, List<Shape>> mAnimateControls;
        /// <summary>
        /// Pooled polyline that currently receives key frames. CreateKeyFrameAnimationPoints always
        /// appends to the animation stored under this key, so DrawLines must point it at the right
        /// pool entry before adding frames.
        /// </summary>
        Polyline mActPolyLine = null;
        /// <summary>
        /// Eight pooled polylines, each paired with its own point key-frame animation. DrawLines
        /// uses the visible-line counter, which starts at 1, as the index. The first visible line
        /// therefore animates pool entry 1, and an eighth visible line makes ElementAt throw, which
        /// InitControl logs.
        /// </summary>
        Dictionary<Polyline, PointCollectionAnimationUsingKeyFrames> mKeyFrameList = null;
        /// <summary>
        /// Copied from output.Number on each InitControl that gets past the size and null checks.
        /// </summary>
        public int Number { get; set; }
        public bool IsBig { get; set; }
        /// <summary>
        /// IsPlaying is true between Play and Stop. IsBreaking marks a paused storyboard so that
        /// the next Play resumes instead of restarting.
        /// </summary>
        public bool IsPlaying { get; set; }
        public bool IsBreaking { get; set; }
        /// <summary>
        /// When true, DrawLines skips the SD bands and a resize empties the stored output's Lines
        /// before redrawing.
        /// </summary>
        public bool IsOnlineFeedback { get; set; }
        public bool UseAnimation { get; set; }
        public bool AutoRunAnimation { get; set; }
        /// <summary>
        /// Both indices are set to -1 by the constructor.
        /// </summary>
        public int CurrentPointIndex { get; set; }
        public int CurrentLineIndex { get; set; }
        /// <summary>
        /// Separate from mOutput. MovePoint reads its axis minima and its DrawTarget flag, and
        /// InitControl adopts it as mOutput only when called with useInternalRubyOutput, so it must
        /// be set before either use.
        /// </summary>
        public RubyOutput RubyOutput { get; set; }

        /// <summary>
        /// Snapshot of the layout values computed by DrawChart. DrawAxis reads LXMax from here, so
        /// DrawChart assigns these before it calls DrawAxis.
        /// </summary>
        private double LMargin { get; set; }
        private double LLeftMargin { get; set; }
        private double LTopMargin { get; set; }
        private double LLineHeight { get; set; }
        private double LXMax { get; set; }
        private double LYMax { get; set; }
        private double LXPixelPerValue { get; set; }
        private double LYPixelPerValue { get; set; }
        private FormattedText LXMaxValueSize { get; set; }
        private FormattedText LSizeYAxis { get; set; }
        private FormattedText LSizeXAxis { get; set; }
        private double LXSteps { get; set; }
        private double LYSteps { get; set; }
        private string LTimeFormat { get; set; }

        /// <summary>
        /// Output last passed to InitControl. Update, the resize handler, Play and Stop all redraw
        /// from it.
        /// </summary>
        RubyOutput mOutput;
        /// <summary>
        /// Calls InitControl with no output, so only the canvas clear and the null assignment take
        /// effect; the size check or the null check returns before anything is drawn.
        /// </summary>
        public LineChartControl()
        {
            InitializeComponent();
            CurrentPointIndex = -1;
            CurrentLineIndex = -1;
            InitControl(null, true, false, false);
        }

        /// <summary>
        /// Entry point for every redraw. It clears the main canvas, records the output, measures
        /// the control, rebuilds the animation pool and storyboard when needed, and then draws.
        /// visibility becomes the initial opacity of lines, shapes and images; false hides them
        /// until show animations run. resize is passed on so that the target is drawn only on
        /// resize-driven redraws.
        /// </summary>
        public void InitControl(RubyOutput output, bool visibility = true, bool resize = false, bool useInternalRubyOutput = false)
        {
            // The canvas is cleared first, so an early return below still leaves it empty.
            // BackgroundCanvasBack, which holds the target, is cleared only by CreateTarget.
            BackgroundCanvas.Children.Clear();

            // In this mode the RubyOutput property is adopted as the stored output and the method
            // returns without measuring or drawing.
            if (useInternalRubyOutput)
            {
                mOutput = RubyOutput;
                return;
            }

            mOutput = output;
            // Before layout ActualWidth is 0, so the explicit Width is used instead. The int cast
            // drops fractions: a Width of 400.7 gives 400.
            mWidth = (int)(ActualWidth == 0 ? Width : ActualWidth);
            mHeight = (int)(ActualHeight == 0 ? Height : ActualHeight);

            // A control that has not been measured, or has no area, stays empty. The stored output
            // is kept for the next SizeChanged redraw.
            if (mWidth <= 0 || mHeight <= 0)
                return;

            if (output == null)
                return;

            try
            {
                Number = output.Number;

                IsPlaying = false;
                IsBreaking = false;

                BackgroundCanvasBack.Background = new SolidColorBrush(Colors.White);

                UseAnimation = output.UseAnimation;

                // The dictionary is replaced by a fresh empty one on every draw.
                if (mAnimateControls != null)
                {
                    mAnimateControls.Clear();
                    mAnimateControls = null;
                }

                mAnimateControls = new Dictionary<double, List<Shape>>();

                // Builds a fresh pool of eight polylines, each with an empty key-frame animation,
                // so frames from an earlier draw never carry over. The loop runs i = 1..8 and,
                // with pNo = 1, names them P2 to P9.
                if (UseAnimation)
                {
                    mKeyFrameList = new Dictionary<Polyline, PointCollectionAnimationUsingKeyFrames>();

                    var pNo = 1;
                    for (int i = 1; i <= 8; i++)
                    {
                        var pLine = new Polyline
                        {
                            Name = "P" + (i + pNo).ToString(CultureInfo.InvariantCulture),
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            StrokeEndLineCap = PenLineCap.Round,
                            StrokeStartLineCap = PenLineCap.Round,
                            StrokeLineJoin = PenLineJoin.Round
                        };

                        mKeyFrameList.Add(pLine, new PointCollectionAnimationUsingKeyFrames());

                    }
                    // The first pool entry is the default target until DrawLines selects one per
                    // line.
                    mActPolyLine = mKeyFrameList.ElementAt(0).Key;

                    // The storyboard must exist before DrawChart runs. DrawShape and DrawImage add
                    // opacity animations to it while drawing, and DrawLines adds the key-frame
                    // animations at the end.
                    CreateStoryboard();
                }

                // Makes the drawing area square by shrinking the larger side before any margin is
                // taken off; 600 by 400 becomes 400 by 400.
                if (output.AspectRatioEqual)
                {
                    if (mHeight < mWidth)
                        mWidth = mHeight;
                    else
                        mHeight = mWidth;
                }

                // The chart is drawn first and the hidden button is then appended last to the
                // canvas children.
                DrawChart(output, visibility, resize);
                // The button position uses ActualWidth, not the reduced mWidth, so in
                // AspectRatioEqual mode it stays at the control's right edge.
                AddAnimationButton(output);
            }
            catch (Exception oe)
            {
                // Any failure while drawing is logged and swallowed, so the canvas may hold only
                // the elements added before the exception.
                ProviderFactory.Instance.LoggerProvider.Log(oe);
            }

        }

        /// <summary>
        /// Appends to the animation of mActPolyLine a linear key frame at duration milliseconds
        /// from the storyboard start, using the Points of end as the frame value.
        /// </summary>
        private void CreateKeyFrameAnimationPoints(Polyline end, double duration)
        {
            var aniPoints = new LinearPointCollectionKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration)),
                Value = end.Points
            };
            mKeyFrameList[mActPolyLine].KeyFrames.Add(aniPoints);
        }

        /// <summary>
        /// The first argument is the pooled polyline being animated and the second is the segment
        /// just built. The pooled line takes the segment's stroke and points, so it already shows
        /// the latest segment before the storyboard runs, and then the key frame is appended.
        /// </summary>
        private void AddLineToListPoint(Polyline seg, Polyline myLine, double duration)
        {
            seg.Stroke = myLine.Stroke;
            seg.Points = myLine.Points;
            CreateKeyFrameAnimationPoints(myLine, duration);
        }

        /// <summary>
        /// Only outputs with UseAnimation get a button. It is placed at the top right with Left =
        /// ActualWidth - 35 - 5, which is 460 for a 500-pixel control. FindResource throws when the
        /// RoundedButton style cannot be found, and InitControl's catch logs that.
        /// </summary>
        private void AddAnimationButton(RubyOutput output)
        {
            if (!output.UseAnimation)
                return;
            mPlayButton = new Button();
            mPlayButton.Name = "AnimationButton";
            mPlayButton.Click += animationBtn_Click;
            mPlayButton.Content = "Play";
            mPlayButton.Width = 35;
            mPlayButton.Height = 20;
            mPlayButton.FontSize = 12;
            mPlayButton.Margin = new Thickness(2, 2, 1, 1);
            mPlayButton.Foreground = Brushes.White;
            mPlayButton.Background = new SolidColorBrush(Colors.DarkGreen);
            mPlayButton.BorderBrush = new SolidColorBrush(Color.FromArgb(149, 255, 255, 255));
            mPlayButton.Style = FindResource("RoundedButton") as Style;

            // The button starts hidden; Play and Stop change its text and colour but not its
            // visibility.
            mPlayButton.Visibility = Visibility.Hidden;

            mPlayButton.SetValue(Canvas.TopProperty, 0.0);
            mPlayButton.SetValue(Canvas.LeftProperty, ActualWidth - mPlayButton.Width - 5);
            BackgroundCanvas.Children.Add(mPlayButton);
        }

        /// <summary>
        /// Chooses Play or Stop from IsPlaying. A paused storyboard still has IsPlaying true, so
        /// clicking then stops it rather than resuming it.
        /// </summary>
        private void animationBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsPlaying)
                Play();
            else
                Stop();
        }

        /// <summary>
        /// Computes the layout and draws the chart. It reserves a title strip at the top, room at
        /// the bottom for the X caption and tick labels, and room on the left for the rotated Y
        /// caption and the Y labels. It derives pixels per value for both axes, stores the results
        /// in fields, and then draws axes, lines, images, shapes and, on resize, the target. mWidth
        /// and mHeight are reduced in place, so it must run once per measurement made in
        /// InitControl.
        /// </summary>
        private void DrawChart(RubyOutput output, bool visibility = true, bool resize = false)
        {
            var lstTimer = new List<long>();
            // Outer gap in pixels, taken off every side and reused between labels and the plot.
            const double margin = 5;
            var chartColor = new SolidColorBrush(output.ChartColor);
            double bottomMargin = 0;
            double topMargin = 0;
            double leftMargin = 0;

            var l = new Label();
            // A throwaway Label supplies the default font size, and the title uses 1.5 times it; a
            // size of 12 gives 18.
            double fontSize = l.FontSize;

            fontSize = fontSize * 1.5;

            // Removes the outer gap on both sides; a 500 by 300 area becomes 490 by 290.
            mWidth -= (margin * 2);
            mHeight -= (margin * 2);

            // The title height goes into topMargin and the X caption height into bottomMargin.
            var sizeTitle = GetTextSize(output.Title, fontSize, true);
            topMargin += sizeTitle.Height;

            var sizeXAxis = GetTextSize(output.XAxisCaption, 0, true);
            bottomMargin += sizeXAxis.Height;

            // The Y caption is drawn rotated by -90 degrees, so it takes its text height, not its
            // width, from the left side.
            var sizeYAxis = GetTextSize(output.YAxisCaption, 0, true);
            leftMargin += sizeYAxis.Height;

            // Number of Y step intervals, which may be fractional. Min 0, max 100 and step 20 give
            // 5, and the label loops using <= then draw 0 to 100. A max of 95 gives 4.75, and the
            // last label is 80. ChartYAxisStep must be non-zero, otherwise the ratio is infinite
            // and the later loops do not terminate.
            var ySteps = ((output.ChartYAxisMax - output.ChartYAxisMin) / output.ChartYAxisStep);

            FormattedText xMaxValueSize = null;
            double xSteps;
            string timeFormat = string.Empty;

            // Numeric X labels are horizontal, so the height of the widest label plus the gap goes
            // into bottomMargin. The widest label is found by measuring every value from
            // ChartXAxisMin in ChartXAxisStep increments.
            if (!output.UseTime)
            {
                xSteps = ((output.ChartXAxisMax - output.ChartXAxisMin) / output.ChartXAxisStep);
                xMaxValueSize = GetTextSize(output.ChartXAxisMin.ToString(CultureInfo.InvariantCulture));
                for (double ix = 0; ix <= xSteps; ix++)
                {
                    var d = output.ChartXAxisMin + (ix  * output.ChartXAxisStep);
                    var xVal = GetTextSize(d.ToString(CultureInfo.InvariantCulture));
                    if (xVal.Width > xMaxValueSize.Width)
                        xMaxValueSize = xVal;
                }

                bottomMargin += xMaxValueSize.Height + margin;
            }
            else
            {
                // Step count in ticks, using integer division: a 10 s span with a 2 s step gives
                // 5, and a 9 s span gives 4. A zero ChartXAxisTimeStep throws here, and
                // InitControl logs it.
                xSteps = output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin).Ticks / output.ChartXAxisTimeStep.Ticks;
                var diff = output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin);
                // The label format drops the fields the span never reaches. A span of an hour or
                // more uses HH:mm:ss.fff, a minute or more mm:ss.fff, a second or more ss.fff, and
                // anything shorter only milliseconds; 90 s gives mm:ss.fff.
                if ((int)diff.TotalHours > 0)
                    timeFormat = "HH:mm:ss.fff";
                else if ((int)diff.TotalMinutes > 0)
                    timeFormat = "mm:ss.fff";
                else if ((int)diff.TotalSeconds > 0)
                    timeFormat = "ss.fff";
                else
                    timeFormat = "fff";

                xMaxValueSize = GetTextSize(output.ChartXAxisTimeMin.ToString(timeFormat));
                for (double ix = 0; ix <= xSteps; ix++)
                {
                    var d = output.ChartXAxisMin + (ix * output.ChartXAxisStep);
                    var xVal = GetTextSize(d.ToString(timeFormat));
                    if (xVal.Width > xMaxValueSize.Width)
                        xMaxValueSize = xVal;
                }

                // Time labels are drawn rotated by -90 degrees, so the width of the widest label
                // becomes vertical space and goes into bottomMargin.
                bottomMargin += xMaxValueSize.Width + margin;
            }

            FormattedText sizeText = null;
            FormattedText YMinSize = null;
            FormattedText YMaxSize = null;

            // The Y label width is estimated from the first and last labels. A value whose
            // invariant text contains a decimal separator is reformatted with ChartYFormat after
            // rounding to four places, so 0.123456 becomes 0.1235 before formatting.
            var text = output.ChartYAxisMin.ToString(CultureInfo.InvariantCulture);
            if (text.IndexOf(".", StringComparison.Ordinal) != -1 ||  text.IndexOf(",", StringComparison.Ordinal) != -1)
                text = string.Format(output.ChartYFormat, Math.Round(output.ChartYAxisMin, 4));
                
            YMinSize = GetTextSize(text);

            // The last label actually drawn is the minimum plus the whole number of steps. Min 0,
            // max 95 and step 20 give 4 steps and 80, not 95.
            var min2 = (output.ChartYAxisMin + (long)ySteps * output.ChartYAxisStep);
            text = min2.ToString(CultureInfo.InvariantCulture);
            if (text.IndexOf(".", StringComparison.Ordinal) != -1 || text.IndexOf(",", StringComparison.Ordinal) != -1)
                text = string.Format(output.ChartYFormat, Math.Round(min2, 4));

            YMaxSize =  GetTextSize(text);

            sizeText = YMinSize.Width > YMaxSize.Width ? YMinSize : YMaxSize;

            // leftMargin ends as the Y caption height plus the widest Y label plus the gap.
            // DrawAxis right-aligns the Y labels against this edge.
            leftMargin += sizeText.Width + margin;

            // Second width reduction: another gap on both sides plus the left strip. With a
            // 40-pixel left strip, 490 - (10 + 40) = 440.
            mWidth -= (margin * 2) + leftMargin;

            // The height loses a gap on both sides plus the title strip and the bottom strip; 290
            // - (10 + 20 + 40) = 220.
            mHeight -= (margin * 2) + topMargin + bottomMargin;

            double xPixelPerValue = 0;
            double yMax = 0;
            // First Y scale, taken from the height before the tick allowance is removed; yMax
            // below is derived from it.
            var yPixelPerValue = mHeight / (output.ChartYAxisMax - output.ChartYAxisMin);

            var l2 = new Label();
            // Half the default font size is reserved for tick marks. The axis origin sits at
            // margin + leftMargin + lineHeight horizontally and at margin + topMargin + lineHeight
            // for the top of the Y axis.
            double lineHeight = l2.FontSize / 2;

            mWidth -= lineHeight;
            mHeight -= lineHeight;

            var xSizeMax = 0d;

            // In time mode the X scale is pixels per tick; 400 pixels over 10 s (100,000,000
            // ticks) gives 0.000004. xSizeMax is the scale times the range, which is the X axis
            // length and equals mWidth up to rounding.
            if (output.UseTime)
            {
                xPixelPerValue = mWidth / (output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin).Ticks);
                xSizeMax = (xPixelPerValue * output.ChartXAxisTimeMax.Subtract(output.ChartXAxisTimeMin).Ticks);
            }
            else
            {
                xPixelPerValue = mWidth / (output.ChartXAxisMax - output.ChartXAxisMin);
                xSizeMax = (xPixelPerValue * (output.ChartXAxisMax - output.ChartXAxisMin));
            }

            // yMax uses the first scale, so it equals the height before the lineHeight reduction,
            // while yPixelPerValue is then recomputed from the reduced height. A height of 220
            // with lineHeight 6 gives yMax 220 and a scale of 214 divided by the range.
            yMax = yPixelPerValue * (output.ChartYAxisMax - output.ChartYAxisMin);
            yPixelPerValue = mHeight / (output.ChartYAxisMax - output.ChartYAxisMin);

            // The title is centred over the X axis with Left = margin + leftMargin + xSizeMax/2 -
            // titleWidth/2. It is measured again at the same bold size that was used for
            // topMargin.
            var xChartLabel = new Label
            {
                Content = output.Title,
                FontSize = fontSize,
                FontWeight = FontWeights.Bold,
                Foreground = chartColor,
                Name = "ChartTitle",
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            var size = GetTextSize(output.Title, fontSize, true);
            xChartLabel.SetValue(Canvas.LeftProperty, (margin + leftMargin + ((xSizeMax / 2)) - (size.Width / 2)));
            xChartLabel.SetValue(Canvas.TopProperty, margin);

            BackgroundCanvas.Children.Add(xChartLabel);
            // Layout snapshot for later readers. DrawAxis takes the X axis length from LXMax, so
            // this block must come before the DrawAxis call.
            LMargin = margin;
            LLeftMargin = leftMargin;
            LLineHeight = lineHeight;
            LXMax = xSizeMax;
            LYMax = yMax;
            LXPixelPerValue = xPixelPerValue;
            LYPixelPerValue = yPixelPerValue;
            LTopMargin = topMargin;
            LXMaxValueSize = xMaxValueSize;
            LSizeYAxis = sizeYAxis;
            LSizeXAxis = sizeXAxis;
            LXSteps = xSteps;
            LYSteps = ySteps;
            LTimeFormat = timeFormat;

            // HiPerfTimer readings around each drawing stage are collected in lstTimer, a local
            // list.
            long lastTime = HiPerfTimer.GetTick();
            // The drawing order is axes, lines, images, shapes and then the target. Elements that
            // carry a ZIndex are stacked by that value rather than by this order.
            DrawAxis(output, margin, leftMargin, xSizeMax, sizeXAxis, topMargin, xMaxValueSize, lineHeight, yMax, sizeYAxis, xSteps, timeFormat, xPixelPerValue, ySteps, yPixelPerValue);
 

            long currentTime = HiPerfTimer.GetTick();
            lstTimer.Add(currentTime - lastTime);

            lastTime = currentTime;

            // Values that MovePoint needs to map data to pixels. They are copied after the layout
            // is final so that they match this draw.
            pointMargin = margin;
            pointLeftMargin = leftMargin;
            pointTopMargin = topMargin;
            pointLineHeight = lineHeight;
            pointXPixelPerValue = xPixelPerValue;
            pointYPixelPerValue = yPixelPerValue;
            pointYMax = yMax;
         
            // visibility decides whether lines, images and shapes start opaque. Play passes false
            // so that the storyboard reveals them.
            DrawLines(output, margin, leftMargin, lineHeight, xPixelPerValue, topMargin, yMax, yPixelPerValue, visibility);
            currentTime = HiPerfTimer.GetTick();
            lstTimer.Add(currentTime - lastTime);
            lastTime = currentTime;

            DrawImage(output, margin, leftMargin, lineHeight, xPixelPerValue, topMargin, yPixelPerValue, visibility);

            currentTime = HiPerfTimer.GetTick();
            lstTimer.Add(currentTime - lastTime);
            lastTime = currentTime;

            DrawShape(output, margin, leftMargin, lineHeight, xPixelPerValue, topMargin, yMax, yPixelPerValue, visibility);
            currentTime = HiPerfTimer.GetTick();
            lstTimer.Add(currentTime - lastTime);
            lastTime = currentTime;

            // The target is drawn only on resize-driven redraws, because Update and SizeChanged
            // pass resize as true. InitControl does not clear BackgroundCanvasBack, so a target
            // from an earlier resize stays visible through later redraws.
            if (output.DrawTarget && resize)
            {
                CreateTarget(output, margin, leftMargin, topMargin, lineHeight, xSizeMax, yMax, xPixelPerValue, yPixelPerValue);
            }

            currentTime = HiPerfTimer.GetTick();
            lstTimer.Add(currentTime - lastTime);
            lastTime = currentTime;
        }

        /// <summary>
        /// Draws the non-image entries of output.Shapes as rectangles or ellipses and skips entries
        /// that are neither. X and Y are the shape centre in axis units, so the box spans half its
        /// size on each side. Y is mapped in the same direction as X, so larger values sit lower on
        /// the canvas, unlike in DrawLines. Table shapes use X and Y as the top-left corner
        /// measured from margin + lineHeight, ignoring the axis minima and the left and top strips.
        /// Optional text is fitted inside the shape.
        /// </summary>
        private void DrawShape(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue, double topMargin, double yMax, double yPixelPerValue, bool visibility)
        {
            var count = 0;
            Shape shape = null;
            foreach (var rubyShape in output.Shapes.Where(n => (n.IsImage == false)))
            {
                if (rubyShape.IsRectangle)
                    shape = new Rectangle();
                else if (rubyShape.IsEllipse)
                    shape = new Ellipse();
                else
                    continue;

                // A shape with a coordinate that is NaN, infinite, or exactly double.MaxValue or
                // double.MinValue is not drawn. The same sentinel test guards line points.
                if (!double.IsNaN(rubyShape.X) && !double.IsNaN(rubyShape.Y) &&
                    rubyShape.X != double.NegativeInfinity && rubyShape.Y != double.NegativeInfinity &&
                    rubyShape.X != double.PositiveInfinity && rubyShape.Y != double.PositiveInfinity &&
                    rubyShape.X != double.MaxValue && rubyShape.Y != double.MaxValue &&
                    rubyShape.X != double.MinValue && rubyShape.Y != double.MinValue)
                {
                    shape.Name = "Rectangle_" + count;
                    shape.Opacity = (visibility ? 1d : 0d);

                    // Left edge is the centre minus half the width, mapped with xPixelPerValue. X
                    // 50, Width 10, axis min 0, scale 4 and an origin offset of 30 give 30 + 4 *
                    // 45 = 210. In time mode XTime and WidthTime are used in ticks.
                    double rectX = 0;
                    if (output.UseTime)
                    {
                        rectX = rubyShape.XTime.Ticks - (rubyShape.WidthTime.Ticks / 2d);
                        rectX = margin + leftMargin + lineHeight + (xPixelPerValue * (rectX - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        rectX = rubyShape.X - rubyShape.Width / 2;
                        rectX = margin + leftMargin + lineHeight +
                                (xPixelPerValue * (rectX - output.ChartXAxisMin));
                    }
                    // Top edge is the centre minus half the height. It is measured from one
                    // lineHeight below the top of the Y axis and is not flipped.
                    double rectY = rubyShape.Y - rubyShape.Height / 2;
                    rectY = margin + topMargin + lineHeight * 2 + (yPixelPerValue * (rectY - output.ChartYAxisMin));
                    // Table shapes override the position: X and Y are the top-left corner in axis
                    // units, scaled from margin + lineHeight without leftMargin, topMargin or the
                    // axis minima.
                    if (rubyShape.IsTable)
                    {
                        rectX = rubyShape.X;
                        rectX = margin + lineHeight +
                                (xPixelPerValue * rectX);
                        rectY = rubyShape.Y;
                        rectY = margin + lineHeight * 2 + (yPixelPerValue * rectY);
                    }

                    shape.SetValue(Canvas.LeftProperty, rectX);
                    shape.SetValue(Canvas.TopProperty, rectY);
                    // ZIndex comes from the shape data, so the data decides how the shape stacks
                    // against lines and axes.
                    shape.SetValue(Panel.ZIndexProperty, rubyShape.ZIndex);

                    count++;

                    // Size comes from mapping both edges and subtracting, so the offsets cancel
                    // and it reduces to scale times extent; Width 10 at 4 pixels per unit gives 40
                    // pixels.
                    double XEndValue = 0;
                    double XStartValue = 0;

                    if (output.UseTime)
                    {
                        XStartValue = rubyShape.XTime.Ticks - (rubyShape.WidthTime.Ticks / 2d);
                        XStartValue = margin + leftMargin + lineHeight +
                                      (xPixelPerValue * (XStartValue - output.ChartXAxisTimeMin.Ticks));
                        XEndValue = rubyShape.XTime.Ticks + (rubyShape.WidthTime.Ticks / 2d);
                        XEndValue = margin + leftMargin + lineHeight +
                                    (xPixelPerValue * (XEndValue - output.ChartXAxisTimeMin.Ticks));
                    }
                    else
                    {
                        XStartValue = rubyShape.X - (rubyShape.Width / 2);
                        XStartValue = margin + leftMargin + lineHeight +
                                      (xPixelPerValue * (XStartValue - output.ChartXAxisMin));
                        XEndValue = rubyShape.X + (rubyShape.Width / 2);
                        XEndValue = margin + leftMargin + lineHeight +
                                    (xPixelPerValue * (XEndValue - output.ChartXAxisMin));
                    }

                    var YStartValue = rubyShape.Y - (rubyShape.Height / 2);
                    YStartValue = margin + topMargin + lineHeight + (yPixelPerValue * (YStartValue - output.ChartYAxisMin));

                    var YEndValue = rubyShape.Y + (rubyShape.Height / 2);
                    YEndValue = margin + topMargin + lineHeight + (yPixelPerValue * (YEndValue - output.ChartYAxisMin));

                    // Table sizes span X to X + Width and Y to Y + Height, which gives the same
                    // scale-times-extent result.
                    if (rubyShape.IsTable)
                    {
                        XStartValue = rubyShape.X;
                        XStartValue = margin + lineHeight + (xPixelPerValue * XStartValue);

                        XEndValue = rubyShape.X + rubyShape.Width;
                        XEndValue = margin + lineHeight + (xPixelPerValue * XEndValue);

                        YStartValue = rubyShape.Y;
                        YStartValue = margin + lineHeight + (yPixelPerValue * YStartValue);

                        YEndValue = rubyShape.Y + rubyShape.Height;
                        YEndValue = margin + lineHeight + (yPixelPerValue * YEndValue);
                    }

                    // A negative Width or Height in the data yields a negative size here, which
                    // WPF rejects with an exception that InitControl logs.
                    shape.Width = XEndValue - XStartValue;
                    shape.Height = YEndValue - YStartValue;
                    shape.StrokeThickness = rubyShape.Thickness;

                    // The shape is rotated about its own centre by Angle degrees, clockwise on
                    // screen.
                    var t = new RotateTransform(rubyShape.Angle);
                    t.CenterX = shape.Width / 2;
                    t.CenterY = shape.Height / 2;
                    shape.SetValue(UIElement.RenderTransformProperty, t);

                    // Without Fill the inside stays transparent and only the border is drawn.
                    if (rubyShape.Fill)
                        shape.Fill = new SolidColorBrush(rubyShape.Color);

                    shape.Stroke = new SolidColorBrush(rubyShape.BorderColor);

                    count++;

                    BackgroundCanvas.Children.Add(shape);

                    // Each timed shape gets a 1 ms opacity step at (AnimationTime -
                    // output.AnimationTime) in milliseconds divided by AnimationSpeed; 3000 ms
                    // later at speed 2 shows at 1500 ms. A DateTime.MinValue time means no step.
                    // The helpers drop a negative start, leaving the initial opacity.
                    if (output.UseAnimation)
                    {
                        if (rubyShape.AnimationTime != DateTime.MinValue)
                        {
                            var animationStart = rubyShape.AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds;
                            CreateShowAnimation(shape, animationStart / rubyShape.AnimationSpeed);
                        }

                        // Hiding uses the same offset and speed, so a shape visible from 1500 to
                        // 2500 ms needs both times set.
                        if (rubyShape.AnimationHideTime != DateTime.MinValue)
                        {
                            var animationEnd = rubyShape.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyShape.AnimationSpeed;
                            CreateHideAnimation(shape, animationEnd);
                        }
                    }

                    // create text
                    if (!string.IsNullOrEmpty(rubyShape.Text))
                    {
                        // Finds the largest whole font size at which the text fits strictly inside
                        // the shape, starting from the shape width and stepping down by 1. A 60 by
                        // 20 box starts at 60 and stops at the first size whose text is under 20
                        // pixels high. If no size down to 1 fits, no text is added.
                        for (double textSize = shape.Width; textSize >= 1; textSize--)
                        {
                            var rectangleContent = new Label
                            {
                                FontSize = textSize,
                                Content = rubyShape.Text,
                                Foreground = new SolidColorBrush(rubyShape.TextColor),
                                Name = "RectangleText_" + count,
                                Padding = new Thickness(0),
                                Margin = new Thickness(0),
                                Opacity = (visibility ? 1d : 0d)
                            };
                            // The text is measured with the first family name of the label's
                            // default font at the trial size.
                            var fontFamilyName = rectangleContent.FontFamily.FamilyNames.First();
                            FormattedText sizeList = new FormattedText(
                                rectangleContent.Content.ToString(),
                                CultureInfo.CurrentCulture,
                                FlowDirection.LeftToRight,
                                new Typeface(fontFamilyName.Value),
                                rectangleContent.FontSize, rectangleContent.Foreground);

                            if (sizeList.Width < shape.Width && sizeList.Height < shape.Height)
                            {
                                // Table text is left-aligned 10 pixels inside the shape and other
                                // text is centred; both are centred vertically.
                                if (rubyShape.IsTable)
                                {
                                    rectangleContent.SetValue(Canvas.LeftProperty, rectX + 10);
                                    rectangleContent.SetValue(Canvas.TopProperty,
                                        rectY + shape.Height / 2 - sizeList.Height / 2);
                                }
                                else
                                {
                                    rectangleContent.SetValue(Canvas.LeftProperty,
                                        rectX + shape.Width / 2 - sizeList.Width / 2);
                                    rectangleContent.SetValue(Canvas.TopProperty,
                                        rectY + shape.Height / 2 - sizeList.Height / 2);
                                }

                                rectangleContent.SetValue(Panel.ZIndexProperty, rubyShape.ZIndex);
                                var tTxt = new RotateTransform(rubyShape.Angle);
                                tTxt.CenterX = sizeList.Width / 2;
                                tTxt.CenterY = sizeList.Height / 2;
                                // The text rotates by the shape's angle about its own centre, not
                                // about the shape's centre.
                                rectangleContent.SetValue(UIElement.RenderTransformProperty, tTxt);

                                BackgroundCanvas.Children.Add(rectangleContent);

                                // The text uses the same show and hide times as its shape, so both
                                // appear together.
                                if (output.UseAnimation)
                                {
                                    if (rubyShape.AnimationTime != DateTime.MinValue)
                                    {
                                        CreateShowAnimation(rectangleContent, rubyShape.AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyShape.AnimationSpeed);
                                    }
                                    if (rubyShape.AnimationHideTime != DateTime.MinValue)
                                    {
                                        CreateHideAnimation(rectangleContent, rubyShape.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyShape.AnimationSpeed);
                                    }
                                }

                                // The first fitting size wins, because larger sizes were tried
                                // first.
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws the image entries of output.Shapes whose ImagePath names an existing file,
        /// stretched to the mapped box. Placement, rotation, opacity animation and fitted, centred
        /// text follow DrawShape, but this method has no table mode.
        /// </summary>
        private void DrawImage(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue, double topMargin, double yPixelPerValue, bool visibility)
        {
            int count = 0;
            Image image = null;
            foreach (var rubyShape in output.Shapes.Where(n => (n.IsImage == true)))
            {
                if (!string.IsNullOrEmpty(rubyShape.ImagePath))
                {
                    if (File.Exists(rubyShape.ImagePath))
                    {
                        image = new Image();
                        // new Uri needs an absolute path. A relative path passes File.Exists but
                        // throws here, and InitControl logs it.
                        image.Source = new BitmapImage(new Uri(rubyShape.ImagePath));
                        image.Stretch = Stretch.Fill;
                        image.Name = "Image_" + count;
                        image.Opacity = (visibility ? 1d : 0d);

                        // Left edge is the centre minus half the width in axis units, mapped like
                        // line points. The top edge is measured from one lineHeight below the top
                        // of the Y axis and is not flipped.
                        double rectX = 0;

                        if (output.UseTime)
                        {
                            rectX = rubyShape.XTime.Ticks - (rubyShape.WidthTime.Ticks / 2);
                            rectX = margin + leftMargin + lineHeight +
                                    (xPixelPerValue * (rectX - output.ChartXAxisTimeMin.Ticks));
                        }
                        else
                        {
                            rectX = rubyShape.X - (rubyShape.Width / 2);
                            rectX = margin + leftMargin + lineHeight +
                                    (xPixelPerValue * (rectX - output.ChartXAxisMin));
                        }
                        double rectY = rubyShape.Y - (rubyShape.Height / 2);
                        rectY = margin + topMargin + lineHeight * 2 + (yPixelPerValue * (rectY - output.ChartYAxisMin));
                        image.SetValue(Canvas.LeftProperty, rectX);
                        image.SetValue(Canvas.TopProperty, rectY);
                        image.SetValue(Panel.ZIndexProperty, rubyShape.ZIndex);

                        count++;

                        double XEndValue = 0;
                        double XStartValue = 0;

                        if (output.UseTime)
                        {
                            XStartValue = rubyShape.XTime.Ticks - (rubyShape.WidthTime.Ticks / 2);
                            XStartValue = margin + leftMargin + lineHeight +
                                          (xPixelPerValue * (XStartValue - output.ChartXAxisTimeMin.Ticks));
                            XEndValue = rubyShape.XTime.Ticks + (rubyShape.WidthTime.Ticks / 2);
                            XEndValue = margin + leftMargin + lineHeight +
                                        (xPixelPerValue * (XEndValue - output.ChartXAxisTimeMin.Ticks));
                        }
                        else
                        {
                            XStartValue = rubyShape.X - (rubyShape.Width / 2);
                            XStartValue = margin + leftMargin + lineHeight +
                                          (xPixelPerValue * (XStartValue - output.ChartXAxisMin));
                            XEndValue = rubyShape.X + (rubyShape.Width / 2);
                            XEndValue = margin + leftMargin + lineHeight +
                                        (xPixelPerValue * (XEndValue - output.ChartXAxisMin));
                        }

                        var YStartValue = rubyShape.Y - (rubyShape.Height / 2);
                        YStartValue = margin + topMargin + lineHeight +
                                      (yPixelPerValue * (YStartValue - output.ChartYAxisMin));

                        var YEndValue = rubyShape.Y + (rubyShape.Height / 2);
                        YEndValue = margin + topMargin + lineHeight +
                                    (yPixelPerValue * (YEndValue - output.ChartYAxisMin));

                        // The box size is scale times extent; Height 8 at 5 pixels per unit gives
                        // 40 pixels.
                        image.Width = XEndValue - XStartValue;
                        image.Height = YEndValue - YStartValue;

                        var t = new RotateTransform(rubyShape.Angle);
                        t.CenterX = image.Width / 2;
                        t.CenterY = image.Height / 2;
                        image.SetValue(UIElement.RenderTransformProperty, t);

                        count++;

                        BackgroundCanvas.Children.Add(image);

                        // Show and hide steps fire at (time - output.AnimationTime) /
                        // AnimationSpeed in milliseconds.
                        if (output.UseAnimation)
                        {
                            if (rubyShape.AnimationTime != DateTime.MinValue)
                            {
                                CreateShowAnimation(image, rubyShape.AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyShape.AnimationSpeed);
                            }
                            if (rubyShape.AnimationHideTime != DateTime.MinValue)
                            {
                                CreateHideAnimation(image, rubyShape.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyShape.AnimationSpeed);
                            }
                        }

                        //create text
                        if (!string.IsNullOrEmpty(rubyShape.Text))
                        {
                            // Uses the largest whole font size, counting down from the image
                            // width, whose measured text fits strictly inside the image; nothing
                            // is added if no size fits.
                            for (double textSize = image.Width; textSize >= 1; textSize--)
                            {
                                var imageContent = new Label
                                {
                                    FontSize = textSize,
                                    Content = rubyShape.Text,
                                    Foreground = new SolidColorBrush(rubyShape.TextColor),
                                    Name = "ImageText_" + count,
                                    Padding = new Thickness(0),
                                    Margin = new Thickness(0),
                                    Opacity = (visibility ? 1d : 0d)
                                };
                                var fontFamilyName = imageContent.FontFamily.FamilyNames.First();
                                var sizeList = new FormattedText(
                                    imageContent.Content.ToString(),
                                    CultureInfo.CurrentCulture,
                                    FlowDirection.LeftToRight,
                                    new Typeface(fontFamilyName.Value),
                                    imageContent.FontSize, imageContent.Foreground);

                                if (sizeList.Width < image.Width && sizeList.Height < image.Height)
                                {
                                    imageContent.SetValue(Canvas.LeftProperty,
                                        rectX + image.Width / 2 - sizeList.Width / 2);
                                    imageContent.SetValue(Canvas.TopProperty,
                                        rectY + image.Height / 2 - sizeList.Height / 2);
                                    imageContent.SetValue(Panel.ZIndexProperty, rubyShape.ZIndex);
                                    var tTxt = new RotateTransform(rubyShape.Angle);
                                    tTxt.CenterX = sizeList.Width / 2;
                                    tTxt.CenterY = sizeList.Height / 2;
                                    imageContent.SetValue(UIElement.RenderTransformProperty, tTxt);

                                    BackgroundCanvas.Children.Add(imageContent);

                                    if (output.UseAnimation)
                                    {
                                        if (rubyShape.AnimationTime != DateTime.MinValue)
                                        {
                                            CreateShowAnimation(imageContent, rubyShape.AnimationTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyShape.AnimationSpeed);
                                        }
                                        if (rubyShape.AnimationHideTime != DateTime.MinValue)
                                        {
                                            CreateHideAnimation(imageContent, rubyShape.AnimationHideTime.Subtract(output.AnimationTime).TotalMilliseconds / rubyShape.AnimationSpeed);
                                        }
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws each line that has points as one polyline in point order, without a Visible check,
        /// animation or SD bands. Points with sentinel values or an unmappable pixel are left out,
        /// and a line whose points are all rejected adds nothing. The names count every line,
        /// including empty ones.
        /// </summary>
        private void LDrawLines(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue, double topMargin, double yMax, double yPixelPerValue, bool visibility)
        {
            int count = 0;
            foreach (var myLine in output.Lines.ToList())
            {
                count = count + 1;
                if (myLine.Points.Count != 0)
                {
                    var polyLineGrid = new Polyline();
                    polyLineGrid.Name = "MeasureLine_" + count;
                    polyLineGrid.Opacity = (visibility ? 1d : 0d);
                    polyLineGrid.Stroke = new SolidColorBrush(myLine.Color);
                    polyLineGrid.StrokeThickness = myLine.LineThickness;
                    polyLineGrid.SetValue(Panel.ZIndexProperty, myLine.ZIndex);
                    polyLineGrid.StrokeEndLineCap = PenLineCap.Round;
                    polyLineGrid.StrokeStartLineCap = PenLineCap.Round;
                    polyLineGrid.StrokeLineJoin = PenLineJoin.Round;

                    for (var i = 0; i < myLine.Points.Count; i++)
                    {

                        double x = 0;
                        // Input values that are NaN, infinite, or exactly MaxValue or MinValue
                        // mark missing data and are skipped.
                        if (!double.IsNaN(myLine.Points[i].X) && !double.IsNaN(myLine.Points[i].Y) &&
                            myLine.Points[i].X != double.NegativeInfinity && myLine.Points[i].Y != double.NegativeInfinity &&
                            myLine.Points[i].X != double.PositiveInfinity && myLine.Points[i].Y != double.PositiveInfinity &&
                            myLine.Points[i].X != double.MaxValue && myLine.Points[i].Y != double.MaxValue &&
                            myLine.Points[i].X != double.MinValue && myLine.Points[i].Y != double.MinValue)
                        {
                            if (output.UseTime)
                            {
                                x = myLine.Points[i].XTime.Ticks;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                            }
                            else
                            {
                                x = myLine.Points[i].X;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                            }
                            var y = myLine.Points[i].Y;
                            // Y is flipped so that larger values appear higher: pixel = margin +
                            // topMargin + lineHeight + yMax - scale * (value - min). Value 50, min
                            // 0 and scale 2 give 5 + 20 + 6 + 214 - 100 = 145.
                            y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                            var xyPount = new Point(x, y);

                            // The mapped pixels are tested again because scaling can still produce
                            // NaN or infinity, for example when an axis range of zero makes the
                            // scale infinite.
                            if (!double.IsNaN(x) && !double.IsNaN(y) &&
                                x != double.NegativeInfinity && y != double.NegativeInfinity &&
                                x != double.PositiveInfinity && y != double.PositiveInfinity &&
                                x != double.MaxValue && y != double.MaxValue &&
                                x != double.MinValue && y != double.MinValue)
                            {
                                polyLineGrid.Points.Add(xyPount);
                            }
                        }
                    }

                    if (polyLineGrid.Points.Count > 0)
                        BackgroundCanvas.Children.Add(polyLineGrid);
                }

            }

        }

        /// <summary>
        /// Draws every visible line that has points. Without animation, each line becomes one
        /// polyline plus SD bands for each neighbouring point pair. With animation, points are
        /// grouped by AnimationTime, and each group end adds a key frame holding every point so
        /// far, so the pooled polyline appears to grow along the data. The frames are bound to the
        /// storyboard at the end. Hidden or empty lines are skipped and do not advance count.
        /// </summary>
        private void DrawLines(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue, double topMargin, double yMax, double yPixelPerValue, bool visibility)
        {
            int count = 0;

            Stopwatch chartTimer = new Stopwatch();
            chartTimer.Start();
            // Common time origin for all key frames. It is replaced from the first visible line's
            // first point, so every line shares one timeline.
            var firstAnimationDate = DateTime.Now;
            foreach (var myLine in output.Lines)
            {
                int pointCount = myLine.Points.Count;

                if (myLine.Points.Count != 0 && myLine.Visible)
                {
                    count = count + 1;

                    if (output.UseAnimation)
                    {
                        // The pool entry at index count (1 for the first visible line) and the
                        // last pool entry both begin at time zero.
                        mKeyFrameList.ElementAt(count).Value.BeginTime = TimeSpan.FromMilliseconds(0);
                        mKeyFrameList.Last().Value.BeginTime = TimeSpan.FromMilliseconds(0);

                        // This line's key frames go to pool entry count.
                        mActPolyLine = mKeyFrameList.ElementAt(count).Key;
                        // points accumulates over the whole line and is not cleared between
                        // groups, so each key frame holds every valid point up to that moment.
                        List<Point> points = new List<Point>();
                        List<int> drawPoints = new List<int>();
                        DateTime dayBefore = DateTime.Now;
                        for (int i = 0; i < pointCount; i++)
                        {
                            if (i == 0)
                            {
                                // Only for the first visible line, the origin is the earlier of
                                // the output's AnimationTime and the line's first point time, or
                                // the point time alone when the output has none. An output time of
                                // 10:00:00.000 and a first point at 10:00:00.300 put that point's
                                // frame at 300 ms.
                                if (count == 1)
                                    if (output.AnimationTime != DateTime.MinValue)
                                        firstAnimationDate = myLine.Points[0].AnimationTime > output.AnimationTime
                                            ? output.AnimationTime
                                            : myLine.Points[0].AnimationTime;
                                    else
                                        firstAnimationDate = myLine.Points[0].AnimationTime;

                                // dayBefore holds the time of the point that opened the current
                                // group.
                                dayBefore = myLine.Points[i].AnimationTime;
                            }

                            if (!double.IsNaN(myLine.Points[i].X) && !double.IsNaN(myLine.Points[i].Y) &&
                            myLine.Points[i].X != double.NegativeInfinity && myLine.Points[i].Y != double.NegativeInfinity &&
                            myLine.Points[i].X != double.PositiveInfinity && myLine.Points[i].Y != double.PositiveInfinity &&
                            myLine.Points[i].X != double.MaxValue && myLine.Points[i].Y != double.MaxValue &&
                            myLine.Points[i].X != double.MinValue && myLine.Points[i].Y != double.MinValue)
                            {
                                double x = 0;

                                if (output.UseTime)
                                {
                                    x = myLine.Points[i].XTime.Ticks;
                                    x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                                }
                                else
                                {
                                    x = myLine.Points[i].X;
                                    x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                                }
                                var y = myLine.Points[i].Y;
                                y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));

                                if (!double.IsNaN(x) && !double.IsNaN(y) &&
                                x != double.NegativeInfinity && y != double.NegativeInfinity &&
                                x != double.PositiveInfinity && y != double.PositiveInfinity &&
                                x != double.MaxValue && y != double.MaxValue &&
                                x != double.MinValue && y != double.MinValue)
                                {
                                    var xyPount = new Point(x, y);
                                    points.Add(xyPount);
                                    drawPoints.Add(i);
                                    bool newLine = false;

                                    // A group closes when the next point is at least 20 ms after
                                    // the group's opening point, and that next point opens the new
                                    // group. For times 0, 5, 25 and 30 ms, index 1 sees 25 - 0 >=
                                    // 20, so a frame with points 0..1 is made at 5 ms. Index 3 is
                                    // last and gives a frame with points 0..3 at 30 ms.
                                    if (i + 1 < myLine.Points.Count)
                                    {
                                        if (myLine.Points[i + 1].AnimationTime.Subtract(dayBefore).TotalMilliseconds >= 20)
                                        {
                                            newLine = true;
                                            dayBefore = myLine.Points[i + 1].AnimationTime;
                                        }
                                    }
                                    else if (i + 1 == myLine.Points.Count)
                                    {
                                        newLine = true;
                                    }

                                    // Each group end builds a segment polyline from the
                                    // accumulated points. The segment is not placed on the canvas;
                                    // it only supplies a stroke and points to the pooled line.
                                    if (newLine)
                                    {
                                        var seg = new Polyline();
                                        seg.StrokeEndLineCap = PenLineCap.Round;
                                        seg.StrokeStartLineCap = PenLineCap.Round;
                                        seg.StrokeLineJoin = PenLineJoin.Round;

                                        // Filled lines get a fill brush and no stroke, so the
                                        // pooled line copies an empty stroke from them.
                                        if (myLine.Fill)
                                            seg.Fill = new SolidColorBrush(myLine.Color);
                                        else
                                            seg.Stroke = new SolidColorBrush(myLine.Color);
                                        seg.StrokeThickness = myLine.LineThickness;
                                        seg.SetValue(Panel.ZIndexProperty, myLine.ZIndex);

                                        // The pooled line is drawn 2 pixels thick regardless of
                                        // the line's LineThickness and takes the line's ZIndex.
                                        mActPolyLine.StrokeThickness = 2;
                                        mActPolyLine.SetValue(Panel.ZIndexProperty, myLine.ZIndex);

                                        foreach (Point nPoint in points)
                                        {
                                            seg.Points.Add(nPoint);
                                        }

                                        // Frames are made only for points that have an
                                        // AnimationTime, offset in milliseconds from
                                        // firstAnimationDate; a point 300 ms after the origin
                                        // gives a frame at 300 ms.
                                        if (seg.Points.Count > 0 && myLine.Points[i].AnimationTime != DateTime.MinValue)
                                        {
                                            AddLineToListPoint(mActPolyLine, seg, myLine.Points[i].AnimationTime.Subtract(firstAnimationDate).TotalMilliseconds);



                                            // The last point gets a second frame 1 ms later with
                                            // the same points, so the animation ends holding the
                                            // complete line.
                                            if (i + 1 == pointCount)
                                            {
                                                var animationDayEnd = myLine.Points[i].AnimationTime;
                                                animationDayEnd = animationDayEnd.AddMilliseconds(1);
                                                AddLineToListPoint(mActPolyLine, seg, animationDayEnd.Subtract(firstAnimationDate).TotalMilliseconds);
                                            }
                                        }
                                        drawPoints.Clear();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Static path: one polyline per line, with opacity taken from visibility.
                        // Filled lines use a fill brush instead of a stroke.
                        var polyLineGrid = new Polyline();
                        polyLineGrid.StrokeEndLineCap = PenLineCap.Round;
                        polyLineGrid.StrokeStartLineCap = PenLineCap.Round;
                        polyLineGrid.StrokeLineJoin = PenLineJoin.Round;
                        polyLineGrid.Opacity = visibility ? 1d : 0d;
                        if (myLine.Fill)
                            polyLineGrid.Fill = new SolidColorBrush(myLine.Color);
                        else
                            polyLineGrid.Stroke = new SolidColorBrush(myLine.Color);
                        polyLineGrid.StrokeThickness = myLine.LineThickness;
                        polyLineGrid.SetValue(Panel.ZIndexProperty, myLine.ZIndex);
                        long lastTimer = HiPerfTimer.GetTick();
                        // Points are added from last to first, so the polyline runs backwards
                        // through the data, and the SD bands for each pair (i, i-1) are drawn
                        // along the way.
                        for (var i = pointCount - 1; i >= 0; i--)
                        {
                            double x = 0;

                            if (!double.IsNaN(myLine.Points[i].X) && !double.IsNaN(myLine.Points[i].Y) &&
                            myLine.Points[i].X != double.NegativeInfinity && myLine.Points[i].Y != double.NegativeInfinity &&
                            myLine.Points[i].X != double.PositiveInfinity && myLine.Points[i].Y != double.PositiveInfinity &&
                            myLine.Points[i].X != double.MaxValue && myLine.Points[i].Y != double.MaxValue &&
                            myLine.Points[i].X != double.MinValue && myLine.Points[i].Y != double.MinValue)
                            {
                                if (output.UseTime)
                                {
                                    x = myLine.Points[i].XTime.Ticks;
                                    // With InvertXAxisLabels in time mode, x is measured back from
                                    // ChartXAxisTimeMax, which mirrors the line. In a 10 s range,
                                    // a point 8 s after the start lands 2 s from the left edge.
                                    if (output.InvertXAxisLabels)
                                    {
                                        x = margin + leftMargin + lineHeight +
                                            (xPixelPerValue * (output.ChartXAxisTimeMax.Ticks - x));
                                    }
                                    else
                                    {
                                        x = margin + leftMargin + lineHeight +
                                            (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                                    }
                                }
                                else
                                {
                                    x = myLine.Points[i].X;
                                    x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                                }

                                var y = myLine.Points[i].Y;
                                y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                                var xyPount = new Point(x, y);
                                polyLineGrid.Points.Add(xyPount);

                                // Bands are skipped in online feedback mode and for i = 0, which
                                // has no earlier neighbour.
                                if (!IsOnlineFeedback)
                                {
                                    if (i > 0)
                                    {
                                        //SD Plus
                                        DrawSDPlus(output, margin, leftMargin, lineHeight, xPixelPerValue, topMargin, yMax, yPixelPerValue, myLine, i, visibility);
                                        //SD Minus
                                        DrawSDMinus(output, margin, leftMargin, lineHeight, xPixelPerValue, topMargin, yMax, yPixelPerValue, myLine, i, visibility);

                                    }
                                }
                            }
                        }

                        long currentTimer = HiPerfTimer.GetTick();
                        lastTimer = currentTimer;


                        // A line whose points were all rejected adds no polyline.
                        if (polyLineGrid.Points.Count > 0)
                            BackgroundCanvas.Children.Add(polyLineGrid);

                    }

                }

            }

            // Each pooled line that received frames is bound to its animation's Points property,
            // the animation is added to the storyboard and the line to the canvas. Entries without
            // frames are not added, so unused pool lines never appear.
            if (UseAnimation)
            {
                for (int i = 0; i < mKeyFrameList.Count; i++)
                {
                    if (mKeyFrameList.ElementAt(i).Value.KeyFrames.Count > 0)
                    {
                        Storyboard.SetTarget(mKeyFrameList.ElementAt(i).Value, mKeyFrameList.ElementAt(i).Key);
                        Storyboard.SetTargetProperty(mKeyFrameList.ElementAt(i).Value, new PropertyPath("Points"));
                        mStoryboard.Children.Add(mKeyFrameList.ElementAt(i).Value);
                        BackgroundCanvas.Children.Add(mKeyFrameList.ElementAt(i).Key);
                    }
                }
            }

            chartTimer.Stop();
        }

        /// <summary>
        /// Draws one filled quadrilateral of the minus band between point i and point i-1, in the
        /// order main i, band i, band i-1, main i-1, coloured with SDMinusColor of point i-1. A
        /// band point takes the band Y at the main X when only YSDMinus is set, the band X at the
        /// main Y when only an X value (XSDMinus or XTimeSDMinus) is set, and both when both are
        /// set. Requires i &gt;= 1. Returns null and adds nothing when either point has no band
        /// values or fewer than four corners result.
        /// </summary>
        Polyline DrawSDMinus(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue, double topMargin, double yMax, double yPixelPerValue, RubyLine rubyLine, int i, bool visibility)
        {
            // There is no band when either end has none of the three minus values.
            if ((double.IsNaN(rubyLine.Points[i].YSDMinus) && double.IsNaN(rubyLine.Points[i].XSDMinus) && rubyLine.Points[i].XTimeSDMinus == DateTime.MinValue) ||
                (double.IsNaN(rubyLine.Points[i - 1].YSDMinus) && double.IsNaN(rubyLine.Points[i - 1].XSDMinus) && rubyLine.Points[i - 1].XTimeSDMinus == DateTime.MinValue))
            {
                return null;
            }

            // Stroke and fill share the colour, so the quadrilateral is drawn solid.
            var poly = new Polyline();
            poly.Opacity = visibility ? 1d : 0d;
            poly.Stroke = new SolidColorBrush(rubyLine.Points[i - 1].SDMinusColor);
            poly.Fill = new SolidColorBrush(rubyLine.Points[i - 1].SDMinusColor);
            poly.SetValue(Panel.ZIndexProperty, rubyLine.ZIndex);

            double x = 0;
            double y = 0;

            if (output.UseTime)
            {
                x = rubyLine.Points[i].XTime.Ticks;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                x = rubyLine.Points[i].X;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
            }

            y = rubyLine.Points[i].Y;
            y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));

            // First corner is the main data point i, mapped like a line point.
            var xyPount = new Point(x, y);
            poly.Points.Add(xyPount);

            // Only YSDMinus is set: the corner is at the main X and the band Y.
            if (!double.IsNaN(rubyLine.Points[i].YSDMinus) && double.IsNaN(rubyLine.Points[i].XSDMinus) && rubyLine.Points[i].XTimeSDMinus == DateTime.MinValue)
            {
                y = rubyLine.Points[i].YSDMinus;
                // Both branches give the same pixel; the second one handles values below the axis
                // minimum. A value 2 below the minimum at scale 3 lands 6 pixels below the X axis
                // line either way.
                if (y - output.ChartYAxisMin > 0)
                {
                    y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                }
                else
                {
                    y = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(y - output.ChartYAxisMin));
                }

                xyPount = new Point(x, y);
                poly.Points.Add(xyPount);
            }
            else
            {
                // Only an X value is set: the corner is at the band X and at the main point's Y,
                // which is still held in y.
                if (double.IsNaN(rubyLine.Points[i].YSDMinus))
                {
                    if (!double.IsNaN(rubyLine.Points[i].XSDMinus) || rubyLine.Points[i].XTimeSDMinus != DateTime.MinValue)
                    {
                        if (output.UseTime)
                        {
                            x = rubyLine.Points[i].XTimeSDMinus.Ticks;
                            x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                        }
                        else
                        {
                            x = rubyLine.Points[i].XSDMinus;
                            x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                        }

                        xyPount = new Point(x, y);
                        poly.Points.Add(xyPount);
                    }
                }
                else
                {
                    // Both a Y and an X value are set: the corner is at the band X and the band Y,
                    // with XTimeSDMinus supplying X in time mode.
                    if (!double.IsNaN(rubyLine.Points[i].YSDMinus))
                    {
                        if (!double.IsNaN(rubyLine.Points[i].XSDMinus) || rubyLine.Points[i].XTimeSDMinus != DateTime.MinValue)
                        {
                            if (output.UseTime)
                            {
                                x = rubyLine.Points[i].XTimeSDMinus.Ticks;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                            }
                            else
                            {
                                x = rubyLine.Points[i].XSDMinus;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                            }

                            y = rubyLine.Points[i].YSDMinus;
                            if (y - output.ChartYAxisMin > 0)
                            {
                                y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                            }
                            else
                            {
                                y = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(y - output.ChartYAxisMin));
                            }

                            xyPount = new Point(x, y);
                            poly.Points.Add(xyPount);
                        }
                    }
                }
            }

            // Main point i-1 is mapped first because its Y is the fallback when only an X band
            // value is set for that point.
            if (output.UseTime)
            {
                x = rubyLine.Points[i - 1].XTime.Ticks;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                x = rubyLine.Points[i - 1].X;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
            }

            y = rubyLine.Points[i - 1].Y;
            y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));

            // The band corner for point i-1 is chosen by the same three cases as for point i.
            if (!double.IsNaN(rubyLine.Points[i - 1].YSDMinus) && double.IsNaN(rubyLine.Points[i - 1].XSDMinus) && rubyLine.Points[i - 1].XTimeSDMinus == DateTime.MinValue)
            {
                y = rubyLine.Points[i - 1].YSDMinus;
                if (y - output.ChartYAxisMin > 0)
                {
                    y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                }
                else
                {
                    y = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(y - output.ChartYAxisMin));
                }

                xyPount = new Point(x, y);
                poly.Points.Add(xyPount);
            }
            else
            {
                if (double.IsNaN(rubyLine.Points[i - 1].YSDMinus))
                {
                    if (!double.IsNaN(rubyLine.Points[i - 1].XSDMinus) || rubyLine.Points[i - 1].XTimeSDMinus != DateTime.MinValue)
                    {
                        if (output.UseTime)
                        {
                            x = rubyLine.Points[i - 1].XTimeSDMinus.Ticks;
                            x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                        }
                        else
                        {
                            x = rubyLine.Points[i - 1].XSDMinus;
                            x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                        }

                        xyPount = new Point(x, y);
                        poly.Points.Add(xyPount);
                    }
                }
                else
                {
                    if (double.IsNaN(rubyLine.Points[i - 1].XSDMinus) && double.IsNaN(rubyLine.Points[i - 1].YSDMinus) && rubyLine.Points[i - 1].XTimeSDMinus == DateTime.MinValue)
                    {
                        return null;
                    }

                    if (!double.IsNaN(rubyLine.Points[i - 1].XSDMinus))
                    {
                        if (!double.IsNaN(rubyLine.Points[i - 1].YSDMinus) || rubyLine.Points[i - 1].XTimeSDMinus != DateTime.MinValue)
                        {
                            if (output.UseTime)
                            {
                                x = rubyLine.Points[i - 1].XTimeSDMinus.Ticks;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                            }
                            else
                            {
                                x = rubyLine.Points[i - 1].XSDMinus;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                            }

                            y = rubyLine.Points[i - 1].YSDMinus;
                            if (y - output.ChartYAxisMin > 0)
                            {
                                y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                            }
                            else
                            {
                                y = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(y - output.ChartYAxisMin));
                            }

                            xyPount = new Point(x, y);
                            poly.Points.Add(xyPount);
                        }
                    }
                }
            }

            // Closing corner is the main point i-1, which completes the four-point outline.
            if (output.UseTime)
            {
                x = rubyLine.Points[i - 1].XTime.Ticks;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                x = rubyLine.Points[i - 1].X;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
            }

            y = rubyLine.Points[i - 1].Y;
            y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));

            xyPount = new Point(x, y);
            poly.Points.Add(xyPount);

            // Only a complete quadrilateral is added and returned.
            if (poly.Points.Count == 4)
            {
                BackgroundCanvas.Children.Add(poly);
                return poly;
            }

            return null;
        }

        /// <summary>
        /// Same construction as DrawSDMinus, using YSDPlus, XSDPlus, XTimeSDPlus and SDPlusColor of
        /// point i-1. It builds a filled four-corner band between points i and i-1, returns it when
        /// complete and otherwise returns null with nothing added.
        /// </summary>
        Polyline DrawSDPlus(RubyOutput output, double margin, double leftMargin, double lineHeight, double xPixelPerValue, double topMargin, double yMax, double yPixelPerValue, RubyLine rubyLine, int i, bool visibility)
        {
            // There is no band when either end lacks all three plus values.
            if ((double.IsNaN(rubyLine.Points[i].YSDPlus) && double.IsNaN(rubyLine.Points[i].XSDPlus) && rubyLine.Points[i].XTimeSDPlus == DateTime.MinValue) ||
                (double.IsNaN(rubyLine.Points[i - 1].YSDPlus) && double.IsNaN(rubyLine.Points[i - 1].XSDPlus) && rubyLine.Points[i - 1].XTimeSDPlus == DateTime.MinValue))
            {
                return null;
            }

            var poly = new Polyline();
            poly.Opacity = visibility ? 1d : 0d;
            poly.Stroke = new SolidColorBrush(rubyLine.Points[i - 1].SDPlusColor);
            poly.Fill = new SolidColorBrush(rubyLine.Points[i - 1].SDPlusColor);
            poly.SetValue(Panel.ZIndexProperty, rubyLine.ZIndex);

            double x = 0;
            double y = 0;

            if (output.UseTime)
            {
                x = rubyLine.Points[i].XTime.Ticks;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                x = rubyLine.Points[i].X;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
            }

            y = rubyLine.Points[i].Y;
            y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));

            var xyPount = new Point(x, y);
            poly.Points.Add(xyPount);

            // Only YSDPlus is set: the corner lies straight above or below the main point.
            if (!double.IsNaN(rubyLine.Points[i].YSDPlus) && double.IsNaN(rubyLine.Points[i].XSDPlus) && rubyLine.Points[i].XTimeSDPlus == DateTime.MinValue)
            {
                y = rubyLine.Points[i].YSDPlus;
                if (y - output.ChartYAxisMin > 0)
                {
                    y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                }
                else
                {
                    y = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(y - output.ChartYAxisMin));
                }

                xyPount = new Point(x, y);
                poly.Points.Add(xyPount);
            }
            else
            {
                if (double.IsNaN(rubyLine.Points[i].YSDPlus))
                {
                    if (!double.IsNaN(rubyLine.Points[i].XSDPlus) || rubyLine.Points[i].XTimeSDPlus != DateTime.MinValue)
                    {
                        if (output.UseTime)
                        {
                            x = rubyLine.Points[i].XTimeSDPlus.Ticks;
                            x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                        }
                        else
                        {
                            x = rubyLine.Points[i].XSDPlus;
                            x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                        }

                        xyPount = new Point(x, y);
                        poly.Points.Add(xyPount);
                    }
                }
                else
                {
                    if (!double.IsNaN(rubyLine.Points[i].YSDPlus))
                    {
                        if (!double.IsNaN(rubyLine.Points[i].XSDPlus) || rubyLine.Points[i].XTimeSDPlus != DateTime.MinValue)
                        {
                            if (output.UseTime)
                            {
                                x = rubyLine.Points[i].XTimeSDPlus.Ticks;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                            }
                            else
                            {
                                x = rubyLine.Points[i].XSDPlus;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                            }

                            y = rubyLine.Points[i].YSDPlus;
                            if (y - output.ChartYAxisMin > 0)
                            {
                                y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                            }
                            else
                            {
                                y = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(y - output.ChartYAxisMin));
                            }

                            xyPount = new Point(x, y);
                            poly.Points.Add(xyPount);
                        }
                    }
                }
            }

            if (output.UseTime)
            {
                x = rubyLine.Points[i - 1].XTime.Ticks;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                x = rubyLine.Points[i - 1].X;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
            }

            y = rubyLine.Points[i - 1].Y;
            y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));

            // Point i-1 uses the same three cases for its band corner as point i.
            if (!double.IsNaN(rubyLine.Points[i - 1].YSDPlus) && double.IsNaN(rubyLine.Points[i - 1].XSDPlus) && rubyLine.Points[i - 1].XTimeSDPlus == DateTime.MinValue)
            {
                y = rubyLine.Points[i - 1].YSDPlus;
                if (y - output.ChartYAxisMin > 0)
                {
                    y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                }
                else
                {
                    y = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(y - output.ChartYAxisMin));
                }

                xyPount = new Point(x, y);
                poly.Points.Add(xyPount);
            }
            else
            {
                if (double.IsNaN(rubyLine.Points[i - 1].YSDPlus))
                {
                    if (!double.IsNaN(rubyLine.Points[i - 1].XSDPlus) || rubyLine.Points[i - 1].XTimeSDPlus != DateTime.MinValue)
                    {
                        if (output.UseTime)
                        {
                            x = rubyLine.Points[i - 1].XTimeSDPlus.Ticks;
                            x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                        }
                        else
                        {
                            x = rubyLine.Points[i - 1].XSDPlus;
                            x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                        }

                        xyPount = new Point(x, y);
                        poly.Points.Add(xyPount);
                    }
                }
                else
                {
                    if (double.IsNaN(rubyLine.Points[i - 1].XSDPlus) && double.IsNaN(rubyLine.Points[i - 1].YSDPlus) && rubyLine.Points[i - 1].XTimeSDPlus == DateTime.MinValue)
                    {
                        return null;
                    }

                    if (!double.IsNaN(rubyLine.Points[i - 1].XSDPlus))
                    {
                        if (!double.IsNaN(rubyLine.Points[i - 1].YSDPlus) || rubyLine.Points[i - 1].XTimeSDPlus != DateTime.MinValue)
                        {
                            if (output.UseTime)
                            {
                                x = rubyLine.Points[i - 1].XTimeSDPlus.Ticks;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
                            }
                            else
                            {
                                x = rubyLine.Points[i - 1].XSDPlus;
                                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
                            }

                            y = rubyLine.Points[i - 1].YSDPlus;
                            if (y - output.ChartYAxisMin > 0)
                            {
                                y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));
                            }
                            else
                            {
                                y = margin + topMargin + lineHeight + yMax + (yPixelPerValue * Math.Abs(y - output.ChartYAxisMin));
                            }
                            xyPount = new Point(x, y);
                            poly.Points.Add(xyPount);
                        }
                    }
                }
            }

            if (output.UseTime)
            {
                x = rubyLine.Points[i - 1].XTime.Ticks;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisTimeMin.Ticks));
            }
            else
            {
                x = rubyLine.Points[i - 1].X;
                x = margin + leftMargin + lineHeight + (xPixelPerValue * (x - output.ChartXAxisMin));
            }

            y = rubyLine.Points[i - 1].Y;
            y = margin + topMargin + lineHeight + yMax - (yPixelPerValue * (y - output.ChartYAxisMin));

            xyPount = new Point(x, y);
            poly.Points.Add(xyPount);

            if (poly.Points.Count == 4)
            {
                BackgroundCanvas.Children.Add(poly);
                return poly;
            }

            return null;
        }

        /// <summary>
        /// Label-based axis drawing that takes the same arguments as DrawAxis. It draws the rotated
        /// Y caption on the left, both axis lines, a tick and a dashed grid line for every step
        /// after the first, and a label for every step. Grid lines are added even when
        /// AxisVisibility is false; captions, axis lines, ticks and labels are not.
        /// </summary>
        private void LDrawAxis(RubyOutput output, double margin, double leftMargin, double xMax, FormattedText sizeXAxis, double topMargin, FormattedText xMaxValueSize, double lineHeight, double yMax, FormattedText sizeYAxis, double xSteps, string timeFormat, double xPixelPerValue, double ySteps, double yPixelPerValue)
        {
            var chartColor = new SolidColorBrush(output.ChartColor);
            var zIndex = 1100;

            // Padding and Margin are zero so that the label occupies exactly its measured text
            // size, which the positioning below relies on.
            var yAxisCaption =
                new Label
                {
                    Content = output.YAxisCaption,
                    Foreground = chartColor,
                    FontWeight = FontWeights.Bold,
                    Name = "YAxisCaption",
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };

            yAxisCaption.SetValue(Panel.ZIndexProperty, zIndex);

            yAxisCaption.SetValue(Canvas.LeftProperty, 0.0);
            // The rotation turns about the label's top-left corner, so the text runs upward from
            // Top. Adding half its width to the vertical middle of the plot centres the caption
            // there.
            yAxisCaption.SetValue(Canvas.TopProperty, margin + topMargin + ((yMax / 2) + sizeYAxis.Width / 2));
            yAxisCaption.SetValue(UIElement.RenderTransformProperty, new RotateTransform(-90));


            // create axis
            if (output.AxisVisibility)
                BackgroundCanvas.Children.Add(yAxisCaption);
            #region yAxis
            var yAxisLine = new Polyline();
            yAxisLine.Name = "YAxisCaption_Line";
            yAxisLine.Stroke = new SolidColorBrush(output.ChartColor);
            yAxisLine.Points.Add(new Point(margin + leftMargin + lineHeight, margin + topMargin + lineHeight));
            yAxisLine.Points.Add(new Point(margin + leftMargin + lineHeight, margin + topMargin + lineHeight + yMax));
            yAxisLine.SetValue(Panel.ZIndexProperty, zIndex);
            if (output.AxisVisibility)
                BackgroundCanvas.Children.Add(yAxisLine);
            #endregion

            #region xAxis
            var xAxisLine = new Polyline();
            xAxisLine.Name = "XAxisCaption_Line";
            xAxisLine.Stroke = new SolidColorBrush(output.ChartColor);
            xAxisLine.Points.Add(new Point(margin + leftMargin + lineHeight, margin + topMargin + yMax + lineHeight));
            xAxisLine.Points.Add(new Point(margin + leftMargin + lineHeight + xMax, margin + topMargin + yMax + lineHeight));
            xAxisLine.SetValue(Panel.ZIndexProperty, zIndex);
            if (output.AxisVisibility)
                BackgroundCanvas.Children.Add(xAxisLine);
            #endregion

            #region xSteps
            // One label per step from the axis start. In time mode the step is added in ticks, so
            // ix 3 with a 2 s step lies 6 s after ChartXAxisTimeMin.
            for (double ix = 0; ix <= xSteps; ix++)
            {
                string text = string.Empty;

                double xSize = 0;
                if (output.UseTime)
                {
                    var ts = output.ChartXAxisTimeMin.AddTicks(((long)ix * output.ChartXAxisTimeStep.Ticks));
                    text = ts.ToString(timeFormat);
                    xSize = (xPixelPerValue * ts.Subtract(output.ChartXAxisTimeMin).Ticks);
                }
                else
                {
                    var d = output.ChartXAxisMin + (ix  * output.ChartXAxisStep);
                    text = d.ToString(CultureInfo.InvariantCulture);
                    xSize = (xPixelPerValue * (d - output.ChartXAxisMin));
                }

                // Step 0 lies on the Y axis, so only later steps get a grid line and a tick.
                if (ix > 0)
                {
                    if (!output.DisableGrid)
                    {
                        var xAxisLine1 = new Polyline();
                        xAxisLine1.Name = "XAxisCaption_Line_" + ix;
                        xAxisLine1.SetValue(Panel.ZIndexProperty, zIndex);
                        xAxisLine1.Stroke = new SolidColorBrush(output.ChartColor);
                        xAxisLine1.StrokeDashArray = new DoubleCollection { 2 };
                        xAxisLine1.Points.Add(new Point(margin + leftMargin + lineHeight + xSize, margin + topMargin + lineHeight));
                        xAxisLine1.Points.Add(new Point(margin + leftMargin + lineHeight + xSize, margin + topMargin + yMax));
                        BackgroundCanvas.Children.Add(xAxisLine1);
                    }

                    // The tick straddles the X axis line by lineHeight on each side.
                    var xAxisLine2 = new Polyline();
                    xAxisLine2.SetValue(Panel.ZIndexProperty, zIndex);
                    xAxisLine2.Stroke = new SolidColorBrush(output.ChartColor);
                    xAxisLine2.Points.Add(new Point(margin + leftMargin + lineHeight + xSize, margin + topMargin + yMax));
                    xAxisLine2.Points.Add(new Point(margin + leftMargin + lineHeight + xSize, margin + topMargin + yMax + (lineHeight * 2)));
                    if (output.AxisVisibility)
                    {
                        xAxisLine2.Name = "XAxisCaption_XLine_" + ix;
                        BackgroundCanvas.Children.Add(xAxisLine2);
                    }
                }


                var xAxisText = new Label
                {
                    Content = text,
                    Foreground = chartColor,
                    Name = "XAxisCaption_" + ix,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                xAxisText.SetValue(Panel.ZIndexProperty, zIndex);


                FormattedText tempTextSize = GetTextSize(text);
                if (output.UseTime)
                {
                    // Rotated time labels are shifted left by half the text height to centre them
                    // on the tick. Adding the text width to Top puts the upward-running text just
                    // below the ticks.
                    xAxisText.SetValue(Canvas.LeftProperty, margin + leftMargin + lineHeight + xSize - (tempTextSize.Height / 2));
                    xAxisText.SetValue(Canvas.TopProperty, margin + 2d + topMargin + yMax + (lineHeight * 2) + (tempTextSize.Width));
                    xAxisText.SetValue(UIElement.RenderTransformProperty, new RotateTransform(-90));
                }
                else
                {
                    xAxisText.SetValue(Canvas.LeftProperty, margin + leftMargin + lineHeight + xSize - (tempTextSize.Width / 2));
                    xAxisText.SetValue(Canvas.TopProperty, margin + topMargin + yMax + (lineHeight * 2));
                }
                if (output.AxisVisibility)
                    BackgroundCanvas.Children.Add(xAxisText);
            }
            #endregion

            #region ySteps
            // Y labels show the invariant value unformatted, placed left of the axis at margin +
            // leftMargin - width - margin and vertically centred on their step.
            for (double iy = 0; iy <= ySteps; iy++)
            {
                var d = output.ChartYAxisMin + (iy * output.ChartYAxisStep);
                var ySize = yPixelPerValue * (d - output.ChartYAxisMin);

                if (iy > 0)
                {
                    if (!output.DisableGrid)
                    {
                        var yAxisLine1 = new Polyline();
                        yAxisLine1.Name = "YAxisCaption_Line_" + iy;
                        yAxisLine1.SetValue(Panel.ZIndexProperty, zIndex);
                        yAxisLine1.Stroke = new SolidColorBrush(output.ChartColor);
                        yAxisLine1.StrokeDashArray = new DoubleCollection { 2 };
                        yAxisLine1.Points.Add(new Point(margin + leftMargin + lineHeight,
                            margin + topMargin + lineHeight + yMax - ySize));
                        yAxisLine1.Points.Add(new Point(margin + leftMargin + lineHeight + xMax,
                            margin + topMargin + lineHeight + yMax - ySize));
                        BackgroundCanvas.Children.Add(yAxisLine1);
                    }

                    // The tick crosses the Y axis, lineHeight on each side.
                    var yAxisLine2 = new Polyline();
                    yAxisLine2.SetValue(Panel.ZIndexProperty, zIndex);
                    yAxisLine2.Stroke = new SolidColorBrush(output.ChartColor);
                    yAxisLine2.Points.Add(new Point(margin + leftMargin + lineHeight - lineHeight,
                        margin + topMargin + lineHeight + yMax - ySize));
                    yAxisLine2.Points.Add(new Point(margin + leftMargin + lineHeight + lineHeight,
                        margin + topMargin + lineHeight + yMax - ySize));
                    if (output.AxisVisibility)
                    {
                        yAxisLine2.Name = "YAxisCaption_YLine_" + iy;
                        BackgroundCanvas.Children.Add(yAxisLine2);
                    }
                }

                var text = d.ToString(CultureInfo.InvariantCulture);
                var yAxisText = new Label
                {
                    Content = text,
                    Foreground = chartColor,
                    Name = "YAxisCaption_" + iy,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                var textSize = GetTextSize(text);
                yAxisText.SetValue(Panel.ZIndexProperty, zIndex);
                // Each label's right edge sits at leftMargin, with its width measured per label.
                yAxisText.SetValue(Canvas.LeftProperty, margin + leftMargin - textSize.Width - margin);
                yAxisText.SetValue(Canvas.TopProperty, margin + topMargin + lineHeight + yMax - ySize - (textSize.Height / 2));
                if (output.AxisVisibility)
                    BackgroundCanvas.Children.Add(yAxisText);
            }
            #endregion
        }
        /// <summary>
        /// Draws the visible axes: the X caption centred below the tick labels, the Y caption
        /// rotated on the left, and both axis lines. X ticks, grid and labels come from CreateXAxis
        /// or CreateXAxisInvert, followed by the Y ticks, grid and right-aligned labels. With
        /// AxisVisibility false it draws nothing, grid included. It reads LXMax and mHeight, so
        /// DrawChart must have stored and reduced them first.
        /// </summary>
        private  void DrawAxis(RubyOutput output, double margin, double leftMargin, double xMax, FormattedText sizeXAxis, double topMargin, FormattedText xMaxValueSize, double lineHeight, double yMax, FormattedText sizeYAxis, double xSteps, string timeFormat, double xPixelPerValue, double ySteps, double yPixelPerValue)
        {
            if (!output.AxisVisibility)
                return;
            List<long> lstTimer = new List<long>();
            long lastTimer = HiPerfTimer.GetTick();
            var chartColor = new SolidColorBrush(output.ChartColor);
            var zIndex = 1100;
            // The axis length comes from the stored layout rather than from the xMax argument.
            double xSizeMax = LXMax;
            #region xAxis Title
            // Axis origin: the left edge of the plot and the top of the Y axis, shared by the
            // tick, grid and label code below.
            var xAxisX = margin + leftMargin + lineHeight;
            var xAxisY = margin + topMargin + lineHeight;
            var yAxisCaption =
                new Label
                {
                    Content = output.XAxisCaption,
                    Foreground = chartColor,
                    FontWeight = FontWeights.Bold,
                    Name = "XAxisCaption",
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };

            yAxisCaption.SetValue(Panel.ZIndexProperty, zIndex);
            if (output.UseTime)
            {
                yAxisCaption.SetValue(Canvas.LeftProperty, margin + leftMargin + xSizeMax / 2 - sizeXAxis.Width / 2);
                // The X caption goes below the rotated time labels' extent (their width) plus the
                // tick allowance and a gap; numeric labels use their height instead.
                yAxisCaption.SetValue(Canvas.TopProperty, margin + topMargin + mHeight + xMaxValueSize.Width + (lineHeight * 2) + margin);
            }
            else
            {
                yAxisCaption.SetValue(Canvas.LeftProperty, margin + leftMargin + xSizeMax / 2 - sizeXAxis.Width / 2);
                yAxisCaption.SetValue(Canvas.TopProperty, margin + topMargin + mHeight + xMaxValueSize.Height + (lineHeight * 2) + margin);

            }


            // create axis
            BackgroundCanvas.Children.Add(yAxisCaption);

            var currentTimer = HiPerfTimer.GetTick();
            lstTimer.Add(currentTimer - lastTimer);
            lastTimer = currentTimer;
            #endregion

            #region yAxis Title
            var xAChartCaption1 =
                new TextBlock
                {
                    Text = output.YAxisCaption,
                    Foreground = chartColor,
                    FontWeight = FontWeights.Bold,
                    Name = "YAxisCaption",
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };

            xAChartCaption1.SetValue(Panel.ZIndexProperty, zIndex);

            xAChartCaption1.SetValue(Canvas.LeftProperty, 0.0d);
            // Rotated -90 degrees about its top-left corner, so adding half the caption width to
            // the plot's vertical middle centres the text on the Y axis.
            xAChartCaption1.SetValue(Canvas.TopProperty, margin + topMargin + ((yMax / 2) + sizeYAxis.Width / 2));
            xAChartCaption1.SetValue(UIElement.RenderTransformProperty, new RotateTransform(-90));
            BackgroundCanvas.Children.Add(xAChartCaption1);

            currentTimer = HiPerfTimer.GetTick();
            lstTimer.Add(currentTimer - lastTimer);
            lastTimer = currentTimer;

            #endregion

            #region createYaxisLine
            // The Y axis line runs from the axis top down yMax pixels.
            var yAxisLine = new Polyline();
            yAxisLine.Name = "YAxisCaption_Line";
            yAxisLine.Stroke = new SolidColorBrush(output.ChartColor);
            yAxisLine.Points.Add(new Point(xAxisX, xAxisY));
            yAxisLine.Points.Add(new Point(xAxisX, xAxisY + yMax));
            yAxisLine.SetValue(Panel.ZIndexProperty, zIndex);
            BackgroundCanvas.Children.Add(yAxisLine);

            currentTimer = HiPerfTimer.GetTick();
            lstTimer.Add(currentTimer - lastTimer);
            lastTimer = currentTimer;
            #endregion
            #region createXaxisLine
            // The X axis line lies lineHeight below margin + topMargin + yMax and runs the stored
            // axis length.
            var xAxisLine = new Polyline();
            xAxisLine.Name = "XAxisCaption_Line";
            xAxisLine.Stroke = new SolidColorBrush(output.ChartColor);
            xAxisLine.Points.Add(new Point(xAxisX, margin + topMargin + yMax + lineHeight));
            xAxisLine.Points.Add(new Point(xAxisX + xSizeMax, margin + topMargin + yMax + lineHeight));
            xAxisLine.SetValue(Panel.ZIndexProperty, zIndex);
            BackgroundCanvas.Children.Add(xAxisLine);
            currentTimer = HiPerfTimer.GetTick();
            lstTimer.Add(currentTimer - lastTimer);
            lastTimer = currentTimer;
            #endregion
           
            // The brush and the dash collection are created once and shared by every grid and tick
            // line.
            FormattedText xMaxValueTextSize=null;
            var xBrush = new SolidColorBrush(output.ChartColor);
            var xStrokeDash =  new DoubleCollection { 2 };
            //generate chart lines
            if (output.InvertXAxisLabels)
            {
                // Both branches place ticks the same way; the inverted variant changes only the
                // label text when ZeroTime is set.
                CreateXAxisInvert(output, margin, topMargin, lineHeight, yMax, xSteps, timeFormat, xPixelPerValue, zIndex, xBrush, xStrokeDash, xAxisX, xAxisY, chartColor, xMaxValueTextSize);
            }
            else
            {
                CreateXAxis(output, margin, topMargin, lineHeight, yMax, xSteps, timeFormat, xPixelPerValue, zIndex, xBrush, xStrokeDash, xAxisX, xAxisY, chartColor, xMaxValueTextSize);
            }

            currentTimer = HiPerfTimer.GetTick();
            lstTimer.Add(currentTimer - lastTimer);
            lastTimer = currentTimer;

            xMaxValueTextSize = null;

            // One grid line, tick and label per Y step. Step 0 sits on the X axis and gets only a
            // label.
            for (double iy = 0; iy <= ySteps; iy++)
            {
                var d = output.ChartYAxisMin + (iy * output.ChartYAxisStep);
                var ySize = yPixelPerValue * (d - output.ChartYAxisMin);

                if (iy > 0)
                {
                    if (!output.DisableGrid)
                    {
                        var yAxisLine1 = new Polyline();
                        yAxisLine1.Name = "YAxisCaption_Line_" + iy;
                        yAxisLine1.SetValue(Panel.ZIndexProperty, zIndex);
                        yAxisLine1.Stroke = xBrush;
                        yAxisLine1.StrokeDashArray = xStrokeDash;
                        // Grid lines sit at axis top + yMax minus the step offset, so higher steps
                        // appear higher on screen.
                        yAxisLine1.Points.Add(new Point(xAxisX, xAxisY + yMax - ySize));
                        yAxisLine1.Points.Add(new Point(xAxisX + xSizeMax, xAxisY + yMax - ySize));
                        BackgroundCanvas.Children.Add(yAxisLine1);
                    }


                    // The tick crosses the Y axis by lineHeight each way.
                    var yAxisLine2 = new Polyline();
                    yAxisLine2.SetValue(Panel.ZIndexProperty, zIndex);
                    yAxisLine2.Stroke =xBrush;
                    yAxisLine2.Points.Add(new Point(xAxisX - lineHeight, xAxisY + yMax - ySize));
                    yAxisLine2.Points.Add(new Point(xAxisX + lineHeight, xAxisY + yMax - ySize));
                    yAxisLine2.Name = "YAxisCaption_YLine_" + iy;

                    BackgroundCanvas.Children.Add(yAxisLine2);
                }

                // Values whose invariant text contains a '.' are reformatted with ChartYFormat
                // after rounding to four places.
                string text = d.ToString(CultureInfo.InvariantCulture);
                if (text.IndexOf(".") != -1)
                    text = string.Format(output.ChartYFormat, Math.Round(d, 4));


                // The label box width is measured once, from the wider of the first and last
                // labels, the same pair DrawChart used to size leftMargin.
                if (xMaxValueTextSize == null)
                {
                    var min = output.ChartYAxisMin;
                    var minText = min.ToString(CultureInfo.InvariantCulture);
                    if (minText.IndexOf(".") != -1)
                        minText = string.Format(output.ChartYFormat, Math.Round(min, 4));

                    var xMinTextSize = GetTextSize(minText);

                    var max = output.ChartYAxisMin + ((long)ySteps * output.ChartYAxisStep);
                    var maxText = max.ToString(CultureInfo.InvariantCulture);
                    if (maxText.IndexOf(".") != -1)
                        maxText = string.Format(output.ChartYFormat, Math.Round(max, 4));

                    var xMaxTextSize = GetTextSize(maxText);

                    xMaxValueTextSize = xMinTextSize.Width > xMaxTextSize.Width ? xMinTextSize : xMaxTextSize;
                }

                // A fixed width with right alignment makes all Y labels end at the same x. With
                // leftMargin 40 and a 24-pixel box, Left = 5 + 40 - 24 - 5 = 16 and the text ends
                // at 40.
                var yAxisText = new TextBlock
                {
                    Text = text,
                    Foreground = chartColor,
                    Name = "YAxisCaption_" + iy,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Width = xMaxValueTextSize.Width,
                    TextAlignment = TextAlignment.Right
                };
                yAxisText.SetValue(Panel.ZIndexProperty, zIndex);
                yAxisText.SetValue(Canvas.LeftProperty, margin + leftMargin - xMaxValueTextSize.Width - margin);
                yAxisText.SetValue(Canvas.TopProperty, xAxisY + yMax - ySize - (xMaxValueTextSize.Height / 2));
                BackgroundCanvas.Children.Add(yAxisText);
            }

            currentTimer = HiPerfTimer.GetTick();
            lstTimer.Add(currentTimer - lastTimer);
        }

        /// <summary>
        /// Draws the X ticks, dashed grid and labels for each step from 0 to xSteps. chartColor is
        /// the line brush and forground the text brush. leftMarginTemp and topMarginTemp are the x
        /// of the axis origin and the top of the Y axis. sizeText serves as a working variable that
        /// each step overwrites with its label's measured size.
        /// </summary>
        private void CreateXAxis(RubyOutput output, double margin, double topMargin, double lineHeight, double yMax, double xSteps, string timeFormat, double xPixelPerValue, int zIndex, SolidColorBrush chartColor, DoubleCollection strokeDash, double leftMarginTemp, double topMarginTemp, SolidColorBrush forground, FormattedText sizeText)
        {
            for (double ix = 0; ix <= xSteps; ix++)
            {
                string text = string.Empty;

                double xSize = 0;
                // Tick offset in pixels from the axis start. In time mode the step is added in
                // ticks, so ix 2 with a 500 ms step lies 1 s in.
                if (output.UseTime)
                {
                    var ts = output.ChartXAxisTimeMin.AddTicks(((long)ix * output.ChartXAxisTimeStep.Ticks));
                    text = ts.ToString(timeFormat);
                    xSize = (xPixelPerValue * ts.Subtract(output.ChartXAxisTimeMin).Ticks);
                }
                else
                {
                    var d = output.ChartXAxisMin + (ix  * output.ChartXAxisStep);
                    text = d.ToString(CultureInfo.InvariantCulture);
                    xSize = (xPixelPerValue * (d - output.ChartXAxisMin));
                }

                // The grid line runs from the top of the Y axis to the plot bottom, and the tick
                // straddles the X axis line by lineHeight each way.
                if (ix > 0)
                {
                    if (!output.DisableGrid)
                    {
                        var xAxisLine1 = new Polyline();
                        xAxisLine1.Name = "XAxisCaption_Line_" + ix;
                        xAxisLine1.SetValue(Panel.ZIndexProperty, zIndex);
                        xAxisLine1.Stroke = chartColor;
                        xAxisLine1.StrokeDashArray = strokeDash;
                        xAxisLine1.Points.Add(new Point(leftMarginTemp + xSize, topMarginTemp));
                        xAxisLine1.Points.Add(new Point(leftMarginTemp + xSize, margin + topMargin + yMax));
                        BackgroundCanvas.Children.Add(xAxisLine1);
                    }

                    var xAxisLine2 = new Polyline();
                    xAxisLine2.SetValue(Panel.ZIndexProperty, zIndex);
                    xAxisLine2.Stroke = chartColor;
                    xAxisLine2.Points.Add(new Point(leftMarginTemp + xSize, margin + topMargin + yMax));
                    xAxisLine2.Points.Add(new Point(leftMarginTemp + xSize, margin + topMargin + yMax + (lineHeight * 2)));
                    xAxisLine2.Name = "XAxisCaption_XLine_" + ix;
                    BackgroundCanvas.Children.Add(xAxisLine2);
                }


                var xAxisText = new TextBlock
                {
                    Text = text,
                    Foreground = forground,
                    Name = "XAxisCaption_" + ix,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                xAxisText.SetValue(Panel.ZIndexProperty, zIndex);
                sizeText = sizeText != null ? GetTextSize(text) : GetTextSize(text);
                if (output.UseTime)
                {
                    // Rotated time labels are centred on the tick by half their height and moved
                    // down by their width, so the upward-running text sits below the ticks.
                    xAxisText.SetValue(Canvas.LeftProperty, leftMarginTemp + xSize - (sizeText.Height / 2));
                    xAxisText.SetValue(Canvas.TopProperty, margin + 2d + topMargin + yMax + (lineHeight * 2) + (sizeText.Width));
                    xAxisText.SetValue(UIElement.RenderTransformProperty, new RotateTransform(-90));
                }
                else
                {
                    xAxisText.SetValue(Canvas.LeftProperty, leftMarginTemp + xSize - (sizeText.Width / 2));
                    xAxisText.SetValue(Canvas.TopProperty, margin + topMargin + yMax + (lineHeight * 2));
                }

                BackgroundCanvas.Children.Add(xAxisText);
            }
        }
        /// <summary>
        /// Same layout as CreateXAxis. When output.ZeroTime is set, the time labels instead show
        /// each tick's time-of-day distance from ZeroTime, with a minus sign for ticks before it.
        /// </summary>
        private void CreateXAxisInvert(RubyOutput output, double margin, double topMargin, double lineHeight, double yMax, double xSteps, string timeFormat, double xPixelPerValue, int zIndex, SolidColorBrush chartColor, DoubleCollection strokeDash, double leftMarginTemp, double topMarginTemp, SolidColorBrush forground, FormattedText sizeText)
        {

            for (double ix = 0; ix <= xSteps; ix++)
            {
                string text = string.Empty;

                double xSize = 0;
                if (output.UseTime)
                {
                    DateTime ts;
                    if (output.ZeroTime != DateTime.MinValue)
                    {
                        // newZero works out to ChartXAxisTimeMin, so tempZero is the tick's
                        // absolute time.
                        var newZero = output.ZeroTime.AddTicks(-output.ZeroTime.Subtract(output.ChartXAxisTimeMin).Ticks);
                        var tempZero = newZero.AddTicks(((long)ix * output.ChartXAxisTimeStep.Ticks));
                        // Only times of day are compared. With an axis start of 10:00:00, ZeroTime
                        // 10:00:05, a 2 s step and format ss.fff, tick 0 shows -05.000 and tick 3
                        // (10:00:06) shows 01.000.
                        if (tempZero.TimeOfDay >= output.ZeroTime.TimeOfDay)
                        {
                            // The difference is added to today's midnight so that it can be
                            // written with the time format.
                            var tempText = DateTime.Now.Date.AddTicks(tempZero.TimeOfDay.Subtract(output.ZeroTime.TimeOfDay).Ticks);
                            text = tempText.ToString(timeFormat);
                        }
                        else
                        {
                            var tempText = DateTime.Now.Date.AddTicks(output.ZeroTime.TimeOfDay.Subtract(tempZero.TimeOfDay).Ticks);
                            text = "-" + tempText.ToString(timeFormat);
                        }
                    }
                    else
                    {
                        text = output.ChartXAxisTimeMin.AddTicks(((long)ix * output.ChartXAxisTimeStep.Ticks)).ToString(timeFormat);
                    }


                    // The position comes from the absolute tick time, as in CreateXAxis.
                    ts = output.ChartXAxisTimeMin.AddTicks(((long)ix * output.ChartXAxisTimeStep.Ticks));
                    xSize = (xPixelPerValue * ts.Subtract(output.ChartXAxisTimeMin).Ticks);
                }
                else
                {
                    var d = output.ChartXAxisMin + (ix * output.ChartXAxisStep);
                    text = d.ToString(CultureInfo.InvariantCulture);
                    xSize = (xPixelPerValue * (d - output.ChartXAxisMin));
                }

                if (ix > 0)
                {
                    if (!output.DisableGrid)
                    {
                        var xAxisLine1 = new Polyline();
                        xAxisLine1.Name = "XAxisCaption_Line_" + ix;
                        xAxisLine1.SetValue(Panel.ZIndexProperty, zIndex);
                        xAxisLine1.Stroke = chartColor;
                        xAxisLine1.StrokeDashArray = strokeDash;
                        xAxisLine1.Points.Add(new Point(leftMarginTemp + xSize, topMarginTemp));
                        xAxisLine1.Points.Add(new Point(leftMarginTemp + xSize, margin + topMargin + yMax));
                        BackgroundCanvas.Children.Add(xAxisLine1);
                    }

                    var xAxisLine2 = new Polyline();
                    xAxisLine2.SetValue(Panel.ZIndexProperty, zIndex);
                    xAxisLine2.Stroke = chartColor;
                    xAxisLine2.Points.Add(new Point(leftMarginTemp + xSize, margin + topMargin + yMax));
                    xAxisLine2.Points.Add(new Point(leftMarginTemp + xSize, margin + topMargin + yMax + (lineHeight * 2)));
                    xAxisLine2.Name = "XAxisCaption_XLine_" + ix;
                    BackgroundCanvas.Children.Add(xAxisLine2);
                }


                var xAxisText = new TextBlock
                {
                    Text = text,
                    Foreground = forground,
                    Name = "XAxisCaption_" + ix,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                xAxisText.SetValue(Panel.ZIndexProperty, zIndex);
                sizeText = sizeText != null ? GetTextSize(text) : GetTextSize(text);
                if (output.UseTime)
                {
                    xAxisText.SetValue(Canvas.LeftProperty, leftMarginTemp + xSize - (sizeText.Height / 2));
                    xAxisText.SetValue(Canvas.TopProperty, margin + 2d + topMargin + yMax + (lineHeight * 2) + (sizeText.Width));
                    xAxisText.SetValue(UIElement.RenderTransformProperty, new RotateTransform(-90));
                }
                else
                {
                    xAxisText.SetValue(Canvas.LeftProperty, leftMarginTemp + xSize - (sizeText.Width / 2));
                    xAxisText.SetValue(Canvas.TopProperty, margin + topMargin + yMax + (lineHeight * 2));
                }

                BackgroundCanvas.Children.Add(xAxisText);
            }
        }

        /// <summary>
        /// Draws eleven target rings into BackgroundCanvasBack, centred on value (0, 0) of the
        /// chart axes, with ring numbers on rings 1 to 8. The target type and sizes come from the
        /// providers. Rings use the unflipped Y mapping of DrawShape, measured from one lineHeight
        /// below the top of the Y axis.
        /// </summary>
        private void CreateTarget(RubyOutput output, double margin, double leftMargin, double topMargin, double lineHeight, double xMax, double yMax, double xPixelPerValue, double yPixelPerValue)
        {
            // The back canvas is cleared so that only one set of rings exists; InitControl does
            // not touch this canvas.
            BackgroundCanvasBack.Children.Clear();
            var target = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            var firstBlackTargetRadius = ProviderFactory.Instance.CalcProvider.getFirstBlackNumberTargetSize(target) / 2;
            var kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            var kaliberSize = ProviderFactory.Instance.CalcProvider.getKaliberSize(kaliber);
            bool paintBlack = false;
            int bIndex = 0;
            var myBlack = Brushes.Black;
            myBlack.Freeze();

            var blackTargetRadius = ProviderFactory.Instance.CalcProvider.getBlackTargetSize(target) / 2;

            double x1 = margin + leftMargin + lineHeight;
            double y1 = margin + topMargin + lineHeight * 2;
            // Each ring is an ellipse spanning plus and minus its radius around the origin. Radius
            // 50, scale 2 and axis min -100 give Left = x1 + 100 and a width of 200 pixels.
            for (int iRing = 1; iRing <= 11; iRing++)
            {
                var ringRadius = ProviderFactory.Instance.CalcProvider.getMaxRadius(iRing, target) / 20;
                var ringWidth = ProviderFactory.Instance.CalcProvider.getDistance(target) / 10;
                var recX = new Ellipse();
                recX.Name = "TargetEllipse_" + bIndex;

                double ellipseX = -ringRadius;
                ellipseX = x1 + (xPixelPerValue * (ellipseX - output.ChartXAxisMin));

                double ellipseY = -ringRadius;
                ellipseY = y1 + yPixelPerValue * (ellipseY - output.ChartYAxisMin);

                recX.SetValue(Canvas.LeftProperty, ellipseX);
                recX.SetValue(Canvas.TopProperty, ellipseY);
                // ZIndex iRing - 9000 keeps the rings below all other content, with higher ring
                // numbers stacked above lower ones.
                recX.SetValue(Panel.ZIndexProperty, (iRing - 9000));

                var x1P = x1 + (xPixelPerValue * (-ringRadius - output.ChartXAxisMin));
                var x2P = x1 + (xPixelPerValue * (ringRadius - output.ChartXAxisMin));
                var y1P = y1 + yPixelPerValue * (-ringRadius - output.ChartYAxisMin);
                var y2P = y1 + yPixelPerValue * (ringRadius - output.ChartYAxisMin);

                recX.Width = (x2P - x1P);
                recX.Height = (y2P - y1P);

                // Rings inside the black radius get a white outline so they stay visible on black.
                recX.Stroke = blackTargetRadius > ringRadius ? Brushes.White : Brushes.Black;

                // The first ring whose radius is at or below the first-black radius is filled
                // black. paintBlack then stops filling, so later rings are transparent and show
                // that black disc, while rings before it are filled white.
                if (firstBlackTargetRadius >= ringRadius && !paintBlack)
                {
                    if (!paintBlack)
                        recX.Fill = new SolidColorBrush(Colors.Black);
                    recX.Fill = myBlack;
                    paintBlack = true;
                }
                else if (!paintBlack)
                {
                    recX.Fill = new SolidColorBrush(Colors.White);
                }

                // On Pistole25m5Ringe, rings 10 and 11 are filled white.
                if (iRing >= 10 && (target == Target.Pistole25m5Ringe))
                {
                    recX.Fill = Brushes.White;
                }

                BackgroundCanvasBack.Children.Add(recX);

                // Rings 1 to 8 get their number four times, on each side of the ring band.
                if (iRing <= 8)
                {
                    var rectYStart = 0 - ringRadius;
                    rectYStart = (y1 + yPixelPerValue * (rectYStart - output.ChartYAxisMin));

                    var rectYEnd = 0 - ringRadius + (ringWidth / 2);
                    rectYEnd = (y1 + yPixelPerValue * (rectYEnd - output.ChartYAxisMin));

                    // The font size is the pixel height of half a ring width; ringWidth 5 at scale
                    // 4 gives 10.
                    var size = rectYEnd - rectYStart;

                    // Numbers inside the black area are white and all others black.
                    var mSb = firstBlackTargetRadius >= ringRadius ? Brushes.White : Brushes.Black;

                    Label myTextBox = new Label();
                    myTextBox = new Label()
                    {
                        Content = iRing.ToString(),
                        FontSize = size,
                        Foreground = mSb,
                        Name = "TargetText_" + iRing + "_" + (iRing + 1),
                        Padding = new Thickness(0),
                        Margin = new Thickness(0),
                        HorizontalContentAlignment =  HorizontalAlignment.Left,
                        VerticalContentAlignment =  VerticalAlignment.Top
                    };
                    var fontFamilyName = myTextBox.FontFamily.FamilyNames.First();
                    FormattedText sizeList = new FormattedText(
                        iRing.ToString(),
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(fontFamilyName.Value),
                        size, mSb);
                    // Each copy sits in the middle of the band, ringRadius - ringWidth/2 from the
                    // centre, and is centred on its measured size. Cases 0 and 1 lie on the
                    // smaller-X and larger-X sides, and cases 2 and 3 on the smaller-Y and
                    // larger-Y sides.
                    for (int i = 0; i < 4; i++)
                    {
                        myTextBox = new Label()
                        {
                            Content = iRing.ToString(),
                            FontSize = size,
                            Foreground = mSb,
                            Name = "TargetText_" + iRing + "_" + (iRing + 1),
                            Padding = new Thickness(0),
                            Margin = new Thickness(0),
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                            VerticalContentAlignment = System.Windows.VerticalAlignment.Top
                        };
                        myTextBox.SetValue(Panel.ZIndexProperty, (iRing - 9000));

                        switch (i)
                        {
                            case 0:
                                ellipseX = -ringRadius + (ringWidth / 2);
                                ellipseX = (x1 + (xPixelPerValue * (ellipseX - output.ChartXAxisMin)));
                                ellipseY = 0;
                                ellipseY = (y1 + (yPixelPerValue * (ellipseY - output.ChartYAxisMin)));
                                myTextBox.SetValue(Canvas.LeftProperty, ellipseX - sizeList.Width / 2);
                                myTextBox.SetValue(Canvas.TopProperty, ellipseY - sizeList.Height / 2);
                                break;
                            case 1:
                                ellipseX = ringRadius - (ringWidth / 2);
                                ellipseX = (x1 + (xPixelPerValue * (ellipseX - output.ChartXAxisMin)));
                                ellipseY = 0;
                                ellipseY = (y1 + (yPixelPerValue * (ellipseY - output.ChartYAxisMin)));
                                myTextBox.SetValue(Canvas.LeftProperty, ellipseX - sizeList.Width / 2);
                                myTextBox.SetValue(Canvas.TopProperty, ellipseY - sizeList.Height / 2);
                                break;
                            case 2:
                                ellipseX = 0;
                                ellipseX = (x1 + (xPixelPerValue * (ellipseX - output.ChartXAxisMin)));
                                ellipseY = -ringRadius + (ringWidth / 2);
                                ellipseY = (y1 + (yPixelPerValue * (ellipseY - output.ChartYAxisMin)));
                                myTextBox.SetValue(Canvas.LeftProperty, ellipseX - sizeList.Width / 2);
                                myTextBox.SetValue(Canvas.TopProperty, ellipseY - sizeList.Height / 2);
                                break;
                            case 3:
                                ellipseX = 0;
                                ellipseX = (x1 + (xPixelPerValue * (ellipseX - output.ChartXAxisMin)));
                                ellipseY = ringRadius - (ringWidth / 2);
                                ellipseY = (y1 + (yPixelPerValue * (ellipseY - output.ChartYAxisMin)));
                                myTextBox.SetValue(Canvas.LeftProperty, ellipseX - sizeList.Width / 2);
                                myTextBox.SetValue(Canvas.TopProperty, ellipseY - sizeList.Height / 2);
                                break;
                        }
                        BackgroundCanvasBack.Children.Add(myTextBox);
                    }
                }
            }
        }

        /// <summary>
        /// Measures txt as a FormattedText in the default Label font family at fontSize, or at the
        /// default Label size when fontSize is 0. Callers read Width and Height to reserve space
        /// and centre labels. The default values come from a new Label created on each call.
        /// </summary>
        private FormattedText GetTextSize(string txt, double fontSize = 0, bool bold = false)
        {
            double size = fontSize == 0 ? (new Label().FontSize) : fontSize;

            var lblTestFontProperties =
                new Label
                {
                    Content = txt,
                    FontSize = size,
                    Name = "Test_Textbox",
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };

            if (bold)
                lblTestFontProperties.FontWeight = FontWeights.Bold;
            var fontFamilyName = lblTestFontProperties.FontFamily.FamilyNames.First();
            return new FormattedText(
                lblTestFontProperties.Content.ToString(),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamilyName.Value),
                lblTestFontProperties.FontSize, lblTestFontProperties.Foreground);
        }

        /// <summary>
        /// Redraws from the stored output as a resize, so the target is drawn as well.
        /// </summary>
        public void Update()
        {
            InitControl(mOutput, true, true);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // In online feedback mode the stored output's lines are emptied before redrawing, so
            // data gathered before the resize is dropped.
            if (IsOnlineFeedback && mOutput != null && mOutput.Lines != null)
            {
                mOutput.Lines.Clear();
            }

            // Redrawn as a resize so that the layout matches the new size and the target is
            // redrawn.
            InitControl(mOutput, true, true);

            if(OnResizeFinish != null)
                OnResizeFinish.Invoke(this,System.EventArgs.Empty);
        }

        /// <summary>
        /// Each left-button release toggles IsBig and raises the matching event with null
        /// arguments.
        /// </summary>
        private void LineChartControl_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsBig)
            {
                IsBig = false;
                MakeSmallEvent?.Invoke(this,null);
            }
            else
            {
                IsBig = true;
                MakeBigEvent?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Starts, resumes or restarts the animation, and requires a drawn output with UseAnimation
        /// so that the button and storyboard exist. A paused storyboard is resumed, or begun if it
        /// was not paused, and the method returns if that did not throw. Otherwise, when not
        /// already playing, the chart is redrawn with hidden elements and a fresh storyboard. The
        /// button then turns into a red Stop, and the storyboard is rewound and begun.
        /// </summary>
        public void Play()
        {
            var createNewStory = true;
            if (IsBreaking)
            {
                try
                {
                    if (mStoryboard.GetIsPaused())
                        mStoryboard.Resume();
                    else
                        mStoryboard.Begin();

                    createNewStory = false;
                }
                catch (Exception)
                {
                }

                if (!createNewStory)
                {
                    IsBreaking = false;
                    return;
                }
            }

            // Redrawing with visibility false rebuilds the storyboard and makes lines, shapes and
            // images start transparent, so the show animations reveal them over time.
            if (!IsPlaying)
                InitControl(mOutput, false);

            IsPlaying = true;
            IsBreaking = false;
            mPlayButton.Content = "Stop";
            mPlayButton.Background = Brushes.Red;

            mStoryboard.Seek(TimeSpan.FromSeconds(0),TimeSeekOrigin.BeginTime);

            try
            {
                mStoryboard.Begin();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pauses the storyboard and marks it so that the next Play resumes from the same point;
        /// failures are ignored.
        /// </summary>
        public void Break()
        {
            IsBreaking = true;
            try
            {
                mStoryboard.Pause();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stops the storyboard, clears the playing flags and forces a garbage collection. It then
        /// redraws fully visible unless noinit is true, and that redraw also recreates the button
        /// with the Play caption.
        /// </summary>
        public void Stop(bool noinit = false)
        {
            if (mStoryboard != null)
            {
                mStoryboard.Stop();
                IsPlaying = false;
                IsBreaking = false;
                // A full collection plus a wait for finalizers runs on the calling thread every
                // time a storyboard is stopped.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            if (noinit)
                return;

            InitControl(mOutput, true);
        }

        /// <summary>
        /// When the storyboard ends after its last key frame or opacity step, Stop redraws the
        /// chart fully visible.
        /// </summary>
        private void mStoryboard_Completed(object sende, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Replaces the storyboard and detaches Completed from the old one, so the old one no
        /// longer triggers Stop.
        /// </summary>
        private void CreateStoryboard()
        {
            if (mStoryboard != null)
            {
                mStoryboard.Completed -= mStoryboard_Completed;
                mStoryboard = null;
            }

            mStoryboard = new Storyboard();
            mStoryboard.Completed += mStoryboard_Completed;
        }

        /// <summary>
        /// Schedules a 1 ms opacity drop to 0 at starttime milliseconds after the storyboard
        /// begins; the animation holds its end value, so the element stays hidden. Does nothing
        /// without a storyboard or for a negative start, which is a hide time before
        /// output.AnimationTime.
        /// </summary>
        private void CreateHideAnimation(Shape shape, double starttime)
        {
            if (mStoryboard == null)
                return;

            if (starttime < 0)
                return;

            var Hideda = new DoubleAnimation();
            Hideda.To = 0;
            Hideda.Duration = TimeSpan.FromMilliseconds(1);
            Hideda.BeginTime = TimeSpan.FromMilliseconds(starttime);

            Storyboard.SetTarget(Hideda, shape);
            Storyboard.SetTargetProperty(Hideda, new PropertyPath("Opacity"));

            mStoryboard.Children.Add(Hideda);
        }

        /// <summary>
        /// Schedules a 1 ms opacity rise to 1 at starttime milliseconds. With a negative start or
        /// no storyboard, the element keeps the opacity it was drawn with, which is 0 during Play.
        /// </summary>
        private void CreateShowAnimation(Shape shape, double starttime)
        {
            if (mStoryboard == null)
                return;

            if (starttime < 0)
                return;
            var Showda = new DoubleAnimation();
            Showda.To = 1;
            Showda.Duration = TimeSpan.FromMilliseconds(1);
            Showda.BeginTime = TimeSpan.FromMilliseconds(starttime);

            Storyboard.SetTarget(Showda, shape);
            Storyboard.SetTargetProperty(Showda, new PropertyPath("Opacity"));

            mStoryboard.Children.Add(Showda);
        }

        /// <summary>
        /// Image variant of the hide step, with the same timing and guards.
        /// </summary>
        private void CreateHideAnimation(Image shape, double starttime)
        {
            if (mStoryboard == null)
                return;
            if (starttime < 0)
                return;

            var Hideda = new DoubleAnimation();
            Hideda.To = 0;
            Hideda.Duration = TimeSpan.FromMilliseconds(1);
            Hideda.BeginTime = TimeSpan.FromMilliseconds(starttime);

            Storyboard.SetTarget(Hideda, shape);
            Storyboard.SetTargetProperty(Hideda, new PropertyPath("Opacity"));

            mStoryboard.Children.Add(Hideda);
        }

        /// <summary>
        /// Image variant of the show step, with the same timing and guards.
        /// </summary>
        private void CreateShowAnimation(Image shape, double starttime)
        {
            if (mStoryboard == null)
                return;

            if (starttime < 0)
                return;
            var Showda = new DoubleAnimation();
            Showda.To = 1;
            Showda.Duration = TimeSpan.FromMilliseconds(1);
            Showda.BeginTime = TimeSpan.FromMilliseconds(starttime);

            Storyboard.SetTarget(Showda, shape);
            Storyboard.SetTargetProperty(Showda, new PropertyPath("Opacity"));

            mStoryboard.Children.Add(Showda);
        }

        /// <summary>
        /// Label variant of the hide step, used for the text placed on shapes and images.
        /// </summary>
        private void CreateHideAnimation(Label label, double starttime)
        {
            if (mStoryboard == null)
                return;

            if (starttime < 0)
                return;

            var Hideda = new DoubleAnimation();
            Hideda.To = 0;
            Hideda.Duration = TimeSpan.FromMilliseconds(1);
            Hideda.BeginTime = TimeSpan.FromMilliseconds(starttime);

            Storyboard.SetTarget(Hideda, label);
            Storyboard.SetTargetProperty(Hideda, new PropertyPath("Opacity"));

            mStoryboard.Children.Add(Hideda);
        }

        /// <summary>
        /// Label variant of the show step, which keeps text in step with its shape.
        /// </summary>
        private void CreateShowAnimation(Label label, double starttime)
        {
            if (mStoryboard == null)
                return;

            if (starttime < 0)
                return;
            var Showda = new DoubleAnimation();
            Showda.To = 1;
            Showda.Duration = TimeSpan.FromMilliseconds(1);
            Showda.BeginTime = TimeSpan.FromMilliseconds(starttime);

            Storyboard.SetTarget(Showda, label);
            Storyboard.SetTargetProperty(Showda, new PropertyPath("Opacity"));

            mStoryboard.Children.Add(Showda);
        }

        /// <summary>
        /// Draws a vertical cursor on ForegroundCanvas at time ptX. It maps with the scales cached
        /// by the last DrawChart and the axis minimum of the RubyOutput property, which must be
        /// set. ptY only affects the validity check; the line always spans from pointTopMargin to 2
        /// * pointTopMargin + pointYMax.
        /// </summary>
        public void MovePoint(DateTime ptX, double ptY)
        {
            if (double.IsNaN(ptY) ||
                  ptY == double.NegativeInfinity ||
                  ptY == double.PositiveInfinity ||
                  ptY == double.MaxValue ||
                  ptY == double.MinValue)
                return;
            double xpos = 0;

            xpos = ptX.Ticks;
            // With a scale of 0.000004 pixels per tick, a ptX 2 s after the axis start lands 80
            // pixels right of the origin.
            xpos = pointMargin + pointLeftMargin + pointLineHeight + (pointXPixelPerValue * (xpos - RubyOutput.ChartXAxisTimeMin.Ticks));

            var ypos = ptY;
            ypos = pointMargin + pointTopMargin + pointLineHeight + (pointYMax) - pointYPixelPerValue * (ypos - RubyOutput.ChartYAxisMin);
            if (double.IsNaN(xpos) ||
                  double.IsNaN(ypos) ||
                  xpos == double.NegativeInfinity ||
                  ypos == double.NegativeInfinity ||
                  xpos == double.PositiveInfinity ||
                  ypos == double.PositiveInfinity ||
                  xpos == double.MaxValue ||
                  ypos == double.MaxValue ||
                  xpos == double.MinValue ||
                  ypos == double.MinValue)
                return;


            // Clearing first keeps only one cursor on screen.
            ForegroundCanvas.Children.Clear();

            // A 3-pixel black line under a 1-pixel white one keeps the cursor visible on both dark
            // and light content.
            var polyLine = new Polyline();
            polyLine.Stroke = new SolidColorBrush(Colors.Black);
            polyLine.StrokeThickness = 3;
            polyLine.Points.Add(new Point(xpos, pointTopMargin));
            polyLine.Points.Add(new Point(xpos, (pointTopMargin * 2) + pointYMax));
            ForegroundCanvas.Children.Add(polyLine);

            polyLine = new Polyline();
            polyLine.Stroke = new SolidColorBrush(Colors.White);
            polyLine.StrokeThickness = 1;
            polyLine.Points.Add(new Point(xpos, pointTopMargin));
            polyLine.Points.Add(new Point(xpos, (pointTopMargin * 2) + pointYMax));
            ForegroundCanvas.Children.Add(polyLine);
        }

        /// <summary>
        /// Numeric counterpart of the time overload. With DrawTarget set it draws a 20-pixel
        /// black-and-white cross centred on the mapped point; otherwise it draws a vertical line as
        /// the time overload does. It uses the cached layout and the axis minima of the RubyOutput
        /// property.
        /// </summary>
        public void MovePoint(double ptX, double ptY)
        {
            if (double.IsNaN(ptX) ||
                  double.IsNaN(ptY) ||
                  ptX == double.NegativeInfinity ||
                  ptY == double.NegativeInfinity ||
                  ptX == double.PositiveInfinity ||
                  ptY == double.PositiveInfinity ||
                  ptX == double.MaxValue ||
                  ptY == double.MaxValue ||
                  ptX == double.MinValue ||
                  ptY == double.MinValue)
                return;
            double xpos = 0;

            xpos = ptX;
            // Same mapping as the data lines: ptX 30, axis min 0, scale 4 and an origin offset of
            // 30 give 150.
            xpos = pointMargin + pointLeftMargin + pointLineHeight + (pointXPixelPerValue * (xpos - RubyOutput.ChartXAxisMin));

            var ypos = ptY;
            ypos = pointMargin + pointTopMargin + pointLineHeight + (pointYMax) - pointYPixelPerValue * (ypos - RubyOutput.ChartYAxisMin);
            if (double.IsNaN(xpos) ||
                  double.IsNaN(ypos) ||
                  xpos == double.NegativeInfinity ||
                  ypos == double.NegativeInfinity ||
                  xpos == double.PositiveInfinity ||
                  ypos == double.PositiveInfinity ||
                  xpos == double.MaxValue ||
                  ypos == double.MaxValue ||
                  xpos == double.MinValue ||
                  ypos == double.MinValue)
                return;


            ForegroundCanvas.Children.Clear();

            // The cross arms reach 10 pixels each way from the point, with black drawn first and
            // white on top; the method returns before the vertical-line code.
            if (RubyOutput.DrawTarget)
            {
                // x achse
                var polyLine = new Polyline();
                polyLine.Stroke = new SolidColorBrush(Colors.Black);
                polyLine.StrokeThickness = 3;
                polyLine.Points.Add(new Point(xpos - 10, ypos));
                polyLine.Points.Add(new Point(xpos, ypos));
                polyLine.Points.Add(new Point(xpos + 10, ypos));
                ForegroundCanvas.Children.Add(polyLine);

                //y achse
                polyLine = new Polyline();
                polyLine.Stroke = new SolidColorBrush(Colors.Black);
                polyLine.StrokeThickness = 3;
                polyLine.Points.Add(new Point(xpos, ypos - 10));
                polyLine.Points.Add(new Point(xpos, ypos));
                polyLine.Points.Add(new Point(xpos, ypos + 10));
                ForegroundCanvas.Children.Add(polyLine);

                // weiße linie
                // x achse
                polyLine = new Polyline();
                polyLine.Stroke = new SolidColorBrush(Colors.White);
                polyLine.StrokeThickness = 1;
                polyLine.Points.Add(new Point(xpos - 10, ypos));
                polyLine.Points.Add(new Point(xpos, ypos));
                polyLine.Points.Add(new Point(xpos + 10, ypos));
                ForegroundCanvas.Children.Add(polyLine);

                polyLine = new Polyline();
                polyLine.Stroke = new SolidColorBrush(Colors.White);
                polyLine.StrokeThickness = 1;
                polyLine.Points.Add(new Point(xpos, ypos - 10));
                polyLine.Points.Add(new Point(xpos, ypos));
                polyLine.Points.Add(new Point(xpos, ypos + 10));
                ForegroundCanvas.Children.Add(polyLine);
                return;
            }

            // Without a target, a full-height vertical line marks the X position.
            var polyLine1 = new Polyline();
            polyLine1.Stroke = new SolidColorBrush(Colors.Black);
            polyLine1.StrokeThickness = 3;
            polyLine1.Points.Add(new Point(xpos, pointTopMargin));
            polyLine1.Points.Add(new Point(xpos, (pointTopMargin * 2) + pointYMax));
            ForegroundCanvas.Children.Add(polyLine1);

            polyLine1 = new Polyline();
            polyLine1.Stroke = new SolidColorBrush(Colors.White);
            polyLine1.StrokeThickness = 1;
            polyLine1.Points.Add(new Point(xpos, pointTopMargin));
            polyLine1.Points.Add(new Point(xpos, (pointTopMargin * 2) + pointYMax));
            ForegroundCanvas.Children.Add(polyLine1);
        }
    }
}
