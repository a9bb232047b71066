using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Konfigurationsklasse für das Pyramidenspiel
	/// </summary>
	[Serializable]
	public class PyramidGameConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PyramidGameConfig"/> class.
		/// </summary>
		public PyramidGameConfig()
		{
			// The list is never null after construction, and stored high scores are appended to it
			// when XmlSerializer reads the file. IsRevert, MinValue and Delay start at their type
			// defaults, with Delay at 0 ms.
			HighScoreList = new List<PyramidGameHighScore>();
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is started.
		/// </summary>
		/// <value><c>true</c> if this instance is started; otherwise, <c>false</c>.</value>
		public bool IsStarted { get; set; }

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
		/// Gets or sets the delay in milliseconds.
		/// </summary>
		/// <value>The delay.</value>
		public double Delay { get; set; }

		/// <summary>
		/// Gets or sets the high score list.
		/// </summary>
		/// <value>The high score list.</value>
		public List<PyramidGameHighScore> HighScoreList { get; set; }
	}
}
