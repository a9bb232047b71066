using GALVATRA.ShotAnalyzer.BE.Enums;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Die Struktur des Anlagendisplays
	/// </summary>
	public class DigiDisplay
	{
		/// <summary>
		/// Die Nummer des Anzeigeelement
		/// </summary>
		/// <value>The number.</value>
		public double Number { get; set; }
	}
}
