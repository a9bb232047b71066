/*
 * Draws the per-shot metric cells and their averages on a printed page, and runs the page-by-page
 * print sequence. DrawElridexValues and DrawValues take a shot index t and the page's first index
 * start, and read liste[t - start]. They stack one boxed cell below the image for each enabled
 * mCfg flag and return the stack height. DrawSumElridexValues stacks the matching average cells in
 * the same flag order. printDoc_PrintPage handles PrintPage: it runs the header, shots, chart and
 * diary steps in turn, stops at the first one that asks for another page, and resets mPageCounter
 * and mIsShotsPrinted when the job ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Globalization;
using GALVATRA.ShotAnalyzer.BE;
using Brushes = System.Drawing.Brushes;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;
using Pens = System.Drawing.Pens;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public partial class PrintProvider : BaseProvider, IDisposable
    {
        /// <summary>
        /// Prints the totals row under the shot columns. Each enabled metric's sum becomes an
        /// average, drawn as one boxed, right-aligned cell per metric. The flags and their order
        /// must match DrawElridexValues, or the averages will not line up with the per-shot rows
        /// above them.
        /// </summary>
        private void DrawSumElridexValues(PrintPageEventArgs e, SizeF textsize, ElementTrace sumElement, int end, Font f,
            int xpos, Image img, int lastypos, int nullTimeCount)
        {
            string text;
            // This starts one text line below the image, so the first cell sits where
            // DrawElridexValues puts its first row.
            var height = textsize.Height;

            // The rhythm average leaves the nullTimeCount shots out of the divisor. When end -
            // nullTimeCount is zero or less, the cell shows 0 instead of dividing.
            if (mCfg.ShotRhytmusColumn)
            {
                var allgemRythmus = end - nullTimeCount > 0 ? sumElement.AllgemRythmus / (end - nullTimeCount) : 0;

                // Splits the average by hand into whole minutes and remaining seconds, with no cap
                // at 60 minutes. For example, an average of 150 gives rmin 2 and rsec 30, shown as
                // "02:30", and an average of 3725 gives "62:05".
                var rmin = (int)(allgemRythmus / 60);
                var rsec = allgemRythmus - (int)(allgemRythmus / 60) * 60;
                text = $"{rmin:00}:{rsec:00}";

                textsize = e.Graphics.MeasureString(text, f);
                // Right-aligns the value by subtracting its measured width from the cell's right
                // edge, xpos + img.Width. The box spans the full image width and one text height.
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    textsize.Height);
                // Adding the measured text height stacks the next enabled row directly underneath.
                // A disabled flag takes no space, so the rows close up.
                height = height + textsize.Height;
            }

            // Unlike rhythm, these averages divide by end, the full shot count, and are printed
            // with one decimal. For example, a Phase1Speed sum of 63.5 over end 5 prints "12.7".
            if (mCfg.Phase1Speed)
            {
                text = $"{sumElement.Phase1Speed / end:F1}";
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    textsize.Height);
                height = height + textsize.Height;
            }

            if (mCfg.Phase1Pendelwert)
            {
                text = $"{sumElement.Phase1Pendelwert / end:F1}";
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    textsize.Height);
                height = height + textsize.Height;
            }

            if (mCfg.Phase2Area)
            {
                text = $"{sumElement.Phase2Halteflaeche / end:F1}";
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    textsize.Height);
                height = height + textsize.Height;
            }

            if (mCfg.Phase2Area200)
            {
                text = $"{sumElement.Phase2Halteflaeche200 / end:F1}";
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    textsize.Height);
                height = height + textsize.Height;
            }

            if (mCfg.Phase2SD)
            {
                text = $"{sumElement.Phase2ShotDistance / end:F1}";
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    textsize.Height);
                height = height + textsize.Height;
            }

            if (mCfg.Phase2Speed)
            {
                text = $"{sumElement.Phase2Speed / end:F1}";
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    textsize.Height);
                height = height + textsize.Height;
            }

            if (mCfg.Phase3Area)
            {
                text = $"{sumElement.Phase3Halteflaeche / end:F1}";
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    textsize.Height);
                height = height + textsize.Height;
            }

            if (mCfg.Phase3SD)
            {
                text = $"{sumElement.Phase3ShotDistance / end:F1}";
                textsize = e.Graphics.MeasureString(text, f);
                e.Graphics.DrawString(text, f, Brushes.Black, xpos + img.Width - textsize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    textsize.Height);
                height = height + textsize.Height;
            }
        }

        /// <summary>
        /// Draws the enabled metric cells for one shot as a column at xpos and returns the height
        /// reached. Because the entry is read at t - start, liste must hold the page's shots
        /// starting at index 0. When t equals start, each row also gets its four-letter label 50
        /// units left of xpos.
        /// </summary>
        private float DrawElridexValues(PrintPageEventArgs e, SizeF msize, List<ElementTrace> liste, int t, int start,
            int xpos, Image img, int lastypos, Font font8)
        {
            string text;

            // The stack begins one text line down, so the returned height is msize.Height on entry
            // plus one measured line for each enabled flag.
            var height = msize.Height;

            if (mCfg.ShotRhytmusColumn)
                try
                {
                    // Labels are drawn only for the page's first shot, so the later columns share
                    // that single label column.
                    if (t == start)
                    {
                        text = "RHYT";
                        msize = e.Graphics.MeasureString(text, font8);
                        e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50,
                            lastypos + img.Height + 5 + height);
                        e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                            msize.Height);
                    }

                    // A negative rhythm is clamped to 0, added as seconds to DateTime's zero
                    // value, and formatted as mm:ss, which drops any hours. For example, 125 gives
                    // "02:05", and 3725, which is 1:02:05, also gives "02:05".
                    var dtime = new DateTime();
                    dtime = dtime.AddSeconds(liste[t - start].AllgemRythmus < 0 ? 0 : liste[t - start].AllgemRythmus);
                    text = dtime.ToString("mm:ss", CultureInfo.InvariantCulture);

                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                        lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                    height = height + msize.Height;
                }
                catch (Exception)
                {
                    throw;
                }

            // Each metric block below follows the same steps: an optional label on the first shot,
            // then the value with one decimal in a right-aligned boxed cell, then one more line of
            // height.
            if (mCfg.Phase1Speed)
            {
                if (t == start)
                {
                    text = "P1GS";
                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50, lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                }
                // t must lie between start and start + liste.Count - 1. Outside that range, the
                // list indexer throws ArgumentOutOfRangeException.
                text = $"{liste[t - start].Phase1Speed:F1}";
                msize = e.Graphics.MeasureString(text, font8);
                e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    msize.Height);
                height = height + msize.Height;
            }

            if (mCfg.Phase1Pendelwert)
            {
                if (t == start)
                {
                    text = "P1PW";
                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50, lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                }
                text = $"{liste[t - start].Phase1Pendelwert:F1}";
                msize = e.Graphics.MeasureString(text, font8);
                e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    msize.Height);
                height = height + msize.Height;
            }

            if (mCfg.Phase2Area)
            {
                if (t == start)
                {
                    text = "P2H1";
                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50, lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                }
                text = $"{liste[t - start].Phase2Halteflaeche:F1}";
                msize = e.Graphics.MeasureString(text, font8);
                e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    msize.Height);
                height = height + msize.Height;
            }

            if (mCfg.Phase2Area200)
            {
                if (t == start)
                {
                    text = "P2H2";
                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50, lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                }
                text = $"{liste[t - start].Phase2Halteflaeche200:F1}";
                msize = e.Graphics.MeasureString(text, font8);
                e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    msize.Height);
                height = height + msize.Height;
            }

            if (mCfg.Phase2SD)
            {
                if (t == start)
                {
                    text = "P2SD";
                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50, lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                }
                text = $"{liste[t - start].Phase2ShotDistance:F1}";
                msize = e.Graphics.MeasureString(text, font8);
                e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    msize.Height);
                height = height + msize.Height;
            }

            if (mCfg.Phase2Speed)
            {
                if (t == start)
                {
                    text = "P2GS";
                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50, lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                }
                text = $"{liste[t - start].Phase2Speed:F1}";
                msize = e.Graphics.MeasureString(text, font8);
                e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    msize.Height);
                height = height + msize.Height;
            }

            if (mCfg.Phase3Area)
            {
                if (t == start)
                {
                    text = "P3H1";
                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50, lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                }
                text = $"{liste[t - start].Phase3Halteflaeche:F1}";
                msize = e.Graphics.MeasureString(text, font8);
                e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    msize.Height);
                height = height + msize.Height;
            }

            if (mCfg.Phase3SD)
            {
                if (t == start)
                {
                    text = "P3SD";
                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50, lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                }
                text = $"{liste[t - start].Phase3ShotDistance:F1}";
                msize = e.Graphics.MeasureString(text, font8);
                e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                    lastypos + img.Height + 5 + height);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                    msize.Height);
                height = height + msize.Height;
            }

            // Callers get the bottom of the stack relative to the first line under the image, so
            // the value grows with the number of enabled flags.
            return height;
        }
        /// <summary>
        /// Uses the same layout as DrawElridexValues but draws only the rhythm row. Returns the
        /// height used, including the initial line.
        /// </summary>
        private float DrawValues(PrintPageEventArgs e, SizeF msize, List<ElementTrace> liste, int t, int start,
            int xpos, Image img, int lastypos,
            Font font8)
        {
            string text;

            var height = msize.Height;

            if (mCfg.ShotRhytmusColumn)
                try
                {
                    if (t == start)
                    {
                        text = "RHYT";
                        msize = e.Graphics.MeasureString(text, font8);
                        e.Graphics.DrawString(text, font8, Brushes.Black, xpos - 50,
                            lastypos + img.Height + 5 + height);
                        e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + height, img.Width,
                            msize.Height);
                    }

                    var dtime = new DateTime();

                    // Uses the same clamping and mm:ss conversion as DrawElridexValues, so hours
                    // are dropped here too.
                    var r = liste[t - start].AllgemRythmus < 0 ? 0 : liste[t - start].AllgemRythmus;
                    dtime = dtime.AddSeconds(r);
                    text = dtime.ToString("mm:ss", CultureInfo.InvariantCulture);

                    msize = e.Graphics.MeasureString(text, font8);
                    e.Graphics.DrawString(text, font8, Brushes.Black, xpos + img.Width - msize.Width,
                        lastypos + img.Height + 5 + height);
                    e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + height, img.Width,
                        msize.Height);
                    height = height + msize.Height;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            return height;
        }

        /// <summary>
        /// Each call prints one page. Because every call starts again from PrintHeader and
        /// PrintShotsEx, the state carried from page to page lives in fields, not locals. Both
        /// fields are reset once the last page is done.
        /// </summary>
        private void printDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            //Start
            var drValue = e.PageSettings.PrintableArea.Size.ToSize();
            drValue.Width = drValue.Width - 120;

            // Sets high-quality smoothing before any drawing, so the header, shots, charts and
            // diary all get antialiased lines.
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //Header
            e = PrintHeader(e);
            e = PrintShotsEx(e);

            // Returning with HasMorePages true makes the print system raise PrintPage again. The
            // footer is drawn first so every page gets one, and mPageCounter moves on to the next
            // page number.
            if (e.HasMorePages)
            {
                PrintFooter(e);
                mPageCounter++;
                return;
            }


            e = PrintChartPage(e);
            if (e.HasMorePages)
            {
                PrintFooter(e);
                mPageCounter++;
                return;
            }

            e = PrintDiaryPage(e);
            if (e.HasMorePages)
            {
                PrintFooter(e);
                mPageCounter++;
                return;
            }


            // Reached only when no step asks for another page. It prints the last footer and
            // resets the state, so the next print job starts at page 1 with shots not yet printed.
            PrintFooter(e);
            mIsShotsPrinted = false;
            mPageCounter = 1;
        }

        #region IDisposable

        /// <summary>
        /// Runs Dispose(true) to release the format fields, then suppresses finalization for this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, disposes both format fields and skips any that is null. With false,
        /// it does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_strFormatCenter != null) m_strFormatCenter.Dispose();
                if (m_strFormatNear != null) m_strFormatNear.Dispose();
            }
        }

        #endregion
    }
}
