/*
 * Draws parts of a printed result page with GDI+ inside a PrintPageEventArgs handler, reading the
 * fields mKaliber, mTargetTyp, mCfg and mLangProvider that the partial class shares.
 * AddTotalLegend stacks four right-aligned bold lines: the decimal total, the integer total with
 * the count of results of at least 10.2, the elapsed time, and a diameter from SmallestCircle.
 * DrawHeader places a target image with its centre offsets, then rows of per-ten-shot totals,
 * decimal totals and times, then a dashed-line legend. It returns the y position it reached, so
 * the caller can continue drawing below it. DrawSumElridexValues stacks boxed averages under an
 * image, one row per enabled mCfg flag. GetKreisPunkte appends a ring of points around a given
 * point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.Utilities;
using Point = ShotAnalyzer.Utilities.Point;

namespace ShotAnalyzer.BLL
{
    public partial class PrintProvider : IDisposable
    {
        /// <summary>
        /// Each of the four lines is right-aligned so that its right edge sits at
        /// MarginBounds.Right + 50 - margin, using the width measured for that string. The lines
        /// run down from lastYPos + margin, one measured text height apart. The time comes from
        /// elridexShots when it is given, and otherwise from shots.
        /// </summary>
        private void AddTotalLegend(PrintPageEventArgs e, double margin, int lastYPos, Font font, double totalInComma,
            int total, int innerTen, List<ElementTrace> shots, List<Point> shotPoints, List<List<ElementTrace>> elridexShots)
        {
            // InvariantCulture keeps '.' as the separator, which the IndexOf check relies on. A
            // whole value such as 98 becomes "98.0", while 98.4 stays as it is.
            var ges = totalInComma.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (ges.IndexOf('.') == -1)
            {
                ges += ".0";
            }
            // All four lines use a bold font with the family and size of the passed font.
            font = new Font(font.FontFamily, font.Size, FontStyle.Bold);
            var textsize = e.Graphics.MeasureString(ges, font);
            float xpos = e.MarginBounds.Right + (float)50 - (float)margin - textsize.Width;
            float ypos = lastYPos + (float)margin;
            e.Graphics.DrawString(ges, font, Brushes.Black, xpos, ypos);
            ges = total.ToString(System.Globalization.CultureInfo.InvariantCulture) + " - " + innerTen + "x";
            textsize = e.Graphics.MeasureString(ges, font);
            xpos = e.MarginBounds.Right + (float)50 - (float)margin - textsize.Width;
            ypos = lastYPos + (float)margin + textsize.Height;
            e.Graphics.DrawString(ges, font, Brushes.Black, xpos, ypos);

            TimeSpan totalTime;
            if (elridexShots != null)
            {
                // The span runs from the first entry of the first list to the last entry of the
                // last list, so the outer list and its end lists must not be empty, or First/Last
                // throws.
                totalTime = elridexShots.Last().Last().Time.Subtract(elridexShots.First().First().Time);
            }
            else
            {
                totalTime = shots.Last().Time.Subtract(shots.First().Time);
            }
            // TotalHours is truncated to pick the format: 0:45:10 prints as "45:10", and 1:02:03
            // prints as "01:02:03".
            ges = (int)totalTime.TotalHours > 0 ? totalTime.ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture) : totalTime.ToString(@"mm\:ss", System.Globalization.CultureInfo.InvariantCulture);
            textsize = e.Graphics.MeasureString(ges, font);
            xpos = e.MarginBounds.Right + (float)50 - (float)margin - textsize.Width;
            ypos = lastYPos + (float)margin + (textsize.Height * 2);
            e.Graphics.DrawString(ges, font, Brushes.Black, xpos, ypos);

            double minTotDiameter = 0;
            var small = new Point(0, 0);
            var circle = new SmallestCircle();
            // Calc fills small and minTotDiameter through ref, and it gets a new list made by
            // ToList.
            circle.Calc(shotPoints.ToList(), ref small, ref minTotDiameter);
            // The value from Calc is doubled and rounded to one decimal, so 7.26 gives 14.52,
            // which becomes 14.5 and then prints as "Ø 14.5mm".
            minTotDiameter = Math.Round(minTotDiameter * 2, 1);
            ges = minTotDiameter.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (ges.IndexOf('.') == -1)
            {
                ges += ".0";
            }
            ges = "Ø " + ges + "mm";
            textsize = e.Graphics.MeasureString(ges, font);
            xpos = e.MarginBounds.Right + (float)50 - (float)margin - textsize.Width;
            ypos = lastYPos + (float)margin + (textsize.Height * 3);
            e.Graphics.DrawString(ges, font, Brushes.Black, xpos, ypos);
        }

        /// <summary>
        /// Steps the angle by π/180 from 0 up to just under 2π and appends one point per step to
        /// list. Sin feeds x and Cos feeds y, so the first point is (p.x, p.y + radius). The radius
        /// is getKaliberSize(mKaliber) / 20.0; a size of 45, for example, gives 2.25.
        /// </summary>
        private void GetKreisPunkte(Point p, ref List<Point> list)
        {
            double radius = Calc.getKaliberSize(mKaliber) / 20.0;
            for (double rad = 0; rad < 2 * Math.PI; rad = rad + Math.PI / 180)
            {
                var pTemp = new Point(radius * Math.Sin(rad), radius * Math.Cos(rad));
                list.Add(new Point(p.x + pTemp.x, p.y + pTemp.y));
            }
        }

        /// <summary>
        /// Draws the target image with its offset and diameter, the totals, the per-series rows and
        /// the time legend, starting at lastypos. It returns the y of the last row drawn. The
        /// passed value of serienAbstand is replaced before it is used.
        /// </summary>
        private int DrawHeader(System.Drawing.Printing.PrintPageEventArgs e, List<ElementTrace> calcList, TrefferBildProvider tb,
            int lastypos, Font font10Bold, Brush brush, Font font10, int serienAbstand, int zeilenAbstand, List<List<ElementTrace>> elridexShots)
        {
            // A shot uses AnlagenShot.Result when it has one; otherwise its value is computed from
            // X/Y with the target type and kaliber.
            var calcResults = calcList.Select(n => n.AnlagenShot != null ? n.AnlagenShot.Result : ShotAnalyzer.Utilities.Calc.getSchusswert(new PointF((float)n.X, (float)n.Y), mTargetTyp, mKaliber)).ToList();
            // The integer total sums truncated values: 10.4 and 9.8 give 10 + 9 = 19, while
            // totalInComma gives 20.2.
            int total = calcResults.Sum(n => (int)n);
            double totalInComma = calcResults.Sum(n => n);
            var innerten = calcResults.Count(n => n >= 10.2);

            //BILD
            var mb = tb.CreatePrintTarget(calcList, 100, 100, mTargetTyp, mKaliber, mCfg);
            // The image is drawn at x = 650 with its top at lastypos, and the offset texts go 3
            // units to its right.
            e.Graphics.DrawImage(mb, 650, lastypos, mb.Width, mb.Height);
            var font = new Font("Arial", 8);
            double minTotDiameter = 0;
            // CalcMiddlePoint returns the centre point and fills minTotDiameter through ref. The y
            // value is negated before printing.
            var pPoint = CalcMiddlePoint(calcList, ref minTotDiameter);
            pPoint.y *= -1;
            // A "+" is added for values of zero or more, so 0.34 prints as "X= +0.3" and -1.26 as
            // "X= -1.3".
            string text = string.Format("X= " + (pPoint.x >= 0 ? "+" : "") + "{0:F1}", pPoint.x);
            SizeF size = e.Graphics.MeasureString(text, font);
            e.Graphics.DrawString(text, font, Brushes.Black, 650 + mb.Width + 3, lastypos);
            text = string.Format("Y= " + (pPoint.y >= 0 ? "+" : "") + "{0:F1}", pPoint.y);
            e.Graphics.DrawString(text, font, Brushes.Black, 650 + mb.Width + 3, lastypos + size.Height);
            text = string.Format("Ø {0:F1}mm", minTotDiameter);
            e.Graphics.DrawString(text, font, Brushes.Black, 650 + mb.Width + 3, lastypos + (size.Height * 2));


            e.Graphics.DrawString(mLangProvider.GetText("Text312") + ":", font10Bold, brush, e.MarginBounds.Left - 50, lastypos);
            // The note is shown only when the first shot has no AnlagenShot; later shots are not
            // checked.
            if (calcList.First().AnlagenShot == null)
            {
                e.Graphics.DrawString("(" + mLangProvider.GetText("Text313") + ")", new Font("Arial", 8), brush, e.MarginBounds.Left - 50, lastypos + 15);
            }
            e.Graphics.DrawString(total.ToString(System.Globalization.CultureInfo.InvariantCulture) + " - " + innerten + "x", font10Bold, brush, e.MarginBounds.Left + 50, lastypos);
            e.Graphics.DrawString("S:", font10, brush, e.MarginBounds.Left + 120, lastypos);
            int j = 1;
            int serienPos = 140;
            SizeF textsize = e.Graphics.MeasureString("100 - 10x", font10Bold);
            // Every column is as wide as "100 - 10x" in bold plus 2, so each series total fits in
            // its column.
            serienAbstand = (int)textsize.Width + 2;
            // Results are grouped in blocks of ten, and nr is 10 or the remainder. The loop runs
            // Count/10 + 1 times and stops when nr is 0. For example, 25 results give blocks of
            // 10, 10 and 5, while 20 results give 10 and 10 and then break.
            for (int i = 0; i <= (calcResults.Count / 10); i++)
            {
                int nr = calcResults.Count - (i * 10) > 10 ? 10 : calcResults.Count - (i * 10);
                if (nr == 0)
                {
                    break;
                }
                var seriesList = calcResults.GetRange(i * 10, nr);
                int total2 = seriesList.Sum(n => (int)n);
                int innerten2 = seriesList.Count(n => n >= 10.2);
                e.Graphics.DrawString(total2.ToString(System.Globalization.CultureInfo.InvariantCulture) + " - " + innerten2 + "x", font10, brush, e.MarginBounds.Left + serienPos, lastypos);
                serienPos += serienAbstand;
                // Six series fit on a row. After the sixth, a new row starts at x 140 only if j <
                // calcList.Count / 10. With 60 shots, 6 < 6 is false, so nothing wraps; with 70
                // shots, 6 < 7 wraps. After a wrap, j is reset to 0 and then incremented back to
                // 1.
                if ((j % 6) == 0)
                {
                    if (j < calcList.Count / 10)
                    {
                        lastypos += zeilenAbstand;
                        serienPos = 140;
                        j = 0;
                    }
                }
                j++;
            }
            lastypos += zeilenAbstand;
            // The decimal total is printed in InvariantCulture with no fixed number of decimals,
            // and its per-series sums below follow the same blocks and wrapping as the integer
            // row.
            e.Graphics.DrawString(totalInComma.ToString(System.Globalization.CultureInfo.InvariantCulture), font10Bold, brush, e.MarginBounds.Left + 50, lastypos);
            e.Graphics.DrawString("S:", font10, brush, e.MarginBounds.Left + 120, lastypos);
            j = 1;
            serienPos = 140;
            for (int i = 0; i <= (calcResults.Count / 10); i++)
            {
                int nr = calcResults.Count - (i * 10) > 10 ? 10 : calcResults.Count - (i * 10);
                if (nr == 0)
                {
                    break;
                }
                var seriesList = calcResults.GetRange(i * 10, nr);
                double total2 = seriesList.Sum(n => n);
                e.Graphics.DrawString(total2.ToString(System.Globalization.CultureInfo.InvariantCulture), font10, brush, e.MarginBounds.Left + serienPos, lastypos);
                serienPos += serienAbstand;
                if ((j % 6) == 0)
                {
                    if (j < calcList.Count / 10)
                    {
                        lastypos += zeilenAbstand;
                        serienPos = 140;
                        j = 0;
                    }
                }
                j++;
            }
            lastypos += zeilenAbstand;
            //TIME
            e.Graphics.DrawString(mLangProvider.GetText("Text314") + ":", font10Bold, brush, e.MarginBounds.Left - 50, lastypos);
            e.Graphics.DrawString("Z:", font10, brush, e.MarginBounds.Left + 120, lastypos);
            j = 1;
            serienPos = 140;
            double totTime = 0;
            // The per-series times are drawn with the same ten-block walk, but the index runs over
            // elridexShots and the block count comes from calcList.
            for (int i = 0; i <= (elridexShots.Count / 10); i++)
            {
                int nr = calcList.Count - (i * 10) > 10 ? 10 : calcList.Count - (i * 10);
                if (nr == 0)
                {
                    break;
                }
                var seriesList = elridexShots.GetRange(i * 10, nr);
                var seriesTime = seriesList.Last().Last().Time.Subtract(seriesList.First().First().Time);
                // The span is added to midnight of today and formatted as mm:ss, so 4 min 5 s
                // prints as "04:05"; the hours do not appear in this text.
                e.Graphics.DrawString(string.Format(DateTime.Today.AddMilliseconds(seriesTime.TotalMilliseconds).ToString("mm:ss", System.Globalization.CultureInfo.InvariantCulture)), font10, brush, e.MarginBounds.Left + serienPos, lastypos);
                serienPos += serienAbstand;
                if ((j % 6) == 0)
                {
                    if (j < calcList.Count / 10)
                    {
                        lastypos += zeilenAbstand;
                        serienPos = 140;
                        j = 0;
                    }
                }
                j++;
            }
            // The total time is formatted as hh:mm:ss and switches to mm:ss when the hour part of
            // today plus the span is 0. For example, 0:12:30 prints as "12:30".
            var totalTimeSpan = elridexShots.Last().Last().Time.Subtract(elridexShots.First().First().Time);
            totTime = totalTimeSpan.TotalMilliseconds;
            text = DateTime.Today.AddMilliseconds(totTime).ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture);
            if (DateTime.Today.AddMilliseconds(totTime).Hour <= 0)
            {
                text = DateTime.Today.AddMilliseconds(totTime).ToString(@"mm\:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            e.Graphics.DrawString(text, font10Bold, brush, e.MarginBounds.Left + 50, lastypos);
            lastypos += zeilenAbstand;
            // The size measured for this label is also used to place the second dashed sample.
            textsize = e.Graphics.MeasureString(mLangProvider.GetText("Text245") + " (> 1min):", font10Bold);
            e.Graphics.DrawString(mLangProvider.GetText("Text245") + " (> 1min):", font10Bold, brush, e.MarginBounds.Left - 50, lastypos);
            // The sample is a 5-wide pen with a 1-on, 1-off dash, drawn 45 units long at the
            // label's vertical middle.
            var greenDash = new Pen(Brushes.Green) {DashPattern = new float[] {1, 1}, Width = 5};
            e.Graphics.DrawLine(greenDash, e.MarginBounds.Left + (textsize.Width - 50), lastypos + textsize.Height / 2,
                e.MarginBounds.Left + (textsize.Width - 50) + 45, lastypos + textsize.Height / 2);
            e.Graphics.DrawString(mLangProvider.GetText("Text245") + " (> 2min):", font10Bold, brush, e.MarginBounds.Left + 120, lastypos);
            var redDash = new Pen(Brushes.Red) {DashPattern = new float[] {1, 1}, Width = 5};
            // The red sample is placed after the "> 2min" label using the width of the "> 1min"
            // label, so that offset does not change with the second label's width.
            e.Graphics.DrawLine(redDash, e.MarginBounds.Left + textsize.Width + 120, lastypos + textsize.Height / 2, e.MarginBounds.Left + 120 + textsize.Width + 45, lastypos + textsize.Height / 2);
            return lastypos;
        }

        /// <summary>
        /// Writes one boxed row per enabled flag, in a fixed order, below img at xpos. The first
        /// row's top is lastypos + img.Height + 5 + textsize.Height, and each row moves height down
        /// by its measured text height. Each value is right-aligned inside a rectangle as wide as
        /// img.
        /// </summary>
        private void DrawSumElridexValues(PrintPageEventArgs e, SizeF textsize, ElementTrace sumElement, int end,
            Font f, int xpos, Image img, int lastypos, int nullTimeCount)
        {
            string text;
            float height = textsize.Height;
            if (mCfg.ShotRhytmusColumn)
            {
                // The rhythm average leaves out shots without a time (nullTimeCount). If end
                // equals nullTimeCount, 0 is shown.
                double anlagenRythmus = end - nullTimeCount > 0 ? sumElement.AllgemRythmus / (end - nullTimeCount) : 0;
                // Splits seconds into minutes and seconds: 75.4 gives 1 and 15.4, which print as
                // "01:15".
                text = String.Format("{0:00}:{1:00}", (int)(anlagenRythmus / 60), anlagenRythmus - ((int)(anlagenRythmus / 60) * 60));
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width, lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, (float)xpos, lastypos + img.Height + 5 + height, (float)img.Width, textsize.Height);
                height += textsize.Height;
            }
            if (mCfg.Phase1Speed)
            {
                // This value and the ones after it are divided by end itself, not end -
                // nullTimeCount. A Phase1Speed sum of 52.4 over an end of 10 prints as "5.2".
                text = String.Format("{0:F1}", sumElement.Phase1Speed / end);
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width, lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, (float)xpos, lastypos + img.Height + 5 + height, (float)img.Width, textsize.Height);
                height += textsize.Height;
            }
            if (mCfg.Phase1Pendelwert)
            {
                text = String.Format("{0:F1}", sumElement.Phase1Pendelwert / end);
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width, lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, (float)xpos, lastypos + img.Height + 5 + height, (float)img.Width, textsize.Height);
                height += textsize.Height;
            }
            if (mCfg.Phase2Area)
            {
                text = String.Format("{0:F1}", sumElement.Phase2Halteflaeche / end);
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width, lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, (float)xpos, lastypos + img.Height + 5 + height, (float)img.Width, textsize.Height);
                height += textsize.Height;
            }
            if (mCfg.Phase2Area200)
            {
                text = String.Format("{0:F1}", sumElement.Phase2Halteflaeche200 / end);
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width, lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, (float)xpos, lastypos + img.Height + 5 + height, (float)img.Width, textsize.Height);
                height += textsize.Height;
            }
            if (mCfg.Phase2SD)
            {
                text = String.Format("{0:F1}", sumElement.Phase2ShotDistance / end);
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width, lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, (float)xpos, lastypos + img.Height + 5 + height, (float)img.Width, textsize.Height);
                height += textsize.Height;
            }
            if (mCfg.Phase2Speed)
            {
                text = String.Format("{0:F1}", sumElement.Phase2Speed / end);
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width, lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, (float)xpos, lastypos + img.Height + 5 + height, (float)img.Width, textsize.Height);
                height += textsize.Height;
            }
            if (mCfg.Phase3Area)
            {
                text = String.Format("{0:F1}", sumElement.Phase3Halteflaeche / end);
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width, lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, (float)xpos, lastypos + img.Height + 5 + height, (float)img.Width, textsize.Height);
                height += textsize.Height;
            }
            if (mCfg.Phase3SD)
            {
                text = String.Format("{0:F1}", sumElement.Phase3ShotDistance / end);
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width, lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, (float)xpos, lastypos + img.Height + 5 + height, (float)img.Width, textsize.Height);
                height += textsize.Height;
            }

        }
    }
}
