// Replaces the Bravorio CommService and its LonDriver (the Windows service "BravorioCommService",
// not in the repo): listens on 127.0.0.1:4200 (or the port given as first argument), does the
// client-info handshake, takes each client's routing table, answers GetConnectedDevices, and plays
// the lane devices behind the LonDriver: it answers the RCI frames of 014's IxvoVio (idle request,
// log recovery, clear log, demo shot) with device messages in the layout RCIFactory decodes.
// Every frame that comes in is printed as one line "<destination> <hex parameters>"; device
// messages going out are printed as "-> <source> <hex parameters>".
// Standard input injects device messages (lane = subnet, X/Y as the message carries them):
//   shot <subnet> <x> <y>    a raw shot (code 1020) from that lane
//   log <subnet> <x> <y>     a logged shot (code 60): stored in the lane's log and reported
//   rci <subnet> <hex bytes> any device message from that lane, bytes as given
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Bravorio.Common;
using Bravorio.Communication.BravorioApi.Contracts;
using Bravorio.Communication.Common;
using Bravorio.Communication.Common.DeviceInfo;
using Bravorio.Communication.Common.RoutingTable;

namespace Bravorio.Communication.CommService
{
    internal class Program
    {
        private const string cServiceName = "CS";
        private const string cLonDriver = cServiceName + "\\" + CommunicationConstants.cLonDriverName;
        private static readonly object sLock = new object();
        private static readonly List<Client> sClients = new List<Client>();
        private static readonly SortedDictionary<int, Lane> sLanes = new SortedDictionary<int, Lane>();
        private static readonly Random sRandom = new Random();

        private class Client
        {
            public Socket Socket;
            public string ID;
            public List<string> Paths = new List<string>();
        }

        /// <summary>
        /// A lane is the device on one subnet; its log entries are numbered from 1 on.
        /// </summary>
        private class Lane
        {
            public readonly List<byte[]> Log = new List<byte[]>();
            public ushort NextEventOrdinal = 1;
        }

        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 4200;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("CommService listening on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(() =>
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    new Thread(() => Serve(socket)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Inject(line);
            }
            // Without standard input the service keeps running until it is ended.
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Serve(Socket socket)
        {
            var client = new Client { Socket = socket };
            var buffer = new byte[CommunicationConstants.cBufferSize];
            byte[] pending = new byte[0];
            try
            {
                Send(client, new RemoteCommand(string.Empty, cServiceName, RemoteCommand.CommandType.cRequestClientInfo, string.Empty));
                int length;
                while ((length = socket.Receive(buffer)) > 0)
                {
                    foreach (byte[] frame in RemoteCommand.CommandsFromStream(pending.Concat(buffer.Take(length)).ToArray(), out pending))
                    {
                        RemoteCommand command = RemoteCommand.FromStream(frame);
                        if (command != null && !Handle(client, command))
                        {
                            return;
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            finally
            {
                lock (sLock)
                {
                    sClients.Remove(client);
                }
                socket.Close();
                if (client.ID != null)
                {
                    Console.WriteLine("{0} disconnected", client.ID);
                }
            }
        }

        /// <summary>
        /// Acts on one command of a client; false ends the connection.
        /// </summary>
        private static bool Handle(Client client, RemoteCommand command)
        {
            switch (command.Command)
            {
                case RemoteCommand.CommandType.cAnswerClientInfo:
                    string id = cServiceName + "\\" + command.Parameter;
                    lock (sLock)
                    {
                        bool inUse = sClients.Any(c => c.ID == id);
                        Console.WriteLine("{0} {1}", id, inUse ? "rejected, name in use" : "accepted");
                        Send(client, new RemoteCommand(id, cServiceName, inUse ? RemoteCommand.CommandType.cConnectionRejected : RemoteCommand.CommandType.cConnectionAccepted, string.Empty));
                        if (inUse)
                        {
                            return false;
                        }
                        client.ID = id;
                        sClients.Add(client);
                    }
                    break;
                case RemoteCommand.CommandType.cRoutingTable:
                    var table = new RoutingTableDataTable();
                    table.ReadXml(new MemoryStream(Convert.FromBase64String(command.Parameter)));
                    DataRow[] rows = table.Rows.Cast<DataRow>().ToArray();
                    lock (sLock)
                    {
                        client.Paths = rows.Select(r => (string)r["Path"]).ToList();
                    }
                    Console.WriteLine("{0} RoutingTable {1}", command.LogicalSource, string.Join("; ", rows.Select(r => r["Path"] + "=" + r["Alias"])));
                    break;
                case RemoteCommand.CommandType.cGetConnectedDevices:
                    Console.WriteLine("{0} GetConnectedDevices", command.LogicalSource);
                    var list = new DeviceInfoDataTable();
                    list.AddDeviceInfoRow(cLonDriver, "LonDriver");
                    lock (sLock)
                    {
                        sClients.ForEach(c => list.AddDeviceInfoRow(c.ID, "CommService client"));
                        foreach (int subnet in sLanes.Keys)
                        {
                            list.AddDeviceInfoRow(DevicePath(subnet, 1), "Lane " + subnet);
                        }
                    }
                    var stream = new MemoryStream();
                    list.WriteXml(stream);
                    Send(client, new RemoteCommand(command.LogicalSource, cServiceName, RemoteCommand.CommandType.cGetConnectedDevicesAnswer, Convert.ToBase64String(stream.ToArray())));
                    break;
                case RemoteCommand.CommandType.cRCICommand:
                    // printed and answered under the lanes' lock: a message injected once the line
                    // is seen comes after the answer (a log entry is not also in a recovery's replay)
                    lock (sLock)
                    {
                        Console.WriteLine("{0} {1}", command.LogicalDestination, command.Parameter);
                        Answer(command);
                    }
                    break;
                default:
                    Console.WriteLine("{0} {1} {2}", command.LogicalDestination, command.Command, command.Parameter);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Answers an RCI frame for each device it is addressed to: "LONOutgoing\{neuron}_S{s}_N{n}"
        /// (one node), "LONOutgoing\Subnet_{s}" (the lane's device) or "LONOutgoing\" (every lane).
        /// </summary>
        private static void Answer(RemoteCommand command)
        {
            byte[] frame = BinaryConversions.HexStringToBytes(command.Parameter);
            string target = command.LogicalDestination.Substring(command.LogicalDestination.IndexOf('\\') + 1);
            lock (sLock)
            {
                var devices = new List<int[]>();
                if (target.Length == 0)
                {
                    devices.AddRange(sLanes.Keys.Select(s => new[] { s, 1 }));
                }
                else if (target.StartsWith("Subnet_"))
                {
                    devices.Add(new[] { int.Parse(target.Substring(7), CultureInfo.InvariantCulture), 1 });
                }
                else
                {
                    int s = target.LastIndexOf("_S"), n = target.LastIndexOf("_N");
                    devices.Add(new[] { int.Parse(target.Substring(s + 2, n - s - 2), CultureInfo.InvariantCulture), int.Parse(target.Substring(n + 2), CultureInfo.InvariantCulture) });
                }

                foreach (int[] device in devices)
                {
                    Lane lane = GetLane(device[0]);
                    switch (frame.Length >= 2 ? ConvertHelper.ToUshort(frame, 0) : 0)
                    {
                        case 0x4041: // idle enquiry: the idle message with the ordinal the next log entry gets
                            Deliver(device[0], device[1], new byte[] { 0x00, 0x41, (byte)(lane.NextEventOrdinal >> 8), (byte)lane.NextEventOrdinal });
                            break;
                        case 0x0037: // recovery from a sequence number
                        case 0x0038: // recovery of the whole log
                            int from = frame.Length >= 4 && frame[1] == 0x37 ? ConvertHelper.ToUshort(frame, 2) : 0;
                            lane.Log.Where(e => ConvertHelper.ToUshort(e, 2) >= from).ToList().ForEach(e => Deliver(device[0], device[1], e));
                            break;
                        case 0x0021: // clear log
                            lane.Log.Clear();
                            Deliver(device[0], device[1], new byte[] { 0x00, 0x21 });
                            break;
                        case 0x03F3: // demo shot: a raw shot somewhere within 10 mm of the centre
                            Deliver(device[0], device[1], RawShot((float)(sRandom.NextDouble() - 0.5) / 50, (float)(sRandom.NextDouble() - 0.5) / 50));
                            break;
                    }
                }
            }
        }

        private static void Inject(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                int subnet = int.Parse(parts[1], CultureInfo.InvariantCulture);
                lock (sLock)
                {
                    Lane lane = GetLane(subnet);
                    switch (parts[0])
                    {
                        case "shot":
                            Deliver(subnet, 1, RawShot(ParseFloat(parts[2]), ParseFloat(parts[3])));
                            return;
                        case "log":
                            byte[] entry = LogShot(lane, ParseFloat(parts[2]), ParseFloat(parts[3]));
                            lane.Log.Add(entry);
                            Deliver(subnet, 1, entry);
                            return;
                        case "rci":
                            Deliver(subnet, 1, BinaryConversions.HexStringToBytes(string.Join(" ", parts.Skip(2))));
                            return;
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
            }
            Console.WriteLine("usage: shot|log <subnet> <x> <y>, rci <subnet> <hex bytes>");
        }

        /// <summary>
        /// Code 1020 (real-time shot), 38 bytes: time mark at 4, X at 8, Y at 12 (Motorola floats).
        /// </summary>
        private static byte[] RawShot(float x, float y)
        {
            var shot = new byte[38];
            shot[0] = 0x03;
            shot[1] = 0xFC;
            ConvertHelper.UintToByteArray(TimeFunctions.GetCurrentTimeMark()).CopyTo(shot, 4);
            ConvertHelper.FloatToMotorola(x).CopyTo(shot, 8);
            ConvertHelper.FloatToMotorola(y).CopyTo(shot, 12);
            return shot;
        }

        /// <summary>
        /// Code 60 (log entry) of the shot kind, 34 bytes: sequence number at 2, time mark at 4,
        /// kind at 8, shot number at 18, X at 20, Y at 24.
        /// </summary>
        private static byte[] LogShot(Lane lane, float x, float y)
        {
            var entry = new byte[34];
            entry[1] = 0x3C;
            UshortBytes(lane.NextEventOrdinal++).CopyTo(entry, 2);
            ConvertHelper.UintToByteArray(TimeFunctions.GetCurrentTimeMark()).CopyTo(entry, 4);
            entry[8] = (byte)RCILogEntry.LogEventKind.Shot;
            UshortBytes((ushort)(lane.Log.Count(e => e[8] == entry[8]) + 1)).CopyTo(entry, 18);
            ConvertHelper.FloatToMotorola(x).CopyTo(entry, 20);
            ConvertHelper.FloatToMotorola(y).CopyTo(entry, 24);
            return entry;
        }

        /// <summary>
        /// Sends a device message to every client whose routing table holds a path it comes from.
        /// </summary>
        private static void Deliver(int subnet, int node, byte[] message)
        {
            string source = DevicePath(subnet, node);
            string hex = BitConverter.ToString(message).Replace("-", " ");
            Console.WriteLine("-> {0} {1}", source, hex);
            foreach (Client client in sClients.Where(c => c.Paths.Any(p => source.StartsWith(p + "\\"))))
            {
                Send(client, new RemoteCommand(client.ID, source, RemoteCommand.CommandType.cRCICommand, hex));
            }
        }

        private static void Send(Client client, RemoteCommand command)
        {
            try
            {
                lock (client)
                {
                    client.Socket.Send(command.ToStream());
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// "CS\LonDriver\{neuron}_S{subnet}_N{node}"; the 12-digit neuron ID is made from subnet and node.
        /// </summary>
        private static string DevicePath(int subnet, int node)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}\\{1:X12}_S{2}_N{3}", cLonDriver, subnet * 256 + node, subnet, node);
        }

        private static Lane GetLane(int subnet)
        {
            if (!sLanes.ContainsKey(subnet))
            {
                sLanes.Add(subnet, new Lane());
            }
            return sLanes[subnet];
        }

        private static float ParseFloat(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static byte[] UshortBytes(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }
    }
}
