using GALVATRA.ShotAnalyzer.BE.Enums;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Daten für den Disziplinbezeichner
	/// </summary>
	public class DisziplinItem
	{
		/// <summary>
		/// Die jeweilige Disziplin Enum
		/// </summary>
		/// <value>The disziplin.</value>
		public DisciplineEnums Disziplin { get; set; }

		/// <summary>
		/// Der Name der Disziplin
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }
	}
}
