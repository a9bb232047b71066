/*
 * Event arguments that carry a text with a text-only flag, or sensor values with a battery level.
 */
using System;

namespace ShotAnalyzer.Anlagen.Events
{
    public class SensorEventArgs: EventArgs
    {
        public bool IsOnlyText { get; set; }
        public string Text { get; set; }
        public SensorData SensorValues;
        public int BatteryLevel;
        public SensorEventArgs()
        { }
    }
}
