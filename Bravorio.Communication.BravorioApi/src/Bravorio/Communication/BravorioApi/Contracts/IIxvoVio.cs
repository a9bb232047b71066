namespace Bravorio.Communication.BravorioApi.Contracts
{
    /// <summary>
    /// The calls the BravorioApi server offers its clients. The server's hub implements them and
    /// turns each into an RCI frame for the devices; the client library sends them to the hub.
    /// </summary>
    public interface IIxvoVio
    {
        void Login(string uniqueClientName);

        void SendBarcode(BravorioDevice device, string barcode);

        void SendDemoOnOff(BravorioDevice device, bool on = true);

        void RequestDemoShot(BravorioDevice device);

        void RequestIdle(BravorioDevice device);

        void RecoveryFrom(BravorioDevice device, int sequenceNumber = 0);

        void ClearLog(BravorioDevice device);

        void SendShooterName(BravorioDevice device, string shooterName);

        void SendProgramName(BravorioDevice device, string practiceName);

        void SendGenericCommand(BravorioDevice device, byte[] command);

        void ConfigureLonInterface(BravorioApiConstants.LonInterfaceConfiguration lonConfiguration);

        void RequestConnectedDevices();
    }
}
