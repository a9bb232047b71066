/*
 * A timed trigger reading on a channel; Clone makes a fully independent copy because all three
 * fields are value types.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class SerialSensorData
    {
        public DateTime Time { get; set; }
        public Double Trigger { get; set; }
        public Int32 Channel { get; set; }

        public SerialSensorData Clone()
        {
            return new SerialSensorData()
            {
                Time = this.Time,
                Trigger = this.Trigger,
                Channel = this.Channel
            };
        }
    }
}
