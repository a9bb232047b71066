using GALVATRA.ShotAnalyzer.BE.Enums;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Parameters for the disciplines
	/// </summary>
	public class Dicipline
	{
		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the type of the kind of target.
		/// </summary>
		/// <value>The type of the kind of target.</value>
		public Target KindOfTarget { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }
	}
}
