/*
 * Controls a networked sensor unit over UDP. Command packets go to port 49152 of the first
 * non-empty configured address, each framed as a two-byte length, a two-byte command code, any
 * payload and a two-byte CRC over everything before it, multi-byte values written as reversed
 * BitConverter bytes (big-endian on a little-endian host). The command client is static and shared
 * by all instances. DoWork runs a session on its own thread: stop and reset, take a start time,
 * reopen and start streaming, close the command client, then hand reception to a WirelessFT reader
 * whose data is forwarded. It blocks on mStopWorker until Stop, then stops and resets again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ShotAnalyzer.Anlagen;
using ShotAnalyzer.BE;
using ShotAnalyzer.DAL;
using System.Windows;
using System.Net.NetworkInformation;
using ShotAnalyzer.Anlagen.Events;

namespace ShotAnalyzer.BLL
{
    public class WirelessFTProvider
    {
        /// <summary>
        /// Signalled by StopListener; DoWork blocks on it for the whole listening phase.
        /// </summary>
        AutoResetEvent mStopWorker = new AutoResetEvent(false);
				/// <summary>
				/// Set by DoWork when a session ends, unless Stop has already cleared the field.
				/// </summary>
				AutoResetEvent mThreadClosed = new AutoResetEvent(false);

				/// <summary>
				/// Guards mLastIncomming, which is written from the reader's callback and may be
				/// read from other threads.
				/// </summary>
				object mLockObj = new object();

				DateTime mLastIncomming = DateTime.MinValue;

				public event SensorOutput OnDataReceived;
				public event SensorOutput OnOutput;
				public event SensorConnection OnConnected;
				public event SensorConnection OnDisconnected;

				/// <summary>
				/// Filled from TelnetProvider.SetTime during DoWork, after the reset and before
				/// streaming starts.
				/// </summary>
				public DateTime StartTime { get; set; }

				/// <summary>
				/// Cleared by DoWork after the command phase and on each failure path; nothing in
				/// this class sets it true.
				/// </summary>
				public bool IsTelnetActive { get; set; }

				/// <summary>
				/// Cleared by Stop and by DoWork on failure; while true, SensorConnection keeps
				/// polling. Nothing in this class sets it true.
				/// </summary>
				public bool IsStarted { get; set; }

				public List<string> TelnetCommands { get; set; }
        #region Static Members

				/// <summary>
				/// An empty address shows a message box and returns false. Otherwise it pings that
				/// address, which replaces any open command client with one for it and leaves that
				/// client open on success.
				/// </summary>
				public bool Check(string ip)
        {
            try
            {
                if (string.IsNullOrEmpty(ip))
                {
                    System.Windows.MessageBox.Show("No IP address!\n\nPlease configure a IP address for the Wireless F/T!", "Attention");
                    return false;
                }

                return Ping(ip);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Start()
        {
        }
        private void StartListener()
        {
            // Clears any stop signal left from before, so a Stop issued while DoWork is still
            // initialising ends the run once streaming has started.
            mStopWorker.Reset();
            Thread thread = new Thread(DoWork);
            thread.Start(this);
        }

        /// <summary>
        /// Only signals the event; the session is wound down on the worker thread.
        /// </summary>
        private void StopListener()
        {
            if (mStopWorker != null)
            {
                try
                {
                    mStopWorker.Set();
                }
                catch { }
            }
        }

        /// <summary>
        /// Does nothing unless IsStarted. Clearing mThreadClosed here means DoWork skips its final
        /// Set, and IsStarted false also ends the SensorConnection loop.
        /// </summary>
        public void Stop()
        {
            if (IsStarted)
            {
                if (mThreadClosed != null)
                {
                    mThreadClosed.Reset();
                    mThreadClosed = null;
                }
                IsStarted = false;

                StopListener();
            }
        }

			private void SetLastIncomming()
			{				
				// The lockTaken form of Monitor.Enter lets finally release the lock only if it was
				// actually acquired.
				bool lockTaken = false;
				try { Monitor.Enter(mLockObj, ref lockTaken); mLastIncomming = DateTime.Now; }
				finally { if (lockTaken) Monitor.Exit(mLockObj);  }
			}

			private DateTime GetLastIncomming()
			{
				bool lockTaken = false;
				DateTime res;

				try { Monitor.Enter(mLockObj, ref lockTaken); res = mLastIncomming; }
				finally { if (lockTaken) Monitor.Exit(mLockObj); }

				return res;
			}

			/// <summary>
			/// Returns at once when the parameter is not a provider or no address is configured.
			/// Otherwise it tests the Telnet connection every 200 ms until IsStarted goes false,
			/// raising OnDisconnected after each failed test, so a lasting outage raises it about
			/// five times a second.
			/// </summary>
			private void SensorConnection(object param)
			{
				WirelessFTProvider provider = param as WirelessFTProvider;

				if (provider == null)
				{
						return;
				}

				var config = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
				var firstIp = config.FTIps.FirstOrDefault(n => !string.IsNullOrEmpty(n));

				if (firstIp == null)
				{
						ProviderFactory.Instance.LoggerProvider.Log("SensorConnection: No IP.");
						return;
				}

				while (provider.IsStarted)
				{
						if (!ProviderFactory.Instance.TelnetProvider.TestTelnetConnection())
						{
								if (OnDisconnected != null)
								{
										OnDisconnected(this, null);
								}
						}

						Thread.Sleep(200);
				}
			}
        // Get All devices
        private static List<string> GetMyMacAddress()
        {
            // Each entry is the colon-separated uppercase hex address, a tab and a space, then the
            // adapter description; tunnel adapters and those without a physical address are
            // skipped.
            List<string> MacAdressList = new List<string>();

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                PhysicalAddress address = adapter.GetPhysicalAddress();
                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel && !string.IsNullOrEmpty(address.ToString()))
                {
                    var sss = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(z => z.ToString("X2")).ToArray());

                    MacAdressList.Add(String.Format("{0}\t {1}", sss, adapter.Description));
                }
            }

            return MacAdressList;
        }

        /// <summary>
        /// Get the first IPv4 address of the adapter with the given mac
        /// </summary>
        public string GetLocalIpAddress(string mac)
        {
            // Only wireless and Ethernet adapters are searched, and mac must match
            // hyphen-separated uppercase hex exactly, e.g. "00-1A-2B-3C-4D-5E", unlike the colon
            // form from GetMyMacAddress. Returns the first IPv4 unicast address of the match, or
            // an empty string.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    var address = adapter.GetPhysicalAddress();
                    if (adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel && !string.IsNullOrEmpty(address.ToString()))
                    {
                        var sss = string.Join("-", adapter.GetPhysicalAddress().GetAddressBytes().Select(z => z.ToString("X2")).ToArray());
                        if (sss == mac)
                        {
                            foreach (var unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                            {
                                if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    return unicastIPAddressInformation.Address.ToString();
                                }
                            }
                        }
                    }
                }
            }
            return String.Empty;
        }

        #region Worker Methode

        /// <summary>
        /// Lauscht auf dem UDP-Port der W/F nach Daten
        /// </summary>
        private void DoWork(object param)
        {
						WirelessFTProvider provider = param as WirelessFTProvider;

						// Without a configured address the session ends at once with IsStarted
						// cleared.
						var config = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
						var firstIp = config.FTIps.FirstOrDefault(n => !string.IsNullOrEmpty(n));

						if (firstIp == null)
						{
								IsStarted = false;
								return;
						}

            // Every failure path clears the flags and returns without raising OnConnected.
            if (!Open())
            {
                IsStarted = false;
                IsTelnetActive = false;
                return;
            }

						if (OnOutput != null)
						{
								OnOutput(this, new SensorEventArgs() { IsOnlyText = true, Text = "Stop streaming..." });
						}

						// Any running stream is stopped and the filter reset; the client is then
						// closed, so the next Open builds a fresh one from configuration.
						StopStreaming(firstIp);

						if (OnOutput != null)
						{
								OnOutput(this, new SensorEventArgs() { IsOnlyText = true, Text = "Init sensors..." });
						}

						ResetTelnet(firstIp);
						Close();

						StartTime = ProviderFactory.Instance.TelnetProvider.SetTime();

						if (OnOutput != null)
						{
								OnOutput(this, new SensorEventArgs() { IsOnlyText = true, Text = "Start streaming..." });
						}

						if (!Open())
						{
								IsStarted = false;
								IsTelnetActive = false;
								return;
						}

						var streamingOk = StartStreaming(firstIp);

            if (!streamingOk)
            {
                IsStarted = false;
                IsTelnetActive = false;
                return;
            }

            // After the start command the command client is closed; data then arrives through the
            // WirelessFT reader from port 49152.
            Close();
            IsTelnetActive = false;

            if (OnOutput != null)
            {
                OnOutput(this, new SensorEventArgs() { IsOnlyText = true, Text = "Start listening..." });
            }

            // Starte FT-Reader
            WirelessFT wf = new WirelessFT();

						wf.SourceIPList = new List<string> { firstIp };
            wf.SourcePort = 49152;
            wf.OnDataReceived += new SensorOutput(sensor_OnDataReceived);
            wf.StartReceive(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.FTNetworkDeviceName);

            if (OnConnected != null)
            {
                OnConnected(this, null);
            }

            // Warten bis der Thread abgebrochen wird
						mStopWorker.WaitOne();

            // Removing with a new delegate works because delegate equality compares target and
            // method.
            wf.OnDataReceived -= new SensorOutput(sensor_OnDataReceived);

            // Streaming aus
						if (Open())
						{
								// Open rebuilds the command client from configuration, since it
								// was closed; if that fails, stop and reset are skipped but the
								// reader is still stopped.
								if (OnOutput != null)
								{
										OnOutput(this, new SensorEventArgs() { IsOnlyText = true, Text = "Stop streaming..." });
								}

								StopStreaming(firstIp);

								ResetTelnet(firstIp);
						}

            Close();

            if (OnOutput != null)
            {
                OnOutput(this, new SensorEventArgs() { IsOnlyText = true, Text = "Stop sensors..." });
            }

            // Streaming aus
            wf.StopReceive();
            IsTelnetActive = false;

            // Signals the end of the session; after Stop the field is null, so no signal is sent.
            if (mThreadClosed != null)
            {
                mThreadClosed.Set();
            }

            if (OnOutput != null)
            {
                OnOutput(this, new SensorEventArgs() { IsOnlyText = true, Text = string.Empty });
            }
        }
        #endregion


        #region Worker Methods
        /// <summary>
        /// Static, so shared by all instances and every command method; null means closed. Receive
        /// writes the replying endpoint back into mEndPoint.
        /// </summary>
        private static UdpClient mUdpClient;
        private static IPEndPoint mEndPoint;
				/// <summary>
				/// An existing client is reused as it is, so it may still target an address passed
				/// earlier to Open(IP). Connect on UDP only sets the default remote and sends
				/// nothing, so success does not show the device is reachable. The 1000 ms timeout
				/// bounds Ping's wait for a reply.
				/// </summary>
				private static bool Open()
				{
						try
						{
                if (mUdpClient != null)
                {
                    ProviderFactory.Instance.LoggerProvider.Log("Open: Verbindung steht schon.");
                    return true;
                }

								var config = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
								var firstIp = config.FTIps.FirstOrDefault(n => !string.IsNullOrEmpty(n));

								if (firstIp == null)
								{
										ProviderFactory.Instance.LoggerProvider.Log("Open: Verbindung steht schon.");
										return false;
								}

                mUdpClient = new UdpClient();
                mUdpClient.Client.ReceiveTimeout = 1000;

                mEndPoint = new IPEndPoint(IPAddress.Parse(firstIp), 49152);
                mUdpClient.Connect(mEndPoint);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Open Connection
        /// </summary>
        /// <returns>True => ok</returns>
        private static bool Open(string IP)
        {
            // Always discards the current client and connects to the given address.
            try
            {
                if (mUdpClient != null)
                {
                    mUdpClient.Close();
                    mUdpClient = null;
                }

                mUdpClient = new UdpClient();
                mUdpClient.Client.ReceiveTimeout = 1000;

                mEndPoint = new IPEndPoint(IPAddress.Parse(IP), 49152);
                mUdpClient.Connect(mEndPoint);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Close the Connection
        /// </summary>
        /// <returns>True => ok</returns>
        private static bool Close()
        {
						// Nulling the field makes the next Open create a new client.
						try
						{
                if (mUdpClient != null)
                {
                    mUdpClient.Close();
                    mUdpClient = null;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

				/// <summary>
				/// With isCheck it connects to the given address, otherwise it reuses or opens the
				/// configured one. Any reply within the receive timeout counts as success; a
				/// timeout or other error closes the client and returns false. Worked frame: length
				/// 6 gives BitConverter bytes 06 00, reversed to 00 06, so the packet is 00 06 00
				/// 04 followed by the CRC of those four bytes, high byte first.
				/// </summary>
				private static bool Ping(string firstIP, bool isCheck = true)
        {
            bool res = true;
            try 
            {
                ProviderFactory.Instance.LoggerProvider.Log("Start Ping");

								if (!isCheck && !Open())
								{
										return false;
								}

                if (isCheck && !Open(firstIP))
                {
                    return false;
                }

                Byte[] sendBuffer = new Byte[6];

                //Length
                Byte[] sendLength = BitConverter.GetBytes((Int16)sendBuffer.Length);
                Array.Reverse(sendLength);
                sendBuffer[0] = sendLength[0];
                sendBuffer[1] = sendLength[1];

                //Command
                sendBuffer[2] = 0x0;
                sendBuffer[3] = 0x4;

                //CRC
                Int16 iCrc = CRC.crcBuf(sendBuffer, sendBuffer.Length - 2);
                Byte[] sendCrc = BitConverter.GetBytes(iCrc);
                Array.Reverse(sendCrc);
                sendBuffer[sendBuffer.Length - 2] = sendCrc[0];
                sendBuffer[sendBuffer.Length - 1] = sendCrc[1];


                mUdpClient.Send(sendBuffer, sendBuffer.Length);

                Byte[] receiveBuffer = mUdpClient.Receive(ref mEndPoint);
            }
            catch (Exception)
            {
                Close();

                return false;
            }

            return res;
        }

        private static bool StartStreaming(string firstIP)
        {
						try
						{
                // Ten-byte packet with command 0x1; bytes 4 to 7 stay zero. With no open client
                // the send throws and false is returned.
                Byte[] sendBuffer = new Byte[10];

                //Length
                Byte[] sendLength = BitConverter.GetBytes((Int16)sendBuffer.Length);
                Array.Reverse(sendLength);
                sendBuffer[0] = sendLength[0];
                sendBuffer[1] = sendLength[1];

                //Command
                sendBuffer[2] = 0x0;
                sendBuffer[3] = 0x1;

                //CRC
                Int16 iCrc = CRC.crcBuf(sendBuffer, sendBuffer.Length - 2);
                Byte[] sendCrc = BitConverter.GetBytes(iCrc);
                Array.Reverse(sendCrc);
                sendBuffer[sendBuffer.Length - 2] = sendCrc[0];
                sendBuffer[sendBuffer.Length - 1] = sendCrc[1];

                mUdpClient.Send(sendBuffer, sendBuffer.Length);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stop Streaming
        /// </summary>
        private static bool StopStreaming(string firstIP)
        {
						try
						{
                // Same layout as the ping packet, with command 0x2. No reply is read, so true
                // means only that the datagram was handed to the socket.
                Byte[] sendBuffer = new Byte[6];

                //Length
                Byte[] sendLength = BitConverter.GetBytes((Int16)sendBuffer.Length);
                Array.Reverse(sendLength);
                sendBuffer[0] = sendLength[0];
                sendBuffer[1] = sendLength[1];

                //Command
                sendBuffer[2] = 0x0;
                sendBuffer[3] = 0x2;

                //CRC
                Int16 iCrc = CRC.crcBuf(sendBuffer, sendBuffer.Length - 2);
                Byte[] sendCrc = BitConverter.GetBytes(iCrc);
                Array.Reverse(sendCrc);
                sendBuffer[sendBuffer.Length - 2] = sendCrc[0];
                sendBuffer[sendBuffer.Length - 1] = sendCrc[1];


                mUdpClient.Send(sendBuffer, sendBuffer.Length);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reset Telnet Filter
        /// </summary>
        private static void ResetTelnet(string firstIP)
        {
            // beim overslaod gibt es manchmal Retounfehler, daher retry!
            for (int i = 0; i < 3; i++)
            {
                // The result of each attempt is ignored; all three are sent, with 100 ms pauses
                // between them.
                ResetTelnetAction(firstIP);
                Thread.Sleep(100);
            }
        }

        private static bool ResetTelnetAction(string firstIP)
        {
						try
						{
                // Eight-byte packet with command 0x5; bytes 4 and 5 stay zero.
                Byte[] sendBuffer = new Byte[8];

                //Length
                Byte[] sendLength = BitConverter.GetBytes((Int16)sendBuffer.Length);
                Array.Reverse(sendLength);
                sendBuffer[0] = sendLength[0];
                sendBuffer[1] = sendLength[1];

                //Command
                sendBuffer[2] = 0x0;
                sendBuffer[3] = 0x5;

                //CRC
                Int16 iCrc = CRC.crcBuf(sendBuffer, sendBuffer.Length - 2);
                Byte[] sendCrc = BitConverter.GetBytes(iCrc);
                Array.Reverse(sendCrc);
                sendBuffer[sendBuffer.Length - 2] = sendCrc[0];
                sendBuffer[sendBuffer.Length - 1] = sendCrc[1];


                mUdpClient.Send(sendBuffer, sendBuffer.Length);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion
        #endregion

				private void sensor_OnDataReceived(object sender, SensorEventArgs e)
				{
						// Runs on the reader's thread. The timestamp is set before and again after
						// forwarding to subscribers and online feedback, so it also marks when
						// that handling finished.
						SetLastIncomming();
						if (OnDataReceived != null)
						{
								OnDataReceived(this, e);
						}

						// Add them to online feedback
						ProviderFactory.Instance.OnlineFeedBackProvider.AddPhysicalValues(e.SensorValues);
						SetLastIncomming();
				}

    }
}
