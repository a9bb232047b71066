using System;
using System.Linq;
using System.Collections.Generic;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;
namespace ShotAnalyzer.Utilities
{
  class SmallestCircle
  {
    /// <summary>
    /// Gets the circumcenter from the standard determinant formula, or the bounding-box midpoint
    /// when the points are nearly collinear. It always returns true.
    /// </summary>
    static bool CircumscribedCircle(double ax, double ay, double bx, double by, double cx, double cy, ref double mx, ref double my, ref double r)
    {
      // d is zero exactly when the three points are collinear, including when two of them
      // coincide.
      double d = 2*(ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
      double first_x;
      double second_x;
      double first_y;
      double second_y;
      // Are the three points not on a line.
      if (System.Math.Abs(d) > 0.0000000001)
      {
        // Calculate mx and my
        mx =
        ((ay * ay + ax * ax) * (by - cy) + (by * by + bx * bx) * (cy - ay) + (cy * cy + cx * cx) * (ay - by)) / d;
        my =
        ((ay * ay + ax * ax) * (cx - bx) + (by * by + bx * bx) * (ax - cx) + (cy * cy + cx * cx) * (bx - ax)) / d;
      }
      else
      {
        // Collinear case, for example (0,0), (2,0), (4,0): the box midpoint is (2,0) and the
        // radius becomes 2.
        first_x = System.Math.Min(ax,System.Math.Min(bx, cx));
        second_x = System.Math.Max(ax,System.Math.Max(bx, cx));
        first_y = System.Math.Min(ay,System.Math.Min(by, cy));
        second_y = System.Math.Max(ay,System.Math.Max(by, cy));

        mx = (first_x + second_x) / 2;
        my = (first_y + second_y) / 2;
      }

      // Calculate the differente from the three pints.
      double rad1 =
      System.Math.Sqrt(((ax - mx) * (ax - mx)) + ((ay - my) * (ay - my)));
      double rad2 =
      System.Math.Sqrt(((bx - mx) * (bx - mx)) + ((by - my) * (by - my)));
      double rad3 =
      System.Math.Sqrt(((cx - mx) * (cx - mx)) + ((cy - my) * (cy - my)));
      // Taking the maximum matters because the fallback center is not equidistant from the points.
      // All three points then lie on or inside the circle.
      r = System.Math.Max(rad1, System.Math.Max(rad2, rad3));

      return true;
    }


    /// <summary>
    /// Weight for the point at the same index in the list: the number of copies it gets in the
    /// sampling pool.
    /// </summary>
    private readonly List<int> thePointCounters = new List<int>(); 
    private List<Point> thePoints = new List<Point>();

    /// <summary>
    /// Finds a circle enclosing all points by random sampling: it draws up to 13 distinct points,
    /// biased by thePointCounters, tries every triple among them, keeps the smallest circle holding
    /// the sample, then checks it against every point. If any point lies outside, those points'
    /// weights double and the loop samples again; it ends only once a circle holds every point.
    /// </summary>
    public void Calc(List<Point> points, ref Point middelPt, ref double radius)
    {
      double x, y, r;
      double tX, tY, tR, radi_diff;
      bool calced;
      
      
      // set help variables if 0 point was given
      if (points.Count == 0)
      {
        // With no points, middelPt is left as the caller passed it.
        radius = 0;
        return;
      }
      // set help variables if only one point was given
      if (points.Count == 1)
      {
        middelPt = points.First();
        radius = 0;
        return;
      }

      // set help variables if 2 points were given
      if (points.Count == 2)
      {
        double one_x, one_y;

        middelPt.x = (points[0].x + points[1].x) / 2;
        middelPt.y = (points[0].y + points[1].y) / 2;
        
        one_x = System.Math.Abs(points[0].x - middelPt.x);
        one_y = System.Math.Abs(points[0].y - middelPt.y);

        // The radius is the larger axis offset from the midpoint. For example, (0,0) and (4,2)
        // give center (2,1) and radius 2.
        radius = one_x >= one_y ? one_x : one_y;
        return;
      }
      thePoints = points;

      foreach (Point point in points)
      {
        thePointCounters.Add(1);
      }

      double mX = 0, mY = 0, mR = 0;
      int pointCounterCounter = 0, outCount = 0;
      bool restart = false;

      // Sample size: every point when there are 13 or fewer, otherwise 13.
      int stop = System.Math.Min(13, points.Count);

      while (!restart)
      {
        #region define List with points
        // Each index appears once per unit of weight, so after the shuffle heavier points tend to
        // sit nearer the front.
        List<int> PossibleCenterPoints = new List<int>();
        pointCounterCounter = 0;
        while (pointCounterCounter < points.Count)
        {
          outCount = 0;
          while (outCount < thePointCounters[pointCounterCounter])
          {
            PossibleCenterPoints.Add(pointCounterCounter);
            outCount++;
          }
          pointCounterCounter++;
        }

        ShuffleList(ref PossibleCenterPoints);

        List<int> PointsToCalc = new List<int>();
        pointCounterCounter = 0;
        // Collects distinct indices in shuffled order. Every index has weight at least 1, so stop
        // distinct entries are always reachable.
        while (PointsToCalc.Count < stop)
        {
          int nextpoint = PossibleCenterPoints[pointCounterCounter];
          if (!PointsToCalc.Contains(nextpoint))
          {
            PointsToCalc.Add(nextpoint);
          }
          pointCounterCounter++;
        }


        List<int> pointCalcCopy = new List<int>();
        foreach (int point in PointsToCalc)
        {
          pointCalcCopy.Add(point);
        }
        #endregion

        tX = 0; tY = 0; tR = double.MaxValue;
        calced = false;
        for (int one = 0; one < stop; one++)
        {
          for (int two = one + 1; two < stop; two++)
          {
            // three starts at two, so triples with two == three are tried. Those are collinear,
            // which gives the circle whose diameter runs from point one to point two.
            for (int three = two; three < stop; three++)
            {
              x = 0; y = 0; r = 0;
              bool circumscribed = CircumscribedCircle(
                thePoints[pointCalcCopy[one]].x, thePoints[pointCalcCopy[one]].y,
                thePoints[pointCalcCopy[two]].x, thePoints[pointCalcCopy[two]].y,
                thePoints[pointCalcCopy[three]].x, thePoints[pointCalcCopy[three]].y,
                ref x, ref y, ref r);

              //Berechnung fertig und erfolgreich, jetzt testen ob alle Punkte in dem Kreis enthalten sind
              if (circumscribed)
              {
                bool piut = false;
                // Only the sampled points are tested here; the full check comes after the triple
                // search.
                for (int i = 0; i < stop; i++)
                {
                  if (System.Math.Sqrt(((thePoints[pointCalcCopy[i]].x - x) * (thePoints[pointCalcCopy[i]].x - x)) + (((thePoints[pointCalcCopy[i]].y - y) * (thePoints[pointCalcCopy[i]].y - y)))) > r)
                    piut = true;
                }
                if (!piut)
                  if (r < tR)
                  {
                    tX = x;
                    tY = y;
                    tR = r;
                    calced = true;
                  }
              }
            }
          }
        }

        if (calced == true)
        {
          restart = true;
          // Verifies the best sample circle against every input point, stopping at the first point
          // outside it.
          for (int i = 0; i < points.Count && restart != false; i++)
          {
            radi_diff = System.Math.Sqrt(((thePoints[i].x - tX) * (thePoints[i].x - tX)) + ((thePoints[i].y - tY) * (thePoints[i].y - tY)));
            if (radi_diff > tR)
              restart = false;
          }
          if (restart)
          {
            mX = tX;
            mY = tY;
            mR = tR;
          }
          else
          {
            // Points outside the circle get doubled weight, so the next pool is more likely to
            // include them. For example, a point left out twice reaches weight 4.
            for (int i = 0; i < points.Count; i++)
            {
              radi_diff = System.Math.Sqrt(((thePoints[i].x - tX) * (thePoints[i].x - tX)) + ((thePoints[i].y - tY) * (thePoints[i].y - tY)));
              if (radi_diff > tR)
                thePointCounters[i] = 2 * thePointCounters[i];
            }
          }
        }

         // Written on every pass, but mX, mY and mR change only when a circle has held all points.
         middelPt = new Point(mX, mY);
         radius = mR;

      }
    }

    /// <summary>
    /// Fisher–Yates shuffle in place, seeded from the hash of the current time.
    /// </summary>
    static void ShuffleList(ref List<int> TheList)
    {
      int Index;
      int Temp;
      int RandomIndex;

      Random RandomNumber = new Random(System.DateTime.Now.GetHashCode());

      // For each entry rearranged the order; looks ugly but does the job :)
      for (Index = TheList.Count - 1; Index > 0; Index--)
      {
        RandomIndex = RandomNumber.Next(Index + 1);
        Temp = TheList[RandomIndex];
        TheList[RandomIndex] = TheList[Index];
        TheList[Index] = Temp;
      }
    }


    /// <summary>
    /// Converts traces to points, using AnlagenShot coordinates when present and the trace's own X
    /// and Y otherwise. It passes them to Calc and widens the resulting radius by a value derived
    /// from ActualKaliber.
    /// </summary>
    public void GetCircle(List<ElementTrace> points, ref Point middelPt, ref double radius)
    {
      List<Point> pointsNew = new List<Point>();
      ElementTrace point = null;

      foreach (ElementTrace elementTrace in points)
      {
        if (elementTrace.AnlagenShot != null)
        {
          pointsNew.Add(new Point(elementTrace.AnlagenShot.X, elementTrace.AnlagenShot.Y));
        }
        else
        {
          pointsNew.Add(new Point(elementTrace.X, elementTrace.Y));
        }
        point = elementTrace;
      }

      // Lists shorter than 13 are padded with copies of the last trace's point. For example, 2
      // traces become 13 points, so Calc uses its sampling path instead of the two-point shortcut.
      // An empty list is not padded.
      if (points.Count < 13 && point != null)
      {
        for (int index = points.Count; index < 13; index++)
        {
          if (point.AnlagenShot != null)
          {
            pointsNew.Add(new Point(point.AnlagenShot.X, point.AnlagenShot.Y));
          }
          else
          {
            pointsNew.Add(new Point(point.X, point.Y));
          }
        }

      }

      Calc(pointsNew, ref middelPt, ref radius);
      // Adds half of ActualKaliber/10, with ActualKaliber cast to int first. For example, 45.9
      // becomes 45, giving 4.5/2 = 2.25.
      radius = radius + (((int)ProviderFactory.Instance.TargetProvider.ActualKaliber / 10d) / 2);
    }
  }
}
