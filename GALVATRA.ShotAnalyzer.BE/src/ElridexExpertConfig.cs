using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    /// <summary>
    /// Einstellungen zum Elridex Expert (MX-W2): the chosen device and its calibration, as the
    /// device reports them and as the "write center" command sets them.
    /// </summary>
    [Serializable]
    public class ElridexExpertConfig
    {
        /// <summary>
        /// Until the device reports its own values: a lens distance of 16000 (16 mm) and a target
        /// at 10 m (Distance in mm).
        /// </summary>
        public ElridexExpertConfig()
        {
            ElridexWifiCalibrationValues = new ElridexWifiCalibrationValues
            {
                LensDistance = 16000,
                Target = new ElridexWifiSupportedTarget { Distance = 10000 }
            };
            ElridexWifiCalibrationConfiguration = new ElridexWifiCalibrationConfiguration();
        }

        /// <summary>
        /// The device chosen in StartRecord; null until one was chosen.
        /// </summary>
        public ElridexWifiDiscoveryAnswer Device { get; set; }

        public ElridexWifiCalibrationValues ElridexWifiCalibrationValues { get; set; }

        public ElridexWifiCalibrationConfiguration ElridexWifiCalibrationConfiguration { get; set; }
    }
}
