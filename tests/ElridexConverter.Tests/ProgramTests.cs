using System;
using System.IO;
using System.Linq;
using Autofac;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.ElridexConverter.Tests
{
    // ElridexConverter.exe /f:<.elridex> /o:<.dps> as a user runs it (its Main), with the ElridexPlugIn
    // stand-in beside it; the output is loaded by the program's SaveShotProvider.
    public class ProgramTests
    {
        private static int Run(params string[] args)
        {
            try
            {
                typeof(ElridexConverter).Assembly.EntryPoint.Invoke(null, new object[] { args });
                return Environment.ExitCode;
            }
            finally
            {
                Environment.ExitCode = 0;
            }
        }

        [Theory]
        [InlineData("AR10", Target.Luftgewehr10m)]
        [InlineData("SBR50", Target.Kleinkaliber50m)]
        public void SessionConvertsToShotFile(string discipline, Target target)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string source = Path.Combine(dir, "Anna.elridex");
                File.WriteAllLines(source, new[]
                {
                    "Shooter Anna Beispiel",
                    "Event " + discipline + " 4.5 10",
                    "Sighting",
                    "Shot 2024-03-05T14:30:10.000 9.8 2.1 -2.2",
                    "Aim -70 9 9", "Aim -1.5 6.0 5.0", "Aim -1.0 4.1 3.2", "Aim -0.5 2.9 -0.8", "Aim 0.2 3.5 -4.0",
                    "Match",
                    "Shot 2024-03-05T14:31:00.000 10.6 0.6 0.8",
                    "Aim -0.4 0.9 1.1",
                    "Shot 2024-03-05T14:31:40.000 10.2 -1.4 1.4",
                });
                string output = Path.Combine(dir, "Converted.dps");

                Assert.Equal(0, Run("/f:" + source, "/o:" + output));

                var builder = new ContainerBuilder();
                Bootstrap.Configure(builder);
                // loading writes a setting of the file into the configuration: the test's own
                builder.RegisterInstance(new ConfigurationProvider(Path.Combine(dir, "ShotAnalyzer.cfg")));
                using (IContainer container = builder.Build())
                {
                    var saver = container.Resolve<SaveShotProvider>();
                    var shooter = new Shooter();
                    LoadResults res = saver.Load(output, ref shooter);

                    Assert.Equal("Anna Beispiel", shooter.Vorname);
                    Assert.Equal(target, saver.TargetTyp);
                    // sighting shots first, then the match shots, numbered on
                    Assert.Equal(new[] { 1, 2, 3 }, res.Shots.Keys.ToArray());
                    Assert.Equal(new[] { 9.8, 10.6, 10.2 }, res.Shots.Values.Select(n => n.Single(m => m.IsShot).Result).ToArray());
                    Assert.Equal(new[] { false, true, true }, res.Shots.Values.Select(n => n.Single(m => m.IsShot).IsMatch).ToArray());

                    // the trace from 60 s before the shot on, the hit at the shot's time
                    DateTime shotTime = new DateTime(2024, 3, 5, 14, 30, 10);
                    Assert.Equal(new[] { "-1500 6 5", "-1000 4.1 3.2", "-500 2.9 -0.8", "0 2.1 -2.2", "200 3.5 -4" },
                        res.Shots[1].Select(n => FormattableString.Invariant($"{(n.Time - shotTime).TotalMilliseconds} {n.X} {n.Y}")).ToArray());
                    Assert.Equal(new[] { "-400 0.9 1.1", "0 0.6 0.8" },
                        res.Shots[2].Select(n => FormattableString.Invariant($"{(n.Time - shotTime.AddSeconds(50)).TotalMilliseconds} {n.X} {n.Y}")).ToArray());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ExitCodes()
        {
            string source = Path.GetTempFileName();
            try
            {
                Assert.Equal(-1, Run());
                Assert.Equal(-33, Run("/f:" + source + ".missing", "/o:out.dps"));
                Assert.Equal(-33, Run("/o:out.dps"));
                Assert.Equal(-34, Run("/f:" + source));
            }
            finally
            {
                File.Delete(source);
            }
        }
    }
}
