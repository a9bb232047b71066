/*
 * Integer calibration set pairing a lens distance and centre point with the supported target.
 */
namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiCalibrationValues
    {
        public int LensDistance { get; set; }
        public int CenterX { get; set; }
        public int CenterY { get; set; }
        public ElridexWifiSupportedTarget Target { get; set; }
    }
}
