/*
 * Plain holder for a circle, given by a center point and a radius that can both be reassigned.
 */
namespace GALVATRA.ShotAnalyzer.BLL.Provider.MinimumBoundingCircle.MinimumBoundingCircle
{
    public class Circle
    {
        public Point Center { get; set; }
        public double Radius { get; set; }

        public Circle(Point center, double radius)
        {
            this.Center = center;
            this.Radius = radius;
        }
    }
}
