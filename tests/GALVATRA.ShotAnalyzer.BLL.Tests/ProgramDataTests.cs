using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    /// <summary>
    /// The files the providers keep in the machine's program data folder (ShotAnalyzer\ under
    /// CommonApplicationData). A file that is there already is put back afterwards.
    /// </summary>
    public class ProgramDataTests
    {
        internal static void WithProgramDataFiles(Action test, params string[] names)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ShotAnalyzer");
            Directory.CreateDirectory(dir);
            var kept = names.Select(n => Path.Combine(dir, n)).Where(File.Exists).ToDictionary(n => n, File.ReadAllBytes);
            try
            {
                test();
            }
            finally
            {
                foreach (string name in names.Select(n => Path.Combine(dir, n)))
                {
                    if (kept.ContainsKey(name))
                        File.WriteAllBytes(name, kept[name]);
                    else
                        File.Delete(name);
                }
            }
        }

        // A settings file that cannot be read, cut off say, leaves the default settings, not none.
        [Fact]
        public void UnreadableSettingsFileGivesTheDefaults()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cfg");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Configuration>\r\n  <TargetTyp>");
            try
            {
                var configuration = new ConfigurationProvider(file);
                Assert.NotNull(configuration.ActualConfig);
                Assert.Equal("English", configuration.ActualConfig.Language);
            }
            finally { File.Delete(file); }
        }

        // The shooter list (shooter dialog, FileProvider after loading a file): the added shooter
        // is selected, a second add of the same name adds nothing, and the list comes back.
        [Fact]
        public void ShooterListSurvivesTheProgramDataFile()
        {
            WithProgramDataFiles(() =>
            {
                var shooters = new ShooterProvider(new LoggerProvider(), null);
                shooters.AddShooter(new Shooter { Vorname = "Anna", Nachname = "Meier", Verein = "SV Nord" });
                shooters.AddShooter(new Shooter { Vorname = "Ben", Nachname = "Kurz" });
                shooters.AddShooter(new Shooter { Vorname = "Anna", Nachname = "Meier", Verein = "SV Nord" });
                Assert.True(shooters.SaveShooterList());

                var again = new ShooterProvider(new LoggerProvider(), null);
                Assert.True(again.LoadShooterList());
                Assert.Equal(new[] { "Anna Meier SV Nord", "Ben Kurz" }, again.ShooterListe.Select(n => n.ToString()).ToArray());
                Assert.Equal("Anna Meier SV Nord", again.CurrentShooter.ToString());
            }, "ShooterList.dat");
        }

        // The games' high scores: saved, loaded by a new provider; the pyramid game merges two
        // entries of the same level on loading, an older tennis file gets the computer player.
        [Fact]
        public void HighScoresSurviveTheProgramDataFiles()
        {
            WithProgramDataFiles(() =>
            {
                var pyramid = new PyramidGameProvider(new LoggerProvider(), null);
                pyramid.ActualConfig.HighScoreList.Add(new PyramidGameHighScore { MinValue = 10.2, Shooter = { new PyramidGameHighScoreShooter { Name = "Anna", Score = 98.5 } } });
                pyramid.ActualConfig.HighScoreList.Add(new PyramidGameHighScore { MinValue = 10.2, Shooter = { new PyramidGameHighScoreShooter { Name = "Ben", Score = 90 } } });
                pyramid.ActualConfig.HighScoreList.Add(new PyramidGameHighScore { MinValue = 10.2, IsRevert = true });
                Assert.True(pyramid.SaveHighScore());

                var fallDown = new FallDownGameProvider(new LoggerProvider(), null) { ActualConfig = new FallDownGameConfig { BorderValue = 9.5 } };
                fallDown.ActualConfig.HighScoreList.Add(new FallDownGameHighScore { BorderValue = 9.5, ShotCount = 20 });
                Assert.True(fallDown.SaveHighScore());

                var tennis = new TennisGameProvider(new LoggerProvider(), null, null, null, null);
                tennis.ActualConfig = new TennisGameConfig { Version = TennisGameConfig.Version100, HighScoreList = new List<TennisGameHighScore> { new TennisGameHighScore { Name = "Anna", Score = 6 } } };
                Assert.True(tennis.SaveHighScore());

                var pyramidBack = new PyramidGameProvider(new LoggerProvider(), null);
                Assert.True(pyramidBack.LoadHighScore());
                Assert.Equal(2, pyramidBack.ActualConfig.HighScoreList.Count);
                Assert.Equal(new[] { "Anna", "Ben" }, pyramidBack.ActualConfig.HighScoreList[0].Shooter.Select(n => n.Name).ToArray());

                var fallDownBack = new FallDownGameProvider(new LoggerProvider(), null);
                Assert.True(fallDownBack.LoadHighScore());
                Assert.Equal(20, fallDownBack.ActualConfig.HighScoreList.Single().ShotCount);

                var tennisBack = new TennisGameProvider(new LoggerProvider(), null, null, null, null);
                Assert.True(tennisBack.LoadHighScore());
                Assert.Equal("Anna", tennisBack.ActualConfig.HighScoreList.Single().Name);
                Assert.True(tennisBack.ActualConfig.IsComputer);
                Assert.Equal(TennisGameConfig.ActualVersion, tennisBack.ActualConfig.Version);
            }, "PyramidGame.cfg", "FallDownGame.cfg", "TennisGame.cfg");
        }
    }
}
