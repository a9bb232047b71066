/*
 * Plain data record for one hit, holding a position in millimetres, a tenths value, shot number,
 * timestamp, calibre, target name and a match flag, with no behaviour.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class BravorioClubTreffer
    {
        public long Id { get; set; }
        public Double Zehntel { get; set; }
        public Double Xrahmeninmm { get; set; }
        public Double Yrahmeninmm { get; set; }
        public int Schussnummer { get; set; }
        public DateTime Zeitstempel { get; set; }
        public Double Kaliber { get; set; }
        public String Zielscheibe { get; set; }
        public Boolean IsMatch { get; set; }
    }
}
