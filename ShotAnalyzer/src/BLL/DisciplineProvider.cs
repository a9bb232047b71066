/*
 * Holds the chosen target and calibre as two settable properties.
 */
using ShotAnalyzer.BE.Enums;

namespace ShotAnalyzer.BLL
{
    public class DisciplineProvider
    {
        public Target Target
        { get; set; }
        public Kaliber Kaliber
        { get; set; }
    }
}
