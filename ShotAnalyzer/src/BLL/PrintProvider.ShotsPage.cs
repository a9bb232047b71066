/*
 * Draws the shot-diagram part of a printout, one page per call, for the practice series in Probe
 * and then the competition series in Wettkampf. Each series prints as one small target image with
 * its shot value, ten series to a row, followed by a group target for the row with centre, spread
 * and row sum. Every call draws one page and returns. State kept on the class carries the job from
 * page to page: ProbeIndex and WettkampfIndex hold the row to resume at (-1 once a section is
 * done), and mPageCounter decides whether the header is drawn. Flags such as mIsShotsPrinted and
 * mIsChartPrinted tell later calls which sections are still pending. When both sections are
 * finished, the indexes go back to 0 and HasMorePages depends on whether a statistics chart still
 * has to print.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Drawing.Printing;
using System.Windows.Forms;
using ShotAnalyzer.BE;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.BLL
{
    public partial class PrintProvider : IDisposable
    {

        #region PrintShots

        /// <summary>
        /// Draws onto e.Graphics and returns the same e, with HasMorePages set. Callers have to
        /// keep calling it while HasMorePages is true, so that the saved row indexes are picked up
        /// again on the next page.
        /// </summary>
        private PrintPageEventArgs PrintShotsEx(PrintPageEventArgs e)
        {
            // Nothing to do if the shot diagram is already printed
            if (mIsShotsPrinted == true) { return e; }

            // Init vars
            bool AnlagenZiel = true;
            // Both flags stay true while shot pages are being printed. At the end of the method,
            // the chart flag is set again from the PrintStatistik setting.
            mIsChartPrinted = true;
            mIsDiaryPrinted = true;

            // Get the target image provider
            TrefferBildProvider provider = ProviderFactory.Instance.TrefferBildProvider;

            // Calculate the first shot time, to calculate the time difference between shots
            if (Probe.Count > 0)
            {
                // If the very first trace of the first series has Result -1, the data is treated
                // as elridex data and the extra elridex values are drawn under each target and row.
                AnlagenZiel = Probe[0].First().Result != -1;
                // This needs at least one trace with a Result other than -1 in the first series,
                // because First() throws InvalidOperationException when none matches. Practice
                // data takes precedence; competition data is checked only when there are no
                // practice series.
                mFirstShotTime = Probe[0].Where(n => n.Result != -1).First().Time;
            }
            else if (Wettkampf.Count > 0)
            {
                // This mirrors the practice branch and uses the first competition series for the
                // same Result -1 test and start time.
                AnlagenZiel = Wettkampf[0].First().Result != -1;
                mFirstShotTime = Wettkampf[0].Where(n => n.Result != -1).First().Time;
            }

            // Set the print start value
            string StrTime;
            System.Drawing.SizeF TextSize;
            // TopMargin is the starting y of every page. Row_Marge is the vertical gap after each
            // row, and NormalColumn_Marge is the horizontal gap between targets.
            int TopMargin = 90;
            int Row_Marge = 20;
            int NormalColumn_Marge = 10;
            // Times is the number of rows of ten, rounded up. For example, 23 series give 23 / 10
            // = 2, and 2.3 - 2 > 0 makes it 3 rows.
            int Times = Probe.Count / 10;
            if (Probe.Count / 10d - Times > 0) { Times++; }
            // ProbePage and EndProbePage are the 1-based, inclusive numbers of the first and last
            // series in the current row. They are overwritten before use once a section index is
            // known.
            int ProbePage = 1;
            int EndProbePage = 10;

            // The row counter starts at the saved ProbeIndex, so a continuation page carries on at
            // the row that did not fit on the previous page.
            int tmpProbePage = ProbeIndex;
            int y = TopMargin;

            // Both values go to DrawHeader. After the header, twice ZielMarge_Y is added; on later
            // pages only one ZielMarge_Y is added.
            int ZielMarge_Y = 20;
            int ChartTopMarge_Y = 40;

            Font FontBold, Font, FontBoldClear, FontClear;
            FontBold = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);
            Font = new System.Drawing.Font("Arial", 10);
            FontBoldClear = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Bold);
            FontClear = new System.Drawing.Font("Arial", 8);
            Brush InfoBrush = Brushes.Black;

            // Get first trace with probe/competition
            var FirstEntriesTmp = Wettkampf.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList();
            var tmpListOfShots = Wettkampf;
            if (FirstEntriesTmp.Count == 0)
            {
                FirstEntriesTmp = Probe.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList();
                tmpListOfShots = Probe;
            }

            //***********************
            // draw header
            //***********************
            if (mPageCounter == 1)
            {
                // The header is drawn only on the first page. DrawHeader returns the y position
                // where drawing goes on below it.
                y = DrawHeader(e, FirstEntriesTmp, provider, y, FontBold, InfoBrush, Font, ChartTopMarge_Y, ZielMarge_Y, tmpListOfShots);
                y += ZielMarge_Y * 2;
            }
            else
            {
                y += ZielMarge_Y;
            }

            //***********************
            // draw probe
            //***********************
            #region Probe
            if (ProbeIndex != -1)
            {
                if (Probe.Count > 0)
                {
                    // The section title is drawn only when the section starts at its first row, so
                    // continuation pages do not repeat it.
                    if (ProbeIndex == 0)
                    {
                        e.Graphics.DrawString(mLangProvider.GetText("Text241"), FontBold, Brushes.Black, e.MarginBounds.Left - 50, y);
                        y += 25;
                    }
                }

                bool LastEmpty = false;
                // This turns the row index into series numbers. For example, ProbeIndex 2 gives
                // series 21 to 30.
                ProbePage = ProbeIndex * 10 + 1;
                EndProbePage = ProbeIndex * 10 + 10;

                for (; tmpProbePage < Times; tmpProbePage++)
                {
                    // This clamps the last row to the series that exist and marks it as short.
                    // With 23 series, row 3 ends at 23 instead of 30. When the count is exactly a
                    // multiple of ten, LastEmpty is also set, but the padding loop below then runs
                    // zero times.
                    if (Probe.Count <= EndProbePage)
                    {
                        EndProbePage = Probe.Count;
                        LastEmpty = true;
                    }

                    // The series with numbers ProbePage to EndProbePage are copied into PrintList.
                    // Series number n sits at PrintList index n - ProbePage, and at Probe index n
                    // - 1.
                    var PrintList = new List<List<ElementTrace>>();
                    for (var i = ProbePage - 1; i < EndProbePage; i++)
                    {
                        PrintList.Add(Probe[i]);
                    }

                    // Init vars
                    Image PrintImage = null;
                   
                    // Each row starts 50 units left of the margin with its 1-based row number. The
                    // time boxes follow 20 units further right.
                    int Print_x = e.MarginBounds.Left - 50;
                    StrTime = (tmpProbePage + 1).ToString() + ".";
                    e.Graphics.DrawString(StrTime, FontBoldClear, Brushes.Black, Print_x, y);
                    Print_x += 20;

                    // These are the very first and very last traces of the row, including Result
                    // -1 traces. They give the start time, duration and end time in the three
                    // boxes on the left.
                    ElementTrace FirstShot = PrintList[0].First();
                    ElementTrace LastShot = PrintList[PrintList.Count - 1].Last();

                    StrTime = FirstShot.Time.ToString("HH:mm");
                    TextSize = e.Graphics.MeasureString(StrTime, FontClear);
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x, y);
                    e.Graphics.DrawRectangle(new System.Drawing.Pen(Brushes.Black), Print_x, y, 45, TextSize.Height);

                    ElementTrace EarliestShotInNextRow = null;
                    // Probe[EndProbePage] is the first series of the next row, because Probe is
                    // 0-based and EndProbePage is 1-based. It is fetched only when EndProbePage +
                    // 1 < Probe.Count, so it stays null unless the next row has at least two
                    // series.
                    if (EndProbePage + 1 < Probe.Count)
                    {
                        EarliestShotInNextRow = Probe[EndProbePage].FirstOrDefault();
                    }

                    // Only the Minutes and Seconds parts of the span are shown. For example, a
                    // span of 1 h 05 min 30 s prints as "05:30".
                    TimeSpan ShotTimeSpan = LastShot.Time.Subtract(FirstShot.Time);
                    StrTime = String.Format("{0:D2}:{1:D2}", ShotTimeSpan.Minutes, ShotTimeSpan.Seconds);
                    TextSize = e.Graphics.MeasureString(StrTime, FontClear);
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x, y + TextSize.Height);
                    e.Graphics.DrawRectangle(new System.Drawing.Pen(Brushes.Black), Print_x, y + TextSize.Height, 45, TextSize.Height);

                    StrTime = LastShot.Time.ToString("HH:mm");
                    TextSize = e.Graphics.MeasureString(StrTime, FontClear);
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x, y + TextSize.Height * 2);
                    e.Graphics.DrawRectangle(new System.Drawing.Pen(Brushes.Black), Print_x, y + TextSize.Height * 2, 45, TextSize.Height);

                    Print_x += 50;
                    // Draw target images

                    Double tmpAllgemPoints = 0;
                    int tmpAllgemPointsRounded = 0;
                    double ShotResult = 0;

                    // ResultShot is an accumulator. It starts with the first trace's time and zero
                    // values, and the loop adds each series' result and Phase values into it for
                    // the row sum.
                    ElementTrace ResultShot = new ElementTrace(FirstShot.Time, 0, 0, Color.Green, false, 0);
                    float TextSizeNew = 0;

                    int allgemrythmusCnt = 0;   // counts the allgemeine rythmus

                    // The loop runs i over the 1-based series numbers of the row. Each pass draws
                    // one target with the first non -1 trace of that series, so a series with only
                    // -1 traces makes First() throw.
                    for (var i = ProbePage; i <= EndProbePage; i++)
                    {

                        // take the first shot for the target image calculation
                        ElementTrace tmpShot = PrintList[i - ProbePage].Where(n => n.Result != -1).First();

                        // Calculate the ms between the last trace of the current target and the first of the next target
                        double ShotTechTime = 0;
                        // ShotTechTime is the gap in milliseconds from the last trace of this
                        // series to the first trace of the next series in the same row. For
                        // example, 10:00:00 to 10:01:30 gives 90000.
                        if (i + 1 <= EndProbePage && PrintList[i + 1 - ProbePage].FirstOrDefault() != null)
                        {
                            // Get first and last shot in row
                            var FirstShotPage = PrintList[i + 1 - ProbePage].FirstOrDefault();
                            var LastShotPage = PrintList[i - ProbePage].LastOrDefault();

                            // If found, calulate the diff in ms to show the speed with colored number
                            if (FirstShotPage != null && LastShotPage != null)
                            {
                                var TimeTmp1 = FirstShotPage.Time;
                                var timeTmp2 = LastShotPage.Time;
                                var timeDiffTmp = TimeTmp1.Subtract(timeTmp2);
                                ShotTechTime = timeDiffTmp.TotalMilliseconds;
                            }
                        }

                        // Calculate the time difference between the last target of this row and the first of the next row
                        if (i == EndProbePage && EarliestShotInNextRow != null)
                        {
                            // Get the last shot in this row
                            var LastShotRow = PrintList[i - ProbePage].LastOrDefault();

                            // If found, calulate the diff in ms to show the speed with colored number
                            if (LastShotRow != null)
                            {
                                // For the last series of the row, the gap is measured to the first
                                // trace of the next row instead. The value from the same-row check
                                // cannot apply here, because there is no next series in this row.
                                var TimeTmp1 = EarliestShotInNextRow.Time;
                                var timeTmp2 = LastShotRow.Time;
                                var timeDiffTmp = TimeTmp1.Subtract(timeTmp2);
                                ShotTechTime = timeDiffTmp.TotalMilliseconds;
                            }
                        }

                        // Get the image for the shot from target image provider
                        PrintImage = provider.CreatePrintTarget(new List<ElementTrace>() { tmpShot }, 45, 45, mTargetTyp, mKaliber, mCfg);

                        // Draw target on paper
                        e.Graphics.DrawImage(PrintImage, Print_x, y, PrintImage.Width, PrintImage.Height);

                        // show on time span
                        if ((int)Math.Round(ShotTechTime, 0) > 120000)
                        {
                            // A gap of more than 120000 ms (2 minutes) draws a red dashed line,
                            // and a gap of more than 60000 ms draws a green one. The line goes at
                            // TARGET_SIZE plus twice TARGET_PRINT_MARGIN to the right of the
                            // target's left edge. For example, 150000 ms is red and 90000 ms is
                            // green.
                            var RedPen = new System.Drawing.Pen(Brushes.Red);
                            RedPen.DashPattern = new float[] { 1f, 1f };
                            RedPen.Width = 5;
                            int TargetSize = StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + StaticProperties.TARGET_PRINT_MARGIN;
                            e.Graphics.DrawLine(RedPen, Print_x + TargetSize, y, Print_x + TargetSize, y + TargetSize);
                        }
                        else if ((int)Math.Round(ShotTechTime, 0) > 60000)
                        {
                            var GreenPen = new System.Drawing.Pen(Brushes.Green);
                            GreenPen.DashPattern = new float[] { 1f, 1f };
                            GreenPen.Width = 5;
                            int TargetSize = StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + StaticProperties.TARGET_PRINT_MARGIN;
                            e.Graphics.DrawLine(GreenPen, Print_x + TargetSize, y, Print_x + TargetSize, y + TargetSize);
                        }

                        // Calculate the and draw the target result
                        ShotResult = tmpShot.AnlagenShot != null ? tmpShot.AnlagenShot.Result : Calc.getSchusswert(new System.Drawing.PointF((float)tmpShot.X, (float)tmpShot.Y), mTargetTyp, mKaliber);
                        // The shot value comes from the attached AnlagenShot when there is one.
                        // Otherwise it is computed by Calc.getSchusswert from the trace's X and Y
                        // with the current target type and calibre.
                        StrTime = String.Format("{0:F1}", ShotResult);
                        // Values above 10.1 get a star. For example, 10.3 prints as "10.3*", while
                        // 10.1 stays plain.
                        if (ShotResult > 10.1) { StrTime += "*"; }
                        SizeF s1 = e.Graphics.MeasureString(StrTime, FontClear);
                        // The value is right-aligned in a box 5 units below the target, with the
                        // box as wide as the image.
                        e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x + PrintImage.Width - s1.Width, y + PrintImage.Height + 5);
                        e.Graphics.DrawRectangle(Pens.Black, Print_x, y + PrintImage.Height + 5, PrintImage.Width, s1.Height);

                        // Show P at first shot for each row
                        if (i == ProbePage)
                        {
                            // Under the first target of each row, a localized label is drawn 50
                            // units to the left, which places it below the time boxes.
                            StrTime = mLangProvider.GetText("Text311");
                            s1 = e.Graphics.MeasureString(StrTime, FontClear);
                            e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x - 50, y + PrintImage.Height + 5);
                            e.Graphics.DrawRectangle(Pens.Black, Print_x - 50, y + PrintImage.Height + 5, PrintImage.Width, s1.Height);
                        }

                        // Draw additional elridex values if needed
                        if (AnlagenZiel == false)
                        {
                            // DrawElridexValues draws the extra values under this target and
                            // returns a height. Only the value from the last target of the row is
                            // kept in TextSizeNew, and it decides the row height below.
                            TextSizeNew = DrawElridexValues(e, s1, PrintList.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList(), i, ProbePage, Print_x, PrintImage, y, FontClear);
                        }

                        // Sum up the results of the row
                        ResultShot.Result += ShotResult;
                        ResultShot.Phase1Pendelwert += tmpShot.Phase1Pendelwert;
                        ResultShot.Phase1Speed += tmpShot.Phase1Speed;

                        ResultShot.Phase2Halteflaeche += tmpShot.Phase2Halteflaeche;
                        ResultShot.Phase2Halteflaeche200 += tmpShot.Phase2Halteflaeche200;
                        ResultShot.Phase2Speed += tmpShot.Phase2Speed;
                        ResultShot.Phase2ShotDistance += tmpShot.Phase2ShotDistance;
                        // Phase2DeepPoint is added with its sign inverted, so the row sum holds
                        // the negated total.
                        ResultShot.Phase2DeepPoint += (tmpShot.Phase2DeepPoint * -1);

                        ResultShot.Phase3Halteflaeche += tmpShot.Phase3Halteflaeche;
                        ResultShot.Phase3ShotDistance += tmpShot.Phase3ShotDistance;

                        
                        // Counts the shots whose rhythm value is 0; DrawSumElridexValues receives
                        // this count.
                        if (tmpShot.AllgemRythmus == 0){ allgemrythmusCnt++; }
                        // The rhythm values are summed, and the zero count from the line above
                        // goes to DrawSumElridexValues separately.
                        ResultShot.AllgemRythmus += tmpShot.AllgemRythmus;

                        tmpAllgemPoints += ShotResult;
                        // The rounded total adds the integer parts only. For example, 9.8 and 10.4
                        // give 19, while tmpAllgemPoints gives 20.2.
                        tmpAllgemPointsRounded += (int)ShotResult;
                        // x moves one image width plus the column gap to the right for the next
                        // target.
                        Print_x += PrintImage.Width + NormalColumn_Marge;
                    }

                    // If the las row is missing some targets, we have to add them manually to draw the texts correctly
                    if (LastEmpty == true)
                    {
                        // In a short last row, x is advanced once for each missing slot, so the
                        // group target lines up with the full rows above it. With 23 series, slots
                        // 24 to 30 add seven steps.
                        for (var i = EndProbePage + 1; i <= ProbePage + 9; i++)
                        {
                            Print_x += PrintImage.Width + NormalColumn_Marge;
                        }
                    }

                    // draw the middle point image and the text infos
                    var List = PrintList.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList();
                    // The group target is built from the first valid trace of every series in the
                    // row. The list can contain null entries for series that have only -1 traces.
                    PrintImage = provider.CreatePrintTarget(List, 45, 45, mTargetTyp, mKaliber, mCfg);
                    // The series range moves on to the next row here. For example, 11 to 20
                    // becomes 21 to 30. This happens before the page-break check, and the upper
                    // end is clamped again at the top of the loop.
                    ProbePage = EndProbePage + 1;
                    EndProbePage = ProbePage + 9;
                    e.Graphics.DrawImage(PrintImage, Print_x, y, PrintImage.Width, PrintImage.Height);

                    // draw the x value
                    Double ElridexRange = 0;
                    // Returns the centre of the group and writes its spread into ElridexRange.
                    var TmpMP = CalcMiddlePoint(List, ref ElridexRange);
                    // The Y value is printed with its sign inverted.
                    TmpMP.y = TmpMP.y * (-1);
                    // Non-negative values get an explicit "+", so X always shows a sign. For
                    // example, 1.24 prints as "X= +1.2" and -0.3 prints as "X= -0.3".
                    if (TmpMP.x >= 0) { StrTime = string.Format("X= +{0:F1}", TmpMP.x); }
                    else { StrTime = String.Format("X= {0:F1}", TmpMP.x); }
                    SizeF MittelMarkenSize = e.Graphics.MeasureString(StrTime, FontClear);
                    // The X, Y and spread lines are stacked to the right of the group target, each
                    // one text height below the previous line.
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + 3, y);

                    // draw the y value
                    if (TmpMP.y >= 0) { StrTime = string.Format("Y= +{0:F1}", TmpMP.y); }
                    else { StrTime = String.Format("Y= {0:F1}", TmpMP.y); }
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + 3, y + MittelMarkenSize.Height);

                    // draw the scattring point size value
                    StrTime = String.Format("Ø {0:F1}mm", ElridexRange);
                    // The spread comes from the same CalcMiddlePoint call and is printed in
                    // millimetres with one decimal.
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + 3, y + (MittelMarkenSize.Height * 2));

                    // Show complete results for one row
                    StrTime = String.Format("{0:F1}", ResultShot.Result);
                    // The row sum is the total of the unrounded shot values. It is printed in bold
                    // and right-aligned under the group target.
                    TextSize = e.Graphics.MeasureString(StrTime, FontBoldClear);
                    e.Graphics.DrawString(StrTime, FontBoldClear, Brushes.Black, Print_x + PrintImage.Width - TextSize.Width, y + PrintImage.Height + 5);
                    e.Graphics.DrawRectangle(Pens.Black, Print_x, y + PrintImage.Height + 5, PrintImage.Width, TextSize.Height);

                    // Show additional elridex values if needed
                    if (AnlagenZiel == false)
                    {
                        // DrawSumElridexValues gets the summed Phase values, the number of series
                        // in the row, and the count of zero rhythm values.
                        DrawSumElridexValues(e, TextSize, ResultShot, PrintList.Count, FontBoldClear, Print_x, PrintImage, y, allgemrythmusCnt);
                    }


                    // The row advances by whichever is taller: the target image or the elridex text
                    // block under the targets.
                    if (y + PrintImage.Width + Row_Marge < y + TextSizeNew + Row_Marge + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN)
                    {
                        y = (int)(y + TextSizeNew + Row_Marge + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN);
                    }
                    else
                    {
                        y = y + PrintImage.Width + Row_Marge;
                    }

                    // Breaks the page when another row of the same height would pass the bottom
                    // margin. If this was the last row, the competition section starts on the next page.
                    if (y + TextSizeNew + Row_Marge + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN > e.MarginBounds.Bottom)
                    {
                        // A page break is made when another row of the same height would pass the
                        // bottom margin. The next row index is stored, so the next call resumes
                        // there.
                        e.HasMorePages = true;
                        ProbeIndex = tmpProbePage + 1;

                        // The method returns for a new page only if practice rows remain or
                        // competition rows follow. Otherwise the loop ends and the final block
                        // below sets HasMorePages again.
                        if (ProbeIndex < Times || Wettkampf.Count > 0)
                        {
                            // Return to render the new page
                            return e;
                        }
                    }
                }
                // prepare ProbeIndex for next round
                ProbeIndex = -1;
            } 
            #endregion

            //***********************
            // draw competition
            //***********************
            #region Competition
            if (WettkampfIndex != -1)
            {
                // The competition title is drawn only when the section starts at its first row.
                if (Wettkampf.Count > 0)
                {
                    if (WettkampfIndex == 0)
                    {
                        e.Graphics.DrawString(mLangProvider.GetText("Text310"), new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold), Brushes.Black, e.MarginBounds.Left - 50, y);
                        y += 25;
                    }
                }

                // Times is computed again for the competition series and rounded up the same way
                // as for practice.
                Times = Wettkampf.Count / 10;
                if (Wettkampf.Count / 10d - Times > 0) { Times++; }
                ProbePage = WettkampfIndex * 10 + 1;
                EndProbePage = WettkampfIndex * 10 + 10;
                // The competition rows resume at the saved WettkampfIndex, with the same 1-based
                // series numbers as in the practice section.
                tmpProbePage = WettkampfIndex;

                Row_Marge = 20;
                bool LastEmpty = false;

                for (; tmpProbePage < Times; tmpProbePage++)
                {
                    // This clamps the last competition row in the same way, setting LastEmpty for
                    // the padding step.
                    if (Wettkampf.Count <= EndProbePage)
                    {
                        EndProbePage = Wettkampf.Count;
                        LastEmpty = true;
                    }

                    // PrintList holds the competition series of this row, with series number n at
                    // index n - ProbePage.
                    var PrintList = new List<List<ElementTrace>>();
                    for (var i = ProbePage - 1; i < EndProbePage; i++)
                    {
                        PrintList.Add(Wettkampf[i]);
                    }

                    // Init vars
                    Image PrintImage = null;
                    
                    // Print row characteristic
                    int Print_x = e.MarginBounds.Left - 50;

                    // set number of competition
                    StrTime = (tmpProbePage + 1).ToString() + ".";
                    // Competition row numbers use the regular small font; practice row numbers are
                    // bold.
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x, y);
                    Print_x += 20;

                    // get first and last shot to show time and diff time values
                    ElementTrace FirstShot = PrintList[0].FirstOrDefault();
                    ElementTrace LastShot = PrintList[PrintList.Count - 1].LastOrDefault();

                    // draw start time, duration and end time of the row
                    e.Graphics.DrawRectangle(new System.Drawing.Pen(Brushes.Black), Print_x, y, 34, 13);
                    StrTime = FirstShot.Time.ToString("HH:mm");
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x + 1, y + 1);

                    e.Graphics.DrawRectangle(new System.Drawing.Pen(Brushes.Black), Print_x, y + 17, 34, 13);
                    TimeSpan ShotTimeSpan = LastShot.Time.Subtract(FirstShot.Time);
                    ElementTrace EarliestShotInNextRow = null;
                    // The next row's first series is taken only when at least two series follow,
                    // as in the practice section.
                    if (EndProbePage + 1 < Wettkampf.Count)
                    {
                        EarliestShotInNextRow = Wettkampf[EndProbePage].FirstOrDefault();
                    }
                    // Only minutes and seconds of the row duration are printed; any hours are
                    // dropped.
                    e.Graphics.DrawString(String.Format("{0:D2}:{1:D2}", ShotTimeSpan.Minutes, ShotTimeSpan.Seconds), FontClear, Brushes.Black, Print_x + 1, y + 18);

                    e.Graphics.DrawRectangle(new System.Drawing.Pen(Brushes.Black), Print_x, y + 34, 34, 13);
                    e.Graphics.DrawString(LastShot.Time.ToString("HH:mm"), FontClear, Brushes.Black, Print_x + 1, y + 35);

                    Print_x += 50;
                    Double tmpAllgemPoints = 0;
                    int tmpAllgemPointsRounded = 0;

                    Double ShotResult = 0;

                    // This is the accumulator for the competition row sum, starting from zero
                    // values.
                    ElementTrace ResultShot = new ElementTrace(FirstShot.Time, 0, 0, Color.Green, false, 0);
                    float TextSizeNew = 0;

                    int allgemrythmusCnt = 0; 
                    for (var i = ProbePage; i <= EndProbePage; i++)
                    {

                        // This is the first valid trace of the series; it throws if the series has
                        // only Result -1 traces.
                        ElementTrace tmpShot = PrintList[i - ProbePage].Where(n => n.Result != -1).First();

                        // If available, calculate the time to show it beside the target image
                        double ShotTechTime = 0;

                        // This is the gap from the end of this series to the start of the next
                        // series in the row, in milliseconds.
                        if (i + 1 <= EndProbePage && PrintList[i + 1 - ProbePage].FirstOrDefault() != null)
                        {
                            var FirstShotPage = PrintList[i + 1 - ProbePage].FirstOrDefault();
                            var LastShotPage = PrintList[i - ProbePage].LastOrDefault();

                            if (FirstShotPage != null && LastShotPage != null)
                            {
                                var TimeTmp1 = FirstShotPage.Time;
                                var timeTmp2 = LastShotPage.Time;
                                var timeDiffTmp = TimeTmp1.Subtract(timeTmp2);
                                ShotTechTime = timeDiffTmp.TotalMilliseconds;
                            }
                        }

                        // Calculate the time difference between the shots in this row and the first shot in the next row
                        if (i == EndProbePage && EarliestShotInNextRow != null)
                        {
                            // Get last shot in this row
                            var LastShotRow = PrintList[i - ProbePage].LastOrDefault();

                            if (LastShotRow != null)
                            {
                                // If found them both, the difference will be used to show time between the last shot in this and next row
                                var FirstTime = EarliestShotInNextRow.Time;
                                var SecondTime = LastShotRow.Time;
                                var TimeDiffInMS = FirstTime.Subtract(SecondTime);

                                // For the last series of the row, the gap is measured to the first
                                // trace of the next row.
                                ShotTechTime = TimeDiffInMS.TotalMilliseconds;
                            }
                        }

                        // Draw target image
                        PrintImage = provider.CreatePrintTarget(new List<ElementTrace>() { tmpShot }, 45, 45, mTargetTyp, mKaliber, mCfg);

                        e.Graphics.DrawImage(PrintImage, Print_x, y, PrintImage.Width, PrintImage.Height);

                        // drow red or green line to show the time between shots
                        if ((int)Math.Round(ShotTechTime, 0) > 120000)
                        {
                            // The same thresholds apply here: above 2 minutes gives a red dashed
                            // line, and above 1 minute gives a green one, drawn at the right edge
                            // of the target slot.
                            var RedPen = new System.Drawing.Pen(Brushes.Red);
                            RedPen.DashPattern = new float[] { 1f, 1f };
                            RedPen.Width = 5;
                            int TargetSize = StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + StaticProperties.TARGET_PRINT_MARGIN;
                            e.Graphics.DrawLine(RedPen, Print_x + TargetSize, y, Print_x + TargetSize, y + TargetSize);
                        }
                        else if ((int)Math.Round(ShotTechTime, 0) > 60000)
                        {
                            var GreenPen = new System.Drawing.Pen(Brushes.Green);
                            GreenPen.DashPattern = new float[] { 1f, 1f };
                            GreenPen.Width = 5;
                            int TargetSize = StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + StaticProperties.TARGET_PRINT_MARGIN;
                            e.Graphics.DrawLine(GreenPen, Print_x + TargetSize, y, Print_x + TargetSize, y + TargetSize);
                        }

                        // draw result of shot
                        ShotResult = tmpShot.AnlagenShot != null ? tmpShot.AnlagenShot.Result : Calc.getSchusswert(new System.Drawing.PointF((float)tmpShot.X, (float)tmpShot.Y), mTargetTyp, mKaliber);
                        StrTime = String.Format("{0:F1}", ShotResult);

                        if (ShotResult > 10.1) { StrTime += "*"; }
                        SizeF s1 = e.Graphics.MeasureString(StrTime, FontClear);
                        // Unlike the practice rows, the competition shot value is centred
                        // horizontally under the target.
                        e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, (float)(Print_x + (PrintImage.Width / 2d) - (s1.Width / 2d)), y + PrintImage.Height + 5);
                        e.Graphics.DrawRectangle(Pens.Black, Print_x, y + PrintImage.Height + 5, PrintImage.Width, s1.Height);

                        // Shot on first shot based on target
                        if (i == ProbePage)
                        {
                            // The localized label is drawn under the time boxes, next to the first
                            // target of the row.
                            StrTime = mLangProvider.GetText("Text311");
                            s1 = e.Graphics.MeasureString(StrTime, FontClear);
                            e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x - 50, y + PrintImage.Height + 5);
                            e.Graphics.DrawRectangle(Pens.Black, Print_x - 50, y + PrintImage.Height + 5, PrintImage.Width, s1.Height);
                        }

                        // Draw advanded elridex values if needed
                        if (AnlagenZiel == false)
                        {
                            // The returned height from the last target of the row sets the row
                            // height below.
                            TextSizeNew = DrawElridexValues(e, s1, PrintList.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList(), i, ProbePage, Print_x, PrintImage, y, FontClear);
                        }

                        // Calculate the complete result for the row
                        ResultShot.Result += ShotResult;
                        ResultShot.Phase1Pendelwert += tmpShot.Phase1Pendelwert;
                        ResultShot.Phase1Speed += tmpShot.Phase1Speed;
                        ResultShot.Phase2Halteflaeche += tmpShot.Phase2Halteflaeche;
                        ResultShot.Phase2Halteflaeche200 += tmpShot.Phase2Halteflaeche200;
                        ResultShot.Phase2Speed += tmpShot.Phase2Speed;
                        ResultShot.Phase2ShotDistance += tmpShot.Phase2ShotDistance;
                        // Phase2DeepPoint is summed with its sign inverted, as in the practice
                        // rows.
                        ResultShot.Phase2DeepPoint += (tmpShot.Phase2DeepPoint * -1);
                        ResultShot.Phase3Halteflaeche += tmpShot.Phase3Halteflaeche;
                        ResultShot.Phase3ShotDistance += tmpShot.Phase3ShotDistance;

                        if (tmpShot.AllgemRythmus == 0) { allgemrythmusCnt++; }
                        ResultShot.AllgemRythmus += tmpShot.AllgemRythmus;

                        tmpAllgemPoints += ShotResult;
                        tmpAllgemPointsRounded += (int)ShotResult;
                        Print_x += PrintImage.Width + NormalColumn_Marge;
                    }

                    // Add missing targets to bottom row
                    if (LastEmpty == true)
                    {
                        // Empty slots of a short last row are padded, so the group target keeps
                        // the same column as in full rows.
                        for (var i = EndProbePage + 1; i <= ProbePage + 9; i++)
                        {
                            Print_x += PrintImage.Width + NormalColumn_Marge;
                        }
                    }

                    // Draw middle point marker and text info
                    var tmpList = PrintList.Select(n => n.FirstOrDefault(m => m.Result != -1)).ToList();
                    // The group target is built from the first valid trace of every series in the
                    // row.
                    PrintImage = provider.CreatePrintTarget(tmpList, 45, 45, mTargetTyp, mKaliber, mCfg);

                    // The next row's series range is set before the page-break check.
                    ProbePage = EndProbePage + 1;
                    EndProbePage = ProbePage + 9;

                    e.Graphics.DrawImage(PrintImage, Print_x, y, PrintImage.Width, PrintImage.Height);

                    Double ElridexRange = 0;
                    ShotAnalyzer.Utilities.Point TmpMP = CalcMiddlePoint(tmpList, ref ElridexRange);
                    // The sign of Y is flipped before it is printed, as in the practice rows.
                    TmpMP.y = TmpMP.y * (-1);
                    // This builds the same sign format as the practice rows, with "+" added for
                    // non-negative values.
                    StrTime = String.Format("X= " + (TmpMP.x >= 0 ? "+" : "") + "{0:F1}", TmpMP.x);
                    SizeF MittelMarkenSize = e.Graphics.MeasureString(StrTime, FontClear);
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + 3, y);

                    StrTime = String.Format("Y= " + (TmpMP.y >= 0 ? "+" : "") + "{0:F1}", TmpMP.y);
                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + 3, y + MittelMarkenSize.Height);
                    StrTime = String.Format("Ø {0:F1}mm", ElridexRange);

                    e.Graphics.DrawString(StrTime, FontClear, Brushes.Black, Print_x + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN + 3, y + (MittelMarkenSize.Height * 2));

                    // Show complete result
                    StrTime = String.Format("{0:F1}", ResultShot.Result);
                    TextSize = e.Graphics.MeasureString(StrTime, FontBoldClear);
                    e.Graphics.DrawString(StrTime, FontBoldClear, Brushes.Black, Print_x + PrintImage.Width - TextSize.Width, y + PrintImage.Height + 5);
                    e.Graphics.DrawRectangle(Pens.Black, Print_x, y + PrintImage.Height + 5, PrintImage.Width, TextSize.Height);

                    // Show advanded elridex values if needed
                    if (AnlagenZiel == false)
                    {
                        // The summed Elridex values are drawn under the group target only for data
                        // marked by Result -1.
                        DrawSumElridexValues(e, TextSize, ResultShot, PrintList.Count, FontBoldClear, Print_x, PrintImage, y, allgemrythmusCnt);
                    }

                    // after print row, check if new row in y axes is possible, if not maintain row and go to next page.
                    if (y + PrintImage.Width + Row_Marge < y + TextSizeNew + Row_Marge + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN)
                    {
                        y = (int)(y + TextSizeNew + Row_Marge + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN);
                    }
                    else
                    {
                        y = y + PrintImage.Width + Row_Marge;
                    }

                    // When another row would not fit, the next competition row is stored for the
                    // next page.
                    if (y + TextSizeNew + Row_Marge + StaticProperties.TARGET_SIZE + StaticProperties.TARGET_PRINT_MARGIN > e.MarginBounds.Bottom)
                    {
                        e.HasMorePages = true;
                        WettkampfIndex = tmpProbePage + 1;
                        // The method returns only while competition rows remain. After the last
                        // row, the final block decides HasMorePages.
                        if (WettkampfIndex < Times)
                        {
                            // Return to render the new page
                            return e;
                        }
                    }
                }
                // preare WettkampfPage for next round
                WettkampfIndex = -1;
            }
            #endregion

            // done with printing --> reset flags and variables
            mIsShotsPrinted = true;
            // The chart is left pending only when PrintStatistik is on. In that case, HasMorePages
            // stays true for a later page; otherwise printing ends here.
            mIsChartPrinted = !ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintStatistik;
            mIsDiaryPrinted = true;
            // Both indexes go back to 0, so the next print run starts each section at its first
            // row and with its title.
            ProbeIndex = 0;
            WettkampfIndex = 0;

            // Check if more data needs to be printed, if it has to return to render a new page, if not, finish printing
            if (mIsChartPrinted == false || mIsDiaryPrinted == false) { e.HasMorePages = true; } else { e.HasMorePages = false;  } 
            return e;
        }

        #endregion
    }
}
