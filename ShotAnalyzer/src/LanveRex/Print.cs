/*
 * Prints the activation text for an unlicensed product on one page, with a logo, the current date,
 * a header and the message. PrintUserDoc stores the message and the logo resource name in fields
 * and shows the printer dialog. Only after OK does it create the string formats and font that
 * PrintPageEvent draws with, so printing depends on that setup having run first. Dispose releases
 * those formats and the font.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System;
using System.Reflection;
using System.IO;

namespace LanveRex
{
    class Print : IDisposable
    {
        #region Private Fields (6)

        private string msg;
        /// <summary>
        /// This is a manifest resource name in the executing assembly, not a file path, because
        /// PrintPageEvent passes it to GetManifestResourceStream.
        /// </summary>
        private string m_logoimagepath;
        private Rectangle m_destRect;
        private StringFormat m_strFormatNear;
        private StringFormat m_strFormatCenter;
        private Font m_printFont;

        #endregion Private Fields

        #region Methods (4)

        // Public Methods (1)

        /// <summary>
        /// Druckt die Aktivierungsdaten aus,wenn die betreffende Anwendung nicht lizensiert wurde.
        /// </summary>
        /// <param name="print_msg">Zeichenkette, die den auszudruckenden Text enthält</param>
        /// <param name="logoimagepath">Pfad zum zu druckenden Logo der Anwendung</param>
        public bool PrintUserDoc(string print_msg, String logoimagepath)
        {
            // Any exception gives false, including one thrown while the page is drawn; a cancelled
            // dialog still returns true.
            try
            {
                msg = print_msg;
                m_logoimagepath = logoimagepath;
                PrintDocument pd = new PrintDocument();

                pd.PrintPage += new PrintPageEventHandler(PrintPageEvent);
                PrintDialog printdlg = new PrintDialog();

                printdlg.UseEXDialog = true;

                printdlg.Document = pd;
                printdlg.Document.DocumentName = "ProduktFreischalten";
                if (printdlg.ShowDialog() == DialogResult.OK)
                {
                    m_strFormatNear = new StringFormat();
                    m_strFormatNear.Alignment = StringAlignment.Near;

                    m_strFormatCenter = new StringFormat();
                    m_strFormatCenter.Alignment = StringAlignment.Center;

                    m_printFont = new Font("Arial", 12, FontStyle.Regular);

                    // Raises PrintPage for the page. HasMorePages is never set, so exactly one
                    // page is printed.
                    pd.Print();
                }

            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }

        // Private Methods (2)

        private void PrintPageEvent(object sender, PrintPageEventArgs e)
        {

            Size imageSize = e.PageSettings.PrintableArea.Size.ToSize();

            // PrintableArea is in hundredths of an inch. Removing 120 from the width and shifting
            // the origin by 60 leaves 60 on each side; for example, a width of 800 gives a
            // rectangle from X+60 to X+740.
            imageSize.Width = imageSize.Width - 120;

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Point imagePosition = new Point(Convert.ToInt32(e.PageSettings.PrintableArea.X) + 60,
                                            Convert.ToInt32(e.PageSettings.PrintableArea.Y) + 60);

            // The rectangle is rebuilt on every page call, so the Y shift applied further down
            // never builds up.
            m_destRect = new System.Drawing.Rectangle(imagePosition, imageSize);

            Assembly m_Assembly;

            m_Assembly = Assembly.GetExecutingAssembly();

            Stream imageStream;

            imageStream =
                m_Assembly.GetManifestResourceStream(m_logoimagepath);

            System.Drawing.Image image;

            // If the resource name matches nothing, imageStream is null and FromStream throws.
            image = System.Drawing.Image.FromStream(imageStream);

            // The logo is drawn at a fixed position and size, independent of the printable area.
            e.Graphics.DrawImage(image, 40, 80, 150, 37);


            //X Position Druckdatum
            Font printdatefont;

            printdatefont = new Font("Arial", 8,
                FontStyle.Regular);

            // Three line breaks move the date below the header. Under centre alignment, the
            // leading spaces push it toward the right.
            string msgDatum =
             Environment.NewLine + Environment.NewLine + Environment.NewLine + "                                                                                                                                                                         " + DateTime.Now.Date.ToLongDateString();

            e.Graphics.DrawString(msgDatum, printdatefont,
                Brushes.DarkGray, m_destRect, m_strFormatCenter);



            //Titelschrift
            Font headerfont;

            headerfont = new Font("Arial", 18,
              FontStyle.Bold);

            string msgHeader = "Produkt freischalten";

            e.Graphics.DrawString(msgHeader, headerfont,
                 Brushes.Black, m_destRect, m_strFormatCenter);

            //Waagerechte Trennlinie
            e.Graphics.DrawLine(new Pen(Brushes.Lavender), new Point(50, 115), new Point(750, 115));
            
            //X Pos-Wert in Linie schreiben
            m_destRect.Y = m_destRect.Y + 150;

            // Y was moved down by 150, so the message starts below the header and below the
            // separator drawn at y 115.
            e.Graphics.DrawString(msg, m_printFont,
               Brushes.Black, m_destRect, m_strFormatNear);


        }

        #endregion Methods 

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only managed objects are held, so nothing happens when disposing is false. Nulling
            // the fields makes a second Dispose do nothing.
            if (disposing)
            {
                if (m_strFormatCenter != null)
                {
                    m_strFormatCenter.Dispose();
                    m_strFormatCenter = null;
                }

                if (m_strFormatNear != null)
                {
                    m_strFormatNear.Dispose();
                    m_strFormatNear = null;
                }

                if (m_printFont != null)
                {
                    m_printFont.Dispose();
                    m_printFont = null;
                }
            }
        }

        #endregion
    }
}
