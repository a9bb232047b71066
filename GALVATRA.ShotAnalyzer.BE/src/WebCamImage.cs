/*
 * A captured webcam frame with camera number, tick timestamp, bitmap and shot flag, plus a Clone
 * that copies the bitmap.
 */
using System;
using System.Drawing;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class WebCamImage
    {
        public Boolean IsInUsing { get; set; }
        public Int16 CamNumber { get; set; }
        public Int64 Ticks { get; set; }
        public DateTime Time
        {
            get
            {
                DateTime dt = new DateTime();
                return dt.AddTicks(this.Ticks);
            }
        }
        public Bitmap Image { get; set; }
        public Boolean IsShot { get; set; }

        /// <summary>
        /// Image must be non-null. IsInUsing is not copied, so the clone starts with it false.
        /// </summary>
        public WebCamImage Clone()
        {
            return new WebCamImage()
            {
                Ticks = this.Ticks,
                CamNumber = this.CamNumber,
                Image = (Bitmap)this.Image.Clone(),
                IsShot = this.IsShot
            };
        }
    }
}
