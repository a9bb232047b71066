namespace Bravorio.Communication.BravorioApi.Contracts
{
    public static class BravorioApiConstants
    {
        /// <summary>
        /// How the server configures the LON interface. The server knows two frames, which differ
        /// in one byte: 01 for a control unit and FE when the network interface is not used (the
        /// PC is the control room). Clients name the same two settings by the network interface.
        /// </summary>
        public enum LonInterfaceConfiguration
        {
            ControlUnit = 1,
            ControlRoom = 2,
            NetworkInterfaceEnabled = ControlUnit,
            NetworkInterfaceNotUsed = ControlRoom
        }

        /// <summary>
        /// The fire kind code as the device sends it; no caller names a value, so the numbers
        /// travel as they are.
        /// </summary>
        public enum FireKind
        {
        }

        /// <summary>
        /// The ME931 status byte as the device sends it.
        /// </summary>
        public enum ME931Status
        {
        }
    }

    /// <summary>
    /// The TIC byte of a raw shot as the device sends it.
    /// </summary>
    public enum TICType
    {
    }
}
