/*
 * A serializable record of three text fields and one DateTime, with no logic of its own.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    [Serializable()]
    public class Personalien
    {
        public string Rngnr { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public DateTime Datum { get; set; }
    }
}
