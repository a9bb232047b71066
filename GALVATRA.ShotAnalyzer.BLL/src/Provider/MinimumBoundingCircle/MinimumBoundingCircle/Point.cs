/*
 * Plain holder for a two-dimensional point, with double X and Y coordinates that can be
 * reassigned.
 */
namespace GALVATRA.ShotAnalyzer.BLL.Provider.MinimumBoundingCircle.MinimumBoundingCircle
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
