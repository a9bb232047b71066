/*
 * Holds diary data: DiaryProvider keeps a list of series entries and one analysis. AnalyseData
 * stores text for targets and conclusions and ten integer ratings; they are empty and zero after
 * construction. SerieDiaryData records whether a series is a match, its first and last shot
 * numbers, and sight and tunnel settings.
 */
using System;
using System.Collections.Generic;

namespace ShotAnalyzer.BLL
{
	public class DiaryProvider
	{

		/// <summary>
		/// No constructor sets these two properties, so both start null.
		/// </summary>
		public List<SerieDiaryData> DiaryDatas { get; set; }

		public AnalyseData Analyse { get; set; }
	}

	[Serializable]
	public class AnalyseData
	{
		public AnalyseData()
		{
			this.Fitness = 0;
			this.Concentration = 0;
			this.Posture = 0;
			this.Relaxation = 0;
			this.EntryOnTheTarget = 0;
			this.Aim = 0;
			this.ZeroPoint = 0;
			this.ShutterTrigger = 0;
			this.Rhythm = 0;
			this.FollowThrough = 0;
			this.Targets = String.Empty;
			this.Conclutions = String.Empty;
		}

		public String Targets { get; set; }
		public String Conclutions { get; set; }
		public Int32 Fitness { get; set; }
		public Int32 Concentration { get; set; }
		public Int32 Posture { get; set; }
		public Int32 Relaxation { get; set; }
		public Int32 EntryOnTheTarget { get; set; }
		public Int32 Aim { get; set; }
		public Int32 ZeroPoint { get; set; }
		public Int32 ShutterTrigger { get; set; }
		public Int32 Rhythm { get; set; }
		public Int32 FollowThrough { get; set; }
	}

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
