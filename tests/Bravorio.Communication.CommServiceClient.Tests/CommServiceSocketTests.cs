using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Bravorio.Common;
using Bravorio.Communication.CommServiceClient;
using Bravorio.Communication.CommServiceClient.Contracts;
using Bravorio.Communication.Common;
using Bravorio.Communication.Common.DeviceInfo;
using Bravorio.Communication.Common.RoutingTable;
using Xunit;

namespace Bravorio.Communication.CommServiceClient.Tests
{
    /// <summary>
    /// The test itself plays the CommService: a TCP peer on 127.0.0.1 (ephemeral port) that
    /// speaks the &lt;RcData&gt; handshake.
    /// </summary>
    public class CommServiceSocketTests : IDisposable
    {
        private static readonly TimeSpan cWait = TimeSpan.FromSeconds(10);
        private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
        private readonly BlockingCollection<ConnectionState> mStates = new BlockingCollection<ConnectionState>();
        private readonly CommServiceSocket mClient;
        private NetworkStream mPeer;
        private byte[] mPending = new byte[0];

        public CommServiceSocketTests()
        {
            mListener.Start();
            mClient = new CommServiceSocket("Api", "127.0.0.1", ((IPEndPoint)mListener.LocalEndpoint).Port);
            mClient.ConnectionChanged += (s, e) => mStates.Add(e.Value);
        }

        [Fact]
        public void HandshakeConnectsAndRoutingTableArrivesAsTable()
        {
            // as the server (014) does: the routing table goes out once the state is Registered
            mClient.ConnectionChanged += (s, e) =>
            {
                if (e.Value == ConnectionState.Registered)
                {
                    var table = new RoutingTableDataTable();
                    table.AddRoutingTableRow("CS\\LonDriver", "LONIncomming");
                    mClient.SetRoutingTable(table);
                }
            };
            var devices = new BlockingCollection<DeviceInfoDataTable>();
            mClient.OnReceive += (s, e) => { };
            mClient.DeviceListReceived += (s, e) => devices.Add(e.Value);

            Handshake("ConnectionAccepted");

            Assert.Equal(ConnectionState.Registered, NextState());
            Assert.Equal(ConnectionState.Registered, mClient.IsConnected);
            RemoteCommand routing = Read();
            Assert.Equal("RoutingTable", routing.Command);
            Assert.Equal("CS", routing.LogicalDestination);
            Assert.Equal("CS\\Api", routing.LogicalSource);
            var received = new RoutingTableDataTable();
            received.ReadXml(new MemoryStream(Convert.FromBase64String(routing.Parameter)));
            Assert.Equal(new object[] { "CS\\LonDriver", "LONIncomming" }, received.Rows[0].ItemArray);

            var list = new DeviceInfoDataTable();
            list.AddDeviceInfoRow("CS\\LonDriver", "Lon driver");
            var stream = new MemoryStream();
            list.WriteXml(stream);
            Write(new RemoteCommand("CS\\Api", "CS", "GetConnectedDevicesAnswer", Convert.ToBase64String(stream.ToArray())));
            DeviceInfoDataTable got;
            Assert.True(devices.TryTake(out got, cWait));
            DeviceInfoRow row = got.Rows.Cast<DeviceInfoRow>().Single();
            Assert.Equal("CS\\LonDriver", row.DeviceID);
            Assert.Equal("Lon driver", row.Info);
        }

        [Fact]
        public void RejectedNameLeavesItUnconnected()
        {
            Handshake("ConnectionRejectedClientNameInUse");

            Assert.Equal(ConnectionState.Disconnected, NextState());
            Assert.Equal(ConnectionState.Disconnected, mClient.IsConnected);
            Assert.False(mStates.TryTake(out _, 500), "no immediate reconnect after a rejection");

            // once the name is free, connecting again registers
            Handshake("ConnectionAccepted");
            Assert.Equal(ConnectionState.Registered, NextState());
        }

        [Fact]
        public void ServiceClosingMidCommandLeadsToACleanReconnect()
        {
            Handshake("ConnectionAccepted");
            Assert.Equal(ConnectionState.Registered, NextState());
            byte[] bytes = new RemoteCommand("CS\\Api", "CS", "Ping", string.Empty).ToStream();
            mPeer.Write(bytes, 0, bytes.Length / 2);
            mPeer.Close();

            Assert.Equal(ConnectionState.Disconnected, NextState());
            Handshake("ConnectionAccepted", false);
            Assert.Equal(ConnectionState.Registered, NextState());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void KeepsReceivingAfterAThrowingSubscriberOrASecondConnect(bool connectAgain)
        {
            var received = new BlockingCollection<string>();
            mClient.OnReceive += (s, e) =>
            {
                received.Add(e.RemoteCommand.Command);
                if (!connectAgain)
                {
                    throw new InvalidOperationException("subscriber fails");
                }
            };
            Handshake("ConnectionAccepted");
            Assert.Equal(ConnectionState.Registered, NextState());

            foreach (string name in new[] { "One", "Two" })
            {
                if (connectAgain)
                {
                    mClient.ConnectToCommService();
                }
                Write(new RemoteCommand("CS\\Api", "CS", name, string.Empty));
                Assert.True(received.TryTake(out string command, cWait), name + " not received");
                Assert.Equal(name, command);
            }
            Assert.Equal(ConnectionState.Registered, mClient.IsConnected);
        }

        private void Handshake(string verdict, bool connect = true)
        {
            if (connect)
            {
                mClient.ConnectToCommService();
            }
            TcpClient peer = mListener.AcceptTcpClient();
            mPeer = peer.GetStream();
            mPending = new byte[0];
            mPeer.ReadTimeout = (int)cWait.TotalMilliseconds;
            Assert.Equal(ConnectionState.Unregistered, NextState());

            Write(new RemoteCommand(string.Empty, "CS", "RequestClientInfo", string.Empty));
            RemoteCommand answer = Read();
            Assert.Equal("AnswerClientInfo", answer.Command);
            Assert.Equal("Api", answer.Parameter);
            Assert.Equal("CS\\Api", mClient.ClientID);

            Write(new RemoteCommand("CS\\Api", "CS", verdict, string.Empty));
        }

        private ConnectionState NextState()
        {
            ConnectionState state;
            Assert.True(mStates.TryTake(out state, cWait));
            return state;
        }

        private void Write(RemoteCommand command)
        {
            byte[] bytes = command.ToStream();
            mPeer.Write(bytes, 0, bytes.Length);
        }

        private RemoteCommand Read()
        {
            var buffer = new byte[1000];
            while (true)
            {
                byte[][] commands = RemoteCommand.CommandsFromStream(mPending, out byte[] rest);
                if (commands.Length > 0)
                {
                    mPending = commands.Skip(1).SelectMany(c => c).Concat(rest).ToArray();
                    return RemoteCommand.FromStream(commands[0]);
                }
                int n = mPeer.Read(buffer, 0, buffer.Length);
                Assert.True(n > 0, "CommServiceSocket closed the connection");
                mPending = mPending.Concat(buffer.Take(n)).ToArray();
            }
        }

        public void Dispose()
        {
            mClient.Dispose();
            mPeer?.Dispose();
            mListener.Stop();
        }
    }
}
