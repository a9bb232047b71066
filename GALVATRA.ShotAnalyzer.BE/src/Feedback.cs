using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Rückmeldung ob es ein Schuß ist oder ob keine Bewegung möglich ist
	/// </summary>
	public class Feedback
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Feedback"/> class.
		/// </summary>
		public Feedback()
		{
			// Time stays at DateTime.MinValue until a caller sets it.
			Time = DateTime.MinValue;
			// There are 60 slots, indices 0 to 59 as listed on Values. Every slot starts at
			// double.MinValue, so a slot that was never written can be told apart from a measured
			// zero.
			Values = new double[60];
			for (int i = 0; i < Values.Length; i++)
			{
				Values[i] = double.MinValue;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is shot.
		/// </summary>
		/// <value><c>true</c> if this instance is shot; otherwise, <c>false</c>.</value>
		public bool IsShot { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is elridex.
		/// </summary>
		/// <value><c>true</c> if this instance is elridex; otherwise, <c>false</c>.</value>
		public bool IsElridex { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is sensor which defines shakes
		/// </summary>
		/// <value><c>true</c> if this instance is serial sensor; otherwise, <c>false</c>.</value>
		public bool IsSensor { get; set; }

		/// <summary>
		/// Gets or sets the time.
		/// </summary>
		/// <value>The time.</value>
		public DateTime Time { get; set; }

		/// <summary>
		/// Creates a copy of this instance.
		/// </summary>
		/// <returns></returns>
		public Feedback Clone()
		{
			// Values is copied into a new array, so changing the copy never alters the original.
			// Time and Ticks are copied as well. The 60-slot array made by the constructor is
			// replaced by one of the source length.
			var feedback = new Feedback();
			feedback.IsElridex = IsElridex;
			feedback.IsSensor = IsSensor;
			feedback.IsShot = IsShot;
			feedback.Time = Time;
			feedback.Values = new double[Values.Length];
			Array.Copy(Values, 0, feedback.Values, 0, Values.Length);
			feedback.Ticks = Ticks;
			return feedback;
		}


		/// <summary>
		/// Gets or sets the values, 15 der definierten Ergebnisse
		/// 00 = Result
		/// 
		/// 15 - Steadiness 10
		/// 16 - Steadiness 105
		/// 17 - Phase1 Speed
		/// 18 - Phase1 Angle
		/// 19 - Phase2 Rythmus Speed
		/// 20 - Phase2 Rythmus Surface
		/// 21 - Phase2 Deeppoint
		/// 22 - Phase2 201
		/// 23 - Phase2 202
		/// 24 - Phase2 203
		/// 25 - Phase2 204
		/// 26 - Phase3 Surface
		/// 
		/// 27 - Phase1 Penwert
		/// 28 - Pahse2 Rythmus Diff
		/// 29 - HalteflXY
		/// 30 - Pahse230
		/// 31 - Pahse215
		/// 32 - Pahse210
		/// 33 - TotalTime 
		/// 34 - Elridex
		/// 35 - Sensor Pmin
		/// 36 - Sensor Pmax
		/// 37 - Sensor PRange
		/// 38 - Sensor P1s
		/// 39 - Sensor P2s
		/// 40 - Phase1 Pendelwert from Shot
		/// 41 - Steadiness 10 from Total Center
		/// 42 - Steadiness 106 from Total Center
		/// 43 - Phase2 Halteflaeche200
		/// 44 - Halteflaeche200 X from Deep
		/// 45 - Halteflaeche200 Y from Deep
		/// 46 - Dryfire
		/// 47 - Pahse210a0
		/// 48 - Pahse210a5
		/// 49 - Resultvalue
		/// 50 - Phase3 Distance
		/// 51 - Hard Shot
		/// 52 - Note
		/// 53 - Optional Value
		/// 54 - HoldingAreaPointsCount
		/// 55 - Time in ms
		/// 56 - MaxX
		/// 57 - MinX
		/// 58 - MaxY
		/// 59 - MinY
		/// </summary>
		/// <value>The values.</value>
		public double[] Values { get; set; }

		/// <summary>
		/// Der Zeitpunkt in Ticks
		/// </summary>
		/// <value>The ticks.</value>
		public long Ticks { get; set; }
	}
}
