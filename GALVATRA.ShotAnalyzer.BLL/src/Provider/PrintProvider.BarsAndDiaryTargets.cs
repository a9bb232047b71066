/*
 * Draws the statistics for a shot series onto a print page. This includes a histogram of counts
 * per ring value with labels and percentages, a grid under a per-shot bar strip with a target
 * picture for each block of ten shots, and a row of small target pictures for each group of ten
 * plus one for the whole series. The drawing routines place everything relative to the page's
 * margin bounds widened by 50 units on each side and a running vertical position, lastypos;
 * AddBarChart and AddDiaryTargets advance it by ref so later sections start below them. A shot's
 * ring value is its AnlagenShot result when present, otherwise CalcProvider.getSchusswert applied
 * to its coordinates, and a group's spread comes from SmallestCircleProvider on points collected
 * by GetKreisPunkte. AddGrid and AddDiaryTargets first scan every group for the lowest and highest
 * ring sums with their spreads, then frame matching pictures in red and green.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System.Security.Principal;
using System.Windows.Forms;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public partial class PrintProvider : BaseProvider, IDisposable
    {
        #region Methods
        /// <summary>
        /// Fills one bar of the per-shot strip in column shotCount; it rises from the baseline
        /// middleY when the shot is above middle and hangs below it otherwise. The colour is an
        /// exact key match in colors, else the first key's colour when the value exceeds the first
        /// key, else the last key's, and LightSeaGreen when colors is null.
        /// </summary>
        private void AddBar(System.Drawing.Printing.PrintPageEventArgs e, Dictionary<double, SolidColorBrush> colors, double shotValue, double middle, double yHeight, double barWidth, double xLeftMax, double xLeftMaxMargin, int shotCount, double middleY, int lastypos)
        {
            Brush brush = Brushes.LightSeaGreen;
            if (colors != null)
            {
                if (colors.ContainsKey(shotValue))
                {
                    brush = new SolidBrush(colors[shotValue].Color.ToDrawColor());
                }
                else if(shotValue > colors.Keys.First())
                {
                    brush = new SolidBrush(colors[colors.Keys.First()].Color.ToDrawColor());
                }
                else
                {
                    brush = new SolidBrush(colors[colors.Keys.Last()].Color.ToDrawColor());
                }
            }
            // The difference is counted in tenths: shotValue 10.4 and middle 9.9 give round(0.5,
            // 1) * 10 = 5 steps, so height is 5 * yHeight, while a shot of 9.6 gives -3.
            int difference = (int)(Math.Round(shotValue - middle, 1) * 10);

            double height = yHeight * difference;
            float x = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + shotCount * barWidth);
            float y = lastypos;
            // A positive bar needs its top at middleY - height so it ends on the baseline; a
            // negative one starts at the baseline and FillRectangle gets the absolute height.
            if (difference >= 0)
            {
                y += (float)(middleY - height);
            }
            else
            {
                y += (float)middleY;
            }
            e.Graphics.FillRectangle(brush, x, y, (float)barWidth, (float)Math.Abs(height));
        }
        /// <summary>
        /// Draws the grid under the per-shot strip: numbered columns, separator lines and, after
        /// each tenth column, a target picture of that block with two ruled lines below it; it
        /// returns the size of the last column label measured.
        /// </summary>
        private SizeF AddGrid(System.Drawing.Printing.PrintPageEventArgs e, double anzahl, double fontSizeXAchse, double xLeftMax, double xLeftMaxMargin, double barWidth, SizeF formatYAchse, int top, int lastypos, List<ElementTrace> shots)
        {
            Target targettype = TargetProvider.ActualTargetType;
            Kaliber kaliber = TargetProvider.ActualKaliber;
                int margin = 2;
            string anz = (10).ToString(CultureInfo.InvariantCulture);
            Font font = new Font("Arial", (float)fontSizeXAchse);
            SizeF mSize = new SizeF(0, 0);
            // Shrinks the font one point at a time, starting from the truncated requested size,
            // until "10" fits within 80% of a column; if nothing fits, it stops at 5 points.
            for (int i = (int)font.Size; i > 4; i--)
            {
                font = new Font(font.FontFamily, i);
                mSize = e.Graphics.MeasureString(anz, font);
                if (mSize.Width < barWidth * 0.8)
                {
                    break;
                }
            }
            // Only complete blocks of ten are scanned, so 23 shots give two blocks. best ends as
            // the lowest block sum, starting at 109, with worstDiametre as that block's spread;
            // worst ends as the highest sum with bestDiametre as its spread.
            double best = 109;
            double worst = 0;
            double bestDiametre = 0;
            double worstDiametre = 0;
            List<ConvexhullPoint> shotPoints = new List<ConvexhullPoint>();
            for (int i = 0; i < shots.Count / 10; i++)
            {
                List<ElementTrace> calcList2 = shots.GetRange(i * 10, 10);
                // Each shot's value is read or computed for the current target type and calibre;
                // the sum is rounded to one decimal exactly as in the drawing loop, so the later
                // equality checks compare like values.
                double ringSum = Math.Round(calcList2.Sum(et => (et.AnlagenShot != null ? et.AnlagenShot.Result : CalcProvider.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), targettype, kaliber))), 1);
                shotPoints = new List<ConvexhullPoint>();
                foreach (ElementTrace et in calcList2)
                {
                    double tempX = et.AnlagenShot != null ? et.AnlagenShot.X : et.X;
                    double tempY = et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y;
                    // GetKreisPunkte appends points derived from each shot position to shotPoints
                    // through ref; the list is rebuilt for every block.
                    GetKreisPunkte(new ConvexhullPoint(tempX, tempY), ref shotPoints);
                }
                double diametre = 0;
                ConvexhullPoint pSchwerPunkt2 = new ConvexhullPoint(0, 0);
                SmallestCircleProvider.Calc(shotPoints, ref pSchwerPunkt2, ref diametre);
                // The value from SmallestCircleProvider.Calc is doubled and rounded to one
                // decimal, the same way as below, so the frame checks can match exactly.
                diametre = Math.Round(diametre * 2, 1);
                // Zero means "not yet set", so the first block seeds both diameters.
                if (worstDiametre == 0)
                {
                    worstDiametre = diametre;
                }
                if (bestDiametre == 0)
                {
                    bestDiametre = diametre;
                }
                // On a tie with the current lowest sum, the larger spread is kept.
                if (best > ringSum)
                {
                    best = ringSum;
                    worstDiametre = diametre;
                }
                else if (best == ringSum && worstDiametre < diametre)
                {
                    best = ringSum;
                    worstDiametre = diametre;
                }

                if (worst < ringSum)
                {
                    worst = ringSum;
                    bestDiametre = diametre;
                }
                else if (worst == ringSum && worstDiametre > diametre)
                {
                    worst = ringSum;
                    bestDiametre = diametre;
                }
            }

            Pen musterPen = new Pen(Brushes.Black);
            // Column 0 starts at the left margin shifted by 50 plus both y-axis allowances; this
            // first vertical line runs from the strip's top past the label row.
            double xLeft = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin;
            double yTop = lastypos + 0;
            double yBot = lastypos + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + mSize.Height * 3 + 0;
            PointF tmpTop = new PointF((float)xLeft, (float)yTop);
            PointF tmpBot = new PointF((float)xLeft, (float)yBot);
            e.Graphics.DrawLine(musterPen, tmpTop, tmpBot);
            for (int i = 0; i < anzahl; i++)
            {
                // Labels are 1-based and centred in their column by measured width; mSize is
                // overwritten here, so the returned size belongs to the last label.
                int tmpI = i + 1;
                anz = tmpI.ToString(CultureInfo.InvariantCulture);
                mSize = e.Graphics.MeasureString(anz, font);
                xLeft = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + i * barWidth + (barWidth - mSize.Width) / 2;
                yTop = lastypos + margin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.25;
                e.Graphics.DrawString(anz, font, Brushes.Black, (float)xLeft, (float)yTop);
                yTop = lastypos;
                // xLeft is now the right edge of column i, where its separator goes.
                xLeft = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + ((i + 1) * barWidth);
                yBot = lastypos + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5;
                // Every tenth column (i = 9, 19, ...) closes a block: the separator turns solid
                // and extends down past the label row, the picture and the ruled lines.
                if((i + 1) % 10 == 0 && i > 0)
                {
                    yBot += mSize.Height * 1 + margin;
                    musterPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                    TrefferBildProvider trefferBildProvider = TrefferBildProvider;
                    // tmpi is the block's first shot index, so i = 19 gives shots 10 to 19.
                    int tmpi = i + 1 - 10;
                    List<ElementTrace> calcList = shots.Skip(tmpi).Take(10).ToList();
                    double ringSum = Math.Round(calcList.Sum(et => (et.AnlagenShot != null ? et.AnlagenShot.Result : CalcProvider.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), targettype, kaliber))), 1);
                    shotPoints = new List<ConvexhullPoint>();
                    foreach (ElementTrace et in calcList)
                    {
                        double tempX = et.AnlagenShot != null ? et.AnlagenShot.X : et.X;
                        double tempY = et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y;
                        GetKreisPunkte(new ConvexhullPoint(tempX, tempY), ref shotPoints);
                    }
                    // Berechnung des Streukreis
                    double d = 0;
                    ConvexhullPoint pSchwerPunkt1 = new ConvexhullPoint(0, 0);
                    SmallestCircleProvider.Calc(shotPoints, ref pSchwerPunkt1, ref d);
                    d = Math.Round(d * 2, 1);

                    //um das ganze in der aktuellen Seite darstellen zu können wird das Bild auf 90% verkleinert.
                    // am Rand sollen 5% bleiben
                    int imageSize = (int)Math.Round(barWidth * 10 * 0.9, 0);
                    // CreatePrintTarget renders this block's shots with the provider's stored
                    // target type, calibre and configuration fields.
                    System.Drawing.Image img = trefferBildProvider.CreatePrintTarget(calcList, imageSize, imageSize, mTargetTyp, mKaliber, mCfg);
                    // Centres the picture within the block's ten columns: barWidth 30 gives a
                    // 270-unit square placed 15 units right of the block start.
                    double imageLeft = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + tmpi * barWidth + (Math.Round(barWidth * 10, 0) - imageSize) / 2;
                    double imageTop = yBot + margin;
                    e.Graphics.DrawImage(img, (int)Math.Round(imageLeft, 0), (int)Math.Round(imageTop, 0), img.Width, img.Height);

                    // A red frame marks the block matching the lowest sum and its recorded spread,
                    // a green one the highest; both sides went through identical rounding, so
                    // exact equality works.
                    if (ringSum == best && d == worstDiametre)
                    {
                        Pen bestPen = new Pen(Brushes.Red);
                        bestPen.Width = 3;
                        e.Graphics.DrawRectangle(bestPen, (int)Math.Round(imageLeft, 0), (int)Math.Round(imageTop, 0), img.Width, img.Height);
                    }
                    else if (ringSum == worst && d == bestDiametre)
                    {
                        Pen worstPen = new Pen(Brushes.Green);
                        worstPen.Width = 3;
                        e.Graphics.DrawRectangle(worstPen, (int)Math.Round(imageLeft, 0), (int)Math.Round(imageTop, 0), img.Width, img.Height);
                    }
                    // Two horizontal rules, three label heights apart, run below the picture from
                    // the block start to this column's right edge; yBot ends on the lower rule so
                    // this column's separator reaches it.
                    yBot += imageSize;
                    yBot += mSize.Height * 3;
                    double xStart = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + tmpi * barWidth;
                    tmpTop = new PointF((float)xStart, (float)yBot);
                    tmpBot = new PointF((float)xLeft, (float)yBot);
                    e.Graphics.DrawLine(musterPen, tmpTop, tmpBot);

                    yBot += mSize.Height * 3;
                    tmpTop = new PointF((float)xStart, (float)yBot);
                    tmpBot = new PointF((float)xLeft, (float)yBot);
                    e.Graphics.DrawLine(musterPen, tmpTop, tmpBot);
                    ringSum = 0;
                }
                else if(i == 0)
                {
                    // Before column 0's own separator, a solid line is drawn at the strip's left
                    // edge down through the picture and ruled-line area, then the pen turns dotted
                    // for ordinary separators.
                    musterPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    int imageSize = (int)Math.Round(barWidth * 10 * 0.9, 0);
                    tmpTop = new PointF((float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin), (float)yTop);
                    tmpBot = new PointF((float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin), (float)(yBot + mSize.Height * 6 + imageSize + mSize.Height));
                    e.Graphics.DrawLine(musterPen, tmpTop, tmpBot);
                    musterPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                }
                else
                {
                    musterPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                }
                // Draws column i's separator with the style and length chosen above.
                tmpTop = new PointF((float)xLeft, (float)yTop);
                tmpBot = new PointF((float)xLeft, (float)yBot);
                e.Graphics.DrawLine(musterPen, tmpTop, tmpBot);
            }
            return mSize;
        }

        /// <summary>
        /// Draws a row of small target pictures below lastypos, one per group of ten shots plus one
        /// for the whole series, then moves lastypos below the row.
        /// </summary>
        private void AddDiaryTargets(System.Drawing.Printing.PrintPageEventArgs e, List<ElementTrace> shots, ref int lastypos)
        {
            // Width extends 50 units past each margin; height is half the space left below
            // lastypos and only gates the early return.
            int width = e.MarginBounds.Right + 50 - (e.MarginBounds.Left - 50);
            int height = (e.MarginBounds.Bottom - lastypos) / 2;
            if (width <= 0 || height <= 0)
            {
                return;
            }
            Target targettype = TargetProvider.ActualTargetType;
            Kaliber kaliber = TargetProvider.ActualKaliber;
            int margin = 5;
            // Seven equal slots with six 5-unit gaps: width 800 gives (800 - 30) / 7 = 110 per
            // slot, and six groups plus the whole series fill all seven.
            double barWidth = (width - (margin * 6)) / 7.0;

            double fontSizeYAchse = width / 1.5 / ((shots != null && shots.Count > 60) ? shots.Count : 60);
            string anz = (10).ToString(CultureInfo.InvariantCulture);
            Font font = new Font("Arial", (float)fontSizeYAchse);
            SizeF mSize = new SizeF(0, 0);
            for (int i = (int)font.Size; i > 4; i--)
            {
                font = new Font(font.FontFamily, i);
                mSize = e.Graphics.MeasureString(anz, font);
                if (mSize.Width < barWidth * 0.8)
                {
                    break;
                }
            }

            double best = 109;
            double worst = 0;
            double bestDiametre = 0;
            double worstDiametre = 0;
            List<ConvexhullPoint> shotPoints = new List<ConvexhullPoint>();
            // A trailing partial group is not drawn on its own unless it is the only group: 25
            // shots give two groups, 7 shots give one group of 7.
            int pageCount = shots.Count / 10;
            if (pageCount == 0 && shots.Count > 0)
            {
                pageCount = 1;
            }
            for (int seite = 0; seite < pageCount; seite++)
            {
                // Same lowest/highest scan as in AddGrid, except Skip/Take lets a short single
                // group be included.
                int pos = seite * 10;
                List<ElementTrace> calcList2 = shots.Skip(pos).Take(10).ToList();
                double ringSum = Math.Round(calcList2.Sum(et => (et.AnlagenShot != null ? et.AnlagenShot.Result : CalcProvider.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), targettype, kaliber))), 1);
                shotPoints = new List<ConvexhullPoint>();
                foreach (ElementTrace et in calcList2)
                {
                    double tempX = et.AnlagenShot != null ? et.AnlagenShot.X : et.X;
                    double tempY = et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y;
                    GetKreisPunkte(new ConvexhullPoint(tempX, tempY), ref shotPoints);
                }
                double diametre = 0;
                ConvexhullPoint pSchwerPunkt2 = new ConvexhullPoint(0, 0);
                SmallestCircleProvider.Calc(shotPoints, ref pSchwerPunkt2, ref diametre);
                diametre = Math.Round(diametre * 2, 1);
                if (worstDiametre == 0)
                {
                    worstDiametre = diametre;
                }
                if (bestDiametre == 0)
                {
                    bestDiametre = diametre;
                }
                if (best > ringSum)
                {
                    best = ringSum;
                    worstDiametre = diametre;
                }
                else if (best == ringSum && worstDiametre < diametre)
                {
                    best = ringSum;
                    worstDiametre = diametre;
                }

                if (worst < ringSum)
                {
                    worst = ringSum;
                    bestDiametre = diametre;
                }
                else if (worst == ringSum && worstDiametre > diametre)
                {
                    worst = ringSum;
                    bestDiametre = diametre;
                }
            }

            // y2 is lastypos as a double; every picture in the row shares this top.
            double y2 = (int)Math.Round((lastypos * 1.0), 1);
            double s;
            Image imgGes;
            double x3;
            double y3;
            for (int seite = 0; seite < pageCount; seite++)
            {
                int pos = seite * 10;
                List<ElementTrace> calcList = shots.Skip(pos).Take(10).ToList();
                // Draws group seite in slot seite and returns its rounded sum; its spread, image
                // and position come back through the out parameters so a frame can be drawn around
                // it.
                double schusswert = DrawDiaryTarget(e, calcList, targettype, kaliber, barWidth, seite, margin, y2, out s, out imgGes, out x3, out y3);
                if (schusswert == best && s == worstDiametre)
                {
                    Pen bestPen = new Pen(Brushes.Red);
                    bestPen.Width = 3;
                    e.Graphics.DrawRectangle(bestPen, (int)Math.Round(x3, 0), (int)Math.Round(y3, 0), imgGes.Width, imgGes.Height);
                }
                else if (schusswert == worst && s == bestDiametre)
                {
                    Pen worstPen = new Pen(Brushes.Green);
                    worstPen.Width = 3;
                    e.Graphics.DrawRectangle(worstPen, (int)Math.Round(x3, 0), (int)Math.Round(y3, 0), imgGes.Width, imgGes.Height);
                }
                // lastypos is advanced once, by the height of the last group's picture.
                if(seite + 1 == pageCount)
                {
                    lastypos = lastypos + imgGes.Height;
                }
            }
            // The whole series goes into the slot after the last group; with no shots pageCount is
            // 0, so it lands in slot 0 and lastypos stays unchanged.
            DrawDiaryTarget(e, shots, targettype, kaliber, barWidth, pageCount, margin, y2, out s, out imgGes, out x3, out y3);
        }
        /// <summary>
        /// Returns the centre found by SmallestCircleProvider for the given shots and sets diametre
        /// to the doubled, one-decimal-rounded value, matching the other spread calculations here.
        /// </summary>
        private ConvexhullPoint CalcMiddlePoint(List<ElementTrace> calcList, ref double diametre)
        {
            List<ConvexhullPoint> shotPoints = new List<ConvexhullPoint>();
            foreach (ElementTrace et in calcList)
            {
                double tempX = et.AnlagenShot != null ? et.AnlagenShot.X : et.X;
                double tempY = et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y;
                GetKreisPunkte(new ConvexhullPoint(tempX, tempY), ref shotPoints);
            }
            diametre = 0;
            // Berechnung vom Minimalen Kreis
            // Berechnung des Streukreis
            ConvexhullPoint pSchwerPunkt = new ConvexhullPoint(0, 0);
            SmallestCircleProvider.Calc(shotPoints, ref pSchwerPunkt, ref diametre);
            diametre = Math.Round(diametre * 2, 1);

            return pSchwerPunkt;
        }

        /// <summary>
        /// Computes the group's rounded ring sum and spread and renders its target as a square of
        /// barWidth rounded. It places the picture in slot i at left - 50 + i * (barWidth +
        /// margin), so slot 2 with barWidth 110 and margin 5 sits 230 units in, with y3 a margin
        /// below y2.
        /// </summary>
        private double DrawDiaryTarget(System.Drawing.Printing.PrintPageEventArgs e, List<ElementTrace> calcList, Target targettype, Kaliber kaliber, double barWidth, int i, int margin, double y2, out double diametre, out Image img, out double x3, out double y3)
        {
            TrefferBildProvider trefferBildProvider = TrefferBildProvider;
            double ringSum = Math.Round(calcList.Sum(et => (et.AnlagenShot != null ? et.AnlagenShot.Result : CalcProvider.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), targettype, kaliber))), 1);
            List<ConvexhullPoint> shotPoints = new List<ConvexhullPoint>();
            foreach (ElementTrace et in calcList)
            {
                double tempX = et.AnlagenShot != null ? et.AnlagenShot.X : et.X;
                double tempY = et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y;
                GetKreisPunkte(new ConvexhullPoint(tempX, tempY), ref shotPoints);
            }
            diametre = 0;

            // Berechnung des Streukreis
            ConvexhullPoint pSchwerPunkt = new ConvexhullPoint(0, 0);
            SmallestCircleProvider.Calc(shotPoints, ref pSchwerPunkt, ref diametre);
            diametre = Math.Round(diametre * 2, 1);

            int imageSize = (int)Math.Round(barWidth, 0);
            img = trefferBildProvider.CreatePrintTarget(calcList, imageSize, imageSize, mTargetTyp, mKaliber, mCfg);
            x3 = e.MarginBounds.Left - 50 + (i * barWidth) + i * margin;
            y3 = y2 + margin;
            e.Graphics.DrawImage(img, (int)Math.Round(x3, 0), (int)Math.Round(y3, 0), img.Width, img.Height);
            return ringSum;
        }

        /// <summary>
        /// Draws the histogram: datas maps each ring value to a count shown against shots.Count as
        /// a percentage, with bars in ascending value order, followed by the totals legend and a
        /// baseline; lastypos ends just below the value labels.
        /// </summary>
        private void AddBarChart(System.Drawing.Printing.PrintPageEventArgs e, List<ElementTrace> shots, Dictionary<double, SolidColorBrush> colors, Dictionary<double, double> datas, List<ConvexhullPoint> shotPoints, List<List<ElementTrace>> elridexShots, ref int lastypos)
        {
            double ringSum = 0;
            int ringItem = 0;
            int z10Ring = 0;

            int width = e.MarginBounds.Right + 50 - (e.MarginBounds.Left - 50);
            // The chart gets a quarter of the space between the top margin offset by lastypos and
            // the bottom margin. Nothing is drawn when that or the width is not positive, when
            // shots is null or when datas is empty.
            int height = (e.MarginBounds.Bottom - (e.MarginBounds.Top + lastypos)) / 4;
            if (width <= 0 || height <= 0)
            {
                return;
            }
            if (shots == null)
            {
                return;
            }
            if (datas.Count == 0)
            {
                return;
            }
            Target targettype = TargetProvider.ActualTargetType;
            Kaliber kaliber = TargetProvider.ActualKaliber;
            // ringItem adds each value truncated to a whole ring (9.7 counts 9); z10Ring counts
            // values above 10.1, i.e. 10.2 and up for one-decimal results.
            foreach (ElementTrace et in shots)
            {
                double ringValue = (et.AnlagenShot != null ? et.AnlagenShot.Result : CalcProvider.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), targettype, kaliber));
                ringSum += ringValue;
                ringItem += (int)ringValue;
                if (ringValue > 10.1)
                {
                    z10Ring++;
                }
            }
            int margin = 5;
            int height1 = (int)Math.Round(height * 1.0, 0);
            // Integer division spreads the width minus both margins evenly; leftover pixels stay
            // on the right.
            int barWidth = (width - (2 * margin)) / datas.Count;

            double fontSize = barWidth / 3.5;
            // With fewer than 20 values the font is sized as if there were 20 bars, so a few wide
            // bars do not get oversized text: width 810 gives (800 / 20) / 3.5 ≈ 11.4.
            if (datas.Keys.Count < 20)
            {
                fontSize = ((width - (2 * margin)) / 20) / 3.5;
            }
            double max = datas.Max(n => n.Value);
            double min = datas.Min(n => n.Value);

            // The size of "10.9" at this font reserves the label row below the bars and is the
            // centring width for every value label.
            string grenze = "10.9";
            Font font = new Font("Arial", (float)fontSize);
            SizeF mSize = e.Graphics.MeasureString(grenze, font);
            int j = 0;
            int lastPosY = lastypos;
            foreach (KeyValuePair<double, double> data in datas.OrderBy(n => n.Key))
            {
                // Only the first call (j == 0) sets lastPosY.
                AddBar(e, colors, data, mSize, margin, height1, barWidth, max, j, font, lastypos, ref lastPosY);
                AddTextToBar(e, data, mSize, margin, height1, barWidth, max, j, shots.Count, font, min, lastypos);
                j++;
            }

            // add TotalLabel
            AddTotalLegend(e, margin, lastypos, font, ringSum, ringItem, z10Ring, shots, shotPoints, elridexShots);
            Pen musterPen = new Pen(Brushes.Black);
            musterPen.DashOffset = 5;
            // The line lies at the common bottom of the bars, the y where every bar's rectangle
            // ends.
            e.Graphics.DrawLine(musterPen, e.MarginBounds.Left - 50 + margin, height - mSize.Height + lastypos, e.MarginBounds.Right + 50 - margin, height - mSize.Height + lastypos);
            // lastypos becomes lastypos + height - label height + margin + text height + margin,
            // independent of the first bar's count.
            lastypos = lastPosY;
        }

        /// <summary>
        /// Draws one histogram bar in column shotCount with its ring value underneath; the colour
        /// is chosen as in the other AddBar, but colors is dereferenced here without a null check.
        /// </summary>
        private void AddBar(System.Drawing.Printing.PrintPageEventArgs e, Dictionary<double, SolidColorBrush> colors, KeyValuePair<double, double> data, SizeF mSize, double margin, double height, double barWidth, double maxShotCount, int shotCount, Font font, int lastYPos, ref int lastPosY)
        {
            SolidColorBrush solidColorBrush;
            if (colors.ContainsKey(data.Key))
            {
                solidColorBrush = colors[data.Key];
            }
            else if (data.Key > colors.Keys.First())
            {
                solidColorBrush = colors[colors.Keys.First()];
            }
            else
            {
                solidColorBrush = colors[colors.Keys.Last()];
            }

            // Bars scale to the tallest: height 200, label height 20, margin 5, value 6 and max 12
            // give 175 * 0.5 = 87.5, and y puts every bar's bottom at lastYPos + height - label
            // height.
            float barHeight = (float)((height - mSize.Height - margin) * (data.Value / maxShotCount));
            float x = (float)(barWidth * shotCount + margin) + e.MarginBounds.Left -50;
            float y = (float)(height - mSize.Height - barHeight) + lastYPos;
            float width = (float)barWidth;
            e.Graphics.FillRectangle(new SolidBrush(solidColorBrush.Color.ToDrawColor()), x, y, width, barHeight);

            // Invariant formatting guarantees '.' as separator; whole values get ".0", so 10
            // prints as "10.0" like the one-decimal labels.
            string ringText = data.Key.ToString(CultureInfo.InvariantCulture);
            if (ringText.IndexOf('.') == -1)
            {
                ringText += ".0";
            }
            // The label is centred with the width of "10.9" rather than its own width and drawn a
            // margin below the bar.
            x = (float)(barWidth * shotCount + (barWidth - mSize.Width) / 2 + margin) + e.MarginBounds.Left - 50;
            e.Graphics.DrawString(ringText, font, Brushes.Black, x, (float)(y + barHeight + margin));
            // All bars share the same bottom, so taking lastPosY from the first bar gives the
            // row's y.
            if (shotCount == 0)
            {
                var tmpSize = e.Graphics.MeasureString(ringText, font);
                lastPosY = (int)Math.Round(y + barHeight + margin + tmpSize.Height + margin, 0);
            }
        }


        /// <summary>
        /// Writes the count and its percentage of shotCountSum on top of a bar, so 7 of 60 shots
        /// gives "7" and "(11.67%)".
        /// </summary>
        private void AddTextToBar(System.Drawing.Printing.PrintPageEventArgs e, KeyValuePair<double, double> data, SizeF mSize, double margin, double height, double barWidth, double maxShotCount, int shotCount, int shotCountSum, Font font, double minDataValue, int lastYPos)
        {
            string myString = data.Value.ToString(CultureInfo.InvariantCulture) + "\n(" + (Math.Round((data.Value / shotCountSum * 100), 2)).ToString() + "%)";
            // height1 approximates the shortest bar's height, so the chosen text size fits even
            // there.
            double height1 = ((height - mSize.Height) * (minDataValue / maxShotCount));
            // Shrinks from the passed font's size to no less than 3 points until the two-line text
            // fits under height1 and within 80% of the bar width; the smaller font stays local.
            for (int i = (int)font.Size; i > 2; i--)
            {
                font = new Font(font.FontFamily, i);
                SizeF mSize2 = e.Graphics.MeasureString(myString, font);
                if (mSize2.Height < height1 && mSize2.Width < barWidth * 0.8)
                {
                    break;
                }
            }
            // The two lines are drawn separately so each is centred on its own width: the count
            // starts at the bar's top edge, and the percentage, formatted with the current
            // culture, sits one line lower.
            myString = data.Value.ToString(CultureInfo.InvariantCulture);
            SizeF mSize1 = e.Graphics.MeasureString(myString, font);
            float barHeight = (float)((height - mSize.Height - margin) * (data.Value / maxShotCount));
            float x = (float)(barWidth * shotCount + (barWidth - mSize1.Width) / 2 + margin) + e.MarginBounds.Left - 50;
            float y = (float)(height - mSize.Height - barHeight) + lastYPos;
            e.Graphics.DrawString(myString, font, Brushes.Black, x, y);
            myString = "(" + (Math.Round((data.Value / shotCountSum * 100), 2)).ToString() + "%)";
            mSize1 = e.Graphics.MeasureString(myString, font);
            x = (float)(barWidth * shotCount + (barWidth - mSize1.Width) / 2 + margin) + e.MarginBounds.Left - 50;
            y = (float)(height - mSize.Height - barHeight) + lastYPos + mSize1.Height;
            e.Graphics.DrawString(myString, font, Brushes.Black, x, y);
        }
        #endregion
    }
}
