using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// Reads the MTrigger, a trigger sensor on a serial port (the configured MTriggerPortName plus
    /// the port number, e.g. COM3), and keeps its samples with their receive time for the ranges
    /// the trigger chart and the shot list ask for.
    /// Wire format: the sensor's own protocol is not known, so this is the plainest one the
    /// callers' data needs. 115200 baud, 8N1, ASCII lines ending in "\n" ("\r\n" is accepted).
    /// - Sensor to program, one line per sample: "channel;value", e.g. "1;523.4" (decimal point).
    /// - Program "INFO", sensor "INFO key=value;key=value...", e.g. "INFO Name=MTrigger;Firmware=1.0".
    ///   OpenPort sends it to find the sensor; GetInformation returns the pairs.
    /// - Program "ZERO", sensor "ZERO": the sensor takes its current reading as zero.
    /// </summary>
    public class SensorProvider : BaseProvider
    {
        #region Variables
        // OpenPort searches up to this port number, like the Irosa search (COM1 to COM19).
        private const int LastPort = 19;
        private const int AnswerTimeout = 1000;
        // Samples older than this are dropped; the chart asks for at most 120 s, a shot for 22 s.
        private const int KeepSeconds = 300;

        private readonly object mLock = new object();
        private readonly Queue<SerialSensorData> mSensorDatas = new Queue<SerialSensorData>();
        private readonly BlockingCollection<string> mAnswers = new BlockingCollection<string>();
        private SerialPort mPort;
        private Thread mReader;
        private volatile bool mStopReading;
        private int mCurrentPort;
        #endregion

        public SensorProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
            : base(loggerProvider, configurationProvider)
        {
        }

        #region Events
        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;
        /// <summary>
        /// The port was lost while open; the text says why.
        /// </summary>
        public event EventHandler<string> OnError;
        /// <summary>
        /// Each sample as it comes in, on the port's reader thread.
        /// </summary>
        public event EventHandler<SerialSensorData> OnDataReceived;
        #endregion

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Tries the ports from startPort to 19 and keeps the first whose sensor answers the
        /// information request. Returns an empty string when one was found, else the error.
        /// </summary>
        public string OpenPort(int startPort)
        {
            Close();
            string error = string.Empty;
            for (int i = startPort; i <= LastPort; i++)
            {
                string portName = ConfigurationProvider.ActualConfig.MTriggerPortName + i;
                try
                {
                    mPort = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One)
                    {
                        NewLine = "\n",
                        ReadTimeout = 200,
                        WriteTimeout = 500
                    };
                    mPort.Open();
                    mStopReading = false;
                    mReader = new Thread(ReadLines) { IsBackground = true };
                    mReader.Start();
                    if (Request("INFO") != null)
                    {
                        mCurrentPort = i;
                        IsConnected = true;
                        OnConnected?.Invoke(this, EventArgs.Empty);
                        return string.Empty;
                    }
                    error = "{0}: no answer".Invariant(portName);
                }
                catch (Exception ex)
                {
                    error = "{0}: {1}".Invariant(portName, ex.Message);
                }
                ClosePort();
            }
            return "MTrigger not found ({0})".Invariant(error);
        }

        /// <summary>
        /// Number of the port OpenPort found the sensor on.
        /// </summary>
        public int CurrentPort()
        {
            return mCurrentPort;
        }

        public void Close()
        {
            bool wasConnected = IsConnected;
            IsConnected = false;
            ClosePort();
            if (wasConnected)
            {
                OnDisconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The sensor's answer to the information request as name/value pairs; empty when no
        /// sensor is connected or it does not answer.
        /// </summary>
        public Dictionary<string, string> GetInformation()
        {
            var information = new Dictionary<string, string>();
            string answer = IsConnected ? Request("INFO") : null;
            if (answer != null)
            {
                foreach (string pair in answer.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameValue = pair.Split(new[] { '=' }, 2);
                    information[nameValue[0].Trim()] = nameValue.Length > 1 ? nameValue[1].Trim() : string.Empty;
                }
            }
            return information;
        }

        /// <summary>
        /// The sensor takes its current reading as zero; true when it confirmed.
        /// </summary>
        public bool CalibrateTriggerZero()
        {
            return IsConnected && Request("ZERO") != null;
        }

        /// <summary>
        /// Samples received from start to end, both included, oldest first.
        /// </summary>
        public List<SerialSensorData> GetSensorDatas(DateTime start, DateTime end)
        {
            lock (mLock)
            {
                return mSensorDatas.Where(n => n.Time >= start && n.Time <= end).ToList();
            }
        }

        /// <summary>
        /// Samples of the last seconds, oldest first; null while no sensor is connected.
        /// </summary>
        public List<SerialSensorData> GetCurrentSensorDatas(int seconds)
        {
            if (!IsConnected)
            {
                return null;
            }
            return GetSensorDatas(DateTime.Now.AddSeconds(-seconds), DateTime.MaxValue);
        }

        #region private methods

        /// <summary>
        /// Sends the command and waits for the reader thread to hand over the line that starts
        /// with it; returns the rest of that line, or null when none came in time.
        /// </summary>
        private string Request(string command)
        {
            string answer;
            while (mAnswers.TryTake(out answer))
            {
            }
            mPort.Write(command + "\n");
            DateTime end = DateTime.Now.AddMilliseconds(AnswerTimeout);
            while (mAnswers.TryTake(out answer, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                if (answer.StartsWith(command, StringComparison.Ordinal))
                {
                    return answer.Substring(command.Length).Trim();
                }
            }
            return null;
        }

        private void ReadLines()
        {
            while (!mStopReading)
            {
                string line;
                try
                {
                    line = mPort.ReadLine();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    Lost(ex.Message);
                    return;
                }
                DateTime time = DateTime.Now;
                // Mono hands the end of the stream (far end gone, USB port unplugged) over as an
                // empty line; the wire format has none.
                if (line.Length == 0)
                {
                    Lost("{0}: port closed".Invariant(mPort.PortName));
                    return;
                }
                string[] parts = line.Trim().Split(';');
                int channel;
                double trigger;
                if (parts.Length == 2
                    && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out channel)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out trigger))
                {
                    var data = new SerialSensorData() { Time = time, Channel = channel, Trigger = trigger };
                    lock (mLock)
                    {
                        mSensorDatas.Enqueue(data);
                        while (mSensorDatas.Peek().Time < time.AddSeconds(-KeepSeconds))
                        {
                            mSensorDatas.Dequeue();
                        }
                    }
                    OnDataReceived?.Invoke(this, data);
                }
                else
                {
                    mAnswers.Add(line.Trim());
                }
            }
        }

        private void Lost(string reason)
        {
            if (mStopReading || !IsConnected)
            {
                return;
            }
            IsConnected = false;
            LoggerProvider.Log("SensorProvider: " + reason);
            OnError?.Invoke(this, reason);
            OnDisconnected?.Invoke(this, EventArgs.Empty);
        }

        private void ClosePort()
        {
            mStopReading = true;
            if (mReader != null)
            {
                mReader.Join();
                mReader = null;
            }
            if (mPort != null)
            {
                try
                {
                    mPort.Close();
                }
                catch (IOException)
                {
                }
                mPort = null;
            }
        }

        #endregion
    }
}
