using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Datenbank Element für den Datenbankpool
	/// </summary>
	[Serializable]
	public class Pool
	{
		/// <summary>
		/// Gets or sets a value indicating whether this instance is in using.
		/// </summary>
		/// <value><c>true</c> if this instance is in using; otherwise, <c>false</c>.</value>
		public bool IsInUsing { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is ready for sending.
		/// </summary>
		/// <value><c>true</c> if this instance is ready for sending; otherwise, <c>false</c>.</value>
		public bool IsReadyForSending { get; set; }
	}
}
