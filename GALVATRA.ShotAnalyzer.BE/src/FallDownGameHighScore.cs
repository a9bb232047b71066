using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Highscorelisteneintrag für das Fallspiel
	/// </summary>
	[Serializable]
	public class FallDownGameHighScore
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FallDownGameHighScore"/> class.
		/// </summary>
		public FallDownGameHighScore()
		{
			// Each entry starts with an empty shooter list, so adding a shooter needs no null
			// check. The entry keeps its own border value, rescue value and shot count next to its
			// shooters, so every shooter in one list shares these three settings.
			Shooter = new List<FallDownGameHighScoreShooter>();
		}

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
		/// Gets or sets the shooter.
		/// </summary>
		/// <value>The shooter.</value>
		public List<FallDownGameHighScoreShooter> Shooter { get; set; }
	}


	/// <summary>
	/// Highscoreshooter für das Fallspiel
	/// </summary>
	[Serializable]
	public class FallDownGameHighScoreShooter
	{
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the score.
		/// </summary>
		/// <value>The score.</value>
		public double Score { get; set; }

		/// <summary>
		/// Gets or sets the shot count.
		/// </summary>
		/// <value>The shot count.</value>
		public int ShotCount { get; set; }

	}
}
