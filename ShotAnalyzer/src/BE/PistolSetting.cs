using System;
using System.Windows;

namespace ShotAnalyzer.BE
{
    /// <summary>
    /// Zoom Faktoren für LP Stecher, LG, KK
    /// </summary>
    [Serializable]
    public class PistolSetting
    {
        /// <summary>
        /// Zoom factor for pistol display.
        /// </summary>
        public double Zoom { get; set; }
    }
}
