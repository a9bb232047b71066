/*
 * Plain container for one network adapter's settings: MAC, IP, mask, gateways, DNS servers, DHCP
 * flag, connection state and device name.
 */
namespace ShotAnalyzer.BE
{
    public class NetworkSetting
    {
        public string MAC { get; set; }
        public string IP { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }

        public string[] DefaultGateways { get; set; }

        public bool IsConnected { get; set; }

        public string[] DNSServer { get; set; }
        public bool EnableDHCP { get; set; }

        public string NetworkDevice { get; set; }
    }

}
