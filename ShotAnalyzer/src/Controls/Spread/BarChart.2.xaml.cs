/*
 * Draws a bar chart of how often each shot value occurs, with a score, time and group-size legend
 * at the top right. InitControl stores its inputs, works out each shot's value and builds a
 * value-to-count table. From that table it sizes one bar per distinct value and draws them in
 * ascending order. For each bar, AddXAchseText measures the axis label, and AddBar and
 * AddTextToBar use that measurement as the bar's bottom offset. AddTotalLegend then stacks four
 * right-aligned labels. The size-changed handler replays InitControl from the stored fields, so
 * every redraw clears the canvas and rebuilds it from scratch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.Utilities;
using Point = ShotAnalyzer.Utilities.Point;

namespace ShotAnalyzer.Controls.Spread
{
    /// <summary>
    /// Interaction logic for BarChart.xaml
    /// </summary>
    public partial class BarChart
    {
        /// <summary>
        /// Drawing size in whole pixels, recomputed on every InitControl call.
        /// </summary>
        private double mHeight;
        private double mWidth;
        /// <summary>
        /// The last inputs are kept so that a resize can redraw the same data.
        /// </summary>
        private List<ElementTrace> mShots;
        private List<List<ElementTrace>> mElridexShots;
        private Target mTarget;
        private Kaliber mKaliber;
        private Dictionary<double, SolidColorBrush> mColors;

        public BarChart()
        {
            InitializeComponent();
            // Passing no shots only clears the canvas, because InitControl returns once the value
            // table is empty.
            InitControl(null, Target.Luftgewehr_10m, Kaliber.LG, null, null);
        }

        public void InitControl(List<ElementTrace> shots, Target targettype, Kaliber kaliber, Dictionary<double, SolidColorBrush> colors, List<List<ElementTrace>> elridexShots)
        {
            var totalInComma = 0d;
            var total = 0;
            var innerTen = 0;

            mShots = shots;
            mElridexShots = elridexShots;
            mTarget = targettype;
            mKaliber = kaliber;
            mColors = colors;

            BackgroundCanvas.CacheMode = new BitmapCache();
            // Clearing first keeps a redraw from stacking on top of the previous one.
            BackgroundCanvas.Children.Clear();

            // Before layout ActualWidth is 0, so the declared Width is used; the cast truncates to
            // whole pixels.
            mWidth = (int)(ActualWidth == 0 ? Width : ActualWidth);
            mHeight = (int)(ActualHeight == 0 ? Height : ActualHeight);

            // Nothing can be drawn into a zero or negative area, for example when the control is
            // not yet sized and has no Width set.
            if (mWidth <= 0 || mHeight <= 0)
            {
                return;
            }

            var mShotPoints = new List<Point>();
            var mDataChart = new Dictionary<double, double>();

            if (shots != null)
            {
                foreach (var elementTrace in shots)
                {
                    // A recorded result takes precedence; otherwise the value is computed from the
                    // trace position for the given target and calibre.
                    var value = elementTrace.AnlagenShot != null ? elementTrace.AnlagenShot.Result : Calc.getSchusswert(new System.Drawing.PointF((float)elementTrace.X, (float)elementTrace.Y), targettype, kaliber);
                    totalInComma += value;
                    // The whole-number total truncates each shot, so 10.7 adds 10 while
                    // totalInComma adds 10.7.
                    total += (int)value;

                    // Only values strictly above 10.1 count toward the "x" tally; 10.1 itself does
                    // not.
                    if (value > 10.1)
                    {
                        innerTen++;
                    }

                    // Bars are keyed by the exact double value, so each distinct value gets its
                    // own bar and repeats raise its count.
                    if (!(mDataChart).ContainsKey(value))
                    {
                        (mDataChart).Add(value, 1);
                    }
                    else
                    {
                        (mDataChart)[value]++;
                    }

                    var x = elementTrace.AnlagenShot != null ? elementTrace.AnlagenShot.X : elementTrace.X;
                    var y = elementTrace.AnlagenShot != null ? elementTrace.AnlagenShot.Y : elementTrace.Y;
                    // Each shot adds a ring of points around its position, so the enclosing circle
                    // in the legend covers the shot outlines and not just their centres.
                    GetKreisPunkte(new Point(x, y), ref mShotPoints);
                }
            }

            // Shots that are null or empty leave nothing to draw.
            if (mDataChart.Count == 0)
            {
                return;
            }

            // Padding of the bar chart
            const int marginX = 5;
            const int marginY = 5;

            var background = Brushes.Black;

            // The inner width is split evenly among distinct values; for a width of 410 and 8
            // values, each bar is 400 / 8 = 50 wide.
            var barWidth = (mWidth - 2 * marginX) / mDataChart.Count;
            var fontSize = barWidth / 3.5;

            // With fewer than 20 bars, the font is sized as if there were 20, so 400 / 20 / 3.5 ≈
            // 5.7 rather than 50 / 3.5 ≈ 14.3, which keeps text small on wide bars.
            if (mDataChart.Keys.Count < 20)
            {
                fontSize = (mWidth - 2 * marginX) / 20 / 3.5;
            }

            var maxShotcount = mDataChart.Max(n => n.Value);
            var minShotcount = mDataChart.Min(n => n.Value);

            // The text 10.9 is measured once to get an axis-label height before any real label
            // exists.
            var longestBarText = new Label
            {
                Content = 10.9,
                FontSize = fontSize,
                Foreground = background,
                Name = "XAchseText_109",
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };

            var formatXAchseText = new FormattedText
                (
                longestBarText.Content.ToString(),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(longestBarText.FontFamily.FamilyNames.First().Value),
                longestBarText.FontSize,
                longestBarText.Foreground
                );

            var line = new Polyline();

            line.Stroke = Brushes.Black;
            line.StrokeDashOffset = 5;
            // The baseline sits one label height above the bottom, leaving room for the value
            // labels beneath it.
            line.Points.Add(new System.Windows.Point(marginX, mHeight - formatXAchseText.Height));
            line.Points.Add(new System.Windows.Point(mWidth - marginX, mHeight - formatXAchseText.Height));
            BackgroundCanvas.Children.Add(line);

            var shotCount = 0;

            // Bars run in ascending value order from left to right, and shotCount is the bar's
            // index, not a count of shots.
            foreach (var data in mDataChart.OrderBy(n => n.Key))
            {
                // The returned measurement belongs to this bar's own label, and the next two calls
                // use its height as the baseline offset.
                formatXAchseText = AddXAchseText(fontSize, background, data, formatXAchseText, barWidth, shotCount, marginX);
                AddBar(colors, data, formatXAchseText, marginY, maxShotcount, barWidth, shotCount, marginX);
                // The percentage is taken against all shots, not against distinct values.
                AddTextToBar(fontSize, background, data, formatXAchseText, barWidth, shotCount, maxShotcount, marginX, shots.Count, minShotcount);

                shotCount++;
            }

            // The legend is drawn last so it lies above the bars.
            AddTotalLegend(shots, totalInComma, fontSize, marginX, total, innerTen, marginY, mShotPoints, elridexShots);
        }

        /// <summary>
        /// Stacks four bold labels in the top-right corner, in this order: decimal total, whole
        /// total with the count above 10.1, elapsed time, and enclosing-circle diameter.
        /// </summary>
        private void AddTotalLegend(List<ElementTrace> shots, double totalInComma, double fontWith, int marginX, int total, int innerTen, int marginY, List<Point> mShotPoints, List<List<ElementTrace>> elridexShots)
        {
            // Totalsumme -> commaValue

            var color = new SolidColorBrush(Colors.Black);
            // Invariant culture guarantees a '.' separator, which the check below relies on.
            var commaValueText = totalInComma.ToString(CultureInfo.InvariantCulture);

            if (commaValueText.IndexOf('.') == -1)
            {
                // Whole sums get a trailing ".0", so 104 shows as "104.0" and all totals read
                // alike.
                commaValueText += ".0";
            }

            var totalCommaLabel = new Label
            {
                Content = commaValueText,
                FontSize = fontWith,
                Foreground = color,
                FontWeight = FontWeights.Bold,
                Name = "TotalCommaText_1",
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };

            var formatText = new FormattedText(totalCommaLabel.Content.ToString(), CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface(totalCommaLabel.FontFamily.FamilyNames.First().Value),
                totalCommaLabel.FontSize, totalCommaLabel.Foreground);

            // Each label is right-aligned by subtracting its own measured width plus twice the
            // margin.
            totalCommaLabel.SetValue(Canvas.LeftProperty, mWidth - formatText.Width - marginX * 2);
            totalCommaLabel.SetValue(Canvas.TopProperty, 0.0);
            BackgroundCanvas.Children.Add(totalCommaLabel);

            // Totalsumme -> value

            var totalString = $"{total} - {innerTen}x";

            var totalLabel = new Label
            {
                Content = totalString,
                FontSize = fontWith,
                Foreground = color,
                FontWeight = FontWeights.Bold,
                Name = "TotalText_1",
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            formatText = new FormattedText(totalLabel.Content.ToString(), CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface(totalLabel.FontFamily.FamilyNames.First().Value),
                totalLabel.FontSize, totalLabel.Foreground);

            totalLabel.SetValue(Canvas.LeftProperty, mWidth - formatText.Width - marginX * 2);
            // Each row moves down by one label height minus marginY, which overlaps the rows
            // slightly to tighten them.
            totalLabel.SetValue(Canvas.TopProperty, 0 + formatText.Height - marginY);
            BackgroundCanvas.Children.Add(totalLabel);

            // Elapsed time runs from the first shot of the first group to the last shot of the
            // last group.
            var time = elridexShots.Last().Last().Time.Subtract(elridexShots.First().First().Time);
            // Hours are shown only when the span reaches at least one hour, so 1:05:00 becomes
            // "01:05:00" and 4:30 becomes "04:30".
            var timeString = ((int)time.TotalHours > 0) ? time.ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture) : time.ToString("mm\\:ss", CultureInfo.InvariantCulture);

            var timeLabel = new Label
            {
                Content = timeString,
                FontSize = fontWith,
                Foreground = color,
                FontWeight = FontWeights.Bold,
                Name = "TimeText_1",
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            formatText = new FormattedText(timeLabel.Content.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(timeLabel.FontFamily.FamilyNames.First().Value), timeLabel.FontSize, timeLabel.Foreground);
            timeLabel.SetValue(Canvas.LeftProperty, mWidth - formatText.Width - marginX * 2);
            timeLabel.SetValue(Canvas.TopProperty, 0 + 2 * formatText.Height - 2 * marginY);
            BackgroundCanvas.Children.Add(timeLabel);

            var radiusValue = 0d;
            var point = new Point { x = 0.0, y = 0.0 };
            var smallestCircle = new SmallestCircle();

            // The solver fills point and radiusValue through ref from all ring points.
            smallestCircle.Calc(mShotPoints.ToList(), ref point, ref radiusValue);
            // Doubling the radius gives the diameter, rounded to one decimal, which is what the Ø
            // label shows.
            radiusValue = Math.Round(radiusValue * 2, 1);

            var radiusString = radiusValue.ToString(CultureInfo.InvariantCulture);

            if (radiusString.IndexOf('.') == -1)
            {
                radiusString += ".0";
            }

            var radiusLabel = new Label
            {
                Content = "Ø " + radiusString + "mm",
                FontSize = fontWith,
                Foreground = color,
                FontWeight = FontWeights.Bold,
                Name = "RadiusText_1",
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            formatText = new FormattedText(radiusLabel.Content.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(radiusLabel.FontFamily.FamilyNames.First().Value), radiusLabel.FontSize, radiusLabel.Foreground);
            radiusLabel.SetValue(Canvas.LeftProperty, mWidth - formatText.Width - marginX * 2);
            radiusLabel.SetValue(Canvas.TopProperty, 0 + 3 * formatText.Height - 3 * marginY);
            BackgroundCanvas.Children.Add(radiusLabel);
        }

        /// <summary>
        /// Adds one point per degree on a circle of radius getKaliberSize / 20 around p.
        /// </summary>
        private void GetKreisPunkte(Point p, ref List<Point> list)
        {
            var faktor = (Calc.getKaliberSize(mKaliber) / 20);
            for (double angle = 0; angle < 360.0 / 180.0 * Math.PI; angle = angle + 1.0 / 180.0 * Math.PI)
            {
                // The point uses sine for x and cosine for y, so the ring starts at (0, faktor)
                // relative to p.
                var tmpP = new Point { x = faktor * Math.Sin(angle), y = faktor * Math.Cos(angle) };
                list.Add(new Point(p.x + tmpP.x, p.y + tmpP.y));
            }
        }

        /// <summary>
        /// Draws one bar whose height scales with its count relative to the largest count.
        /// </summary>
        private void AddBar(Dictionary<double, SolidColorBrush> colors, KeyValuePair<double, double> data, FormattedText formatXAchseText, int marginY, double maxShotCount, double barWidth, int shotCount, int marginX)
        {
            var entry = new Rectangle();
            entry.Stroke = Brushes.Silver;

            // With no colour table, every bar gets the same default fill.
            if (colors == null)
            {
                entry.Fill = Brushes.LightSeaGreen;
            }
            else if (colors.ContainsKey(data.Key))
            {
                entry.Fill = colors[data.Key];
            }
            else if (data.Key > colors.Keys.First())
            {
                // A value above the first key in enumeration order takes that key's colour;
                // SpreadControl inserts the highest key first.
                entry.Fill = colors[colors.Keys.First()];
            }
            else
            {
                // Any remaining value takes the last key's colour.
                entry.Fill = colors[colors.Keys.Last()];
            }

            // The most frequent value fills the full height above the baseline less marginY; a bar
            // with half that count gets half the height.
            entry.Height = ((mHeight - formatXAchseText.Height - marginY) * (data.Value / maxShotCount));
            entry.Width = barWidth;
            entry.SetValue(Canvas.LeftProperty, barWidth * shotCount + marginX);
            // The top is set so that the bar's bottom rests on the baseline.
            entry.SetValue(Canvas.TopProperty, mHeight - formatXAchseText.Height - entry.Height);
            BackgroundCanvas.Children.Add(entry);

        }

        /// <summary>
        /// Places a "count (percent)" caption at the top of a bar, shrinking its font until it
        /// fits.
        /// </summary>
        private void AddTextToBar(double fontWith, SolidColorBrush forground, KeyValuePair<double, double> data, FormattedText formatXAchseText, double barWidth, int shotCount, double maxShotCount, int marginX, int shotCountSum, double minDataValue)
        {
            // For example, 3 of 40 shots gives "3" above "(7.5%)".
            var barValueString = data.Value.ToString(CultureInfo.InvariantCulture) +
                                 "\n(" + Math.Round(data.Value / shotCountSum * 100, 2) + "%)";

            TextBlock shotCountTextBlock = null;
            // The smallest bar's height caps the caption height, so every bar uses a font that
            // would also fit the shortest one.
            var minHeight = (mHeight - formatXAchseText.Height) * (minDataValue / maxShotCount);
            FormattedText formattedText = null;

            // The font shrinks from the legend size, but never starts below 5. The loop runs at
            // least once, so the text block is always set, and if nothing fits, size 5 is kept.
            for (var fontSize = Math.Max((int)fontWith, 5); fontSize > 4; fontSize--)
            {
                shotCountTextBlock = new TextBlock
                {
                    Text = barValueString,
                    FontSize = fontSize,
                    FontWeight = FontWeights.Bold,
                    Foreground = forground,
                    Name = "BarText_" + Math.Round(data.Key * 10, 0),
                    Padding = new Thickness(0),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                };

                formattedText = new FormattedText(shotCountTextBlock.Text, CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, new Typeface(shotCountTextBlock.FontFamily.FamilyNames.First().Value),
                    shotCountTextBlock.FontSize, shotCountTextBlock.Foreground);

                // A fit must be shorter than the smallest bar and narrower than the bar less both
                // side margins.
                if (formattedText.Height < minHeight && formattedText.Width < barWidth - 2 * marginX)
                {
                    break;
                }
            }

            // This mirrors AddBar's height (marginX and marginY are both 5), so the caption starts
            // at the bar's top edge and runs down inside it.
            var entryHeight = ((mHeight - formatXAchseText.Height - marginX) * (data.Value / maxShotCount));
            shotCountTextBlock.SetValue(Canvas.LeftProperty, barWidth * shotCount + (barWidth - formattedText.Width) / 2 + marginX);
            shotCountTextBlock.SetValue(Canvas.TopProperty, mHeight - formatXAchseText.Height - entryHeight);
            BackgroundCanvas.Children.Add(shotCountTextBlock);
        }

        /// <summary>
        /// Draws the value label centred under a bar and returns its measurement for the bar and
        /// caption placement.
        /// </summary>
        private FormattedText AddXAchseText(double fontWith, SolidColorBrush forground, KeyValuePair<double, double> data, FormattedText formatXAchseText, double barWidth, int shotCount, int marginX)
        {
            var xAchseText = data.Key.ToString(CultureInfo.InvariantCulture);
            // Whole values get ".0", so 9 reads "9.0" like its neighbours.
            if (xAchseText.IndexOf('.') == -1)
            {
                xAchseText += ".0";
            }

            var xAchseLabel = new Label
            {
                Content = xAchseText,
                FontSize = fontWith,
                Foreground = forground,
                Name = "XAchseText_" + Math.Round(data.Key * 10, 0),
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            formatXAchseText = new FormattedText(xAchseLabel.Content.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(xAchseLabel.FontFamily.FamilyNames.First().Value), xAchseLabel.FontSize, xAchseLabel.Foreground);
            // Centring offsets the label by half the difference between the bar width and the text
            // width.
            xAchseLabel.SetValue(Canvas.LeftProperty, barWidth * shotCount + (barWidth - formatXAchseText.Width) / 2 + marginX);
            xAchseLabel.SetValue(Canvas.TopProperty, mHeight - formatXAchseText.Height);
            BackgroundCanvas.Children.Add(xAchseLabel);

            return formatXAchseText;
        }

        /// <summary>
        /// Any size change redraws from the stored inputs, because all positions come from the
        /// current size.
        /// </summary>
        private void BarChart_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitControl(mShots, mTarget, mKaliber, mColors, mElridexShots);
        }
    }
}
