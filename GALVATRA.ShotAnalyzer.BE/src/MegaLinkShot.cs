using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Router für die Daten eines Megalinkschußes
	/// </summary>
	public class MegaLinkShot
	{
		/// <summary>
		/// Gets or sets the lane.
		/// </summary>
		/// <value>The lane.</value>
		public int Lane { get; set; }

		/// <summary>
		/// Gets or sets the number.
		/// </summary>
		/// <value>The number.</value>
		public int Number { get; set; }

		/// <summary>
		/// Gets or sets the x.
		/// </summary>
		/// <value>The x.</value>
		public float X { get; set; }

		/// <summary>
		/// Gets or sets the y.
		/// </summary>
		/// <value>The y.</value>
		public float Y { get; set; }

		/// <summary>
		/// Gets or sets the radius.
		/// </summary>
		/// <value>The radius.</value>
		public float Radius { get; set; }

		/// <summary>
		/// Gets or sets the timestamp.
		/// </summary>
		/// <value>The timestamp.</value>
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// Gets or sets the match time.
		/// </summary>
		/// <value>The match time.</value>
		public DateTime MatchTime { get; set; }

		/// <summary>
		/// Gets or sets the temperature.
		/// </summary>
		/// <value>The temperature.</value>
		public short Temperature { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is match.
		/// </summary>
		/// <value><c>true</c> if this instance is match; otherwise, <c>false</c>.</value>
		public bool IsMatch { get; set; }

		/// <summary>
		/// Gets or sets the result.
		/// </summary>
		/// <value>The result.</value>
		public double Result { get; set; }

		/// <summary>
		/// Gets or sets the hex text.
		/// </summary>
		/// <value>The hex text.</value>
		public string HexText { get; set; }

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
		/// <returns><c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			// Two shots are equal when lane and shot number match. Coordinates, radius, result,
			// time and temperature are ignored, so a shot received again with changed values still
			// counts as the same one. Anything that is not a MegaLinkShot, including null, is
			// unequal.
			MegaLinkShot m = obj as MegaLinkShot;
			if (m == null) return false;
			return Lane == m.Lane && Number == m.Number;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, based on lane and shot number.</returns>
		public override int GetHashCode()
		{
			unchecked
			{
				return (Lane * 397) ^ Number;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			// Number is padded to two digits, X and Y are rounded to 2 places and Radius to 4.
			// Example: lane 3, shot 7, a match shot gives "Lane:3 07. … Match …"; otherwise the
			// kind reads "Sight". Only hours, minutes and seconds of MatchTime are shown.
			return string.Format("Lane:{0} {1:00}. {2:dd.MM.yyyy HH:mm:ss.fff} {3} X:{4} Y:{5} R:{6} T:{7}°C MT:{8:HH:mm:ss}", Lane, Number, Timestamp, IsMatch ? "Match" : "Sight", Math.Round(X, 2), Math.Round(Y, 2), Math.Round(Radius, 4), Temperature, MatchTime);
		}
	}
}
