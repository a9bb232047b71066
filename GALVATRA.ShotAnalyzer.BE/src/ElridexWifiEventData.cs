/*
 * Holds one Elridex event packet with receive time, device timer, power-off countdown and power
 * readings, and writes it as a CSV row shaped like the real-time packet rows. DeviceTimer and
 * DevicePowerOffTime turn the raw counters into DateTime values for formatting, and the power
 * flags read bits of PowerState.
 */
using GALVATRA.ShotAnalyzer.BE.Extension;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiEventData
    {
        public DateTime ReceiveTime { get; set; }
        public Int64 Timer { get; set; }

        /// <summary>
        /// Timer counts microseconds; times ten gives 100-ns ticks from midnight of year 1, so
        /// Timer 1,500,000 formats as 00:00:01.500.
        /// </summary>
        public DateTime DeviceTimer
        {
            get
            {
                var startTime = DateTime.MinValue;
                return startTime.AddTicks(this.Timer * 10);
            }
        }

        public Int32 PowerOffTimer { get; set; }

        /// <summary>
        /// Adds PowerOffTimer seconds to midnight of year 1; CsvLine prints it as mm:ss, so 125
        /// becomes 02:05 and hours are not shown.
        /// </summary>
        public DateTime DevicePowerOffTime
        {
            get
            {
                var startTime = new DateTime();
                return startTime.AddSeconds(this.PowerOffTimer);
            }
        }

        public Int64 PowerState { get; set; }
        public Double Charge { get; set; }
        public Double Voltage { get; set; }
        public Double Temperature { get; set; }

        public Boolean IsTriggerSensorIsConnectedAndPowered
        {
            get
            {
                return this.PowerState.IsBitSet(13);
            }
        }

        public Boolean IsCableConnected
        {
            get
            {
                return this.PowerState.IsBitSet(14);
            }
        }

        public Boolean IsChargingInProcess
        {
            get
            {
                return this.PowerState.IsBitSet(15);
            }
        }

        public ElridexWifiEventPackageTypes PackageId { get; set; }

        /// <summary>
        /// Keeps the same seventeen columns as ElridexWifiRealTimeData.CsvHeader. Position fields are
        /// filled with NaN or zero, and -1 stands in for the index, so all packet types can share
        /// one file.
        /// </summary>
        public String CsvLine
        {
            get
            {
                // Voltage and Temperature get one decimal through the 0.0 formats of columns 12
                // and 13, and PackageId appears as its enum text.
                return "{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12:0.0};{13:0.0};{14};{15};{16}\r\n"
                    .Invariant(
                    this.ReceiveTime.ToString("HH:mm:ss.fff"),
                    this.PackageId,
                    Double.NaN, // x 
                    Double.NaN, // y
                    0,// angle,
                    string.Empty, // shock state
                    "00:00:00.000", // shockTimeStr,
                    0, // shockvalue
                    Double.NaN, // axisx
                    Double.NaN, // axisY
                    Double.NaN, // axisZ
                    0, // save
                    this.Voltage,
                    this.Temperature,
                    this.DevicePowerOffTime.ToString("mm:ss"),
                    this.DeviceTimer.ToString("HH:mm:ss.fff"),
                    -1);
            }
        }

        /// <summary>
        /// Returns an empty string instead of the default type name.
        /// </summary>
        public override String ToString()
        {
            return String.Empty;
        }
    }
}
