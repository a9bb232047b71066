/*
 * Draws the statistics sections of a printed page with GDI+. These are a distribution chart with
 * one bar per value key plus counts and percentages, a per-shot bar chart with an axis grid and a
 * target image under every tenth bar, and a row of small target images, one per ten-shot series
 * plus one for all shots. A shot's value is AnlagenShot.Result when that is set, otherwise
 * Calc.getSchusswert at its X/Y for the current target type and calibre. Series are ranked by ring
 * sum and by the diameter of the smallest circle enclosing their points; the lowest sum is framed
 * red, the highest green. Vertical placement is passed along in lastypos, which the section
 * methods advance by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.BLL
{
    public partial class PrintProvider : IDisposable
    {
        /// <summary>
        /// Erzeugt die Balken-Visualisierung für den Bilderraum.
        /// </summary>
        /// <param name="e">PrintPageEventArgs</param>
        /// <param name="colors">Farben</param>
        /// <param name="shotValue">Schuswert</param>
        /// <param name="middle">Mittelpunkt</param>
        /// <param name="yHeight">yHähe</param>
        /// <param name="barWidth">Balkenbreite</param>
        /// <param name="shotCount">Schussanzahl</param>
        /// <param name="middleY">Y-Mittelpunnkt</param>
        /// <param name="lastypos">letzter Y-Koordinate</param>
        private void AddBar(PrintPageEventArgs e, Dictionary<double, System.Windows.Media.SolidColorBrush> colors, double shotValue, double middle, double yHeight,
            double barWidth, double xLeftMax, double xLeftMaxMargin, int shotCount, double middleY, int lastypos)
        {
            // Fallback fill when no colour table is given. Otherwise the value's own colour is
            // used, a value above the first key takes the first key's colour, and any other
            // unmatched value takes the last key's colour (first and last in the dictionary's
            // enumeration order).
            Brush brush = System.Drawing.Brushes.LightSeaGreen;

            if (colors != null)
            {
                if (colors.ContainsKey(shotValue))
                {
                    brush = new System.Drawing.SolidBrush(colors[shotValue].Color.ToDrawColor());
                }
                else if (shotValue > colors.Keys.First())
                {
                    brush = new System.Drawing.SolidBrush(colors[colors.Keys.First()].Color.ToDrawColor());
                }
                else
                {
                    brush = new System.Drawing.SolidBrush(colors[colors.Keys.Last()].Color.ToDrawColor());
                }
            }

            // Offset from the centre line in tenths: rounded to one decimal, then scaled by 10. So
            // shotValue 10.3 with middle 9.0 gives 13 and a bar 13 * yHeight tall, while 8.7 gives
            // -3.
            int shot = (int)(Math.Round(shotValue - middle, 1) * 10);
            double chartHeight = yHeight * shot;

            // Bars sit side by side from the grid's left edge, with shotCount selecting the slot;
            // the -50 matches the 50-unit widening of the margin area used by the other sections.
            float x1 = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + shotCount * barWidth);
            float y1 = lastypos;

            // Positive offsets grow upward from middleY, so the top moves up by the bar height.
            // Negative ones start at middleY and extend downward, which is why the height is
            // passed as an absolute value.
            if (shot >= 0)
            {
                y1 += (float)(middleY - chartHeight);
            }
            else
            {
                y1 += (float)(middleY);
            }

            e.Graphics.FillRectangle(brush, x1, y1, (float)barWidth, (float)Math.Abs(chartHeight));
        }

        /// <summary>
        /// Erstellt die Beschriftung der X-Achse und die Linien
        /// </summary>
        /// <param name="e">PrintPageEventArgs</param>
        /// <param name="xLeftMax">linker Rand der Balken</param>
        /// <param name="barWidth">aktuelle Balkenbreite</param>
        /// <param name="formatYAchse">Größe der Y-Achse</param>
        /// <param name="top">vertikaler Seitenüberlauf</param>
        /// <param name="lastypos">letzter Y-Koordinate</param>
        /// <param name="shots">Schüsse</param>
        private SizeF AddGrid(PrintPageEventArgs e, double anzahl, double fontSizeXAchse,
            double xLeftMax, double xLeftMaxMargin, double barWidth, SizeF formatYAchse, int top, int lastypos, List<ElementTrace> shots)
        {
            // Current target type and calibre, used for the value of shots without an AnlagenShot.
            Target targettype = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Kaliber kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

            // Small vertical gap between the axis baseline and the bar numbers.
            int shiftRight = 2;

            // Shrinks the axis font one point at a time until the reference label "10" is narrower
            // than 80% of a bar, stopping at 5 points; with barWidth 20 it must measure under 16.
            // If the starting size is below 5, the loop does not run and sizefont stays
            // zero-sized.
            string text = 10.ToString(CultureInfo.InvariantCulture);
            Font font = new Font("Arial", (float)fontSizeXAchse);
            SizeF sizefont = new SizeF(0, 0);
            for (int i = (int)font.Size; i > 4; i--)
            {
                font = new Font(font.FontFamily, i);
                sizefont = e.Graphics.MeasureString(text, font);
                if (sizefont.Width < barWidth * 0.8)
                {
                    break;
                }
            }

            // First pass over complete ten-shot series only, skipping a trailing partial series,
            // to find the series to mark. minRings starts at 109 and is replaced by the first sum
            // below it. minDia, despite its name, holds the highest ring sum, and
            // mindiaForMinRings holds the diameter of that series.
            double minRings = 109;
            double minDia = 0;
            double mindiaForMinRings = 0;
            double tmpMinDia = 0;
            List<Utilities.Point> kreisPoints = new List<Utilities.Point>();

            for (int j = 0; j < shots.Count / 10; j++)
            {
                List<ElementTrace> etasc1 = shots.GetRange(j * 10, 10);
                double tmpRings = Math.Round(etasc1.Sum(et => et.AnlagenShot != null ? et.AnlagenShot.Result : Utilities.Calc.getSchusswert(new PointF((float)et.X, (float)et.Y), targettype, kaliber)), 1);
                
                kreisPoints = new List<Utilities.Point>();

                foreach (ElementTrace item in etasc1)
                {
                    double x = item.AnlagenShot != null ? item.AnlagenShot.X : item.X;
                    double y = item.AnlagenShot != null ? item.AnlagenShot.Y : item.Y;
                    GetKreisPunkte(new Utilities.Point(x, y), ref kreisPoints);
                }

                double r = 0;
                Utilities.Point m = new Utilities.Point(0, 0);
                Utilities.SmallestCircle circle = new Utilities.SmallestCircle();
                circle.Calc(kreisPoints, ref m, ref r);
                // SmallestCircle yields a radius. Doubling it and rounding to one decimal gives
                // the group diameter, which is later compared with ==.
                r = Math.Round(r * 2, 1);

                // Zero marks an unset diameter, so the first series seeds both tie-break
                // diameters.
                if (tmpMinDia == 0)
                {
                    tmpMinDia = r;
                }

                if (mindiaForMinRings == 0)
                {
                    mindiaForMinRings = r;
                }

                // Lowest sum wins. On equal sums the larger diameter is kept, so the red mark goes
                // to the lowest and most spread series.
                if (minRings > tmpRings)
                {
                    minRings = tmpRings;
                    tmpMinDia = r;
                }
                else if (minRings == tmpRings && tmpMinDia < r)
                {
                    minRings = tmpRings;
                    tmpMinDia = r;
                }

                // Highest sum wins. On equal sums the smaller diameter is kept, so the green mark
                // goes to the highest and tightest series.
                if (minDia < tmpRings)
                {
                    minDia = tmpRings;
                    mindiaForMinRings = r;
                }
                else if (minDia == tmpRings && mindiaForMinRings > r)
                {
                    minDia = tmpRings;
                    mindiaForMinRings = r;
                }
            }

            // Left axis line from the chart top down past the number row. The baseline lies (top -
            // 1) Y-axis label heights plus a fraction of one label height below lastypos, and
            // three axis-font heights are added to that.
            Pen rahmen = new Pen(System.Drawing.Brushes.Black);
            double x1 = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin;
            double y1 = lastypos + 0;
            double y2 = lastypos + (formatYAchse.Height * (top - 1)) + formatYAchse.Height / 2.5;
            y2 = y2 + sizefont.Height * 3 + 0;

            PointF p1 = new PointF((float)x1, (float)y1);
            PointF p2 = new PointF((float)x1, (float)y2);

            e.Graphics.DrawLine(rahmen, p1, p2);

            // Balkenerklärung
            for (int i = 0; i < anzahl; i++)
            {
                // Bar numbers are 1-based and centred under their bar.
                text = (i + 1).ToString(CultureInfo.InvariantCulture);

                sizefont = e.Graphics.MeasureString(text, font);
                x1 = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + i * barWidth + (barWidth - sizefont.Width) / 2;
                y1 = lastypos + shiftRight + (formatYAchse.Height * (top - 1)) + (formatYAchse.Height / 2.25);
                e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black,
                    (float)x1, (float)(y1));
                y1 = lastypos;


                // x1 is now the right edge of bar i, where its separator line is drawn.
                x1 = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + (i + 1) * barWidth;
                y2 = lastypos + (formatYAchse.Height * (top - 1)) + formatYAchse.Height / 2.5;
                // Every tenth bar closes a series. Its separator turns solid and longer, and the
                // target image of the preceding ten shots is drawn beneath the group.
                if ((i + 1) % 10 == 0 && i > 0)
                {
                    y2 = y2 + sizefont.Height * 1 + shiftRight;

                    rahmen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                    TrefferBildProvider tbp = new TrefferBildProvider();

                    // First shot of the series; i = 19 gives shots 10 to 19.
                    int startpos = i + 1 - 10;
                    List<ElementTrace> ashot = shots.Skip(startpos).Take(10).ToList();
                    double totalDia = 0;

                    double tmpRings = Math.Round(ashot.Sum(et => et.AnlagenShot != null ? et.AnlagenShot.Result : Utilities.Calc.getSchusswert(new PointF((float)et.X, (float)et.Y), targettype, kaliber)), 1);

                    // Treffer berechnen
                    kreisPoints = new List<Utilities.Point>();

                    foreach (ElementTrace item in ashot)
                    {
                        double x = item.AnlagenShot != null ? item.AnlagenShot.X : item.X;
                        double y = item.AnlagenShot != null ? item.AnlagenShot.Y : item.Y;
                        GetKreisPunkte(new Utilities.Point(x, y), ref kreisPoints);
                    }

                    Utilities.Point m = new Utilities.Point(0, 0);
                    Utilities.SmallestCircle circle = new Utilities.SmallestCircle();
                    circle.Calc(kreisPoints, ref m, ref totalDia);

                    totalDia = Math.Round(totalDia * 2, 1);

                    // The image covers 90% of the ten bar widths and is centred in them. With
                    // barWidth 20 this gives a 180-unit square offset (200 - 180) / 2 = 10 from
                    // the group's left edge.
                    int targetSize = (int)Math.Round(barWidth * 10 * 0.9, 0);
                    Image imgGes = tbp.CreatePrintTarget(ashot, targetSize, targetSize, mTargetTyp, mKaliber, mCfg);
                    double x3 = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + startpos * barWidth + (Math.Round(barWidth * 10, 0) - targetSize) / 2;
                    double y3 = y2 + shiftRight;
                    e.Graphics.DrawImage(imgGes, (int)Math.Round(x3, 0), (int)Math.Round(y3, 0), imgGes.Width, imgGes.Height);

                    // Sum and diameter are computed and rounded as in the first pass, so exact
                    // equality finds the chosen series; any other series with identical values is
                    // framed too. Red is tested first, so a series that is both lowest and
                    // highest, such as a single series, is framed red.
                    if (tmpRings == minRings && totalDia == tmpMinDia)
                    {
                        Pen pm = new Pen(System.Drawing.Brushes.Red);
                        pm.Width = 3;
                        e.Graphics.DrawRectangle(pm,
                            (int)Math.Round(x3, 0),
                            (int)Math.Round(y3, 0),
                            imgGes.Width,
                            imgGes.Height);
                    }
                    else if (tmpRings == minDia && totalDia == mindiaForMinRings)
                    {
                        Pen pm = new Pen(System.Drawing.Brushes.Green);
                        pm.Width = 3;
                        e.Graphics.DrawRectangle(pm,
                            (int)Math.Round(x3, 0),
                            (int)Math.Round(y3, 0),
                            imgGes.Width,
                            imgGes.Height);
                    }

                    // Two horizontal rules spanning the group are drawn three and six font heights
                    // below the image. y2 ends at the lower one, so the separator drawn at the end
                    // of this iteration reaches down to it.
                    y2 += targetSize;
                    y2 += sizefont.Height * 3;

                    x3 = e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + startpos * barWidth;

                    p1 = new PointF((float)x3, (float)y2);
                    p2 = new PointF((float)x1, (float)y2);
                    e.Graphics.DrawLine(rahmen, p1, p2);

                    y2 += sizefont.Height * 3;

                    p1 = new PointF((float)x3, (float)y2);
                    p2 = new PointF((float)x1, (float)y2);
                    e.Graphics.DrawLine(rahmen, p1, p2);
                }
                else if (i == 0)
                {
                    // Liniengrafik oben anzeigen

                    rahmen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    // For the first bar, the left axis line is redrawn solid and as long as a
                    // grouped column (number row, image and both rules). The style then switches
                    // to dots, so the separator after bar 1 is dotted.
                    int targetSize = (int)Math.Round(barWidth * 10 * 0.9, 0);

                    p1 = new PointF((float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin), (float)y1);
                    p2 = new PointF((float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin),
                        (float)(y2 + sizefont.Height * 6 + targetSize + sizefont.Height));

                    e.Graphics.DrawLine(rahmen, p1, p2);
                    rahmen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                }
                else
                {
                    // Separators inside a series are dotted.
                    rahmen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                }


                // normale Liniengrafik unten anzeigen.
                p1 = new PointF((float)x1, (float)y1);
                // Separator at the right edge of bar i, from the chart top to y2; for a tenth bar
                // y2 already includes the image and rules below.
                p2 = new PointF((float)x1, (float)y2);
                e.Graphics.DrawLine(rahmen, p1, p2);

            }
            // The last measured label size: that of the highest bar number, or of "10" when anzahl
            // is 0.
            return sizefont;
        }

        /// <summary>
        /// Erstellt die Visualisierung einzelner Ringebilder für den Bilderraum.
        /// </summary>
        /// <param name="e">PrintPageEventArgs</param>
        /// <param name="shots">Schüsse</param>
        /// <param name="lastypos">letzter Y-Koordinate</param>
        private void AddDiaryTargets(PrintPageEventArgs e, List<ElementTrace> shots, ref int lastypos)
        {
            // Space left between the current position and the bottom margin; the images get half
            // of it as their height budget.
            int topArea = e.MarginBounds.Bottom - lastypos;

            // Width spans the margin area widened by 50 on each side.
            int width = e.MarginBounds.Right + 50 - (e.MarginBounds.Left - 50);
            int height = (topArea) / 2;

            if (width <= 0 || height <= 0)
            {
                return;
            }

            Target targettype = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Kaliber kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

            int shiftLeft = 5;

            // Seven columns with six 5-unit gaps: width 700 gives (700 - 30) / 7 ≈ 95.7 per image.
            double barWidth = (width - (shiftLeft * 6)) / 7.0;
            // Spreads two thirds of the width over the shot count, using at least 60 as the
            // divisor.
            double fontsize = (width / 1.5) / (shots != null && shots.Count > 60 ? shots.Count : 60);

            string text = 10.ToString(CultureInfo.InvariantCulture);
            Font font = new Font("Arial", (float)fontsize);
            SizeF sizefont = new SizeF(0, 0);
            for (int i = (int)font.Size; i > 4; i--)
            {
                font = new Font(font.FontFamily, i);
                sizefont = e.Graphics.MeasureString(text, font);
                if (sizefont.Width < barWidth * 0.8)
                {
                    break;
                }
            }

            // Same red/green selection as in AddGrid, here over the series that this row draws.
            double minRings = 109;
            double minDia = 0;
            double mindiaForMinRings = 0;
            double tmpMinDia = 0;
            List<ElementTrace> ashot;

            // One column per complete ten-shot series. With 1 to 9 shots, a single series holds
            // them all; with 25 shots, only the first two series are shown separately.
            int count = shots.Count / 10;
            if (count == 0 && shots.Count > 0)
            {
                count = 1;
            }

            List<Utilities.Point> kreisPoints = new List<Utilities.Point>();

            for (int j = 0; j < count; j++)
            {
                int startpos = j * 10;
                ashot = shots.Skip(startpos).Take(10).ToList();
                double tmpRings = Math.Round(ashot.Sum(et => et.AnlagenShot != null ? et.AnlagenShot.Result : Utilities.Calc.getSchusswert(new PointF((float)et.X, (float)et.Y), targettype, kaliber)), 1);
                kreisPoints = new List<Utilities.Point>();

                foreach (ElementTrace item in ashot)
                {
                    double x = item.AnlagenShot != null ? item.AnlagenShot.X : item.X;
                    double y = item.AnlagenShot != null ? item.AnlagenShot.Y : item.Y;
                    GetKreisPunkte(new Utilities.Point(x, y), ref kreisPoints);
                }

                double r = 0;
                Utilities.Point m = new Utilities.Point(0, 0);
                Utilities.SmallestCircle circle = new Utilities.SmallestCircle();
                circle.Calc(kreisPoints, ref m, ref r);
                r = Math.Round(r * 2, 1);

                if (tmpMinDia == 0)
                {
                    tmpMinDia = r;
                }

                if (mindiaForMinRings == 0)
                {
                    mindiaForMinRings = r;
                }

                if (minRings > tmpRings)
                {
                    minRings = tmpRings;
                    tmpMinDia = r;
                }
                else if (minRings == tmpRings && tmpMinDia < r)
                {
                    minRings = tmpRings;
                    tmpMinDia = r;
                }

                if (minDia < tmpRings)
                {
                    minDia = tmpRings;
                    mindiaForMinRings = r;
                }
                else if (minDia == tmpRings && mindiaForMinRings > r)
                {
                    minDia = tmpRings;
                    mindiaForMinRings = r;
                }
            }

            // The image row starts at the current position.
            double y2 = Math.Round((double)(lastypos * 1), 1);

            double totalDia;
            Image imgGes;
            double x3;
            double y3;

            // Tagebuch-Ring-Bilder
            for (int i = 0; i < count; i++)
            {
                int startpos = i * 10;
                List<ElementTrace> ashot2 = shots.Skip(startpos).Take(10).ToList();

                // Draws series i in column i and returns its ring sum. The diameter, image and
                // position come back through out parameters for the framing below.
                double tmpRings = DrawDiaryTarget(e, ashot2, targettype, kaliber, barWidth, i, shiftLeft, y2, out totalDia, out imgGes, out x3, out y3);

                if (tmpRings == minRings && totalDia == tmpMinDia)
                {
                    Pen pm = new Pen(System.Drawing.Brushes.Red);
                    pm.Width = 3;
                    e.Graphics.DrawRectangle(pm,
                        (int)Math.Round(x3, 0),
                        (int)Math.Round(y3, 0),
                        imgGes.Width,
                        imgGes.Height);
                }
                else if (tmpRings == minDia && totalDia == mindiaForMinRings)
                {
                    Pen pm = new Pen(System.Drawing.Brushes.Green);
                    pm.Width = 3;
                    e.Graphics.DrawRectangle(pm,
                        (int)Math.Round(x3, 0),
                        (int)Math.Round(y3, 0),
                        imgGes.Width,
                        imgGes.Height);
                }

                // Only the last series advances lastypos, by its image height, so the row takes up
                // one image height.
                if (i + 1 == count)
                {
                    lastypos = lastypos + imgGes.Height;
                }
            }

            // The image of all shots goes in the next column, index count, after lastypos has been
            // advanced, and it does not move lastypos. With no shots, count is 0 and only this
            // image is drawn, in column 0.
            DrawDiaryTarget(e, shots, targettype, kaliber, barWidth, count, shiftLeft, y2, out totalDia, out imgGes, out x3, out y3);
        }

        /// <summary>
        /// Collects the points GetKreisPunkte derives from each shot's position, using the
        /// AnlagenShot coordinates when present. It then finds the smallest enclosing circle,
        /// writes its diameter rounded to 0.1 into diametre and returns the circle's centre.
        /// </summary>
        private Utilities.Point CalcMiddlePoint(List<ElementTrace> calcList, ref double diametre)
        {
            // Treffer berechnen
            List<Utilities.Point> kreisPoints = new List<Utilities.Point>();
            foreach (ElementTrace item in calcList)
            {
                double x = item.AnlagenShot != null ? item.AnlagenShot.X : item.X;
                double y = item.AnlagenShot != null ? item.AnlagenShot.Y : item.Y;
                GetKreisPunkte(new Utilities.Point(x, y), ref kreisPoints);
            }

            double totalDia = 0;
            Utilities.Point m = new Utilities.Point(0, 0);
            Utilities.SmallestCircle circle = new Utilities.SmallestCircle();
            circle.Calc(kreisPoints, ref m, ref totalDia);
            diametre = Math.Round(totalDia * 2, 1);
            return m;
        }

        /// <summary>
        /// Draws one square target image for calcList in column i, sized to the rounded bar width,
        /// placed i * (barWidth + margin) from the widened left edge and margin below y2. It
        /// returns the rounded ring sum, and totalDia gets the diameter computed as in the series
        /// ranking, so equality checks in AddDiaryTargets match.
        /// </summary>
        private double DrawDiaryTarget(PrintPageEventArgs e, List<ElementTrace> calcList, Target targettype, Kaliber kaliber,
            double barWidth, int i, int margin, double y2, out double totalDia, out Image imgGes, out double x3, out double y3)
        {
            TrefferBildProvider tbp = new TrefferBildProvider();
            double tmpRings = Math.Round(calcList.Sum(et => et.AnlagenShot != null ? et.AnlagenShot.Result : Utilities.Calc.getSchusswert(new PointF((float)et.X, (float)et.Y), targettype, kaliber)), 1);
            // Treffer berechnen
            List<Utilities.Point> kreisPoints = new List<Utilities.Point>();
            foreach (ElementTrace item in calcList)
            {
                double x = item.AnlagenShot != null ? item.AnlagenShot.X : item.X;
                double y = item.AnlagenShot != null ? item.AnlagenShot.Y : item.Y;
                GetKreisPunkte(new Utilities.Point(x, y), ref kreisPoints);
            }

            totalDia = 0;
            Utilities.Point m = new Utilities.Point(0, 0);
            Utilities.SmallestCircle circle = new Utilities.SmallestCircle();
            circle.Calc(kreisPoints, ref m, ref totalDia);
            totalDia = Math.Round(totalDia * 2, 1);

            int targetSize = (int)Math.Round(barWidth, 0);
            imgGes = tbp.CreatePrintTarget(calcList, targetSize, targetSize, mTargetTyp, mKaliber, mCfg);
            x3 = e.MarginBounds.Left - 50 + i * barWidth + i * margin;
            y3 = y2 + margin;
            e.Graphics.DrawImage(imgGes, (int)Math.Round(x3, 0),
                (int)Math.Round(y3, 0), imgGes.Width, imgGes.Height);

            return tmpRings;
        }
        
        private void AddBarChart(PrintPageEventArgs e, List<ElementTrace> shots, Dictionary<double, System.Windows.Media.SolidColorBrush> colors,
            Dictionary<double, double> datas, List<Utilities.Point> shotPoints, List<List<ElementTrace>> elridexShots, ref int lastypos)
        {
            #region TotalShotValue
            // Legend totals: the summed decimal values, the summed integer parts (the cast
            // truncates, so 10.7 adds 10) and the number of shots above 10.1.
            double TotalShotValue = 0;
            int TotalShotInt = 0;
            int TunershotCount = 0;

            int width = e.MarginBounds.Right + 50 - (e.MarginBounds.Left - 50);
            // The chart height is a quarter of the space from Top + lastypos to Bottom.
            int height = (e.MarginBounds.Bottom - (e.MarginBounds.Top + lastypos)) / 4;

            if (width <= 0 || height <= 0)
            {
                return;
            }

            if (shots == null)
            {
                return;
            }

            // Returning on empty datas also avoids the division by datas.Count and the Max/Min
            // calls below, which throw on an empty sequence.
            if (datas.Count == 0)
            {
                return;
            }

            Target targettype = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Kaliber kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

            foreach (ElementTrace item in shots)
            {
                double d = item.AnlagenShot != null ? item.AnlagenShot.Result : Utilities.Calc.getSchusswert(new PointF((float)item.X, (float)item.Y), targettype, kaliber);

                TotalShotValue += d;
                TotalShotInt += (int)d;
                if (d > 10.1)
                {
                    TunershotCount++;
                }
            }
            #endregion

            #region first header
            int shiftLeft = 5;
            int shiftBar = 5;

            // Integer division: width 700 and 13 keys give 690 / 13 = 53, truncated before it
            // becomes a double.
            double barWidth = (width - (shiftLeft * 2)) / datas.Count;
            double fontsize = (barWidth) / 3.5;
            // With fewer than 20 keys, the font is sized as if there were 20 bars, keeping labels
            // small on wide bars: 690 / 20 = 34, and 34 / 3.5 ≈ 9.7 points.
            if (datas.Keys.Count < 20)
            {
                fontsize = ((width - (shiftLeft * 2)) / 20) / 3.5;
            }

            double maxShotCount = datas.Max(n => n.Value);
            double minDataValue = datas.Min(n => n.Value);

            // Reference label whose measured size reserves the row under the bars and centres
            // every key label.
            String text = "10.9";
            Font font = new System.Drawing.Font("Arial", (float)fontsize);
            SizeF sizefont = e.Graphics.MeasureString(text, font);

            int itemNo = 0;
            // lastypos1 receives the bottom of the key labels from the first bar. All bars share
            // one baseline, so this is the bottom of the whole chart. It is applied to lastypos
            // only after the legend and baseline are drawn at the old position.
            int lastypos1 = lastypos;
            // Bars are laid out left to right in ascending key order, with itemNo picking the
            // slot.
            foreach (KeyValuePair<double, double> item in datas.OrderBy(n => n.Key))
            {
                AddBar(e, colors, item, sizefont, shiftBar, height, barWidth, maxShotCount, itemNo, font, lastypos, ref lastypos1);
                AddTextToBar(e, item, sizefont, shiftBar, height, barWidth, maxShotCount, itemNo, shots.Count, font, minDataValue, lastypos);
                itemNo++;
            }

            AddTotalLegend(e, shiftBar, lastypos, font, TotalShotValue, TotalShotInt, TunershotCount, shots, shotPoints, elridexShots);

            Pen barchartPen = new System.Drawing.Pen(System.Drawing.Brushes.Black);
            barchartPen.DashOffset = 5;
            // Baseline across the widened width, at the bottom of the bars.
            e.Graphics.DrawLine(barchartPen,
                e.MarginBounds.Left - 50 + shiftLeft, height - sizefont.Height + lastypos,
                e.MarginBounds.Right + 50 - shiftLeft, height - sizefont.Height + lastypos);
            lastypos = lastypos1;
            #endregion
        }

        /// <summary>
        /// Uses the same colour lookup as the other overload. The bar height is the value's share
        /// of the largest count times the space left after the label row and margin.
        /// </summary>
        private void AddBar(PrintPageEventArgs e, Dictionary<double, System.Windows.Media.SolidColorBrush> colors, KeyValuePair<double, double> data,
            SizeF mSize, double margin, double height, double barWidth, double maxShotCount, int shotCount, Font font, int lastYPos, ref int lastPosY)
        {
            System.Windows.Media.SolidColorBrush brush;
            if (colors.ContainsKey(data.Key))
            {
                brush = colors[data.Key];
            }
            else if (data.Key > colors.Keys.First())
            {
                brush = colors[colors.Keys.First()];
            }
            else
            {
                brush = colors[colors.Keys.Last()];
            }

            // Height 200, label height 15, margin 5, value 6 and maximum 12 give (200 - 15 - 5) *
            // 0.5 = 90.
            float barsize = (float)((height - mSize.Height - margin) * (data.Value / maxShotCount));
            float x = (float)(barWidth * shotCount + margin) + e.MarginBounds.Left - 50f;
            // The bar bottom lands at height - mSize.Height + lastYPos for every value, so bars
            // stand on a common line.
            float y = (float)(height - mSize.Height - barsize) + lastYPos;
            float width = (float)barWidth;
            e.Graphics.FillRectangle(new System.Drawing.SolidBrush(brush.Color.ToDrawColor()), x, y, width, barsize);

            // Whole keys get ".0", so 10 prints as "10.0" like the fractional keys.
            string text = data.Key.ToString(CultureInfo.InvariantCulture);
            if (text.IndexOf('.') == -1)
            {
                text += ".0";
            }

            // Centred by the width of the reference label, not of the key text itself.
            x = (float)(barWidth * shotCount + (barWidth - mSize.Width) / 2 + margin + e.MarginBounds.Left - 50);
            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black,
                x, (float)(y + barsize + margin));

            // Only the first bar reports the bottom of its label row, which is the same for every
            // bar.
            if (shotCount == 0)
            {
                SizeF sf = e.Graphics.MeasureString(text, font);
                lastPosY = (int)Math.Round(y + barsize + margin + sf.Height + margin, 0);
            }
        }

        /// <summary>
        /// Writes the count and its percentage of all shots inside the bar, at its top.
        /// </summary>
        private void AddTextToBar(PrintPageEventArgs e, KeyValuePair<double, double> data, SizeF mSize, double margin, double height,
            double barWidth, double maxShotCount, int shotCount, int shotCountSum, Font font, double minDataValue, int lastYPos)
        {
            // Text used for fitting, with count and percentage on two lines; 6 of 40 shots gives
            // "6" and "(15%)".
            string text = data.Value.ToString(CultureInfo.InvariantCulture) + "\n(" + (Math.Round(data.Value / shotCountSum * 100, 2) + "%)");

            // The fit is measured against the shortest bar (minDataValue), so the chosen font fits
            // even inside that bar.
            double barsize = (height - mSize.Height) * (minDataValue / maxShotCount);
            SizeF sizefont;

            // Shrinks from the given size until both lines fit within that height and 80% of the
            // bar width, stopping at 3 points.
            for (int i = (int)font.Size; i > 2; i--)
            {
                font = new Font(font.FontFamily, i);
                sizefont = e.Graphics.MeasureString(text, font);

                if (sizefont.Height < barsize && sizefont.Width < barWidth * 0.8)
                {
                    break;
                }
            }

            // Count and percentage are drawn separately, each centred on the bar, with the
            // percentage one line below the count.
            text = data.Value.ToString(CultureInfo.InvariantCulture);
            SizeF sizefont1 = e.Graphics.MeasureString(text, font);
            float barsizem = (float)((height - mSize.Height - margin) * (data.Value / maxShotCount));

            float x = (float)(barWidth * shotCount + (barWidth - sizefont1.Width) / 2 + margin + e.MarginBounds.Left - 50);
            float y = (float)(height - mSize.Height - barsizem + lastYPos);
            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black, x, y);

            text = "(" + (Math.Round(data.Value / shotCountSum * 100, 2) + "%)");
            sizefont1 = e.Graphics.MeasureString(text, font);

            x = (float)(barWidth * shotCount + (barWidth - sizefont1.Width) / 2 + margin + e.MarginBounds.Left - 50);
            y = (float)(height - mSize.Height - barsizem + lastYPos + sizefont1.Height);

            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black,
                x, y);
        }
    }
}
