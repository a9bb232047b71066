using System;
using System.Threading.Tasks;
using Bravorio.Communication.BravorioApi.Contracts;
using Microsoft.AspNet.SignalR.Client;

namespace Bravorio.Communication.BravorioApi.ClientLib
{
    /// <summary>
    /// Client of the BravorioApi server: sends the IIxvoVio calls to the server's hub and raises an
    /// event for each message the hub pushes. The client connects by itself when it is created.
    /// </summary>
    public class BravorioApiClient : IIxvoVio, IDisposable
    {
        private const string cHubName = "BravorioApiHub";
        /// <summary>
        /// Without a URL the client goes to the server on this machine, at the URL of IxvoVio.exe.config.
        /// </summary>
        private const string cDefaultUrl = "http://127.0.0.1:8081";

        private HubConnection mConnection;
        private IHubProxy mHubProxy;

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;

        public event EventHandler<LoginResponseEventArgs> LoginResponseReceived;

        public event EventHandler<RCIEventArgs> RCIMessageReceived;

        public event EventHandler<DeviceListEventArgs> DeviceListReceived;

        public BravorioApiClient(string url)
        {
            mConnection = new HubConnection(string.IsNullOrEmpty(url) ? cDefaultUrl : url);
            mHubProxy = mConnection.CreateHubProxy(cHubName);
            mConnection.StateChanged += OnStateChanged;

            // The server's pushes, each under the client method name the server calls.
            mHubProxy.On<bool>("loginResponse", successful => LoginResponseReceived?.Invoke(this, new LoginResponseEventArgs(successful)));
            mHubProxy.On<string>("deviceListReceived", deviceList => DeviceListReceived?.Invoke(this, new DeviceListEventArgs(deviceList)));
            OnRCI<RCIShooterID>("rciShooterID");
            OnRCI<RCIRawShot>("rawDataShotReceived");
            OnRCI<RCILogShot>("rciLogShotReceived");
            OnRCI<RCILogDiagnostic>("rciLogDiagnosticReceived");
            OnRCI<RCILogGroupHeader>("rciLogGroupHeaderReceived");
            OnRCI<RCILogGroupFooter>("rciLogGroupFooterReceived");
            OnRCI<RCILogPracticeHeader>("rciLogPracticeHeaderReceived");
            OnRCI<RCILogPracticeFooter>("rciLogPracticeFooterReceived");
            OnRCI<RCIIdentificationID>("rciIdentificationIDReceived");
            OnRCI<RCILogEntry>("rciLogEntryReceived");
            OnRCI<RCILogCleared>("rciLogClearedReceived");
            OnRCI<RCIME931StatusChanged>("rciME931StatusChangedReceived");
            OnRCI<RCIIdleMessage>("rciIdleMessageReceived");
            OnRCI<RCITargetChanged>("rciTargetChangedReceived");
            OnRCI<RCIGetPracticeName>("rciGetPracticeName");
            OnRCI<RCIBarcode>("rciBarcodeReceived");
            OnRCI<RCIUnknown>("unknownRCIReceived");

            Connect();
        }

        private void OnRCI<T>(string clientMethod) where T : RCIUnknown
        {
            mHubProxy.On<T>(clientMethod, message => RCIMessageReceived?.Invoke(this, new RCIEventArgs(message)));
        }

        private void OnStateChanged(StateChange change)
        {
            BravorioApiConnectionState newState;
            if (change.NewState == ConnectionState.Connected && change.OldState == ConnectionState.Connecting)
            {
                newState = BravorioApiConnectionState.Connected;
            }
            else if (change.NewState == ConnectionState.Disconnected)
            {
                // A start that fails goes from Connecting straight back to Disconnected.
                newState = change.OldState == ConnectionState.Connecting ? BravorioApiConnectionState.ConnectionFailed : BravorioApiConnectionState.Disconnected;
            }
            else
            {
                // Connecting and SignalR's own reconnect keep the connection and its login.
                return;
            }
            ConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs(newState));
        }

        /// <summary>
        /// Starts connecting and returns at once; ConnectionStateChanged tells the outcome.
        /// </summary>
        public void Connect()
        {
            // Started on the thread pool, so handlers subscribed right after the constructor, or a
            // Connect called from a ConnectionStateChanged handler, are safe. The start's own
            // failure is reported through the state change, so its exception is only observed.
            Task.Run(() => mConnection.Start()).ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }

        public void Disconnect()
        {
            mConnection.Stop();
        }

        public void Dispose()
        {
            mConnection.Dispose();
        }

        private void Invoke(string method, params object[] args)
        {
            // Each call waits for the server, so calls reach the devices in the order they are made.
            mHubProxy.Invoke(method, args).GetAwaiter().GetResult();
        }

        #region IIxvoVio Members

        public void Login(string uniqueClientName)
        {
            Invoke("Login", uniqueClientName);
        }

        public void SendBarcode(BravorioDevice device, string barcode)
        {
            Invoke("SendBarcode", device, barcode);
        }

        public void SendDemoOnOff(BravorioDevice device, bool on = true)
        {
            Invoke("SendDemoOnOff", device, on);
        }

        public void RequestDemoShot(BravorioDevice device)
        {
            Invoke("RequestDemoShot", device);
        }

        public void RequestIdle(BravorioDevice device)
        {
            Invoke("RequestIdle", device);
        }

        public void RecoveryFrom(BravorioDevice device, int sequenceNumber = 0)
        {
            Invoke("RecoveryFrom", device, sequenceNumber);
        }

        public void ClearLog(BravorioDevice device)
        {
            Invoke("ClearLog", device);
        }

        public void SendShooterName(BravorioDevice device, string shooterName)
        {
            Invoke("SendShooterName", device, shooterName);
        }

        public void SendProgramName(BravorioDevice device, string practiceName)
        {
            Invoke("SendProgramName", device, practiceName);
        }

        public void SendGenericCommand(BravorioDevice device, byte[] command)
        {
            Invoke("SendGenericCommand", device, command);
        }

        public void ConfigureLonInterface(BravorioApiConstants.LonInterfaceConfiguration lonConfiguration)
        {
            Invoke("ConfigureLonInterface", lonConfiguration);
        }

        public void RequestConnectedDevices()
        {
            Invoke("RequestConnectedDevices");
        }

        #endregion
    }
}
