using System;
using System.Collections.Generic;
using System.Linq;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Information about all ranges
	/// </summary>
	[Serializable]
	public class RangeData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RangeData"/> class.
		/// </summary>
		public RangeData()
		{
			// IndexOfSerie and all lists below are XmlIgnore. A range read back from XML therefore
			// always has the state this constructor builds: first serie selected, zeroed series
			// and empty shot lists.
			IndexOfSerie = 0;
			// There are six series: five of 5 shots and a last one of 1 shot. MedalMatchTotal and
			// LastMedalMatchShot read the last entry, so it must stay last and the list must never
			// be empty.
			Serials = new List<ShotData>()
			{
				new ShotData()
				{
					Count = 0,
					Total = 0.0,
					MaxShotCount = 5
				},
				new ShotData()
				{
					Count = 0,
					Total = 0.0,
					MaxShotCount = 5
				},
				new ShotData()
				{
					Count = 0,
					Total = 0.0,
					MaxShotCount = 5
				},
				new ShotData()
				{
					Count = 0,
					Total = 0.0,
					MaxShotCount = 5
				},
				new ShotData()
				{
					Count = 0,
					Total = 0.0,
					MaxShotCount = 5
				},
				new ShotData()
				{
					Count = 0,
					Total = 0.0,
					MaxShotCount = 1
				}
			};
			// Five shot-off slots with Count, Total and MaxShotCount all at 0. LastShotOffTotal
			// only considers slots whose Count is above 0.
			ShotOffs = new List<ShotData>()
			{
				new ShotData(),
				new ShotData(),
				new ShotData(),
				new ShotData(),
				new ShotData()
			};

			// The lists are created empty so callers can add shots without a null check.
			SighterShots = new List<ElementTrace>();
			MatchShots = new List<ElementTrace>();
			ShotOffShots = new List<ElementTrace>();

			// ShowTarget is not stored, so every new or loaded range starts with the target shown.
			ShowTarget = true;
		}


		/// <summary>
		/// Gets or sets a value indicating whether this instance is meyton.
		/// </summary>
		/// <value><c>true</c> if this instance is meyton; otherwise, <c>false</c>.</value>
		public bool IsMeyton { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is eSA.
		/// </summary>
		/// <value><c>true</c> if this instance is e SA; otherwise, <c>false</c>.</value>
		public bool IsESA { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is Disag.
		/// </summary>
		/// <value><c>true</c> if this instance is disag; otherwise, <c>false</c>.</value>
		public bool IsDisag { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is MegaLink.
		/// </summary>
		/// <value><c>true</c> if this instance is MegaLink; otherwise, <c>false</c>.</value>
		public bool IsMegaLink { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is BRAVORIO.
		/// </summary>
		/// <value><c>true</c> if this instance is BRAVORIO; otherwise, <c>false</c>.</value>
		public bool IsBravorio { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is Bravorio club.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is Bravorio club; otherwise, <c>false</c>.
		/// </value>
		public bool IsBravorioClub { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is computer.
		/// </summary>
		/// <value><c>true</c> if this instance is computer; otherwise, <c>false</c>.</value>
		public bool IsComputer { get; set; }

		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public string FileName { get; set; }

		/// <summary>
		/// Gets or sets the match index for file.
		/// </summary>
		/// <value>The match index for file.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public int MatchIndexForFile { get; set; }

		/// <summary>
		/// Gets or sets the index of the serie.
		/// </summary>
		/// <value>The index of the serie.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public int IndexOfSerie { get; set; }

		/// <summary>
		/// Gets or sets the sighter shots.
		/// </summary>
		/// <value>The sighter shots.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public List<ElementTrace> SighterShots { get; set; }
		/// <summary>
		/// Gets or sets the match shots.
		/// </summary>
		/// <value>The match shots.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public List<ElementTrace> MatchShots { get; set; }
		/// <summary>
		/// Gets or sets the shot off shots.
		/// </summary>
		/// <value>The shot off shots.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public List<ElementTrace> ShotOffShots { get; set; }

		/// <summary>
		/// Gets or sets the last result.
		/// </summary>
		/// <value>The last result.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public double LastResult { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance has left final.
		/// </summary>
		/// <value><c>true</c> if this instance has left final; otherwise, <c>false</c>.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public bool HasLeftFinal { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [should left final].
		/// </summary>
		/// <value><c>true</c> if [should left final]; otherwise, <c>false</c>.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public bool ShouldLeftFinal { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is in shot off.
		/// </summary>
		/// <value><c>true</c> if this instance is in shot off; otherwise, <c>false</c>.</value>
		public bool IsInShotOff { get; set; }

		/// <summary>
		/// Gets or sets the range nbr.
		/// </summary>
		/// <value>The range nbr.</value>
		public string RangeNbr { get; set; }

		/// <summary>
		/// Gets the final range nbr.
		/// </summary>
		/// <value>The final range nbr.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public string FinalRangeNbr
		{
			get
			{
				// With IsComputer set, the range is identified by its file name; otherwise by its
				// range number.
				if (!IsComputer)
				{
					return RangeNbr;
				}
				else
				{
					return FileName;
				}
			}
		}


		/// <summary>
		/// Gets or sets the shot number.
		/// </summary>
		/// <value>The shot number.</value>
		public int ShotNumber { get; set; }

		/// <summary>
		/// Gets or sets the lane config.
		/// </summary>
		/// <value>The lane config.</value>
		public LaneConfig LaneConfig { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [can shot receive].
		/// </summary>
		/// <value><c>true</c> if [can shot receive]; otherwise, <c>false</c>.</value>
		public bool CanShotReceive { get; set; }

		/// <summary>
		/// Gets or sets the total.
		/// </summary>
		/// <value>The total.</value>
		public double Total { get; set; }

		/// <summary>
		/// Gets or sets the position.
		/// </summary>
		/// <value>The position.</value>
		public int Position { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the serials.
		/// </summary>
		/// <value>The serials.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public List<ShotData> Serials { get; set; }
		/// <summary>
		/// Gets or sets the shot offs.
		/// </summary>
		/// <value>The shot offs.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public List<ShotData> ShotOffs { get; set; }


		/// <summary>
		/// Gets the last shot off total.
		/// </summary>
		/// <value>The last shot off total.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public double LastShotOffTotal
		{
			get
			{
				// If no shot-off slot has shots yet, the result is 0. Otherwise the Total of the
				// last slot with Count above 0 is used. Example: counts 1, 1, 0 with totals 10.2,
				// 9.8, 0 give 9.8.
				if (ShotOffs.LastOrDefault(n => n.Count > 0) == null)
				{
					return 0.0;
				}
				return ShotOffs.Last(n => n.Count > 0).Total;
			}
		}

		/// <summary>
		/// Gets the shot off total.
		/// </summary>
		/// <value>The shot off total.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public double ShotOffTotal
		{
			get
			{
				// Rounded to one decimal so sums print cleanly. Example: Total 100.3 plus last
				// shot-off 10.4 gives 110.7 rather than a long binary fraction.
				return Math.Round(Total + LastShotOffTotal, 1);
			}
		}

		/// <summary>
		/// Gets or sets the target number.
		/// </summary>
		/// <value>The target number.</value>
		public BE.Enums.FinalRanges TargetNumber { get; set; }


		/// <summary>
		/// Gets or sets the target.
		/// </summary>
		/// <value>The target.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public object Target { get; set; }

		/// <summary>
		/// Gets or sets the result label.
		/// </summary>
		/// <value>The result label.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public object ResultLabel { get; set; }

		/// <summary>
		/// Gets or sets the grid.
		/// </summary>
		/// <value>The grid.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public object Grid { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show target].
		/// </summary>
		/// <value><c>true</c> if [show target]; otherwise, <c>false</c>.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public bool ShowTarget { get; set; }

		/// <summary>
		/// Gets or sets the left final control.
		/// </summary>
		/// <value>The left final control.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public object LeftFinalControl { get; set; }

		/// <summary>
		/// Gets or sets the left final table control.
		/// </summary>
		/// <value>The left final table control.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public object LeftFinalTableControl { get; set; }

		/// <summary>
		/// Gets the medal match total.
		/// </summary>
		/// <value>The medal match total.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public int MedalMatchTotal
		{
			get
			{
				// Reads the last serie's FinalCount and throws ArgumentOutOfRangeException if
				// Serials is empty.
				return Serials[Serials.Count - 1].FinalCount;
			}
		}

		/// <summary>
		/// Gets the last medal match shot.
		/// </summary>
		/// <value>The last medal match shot.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public double LastMedalMatchShot
		{
			get
			{
				// Total of the last serie, which by default allows one shot.
				return Serials[Serials.Count - 1].Total;
			}
		}

	}
}
