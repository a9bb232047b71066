using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// Ringwerte und Scheibenmaße. Units as the callers use them: shot positions in mm from the
    /// target centre (y pointing down, as drawn); ring, black and calibre sizes of the tables in
    /// 1/10 mm diameters; ring values with tenths.
    /// </summary>
    public partial class CalcProvider : BaseProvider
    {
        #region Konstruktor
        public CalcProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, TargetProvider targetProvider)
            : base(loggerProvider, configurationProvider)
        {
            TargetProvider = targetProvider;
        }
        #endregion Konstruktor

        #region Eigenschaften
        private TargetProvider TargetProvider { get; set; }

        /// <summary>
        /// Bundmaße einer Scheibe, Durchmesser in 1/10 mm.
        /// </summary>
        private class Scheibe
        {
            public double Innenzehn;
            /// <summary>Ringe[n] is the diameter of ring n (1 to 10); index 0 is unused.</summary>
            public double[] Ringe = new double[11];
            public double Spiegel;
            /// <summary>The lowest ring that scores; rings below it have its diameter.</summary>
            public int LetzterRing = 1;
        }

        /// <summary>
        /// Scheibe aus einer Tabelle von Types.cs: inner ten, rings 10 down to 1, black.
        /// </summary>
        private static Scheibe Tabelle(int innen, int spiegel, params int[] ring10bis1)
        {
            var s = new Scheibe { Innenzehn = innen, Spiegel = spiegel };
            for (int i = 0; i < 10; i++)
                s.Ringe[10 - i] = ring10bis1[i];
            return s;
        }

        /// <summary>
        /// Scheibe nach ISSF: every ring is one ring spacing (radius) wider than the next inner one.
        /// </summary>
        private static Scheibe Issf(double innen, double zehn, double abstand, double spiegel, int letzterRing = 1)
        {
            var s = new Scheibe { Innenzehn = innen, Spiegel = spiegel, LetzterRing = letzterRing };
            for (int n = 1; n <= 10; n++)
                s.Ringe[n] = zehn + (10 - Math.Max(n, letzterRing)) * 2 * abstand;
            return s;
        }

        /// <summary>
        /// The 10 m air, 15 m and 50 m targets come from the tables in Types.cs. The others have
        /// none there and take the ISSF dimensions: 25 m precision / 50 m pistol target (inner ten
        /// 25 mm, ten 50 mm, spacing 25 mm, black 200 mm), 25 m rapid fire target with rings 5 to
        /// 10 (inner ten 50 mm, ten 100 mm, spacing 40 mm, black 500 mm), 300 m rifle target
        /// (inner ten 50 mm, ten 100 mm, spacing 50 mm, black 600 mm).
        /// </summary>
        private static readonly Dictionary<Target, Scheibe> Scheiben = new Dictionary<Target, Scheibe>
        {
            { Target.Luftgewehr10m, Tabelle((int)LG_Scheibe._innen, (int)LG_Scheibe._black, (int)LG_Scheibe._10, (int)LG_Scheibe._9, (int)LG_Scheibe._8, (int)LG_Scheibe._7, (int)LG_Scheibe._6, (int)LG_Scheibe._5, (int)LG_Scheibe._4, (int)LG_Scheibe._3, (int)LG_Scheibe._2, (int)LG_Scheibe._1) },
            { Target.Luftpistole10m, Tabelle((int)LP_Scheibe._innen, (int)LP_Scheibe._black, (int)LP_Scheibe._10, (int)LP_Scheibe._9, (int)LP_Scheibe._8, (int)LP_Scheibe._7, (int)LP_Scheibe._6, (int)LP_Scheibe._5, (int)LP_Scheibe._4, (int)LP_Scheibe._3, (int)LP_Scheibe._2, (int)LP_Scheibe._1) },
            { Target.Zimmerstutzen15m, Tabelle((int)LG15_Scheibe._innen, (int)LG15_Scheibe._black, (int)LG15_Scheibe._10, (int)LG15_Scheibe._9, (int)LG15_Scheibe._8, (int)LG15_Scheibe._7, (int)LG15_Scheibe._6, (int)LG15_Scheibe._5, (int)LG15_Scheibe._4, (int)LG15_Scheibe._3, (int)LG15_Scheibe._2, (int)LG15_Scheibe._1) },
            { Target.Kleinkaliber50m, Tabelle((int)KK_Scheibe._innen, (int)KK_Scheibe._black, (int)KK_Scheibe._10, (int)KK_Scheibe._9, (int)KK_Scheibe._8, (int)KK_Scheibe._7, (int)KK_Scheibe._6, (int)KK_Scheibe._5, (int)KK_Scheibe._4, (int)KK_Scheibe._3, (int)KK_Scheibe._2, (int)KK_Scheibe._1) },
            { Target.Pistole25m, Issf(250, 500, 250, 2000) },
            { Target.Pistole50m, Issf(250, 500, 250, 2000) },
            { Target.CenterfireApCf, Issf(250, 500, 250, 2000) },
            { Target.OrgPistol, Issf(250, 500, 250, 2000) },
            { Target.Pistole25m5Ringe, Issf(500, 1000, 400, 5000, 5) },
            { Target.SpeeddisciplineApSp, Issf(500, 1000, 400, 5000, 5) },
            { Target.Bbr300, Issf(500, 1000, 500, 6000) },
            { Target.Issfkal300, Issf(500, 1000, 500, 6000) },
        };
        #endregion Eigenschaften

        #region Scheibenmaße
        /// <summary>
        /// Durchmesser in 1/10 mm: ring 1 to 10; 11 and -1 the inner ten; any other number the
        /// black aiming area (ViewTargetControl asks for 33).
        /// </summary>
        public double getMaxRadius(int ring, Target target)
        {
            var scheibe = Scheiben[target];
            if (ring >= 1 && ring <= 10)
                return scheibe.Ringe[ring];
            if (ring == 11 || ring == -1)
                return scheibe.Innenzehn;
            return scheibe.Spiegel;
        }

        /// <summary>
        /// Ringabstand (radius step from one ring to the next) in 1/10 mm.
        /// </summary>
        public double getDistance(Target target)
        {
            var scheibe = Scheiben[target];
            return (scheibe.Ringe[9] - scheibe.Ringe[10]) / 2;
        }

        /// <summary>
        /// Durchmesser des Spiegels (the black) in mm.
        /// </summary>
        public double getBlackTargetSize(Target target)
        {
            return Scheiben[target].Spiegel / 10.0;
        }

        /// <summary>
        /// Durchmesser in mm of the widest ring that lies inside the black; its number and every
        /// inner one is printed white on black.
        /// </summary>
        public double getFirstBlackNumberTargetSize(Target target)
        {
            var scheibe = Scheiben[target];
            return scheibe.Ringe.Skip(1).Where(n => n <= scheibe.Spiegel).Max() / 10.0;
        }

        /// <summary>
        /// Kaliber (hole diameter) in 1/10 mm, as the enum states it.
        /// </summary>
        public double getKaliberSize(Kaliber kaliber)
        {
            return (int)kaliber;
        }

        /// <summary>
        /// Radius in mm that the edge of a hole reaches for the given ring value with tenths: 10.0
        /// on the ten ring, 8.0 on ring 8, each tenth a tenth of the ring spacing further in. Add
        /// half the calibre to get the radius of the hole's centre.
        /// </summary>
        public double getRadius(double ring, Target target)
        {
            return (getMaxRadius(10, target) / 2 + (10 - ring) * getDistance(target)) / 10.0;
        }
        #endregion Scheibenmaße

        #region Schusswert
        /// <summary>
        /// Ringwert with tenths of a hole centred at point (mm). The ring whose line the hole's edge
        /// touches counts: 10.0 where the edge touches the ten ring, one ring less per ring spacing,
        /// tenths cut off (not rounded), at most 10.9. A hole that touches no scoring ring is a
        /// miss and scores 0 (ShotValue.NoHit, -1, marks trace points, not shots).
        /// </summary>
        public double getSchusswert(PointF point, Target target, Kaliber kaliber)
        {
            var scheibe = Scheiben[target];
            // Everything in 1/10 mm: the distance of the hole's inner edge from the centre.
            double rand = Math.Sqrt((double)point.X * point.X + (double)point.Y * point.Y) * 10.0 - getKaliberSize(kaliber) / 2;
            if (rand > scheibe.Ringe[scheibe.LetzterRing] / 2)
                return 0;
            double wert = 10.0 + (scheibe.Ringe[10] / 2 - rand) / getDistance(target);
            // The small margin keeps a value on a tenth boundary from falling a tenth short.
            double zehntel = Math.Floor(wert * 10.0 + 1e-6);
            return Math.Min(zehntel, 109) / 10.0;
        }

        /// <summary>
        /// Zahl aus Text mit Komma oder Punkt als Dezimaltrennzeichen, whatever the culture (the
        /// target systems' files, the game dialogs' labels); text that is no number gives 0.
        /// </summary>
        public double ConvertToDouble(string value)
        {
            double result;
            double.TryParse(value?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }
        #endregion Schusswert

        #region Zehntelspiel
        /// <summary>
        /// Die Zehntelwerte für das Zehntelspiel: ten values, one per shot of each ten, that add up
        /// to sum. From the given values on, each next value is a tenth higher; what is missing
        /// to sum is added a tenth per value from the highest down (or taken from the lowest up).
        /// Then spreadUp tenths move from the lowest value to the highest and spreadDown tenths
        /// from the second lowest to the second highest, so each game differs; no value passes
        /// 10.9.
        /// </summary>
        public List<double> CalcShotValues(List<double> values, double sum, int spreadUp, int spreadDown)
        {
            var tenths = values.Select(n => (int)Math.Round(n * 10)).ToList();
            while (tenths.Count < 10)
                tenths.Add(tenths[tenths.Count - 1] + 1);
            tenths.Sort();

            int rest = (int)Math.Round(sum * 10) - tenths.Sum();
            for (int i = 0; rest != 0 && i < 10 * 110; i++)
            {
                int index = rest > 0 ? 9 - i % 10 : i % 10;
                int next = tenths[index] + Math.Sign(rest);
                if (next < 0 || next > 109)
                    continue;
                tenths[index] = next;
                rest -= Math.Sign(rest);
            }

            tenths.Sort();
            MoveTenths(tenths, 0, 9, spreadUp);
            MoveTenths(tenths, 1, 8, spreadDown);
            return tenths.OrderBy(n => n).Select(n => n / 10.0).ToList();
        }

        private static void MoveTenths(List<int> tenths, int from, int to, int count)
        {
            for (int i = 0; i < count && tenths[from] > 0 && tenths[to] < 109; i++)
            {
                tenths[from]--;
                tenths[to]++;
            }
        }
        #endregion Zehntelspiel

        #region Messwerte
        /// <summary>
        /// Die Messwerte eines Schusses aus seinem Trace. shot is the trace's scored entry; trace
        /// positions are in mm, their times mark the phases around the shot time (settings of the
        /// configuration): phase 1 (approach) before SecondsBeforeShot, phase 2 the
        /// SecondsBeforeShot seconds before the shot (and its last MillisecondsBeforeShot ms),
        /// phase 3 from SecondsAfterShotMin to SecondsAfterShotMax ms after it. Points and middle
        /// points are moved by the shot's correction onto the target system's hit, as the views draw
        /// them.
        /// </summary>
        private void CalcMeasureValues(ElementTrace shot, List<ElementTrace> trace, double phase2TtShotValue)
        {
            var cfg = ConfigurationProvider.ActualConfig;
            var target = TargetProvider.ActualTargetType;
            var kaliber = TargetProvider.ActualKaliber;
            DateTime t0 = shot.Time;

            // Same correction as the hold areas of ViewDiffControl.
            double kx = 0, ky = 0;
            if (shot.AnlagenShot != null)
            {
                kx = cfg.IsAutomaticCorrection ? shot.AnlagenShot.X - shot.X : shot.AnlagenShot.ManualCorrection[0];
                ky = cfg.IsAutomaticCorrection ? shot.AnlagenShot.Y - shot.Y : shot.AnlagenShot.ManualCorrection[1];
            }
            var schuss = new ConvexhullPoint(shot.X + kx, shot.Y + ky);

            var before = trace.Where(n => n != shot && n.Time < t0).OrderBy(n => n.Time).ToList();
            var phase1 = before.Where(n => n.Time < t0.AddSeconds(-cfg.SecondsBeforeShot)).ToList();
            var phase2 = before.Where(n => n.Time >= t0.AddSeconds(-cfg.SecondsBeforeShot)).ToList();
            var phase2Ms = before.Where(n => n.Time >= t0.AddMilliseconds(-cfg.MillisecondsBeforeShot)).ToList();
            var deep = before.Where(n => n.Time >= t0.AddSeconds(-cfg.DeepPointBeforeShot) && n.Time < t0.AddSeconds(-cfg.SecondsBeforeShot)).ToList();
            var phase3 = trace.Where(n => n != shot && n.Time >= t0.AddMilliseconds(cfg.SecondsAfterShotMin) && n.Time <= t0.AddMilliseconds(cfg.SecondsAfterShotMax)).ToList();
            Func<ElementTrace, ConvexhullPoint> korrigiert = n => new ConvexhullPoint(n.X + kx, n.Y + ky);

            #region Phase 1: Gerade (least squares line of the approach)
            shot.Phase1Speed = 0;
            shot.Phase1Winkel = 0;
            shot.Phase1Pendelwert = 0;
            shot.Phase1PendelwertFromShot = 0;
            shot.Phase1GeradeStart = shot.Phase1GeradeEnd = null;
            shot.Phase1GeradeStartFromShot = shot.Phase1GeradeEndFromShot = null;
            if (phase1.Count >= 2)
            {
                var p = phase1.Select(korrigiert).ToList();
                double mx = p.Average(n => n.x), my = p.Average(n => n.y);
                double sxx = p.Sum(n => (n.x - mx) * (n.x - mx));
                double syy = p.Sum(n => (n.y - my) * (n.y - my));
                double sxy = p.Sum(n => (n.x - mx) * (n.y - my));
                // Direction of the line that has the least sum of squared distances to the points.
                double theta = 0.5 * Math.Atan2(2 * sxy, sxx - syy);
                double dx = Math.Cos(theta), dy = Math.Sin(theta);
                double s1 = (p[0].x - mx) * dx + (p[0].y - my) * dy;
                double s2 = (p[p.Count - 1].x - mx) * dx + (p[p.Count - 1].y - my) * dy;
                shot.Phase1GeradeStart = new ConvexhullPoint(mx + s1 * dx, my + s1 * dy);
                shot.Phase1GeradeEnd = new ConvexhullPoint(mx + s2 * dx, my + s2 * dy);
                shot.Phase1Pendelwert = Math.Sqrt(p.Average(n => Sqr((n.x - mx) * dy - (n.y - my) * dx)));

                double vx = shot.Phase1GeradeEnd.x - shot.Phase1GeradeStart.x;
                double vy = shot.Phase1GeradeEnd.y - shot.Phase1GeradeStart.y;
                // Degrees counter-clockwise from the right, with y turned up as the shooter sees it.
                double winkel = Math.Atan2(-vy, vx) * 180 / Math.PI;
                shot.Phase1Winkel = winkel < 0 ? winkel + 360 : winkel;
                double sekunden = phase1[phase1.Count - 1].Time.Subtract(phase1[0].Time).TotalSeconds;
                shot.Phase1Speed = sekunden > 0 ? Math.Sqrt(vx * vx + vy * vy) / sekunden : 0;

                // The same line moved to run through the shot, ending there.
                shot.Phase1GeradeStartFromShot = new ConvexhullPoint(schuss.x - vx, schuss.y - vy);
                shot.Phase1GeradeEndFromShot = new ConvexhullPoint(schuss.x, schuss.y);
                shot.Phase1PendelwertFromShot = Math.Sqrt(p.Average(n => Sqr((n.x - schuss.x) * dy - (n.y - schuss.y) * dx)));
            }
            #endregion

            #region Phase 2 und 3: Halteflächen
            ConvexhullPoint mitte;
            shot.Phase2Halteflaeche = Halteflaeche(phase2.Select(korrigiert).ToList(), out mitte);
            shot.Phase2HalteflaecheMiddlePoint = mitte ?? schuss;
            shot.Phase2Halteflaeche200 = Halteflaeche(phase2Ms.Select(korrigiert).ToList(), out mitte);
            shot.Phase2Halteflaeche200MiddlePoint = mitte ?? schuss;
            shot.Phase2ShotDistance = mitte == null ? 0 : Abstand(mitte, schuss);
            shot.Phase3Halteflaeche = Halteflaeche(phase3.Select(korrigiert).ToList(), out mitte);
            shot.Phase3HalteflaecheMiddlePoint = mitte ?? schuss;
            shot.Phase3ShotDistance = mitte == null ? 0 : Abstand(mitte, schuss);
            #endregion

            #region Phase 2: Weg, Geschwindigkeit, tiefster Punkt, Ruhe
            var weg2 = phase2.Select(korrigiert).Concat(new[] { schuss }).ToList();
            double laenge2 = 0;
            for (int i = 1; i < weg2.Count; i++)
                laenge2 += Abstand(weg2[i - 1], weg2[i]);
            shot.Phase2Speed = phase2.Count > 0 && t0 > phase2[0].Time ? laenge2 / t0.Subtract(phase2[0].Time).TotalSeconds : 0;

            var weg = before.Select(korrigiert).Concat(new[] { schuss }).ToList();
            shot.TraceLength = 0;
            for (int i = 1; i < weg.Count; i++)
                shot.TraceLength += Abstand(weg[i - 1], weg[i]);

            // Positive when the aim was lower (y down) than the shot.
            shot.Phase2DeepPoint = deep.Count > 0 ? deep.Max(n => n.Y) - shot.Y : 0;

            // Share of the phase 2 points whose aim would have scored 10.0 (10.5): around the shot
            // and around the target centre.
            double kaliberRadius = getKaliberSize(kaliber) / 20;
            double r10 = getRadius(10.0, target) + kaliberRadius;
            double r105 = getRadius(10.5, target) + kaliberRadius;
            var p2 = phase2.Select(korrigiert).ToList();
            var null0 = new ConvexhullPoint(0, 0);
            shot.Steadiness10 = Anteil(p2, n => Abstand(n, schuss) <= r10);
            shot.Steadiness105 = Anteil(p2, n => Abstand(n, schuss) <= r105);
            shot.Steadiness10CenterOfTarget = Anteil(p2, n => Abstand(n, null0) <= r10);
            shot.Steadiness105CenterOfTarget = Anteil(p2, n => Abstand(n, null0) <= r105);

            // Seconds before the shot in which the aim scored phase2TtShotValue or more: each
            // point counts until the next one (the last until the shot).
            shot.Phase2TotalTime = 0;
            for (int i = 0; i < before.Count; i++)
            {
                var p = korrigiert(before[i]);
                if (getSchusswert(new PointF((float)p.x, (float)p.y), target, kaliber) >= phase2TtShotValue)
                    shot.Phase2TotalTime += (i + 1 < before.Count ? before[i + 1].Time : t0).Subtract(before[i].Time).TotalSeconds;
            }
            #endregion

            // Teiler: distance of the hit from the centre in 1/100 mm (the target system's hit
            // where it has one, as the views show it).
            double hx = shot.AnlagenShot != null && (shot.AnlagenShot.X != 0 || shot.AnlagenShot.Y != 0) ? shot.AnlagenShot.X : shot.X;
            double hy = shot.AnlagenShot != null && (shot.AnlagenShot.X != 0 || shot.AnlagenShot.Y != 0) ? shot.AnlagenShot.Y : shot.Y;
            shot.Phase2Teiler = Math.Sqrt(hx * hx + hy * hy) * 100;
        }

        /// <summary>
        /// Fläche in mm² of the convex hull around the points; mitte is the mean of the hull's
        /// corners (as ViewDiffControl stores it), null without points.
        /// </summary>
        private static double Halteflaeche(List<ConvexhullPoint> punkte, out ConvexhullPoint mitte)
        {
            mitte = null;
            var verschieden = punkte.GroupBy(n => new { n.x, n.y }).Select(n => n.First()).ToList();
            if (verschieden.Count == 0)
                return 0;
            if (verschieden.Count < 3)
            {
                mitte = new ConvexhullPoint(verschieden.Average(n => n.x), verschieden.Average(n => n.y));
                return 0;
            }
            var huelle = Convexhull.convexhull(verschieden.ToArray());
            mitte = new ConvexhullPoint(huelle.Average(n => n.x), huelle.Average(n => n.y));
            double flaeche = 0;
            for (int i = 0; i < huelle.Length; i++)
            {
                var a = huelle[i];
                var b = huelle[(i + 1) % huelle.Length];
                flaeche += a.x * b.y - b.x * a.y;
            }
            return Math.Abs(flaeche) / 2;
        }

        private static double Anteil(List<ConvexhullPoint> punkte, Func<ConvexhullPoint, bool> bedingung)
        {
            return punkte.Count == 0 ? 0 : 100.0 * punkte.Count(bedingung) / punkte.Count;
        }

        private static double Abstand(ConvexhullPoint a, ConvexhullPoint b)
        {
            return Math.Sqrt(Sqr(a.x - b.x) + Sqr(a.y - b.y));
        }

        private static double Sqr(double value)
        {
            return value * value;
        }
        #endregion Messwerte
    }
}
