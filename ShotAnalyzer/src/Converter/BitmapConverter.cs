using System.IO;
using System.Windows.Media.Imaging;

namespace ShotAnalyzer.Converter
{
    /// <summary>
    /// Macht aus einem GDI+-Bitmap (z. B. einem eingebetteten Bild) eine WPF-BitmapSource.
    /// </summary>
    public static class BitmapConverter
    {
        public static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                // OnLoad liest das Bild sofort, danach darf der Stream geschlossen werden
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
