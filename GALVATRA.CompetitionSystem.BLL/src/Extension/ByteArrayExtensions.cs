/*
 * Turns raw image bytes into something the UI can show, and checks that bytes are usable as an
 * image. ToImage builds a WPF BitmapImage from the array and returns null on empty input or any
 * exception. IsValidImage decodes the bytes with System.Drawing and accepts only pictures at least
 * 170 pixels on each side. It returns false on empty input and on an ArgumentException from
 * decoding.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace GALVATRA.CompetitionSystem.BLL.Extension
{
    public static class ByteArrayExtensions
    {
        public static BitmapImage ToImage(this byte[] array)
        {
            try
            {
                if (array == null || array.Length == 0)
                {
                    return null;
                }

                using (var ms = new MemoryStream(array))
                {
                    var image = new BitmapImage();

                    image.BeginInit();
                    // OnLoad makes EndInit read the whole stream into the image, so the
                    // MemoryStream can be disposed when the using block ends and the returned
                    // image stays usable.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = ms;
                    image.EndInit();

                    return image;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsValidImage(this byte[] bytes)
        {
            try
            {
                if (bytes == null || bytes.Length == 0)
                {
                    return false;
                }

                using (var ms = new MemoryStream(bytes))
                {
                    var image = Image.FromStream(ms);
                    // Both sides must reach 170 pixels: 170×200 passes, 169×500 fails.
                    if (image.Width < 170 || image.Height < 170)
                    {
                        return false;
                    }
                }
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }
    }
}
