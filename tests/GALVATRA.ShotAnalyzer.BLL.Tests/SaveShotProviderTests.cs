using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    public class SaveShotProviderTests
    {
        // A series saved as .dps (FileProvider.SaveFile/SaveTmpFile, the converter 010) and loaded
        // back (FileProvider.LoadFile, and 001's ShooterService.AddFile from the file's bytes).
        [Fact]
        public void SeriesSurvivesTheShotFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var logger = new LoggerProvider();
                var config = new ConfigurationProvider(Path.Combine(dir, "ShotAnalyzer.cfg"));
                var target = new TargetProvider { ActualTargetType = Target.Luftpistole10m, ActualKaliber = Kaliber.Nr45 };
                var diary = new DiaryProvider(logger, config);
                var saver = new SaveShotProvider(logger, config, target, diary, null, new CalcProvider(logger, config, target));

                DateTime t0 = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Local);
                var shot1 = new List<ElementTrace>
                {
                    new ElementTrace(t0, 12.5, -3.25, Color.Blue, true, -1),
                    new ElementTrace(t0.AddMilliseconds(40), 12.5, -3.25, Color.Blue, true, -1),
                    new ElementTrace(t0.AddMilliseconds(120), 1.2344, 0.5, Color.Blue, true, 10.4) { IsShot = true },
                };
                var shot2 = new List<ElementTrace>
                {
                    new ElementTrace(t0.AddSeconds(50), -2, 2, Color.Blue, true, 8.7) { IsShot = true, IsMatch = true },
                };
                shot2[0].AnlagenShot = new AnlagenShot { Nr = 2, Match = true, X = -2.1, Y = 2.05, Result = 8.6, Time = t0.AddSeconds(51) };
                // a result of 0 is scored again on loading, on the file's target (Luftpistole: 9.7, Luftgewehr: 7)
                var shot3 = new List<ElementTrace> { new ElementTrace(t0.AddSeconds(90), 10, 0, Color.Blue, true, 0) { IsShot = true } };
                var shots = new Dictionary<int, List<ElementTrace>> { { 1, shot1 }, { 2, shot2 }, { 3, shot3 } };
                var diaries = new List<SerieDiaryData> { new SerieDiaryData { BeginShotNbr = 1, EndShotNbr = 2, SightDiameter = "4,2", SightPoly = 3 } };
                var shooter = new Shooter { Vorname = "Anna", Nachname = "Meier", Verein = "SV Nord" };

                saver.TargetTyp = Target.Luftpistole10m;
                string file = Path.Combine(dir, "Anna.dps");
                config.ActualConfig.Diary.Munition = "R10";
                saver.Save(file, shots, shooter, false, diaries, new AnalyseData { Targets = "ruhig", Aim = 4 }, config.ActualConfig.Diary);

                // another target is set when the file is loaded: the file's own comes back
                target.ActualTargetType = Target.Luftgewehr10m;
                saver.TargetTyp = Target.Luftgewehr10m;
                var loaded = new Shooter();
                LoadResults res = saver.Load(file, ref loaded);

                Assert.Equal(new[] { "Anna", "Meier", "SV Nord" }, new[] { loaded.Vorname, loaded.Nachname, loaded.Verein });
                Assert.Equal(Target.Luftpistole10m, target.ActualTargetType);
                Assert.Equal(Target.Luftpistole10m, saver.TargetTyp);
                Assert.False(saver.IsSecurity);
                Assert.Equal(new[] { 1, 2, 3 }, res.Shots.Keys.ToArray());
                Assert.Equal(9.7, res.Shots[3].Single().Result);

                // the repeated point is dropped, the others keep time, position (3 decimals) and result
                var back1 = res.Shots[1];
                Assert.Equal(2, back1.Count);
                Assert.Equal(t0, back1[0].Time);
                Assert.Equal(t0.AddMilliseconds(120), back1[1].Time);
                Assert.Equal(1.234, back1[1].X);
                Assert.Equal(10.4, back1[1].Result);
                Assert.True(back1[1].IsShot);
                Assert.False(back1[1].IsMatch);

                var back2 = res.Shots[2].Single();
                Assert.True(back2.IsMatch);
                Assert.Equal(8.7, back2.Result);
                Assert.Equal(8.6, back2.AnlagenShot.Result);
                Assert.Equal(-2.1, back2.AnlagenShot.X);
                Assert.Equal(t0.AddSeconds(51), back2.AnlagenShot.Time);

                Assert.Equal(3, res.Diaries.Single().SightPoly);
                Assert.Equal("4,2", res.Diaries.Single().SightDiameter);
                Assert.Equal("ruhig", res.Analyse.Targets);
                Assert.Equal(4, res.Analyse.Aim);
                Assert.Equal("R10", res.CommonDiaryDatas.Munition);

                // 001 hands in the file's bytes and its name
                LoadResults fromBytes = saver.Load(File.ReadAllBytes(file), "upload.dps");
                Assert.Equal(new[] { 10.4, 8.7, 9.7 }, fromBytes.Shots.Values.Select(n => n.Single(m => m.IsShot).Result).ToArray());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
