using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Konfigurationsdaten für das aktuelles Final
	/// </summary>
	[Serializable]
	public class FinalGameConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FinalGameConfig"/> class.
		/// </summary>
		public FinalGameConfig()
		{
			// RangeDatas starts empty, never null. XmlSerializer appends the stored ranges to this
			// list when reading. Each RangeData brings its own six series and five shot-off slots
			// from its constructor.
			RangeDatas = new List<RangeData>();

			// All limits are in seconds: 360 s is a six-minute probe, then 60 s break, 250 s per
			// serie and 50 s per shot. A five-shot serie at 250 s matches the 50 s per shot of
			// MaxShotTime. Values stored in a file replace these, so they apply only to elements
			// that are missing.
			MaxProbeTime = 360;
			MaxBreakTime = 60;
			MaxSerieTime = 250;
			MaxShotTime = 50;

			// This is the only sound flag that defaults to true. WithSound, FullTime,
			// WithComments, IsComputer and every Is…Default flag start false, lanes start at 0 and
			// strings at null, so a new config selects no scoring system until one is set.
			WithPublikumBackgroundSound = true;
		}

		/// <summary>
		/// Gets or sets the disziplin.
		/// </summary>
		/// <value>The disziplin.</value>
		public DisziplinItem Disziplin { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is meyton default.
		/// </summary> 
		/// <value><c>true</c> if this instance is meyton default; otherwise, <c>false</c>.</value>
		public bool IsMeytonDefault { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is eSA default.
		/// </summary>
		/// <value><c>true</c> if this instance is e SA default; otherwise, <c>false</c>.</value>
		public bool IsESADefault { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is Disag default.
		/// </summary>
		/// <value><c>true</c> if this instance is disag default; otherwise, <c>false</c>.</value>
		public bool IsDisagDefault { get; set; }


		/// <summary>
		/// Gets or sets a value indicating whether this instance is Megalink default.
		/// </summary>
		/// <value><c>true</c> if this instance is megalink default; otherwise, <c>false</c>.</value>
		public bool IsMegaLinkDefault { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is BRAVORIO default.
		/// Indicates, that is using the wlan connection in BRAVORIO club.
		/// </summary>
		/// <value><c>true</c> if this instance is bravorio default; otherwise, <c>false</c>.</value>
		public bool IsBravorioDefault { get; set; }


		/// <summary>
		/// Gets or sets a value indicating whether this instance is Bravorio club default.
		/// Indicates, that is using the network patch connection in bravorio club.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is bravorio club default; otherwise, <c>false</c>.
		/// </value>
		public bool IsBravorioClubDefault { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is computer.
		/// Normal final is true
		/// Competition online is False
		/// </summary>
		/// <value><c>true</c> if this instance is computer; otherwise, <c>false</c>.</value>
		public bool IsComputer { get; set; }


		/// <summary>
		/// Gets or sets a value indicating whether [with sound].
		/// </summary>
		/// <value><c>true</c> if [with sound]; otherwise, <c>false</c>.</value>
		public bool WithSound { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [full time].
		/// </summary>
		/// <value><c>true</c> if [full time]; otherwise, <c>false</c>.</value>
		public bool FullTime { get; set; }

		/// <summary>
		/// Gets or sets the language.
		/// </summary>
		/// <value>The language.</value>
		public string Language { get; set; }

		/// <summary>
		/// Die zuletzt ausgewählte Verzeichniss
		/// </summary>
		/// <value>The last path.</value>
		public string LastPath { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [with comments].
		/// </summary>
		/// <value><c>true</c> if [with comments]; otherwise, <c>false</c>.</value>
		public bool WithComments { get; set; }


		/// <summary>
		/// Gets or sets the meyton ip.
		/// </summary>
		/// <value>The meyton ip.</value>
		public string MeytonIP { get; set; }

		/// <summary>
		/// Gets or sets the bravorio lane.
		/// </summary>
		/// <value>The bravorio lane.</value>
		public string BravorioLane { get; set; }

		/// <summary>
		/// Gets or sets the bravorio lane of the club.
		/// </summary>
		/// <value>The bravorio club lane.</value>
		public string BravorioClubLane { get; set; }

		/// <summary>
		/// Gets or sets the e sa lane.
		/// </summary>
		/// <value>The e sa lane.</value>
		public int ESALane { get; set; }

		/// <summary>
		/// Gets or sets the disag lane.
		/// </summary>
		/// <value>The disag lane.</value>
		public int DisagLane { get; set; }

		/// <summary>
		/// Gets or sets the MegaLink lane.
		/// </summary>
		/// <value>The MegaLink lane.</value>
		public int MegaLinkLane { get; set; }

		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public string FileName { get; set; }


		/// <summary>
		/// Gets or sets the maximum probe time in seconds.
		/// </summary>
		/// <value>The maximum probe time.</value>
		public int MaxProbeTime { get; set; }

		/// <summary>
		/// Gets or sets the maximum break time in seconds.
		/// </summary>
		/// <value>The maximum break time.</value>
		public int MaxBreakTime { get; set; }

		/// <summary>
		/// Gets or sets the maximum serie time in seconds.
		/// </summary>
		/// <value>The maximum serie time.</value>
		public int MaxSerieTime { get; set; }

		/// <summary>
		/// Gets or sets the maximum shot time in seconds.
		/// </summary>
		/// <value>The maximum shot time.</value>
		public int MaxShotTime { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [no exit before medal match].
		/// </summary>
		/// <value><c>true</c> if [no exit before medal match]; otherwise, <c>false</c>.</value>
		public bool NoExitBeforeMedalMatch { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [with publikum background sound].
		/// </summary>
		/// <value><c>true</c> if [with publikum background sound]; otherwise, <c>false</c>.</value>
		public bool WithPublikumBackgroundSound { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is started.
		/// </summary>
		/// <value><c>true</c> if this instance is started; otherwise, <c>false</c>.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public bool IsStarted { get; set; }


		/// <summary>
		/// Gets or sets the information of the Ranges.
		/// </summary>
		/// <value>The range datas.</value>
		public List<RangeData> RangeDatas { get; set; }
	}
}
