/*
 * Prints the two closing pages of the shot-analysis print job: a chart page and a diary page. The
 * chart page takes the first shot with a result from each series of competition shots, or of
 * practice shots when there are no competition series, and tallies their score values. It assigns
 * each value a colour and then draws a bar chart, a trend chart and an analysis table down the
 * page, all sharing one vertical position passed by ref. The diary page writes a heading and a
 * shot list for practice and for competition. Both methods share the flags mIsChartPrinted and
 * mIsDiaryPrinted, reset ProbeIndex and WettkampfIndex, and end the job with HasMorePages false.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// Treiber Klasse für PrintDocument
    /// </summary>
    public partial class PrintProvider : BaseProvider, IDisposable
    {
        #region methods

        /// <summary>
        /// Seite mit Grafiken drucken
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private PrintPageEventArgs PrintChartPage(PrintPageEventArgs e)
        {
            // Returns the event args unchanged once the chart page has been drawn. Setting
            // mIsDiaryPrinted here makes PrintDiaryPage's own guard return early after this page
            // has run.
            if (mIsChartPrinted) return e;
            mIsDiaryPrinted = true;
            var mPageMinY = 90;

            var mProbeRowsCount = Probe.Count / 10;
            if (Probe.Count / 10d - mProbeRowsCount > 0) mProbeRowsCount += 1;

            var mRowStartPosition = mPageMinY;
            var mRowEndPosition = 20;

            // A practice shot list whose first shot has a result counts as practice. In that case
            // the full series are not handed to the charts below.
            var mIstProbe = false;
            if (Probe != null && Probe.Count > 0)
            {
                mIstProbe = (Probe.First().First().Result != -1);
            }
            else if (Wettkampf != null && Wettkampf.Count > 0)
            {
                mIstProbe = (Wettkampf.First().First().Result != -1);
            }

            // Takes one entry per competition series: the first shot whose Result is not -1. The
            // practice series are used only when there are no competition series at all.
            var mPoints1 = (from n in Wettkampf select (from m in n where m.Result != -1 select m).FirstOrDefault()).ToList();
            var mPoints = Wettkampf;
            if (mPoints1.Count == 0)
            {
                mPoints1 = (from n in Probe select (from m in n where m.Result != -1 select m).FirstOrDefault()).ToList();
                mPoints = Probe;
            }

            var mTargetType = TargetProvider.ActualTargetType;
            var mKaliberType = TargetProvider.ActualKaliber;


            if (mPoints1 != null)
            {
                var convexhullPoints = new List<ConvexhullPoint>();

                var mWertDictionary = new Dictionary<double, double>();
                if (mPoints1 != null)
                {
                    foreach (var mPunkt in mPoints1)
                    {
                        // A shot's score and its position come from its AnlagenShot when one is
                        // attached. Otherwise the score is computed from X/Y for the current
                        // target type and calibre. mWertDictionary counts how many shots hold each
                        // score.
                        var mWert = (mPunkt.AnlagenShot != null) ? mPunkt.AnlagenShot.Result : CalcProvider.getSchusswert(new PointF((float)mPunkt.X, (float)mPunkt.Y), mTargetType, mKaliberType);
                        if (!mWertDictionary.ContainsKey(mWert))
                            mWertDictionary.Add(mWert, 1);
                        else
                            mWertDictionary[mWert]++;

                        var mX = (mPunkt.AnlagenShot != null) ? mPunkt.AnlagenShot.X : mPunkt.X;
                        var mY = (mPunkt.AnlagenShot != null) ? mPunkt.AnlagenShot.Y : mPunkt.Y;
                        GetKreisPunkte(new ConvexhullPoint(mX, mY), ref convexhullPoints);
                    }
                }

                // With no scores the range defaults to 10.0–10.9. The midpoint is rounded to one
                // decimal and capped at 10.1, so min 8.5 and max 10.7 give 9.6.
                var mWertMin = 10d;
                var mWertMax = 10.9;
                if (mWertDictionary.Count > 0)
                {
                    mWertMin = mWertDictionary.OrderBy(n => n.Key).FirstOrDefault().Key;
                    mWertMax = mWertDictionary.OrderByDescending(n => n.Key).FirstOrDefault().Key;
                }
                var mMiddle = Math.Round((mWertMax + mWertMin) / 2, 1);
                if (mMiddle > 10.1) mMiddle = 10.1;
                var mFarbIndex = 0;

                // Each group's count is floored at 1 so the integer divisions by 128 never divide
                // by zero. Three values at or above the midpoint give a step of 42.
                var mCountGruen = mWertDictionary.Count(n => n.Key < mMiddle);
                if (mCountGruen < 1) mCountGruen = 1;
                var mFarbStepGruen = 128 / mCountGruen;
                var mCountRot = mWertDictionary.Count(n => n.Key >= mMiddle);
                if (mCountRot < 1) mCountRot = 1;
                var mFarbStepRot = 128 / mCountRot;
                var mFarben = new Dictionary<double, System.Windows.Media.SolidColorBrush>();
                var bla = false;
                // Values are walked from highest down. Those at or above the midpoint get green
                // channels 255, 213, 171 for a step of 42. At the first value below the midpoint
                // the index restarts at 1, which keeps every channel at or above 68.
                foreach (var mWert in mWertDictionary.OrderByDescending(n => n.Key))
                {
                    System.Windows.Media.SolidColorBrush mBrush;
                    if (mWert.Key >= mMiddle)
                    {
                        mBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, (byte)(255 - mFarbIndex * mFarbStepRot), 0));
                    }
                    else
                    {
                        if (!bla)
                        {
                            bla = true;
                            mFarbIndex = 1;
                        }
                        mBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)(255 - mFarbIndex * mFarbStepGruen), (byte)(196 - mFarbIndex * mFarbStepGruen), 0));
                    }
                    mFarben.Add(mWert.Key, mBrush);
                    mFarbIndex++;
                }

                // The charts and the table each advance mRowStartPosition by ref, so this call
                // order sets their vertical order on the page.
                AddBarChart(e, mPoints1, mFarben, mWertDictionary, convexhullPoints, mIstProbe ? null : mPoints, ref mRowStartPosition);

                AddTrendChart(e, mPoints1, mFarben, mWertDictionary, convexhullPoints, mIstProbe ? null : mPoints, ref mRowStartPosition);

                AddAnalyseTable(e, ref mRowStartPosition);
            }
            mRowStartPosition += mRowEndPosition;

            mIsChartPrinted = true;
            mIsDiaryPrinted = true;

            ProbeIndex = 0;
            WettkampfIndex = 0;

            // mIsDiaryPrinted has just been set to true, so HasMorePages always ends false here.
            if (mIsDiaryPrinted == false)
                e.HasMorePages = true;
            else
                e.HasMorePages = false;


            return e;
        }

        /// <summary>
        /// Seite mit Tagebuch drucken
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private PrintPageEventArgs PrintDiaryPage(PrintPageEventArgs e)
        {
            // Skips the page if the diary is already marked printed, including when PrintChartPage
            // has set the flag.
            if (mIsDiaryPrinted) return e;
            var mPageMinY = 90;

            var mProbeRowsCount = Probe.Count / 10;
            if (Probe.Count / 10d - mProbeRowsCount > 0) mProbeRowsCount += 1;

            var mRowStartPosition = mPageMinY;
            var mRowEndPosition = 20;
            var mFont = new Font("Arial", 10, FontStyle.Bold);

            // Each section draws a localized heading 50 units left of the margin, adds 20 units of
            // row spacing, and lists the first scored shot of every series. AddDiaryTargets
            // advances the vertical position.
            if (Probe != null)
            {
                e.Graphics.DrawString(mLangProvider.GetText("Text241"), mFont, Brushes.Black, e.MarginBounds.Left - 50, mRowStartPosition);
                mRowStartPosition += mRowEndPosition;

                AddDiaryTargets(e, (from n in Probe select (from m in n where m.Result != -1 select m).FirstOrDefault()).ToList(), ref mRowStartPosition);

                mRowStartPosition += mRowEndPosition;
            }
            if (Wettkampf != null)
            {
                e.Graphics.DrawString(mLangProvider.GetText("Text310"), mFont, Brushes.Black, e.MarginBounds.Left - 50, mRowStartPosition);
                mRowStartPosition += mRowEndPosition;

                AddDiaryTargets(e, (from n in Wettkampf select (from m in n where m.Result != -1 select m).FirstOrDefault()).ToList(), ref mRowStartPosition);

                mRowStartPosition += mRowEndPosition;
            }

            mIsDiaryPrinted = true;

            ProbeIndex = 0;
            WettkampfIndex = 0;
            // No further page follows the diary, and the series indexes are reset to 0 for the
            // next job.
            e.HasMorePages = false;
            return e;
        }

        #endregion
    }
}
