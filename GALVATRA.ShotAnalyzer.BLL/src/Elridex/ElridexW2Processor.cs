using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// Turns the real-time packets of the Elridex Expert (MX-W2) into aiming points on the target:
    /// times from the device timer, the sensor position in mm with the manual or automatic
    /// correction, and whether the point is aimed and is the shot.
    /// </summary>
    public class ElridexW2Processor
    {
        /// <summary>
        /// Size of a sensor pixel in mm, as the "write center" command scales its pixels.
        /// </summary>
        private const double PixelSize = 0.006;

        private long beginTicks = -1;
        private long lastShockTime = -1;

        public ElridexW2Processor()
        {
            ElridexCorrection = new ElridexWifiTraceElement();
        }

        /// <summary>
        /// Calibration (lens distance, target distance), set by MainWindow after its Load.
        /// </summary>
        public ElridexExpertConfigurationProvider ElridexExpertConfigurationProvider { get; set; }

        /// <summary>
        /// Offset in mm (Xmm, Ymm) from the traced to the scored position of the last shot, added to
        /// every point outside the calibration mode.
        /// </summary>
        public ElridexWifiTraceElement ElridexCorrection { get; set; }

        /// <summary>
        /// Set while the device calibrates (the "write mode" command): points stay uncorrected, so
        /// the centre is taken from the raw position.
        /// </summary>
        public bool IsCalibrationMode { get; set; }

        /// <summary>
        /// The device timer starts again (another target, device restarted): the next packet ties it
        /// to the receive time anew.
        /// </summary>
        public void ResetBeginTicks()
        {
            beginTicks = -1;
            lastShockTime = -1;
        }

        /// <summary>
        /// Fills in the packet: ReceiveTime follows the device Timer (microseconds) from the first
        /// packet on, so the trace keeps the device's spacing; XRotated/YRotated become mm on the
        /// target relative to the packet's centre (the W2 sends sensor pixels, scaled by target
        /// distance / lens distance; the TAP-01 sends mm), plus ElridexCorrection;
        /// DistanceFromCenter is their distance from the centre, MaxDistanceFromCenter half the
        /// smaller side of the image on the target. A complete packet within that is aimed; the
        /// aimed packet that brings a new shock time (not negative) is the shot.
        /// </summary>
        public ElridexWifiRealTimeData PreProcessRealtimeData(ElridexWifiRealTimeData data, bool withElridexTap01)
        {
            if (beginTicks < 0)
            {
                beginTicks = data.ReceiveTime.Ticks - data.Timer * 10;
            }
            data.ReceiveTime = new DateTime(beginTicks + data.Timer * 10);

            var scale = 1.0;
            if (!withElridexTap01)
            {
                var calibration = ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues;
                scale = PixelSize * calibration.Target.Distance / (calibration.LensDistance * 0.001);
            }
            var x = (data.XRotated - data.CenterX) * scale;
            var y = (data.YRotated - data.CenterY) * scale;
            data.DistanceFromCenter = Math.Sqrt(x * x + y * y);
            data.MaxDistanceFromCenter = Math.Min(data.ImageWidth, data.ImageHeight) / 2.0 * scale;
            if (!IsCalibrationMode)
            {
                x += ElridexCorrection.Xmm;
                y += ElridexCorrection.Ymm;
            }
            data.XRotated = (float)x;
            data.YRotated = (float)y;
            data.IsAiming = !data.IsIncomplete && data.DistanceFromCenter <= data.MaxDistanceFromCenter;
            var isNewShock = data.ShockTime >= 0 && data.ShockTime != lastShockTime;
            if (isNewShock)
            {
                lastShockTime = data.ShockTime;
            }
            data.IsShot = data.IsAiming && isNewShock;
            return data;
        }
    }
}
