using System;
using System.IO;
using System.Linq;
using Autofac;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace ShotAnalyzer.Tests
{
    /// <summary>
    /// File → Open of an .elridex session (MainWindow.LoadFile: FileProvider.LoadFile): SaveShotProvider.Load
    /// runs ElridexConverter.exe from beside the BLL assembly, which the program's reference to 010 puts there.
    /// </summary>
    public class OpenElridexFileTests
    {
        [Fact]
        public void ElridexSessionOpensWithShooterAndShots()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "Anna.elridex");
                File.WriteAllLines(file, new[]
                {
                    "Shooter Anna Beispiel", "Event AR10 4.5 10", "Match",
                    "Shot 2024-03-05T14:31:00.000 10.6 0.6 0.8", "Shot 2024-03-05T14:31:40.000 9.2 -1.4 1.4",
                });
                var builder = new ContainerBuilder();
                Bootstrap.Configure(builder);
                // loading writes a setting of the file into the configuration: the test's own
                builder.RegisterInstance(new ConfigurationProvider(Path.Combine(dir, "ShotAnalyzer.cfg")));
                using (IContainer container = builder.Build())
                {
                    var files = container.Resolve<FileProvider>();
                    files.FileName = file;

                    Assert.True(files.LoadFile());
                    Assert.Equal("Anna Beispiel", files.Shooter.Vorname);
                    Assert.Equal(new[] { 10.6, 9.2 }, container.Resolve<ShotSourceProvider>().Shots.Values.Select(n => n.Single(m => m.IsShot).Result).ToArray());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
