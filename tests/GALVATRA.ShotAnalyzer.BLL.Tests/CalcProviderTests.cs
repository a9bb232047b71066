using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    /// <summary>
    /// Scoring as every job reads it: positions in mm from the centre, ring values with tenths.
    /// Expected values from the ISSF ring dimensions: a hole of calibre c (mm) at distance r scores
    /// ring n when its edge reaches ring n's line, r - c/2 &lt;= R(n).
    /// </summary>
    public class CalcProviderTests
    {
        private readonly CalcProvider calc = new CalcProvider(null, null, new TargetProvider());

        [Theory]
        // Centre: 10 + (R10 + c/2) / spacing = 10 + (0.25 + 2.25) / 2.5 = 11 on the air rifle target,
        // 10 + (5.2 + 2.8) / 8 = 11 on the 50 m rifle target: both capped at 10.9.
        [InlineData(Target.Luftgewehr10m, Kaliber.Nr45, 0, 0, 10.9)]
        [InlineData(Target.Kleinkaliber50m, Kaliber.Nr56, 0, 0, 10.9)]
        // Air rifle, 4.5 mm: ring 9 has radius 0.25 + 2.5 = 2.75, touched up to r = 2.75 + 2.25 = 5.0
        // (a point at (3, 4) lies exactly there); tenths are cut: r = 3.75 gives 10 - 1.25 / 2.5 = 9.5.
        [InlineData(Target.Luftgewehr10m, Kaliber.Nr45, 4.99, 0, 9.0)]
        [InlineData(Target.Luftgewehr10m, Kaliber.Nr45, 3, 4, 9.0)]
        [InlineData(Target.Luftgewehr10m, Kaliber.Nr45, 0, -5.01, 8.9)]
        [InlineData(Target.Luftgewehr10m, Kaliber.Nr45, 3.75, 0, 9.5)]
        // Ring 1 (45.5 mm): r = 22.75 + 2.25 = 25.0 still scores 1.0, beyond it is a miss.
        [InlineData(Target.Luftgewehr10m, Kaliber.Nr45, 24.99, 0, 1.0)]
        [InlineData(Target.Luftgewehr10m, Kaliber.Nr45, 25.01, 0, 0)]
        // 50 m rifle, 5.6 mm: ten 10.4 mm, r = 5.2 + 2.8 = 8.0; ring 1 154.4 mm, r = 77.2 + 2.8 = 80.0.
        [InlineData(Target.Kleinkaliber50m, Kaliber.Nr56, 7.99, 0, 10.0)]
        [InlineData(Target.Kleinkaliber50m, Kaliber.Nr56, 8.01, 0, 9.9)]
        [InlineData(Target.Kleinkaliber50m, Kaliber.Nr56, 0, 80.01, 0)]
        // The same target with 4.5 mm: the ten is touched up to 5.2 + 2.25 = 7.45 only.
        [InlineData(Target.Kleinkaliber50m, Kaliber.Nr45, 7.44, 0, 10.0)]
        [InlineData(Target.Kleinkaliber50m, Kaliber.Nr45, 7.46, 0, 9.9)]
        // ISSF 300 m (no table): ten 100 mm, 7.8 mm hole: r = 50 + 3.9 = 53.9.
        [InlineData(Target.Issfkal300, Kaliber.Nr777, 53.89, 0, 10.0)]
        [InlineData(Target.Issfkal300, Kaliber.Nr777, 53.91, 0, 9.9)]
        // 25 m rapid fire: ring 5 (500 mm) is the last that scores: r = 250 + 2.25.
        [InlineData(Target.Pistole25m5Ringe, Kaliber.Nr45, 252.2, 0, 5.0)]
        [InlineData(Target.Pistole25m5Ringe, Kaliber.Nr45, 252.3, 0, 0)]
        public void ScoresTheRingTheHoleTouches(Target target, Kaliber kaliber, float x, float y, double expected)
        {
            Assert.Equal(expected, calc.getSchusswert(new PointF(x, y), target, kaliber));
        }

        // getRadius (mm, the hole's edge) plus half the calibre (getKaliberSize in 1/10 mm / 20) is
        // where the ring value begins, as the audio feedback area draws it.
        [Theory]
        [InlineData(Target.Luftgewehr10m, Kaliber.Nr45, 8.0)]
        [InlineData(Target.Luftpistole10m, Kaliber.Nr45, 10.5)]
        [InlineData(Target.Kleinkaliber50m, Kaliber.Nr56, 9.3)]
        public void RadiusOfARingValueScoresThatValue(Target target, Kaliber kaliber, double ring)
        {
            double r = calc.getRadius(ring, target) + calc.getKaliberSize(kaliber) / 20 - 0.001;
            Assert.Equal(ring, calc.getSchusswert(new PointF((float)r, 0), target, kaliber));
        }

        // The black in mm, and the first ring drawn black (TargetControl: getFirstBlackNumberTargetSize
        // * 10 / 2 >= getMaxRadius(i) / 2): air rifle black 30.5 = ring 4; air pistol 59.5 = ring 7;
        // 50 m rifle black 112.4 lies between ring 4 (106.4) and ring 3 (122.4); pistol 200 = ring 7.
        [Theory]
        [InlineData(Target.Luftgewehr10m, 30.5, 4)]
        [InlineData(Target.Luftpistole10m, 59.5, 7)]
        [InlineData(Target.Kleinkaliber50m, 112.4, 4)]
        [InlineData(Target.Pistole25m, 200, 7)]
        public void BlackArea(Target target, double blackMm, int firstBlackRing)
        {
            Assert.Equal(blackMm, calc.getBlackTargetSize(target));
            int first = Enumerable.Range(1, 10).First(i => calc.getFirstBlackNumberTargetSize(target) * 10 / 2 >= calc.getMaxRadius(i, target) / 2);
            Assert.Equal(firstBlackRing, first);
        }

        // Disag result files ("10,4", "-1,23"), labels written in the current culture, ESA parts,
        // and empty or wrong input of the game dialogs (checked against 0).
        [Theory]
        [InlineData("10,4", 10.4)]
        [InlineData("-1,23", -1.23)]
        [InlineData("9.8", 9.8)]
        [InlineData("25\r", 25)]
        [InlineData("", 0)]
        [InlineData("abc", 0)]
        public void ConvertToDoubleReadsCommaAndPoint(string text, double expected)
        {
            Assert.Equal(expected, calc.ConvertToDouble(text));
        }

        // Tenths game with the defaults 400 rings in 40 shots: ten values from 9.5 that make 100.
        [Theory]
        [InlineData(0, 0)]
        [InlineData(2, 1)]
        public void TenthsGameValuesAddUpToTheBorder(int up, int down)
        {
            var values = calc.CalcShotValues(new List<double> { 9.5 }, 100, up, down);
            Assert.Equal(10, values.Count);
            Assert.Equal(1000, values.Sum(n => (int)System.Math.Round(n * 10)));
            Assert.True(values.Max() <= 10.9);
        }

        // The series spread: two shots 10 mm apart and one between them lie in the circle of
        // 5 mm radius around the middle of the two.
        [Fact]
        public void SpreadCircleOfTwoOppositeShots()
        {
            var middle = new ConvexhullPoint(0, 0);
            double radius = 0;
            var shots = new List<ConvexhullPoint> { new ConvexhullPoint(0, 0), new ConvexhullPoint(10, 0), new ConvexhullPoint(5, 1) };
            new SmallestCircleProvider(null, null, new TargetProvider()).Calc(shots, ref middle, ref radius);
            Assert.Equal(5, radius, 6);
            Assert.Equal(5, middle.x, 6);
            Assert.Equal(0, middle.y, 6);
        }

        // A recorded trace and the target system's hit merged by the shot source, as a recording
        // ends: the trace is cut at its gaps, the approach runs straight down (270 degrees), the aim
        // holds a 2 x 2 mm square in the second before the shot and a 1 x 1 mm square 0.3 to 1 s
        // after it; the hit 1 mm right of the trace's shot moves the areas by 1 mm, its Teiler is
        // 1.5 mm = 150.
        [Fact]
        public void RecordedShotGetsItsMeasureValues()
        {
            var logger = new LoggerProvider();
            var configuration = new ConfigurationProvider(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cfg"));
            var targetProvider = new TargetProvider { ActualTargetType = Target.Luftgewehr10m, ActualKaliber = Kaliber.Nr45 };
            var shotSource = new ShotSourceProvider(logger, configuration, new SensorProvider(logger, configuration),
                new CalcProvider(logger, configuration, targetProvider), new WebCamProvider(logger, configuration), targetProvider,
                new ShooterProvider(logger, configuration));

            var t0 = new DateTime(2024, 1, 1, 12, 0, 0);
            var square = new[] { new[] { -1.0, -1 }, new[] { 1.0, -1 }, new[] { 1.0, 1 }, new[] { -1.0, 1 } };
            var trace = new List<ElementTrace> { new ElementTrace(t0.AddSeconds(-3), 9, 9, Color.White, false, ShotValue.NoHit) };
            for (int ms = -1500; ms <= 1200; ms += 20)
            {
                double x = 0, y = (ms + 1000) / 100.0, result = ShotValue.NoHit;
                if (ms >= -1000 && ms < 0)
                {
                    x = square[(ms / 20) & 3][0];
                    y = square[(ms / 20) & 3][1];
                }
                else if (ms == 0)
                {
                    x = 0.5;
                    y = 0;
                    result = 9.9;
                }
                else if (ms > 0)
                {
                    x = 0.5 + square[(ms / 20) & 3][0] / 2;
                    y = square[(ms / 20) & 3][1] / 2;
                }
                trace.Add(new ElementTrace(t0.AddMilliseconds(ms), x, y, Color.White, false, result));
            }
            shotSource.Step1Completed(trace);
            shotSource.Step2Completed(new AnlagenShot { X = 1.5, Y = 0, Result = 9.9, Time = t0 }, "");

            var shot = shotSource.Shots[1].Single(n => n.Result != ShotValue.NoHit);
            Assert.Equal(t0.AddMilliseconds(-1500), shotSource.Shots[1][0].Time);
            Assert.Equal(270, shot.Phase1Winkel, 6);
            Assert.Equal(4, shot.Phase2Halteflaeche, 6);
            Assert.Equal(1, shot.Phase2HalteflaecheMiddlePoint.x, 6);
            Assert.Equal(1, shot.Phase3Halteflaeche, 6);
            Assert.Equal(150, shot.Phase2Teiler, 6);
        }

        // Without a RecordCompleted handler, a target system shot that follows a merged recording
        // waits for its own trace: it is not merged with the last trace once more.
        [Fact]
        public void MergedRecordingIsNotMergedAgain()
        {
            var logger = new LoggerProvider();
            var configuration = new ConfigurationProvider(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cfg"));
            var targetProvider = new TargetProvider { ActualTargetType = Target.Luftgewehr10m, ActualKaliber = Kaliber.Nr45 };
            var shotSource = new ShotSourceProvider(logger, configuration, new SensorProvider(logger, configuration),
                new CalcProvider(logger, configuration, targetProvider), new WebCamProvider(logger, configuration), targetProvider,
                new ShooterProvider(logger, configuration));

            var t0 = new DateTime(2024, 1, 1, 12, 0, 0);
            var trace = new List<ElementTrace>();
            for (int ms = -1000; ms <= 200; ms += 20)
                trace.Add(new ElementTrace(t0.AddMilliseconds(ms), 0, ms / 100.0, Color.White, false, ms == 0 ? 10.9 : ShotValue.NoHit));
            shotSource.Step1Completed(trace);
            shotSource.Step2Completed(new AnlagenShot { X = 0, Y = 0, Result = 10.9, Time = t0 }, "");
            shotSource.Step2Completed(new AnlagenShot { X = 1, Y = 0, Result = 10.5, Time = t0.AddSeconds(30) }, "");

            Assert.Single(shotSource.Shots);
        }

        // A manual entry edited without a placed hit keeps no scored element; the next shot is
        // still added.
        [Fact]
        public void ShotAfterASeriesWithoutScoredElementIsAdded()
        {
            var logger = new LoggerProvider();
            var configuration = new ConfigurationProvider(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cfg"));
            var targetProvider = new TargetProvider { ActualTargetType = Target.Luftgewehr10m, ActualKaliber = Kaliber.Nr45 };
            var shotSource = new ShotSourceProvider(logger, configuration, new SensorProvider(logger, configuration),
                new CalcProvider(logger, configuration, targetProvider), new WebCamProvider(logger, configuration), targetProvider,
                new ShooterProvider(logger, configuration));

            shotSource.AddShot(new AnlagenShot { Result = 9.5, Time = DateTime.Now }, true);
            shotSource.Shots[1][0].Result = ShotValue.NoHit;
            shotSource.AddShot(new AnlagenShot { Result = 10.1, Time = DateTime.Now }, true);

            Assert.Equal(2, shotSource.Shots.Count);
        }
    }
}
