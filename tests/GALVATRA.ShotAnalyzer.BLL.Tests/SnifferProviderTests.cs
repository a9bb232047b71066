using System;
using System.IO;
using System.Linq;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    public class SnifferProviderTests
    {
        [Fact]
        public void ListsTheLoopbackDeviceThroughLibpcap()
        {
            var dir = Path.Combine(Path.GetTempPath(), "sniffer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var sniffer = new SnifferProvider(new LoggerProvider(), new ConfigurationProvider(Path.Combine(dir, "ShotAnalyzer.cfg")));

                Assert.True(sniffer.TestWCap());
                var lo = sniffer.GetAllNetworkDevices().Single(d => d.Name == "lo");
                Assert.Equal("00-00-00-00-00-00", lo.MAC);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
