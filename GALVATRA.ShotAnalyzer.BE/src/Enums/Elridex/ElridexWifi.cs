namespace GALVATRA.ShotAnalyzer.BE.Enums.Elridex
{
    // The Elridex WiFi packet layout (ElridexWifiRequestHeader, ElridexWifiResponseHeader and the
    // packet classes beside them) is in this repository, its code numbers are not. The numbers
    // below are this program's own, which the converters (BLL.Elridex.Converter) read. Members
    // are the ones the code names; a value without a member is kept as read and shows as its
    // number.

    /// <summary>
    /// Response header byte 2: what the body after the 8-byte response header holds.
    /// </summary>
    public enum ElridexWifiPackageType : byte
    {
        /// <summary>
        /// Answer to a command; CommandId names the command.
        /// </summary>
        Result = 1,
        /// <summary>
        /// A real-time packet (ElridexWifiRealTimeData or ElridexWifiRealTimeNoData).
        /// </summary>
        RealTimeData = 2,
        /// <summary>
        /// An event (ElridexWifiEventData); CommandId names the event.
        /// </summary>
        GolfShotResult = 3
    }

    /// <summary>
    /// Response header byte 3.
    /// </summary>
    public enum ElridexWifiPackageStatus : byte
    {
    }

    /// <summary>
    /// Request header byte 0 and response header byte 4.
    /// </summary>
    public enum ElridexWifiRequestType : byte
    {
    }

    /// <summary>
    /// Event id of a GolfShotResult packet (the header's CommandId).
    /// </summary>
    public enum ElridexWifiEventPackageTypes : byte
    {
        /// <summary>
        /// The gun comes in/down onto the target: aiming begins.
        /// </summary>
        InDownEvent = 1,
        /// <summary>
        /// The trigger is released: the shot.
        /// </summary>
        ReleaseEvent = 2,
        /// <summary>
        /// The gun goes out/up off the target.
        /// </summary>
        OutUpEvent = 3,
        /// <summary>
        /// Another target was selected on the device.
        /// </summary>
        TargetChange = 4
    }

    /// <summary>
    /// First body byte of a RealTimeData packet.
    /// </summary>
    public enum ElridexWifiRealTimeDataPackageTypes : byte
    {
        /// <summary>
        /// No position: only timer, power and acceleration values (ElridexWifiRealTimeNoData).
        /// </summary>
        NoDataPackage = 0,
        /// <summary>
        /// A position while aiming or shooting.
        /// </summary>
        PlayResultData = 1,
        /// <summary>
        /// A position while the device calibrates.
        /// </summary>
        CalibrationInProcess = 2
    }

    public enum ElridexWifiRealTimeDataImageStates : byte
    {
    }

    public enum ElridexWifiRealTimeDataShockDetectionStates : byte
    {
    }

    /// <summary>
    /// Mode of the device as the discovery answer reports it.
    /// </summary>
    public enum ElridexWifiDeviceMode : byte
    {
    }

    /// <summary>
    /// Value of the "write mode" command (0xc1).
    /// </summary>
    public enum ElridexWifiCalibrationMode
    {
        Calibration = 1,
        CamCalibration = 2
    }

    /// <summary>
    /// Why an ElridexComMessage is sent to the Elridex relay (ElridexComMessage.Reason).
    /// </summary>
    public enum ElridexComReason : uint
    {
        AimingStart = 1,
        AimingStop = 2,
        AimingPositionReceived = 3,
        ShotReceived = 4
    }
}
