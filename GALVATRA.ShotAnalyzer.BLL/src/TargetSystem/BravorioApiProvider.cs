/*
 * Connects the shot analyzer to a Bravorio target system and turns its messages into shot events.
 * Start checks the Windows service and, in a background worker, launches the local IxvoVio server
 * if none is running, then creates the API client. When the client reports Connected and
 * IsConnected has a subscriber, a listen thread logs in, configures the LON interface, asks each
 * configured lane for its next event ordinal and requests recovery from it, raises IsConnected,
 * and then idles. Incoming RCI messages become ShotEventArgs through RaiseRawShot or RaiseLogShot,
 * which scale, correct and flip the coordinates before CalcProvider scores them. The
 * terminateListening flag is shared by Stop, Dispose, the connection handler and the listen
 * thread, and it ends the session; the listen thread's finally block then disconnects and disposes
 * the client.
 */
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Bravorio.Communication.BravorioApi.ClientLib;
using Bravorio.Communication.BravorioApi.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    /// <summary>
    /// Dispose only sets terminateListening. The client is disconnected, disposed and nulled by the
    /// listen thread's finally block once that thread sees the flag.
    /// </summary>
    public class BravorioApiProvider : BaseProvider, IDisposable
    {
        #region declarations

        /// <summary>
        /// Holds the thread that runs Start(object). A new one is created on each Connected state
        /// change that has an IsConnected subscriber.
        /// </summary>
        private Thread listenThread;
        /// <summary>
        /// Set by the login response handler and polled every 50 ms by the listen thread's login
        /// wait.
        /// </summary>
        private bool isLoggedIn;
        /// <summary>
        /// Shared stop flag. Start clears it; Stop, Dispose, a login timeout and ConnectionFailed
        /// with a Reconnect subscriber set it. Every wait loop checks it, and the Disconnected
        /// handler reconnects only while it is false.
        /// </summary>
        private bool terminateListening;
        /// <summary>
        /// Lines of the last device list, filled by the device list handler; the listen thread
        /// resets it to null during setup.
        /// </summary>
        private string[] mDevices;
        /// <summary>
        /// Maps lane number text to the next event ordinal that lane reported in its idle reply,
        /// with -1 while the reply is pending. Log entries are raised only for lanes in this map
        /// and only from that ordinal onward.
        /// </summary>
        private Dictionary<string, int> mNextEventOrdinal;
        /// <summary>
        /// Created after the server launch attempt and set to null in the listen thread's finally
        /// block.
        /// </summary>
        private BravorioApiClient mBravorioApiClient;
        private string mConnectionString = string.Empty;
        /// <summary>
        /// The IxvoVio server process when this instance started it; it stays null when a server
        /// was already running.
        /// </summary>
        private Process mServer;

        #endregion declarations

        #region public events

        /// <summary>
        /// Raised once per shot by RaiseRawShot or RaiseLogShot, on the thread that calls the RCI
        /// message handler.
        /// </summary>
        public event FennozoEvent NewShotEvent;

        /// <summary>
        /// Raised by the listen thread after login and lane setup. A subscriber is also required:
        /// without one, a Connected state starts no listen thread and a successful login is not
        /// recorded.
        /// </summary>
        public event ConnectedToBravorioData IsConnected;

        /// <summary>
        /// Raised on ConnectionFailed, and only when subscribed. terminateListening is set first,
        /// so a later Disconnected state does not reconnect.
        /// </summary>
        public event ConnectedToBravorioData Reconnect;

        #endregion public events

        #region ctors + dtor

        /// <summary>
        /// Stores the providers. The connection string on port 8081 is built from BravorioServerIP
        /// only when a configuration exists.
        /// </summary>
        public BravorioApiProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider,
            TargetProvider targetProvider, CalcProvider calcProvider) : base(loggerProvider, configurationProvider)
        {
            this.TargetProvider = targetProvider;
            this.CalcProvider = calcProvider;
            if (this.ConfigurationProvider.ActualConfig != null && this.ConfigurationProvider.ActualConfig.BravorioHasServer)
            {
                // Without BravorioHasServer the connection string stays empty.
                this.mConnectionString = $"http://{this.ConfigurationProvider.ActualConfig.BravorioServerIP}:8081";
            }
        }

        #endregion ctors + dtor

        #region private properties

        private CalcProvider CalcProvider { get; set; }

        private TargetProvider TargetProvider { get; set; }

        #endregion private properties

        #region methods

        /// <summary>
        /// Returns an error message when the service is stopped; otherwise it returns an empty
        /// string at once, while server launch and client creation go on in the background.
        /// Clearing terminateListening first lets a provider stopped earlier connect again.
        /// </summary>
        public string Start()
        {
            this.terminateListening = false;
            ServiceController sc = new ServiceController("BravorioCommService");
            // Only a stopped service is refused. Other states, such as a pending start, pass this
            // check. Mono has no service manager (Status throws NotImplementedException there), so
            // under Mono the check is left out.
            if (Type.GetType("Mono.Runtime") == null && sc.Status == ServiceControllerStatus.Stopped)
            {
                return "The BravorioCommService isn't running!";
            }

            // RunWorkerCompleted runs only after DoWork returns, so the client is created once the
            // server process has been started or found.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += this.BackgroundWorker_DoWork;
            worker.RunWorkerCompleted += this.BackgroundWorker_RunWorkerCompleted;
            worker.RunWorkerAsync();

            return string.Empty;
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only creates the client and attaches the state handler. The listen thread starts
            // from that handler when the client reports Connected.
            this.mBravorioApiClient = new BravorioApiClient(this.mConnectionString);
            this.mBravorioApiClient.ConnectionStateChanged += this.mBravorioApiClient_ConnectionStateChanged;
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Starts the local API server from the IxvoVio folder beside this assembly, only
            // if no process of that name is running. Mono names a managed program's process
            // "mono-sgen", not after the program, so there the server is found by the command line
            // that /proc holds of each process.
            if (!Process.GetProcessesByName("IxvoVio").Any() && !Process.GetProcesses().Any(p => File.Exists($"/proc/{p.Id}/cmdline") && File.ReadAllText($"/proc/{p.Id}/cmdline").Contains("IxvoVio.exe")))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IxvoVio"), "IxvoVio.exe")) { WindowStyle = ProcessWindowStyle.Minimized };
                // Mono: the server runs until its standard input ends, and there it would share this
                // program's, which has often ended already; an input of its own, kept open here,
                // keeps it running as long as this program.
                startInfo.RedirectStandardInput = Type.GetType("Mono.Runtime") != null;
                // Redirecting standard input requires UseShellExecute to be false, so shell
                // execution is used only when not on Mono.
                startInfo.UseShellExecute = !startInfo.RedirectStandardInput;
                this.mServer = Process.Start(startInfo);
            }
        }

        /// <summary>
        /// Only sets the flag. The listen thread notices it at its next poll, detaches the RCI
        /// handler, and its finally block disconnects and disposes the client.
        /// </summary>
        public void Stop()
        {
            this.terminateListening = true;
        }

        /// <summary>
        /// Body of the listen thread. It runs login, LON setup and lane recovery in that order and
        /// returns as soon as terminateListening is set. Every exit, exceptions included, passes
        /// through finally, which disconnects, disposes and nulls the client.
        /// </summary>
        private void Start(object param)
        {
            try
            {
                if (this.ConfigurationProvider.ActualConfig.Debug)
                {
                    this.LoggerProvider.Log("BravorioApiProvider: {0}".Invariant(this.mConnectionString));
                }

                // Detaching before attaching keeps exactly one login handler across repeated
                // sessions. The RCI handler stays detached until mNextEventOrdinal has been
                // rebuilt.
                this.mBravorioApiClient.RCIMessageReceived -= this.mBravorioApiClient_RCIMessageReceived;
                this.mBravorioApiClient.LoginResponseReceived -= this.mBravorioApiClient_LoginResponseReceived;
                this.mBravorioApiClient.LoginResponseReceived += this.mBravorioApiClient_LoginResponseReceived;
                this.isLoggedIn = false;
                // Each login passes a fresh GUID string.
                this.mBravorioApiClient.Login(Guid.NewGuid().ToString());

                DateTime startTime = DateTime.Now;

                // Waits at most 3000 ms in 50 ms steps, about 60 polls. A timeout sets
                // terminateListening, so the session ends and a later Disconnected state does not
                // reconnect.
                while (!this.terminateListening && !this.isLoggedIn)
                {
                    Thread.Sleep(50);
                    if (DateTime.Now.Subtract(startTime).TotalMilliseconds > 3000)
                    {
                        this.terminateListening = true;
                        break;
                    }
                }

                if (this.terminateListening)
                {
                    return;
                }

                // Login responses after this point are no longer handled.
                this.mBravorioApiClient.LoginResponseReceived -= this.mBravorioApiClient_LoginResponseReceived;
                if (this.ConfigurationProvider.ActualConfig.Debug)
                {
                    this.LoggerProvider.Log($"BravorioApiProvider: ConfigurationProvider.ActualConfig.BravorioHasControlUnit =  {this.ConfigurationProvider.ActualConfig.BravorioHasControlUnit}");
                }

                // With a control unit the network interface is enabled; otherwise it is configured
                // as not used.
                if (this.ConfigurationProvider.ActualConfig.BravorioHasControlUnit)
                {
                    this.mBravorioApiClient.ConfigureLonInterface(BravorioApiConstants.LonInterfaceConfiguration.NetworkInterfaceEnabled);
                }
                else
                {
                    this.mBravorioApiClient.ConfigureLonInterface(BravorioApiConstants.LonInterfaceConfiguration.NetworkInterfaceNotUsed);
                }

                this.mDevices = null;

                if (this.terminateListening)
                {
                    return;
                }

                // The map must exist before the RCI handler is attached, because that handler's
                // idle branch reads it without a null check.
                this.mNextEventOrdinal = new Dictionary<string, int>();
                this.mBravorioApiClient.RCIMessageReceived += this.mBravorioApiClient_RCIMessageReceived;
                if (this.ConfigurationProvider.ActualConfig.BravorioHasControlUnit)
                {
                    // Lane text that does not parse as an int is skipped and never enters the map.
                    // A key must equal the subnet's invariant text for the RCI handler to match
                    // it.
                    foreach (string lane in this.ConfigurationProvider.ActualConfig.BravorioLaneNbrs)
                    {
                        int intLane = 0;
                        if (int.TryParse(lane, out intLane))
                        {
                            // -1 marks a lane whose idle reply has not arrived yet. The RCI
                            // handler only updates lanes already present in the dictionary, so
                            // the lane is entered before the request: the reply can come before
                            // RequestIdle returns.
                            this.mNextEventOrdinal.Add(lane, -1);
                            this.mBravorioApiClient.RequestIdle(new BravorioDevice(intLane, 0, null));
                            startTime = DateTime.Now;
                            // Waits up to 3000 ms per lane, one lane after another, so three
                            // silent lanes take about 9 s. On a timeout the lane is removed and
                            // gets no recovery request.
                            while (!this.terminateListening && this.mNextEventOrdinal[lane] == -1)
                            {
                                Thread.Sleep(50);
                                if (DateTime.Now.Subtract(startTime).TotalMilliseconds > 3000)
                                {
                                    this.mNextEventOrdinal.Remove(lane);
                                    break;
                                }
                            }

                            // Matches only the current lane's entry and requests recovery from its
                            // reported ordinal; for example, an idle reply of 42 leads to
                            // RecoveryFrom with 42.
                            foreach (var kvp in this.mNextEventOrdinal)
                            {
                                intLane = 0;
                                if (kvp.Key == lane && int.TryParse(kvp.Key, out intLane))
                                {
                                    this.mBravorioApiClient.RecoveryFrom(new BravorioDevice(intLane, 0, null), kvp.Value);
                                }
                            }
                        }
                    }

                    // The session ends when no lane answered, since no log entry could then pass
                    // the map filter.
                    if (this.terminateListening || this.mNextEventOrdinal.Count == 0)
                    {
                        if (this.ConfigurationProvider.ActualConfig.Debug)
                        {
                            this.LoggerProvider.Log($"BravorioApiProvider: terminateListening or mNextEventOrdinal.Count == 0");
                        }

                        return;
                    }
                }

                if (this.terminateListening)
                {
                    if (this.ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log($"BravorioApiProvider: terminateListening");
                    }

                    return;
                }

                // Connection is reported only after every lane has been set up. The thread then
                // polls the flag every 200 ms.
                this.IsConnected(this, null);
                while (!this.terminateListening)
                {
                    Thread.Sleep(200);
                }

                if (this.mBravorioApiClient != null)
                {
                    this.mBravorioApiClient.RCIMessageReceived -= this.mBravorioApiClient_RCIMessageReceived;
                }
            }
            catch (Exception ex)
            {
                this.LoggerProvider.Log(ex);
            }
            finally
            {
                if (this.mBravorioApiClient != null)
                {
                    this.mBravorioApiClient.Disconnect();
                    this.mBravorioApiClient.Dispose();
                    this.mBravorioApiClient = null;
                }
            }
        }

        /// <summary>
        /// Splits the list on CRLF and drops empty lines; for example, "A\r\n\r\nB\r\n" gives two
        /// entries.
        /// </summary>
        private void mBravorioApiClient_DeviceListReceived(object sender, DeviceListEventArgs e)
        {
            this.mDevices = e.DeviceList.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Raw shots are always raised. Log entries are raised only for mapped lanes whose sequence
        /// number is at least the stored ordinal: a stored 42 passes 42 and 43 but drops 41, and a
        /// pending -1 passes all of them.
        /// </summary>
        private void mBravorioApiClient_RCIMessageReceived(object sender, RCIEventArgs e)
        {
            var rawShot = e.Message as RCIRawShot;
            if (rawShot != null)
            {
                this.RaiseRawShot(e, rawShot);
            }

            var logEntry = e.Message as RCILogEntry;
            if (logEntry != null)
            {
                if (this.mNextEventOrdinal != null)
                {
                    string s = logEntry.Device.Subnet.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    if (this.mNextEventOrdinal.ContainsKey(s))
                    {
                        if (this.mNextEventOrdinal[s] <= logEntry.SequenceNumber)
                        {
                            this.RaiseLogShot(e, logEntry);
                        }
                    }
                }
            }

            var idleMessage = e.Message as RCIIdleMessage;
            if (idleMessage != null)
            {
                // Idle replies update only lanes already in the map, and that update is what ends
                // the listen thread's per-lane wait.
                string s = idleMessage.Device.Subnet.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (this.mNextEventOrdinal.ContainsKey(s))
                {
                    this.mNextEventOrdinal[s] = idleMessage.NextEventOrdinal;
                }

                return;
            }
        }

        private void RaiseLogShot(RCIEventArgs e, RCILogEntry logEntry)
        {
            // Only shot log events that are RCILogShot instances become shots; other kinds are
            // dropped.
            if (logEntry.EventKind == RCILogEntry.LogEventKind.Shot)
            {
                RCILogShot lshot = logEntry as RCILogShot;
                if (lshot != null)
                {
                    var shot = new BE.AnlagenShot();
                    shot.Nr = 1;
                    shot.Time = shot.ReseiveTime = lshot.TimeStamp;
                    // Bit value 32 of Attributes clear means a match shot: Attributes 33 gives 33
                    // & 32 = 32, so Match is false, while Attributes 1 gives true.
                    shot.Match = (lshot.Attributes & 32) == 0;
                    shot.X = lshot.XCoordinate;
                    shot.Y = lshot.YCoordinate;
                    var se = new ShotEventArgs();
                    se.Shot = shot;

                    // X and Y are scaled by 1000, then BravorioYCorrectur is added, then Y is negated.
                    // The correction therefore applies before the flip. Example: raw Y 0.0025 with
                    // correction 5 gives 2.5, then 7.5, then -7.5.
                    se.Shot.X = se.Shot.X * 1000.0;
                    se.Shot.Y = se.Shot.Y * 1000.0;
                    if (this.ConfigurationProvider.ActualConfig.BravorioYCorrectur != 0)
                    {
                        se.Shot.Y += this.ConfigurationProvider.ActualConfig.BravorioYCorrectur;
                    }

                    se.Shot.Y = se.Shot.Y * -1.0;
                    var subNet = e.Message.Device.Subnet;
                    se.Lane = subNet.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    shot.Lane = subNet.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    // Scoring uses the transformed point cast to float, with the target type and
                    // caliber current when the shot arrives.
                    se.Shot.Result = this.CalcProvider.getSchusswert(new System.Drawing.PointF((float)se.Shot.X, (float)se.Shot.Y),
                                                                this.TargetProvider.ActualTargetType,
                                                                this.TargetProvider.ActualKaliber);
                    if (this.NewShotEvent != null)
                    {
                        this.NewShotEvent(this, se);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same transform and scoring as RaiseLogShot, but raw shots are never matches and
        /// pass no lane or ordinal filter.
        /// </summary>
        private void RaiseRawShot(RCIEventArgs e, RCIRawShot rawShot)
        {
            var shot = new BE.AnlagenShot();
            shot.Nr = 1;
            shot.Time = shot.ReseiveTime = rawShot.TimeStamp;
            shot.Match = false;
            shot.X = rawShot.XCoordinate;
            shot.Y = rawShot.YCoordinate;
            var se = new ShotEventArgs();
            se.Shot = shot;

            se.Shot.X = se.Shot.X * 1000.0;
            se.Shot.Y = se.Shot.Y * 1000.0;
            if (this.ConfigurationProvider.ActualConfig.BravorioYCorrectur != 0)
            {
                se.Shot.Y += this.ConfigurationProvider.ActualConfig.BravorioYCorrectur;
            }

            se.Shot.Y = se.Shot.Y * -1.0;
            var subNet = e.Message.Device.Subnet;
            se.Lane = subNet.ToString(System.Globalization.CultureInfo.InvariantCulture);
            shot.Lane = subNet.ToString(System.Globalization.CultureInfo.InvariantCulture);
            se.Shot.Result = this.CalcProvider.getSchusswert(new System.Drawing.PointF((float)se.Shot.X, (float)se.Shot.Y),
                                                        this.TargetProvider.ActualTargetType,
                                                        this.TargetProvider.ActualKaliber);
            if (this.NewShotEvent != null)
            {
                this.NewShotEvent(this, se);
            }
        }

        /// <summary>
        /// A login counts only if it succeeds and IsConnected has a subscriber; otherwise the
        /// listen thread's wait times out after 3000 ms.
        /// </summary>
        private void mBravorioApiClient_LoginResponseReceived(object sender, LoginResponseEventArgs e)
        {
            if (this.ConfigurationProvider.ActualConfig.Debug)
            {
                this.LoggerProvider.Log("BravorioApiProvider: LoginResponseReceived Status = '{0}'".Invariant(e.Successful));
            }

            if (e.Successful && this.IsConnected != null)
            {
                this.isLoggedIn = true;
            }
        }

        /// <summary>
        /// On Connected, a new listen thread starts, but only when IsConnected has a subscriber. On
        /// ConnectionFailed, the session stops and Reconnect is raised, but only when Reconnect has
        /// a subscriber; without one the flag stays unchanged. On Disconnected, the same client
        /// reconnects unless stopping.
        /// </summary>
        private void mBravorioApiClient_ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            if (this.ConfigurationProvider.ActualConfig.Debug)
            {
                this.LoggerProvider.Log("BravorioApiProvider: ConnectionStateChanged = '{0}'".Invariant(e.NewState.ToString()));
            }

            if (e.NewState == BravorioApiConnectionState.Connected)
            {
                if (this.IsConnected != null)
                {
                    // Each Connected state gets its own thread, and this instance is passed as the
                    // thread argument.
                    this.listenThread = new Thread(new ParameterizedThreadStart(this.Start));
                    this.listenThread.Start(this);
                }
            }

            if (e.NewState == BravorioApiConnectionState.ConnectionFailed)
            {
                if (this.Reconnect != null)
                {
                    this.terminateListening = true;
                    this.Reconnect(this, null);
                }
            }

            if (e.NewState == BravorioApiConnectionState.Disconnected)
            {
                if (!this.terminateListening)
                {
                    // Thanks to the flag check, Stop, Dispose, a login timeout and a handled
                    // ConnectionFailed cause no reconnect.
                    this.mBravorioApiClient.Connect();
                }
            }
        }

        #endregion methods

        #region IDisposable Support

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets terminateListening, and only when disposing is true; with false nothing
        /// happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.terminateListening = true;
            }
        }

        #endregion IDisposable Support
    }
}
