/*
 * Prepares shot series for printing and sends them either to a maximized preview window or, once a
 * printer dialog is confirmed, to the printer. Both entry points reset the same per-job state,
 * store their arguments in fields and sort each series into Wettkampf or Probe before wiring
 * printDoc_PrintPage to the document's PrintPage event. A series is sorted by the IsMatch flag of
 * its last shot whose Result is not -1. The helpers load pictures from the running program's WPF
 * resources and turn a WPF BitmapSource into a GDI+ Bitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Drawing;
using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// this class manages prints
    /// </summary>
    public partial class PrintProvider : BaseProvider, IDisposable
    {
        // format
        readonly StringFormat m_strFormatCenter = null;
        /// <summary>
        /// Built once in the constructor. Near aligns text to the start of its layout rectangle and
        /// Center centres it; only the horizontal alignment is set.
        /// </summary>
        readonly StringFormat m_strFormatNear = null;

        //# members shot number list
        private Dictionary<int, List<ElementTrace>> mShots;

        //# members config
        private Configuration mCfg;
        private BE.Enums.Target mTargetTyp;
        /// <summary>
        /// Positions into Probe and Wettkampf. Both entry points reset them to 0 so that every job
        /// starts at the first series.
        /// </summary>
        private int ProbeIndex = 0;
        private int WettkampfIndex = 0;
        private Shooter mShooter;

        /// <summary>
        /// A section whose print option is switched off in ActualConfig starts as true, so it
        /// counts as already printed. The diary flag always starts as true.
        /// </summary>
        private bool mIsShotsPrinted = false;
        private bool mIsChartPrinted = false;
        private bool mIsDiaryPrinted = false;

        /// <summary>
        /// mFirstShotTime is the time the job starts, not a shot time. mStarteTime and mEndTime
        /// come from the shots and keep their old values when the dictionary is empty.
        /// </summary>
        private DateTime mFirstShotTime;
        private DateTime mStarteTime;
        private DateTime mEndTime;
        /// <summary>
        /// Set back to 1 at the start of every job.
        /// </summary>
        private int mPageCounter = 1;

        /// <summary>
        /// These lists hold references to the caller's series lists, not copies. They are cleared
        /// at the start of each job.
        /// </summary>
        private List<List<ElementTrace>> Probe = new List<List<ElementTrace>>();
        private List<List<ElementTrace>> Wettkampf = new List<List<ElementTrace>>();

        private TrefferBildProvider TrefferBildProvider { get; set; }
        private DisziplinProvider DisziplinProvider { get; set; }

        public PrintProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider,
            LanguageProvider languageProvider, ShotSourceProvider shotSourceProvider, TargetProvider targetProvider,
            DiaryProvider diaryProvider, CalcProvider calcProvider, TrefferBildProvider trefferBildProvider,
            SmallestCircleProvider smallestCircleProvider, DisziplinProvider disziplinProvider)
            : base(loggerProvider, configurationProvider)
        {
            mLangProvider = languageProvider;
            ShotSourceProvider = shotSourceProvider;
            TargetProvider = targetProvider;
            DiaryProvider = diaryProvider;
            CalcProvider = calcProvider;
            TrefferBildProvider = trefferBildProvider;
            SmallestCircleProvider = smallestCircleProvider;
            DisziplinProvider = disziplinProvider;

            m_strFormatNear = new StringFormat();
            m_strFormatNear.Alignment = StringAlignment.Near;

            m_strFormatCenter = new StringFormat();
            m_strFormatCenter.Alignment = StringAlignment.Center;
        }

        #region preview

        public void PrintPreview(Dictionary<int, List<ElementTrace>> shots, Configuration cfg
            , Shooter shooter, BE.Enums.Target targetTyp, BE.Enums.Kaliber kaliber)
        {
            // A null dictionary ends the call quietly, with no preview window.
            if (shots == null)
            {
                return;
            }

            this.mFirstShotTime = DateTime.Now;
            this.mPageCounter = 1;
            // For example, if PrintSerienAndMesswerte is false, mIsShotsPrinted becomes true and
            // the series and measurement section is skipped.
            this.mIsShotsPrinted = !ConfigurationProvider.ActualConfig.PrintSerienAndMesswerte;
            this.mIsChartPrinted = !ConfigurationProvider.ActualConfig.PrintStatistik;
            this.mIsDiaryPrinted = true;

            WettkampfIndex = 0;
            ProbeIndex = 0;

            this.mShots = shots;
            this.mCfg = cfg;
            this.mShooter = shooter;
            this.mTargetTyp = targetTyp;
            this.mKaliber = kaliber;

            Probe.Clear();
            Wettkampf.Clear();

            // First() and Last() throw on an empty dictionary, so the times are read only when
            // there is at least one series. Start is the first shot of the first entry and end is
            // the last shot of the last entry, in enumeration order.
            if (shots.Count > 0)
            {
                mStarteTime = shots.First().Value.First().Time;
                mEndTime = shots.Last().Value.Last().Time;
            }
            foreach (KeyValuePair<int, List<ElementTrace>> shotList in mShots)
            {
                // The loop walks backwards and stops at the first shot with a Result other than
                // -1. For example, results [9.5, 10.1, -1] with IsMatch true on the 10.1 shot add
                // the series to Wettkampf. A series with no such shot goes into neither list.
                for (int index = shotList.Value.Count - 1; index >= 0; index--)//search for matcheven index of last match shot
                {
                    if (shotList.Value[index].Result != -1d)
                    {
                        if (shotList.Value[index].IsMatch)
                        {
                            Wettkampf.Add(shotList.Value);
                        }
                        else
                        {
                            Probe.Add(shotList.Value);
                        }

                        break;
                    }
                }
            }

            System.Drawing.Printing.PrintDocument printDoc = new System.Drawing.Printing.PrintDocument();
            printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(printDoc_PrintPage);
            System.Windows.Forms.PrintPreviewDialog preview = new System.Windows.Forms.PrintPreviewDialog();
            preview.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            preview.Document = printDoc;
            preview.Document.DocumentName = "ShotAnalyzer";
            // This blocks until the window is closed. The preview renders its pages through the
            // PrintPage handler.
            preview.ShowDialog();
        }

        #endregion

        #region print

        /// <summary>
        /// Returns false if shots is null or the printer dialog is not confirmed. The caller asks
        /// for the content selection (PrintConfig) first.
        /// </summary>
        public bool Print(Dictionary<int, List<ElementTrace>> shots, Configuration cfg
            , Shooter shooter, BE.Enums.Target targetTyp, BE.Enums.Kaliber kaliber)
        {
            // Unlike PrintPreview, this reports the null case to the caller by returning false.
            if (shots == null)
            {
                return false;
            }

            this.mFirstShotTime = DateTime.Now;
            this.mPageCounter = 1;
            this.mIsShotsPrinted = !ConfigurationProvider.ActualConfig.PrintSerienAndMesswerte;
            this.mIsChartPrinted = !ConfigurationProvider.ActualConfig.PrintStatistik;
            this.mIsDiaryPrinted = true;

            WettkampfIndex = 0;
            ProbeIndex = 0;

            this.mShots = shots;
            this.mCfg = cfg;
            this.mShooter = shooter;
            this.mTargetTyp = targetTyp;
            this.mKaliber = kaliber;

            Probe.Clear();
            Wettkampf.Clear();
            
            // This setup is the same as in PrintPreview, so both paths start from identical state.
            if(shots.Count > 0)
            {
                mStarteTime = shots.First().Value.First().Time;
                mEndTime = shots.Last().Value.Last().Time;
            }
            foreach (KeyValuePair<int, List<ElementTrace>> shotList in mShots)
            {
                for (int index = shotList.Value.Count - 1; index >= 0; index--)//search for matcheven index of last match shot
                {
                    if (shotList.Value[index].Result != -1d)
                    {
                        if (shotList.Value[index].IsMatch)
                        {
                            Wettkampf.Add(shotList.Value);
                        }
                        else
                        {
                            Probe.Add(shotList.Value);
                        }

                        break;
                    }
                }
            }

            System.Drawing.Printing.PrintDocument printDoc = new System.Drawing.Printing.PrintDocument();
            printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(printDoc_PrintPage);
            System.Windows.Forms.PrintDialog ptDlg = new System.Windows.Forms.PrintDialog();
            ptDlg.UseEXDialog = true;
            ptDlg.Document = printDoc;
            ptDlg.Document.DocumentName = "ShotAnalyzer";
            // Only a confirmed dialog prints. printDoc.Print raises PrintPage once for each page,
            // on the printer the user chose.
            if (ptDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                printDoc.Print();
                return true;
            }

            return false;
        }
        #endregion

        #region help

        private System.Drawing.Image GetImage(string name)
        {
            // The pack URI addresses a resource of the ShotAnalyzer assembly, so name is a path
            // inside that assembly, such as a folder and a file name.
            System.Windows.Resources.StreamResourceInfo streamInfo = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ShotAnalyzer;component/" + name));
            return System.Drawing.Image.FromStream(streamInfo.Stream);
        }

        private System.Windows.Media.Imaging.BitmapImage GetPicture(string name)
        {
            // The BitmapImage is a WPF image. BitmapFromSource converts it when GDI+ drawing needs
            // a Bitmap.
            return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/" + name));
        }

        private List<string> GetImages(string imageArt)
        {
            // The pictures are the program's (ShotAnalyzer), not this library's: the entry assembly.
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
            // WPF compiles its resources into a resource set named after the assembly with
            // ".g.resources". Its keys are stored in lower case, which is why the prefix is
            // lower-cased before matching.
            string resName = asm.GetName().Name + ".g.resources";
            using (var stream = asm.GetManifestResourceStream(resName))
            {
                using (var reader = new System.Resources.ResourceReader(stream))
                {
                    // Returns the keys under Images/<imageArt>/, sorted by name, for example every
                    // picture in one image folder.
                    return reader.Cast<System.Collections.DictionaryEntry>()
                 .Select(entry => (string)entry.Key)
                 .Where(n => n.StartsWith(("Images/" + imageArt + "/").ToLower()))
                 .OrderBy(n => n).ToList();
                }
            }
        }

        private Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                // The frame is encoded as BMP into memory so that GDI+ can read it back from the
                // stream.
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                using (Bitmap streamBitmap = new Bitmap(outStream))
                {
                    // A GDI+ Bitmap read from a stream needs that stream open for its lifetime.
                    // Copying it gives an independent bitmap, so the stream and the temporary
                    // bitmap can both be disposed here.
                    bitmap = new Bitmap(streamBitmap);
                }
            }
            return bitmap;
        }
        #endregion
    }
}
