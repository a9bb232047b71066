using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.Core;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BE.Tests
{
    public class BusinessEntityTests
    {
        // The settings file: ConfigurationProvider writes and reads ShotAnalyzer.cfg this way.
        [Fact]
        public void ConfigurationSurvivesTheSettingsFile()
        {
            var cfg = new Configuration();
            cfg.SetDefault();
            cfg.TargetTyp = Target.Issfkal300;
            cfg.BaseBeforShotLineColor = Color.FromArgb(255, 0, 255, 0);
            cfg.MeytonIps = new List<string> { "127.0.0.1" };

            var writer = new StringWriter();
            Serializer.CreateDefaultXmlSerializer(typeof(Configuration)).Serialize(writer, cfg);
            var back = (Configuration)Serializer.CreateDefaultXmlSerializer(typeof(Configuration)).Deserialize(new StringReader(writer.ToString()));
            back.ExtendProperties();

            Assert.Contains("<TargetTyp>Issfkal300</TargetTyp>", writer.ToString());
            Assert.Equal(Target.Issfkal300, back.TargetTyp);
            Assert.Equal(cfg.BaseBeforShotLineColor.ToArgb(), back.BaseBeforShotLineColor.ToArgb());
            Assert.Equal(new[] { "127.0.0.1" }, back.MeytonIps);
            Assert.Equal(cfg.Language, back.Language);
        }

        // A settings file from before 110 names its single ESA lane in ESALine; the upgrade keeps it.
        [Fact]
        public void UpgradeKeepsTheEsaLane()
        {
            var cfg = new Configuration { Version = 109, ESADirectory = "esa", ESALine = 3 };
            cfg.ExtendProperties();
            Assert.Equal(3, cfg.ESALaneNbrs.Single().LaneNbr);
        }

        // The shooter list file and the final's ranges: binary (shooters) and XML (final config).
        [Fact]
        public void ShooterAndFinalRangesSurviveTheirFiles()
        {
            var shooter = new Shooter { Vorname = "Anna", Nachname = "Muster", HoldingAreaTargetType = Target.Kleinkaliber50m };
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new List<Shooter> { shooter });
            stream.Position = 0;
            var list = (List<Shooter>)new BinaryFormatter().Deserialize(stream);
            Assert.Equal("Muster", list.Single().Nachname);
            Assert.Equal(Target.Kleinkaliber50m, list.Single().HoldingAreaTargetType);

            var final = new FinalGameConfig();
            final.RangeDatas.Add(new RangeData { RangeNbr = "3", TargetNumber = FinalRanges.Range3 });
            var writer = new StringWriter();
            Serializer.CreateDefaultXmlSerializer(typeof(FinalGameConfig)).Serialize(writer, final);
            var back = (FinalGameConfig)Serializer.CreateDefaultXmlSerializer(typeof(FinalGameConfig)).Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(FinalRanges.Range3, back.RangeDatas.Single().TargetNumber);
        }

        // The final's table: total plus the last shot-off with shots, in tenths.
        [Fact]
        public void ShotOffTotalAddsTheLastShotOffWithShots()
        {
            var range = new RangeData { Total = 100.3 };
            Assert.Equal(100.3, range.ShotOffTotal);

            range.ShotOffs[0].Count = 1;
            range.ShotOffs[0].Total = 10.2;
            range.ShotOffs[1].Count = 1;
            range.ShotOffs[1].Total = 9.8;
            Assert.Equal(110.1, range.ShotOffTotal);
        }

        // The lane lists of the settings window: a lane kept without its folder shows the number.
        [Fact]
        public void LaneWithoutPathShowsItsNumber()
        {
            Assert.Equal("3", new LaneConfig { LaneNbr = 3, WithoutPath = true }.ToString());
        }

        // The spread and holding-area views average the hull corners of the shots.
        [Fact]
        public void ConvexhullKeepsOnlyTheCorners()
        {
            var points = new[]
            {
                new ConvexhullPoint(0, 0), new ConvexhullPoint(4, 0), new ConvexhullPoint(1, 1),
                new ConvexhullPoint(4, 4), new ConvexhullPoint(2, 0), new ConvexhullPoint(0, 4),
                new ConvexhullPoint(3, 2)
            };
            var hull = Convexhull.Convexhull.convexhull(points);
            Assert.Equal(new[] { "(0, 0)", "(0, 4)", "(4, 0)", "(4, 4)" }, hull.Select(p => p.ToString()).OrderBy(s => s));

            Assert.Single(Convexhull.Convexhull.convexhull(new[] { new ConvexhullPoint(1, 2), new ConvexhullPoint(5, 2) }).Where(p => p.x == 5));
        }

        // The Elridex WiFi log: one line per packet, '.' decimals whatever the locale, and the power
        // flags from the state bits.
        [Fact]
        public void ElridexLogLinesUseInvariantNumbersAndPowerBits()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var data = new ElridexWifiRealTimeData
                {
                    ReceiveTime = new DateTime(2020, 4, 7, 10, 11, 12, 345),
                    PackageId = GALVATRA.ShotAnalyzer.BE.Enums.Elridex.ElridexWifiRealTimeDataPackageTypes.PlayResultData,
                    X = 1.5f,
                    Y = -2.25f,
                    Voltage = 3.71,
                    Index = 7
                };
                Assert.StartsWith("10:11:12.345 PT: PlayResultData X: 1.50 Y: -2.25 ", data.ToString());
                Assert.EndsWith("Index: 7", data.ToString());
                Assert.Equal(17, data.CsvLine.Split(';').Length);
                Assert.Contains(";3.7;", data.CsvLine);

                var ev = new ElridexWifiEventData { PowerState = 0x4000 };
                Assert.True(ev.IsCableConnected);
                Assert.False(ev.IsChargingInProcess);
                Assert.False(ev.IsTriggerSensorIsConnectedAndPowered);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
