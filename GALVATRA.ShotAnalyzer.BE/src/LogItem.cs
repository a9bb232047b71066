namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Eintrag für das Log
	/// </summary>
	public class LogItem
	{
		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		public string Text { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is command.
		/// </summary>
		/// <value><c>true</c> if this instance is command; otherwise, <c>false</c>.</value>
		public bool IsCommand { get; set; }
	}
}
