/*
 * Holds one numeric value, Number, with no behaviour.
 */
namespace ShotAnalyzer.BE
{
    public class DigiDisplay
    {
        public double Number { get; set; }
    }
}
