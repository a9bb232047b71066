using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Konfigurationsdatenklasse für das Fallspiel
	/// </summary>
	[Serializable]
	public class FallDownGameConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FallDownGameConfig"/> class.
		/// </summary>
		public FallDownGameConfig()
		{
			// The high score list is created here so a new config never holds null. When
			// XmlSerializer reads a file, it adds the stored entries to this existing list.
			// BorderValue, RescueValue and ShotCount start at zero, and IsStarted starts false.
			HighScoreList = new List<FallDownGameHighScore>();
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is started.
		/// </summary>
		/// <value><c>true</c> if this instance is started; otherwise, <c>false</c>.</value>
		public bool IsStarted { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance has auto restart.
		/// </summary>
		/// <value><c>true</c> if this instance has auto restart; otherwise, <c>false</c>.</value>
		public bool HasAutoRestart { get; set; }

		/// <summary>
		/// Gets or sets the border value.
		/// </summary>
		/// <value>The border value.</value>
		public double BorderValue { get; set; }

		/// <summary>
		/// Gets or sets the rescue value.
		/// </summary>
		/// <value>The rescue value.</value>
		public double RescueValue { get; set; }


		/// <summary>
		/// Gets or sets the shot count.
		/// </summary>
		/// <value>The shot count.</value>
		public int ShotCount { get; set; }

		/// <summary>
		/// Gets or sets the high score list.
		/// </summary>
		/// <value>The high score list.</value>
		public List<FallDownGameHighScore> HighScoreList { get; set; }

	}
}
