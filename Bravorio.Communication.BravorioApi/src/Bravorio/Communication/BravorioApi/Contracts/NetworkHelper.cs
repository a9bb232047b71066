using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Bravorio.Communication.BravorioApi.Contracts
{
    public static class NetworkHelper
    {
        /// <summary>
        /// The first IPv4 address of the given host (the server puts it in place of "localhost"
        /// in its URL); the loopback address when the host has none.
        /// </summary>
        public static IPAddress GetIpAddress(string hostName)
        {
            return Dns.GetHostEntry(hostName).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Loopback;
        }
    }
}
