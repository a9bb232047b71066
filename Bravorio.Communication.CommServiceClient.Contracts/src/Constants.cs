/*
 * Holds fixed socket settings: port 4200 and the local loopback address 127.0.0.1.
 */
namespace Bravorio.Communication.CommServiceClient.Contracts
{
    public class Constants
    {
        public class Socket
        {   
			public const int cPort = 4200;
        
            public static readonly string cIPAddressLocalHost = "127.0.0.1";
        }
    }
}
