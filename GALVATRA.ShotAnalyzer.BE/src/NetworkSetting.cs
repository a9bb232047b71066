namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Routerobjekt für die Netzwerkdaten
	/// </summary>
	public class NetworkSetting
	{
		/// <summary>
		/// Gets or sets the MAC.
		/// </summary>
		/// <value>The MAC.</value>
		public string MAC { get; set; }
		/// <summary>
		/// Gets or sets the IP.
		/// </summary>
		/// <value>The IP.</value>
		public string IP { get; set; }
		/// <summary>
		/// Gets or sets the subnet mask.
		/// </summary>
		/// <value>The subnet mask.</value>
		public string SubnetMask { get; set; }
		/// <summary>
		/// Gets or sets the gateway.
		/// </summary>
		/// <value>The gateway.</value>
		public string Gateway { get; set; }
		/// <summary>
		/// Gets or sets the default gateways.
		/// </summary>
		/// <value>The default gateways.</value>
		public string[] DefaultGateways { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is connected.
		/// </summary>
		/// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
		public bool IsConnected { get; set; }
		/// <summary>
		/// Gets or sets the DNS server.
		/// </summary>
		/// <value>The DNS server.</value>
		public string[] DNSServer { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [enable DHCP].
		/// </summary>
		/// <value><c>true</c> if [enable DHCP]; otherwise, <c>false</c>.</value>
		public bool EnableDHCP { get; set; }
		/// <summary>
		/// Gets or sets the network device.
		/// </summary>
		/// <value>The network device.</value>
		public string NetworkDevice { get; set; }
	}
}
