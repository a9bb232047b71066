using System;
using System.IO;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    public class LanguageProviderTests
    {
        [Fact]
        public void ReadsTheShippedTextsInTheConfiguredLanguage()
        {
            var dir = Path.Combine(Path.GetTempPath(), "lang-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var configurationProvider = new ConfigurationProvider(Path.Combine(dir, "ShotAnalyzer.cfg"));
                var languageProvider = new LanguageProvider(new LoggerProvider(), configurationProvider);

                configurationProvider.ActualConfig.Language = "German";
                Assert.Equal("Speichern", languageProvider.GetText("Text115"));
                configurationProvider.ActualConfig.Language = "English";
                Assert.Equal("Save", languageProvider.GetText("Text115"));
                Assert.Equal("Please select a lane.\n", languageProvider.GetText("Text323"));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
