/*
 * Prints a multi-page shot report, one page per PrintPage call, and releases two string formats on
 * dispose. Each page gets the header, then the shot section, chart page and diary page are tried
 * in that order. The first one that leaves HasMorePages set ends the page with a footer and a
 * higher page counter, so the next call resumes there. After the last section the state resets for
 * the next print job. DrawElridexValues stacks the per-shot value rows below a shot image,
 * choosing rows from mCfg flags.
 */
using System;
using System.Collections.Generic;
using ShotAnalyzer.BE;
using System.Globalization;
using System.Drawing;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Media;
using BR = System.Windows.Media.Brush;


namespace ShotAnalyzer.BLL
{
    public partial class PrintProvider : IDisposable
    {
        /// <summary>
        /// Owned by this class and disposed in Dispose(bool); both are readonly, so they stay for
        /// the object's lifetime.
        /// </summary>
        readonly StringFormat m_strFormatCenter;
        readonly StringFormat m_strFormatNear;
        /// <summary>
        /// Incremented for each page that continues onto another and set back to 1 after the final
        /// page.
        /// </summary>
        int mPageCounter;
        /// <summary>
        /// Its flags choose which value rows DrawElridexValues draws and in what vertical order.
        /// </summary>
        Configuration mCfg;
        /// <summary>
        /// Cleared once the final page has been printed, together with the page counter reset.
        /// </summary>
        bool mIsShotsPrinted;

        /// <summary>
        /// Draws one column of value cells for shot t under the image whose top is at lastypos,
        /// starting img.Height + 5 below it and offset by msize.Height. The data comes from liste[t
        /// - start], so t must lie in start .. start + liste.Count - 1. Only the first column (t ==
        /// start) also draws a label cell 50 units left of xpos. Returns the start offset plus
        /// every drawn row's height; for example, 12 plus two 14-high rows gives 40.
        /// </summary>
        float DrawElridexValues(System.Drawing.Printing.PrintPageEventArgs e, SizeF msize, List<BE.ElementTrace> liste, int t, int start, int xpos, Image img, int lastypos, Font font8)
        {
            string str;
            // The incoming msize only seeds the offset; msize is then reused to measure each
            // string.
            float posy = msize.Height;
            if (mCfg.ShotRhytmusColumn)
            {
                try
                {
                    if (t == start)
                    {
                        str = "RHYT";
                        msize = e.Graphics.MeasureString(str, font8);
                        e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos - 50, lastypos + img.Height + 5 + posy);
                        e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                    }
                    DateTime tm;
                    var tmp = new DateTime();
                    // Negative rhythm values are clamped to 0 seconds and added to a zero DateTime
                    // so only the minute and second parts are formatted. For example, 75 gives
                    // "01:15"; hours are not shown, so 3675 also gives "01:15".
                    tm = tmp.AddSeconds(liste[t - start].AllgemRythmus < 0 ? 0 : liste[t - start].AllgemRythmus);
                    // Invariant culture keeps the colon separator fixed regardless of the
                    // machine's settings.
                    str = tm.ToString("mm:ss", CultureInfo.InvariantCulture);
                    msize = e.Graphics.MeasureString(str, font8);
                    // Right-aligns the value: x = xpos + img.Width - text width puts the text's
                    // right edge on the cell's right edge.
                    e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos + img.Width - msize.Width, lastypos + img.Height + 5 + posy);
                    e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                    // Moves the next row down by this row's text height so the rows stack without
                    // overlapping.
                    posy += msize.Height;
                }
                catch (System.Exception)
                {

                    throw;
                }

            }

            if (mCfg.Phase1Speed)
            {
                if (t == start)
                {
                    str = "P1GS";
                    msize = e.Graphics.MeasureString(str, font8);
                    e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos - 50, lastypos + img.Height + 5 + posy);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                }
                // F1 rounds to one decimal, so 3.14 becomes "3.1". Unlike the rhythm row, the
                // current culture supplies the decimal separator.
                str = string.Format("{0:F1}", liste[t - start].Phase1Speed);
                msize = e.Graphics.MeasureString(str, font8);
                e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos + img.Width - msize.Width, lastypos + img.Height + 5 + posy);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                posy += msize.Height;
            }
            if (mCfg.Phase1Pendelwert)
            {
                if (t == start)
                {
                    str = "P1PW";
                    msize = e.Graphics.MeasureString(str, font8);
                    e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos - 50, lastypos + img.Height + 5 + posy);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                }
                str = string.Format("{0:F1}", liste[t - start].Phase1Pendelwert);
                msize = e.Graphics.MeasureString(str, font8);
                e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos + img.Width - msize.Width, lastypos + img.Height + 5 + posy);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                posy += msize.Height;
            }
            // The Phase2Area flag prints Phase2Halteflaeche under the label P2H1, while
            // Phase2Area200 below prints the separate Phase2Halteflaeche200 field.
            if (mCfg.Phase2Area)
            {
                if (t == start)
                {
                    str = "P2H1";
                    msize = e.Graphics.MeasureString(str, font8);
                    e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos - 50, lastypos + img.Height + 5 + posy);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                }
                str = string.Format("{0:F1}", liste[t - start].Phase2Halteflaeche);
                msize = e.Graphics.MeasureString(str, font8);
                e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos + img.Width - msize.Width, lastypos + img.Height + 5 + posy);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                posy += msize.Height;
            }
            if (mCfg.Phase2Area200)
            {
                if (t == start)
                {
                    str = "P2H2";
                    msize = e.Graphics.MeasureString(str, font8);
                    e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos - 50, lastypos + img.Height + 5 + posy);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                }
                str = string.Format("{0:F1}", liste[t - start].Phase2Halteflaeche200);
                msize = e.Graphics.MeasureString(str, font8);
                e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos + img.Width - msize.Width, lastypos + img.Height + 5 + posy);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                posy += msize.Height;
            }
            // Rows for phase 2 distance and speed follow the area rows, and the same height
            // accumulation continues.
            if (mCfg.Phase2SD)
            {
                if (t == start)
                {
                    str = "P2SD";
                    msize = e.Graphics.MeasureString(str, font8);
                    e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos - 50, lastypos + img.Height + 5 + posy);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                }
                str = string.Format("{0:F1}", liste[t - start].Phase2ShotDistance);
                msize = e.Graphics.MeasureString(str, font8);
                e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos + img.Width - msize.Width, lastypos + img.Height + 5 + posy);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                posy += msize.Height;
            }
            if (mCfg.Phase2Speed)
            {
                if (t == start)
                {
                    str = "P2GS";
                    msize = e.Graphics.MeasureString(str, font8);
                    e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos - 50, lastypos + img.Height + 5 + posy);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                }
                str = string.Format("{0:F1}", liste[t - start].Phase2Speed);
                msize = e.Graphics.MeasureString(str, font8);
                e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos + img.Width - msize.Width, lastypos + img.Height + 5 + posy);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                posy += msize.Height;
            }
            // Phase 3 rows come last, so they appear lowest in the column whenever they are
            // enabled.
            if (mCfg.Phase3Area)
            {
                if (t == start)
                {
                    str = "P3H1";
                    msize = e.Graphics.MeasureString(str, font8);
                    e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos - 50, lastypos + img.Height + 5 + posy);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                }
                str = string.Format("{0:F1}", liste[t - start].Phase3Halteflaeche);
                msize = e.Graphics.MeasureString(str, font8);
                e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos + img.Width - msize.Width, lastypos + img.Height + 5 + posy);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                posy += msize.Height;
            }
            if (mCfg.Phase3SD)
            {
                if (t == start)
                {
                    str = "P3SD";
                    msize = e.Graphics.MeasureString(str, font8);
                    e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos - 50, lastypos + img.Height + 5 + posy);
                    e.Graphics.DrawRectangle(Pens.Black, xpos - 50, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                }
                str = string.Format("{0:F1}", liste[t - start].Phase3ShotDistance);
                msize = e.Graphics.MeasureString(str, font8);
                e.Graphics.DrawString(str, font8, System.Drawing.Brushes.Black, xpos + img.Width - msize.Width, lastypos + img.Height + 5 + posy);
                e.Graphics.DrawRectangle(Pens.Black, xpos, lastypos + img.Height + 5 + posy, img.Width, msize.Height);
                posy += msize.Height;
            }
            // The caller can use this offset to place whatever follows below the last drawn row.
            return posy;
        }

        /// <summary>
        /// The print framework raises this handler once per page and keeps calling it while
        /// HasMorePages is true. The sections called here must signal their own continuation
        /// through e.HasMorePages.
        /// </summary>
        void printDoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {


            System.Drawing.Size size = e.PageSettings.PrintableArea.Size.ToSize();
            size.Width = size.Width - 120;

            // Anti-aliases the lines and rectangles drawn on this page.
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;


            // The header is drawn before any section check, so it appears on every page.
            e = PrintHeader(e);

            // The shot section is tried first. While it still needs pages, the chart and diary
            // sections are not reached.
            e = PrintShotsEx(e);
            if (e.HasMorePages)
            {
                PrintFooter(e);
                // Counting happens after the footer is drawn and before returning, so the next
                // call sees the following page's number.
                mPageCounter++;
                return;
            }

            // Reached only once the shot section reports no more pages.
            e = PrintChartPage(e);
            if (e.HasMorePages)
            {
                PrintFooter(e);
                mPageCounter++;
                return;
            }

            // The diary page is the final section; nothing further is tried after it.
            e = PrintDiaryPage(e);
            if (e.HasMorePages)
            {
                PrintFooter(e);
                mPageCounter++;
                return;
            }

            // Reaching here means every section finished on this page, so the job ends without
            // setting HasMorePages.
            PrintFooter(e);
            mIsShotsPrinted = false;
            // Resetting these fields lets a later print run on the same instance start again from
            // page 1.
            mPageCounter = 1;


        }



        #region IDisposable Members



        /// <summary>
        /// Releases the string formats through Dispose(true). Suppressing finalization tells the
        /// runtime no finalizer pass is needed once cleanup has run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases the string formats; a call with false disposes nothing.
        /// Because it is virtual, a derived class can extend cleanup and call this base version.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null checks guard against a format that was never created.
                if (m_strFormatCenter != null)
                {
                    m_strFormatCenter.Dispose();
                }

                if (m_strFormatNear != null)
                {
                    m_strFormatNear.Dispose();
                }
            }
        }

        #endregion
    }
}
