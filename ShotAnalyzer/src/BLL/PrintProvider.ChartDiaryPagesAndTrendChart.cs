/*
 * Prints a page of charts and a diary page from the Probe and Wettkampf series lists.
 * PrintChartPage takes Wettkampf, or Probe when Wettkampf has no series. It reduces each series to
 * its first scored entry, builds a histogram of shot values and one colour per value, and passes
 * these to the bar chart, trend chart and analysis table. Those calls share a vertical position
 * passed by ref. PrintDiaryPage draws diary targets for both lists. The flags mIsChartPrinted and
 * mIsDiaryPrinted make each handler return at once after it has drawn, and both handlers reset
 * ProbeIndex and WettkampfIndex when they finish. AddTrendChart draws a y axis in tenths, one bar
 * per shot, a total per ten shots, and reference lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using ShotAnalyzer.BE;
using ShotAnalyzer.Managements.Filesystem;
using System.Linq;
namespace ShotAnalyzer.BLL
{
    public partial class PrintProvider : System.IDisposable
    {
        /// <summary>
        /// Event handler to print a page of the logbook and charts
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private PrintPageEventArgs PrintChartPage(PrintPageEventArgs e)
        {
            //Check if chart has been printed yet.
            if (mIsChartPrinted) { return e; }

            // Set before drawing, so a PrintDiaryPage call on this provider after this point
            // returns at once without drawing the diary.
            mIsDiaryPrinted = true;

            //Means right margin
            int xpos = 90;

            //Calculate the amount of lines/entries there should be printed on diary
            int linesPerPageDiary = Probe.Count / 10;
            // Rounds the division up: 25 Probe series give 2 by integer division, 2.5 - 2 > 0, so
            // 3.
            if (((double)Probe.Count / (double)10) - (double)linesPerPageDiary > 0)
            {
                linesPerPageDiary++;
            }


            //Start position on the y-axis of the page
            int ypos = xpos;

            //Space between text and line break
            int lineBreakOffset = 20;

            // isMatch stays false when both lists are null or empty. Otherwise it is true when the
            // first entry of the first Probe series (or, with no Probe series, of the first
            // Wettkampf series) has a Result other than -1.
            bool isMatch = false;
            if (Probe != null && Probe.Count > 0)
            {
                isMatch = Probe[0].First().Result != -1;
            }
            else if (Wettkampf != null && Wettkampf.Count > 0)
            {
                isMatch = Wettkampf[0].First().Result != -1;
            }

            // Each series becomes its first entry whose Result is not -1, or null if it has none.
            // The list has one item per series, so the fallback to Probe happens only when
            // Wettkampf holds no series at all.
            List<ElementTrace> shots = Wettkampf.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList();
            var elridexShots = Wettkampf;
            if(shots.Count == 0)
            {
                shots = Probe.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList();
                elridexShots = Probe;
            }

            //Ziel type
            var actualTargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            var kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

            //Print Proben
            if (shots != null)
            {
                List<ShotAnalyzer.Utilities.Point> nPoints = new List<Utilities.Point>();
                Dictionary<double, double> data = new Dictionary<double, double>();
                if (shots != null)
                {
                    //Add correct points of images to the graph
                    foreach (ElementTrace Shot in shots)
                    {
                        // The value is AnlagenShot.Result when present. Otherwise it is computed
                        // from the X/Y position by Calc.getSchusswert for the current target type
                        // and kaliber.
                        double shot;
                        //has anlagenshot
                        if (Shot.AnlagenShot != null)
                            shot = Shot.AnlagenShot.Result;
                        else
                            shot = Utilities.Calc.getSchusswert(new System.Drawing.PointF((float)Shot.X, (float)Shot.Y), actualTargetType, kaliber);

                        // data is a histogram from shot value to shot count, e.g. three shots of
                        // 10.4 give data[10.4] == 3. Keys are used as returned, without rounding
                        // here.
                        if (!data.ContainsKey(shot))
                        {
                            data.Add(shot, 1);
                        }
                        else
                        {
                            data[shot] += 1;
                        }

                        double X, Y;
                        X = Shot.AnlagenShot != null ? Shot.AnlagenShot.X : Shot.X;
                        Y = Shot.AnlagenShot != null ? Shot.AnlagenShot.Y : Shot.Y;

                        // The same coordinates that gave the value, AnlagenShot's when present, go
                        // to GetKreisPunkte, which adds to nPoints through ref.
                        GetKreisPunkte(new ShotAnalyzer.Utilities.Point(X, Y), ref nPoints);
                    }
                }

                // With an empty histogram the range defaults to 10.0 to 10.9.
                var min = 10.0;
                var max = 10.9;
                if (data.Count > 0)
                {
                    min = data.OrderBy(n => n.Key).FirstOrDefault().Key;
                    max = data.OrderByDescending(n => n.Key).FirstOrDefault().Key;
                }
                // middle splits the values into two colour groups. It is the midpoint rounded to
                // one decimal, capped at 10.1.
                var middle = Math.Round((max + min) / 2, 1);
                if (middle > 10.1)
                {
                    middle = 10.1;
                }
                var index = 0;
                // These count the distinct values on each side of middle, raised to at least 1 so
                // the integer division cannot divide by zero. 128 / count is the shade step, so a
                // whole group fades by at most 128 and the byte casts stay in range.
                var firstcount = data.Count(n => n.Key < middle);
                if (firstcount < 1) firstcount = 1;
                var first = 128 / firstcount;
                var secondcount = data.Count(n => n.Key >= middle);
                if (secondcount < 1) secondcount = 1;
                var second = 128 / secondcount;

                Dictionary<double, System.Windows.Media.SolidColorBrush> colors = new Dictionary<double, System.Windows.Media.SolidColorBrush>();
                bool first1 = false;
                // Walks the values from highest to lowest. Values at or above middle get green
                // fading from 255 by second per step, and values below fade from orange (255, 196,
                // 0) by first per step. Example: keys 10.6, 10.2, 9.8, 9.4 give middle 10.0 and
                // steps of 64. The results are green 255 and 191, then (191, 132, 0) and (127, 68,
                // 0).
                foreach (var item in data.OrderByDescending(n => n.Key))
                {
                    System.Windows.Media.SolidColorBrush col;
                    if (item.Key >= middle)
                    {
                        col = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, (byte)(255 - (index * second)), 0));
                    }
                    else
                    {
                        // index restarts at 1, not 0, so the first value below middle is already
                        // one step darker than the orange base.
                        if (!first1)
                        {
                            first1 = true;
                            index = 1;
                        }
                        col = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)(255 - (index * first)), (byte)(196 - (index * first)), 0));
                    }
                    colors.Add(item.Key, col);
                    index++;
                }

                // xpos serves as the vertical cursor; AddTrendChart, for one, starts its axis at
                // it. The series lists are passed only when isMatch is false, and null otherwise.
                AddBarChart(e, shots, colors, data, nPoints, isMatch ? null : elridexShots, ref xpos);

                AddTrendChart(e, shots, colors, data, nPoints, isMatch ? null : elridexShots, ref xpos);

                AddAnalyseTable(e, ref xpos);
            }

            xpos += lineBreakOffset;
            // Both flags end up set, so a repeated call of either handler returns at once.
            mIsChartPrinted = true;

            //Finished
            mIsDiaryPrinted = true;

            //Reset counters
            ProbeIndex = 0;
            // Both counters are set back to 0 once this page is done.
            WettkampfIndex = 0;

            //More pages needed
            if (!mIsDiaryPrinted)
            {
                // mIsDiaryPrinted was set just above, so the else branch runs and printing ends
                // with this page.
                e.HasMorePages = true;
            }
            else
            {
                e.HasMorePages = false;
            }




            return e;
        }

        /// <summary>
        /// Event handler to print a page of the logbook and charts
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private PrintPageEventArgs PrintDiaryPage(PrintPageEventArgs e)
        {
            //Check if diary has been printed yet.
            if (mIsDiaryPrinted) { return e; }

            //Means right margin
            int xpos = 90;

            //Calculate the amount of lines/entries there should be printed on diary
            int linesPerPageDiary = Probe.Count / 10;
            if (((double)Probe.Count / (double)10) - (double)linesPerPageDiary > 0)
            {
                linesPerPageDiary++;
            }


            //Start position on the y-axis of the page
            int ypos = xpos;

            //Space between text and line break
            int lineBreakOffset = 20;

            //--- Write Diary

            //Text, that specifies the 10-shot serie that is being printed
            System.Drawing.Font p = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);

            // Each non-null list gets a bold heading from mLangProvider and a row of diary targets
            // built from the first entry per series with Result not -1. xpos advances by
            // lineBreakOffset after each heading and block, and AddDiaryTargets moves it through
            // ref.
            if (Probe != null)
            {
                // Text starts 50 units left of the left margin, the same x offset the charts use.
                e.Graphics.DrawString(mLangProvider.GetText("Text241"), p, System.Drawing.Brushes.Black, e.MarginBounds.Left - 50, xpos);
                xpos += lineBreakOffset;

                //Print 10 shot series by Probe


                AddDiaryTargets(e, Probe.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList(), ref xpos);

                xpos += lineBreakOffset;
            }
            if (Wettkampf != null)
            {
                e.Graphics.DrawString(mLangProvider.GetText("Text310"), p, System.Drawing.Brushes.Black, e.MarginBounds.Left - 50, xpos);
                xpos += lineBreakOffset;

                //Print 10 shot series by Wettkampf
                AddDiaryTargets(e, Wettkampf.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList(), ref xpos);
                xpos += lineBreakOffset;
            }

            //Finished
            mIsDiaryPrinted = true;

            //Reset counters
            ProbeIndex = 0;
            // The diary fits on one page: once drawn, the flag is set and HasMorePages is false
            // however many series there were.
            WettkampfIndex = 0;

            //More pages needed
            e.HasMorePages = false;

            return e;
        }

        /// <summary>
        /// Adds a line chart to the printed page
        /// </summary>
        /// <param name="e">The page</param>
        /// <param name="shots"></param>
        /// <param name="colors"></param>
        /// <param name="datas"></param>
        /// <param name="shotPoints"></param>
        /// <param name="elridexShots"></param>
        /// <param name="lastypos"></param>
        public void AddTrendChart(PrintPageEventArgs e, List<ElementTrace> shots, Dictionary<double, System.Windows.Media.SolidColorBrush> colors, Dictionary<double, double> datas, List<ShotAnalyzer.Utilities.Point> shotPoints, List<List<ElementTrace>> elridexShots, ref int lastypos)
        {
            //Ziel type
            var actualTargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            var kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

            // The chart spans the margin width plus 50 units on each side. Its height is the space
            // below lastypos, halved after the checks below.
            int chartWidth = e.MarginBounds.Right + 50 - (e.MarginBounds.Left - 50);
            int chartHeight = e.MarginBounds.Bottom - lastypos;

            if (chartWidth <= 0 || chartHeight <= 0) return;
            if (shots == null) return;
            if (datas.Count == 0) return;

            // Taken from the first shot, this flag selects the caption text drawn beside the
            // lowest label.
            var isMatch = shots.First().IsMatch;

            chartHeight = (int)(chartHeight * 0.5);

            double min = 10.0;
            double max = 10.9;
            if (datas.Count > 0)
            {
                min = datas.OrderBy(n => n.Key).FirstOrDefault().Key;
                max = datas.OrderByDescending(n => n.Key).FirstOrDefault().Key;
            }
            var minvalue = min;

            //Scale min and max
            //When new range is smaller than 1.5, add some values to get a reasonabley height on the chart
            var rangePoints = Math.Round(max - min, 1) * 10;
            // When the values span fewer than 15 tenths, minvalue is lowered by 11 - rangePoints
            // tenths, so the axis covers at least 11 tenths. Example: min 10.2 and max 10.6 give
            // rangePoints 4, then seven steps, minvalue 9.5 and rangePoints 11. Spans of 11 to 14
            // tenths skip the loop.
            if (rangePoints < 15)
            {
                for (int i = (int)rangePoints; i <= 10; i++)
                {
                    minvalue = Math.Round(minvalue - 0.1, 1);
                }
                rangePoints = Math.Round(max - minvalue, 1) * 10;
            }

            double textIndent = 5; // spacing between text and line chart

            //Setting down the initial z-value for colouring the column-diagram
            var middle = Math.Round((max + min) / 2, 1);

            //Draw y-axis indexes
            int indexy = 0;
            // The top label is max + 0.1, so clamping max to 10.8 keeps the highest label at 10.9.
            // middle was computed before this clamp.
            if (max + 0.1 > 10.9) max = 10.8;

            double yTextHeight = -1; // The height of text on y axis
            double firstColumnWidth = -1;
            double yUnitWidth = 0;
            double yUnitWidthLine = -1;
            double xLineLength = 0;
            // range serves only to size the starting font below.
            var range = rangePoints + 1; // we have range + 1 text on y axis we need to calculate text height

            // columns rounds the shot count up to a multiple of ten, e.g. 23 shots give mod 0.3
            // and 30 columns, so the grid ends on a full ten.
            double columns = (shots != null ? shots.Count : 60);
            var mod = columns / 10.0 - (int)(columns / 10.0);
            if (mod > 0) columns += (1 - mod) * 10;
            // Two thirds of the chart width divided by the shot count, using at least 60.
            double xUnitWidth = ((double)chartWidth / 1.5) / (shots != null && shots.Count > 60 ? shots.Count : 60);
            // The starting size is the chart height share per label less one further share,
            // rounded. The loop below only shrinks it.
            double fontSize = (double)(chartHeight * 0.89 / (range));
            fontSize -= (fontSize / (range)); // first position is 1/columnHalfHight / 2 and the last one 0.5/columnHalfHight
            fontSize = Math.Round(fontSize, 0);

            System.Drawing.SizeF lineheight = new System.Drawing.SizeF(0, 0);
            System.Drawing.SizeF size = new System.Drawing.SizeF(0, 0);
            // Shrinks the font one point at a time, down to 2, until rangePoints label rows plus
            // 2.5 lines fit in 90% of the chart height. If nothing fits, size 2 is kept. A start
            // size below 2 skips the loop.
            for (double i = fontSize; i >= 2; i--)
            {
                fontSize = i;
                string sample = "10.9";
                var font = new System.Drawing.Font("Arial", (float)fontSize);
                size = e.Graphics.MeasureString(sample, font);
                firstColumnWidth = size.Width;
                yUnitWidthLine = firstColumnWidth / 4;
                // Reserves firstColumnWidth plus a quarter of it on both sides, then divides the
                // rest by the shot count or 60, whichever is larger.
                yUnitWidth = (chartWidth - (firstColumnWidth + yUnitWidthLine) * 2)
                                   / (shots != null && shots.Count < 60 ? 60 : (shots != null ? shots.Count : 60));
                lineheight = e.Graphics.MeasureString(sample, font);
                if (size.Height * rangePoints + lineheight.Height * 2.5 < chartHeight * 0.9)
                {
                    break;
                }
            }

            firstColumnWidth = -1; //set back the value for redrawing it with the right side
            // Labels run top down from max + 0.1 to minvalue in tenths. Each step is rounded like
            // minvalue was, so the i == minvalue test below can match. indexy counts rows, and row
            // n sits n label heights below lastypos.
            for (var i = Math.Round(max + 0.1, 1); i >= minvalue; i = Math.Round(i - 0.1, 1))
            {
                var ytext = i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // The invariant culture prints whole numbers as "10", so ".0" is added to match
                // the other labels.
                if (!ytext.Contains('.')) ytext += ".0";
                var font = new System.Drawing.Font("Arial", (float)fontSize);
                size = e.Graphics.MeasureString(ytext, font);

                //Print from the margin-line to the left secured with a textIndent
                float xpos = e.MarginBounds.Left - 50 + (float)textIndent;
                float ypos = lastypos + ((float)size.Height * indexy);
                e.Graphics.DrawString(ytext, font, System.Drawing.Brushes.Black, xpos, ypos);

                // On the first label only, the label column width becomes the measured label plus
                // textIndent. The plot width is what remains after both side reserves, plus one
                // label width.
                if (firstColumnWidth == -1)
                {
                    firstColumnWidth = size.Width + textIndent;
                    xLineLength = chartWidth - (firstColumnWidth + yUnitWidthLine)*2 +size.Width;

                    yUnitWidth = xLineLength/ (shots != null && shots.Count < 60 ? 60 :(shots != null ? shots.Count : 60));
                }

                //draw the line, where the dots are on
                if (yTextHeight == -1) yTextHeight = size.Height;
                // Each label gets a guide line through the middle of its row, from the plot's left
                // edge across columns * yUnitWidth. DrawPolygon with two points draws that one
                // segment.
                System.Drawing.Pen Line2 = new System.Drawing.Pen(System.Drawing.Brushes.Black);
                Line2.DashOffset = 5;
                System.Drawing.PointF Point2 = new System.Drawing.PointF((float)(e.MarginBounds.Left - 50 + firstColumnWidth + yUnitWidthLine), (float)(lastypos + (yTextHeight * indexy) + yTextHeight / 2));
                System.Drawing.PointF Point3 = new System.Drawing.PointF((float)(e.MarginBounds.Left - 50 + firstColumnWidth + yUnitWidthLine + columns * yUnitWidth), (float)(lastypos + (yTextHeight * indexy) + yTextHeight / 2));
                e.Graphics.DrawPolygon(Line2, new System.Drawing.PointF[] { Point2, Point3 });

                indexy++;

                //draw Trefferzone
                if (i == minvalue)
                {
                    // Under the lowest label, a vertical caption is chosen by isMatch and shrunk
                    // until it is narrower than ten shot widths.
                    if (isMatch)
                        ytext = mLangProvider.GetText("Text350");
                    else
                        ytext = mLangProvider.GetText("Text351");
                    var sizetrefferzone = e.Graphics.MeasureString(ytext, font);
                    //Fit dataset to page width
                    for (var i2 = fontSize; i2 >= 2; i2--)
                    {
                        fontSize = i2;
                        font = new System.Drawing.Font("Arial", (float)fontSize);
                        sizetrefferzone = e.Graphics.MeasureString(ytext, font);

                        if (sizetrefferzone.Width < yUnitWidth * 10)
                        {
                            break;
                        }
                    }
                    // RotateTransform(-90) maps a drawing point (x, y) to page (y, -x). The
                    // caption therefore sits at page x Top - 50 + textIndent and reads upward,
                    // ending at the bottom of the lowest label row. Rotating back by 90 restores
                    // the transform for all later drawing.
                    e.Graphics.RotateTransform(-90);
                    e.Graphics.DrawString(ytext, font, System.Drawing.Brushes.Black, new System.Drawing.PointF((float)(-(ypos + sizetrefferzone.Width + yTextHeight)), e.MarginBounds.Top - 50 + (int)textIndent));
                    e.Graphics.RotateTransform(90);
                }
            }

            // This is the row of middle, counted from the top label and centred within it.
            // Example: max 10.8 and middle 10.2 give 6 + 1 = 7 rows, so 7.5 label heights below
            // lastypos.
            var ypositionmiddle = (yTextHeight * ((int)Math.Round((max - middle) * 10) + 1)) + yTextHeight / 2;
            // Weighted mean of the shot values above middle, each value counted as often as it
            // occurred; with no value above middle the middle itself is used.
            var averagetop = datas.Any(n => n.Key > middle) ? Math.Round(datas.Where(n => n.Key > middle).Sum(n => n.Key * n.Value) /
                    datas.Where(n => n.Key > middle).Sum(n => n.Value), 1) : middle;
            // The distance above middle, truncated to whole tenths, becomes rows upward. Example:
            // shots 10.5, 10.5 and 10.8 over middle 10.2 average 10.6, which is 4 rows above the
            // middle row.
            var averageformiddletop = (int)((Math.Round(averagetop - middle, 1) * 10));

            var averagelocationtop = ypositionmiddle - (yTextHeight * averageformiddletop);

            // This mirrors the upper mean for values strictly below middle. Values equal to middle
            // count in neither mean.
            var averagebottom = datas.Any(n => n.Key < middle) ? Math.Round(datas.Where(n => n.Key < middle).Sum(n => n.Key * n.Value) /
                datas.Where(n => n.Key < middle).Sum(n => n.Value), 1) : middle;
            var averageformiddlebottom = (int)((Math.Round(middle - averagebottom, 1) * 10));

            var averagelocationbottom = ypositionmiddle + (yTextHeight * averageformiddlebottom);

            //Draw x-axis labels + column diagram
            int indexx = 0;
            // Per-serie accumulators, reset after each ten shots: sum of values, sum of whole
            // parts, count above 10.1, elapsed milliseconds and points. countTotal indexes the
            // diary entries.
            var total_erg = 0.0;
            int countTotal = 0;
            int shotvaluetotal = 0;
            int shotvaluelonger110 = 0;
            DateTime previousShot;
            double betweenTimelineMsTotal = 0;
            List<ShotAnalyzer.Utilities.Point> nPoints = new List<Utilities.Point>();
            if (shots != null && shots.Count > 0)
            {
                var Name_size = AddGrid(e, columns, xUnitWidth, firstColumnWidth, yUnitWidthLine, yUnitWidth, size, indexy, lastypos, shots);
                // previousShot marks the start of the current serie: the first shot's Time, or the
                // first entry of the first series when series lists are given.
                previousShot = shots.First().Time;
                if (elridexShots != null)
                {
                    var firstserie = elridexShots.FirstOrDefault();
                    if (firstserie != null)
                    {
                        var firstshot = firstserie.FirstOrDefault();
                        if (firstshot != null)
                        {
                            previousShot = firstshot.Time;
                        }
                    }
                }
                List<SerieDiaryData> sDiaries = null;
                // DiaryDatas is created empty if null so the filters can run. Entries are then
                // used in order, matched only by the first shot's IsMatch.
                if (ProviderFactory.Instance.DiaryProvider.DiaryDatas == null)
                {
                    ProviderFactory.Instance.DiaryProvider.DiaryDatas = new List<SerieDiaryData>();
                }
                var sh = shots.FirstOrDefault();
                if (sh != null && sh.IsMatch)
                {
                    sDiaries = ProviderFactory.Instance.DiaryProvider.DiaryDatas.Where(n => n.IsMatch).ToList();
                }
                else if (sh != null && !sh.IsMatch)
                {
                    sDiaries = ProviderFactory.Instance.DiaryProvider.DiaryDatas.Where(n => !n.IsMatch).ToList();
                }
                //Print column and values
                foreach (ElementTrace Shot in shots)
                {
                    double erg;
                    //has anlagenshot
                    if (Shot.AnlagenShot != null)
                        erg = Shot.AnlagenShot.Result;
                    else
                        erg =Utilities.Calc.getSchusswert(new System.Drawing.PointF((float)Shot.X, (float)Shot.Y), actualTargetType, kaliber);

                    if (elridexShots != null)
                    {
                        // elridexShots must hold at least as many series as there are shots, because
                        // it is indexed by the shot position.
                        var elridexShot = elridexShots[indexx];
                        if (elridexShot != null)
                        {
                            var lastElridexShot = elridexShot.LastOrDefault();
                            if (lastElridexShot != null)
                            {
                                // Each step adds the gap from previousShot to the last entry of
                                // this shot's series and moves previousShot there. Over ten shots
                                // the sum telescopes to the tenth series' last entry minus the
                                // first series' first entry.
                                betweenTimelineMsTotal += (lastElridexShot.Time.Subtract(previousShot).TotalMilliseconds);
                                previousShot = lastElridexShot.Time;
                            }
                        }
                    }
                    else
                    {
                        // Without series lists the serie time telescopes the same way, to the last
                        // shot's Time minus the first shot's.
                        betweenTimelineMsTotal += (Shot.Time.Subtract(previousShot).TotalMilliseconds);
                        previousShot = Shot.Time;
                    }
                    // The value is rounded to one decimal before summing. shotvaluetotal adds only
                    // the whole part, so 10.7 adds 10.7 and 10.
                    erg = Math.Round(erg, 1);
                    total_erg += erg;
                    shotvaluetotal += (int)erg;
                    if (erg > 10.1) shotvaluelonger110++;

                    double X, Y;
                    X = Shot.AnlagenShot != null ? Shot.AnlagenShot.X : Shot.X;
                    Y = Shot.AnlagenShot != null ? Shot.AnlagenShot.Y : Shot.Y;
                    GetKreisPunkte(new ShotAnalyzer.Utilities.Point(X, Y), ref nPoints);

                    AddBar(e, colors, erg, middle, yTextHeight, yUnitWidth, firstColumnWidth, yUnitWidthLine, indexx, ypositionmiddle, lastypos);

                    indexx++;
                    // A serie closes after every tenth shot and at the last shot, so 23 shots give
                    // series of 10, 10 and 3.
                    if (indexx % 10 == 0 || indexx == shots.Count)
                    {
                        total_erg = Math.Round(total_erg, 1);

                        SerieDiaryData diaryData = null;
                        // The next diary entry is attached only while entries remain, and
                        // countTotal advances only when one is used.
                        if (sDiaries != null && sDiaries.Count > countTotal)
                        {
                            diaryData = sDiaries[countTotal];
                            countTotal += 1;
                        }
                        AddSerialTotalSum(e, shots, total_erg, shotvaluetotal, shotvaluelonger110, betweenTimelineMsTotal,
                                         nPoints, xUnitWidth, indexx, firstColumnWidth, yUnitWidthLine, columns,
                                         yUnitWidth, size, indexy, Name_size, lastypos, diaryData);
                        // previousShot moves to the start of the next serie: the first entry of
                        // its series, or the next shot's Time.
                        if (indexx < shots.Count)
                        {
                            if (elridexShots != null)
                            {
                                var elridexShot = elridexShots[indexx];
                                if (elridexShot != null)
                                {
                                    var firstElridexShot = elridexShot.FirstOrDefault();
                                    if (firstElridexShot != null)
                                    {
                                        previousShot = firstElridexShot.Time;
                                    }
                                }
                            }
                            else
                            {
                                previousShot = shots[indexx].Time;
                            }
                        }


                        //Reset values for the next serial
                        total_erg = 0;
                        shotvaluetotal = 0;
                        shotvaluelonger110 = 0;
                        betweenTimelineMsTotal = 0;
                        // nPoints is replaced by a new list rather than cleared, leaving the list
                        // passed to AddSerialTotalSum untouched by this loop.
                        nPoints = new List<Utilities.Point>();
                    }
                }
                // A red line marks the middle row across the full column width.
                System.Drawing.Pen Line = new System.Drawing.Pen(System.Drawing.Brushes.Red);
                System.Drawing.PointF pointmin = new System.Drawing.PointF((float)(e.MarginBounds.Left - 50 + firstColumnWidth + yUnitWidthLine),
                                                (float)(ypositionmiddle + lastypos));
                System.Drawing.PointF pointmax = new System.Drawing.PointF((float)(e.MarginBounds.Left - 50 + firstColumnWidth +
                                                yUnitWidthLine + columns * yUnitWidth), (float)(ypositionmiddle + lastypos));
                e.Graphics.DrawLine(Line, pointmin, pointmax);

                //Draw representative line for the ranges
                Line = new System.Drawing.Pen(System.Drawing.Brushes.Orange);
                // Orange lines mark the rows of the upper and lower weighted means.
                System.Drawing.PointF range110min = new System.Drawing.PointF((float)(e.MarginBounds.Left - 50 + firstColumnWidth + yUnitWidthLine),
                                                (float)(averagelocationtop + lastypos));
                System.Drawing.PointF range110max = new System.Drawing.PointF((float)(e.MarginBounds.Left - 50 + firstColumnWidth + yUnitWidthLine +
                    columns * yUnitWidth), (float)(averagelocationtop + lastypos));
                e.Graphics.DrawLine(Line, range110min, range110max);

                Line = new System.Drawing.Pen(System.Drawing.Brushes.Orange);
                System.Drawing.PointF range15min = new System.Drawing.PointF((float)(e.MarginBounds.Left - 50 + firstColumnWidth +
                                                yUnitWidthLine), (float)(averagelocationbottom + lastypos));
                System.Drawing.PointF range15max = new System.Drawing.PointF((float)(e.MarginBounds.Left - 50 + firstColumnWidth + yUnitWidthLine +
                                                   columns * yUnitWidth), (float)(averagelocationbottom + lastypos));
                e.Graphics.DrawLine(Line, range15min, range15max);
                // The trend line is drawn last, over the bars and reference lines, with the same
                // middle and row geometry.
                AddTrendLine(e, shots, middle, yTextHeight, firstColumnWidth, yUnitWidthLine, yUnitWidth, ypositionmiddle, lastypos);
            }
        }
    }
}
