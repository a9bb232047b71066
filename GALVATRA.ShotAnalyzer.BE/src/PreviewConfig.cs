using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Konfiguration der aktuellen Voransicht der SA Serien
	/// </summary>
	[Serializable]
	public class PreviewConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PreviewConfig"/> class.
		/// </summary>
		public PreviewConfig()
		{
			// A new object takes the current version. XmlSerializer then overwrites Version with
			// the stored number, so a loaded file keeps the version it was written with. The
			// preview starts inactive.
			Version = ActualVersion;
			IsActive = false;
		}

		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		/// <value>The version.</value>
		public int Version { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is active.
		/// </summary>
		/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
		public bool IsActive { get; set; }

		/// <summary>
		/// Extends the properties.
		/// </summary>
		public void ExtendProperties()
		{
			// Derzeit gibt es nicht zu ändern
		}



		/// <summary>
		/// Die Versionsnummer 100
		/// </summary>
		public static int Version100 = 100;

		/// <summary>
		/// Die aktuelle Version der Daten
		/// </summary>
		public static int ActualVersion = 100;
	}
}
