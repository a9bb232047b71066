/*
 * Draws a shot-by-shot trend chart onto BackgroundCanvas. It draws one grid row per tenth of a
 * result value and one bar per shot, rising or falling from a middle value. Red and orange-red
 * reference lines mark that middle value and the points a quarter of the way up and down. A
 * separator with summary labels follows every ten shots, and a blue line shows a moving average.
 * InitControl is the only entry point: it stores its inputs, clears the canvas and works out the
 * layout, then calls AddGrid, then AddBar, AddSerialTrenner and AddSerialTotalSum per shot, and
 * finally AddTrendLine. The size handler reruns it with the stored inputs.
 */
#region Using-Direktiven
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Globalization;
using ShotAnalyzer.BE;
using System.Windows.Media.Effects;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.Utilities;
#endregion

namespace ShotAnalyzer.Controls.Spread
{
    public partial class TrendControl : UserControl
    {
        // 1.0.2.0 Beginn Änderung für das Erstellen der Hintergrundgrafik
        #region Privat
        double mHeight = 0.0;
        double mWidth = 0.0;
        /// <summary>
        /// The last inputs passed to InitControl are kept here so that a resize can redraw the
        /// chart without the caller supplying them again.
        /// </summary>
        List<ElementTrace> mShots = null;
        Target mTarget = Target.Luftgewehr_10m;
        Kaliber mKaliber = Kaliber.LG;
        Dictionary<double, SolidColorBrush> mColors = null;

        #endregion

        #region Konstruktor
        /// <summary>
        /// Konstruktor
        /// </summary>
        public TrendControl()
        {
            this.InitializeComponent();
            // This runs before layout, so the size is usually still zero and InitControl returns
            // early after clearing; the real drawing happens on a later InitControl or SizeChanged
            // call.
            InitControl(null, Target.Luftgewehr_10m, Kaliber.LG, null);
        }


        #endregion

        #region Methoden
        public void InitControl(List<ElementTrace> shots, Target targettype, Kaliber kaliber, Dictionary<double, SolidColorBrush> colors)
        {
            mShots = shots;
            mTarget = targettype;
            mKaliber = kaliber;
            mColors = colors;

            // The canvas is rendered through a bitmap cache, which suits a drawing built from many
            // static shapes.
            BackgroundCanvas.CacheMode = new BitmapCache();
            // Clearing first is required because every call, including each resize, rebuilds all
            // shapes; without it the drawings would stack.
            this.BackgroundCanvas.Children.Clear();

            // Uses the laid-out size, or the declared Width and Height before the first layout
            // pass, truncated to whole pixels.
            this.mWidth = (int)(this.ActualWidth == 0 ? this.Width : this.ActualWidth);
            this.mHeight = (int)(this.ActualHeight == 0 ? this.Height : this.ActualHeight);

            // With no usable size nothing can be scaled, so the chart stays empty until a later
            // call.
            if (mWidth <= 0 || mHeight <= 0)
            {
                return;
            }

            Dictionary<double, double> dicResults = new Dictionary<double, double>();

            if (shots != null)
            {
                foreach (ElementTrace s in shots)
                {
                    // A result from the AnlagenShot wins; otherwise the value is computed from the
                    // shot's X/Y for the given target and calibre. The dictionary is keyed by
                    // value so that the smallest and largest result can be read from its keys.
                    double value = s.AnlagenShot != null ? s.AnlagenShot.Result : ShotAnalyzer.Utilities.Calc.getSchusswert(new System.Drawing.PointF((float)s.X, (float)s.Y), targettype, kaliber);

                    if (!dicResults.ContainsKey(value))
                    {
                        dicResults.Add(value, 1);
                    }
                    else
                    {
                        dicResults[value] += 1;
                    }
                }
            }

            // Defaults used when there are no shots, giving a 10.0 to 10.9 scale.
            double min = 10;
            double max = 10.9;

            if (dicResults.Count > 0)
            {
                min = dicResults.OrderBy(n => n.Key).FirstOrDefault().Key;
                max = dicResults.OrderByDescending(n => n.Key).FirstOrDefault().Key;
            }

            double minLabel = min;
            double maxLabel = max;
            // labelRange is the span in tenths, e.g. min 10.2 and max 10.6 give 4.
            double labelRange = Math.Round(maxLabel - min, 1) * 10;

            // der Wertebereich zwischen au höchsten und dem niedrigsten Wert muss mindestens 1.5 betragen
            // ist weniger der vorhanden reduziert wird hier der Minimalwert
            if (labelRange < 15)
            {
                // Runs 11 − labelRange times for ranges up to 10 tenths, lowering minLabel by 0.1
                // each time. With min 10.2 and max 10.6 it runs for i = 4..10, so minLabel becomes
                // 9.5 and labelRange becomes 11. For ranges 11 to 14 the loop body never runs.
                for (int i = (int)labelRange; i <= 10; i++)
                {
                    minLabel -= 0.1;
                }

                labelRange = Math.Round(maxLabel - minLabel, 1) * 10;
            }

            SolidColorBrush forgroundBrush = Brushes.Black;

            Label label = new Label();
            // middle is the rounded midpoint of the data range. fontSizeXAchse lies halfway from
            // middle up to maxLabel, and fontSizeMiddle halfway from middle down to min. For min
            // 10.0 and max 10.8 these are 10.4, 10.6 and 10.2, the positions of the three
            // reference lines.
            double middle = Math.Round((maxLabel + min) / 2.0, 1);
            double fontSizeXAchse = middle + Math.Round((maxLabel - middle) / 2.0, 1);
            double fontSizeMiddle = middle - Math.Round((middle - min) / 2.0, 1);

            if (fontSizeXAchse > maxLabel)
            {
                fontSizeXAchse = maxLabel;
            }

            int top = 0;

            // 1.0.2.3 wird der Maximalbereich überschritten dann wird der Maximalbereich entsprechend gesetzt
            if (maxLabel + 0.1 > 10.9)
            {
                // Keeps the topmost grid row, drawn at maxLabel + 0.1, at 10.9 or below. middle
                // was computed before this, so the reference lines still follow the data range.
                maxLabel = 10.8;
            }

            FormattedText formatYAchse = null;
            FormattedText formatXAchse = null;

            double heightLabeling = -1;
            double widthLabeling = -1;
            double marginLeft = -1;
            double xLeftMax = 0.0;

            // anzahl is the number of X slots: the shot count, or 60 when there are no shots.
            double anzahl = shots != null ? shots.Count : 60;

            // um die Darstellung immer auf einem Zehnerblock zu halten 
            double residue = anzahl / 10d - (int)(anzahl / 10d);

            // Rounds the slot count up to the next multiple of ten, e.g. 23 shots give 30 slots,
            // so the last series gets a full block. Above 60 shots no padding is added.
            if (residue > 0 && !(shots != null && shots.Count > 60))
            {
                anzahl += ((1d - residue) * 10);
            }

            // Later used as the font size of the X-axis and series labels. The width is divided
            // over at least 60 slots, e.g. 900 px wide gives 900 / 1.5 / 60 = 10.
            double xLeftMaxMargin = mWidth / 1.5 / (shots != null && shots.Count > 60 ? shots.Count : 60);
            // Starting font size for the Y labels: 90% of the height shared by labelRange + 1
            // rows, reduced by one such share and rounded. With 400 px and labelRange 10: 360 / 11
            // ≈ 32.7, minus 2.97, gives 30.
            double yheight = (mHeight * 0.9) / (labelRange + 1);

            yheight = yheight - yheight / (labelRange + 1);
            yheight = Math.Round(yheight, 0);

            // mit diesem Schritt wird gleichzeitig die Schriftgröße und das äußere Padding der Y-Achse festgelegt
            for (double i = yheight; i >= 6; i--)
            {
                yheight = i;

                label = new Label() { Content = 10.9, FontSize = yheight, Padding = new Thickness(0), Margin = new Thickness(0) };
                formatYAchse = new FormattedText("10.9", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(label.FontFamily.FamilyNames.First().Value), label.FontSize, label.Foreground);

                label = new Label() { Content = 10.9, FontSize = xLeftMaxMargin, Foreground = forgroundBrush, Name = "YAchseText_" + Math.Round((i) * 10), Padding = new Thickness(0), Margin = new Thickness(0) };

                widthLabeling = formatYAchse.Width;
                marginLeft = widthLabeling / 4;

                xLeftMax = (mWidth - (widthLabeling + marginLeft) * 2) / ((shots != null && shots.Count < 60 ? 60 : shots != null ? shots.Count : 60));

                formatXAchse = new FormattedText("10.9", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(label.FontFamily.FamilyNames.First().Value), label.FontSize, label.Foreground);

                if (formatYAchse.Height * labelRange + formatXAchse.Height * 2.5 < mHeight * 0.9)
                {
                    break;
                }
            }

            widthLabeling = -1;
            double xRight = 0.0;

            // zuerst werden die Rasterlinien gezeichnet
            for (double i = Math.Round((maxLabel + 0.1), 1); i >= minLabel; i = Math.Round(i - 0.1, 1))
            {
                string content = i.ToString(CultureInfo.InvariantCulture);

                // Whole values such as 10 print as "10", so ".0" is appended to keep the label
                // format uniform.
                if (content.IndexOf('.') == -1)
                {
                    content += ".0";
                }

                label = new Label() { Content = content, FontSize = yheight, Foreground = forgroundBrush, Name = "YAchseText_" + Math.Round((i) * 10), Padding = new Thickness(0), Margin = new Thickness(0) };
                formatYAchse = new FormattedText(content, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(label.FontFamily.FamilyNames.First().Value), label.FontSize, label.Foreground);
                label.SetValue(Canvas.LeftProperty, 0.0);
                label.SetValue(Canvas.TopProperty, formatYAchse.Height * top);

                this.BackgroundCanvas.Children.Add(label);

                Polyline PoliyLineYAchse = new Polyline();
                PoliyLineYAchse.Stroke = System.Windows.Media.Brushes.Black;
                PoliyLineYAchse.StrokeDashOffset = 5;
                
                // Only the first, topmost label is measured for the column width. The plot area
                // starts at that width plus a quarter of it, and each slot gets an equal share of
                // the remaining width, minus the same amount on the right, over at least 60 slots.
                if (widthLabeling == -1)
                {
                    widthLabeling = formatYAchse.Width;
                    marginLeft = widthLabeling / 4;
                    xLeftMax = (mWidth - (widthLabeling + marginLeft) * 2) / ((shots != null && shots.Count < 60 ? 60 : shots != null ? shots.Count : 60));
                    xRight = mWidth - widthLabeling - marginLeft;

                    // With fewer than 60 shots the grid lines end after anzahl slots rather than
                    // at the right edge, e.g. 30 slots for 23 shots.
                    if ((shots != null && shots.Count < 60))
                    {
                        xRight = (xLeftMax * anzahl) + widthLabeling + marginLeft;
                    }
                }

                if (heightLabeling == -1)
                {
                    heightLabeling = formatYAchse.Height;
                }

                // Each grid line runs through the vertical centre of its row label.
                PoliyLineYAchse.Points.Add(new System.Windows.Point((widthLabeling + marginLeft), heightLabeling * top + (heightLabeling / 2)));
                PoliyLineYAchse.Points.Add(new System.Windows.Point(xRight, heightLabeling * top + (heightLabeling / 2)));

                this.BackgroundCanvas.Children.Add(PoliyLineYAchse);

                top++;
            }

            // jetzt kommen die Linien für middle, max und min, die müssen abgesetzt von den Zehntelwerten gezeichnet werden
            int heightPartValue = (int)Math.Round((maxLabel - middle) * 10) + 1;
            double yMax = (heightLabeling * heightPartValue) + (heightLabeling / 2);
            Polyline PoliyLineYAchseMax = new Polyline();
            PoliyLineYAchseMax.Stroke = System.Windows.Media.Brushes.Red;
            PoliyLineYAchseMax.StrokeThickness = 2;
            PoliyLineYAchseMax.Points.Add(new System.Windows.Point((widthLabeling + marginLeft), yMax));
            PoliyLineYAchseMax.Points.Add(new System.Windows.Point(xRight, yMax));
            PoliyLineYAchseMax.SetValue(Panel.ZIndexProperty, 9000);

            // Tenths between middle and the upper quarter value, used to place the upper
            // orange-red line that many rows above yMax.
            heightPartValue = (int)(Math.Round(fontSizeXAchse - middle, 1) * 10);
            double yMin = yMax - (heightLabeling * heightPartValue);
            Polyline PoliyLineYAchseMin = new Polyline();
            PoliyLineYAchseMin.Stroke = System.Windows.Media.Brushes.OrangeRed;
            PoliyLineYAchseMin.StrokeThickness = 2;
            PoliyLineYAchseMin.Points.Add(new System.Windows.Point((widthLabeling + marginLeft), yMin));
            PoliyLineYAchseMin.Points.Add(new System.Windows.Point(xRight, yMin));
            PoliyLineYAchseMin.SetValue(Panel.ZIndexProperty, 9000);

            // The same for the lower quarter value, placing the second orange-red line below yMax.
            heightPartValue = (int)(Math.Round(middle - fontSizeMiddle, 1) * 10);
            yMin = yMax + (heightLabeling * heightPartValue);
            Polyline PoliyLineYAchseMinMax = new Polyline();
            PoliyLineYAchseMinMax.Stroke = System.Windows.Media.Brushes.OrangeRed;
            PoliyLineYAchseMinMax.StrokeThickness = 2;
            PoliyLineYAchseMinMax.Points.Add(new System.Windows.Point((widthLabeling + marginLeft), yMin));
            PoliyLineYAchseMinMax.Points.Add(new System.Windows.Point(xRight, yMin));
            PoliyLineYAchseMinMax.SetValue(Panel.ZIndexProperty, 9000);

            // jetzt werden die einzelnn Balken erstellt
            int shotCount = 0;
            double sumShots = 0;
            int totalSum = 0;
            int ten = 0;
            // Zeit der einzelnen Strings bzw. Serien
            double serialTime = 0;
            FormattedText formatShotTimeSum = null;
            List<ShotAnalyzer.Utilities.Point> listShotPoints = new List<ShotAnalyzer.Utilities.Point>();

            if (shots != null && shots.Count > 0)
            {
                // Must run before the shot loop: it returns the measured text of the last X-axis
                // number, whose height AddSerialTotalSum uses to place its label rows below the
                // axis numbers.
                formatShotTimeSum = AddGrid(anzahl, xLeftMaxMargin, forgroundBrush, shotCount, formatShotTimeSum, widthLabeling, marginLeft, xLeftMax, formatYAchse, top);

                // 1.0.2.3 mit der erste Wert kann auch 0 sein, wenn man auf den letzten Wert zurückgreift erhält man auch 0 also wird hier der erste Wert in den Kader geholt
                DateTime lastShotTime = shots.First().Time;

                foreach (ElementTrace s in shots)
                {
                    double value = s.AnlagenShot != null ? s.AnlagenShot.Result : ShotAnalyzer.Utilities.Calc.getSchusswert(new System.Drawing.PointF((float)s.X, (float)s.Y), targettype, kaliber);

                    // The first shot adds zero because lastShotTime starts at its own time; later
                    // shots add the gap to their predecessor, giving the elapsed time of the
                    // series.
                    serialTime += (s.Time - lastShotTime).TotalMilliseconds;

                    lastShotTime = s.Time;
                    value = Math.Round(value, 1);
                    sumShots += value;
                    
                    // 1.0.2.3 Berichtigung der 10 und 10,9 Berechnung 
                    totalSum += (int)value;

                    // totalSum above adds the integer part of each rounded result (10.4 adds 10).
                    // ten counts results above 10.1, so 10.2 and higher; 10.1 itself is not
                    // counted.
                    if (value > 10.1)
                    {
                        ten++;
                    }

                    // Positions come from the AnlagenShot when present, otherwise from the trace
                    // itself, and are turned into a ring of points for the group-size calculation.
                    double xPos = s.AnlagenShot != null ? s.AnlagenShot.X : s.X;
                    double yPos = s.AnlagenShot != null ? s.AnlagenShot.Y : s.Y;
                    GetKreisPunkte(new ShotAnalyzer.Utilities.Point(xPos, yPos), ref listShotPoints);

                    // Passes the slot width as AddBar's barWidth and the plot-area start as its
                    // xLeftMax/xLeftMaxMargin pair; the parameter order differs from the local
                    // names.
                    AddBar(colors, value, middle, heightLabeling, xLeftMax, widthLabeling, marginLeft, shotCount, yMax);

                    // Drawn only once: a full-height vertical line marking the left edge of the
                    // plot area.
                    if (shotCount == 0)
                    {
                        Polyline polylineTenMax = new Polyline();
                        polylineTenMax.Stroke = System.Windows.Media.Brushes.Black;
                        polylineTenMax.Points.Add(new System.Windows.Point((widthLabeling + marginLeft) + (shotCount * xLeftMax), 0));
                        polylineTenMax.Points.Add(new System.Windows.Point((widthLabeling + marginLeft) + (shotCount * xLeftMax), this.mHeight));
                        polylineTenMax.SetValue(Panel.ZIndexProperty, 9000);

                        this.BackgroundCanvas.Children.Add(polylineTenMax);
                    }

                    shotCount++;

                    // A series closes after every tenth shot and after the last shot, even if that
                    // series is shorter than ten.
                    if (shotCount % 10 == 0 || shotCount == shots.Count)
                    {
                        AddSerialTrenner(shots, shotCount, widthLabeling, marginLeft, anzahl, xLeftMax);

                        sumShots = Math.Round(sumShots, 1);

                        AddSerialTotalSum(shots, sumShots, totalSum, ten, serialTime, listShotPoints, xLeftMaxMargin, shotCount, widthLabeling, marginLeft, anzahl, xLeftMax, formatYAchse, top, formatShotTimeSum);

                        sumShots = 0;
                        totalSum = 0;
                        ten = 0;
                        serialTime = 0;
                        listShotPoints = new List<ShotAnalyzer.Utilities.Point>();
                    }
                }

                // Drawn after all bars; its higher z-index keeps it above the reference lines.
                AddTrendLine(shots, middle, heightLabeling, widthLabeling, marginLeft, xLeftMax, yMax);
            }
            
            // The reference lines are added last with z-index 9000 so that bars, which have the
            // default z-index, never cover them.
            this.BackgroundCanvas.Children.Add(PoliyLineYAchseMin);
            this.BackgroundCanvas.Children.Add(PoliyLineYAchseMinMax);
            this.BackgroundCanvas.Children.Add(PoliyLineYAchseMax);
        }

        /// <summary>
        /// Draws one shot as a bar in slot shotCount, starting at the middle line. yHeight is the
        /// height of one tenth, barWidth the slot width, and xLeftMax + xLeftMaxMargin the left
        /// edge of the plot area.
        /// </summary>
        private void AddBar(Dictionary<double, SolidColorBrush> colors, double shotValue, double middle, double yHeight, double barWidth, double xLeftMax, double xLeftMaxMargin, int shotCount, double middleY)
        {
            int heightFactor;
            Rectangle bar = new Rectangle();

            // Brush choice: a fixed colour without a map, the exact entry for the value if
            // present, otherwise the entry of the first key for values above that key and of the
            // last key for all others.
            if (colors == null)
            {
                bar.Fill = Brushes.LightSeaGreen;
            }
            else if (colors.ContainsKey(shotValue))
            {
                bar.Fill = colors[shotValue];
            }
            else if (shotValue > colors.Keys.First())
            {
                bar.Fill = colors[colors.Keys.First()];
            }
            else
            {
                bar.Fill = colors[colors.Keys.Last()];
            }
            
            // Signed distance from middle in tenths, e.g. value 10.5 and middle 10.2 give 3, which
            // is 3 × yHeight high.
            heightFactor = (int)(Math.Round(shotValue - middle, 1) * 10);

            // Schusswert - wie viel Yachsen Einheiten * Einheit des Balken
            double dispHeight = yHeight * heightFactor;
          
            bar.Height = Math.Abs(dispHeight);
            bar.Width = barWidth;

            bar.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (shotCount * barWidth));
            // Bars above middle end at the middle line from above; bars below start at it and
            // extend downward. A value equal to middle gives a bar of zero height.
            if (heightFactor >= 0)
            {
                bar.SetValue(Canvas.TopProperty, middleY - dispHeight);
            }
            else
            {
                bar.SetValue(Canvas.TopProperty, middleY);
            }
            
            this.BackgroundCanvas.Children.Add(bar);
        }

        /// <summary>
        /// Plots the moving average from CalcTrendShots as a polyline through the centre of each
        /// shot's slot, using the same tenths scale as the bars.
        /// </summary>
        private void AddTrendLine(List<ElementTrace> shots, double middle, double yHeight, double xLeftMax, double xLeftMaxMargin, double barWidth, double middleY)
        {
            int heightFactor;

            List<double> list = CalcTrendShots(shots);

            // A single point cannot form a line, so nothing is drawn for fewer than two shots.
            if (list.Count > 1)
            {
                Polyline polyline = new Polyline();
                polyline.Stroke = System.Windows.Media.Brushes.Blue;
                polyline.StrokeThickness = 2;
                polyline.SetValue(Panel.ZIndexProperty, 9001);
                int shotCount = 0;

                foreach (double value in list)
                {
                    heightFactor = (int)(Math.Round(value - middle, 1) * 10);

                    // Schusswert - wie viel Yachsen Einheiten * Einheit des Balken
                    double dispHeight = yHeight * heightFactor;

                    polyline.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + (shotCount * barWidth) + (barWidth / 2), middleY - dispHeight));

                    shotCount++;
                }

                this.BackgroundCanvas.Children.Add(polyline);
            }
        }

        private void AddSerialTrenner(List<ElementTrace> shots, int shotCount, double xLeftMax, double xLeftMaxMargin, double anzahl, double barWidth)
        {
            Polyline polylineTen = new Polyline();
            polylineTen.Stroke = System.Windows.Media.Brushes.Black;
            polylineTen.SetValue(Panel.ZIndexProperty, 9000);

            // letzte Stelle muss der maxBreite vom Anzahl des letzten Pfeil entsprechen
            if (shotCount == shots.Count)
            {
                // After the last shot the separator goes at the padded slot count rather than at
                // the shot count, e.g. at slot 30 for 23 shots, so the last block matches the
                // grid.
                polylineTen.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + (anzahl * barWidth), 0));
                polylineTen.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + (anzahl * barWidth), this.mHeight));
            }
            else
            {
                polylineTen.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + (shotCount * barWidth), 0));
                polylineTen.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + (shotCount * barWidth), this.mHeight));
            }

            this.BackgroundCanvas.Children.Add(polylineTen);
        }

        /// <summary>
        /// Writes the summary labels of one series below the X-axis numbers. These are the sum of
        /// the rounded results, then "integer sum - count x" beneath it, the elapsed time, and the
        /// size of the shot group. Sum labels end 5 px left of the series' separator; time and
        /// group size start near the series' first slot.
        /// </summary>
        private void AddSerialTotalSum(List<ElementTrace> shots, double serialSum, int totalSum, int innerTen, double timeSum, List<ShotAnalyzer.Utilities.Point> shotList, double fontSizeXAchse, int shotCount, double xLeftMax, double xLeftMaxMargin, double anzahl, double barWidth, FormattedText formatYAchse, int top, FormattedText formatXAchse)
        {
            // formatXAchse.Height - ist die Höhe vom Label, um dies auf den YAchsenlabel Text aufzurichten, 
            // es wird aber auch noch die Höhe des Labels abgezogen wenn es darunter gezeichnet werden soll

            Brush forgroundBrush = new SolidColorBrush(Colors.Black);

            // Sums like 104 print without a decimal point, so ".0" is added to match the Y labels.
            string content = serialSum.ToString(CultureInfo.InvariantCulture);

            if (content.IndexOf('.') == -1)
            {
                content += ".0";
            }

            Label label = new Label() { Content = content, FontSize = fontSizeXAchse, FontWeight = FontWeights.Bold, Foreground = forgroundBrush, Name = "XAchseText_" + shotCount, Padding = new Thickness(0), Margin = new Thickness(0) };
            FormattedText formatTextHeightSerialSum = new FormattedText(label.Content.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(label.FontFamily.FamilyNames.First().Value), label.FontSize, label.Foreground);

            // For the last series the label is right-aligned to the padded end, matching the
            // separator drawn by AddSerialTrenner.
            if (shotCount == shots.Count)
            {
                label.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (anzahl * barWidth) - formatTextHeightSerialSum.Width - 5);
                label.SetValue(Canvas.TopProperty, (formatYAchse.Height * (top - 1)) + (formatYAchse.Height / 4) + formatXAchse.Height);
            }
            else
            {
                label.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (shotCount * barWidth) - formatTextHeightSerialSum.Width - 5);
                label.SetValue(Canvas.TopProperty, (formatYAchse.Height * (top - 1)) + (formatYAchse.Height / 4) + formatXAchse.Height);
            }

            this.BackgroundCanvas.Children.Add(label);

            // The second row is offset by the height of its own measured text so that it sits
            // directly under the first.
            label = new Label() { Content = totalSum.ToString() + " - " + innerTen + "x", FontSize = fontSizeXAchse, FontWeight = FontWeights.Bold, Foreground = forgroundBrush, Name = "XAchseText_" + shotCount, Padding = new Thickness(0), Margin = new Thickness(0) };
            FormattedText formatTextHeightSum = new FormattedText(label.Content.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(label.FontFamily.FamilyNames.First().Value), label.FontSize, label.Foreground);
            if (shotCount == shots.Count)
            {
                label.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (anzahl * barWidth) - formatTextHeightSum.Width - 5);
                label.SetValue(Canvas.TopProperty, (formatYAchse.Height * (top - 1)) + (formatYAchse.Height / 4) + formatXAchse.Height + formatTextHeightSum.Height);
            }
            else
            {
                label.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (shotCount * barWidth) - formatTextHeightSum.Width - 5);
                label.SetValue(Canvas.TopProperty, (formatYAchse.Height * (top - 1)) + (formatYAchse.Height / 4) + formatXAchse.Height + formatTextHeightSum.Height);
            }

            this.BackgroundCanvas.Children.Add(label);

            // The elapsed milliseconds are added to a midnight base date purely to format them as
            // a clock time.
            DateTime time = new DateTime(1977, 1, 1, 0, 0, 0);

            time = time.AddMilliseconds(timeSum);

            // Hours are shown only when the elapsed time reaches one hour, e.g. 83 000 ms prints
            // as 01:23.
            label = new Label() { Content = time.Hour > 0 ? time.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : time.ToString("mm:ss", CultureInfo.InvariantCulture), FontSize = fontSizeXAchse, FontWeight = FontWeights.Bold, Foreground = forgroundBrush, Name = "XAchseText_" + shotCount, Padding = new Thickness(0), Margin = new Thickness(0) };

            int z=0;

            // z is the first slot of the series: 20 shots give 10, and 23 shots, with the last
            // series still open, give 20.
            if (shotCount % 10 == 0)
            {
                z = ((int)(shotCount / 10.0) - 1) * 10;
            }
            else
            {
                z = ((int)(shotCount / 10.0)) * 10;
            }

            // The left position adds one and a half times the margin argument, which puts the
            // label a little right of the series' first slot.
            label.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin * 1.5 + (z * barWidth));

            label.SetValue(Canvas.TopProperty, (formatYAchse.Height * (top - 1)) + (formatYAchse.Height / 4) + formatXAchse.Height);

            this.BackgroundCanvas.Children.Add(label);

            double diameter = 0.0;
            ShotAnalyzer.Utilities.Point center = new ShotAnalyzer.Utilities.Point(0,0);
            ShotAnalyzer.Utilities.SmallestCircle smallCircle = new ShotAnalyzer.Utilities.SmallestCircle();
            // The ring points of all shots in the series go to SmallestCircle.Calc, which returns
            // a centre and a value through diameter.
            smallCircle.Calc(shotList.ToList(), ref center, ref diameter);

            // That value is doubled and rounded to one decimal before being shown with "Ø" and
            // "mm".
            diameter = Math.Round(diameter * 2, 1);

            content = diameter.ToString(CultureInfo.InvariantCulture);
            
            if (content.IndexOf('.') == -1)
            {
                content += ".0";
            }

            label = new Label() { Content = "Ø " + content + "mm", FontSize = fontSizeXAchse, FontWeight = FontWeights.Bold, Foreground = forgroundBrush, Name = "XAchseText_" + shotCount, Padding = new Thickness(0), Margin = new Thickness(0) };
            label.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin * 1.5 + (z * barWidth));
            label.SetValue(Canvas.TopProperty, (formatYAchse.Height * (top - 1)) + (formatYAchse.Height / 4) + formatXAchse.Height + formatTextHeightSum.Height);

            this.BackgroundCanvas.Children.Add(label);
        }

        /// <summary>
        /// Numbers the X slots 1..anzahl, including the padding slots, and draws a dashed vertical
        /// line at each slot's left edge down to the row of numbers. It returns the FormattedText
        /// of the last number, so the formatXAchse argument is only overwritten.
        /// </summary>
        private FormattedText AddGrid(double anzahl, double fontSizeXAchse, SolidColorBrush forgroundBrush, int shotCount, FormattedText formatXAchse, double xLeftMax, double xLeftMaxMargin, double barWidth, FormattedText formatYAchse, int top)
        {
            // die X-Achsen Ziffern müssen nun noch ausgegeben werden
            // gleichzeitig wird auch noch das Raster abgesteckt

            for (int i = 0; i < (anzahl); i++)
            {
                // Each number is measured so that it can be centred in its slot.
                Label labelX = new Label() { Content = i + 1, FontSize = fontSizeXAchse, Foreground = forgroundBrush, Name = "XAchseText_" + shotCount, Padding = new Thickness(0), Margin = new Thickness(0) };
                formatXAchse = new FormattedText(labelX.Content.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(labelX.FontFamily.FamilyNames.First().Value), labelX.FontSize, labelX.Foreground);

                labelX.SetValue(Canvas.LeftProperty, (xLeftMax + xLeftMaxMargin) + (i * barWidth) + ((barWidth - formatXAchse.Width) / 2));
                // The numbers sit just below the last grid row, whose index is top − 1.
                labelX.SetValue(Canvas.TopProperty, (formatYAchse.Height * (top - 1)) + (formatYAchse.Height / 2.5));
                this.BackgroundCanvas.Children.Add(labelX);

                // die X-Achsen Raster muss auch noch gezeichnet werden
                Polyline polylineXAchse = new Polyline();
                polylineXAchse.Stroke = System.Windows.Media.Brushes.Black;
                polylineXAchse.StrokeDashArray = new DoubleCollection() { 2 };

                // The dashed line runs from the top of the canvas to the level of the numbers.
                polylineXAchse.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + (i * barWidth), 0));
                polylineXAchse.Points.Add(new System.Windows.Point(xLeftMax + xLeftMaxMargin + (i * barWidth), (formatYAchse.Height * (top - 1)) + (formatYAchse.Height / 2.5)));

                this.BackgroundCanvas.Children.Add(polylineXAchse);
            }

            return formatXAchse;
        }

        #endregion

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any size change rebuilds the whole chart from the stored inputs so that all scale
            // factors follow the new size.
            InitControl(mShots, mTarget, mKaliber, mColors);
        }

        /// <summary>
        /// Returns one value per shot: the mean of that shot and up to four before it, rounded to
        /// one decimal. Unlike the bars, it averages the unrounded results.
        /// </summary>
        private List<double> CalcTrendShots(List<ElementTrace> shots)
        {
            // Trendlinie wird erstellen aus der Durchschnitt der letzten 5 Schuss Ergebnisse
            // bei weniger wie 5 Schuss wird mit den bisher vorhandenen Ergebnissen gerechnet
            List<double> trend = new List<double>(); 
            List<double> calc = new List<double>();

            double ergebnis;

            foreach (ElementTrace shot in shots)
            {
                ergebnis = shot.AnlagenShot != null ? shot.AnlagenShot.Result : ShotAnalyzer.Utilities.Calc.getSchusswert(new System.Drawing.PointF((float)shot.X, (float)shot.Y), mTarget, mKaliber);

                calc.Add(ergebnis);

                // For results 10.0, 10.4 and 10.2 the trend is 10.0, 10.2 and 10.2.
                trend.Add(Math.Round((calc.Sum() / calc.Count), 1));

                // Dropping the oldest value after the average is taken keeps four values, so the
                // next shot again averages five.
                if (calc.Count == 5)
                {
                    calc.Remove(calc.First());
                }
            }
            
            return trend;
        }

        /// <summary>
        /// Appends to list a ring of points around p, with radius getKaliberSize(mKaliber) / 20, so
        /// that the group size covers the whole shot and not only its centre.
        /// </summary>
        private void GetKreisPunkte(ShotAnalyzer.Utilities.Point p, ref List<ShotAnalyzer.Utilities.Point> list)
        {
            double kaliber = ShotAnalyzer.Utilities.Calc.getKaliberSize(mKaliber) / 20;

            // The angle grows in equal small steps over a full turn, adding one point per step.
            for (double i = 0; i < Math.PI * 2.0; i += 0.017453292519943295)
            {
                ShotAnalyzer.Utilities.Point offset = new ShotAnalyzer.Utilities.Point(kaliber * Math.Sin(i), kaliber * Math.Cos(i));

                list.Add(new ShotAnalyzer.Utilities.Point(p.x + offset.x, p.y + offset.y));
            }
        }

        // 1.0.2.0 Ende Änderung für das Erstellen der Hintergrundgrafik
    }
}
