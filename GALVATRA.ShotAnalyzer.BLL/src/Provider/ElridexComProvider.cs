/*
 * Launches and stops a companion helper executable and receives XML messages from it on a loopback
 * TCP listener, raising OnReceived once for each decoded ElridexComMessage; SendCommand sends
 * plain ASCII commands back over UDP. Start runs DoWork on a new thread, which binds the listener
 * and loops posting BeginAccept, then waits on allDone or mStopWorker. AcceptCallback sets allDone
 * so the loop can post the next accept, then reads the connection through ReadCallback until the
 * closing tag arrives. Stop sets mStopReceiving and mStopWorker, then joins the worker.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using GALVATRA.ShotAnalyzer.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class ElridexComProvider : BaseProvider
    {
        public event ElridexComMessageReceived OnReceived;
        /// <summary>
        /// TCP port the listener binds on loopback; commands go out to a different port, 33446, in
        /// SendCommand.
        /// </summary>
        private const int Serverport = 33445;
        private readonly PipeProvider pipeProvider;

        /// <summary>
        /// Read by the DoWork loop and by RequestCallback before it posts another receive.
        /// </summary>
        private bool mStopReceiving;
        private AutoResetEvent mStopWorker = new AutoResetEvent(false);
        private Thread mWorkerThread;
        private UdpClient mUdpClientReceive;
        private Socket mTcpClientReceiver = null;
        /// <summary>
        /// Manual-reset event that is reset before each BeginAccept and set by AcceptCallback, so
        /// the worker posts only one outstanding accept at a time.
        /// </summary>
        private ManualResetEvent allDone = new ManualResetEvent(false);

        public ElridexComProvider(
            LoggerProvider loggerProvider,
            ConfigurationProvider configurationProvider,
            PipeProvider pipeProvider)
            : base(loggerProvider, configurationProvider)
        {
            this.pipeProvider = pipeProvider;
        }

        public void StartElridexCom()
        {
            // Only the first process whose name contains this text is killed before a new instance
            // is launched.
            var elridexCom = Process.GetProcesses().FirstOrDefault(n => n.ProcessName.Contains("GALVATRA.ElridexCom"));
            if (elridexCom != null)
            {
                elridexCom.Kill();
            }

            // The executable is expected beside the running assembly; when it is absent, this logs
            // and returns without launching anything.
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GALVATRA.ElridexCom.exe");
            if (!File.Exists(path))
            {
                LoggerProvider.Log("GALVATRA.ElridexCom.exe not found.");
                return;
            }

            LoggerProvider.Log("Start GALVATRA.ElridexCom...");
            Process.Start(new ProcessStartInfo
            {
                FileName = path,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });
        }

        public void CloseElridexCom()
        {

            // Uses the same name match as StartElridexCom; only the first match is killed, and
            // nothing happens when none is found.
            var elridexCom = Process.GetProcesses().FirstOrDefault(n => n.ProcessName.Contains("GALVATRA.ElridexCom"));
            if (elridexCom != null)
            {
                elridexCom.Kill();
            }
        }


        public void Start()
        {
            mStopReceiving = false;
            // A fresh event keeps a signal left by an earlier Stop, which no wait consumed, from
            // ending the new loop immediately.
            mStopWorker = new AutoResetEvent(false);
            mWorkerThread = new Thread(DoWork);
            mWorkerThread.Start(this);
        }

        public void Stop()
        {
            mStopReceiving = true;
            mStopWorker.Set();
            // Blocks until DoWork has closed the listener; the null check covers Stop being called
            // without Start.
            mWorkerThread?.Join();
        }

        private void DoWork(object param)
        {
            var comProvider = param as ElridexComProvider;
            if (comProvider == null)
            {
                return;
            }

            try
            {
                var ipHostEntry = Dns.Resolve(Dns.GetHostName());
                var ipAddress = ipHostEntry.AddressList[0];

                // Binding to loopback means only local processes can connect; the backlog allows
                // up to 100 pending connections.
                var localEndpoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), Serverport);

                comProvider.mTcpClientReceiver = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                comProvider.mTcpClientReceiver.Bind(localEndpoint);
                comProvider.mTcpClientReceiver.Listen(100);

                // The flag is read after each accepted connection or Stop, not while waiting.
                while (!mStopReceiving)
                {
                    // Reset before posting the accept, so WaitAny waits for this accept rather
                    // than an earlier one.
                    comProvider.allDone.Reset();

                    Console.WriteLine("Waiting for a connection...");
                    comProvider.mTcpClientReceiver.BeginAccept(new AsyncCallback(AcceptCallback), comProvider.mTcpClientReceiver);

                    // Blocks until a connection arrives or Stop sets mStopWorker; the loop then
                    // exits and the listener closes.
                    WaitHandle.WaitAny(new WaitHandle[] { comProvider.allDone, comProvider.mStopWorker });
                }

                // Closing the listener completes any pending accept with an error, which the
                // ObjectDisposedException catch in AcceptCallback absorbs.
                comProvider.mTcpClientReceiver.Close();
                comProvider.mTcpClientReceiver = null;
            }
            catch (Exception ex)
            {
                // A failure such as the port already being in use is logged, and the worker thread
                // then ends.
                LoggerProvider.Log(ex);
            }
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            // Set before EndAccept so the worker loop moves on even when the accept fails.
            allDone.Set();
            var listener = ar.AsyncState as Socket;
            Socket handler;
            try
            {
                handler = listener.EndAccept(ar);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                return;
            }

            // Create the state object.
            var state = new StateObject();
            state.workSocket = handler;
            // Each connection gets its own StateObject; reading then continues on I/O callbacks,
            // independent of the worker thread.
            handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), state);
        }

        private void ReadCallback(IAsyncResult ar)
        {
            String content = String.Empty;

            // Retrieve the state object and the handler socket  
            // from the asynchronous state object.  
            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.workSocket;

            // Read data from the client socket.   
            try
            {
                // A result of 0 means the peer closed the connection; then nothing more is read
                // and no message is raised.
                int bytesRead = handler.EndReceive(ar);

                if (bytesRead > 0)
                {
                    // There  might be more data, so store the data received so far.  
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));

                    // Check for end-of-file tag. If it is not there, read   
                    // more data.  
                    content = state.sb.ToString();
                    // Completeness is judged only by the closing tag. For example, a first chunk
                    // "<ElridexComMessage><A>1" lacks it, so another receive is posted. A second
                    // chunk "</A></ElridexComMessage>" completes the text, and the whole buffer is
                    // deserialized. No receive is posted after that, so each connection yields one
                    // message.
                    if (content.IndexOf("</ElridexComMessage>") > -1)
                    {
                        var serializer = Serializer.CreateDefaultXmlSerializer(typeof(ElridexComMessage));

                        using (var ms = new MemoryStream())
                        {
                            byte[] data = Encoding.ASCII.GetBytes(content);
                            ms.Write(data, 0, data.Length);
                            ms.Seek(0, SeekOrigin.Begin);
                            var message = (ElridexComMessage)serializer.Deserialize(ms);
                            // Handlers run on the socket callback thread, not on the worker or the
                            // caller's thread.
                            OnReceived?.Invoke(this, message);
                        }
                    }
                    else
                    {
                        // Not all data received. Get more.  
                        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), state);
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed XML lands here, and reading on that connection stops because no
                // further receive is posted.
                LoggerProvider.Log(ex);
            }
        }
        /// <summary>
        /// UDP counterpart of ReadCallback: each datagram is treated as one complete XML message,
        /// and receiving is re-posted afterwards.
        /// </summary>
        private void RequestCallback(IAsyncResult ar)
        {
            try
            {
                // EndReceive overwrites this endpoint with the sender's address.
                var localEp = new IPEndPoint(IPAddress.Any, 34567);

                if (mUdpClientReceive == null)
                {
                    return;
                }
                var receiveBytes = mUdpClientReceive.EndReceive(ar, ref localEp);


                var serializer = Serializer.CreateDefaultXmlSerializer(typeof(ElridexComMessage));

                using (var ms = new MemoryStream())
                {
                    ms.Write(receiveBytes, 0, receiveBytes.Length);
                    ms.Seek(0, SeekOrigin.Begin);
                    var message = (ElridexComMessage)serializer.Deserialize(ms);
                    OnReceived?.Invoke(this, message);
                }
            }
            catch (Exception ex)
            {
                LoggerProvider.Log(ex);
            }

            // Placed after the catch so that a bad datagram does not stop receiving; receiving
            // ends only when stopped or when the client is null.
            if (!mStopReceiving && mUdpClientReceive != null)
            {
                mUdpClientReceive.BeginReceive(new AsyncCallback(RequestCallback), null);
            }
        }

        /// <summary>
        /// Creates a new UdpClient for each call. Connect on UDP only sets the default destination,
        /// so true means the datagram was handed to the socket, not that the helper received it.
        /// </summary>
        public bool SendCommand(string command)
        {
            var result = false;

            try
            {
                var udp = new UdpClient();

                var localEp = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 33446);
                udp.Connect(localEp);

                if (udp.Client.Connected)
                {
                    var bytes = Encoding.ASCII.GetBytes(command);
                    udp.Send(bytes, bytes.Length);
                    result = true;
                }

                udp.Close();
            }
            catch (Exception e)
            {
                LoggerProvider.Log(e);
                // Any socket or encoding error is logged and reported as false.
                return false;
            }

            return result;
        }
    }
}
