using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// Searches the Elridex Expert (W2) devices for the start dialog: once a second over WiFi and USB
    /// (<see cref="ElridexDeviceFinder"/>), and after each round it reports the devices found in the
    /// last five seconds (<see cref="ElridexWifiDiscoveryAnswer.IsActive"/>).
    /// </summary>
    public class ElridexW2
    {
        private readonly Dictionary<string, ElridexWifiDiscoveryAnswer> found = new Dictionary<string, ElridexWifiDiscoveryAnswer>();
        private ElridexDeviceFinder finder;
        private Timer timer;

        public event EventElridexDevices OnDeviceFound;

        public void Start()
        {
            lock (this.found)
            {
                if (this.finder != null)
                {
                    return;
                }

                // A stopped finder takes no more answers, so every start has a finder of its own.
                this.finder = new ElridexDeviceFinder();
                this.finder.OnDeviceFound += this.Finder_OnDeviceFound;
                this.timer = new Timer(this.Search, this.finder, 0, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (this.found)
            {
                this.timer?.Dispose();
                this.timer = null;
                this.finder?.Stop();
                this.finder = null;
            }
        }

        private void Finder_OnDeviceFound(object sender, ElridexWifiDiscoveryAnswer e)
        {
            e.LastFoundTimestamp = DateTime.Now;
            lock (this.found)
            {
                this.found[e.SerialNumber ?? e.IpAddress] = e;
            }
        }

        private void Search(object state)
        {
            var searching = (ElridexDeviceFinder)state;
            searching.Search();
            searching.SearchForUsbDevices();

            List<ElridexWifiDiscoveryAnswer> devices;
            lock (this.found)
            {
                if (this.finder != searching)
                {
                    return;
                }

                devices = this.found.Values.Where(n => n.IsActive).ToList();
                this.timer.Change(1000, Timeout.Infinite);
            }

            this.OnDeviceFound?.Invoke(this, devices);
        }
    }
}
