/*
 * Prints a registration message on a printer the user chooses, under an embedded logo, a date and
 * a title. PrintUserDoc stores the message and the resource name in fields and shows the print
 * dialog. Only if the user confirms does it create the shared formats and body font and call
 * Print, which raises PrintPageEvent to lay out the page from those fields. An exception inside
 * the try block makes PrintUserDoc return false, while a cancelled dialog still returns true.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Registration
{
    internal class Print : IDisposable
    {
        /// <summary>
        /// Set by PrintUserDoc before printing and read by the page handler; m_logoimagepath is
        /// looked up as a manifest resource name in the executing assembly.
        /// </summary>
        String msg;
        String m_logoimagepath;

        Rectangle m_destRect;        
        StringFormat m_strFormatNear;        
        StringFormat m_strFormatCenter;
        Font m_printFont;

        public Boolean PrintUserDoc(String print_msg, String logoimagepath)
        {
            try
            {
                msg = print_msg;
                m_logoimagepath =logoimagepath;
               PrintDocument pd = new PrintDocument();
                pd.PrintPage += new PrintPageEventHandler(PrintPageEvent);

                PrintDialog printDialog = new PrintDialog();
                printDialog.UseEXDialog = true;
                printDialog.Document = pd;
                printDialog.Document.DocumentName = "ProduktFreischalten";
                // The formats and font are created only after OK, so after a cancel they stay null
                // and Dispose skips them.
                if (printDialog.ShowDialog() == DialogResult.OK)
                {
                    m_strFormatNear = new StringFormat();
                    m_strFormatNear.Alignment = StringAlignment.Near;

                    m_strFormatCenter = new StringFormat();
                    m_strFormatCenter.Alignment = StringAlignment.Center;

                    m_printFont = new Font("Arial", 12, FontStyle.Regular);

                    pd.Print();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void PrintPageEvent(Object sender, PrintPageEventArgs e)
        {            
            // PrintableArea is in hundredths of an inch, so a width of 800 becomes a rectangle 680
            // wide starting at X+60, a 60-unit margin on each side.
            System.Drawing.Size size = e.PageSettings.PrintableArea.Size.ToSize();
            size.Width -= 120;            

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            Point m_destPoint = new Point(Convert.ToInt32(e.PageSettings.PrintableArea.X) + 60, Convert.ToInt32(e.PageSettings.PrintableArea.Y) + 60);
            m_destRect = new Rectangle(m_destPoint, size);
            
            Image logoImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(m_logoimagepath));
            // The logo uses fixed page coordinates, not the printable-area offset used for the
            // text rectangle.
            e.Graphics.DrawImage(logoImage, 40, 80, 150, 37);

            Font printFont = new Font("Arial", 8, FontStyle.Regular);
            // The leading newlines and spaces push the date down and to the right inside the
            // centered rectangle, clear of the title.
            String strDate = Environment.NewLine + Environment.NewLine + Environment.NewLine + "                                                                                                                                                                         " + DateTime.Now.JustNow().Date.ToLongDateString();

            e.Graphics.DrawString(strDate, printFont, Brushes.DarkGray, m_destRect, m_strFormatCenter);

            Font drawFont = new Font("Arial", 18, FontStyle.Bold);
            String title = "Produkt freischalten";
            e.Graphics.DrawString(title, drawFont, Brushes.Black, m_destRect, m_strFormatCenter);
            Pen pen = new Pen(Brushes.Lavender);
            e.Graphics.DrawLine(pen, new Point(50,115), new Point(750,115));
            // Moves the body 150 units down so it starts below the title and the rule drawn at
            // y=115.
            m_destRect.Y += 150;
            // HasMorePages is never set, so the document ends after this single page.
            e.Graphics.DrawString(msg, m_printFont, Brushes.Black, m_destRect, m_strFormatNear);
            
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only the managed cleanup when called from Dispose, and nulls each field so that a
        /// second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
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
     }
}
