using System;
using System.Collections.Generic;
using System.IO;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using LanveRex;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    /// <summary>
    /// The XML export is licensed: FileProvider asks the registration code for the status, which it
    /// computes from the trial file that LicenceManager keeps in the program data folder.
    /// </summary>
    public class FileProviderTests
    {
        [Fact]
        public void XmlExportRunsInTheTrialAndIsRefusedOnceTheTrialIsOver()
        {
            string licenceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), LicenceManager.DIR_NAME);
            string licenceFile = Path.Combine(licenceFolder, "EventMessages.dll");
            string calneLin = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalneLin");
            bool hadCalneLin = Directory.Exists(calneLin);
            Assert.False(Directory.Exists(licenceFolder), "a licence is installed on this machine; the test leaves it alone");
            string dir = Path.Combine(Path.GetTempPath(), "fileprovider-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The installed trial: the folder and file the installer leaves, with the product's
                // trial entry written by LicenceManager.
                Directory.CreateDirectory(licenceFolder);
                File.WriteAllText(licenceFile, "");
                var licences = LicenceManager.getInstance().GetLicenceData();
                licences.Add("ShotAnalyzer01.00.00", new LicenceData { ProduktName = "ShotAnalyzer", ProduktVersion = "01.00.00", Time = DateTime.Now, LastTime = DateTime.Now, MaxTrialDays = 30 });
                LicenceManager.getInstance().WriteLic("ShotAnalyzer", "01.00.00", false, false);

                var logger = new LoggerProvider();
                var configuration = new ConfigurationProvider(Path.Combine(dir, "ShotAnalyzer.cfg"));
                var shotSource = new ShotSourceProvider(logger, configuration, null, null, null, null, null);
                shotSource.Shots.Add(1, new List<ElementTrace> { new ElementTrace { Time = DateTime.Now, X = 1.5, Y = -2.0, Result = 9.8, IsShot = true } });
                var fileProvider = new FileProvider(logger, configuration, null, shotSource, null, null, null, new LanguageProvider(logger, configuration), null);
                var shooter = new Shooter { Vorname = "Anna", Nachname = "Meier" };

                string trialExport = Path.Combine(dir, "trial.xml");
                Assert.True(fileProvider.SaveAsXML(trialExport, shooter, true));
                Assert.Contains("<Shooter Name=\"Anna Meier\" />", File.ReadAllText(trialExport));

                // The trial ran out: the same export is refused (with a message box, which headless
                // Mono cannot open) and writes nothing.
                licences["ShotAnalyzer01.00.00"].Time = DateTime.Now.AddDays(-31);
                LicenceManager.getInstance().WriteLic("ShotAnalyzer", "01.00.00", false, false);
                string expiredExport = Path.Combine(dir, "expired.xml");
                bool? saved = null;
                try { saved = fileProvider.SaveAsXML(expiredExport, shooter, true); }
                catch (TypeInitializationException) { }
                Assert.NotEqual(true, saved);
                Assert.False(File.Exists(expiredExport));
                Assert.Equal(EnumStatus.TrialOver, RegistrationManager.StatusRegistration("ShotAnalyzer", "01.00.00"));
            }
            finally
            {
                Directory.Delete(dir, true);
                if (Directory.Exists(licenceFolder)) Directory.Delete(licenceFolder, true);
                if (!hadCalneLin && Directory.Exists(calneLin)) Directory.Delete(calneLin, true);
            }
        }
    }
}
