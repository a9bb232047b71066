using System;
using Bravorio.Common;
using Bravorio.Communication.Common;
using Bravorio.Communication.Common.DeviceInfo;
using Bravorio.Communication.Common.RoutingTable;

namespace Bravorio.Communication.CommServiceClient.Contracts
{
    public interface ICommServiceClientSocket
    {
        /// <summary>Attempt to connect to the CommService.</summary>
        void ConnectToCommService();
        
        void Send(RemoteCommand remoteCommand);
        void SetRoutingTable(RoutingTableDataTable routingTable);
        /// <summary>
        /// The answer arrives later through DeviceListReceived, not as a return value.
        /// </summary>
        void RequestConnectedDevices();
        /// <summary>Send the list of available endpoints that are currently connected to CommService
        /// to the <paramref name="recipient"/> identified by URI.</summary>
        void SendConnectedDevices(DeviceInfoDataTable deviceInfo, string recipient);
        /// <summary>
        /// Both identifiers are read-only; the implementation decides when they are set.
        /// </summary>
        string CommServiceName { get; }
        string ClientID { get; }
        /// <summary>
        /// Returns a three-valued state rather than a boolean; check for Registered, not merely for
        /// any value other than Disconnected.
        /// </summary>
        ConnectionState IsConnected { get; }
        /// <summary>
        /// Raises ConnectionReset so subscribers can react as if the connection to the CommService
        /// was reset.
        /// </summary>
        void FireConnectionResetEvent();

        /// <summary>When a message is received from the CommService, this event will fire.</summary>
        event MessageReceivedEventHandler OnReceive;
        /// <summary>Notifies clients when the connection status changes.</summary>
        event ValueChangedEventHandler<ConnectionState> ConnectionChanged;
        /// <summary>Notifies clients when the list of connected devices is retrieved.</summary>
        event ValueChangedEventHandler<DeviceInfoDataTable> DeviceListReceived;
        /// <summary>Notifies clients when the connection to the CommService is reset</summary>
        event EventHandler ConnectionReset;
        /// <summary>Notifies clients that the list of connected devices has been requested.</summary>
        event ValueChangedEventHandler<string> DeviceListRequestReceived;
    }
}
