using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Highscorelisteneintrag für das Pyramidenspiel
	/// </summary>
	[Serializable]
	public class PyramidGameHighScore
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PyramidGameHighScore"/> class.
		/// </summary>
		public PyramidGameHighScore()
		{
			// Each entry starts with an empty shooter list, so adding a shooter needs no null
			// check. The entry stores IsRevert and MinValue next to its shooters, so all shooters
			// in one list share those two settings.
			Shooter = new List<PyramidGameHighScoreShooter>();
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is revert.
		/// </summary>
		/// <value><c>true</c> if this instance is revert; otherwise, <c>false</c>.</value>
		public bool IsRevert { get; set; }
		/// <summary>
		/// Gets or sets the min value.
		/// </summary>
		/// <value>The min value.</value>
		public double MinValue { get; set; }

		/// <summary>
		/// Gets or sets the shooter.
		/// </summary>
		/// <value>The shooter.</value>
		public List<PyramidGameHighScoreShooter> Shooter { get; set; }
	}

	/// <summary>
	/// Shooter für den Highscoreeintrag des Pyramidenspiels
	/// </summary>
	[Serializable]
	public class PyramidGameHighScoreShooter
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
