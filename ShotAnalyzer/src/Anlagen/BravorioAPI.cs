/*
 * Connects to a BRAVORIO server over HTTP and turns its RCI messages into NewShotEvent
 * notifications with scaled, Y-corrected coordinates and a computed score. The public Start
 * creates the client and waits for ConnectionStateChanged. A LoggedIn state starts the private
 * Start on a background thread, which logs in, configures the LON interface, asks each lane for
 * its next event ordinal when there is a control unit, raises IsConnected and then idles. Stop,
 * Dispose and a Disconnected state end that thread through the shared terminateListening flag, and
 * its finally block releases the client, so Start must run again to reconnect.
 */
using System;
using System.Collections.Generic;
using Bravorio.Communication.BravorioApi.ClientLib;
using Bravorio.Communication.BravorioApi.Contracts;
using ShotAnalyzer.Anlagen.Events;
using System.Windows;
using System.Threading;
using System.Globalization;
using ShotAnalyzer.Utilities;
using System.Drawing;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Anlagen
{
    /// <summary>
    /// Stellt die Verbindung zum BRAVORIO-Server und damit zu den Lanes her.
    /// </summary>
    public class BravorioAPI : IDisposable
    {        
        private string mConnectionString = string.Empty;

        #region Properties
        #region NewShot
        public event FennozoEvent NewShotEvent;
        #endregion

        #region ConnectedToBravorio
        public event ConnectedToBravorioData IsConnected;
        #endregion
        #region Reconnect
        public event ConnectedToBravorioData Reconnect;
        #endregion
        #endregion //Properties
        #region Members
        Thread listenThread;
        /// <summary>
        /// Both flags are written by client event handlers and by Stop or Dispose while the listen
        /// thread polls them.
        /// </summary>
        bool isLoggedIn = false;
        bool terminateListening = false;
        #endregion //Members

        public BravorioAPI()
        {
            // Without a server in the configuration the connection string stays empty; otherwise
            // it is built from the configured IP and port 8081.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioHasServer)
            {
                mConnectionString = "http://" + ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioServerIP + ":8081";
            }
        }

        public void Start()
        {
            // Clearing the flag first keeps a previous Stop from ending the next session; the
            // handshake itself starts only once the client reports LoggedIn.
            terminateListening = false;
            mBravorioApiClient = new BravorioApiClient(mConnectionString);
            mBravorioApiClient.ConnectionStateChanged +=
                new EventHandler<ConnectionStateEventArgs>(mBravorioApiClient_ConnectionStateChanged);
        }

        public void Stop()
        {
            terminateListening = true;
        }

        #region UseBravorio
        private void Start(object param)
        {
            // Everything below runs on the listen thread; any exception ends it silently through
            // the empty catch, and the finally block always releases the client.
            try
            {
                // Subscribing before the login is sent means a response that arrives at once still
                // sets isLoggedIn.
                mBravorioApiClient.LoginResponseReceived +=
                    new EventHandler<LoginResponseEventArgs>
                    (mBravorioApiClient_LoginResponseReceived);
                isLoggedIn = false;
                mBravorioApiClient.Login(Guid.NewGuid().ToString());
                DateTime start = DateTime.Now;
                // Polls every 50 ms for up to 3000 ms; a timeout sets terminateListening, so the
                // thread returns and the finally block tears the client down.
                while (!terminateListening && !isLoggedIn)
                {
                    Thread.Sleep(50);
                    DateTime now = DateTime.Now;
                    var diff = now.Subtract(start);
                    if (diff.TotalMilliseconds > 3000)
                    {
                        terminateListening = true;
                        break;
                    }
                }
                if (terminateListening)
                {
                    return;
                }
                mBravorioApiClient.LoginResponseReceived -= mBravorioApiClient_LoginResponseReceived;
                // With a control unit the LON interface is set to ballistic control, otherwise it
                // is disabled.
                if(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioHasControlUnit)
                    mBravorioApiClient.ConfigureLonInterface(BravorioApiConstants.LonInterfaceConfiguration.BallisticControl);
                else
                    mBravorioApiClient.ConfigureLonInterface(BravorioApiConstants.LonInterfaceConfiguration.Disabled);

                mDevices = null;
                if (terminateListening)
                {
                    return;
                }

                // Maps a lane number string to the next event ordinal that lane reported, with -1
                // marking a lane still waiting for its idle reply. Without a control unit it stays
                // empty, so no log entries are raised and only raw shots reach NewShotEvent.
                mNextEventOrdinal = new Dictionary<string, int>();
                // The RCI handler is attached before any RequestIdle because the idle reply is
                // what replaces the -1.
                mBravorioApiClient.RCIMessageReceived +=
                    new EventHandler<RCIEventArgs>(mBravorioApiClient_RCIMessageReceived);
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioHasControlUnit)
                {
	                foreach (string laneNbr in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs)
	                {
                        int subnetNbr = 0;
                        // Lane strings that do not parse as integers are skipped; a duplicate lane
                        // makes Add throw, which ends the thread through the catch and finally.
                        if (int.TryParse(laneNbr, out subnetNbr))
                        {
                            mBravorioApiClient.RequestIdle(new BravorioDevice(subnetNbr, 0, null));

                            mNextEventOrdinal.Add(laneNbr, -1);
                            start = DateTime.Now;
                            // Waits up to 3000 ms for the idle reply; on timeout the lane is
                            // removed, so it gets no recovery request and the RCI handler ignores
                            // its log entries.
                            while (!terminateListening && mNextEventOrdinal[laneNbr] == -1)
                            {
                                Thread.Sleep(50);
                                DateTime now = DateTime.Now;
                                var diff = now.Subtract(start);
                                if (diff.TotalMilliseconds > 3000)
                                {
                                    mNextEventOrdinal.Remove(laneNbr);
                                    break;
                                }
                            }

                            // Runs after every lane and requests recovery only for the lane just
                            // handled.
                            foreach (var pair in mNextEventOrdinal)
                            {
                                subnetNbr = 0;
                                if (pair.Key == laneNbr && int.TryParse(pair.Key, out subnetNbr))
                                {
                                    // Asks the lane to resend log entries from its reported
                                    // ordinal on; they come back as RCILogEntry messages through
                                    // the RCI handler.
                                    mBravorioApiClient.RecoveryFrom(new BravorioDevice(subnetNbr, 0, null), pair.Value);
                                }
                            }
                        }
	                }
                    // With a control unit the session ends without raising IsConnected when a stop
                    // was requested or no lane answered.
                    if (terminateListening || mNextEventOrdinal.Count == 0)
                    {
                        return;
                    }
                }

                if (terminateListening)
                {
                    return;
                }

                // IsConnected is raised on the listen thread with null event data.
                IsConnected(this, null);
                // Shots keep arriving through the RCI handler while this loop sleeps in 200 ms
                // steps until Stop, Dispose or a disconnect sets the flag.
                while (!terminateListening)
                {
                    Thread.Sleep(200);
                }

                if (mBravorioApiClient != null)
                {
                    mBravorioApiClient.RCIMessageReceived -= mBravorioApiClient_RCIMessageReceived;
                }
            }
            catch
            {
            }
            finally
            {
                if (mBravorioApiClient != null)
                {
                    // Every exit path, a login timeout included, ends here and leaves
                    // mBravorioApiClient null until Start creates a new one.
                    mBravorioApiClient.Disconnect();
                    mBravorioApiClient.Dispose();
                    mBravorioApiClient = null;
                }
            }
        }

        private BravorioApiClient mBravorioApiClient;

        private string[] mDevices;
        private Dictionary<string, int> mNextEventOrdinal;

        void mBravorioApiClient_DeviceListReceived(object sender, DeviceListEventArgs e)
        {
            mDevices = e.DeviceList.Split(
               new string[] { "\r\n" },
               StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Tests the message against each RCI type in turn. Log entries pass only for lanes present
        /// in mNextEventOrdinal and only from the stored ordinal on: with an ordinal of 120, entry
        /// 119 is dropped and entry 120 is raised.
        /// </summary>
        void mBravorioApiClient_RCIMessageReceived(object sender, RCIEventArgs e)
        {
            var rawShot = e.Message as RCIRawShot;
            if (rawShot != null)
            {
                RaiseRawShot(e, rawShot);
            }

            var logEntry = e.Message as RCILogEntry;
            if (logEntry != null && mNextEventOrdinal != null)
            {
                string subnet = logEntry.Device.Subnet.ToString(CultureInfo.InvariantCulture);
                if (mNextEventOrdinal.ContainsKey(subnet) && mNextEventOrdinal[subnet] <= logEntry.SequenceNumber)
                {
                    RaiseLogShot(e, logEntry);
                }
            }

            var idleMsg = e.Message as RCIIdleMessage;
            if (idleMsg != null)
            {
                string subnet = idleMsg.Device.Subnet.ToString(CultureInfo.InvariantCulture);
                // Only lanes registered during setup take the reported ordinal, which replaces the
                // -1 the setup loop waits on.
                if (mNextEventOrdinal.ContainsKey(subnet))
                {
                    mNextEventOrdinal[subnet] = idleMsg.NextEventOrdinal;
                }
            }
        }

        private void RaiseLogShot(RCIEventArgs e, RCILogEntry logEntry)
        {
            // Only shot log entries become events.
            if (logEntry.EventKind != RCILogEntry.LogEventKind.Shot)
                return;

            RCILogShot shot = logEntry as RCILogShot;

            AnlagenShot s = new AnlagenShot();
            s.Nr = 1;
            s.Time = s.ReseiveTime = logEntry.TimeStamp;

            //Treffer oder k. Treffer
            int i = shot.Attributes & 32;
            // When the bit with value 32 is clear the shot is a match; when it is set, Match is
            // false.
            s.Match = i == 0 ? true : false;
            s.X = shot.XCoordinate;
            s.Y = shot.YCoordinate;

            ShotEventArgs shotEventArgs = new ShotEventArgs();
            shotEventArgs.Shot = s;

            // Coordinates are scaled by 1000 before the Y correction, so BravorioYCorrectur is in the
            // scaled unit. Example: Y = 0.002 gives 2, plus a correction of 1 gives 3, then -3
            // after the sign flip.
            shotEventArgs.Shot.X *= 1000.0;
            shotEventArgs.Shot.Y *= 1000.0;

            //Y_Korrektur?
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioYCorrectur != 0)
                shotEventArgs.Shot.Y += ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioYCorrectur;

            shotEventArgs.Shot.Y *= -1.0;

            // The device subnet serves as the lane number, the same key used in mNextEventOrdinal.
            int subnet = e.Message.Device.Subnet;
            shotEventArgs.Lane = subnet.ToString(CultureInfo.InvariantCulture);
            s.Lane = subnet.ToString(CultureInfo.InvariantCulture);
            // The score is computed from the corrected, sign-flipped point with the currently
            // selected target type and caliber, so changing either between shots changes the
            // scoring.
            shotEventArgs.Shot.Result = Calc.getSchusswert(new PointF((float)shotEventArgs.Shot.X, (float)shotEventArgs.Shot.Y), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);

            if (NewShotEvent != null)
            {
                NewShotEvent(this, shotEventArgs);
            }
        }

        private void RaiseRawShot(RCIEventArgs e, RCIRawShot rawShot)
        {
            // Raw shots get the same scaling, Y correction, sign flip and scoring as log shots,
            // but are never marked as a match and are raised for every lane without any ordinal
            // check.
            AnlagenShot s = new AnlagenShot();
            s.Nr = 1;
            s.Time = s.ReseiveTime = rawShot.TimeStamp;
            s.Match = false;
            s.X = rawShot.XCoordinate;
            s.Y = rawShot.YCoordinate;

            ShotEventArgs shotEventArgs = new ShotEventArgs();
            shotEventArgs.Shot = s;

            shotEventArgs.Shot.X *= 1000.0;
            shotEventArgs.Shot.Y *= 1000.0;

            //Y_Korrektur?
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioYCorrectur != 0)
                shotEventArgs.Shot.Y += ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioYCorrectur;

            shotEventArgs.Shot.Y *= -1.0;

            int subnet = e.Message.Device.Subnet;
            shotEventArgs.Lane = subnet.ToString(CultureInfo.InvariantCulture);
            s.Lane = subnet.ToString(CultureInfo.InvariantCulture);
            shotEventArgs.Shot.Result = Calc.getSchusswert(new PointF((float)shotEventArgs.Shot.X, (float)shotEventArgs.Shot.Y), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);

            if (NewShotEvent != null)
            {
                NewShotEvent(this, shotEventArgs);
            }
        }

        #region mBravorioApiClient_LoginResponseReceived
        void mBravorioApiClient_LoginResponseReceived(object sender, LoginResponseEventArgs e)
        {
            // A login counts only when IsConnected has a subscriber; a failed login leaves
            // isLoggedIn false, so the wait on the listen thread times out after 3000 ms.
            if (e.Successful && IsConnected != null)
            {
                isLoggedIn = true;
            }
        }
        #endregion
        #region mBravorioApiClient_ConnectionStateChanged
        void mBravorioApiClient_ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Each LoggedIn state starts a new listen thread, and only when IsConnected has a
            // subscriber.
            if (e.NewState == BravorioApiConnectionState.LoggedIn && IsConnected != null)
            {
                listenThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Start));
                listenThread.Start(this);
            }
            // A disconnect stops the current listen thread, which then releases the client, before
            // Reconnect subscribers are told.
            if (e.NewState == BravorioApiConnectionState.Disconnected && Reconnect != null)
            {
                terminateListening = true;
                Reconnect(this, null);
            }
        }
        #endregion

        #region IDisposable Member

        public void Dispose()
        {
            Dispose(true);
            // Den Garbagecollector unterdrücken!
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposing only sets the stop flag; the listen thread sees it within one 200 ms poll
            // and disconnects and disposes the client itself.
            if (disposing)
            {
                // Status für den späteren Garbagcollector rücksetzen
                // managed ressource freigeben!
                terminateListening = true;
            }
        }

        #endregion
        #endregion
    }
}
