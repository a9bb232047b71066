using System;
using System.IO;
using System.Reflection;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using LanveRex;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    /// <summary>
    /// The licence check as the program makes it (at start, before a recording, saving or import):
    /// RegistrationManager.StatusRegistration from the trial file LicenceManager keeps in the program
    /// data folder and the registration file of the wizard. Only the refusing side.
    /// </summary>
    public class RegistrationTests
    {
        private const string Product = "ShotAnalyzer";
        private const string Version = "01.00.00";
        private static readonly string ProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private static readonly string LicenceFolder = Path.Combine(ProgramData, LicenceManager.DIR_NAME);
        private static readonly string CalneLin = Path.Combine(ProgramData, "CalneLin");

        private static EnumStatus Status() => RegistrationManager.StatusRegistration(Product, Version);

        /// <summary>
        /// A new start of the program: LicenceManager reads the trial file again.
        /// </summary>
        private static void NewStart() =>
            typeof(LicenceManager).GetField("m_lictimes", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(LicenceManager.getInstance(), null);

        /// <summary>
        /// The installed trial: the folder and file the installer leaves, with the product's trial
        /// entry written by LicenceManager; all of it is removed afterwards.
        /// </summary>
        private static void WithTrial(Action<LicenceData> test)
        {
            Assert.False(Directory.Exists(LicenceFolder), "a licence is installed on this machine; the test leaves it alone");
            bool hadCalneLin = Directory.Exists(CalneLin);
            NewStart();
            try
            {
                Directory.CreateDirectory(LicenceFolder);
                File.WriteAllText(Path.Combine(LicenceFolder, "EventMessages.dll"), "");
                var trial = new LicenceData { ProduktName = Product, ProduktVersion = Version, Time = DateTime.Now, LastTime = DateTime.Now, MaxTrialDays = 30 };
                LicenceManager.getInstance().GetLicenceData()[Product + Version] = trial;
                LicenceManager.getInstance().WriteLic(Product, Version, false, false);
                test(trial);
            }
            finally
            {
                if (Directory.Exists(LicenceFolder)) Directory.Delete(LicenceFolder, true);
                if (!hadCalneLin && Directory.Exists(CalneLin)) Directory.Delete(CalneLin, true);
                NewStart();
            }
        }

        [Fact]
        public void WithoutTheInstallersFilesThereIsNoTrialAndNoLicence()
        {
            Assert.False(Directory.Exists(LicenceFolder), "a licence is installed on this machine; the test leaves it alone");
            Assert.Equal(EnumStatus.FolderNotExist, Status());
            Directory.CreateDirectory(LicenceFolder);
            try
            {
                Assert.Equal(EnumStatus.EventMessageNotExist, Status());
            }
            finally
            {
                Directory.Delete(LicenceFolder, true);
            }
        }

        // The program last ran "tomorrow": each check counts the clock set back, the third count
        // ends the trial, and the lock is kept in the file, so a new start finds it again.
        [Fact]
        public void ClockSetBackThreeTimesEndsTheTrialForGood()
        {
            WithTrial(trial =>
            {
                trial.LastTime = DateTime.Now.AddDays(1);
                for (int count = 1; count <= 3; count++)
                {
                    Assert.Equal(EnumStatus.Trial, Status());
                    Assert.Equal(count, trial.TimeManipulationCounter);
                }
                Assert.Equal(EnumStatus.TrialOver, Status());

                NewStart();
                Assert.Equal(EnumStatus.TrialOver, Status());
                Assert.True(LicenceManager.getInstance().GetLicenceData()[Product + Version].Sperre);
            });
        }

        // The wizard's last step checks the unlock code entered with the serial and activation
        // number; the start check reads the same three from the registration file it saves.
        [Fact]
        public void UnlockCodeOfTheWrongShapeUnlocksNothing()
        {
            const string shape = "xxxx-xxxx-xxxx-xxxx-xxxx";
            foreach (string code in new[] { "", "xxxx-xxxx-xxxx-xxxx", "xxxx-xxxx-xxxx-xxxx-xxxxx", "xxxx xxxx xxxx xxxx xxxx" })
            {
                var data = new UserData { Serial = shape, Activation = shape, Unlock = code };
                Assert.False(RegistrationManager.CheckUnlockData(data).GetIsUnlocked(), code);
            }

            WithTrial(trial =>
            {
                string folder = Path.Combine(CalneLin, Product + Version);
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, "GALVATRA_Registrierung.xml");
                File.WriteAllText(file, "<Registrierung><PSerial>" + shape + "</PSerial><ASerial>" + shape + "</ASerial><FSerial>xxxx-xxxx-xxxx-xxxx</FSerial></Registrierung>");
                Assert.Equal(EnumStatus.Trial, Status());
                Assert.False(RegistrationManager.IsUnlock(Product, Version));

                // a registration file without the unlock code cannot be read
                File.WriteAllText(file, "<Registrierung><PSerial>" + shape + "</PSerial><ASerial>" + shape + "</ASerial></Registrierung>");
                Assert.Equal(EnumStatus.RegistrationFileDefect, Status());
            });
        }
    }
}
