using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Rückgabetyp eines Sattelites nach DISCOVER an die Masterstation
	/// um die lokale Adresse auszutauschen
	/// </summary>
	public class ElridexTap01DiscoveryAnswer
	{
		/// <summary>
		/// Gets or sets the ip address.
		/// </summary>
		/// <value>The ip address.</value>
		public string IpAddress { get; set; }
		/// <summary>
		/// Gets or sets the last found timestamp.
		/// </summary>
		/// <value>The last found timestamp.</value>
		public DateTime LastFoundTimestamp { get; set; }

	}
}
