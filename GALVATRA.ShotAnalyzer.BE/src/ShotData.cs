using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Satteliteinformation about the shots of the ranges
	/// </summary>
	[Serializable]
	public class ShotData
	{
		/// <summary>
		/// Gets or sets the maximum shot count, e.g. Serial = 5 in Match, Shot off = 1
		/// </summary>
		/// <value>The maximum shot count.</value>
		public int MaxShotCount { get; set; }

		/// <summary>
		/// Gets or sets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count { get; set; }

		/// <summary>
		/// Gets or sets the total.
		/// </summary>
		/// <value>The total.</value>
		public double Total { get; set; }

		/// <summary>
		/// Gets or sets the final count.
		/// </summary>
		/// <value>The final count.</value>
		public int FinalCount { get; set; }
	}
}
