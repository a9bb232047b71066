/*
 * Holds a pool of 200 webcam frame slots created in the constructor, and stores each incoming
 * bitmap with its camera number and tick time in a free slot, or in the slot with the lowest Ticks
 * once all are in use. GetImages returns in-use frames within a time window; ResetPool frees every
 * slot and disposes its bitmap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class WebCamProvider : BaseProvider
    {
        private readonly ConcurrentQueue<WebCamImage> mWebCamImagePool = new ConcurrentQueue<WebCamImage>();

        public WebCamProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(
			loggerProvider, configurationProvider)
		{

			Parallel.For(0, 200, i =>
			{
				
				mWebCamImagePool.Enqueue(new WebCamImage());
			});
		
		}

		public bool IsConnected { get; set; }

		public void AddImage(short camNumber, System.Drawing.Bitmap image, long ticks)
        {
            if (image == null)
                return;

            var slot = GetFreeImage();

            slot.CamNumber = camNumber;
            slot.Ticks = ticks;
            // A reused slot still holds its previous bitmap, which is disposed before the new one
            // is stored.
            if (slot.Image != null)
            {
				slot.Image.Dispose();
				slot.Image = null;

			}
            slot.Image = image;
        }

        public void ResetPool()
        {
            for (var i = 0; i < mWebCamImagePool.Count; i++)
            {
                mWebCamImagePool.ElementAt(i).IsInUsing = false;

                if (mWebCamImagePool.ElementAt(i).Image != null)
                {
					mWebCamImagePool.ElementAt(i).Image.Dispose();
					mWebCamImagePool.ElementAt(i).Image = null;

				}
			}
        }

        public List<WebCamImage> GetImages(DateTime start, DateTime end)
        {
			// Both bounds are inclusive, so a frame whose Ticks equal start or end is returned.
			return mWebCamImagePool.Where(n => (n.IsInUsing) && n.Ticks >= start.Ticks && !(n.Ticks > end.Ticks))
				.ToList();
		}

        private WebCamImage GetFreeImage()
        {
            var result = mWebCamImagePool.FirstOrDefault(n => !n.IsInUsing);
            if (result != null)
            {
                result.IsInUsing = true;
            }
            else
            {
                // With every slot in use, the oldest frame is overwritten; for example, slots with
                // Ticks 5, 3 and 9 yield the one at 3.
                result = mWebCamImagePool.OrderBy(n => n.Ticks).First();
            }

            return result;
        }
    }
}
