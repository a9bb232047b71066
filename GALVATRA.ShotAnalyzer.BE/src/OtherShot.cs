using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Router für Daten eines Fallscheibenschußes oder BRAVORIO Schusses des Medaillenschießens
	/// </summary>
	public class OtherShot
	{
		/// <summary>
		/// Gets or sets the number.
		/// </summary>
		/// <value>The number.</value>
		public int Number { get; set; }

		/// <summary>
		/// Die sich bewegende Muster bzw. der oder die Schüsse
		/// </summary>
		/// <value>The data.</value>
		public List<ElementTrace> Data { get; set; }

		/// <summary>
		/// Fuer welchen Schuetze
		/// </summary>
		/// <value>The lane.</value>
		public string Lane { get; set; }
	}
}
