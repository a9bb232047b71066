namespace GALVATRA.ShotAnalyzer.BE
{
    /// <summary>
    /// Calibration centre as float coordinates, kept apart from the integer centre in
    /// ElridexWifiCalibrationValues.
    /// </summary>
    public class ElridexWifiCalibrationConfiguration
    {
        public float CenterX { get; set; }
        public float CenterY { get; set; }
        public float CenterShotX { get; set; }
        public float CenterShotY { get; set; }
    }
}
