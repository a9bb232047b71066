namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Router für Meytonmetadaten
	/// </summary>
	public class MeytonMetaData
	{
		/// <summary>
		/// Gets or sets the shooter id.
		/// </summary>
		/// <value>The shooter id.</value>
		public long ShooterId { get; set; }

		/// <summary>
		/// Gets or sets the shooter.
		/// </summary>
		/// <value>The shooter.</value>
		public string Shooter { get; set; }

		/// <summary>
		/// Gets or sets the club.
		/// </summary>
		/// <value>The club.</value>
		public string Club { get; set; }

		/// <summary>
		/// Gets or sets the team.
		/// </summary>
		/// <value>The team.</value>
		public string Team { get; set; }

		/// <summary>
		/// Gets or sets the match class.
		/// </summary>
		/// <value>The match class.</value>
		public string MatchClass { get; set; }

		/// <summary>
		/// Liste der einzelnen Serien
		/// </summary>
		/// <value>The series.</value>
		public double[] Series { get; set; }

		/// <summary>
		/// Gets or sets the total.
		/// </summary>
		/// <value>The total.</value>
		public double Total { get; set; }

		/// <summary>
		/// Gets or sets the last shot.
		/// </summary>
		/// <value>The last shot.</value>
		public double LastShot { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is match.
		/// </summary>
		/// <value><c>true</c> if this instance is match; otherwise, <c>false</c>.</value>
		public bool IsMatch { get; set; }

		/// <summary>
		/// Gets or sets the start hit number.
		/// </summary>
		/// <value>The start hit number.</value>
		public int StartHitNumber { get; set; }

		/// <summary>
		/// Gets or sets the current hit number.
		/// </summary>
		/// <value>The current hit number.</value>
		public int CurrentHitNumber { get; set; }

		/// <summary>
		/// Gets or sets the range number.
		/// </summary>
		/// <value>The range number.</value>
		public int RangeNumber { get; set; }

		/// <summary>
		/// Gets or sets the time mode.
		/// </summary>
		/// <value>The time mode.</value>
		public int TimeMode { get; set; }

		/// <summary>
		/// Gets or sets the zoom.
		/// </summary>
		/// <value>The zoom.</value>
		public int Zoom { get; set; }


		/// <summary>
		/// Gets or sets the discipline.
		/// </summary>
		/// <value>The discipline.</value>
		public string Discipline { get; set; }


		/// <summary>
		/// Gets or sets the calibre.
		/// </summary>
		/// <value>The calibre.</value>
		public double Calibre { get; set; }

	}
}
