using System;

namespace GALVATRA.ShotAnalyzer.BE.Convexhull
{
    /// <summary>
    /// A shot position in mm for the hull and circle routines. Sorted by x, then y, so Convexhull
    /// finds the leftmost and rightmost points at both ends of the sorted array.
    /// </summary>
    [Serializable]
    public class ConvexhullPoint : Ordered<ConvexhullPoint>
    {
        public double x;
        public double y;

        /// <summary>
        /// For the XML serializer (ElementTrace holds these points).
        /// </summary>
        public ConvexhullPoint()
        {
        }

        public ConvexhullPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public override bool Less(Ordered<ConvexhullPoint> that)
        {
            var p = (ConvexhullPoint)that;
            return this.x < p.x || (this.x == p.x && this.y < p.y);
        }

        public bool Equals(ConvexhullPoint p)
        {
            return p != null && this.x == p.x && this.y == p.y;
        }

        /// <summary>
        /// Twice the signed area of the triangle a, b, c: positive when c lies left of the line
        /// a to b, negative when right, 0 when the three are on one line.
        /// </summary>
        public static double Area2(ConvexhullPoint a, ConvexhullPoint b, ConvexhullPoint c)
        {
            return (b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
