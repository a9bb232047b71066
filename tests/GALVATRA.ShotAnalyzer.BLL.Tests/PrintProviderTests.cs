using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    /// <summary>
    /// Print/PrintPreview sort the shots into match and practice series and hand the pages to
    /// printDoc_PrintPage behind a WinForms dialog. Under Mono the page header (PrintHeader, its
    /// diary icons are WPF BitmapImages) and the statistics page (WPF brushes) cannot run: Mono has
    /// no PresentationCore. The test sets the state Print sets and draws the first page as
    /// printDoc_PrintPage does without PrintHeader: the series block with its header, target
    /// picture and shot values (PrintShotsEx), then the footer.
    /// </summary>
    public class PrintProviderTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void ShotsPage_HasSeriesHeaderTargetPictureAndShotValues()
        {
            var printProvider = NewPrinter(out var calc, out _);

            // three match shots, each the last point of its aiming trace
            var start = new DateTime(2024, 5, 4, 10, 0, 0);
            var match = new List<List<ElementTrace>>();
            var positions = new[] { new PointF(0.1f, -0.2f), new PointF(0.9f, 0.4f), new PointF(-1.6f, 1.1f) };
            for (int i = 0; i < positions.Length; i++)
            {
                var time = start.AddSeconds(40 * i);
                var result = calc.getSchusswert(positions[i], Target.Luftgewehr10m, Kaliber.Nr45);
                match.Add(new List<ElementTrace>
                {
                    new ElementTrace(time.AddSeconds(-1), 3, 3, Color.Green, false, -1) { IsMatch = true },
                    new ElementTrace(time, positions[i].X, positions[i].Y, Color.Red, false, result) { IsMatch = true },
                });
            }

            var type = typeof(PrintProvider);
            ((List<List<ElementTrace>>)type.GetField("Wettkampf", Private).GetValue(printProvider)).AddRange(match);

            using (var page = new Bitmap(850, 1100))
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                var e = new PrintPageEventArgs(g, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
                type.GetMethod("PrintShotsEx", Private).Invoke(printProvider, new object[] { e });
                type.GetMethod("PrintFooter", Private).Invoke(printProvider, new object[] { e });

                // the statistics page follows (PrintStatistik is on by default)
                Assert.True(e.HasMorePages);
                Assert.True(Ink(page, 50, 90, 100, 15) > 0, "series header label");
                Assert.True(Ink(page, 150, 90, 60, 15) > 0, "series total");
                Assert.True(Ink(page, 650, 90, 100, 100) > 1000, "target picture");
                Assert.True(Ink(page, 120, 210, 150, 90) > 500, "shot pictures and values");
                Assert.True(Ink(page, 50, 999, 750, 3) > 700, "footer rule");
            }
        }

        // A session with a single match shot: the recording's start set the practice start, its
        // stop the match start, after that shot. The header's time is measured back to the shot.
        [Fact]
        public void ShotsPage_PrintsWhenTheMatchStartFollowsTheLastShot()
        {
            var printProvider = NewPrinter(out _, out var shotSource);

            var shotTime = new DateTime(2024, 5, 4, 10, 5, 0);
            shotSource.StartProbe = shotTime.AddMinutes(-5);
            shotSource.StartMatch = shotTime.AddMinutes(1);
            var type = typeof(PrintProvider);
            ((List<List<ElementTrace>>)type.GetField("Wettkampf", Private).GetValue(printProvider)).Add(
                new List<ElementTrace> { new ElementTrace(shotTime, 0.5, 0.5, Color.Green, false, 10.7) { IsMatch = true } });

            using (var page = new Bitmap(850, 1100))
            using (var g = Graphics.FromImage(page))
            {
                var e = new PrintPageEventArgs(g, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
                type.GetMethod("PrintShotsEx", Private).Invoke(printProvider, new object[] { e });
                Assert.True(e.HasMorePages);
            }
        }

        // The same three shots printed as a practice row and as a match row: the row's group
        // centre (X, Y and spread, right of its group picture) reads the same.
        [Fact]
        public void ShotsPage_PracticeAndMatchRowsPrintTheSameGroupCentre()
        {
            var pages = new List<Bitmap>();
            foreach (var section in new[] { "Probe", "Wettkampf" })
            {
                var printProvider = NewPrinter(out _, out _);
                var type = typeof(PrintProvider);
                var series = (List<List<ElementTrace>>)type.GetField(section, Private).GetValue(printProvider);
                var start = new DateTime(2024, 5, 4, 10, 0, 0);
                foreach (var y in new[] { 1.0, 2.0, 3.0 })
                    series.Add(new List<ElementTrace> { new ElementTrace(start.AddSeconds(40 * y), 0.5, y, Color.Red, false, 10.1) { IsMatch = section == "Wettkampf" } });

                var page = new Bitmap(850, 1100);
                using (var g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    type.GetMethod("PrintShotsEx", Private).Invoke(printProvider,
                        new object[] { new PrintPageEventArgs(g, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null) });
                }
                pages.Add(page);
            }

            // the row's group picture stands at x 670, its texts right of it
            for (int i = 715; i < 800; i++)
                for (int j = 212; j < 257; j++)
                    Assert.Equal(pages[0].GetPixel(i, j), pages[1].GetPixel(i, j));
        }

        // The printed target picture's click count for a shot: 15 clicks make 1/3 mm a click.
        [Fact]
        public void TargetPicture_CountsClicksOfAFifteenClickSight()
        {
            var cfgFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cfg");
            var log = new LoggerProvider();
            var cfg = new ConfigurationProvider(cfgFile);
            File.Delete(cfgFile);
            var target = new TargetProvider { ActualTargetType = Target.Luftgewehr10m, ActualKaliber = Kaliber.Nr45 };
            var calc = new CalcProvider(log, cfg, target);
            var pictures = new TrefferBildProvider(log, cfg, calc, new SmallestCircleProvider(log, cfg, target));
            cfg.ActualConfig.Klick15er = true;

            var shot = new ElementTrace(new DateTime(2024, 5, 4, 10, 0, 0), 4.2, -1.4, Color.Red, false, 9.5) { IsShot = true };
            pictures.GetTrefferBild(new List<ElementTrace> { shot }, 200, 200, 1, 1, Target.Luftgewehr10m, Kaliber.Nr45, cfg.ActualConfig).Dispose();

            Assert.Equal(new Point(6, 2), pictures.Klicks);
        }

        // A printer for air rifle shots with the state Print sets before the page handler runs.
        private static PrintProvider NewPrinter(out CalcProvider calc, out ShotSourceProvider shotSource)
        {
            var cfgFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cfg");
            var log = new LoggerProvider();
            var cfg = new ConfigurationProvider(cfgFile);
            File.Delete(cfgFile);
            var target = new TargetProvider { ActualTargetType = Target.Luftgewehr10m, ActualKaliber = Kaliber.Nr45 };
            calc = new CalcProvider(log, cfg, target);
            var circle = new SmallestCircleProvider(log, cfg, target);
            var lang = new LanguageProvider(log, cfg);
            shotSource = new ShotSourceProvider(log, cfg, null, calc, null, target, null);
            var printProvider = new PrintProvider(log, cfg, lang, shotSource, target, new DiaryProvider(log, cfg), calc,
                new TrefferBildProvider(log, cfg, calc, circle), circle, new DisziplinProvider(log, cfg, lang));
            var type = typeof(PrintProvider);
            type.GetField("mCfg", Private).SetValue(printProvider, cfg.ActualConfig);
            type.GetField("mTargetTyp", Private).SetValue(printProvider, Target.Luftgewehr10m);
            type.GetField("mKaliber", Private).SetValue(printProvider, Kaliber.Nr45);
            return printProvider;
        }

        private static int Ink(Bitmap page, int x, int y, int width, int height)
        {
            int count = 0;
            for (int i = x; i < x + width; i++)
                for (int j = y; j < y + height; j++)
                    if (page.GetPixel(i, j).GetBrightness() < 0.9f)
                        count++;
            return count;
        }
    }
}
