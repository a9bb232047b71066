/*
 * Prints the lower part of a shooting-analysis page with System.Drawing: a table of ten rated
 * categories with their mean and free-text targets and conclusions, a block of series totals under
 * a bar chart, and a trend line drawn over that chart. The table uses the bottom 38% of the space
 * left below the caller's `lastypos` and passes its row position back through the `ref` parameter.
 * The totals block and the trend line both use the chart's x origin (`MarginBounds.Left - 50 +
 * xLeftMax + xLeftMaxMargin`) and bar width, so each series lines up with its bars. Where text
 * must fit a cell, the code steps the font size down until the measured width fits, and falls back
 * to the smallest size tried.
 */
#region Referenzen

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.Utilities;

#endregion

namespace ShotAnalyzer.BLL
{
    public partial class PrintProvider : IDisposable
    {
        /// <summary>
        /// Draws a 12-row table: one header row and 11 body rows. On return, `lastypos` is the top
        /// of the last body row, which is the page bottom minus one row height. If there is no
        /// room, or no analysis exists, it returns without drawing and leaves `lastypos` unchanged.
        /// </summary>
        public void AddAnalyseTable(PrintPageEventArgs e, ref int lastypos)
        {
            // The table reaches 50 units past each side margin, so it is the margin width plus
            // 100. Example: Left 100 and Right 750 give (750 + 50) - (100 - 50) = 750.
            int nWidth = (e.MarginBounds.Right + 50) - (e.MarginBounds.Left - 50);
            int nHeight = (e.MarginBounds.Bottom) - lastypos;

            // A zero or negative width or height means there is nothing to draw into, and the
            // caller's position stays as it was.
            if (nWidth <= 0 || nHeight <= 0)
                return;

            // The analysis comes from the diary provider's current state. When it is null, nothing
            // is printed and `lastypos` is not moved.
            AnalyseData analyse = ProviderFactory.Instance.DiaryProvider.Analyse;
            if (analyse == null)
                return;

            // Only 38% of the remaining height is used, measured up from the margin bottom.
            // Example: bottom 1000 and lastypos 400 give 600, then 228, so the table starts at
            // 772.
            nHeight = (int) (nHeight*0.38);
            lastypos = e.MarginBounds.Bottom - (int) nHeight;

            // Header captions always use a fixed 8 pt bold font. Body cells are fitted separately
            // further down.
            Font fontColumn = new Font("Arial", 8, FontStyle.Bold);
            Font fontRow = new Font("Arial", 8, FontStyle.Bold);
            
            // The columns take 25%, 20% and 55% of the width. A width of 750 gives 187.5, 150 and
            // 412.5.
            double BreiteEntfernung = nWidth * 0.25;
            double BreiteAnalyse = nWidth * 0.2;
            double BreiteKommentar = nWidth * 0.55;

            // The analysis column is split into a label part (80%) and a right-hand score part
            // (20%), for example 120 and 30. Both the score fitting and the gray divider drawn
            // after the loop depend on this split.
            double BreiteAnalyseWert = BreiteAnalyse * 0.8;
            double BreiteAnalyseZiel = BreiteAnalyse * 0.2;

            // The height is divided by 12 with integer division, and the top is recomputed so that
            // 12 whole rows end exactly on the margin bottom. Example: 230 gives rows of 19, and
            // the table starts at bottom - 228, so the two leftover units go unused above the
            // table.
            int hoeheZeile = (nHeight)/12;
            lastypos = e.MarginBounds.Bottom - (int) hoeheZeile*12;

            // Each row starts its x positions again from 50 units left of the margin, the same
            // origin as the width calculation.
            double left = (e.MarginBounds.Left - 50);
            Pen pen = new Pen(Brushes.Black);

            // Each header caption is centred both ways in its cell: x = left + (cellWidth -
            // textWidth) / 2, and the same form is used for y with the row height.
            string zelleText = mLangProvider.GetText("Text345");
            SizeF format = e.Graphics.MeasureString(zelleText, fontColumn);

            e.Graphics.DrawString(zelleText, fontColumn, Brushes.Black,
                                      (float) (left + (BreiteEntfernung - format.Width)/2),
                                      lastypos + (hoeheZeile - format.Height)/2);
            // Header cells get their own black border. `left` then moves by exactly the cell
            // width, so the next cell touches this one.
            e.Graphics.DrawRectangle(pen, (float) left, lastypos, (float) BreiteEntfernung, hoeheZeile);
            left = left + BreiteEntfernung;

            // The second caption is centred in the analysis column, which covers the label and
            // score parts together.
            zelleText = mLangProvider.GetText("Text346");
            format = e.Graphics.MeasureString(zelleText, fontColumn);
            e.Graphics.DrawString(zelleText, fontColumn, Brushes.Black,
                                      (float) (left + (BreiteAnalyse - format.Width)/2),
                                      lastypos + (hoeheZeile - format.Height)/2);
            e.Graphics.DrawRectangle(pen, (float) left, lastypos, (float) BreiteAnalyse, hoeheZeile);
            left = left + BreiteAnalyse;

            // The third caption is centred in the wide comment column.
            zelleText = mLangProvider.GetText("Text347");
            format = e.Graphics.MeasureString(zelleText, fontColumn);
            e.Graphics.DrawString(zelleText, fontColumn, Brushes.Black,
                                      (float) (left + (BreiteKommentar - format.Width)/2),
                                      lastypos + (hoeheZeile - format.Height)/2);
            e.Graphics.DrawRectangle(pen, (float) left, lastypos, (float) BreiteKommentar, hoeheZeile);
            left = left + BreiteKommentar;

            // The top of the first body row. The three outer frames drawn after the loop start
            // here and span 11 rows.
            int startTabelle = lastypos + hoeheZeile;

            // Per-row borders are light gray. The black outer frames drawn after the loop sit on
            // top of their outer edges.
            pen.Width = 1;
            pen.Brush = Brushes.LightGray;

            // There are 11 body rows: indices 0–9 hold the rated categories and index 10 the mean.
            // The multi-line texts for the first and third columns are all drawn while i is 0, and
            // each later line goes one row lower, so the text runs down beside the category rows.
            for (int i = 0; i < 11; i++)
            {
                // `lastypos` moves down before anything is drawn, so row 0 sits directly under the
                // header row.
                lastypos = lastypos + hoeheZeile;
                left = (e.MarginBounds.Left - 50);

                // Starts from the header measurement so `strSize` always holds a value, even in
                // branches that do not measure anything.
                SizeF strSize = format;
                if (i == 0)
                {
                    // Targets are split on CRLF and empty entries are dropped, so blank lines do
                    // not take up a row. An empty string gives no lines, and nothing is drawn in
                    // the first column.
                    string[] strArray = analyse.Targets.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);

                    if (strArray.Count() > 0)
                    {
                        // The longest line decides the font size for every line. When several
                        // lines share the longest length, the first one is used.
                        int maxLength = strArray.Max(n => n.Length);
                        string biggestLine = strArray.First(n => n.Length == maxLength);

                        biggestLine = biggestLine.Replace("\r\n", "");

                        Font fontLittleText = new Font("Arial", 8, FontStyle.Bold);
                        // Tries 8 pt down to 2 pt and stops at the first size where the longest
                        // line fits the column width. If none fits, the 2 pt font from the last
                        // pass stays in use.
                        for (int fontSize = 8; fontSize > 1; fontSize--)
                        {
                            fontLittleText=new Font("Arial", fontSize, FontStyle.Bold);
                            strSize = e.Graphics.MeasureString(biggestLine, fontLittleText);
                            if (strSize.Width <= BreiteEntfernung)
                            {
                                break;
                            }
                        }
                        int textLine = 0;
                        foreach (string str in strArray)
                        {
                            e.Graphics.DrawString(str.Replace("\r\n", ""), fontLittleText, Brushes.Black,
                                                     (float) left + 2,
                                                     (float) (lastypos + hoeheZeile*textLine + (hoeheZeile - strSize.Height)/2));
                            textLine++;
                        }
                    }
                    
                }

                // Only the analysis column gets a border on every row. The first and third columns
                // are framed as a whole after the loop, so no row lines cross their multi-line
                // text.
                left = left + BreiteEntfernung;
                e.Graphics.DrawRectangle(pen, (float) left, lastypos, (float) BreiteAnalyse, hoeheZeile);


                // Rows 0–9 each show a translated label, left-aligned and inset 5, and a score
                // right-aligned in the score part. The stored value is printed plus one, so a
                // stored 2 appears as "3".
                if (i == 0)
                {
                    //Haltung
                    zelleText = mLangProvider.GetText("Text336");
                    Font fontLittleText = null;
                    // The loop stops at 5 pt (condition > 4). A label that is still too wide at 5
                    // pt is drawn at 5 pt anyway.
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        // The 5-unit allowance matches the 5-unit left inset used when the label
                        // is drawn.
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left+5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Invariant culture keeps the digits the same on every locale.
                    zelleText = (analyse.Posture + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        // The score must fit the score part minus 2, which matches the 2-unit
                        // right inset used when it is drawn.
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    // Right alignment: x = column left + column width - text width - 2, so the
                    // last digit ends 2 units from the column edge.
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 1)
                {
                    //Nullpunkt
                    zelleText = mLangProvider.GetText("Text340");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Same label and score pattern, here for the row showing `ZeroPoint` plus one.
                    zelleText = (analyse.ZeroPoint + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 2)
                {
                    //Visierbild
                    zelleText = mLangProvider.GetText("Text338");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Same pattern for `EntryOnTheTarget` plus one.
                    zelleText = (analyse.EntryOnTheTarget + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 3)
                {
                    //Zielen
                    zelleText = mLangProvider.GetText("Text339");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Same pattern for `Aim` plus one.
                    zelleText = (analyse.Aim + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 4)
                {
                    //Schusspause
                    zelleText = mLangProvider.GetText("Text341");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Same pattern for `ShutterTrigger` plus one.
                    zelleText = (analyse.ShutterTrigger + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 5)
                {
                    //Nachhalten
                    zelleText = mLangProvider.GetText("Text342");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Same pattern for `FollowThrough` plus one.
                    zelleText = (analyse.FollowThrough + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 6)
                {
                    //Rhythmus
                    zelleText = mLangProvider.GetText("Text343");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Same pattern for `Rhythm` plus one.
                    zelleText = (analyse.Rhythm + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 7)
                {
                    //Kondition
                    zelleText = mLangProvider.GetText("Text334");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Same pattern for `Fitness` plus one.
                    zelleText = (analyse.Fitness + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 8)
                {
                    //Konzentration
                    zelleText = mLangProvider.GetText("Text335");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Same pattern for `Concentration` plus one.
                    zelleText = (analyse.Concentration + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 9)
                {
                    //Entspannung
                    zelleText = mLangProvider.GetText("Text337");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Same pattern for `Relaxation` plus one.
                    zelleText = (analyse.Relaxation + 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                else if (i == 10)
                {
                    //Gesamt
                    zelleText = mLangProvider.GetText("Text344");
                    Font fontLittleText = null;
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        // The total row uses bold for its label and its value, unlike rows 0–9.
                        fontLittleText = new Font("Arial", fontSize, FontStyle.Bold);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyse - 5)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)left + 5,
                                              lastypos + (hoeheZeile - strSize.Height) / 2);

                    // Adds the ten scores as printed, each stored value plus one, so the result
                    // matches the numbers shown in rows 0–9.
                    int sum = analyse.Aim + 1;
                    sum += analyse.Concentration + 1;
                    sum += analyse.Fitness + 1;
                    sum += analyse.FollowThrough + 1;
                    sum += analyse.Posture + 1;
                    sum += analyse.Relaxation + 1;
                    sum += analyse.Rhythm + 1;
                    sum += analyse.ShutterTrigger + 1;
                    sum += analyse.ZeroPoint + 1;
                    sum += analyse.EntryOnTheTarget + 1;

                    // The mean of the ten scores, rounded to one decimal. Example: a sum of 37
                    // prints "3.7". A whole-number mean such as 30 / 10 prints "3" without ".0",
                    // because no suffix is appended here.
                    zelleText = Math.Round((sum/10.0), 1).ToString(CultureInfo.InvariantCulture);
                    for (int fontSize = 8; fontSize > 4; fontSize--)
                    {
                        fontLittleText = new Font("Arial", fontSize, FontStyle.Bold);
                        strSize = e.Graphics.MeasureString(zelleText, fontLittleText);
                        if (strSize.Width <= BreiteAnalyseZiel - 2)
                        {
                            break;
                        }
                    }
                    e.Graphics.DrawString(zelleText, fontLittleText, Brushes.Black,
                                              (float)(left + BreiteAnalyse - strSize.Width - 2),
                                              lastypos + (hoeheZeile - strSize.Height) / 2);
                }
                // Moves to the comment column. It is only written to when i is 0.
                left = left + BreiteAnalyse;

                if (i == 0)
                {
                    // Conclusions follow the same steps as the targets: split on CRLF, drop blank
                    // lines, and fit to the widest line. The width limit here is the comment
                    // column.
                    string[] strArray = analyse.Conclutions.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    if (strArray.Count() > 0)
                    {
                        int maxLength = strArray.Max(n => n.Length);
                        string biggestLine = strArray.First(n => n.Length == maxLength);

                        biggestLine = biggestLine.Replace("\r\n", "");

                        Font fontLittleText = new Font("Arial", 8, FontStyle.Bold);
                        for (int fontSize = 8; fontSize > 1; fontSize--)
                        {
                            fontLittleText = new Font("Arial", fontSize, FontStyle.Bold);
                            strSize = e.Graphics.MeasureString(biggestLine, fontLittleText);
                            if (strSize.Width <= BreiteKommentar)
                            {
                                break;
                            }
                        }
                        int textLine = 0;
                        foreach (string str in strArray)
                        {
                            e.Graphics.DrawString(str.Replace("\r\n", ""), fontLittleText, Brushes.Black,
                                                     (float)left + 2,
                                                     (float)(lastypos + hoeheZeile * textLine + (hoeheZeile - strSize.Height) / 2));
                            textLine++;
                        }
                    }
                }

            }
            // A gray frame as wide as the label part of the analysis column, covering all 11 rows.
            // Its right edge draws the divider between labels and scores.
            left = (e.MarginBounds.Left - 50)+BreiteEntfernung;
            e.Graphics.DrawRectangle(pen, (float)left, startTabelle, (float)BreiteAnalyseWert, (float)hoeheZeile * 11);
            // From here on the frames are black, so the outer edges cover the gray row borders.
            pen.Brush = Brushes.Black;

            left = (e.MarginBounds.Left - 50) + BreiteEntfernung;
            // A black frame around the whole analysis column for all body rows.
            e.Graphics.DrawRectangle(pen, (float)left, startTabelle, (float)BreiteAnalyse, (float)hoeheZeile * 11);

            left = (e.MarginBounds.Left - 50);
            // A black frame around all three columns and all 11 body rows, closing the first and
            // comment columns, which have no per-row borders.
            e.Graphics.DrawRectangle(pen, (float)left, startTabelle, (float)(BreiteEntfernung + BreiteAnalyse + BreiteKommentar), (float)hoeheZeile * 11);
        }

        /// <summary>
        /// Writes the summary for one series of bars below the chart. Text to the right is aligned
        /// to the series end: `anzahl` bars when `shotCount` equals the number of shots, otherwise
        /// `shotCount` bars. Text to the left starts at the series' first bar. It draws the series
        /// sum, enclosing diameter, total with inner tens, elapsed time, and sight and tunnel
        /// details with their images, then returns the bottom y of the last line.
        /// </summary>
        private int AddSerialTotalSum(PrintPageEventArgs e, List<ElementTrace> shots, double serialSum,
                                      int totalSum, int innerTen, double timeSum, List<Utilities.Point> shotList,
                                      double fontSizeXAchse, int shotCount, double xLeftMax, double xLeftMaxMargin,
                                      double anzahl, double barWidth, SizeF formatYAchse, int top, SizeF formatXAchse,
                                      int lastypos, SerieDiaryData diary)
        {
            //Mehrfachzeilenabstand
            int lineDistance = (int) Math.Round((barWidth*10)*0.9,0);

            //Abstand rechts
            int distanceRight = 2;
            // `lineDistance` is 90% of ten bar widths, so barWidth 20 gives 180. The font tries
            // sizes from half of that (90) down to 3 until the sample "100 - 10x" is narrower than
            // half of `lineDistance`. If the half is 2 or less, the loop does not run and the
            // x-axis font size is used. `formatXAchse` is overwritten here, which shifts every
            // later y offset.
            string strSum = "100 - 10x";
            Font boxFont = new Font("Arial", (float) fontSizeXAchse, FontStyle.Bold);
            for (int i = (lineDistance/2); i > 2; i--)
            {
                boxFont = new Font(boxFont.FontFamily, i, FontStyle.Bold);
                formatXAchse = e.Graphics.MeasureString(strSum, boxFont);
                if (formatXAchse.Width < lineDistance/2)
                {
                    break;
                }
            }

            // Invariant formatting with ".0" added to whole numbers, so 98 prints "98.0" while
            // 98.5 is left as it is.
            strSum = serialSum.ToString(CultureInfo.InvariantCulture);
            if (strSum.IndexOf('.') == -1)
                strSum += ".0";

            SizeF size = e.Graphics.MeasureString(strSum, boxFont);
            float left = 0;
            float top1;

            // The end of the series is the chart origin plus bar count times bar width.
            // Subtracting the text width and a 2-unit gap right-aligns the sum there.
            if (shotCount == shots.Count)
            {
                left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float)
                       (anzahl*barWidth) - size.Width - distanceRight;
            }
            else
            {
                left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float)
                       (shotCount*barWidth) - size.Width - distanceRight;
            }
            // The first text line is below the chart: the y-axis label height times (top - 1),
            // plus part of one more label height, the x-axis label height and `lineDistance`.
            top1 = (float) (lastypos + distanceRight + formatYAchse.Height*(top - 1) +
                   formatYAchse.Height/2.5 + formatXAchse.Height + lineDistance);
            
            e.Graphics.DrawString(strSum, boxFont, Brushes.Black, left, top1);

            // Runs the smallest-circle routine on a new list built from `shotList`. The value it
            // writes into `durchmesser` is doubled and rounded to one decimal: 4.37 becomes 8.74,
            // then 8.7, printed as "Ø 8.7mm".
            double durchmesser = 0.0;
            Utilities.Point center = new Utilities.Point(0, 0);
            Utilities.SmallestCircle smallestCircle = new SmallestCircle();
            smallestCircle.Calc(shotList.ToList(), ref center, ref durchmesser);
            durchmesser = Math.Round(durchmesser*2, 1);
            strSum = durchmesser.ToString(CultureInfo.InvariantCulture);
            if (strSum.IndexOf('.') == -1)
                strSum += ".0";
            strSum = "Ø " + strSum + "mm";
            size = e.Graphics.MeasureString(strSum, boxFont);

            // The diameter is right-aligned at the same series end, one text line lower than the
            // sum.
            if (shotCount == shots.Count)
            {
                left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float)
                       (anzahl*barWidth) - size.Width - distanceRight;
            }
            else
            {
                left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float)
                       (shotCount*barWidth) - size.Width - distanceRight;
            }
            top1 = (float) (lastypos + distanceRight + formatYAchse.Height*(top - 1) +
                   formatYAchse.Height/3 + formatXAchse.Height + size.Height + lineDistance);
            e.Graphics.DrawString(strSum, boxFont, Brushes.Black, left, top1);

            // The total and the inner-ten count, for example "95 - 3x". This text is left-aligned
            // at the series start.
            strSum = totalSum.ToString(CultureInfo.InvariantCulture) + " - " + innerTen + "x";
            size = e.Graphics.MeasureString(strSum, boxFont);
            // Finds the first bar of the current ten-shot series. A shotCount of 23 gives 20, and
            // an exact multiple such as 20 gives 10, so the series ending at bar 20 starts at bar
            // 10.
            int serieCount = 0;
            if (shotCount%10 == 0)
            {
                serieCount = ((int) (shotCount/10d) - 1)*10;
            }
            else
            {
                serieCount = ((int) (shotCount/10d))*10;
            }

            left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin +
                   (float) (serieCount*barWidth) + distanceRight;
            top1 = (float) (lastypos + distanceRight + formatYAchse.Height*(top - 1) +
                   formatYAchse.Height/2.5 + formatXAchse.Height + lineDistance);
            e.Graphics.DrawString(strSum, boxFont, Brushes.Black, left, top1);

            // The milliseconds are added to a fixed midnight and only the time of day is
            // formatted. 754000 ms prints "12:34", and with one hour or more "HH:mm:ss" is used.
            // The day part is never printed, so 25 hours shows as 01:00:00.
            DateTime time = new DateTime(1977, 1, 1, 0, 0, 0);
            time = time.AddMilliseconds(timeSum);

            strSum = time.Hour > 0 ? time.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : time.ToString("mm:ss", CultureInfo.InvariantCulture);

            left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin +
                   (float) (serieCount*barWidth) + distanceRight;

            top1 = (float) (lastypos + distanceRight + formatYAchse.Height*(top - 1) +
                   formatYAchse.Height/3 + formatXAchse.Height + size.Height + lineDistance);
            e.Graphics.DrawString(strSum, boxFont, Brushes.Black, left, top1);

            // A translated label with a diameter sign, left-aligned on the third line. The two
            // images are placed to its right.
            strSum = "Ø " + mLangProvider.GetText("Text71");
            size = e.Graphics.MeasureString(strSum, boxFont);

            left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin +
                   (float) (serieCount*barWidth) + distanceRight;
            top1 = (float) (lastypos + distanceRight + formatYAchse.Height*(top - 1) +
                   formatYAchse.Height/2.5 + formatXAchse.Height + size.Height*2 + lineDistance);
            e.Graphics.DrawString(strSum, boxFont, Brushes.Black, left, top1);

            // The first image is a square as wide as the text height, right-aligned at the series
            // end with a 4-unit gap plus the 2-unit margin.
            if (shotCount == shots.Count)
            {
                left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float)
                       (anzahl*barWidth) - size.Height - 4 - distanceRight;
            }
            else
            {
                left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float)
                       (shotCount*barWidth) - size.Height - 4 - distanceRight;
            }

            top1 = (float) (lastypos + distanceRight + formatYAchse.Height*(top - 1) +
                   formatYAchse.Height/2.5 + formatXAchse.Height + size.Height*2 + lineDistance);

            //Abbildung
            var images = GetImages("Filter");
            // The filter image is chosen from the "Filter" set by `diary.SightColor`.
            Image img = GetImage(images[diary.SightColor]);
            e.Graphics.DrawImage(img, left, top1, (int) size.Height, (int) size.Height);

            if (shotCount == shots.Count)
            {
                // The "Poly" image sits one image width and another 4-unit gap further left, so
                // the two images stand side by side.
                left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float)
                       (anzahl*barWidth) - size.Height*2f - 4 - 4 - distanceRight;
            }
            else
            {
                left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float)
                       (shotCount*barWidth) - size.Height*2f - 4 - 4 - distanceRight;
            }

            var images1 = GetImages("Poly");
            img = GetImage(images1[diary.SightPoly]);
            e.Graphics.DrawImage(img, left, top1, (int) size.Height, (int) size.Height);

            float pos;
            if (shotCount == shots.Count)
            {
                // `pos` is the series end and `pos1` the series start. `pos2` is their midpoint,
                // and the sight and tunnel diameter strings are centred on it.
                pos = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin +
                      (float) (anzahl*barWidth) - distanceRight;
            }
            else
            {
                pos = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin +
                      (float) (shotCount*barWidth) - distanceRight;
            }

            float pos1 = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float) (serieCount*barWidth) + distanceRight;
            float pos2 = pos1 + ((pos - pos1)/2);

            // The sight diameter text is centred on the midpoint, on the same line as the images.
            strSum = diary.SightDiameter;
            size = e.Graphics.MeasureString(strSum, boxFont);
            pos1 = pos2 - size.Width/2;

            top1 = (float) (lastypos + distanceRight + formatYAchse.Height*(top - 1) +
                   formatYAchse.Height/2.5 + formatXAchse.Height + size.Height*2 + lineDistance);
            e.Graphics.DrawString(strSum, boxFont, Brushes.Black, pos1, top1);

            // The tunnel diameter is centred one line lower, on the fourth line.
            strSum = diary.TunnelDiameter;
            size = e.Graphics.MeasureString(strSum, boxFont);
            pos1 = pos2 - size.Width/2;

            top1 = (float) (lastypos + distanceRight + formatYAchse.Height*(top - 1) +
                   formatYAchse.Height/2.5 + formatXAchse.Height + size.Height*3 + lineDistance);
            e.Graphics.DrawString(strSum, boxFont, Brushes.Black, pos1, top1);

            // A second translated label with a diameter sign, left-aligned on the fourth line. It
            // is paired with the tunnel color image at the right end.
            strSum = "Ø " + mLangProvider.GetText("Text349");
            size = e.Graphics.MeasureString(strSum, boxFont);
            left = e.MarginBounds.Left - 50 + (float) xLeftMax + (float) xLeftMaxMargin + (float) (serieCount * barWidth) + distanceRight;
            top1 = (float) (lastypos + distanceRight + formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5 + formatXAchse.Height + size.Height * 3 + lineDistance);
            e.Graphics.DrawString(strSum, boxFont, Brushes.Black, left, top1);

            if (shotCount == shots.Count)
                left = e.MarginBounds.Left - 50 + (float)xLeftMax + (float)xLeftMaxMargin + (float)(anzahl * barWidth) - size.Height - 4 - distanceRight;
            else
                left = e.MarginBounds.Left - 50 + (float)xLeftMax + (float)xLeftMaxMargin + (float)(shotCount * barWidth) - size.Height - 4 - distanceRight;

            // Uses the same "Filter" set as the sight image, selected by `diary.TunnelColor`.
            img = GetImage(images[diary.TunnelColor]);
            e.Graphics.DrawImage(img, left, top1, (int)size.Height, (int)size.Height);

            // The bottom of the fourth line, so the caller can place the next content below this
            // block.
            return (int) (top1 + size.Height);
        }

        /// <summary>
        /// Draws a blue polyline with one point per trend value. x is the centre of bar i (origin +
        /// i * barWidth + barWidth / 2). y moves up from `lastypos + middleY` by `yHeight` for
        /// every tenth above `middle`, and down for values below it.
        /// </summary>
        private void AddTrendLine(PrintPageEventArgs e, List<ElementTrace> shots, double middle,
                                  double yHeight, double xLeftMax,
                                  double xLeftMaxMargin, double barWidth, double middleY, int lastypos)
        {
            var trend = CalcTrendShots(shots);
            // Nothing is drawn unless there are at least two values, because a polyline needs two
            // points. An empty or one-shot list leaves the chart as it is.
            if (trend.Count > 1)
            {
                Pen pen = new Pen(Brushes.Blue);

                pen.DashOffset = 5;
                List<PointF> listPoints = new List<PointF>();
                int i = 0;
                foreach (var o in trend)
                {
                    double doubleValue = (double)o;
                    // The deviation in tenths. Example: a trend value of 9.7 with middle 9.0 gives
                    // 0.7 * 10 = 7, so the point sits 7 * yHeight above the middle line.
                    int x1 = (int)(Math.Round(doubleValue - middle, 1) * 10);
                    double wert1 = yHeight * x1;

                    listPoints.Add(new PointF((float)(e.MarginBounds.Left - 50 + xLeftMax + xLeftMaxMargin + i * barWidth + barWidth / 2), (float)(lastypos + middleY - wert1)));
                    i++;
                }
                e.Graphics.DrawLines(pen, listPoints.ToArray());
            }
        }

        /// <summary>
        /// Returns one rounded moving average per shot, over that shot and up to four before it.
        /// Example: the values 10, 9, 8, 7, 6, 5 give 10, 9.5, 9, 8.5, 8, 7. An empty list gives an
        /// empty result.
        /// </summary>
        private List<double> CalcTrendShots(List<ElementTrace> shots)
        {
            // The target type and caliber are read once per call and used for every shot that has
            // no stored result.
            Target type = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Kaliber kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

            List<double> trend = new List<double>();
            List<double> last5 = new List<double>();
            foreach (var shot in shots)
            {
                // A result stored on `AnlagenShot` takes priority. Otherwise the value is worked
                // out from the shot's X/Y position for the current target type and caliber.
                var result = shot.AnlagenShot != null
                                 ? shot.AnlagenShot.Result
                                 : Calc.getSchusswert(new System.Drawing.PointF((float)shot.X, (float)shot.Y), type, kaliber);
                last5.Add(result);

                // The average is taken after the new value is added, so the first shots average
                // over fewer than five values.
                trend.Add(Math.Round((last5.Sum()/last5.Count), 1));

                // The oldest value is dropped after averaging, which leaves four in the window.
                // The next shot brings it back to five, so no average ever covers more than five
                // shots.
                if (last5.Count == 5)
                    last5.Remove(last5.First());
            }
            return trend;
        }
    }
}
