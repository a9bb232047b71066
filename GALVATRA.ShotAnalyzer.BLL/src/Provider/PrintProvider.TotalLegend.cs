/*
 * Draws four right-aligned bold rows of totals below lastYPos on a printed page: the decimal
 * score, the integer score with its inner-ten count, the elapsed time, and the diameter of the
 * smallest circle around the shot points. A second helper samples points on a small circle around
 * a given point, sized from mKaliber. Both methods rely on mKaliber and SmallestCircleProvider
 * already holding values.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using Autofac;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using Font = System.Drawing.Font;

#endregion

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public partial class PrintProvider : BaseProvider, IDisposable
    {
        #region Private Fields

        private Kaliber mKaliber;

        #endregion

        #region Private Properties

        private SmallestCircleProvider SmallestCircleProvider { get; set; }

        #endregion

        #region Private Methods

        private void AddTotalLegend(PrintPageEventArgs e, double margin, int lastYPos, Font font, double totalInComma, int total, int innerTen, List<ElementTrace> shots, List<ConvexhullPoint> shotPoints, List<List<ElementTrace>> elridexShots)
        {
            // Each row's x is MarginBounds.Right plus this offset, minus margin, minus the
            // measured text width, so every row ends on the same right edge.
            const int offset = 50;
            // Strings erstellen zum rechtsbündigen einfügen
            var text = totalInComma.ToString(CultureInfo.InvariantCulture);
            // InvariantCulture always uses '.', so a whole value such as 98 becomes "98.0" and
            // every score shows one decimal.
            if (text.IndexOf('.') == -1)
                text += ".0";
            // A bold copy is used for all four rows; the caller's font object is left unchanged.
            font = new Font(font.FontFamily, font.Size, FontStyle.Bold);
            var size = e.Graphics.MeasureString(text, font);
            var x = (float)(e.MarginBounds.Right + offset - margin - size.Width);
            var y = (float)(lastYPos + margin);
            e.Graphics.DrawString(text, font, Brushes.Black, x, y);

            text = total.ToString(CultureInfo.InvariantCulture) + " - " + innerTen + "x";
            size = e.Graphics.MeasureString(text, font);
            x = (float)(e.MarginBounds.Right + offset - margin - size.Width);
            // Rows are stacked at multiples of the measured height of the current row text,
            // starting at lastYPos plus margin.
            y = (float)(lastYPos + margin + size.Height);
            e.Graphics.DrawString(text, font, Brushes.Black, x, y);

            TimeSpan duration;
            // With a recorded probe start, match shots are timed from the match start to the last
            // shot, and probe shots from probe start to match start. Without it, the span runs
            // from the first to the last shot. Each branch calls First or Last on a collection, so
            // shots must not be empty.
            if (ShotSourceProvider.StartProbe != DateTime.MinValue)
            {
                if (shots.First().IsMatch)
                {
                    if (elridexShots != null && elridexShots.Count > 0)
                        duration = elridexShots.Last().Last().Time.Subtract(ShotSourceProvider.StartMatch);
                    else
                        duration = shots.Last().Time.Subtract(ShotSourceProvider.StartMatch);
                }
                else
                    duration = ShotSourceProvider.StartMatch.Subtract(ShotSourceProvider.StartProbe);
            }
            else
            {
                if (elridexShots != null && elridexShots.Count > 0)
                    duration = elridexShots.Last().Last().Time.Subtract(elridexShots.First().First().Time);
                else
                    duration = shots.Last().Time.Subtract(shots.First().Time);
            }

            // Hours appear only from one full hour up, e.g. 1:05:30 prints "01:05:30" and 0:12:07
            // prints "12:07".
            text = (int)duration.TotalHours > 0 ? duration.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture) : duration.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
            size = e.Graphics.MeasureString(text, font);
            x = (float)(e.MarginBounds.Right + offset - margin - size.Width);
            y = (float)(lastYPos + margin + size.Height * 2);
            e.Graphics.DrawString(text, font, Brushes.Black, x, y);


            double radius = 0;
            var p = new ConvexhullPoint(0, 0);
            // Calc returns the centre and radius through ref; the radius is doubled to a diameter
            // and rounded, e.g. 4.26 gives 8.5.
            SmallestCircleProvider.Calc(shotPoints.ToList(), ref p, ref radius);
            radius = Math.Round(radius * 2, 1);

            text = radius.ToString(CultureInfo.InvariantCulture);
            if (text.IndexOf('.') == -1)
                text += ".0";

            text = "Ø " + text + "mm";
            size = e.Graphics.MeasureString(text, font);
            x = (float)(e.MarginBounds.Right + offset - margin - size.Width);
            y = (float)(lastYPos + margin + size.Height * 3);
            e.Graphics.DrawString(text, font, Brushes.Black, x, y);
        }

        private void GetKreisPunkte(ConvexhullPoint p, ref List<ConvexhullPoint> list)
        {
            // The circle radius is the caliber size divided by 20, e.g. a size of 4.5 gives 0.225.
            var randId10 = CalcProvider.getKaliberSize(mKaliber) / 20d;

            // zerlegen in Punkte
            for (var teiler = 0.0; teiler < 2 * Math.PI; teiler += Math.PI / 180)
            {
                // About one point per degree is appended to the caller's list, offset from p; the
                // list is not cleared first.
                var psub = new ConvexhullPoint(randId10 * Math.Sin(teiler), randId10 * Math.Cos(teiler));
                list.Add(new ConvexhullPoint(p.x + psub.x, p.y + psub.y));
            }
        }

        #endregion
    }
}
