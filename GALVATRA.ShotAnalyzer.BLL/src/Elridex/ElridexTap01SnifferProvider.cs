using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// Captures an Elridex TAP-01. It answers the discovery with its address alone and sends the
    /// packets of the Elridex Expert, with its positions in mm, so the WiFi capture runs on its
    /// address.
    /// </summary>
    public class ElridexTap01SnifferProvider : ElridexSnifferProvider
    {
        public ElridexTap01SnifferProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(loggerProvider, configurationProvider)
        {
        }

        /// <summary>
        /// Same return values as the WiFi capture. Its serial (shown in the debug log) is its
        /// address.
        /// </summary>
        public int Start(ElridexTap01DiscoveryAnswer elridexTap01Device)
        {
            return Start(new ElridexWifiDiscoveryAnswer
            {
                IpAddress = elridexTap01Device.IpAddress,
                SerialNumber = "TAP-01 " + elridexTap01Device.IpAddress,
                LastFoundTimestamp = elridexTap01Device.LastFoundTimestamp
            });
        }
    }
}
