/*
 * Holds diary entry settings as serializable properties. The constructor calls SetDefault, so
 * every new instance starts with the same values, and SetDefault can later reset an existing
 * instance in place.
 */
using System;

namespace ShotAnalyzer.BE
{
    /// <summary>
    /// Konfiguration für Tagebucheinträge
    /// </summary>
    [Serializable]
    public class DiaryConfig
    {
        public DiaryConfig()
        {
            this.SetDefault();
        }
        /// <summary>
        /// Setzt alle Werte auf ihre Defaultwerte zurück
        /// </summary>
        public void SetDefault()
        {
            this.Weather = 0;
            this.Wind = 3;
            this.Emotion = 1;
            this.Brightness = 0;
            // Diameters and the temperature are kept as strings written with a dot as the decimal
            // separator, not as numbers.
            this.SightDiameter = "1.05";
            this.SightColor = 0;
            this.SightPoly = 0;
            this.TunnelDiameter = "4.0";
            this.TunnelColor = 0;
            this.Temperatur = "23.0";
            this.Munition = "";
        }

        public int Weather { get; set; }

        public int Wind { get; set; }

        public int Emotion { get; set; }

        public int Brightness { get; set; }

        public string SightDiameter { get; set; }

        public int SightColor { get; set; }

        public int SightPoly { get; set; }

        public string TunnelDiameter { get; set; }

        public int TunnelColor { get; set; }

        public string Temperatur { get; set; }

        public string Munition { get; set; }

        /// <summary>
        /// This field is static, so it is shared by all instances and is not part of the instance
        /// state that serialization writes.
        /// </summary>
        public static int ActualVersion = 100;
    }
}
