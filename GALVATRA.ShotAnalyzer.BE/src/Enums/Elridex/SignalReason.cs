namespace GALVATRA.ShotAnalyzer.BE.Enums.Elridex
{
    /// <summary>
    /// This denotes the reason why a signal has been sent.
    /// </summary>
    public enum SignalReason : ushort
    {
        /// <summary>
        /// On begin of the sighting period, as soon as the user press shoot. Duration of the signal is 2s
        /// </summary>
        StartAiming = 1,

        /// <summary>
        /// On begin of the sighting/shooting period. Duration of the signal is 100ms.
        /// </summary>
        StartInterval = 2,

        /// <summary>
        /// On end of the sighting/shooting period. Duration of the signal is 100ms.
        /// </summary>
        StopInterval = 3,
        /// <summary>
        /// On end of the sighting period. Duration of the signal is 2s
        /// </summary>
        StopAiming = 4,

        /// <summary>
        /// On end of the session. Duration of the session is 2s
        /// </summary>
        StopSession = 5
    }

    /// <summary>
    /// Zoom Factor
    /// </summary>
    public enum ZoomValue : int
    {
        /// <summary>
        /// x1
        /// </summary>
        ZOOM_3 = 1,
        /// <summary>
        /// x2
        /// </summary>
        ZOOM_2 = 2,
        /// <summary>
        /// x4
        /// </summary>
        ZOOM_1 = 4
    }
}
