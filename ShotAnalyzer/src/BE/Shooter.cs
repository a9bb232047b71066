/*
 * Serializable shooter record with names, club, selection flags, a photo and a CornSetting.
 * ToString joins first name, last name and club with single spaces, and null parts become empty
 * text.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace ShotAnalyzer.BE
{
    [System.Serializable()]
    public class Shooter
    {
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string Verein { get; set; }
        public bool IsSelected { get; set; }
        public bool IsSettingSelected { get; set; }

        public Bitmap Passbild { get; set; }

        public override string ToString()
        {
            return Vorname + " " + Nachname + " " + Verein;
        }

        public CornSetting Setting { get; set; }
    }
}
