/*
 * Keeps a TCP connection to a BRAVORIO feed, buffers the ASCII text it receives and turns the
 * _SHOT lines of each complete block into NewShotEvent calls. Start launches ListenForClients on
 * its own thread. That thread connects with one-second retries and drains the backlog in a first
 * phase with a one-second read timeout. It then blocks on reads and reconnects after a read error
 * or ten empty reads. GetLastShot parses the semicolon-separated lines, filters them by Lanes and
 * scales the coordinates before raising the event. Stop sets _terminateListening and closes the
 * client so a blocking read ends, then waits for the thread to signal mStopWorker from its finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    /// <summary>
    /// Connects to a BRAVORIO feed over TCP on port 4000, collects CRLF-terminated text and raises
    /// NewShotEvent for each valid _SHOT line on a watched lane.
    /// </summary>
    public class BravorioProvider : BaseProvider, IDisposable
    {
        /// <summary>
        /// Signalled by the finally block of the listen thread; Stop blocks on it, so Stop returns
        /// only after ListenForClients has left its loops.
        /// </summary>
        private AutoResetEvent mStopWorker;
        private Thread _listenThread;
        private TcpClient _client;
        /// <summary>
        /// Set by Stop and Dispose; every connect and read loop checks it, and once it is set, read
        /// errors end the loop instead of starting a reconnect.
        /// </summary>
        private bool _terminateListening;
        /// <summary>
        /// One-shot timer recreated on every read pass with a 2000 ms due time; OnTimerTick sets
        /// _canReceive and disposes it, and a complete block disposes it first.
        /// </summary>
        private Timer _mTimer;
        private bool _canReceive;
        /// <summary>
        /// True while the backlog is drained: reads time out after one second and received blocks
        /// are not parsed. It is cleared by the first read timeout and set again after each
        /// reconnect.
        /// </summary>
        private bool _isFirstStart;

        public BravorioProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, CalcProvider calcProvider) : base(loggerProvider, configurationProvider)
        {
            CalcProvider = calcProvider;
            Lanes = new List<int>();
        }

        private CalcProvider CalcProvider { get; set; }
        /// <summary>
        /// Lane numbers to accept; a _SHOT line whose lane field is not listed is dropped, so with
        /// an empty list no NewShotEvent is raised.
        /// </summary>
        public List<int> Lanes { get; set; }

        public event FennozoEvent NewShotEvent;
        /// <summary>
        /// Raised with a null sender and null arguments when the first read timeout ends a drain
        /// phase, after the first connect and after each reconnect.
        /// </summary>
        public event ConnectedToBravorioData IsConnected;
        /// <summary>
        /// Raised with this provider as sender after the old client is closed and before the new
        /// connect loop starts.
        /// </summary>
        public event ConnectedToBravorioData Reconnect;

        /// <summary>
        /// Calling Start again without Stop overwrites the thread and signal fields of the listener
        /// that is already running.
        /// </summary>
        public void Start()
        {
            _terminateListening = false;
            mStopWorker = new AutoResetEvent(false);
            mStopWorker.Reset();
            _listenThread = new Thread(ListenForClients);
            _listenThread.Start();
        }

        public void Stop()
        {
            try
            {
                _mTimer?.Dispose();
            }
            catch (Exception)
            {
            }

            _terminateListening = true;

            // Closing the client makes a blocking Read on its stream throw, which lets the listen
            // thread see _terminateListening and leave.
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }

            if (mStopWorker != null)
            {
                // Blocks until ListenForClients signals from its finally block; if Start was never
                // called the field is null and nothing waits.
                mStopWorker.WaitOne();
                mStopWorker = null;
            }

            if (_listenThread != null)
            {
                try
                {
                    _listenThread.Abort();
                }
                catch (Exception)
                {
                }

                _listenThread = null;
            }
        }

        /// <summary>
        /// Timer callback that gets the provider as state; it marks the provider as able to receive
        /// and disposes the timer, so it acts at most once per timer.
        /// </summary>
        private static void OnTimerTick(object obj)
        {
            try
            {
                if (!(obj is BravorioProvider provider))
                {
                    return;
                }

                provider._canReceive = true;
                provider._mTimer?.Dispose();
            }
            catch
            {
            }
        }

        private void ListenForClients()
        {
            _isFirstStart = true;
            // With BravorioHasServer set, the configured server IP is used, otherwise 127.0.0.1. The
            // port is always 4000.
            var hasServer = ConfigurationProvider.ActualConfig.BravorioHasServer;
            var serverIp = ConfigurationProvider.ActualConfig.BravorioServerIP;

            try
            {
                _client = new TcpClient();
                // Connect is retried once per second until it succeeds or termination is
                // requested; connection errors are swallowed.
                var ipEndPoint = new IPEndPoint(IPAddress.Parse(hasServer ? serverIp : "127.0.0.1"), 4000);
                while (!_terminateListening)
                {
                    try
                    {
                        _client.Connect(ipEndPoint);
                        break;
                    }
                    catch (Exception ex)
                    {
                        Thread.Sleep(1000);
                    }
                }

                // Stop sets _client to null, so a termination during the connect loop ends here,
                // and the outer finally still signals mStopWorker.
                if (_client == null)
                {
                    return;
                }

                var byteBuffer = new byte[4096];
                var networkStream = _client.GetStream();

                if (!_client.Connected)
                {
                    return;
                }

                var stringBuilder = new StringBuilder();
                var notReceivedCounter = 0;
                _canReceive = true;

                while (!_terminateListening)
                {
                    // A new one-shot timer is created on every pass; the previous one is disposed
                    // only when a complete block arrives or the timer fires.
                    _mTimer = new Timer(OnTimerTick, this, 2000, 0);
                    var bytesRead = 0;
                    try
                    {
                        // During the drain phase a 1000 ms timeout turns a quiet second into an
                        // IOException; afterwards -1 makes Read wait without limit.
                        if (_isFirstStart)
                        {
                            networkStream.ReadTimeout = 1000;
                        }
                        else
                        {
                            networkStream.ReadTimeout = -1;
                        }

                        bytesRead = networkStream.Read(byteBuffer, 0, byteBuffer.Length);
                    }
                    catch (IOException)
                    {
                        // The first timeout ends the drain phase: the text gathered so far is
                        // discarded, IsConnected fires and later blocks are parsed. For example,
                        // old lines read in the first second are logged but never raised as shots.
                        if (_isFirstStart)
                        {
                            _isFirstStart = false;
                            IsConnected?.Invoke(null, null);
                            stringBuilder.Clear();
                            continue;
                        }

                        if (_terminateListening)
                        {
                            break;
                        }

                        // Any other IOException, such as a dropped connection, reaches the
                        // reconnect threshold at once.
                        notReceivedCounter = 10;
                    }
                    catch (Exception ex)
                    {
                        // Other read errors retry the read unless termination was requested.
                        if (_terminateListening)
                        {
                            break;
                        }

                        continue;
                    }

                    // Reconnects after ten consecutive empty reads or one IOException; the new
                    // connection starts another drain phase because _isFirstStart is set again.
                    if (notReceivedCounter >= 10)
                    {
                        _client.Close();

                        if (Reconnect != null)
                        {
                            Reconnect(this, null);
                        }

                        _client = new TcpClient();
                        ipEndPoint = new IPEndPoint(IPAddress.Parse(hasServer ? serverIp : "127.0.0.1"), 4000);

                        while (!_terminateListening)
                        {
                            try
                            {
                                _client.Connect(ipEndPoint);

                                this._isFirstStart = true;
                                break;
                            }
                            catch (Exception ex)
                            {
                                if (_terminateListening)
                                {
                                    break;
                                }

                                Thread.Sleep(1000);
                            }
                        }

                        // If termination ended the loop above without a connection, GetStream
                        // throws and the outer catch ends the thread.
                        networkStream = _client.GetStream();
                        notReceivedCounter = 0;
                    }

                    // A zero-byte read counts toward the reconnect threshold, and any data resets
                    // the count.
                    if (bytesRead > 0)
                    {
                        notReceivedCounter = 0;
                        stringBuilder.Append(Encoding.ASCII.GetString(byteBuffer, 0, bytesRead));
                        Array.Clear(byteBuffer, 0, byteBuffer.Length);
                    }
                    else
                    {
                        notReceivedCounter += 1;
                    }

                    var text = stringBuilder.ToString();
                    LoggerProvider.Log(text);

                    // Parsing waits until the accumulated text ends with CRLF and the last read
                    // did not fill the 4096-byte buffer, since a full buffer may mean more bytes
                    // are pending. For example, a read of exactly 4096 bytes that ends in CRLF
                    // still waits for the next read.
                    if (!text.EndsWith("\r\n") || bytesRead == byteBuffer.Length)
                    {
                        continue;
                    }

                    _mTimer.Dispose();
                    _mTimer = null;

                    // In the drain phase, complete blocks stay in the builder until the first
                    // timeout clears it.
                    if (_isFirstStart)
                    {
                        continue;
                    }

                    if (!_canReceive)
                    {
                        break;
                    }

                    // Blocks without _SHOT are only logged, only lines that start with _SHOT are
                    // passed on, and the builder is cleared either way.
                    if (text.Contains("_SHOT"))
                    {
                        var lines = text.Split(new[]
                        {
                            "\r\n"
                        }, StringSplitOptions.RemoveEmptyEntries);

                        if (lines.Length != 0)
                        {
                            GetLastShot(lines.Where(n => n.StartsWith("_SHOT")).ToList());
                        }
                    }

                    stringBuilder.Clear();
                }

                if (_client != null)
                {
                    _client.Close();
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs on every exit, including exceptions, so the WaitOne in Stop returns.
                if (mStopWorker != null)
                {
                    mStopWorker.Set();
                }
            }
        }

        /// <summary>
        /// Returns 0 for text that does not parse as an int in the current culture.
        /// </summary>
        private int StringToInt(string s)
        {
            int.TryParse(s, out var result);
            return result;
        }

        private double StringToDouble(string s)
        {
            return CalcProvider.ConvertToDouble(s);
        }

        private DateTime StringToDateTime(string s)
        {
            // Returns DateTime.MinValue when parsing fails.
            DateTime.TryParse(s, out var result);
            return result;
        }

        /// <summary>
        /// Parses each _SHOT line into an AnlagenShot, then raises NewShotEvent once for each
        /// accepted shot, in line order.
        /// </summary>
        private void GetLastShot(IEnumerable<string> shotLines)
        {
            IList<AnlagenShot> shots = new List<AnlagenShot>();
            foreach (var text in shotLines)
            {
                Console.WriteLine(text);
                // The split removes empty fields, so the indices below count only non-empty
                // fields.
                var fields = text.Split(new[]
                {
                    ";"
                }, StringSplitOptions.RemoveEmptyEntries);

                if (fields.Length == 0)
                {
                    continue;
                }

                // Lines with fewer than 16 fields, or whose field 7 is not 3, are skipped.
                if (fields.Length < 16)
                {
                    continue;
                }

                if (StringToInt(fields[7]) != 3)
                {
                    continue;
                }

                var anlagenShot = new AnlagenShot();
                var lane = StringToInt(fields[2]);
                // All on an empty Lanes list is true, so in that case every line is skipped.
                if (Lanes.All(n => n != lane))
                {
                    continue;
                }

                anlagenShot.Nr = StringToInt(fields[13]);
                // Field 6 supplies both timestamps, and a value that does not parse leaves
                // DateTime.MinValue.
                anlagenShot.Time = anlagenShot.ReseiveTime = StringToDateTime(fields[6]);

                // Field 8 equal to 1 selects field 11 as the score, otherwise field 10 is used;
                // the value is divided by ten, so 104 becomes 10.4.
                if (StringToInt(fields[8]) == 1)
                {
                    anlagenShot.Result = StringToDouble(fields[11]) / 10.0;
                }
                else
                {
                    anlagenShot.Result = StringToDouble(fields[10]) / 10.0;
                }

                // The shot counts as a match only while bit value 32 of field 9 is clear; for
                // example, 33 gives a non-match and 1 gives a match.
                var notMatchBit = StringToInt(fields[9]) & 32;
                anlagenShot.Match = notMatchBit == 0;
                anlagenShot.X = StringToDouble(fields[14]);
                anlagenShot.Y = StringToDouble(fields[15]);
                anlagenShot.Lane = lane.ToString(CultureInfo.InvariantCulture);
                shots.Add(anlagenShot);
            }

            if (shots.Count <= 0)
            {
                return;
            }

            foreach (var item in shots)
            {
                var shotEvent = new ShotEventArgs();
                shotEvent.Lane = item.Lane;
                // The lane string is also used as the IP key of the event.
                shotEvent.IP = item.Lane;
                shotEvent.Shot = item;

                // Shot is the same object stored in shots, so the scaling changes it in place.
                // Coordinates are multiplied by 1000, the configured Y correction is added in
                // those scaled units, and Y is negated. For example, Y 0.0025 becomes 2.5, then
                // 3.5 with a correction of 1.0, then -3.5.
                shotEvent.Shot.X = (shotEvent.Shot.X *= 1000.0);
                shotEvent.Shot.Y = (shotEvent.Shot.Y *= 1000.0);

                if (ConfigurationProvider.ActualConfig.BravorioYCorrectur != 0.0)
                {
                    shotEvent.Shot.Y += ConfigurationProvider.ActualConfig.BravorioYCorrectur;
                }

                shotEvent.Shot.Y = (shotEvent.Shot.Y *= -1.0);
                NewShotEvent?.Invoke(this, shotEvent);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Shuts down like Stop but neither waits for mStopWorker nor catches errors from Abort; it
        /// does nothing when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            try
            {
                _mTimer?.Dispose();
            }
            catch (Exception)
            {
            }

            _terminateListening = true;

            if (_client != null)
            {
                _client.Close();
                _client = null;
            }

            if (_listenThread != null)
            {
                _listenThread.Abort();
                _listenThread = null;
            }
        }
    }
}
