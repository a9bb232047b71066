// Part of TrefferBildProvider that draws through the WPF program's TargetControl (012). 004 cannot
// reference 012, and nothing in the program calls these two methods: this piece stays out of the
// build (README, "Files left out of the build").
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public partial class TrefferBildProvider
    {
        /// <summary>
        /// WPF path: lays out a TargetControl, renders it at 96 dpi and converts the result to a
        /// GDI+ image via PNG. vonTreffer, aktTreffer and cfg are not passed to the control.
        /// </summary>
        public System.Drawing.Image GetTrefferBildEx(List<ElementTrace> shots, int width, int height, int vonTreffer, int aktTreffer,
            Target typ, Kaliber kaliber, Configuration cfg)
        {
            var tc = new TargetControl();
            tc.Width = width;
            tc.Height = height;
            tc.Kaliber = kaliber;
            tc.TargetType = typ;
            tc.ReInit();
            tc.Elemente = shots;

            RenderTargetBitmap bmp = new RenderTargetBitmap((int) tc.Width,
                (int) tc.Height, 96d, 96d, PixelFormats.Pbgra32);
            bmp.Render(tc);
            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bmp));
            var stream = new MemoryStream();
            // The stream stays open because a GDI+ Image created from a stream needs it for its
            // whole lifetime.
            png.Save(stream);

            var newimg = System.Drawing.Image.FromStream(stream);
            return newimg;
        }

        /// <summary>
        /// WPF single-shot image: the control is set to show only the target at zoom step D9, with
        /// the shot number marked.
        /// </summary>
        public System.Drawing.Image GetSchussBildEx(ElementTrace shot, int width, int height, int TrefferNr,
            Target typ, Kaliber kaliber, Configuration cfg)
        {

            TargetControl tc = new TargetControl()
            {
                Width = width,
                Height = height,
                ActualShotNumber = TrefferNr,
                Configuration = cfg,
                Kaliber = kaliber,
                TargetType = typ,
                IsOnlyTarget = true,
                ZoomStep = Key.D9
            };
            tc.Elemente = new List<ElementTrace> { shot };

            return this.ConvertControlToImage((FrameworkElement)tc);
        }
    }
}
