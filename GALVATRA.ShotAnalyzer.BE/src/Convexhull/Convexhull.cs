/*
 * Computes the convex hull of a point set and a circle around a point set. convexhull sorts the
 * points with Polysort and splits them, by the sign of Area2 against the line from the first to
 * the last sorted point, into two circular lists. It prunes each list with eliminate and copies
 * both into one array. kleinsterKreis repeatedly drops points until the largest circumcircle of
 * neighbouring triples has a non-obtuse middle angle, using Mittelpunkt, Umkreis and Winkel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALVATRA.ShotAnalyzer.BE.Convexhull
{
    public class Convexhull
    {
        public static ConvexhullPoint[] convexhull(ConvexhullPoint[] pts)
        {
            int n = pts.Length;

            var points = pts;
            // points is the same array as pts, so Quicksort reorders the caller's array; an empty
            // array passes the sort and then throws at points[0].
            Polysort.Quicksort(points);
            ConvexhullPoint L = points[0];
            ConvexhullPoint R = points[n - 1];

            var upper = new CDLL<ConvexhullPoint>(L);
            var lower = new CDLL<ConvexhullPoint>(L);

            // Points with positive Area2 are appended to lower and negative ones are prepended to
            // upper; points with Area2 zero go into neither chain.
            for (int i = 0; i < n; i++)
            {
                double a = ConvexhullPoint.Area2(L, R, points[i]);
                if (a > 0)
                {
                    lower = lower.Append(new CDLL<ConvexhullPoint>(points[i]));
                }
                else if (a < 0)
                {
                    upper = upper.Prepend(new CDLL<ConvexhullPoint>(points[i]));
                }
            }

            upper = upper.Prepend(new CDLL<ConvexhullPoint>(R));
            lower = lower.Append(new CDLL<ConvexhullPoint>(R)).Next;

            // Each chain is pruned on its own; both chains hold an L and an R node, which is why
            // the shared end points are checked below.
            eliminate(upper);
            eliminate(lower);

            // Deletes the node before upper when it holds the same point as lower's first node, so
            // that point is not copied twice into result.
            if (upper.Prev != null && upper.Prev.val.Equals(lower.val))
            {
                upper.Prev.Delete();
            }

            if (lower.Prev != null && lower.Prev.val.Equals(upper.val))
            {
                lower.Prev.Delete();
            }

            // The array is sized after those deletions; upper's nodes fill the front and lower's
            // follow from index upper.Size().
            var result = new ConvexhullPoint[upper.Size() + lower.Size()];
            upper.CopyInto(result, 0);
            lower.CopyInto(result, upper.Size());

            return result;
        }

        /// <summary>
        /// Walks the circular list from start: when Area2 of p and its next two nodes is negative,
        /// p advances; otherwise the middle node is deleted and p steps back one node so the new
        /// triple is tested again.
        /// </summary>
        private static void eliminate(CDLL<ConvexhullPoint> start)
        {
            CDLL<ConvexhullPoint> p = start;
            CDLL<ConvexhullPoint> last = start.Prev;
            bool overrun = false;
            do
            {
                // stop when p = last & loop ran at least one time
                // Note that last is the previous point of start 
                // and we are dealing with a circular list
                if (p.Next == last)
                    overrun = true;
                if (ConvexhullPoint.Area2(p.val, p.Next.val, p.Next.Next.val) < 0)
                    p = p.Next;
                else
                {
                    p.Next.Delete();
                    p = p.Prev;
                }

                // A null p or p.Next ends the walk before the loop condition would dereference it.
                if (p == null)
                {
                    break;
                }
                if (p.Next == null)
                {
                    return;
                }
            } while (p.Next != start || !overrun);
        }

        private static double dot(ConvexhullPoint u, ConvexhullPoint v)
        {
            return u.x * v.x + u.y * v.y;

        }
        static double norm2(ConvexhullPoint v)
        {
            return dot(v, v);
        }
        /// <summary>
        /// d and d2 give the length and squared length of a vector, or of the difference of two
        /// points.
        /// </summary>
        static double d(ConvexhullPoint p1)
        {
            return Math.Sqrt(Math.Pow(p1.x, 2) + Math.Pow(p1.y, 2));
        }

        static double d(ConvexhullPoint p1, ConvexhullPoint p2)
        {
            return Math.Sqrt(Math.Pow(p1.x - p2.x, 2) + Math.Pow(p1.y - p2.y, 2));
        }

        static double d2(ConvexhullPoint p1)
        {
            return Math.Pow(p1.x, 2) + Math.Pow(p1.y, 2);
        }

        static double d2(ConvexhullPoint p1, ConvexhullPoint p2)
        {
            return Math.Pow(p1.x - p2.x, 2) + Math.Pow(p1.y - p2.y, 2);
        }
        static double suby(ConvexhullPoint p1, ConvexhullPoint p2)
        {
            return p1.y - p2.y;
        }
        static double subx(ConvexhullPoint p1, ConvexhullPoint p2)
        {
            return p1.x - p2.x;
        }

        /// <summary>
        /// Treats dreieckPunkte as a closed ring: for each index it takes the previous, current and
        /// next point, wrapping at both ends, and keeps the triple with the largest circumradius.
        /// If the angle at that triple's middle point is obtuse, the middle point is removed and
        /// the search repeats. At least two points are needed, since with one point index ii + 1 is
        /// out of range.
        /// </summary>
        public static void kleinsterKreis(ConvexhullPoint[] pts, ref ConvexhullPoint mtp, ref double r)
        {
            bool fertig = false;
            var p = new ConvexhullPoint(0, 0);
            ConvexhullPoint p1 = p, p2 = p, p3 = p;
            int i = 0;
            var max = 0.0;
            var umkreis = 0.0;
            var dreieckPunkte = new List<ConvexhullPoint>();
            var midPunkt = new ConvexhullPoint(0, 0);

            foreach (var pt in pts)
            {
                midPunkt.x += pt.x;
                midPunkt.y += pt.y;
                dreieckPunkte.Add(pt);
            }

            midPunkt.x /= pts.Length;
            midPunkt.y /= pts.Length;
            while (!fertig)
            {
                var pt = new ConvexhullPoint(0, 0);
                p1 = pt;
                p2 = pt;
                p3 = pt;
                i = 0;
                // max restarts at 0, so a triple is picked only when its radius is positive; if
                // none is, p1 to p3 stay the zero point, whose Winkel is 0 and ends the loop.
                max = 0.0;
                for (var ii = 0; ii < dreieckPunkte.Count; ii++)
                {
                    ConvexhullPoint m;
                    ConvexhullPoint n;
                    ConvexhullPoint lp;
                    if (ii == 0)
                    {
                        m = dreieckPunkte[dreieckPunkte.Count - 1];
                        n = dreieckPunkte[ii];
                        lp = dreieckPunkte[ii + 1];
                    }
                    else if (ii == dreieckPunkte.Count - 1)
                    {
                        m = dreieckPunkte[ii - 1];
                        n = dreieckPunkte[ii];
                        lp = dreieckPunkte[0];
                    }
                    else
                    {
                        m = dreieckPunkte[ii - 1];
                        n = dreieckPunkte[ii];
                        lp = dreieckPunkte[ii + 1];
                    }
                    umkreis = Umkreis(m, n, lp);

                    if (max < umkreis)
                    {
                        p1 = m;
                        p2 = n;
                        p3 = lp;
                        i = ii;
                        max = umkreis;
                    }
                }

                if (Winkel(p1, p2, p3) >= 0)
                {
                    fertig = true;
                }
                else
                {
                    dreieckPunkte.RemoveAt(i);
                }
            }
            mtp = Mittelpunkt(p1, p2, p3);
            // r is the distance from the center to the middle point p2.
            r = d(mtp, p2);
        }

        /// <summary>
        /// Circumcenter by the closed formula with squared lengths; a=(0,0), b=(2,0), c=(0,2) gives
        /// div 8, x = (4·2 + 4·0)/8 = 1 and y = (4·0 + 4·2)/8 = 1, so the center is (1,1).
        /// </summary>
        static ConvexhullPoint Mittelpunkt(ConvexhullPoint a, ConvexhullPoint b, ConvexhullPoint c)
        {
            var mtp = new ConvexhullPoint(0, 0);
            // Four times the signed area of a, b, c; collinear points make it 0 and the division then
            // gives Infinity or NaN.
            var div = 2 * (a.y * subx(c, b) + b.y * subx(a, c) + c.y * subx(b, a));

            mtp.x = (d2(a) * suby(b, c) + d2(b) * suby(c, a) + d2(c) * suby(a, b)) / div;

            mtp.y = (d2(a) * subx(c, b) + d2(b) * subx(a, c) + d2(c) * subx(b, a)) / div;

            return mtp;
        }

        /// <summary>
        /// The returned value is the distance from c to Mittelpunkt(a, b, c), which for a
        /// circumcenter equals the circumradius.
        /// </summary>
        static double Umkreis(ConvexhullPoint a, ConvexhullPoint b, ConvexhullPoint c)
        {
            var r = d(a, Mittelpunkt(a, b, c));
            r = d(b, Mittelpunkt(a, b, c));
            r = d(c, Mittelpunkt(a, b, c));
            return r;
        }

        /// <summary>
        /// By the law of cosines this is 2·|ab|·|bc|·cos of the angle at b, so it is negative
        /// exactly when that angle is obtuse; a=(0,0), b=(1,0), c=(2,0) gives 1 + 1 - 4 = -2.
        /// </summary>
        static double Winkel(ConvexhullPoint a, ConvexhullPoint b, ConvexhullPoint c)
        {
            return d2(a, b) + d2(b, c) - d2(a, c);
        }
    }
}
