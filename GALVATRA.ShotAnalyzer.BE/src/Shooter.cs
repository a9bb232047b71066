/*
 * Serializable shooter profile with personal data, club, photo, holding-area target and points,
 * and pistol and corn settings. FullName joins whichever name parts are present, and ToString adds
 * the club.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace GALVATRA.ShotAnalyzer.BE
{
    using System.Drawing;
    using GALVATRA.ShotAnalyzer.BE.Enums;

    [Serializable]
    public class Shooter
    {
        public String ID { get; set; }
        public String Geschlecht { get; set; }
        public DateTime Birthday { get; set; }
        public String Vorname { get; set; }
        public String Nachname { get; set; }
        public String Verein { get; set; }
        public Boolean IsSelected { get; set; }
        public Boolean IsSettingSelected { get; set; }
        public Bitmap Passbild { get; set; }
        public Target HoldingAreaTargetType { get; set; }
        /// <summary>
        /// Written as System.Windows.Point because System.Drawing, also imported, defines its own
        /// Point.
        /// </summary>
        public List<System.Windows.Point> HoldingAreaPoints { get; set; }

        /// <summary>
        /// With a club, the result is the full name, a space and the trimmed club; with a club but
        /// no name, it starts with a space.
        /// </summary>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(this.Verein))
            {
                return this.FullName + " " + this.Verein.Trim();
            }

            return this.FullName;
        }

        /// <summary>
        /// Trims each part and joins them with one space only when both are non-empty, e.g. first
        /// name ' X ' and no last name gives 'X'. A whitespace-only part counts as present.
        /// </summary>
        public String FullName
        {
            get
            {
                if (!String.IsNullOrEmpty(this.Vorname) && !String.IsNullOrEmpty(this.Nachname))
                {
                    return this.Vorname.Trim() + " " + this.Nachname.Trim();
                }
                else if (String.IsNullOrEmpty(this.Vorname) && !String.IsNullOrEmpty(this.Nachname))
                {
                    return this.Nachname.Trim();
                }
                else if (!String.IsNullOrEmpty(this.Vorname) && String.IsNullOrEmpty(this.Nachname))
                {
                    return this.Vorname.Trim();
                }

                return String.Empty;
            }
        }

        public CornSetting CornSetting { get; set; }
        public PistolSetting PistolSetting { get; set; }
    }
}
