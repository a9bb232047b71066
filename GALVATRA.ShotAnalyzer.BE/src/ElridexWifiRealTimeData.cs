/*
 * Holds one decoded Elridex real-time packet: the image window, the aiming position as raw,
 * centred and rotated values, shock and axis readings, power values and analysis flags.
 * DeviceTimer and DeviceShockTime turn raw counters into DateTime values. CsvHeader names the
 * seventeen semicolon-separated columns, and CsvLine writes the values in that same order. The
 * event and no-data packet classes follow the same order, so all packet types can share one log
 * file.
 */
using GALVATRA.ShotAnalyzer.BE.Extension;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class ElridexWifiRealTimeData
    {
        public DateTime ReceiveTime { get; set; }
        public Int32 TotalSize { get; set; }
        public ElridexWifiRealTimeDataPackageTypes PackageId { get; set; }
        public ElridexWifiRealTimeDataImageStates ImageState { get; set; }
        public UInt16 StartX { get; set; }
        public UInt16 StartY { get; set; }
        public Single BitmapX { get; set; }
        public Single BitmapY { get; set; }
        public UInt16 ImageWidth { get; set; }
        public UInt16 ImageHeight { get; set; }
        public UInt16 AverageBlack { get; set; }
        public Single X { get; set; }
        public Single Y { get; set; }
        public Single CenterX { get; set; }
        public Single CenterY { get; set; }
        public Single XRotated { get; set; }
        public Single YRotated { get; set; }
        public UInt16 ShutterWidth { get; set; }
        public UInt16 Index { get; set; }
        public Int64 Timer { get; set; }

        /// <summary>
        /// Timer is in microseconds; times ten gives ticks, e.g. Timer 250,000 prints 00:00:00.250.
        /// </summary>
        public DateTime DeviceTimer
        {
            get
            {
                var startTime = DateTime.MinValue;
                return startTime.AddTicks(this.Timer * 10);
            }
        }

        public UInt16 ShockValue { get; set; }
        public Int64 ShockTime { get; set; }

        /// <summary>
        /// ShockTime is taken directly as ticks, not microseconds like Timer. Negative values map
        /// to DateTime.MinValue because the DateTime constructor rejects negative ticks.
        /// </summary>
        public DateTime DeviceShockTime
        {
            get
            {
                if (this.ShockTime < 0)
                    return DateTime.MinValue;
                return new DateTime(this.ShockTime);
            }
        }

        public Int32 PiezoAccPreSum { get; set; }
        public UInt16 AxisX { get; set; }
        public UInt16 AxisY { get; set; }
        public UInt16 AxisZ { get; set; }
        public Int32 AccValue { get; set; }
        public Int32 TriggerValue { get; set; }
        public Double Voltage { get; set; }
        public Int64 PowerState { get; set; }
        public Double Charge { get; set; }
        public Double Temperature { get; set; }
        public Byte RowBin { get; set; }
        public Byte AnalogGain { get; set; }
        public Byte Vref { get; set; }
        public ElridexWifiRealTimeDataShockDetectionStates ShockDetectionState { get; set; }
        public Double Angle { get; set; }
        public Double MaxDistanceFromCenter { get; set; }
        public Double DistanceFromCenter { get; set; }
        public Boolean IsAiming { get; set; }
        public Boolean IsIncomplete { get; set; }
        public Boolean IsShot { get; set; }

        /// <summary>
        /// Column order here must match the argument order in this CsvLine and in the CsvLine of
        /// the event and no-data packet classes.
        /// </summary>
        public static string CsvHeader
        {
            get
            {
                return "Timestamp;PT;X;Y;Angle;ShockState;ShockTime;ShockValue;AxisX;AxisY;AxisZ;PiezoAccPreSum;Voltage;Temperature;PowerOffTimer;Timer;Index\r\n";
            }
        }

        public String CsvLine
        {
            get
            {
                // The PowerOffTimer column is fixed at 00:00 because this packet has no countdown.
                // Angle is rounded to three decimals, and Voltage and Temperature are shown with
                // one.
                return "{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12:0.0};{13:0.0};{14};{15};{16}\r\n"
                    .Invariant(
                    this.ReceiveTime.ToString("HH:mm:ss.fff"),
                    this.PackageId,
                    this.X,
                    this.Y,
                    Math.Round(this.Angle, 3),
                    this.ShockDetectionState,
                    this.DeviceShockTime.ToString("HH:mm:ss.fff"),
                    this.ShockValue,
                    this.AxisX,
                    this.AxisY,
                    this.AxisZ,
                    this.PiezoAccPreSum,
                    this.Voltage,
                    this.Temperature,
                    "00:00",
                    this.DeviceTimer.ToString("HH:mm:ss.fff"),
                    this.Index);
            }
        }

        public override String ToString()
        {
            // Placeholder numbers follow the argument list, not the text order: {9} is the receive
            // time printed first and {10} the index. Adding an argument means renumbering the
            // placeholders to match.
            return "{9} PT: {0} X: {1:0.00} Y: {2:0.00} Angle: {3:0.000} AxisX: {6:0000} AxisY: {7:0000} AxisZ: {8:0000} ShockState: {4} ShockValue: {5} Index: {10}"
                .Invariant(this.PackageId, this.X, this.Y, Math.Round(this.Angle, 3), this.ShockDetectionState, this.ShockValue, this.AxisX, this.AxisY, this.AxisZ, this.ReceiveTime.ToString("HH:mm:ss.fff"), this.Index);
        }
    }
}
