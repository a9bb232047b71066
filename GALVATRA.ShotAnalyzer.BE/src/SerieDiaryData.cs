/*
 * Serializable per-series diary settings: match flag, first and last shot numbers, and sight and
 * tunnel diameter text with integer colour values.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	[Serializable]
	public class SerieDiaryData
	{
		public Boolean IsMatch { get; set; }
		public Int32 BeginShotNbr { get; set; }
		public Int32 EndShotNbr { get; set; }
		public String SightDiameter { get; set; }
		public Int32 SightColor { get; set; }
		public Int32 SightPoly { get; set; }
		public String TunnelDiameter { get; set; }
        public Int32 TunnelColor { get; set; }
	}
}
