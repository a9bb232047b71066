/*
 * Draws the header and footer of a printed shot report onto the graphics surface passed in with a
 * PrintPageEventArgs. PrintHeader puts the shooter name and discipline on the left and the date
 * and session time on the right. Between them it lays out six equal diary columns (temperature,
 * weather, wind, light, condition, ammunition), each a small label above a value text or a 22-unit
 * icon taken from the active diary configuration. PrintFooter draws a rule at the bottom margin
 * with a page label and the first shot's timestamp. Both widen the printed band 50 units past each
 * side of MarginBounds and read their data from class fields, not from parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Imaging;
using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public partial class PrintProvider : BaseProvider, IDisposable
    {
        /// <summary>
        /// Reads mShooter, mTargetTyp, mStarteTime, mEndTime, mLangProvider and the current diary
        /// configuration, so these must be set before a page is printed. It returns the same
        /// event-args object it was given.
        /// </summary>
        private System.Drawing.Printing.PrintPageEventArgs PrintHeader(System.Drawing.Printing.PrintPageEventArgs e)
        {
            string mystring = string.Empty;
            Graphics g = e.Graphics;
            Pen blackPen = new Pen(Brushes.Black, 1);
            // A fixed rule at y = 87 sits below both header text rows. Row one is drawn at 65 - 10
            // - 3 = 52 and row two at 80 - 10 - 3 = 67, because boldHeading.Size is 10.
            g.DrawLine(blackPen, new Point(e.MarginBounds.Left - 50, 87), new Point(e.MarginBounds.Right + 50, 87));

            Font boldHeading = new Font("Arial", 10, FontStyle.Regular);
            Font fontFooter = new Font("Arial", 6, FontStyle.Regular);
            SizeF size;
            String headingText;

            //Schütze
            if (mShooter != null)
            {
                // If mShooter is null, mystring stays empty, so shooterName is empty and only the
                // discipline text sets the width of the left column.
                mystring = mShooter.Vorname;
                if (mShooter.Nachname != null)
                {
                    mystring = mystring + " " + mShooter.Nachname;
                }
                e.Graphics.DrawString(mystring, boldHeading, Brushes.Black, e.MarginBounds.Left - 50, 65 - boldHeading.Size - 3);
            }

            string mystring1 = "";

            // Only KindOfTarget is set on this object before it is passed on to look up the
            // displayed discipline name.
            var Discipline = new Dicipline();
            Discipline.KindOfTarget = mTargetTyp;
            mystring1 = DisziplinProvider.GetDisziplinName(Discipline);

            e.Graphics.DrawString(mystring1, boldHeading, Brushes.Black, e.MarginBounds.Left - 50, 80 - boldHeading.Size - 3);

            // Captured here because mystring is reused for the date and time lines below.
            string shooterName = mystring;

            // Datum
            mystring = mStarteTime.ToString("dd.MM.yyyy");
            size = e.Graphics.MeasureString(mystring, boldHeading);
            // Right-aligned: the text's right edge lands on MarginBounds.Right + 50.
            e.Graphics.DrawString(mystring, boldHeading, Brushes.Black, e.MarginBounds.Right + 50 - size.Width, 65 - boldHeading.Size - 3);

            // Zeit
            mystring = mLangProvider.GetText("Text314") + ": " + mStarteTime.ToString("HH:mm") + "h - " + mEndTime.ToString("HH:mm") + "h";
            size = e.Graphics.MeasureString(mystring, boldHeading);
            e.Graphics.DrawString(mystring, boldHeading, Brushes.Black, e.MarginBounds.Right + 50 - size.Width, 80 - boldHeading.Size - 3);


            //Berechnung der Spaltenbreite
            float ColWidthSchuetze = e.Graphics.MeasureString(shooterName, boldHeading).Width;
            // By this point mystring holds the time line, not the date, so the right column width
            // comes from the time text.
            float ColWidthDisziplin = e.Graphics.MeasureString(mystring1, boldHeading).Width;
            float ColWidthZeit = e.Graphics.MeasureString(mystring, boldHeading).Width;
            float ColWidthFirst = ColWidthSchuetze > ColWidthDisziplin ? ColWidthSchuetze : ColWidthDisziplin;
            float ColWidthLast = ColWidthZeit;
            // The middle area is the full band minus both text columns. For example, margins
            // 100..750 give a band of 50..800 (750 wide). With a left column of 120 and a right
            // column of 150, 480 remains, and 480 / 6 = 80 per diary column.
            float ColWidthBereich = e.MarginBounds.Right + 50 - (e.MarginBounds.Left - 50) - ColWidthFirst - ColWidthLast;





            // Tagebuch
            float ColWidth = ColWidthBereich / 6;

            DiaryConfig config = ConfigurationProvider.ActualConfig.Diary;

            //Temperatur
            string theString = mLangProvider.GetText("Text333");
            SizeF theStrength = e.Graphics.MeasureString(theString, fontFooter);
            float theWith = theStrength.Width;
            // The first diary column starts right after the left text column. ColPos advances by
            // ColWidth after each of the six columns.
            float ColPos = e.MarginBounds.Left - 50 + ColWidthFirst;
            // Labels are centred in their column and share the top text row (y = 52).
            e.Graphics.DrawString(theString, fontFooter, Brushes.Black, (ColPos) + (ColWidth - theWith) / 2, 65 - boldHeading.Size - 3);
            theString = config.Temperatur.ToString() + "°C";
            Font theFont = new Font("Arial", 10, FontStyle.Regular);
            // Tries font sizes 10 down to 5 and stops at the first whose measured text height fits
            // the value band: boldHeading.Height plus the height difference between boldHeading
            // and fontFooter. If no size fits, theFont is left at size 5.
            for (int i = 10; i > 4; i--)
            {
                theFont = new Font("Arial", i, FontStyle.Regular);
                theStrength = e.Graphics.MeasureString(theString, theFont);
                if (theStrength.Height <= boldHeading.Height + (boldHeading.Height - fontFooter.Height)) //sollte in eine Zeile passen
                {
                    break;
                }
            }
            theStrength = e.Graphics.MeasureString(theString, theFont);
            theWith = theStrength.Width;
            // The value band starts at 65 - 10 + 6 = 61, under the small label. The text is pushed
            // down by half of the leftover band height, so it is centred vertically in the band.
            e.Graphics.DrawString(theString, theFont, Brushes.Black, ColPos + (ColWidth - theWith) / 2, 65 - boldHeading.Size + fontFooter.Size + (boldHeading.Height + (boldHeading.Height - fontFooter.Height) - theStrength.Height) / 2);


            ColPos += ColWidth;

            //Wetter
            theString = mLangProvider.GetText("Text329");
            theStrength = e.Graphics.MeasureString(theString, fontFooter);
            theWith = theStrength.Width;
            e.Graphics.DrawString(theString, fontFooter, Brushes.Black, (ColPos) + (ColWidth - theWith) / 2, 65 - boldHeading.Size - 3);

            // The weather setting is used as an index into the image list. A value outside the
            // list's range throws ArgumentOutOfRangeException.
            List<string> theImgLst = GetImages("Weather");
            BitmapImage theImgBrush = GetPicture(theImgLst[config.Weather]);
            Bitmap theBitmap = BitmapFromSource(theImgBrush);
            Image theImage = GetImage(theImgLst[config.Weather]);
            Bitmap imageToDraw =
                new Bitmap(theBitmap.Width, theBitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            // The buffer bitmap and its Graphics are disposed once the icon has been copied to the
            // page.
            using (imageToDraw)
            using (Graphics g1 = Graphics.FromImage(imageToDraw))
            {
                System.Drawing.Imaging.ImageAttributes ImageAtt = new System.Drawing.Imaging.ImageAttributes();
                // The colour of the converted bitmap's top-left pixel is used as both the low and
                // high colour key, so that single colour becomes transparent when the icon is
                // drawn.
                ImageAtt.SetColorKey(theBitmap.GetPixel(0, 0), theBitmap.GetPixel(0, 0));
                // The whole source image is scaled into a 22×22 area at the buffer's top-left
                // corner. The rest of the buffer stays empty.
                g1.DrawImage(theImage, new Rectangle(0, 0, 22, 22), 0, 0, imageToDraw.Width,
                            imageToDraw.Height, GraphicsUnit.Pixel, ImageAtt);
                // The horizontal offset centres the 22-unit icon in its column. The icon's top is
                // aligned with the start of the value band (y = 61).
                e.Graphics.DrawImage(imageToDraw, ColPos + (ColWidth - 22) / 2, 65 - boldHeading.Size + fontFooter.Size);
            }

            ColPos += ColWidth;



            //Wind
            theString = mLangProvider.GetText("Text330");
            theStrength = e.Graphics.MeasureString(theString, fontFooter);
            theWith = theStrength.Width;
            e.Graphics.DrawString(theString, fontFooter, Brushes.Black, (ColPos) + (ColWidth - theWith) / 2, 65 - boldHeading.Size - 3);

            // Same steps as the weather column, using the wind image list and config.Wind as the
            // index.
            theImgLst = GetImages("Wind");
            theImgBrush = GetPicture(theImgLst[config.Wind]);
            theBitmap = BitmapFromSource(theImgBrush);
            theImage = GetImage(theImgLst[config.Wind]);
            imageToDraw =
                new Bitmap(theBitmap.Width, theBitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            using (imageToDraw)
            using (Graphics g1 = Graphics.FromImage(imageToDraw))
            {
                System.Drawing.Imaging.ImageAttributes ImageAtt = new System.Drawing.Imaging.ImageAttributes();
                ImageAtt.SetColorKey(theBitmap.GetPixel(0, 0), theBitmap.GetPixel(0, 0));
                g1.DrawImage(theImage, new Rectangle(0, 0, 22, 22), 0, 0, imageToDraw.Width,
                            imageToDraw.Height, GraphicsUnit.Pixel, ImageAtt);
                e.Graphics.DrawImage(imageToDraw, ColPos + (ColWidth - 22) / 2, 65 - boldHeading.Size + fontFooter.Size);
            }
            ColPos += ColWidth;

            //Licht
            theString = mLangProvider.GetText("Text332");
            theStrength = e.Graphics.MeasureString(theString, fontFooter);
            theWith = theStrength.Width;
            e.Graphics.DrawString(theString, fontFooter, Brushes.Black, (ColPos) + (ColWidth - theWith) / 2, 65 - boldHeading.Size - 3);

            // Same steps as the weather column, using the brightness image list and
            // config.Brightness as the index.
            theImgLst = GetImages("Brightness");
            theImgBrush = GetPicture(theImgLst[config.Brightness]);
            theBitmap = BitmapFromSource(theImgBrush);
            theImage = GetImage(theImgLst[config.Brightness]);
            imageToDraw =
                new Bitmap(theBitmap.Width, theBitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            using (imageToDraw)
            using (Graphics g1 = Graphics.FromImage(imageToDraw))
            {
                System.Drawing.Imaging.ImageAttributes ImageAtt = new System.Drawing.Imaging.ImageAttributes();
                ImageAtt.SetColorKey(theBitmap.GetPixel(0, 0), theBitmap.GetPixel(0, 0));
                g1.DrawImage(theImage, new Rectangle(0, 0, 22, 22), 0, 0, imageToDraw.Width,
                            imageToDraw.Height, GraphicsUnit.Pixel, ImageAtt);
                e.Graphics.DrawImage(imageToDraw, ColPos + (ColWidth - 22) / 2, 65 - boldHeading.Size + fontFooter.Size);
            }
            ColPos += ColWidth;

            //Verfassung
            theString = mLangProvider.GetText("Text331");
            theStrength = e.Graphics.MeasureString(theString, fontFooter);
            theWith = theStrength.Width;
            e.Graphics.DrawString(theString, fontFooter, Brushes.Black, (ColPos) + (ColWidth - theWith) / 2, 65 - boldHeading.Size - 3);

            // Same steps as the weather column, using the emotion image list and config.Emotion as
            // the index.
            theImgLst = GetImages("Emotion");
            theImgBrush = GetPicture(theImgLst[config.Emotion]);
            theBitmap = BitmapFromSource(theImgBrush);
            theImage = GetImage(theImgLst[config.Emotion]);
            imageToDraw =
                new Bitmap(theBitmap.Width, theBitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            using (imageToDraw)
            using (Graphics g1 = Graphics.FromImage(imageToDraw))
            {
                System.Drawing.Imaging.ImageAttributes ImageAtt = new System.Drawing.Imaging.ImageAttributes();
                ImageAtt.SetColorKey(theBitmap.GetPixel(0, 0), theBitmap.GetPixel(0, 0));
                g1.DrawImage(theImage, new Rectangle(0, 0, 22, 22), 0, 0, imageToDraw.Width,
                            imageToDraw.Height, GraphicsUnit.Pixel, ImageAtt);
                e.Graphics.DrawImage(imageToDraw, ColPos + (ColWidth - 22) / 2, 65 - boldHeading.Size + fontFooter.Size);
            }
            ColPos += ColWidth;

            //Munition
            theString = mLangProvider.GetText("Text348");
            float theWidth = e.Graphics.MeasureString(theString, fontFooter).Width;
            e.Graphics.DrawString(theString, fontFooter, Brushes.Black, (ColPos) + (ColWidth - theWidth) / 2, 65 - boldHeading.Size - 3);
            // The ammunition entry is free text, so it gets the same shrink-to-fit font search and
            // vertical centring as the temperature value.
            theString = config.Munition;
            theFont = new Font("Arial", 10, FontStyle.Regular);
            for (int i = 10; i > 4; i--)
            {
                theFont = new Font("Arial", i, FontStyle.Regular);
                theStrength = e.Graphics.MeasureString(theString, theFont);
                if (theStrength.Height <= boldHeading.Height + (boldHeading.Height - fontFooter.Height)) //sollte in eine Zeile passen
                {
                    break;
                }
            }
            theStrength = e.Graphics.MeasureString(theString, theFont);
            theWith = theStrength.Width;
            e.Graphics.DrawString(theString, theFont, Brushes.Black, ColPos + (ColWidth - theWith) / 2, 65 - boldHeading.Size + fontFooter.Size + (boldHeading.Height + (boldHeading.Height - fontFooter.Height) - theStrength.Height) / 2);
            // Leaves ColPos at the right edge of the sixth column, which is where the right text
            // column begins.
            ColPos += ColWidth;
            return e;
        }



        /// <summary>
        /// Reads mPageCounter and mFirstShotTime. The footer hangs below MarginBounds.Bottom, so it
        /// falls outside the margin area used for the page body.
        /// </summary>
        private void PrintFooter(System.Drawing.Printing.PrintPageEventArgs e)
        {
            Font fontFooter = new Font("Arial", 8, FontStyle.Regular);

            // The rule spans the same widened band as the header, from Left - 50 to Right + 50.
            e.Graphics.DrawLine(new Pen(Brushes.Black, 1),
                                             new Point(e.MarginBounds.Left - 50, e.MarginBounds.Bottom),
                                             new Point(e.MarginBounds.Right + 50, e.MarginBounds.Bottom));

            string mystring = mLangProvider.GetText("Text309") + " " + mPageCounter;
            SizeF stringSize = e.Graphics.MeasureString(mystring, fontFooter);
            // The x position is the margin midpoint minus the full text width, so the page label
            // ends at the centre of the page instead of being centred on it.
            e.Graphics.DrawString(mystring, fontFooter, Brushes.Black,
                                                e.MarginBounds.Left + (e.MarginBounds.Right - e.MarginBounds.Left) / 2
                                                    - stringSize.Width, (float)(e.MarginBounds.Bottom + 7));

            // The first shot's date and time are right-aligned to the band's right edge, on the
            // same baseline 7 units below the rule as the page label.
            mystring = mFirstShotTime.ToString("dd.MM.yyyy HH:mm:ss");
            stringSize = e.Graphics.MeasureString(mystring, fontFooter);
            e.Graphics.DrawString(mystring, fontFooter, Brushes.Black,
                                                e.MarginBounds.Right + 50 - stringSize.Width, (float)(e.MarginBounds.Bottom + 7));
        }
    }
}
