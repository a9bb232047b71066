using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Konfigurationsklasse für das Monstercheck Spiel
	/// </summary>
	[Serializable]
	public class ReachTargetGameConfig
	{
		/// <summary>
		/// Gets or sets the border value.
		/// </summary>
		/// <value>The border value.</value>
		public double BorderValue { get; set; }

		/// <summary>
		/// Gets or sets the shot count.
		/// </summary>
		/// <value>The shot count.</value>
		public int ShotCount { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance has auto restart.
		/// </summary>
		/// <value><c>true</c> if this instance has auto restart; otherwise, <c>false</c>.</value>
		public bool HasAutoRestart { get; set; }
	}
}
