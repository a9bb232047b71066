using GALVATRA.ShotAnalyzer.BE.Convexhull;
using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Resultstruktur beim Laden von Dateien
	/// </summary>
	public class LoadResults
	{
		/// <summary>
		/// Gets or sets the start probe.
		/// </summary>
		/// <value>The start probe.</value>
		public DateTime StartProbe { get; set; }

		/// <summary>
		/// Gets or sets the start match.
		/// </summary>
		/// <value>The start match.</value>
		public DateTime StartMatch { get; set; }

		/// <summary>
		/// Gets or sets the end time.
		/// </summary>
		/// <value>The end time.</value>
		public DateTime EndTime { get; set; }

		/// <summary>
		/// Gets or sets the shots.
		/// </summary>
		/// <value>The shots.</value>
		public Dictionary<int, List<ElementTrace>> Shots { get; set; }

		/// <summary>
		/// Gets or sets the diaries.
		/// </summary>
		/// <value>The diaries.</value>
		public List<SerieDiaryData> Diaries { get; set; }

		/// <summary>
		/// Gets or sets the analyse.
		/// </summary>
		/// <value>The analyse.</value>
		public AnalyseData Analyse { get; set; }

		/// <summary>
		/// Gets or sets the common diary datas.
		/// </summary>
		/// <value>The common diary datas.</value>
		public DiaryConfig CommonDiaryDatas { get; set; }
	}
}
