/*
 * Holds an Elridex real-time packet without a position: device timer, power-off countdown, shock
 * and axis readings, acceleration value and power state. Its CsvLine fills the columns it has no
 * data for with fixed values, so the row lines up with real-time data rows in one log. The power
 * flags read bits of PowerState.
 */
using GALVATRA.ShotAnalyzer.BE.Extension;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiRealTimeNoData
    {
        public DateTime ReceiveTime { get; set; }
        public Int32 TotalSize { get; set; }
        public ElridexWifiRealTimeDataPackageTypes PackageId { get; set; }
        public Byte Reserved { get; set; }
        public UInt16 Index { get; set; }
        public Int64 Timer { get; set; }

        /// <summary>
        /// Microsecond timer scaled by ten to ticks, matching the other packet classes.
        /// </summary>
        public DateTime DeviceTimer
        {
            get
            {
                var startTime = DateTime.MinValue;
                return startTime.AddTicks(this.Timer * 10);
            }
        }

        public Int32 AccValue { get; set; }
        public Int64 PowerOffTimer { get; set; }
        /// <summary>
        /// PowerOffTimer is a long here and is added as seconds; the mm:ss output drops hours, e.g.
        /// 3,725 seconds prints 02:05.
        /// </summary>
        public DateTime DevicePowerOffTime
        {
            get
            {
                var startTime = new DateTime();
                return startTime.AddSeconds(this.PowerOffTimer);
            }
        }
        public UInt16 ShockValue { get; set; }
        public UInt16 AxisX { get; set; }
        public UInt16 AxisY { get; set; }
        public UInt16 AxisZ { get; set; }
        public Double Voltage { get; set; }
        public Int64 PowerState { get; set; }
        public Double Charge { get; set; }
        public Double Temperature { get; set; }

        /// <summary>
        /// Same bit positions as the discovery answer and event data: 13 for this flag, 14 for the
        /// cable and 15 for charging.
        /// </summary>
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

        public Boolean IsIncomplete { get; set; }

        /// <summary>
        /// Same seventeen-column layout as ElridexWifiRealTimeData.CsvHeader. The PiezoAccPreSum
        /// column gets AccValue here, and the position columns are NaN.
        /// </summary>
        public String CsvLine
        {
            get
            {
                // Unlike event rows, this row carries the real ShockValue, axis values and Index,
                // while the shock time column is a fixed zero time.
                return "{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12:0.0};{13:0.0};{14};{15};{16}\r\n"
                    .Invariant(
                    this.ReceiveTime.ToString("HH:mm:ss.fff"),
                    this.PackageId,
                    Double.NaN, // x 
                    Double.NaN, // y
                    0,// angle,
                    string.Empty, // shock state
                    "00:00:00.000", // shockTimeStr,
                    this.ShockValue,
                    this.AxisX,
                    this.AxisY,
                    this.AxisZ,
                    this.AccValue,
                    this.Voltage,
                    this.Temperature,
                    this.DevicePowerOffTime.ToString("mm:ss"),
                    this.DeviceTimer.ToString("HH:mm:ss.fff"),
                    this.Index);
            }
        }
    }
}
