namespace Bravorio.Communication.CommServiceClient
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using Bravorio.Communication.CommServiceClient.Contracts;
    using Bravorio.Communication.Common;
    using Bravorio.Communication.Common.DeviceInfo;
    using Bravorio.Communication.Common.RoutingTable;
    using Bravorio.Common;
    using System.Globalization;

    /// <summary>
    /// Defines a the socket client used by CommService.
    /// </summary>
    public class CommServiceSocket : ICommServiceClientSocket, IDisposable
    {
        #region Constructors and destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CommServiceSocket"/> class.
        /// </summary>
        /// <param name="clientName">Name of the client.</param>
        public CommServiceSocket(string clientName) : this(clientName, Constants.Socket.cIPAddressLocalHost, Constants.Socket.cPort)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="CommServiceSocket"/> class.
        /// </summary>
        /// <param name="clientName">  Name of the client within the CommService.</param>
        /// <param name="ipAddress">   IP address of the CommService.</param>
        /// <param name="port">        Port of the CommService.</param>
        public CommServiceSocket(string clientName, string ipAddress, int port)
        {
            this.mClientName = clientName;
            this.mCommServiceIP = ipAddress;
            this.mCommServicePort = port;

            // Each BeginReceive reads at most 1000 bytes. A command longer than that, or one split
            // by TCP, is rebuilt from mIncompleteData.
            this.mDataBuffer = new byte[CommunicationConstants.cBufferSize];

            // The timer raises Elapsed every 20 seconds (cReconnectInterval = 20000 ms). It is
            // started only after a failed or rejected connect, and the handler stops it first, so
            // each failure leads to exactly one retry.
            this.mTryToConnectTimer = new System.Timers.Timer(cReconnectInterval);
            this.mTryToConnectTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.mTryToConnectTimer_Elapsed);
        }

        /// <summary>
        /// Handles the Elapsed event of the mTryToConnectTimer control.
        /// </summary>
        /// <param name="sender">Event source object.</param>
        /// <param name="e">Event argument object.</param>
        private void mTryToConnectTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is stopped before Connect runs so no further tick can start a second
            // Connect while this one is still running. If Connect fails again, it restarts the
            // timer itself.
            this.mTryToConnectTimer.Stop();
            this.Connect();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Connect to the CommService.
        /// </summary>
        private void Connect()
        {
            IPEndPoint commServiceAddress = new System.Net.IPEndPoint(
                System.Net.IPAddress.Parse(this.mCommServiceIP),
                this.mCommServicePort);

            if (this.mSocket != null)
            {
                // An existing socket is kept only if it already points at the configured endpoint.
                // Otherwise it is closed under the same lock that OnDataReceived holds, so a
                // receive in progress does not see a half-closed socket.
                if (!this.mSocket.RemoteEndPoint.Equals(commServiceAddress))
                {
                    lock (this)
                    {
                        this.mSocket.Close(1);
                        this.mSocket = null;
                    }
                    this.SetConnectionStatus(ConnectionState.Disconnected);
                }
            }

            if (this.mSocket == null)
            {
                // A new connection must go through the handshake again. Until ConnectionAccepted or
                // ConnectionRejectedClientNameInUse arrives, OnDataReceived treats every command as
                // handshake traffic. A partial command left from an earlier connection is dropped.
                this.mIsSocketIdentificationFinished = false;
                this.mIncompleteData = null;
                this.mSocket = new Socket(
                    System.Net.Sockets.AddressFamily.InterNetwork,
                    System.Net.Sockets.SocketType.Stream,
                    System.Net.Sockets.ProtocolType.Tcp);

                try
                {
                    this.mSocket.Connect(commServiceAddress);
                    // Unregistered only means the TCP link is up. Registered is set later,
                    // when the service answers ConnectionAccepted.
                    this.SetConnectionStatus(ConnectionState.Unregistered);
                    this.WaitForData();
                }
                catch (SocketException)
                {
                    if (this.mSocket != null)
                    {
                        this.mSocket.Close();
                        this.mSocket = null;
                    }
                    // A refused or unreachable service is retried by the timer, once every 20
                    // seconds, rather than in a loop.
                    this.mTryToConnectTimer.Start();
                }
            }
         }

        /// <summary>
        /// Sets the connection status of the client to the CommService.
        /// </summary>
        /// <param name="isConnected">If set to True the client has a connection to the CommService, otherwise the client is disconnected from the CommService.</param>
        private void SetConnectionStatus(ConnectionState isConnected)
        {
            // ConnectionChanged is raised only when the state actually changes. Repeated
            // Disconnected calls from the error paths raise it at most once.
            if (isConnected != this.mConnectionState)
            {
                this.mConnectionState = isConnected;
                this.OnConnectionChanged(new ValueChangedEventArgs<ConnectionState>(isConnected));
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Called when data are received from Remote Device.
        /// </summary>
        /// <param name="commandList">An array of commands received from the remote side./></param. >
        protected void OnDataReceive(byte[][] commandList)
        {
            // If nothing is subscribed to OnReceive, the whole batch is ignored. That includes the
            // device list answer and request, so DeviceListReceived and DeviceListRequestReceived
            // are raised only while OnReceive has a subscriber.
            if (this.OnReceive != null)
            {
                foreach (byte[] command in commandList)
                {
                    RemoteCommand remoteCommand = RemoteCommand.FromStream(command);

                    if (remoteCommand != null)
                    {
                        // Only commands addressed to this client's ID are checked for the device
                        // list commands. OnReceive below is still raised for every command that
                        // parses, whatever its destination.
                        if (remoteCommand.LogicalDestination.Equals(this.mClientID))
                        {
                            switch (remoteCommand.Command)
                            {
                                case "GetConnectedDevicesAnswer":
                                    // The parameter of GetConnectedDevicesAnswer holds the device
                                    // table as XML encoded in Base64, the same form
                                    // SendConnectedDevices produces.
                                    using (MemoryStream deviceInfoMemoryStream = new MemoryStream(System.Convert.FromBase64String(remoteCommand.Parameter)))
                                    {
                                        DeviceInfoDataTable deviceInfo = new DeviceInfoDataTable();
                                        deviceInfo.ReadXml(deviceInfoMemoryStream);
                                        this.OnDeviceListReceived(new ValueChangedEventArgs<DeviceInfoDataTable>(deviceInfo));
                                    }
                                    break;

                                case "GetConnectedDevices":
                                    this.OnDeviceListRequestReceived(new ValueChangedEventArgs<string>(remoteCommand.LogicalSource));
                                    break;
                            }
                        }

                        // The device list commands are also passed on through OnReceive, after
                        // their specific event has been raised.
                        this.OnReceive(this, new MessageReceivedEventArgs(remoteCommand));
                    }
                }
            }
        }

        /// <summary>
        /// Called when the connection status has changed.
        /// </summary>
        /// <param name="e">Contains the new connection status.</param>
        private void OnConnectionChanged(ValueChangedEventArgs<ConnectionState> e)
        {
            if (this.ConnectionChanged != null)
            {
                this.ConnectionChanged(this, e);
            }
        }

        /// <summary>
        /// Called when a list of devices connected to the CommService is received.
        /// </summary>
        /// <param name="e">Contains a list of connected devices./></param>
        private void OnDeviceListReceived(ValueChangedEventArgs<DeviceInfoDataTable> e)
        {
            if (this.DeviceListReceived != null)
            {
                this.DeviceListReceived(this, e);
            }
        }

        /// <summary>
        /// Called when a request for a list of devices is received.
        /// </summary>
        /// <param name="e">Contains the identification of the devices requesting the list of devices./></param>
        private void OnDeviceListRequestReceived(ValueChangedEventArgs<string> e)
        {
            if (this.DeviceListRequestReceived != null)
            {
                this.DeviceListRequestReceived(this, e);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Waits for data from the CommService.
        /// </summary>
        private void WaitForData()
        {
            try
            {
                // The callback delegate is created once and reused for every BeginReceive.
                if (this.mClientCallBack == null)
                {
                    this.mClientCallBack = new AsyncCallback(this.OnDataReceived);
                }

                // The buffer is passed as the state object so OnDataReceived reads it back from
                // the IAsyncResult.
                this.mSocket.BeginReceive(this.mDataBuffer, 0, this.mDataBuffer.Length, System.Net.Sockets.SocketFlags.None, this.mClientCallBack, this.mDataBuffer);
            }
            catch (SocketException)
            {
                // When starting a receive fails, the socket is dropped and Connect is called at
                // once. If that connect fails too, retries fall back to the timer.
                if (this.mSocket != null)
                {
                    this.mSocket.Close();
                    this.mSocket = null;
                }
                this.SetConnectionStatus(ConnectionState.Disconnected);
                this.Connect();
            }
        }

        /// <summary>
        /// Called when data from the CommService are received.
        /// </summary>
        /// <param name="asyn">The asyn.</param>
        private void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                byte[] buffer = (byte[])asyn.AsyncState;
                // This lock serializes receive handling with the socket close in Connect and
                // Dispose. If the socket has already been set to null, the completed receive is
                // dropped and no new receive is started.
                lock (this)
                {
                    if (this.mSocket != null)
                    {
                        int dataLength = this.mSocket.EndReceive(asyn);
                        byte[] receivedData = new byte[dataLength];
                        Buffer.BlockCopy(buffer, 0, receivedData, 0, dataLength);

                        // An empty read means the service closed the connection. It is handled like
                        // a socket error (see below): the socket is closed and Connect is called.
                        if (receivedData.Length == 0)
                        {
                            throw new SocketException((int)SocketError.Disconnecting);
                        }
                        else
                        {
                            byte[] totalData = receivedData;

                            // This must be added to the data received if the data was split up.
                            if (this.mIncompleteData != null)
                            {
                                // Leftover bytes from the previous receive go in front of the new
                                // bytes. For example, 30 leftover bytes plus 1000 new ones give a
                                // 1030-byte stream that is parsed as one.
                                totalData = new byte[this.mIncompleteData.Length + receivedData.Length];
                                this.mIncompleteData.CopyTo(totalData, 0);
                                receivedData.CopyTo(totalData, this.mIncompleteData.Length);

                                // Reset mIncompleteData. New mIncompleteData shall only be assigned if this data does not contain any whole commands.
                                this.mIncompleteData = null;
                            }

                            byte[] incompleteData;
                            // CommandsFromStream returns only the whole commands. The trailing
                            // partial command comes back in incompleteData.
                            byte[][] command = RemoteCommand.CommandsFromStream(totalData, out incompleteData);

                            // The partial tail is kept only when it is non-empty, so
                            // mIncompleteData stays null when the stream ended exactly on a
                            // command boundary.
                            if (incompleteData.Length > 0)
                            {
                                this.mIncompleteData = incompleteData;
                            }

                            // Before identification has finished, only the handshake commands
                            // below are acted on. Any other command in the same batch is discarded
                            // and never reaches OnReceive.
                            if (!this.mIsSocketIdentificationFinished)
                            {
                                foreach (byte[] onecommand in command)
                                {
                                    RemoteCommand remoteCommand = RemoteCommand.FromStream(onecommand);
                                    if (remoteCommand != null)
                                    {
                                        // The first RequestClientInfo arrives without a
                                        // destination. The client ID is built from the sender and
                                        // the client name, for example source "CS1" and name
                                        // "Logger" give "CS1\Logger". The command's destination is
                                        // then set to that ID so the switch below handles it.
                                        if (String.IsNullOrEmpty(remoteCommand.LogicalDestination) && remoteCommand.Command == "RequestClientInfo")
                                        {
                                            // InvariantCulture keeps the ID format independent of
                                            // the machine's culture settings.
                                            this.mClientID = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", remoteCommand.LogicalSource, this.mClientName);
                                            // The sender of RequestClientInfo becomes the
                                            // destination of the routing table and device list
                                            // requests sent later.
                                            this.mCommService = remoteCommand.LogicalSource;
                                            remoteCommand.LogicalDestination = this.mClientID;
                                        }

                                        if (remoteCommand.LogicalDestination.Equals(this.mClientID))
                                        {
                                            switch (remoteCommand.Command)
                                            {
                                                case "RequestClientInfo":
                                                    // Sends answer to the CommService, with the name of the CommService Client.
                                                    RemoteCommand answer = new RemoteCommand(remoteCommand.LogicalSource, this.mClientID, "AnswerClientInfo", this.mClientName, "SingleNode", string.Empty);
                                                    // The reply is sent synchronously while the receive
                                                    // lock is held.
                                                    this.mSocket.Send(answer.ToStream());
                                                    break;

                                                case "ConnectionAccepted":
                                                    // From here on, received commands go to
                                                    // OnDataReceive instead of the handshake switch.
                                                    this.mIsSocketIdentificationFinished = true;
                                                    this.SetConnectionStatus(ConnectionState.Registered);
                                                    break;

                                                case "ConnectionRejectedClientNameInUse":
                                                    // Identification is marked finished even on
                                                    // rejection. The socket is closed and dropped, so no
                                                    // new receive is started; the timer retries the
                                                    // connect, as the name may be free by then.
                                                    this.mIsSocketIdentificationFinished = true;
                                                    this.mSocket.Close();
                                                    this.mSocket = null;
                                                    this.SetConnectionStatus(ConnectionState.Disconnected);
                                                    this.mTryToConnectTimer.Start();

                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                this.OnDataReceive(command);
                            }
                        }

                        // A new receive is started only after the current batch has been fully
                        // handled, so callbacks for one socket never overlap. After a rejection
                        // the socket is gone and none is started.
                        if (this.mSocket != null)
                        {
                            this.WaitForData();
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                /* This may take place if an instance of this class is disposed while waiting for data. In this case the data received are discarded. */
            }
            catch (SocketException)
            {
                // A socket error while receiving leads to an immediate reconnect, the same way as
                // in WaitForData.
                if (this.mSocket != null)
                {
                    this.mSocket.Close();
                    this.mSocket = null;
                }
                this.SetConnectionStatus(ConnectionState.Disconnected);
                this.Connect();
            }
            catch (Exception)
            {
                // Any other exception, for example from parsing a command or from a subscriber's
                // handler, drops the rest of that batch only. The connection stays up and the next
                // receive is started, under the same lock as above.
                lock (this)
                {
                    if (this.mSocket != null)
                    {
                        this.WaitForData();
                    }
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Connects to the CommService.
        /// </summary>
        public void ConnectToCommService()
        {
            this.Connect();
        }

        /// <summary>
        /// Sends data to the remote device.
        /// </summary>
        /// <param name="remoteCommand">The remote command.</param>
        public void Send(RemoteCommand remoteCommand)
        {
            // If the socket is not connected, the command is dropped without any error. Callers
            // cannot tell from this method whether it was sent.
            if (this.mSocket != null && this.mSocket.Connected)
            {
                this.mSocket.Send(remoteCommand.ToStream());
            }
        }

        /// <summary>
        /// Updates CommService with a new routing table.
        /// </summary>
        /// <param name="routingTable">A new Routing table.</param>
        public void SetRoutingTable(RoutingTableDataTable routingTable)
        {
            // The routing table goes out as XML encoded in Base64 and is addressed to the service
            // learned in the handshake. Before the handshake, mCommService and mClientID are still
            // unset.
            using (MemoryStream routingTableMemoryStream = new MemoryStream())
            {
                routingTable.WriteXml(routingTableMemoryStream);
                RemoteCommand routingTableCommand = new RemoteCommand(
                    this.mCommService,
                    this.mClientID,
                    "RoutingTable",
                    System.Convert.ToBase64String(routingTableMemoryStream.ToArray()),
                    "SingleNode",
                    string.Empty);

                if (this.mSocket != null && this.mSocket.Connected)
                {
                    this.mSocket.Send(routingTableCommand.ToStream());
                }

            }
        }

        /// <summary>
        /// Sends a list of devices connected to the CommService.
        /// </summary>
        /// <param name="deviceInfo">A list of connected devices.</param>
        /// <param name="recipient">Deviceinfo shall be sent to the recipient.s</param>
        public void SendConnectedDevices(DeviceInfoDataTable deviceInfo, string recipient)
        {
            // The device list is sent to the given recipient, usually the LogicalSource reported
            // by DeviceListRequestReceived.
            using (MemoryStream deviceInfoMemoryStream = new MemoryStream())
            {
                deviceInfo.WriteXml(deviceInfoMemoryStream);
                RemoteCommand deviceInfoCommand = new RemoteCommand(
                    recipient,
                    this.mClientID,
                    "GetConnectedDevicesAnswer",
                    System.Convert.ToBase64String(deviceInfoMemoryStream.ToArray()),
                    "SingleNode",
                    string.Empty);

                if (this.mSocket != null && this.mSocket.Connected)
                {
                    this.mSocket.Send(deviceInfoCommand.ToStream());
                }

            }
        }

        /// <summary>
        /// Called when the CommService issues a connection reset (a request for the
        /// transmission of CommService's routing table to the CommService).
        /// </summary>
        public void FireConnectionResetEvent()
        {
            if (this.ConnectionReset != null)
            {
                this.ConnectionReset(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Request a list of devices connected to the CommService and expects an answer containing this.
        /// </summary>
        public void RequestConnectedDevices()
        {
            RemoteCommand deviceInfoCommand = new RemoteCommand(
                this.mCommService,
                this.mClientID,
                "GetConnectedDevices",
                string.Empty,
                "SingleNode",
                string.Empty);

            if (this.mSocket != null && this.mSocket.Connected)
            {
                this.mSocket.Send(deviceInfoCommand.ToStream());
            }
        }

        /// <summary>
        /// Receive message event.
        /// </summary>
        public event MessageReceivedEventHandler OnReceive;

        /// <summary>
        /// Raised when the communication management class changes connection status to remote device.
        /// </summary>
        public event ValueChangedEventHandler<ConnectionState> ConnectionChanged;

        /// <summary>
        /// Raised when a list of devices connected to the CommService is received.
        /// </summary>
        public event ValueChangedEventHandler<DeviceInfoDataTable> DeviceListReceived;

        /// <summary>
        /// Raised when Communication management layer reveives a connection reset from
        /// the CommService.
        /// </summary>
        public event EventHandler ConnectionReset;

        /// <summary>
        /// Raised when a request for a list of devices connected to the CommService is received.
        /// </summary>
        public event ValueChangedEventHandler<string> DeviceListRequestReceived;
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Invoked when this object is being removed from the application
        /// and will be subject to garbage collection.
        /// </summary>
        public void Dispose()
        {
            // The timer is stopped first so a pending tick cannot reconnect after the socket has
            // been closed.
            if (this.mTryToConnectTimer != null)
            {
                this.mTryToConnectTimer.Stop();
                this.mTryToConnectTimer = null;
            }

            lock (this)
            {
                if (this.mSocket != null)
                {
                    // Close(1) gives pending outgoing data up to one second to be sent before the
                    // socket is closed.
                    this.mSocket.Close(1);
                    this.mSocket = null;
                }
                // Disposing always ends in Disconnected, which raises ConnectionChanged if the
                // client was in any other state.
                this.SetConnectionStatus(ConnectionState.Disconnected);
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets the name of the mCommServiceName.
        /// </summary>
        public string CommServiceName
        {
            get { return this.mCommService; }
        }

        /// <summary>
        /// Gets the client ID.
        /// </summary>
        public string ClientID
        {
            get { return this.mClientID; }
        }

        /// <summary>
        /// Gets A value indicating whether this <see cref="CommServiceSocket"/> is
        /// connected to the CommService or not.
        /// </summary>
        /// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
        public ConnectionState IsConnected
        {
            get { return this.mConnectionState; }
        }
        #endregion

        #region Priavte data

        // <summary>
        // Defines the interval for checking CommService for re-connection.
        // </summary>
        private const int cReconnectInterval = 20000;

        /// <summary>
        /// Contains the Socket used for communication.
        /// </summary>
        private Socket mSocket;

        /// <summary>
        /// Used when awaiting CommService for re-connection.
        /// </summary>
        private System.Timers.Timer mTryToConnectTimer;

        /// <summary>
        /// Used when data is received.
        /// </summary>
        private AsyncCallback mClientCallBack;

        /// <summary>
        /// Contains the name of the client.
        /// </summary>
        private string mClientName;

        /// <summary>
        /// Contains the ID of the client.
        /// </summary>
        private string mClientID;

        /// <summary>
        /// Contains the name of the CommService hosting this client.
        /// </summary>
        private string mCommService;

        /// <summary>
        /// Contains the IP address of the CommService hosting this client.
        /// </summary>
        private string mCommServiceIP;

        /// <summary>
        /// Contains the port of the CommService hosting this client.
        /// </summary>
        private int mCommServicePort;

        /// <summary>
        /// Contains data received by one single receive.
        /// </summary>
        private byte[] mDataBuffer;

        /// <summary>
        /// Contains data that have been received in an incomplete format.
        /// </summary>
        private byte[] mIncompleteData;

        /// <summary>
        /// Contians the state of the connection with CommService.
        /// </summary>
        private ConnectionState mConnectionState;

        /// <summary>
        /// Indicates whether the communication with the CommService is at the 
        /// socket level (identification) or at application level.
        /// </summary>
        private bool mIsSocketIdentificationFinished;

        #endregion
    }
}
