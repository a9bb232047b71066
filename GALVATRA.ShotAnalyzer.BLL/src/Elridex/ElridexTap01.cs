using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// Searches the Elridex TAP-01 devices for the start dialog. Once a second it sends the find
    /// command of the Elridex discovery (<see cref="ElridexDeviceFinder"/>: port 5002, the broadcast
    /// address or the app setting "ElridexDiscoveryAddress"); a TAP-01 answers with its address alone
    /// (an Elridex Expert's binary answer is no address and is passed over). After each round it
    /// reports the devices that answered in the last five seconds.
    /// </summary>
    public class ElridexTap01 : BaseProvider
    {
        private readonly Dictionary<string, ElridexTap01DiscoveryAnswer> found = new Dictionary<string, ElridexTap01DiscoveryAnswer>();
        private UdpClient client;
        private Timer timer;

        public event EventElridexTap01Devices OnDeviceFound;

        public ElridexTap01(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(loggerProvider, configurationProvider)
        {
        }

        public void Start()
        {
            lock (this.found)
            {
                if (this.client != null)
                {
                    return;
                }

                this.client = new UdpClient(0) { EnableBroadcast = true };
                this.client.BeginReceive(this.ReceiveCallback, this.client);
                this.timer = new Timer(this.Search, this.client, 0, 1000);
            }
        }

        public void Stop()
        {
            lock (this.found)
            {
                this.timer?.Dispose();
                this.timer = null;
                this.client?.Close();
                this.client = null;
            }
        }

        private void Search(object state)
        {
            List<ElridexTap01DiscoveryAnswer> devices;
            lock (this.found)
            {
                if (this.client != state)
                {
                    return;
                }

                devices = this.found.Values.Where(n => DateTime.Now.Subtract(n.LastFoundTimestamp).TotalSeconds <= 5).ToList();
                var findBytes = Encoding.UTF8.GetBytes(ElridexDeviceFinder.FIND_COMMAND);
                try
                {
                    this.client.Send(findBytes, findBytes.Length, new IPEndPoint(ElridexDeviceFinder.discoveryAddress, ElridexDeviceFinder.PORT));
                }
                catch (SocketException ex)
                {
                    if (this.ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.LoggerProvider.Log(ex);
                    }
                }
            }

            this.OnDeviceFound?.Invoke(this, devices);
        }

        private void ReceiveCallback(IAsyncResult result)
        {
            var receiving = (UdpClient)result.AsyncState;
            try
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                var bytes = receiving.EndReceive(result, ref sender);
                if (IPAddress.TryParse(Encoding.ASCII.GetString(bytes).Trim('\0', '\r', '\n', ' '), out var address))
                {
                    lock (this.found)
                    {
                        this.found[address.ToString()] = new ElridexTap01DiscoveryAnswer { IpAddress = address.ToString(), LastFoundTimestamp = DateTime.Now };
                    }
                }

                receiving.BeginReceive(this.ReceiveCallback, receiving);
            }
            catch (Exception)
            {
                // the client was closed by Stop
            }
        }
    }
}
