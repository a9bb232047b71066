/*
 * Bridges a CommService socket connection and the SignalR clients of BravorioApiHub. Incoming
 * RCICommand messages are turned into typed RCI objects and pushed to every hub client under a
 * method name chosen by their type, while device lists arrive as tables and are relayed as text.
 * Outgoing requests are built as byte lists, written as space-separated hex and sent through
 * SendRCI to the LONOutgoing route name. A lock-guarded dictionary of registered clients is read
 * when answering device list requests, and one shared instance comes from GetInstance.
 */
using Bravorio.Communication.CommServiceClient;
using Bravorio.Communication.CommServiceClient.Contracts;
using Bravorio.Communication.Common;
using Bravorio.Communication.Common.DeviceInfo;
using Bravorio.Communication.Common.RoutingTable;
using Bravorio.Communication.BravorioApi.Contracts;
using Bravorio.Communication.BravorioApi.Server.Hubs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.AspNet.SignalR;
using Bravorio.Common;
using Bravorio.Common.Calculations;

namespace Bravorio.Communication.BravorioApi.Server
{
    public class IxvoVio
    {
        /// <summary>
        /// Name the private constructor gives the CommServiceSocket it creates.
        /// </summary>
        private const string cClientName = "IxvoVio";
        private ICommServiceClientSocket mCommServiceConnection;
        private static IxvoVio myInstance;
        private static readonly object myInstanceLock = new object();
        /// <summary>
        /// Maps a client id to an optional name, which may be null. Guarded by lock on itself
        /// because it is read while answering device list requests and written by AddOrUpdateClient
        /// and RemoveClient.
        /// </summary>
        Dictionary<string, string> clients;
        /// <summary>
        /// Preset frame sent by ConfigureLonInterface for ControlUnit. It differs from the
        /// ControlRoom frame below in a single byte only.
        /// </summary>
        private byte[] cSetConfigurationControlUnit = new byte[] { 0x63, 0x01, 0x55, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x81, 0x01, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        private byte[] cSetConfigurationControlRoom = new byte[] { 0x63, 0x01, 0x55, 0x00, 0x00, 0x00, 0x00, 0x00, 0xFE, 0x81, 0x01, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }; 

        /// <summary>
        /// The handlers are attached before ConnectToCommService, so any event raised once
        /// connecting starts already reaches them.
        /// </summary>
        public IxvoVio (ICommServiceClientSocket commServiceConnection) 
        {

            mCommServiceConnection = commServiceConnection;
            clients = new Dictionary<string, string>();
            //connect the deligates
            mCommServiceConnection.OnReceive += new MessageReceivedEventHandler(MessageReceived);
            mCommServiceConnection.ConnectionChanged += new ValueChangedEventHandler<ConnectionState>(ConnectionStatusChanged);
            mCommServiceConnection.DeviceListReceived += new ValueChangedEventHandler<DeviceInfoDataTable>(OnDeviceListReceived);
            mCommServiceConnection.DeviceListRequestReceived += new ValueChangedEventHandler<string>(DeviceListRequestReceived);
            mCommServiceConnection.ConnectToCommService();
        }

        /// <summary>
        /// Only GetInstance uses this constructor, so the shared instance always owns its own
        /// CommServiceSocket.
        /// </summary>
        private IxvoVio()
            : this(new CommServiceSocket(cClientName))
        { 
        }

        /// <summary>
        /// Answers a device list request from the peer whose id is in e.Value. The first row
        /// describes this server, followed by one row per registered client. A client with id "abc"
        /// and no name under ClientID "Srv" is listed as "Srv\abc"; once it has a name, that name
        /// replaces the id.
        /// </summary>
        private void DeviceListRequestReceived(object sender, ValueChangedEventArgs<string> e)
        {
            DeviceInfoDataTable list = new DeviceInfoDataTable();
            list.AddDeviceInfoRow(mCommServiceConnection.ClientID, "The BravorioApi Server");
            lock (clients)
            {
                foreach(KeyValuePair<string, string> client in clients)
                {
                    list.AddDeviceInfoRow(string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", mCommServiceConnection.ClientID, string.IsNullOrEmpty(client.Value) ? client.Key : client.Value), "A BravorioApi Client");
                }
            }
            mCommServiceConnection.SendConnectedDevices(list, e.Value);
        }

        /// <summary>
        /// Flattens the received table into one line of text per row and broadcasts it to all hub
        /// clients. An empty table sends an empty string.
        /// </summary>
        private void OnDeviceListReceived(object sender, ValueChangedEventArgs<DeviceInfoDataTable> e)
        {
            string sDeviceList = string.Empty;
            foreach(DeviceInfoRow row in e.Value.Rows)
            {
                sDeviceList += string.Format(CultureInfo.InvariantCulture, "ID:'{0}'   Info:'{1}'", row.DeviceID, row.Info) + System.Environment.NewLine;
            }
            var context = GlobalHost.ConnectionManager.GetHubContext<BravorioApiHub>();
            context.Clients.All.deviceListReceived(sDeviceList);
        }
     
        public static IxvoVio GetInstance()
        {
            // The check runs under a lock, so only one instance is built and one connection opened.
            lock (myInstanceLock)
            {
                if (myInstance == null)
                {
                    myInstance = new IxvoVio();
                }

                return myInstance;
            }
        }

        private void ConnectionStatusChanged(object sender, ValueChangedEventArgs<ConnectionState> e)
        {
            // The routing table is sent again on every reconnect, since only the Registered state
            // triggers it. It maps the LON driver's incoming path and its standard interface to
            // the names "LONIncomming" and "LONOutgoing" used by the send methods.
            if (e.Value == ConnectionState.Registered)
            {
                //setup the routing table
                RoutingTableDataTable lRoutingTable = new RoutingTableDataTable();
                lRoutingTable.AddRoutingTableRow(string.Format(CultureInfo.InvariantCulture, "{0}\\LonDriver", mCommServiceConnection.CommServiceName), "LONIncomming");
                lRoutingTable.AddRoutingTableRow(string.Format(CultureInfo.InvariantCulture, "{0}\\LonDriver\\{1}", mCommServiceConnection.CommServiceName, "StdLonInterface"), "LONOutgoing");

                mCommServiceConnection.SetRoutingTable(lRoutingTable);

                Console.WriteLine("CommService Connection established");
            }
        }

        /// <summary>
        /// Any command other than RCICommand is dropped. The checks run in order and the first
        /// matching type decides the hub method. An object that matches none of the listed types is
        /// still forwarded, through unknownRCIReceived.
        /// </summary>
        private void MessageReceived (object sender, MessageReceivedEventArgs e)
        {
            RemoteCommand lCommand = e.RemoteCommand;

            if (lCommand.Command == "RCICommand")
            {
                RCIUnknown lRCIUnknown = RCIFactory.GenerateRCI(lCommand);

                var context = GlobalHost.ConnectionManager.GetHubContext<BravorioApiHub>();

                if (lRCIUnknown is RCIShooterID)
                {
                    context.Clients.All.rciShooterID(lRCIUnknown);
                }
                else if (lRCIUnknown is RCIRawShot)
                {
                    context.Clients.All.rawDataShotReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCILogShot)
                {
                    context.Clients.All.rciLogShotReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCILogDiagnostic)
                {
                    context.Clients.All.rciLogDiagnosticReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCILogGroupHeader)
                {
                    context.Clients.All.rciLogGroupHeaderReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCILogGroupFooter)
                {
                    context.Clients.All.rciLogGroupFooterReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCILogPracticeHeader)
                {
                    context.Clients.All.rciLogPracticeHeaderReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCILogPracticeFooter)
                {
                    context.Clients.All.rciLogPracticeFooterReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCIIdentificationID)
                {
                    context.Clients.All.rciIdentificationIDReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCILogEntry)
                {
                    context.Clients.All.rciLogEntryReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCILogCleared)
                {
                    context.Clients.All.rciLogClearedReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCIME931StatusChanged)
                {
                    context.Clients.All.rciME931StatusChangedReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCIIdleMessage)
                {
                    context.Clients.All.rciIdleMessageReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCITargetChanged)
                {
                    context.Clients.All.rciTargetChangedReceived(lRCIUnknown);
                }
                else if (lRCIUnknown is RCIGetPracticeName)
                {
                    context.Clients.All.rciGetPracticeName(lRCIUnknown);
                }
                else if (lRCIUnknown is RCIBarcode)
                {
                    context.Clients.All.rciBarcodeReceived(lRCIUnknown);
                }
                else
                {
                    context.Clients.All.unknownRCIReceived(lRCIUnknown);
                }
            }
        }

        /// <summary>
        /// Calculates a mod 97 check number for a barcode.
        /// </summary>
        /// <param name="digitString">string of digits to check </param>
        /// <returns>int value of the check number that is appended to the barcode</returns>
        public static int Crc97(string digitString)
        {
            // x holds the running remainder of the digit string read as one decimal number, so
            // long input cannot overflow.
            long x = 0;
            if (digitString != null)
            {
                for (int n = 0; n < digitString.Length; n++)
                {
                    // Example "12": x becomes 1, then (10 + 2) % 97 = 12.
                    x = (10 * x + (digitString[n] - '0')) % 97;
                }
            }
            // Two zero digits are appended before the remainder is taken. For "12" this gives 1200
            // % 97 = 36 and a result of 97 - 36 = 61. The result is always between 1 and 97, and
            // null or empty input gives 97.
            return 97 - (int)((x * 100) % 97);     
        }

        public void SendBarcode(BravorioDevice device, string barcode)
        {
            if (!string.IsNullOrEmpty(barcode))
            {
                List<byte> lData = new List<byte>();
                // The frame is the two-byte header 00 6A, then the ASCII barcode with its check
                // number, then a 00 terminator.
                lData.Add(0x00);
                lData.Add(0x6A);

                Encoding lEnc = Encoding.ASCII;
                int crc = Crc97(barcode);
                // The check number is padded to two digits, so a check number of 5 appends "05"
                // and 61 appends "61".
                barcode = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", barcode, (crc > 9 ? "" : "0"), crc);

                lData.AddRange(lEnc.GetBytes(barcode));
                lData.Add(0x00);

                // BitConverter gives "00-6A-..." and the dashes become spaces, which is the text
                // form SendRCI expects.
                SendRCI(device, BitConverter.ToString(lData.ToArray()).Replace("-", " "));
            }
        }

        public void RequestDemoShot(BravorioDevice device)
        {
            List<byte> lData = new List<byte>();
            lData.Add(0x03);
            lData.Add(0xF3);
            lData.Add(0xFF);
            lData.Add(0xFF);

            SendRCI(device, BitConverter.ToString(lData.ToArray()).Replace("-", " "));
        }

        public void RequestIdle(BravorioDevice device)
        {
            List<byte> lData = new List<byte>();
            lData.Add(0x40);
            lData.Add(0x41);

            SendRCI(device, BitConverter.ToString(lData.ToArray()).Replace("-", " "));
        }

        /// <summary>
        /// Sequence numbers 0 and 65535 send the two-byte request 00 38 with no argument. Any other
        /// value sends 00 37 followed by the number as two big-endian bytes, so 300 becomes 01 2C.
        /// Only the low 16 bits survive for larger values.
        /// </summary>
        public void RecoveryFrom(BravorioDevice device, int sequenceNumber)
        {
            List<byte> lData = new List<byte>();
            if ((sequenceNumber == 0) || (sequenceNumber == UInt16.MaxValue))
            {
                lData.Add(0x00);
                lData.Add(0x38);
            }
            else
            {
                lData.Add(0x00);
                lData.Add(0x37);
                lData.Add((byte)((sequenceNumber >> 8) & 0xFF));
                lData.Add((byte)(sequenceNumber & 0xFF));
            }


            SendRCI(device, BitConverter.ToString(lData.ToArray()).Replace("-", " "));
        }

        public void ClearLog(BravorioDevice device)
        {
            List<byte> lData = new List<byte>();
            lData.Add(0x00);
            lData.Add(0x21);

            SendRCI(device, BitConverter.ToString(lData.ToArray()).Replace("-", " "));
        }

        public void SendShooterName(BravorioDevice device, string shooterName)
        {
            // Null or empty names send nothing at all.
            if (string.IsNullOrEmpty(shooterName))
                return;
            
            List<byte> lData = new List<byte>();
            lData.Add(0x00);
            lData.Add(0x00);

            Encoding lEnc = Encoding.GetEncoding("ISO-8859-1");

            // Truncated to 15 characters before encoding. ISO-8859-1 uses one byte per character,
            // so the name part is at most 15 bytes ahead of the 00 terminator.
            if(shooterName.Length > 15)
            {
                shooterName = shooterName.Substring(0, 15);
            }
            lData.AddRange(lEnc.GetBytes(shooterName));
            lData.Add(0x00);

            SendRCI(device, BitConverter.ToString(lData.ToArray()).Replace("-", " "));
        }

        /// <summary>
        /// Follows the same pattern as SendShooterName, with header C8 6C and a limit of 20
        /// characters.
        /// </summary>
        public void SendProgramName(BravorioDevice device, string practiceName)
        {
            if (string.IsNullOrEmpty(practiceName))
                return;
            
            List<byte> lData = new List<byte>();
            lData.Add(0xC8);
            lData.Add(0x6C);

            Encoding lEnc = Encoding.GetEncoding("ISO-8859-1");

            if (practiceName.Length > 20)
            {
                practiceName = practiceName.Substring(0, 20);
            }
            lData.AddRange(lEnc.GetBytes(practiceName));

            lData.Add(0x00);

            SendRCI(device, BitConverter.ToString(lData.ToArray()).Replace("-", " "));
        }
        /// <summary>
        /// Passes caller bytes through unchanged. A null array throws inside ToArray.
        /// </summary>
        public void SendGenericCommand(BravorioDevice device, byte[] command)
        {
            SendRCI(device, BitConverter.ToString(command.ToArray()).Replace("-", " "));
        }

        /// <summary>
        /// Configuration frames go to the LONOutgoing route itself as LonBinary with Local
        /// transfer, not through SendRCI. An enum value other than the two handled ones sends
        /// nothing.
        /// </summary>
        public void ConfigureLonInterface(BravorioApiConstants.LonInterfaceConfiguration lonConfiguration)
        {
            byte[] configurationData = null;
            RemoteCommand lCommand;

            switch (lonConfiguration)
            {
                case BravorioApiConstants.LonInterfaceConfiguration.ControlUnit:
                    configurationData = cSetConfigurationControlUnit;
                    break;
                case BravorioApiConstants.LonInterfaceConfiguration.ControlRoom:
                    configurationData = cSetConfigurationControlRoom;
                    break;
            }

            if (configurationData != null)
            {
                lCommand = new RemoteCommand(
                    "LONOutgoing",
                    mCommServiceConnection.ClientID,
                    "LonBinary",
                    BitConverter.ToString(configurationData).Replace("-", " "),
                    "Local", 
                    "");

                mCommServiceConnection.Send(lCommand);
            }

        }

        public void RequestConnectedDevices()
        {
            mCommServiceConnection.RequestConnectedDevices();
        }

        /// <summary>
        /// The third byte is 1 for on and 0 for off.
        /// </summary>
        public void SendDemoOnOff(BravorioDevice device, bool on)
        {
            List<byte> lData = new List<byte>();
            lData.Add(0x00);
            lData.Add(0x0E);
            lData.Add(on ? (byte)1 : (byte)0);

            SendRCI(device, BitConverter.ToString(lData.ToArray()).Replace("-", " "));
        }

        public void SendRCI(BravorioDevice device, byte[] command)
        {
            SendRCI(device, BitConverter.ToString(command).Replace("-", " "));
        }

        /// <summary>
        /// Node 0 addresses a broadcast on the bare "LONOutgoing\" path. A nonzero node selects a
        /// single node, for example Subnet 2 and Node 5 with no NeuronString giving
        /// "LONOutgoing\Unknown_S2_N5". LONOutgoing only resolves once the routing table has been
        /// set after registration.
        /// </summary>
        public void SendRCI(BravorioDevice device, string command)
        {
            string lPath = "LONOutgoing\\";

            string lTransferType = "BroadCast";

            if (device.Node != 0)
            {
                lPath = string.Format(CultureInfo.InvariantCulture, "{0}{1}_S{2}_N{3}", lPath, string.IsNullOrEmpty(device.NeuronString) ? "Unknown" : device.NeuronString, device.Subnet, device.Node);
                lTransferType = "SingleNode";
            }

            RemoteCommand lCommand = new RemoteCommand(
                lPath,
                mCommServiceConnection.ClientID,
                "RCICommand", 
                command, 
                lTransferType, 
                "");

            // A broadcast can be narrowed to one subnet. Subnet 3 sets SubSegment to "3" and
            // LogicalDestination to "LONOutgoing\Subnet_3", while the transfer type stays
            // BroadCast.
            if (device.Node == 0 && device.Subnet != 0)
            {
                lCommand.SubSegment = device.Subnet.ToString();
                lCommand.LogicalDestination = string.Format(CultureInfo.InvariantCulture, "{0}Subnet_{1}", lPath, device.Subnet);
            }

            mCommServiceConnection.Send(lCommand);
        }

        /// <summary>
        /// Returns false when a different id already holds the same non-empty name. The entry is
        /// stored or overwritten either way, so the return value only reports the clash. A null or
        /// empty name never counts as a duplicate.
        /// </summary>
        internal bool AddOrUpdateClient(string id, string name=null)
        {
            bool result = true;

            lock (clients)
            {
                if(!string.IsNullOrEmpty(name))
                {
                    //check for duplicates
                    if(clients.Where(x=>x.Key!=id).Any(x => x.Value == name))
                    {
                        result = false;
                    }
                }

                if (clients.ContainsKey(id))
                {
                    clients[id] = name;
                }
                else
                {
                    clients.Add(id, name);
                }
            }

            return result;
        }

        /// <summary>
        /// Removing an id that is not present does nothing.
        /// </summary>
        internal void RemoveClient(string id)
        {
            lock (clients)
            {
                clients.Remove(id);
            }
        }
    }
}
