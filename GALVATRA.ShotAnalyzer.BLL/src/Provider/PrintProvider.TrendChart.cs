/*
 * Prints a score trend chart onto a page from a PrintPageEventArgs. The chart has a vertical axis
 * of score labels in tenths, one horizontal grid row per label, one bar per shot, a summary after
 * every ten shots, a red centre line and two orange average lines. AddTrendChart sizes the chart
 * from the page margins and the space below lastypos, and takes the axis range from the keys of
 * datas. It then picks a font that fits and draws labels and rows, before passing each shot to
 * AddGrid, AddBar, AddSerialTotalSum and AddTrendLine. It reads shared state from TargetProvider,
 * ShotSourceProvider, DiaryProvider and mLangProvider, and gives DiaryProvider an empty diary list
 * when it has none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using Brushes = System.Drawing.Brushes;
using Pen = System.Drawing.Pen;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public partial class PrintProvider : BaseProvider, IDisposable
    {
        /// <summary>
        /// Returns localized text by key; used for the rotated caption, which is chosen by whether
        /// the first shot is a match shot.
        /// </summary>
        private LanguageProvider mLangProvider;

        #region Prop's
        /// <summary>
        /// Computes a shot's score from its position, target type and caliber when the shot has no
        /// AnlagenShot result.
        /// </summary>
        private CalcProvider CalcProvider { get; set; }
        /// <summary>
        /// Holds the diary entries; each ten-shot series gets the next entry in order, among those
        /// with the same match flag as the first shot.
        /// </summary>
        private DiaryProvider DiaryProvider { get; set; }
        /// <summary>
        /// Gives the current target type and caliber used for score computation.
        /// </summary>
        private TargetProvider TargetProvider { get; set; }
        /// <summary>
        /// Gives the probe and match start times, which take priority over shot times as the start
        /// of the interval sums.
        /// </summary>
        private ShotSourceProvider ShotSourceProvider { get; set; }
        #endregion

        #region Method's 

        #region Draw Line

        /// <summary>
        /// Drawing chart to A4
        /// </summary>
        /// <param name="e"></param>

        public void AddTrendChart(PrintPageEventArgs e, List<ElementTrace> shots, Dictionary<double, SolidColorBrush> colors, Dictionary<double, double> datas, List<ConvexhullPoint> shotPoints, List<List<ElementTrace>> elridexShots, ref int lastypos)
        {
            // lastypos is the top of the chart area; this method only reads it, even though it is
            // passed by ref.
            var target = TargetProvider.ActualTargetType;
            var kal = TargetProvider.ActualKaliber;

            // The chart spans the margin width plus 50 units on each side, and its height runs
            // from lastypos to the bottom margin; that height is halved below.
            var width = e.MarginBounds.Right + 50 - (e.MarginBounds.Left - 50);
            var heigth = (e.MarginBounds.Bottom - lastypos);

            if (width <= 0 || heigth <= 0)
            {
                return;
            }

            if (shots == null)
            {
                return;
            }

            // datas maps score keys to counts; its keys set the axis range and both average lines,
            // so nothing is drawn without them.
            if (datas.Count == 0)
            {
                return;
            }

            var result = shots.First().IsMatch;

            heigth = (int)((double)heigth * 0.5);

            double from = 10.0;
            double to = 10.9;

            if (datas.Count > 0)
            {
                // The axis runs from the lowest to the highest score key.
                from = datas.OrderBy(n => n.Key).FirstOrDefault().Key;
                to = datas.OrderByDescending(n => n.Key).FirstOrDefault().Key;
            }

            var from1 = from;
            var yMsr = Math.Round(to - from, 1) * 10;

            // A narrow span is widened downwards to at least eleven tenths. Example: from 10.2 and
            // to 10.6 give yMsr 4, the loop runs for i = 4..10, which is seven times, so from1
            // becomes 9.5 and yMsr 11. Spans of 11 to 14 tenths leave the loop body unrun.
            if (yMsr < 15)
            {
                for (int i = (int)yMsr; i <= 10; i++)
                {
                    from1 -= 0.1;
                }
                from1 = Math.Round(from1, 1);
                yMsr = Math.Round(to - from1, 1) * 10;
            }

            int hIncrease = 5;

            var color = Brushes.Black;

            // middle uses the unclamped to; it places the red centre line and splits datas into
            // the upper and lower averages.
            var middle = Math.Round((to + from) / 2, 1);
            var toMiddle = middle + Math.Round((to - middle) / 2, 1);
            var fromMiddle = Math.Round((middle - from) / 2, 1);

            int row = 0;

            // Labels start one tenth above to, so clamping to at 10.8 keeps the top label at 10.9
            // or below.
            if (to + 0.1 > 10.9)
            {
                to = 10.8;
            }

            double left_print = -1;
            double yOffset = -1;
            double lblHeight = -1;
            double xColumnStep = 0.0;
            // SCHUSS is the column count: the shot count rounded up to a multiple of ten, e.g. 23
            // shots give about 30 columns, so the last series gets a full block.
            var SCHUSS = shots != null ? (double)shots.Count : 60;

            var divider = SCHUSS / 10 - (int)(SCHUSS / 10);
            if (divider > 0)
            {
                SCHUSS = SCHUSS + ((1 - divider) * 10);
            }

            // maxFontSize and xColumnStep divide by at least 60 columns, so fewer than 60 shots
            // still get columns sized for 60.
            var maxFontSize = width / 1.5 / (shots != null && shots.Count > 60 ? shots.Count : 60);
            var fontSize = ((double)heigth * 0.89) / (yMsr + 1);
            fontSize = fontSize - (fontSize / (yMsr + 1));
            fontSize = Math.Round(fontSize, 0);

            SizeF lblSize = new SizeF(0, 0);
            SizeF lblSizeY = new SizeF(0, 0);

            // Shrinks the font one point at a time, measuring "10.9" as the widest label. It stops
            // once yMsr rows plus 2.5 label heights fit in 90% of the chart height; otherwise it
            // ends at size 2.
            for (var i = fontSize; i >= 2; i--)
            {
                fontSize = i;
                var s = "10.9";
                var font = new Font("Arial", (float)fontSize);
                lblSizeY = e.Graphics.MeasureString(s, font);
                left_print = lblSizeY.Width;
                yOffset = left_print / 4;
                xColumnStep = (width - ((left_print + yOffset) * 2)) / (shots != null && shots.Count < 60 ? 60 : (shots != null ? shots.Count : 60));

                lblSize = e.Graphics.MeasureString(s, font);
                if (lblSizeY.Height * yMsr + lblSize.Height * 2.5 < heigth * 0.9)
                {
                    break;
                }
            }

            // Cleared so the label loop recomputes left_print and xColumnStep from the first label
            // it actually draws.
            left_print = -1;

            // One row per tenth from to + 0.1 down to from1; rounding each step keeps i on tenths
            // so the i == from1 test can match.
            for (var i = Math.Round(to + 0.1, 1); i >= from1; i = Math.Round(i - 0.1, 1))
            {
                var text = i.ToString(CultureInfo.InvariantCulture);
                // Whole values such as 10 format without a decimal point in invariant culture, so
                // ".0" is appended.
                if (text.IndexOf('.') == -1)
                {
                    text += ".0";
                }
                var font = new Font("Arial", (float)fontSize);
                lblSizeY = e.Graphics.MeasureString(text, font);
                var posX = e.MarginBounds.Left - 50 + hIncrease;
                var posY = lastypos + lblSizeY.Height * row;

                e.Graphics.DrawString(text, font, Brushes.Black, posX, posY);

                // The first label fixes the plot's left edge; this xColumnStep adds the label
                // width back into the usable width.
                if (left_print == -1)
                {
                    left_print = lblSizeY.Width + hIncrease;
                    xColumnStep = (width - ((left_print + yOffset) * 2) + lblSizeY.Width) / (shots != null && shots.Count < 60 ? 60 : (shots != null ? shots.Count : 60));
                }

                // The first label's height becomes the row pitch for every later y position,
                // including bars and lines.
                if (lblHeight == -1)
                {
                    lblHeight = lblSizeY.Height;
                }

                var pen = new Pen(Brushes.Black);
                pen.DashOffset = 5;

                // Grid line through the vertical centre of the row, from the plot's left edge
                // across SCHUSS columns; a two-point polygon draws as one segment.
                PointF pt = new PointF((float)(e.MarginBounds.Left - 50 + left_print + yOffset), (float)(lastypos + (lblHeight * row) + lblHeight / 2));
                PointF pt2 = new PointF((float)(e.MarginBounds.Left - 50 + left_print + yOffset + (SCHUSS * xColumnStep)), (float)(lastypos + (lblHeight * row) + lblHeight / 2));
                e.Graphics.DrawPolygon(pen, new PointF[] { pt, pt2 });

                row++;

                // After the last row, a caption is drawn vertically, with text chosen by the match
                // flag of the first shot.
                if (i == from1)
                {
                    if (result)
                    {
                        text = mLangProvider.GetText("Text350");
                    }
                    else
                    {
                        text = mLangProvider.GetText("Text351");
                    }

                    var lblSizeT = e.Graphics.MeasureString(text, font);

                    // Shrinks the caption font until its width is under ten columns, or down to
                    // size 2.
                    for (var j = fontSize; j >= 2; j--)
                    {
                        fontSize = j;
                        font = new Font("Arial", (float)fontSize);
                        lblSizeT = e.Graphics.MeasureString(text, font);
                        if (lblSizeT.Width < xColumnStep * 10)
                        {
                            break;
                        }
                    }

                    // Under a -90 rotation a point (x, y) lands at device (y, -x). So the caption
                    // sits at x = Top - 50 + 5 and reads upwards, ending one row height below the
                    // last row's top. The +90 rotation then restores the transform.
                    e.Graphics.RotateTransform(-90);
                    e.Graphics.DrawString(text, font, Brushes.Black, new PointF((float)(-(posY + lblSizeT.Width + lblHeight)), (float)(e.MarginBounds.Top - 50 + hIncrease)));
                    e.Graphics.RotateTransform(90);
                }
            }

            // draw center line
            var lineY = (int)Math.Round((to - middle) * 10) + 1;
            // Row 0 holds to + 0.1 and row 1 holds to, so middle lies (to - middle) * 10 + 1 rows
            // down. Example: to 10.8 and middle 10.4 give row 5, and middleHeigth is that row's
            // centre, relative to lastypos.
            var middleHeigth = (double)(lblHeight * lineY) + lblHeight / 2;

            // The upper average is the count-weighted mean of scores above middle, expressed as an
            // offset in tenths above the centre line. Example: keys 10.6 x2 and 10.8 x2 with
            // middle 10.4 give a mean of 10.7, norm 0.3 and three rows up. If no key is above
            // middle, count1 is zero and the line stays on the centre line.
            var sum1 = datas.Where(n => n.Key > middle).Select(n => n.Key * n.Value).Sum();
            var count1 = datas.Where(n => n.Key > middle).Select(n => n.Value).Sum();
            var norm = count1 > 0 ? Math.Round(Math.Round(sum1 / count1, 1) - middle, 1) : 0;
            var lineY2 = (int)(norm * 10);

            // The upper average line sits lineY2 rows above the centre line.
            var half_line = middleHeigth - (lblHeight * (double)lineY2);

            // The lower average mirrors the upper one: the count-weighted mean of keys below
            // middle, in tenths below the centre. Example: 10.1 x1 and 10.3 x1 with middle 10.4
            // give 10.2, two rows down. With no lower keys it falls on the centre line.
            var sum2 = datas.Where(n => n.Key < middle).Select(n => n.Key * n.Value).Sum();
            var count2 = datas.Where(n => n.Key < middle).Select(n => n.Value).Sum();
            var min_from = count2 > 0 ? Math.Round(sum2 / count2, 1) : middle;
            var lineY3 = (int)(Math.Round(middle - min_from, 1) * 10);
            var half_lines_from = middleHeigth + (lblHeight * (double)lineY3);

            // Per-series accumulators: m is the shot index, ss the score sum, n2 the sum of
            // integer parts, n3 the count above 10.1, near the summed milliseconds between shots,
            // konv the hull points.
            int m = 0;
            double ss = 0;
            int n2 = 0;
            int n3 = 0;
            double near = 0;
            DateTime lastTime = DateTime.MinValue;

            List<ConvexhullPoint> konv = new List<ConvexhullPoint>();

            //Draw bars
            if (shots != null && shots.Count > 0)
            {
                // The value returned by AddGrid is passed to every AddSerialTotalSum call.
                var bg2 = AddGrid(e, SCHUSS, maxFontSize, left_print, yOffset, xColumnStep, lblSizeY, row, lastypos, shots);

                // The start time is the first shot's time, replaced by the first item of the first
                // elridex group, then by StartProbe or StartMatch when set, depending on the first
                // shot's match flag.
                lastTime = shots.First().Time;

                if (elridexShots != null)
                {
                    var scatInn = elridexShots.FirstOrDefault();
                    if (scatInn != null)
                    {
                        var nItem = scatInn.FirstOrDefault();
                        if (nItem != null)
                        {
                            lastTime = nItem.Time;
                        }
                    }
                }

                if (shots.First().IsMatch == false)
                {
                    if (this.ShotSourceProvider.StartProbe != DateTime.MinValue)
                        lastTime = this.ShotSourceProvider.StartProbe;
                }
                else
                {
                    if (this.ShotSourceProvider.StartMatch != DateTime.MinValue)
                        lastTime = this.ShotSourceProvider.StartMatch;
                }

                var diaryCounter = 0;
                List<SerieDiaryData> diaryItems = null;

                // Assigns an empty list on the provider itself when it is null, so the filters
                // below have a list to run on.
                if (this.DiaryProvider.DiaryDatas == null)
                {
                    this.DiaryProvider.DiaryDatas = new List<SerieDiaryData>();
                }

                var firstItem = shots.FirstOrDefault();

                if (firstItem != null && firstItem.IsMatch)
                {
                    diaryItems = this.DiaryProvider.DiaryDatas.Where(n => n.IsMatch == true).ToList();
                }
                else if (firstItem != null && firstItem.IsMatch == false)
                {
                    diaryItems = this.DiaryProvider.DiaryDatas.Where(n => n.IsMatch == false).ToList();
                }

                foreach (var shot in shots)
                {
                    // A recorded AnlagenShot result is used as is; otherwise the score is computed
                    // from the shot position.
                    var test = shot.AnlagenShot != null ? shot.AnlagenShot.Result : this.CalcProvider.getSchusswert(new PointF((float)shot.X, (float)shot.Y), target, kal);

                    if (elridexShots != null)
                    {
                        // elridexShots is indexed by shot position, so it must have at least as many
                        // entries as shots.
                        var elridexInner = elridexShots[m];

                        if (elridexInner != null)
                        {
                            // With elridex groups, each interval ends at the last item of the
                            // shot's group.
                            var nItem = elridexInner.LastOrDefault();

                            if (nItem != null)
                            {
                                // For the last shot with StartMatch set, a probe sequence adds the
                                // gap up to StartMatch, and a match sequence adds nothing.
                                if (m + 1 == shots.Count && this.ShotSourceProvider.StartMatch != DateTime.MinValue)
                                {
                                    if (shots.First().IsMatch == false)
                                    {
                                        near += this.ShotSourceProvider.StartMatch.Subtract(lastTime).TotalMilliseconds;
                                    }
                                }
                                else
                                {
                                    near += nItem.Time.Subtract(lastTime).TotalMilliseconds;
                                }

                                lastTime = nItem.Time;
                            }
                        }
                    }
                    else
                    {
                        // Without elridex groups, the last shot with StartMatch set adds the gap
                        // to StartMatch for probe shots and to its own time for match shots.
                        if (m + 1 == shots.Count && this.ShotSourceProvider.StartMatch != DateTime.MinValue)
                        {
                            if (shots.First().IsMatch == false)
                            {
                                near += this.ShotSourceProvider.StartMatch.Subtract(lastTime).TotalMilliseconds;
                            }
                            else
                            {
                                near += shot.Time.Subtract(lastTime).TotalMilliseconds;
                            }
                        }
                        else
                        {
                            near += shot.Time.Subtract(lastTime).TotalMilliseconds;
                        }

                        lastTime = shot.Time;
                    }

                    // Scores are rounded to one decimal first; n2 adds the integer part, e.g. 10.4
                    // adds 10, and n3 counts 10.2 and above.
                    test = Math.Round(test, 1);
                    ss += test;
                    n2 += (int)test;

                    if (test > 10.1)
                        n3++;

                    // The recorded AnlagenShot position is preferred over the shot's own
                    // coordinates.
                    var X = shot.AnlagenShot != null ? shot.AnlagenShot.X : shot.X;
                    var Y = shot.AnlagenShot != null ? shot.AnlagenShot.Y : shot.Y;

                    // Collects this shot's points into konv, which holds the points of the current
                    // series only.
                    GetKreisPunkte(new ConvexhullPoint(X, Y), ref konv);

                    // Draws the bar for column m, measured from middle at middleHeigth.
                    AddBar(e, colors, test, middle, lblHeight, xColumnStep, left_print, yOffset, m, middleHeigth, lastypos);

                    m++;

                    // A series closes after every tenth shot and at the last shot. For 23 shots it
                    // closes at m = 10, 20 and 23, using diary entries 0, 1 and 2 if they exist.
                    if (m % 10 == 0 || m == shots.Count)
                    {
                        ss = Math.Round(ss, 1);

                        SerieDiaryData dItem = null;

                        if (diaryItems != null)
                        {
                            if (diaryItems.Count > diaryCounter)
                            {
                                dItem = diaryItems[diaryCounter];
                                diaryCounter++;
                            }
                        }

                        AddSerialTotalSum(e, shots, ss, n2, n3, near, konv, maxFontSize, m, left_print, yOffset, SCHUSS, xColumnStep, lblSizeY, row, bg2, lastypos, dItem);

                        // If shots remain, lastTime becomes the last shot of the finished series,
                        // or the first item of its elridex group, so the next series starts timing
                        // there.
                        if (m < shots.Count)
                        {
                            if (elridexShots != null)
                            {
                                var elridexInner = elridexShots[m - 1];
                                if (elridexInner != null)
                                {
                                    var nItem = elridexInner.FirstOrDefault();
                                    if (nItem != null)
                                    {
                                        lastTime = nItem.Time;
                                    }
                                }
                            }
                            else
                            {
                                lastTime = shots[m - 1].Time;
                            }
                        }

                        // Accumulators restart for the next series; konv gets a new list rather
                        // than being cleared.
                        ss = 0;
                        n2 = 0;
                        n3 = 0;
                        near = 0.0;
                        konv = new List<ConvexhullPoint>();
                    }
                }

                // Draw center line
                var pen1 = new Pen(Brushes.Red);
                // Red centre line at middle, across all SCHUSS columns.
                PointF pt3 = new PointF((float)(e.MarginBounds.Left - 50 + left_print + yOffset), (float)(middleHeigth + lastypos));
                PointF pt4 = new PointF((float)(e.MarginBounds.Left - 50 + left_print + yOffset + (SCHUSS * xColumnStep)), (float)(middleHeigth + lastypos));
                e.Graphics.DrawLine(pen1, pt3, pt4);

                // Draw norm line
                pen1 = new Pen(Brushes.Orange);
                // Orange line at the upper average.
                pt3 = new PointF((float)(e.MarginBounds.Left - 50 + left_print + yOffset), (float)(half_line + lastypos));
                pt4 = new PointF((float)(e.MarginBounds.Left - 50 + left_print + yOffset + (SCHUSS * xColumnStep)), (float)(half_line + lastypos));
                e.Graphics.DrawLine(pen1, pt3, pt4);

                // Draw norm line
                pen1 = new Pen(Brushes.Orange);
                // Orange line at the lower average.
                pt3 = new PointF((float)(e.MarginBounds.Left - 50 + left_print + yOffset), (float)(half_lines_from + lastypos));
                pt4 = new PointF((float)(e.MarginBounds.Left - 50 + left_print + yOffset + (SCHUSS * xColumnStep)), (float)(half_lines_from + lastypos));
                e.Graphics.DrawLine(pen1, pt3, pt4);

                // The trend line is drawn last, over the bars and the three horizontal lines.
                AddTrendLine(e, shots, middle, lblHeight, left_print, yOffset, xColumnStep, middleHeigth, lastypos);
            }
        }
        #endregion

        #endregion
    }
}
