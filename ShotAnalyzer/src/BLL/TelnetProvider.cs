/*
 * Sends text commands over a Telnet connection to the first configured FT address and returns the
 * replies. Open connects on port 23 with a one-second timeout and keeps the TcpClient in
 * tcpSocket, which every other method checks, with null meaning no connection. ExecuteCommand
 * opens on demand, writes a carriage-return-terminated line, reads until the line goes quiet and
 * resends once when the reply looks wrong. Read goes through ParseTelnet, which answers the
 * server's option negotiation while collecting text. SetTime uses the same path with the guard
 * against NET DATE and NET TIME switched off.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;

namespace ShotAnalyzer.BLL
{
    public class TelnetProvider
    {
        #region Fields

        /// <summary>
        /// TelenetClient
        /// </summary>
        private TcpClient tcpSocket;

        #endregion

        /// <summary>
        /// Passed as the async state to BeginConnect so EndConnect can reach the client.
        /// </summary>
        private class State
        {
            public TcpClient Client { get; set; }
            public Boolean Success { get; set; }
        }


        private void EndConnect(IAsyncResult ar)
        {
            State state = (State)ar.AsyncState;
            TcpClient client = state.Client;

            try
            {
                // Completes the connect; a refused or failed connect throws here on the callback
                // thread and is ignored, since Open judges success from the wait and Connected.
                client.EndConnect(ar);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Öffnet eine Telnet Verbindung zum ersten gültigen FT
        /// </summary>
        /// <returns></returns>
        public Boolean Open()
        {
            try
            {
                // A non-null socket counts as open even if the peer has since disconnected; Close
                // and a timed-out or refused Open set it back to null.
                if (tcpSocket != null)
                    return true;

                var config = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
                // Takes the first non-empty FTIps entry; with none the method fails before
                // creating a socket.
                String ip = config.FTIps.FirstOrDefault(n => !String.IsNullOrEmpty(n));
                if (ip == null)
                    return false;

                tcpSocket = new TcpClient();

                // Optionen
                State state = new State() { Client = tcpSocket, Success = true };
                // BeginConnect returns at once; the wait below allows it 1000 ms, after which a
                // pending connect is treated as failure.
                IAsyncResult ar = tcpSocket.BeginConnect(ip, 23, EndConnect, state);

                // 1 Sekundentimeout
                state.Success = ar.AsyncWaitHandle.WaitOne(1000, false);


                // Both checks are needed: the wait handle is also signalled for a connect that
                // completed with an error, which leaves Connected false.
                if (state.Success == false || !tcpSocket.Connected)
                {
                    tcpSocket = null;
                    return false;
                }

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Schließt eine Verbindung
        /// </summary>
        public void Close()
        {
            if (tcpSocket != null)
            {
                try
                {
                    tcpSocket.Close();
                    tcpSocket = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Setzt die Zeit auf den FT's
        /// </summary>
        public DateTime SetTime()
        {
            var actualDate = DateTime.Now;


            try
            {
                // Sends NET DATE with the date as yyyy/MM/dd; false lifts the guard in
                // ExecuteCommand that would reject it, and the reply is not checked.
                var dateConfig = "NET DATE " + String.Format("{0}/{1}/{2}", actualDate.ToString("yyyy"), actualDate.ToString("MM"), actualDate.ToString("dd"));
                this.ExecuteCommand(dateConfig, false);

                // nach der Datumszeit kann sich die Uhrzeit geändert haben
                actualDate = DateTime.Now;
                // The clock is read again after the date command because its round trip costs at
                // least one Read wait; the time sent here, as 24-hour HH:mm:ss, is what the method
                // returns.
                var timeConfig = "NET Time " + actualDate.ToString("HH:mm:ss");
                this.ExecuteCommand(timeConfig, false);
            }
            catch 
            {
                return DateTime.Now;
            }
            return actualDate;
        }

        /// <summary>
        /// Führt einen Telnetbefehl aus
        /// </summary>
        /// <param name="command"></param>
        /// <param name="noAllCommands">Wenn diese Funktion auf true steht, sind alle Net Kommandos nicht erlaubt.</param>
        /// <returns></returns>
        public String ExecuteCommand(String command, Boolean noAllCommands = true)
        {
            String ret = String.Empty;

            try
            {
                // An empty string signals that no connection could be made.
                if (!this.Open())
                    return ret;

                if (noAllCommands)
                {
                    // Upper-casing first makes the block case-insensitive and it matches anywhere
                    // in the text; the rejection comes back as a reply string, not an exception.
                    if (command.ToUpper().IndexOf("NET DATE", StringComparison.InvariantCulture) != -1)
                        return "Wrong command: " + command;
                    if (command.ToUpper().IndexOf("NET TIME", StringComparison.InvariantCulture) != -1)
                        return "Wrong command: " + command;
                }

                this.WriteLine(command);
                ret = this.Read();
                // A reply is accepted when it is non-empty, lacks Invalid and contains the command
                // text. Otherwise the line is sent once more, and a second failure returns Wrong
                // command: followed by that reply.
                if (String.IsNullOrEmpty(ret) || ret.IndexOf("Invalid") != -1 || String.IsNullOrEmpty(ret) || ret.IndexOf(command) == -1)
                {
                    this.WriteLine(command);
                    ret = this.Read();
                    if (String.IsNullOrEmpty(ret) || ret.IndexOf("Invalid") != -1 || String.IsNullOrEmpty(ret) || ret.IndexOf(command) == -1)
                    {
                        return "Wrong command: " + ret;
                    }
                }
            }
            catch (Exception ex)
            {
                // Dropping the connection makes the next call reconnect; the exception message is
                // returned in place of a reply, so callers tell outcomes apart only by the text.
                this.Close();
                return ex.Message;
            }
            return ret;
        }

        public Boolean TestTelnetConnection()
        {
            try
            {
                // Does not connect by itself; with no socket the test fails at once.
                if (this.tcpSocket == null)
                    return false;

                // Any non-empty answer to versions counts as a working connection; its content is
                // not checked.
                this.WriteLine("versions");
                System.Threading.Thread.Sleep(10);
                var ret = this.Read();

                // wenn der Aufruf des Testbefehls leer zurück kommt
                if (String.IsNullOrEmpty(ret))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }


            return true;
        }

        #region Private Methods

        /// <summary>
        /// Anmelden
        /// </summary>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        /// <param name="LoginTimeOutMs"></param>
        /// <returns></returns>
        private string Login(string Username, string Password, int LoginTimeOutMs)
        {
            // Uses LoginTimeOutMs as Read's quiet gap for the prompts and restores the old value
            // after the password reply. Each prompt must end in a colon once trailing whitespace
            // is trimmed, otherwise it throws; the result is the whole transcript.
            int oldTimeout = this.TimeOutMs;
            this.TimeOutMs = LoginTimeOutMs;
            string s = this.Read();
            if (!s.TrimEnd().EndsWith(":"))
                throw new Exception("Failed to connect : no login prompt");
            this.WriteLine(Username);

            s += this.Read();
            if (!s.TrimEnd().EndsWith(":"))
                throw new Exception("Failed to connect : no password prompt");
            this.WriteLine(Password);

            s += this.Read();
            this.TimeOutMs = oldTimeout;
            return s;
        }

        private enum Verbs
        {
            /// <summary>
            /// Telnet command bytes from RFC 854; IAC (255) introduces every command in the byte
            /// stream.
            /// </summary>
            WILL = 251,
            WONT = 252,
            DO = 253,
            DONT = 254,
            IAC = 255
        }

        private enum Options
        {
            /// <summary>
            /// Suppress Go Ahead, the only option ParseTelnet agrees to.
            /// </summary>
            SGA = 3
        }

        private void WriteLine(string cmd)
        {
            // Reconnects first when there is no live socket; if that fails, Write returns without
            // sending.
            if (this.tcpSocket == null || !this.tcpSocket.Connected)
                this.Open();

            // Commands end in a carriage return; 0 starts Write's attempt counter.
            this.Write(cmd + "\r", 0);
        }

        private void Write(string cmd, int count)
        {
            // The first call makes count 1 and the retry 2, and a third call returns at once, so
            // at most two writes are tried with a reconnect between them.
            count++;
            if (count == 3)
                return;

            if (this.tcpSocket == null || !this.tcpSocket.Connected)
                return;

            // Encoding.ASCII turns characters outside 0–127 into '?'.
            byte[] buf = System.Text.Encoding.ASCII.GetBytes(cmd.Replace("\0xFF", "\0xFF\0xFF"));
            try
            {
                this.tcpSocket.GetStream().Write(buf, 0, buf.Length);
            }
            catch (Exception)
            {
                Close();
                if (Open())
                    Write(cmd + "\r", count);
            }
        }

        /// <summary>
        /// Wertet eine Antwort aus
        /// </summary>
        /// <returns></returns>
        private string Read()
        {
            // Returns null rather than an empty string when not connected; ExecuteCommand and
            // TestTelnetConnection treat both alike through IsNullOrEmpty.
            if (this.tcpSocket == null || !this.tcpSocket.Connected)
                return null;

            StringBuilder sb = new StringBuilder();
            // Collects until the line goes quiet: after each parse it sleeps TimeOutMs and
            // continues only if more bytes arrived meanwhile. Every call costs at least one sleep,
            // and nothing arriving within it yields an empty string.
            do
            {
                ParseTelnet(sb);
                System.Threading.Thread.Sleep(TimeOutMs);
            } while (this.tcpSocket.Available > 0);

            return sb.ToString();
        }

        /// <summary>
        /// Prüft ob es eine gültige TCP-Verbindung gibt.
        /// </summary>
        private bool IsConnected
        {
            get
            {
                // Connected reflects the socket state as of its last send or receive.
                return this.tcpSocket.Connected;
            }
        }

        /// <summary>
        /// Quiet gap in milliseconds that Read waits for further data; Login changes it
        /// temporarily.
        /// </summary>
        private int TimeOutMs = 100;

        private void ParseTelnet(StringBuilder sb)
        {

            // Reads only bytes already available, so it never blocks on the server; Read supplies
            // the waiting.
            while (this.tcpSocket.Available > 0)
            {
                int input = this.tcpSocket.GetStream().ReadByte();
                switch (input)
                {
                    case -1:
                        break;
                    case (int)Verbs.IAC:
                        // interpret as command
                        int inputverb = this.tcpSocket.GetStream().ReadByte();
                        if (inputverb == -1) break;
                        switch (inputverb)
                        {
                            // IAC IAC is an escaped data byte 255 and is kept as text.
                            case (int)Verbs.IAC:
                                //literal IAC = 255 escaped, so append char 255 to string
                                sb.Append((char)inputverb);
                                break;
                            case (int)Verbs.DO:
                            case (int)Verbs.DONT:
                            case (int)Verbs.WILL:
                            // Negotiation is answered with IAC, a reply verb and the same option.
                            // For SGA, DO is answered with WILL and WILL, WONT or DONT with DO;
                            // for any other option DO gets WONT and the rest DONT. Example: 255
                            // 253 24 (DO option 24) is answered with 255 252 24.
                            case (int)Verbs.WONT:
                                // reply to all options with "WONT", unless it is SGA (suppres go ahead)
                                int inputoption = this.tcpSocket.GetStream().ReadByte();
                                if (inputoption == -1) break;
                                this.tcpSocket.GetStream().WriteByte((byte)Verbs.IAC);
                                if (inputoption == (int)Options.SGA)
                                    this.tcpSocket.GetStream().WriteByte(inputverb == (int)Verbs.DO ? (byte)Verbs.WILL : (byte)Verbs.DO);
                                else
                                    this.tcpSocket.GetStream().WriteByte(inputverb == (int)Verbs.DO ? (byte)Verbs.WONT : (byte)Verbs.DONT);
                                this.tcpSocket.GetStream().WriteByte((byte)inputoption);
                                break;
                            // Other commands are dropped together with their IAC byte.
                            default:
                                break;
                        }
                        break;
                    default:
                        // Each remaining byte becomes the char with the same code, so bytes
                        // 128–255 map to Latin-1 characters.
                        sb.Append((char)input);
                        break;

                }
            }

        }

        #endregion
    }
}
