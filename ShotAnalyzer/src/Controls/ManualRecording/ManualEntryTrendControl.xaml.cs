/*
 * Draws a bar chart of shot scores on BackgroundCanvas, one column per shot, with bars rising
 * above or hanging below a middle score line. InitControl clears the canvas and rebuilds
 * everything from the given shots, target and caliber. It finds the score range, picks a font size
 * that fits the rows, and draws a score label with a dashed line for each 0.1 step. It then adds
 * column numbers, a bar for each non-skipped shot, a red middle line and two orange-red lines
 * halfway to the highest and lowest score. Scores come from the shot's AnlagenShot result when
 * present, otherwise from the calculation provider using the shot's X and Y. The inputs are kept
 * in fields so a size change redraws the same data, and any exception while drawing is logged
 * instead of thrown.
 */
using System;
using System.Collections.Generic;
using GALVATRA.ShotAnalyzer.BE;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Linq;
using GALVATRA.ShotAnalyzer.BE.Enums;
using System.Globalization;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.ManualRecording
{
    /// <summary>
    /// Interaction logic for ManualEntryTrendControl.xaml
    /// </summary>
    public partial class ManualEntryTrendControl : UserControl
    {

        /// <summary>
        /// Drawing width and height in pixels, truncated to whole numbers in InitControl; both must
        /// be positive or nothing is drawn.
        /// </summary>
        private double mHeight = 0;

        private double mWidth = 0;

        /// <summary>
        /// Last inputs given to InitControl, kept so UserControl_SizeChanged can redraw the same
        /// data at the new size.
        /// </summary>
        private List<ElementTrace> mShots;
        private GALVATRA.ShotAnalyzer.BE.Enums.Target mTarget;
        private GALVATRA.ShotAnalyzer.BE.Enums.Kaliber mKaliber;

        /// <summary>
        /// Minimum number of columns: with fewer shots the columns stay sized for this count, and
        /// with more shots each shot still gets its own, narrower column.
        /// </summary>
        public int MaxShots { get; set; }

        public ManualEntryTrendControl()
        {
            InitializeComponent();
            // Set before InitControl so the first draw already uses it; the call with null shots
            // draws only the score rows for the default 10.0 to 10.9 range, and only if a size is
            // already known.
            this.MaxShots = 60;
            InitControl(null, GALVATRA.ShotAnalyzer.BE.Enums.Target.Luftgewehr10m, Kaliber.Nr45);
        }


        /// <summary>
        /// Can be called repeatedly: the canvas is cleared first, so earlier drawings do not pile
        /// up.
        /// </summary>
        public void InitControl(List<ElementTrace> shots, GALVATRA.ShotAnalyzer.BE.Enums.Target targettype, GALVATRA.ShotAnalyzer.BE.Enums.Kaliber kaliber)
        {
            try
            {


                mShots = shots;
                mTarget = targettype;
                mKaliber = kaliber;
                // Lets WPF render the canvas content into a cached bitmap instead of redrawing
                // each shape.
                this.BackgroundCanvas.CacheMode = new System.Windows.Media.BitmapCache();
                this.BackgroundCanvas.Children.Clear();

                // Before layout ActualWidth and ActualHeight are 0, so the explicit Width and
                // Height are used; if either result is not positive the method stops with an empty
                // canvas.
                mWidth = (int)(this.ActualWidth == 0 ? this.Width : this.ActualWidth);
                mHeight = (int)(this.ActualHeight == 0 ? this.Height : this.ActualHeight);
                if (mWidth <= 0 || mHeight <= 0)
                    return;

                // Counts each distinct score of the non-skipped shots; only the keys are read
                // below, to find the lowest and highest score.
                Dictionary<double, double> dictShots = new Dictionary<double, double>();

                if (shots != null)
                {
                    foreach (ElementTrace ep in shots)
                    {
                        if (!ep.SkippedShot)
                        {
                            // A recorded AnlagenShot result wins; otherwise the score is computed
                            // from the shot position for the given target and caliber.
                            double value = ep.AnlagenShot != null ? ep.AnlagenShot.Result : BLL.ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)ep.X, (float)ep.Y), targettype, kaliber);
                            if (!dictShots.ContainsKey(value))
                                dictShots.Add(value, 1);
                            else
                                dictShots[value]++;
                        }
                    }
                }

                // With no scored shots the range defaults to 10.0 to 10.9.
                double Min = 10;
                double Max = 10.9;
                if (dictShots.Count > 0)
                {
                    Min = dictShots.OrderBy(n => n.Key).FirstOrDefault().Key;
                    Max = dictShots.OrderByDescending(n => n.Key).FirstOrDefault().Key;
                }

                double mWert = Min;
                // Rows are 0.1 score steps. A range of 10 steps or fewer is widened downward:
                // mWert drops 0.1 for each value from the step count up to 10. Example: Min 9.5
                // and Max 10.3 give 8 steps, three drops, mWert 9.2 and 11 steps. Ranges of 11 to
                // 14 steps stay as they are.
                double anzahlLeinen = Math.Round(Max - Min, 1) * 10;
                if (anzahlLeinen < 15)
                {
                    for (int i = (int)anzahlLeinen; i <= 10; i++)
                        mWert -= 0.1;
                    anzahlLeinen = Math.Round(Max - mWert, 1) * 10;
                }

                SolidColorBrush forground = System.Windows.Media.Brushes.Black;
                Label lbl = new Label();
                // Middle is the midpoint of the real Min and Max, not of mWert, and MiddleT and
                // MiddleB lie halfway from it to Max and Min, all rounded to 0.1. Example: 9.5 and
                // 10.3 give 9.9, 10.1 and 9.7.
                double Middle = Math.Round((Max + Min) / 2, 1);
                double MiddleT = Middle + Math.Round((Max - Middle) / 2, 1);
                double MiddleB = Middle - Math.Round((Middle - Min) / 2, 1);
                if (MiddleT > Max)
                    MiddleT = Max;

                int anzahlLeinenCurrent = 0;

                // The top row shows Max + 0.1, so capping Max at 10.8 keeps the highest label at
                // 10.9.
                if (Max + 0.1 > 10.9)
                    Max = 10.8;

                // -1 marks a measure not yet taken from a real label.
                double fontYAchse = -1;
                double fontYAchseWidth = -1;
                double fontYAchseMargin = -1;
                double sekTrendWidth = 0;
                double fontXAchseTextWidth = 0;
                // Grid columns, rounded up to a multiple of 10 unless there are more shots than
                // MaxShots: 23 shots give 30. With null shots this is MaxShots; with an empty list
                // it is 0.
                double anzahlGrid = shots != null ? shots.Count : MaxShots;
                double anzahlRest = (anzahlGrid / 10) - (int)(anzahlGrid / 10);
                if (anzahlRest > 0 && !(shots != null && shots.Count > MaxShots))
                    anzahlGrid += ((1 - anzahlRest) * 10);

                // Two thirds of the width split over the column count; it is used only as the font
                // size of the column numbers in AddGrid, not as a bar width.
                double barWidth = ((mWidth / 1.5)) / (shots != null && shots.Count > MaxShots ? shots.Count : MaxShots);
                // Starting font size for the score labels: the height shared over the steps plus
                // one, minus one more such share. Example: 300 px and 11 steps give 25, then 22.9,
                // rounded to 23.
                double fontSizeXAchse = mHeight / (anzahlLeinen + 1);
                fontSizeXAchse -= fontSizeXAchse / (anzahlLeinen + 1);
                fontSizeXAchse = Math.Round(fontSizeXAchse, 0);

                FormattedText formatXAchse = null;
                FormattedText formatYAchse = null;

                // Shrinks the font one point at a time, down to 6, until the height of the text
                // "10.9" times the step count plus 1.5 is below the control height; if no size
                // fits, 6 is kept.
                for (double i = fontSizeXAchse; i >= 6; i--) //Ermitteln der Schriftgröße
                {
                    fontSizeXAchse = i;
                    lbl = new Label() { Content = (10.9), FontSize = fontSizeXAchse, Padding = new Thickness(0), Margin = new Thickness(0) };
                    formatYAchse = new FormattedText("10.9", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(lbl.FontFamily.FamilyNames.First().Value), lbl.FontSize, lbl.Foreground);

                    double tmpI = Math.Round((i * 10), 0);

                    if (tmpI >= 1)
                    {
                        lbl = new Label()
                        {
                            Content = (10.9),
                            FontSize = barWidth,
                            Foreground = forground,
                            Name = "YAchseText_" + tmpI.ToString(),
                            Padding = new Thickness(0),
                            Margin = new Thickness(0)
                        };

                        fontYAchseWidth = formatYAchse.Width;
                        fontYAchseMargin = fontYAchseWidth / 4;
                        // Column width: what is left after the label column and its quarter-width
                        // margin, split over MaxShots or the shot count if larger.
                        sekTrendWidth = ((mWidth - (fontYAchseWidth + fontYAchseMargin))) / ((shots != null && shots.Count < MaxShots) ? MaxShots : shots != null ? shots.Count : MaxShots);
                        formatXAchse = new FormattedText("10.9", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(lbl.FontFamily.FamilyNames.First().Value), lbl.FontSize, lbl.Foreground);
                        if ((formatYAchse.Height * (anzahlLeinen + 1.5)) < mHeight)
                            break;
                    }
                }



                // Reset so the first drawn row, the top label, fixes the label column width below.
                fontYAchseWidth = -1;
                //zeichen Y
                for (double i = Math.Round(Max + 0.1, 1); i >= mWert; i = Math.Round((i - 0.1), 1))
                {
                    // Invariant culture keeps a dot as separator; whole numbers get ".0", so 10
                    // prints as "10.0".
                    string value = i.ToString(CultureInfo.InvariantCulture);
                    if (value.IndexOf('.') == -1)
                        value += ".0";

                    double tmpI = Math.Round((i * 10), 0);

                    if (tmpI >= 1)
                    {
                        lbl = new Label()
                        {
                            Content = value,
                            FontSize = fontSizeXAchse,
                            Foreground = forground,
                            Name = "YAchseText_" + tmpI.ToString(),
                            Padding = new Thickness(0),
                            Margin = new Thickness(0)
                        };

                        formatYAchse = new FormattedText(value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(lbl.FontFamily.FamilyNames.First().Value), lbl.FontSize, lbl.Foreground);

                        lbl.SetValue(Canvas.LeftProperty, (double)0);
                        // Rows stack downward from the top at one text height each.
                        lbl.SetValue(Canvas.TopProperty, formatYAchse.Height * anzahlLeinenCurrent);

                        this.BackgroundCanvas.Children.Add(lbl);

                        Polyline polyline = new Polyline();
                        polyline.Stroke = System.Windows.Media.Brushes.Black;
                        polyline.StrokeDashOffset = 5;
                        // Only the first row sets the label column width, its quarter-width
                        // margin, the column width and the right end of all horizontal lines,
                        // which is the left edge plus anzahlGrid columns.
                        if (fontYAchseWidth == -1)  //Berechnen rechter Rand
                        {
                            fontYAchseWidth = formatYAchse.Width;
                            fontYAchseMargin = fontYAchseWidth / 4;
                            sekTrendWidth = ((mWidth - (fontYAchseWidth + fontYAchseMargin))) / ((shots != null && shots.Count < MaxShots) ? MaxShots : shots != null ? shots.Count : MaxShots);
                            fontXAchseTextWidth = sekTrendWidth * anzahlGrid + fontYAchseWidth + fontYAchseMargin;
                        }
                        // The first row's text height becomes the row pitch for every line, bar
                        // and marker below.
                        if (fontYAchse == -1)
                            fontYAchse = formatYAchse.Height;



                        // Each dashed row line sits at the vertical centre of its label.
                        polyline.Points.Add(new System.Windows.Point(fontYAchseWidth + fontYAchseMargin, fontYAchse * anzahlLeinenCurrent + fontYAchse / 2));
                        polyline.Points.Add(new System.Windows.Point(fontXAchseTextWidth, fontYAchse * anzahlLeinenCurrent + fontYAchse / 2));
                        this.BackgroundCanvas.Children.Add(polyline);
                        anzahlLeinenCurrent++;
                    }
                }

                double newTopGrid = Max;
                if (newTopGrid + 0.1 > 10.9)
                    newTopGrid = 10.8;

                // Counts rows from the top label down to Middle, so the red line, which is also
                // the bars' baseline, lands on Middle's row centre. Example: Max 10.3 gives a top
                // of 10.4; with Middle 9.9 that is 5 rows and y = 5.5 row heights.
                double gridTopHeight = (int)(Math.Round(newTopGrid + 0.1 - Middle, 1) * 10);
                double gridTopHeightDouble = fontYAchse * gridTopHeight + fontYAchse / 2;

                Polyline polylineGrid = new Polyline();
                polylineGrid.Stroke = System.Windows.Media.Brushes.Red;
                polylineGrid.StrokeThickness = 2;
                polylineGrid.Points.Add(new System.Windows.Point(fontYAchseWidth + fontYAchseMargin, gridTopHeightDouble));
                polylineGrid.Points.Add(new System.Windows.Point(fontXAchseTextWidth, gridTopHeightDouble));
                polylineGrid.SetValue(Panel.ZIndexProperty, 9000);

                // The orange-red lines sit whole rows above and below the red line; with MiddleT
                // 10.1 and Middle 9.9 the upper one is 2 rows higher.
                int height = (int)(Math.Round(MiddleT - Middle, 1) * 10);
                double heightMiddleTTG = gridTopHeightDouble - (fontYAchse * height);
                Polyline polylineGridMiddleT = new Polyline();
                polylineGridMiddleT.Stroke = System.Windows.Media.Brushes.OrangeRed;
                polylineGridMiddleT.StrokeThickness = 2;
                polylineGridMiddleT.Points.Add(new System.Windows.Point(fontYAchseWidth + fontYAchseMargin, heightMiddleTTG));
                polylineGridMiddleT.Points.Add(new System.Windows.Point(fontXAchseTextWidth, heightMiddleTTG));
                polylineGridMiddleT.SetValue(Panel.ZIndexProperty, 9000);

                height = (int)(Math.Round(Middle - MiddleB, 1) * 10);
                double heightMiddleBTG = gridTopHeightDouble + (fontYAchse * height);
                Polyline polylineGridMiddleB = new Polyline();
                polylineGridMiddleB.Stroke = System.Windows.Media.Brushes.OrangeRed;
                polylineGridMiddleB.StrokeThickness = 2;
                polylineGridMiddleB.Points.Add(new System.Windows.Point(fontYAchseWidth + fontYAchseMargin, heightMiddleBTG));
                polylineGridMiddleB.Points.Add(new System.Windows.Point(fontXAchseTextWidth, heightMiddleBTG));
                polylineGridMiddleB.SetValue(Panel.ZIndexProperty, 9000);


                int anzahlSchuesse = 0;
                double shotsSum = 0;
                int onlyTens = 0;
                int shotsAbove = 0;

                double meanSum = 0;
                FormattedText fontSizeTextBlock = null;

                List<ConvexhullPoint> points = new List<ConvexhullPoint>();

                if (shots != null && shots.Count > 0)
                {
                    // Column numbers and dashed column lines are drawn only when there are shots;
                    // anzahlLeinenCurrent tells AddGrid how many rows exist so the numbers sit at
                    // the last row.
                    fontSizeTextBlock = AddGrid(anzahlGrid, barWidth, forground, anzahlSchuesse, fontSizeTextBlock, fontYAchseWidth, fontYAchseMargin, sekTrendWidth, formatYAchse, anzahlLeinenCurrent);

                    DateTime last = shots.First().Time;

                    foreach (ElementTrace item in shots)
                    {
                        double shotValue = item.AnlagenShot != null ? item.AnlagenShot.Result : BLL.ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)item.X, (float)item.Y), mTarget, mKaliber);

                        meanSum += item.Time.Subtract(last).TotalMilliseconds;
                        last = item.Time;

                        // Bar height works in 0.1 steps, so the score is rounded first.
                        shotValue = Math.Round(shotValue, 1);
                        shotsSum += shotValue;
                        onlyTens += (int)shotValue;

                        if (shotValue > 10.1)
                            shotsAbove++;

                        double xValue = item.AnlagenShot != null ? item.AnlagenShot.X : item.X;
                        double yValue = item.AnlagenShot != null ? item.AnlagenShot.Y : item.Y;
                        GetKreisPunkte(new ConvexhullPoint(xValue, yValue), ref points);

                        // A skipped shot gets no bar but still takes its column, since
                        // anzahlSchuesse grows for every item.
                        if (!item.SkippedShot)
                        {
                            AddBar(shotValue, Middle, fontYAchse, sekTrendWidth, fontYAchseWidth, fontYAchseMargin, anzahlSchuesse, gridTopHeightDouble, item.ShotQuality);
                        }

                        // Only before the first shot: a solid vertical line at the left edge of
                        // the plot area over the full height.
                        if (anzahlSchuesse == 0)
                        {
                            Polyline polylineShot = new Polyline();
                            polylineShot.Stroke = System.Windows.Media.Brushes.Black;
                            polylineShot.Points.Add(new System.Windows.Point(fontYAchseWidth + fontYAchseMargin + anzahlSchuesse * sekTrendWidth, 0));
                            polylineShot.Points.Add(new System.Windows.Point(fontYAchseWidth + fontYAchseMargin + anzahlSchuesse * sekTrendWidth, mHeight));
                            polylineShot.SetValue(Panel.ZIndexProperty, 9000);
                            this.BackgroundCanvas.Children.Add(polylineShot);
                        }
                        anzahlSchuesse++;
                        if (anzahlSchuesse % 10 == 0 || anzahlSchuesse == shots.Count)
                        {
                            shotsSum = Math.Round(shotsSum, 1);
                            shotsSum = 0;
                            onlyTens = 0;
                            shotsAbove = 0;
                            meanSum = 0;

                            points = new List<ConvexhullPoint>();
                        }
                    }
                }


                // Added last so they come after the bars in the canvas; their ZIndex of 9000 also
                // keeps them above bars drawn with the default index.
                this.BackgroundCanvas.Children.Add(polylineGridMiddleB);
                this.BackgroundCanvas.Children.Add(polylineGridMiddleT);
                this.BackgroundCanvas.Children.Add(polylineGrid);

            }
            catch (Exception ex)
            {
                ProviderFactory.Instance.LoggerProvider.Log(ex);
            }
        }

        /// <summary>
        /// Draws one bar for a score, rising from middleY when the score is at or above middle and
        /// hanging below it otherwise; barWidth is the column width and shotCount the column index.
        /// </summary>
        private void AddBar(double shotValue, double middle, double yHeight, double barWidth, double xLeftMax, double xLeftMaxMargin, int shotCount, double middleY, int shotQuality)
        {
            Rectangle rect = new Rectangle();
            int calcY;
            // ShotQuality picks the fill; values outside the listed cases fall back to white, like
            // 0.
            switch (shotQuality)
            {
                //Höchstzehner
                case 2: rect.Fill = System.Windows.Media.Brushes.DarkGreen;
                    break;
                //Zehner
                case 1: rect.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 255, 0));
                    break;
                //Mitte
                case 0: rect.Fill = System.Windows.Media.Brushes.White;
                    break;
                //Neuner
                case -1: rect.Fill = System.Windows.Media.Brushes.Orange;
                    break;
                //Wiederholungsschuss
                case -2: rect.Fill = System.Windows.Media.Brushes.Red;
                    break;
                default: rect.Fill = System.Windows.Media.Brushes.White;
                    break;
            }

            // Height in rows is the 0.1 steps between score and middle, truncated to int. Example:
            // 10.2 against 9.9 gives 3 rows with the top at middleY minus 3 rows; 9.6 gives -3,
            // with the top at middleY and a height of 3 rows; a score equal to middle gives a
            // zero-height bar.
            calcY = (int)(Math.Round(shotValue - middle, 1) * 10);
            double height = yHeight * calcY;
            rect.Height = Math.Abs(height);
            rect.Width = barWidth;
            rect.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (shotCount * barWidth));
            if (calcY >= 0)
                rect.SetValue(Canvas.TopProperty, middleY - height);
            else
                rect.SetValue(Canvas.TopProperty, middleY);
            this.BackgroundCanvas.Children.Add(rect);
        }

        /// <summary>
        /// Draws the moving averages from CalcTrendShots as a blue line, one point per value at the
        /// centre of column i, on the same height scale as the bars; fewer than two values draw
        /// nothing, and ZIndex 9001 puts the line above the middle lines.
        /// </summary>
        private void AddTrendLine(List<ElementTrace> shots, double middle, double yHeight, double xLeftMax, double xLeftMaxMargin, double barWidth, double middleY)
        {
            List<double> shotTrendMitwelwert = CalcTrendShots(shots);
            if (shotTrendMitwelwert.Count > 1)
            {
                Polyline polylineMoveAverage = new Polyline();
                polylineMoveAverage.Stroke = System.Windows.Media.Brushes.Blue;
                polylineMoveAverage.StrokeThickness = 2;
                polylineMoveAverage.SetValue(Panel.ZIndexProperty, 9001);
                int i = 0;
                foreach (double shot in shotTrendMitwelwert)
                {
                    int calcY = (int)(Math.Round(shot - middle, 1) * 10);
                    double height = yHeight * calcY;
                    polylineMoveAverage.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + (i * barWidth) + barWidth / 2, middleY - height));
                    i++;
                }
                this.BackgroundCanvas.Children.Add(polylineMoveAverage);
            }
        }

        /// <summary>
        /// Draws anzahl column numbers starting at 1, each centred in its column, and a dashed
        /// vertical line at each column's left edge from the top down to the numbers.
        /// fontSizeXAchse is the number font size and barWidth the column pitch. Returns the
        /// FormattedText of the last number, or the passed one if anzahl is 0.
        /// </summary>
        private FormattedText AddGrid(double anzahl, double fontSizeXAchse, SolidColorBrush forground, int shotCount, FormattedText formatXAchse, double xLeftMax, double xLeftMaxMargin, double barWidth, FormattedText formatYAchse, int top)
        {
            {//zeichnen X
                for (int i = 0; i < anzahl; i++)
                {
                    Label label = new Label()
                    {
                        Content = (i + 1),
                        FontSize = fontSizeXAchse,
                        Foreground = forground,
                        Name = "XAchseText_" + shotCount.ToString(),
                        Padding = new Thickness(0),
                        Margin = new Thickness(0)
                    };

                    formatXAchse = new FormattedText(label.Content.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(label.FontFamily.FamilyNames.First().Value), label.FontSize, label.Foreground);

                    label.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + i * barWidth + (barWidth - formatXAchse.Width) / 2);
                    // Numbers sit 1/2.5 of a row height below the top of the last row, measured
                    // with the last row's text height.
                    label.SetValue(Canvas.TopProperty, formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5);
                    this.BackgroundCanvas.Children.Add(label);

                    Polyline polyline = new Polyline();
                    polyline.Stroke = System.Windows.Media.Brushes.Black;
                    polyline.StrokeDashArray = new DoubleCollection { 2 };
                    polyline.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + i * barWidth, 0));
                    polyline.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + i * barWidth, formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5));
                    this.BackgroundCanvas.Children.Add(polyline);

                }
            }
            return formatXAchse;
        }

        #region - other -


        /// <summary>
        /// Redraws with the stored inputs so the layout follows the new size.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitControl(mShots, mTarget, mKaliber);
        }

        /// <summary>
        /// Returns, for each non-skipped shot, the mean of its score and up to four earlier
        /// non-skipped scores, rounded to 0.1. The oldest value leaves the window once it holds
        /// five, after that mean is taken. Example: 10, 10, 9, 9, 10, 8 give 10, 10, 9.7, 9.5, 9.6,
        /// 9.2.
        /// </summary>
        private List<double> CalcTrendShots(List<ElementTrace> shots)
        {
            List<double> shotTrendMivine = new List<double>();
            List<double> shots5 = new List<double>();
            foreach (ElementTrace t in shots)
            {
                if (t.SkippedShot)
                    continue;

                double value = t.AnlagenShot != null ? t.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)t.X, (float)t.Y), mTarget, mKaliber);

                shots5.Add(value);

                shotTrendMivine.Add(Math.Round(shots5.Sum() / shots5.Count, 1));
                if (shots5.Count == 5)
                    shots5.Remove(shots5.First());
            }

            return shotTrendMivine;
        }


        /// <summary>
        /// Appends points on a circle around p, one per degree step from 0 up to a full turn. The
        /// radius is the caliber size from the calculation provider divided by 20; x uses the sine
        /// of the angle and y the cosine.
        /// </summary>
        private void GetKreisPunkte(ConvexhullPoint p, ref List<ConvexhullPoint> list)
        {
            double customsize = ProviderFactory.Instance.CalcProvider.getKaliberSize(mKaliber) / 20.0;
            for (double angle = 0; angle < Math.PI * 2.0; angle += 1.0 * Math.PI / 180.0)
            {
                ConvexhullPoint ergeb = new ConvexhullPoint(customsize * Math.Sin(angle), customsize * Math.Cos(angle));
                list.Add(new ConvexhullPoint(p.x + ergeb.x, p.y + ergeb.y));
            }
        }

        #endregion
    }
}
