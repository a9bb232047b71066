/*
 * Finds a circle that encloses a set of shot positions and returns its center and radius through
 * ref parameters. Calc handles zero, one and two points directly. For more points it repeats
 * rounds: it draws a weighted random sample of up to 13 distinct point indices and finds, by brute
 * force, the smallest circle through a pair or triple of them that encloses the sample. It accepts
 * that circle once every point lies inside; otherwise every point left outside has its sampling
 * weight doubled for the next round. GetCircle turns ElementTrace shots into points, pads short
 * lists to 13 entries, calls Calc and then widens the radius by a caliber-based amount. The fields
 * thePoints and thePointCounters hold one Calc call's state between rounds and are reset at the
 * start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class SmallestCircleProvider : BaseProvider
    {
        #region Konstruktor
        public SmallestCircleProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, TargetProvider targetProvider) :
            base(loggerProvider, configurationProvider)
        {
            TargetProvider = targetProvider;
        }
        #endregion Konstruktor

        #region Eigenschaften
        private TargetProvider TargetProvider { get; set; }
        /// <summary>
        /// Sampling weight per point index. Each index appears this many times in the pool that is
        /// shuffled each round, so doubling a counter doubles that point's chance of being drawn.
        /// </summary>
        private List<int> thePointCounters = new List<int>();
        /// <summary>
        /// Points of the current Calc call; the sampling loop sets it to the caller's list itself.
        /// </summary>
        private List<ConvexhullPoint> thePoints = new List<ConvexhullPoint>();
        #endregion Eigenschaften

        #region private overrides
        /// <summary>
        /// Computes the circle through three points with the circumcenter formula, where d is twice
        /// the signed area of their triangle. For example, a=(0,0), b=(2,0), c=(0,2) gives d=8,
        /// center (1,1) and radius √2. When d is near zero (collinear or repeated points, including
        /// a pair passed with b equal to c), the center is the middle of the bounding box. The
        /// radius is the largest distance from the center to the three points, so all three always
        /// lie inside. Always returns true.
        /// </summary>
        private bool CircumscribedCircle(double ax, double ay, double bx, double by, double cx, double cy,
                                        ref double mx, ref double my, ref double r)
        {
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            if (Math.Abs(d) > 1e-10)
            {
                mx = ((ay * ay + ax * ax) * (by - cy) + (by * by + bx * bx) * (cy - ay) + (cy * cy + cx * cx) * (ay - by)) / d;
                my = ((ay * ay + ax * ax) * (cx - bx) + (by * by + bx * bx) * (ax - cx) + (cy * cy + cx * cx) * (bx - ax)) / d;
            }
            else
            {
                double minx = Math.Min(ax, Math.Min(bx, cx));
                double miny = Math.Min(ay, Math.Min(by, cy));
                double maxx = Math.Max(ax, Math.Max(bx, cx));
                double maxy = Math.Max(ay, Math.Max(by, cy));
                mx = (minx + maxx) / 2;
                my = (miny + maxy) / 2;
            }
            double d1 = Math.Sqrt(((ax - mx) * (ax - mx)) + ((ay - my) * (ay - my)));
            double d2 = Math.Sqrt(((bx - mx) * (bx - mx)) + ((by - my) * (by - my)));
            double d3 = Math.Sqrt(((cx - mx) * (cx - mx)) + ((cy - my) * (cy - my)));
            r = Math.Max(d1, Math.Max(d2, d3));
            return true;
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: as n counts down from the list size, the item at n swaps
        /// with a random index at or below it. The generator is seeded from the hash of the current
        /// time on each call.
        /// </summary>
        private void ShuffleList(ref List<int> TheList)
        {
            int n = TheList.Count;
            Random rnd = new Random(DateTime.Now.GetHashCode());
            while (n > 1)
            {
                int k = (rnd.Next(0, n));
                --n;
                int temp = TheList[n];
                TheList[n] = TheList[k];
                TheList[k] = temp;
            }
        }
        #endregion private overrides

        #region Public overrides
        /// <summary>
        /// With no points only radius is set to 0, and middelPt keeps the value passed in. With one
        /// point, the center is that point and the radius is 0.
        /// </summary>
        public void Calc(List<ConvexhullPoint> points, ref ConvexhullPoint middelPt, ref double radius)
        {
            if (points.Count == 0)
            {
                radius = 0;
                return;
            }
            if (points.Count == 1)
            {
                middelPt = points.First<ConvexhullPoint>();
                radius = 0;
                return;
            }
            thePointCounters.Clear();
            thePoints.Clear();
            double pX = 0;
            double pY = 0;
            double pR = 0;

            int i = 0;
            int j = 0;
            bool weAreDone = false;
            // Sample size is 13 indices, or every point when there are fewer. For 3 to 12 points
            // the whole set is searched exactly in the first round.
            int howMany = Math.Min(13, points.Count);
            // For two points the center is the midpoint and the radius is the larger of the x and
            // y half-offsets. For example, (0,0) and (6,8) give center (3,4) and radius 4.
            if (points.Count == 2)
            {
                middelPt.x = (points[0].x + points[1].x) / 2.0;
                middelPt.y = (points[0].y + points[1].y) / 2.0;

                double dx = Math.Abs(points[0].x - middelPt.x);
                double dy = Math.Abs(points[0].y - middelPt.y);
                radius = dx >= dy ? dx : dy;
                return;
            }

            thePoints = points;
            foreach (ConvexhullPoint point in points)
            {
                thePointCounters.Add(1);
            }
            // Each round rebuilds the weighted pool from the current counters, so weights doubled
            // in the previous round take effect at once.
            while (!weAreDone)
            {
                // Index i is added thePointCounters[i] times; counters 1, 2, 1 give the pool 0, 1,
                // 1, 2.
                List<int> List1 = new List<int>();
                i = 0;
                while (i < points.Count)
                {
                    j = 0;
                    while (j < thePointCounters[i])
                    {
                        List1.Add(i);
                        j++;
                    }
                    i++;
                }
                ShuffleList(ref List1);
                List<int> List2 = new List<int>();
                i = 0;
                // Takes first occurrences from the shuffled pool until howMany distinct indices
                // are collected. Every counter is at least 1, so the pool always holds enough
                // distinct indices.
                while (List2.Count < howMany)
                {
                    int candidate = List1[i];
                    if (!(List2.Contains(candidate)))
                    {
                        List2.Add(candidate);
                    }
                    i++;
                }
                // the set goes into the list 
                List<int> List3 = new List<int>();
                foreach (int Num3 in List2)
                {
                    List3.Add(Num3);
                }
                // do SED on the sample
                double b1 = 0.0;
                double b2 = 0.0;
                // Starts at double.MaxValue so that the first candidate that encloses the sample
                // is always kept.
                double r = double.MaxValue;
                bool PointFound = false;
                // Brute force over every triple in the sample, and every pair (k == j, the circle
                // with the two points as diameter), keeps the smallest circle that contains the
                // whole sample.
                for (i = 0; i < howMany; i++)
                {
                    for (j = i + 1; j < howMany; j++)
                    {
                        for (int k = j; k < howMany; k++)
                        {
                            double c1 = 0;
                            double c2 = 0;
                            double R = 0;
                            if (CircumscribedCircle(thePoints[List3[i]].x, thePoints[List3[i]].y,
                                                    thePoints[List3[j]].x, thePoints[List3[j]].y,
                                                    thePoints[List3[k]].x, thePoints[List3[k]].y, ref c1, ref c2, ref R))
                            {
                                bool points_missed = false;
                                // A candidate counts only if no sample point lies farther from its
                                // center than its radius.
                                for (int mk = 0; mk < howMany; mk++)
                                {
                                    if (Math.Sqrt(((thePoints[List3[mk]].x - c1) * (thePoints[List3[mk]].x - c1)) +
                                             ((thePoints[List3[mk]].y - c2) * (thePoints[List3[mk]].y - c2))) > R) points_missed = true;
                                }
                                if (!points_missed && R < r)
                                {
                                    b1 = c1; b2 = c2; r = R;
                                    PointFound = true;
                                }
                            }
                        }
                    }
                }
                // The best sample circle is accepted only if every point, not just the sampled
                // ones, lies within r.
                if (PointFound)
                {
                    weAreDone = true;
                    for (i = 0; (i < points.Count) & weAreDone; i++)
                    {
                        if (Math.Sqrt(((thePoints[i].x - b1) * (thePoints[i].x - b1)) +
                                 ((thePoints[i].y - b2) * (thePoints[i].y - b2))) > r)
                            weAreDone = false;
                    }
                    if (weAreDone)
                    {
                        pX = b1;
                        pY = b2;
                        pR = r;
                    }
                    else
                    {
                        // Each point outside the sample circle doubles its weight. A point missed
                        // in three rounds in a row ends up with weight 8.
                        for (i = 0; i < points.Count; i++)
                        {
                            if (Math.Sqrt(((thePoints[i].x - b1) * (thePoints[i].x - b1)) +
                                     ((thePoints[i].y - b2) * (thePoints[i].y - b2))) > r)
                                thePointCounters[i] = 2 * thePointCounters[i];
                        }
                    }
                }
                // Written in every round. Before acceptance pX, pY and pR are still 0, so only the
                // assignment in the final round carries the result.
                middelPt = new ConvexhullPoint(pX, pY);
                radius = pR;
            }
        }
        #endregion Public overrides
        /// <summary>
        /// Kreis um Schussliste
        /// </summary>
        /// <param name="points"></param>
        /// <param name="middelPt"></param>
        /// <param name="radius"></param>
        public void GetCircle(List<ElementTrace> points, ref ConvexhullPoint middelPt, ref double radius)
        {
            // Uses the AnlagenShot position when there is one, otherwise the trace's own X and Y.
            // After the loop, temp holds the last element.
            List<ConvexhullPoint> list = new List<ConvexhullPoint>();
            ElementTrace temp = null;
            foreach (ElementTrace elem in points)
            {
                if (elem.AnlagenShot != null)
                {
                    list.Add(new ConvexhullPoint(elem.AnlagenShot.X, elem.AnlagenShot.Y));
                }
                else
                    list.Add(new ConvexhullPoint(elem.X, elem.Y));

                temp = elem;
            }
            // Lists shorter than 13 are padded with copies of the last point up to 13 entries, so
            // Calc always takes the sampling path. A single shot gives 13 identical points and
            // radius 0. An empty list skips the padding, and Calc returns radius 0.
            if (points.Count < 13 && temp != null)
            {
                for (int i = points.Count; i < 13; i++)
                {
                    if (temp.AnlagenShot != null) 
                    {
                        list.Add(new ConvexhullPoint(temp.AnlagenShot.X, temp.AnlagenShot.Y));
                    }
                    else
                        list.Add(new ConvexhullPoint(temp.X, temp.Y));
                }
            }
            Calc(list, ref middelPt, ref radius);

            // Adds the caliber enum's integer value divided by 20; an enum value of 45 adds 2.25.
            radius += (int)TargetProvider.ActualKaliber / 10.0 / 2.0;
        }

    }
}
