using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Broker für die Verwendung von den Nutzungsplätzen
	/// </summary>
	[Serializable]
	public class ElridexUsing
	{
		/// <summary>
		/// Gets or sets the using list.
		/// </summary>
		/// <value>The using list.</value>
		public List<ElridexUsingItem> UsingList { get; set; }


		/// <summary>
		/// Die aktuelle Version
		/// </summary>
		public int ActualVersion = 100;
	}
}
