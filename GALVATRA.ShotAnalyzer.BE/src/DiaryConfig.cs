using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Konfiguration einer Bedingungsprotokollanzeige
	/// </summary>
	[Serializable]
	public class DiaryConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DiaryConfig"/> class.
		/// </summary>
		public DiaryConfig()
		{
			// Defaults are set before any value is read back, so when XmlSerializer fills the
			// object, elements missing from the file keep these values.
			SetDefault();
		}

		/// <summary>
		/// Die Wetterinfromation
		/// </summary>
		/// <value>The weather.</value>
		public int Weather { get; set; }
		/// <summary>
		/// Die Winkinformation
		/// </summary>
		/// <value>The wind.</value>
		public int Wind { get; set; }
		/// <summary>
		/// Die Gefühlsinformation
		/// </summary>
		/// <value>The emotion.</value>
		public int Emotion { get; set; }
		/// <summary>
		/// Die Helligkeitsinformation
		/// </summary>
		/// <value>The brightness.</value>
		public int Brightness { get; set; }
		/// <summary>
		/// Der Durchmesser des Zielstacheln
		/// </summary>
		/// <value>The diameter of the sight.</value>
		public string SightDiameter { get; set; }
		/// <summary>
		/// The Color of the sight
		/// </summary>
		/// <value>The color of the sight.</value>
		public int SightColor { get; set; }
		/// <summary>
		/// Das Gewicht des Zielstacheln
		/// </summary>
		/// <value>The sight poly.</value>
		public int SightPoly { get; set; }
		/// <summary>
		/// Der Durchmesser des Führungsrohres
		/// </summary>
		/// <value>The diameter of the tunnel.</value>
		public string TunnelDiameter { get; set; }
		/// <summary>
		/// Die Farbe des Führungsrohres
		/// </summary>
		/// <value>The color of the tunnel.</value>
		public int TunnelColor { get; set; }
		/// <summary>
		/// Die Temperatur in der Halle
		/// </summary>
		/// <value>The temperatur.</value>
		public string Temperatur { get; set; }
		/// <summary>
		/// Die verwendeten Munition
		/// </summary>
		/// <value>The munition.</value>
		public string Munition { get; set; }

		/// <summary>
		/// Setzt alle Werte auf Standard
		/// </summary>
		public void SetDefault()
		{
			// Diameters and temperature are kept as text, with the defaults written using a dot as
			// decimal separator. Munition starts as an empty string rather than null, so callers
			// can use it without a null check.
			Weather = 0;
			Wind = 3;
			Emotion = 1;
			Brightness = 0;
			SightDiameter = "1.05";
			SightColor = 0;
			SightPoly = 0;
			TunnelDiameter = "4.0";
			TunnelColor = 0;
			Temperatur = "23.0";
			Munition = string.Empty;
		}


		/// <summary>
		/// Die aktuelle Version
		/// </summary>
		public static int ActualVersion = 100;
	}
}
