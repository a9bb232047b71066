using GALVATRA.ShotAnalyzer.BE.Convexhull;
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Router für Meyton Shot Daten
	/// </summary>
	public class MeytonShot
	{
		/// <summary>
		/// Gets or sets the nr.
		/// </summary>
		/// <value>The nr.</value>
		public int Nr { get; set; }

		/// <summary>
		/// Gets or sets the creation time.
		/// </summary>
		/// <value>The creation time.</value>
		public DateTime CreationTime { get; set; }

		/// <summary>
		/// Gets or sets the result.
		/// </summary>
		/// <value>The result.</value>
		public double Result { get; set; }

		/// <summary>
		/// Gets or sets the total.
		/// </summary>
		/// <value>The total.</value>
		public double Total { get; set; }

		/// <summary>
		/// Gets or sets the x.
		/// </summary>
		/// <value>The x.</value>
		public double X { get; set; }

		/// <summary>
		/// Gets or sets the y.
		/// </summary>
		/// <value>The y.</value>
		public double Y { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is a match shot
		/// </summary>
		/// <value><c>true</c> if this instance is match; otherwise, <c>false</c>.</value>
		public bool Wertung { get; set; }
	}
}
