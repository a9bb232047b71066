using System;
using System.Windows;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Elridex Datenpaket
	/// </summary>
	public class ElridexDataPackage
	{

		/// <summary>
		/// Gets or sets the time.
		/// </summary>
		/// <value>The time.</value>
		public DateTime Time { get; set; }
		/// <summary>
		/// Gets or sets the w param.
		/// </summary>
		/// <value>The w param.</value>
		public IntPtr wParam { get; set; }
		/// <summary>
		/// Gets or sets the l param.
		/// </summary>
		/// <value>The l param.</value>
		public IntPtr lParam { get; set; }
		/// <summary>
		/// Gets or sets the MSG.
		/// </summary>
		/// <value>The MSG.</value>
		public int Msg { get; set; }

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			// Only minutes, seconds and milliseconds are shown: 14:05:07.123 prints as
			// "05:07.123". Packets exactly an hour apart therefore print the same.
			return Time.ToString("mm:ss.fff");
		}
	}
}
