/*
 * Draws the bottom analysis table of a printed page and the summary and trend parts of the shot
 * bar chart, all onto the Graphics of a PrintPageEventArgs. AddAnalyseTable reads the diary
 * provider's current analysis and reserves the lower part of the space left below lastypos. There
 * it renders a three-column grid holding target names, ten rated categories with their average,
 * and conclusions. AddSerialTotalSum writes totals, group diameter, time and sight/tunnel settings
 * under one ten-shot block of the chart and returns the y coordinate below what it drew.
 * AddTrendLine plots a rolling average from CalcTrendShots over the same bars, so both chart
 * helpers need the barWidth, xLeftMax and xLeftMaxMargin the bars were drawn with.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;

namespace GALVATRA.ShotAnalyzer.BLL.Provider {
    public partial class PrintProvider : BaseProvider, IDisposable {

        #region Methods

        /// <summary>
        /// Add analyse table
        /// </summary>
        /// <param name="e">Event arguments</param>
        /// <param name="lastypos">Last y position</param>
        public void AddAnalyseTable(PrintPageEventArgs e, ref int lastypos) {

            #region Init

            // The table spans the margin box plus 50 units on each side, so it is 100 wider than
            // MarginBounds. Every x position below therefore starts from Left - 50.
            int width = ((e.MarginBounds.Right + 50) - (e.MarginBounds.Left - 50));
            // Height is what remains between the caller's current y and the bottom margin. If the
            // content above already reached the margin, this is zero or negative.
            int height = e.MarginBounds.Bottom - lastypos;

            // Nothing is drawn and lastypos is left unchanged when there is no room or no
            // analysis.
            if (width <= 0 || height <= 0)
                return;

            // The analysis is taken from the diary provider at print time, and its properties feed
            // every score row below.
            var analyse = this.DiaryProvider.Analyse;

            if (analyse == null)
                return;

            // The table takes 38 percent of the remaining space and is anchored to the bottom
            // margin, not to the content above. For example, 500 remaining gives 190.
            height = (int)(height * 0.38);
            lastypos = e.MarginBounds.Bottom - height;

            // Header captions use bold Arial at size 8.
            Font fontBold = new Font("Arial", 8, FontStyle.Bold);
            Font fontData = new Font("Arial", 8, FontStyle.Bold);

            // The three column widths add up to the full width (25 + 20 + 55 percent). The middle
            // column is further split 80/20 into a label part and a right-hand score part.
            double columnLenght = (width * 0.25);
            double columnWidth = (width * 0.20);
            double columnSumLenght = (width * 0.55);
            double columnWidthLeft = (columnWidth * 0.8);
            double columnWidthRight = (columnWidth * 0.2);

            // Twelve rows make up the table: one header and eleven data rows. Recomputing the top
            // from the whole-row height absorbs integer truncation. For example, 190 gives
            // heightRow 15 and a 180-high table whose last row ends exactly on the bottom margin.
            int heightRow = height / 12;
            lastypos = e.MarginBounds.Bottom - (heightRow * 12);

            #endregion

            //Header
            double beginx = (e.MarginBounds.Left - 50);

            // Header cells use this pen at its default black. It is recoloured light gray before
            // the data rows and set back to black for the frames drawn at the end.
            Pen blackPen = new Pen(Brushes.Black);

            string text = mLangProvider.GetText("Text345");
            SizeF stringSizeF = e.Graphics.MeasureString(text, fontBold);
            // Each header caption is centred horizontally in its column and vertically in the row
            // from its measured size. beginx then advances by the column width, so the next cell
            // starts where this one ends.
            e.Graphics.DrawString(text, fontBold, Brushes.Black, (float)(beginx + (columnLenght - stringSizeF.Width) / 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
            e.Graphics.DrawRectangle(blackPen, (float)beginx, lastypos, (float)columnLenght, heightRow);
            beginx = beginx + columnLenght;

            text = mLangProvider.GetText("Text346");
            stringSizeF = e.Graphics.MeasureString(text, fontBold);
            e.Graphics.DrawString(text, fontBold, Brushes.Black, (float)(beginx + (columnWidth - stringSizeF.Width) / 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
            e.Graphics.DrawRectangle(blackPen, (float)beginx, lastypos, (float)columnWidth, heightRow);
            beginx = beginx + columnWidth;

            text = mLangProvider.GetText("Text347");
            stringSizeF = e.Graphics.MeasureString(text, fontBold);
            e.Graphics.DrawString(text, fontBold, Brushes.Black, (float)(beginx + (columnSumLenght - stringSizeF.Width) / 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
            e.Graphics.DrawRectangle(blackPen, (float)beginx, lastypos, (float)columnSumLenght, heightRow);
            beginx = beginx + columnSumLenght;

            //Data
            int oldypos = lastypos + heightRow;
            // oldypos keeps the top of the first data row for the frames drawn after the loop.
            // From here on, per-row cell borders are light gray, so the black frames drawn last
            // stand out over them.
            blackPen.Width = 1F;
            blackPen.Brush = Brushes.LightGray;

            // Rows 0 to 9 each show one rated category and row 10 shows their average. The first
            // and third columns are filled only while row is 0, with their text running downward
            // over the following rows.
            for (int row = 0; row < 11; row++) {

                //Add new row
                lastypos = lastypos + heightRow;
                // Each row restarts at the left edge of the table, 50 units left of the margin.
                beginx = (e.MarginBounds.Left - 50);

                //Target drawing
                if (row == 0) {

                    #region Draw Target Name

                    // Targets is one CRLF-separated string. Empty lines are dropped, so blank
                    // lines take up no row.
                    var targetsNames = analyse.Targets.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (targetsNames.Count() > 0) {

                        //Find longest string
                        var maxLength = targetsNames.Max(n => n.Length);
                        // The longest line alone decides the font, so all target lines share one
                        // size.
                        var maxLengthName = targetsNames.First(n => n.Length == maxLength);
                        maxLengthName = maxLengthName.Replace("\r\n", "");

                        //Find best text size
                        Font fontData2 = new Font("Arial", 8, FontStyle.Bold);
                        // Tries bold sizes 8 down to 2 and stops at the first whose width fits the
                        // first column. If none fits, size 2 is used anyway.
                        for (int size = 8; size > 1; size--) {

                            fontData2 = new Font("Arial", size, FontStyle.Bold);
                            stringSizeF = e.Graphics.MeasureString(maxLengthName, fontData2);

                            if (stringSizeF.Width <= columnLenght)
                                break;
                        }

                        //Write name rows
                        int count = 0;
                        foreach (string name in targetsNames) {

                            // Line n is drawn n row heights below the first data row, 2 units
                            // inside the left border. It is vertically centred using the height
                            // measured for the longest line.
                            e.Graphics.DrawString(name.Replace("\r\n", ""), fontData2, Brushes.Black, (float)beginx + 2, (float)(lastypos + (heightRow * count) + (heightRow - stringSizeF.Height) / 2));
                            count++;
                        }
                    }

                    #endregion
                }

                // Skips past the first column, then gives each row's middle-column cell its own
                // light gray border.
                beginx = beginx + columnLenght;
                e.Graphics.DrawRectangle(blackPen, (float)beginx, lastypos, (float)columnWidth, heightRow);

                {
                    #region Draw Titles

                    //1. column titles
                    if (row == 0) {

                        // Every category row follows the same pattern. A localized label is
                        // left-aligned 5 units inside the cell and shrunk from size 8 to at least
                        // 5 until it fits. Then the score is right-aligned 2 units inside the
                        // cell's right edge with its own shrink loop.
                        text = mLangProvider.GetText("Text336");
                        Font font = null;

                        // If even size 5 is wider than the cell, the loop still ends holding the
                        // size 5 font.
                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        // Scores are stored zero-based and printed one higher, so a stored 0
                        // prints as 1.
                        text = (analyse.Posture + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            // The score must fit the narrow right part of the middle column, which
                            // is 20 percent of that column's width.
                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }


                        // x is computed back from the cell's right edge minus the measured width,
                        // which right-aligns the number whatever its digit count.
                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 1) {

                        // Rows 1 to 9 repeat row 0 with a different label key and analysis
                        // property. The row-to-property mapping fixes the order printed on the
                        // page: posture, zero point, entry, aim, trigger, follow-through, rhythm,
                        // fitness, concentration, relaxation.
                        text = mLangProvider.GetText("Text340");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        // Same one-higher display offset as the posture score.
                        text = (analyse.ZeroPoint + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 2) {

                        text = mLangProvider.GetText("Text338");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        // Same one-higher display offset as the rows above.
                        text = (analyse.EntryOnTheTarget + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 3) {

                        text = mLangProvider.GetText("Text339");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        text = (analyse.Aim + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 4) {

                        text = mLangProvider.GetText("Text341");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        text = (analyse.ShutterTrigger + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 5) {

                        text = mLangProvider.GetText("Text342");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        text = (analyse.FollowThrough + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 6) {

                        text = mLangProvider.GetText("Text343");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        text = (analyse.Rhythm + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 7) {

                        text = mLangProvider.GetText("Text334");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        text = (analyse.Fitness + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 8) {

                        text = mLangProvider.GetText("Text335");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        text = (analyse.Concentration + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 9) {

                        text = mLangProvider.GetText("Text337");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        text = (analyse.Relaxation + 1).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }
                    else if (row == 10) {

                        text = mLangProvider.GetText("Text344");
                        Font font = null;

                        for (int size = 8; size > 4; size--) {

                            // The average row uses a bold font for both label and value, unlike
                            // the category rows.
                            font = new Font("Arial", size, FontStyle.Bold);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidth - 5)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)beginx + 5, (float)lastypos + (heightRow - stringSizeF.Height) / 2);

                        // Averages the ten one-based scores, rounded to one decimal. For example,
                        // stored scores 0 to 9 become 1 to 10, which sum to 55 and give 5.5. A
                        // whole result such as 3.0 prints as "3" because no fixed format is
                        // applied.
                        text = (Math.Round(((analyse.Aim + 1) + (analyse.Concentration + 1) + (analyse.Fitness + 1) + (analyse.FollowThrough + 1) + (analyse.Posture + 1) + (analyse.Relaxation + 1) + (analyse.Rhythm + 1) + (analyse.ShutterTrigger + 1) + (analyse.ZeroPoint + 1) + (analyse.EntryOnTheTarget + 1)) / 10.0, 1)).ToString(CultureInfo.InvariantCulture);

                        for (int size = 8; size > 4; size--) {

                            font = new Font("Arial", size, FontStyle.Bold);
                            stringSizeF = e.Graphics.MeasureString(text, font);

                            if (stringSizeF.Width <= columnWidthRight - 2)
                                break;
                        }

                        e.Graphics.DrawString(text, font, Brushes.Black, (float)(beginx + columnWidth - stringSizeF.Width - 2), (float)lastypos + (heightRow - stringSizeF.Height) / 2);
                    }

                    #endregion
                }

                // Moves to the left edge of the third column for the conclusions text.
                beginx = beginx + columnWidth;

                //Fill conclutions
                if (row == 0) {

                    // Conclutions is split and laid out like the target names, with empty lines
                    // dropped.
                    var conclutions = analyse.Conclutions.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (conclutions.Count() > 0) {

                        //Find longest string
                        var maxLength = conclutions.Max(n => n.Length);
                        var maxLengthName = conclutions.First(n => n.Length == maxLength);
                        maxLengthName = maxLengthName.Replace("\r\n", "");

                        //Find best text size
                        Font fontData2 = new Font("Arial", 8, FontStyle.Bold);
                        for (int size = 8; size > 1; size--) {

                            fontData2 = new Font("Arial", size, FontStyle.Bold);
                            stringSizeF = e.Graphics.MeasureString(maxLengthName, fontData2);

                            // The longest conclusion line is measured against the wide third
                            // column. Size 2 is kept if nothing larger fits.
                            if (stringSizeF.Width <= columnSumLenght)
                                break;
                        }

                        //Write name rows
                        int count = 0;
                        foreach (string name in conclutions) {

                            // As with the targets, each conclusion line takes its own row height,
                            // starting at the first data row.
                            e.Graphics.DrawString(name.Replace("\r\n", ""), fontData2, Brushes.Black, (float)beginx + 2, (float)(lastypos + (heightRow * count) + (heightRow - stringSizeF.Height) / 2));
                            count++;
                        }
                    }
                }
            }

            //Draw Line ^
            beginx = (e.MarginBounds.Left - 50) + columnLenght;
            // Light gray rectangle over the label part of the middle column for all eleven rows.
            // Its right edge forms the divider between label and score.
            e.Graphics.DrawRectangle(blackPen, (float)beginx, oldypos, (float)columnWidthLeft, (float)(heightRow * (11)));

            //Draw Line ||
            blackPen.Brush = Brushes.Black;
            // With the pen back to black, the middle-column frame and then the outer frame are
            // drawn over the gray edges they share, so this order keeps the main borders black.
            beginx = (e.MarginBounds.Left - 50) + columnLenght;
            e.Graphics.DrawRectangle(blackPen, (float)beginx, oldypos, (float)columnWidth, (float)(heightRow * (11)));

            //Draw Line ===
            beginx = (e.MarginBounds.Left - 50);
            // Outer frame of the whole data area only. The header row already has its own per-cell
            // borders.
            e.Graphics.DrawRectangle(blackPen, (float)beginx, oldypos, (float)(columnLenght + columnWidth + columnSumLenght), (float)(heightRow * (11)));
        }

        /// <summary>
        /// Add serial and total sum
        /// </summary>
        private int AddSerialTotalSum(PrintPageEventArgs e, List<ElementTrace> shots, double serialSum, int totalSum, int innerTen, double timeSum, List<ConvexhullPoint> shotList, double fontSizeXAchse, int shotCount, double xLeftMax, double xLeftMaxMargin, double anzahl, double barWidth, SizeF formatYAchse, int top, SizeF formatXAchse, int lastypos, SerieDiaryData diary) {

            // The text block under a ten-shot group is sized from nine tenths of ten bar widths.
            // For example, barWidth 12 gives 108.
            int rectSize = (int)Math.Round(barWidth * 10 * 0.9, 0);
            int xMargin = 2;

            //Init font and caclulate font size
            string text = "100 - 10x";
            // Starts from the x-axis font size, but the loop replaces it with a size counting down
            // from rectSize/2. If rectSize/2 is 2 or less, the loop does not run and the axis size
            // stays.
            Font font = new Font("Arial", (float)fontSizeXAchse, FontStyle.Bold);
            SizeF formatSize;

            // Stops at the first size at which the sample text fits within half the block. The
            // measured height overwrites the formatXAchse argument locally and is used in every y
            // offset below.
            for (int size = rectSize / 2; size > 2; size--) {

                font = new Font(font.FontFamily, size, System.Drawing.FontStyle.Bold);
                formatXAchse = e.Graphics.MeasureString(text, font);

                if (formatXAchse.Width < (rectSize / 2))
                    break;

            }

            //Print total sum
            text = serialSum.ToString(CultureInfo.InvariantCulture);

            // Forces one decimal place for whole numbers, so 98 prints as 98.0 while 98.5 is
            // unchanged.
            if (text.IndexOf('.') == -1)
                text += ".0";

            formatSize = e.Graphics.MeasureString(text, font);
            float xPos = 0;

            // When shotCount equals the number of shots, the right edge is taken from anzahl bars;
            // otherwise it is taken from shotCount bars. The text is right-aligned to that edge
            // less xMargin.
            if (shotCount == shots.Count)
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + anzahl * barWidth - formatSize.Width - xMargin);
            else
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + shotCount * barWidth - formatSize.Width - xMargin);

            // Vertical position below the chart: top lines of y-axis text height, a fraction of
            // one more, the measured axis text height and the block size.
            float yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + formatXAchse.Height + rectSize);

            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black, xPos, yPos);

            //Print serial midpoint
            double radius = 0;
            ConvexhullPoint convexHullCenterPoint = new ConvexhullPoint(0, 0);
            // The smallest enclosing circle of the series' hit points is computed on a new list
            // built from shotList. Its diameter is printed as the group size.
            this.SmallestCircleProvider.Calc(shotList.ToList(), ref convexHullCenterPoint, ref radius);
            // Diameter rounded to one decimal. For example, radius 4.37 gives 8.7, printed as "Ø
            // 8.7mm".
            double elridex = Math.Round(radius * 2, 1);

            text = elridex.ToString(CultureInfo.InvariantCulture);

            if (text.IndexOf('.') == -1)
                text += ".0";

            text = "Ø " + text + "mm";
            formatSize = e.Graphics.MeasureString(text, font);

            if (shotCount == shots.Count)
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + anzahl * barWidth - formatSize.Width - xMargin);
            else
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + shotCount * barWidth - formatSize.Width - xMargin);

            // Placed one text line below the total sum, right-aligned to the same edge.
            yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 3 + formatXAchse.Height + formatSize.Height + rectSize);
            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black, xPos, yPos);

            //Print serial sum
            text = totalSum.ToString(CultureInfo.InvariantCulture) + " - " + innerTen.ToString() + "x";
            formatSize = e.Graphics.MeasureString(text, font);

            int count = 0;

            // count is the index of the first bar in the last ten-shot block. shotCount 20 gives
            // 10, 23 gives 20 and 10 gives 0, while a shotCount of 0 yields -10.
            if (shotCount % 10 == 0)
                count = ((int)(shotCount / 10.0) - 1) * 10;
            else
                count = (int)(shotCount / 10.0) * 10;

            // Left-aligned at the start of that block, on the same line as the total sum at the
            // right.
            xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + count * barWidth + xMargin);
            yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + formatXAchse.Height + rectSize);

            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black, xPos, yPos);

            //Print serial time sum
            DateTime dat = new DateTime(1977, 1, 1, 0, 0, 0);
            // Adds the millisecond total to a fixed midnight base so the time fields read as a
            // duration. For example, 125000 ms prints 02:05. Only hour, minute and second fields
            // are printed, so whole days are not shown.
            dat = dat.AddMilliseconds(timeSum);

            // Hours are printed only when the total reaches at least one hour.
            if (dat.Hour > 0)
                text = dat.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            else
                text = dat.ToString("mm:ss", CultureInfo.InvariantCulture);

            xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + count * barWidth + xMargin);
            yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 3 + formatXAchse.Height + formatSize.Height + rectSize);
            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black, xPos, yPos);

            //Print serial sum mean
            text = "Ø " + mLangProvider.GetText("Text71");
            e.Graphics.MeasureString(text, font);

            xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + count * barWidth + xMargin); ;
            // formatSize still holds the measured serial sum text here, so this label sits two of
            // its heights below the block's top line.
            yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + formatXAchse.Height + formatSize.Height * 2 + rectSize);
            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black, xPos, yPos);

            //Draw sight color
            if (shotCount == shots.Count)
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + anzahl * barWidth - formatSize.Height - 4 - xMargin);
            else
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + shotCount * barWidth - formatSize.Height - 4 - xMargin);

            // The colour icon is a square one text height wide, right-aligned with a 4-unit gap,
            // on the same line as the mean label.
            yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + formatXAchse.Height + formatSize.Height * 2 + rectSize);

            // Filter image names are indexed by the sight colour value. The same list later
            // supplies the tunnel colour icon.
            var colors = GetImages("Filter");

            // Without diary data, the sight and tunnel settings come from the configured diary
            // defaults so the row can still be drawn.
            if (diary == null) {

                diary = new SerieDiaryData();
                diary.IsMatch = false;
                diary.SightColor = mCfg.Diary.SightColor;
                diary.SightPoly = mCfg.Diary.SightPoly;
                diary.SightDiameter = mCfg.Diary.SightDiameter;
                diary.TunnelColor = mCfg.Diary.TunnelColor;
                diary.TunnelDiameter = mCfg.Diary.TunnelDiameter;
            }

            // SightColor is used directly as an index into the Filter list, so it has to lie
            // within that list's range.
            Image colImage = GetImage(colors[diary.SightColor]);
            e.Graphics.DrawImage(colImage, xPos, yPos, (int)formatSize.Height, (int)formatSize.Height);

            //Draw sight poly
            if (shotCount == shots.Count)
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + anzahl * barWidth - formatSize.Height * 2 - 4 - 4 - xMargin);
            else
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + shotCount * barWidth - formatSize.Height * 2 - 4 - 4 - xMargin);

            // The polygon icon sits one icon width plus another 4 units left of the colour icon,
            // on the same line. SightPoly indexes the Poly list directly.
            var poly = GetImages("Poly");
            Image polImage = GetImage(poly[diary.SightPoly]);
            e.Graphics.DrawImage(polImage, xPos, yPos, (int)formatSize.Height, (int)formatSize.Height);

            //Draw Sight Diameter

            if (shotCount == shots.Count)
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + anzahl * barWidth - xMargin);
            else
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + shotCount * barWidth - xMargin);

            // Midpoint between the block's left edge and the series' right edge. Both diameter
            // texts are centred on it.
            float beginx = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + count * barWidth + xMargin);
            float middlex = beginx + ((xPos - beginx) / 2);

            text = diary.SightDiameter;
            // From here formatSize is remeasured for each diameter text, so the later line offsets
            // use these heights.
            formatSize = e.Graphics.MeasureString(text, font);

            xPos = middlex - formatSize.Width / 2;
            yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + formatXAchse.Height + formatSize.Height * 2 + rectSize);
            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black, xPos, yPos);

            //Draw Tunnel Diameter
            text = diary.TunnelDiameter;
            formatSize = e.Graphics.MeasureString(text, font);

            xPos = middlex - formatSize.Width / 2;
            // Tunnel diameter goes one line below the sight diameter, centred on the same
            // midpoint.
            yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + formatXAchse.Height + formatSize.Height * 3 + rectSize);
            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black, xPos, yPos);

            //Print serial diary mean
            text = "Ø " + mLangProvider.GetText("Text349");
            formatSize = e.Graphics.MeasureString(text, font);

            xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + count * barWidth + xMargin);
            // Third line of the block, left-aligned at the block start, level with the tunnel
            // diameter and tunnel colour icon.
            yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + formatXAchse.Height + formatSize.Height * 3 + rectSize);
            e.Graphics.DrawString(text, font, System.Drawing.Brushes.Black, xPos, yPos);

            //Draw Tunnel color
            if (shotCount == shots.Count)
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + anzahl * barWidth - formatSize.Height - 4 - xMargin);
            else
                xPos = (float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + shotCount * barWidth - formatSize.Height - 4 - xMargin);

            yPos = (float)(lastypos + xMargin + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + formatXAchse.Height + formatSize.Height * 3 + rectSize);
            Image tunImage = GetImage(colors[diary.TunnelColor]);
            e.Graphics.DrawImage(tunImage, xPos, yPos, (int)formatSize.Height, (int)formatSize.Height);

            // Returns the bottom of the tunnel row so the caller can continue drawing below it.
            return (int)(yPos + formatSize.Height);
        }

        /// <summary>
        /// add trend line  to canvas
        /// </summary>
        /// <param name="e">Document</param>
        /// <param name="shots">List with shots</param>
        /// <param name="middle">Middle shot value (5.1, 9.6, ...)</param>
        /// <param name="yHeight">Height of first y fraction part</param>
        /// <param name="xLeftMax">Maximum width by y axis labels</param>
        /// <param name="xLeftMaxMargin">Margin of y axis labels</param>
        /// <param name="barWidth">Bar width (dimension)</param>
        /// <param name="middleY">Middle of y axis</param>
        /// <param name="lastypos">Top of canvas</param> 
        private void AddTrendLine(PrintPageEventArgs e, List<ElementTrace> shots, double middle, double yHeight, double xLeftMax, double xLeftMaxMargin, double barWidth, double middleY, int lastypos) {

            // One rolling-average value per shot, in shot order.
            List<double> trendShots = CalcTrendShots(shots);

            // A line needs at least two points, so a series of one shot or none draws no trend.
            if (trendShots.Count <= 1)
                return;

            Pen blueDotedPen = new Pen(Brushes.Blue);
            blueDotedPen.DashOffset = 5;

            List<PointF> points = new List<PointF>();
            int count = 0;
            foreach (var shot in trendShots) {

                // Offset from the chart's middle value in tenths. For example, middle 9.6 and
                // average 10.1 give 5 steps of yHeight, and averages below the middle give
                // negative steps.
                var pos = (int)(Math.Round(shot - middle, 1) * 10);
                var y = (yHeight * pos);

                // x is the centre of bar count. The offset is subtracted from the middle of the y
                // axis, so higher averages plot higher on the page.
                points.Add(new PointF((float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + count * barWidth + (barWidth / 2)), (float)(lastypos + middleY - y)));
                count++;
            }

            e.Graphics.DrawLines(blueDotedPen, points.ToArray());
        }

        /// <summary>
        /// Calculate trend shots
        /// </summary>
        /// <param name="shots">Shots</param>
        private List<double> CalcTrendShots(List<ElementTrace> shots) {

            // Target type and calibre are read once and used for every shot that must be scored
            // from its coordinates.
            var thartype = this.TargetProvider.ActualTargetType;
            var kaliber = this.TargetProvider.ActualKaliber;

            List<double> trendShots = new List<double>();
            List<double> steps = new List<double>();
            foreach (var shot in shots) {

                // A shot carrying an AnlagenShot uses that shot's stored Result. Otherwise the
                // value is computed from its X/Y position for the current target type and calibre.
                double val =
                    shot.AnlagenShot != null ? shot.AnlagenShot.Result
                    : this.CalcProvider.getSchusswert(new PointF((float)shot.X, (float)shot.Y), thartype, kaliber);

                steps.Add(val);
                // Averages the current window, rounded to one decimal.
                trendShots.Add(Math.Round(steps.Sum() / steps.Count, 1));

                // Dropping the oldest entry once five are held keeps the window at the last five
                // shots, counting the next one. For example, 10, 9, 8, 9, 9, 8 give 10, 9.5, 9, 9,
                // 9, 8.6.
                if (steps.Count == 5)
                    steps.Remove(steps.First());
            }

            // Holds exactly as many values as there are shots, so an empty shot list gives an
            // empty result.
            return trendShots;
        }

        #endregion
    }
}
