using GALVATRA.ShotAnalyzer.BE.Convexhull;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Datenstruktur für einen Elementtrace
	/// </summary>
	[Serializable]
	public class ElementTrace
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ElementTrace"/> class.
		/// </summary>
		public ElementTrace()
		{

		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ElementTrace"/> class.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="competitionShotId">The competition shot id.</param>
		/// <param name="isShot">if set to <c>true</c> [is shot].</param>
		public ElementTrace(DateTime time, double x, double y, long competitionShotId, bool isShot = false)
		{
			// Colour defaults to opaque white, with no gap and LParam zero. Result, IsMatch and
			// all phase measurements keep their type defaults. No constructor creates Feedbacks,
			// SerialSensorDatas, WebCamImages or HoldingAreaPoints, so they stay null until a
			// caller assigns them and readers must check for null.
			Time = time;
			// X and Y are stored as given, with no scaling or range check here.
			X = x;
			Y = y;
			// Alpha 255 makes the colour fully opaque, and all channels at 255 give white.
			RGB = Color.FromArgb(255, 255, 255, 255);
			GAP = false;
			// IsShot can be chosen only through this constructor; the other two always set it to
			// false.
			IsShot = isShot;
			// LParam is XmlIgnore, so it never survives an XML round trip and reads back as
			// IntPtr.Zero.
			LParam = IntPtr.Zero;
			LWert = 0;
			// Only this constructor sets the competition shot id; the other two leave it at 0.
			CompetitionShotId = competitionShotId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ElementTrace"/> class.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="rgb">The RGB.</param>
		/// <param name="gap">if set to <c>true</c> if there is a gap.</param>
		/// <param name="result">The result.</param>
		/// <param name="lparam">The lparam.</param>
		public ElementTrace(DateTime time, double x, double y, System.Drawing.Color rgb, bool gap, double result, IntPtr lparam)
		{
			// Takes a caller-supplied colour, gap flag, result and raw LParam handle. IsShot is
			// forced to false, and CompetitionShotId stays 0.
			Time = time;
			X = x;
			Y = y;
			RGB = rgb;
			GAP = gap;
			Result = result;
			IsShot = false;
			LParam = lparam;
			LWert = 0;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ElementTrace"/> class.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="rgb">The RGB.</param>
		/// <param name="gap">if set to <c>true</c> [gap].</param>
		/// <param name="result">The result.</param>
		public ElementTrace(DateTime time, double x, double y, System.Drawing.Color rgb, bool gap, double result)
		{
			// Same as the constructor above but without LParam, which therefore stays IntPtr.Zero.
			// Clone uses this overload.
			Time = time;
			X = x;
			Y = y;
			RGB = rgb;
			GAP = gap;
			Result = result;
			IsShot = false;
			// LWert is set to 0 by every constructor that takes values.
			LWert = 0;
		}

		/// <summary>
		/// Gets or sets the comeptition shot id.
		/// </summary>
		/// <value>The comeptition shot id.</value>
		public long CompetitionShotId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is a match.
		/// </summary>
		/// <value><c>true</c> if this instance is a match; otherwise, <c>false</c>.</value>
		public bool IsMatch { get; set; }

		/// <summary>
		/// Gets or sets the time.
		/// </summary>
		/// <value>The time.</value>
		public DateTime Time { get; set; }
		/// <summary>
		/// Gets or sets the x.
		/// </summary>
		/// <value>The x.</value>
		public double X { get; set; }
		/// <summary>
		/// Gets or sets the y.
		/// </summary>
		/// <value>The y.</value>
		public double Y { get; set; }
		/// <summary>
		/// Gets or sets the trigger.
		/// </summary>
		/// <value>The trigger.</value>
		public double Trigger { get; set; }
		/// <summary>
		/// Gets or sets the RGB.
		/// </summary>
		/// <value>The RGB.</value>
		public System.Drawing.Color RGB { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance has gap.
		/// </summary>
		/// <value><c>true</c> if this instance has gap; otherwise, <c>false</c>.</value>
		public bool GAP { get; set; }
		/// <summary>
		/// Gets or sets the result.
		/// </summary>
		/// <value>The result.</value>
		public double Result { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is a shot.
		/// </summary>
		/// <value><c>true</c> if this instance is shot; otherwise, <c>false</c>.</value>
		public bool IsShot { get; set; }

		/// <summary>
		/// Gets or sets the lparam.
		/// </summary>
		/// <value>The lparam.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public IntPtr LParam { get; set; }

		/// <summary>
		/// Gets or sets an optional anlagen shot
		/// </summary>
		/// <value>Anlagen shot</value>
		public AnlagenShot AnlagenShot { get; set; }

		public double LWert { get; set; }

		/// <summary>
		/// Gets or sets the zeitpunkt an dem der Schuss ausgelöst wurde (Zielzeit)
		/// </summary>
		/// <value>The zielzeit.</value>
		public double Zielzeit { get; set; }

		/// <summary>
		/// Um wie viele Pixel wird der normale Schuss verschoben
		/// Wenn ein Diagramm mit der Maus verschoben wird!
		/// Wird auch für die Berechnung gebraucht
		/// </summary>
		/// <value>The manuell verschiebung.</value>
		public System.Drawing.PointF ManuellVerschiebung { get; set; }

		/// <summary>
		/// Das Ergebnis welches für die manuelle einschatzung des Ergebnisses herhalten muss!
		/// Wird auch für die Berechnung des Scores genommen!
		/// </summary>
		/// <value>The manuell result.</value>
		public double ManuellResult { get; set; }


		/// <summary>
		/// Index des Schusses
		/// </summary>
		/// <value>The index of the shot.</value>
		public int ShotIndex { get; set; }

		/// <summary>
		/// Hat den Schuss ein "No Elridex" Ereignis?
		/// </summary>
		/// <value><c>true</c> if this instance has no elridex shot; otherwise, <c>false</c>.</value>
		public bool HasNoElridexShot { get; set; }

		/// <summary>
		/// Geschwindigkeit bezogen auf die Phase 1
		/// </summary>
		/// <value>The phase1 speed.</value>
		public double Phase1Speed { get; set; }

		/// <summary>
		/// Winkel bezogen auf die Phase 1
		/// </summary>
		/// <value>The phase1 winkel.</value>
		public double Phase1Winkel { get; set; }

		/// <summary>
		/// Pendelwert bezogen auf die Phase 1; Fehlerquadratmethode
		/// </summary>
		/// <value>The phase1 pendelwert.</value>
		public double Phase1Pendelwert { get; set; }

		/// <summary>
		/// Der Startpunkt. Hilfswert für die Geschwindigkeit
		/// </summary>
		/// <value>The phase1 gerade start.</value>
		public ConvexhullPoint Phase1GeradeStart { get; set; }

		/// <summary>
		/// Der Endpunkt. Hilfswert für die Geschwindigkeit
		/// </summary>
		/// <value>The phase1 gerade end.</value>
		public ConvexhullPoint Phase1GeradeEnd { get; set; }


		/// <summary>
		/// Pendelwert bezogen auf die Phase 1 von dem Zielpunkt aus
		/// </summary>
		/// <value>The phase1 pendelwert.</value>
		public double Phase1PendelwertFromShot { get; set; }

		/// <summary>
		/// Der Startpunkt. Hilfswert für die Geschwindigkeit vom Zielpunkt aus
		/// </summary>
		/// <value>The phase1 gerade start.</value>
		public ConvexhullPoint Phase1GeradeStartFromShot { get; set; }

		/// <summary>
		/// Der Endpunkt. Hilfswert für die Geschwindigkeit vom Zielpunkt aus
		/// </summary>
		/// <value>The phase1 gerade end.</value>
		public ConvexhullPoint Phase1GeradeEndFromShot { get; set; }

		/// <summary>
		/// Die Haltefläche bezogen auf die Phase 2
		/// </summary>
		/// <value>The phase2 halteflaeche.</value>
		public double Phase2Halteflaeche { get; set; }

		/// <summary>
		/// Der Punkt an dem sich die Haltefläche bezogen auf die Phase 2 befindet
		/// </summary>
		/// <value>The phase2 halteflaeche middle point.</value>
		public ConvexhullPoint Phase2HalteflaecheMiddlePoint { get; set; }


		/// <summary>
		/// Die Haltefläche bezogen auf die Phase 2, bezogen nur auf 200 ms
		/// </summary>
		/// <value>The phase2 halteflaeche200.</value>
		public double Phase2Halteflaeche200 { get; set; }

		/// <summary>
		/// Der Punkt an dem sich die Haltefläche bezogen auf die Phase 2, bezogen nur auf 200 ms befindet
		/// </summary>
		/// <value>The phase2 halteflaeche200 middle point.</value>
		public ConvexhullPoint Phase2Halteflaeche200MiddlePoint { get; set; }


		/// <summary>
		/// Die Entfernung zum Schuss ausgehend vom Punkt der 200 ms Haltefläche
		/// </summary>
		/// <value>The phase2 shot distance.</value>
		public double Phase2ShotDistance { get; set; }

		/// <summary>
		/// Die Geschwindigkeit bezogen auf die Phase 2
		/// </summary>
		/// <value>The phase2 speed.</value>
		public double Phase2Speed { get; set; }

		/// <summary>
		/// Der tiefste Punkt bezogen auf die Phase 2
		/// </summary>
		/// <value>The phase2 deep point.</value>
		public double Phase2DeepPoint { get; set; }

		/// <summary>
		/// Der Teiler bezogen auf die Phase 2
		/// </summary>
		/// <value>The phase2 teiler.</value>
		public double Phase2Teiler { get; set; }

		/// <summary>
		/// Gesamtlänge des Traces
		/// </summary>
		/// <value>The length of the trace.</value>
		public double TraceLength { get; set; }

		/// <summary>
		/// Die Ruhe 10 ms vor und nach dem Schuss
		/// </summary>
		/// <value>The steadiness10.</value>
		public double Steadiness10 { get; set; }

		/// <summary>
		/// Die Ruhe 10 ms vor und nach dem Schuss bezogen auf das Scheibenzentrum
		/// </summary>
		/// <value>The steadiness10 center of target.</value>
		public double Steadiness10CenterOfTarget { get; set; }


		/// <summary>
		/// Die Ruhe 105 ms vor und nach dem Schuss
		/// </summary>
		/// <value>The steadiness105.</value>
		public double Steadiness105 { get; set; }

		/// <summary>
		/// Die Ruhe 105 ms vor und nach dem Schuss bezogen auf das Scheibenzentrum
		/// </summary>
		/// <value>The steadiness105 center of target.</value>
		public double Steadiness105CenterOfTarget { get; set; }

		/// <summary>
		/// Halteflächenwert 15-5bezogen auf die Phase 2
		/// </summary>
		/// <value>The phase2 10.</value>
		public double Phase210 { get; set; }

		/// <summary>
		/// Gibt die Fläche 20-5ms bezogen auf die Phase 2 zurück
		/// </summary>
		/// <value>The phase2 10 a0.</value>
		public double Phase210a0 { get; set; }

		/// <summary>
		/// Gibt die Fläche 20-0ms bezogen auf die Phase 2 zurück
		/// </summary>
		/// <value>The phase2 15.</value>
		public double Phase215 { get; set; }

		/// <summary>
		/// Halteflächenwert 15-10bezogen auf die Phase 2
		/// </summary>
		/// <value>The phase2 10 a5.</value>
		public double Phase210a5 { get; set; }

		/// <summary>
		/// Phase2s the total time.
		/// </summary>
		/// <value>The phase2 total time.</value>
		public double Phase2TotalTime { get; set; }


		/// <summary>
		/// Gets or sets the Haltefläche bezogen auf die Phase 3.
		/// </summary>
		/// <value>The phase3 halteflaeche.</value>
		public double Phase3Halteflaeche { get; set; }

		/// <summary>
		/// Der Punkt an dem sich die Haltefläche bezogen auf die Phase 3 befindet
		/// </summary>
		/// <value>The phase3 halteflaeche middle point.</value>
		public ConvexhullPoint Phase3HalteflaecheMiddlePoint { get; set; }

		/// <summary>
		/// Die Entfernung zum Schuss ausgehend vom Punkt der 200 ms Haltefläche
		/// </summary>
		/// <value>The phase3 shot distance.</value>
		public double Phase3ShotDistance { get; set; }


		/// <summary>
		/// Der allgemeine Rythmus dieses Traces
		/// </summary>
		/// <value>The allgem rythmus.</value>
		public double AllgemRythmus { get; set; }

		/// <summary>
		/// Gets or sets the feedbacks.
		/// </summary>
		/// <value>The feedbacks.</value>
		public List<Feedback> Feedbacks { get; set; }

		/// <summary>
		/// Gets or sets the serial sensor data list.
		/// </summary>
		/// <value>The serial sensor data list.</value>
		public List<SerialSensorData> SerialSensorDatas { get; set; }

		/// <summary>
		/// Gets or sets the web cam images.
		/// </summary>
		/// <value>The web cam images.</value>
		public List<WebCamImage> WebCamImages { get; set; }

		/// <summary>
		/// Gets or sets the shot time.
		/// </summary>
		/// <value>The shot time.</value>
		public TimeSpan ShotTime { get; set; }

		/// <summary>
		/// Gets or sets the break time.
		/// </summary>
		/// <value>The break time.</value>
		public TimeSpan BreakTime { get; set; }

		/// <summary>
		/// Has the shot a dry fire event?
		/// </summary>
		/// <value><c>true</c> if this instance has dry fire; otherwise, <c>false</c>.</value>
		public bool HasDryFire { get; set; }

		/// <summary>
		/// Gets or sets the quality of the shot.
		/// </summary>
		/// <value>The quality of the shot.</value>
		public sbyte ShotQuality { get; set; }

		/// <summary>
		/// Was this shot a skipped shot!
		/// </summary>
		/// <value><c>true</c> if this instance is a skipped shot; otherwise, <c>false</c>.</value>
		public bool SkippedShot { get; set; }

		/// <summary>
		/// Is this a manual entry shot, because there is an error?
		/// </summary>
		/// <value><c>true</c> if this instance is a manual entry shot; otherwise, <c>false</c>.</value>
		public bool IsManualEntryShot { get; set; }

		/// <summary>
		/// Gets or sets the manual entry shot number.
		/// </summary>
		/// <value>The manual entry shot number.</value>
		public int ManualEntryShotNbr { get; set; }

		/// <summary>
		/// Comits to the shot
		/// </summary>
		/// <value>The note.</value>
		public string Note { get; set; }

		/// <summary>
		/// Gets or sets the type of the holding area target.
		/// </summary>
		/// <value>The type of the holding area target.</value>
		public BE.Enums.Target HoldingAreaTargetType { get; set; }

		/// <summary>
		/// Gets or sets the holding area points.
		/// </summary>
		/// <value>The holding area points.</value>
		public List<System.Windows.Point> HoldingAreaPoints { get; set; }

		/// <summary>
		/// Klont dieses Element
		/// </summary>
		/// <returns>ElementTrace.</returns>
		public ElementTrace Clone()
		{
			// The copy holds only time, position, colour, gap flag and result. Id, IsShot,
			// IsMatch, LParam, ShotIndex, all phase and steadiness values, manual values, note and
			// all lists stay at their defaults. A caller that needs them must copy them
			// separately.
			return new ElementTrace(Time, X, Y, RGB, GAP, Result);
		}
	}
}
