using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Autofac;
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

        // Datei → Speichern, Öffnen, Zusammenführen as the main window calls them, in the container of
        // 012's App (Save gets what SaveFile and SaveSingleFile hand it, without their dialog): a
        // recording with an empty diary list is saved and opened, the feedbacks of its single file
        // (saved without diaries) are merged in, and saved and opened again it keeps its shots, its
        // edited diary, its analyse and the feedbacks.
        [Fact]
        public void RecordingSurvivesSaveOpenMergeSaveOpen()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fileprovider-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var builder = new ContainerBuilder();
            Bootstrap.Configure(builder);
            builder.RegisterInstance(new ConfigurationProvider(Path.Combine(dir, "ShotAnalyzer.cfg")));
            using (IContainer container = builder.Build())
            ProgramDataTests.WithProgramDataFiles(() =>
            {
                var fileProvider = container.Resolve<FileProvider>();
                var saver = container.Resolve<SaveShotProvider>();
                var source = container.Resolve<ShotSourceProvider>();
                var diary = container.Resolve<DiaryProvider>();
                var shooter = new Shooter { Vorname = "Anna" };
                string recording = Path.Combine(dir, "Anna.dps"), single = Path.Combine(dir, "Anna_2.dps");
                void Save(string file, Dictionary<int, List<ElementTrace>> shots, List<SerieDiaryData> diaries) =>
                    saver.Save(file, shots, shooter, false, diaries, diary.Analyse, container.Resolve<ConfigurationProvider>().ActualConfig.Diary);
                bool SaveAndOpen()
                {
                    Save(recording, source.Shots, diary.DiaryDatas);
                    fileProvider.FileName = recording;
                    return fileProvider.LoadFile();
                }

                DateTime t0 = new DateTime(2024, 3, 5, 14, 30, 0);
                ElementTrace Shot(int s) => new ElementTrace(t0.AddSeconds(s), 1.5, -2, Color.Blue, true, 10) { IsShot = true };
                var singleShot = Shot(50);
                singleShot.Feedbacks = new List<Feedback> { new Feedback { Time = t0.AddSeconds(49) } };
                Save(single, new Dictionary<int, List<ElementTrace>> { { 2, new List<ElementTrace> { singleShot } } }, null);
                source.Shots = new Dictionary<int, List<ElementTrace>> { { 1, new List<ElementTrace> { Shot(0) } }, { 2, new List<ElementTrace> { Shot(50) } } };
                diary.DiaryDatas = new List<SerieDiaryData>();
                diary.Analyse = new AnalyseData { Targets = "ruhig" };

                Assert.True(SaveAndOpen());
                Assert.Equal("ruhig", diary.Analyse.Targets);
                diary.DiaryDatas.Single().SightPoly = 3;
                Shooter dummy = new Shooter();
                var merge = saver.Load(single, ref dummy).Shots.Single().Value.First(n => n.Result != -1);
                source.Shots[2].First(n => n.Result != -1).Feedbacks = merge.Feedbacks.OrderBy(n => n.Time).ToList();

                Assert.True(SaveAndOpen());
                Assert.Equal(new[] { 1, 2 }, source.Shots.Keys);
                Assert.Equal(3, diary.DiaryDatas.Single().SightPoly);
                Assert.Equal("ruhig", diary.Analyse.Targets);
                Assert.Equal(t0.AddSeconds(49), source.Shots[2].Single().Feedbacks.Single().Time);
            }, "ShooterList.dat");
            Directory.Delete(dir, true);
        }
    }
}
