/*
 * Talks to an Irosa device over a serial port and raises OnConnected, OnDisconnected and
 * OnReceived from a background thread. Start launches DoWork, which loops until Stop sets
 * StopWorking. While no port is open, DoWork raises OnDisconnected and calls Open, which tries
 * each numbered port and keeps the first that answers the identification command. Once connected,
 * DoWork reads newline-terminated lines with ReadEnd and forwards the non-empty ones. StopWorking
 * is shared between the caller's thread and the worker, and is also checked inside ReadEnd so a
 * stop ends a pending read.
 */
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    /// <summary>
    /// Scans COM1 to COM19 (IrosaPortName plus 1 to 19) for a device that answers as "irosa" and
    /// passes each received line to OnReceived from a background thread.
    /// </summary>
    public class IrosaCommunicationProvider : BaseProvider
    {
        /// <summary>
        /// This unopened instance makes the first DoWork pass call Open. Open replaces the
        /// instance, and Close sets it to null.
        /// </summary>
        private SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// 38400 baud, 8 data bits, no parity, one stop bit, no handshake, applied to every port
        /// Open tries.
        /// </summary>
        private int _baudRate = 38400;
        private int _dataBits = 8;
        private Handshake _handshake = Handshake.None;
        private Parity _parity = System.IO.Ports.Parity.None;
        private StopBits _stopBits = StopBits.One;

        private bool IsRunning { get; set; }
        public bool IsConnected { get; set; } = false;
        private readonly object _lockObject = new object();
        private bool _stopWorking;
        /// <summary>
        /// Locked because Stop writes it from the caller's thread while DoWork and ReadEnd read it
        /// on the worker.
        /// </summary>
        private bool StopWorking
        {
            get
            {
                lock (_lockObject)
                    return this._stopWorking;
            }
            set
            {
                lock (_lockObject)
                    _stopWorking = value;
            }
        }

        public IrosaCommunicationProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(loggerProvider, configurationProvider) { }


        public event IrosaConnection OnConnected;
        public event IrosaDisconnection OnDisconnected;
        public event IrosaReceiveHandler OnReceived;
        /// <summary>
        /// Each call starts a new worker thread, passing this instance as its parameter.
        /// </summary>
        public void Start()
        {
            this.StopWorking = false;
            IsRunning = true;
            var thread = new Thread(DoWork);
            thread.Start(this);
        }

        /// <summary>
        /// "MG" is sent only if a port is open. The worker exits at its next flag check, after a
        /// pending read returns, then closes the port and raises OnDisconnected.
        /// </summary>
        public void Stop()
        {
            this.SendCommand("MG\r\n");
            this.StopWorking = true;
            IsConnected = false;
            IsRunning = false;
        }

        private void DoWork(object param)
        {
            var ip = param as IrosaCommunicationProvider;
            if (ip == null)
                return;

            while (!StopWorking)
            {
                try
                {
                    // OnDisconnected fires on every pass without an open port, including each
                    // retry 500 ms apart.
                    if (_serialPort == null || !_serialPort.IsOpen)
                    {
                        OnDisconnected?.Invoke(ip, null);
                        if (!ip.Open())
                        {
                            Thread.Sleep(500);
                            continue;
                        }
                        else
                        {
                            OnConnected?.Invoke(ip, null);

                        }
                    }

                    // ReadEnd returns empty after the 2000 ms ReadTimeout with no complete line,
                    // and empty lines are not forwarded.
                    var receiveData = ip.ReadEnd();

                    if (OnReceived != null && !String.IsNullOrEmpty(receiveData))
                        OnReceived(this, receiveData);
                }
                catch (Exception exc1)
                {
                    // Any other exception ends the loop for good, and a new Start is needed.
                    break;
                }
            }
            ip.IsConnected = false;
            ip.Close();
            ip.OnDisconnected?.Invoke(ip, null);
        }
                   
        private bool Open()
        {

            // Appends 1 to 19 to IrosaPortName, for example "COM" gives COM1 to COM19, closing the
            // previous port first.
            for (int i = 1; i < 20; i++)
            {
                try
                {
                    Close();

                    _serialPort = new SerialPort
                    {
                        BaudRate = this._baudRate,
                        DataBits = this._dataBits,
                        Handshake = this._handshake,
                        Parity = this._parity,
                        PortName = ConfigurationProvider.ActualConfig.IrosaPortName + i,
                        StopBits = this._stopBits,
                        ReadTimeout = 2000,
                        WriteTimeout = 500,
                    };
                    _serialPort.Open();
                    
                    SendCommand("#F\r\n");
                    SendCommand("1?F\r\n");
                    var valid = this.ReadEnd();
                    // The reply to "1?F", trimmed and lowercased, must start with "irosa".
                    // Otherwise the next port is tried.
                    if (String.IsNullOrEmpty(valid) || valid.Trim().ToLower().IndexOf("irosa") != 0)
                        continue;

                    // Discards one more reply line, then sends "2$7:1" and discards its reply
                    // before reporting success.
                    this.ReadEnd();

                    SendCommand("2$7:1\r\n");
                    this.ReadEnd();
                      
                    return true;

                }
                catch (Exception exp)
                {
                    continue;
                }
            }
            return false;
            
        }

        private void Close()
        {
            if (_serialPort == null)
                return;
            try
            {
                // An IOException while closing is ignored. The finally block clears the field even
                // when another exception propagates.
                _serialPort.Close();
            }
            catch (IOException ex)
            {
            }
            finally
            {
                _serialPort = null;
            }
        }

        /// <summary>
        /// Commands are dropped when no port is open and write IOExceptions are ignored. A
        /// TimeoutException after the 500 ms WriteTimeout is not caught here.
        /// </summary>
        private void SendCommand(string command)
        {
            if (_serialPort == null || !_serialPort.IsOpen)
                return;
            try
            {
                _serialPort.Write(command);
            }
            catch (IOException ex)
            {
            }
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                byte[] numArray = new byte[_serialPort.BytesToRead];
                _serialPort.Read(numArray, 0, numArray.Length);
                var data = Encoding.ASCII.GetString(numArray);
                if (OnReceived != null)
                    foreach (var line in data.Split(new string[1] { "\r\n" }, StringSplitOptions.None))
                        OnReceived(this, line);
            }
            catch (Exception exc1)
            {
            }
        }

        /// <summary>
        /// Reads one byte at a time until '\n' and returns the text before it, including any '\r'.
        /// On timeout, IOException, a closed port or a stop request, it returns empty and drops any
        /// partial line.
        /// </summary>
        private string ReadEnd()
        {
            byte[] bytes = new byte[1];
            StringBuilder line = new StringBuilder();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (!StopWorking)
            {
                try
                {

                    if (!_serialPort.IsOpen)
                        break;
                    _serialPort.Read(bytes, 0, 1);

                    var str = Encoding.ASCII.GetString(bytes);
                    if (str != "\n")
                    {
                        line.Append(str);
                        continue;
                    }

                    return line.ToString();
                }
                catch (IOException exc1) 
                {
                    return String.Empty;
                }
                catch (TimeoutException exc2)
                {
                    return String.Empty;
                }
                
            };
            return String.Empty;
        }

        public delegate void IrosaConnection(object sender, EventArgs e);
        public delegate void IrosaDisconnection(object sender, EventArgs e);
        public delegate void IrosaReceiveHandler(object sender, string e);
    }
}
