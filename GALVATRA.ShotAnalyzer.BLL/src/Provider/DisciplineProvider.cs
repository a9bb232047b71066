/*
 * Holds a target and a calibre as plain settable properties, with no logic.
 */
using GALVATRA.ShotAnalyzer.BE.Enums;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
	public class DisciplineProvider
	{
		public DisciplineProvider()
		{
		}

		public Target Target { get; set; }

		public Kaliber Kaliber { get; set; }
	}
}
