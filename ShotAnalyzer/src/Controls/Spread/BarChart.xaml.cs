/*
 * Draws a bar chart of how often each distinct shot value occurs onto BackgroundCanvas, plus a
 * legend of totals, elapsed time and group diameter. InitControl stores its inputs in fields and
 * scores each shot. It counts the scores into a value-to-count map and collects a ring of points
 * around every shot hole. It then draws an axis line and, for each value in ascending order, an
 * axis label, a bar and a count label, and finishes with the legend. AddXAchseText returns its
 * measured label text, so AddBar and AddTextToBar use that label's height as their baseline. A
 * size change redraws everything from the stored fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.Spread
{
    /// <summary>
    /// Interaction logic for BarChart.xaml
    /// </summary>
    public partial class BarChart
    {
        /// <summary>
        /// Drawing area size in pixels, truncated to whole numbers and read by every drawing
        /// helper.
        /// </summary>
        private double mHeight;
        private double mWidth;
        /// <summary>
        /// Inputs of the last InitControl call, kept so BarChart_OnSizeChanged can redraw with
        /// them.
        /// </summary>
        private List<ElementTrace> mShots;
        private List<List<ElementTrace>> mElridexShots;
        private Target mTarget;
        private Kaliber mKaliber;
        /// <summary>
        /// Value-to-brush map for the bars; when null, AddBar uses one fixed fill.
        /// </summary>
        private Dictionary<double, SolidColorBrush> mColors;
        
        public BarChart()
        {
            InitializeComponent();
            // Draws nothing because shots is null, but stores a default target and caliber so a
            // resize before the real call has values to redraw with.
            InitControl(null, Target.Luftgewehr10m, Kaliber.Nr45, null, null);
        }

        public void InitControl(List<ElementTrace> shots, Target targettype, Kaliber kaliber,
                                Dictionary<double, SolidColorBrush> colors, List<List<ElementTrace>> elridexShots)
        {
            double totalInComma = 0;
            var total = 0;
            var innerTen= 0;

            mShots = shots;
            mElridexShots = elridexShots;
            mTarget = targettype;
            mKaliber = kaliber;
            mColors = colors;

            BackgroundCanvas.CacheMode=new BitmapCache();

            // Each call redraws from scratch, so earlier bars and labels are removed first.
            BackgroundCanvas.Children.Clear();

            // ActualWidth and ActualHeight are 0 before layout, so the declared size is used then;
            // a non-positive size stops here and leaves an empty canvas.
            mWidth = (int) (ActualWidth == 0 ? Width : ActualWidth);
            mHeight = (int) (ActualHeight == 0 ? Height : ActualHeight);
            if (mWidth<=0 || mHeight <=0)
            {
                return;
            }

            var mShotPoints = new List<ConvexhullPoint>();
            var dic = new Dictionary<double, double>();
            if (shots != null)
            {
                foreach (ElementTrace item in shots)
                {
                    // A stored result on AnlagenShot takes priority; otherwise the value is
                    // computed from the shot's X/Y with the given target and caliber.
                    double value = item.AnlagenShot != null ? item.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float) (item.X), (float) (item.Y)), targettype,kaliber);
                  
                    totalInComma += value;
                    // Each value is truncated before it is summed, so a 10.7 adds 10 here while
                    // totalInComma gets the full 10.7.
                    total += (int)(value);
                    // Only values strictly above 10.1 count as inner tens, so a 10.1 itself does
                    // not.
                    if (value > 10.1)
                    {
                        innerTen++;
                    }
                    // Counts shots per exact double value; two scores merge only when they are
                    // exactly equal.
                    if (!dic.ContainsKey(value))
                    {
                        dic.Add(value, 1);
                    }
                    else
                    {
                        dic[value]++;
                    }

                    // The position comes from the same source as the value, so the group diameter
                    // matches the scored shots.
                    double x = item.AnlagenShot != null ? item.AnlagenShot.X : item.X;
                    double y = item.AnlagenShot != null ? item.AnlagenShot.Y : item.Y;

                    // Adds a ring of points around the shot so the enclosing circle computed later
                    // covers the whole hole, not just its centre.
                    GetKreisPunkte(new ConvexhullPoint(x, y), ref mShotPoints);
                }
            }

            // Also reached when shots is null or empty; the canvas then stays cleared.
            if (dic.Count == 0)
            {
                return;
            }

            var marginX = 5;
            var marginY = 5;

            var forground = Brushes.Black;

            // Bar width is the inner width split evenly among the distinct values; for example,
            // width 410 with 4 values gives (410-10)/4 = 100.
            double maxX = (mWidth - 2*marginX)/dic.Count;
            double fontWith = maxX/3.5;

            // With fewer than 20 values the font is sized as if there were 20 bars, which keeps
            // wide bars from getting oversized text; width 410 then gives (400/20)/3.5 ≈ 5.7
            // instead of 28.6.
            if (dic.Keys.Count < 20)
            {
                fontWith = ((mWidth - 2*marginX)/20)/3.5;
            }

            var maxShotCount = dic.Max(n => n.Value);
            var minShotCount = dic.Min(n => n.Value);
            
            var labelXAchse = new Label
                              {
                                  Content = 10.9,
                                  FontSize = fontWith,
                                  Foreground = forground,
                                  Name = "XAchseText_" + Math.Round(10.9d * 10d, 0),
                                  Padding = new Thickness(0),
                                  Margin = new Thickness(0)
                              };

            // This sample label is measured only for its height, which sets where the axis line
            // sits above the bottom label row.
            var fortmatXAchseText = new FormattedText(labelXAchse.Content.ToString(),
                                                      CultureInfo.CurrentCulture,
                                                      FlowDirection.LeftToRight,
                                                      new Typeface(
                                                          labelXAchse.FontFamily.FamilyNames.First().Value),
                                                      labelXAchse.FontSize,
                                                      labelXAchse.Foreground);

            var poly = new Polyline
                                 {
                                     Stroke = Brushes.Black,
                                     StrokeDashOffset = 5,
                                 };
            // The axis line spans the inner width at the top of the label row.
            poly.Points.Add(new Point(marginX, mHeight - fortmatXAchseText.Height));
            
            poly.Points.Add(new Point(mWidth - marginX, mHeight - fortmatXAchseText.Height));

            BackgroundCanvas.Children.Add(poly);

            var shotCount = 0;
            // Ascending key order puts the lowest value leftmost; shotCount is the bar's slot
            // index, not a number of shots.
            foreach (var data in dic.OrderBy(n => n.Key))
            {
                // The measurement returned for this value's label replaces the earlier one, so the
                // bar and count text use this label's height as their baseline.
                fortmatXAchseText = AddXAchseText(fontWith, forground, data, fortmatXAchseText, maxX, shotCount, marginX);

                AddBar(colors, data, fortmatXAchseText, marginY, maxShotCount, maxX, shotCount, marginX);

                // shots is non-null here because dic is non-empty, and shots.Count is the
                // denominator for the percentage.
                AddTextToBar(fontWith, forground, data, fortmatXAchseText, maxX, shotCount, maxShotCount, marginX,shots.Count,minShotCount);

                shotCount++;
            }

            AddTotalLegend(shots,totalInComma,fontWith, marginX, total, innerTen, marginY,mShotPoints,elridexShots);
        }

        /// <summary>
        /// Stacks four bold lines at the top right: the decimal total, the whole total with the
        /// inner-ten count, the elapsed time and the group diameter. Each line is right-aligned by
        /// subtracting its measured width from the inner width. Line k is placed at k times its own
        /// height minus k*marginY, which pulls the rows closer together.
        /// </summary>
        private void AddTotalLegend(List<ElementTrace> shots,double totalInComma,double fontWith, int marginX, int total, int innerTen, int marginY,List<ConvexhullPoint> mShotPoints, List<List<ElementTrace>> elridexShots)
        {
            var forground = new SolidColorBrush(Colors.Black);
            Label label;

            // Invariant culture keeps a dot as the separator, and a whole sum gets ".0" appended,
            // so 98 becomes "98.0".
            string text = totalInComma.ToString(CultureInfo.InvariantCulture);
            if (text.IndexOf('.') == -1)
                text += ".0";

            label = new Label
                        {
                            Content = text,
                            FontSize = fontWith,
                            Foreground = forground,
                            FontWeight = FontWeights.Bold,
                            Name = "TotalCommaText_1",
                            Padding = new Thickness(0),
                            Margin = new Thickness(0)
                        };
            var generalwidth = mWidth - (marginX*2);
            var fortmatText = new FormattedText(label.Content.ToString(),
                                                CultureInfo.CurrentCulture,
                                                FlowDirection.LeftToRight,
                                                new Typeface(label.FontFamily.FamilyNames.First().Value),
                                                label.FontSize,
                                                label.Foreground);

            label.SetValue(Canvas.LeftProperty, generalwidth - fortmatText.Width);
            label.SetValue(Canvas.TopProperty, (0 + 0) - 0);
            BackgroundCanvas.Children.Add(label);

            // For example, a total of 95 with 3 inner tens shows "95 - 3x".
            text = total + " - " + innerTen +"x";
            label = new Label
            {
                Content = text,
                FontSize = fontWith,
                Foreground = forground,
                FontWeight = FontWeights.Bold,
                Name = "TotalText_1",
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
             fortmatText = new FormattedText(label.Content.ToString(),
                                                CultureInfo.CurrentCulture,
                                                FlowDirection.LeftToRight,
                                                new Typeface(label.FontFamily.FamilyNames.First().Value),
                                                label.FontSize,
                                                label.Foreground);

            label.SetValue(Canvas.LeftProperty, generalwidth - fortmatText.Width);
            label.SetValue(Canvas.TopProperty, (0 + fortmatText.Height) - marginY);
            BackgroundCanvas.Children.Add(label);

            DateTime starttime;
            DateTime endtime;
            //Use the new StarProbe/StartMatch-Times
            if (ProviderFactory.Instance.ShotSourceProvider.StartProbe != DateTime.MinValue)
            {

                // elridexShots must be non-null with non-empty first and last groups, or First and
                // Last throw.
                if(elridexShots.First().First().IsMatch)
                {
                    // When StartProbe is set and the first shot is a match shot, the time runs
                    // from match start to the last shot.
                    starttime = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
                    endtime =  elridexShots.Last().Last().Time;
                }
                else
                {
                    // Otherwise the span covers the practice phase, from probe start to match
                    // start.
                    starttime = ProviderFactory.Instance.ShotSourceProvider.StartProbe;
                    endtime = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
                }
            }
            else
            {
                // Without a probe start, the span runs from the first shot of the first group to
                // the last shot of the last group.
                starttime = elridexShots.First().First().Time;
                endtime = elridexShots.Last().Last().Time;
            }
            var timespan = endtime.Subtract(starttime);
            // Spans of at least one hour include hours, for example 01:05:30, and shorter spans
            // show only minutes and seconds, for example 12:04. The hh specifier shows only the
            // hours component, so whole days are dropped.
            text = (int)timespan.TotalHours> 0 ? timespan.ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture) : timespan.ToString("mm\\:ss", CultureInfo.InvariantCulture);
            
            label = new Label
            {
                Content = text,
                FontSize = fontWith,
                Foreground = forground,
                FontWeight = FontWeights.Bold,
                Name = "TimeText_1",
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            fortmatText = new FormattedText(label.Content.ToString(),
                                                CultureInfo.CurrentCulture,
                                                FlowDirection.LeftToRight,
                                                new Typeface(label.FontFamily.FamilyNames.First().Value),
                                                label.FontSize,
                                                label.Foreground);

            label.SetValue(Canvas.LeftProperty, generalwidth - fortmatText.Width);
            label.SetValue(Canvas.TopProperty, (0 + 2*fortmatText.Height) - 2*marginY);
            BackgroundCanvas.Children.Add(label);

            double radius = 0;
            var center = new ConvexhullPoint(0, 0);
            // Computes the smallest circle enclosing all ring points from every shot, giving a
            // centre and radius.
            ProviderFactory.Instance.SmallestCircleProvider.Calc(mShotPoints.ToList(), ref center, ref radius);
            // The radius is doubled to a diameter and rounded to one decimal, so a radius of 7.26
            // becomes 14.5; the same ".0" rule then applies.
            radius = Math.Round(radius*2, 1);
            text = radius.ToString(CultureInfo.InvariantCulture);
            if (text.IndexOf('.') == -1)
                text += ".0";
            label = new Label
            {
                Content = "Ø " + text + "mm",
                FontSize = fontWith,
                Foreground = forground,
                FontWeight = FontWeights.Bold,
                Name = "RadiusText_1",
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            fortmatText = new FormattedText(label.Content.ToString(),
                                            CultureInfo.CurrentCulture,
                                            FlowDirection.LeftToRight,
                                            new Typeface(label.FontFamily.FamilyNames.First().Value),
                                            label.FontSize,
                                            label.Foreground);

            label.SetValue(Canvas.LeftProperty, generalwidth - fortmatText.Width);
            label.SetValue(Canvas.TopProperty, (0 + 3 * fortmatText.Height) - 3 * marginY);
            BackgroundCanvas.Children.Add(label);
        }

        /// <summary>
        /// Appends points around p in one-degree steps over a full turn, each at distance
        /// getKaliberSize(mKaliber)/20 from p. The list is only ever appended to, so points from
        /// every shot accumulate in the caller's list.
        /// </summary>
        private void GetKreisPunkte(ConvexhullPoint p, ref List<ConvexhullPoint> list)
        {
            var kaliber = ProviderFactory.Instance.CalcProvider.getKaliberSize(mKaliber) / 20d;
            const double delta = Math.PI * 2 / 360;
            for (double x = 0; x < (Math.PI * 2); x += delta)
            {
                var offset = new ConvexhullPoint(kaliber * Math.Sin(x), kaliber * Math.Cos(x));
                list.Add(new ConvexhullPoint(p.x +  offset.x, p.y + offset.y));
            }
        }

        /// <summary>
        /// Draws one bar in slot shotCount, scaled so that the most frequent value reaches marginY
        /// below the top edge.
        /// </summary>
        private void AddBar(Dictionary<double, System.Windows.Media.SolidColorBrush> colors, KeyValuePair<double, double> data, FormattedText formatXAchseText, int marginY, double maxShotCount, double barWidth, int shotCount, int marginX)
        {
            var rectXAchse = new Rectangle { Stroke = Brushes.Silver };

            if (colors == null)
            {
                rectXAchse.Fill = Brushes.LightSeaGreen;
            }
            else
            {
                // An exact key match wins; otherwise a value above the first enumerated key takes
                // that key's brush, and any other value takes the last key's brush.
                if (colors.ContainsKey(data.Key))
                {
                    rectXAchse.Fill = colors[data.Key];
                }
                else
                {
                    if (data.Key > colors.Keys.First())
                    {
                        rectXAchse.Fill = colors[colors.Keys.First()];
                    }
                    else
                    {
                        rectXAchse.Fill = colors[colors.Keys.Last()];
                    }
                }
            }

            // For example, height 200, label height 20 and marginY 5 leave 175 pixels, so a count
            // of 3 against a maximum of 6 gives a bar 87.5 pixels high.
            rectXAchse.Height = (mHeight - formatXAchseText.Height - marginY) * (data.Value / maxShotCount);
            rectXAchse.Width = barWidth;
            // Left is the slot's edge plus the margin; top is the baseline minus the bar height,
            // so bars rise from the axis line.
            rectXAchse.SetValue(Canvas.LeftProperty, (barWidth * shotCount) + marginX);
            rectXAchse.SetValue(Canvas.TopProperty, mHeight - formatXAchseText.Height - rectXAchse.Height);
            BackgroundCanvas.Children.Add(rectXAchse);
        }

        /// <summary>
        /// Places the count and its share of all shots inside the bar, shrinking the font until the
        /// text fits.
        /// </summary>
        private void AddTextToBar(double fontWith, SolidColorBrush forground, KeyValuePair<double, double> data, FormattedText formatXAchseText, double barWidth, int shotCount, double maxShotCount, int marginX,int shotCountSum,double minShotCount)
        {
            // For example, 3 of 12 shots gives "3" over "(25%)"; the percentage is formatted with
            // the current culture, the count with the invariant culture.
            string text = data.Value.ToString(CultureInfo.InvariantCulture) +"\n("+Math.Round((data.Value/shotCountSum)*100, 2).ToString()+"%)";
            TextBlock textBlock = null;
            var generalheight = mHeight - formatXAchseText.Height;
            // This is the height of the shortest bar; every label's text must be shorter than it,
            // so a count could fit inside even the smallest bar.
            var barmin = (generalheight*(minShotCount/maxShotCount));
            FormattedText formatText = null;

            // Tries font sizes from the truncated font size down to 5 and stops at the first that
            // fits; if none fits, the size-5 block is kept. If the font size starts below 5, the
            // loop never runs and no text is added.
            for (var fs = (int) fontWith; fs > 4; fs--)
            {
                textBlock = new TextBlock
                            {
                                Text = text,
                                FontSize = fs,
                                FontWeight = FontWeights.Bold,
                                Foreground = forground,
                                Name = "BarText_" + Math.Round(data.Key * 10d, 0),
                                Padding = new Thickness(0),
                                HorizontalAlignment = HorizontalAlignment.Center,
                                TextAlignment = TextAlignment.Center
                            };
                formatText = new FormattedText(textBlock.Text,
                                               CultureInfo.CurrentCulture,
                                               FlowDirection.LeftToRight,
                                               new Typeface(textBlock.FontFamily.FamilyNames.First().Value),
                                               textBlock.FontSize,
                                               textBlock.Foreground);

                if (formatText.Height < barmin && formatText.Width < (barWidth - (2 * marginX)))
                {
                    break;
                }

            }
            // With marginX and marginY both 5, this equals AddBar's height, so the text's top sits
            // at the bar's top.
            var height = (generalheight - marginX) *(data.Value/maxShotCount);
            if (textBlock != null)
            {
                // Centres the text in the bar's slot, using the width measured at the chosen font
                // size.
                textBlock.SetValue(Canvas.LeftProperty, (barWidth * shotCount) + ((barWidth - formatText.Width) / 2) + marginX);
                textBlock.SetValue(Canvas.TopProperty, mHeight - formatXAchseText.Height - height);
                BackgroundCanvas.Children.Add(textBlock);
            }
        }

        /// <summary>
        /// Adds the value label centred under its slot at the bottom edge and returns its
        /// measurement, which the caller uses as the baseline for that bar.
        /// </summary>
        private FormattedText AddXAchseText(double fontWith, SolidColorBrush forground, KeyValuePair<double, double> data, FormattedText formatXAchseText, double barWidth, int shotCount, int marginX)
        {
            // Whole values get ".0", so 10 shows as "10.0"; the label name uses the key times ten,
            // so 10.3 gives XAchseText_103.
            string text = data.Key.ToString(CultureInfo.InvariantCulture);
            if (text.IndexOf('.') == -1)
                text += ".0";
            var labelXAchse = new Label
                                  {
                                      Content = text,
                                      FontSize = fontWith,
                                      Foreground = forground,
                                      Name = "XAchseText_" + Math.Round(data.Key * 10d, 0),
                                      Padding = new Thickness(0),
                                      Margin = new Thickness(0)
                                  };

            formatXAchseText = new FormattedText(labelXAchse.Content.ToString(),
                                                 CultureInfo.CurrentCulture,
                                                 FlowDirection.LeftToRight,
                                                 new Typeface(
                                                     labelXAchse.FontFamily.FamilyNames.First().Value),
                                                 labelXAchse.FontSize,
                                                 labelXAchse.Foreground);

            labelXAchse.SetValue(Canvas.LeftProperty,
                                 (barWidth * shotCount) + ((barWidth - formatXAchseText.Width) / 2) + marginX);
            labelXAchse.SetValue(Canvas.TopProperty, mHeight - formatXAchseText.Height);
            BackgroundCanvas.Children.Add(labelXAchse);
            return formatXAchseText;
        }

        /// <summary>
        /// Redraws at the new size from the inputs of the last InitControl call.
        /// </summary>
        private void BarChart_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitControl(mShots, mTarget, mKaliber, mColors, mElridexShots);
        }
    }
}
