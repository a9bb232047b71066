/*
 * Plain point with single-precision X and Y and a double time.
 */
namespace ShotAnalyzer.BE
{
    public class Coordinate
    {
        public float X { get; set; }

        public float Y { get; set; }
        public double Time { get; set; }
    }
}
