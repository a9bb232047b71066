/*
 * Loads, saves and exports shooting sessions, moving data between the shot, diary, shooter, target
 * and configuration providers. A load reads a file through SaveShotProvider, hands the shots and
 * diaries to ShotSourceProvider and DiaryProvider, recalculates each shot's measures and fills in
 * any missing diary series in blocks of ten. Saves copy the current target type and configuration
 * flags into SaveShotProvider first and need a selected shooter. A temporary file with a
 * per-instance name holds the session between runs of SaveTmpFile and LoadTmpFile. The XML and
 * BuLi exports are blocked when the registration check in GetTypes returns -44.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Text;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// Holds the chosen file name and the loaded shooter between calls, so OpenFile or
    /// OpenSecurityFile must set FileName before LoadFile can read it.
    /// </summary>
    public class FileProvider : BaseProvider
    {
        /// <summary>
        /// Format pattern for the temporary file name; the constructor fills the placeholder with a
        /// new GUID.
        /// </summary>
        private const string AutoSaveFileName = "{0}.dps";

        /// <summary>
        /// Keeps the injected providers and builds the temporary file path under the common
        /// application data folder, creating the folders when they are missing.
        /// </summary>
        public FileProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider
            , SaveShotProvider saveShotProvider, ShotSourceProvider shotSourceProvider, DiaryProvider diaryProvider
            , CalcProvider calcProvider, TargetProvider targetProvider, LanguageProvider languageProvider, ShooterProvider shooterProvider)
            : base(loggerProvider, configurationProvider)
        {
            CalcProvider = calcProvider;
            DiaryProvider = diaryProvider;
            TargetProvider = targetProvider;
            ShooterProvider = shooterProvider;
            LanguageProvider = languageProvider;
            SaveShotProvider = saveShotProvider;
            ShotSourceProvider = shotSourceProvider;

            string foldername = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Adds a trailing backslash so the sub folder name can be appended by plain string
            // concatenation.
            if (!foldername.EndsWith("\\")) { foldername += "\\"; }
            if (!Directory.Exists(foldername)) { Directory.CreateDirectory(foldername); }

            foldername += "ShotAnalyzer\\";
            if (!Directory.Exists(foldername)) { Directory.CreateDirectory(foldername); }

            // A new GUID per instance means each FileProvider writes and reads its own temporary
            // file and never picks up one left by another instance.
            foldername += string.Format(AutoSaveFileName, Guid.NewGuid().ToString());
            TmpFileName = foldername;
        }

        #region Propertys

        private ShooterProvider ShooterProvider { get; set; }
        private LanguageProvider LanguageProvider { get; set; }
        private TargetProvider TargetProvider { get; set; }
        private CalcProvider CalcProvider { get; set; }
        private DiaryProvider DiaryProvider { get; set; }
        private ShotSourceProvider ShotSourceProvider { get; set; }
        private SaveShotProvider SaveShotProvider { get; set; }
        /// <summary>
        /// Full path of this instance's temporary file, fixed by the constructor.
        /// </summary>
        private string TmpFileName { get; set; }
        /// <summary>
        /// Only ever set to false in this class, by the two dialog methods after a file is picked.
        /// </summary>
        public bool IsElridexFileLoaded { get; set; }
        /// <summary>
        /// After a load, true when the first shot entry holds at most one trace and false when it
        /// holds more than one.
        /// </summary>
        public bool NoElridex { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Replaced by a new Shooter on each load and by the selected shooter on each save.
        /// </summary>
        public Shooter Shooter { get; set; }

        #endregion

        /// <summary>
        /// Vergibt die Schussarten
        /// </summary>
        private int GetTypes()
        {
            // Stays empty only when the registration status is NoError; any other status except
            // Trial sets a message and so leads to -44.
            string errorMessage = string.Empty;
            // The program name and version strings passed here must match those used by
            // TrialDaysLeft below.
            EnumStatus regStatus = RegistrationManager.StatusRegistration("ShotAnalyzer", "01.00.00");
            if (regStatus == EnumStatus.Trial)
            {
                // Teste, ob die Trialzeit schon vorüber…
                int t = RegistrationManager.TrialDaysLeft("ShotAnalyzer", "01.00.00");
                errorMessage = "Sie haben noch " + t.ToString() + " Tage,\ndanach müssen Sie die Sofware registrieren!";

                // A trial returns 36 here, before the message check, so the message built above is
                // not used.
                return 36; 
            }
            else if (regStatus == EnumStatus.TrialOver)
            {
                errorMessage = "Die 30 Tage sind abgelaufen. Bitte registrieren Sie die Software!";
            }
            else if (regStatus != EnumStatus.NoError)
            {
                errorMessage = "Fehlerhafte Installation!\nBitte installieren Sie das Programm neu.";
            }

            // Reached with an empty message only for the NoError status, which gives 35.
            if (string.IsNullOrEmpty(errorMessage))
            {
                return 35;
            }
            // Callers compare only against -44, which restricts OpenFile to .dps files and stops
            // both exports.
            return -44; // Nur die richtige Datei ist Lesbar
        }

        /// <summary>
        /// öffnet des Sicherheitsdateiendialogfenster
        /// </summary>
        /// <returns></returns>
        public bool OpenSecurityFile(bool withdialog = true)
        {
            // Without the dialog this returns true and keeps whatever FileName the caller set
            // earlier.
            if (withdialog)
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter = "Files (*.dps)|*.dps";
                if (openFileDialog1.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                // Only stores the path; reading happens in LoadSecurityFile, which takes its own
                // file name argument.
                FileName = openFileDialog1.FileName;
                IsElridexFileLoaded = false;
            }
            return true;
        }

        /// <summary>
        /// öffnet das Dateiendialogfenster
        /// </summary>
        /// <returns></returns>
        public bool OpenFile(bool withdialog = true)
        {
            if (withdialog)
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                // Both .dps and .elridex files are offered unless the registration check returns
                // -44, in which case only .dps files are.
                if (GetTypes() == -44)
                {
                    openFileDialog1.Filter = "Files (*.dps)|*.dps";
                }
                else
                {
                    openFileDialog1.Filter = "Files (*.dps;*.elridex)|*.dps;*.elridex";
                }
                if (openFileDialog1.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                FileName = openFileDialog1.FileName;
                IsElridexFileLoaded = false;
            }
            return true;
        }

        /// <summary>
        /// lädt die Datei
        /// </summary>
        /// <returns></returns>
        public bool LoadFile()
        {
            // No file chosen yet means nothing to load, so false is returned without touching any
            // provider.
            if (string.IsNullOrEmpty(FileName))
            {
                return false;
            }

            try
            {
                // A fresh Shooter is passed by reference so Load can fill it or swap it; the local
                // copy below is what is added to the shooter list.
                Shooter = new Shooter();

                // Lade Datei
                Shooter shooter = Shooter;
                var result = SaveShotProvider.Load(FileName, ref shooter);
                // A file flagged as security data is rejected here before any provider is
                // overwritten, so the current session stays loaded.
                if (SaveShotProvider.IsSecurity)
                {
                    MessageBox.Show("This file can only used in the 'Bundesliga' game.", "Attention");
                    return false;
                }
                // The loaded values replace the current session in the shot and diary providers;
                // from here on the old session is gone.
                this.ShotSourceProvider.StartProbe = result.StartProbe;
                this.ShotSourceProvider.StartMatch = result.StartMatch;
                this.ShotSourceProvider.Shots = result.Shots;
                this.DiaryProvider.DiaryDatas = result.Diaries;
                this.DiaryProvider.Analyse = result.Analyse;

                // Setze Gemeinsames Tagebuch sichtfarbe etc.
                if (result.CommonDiaryDatas != null)
                {
                    // Common diary settings are kept from the configuration when the file has
                    // none.
                    this.ConfigurationProvider.ActualConfig.Diary = result.CommonDiaryDatas;
                }

                // Setze die Tagebucheinträge
                if (this.ShotSourceProvider.Shots != null)
                {
                    // count is the position of the entry over the whole session, diarycount the
                    // position since the last switch between practice and match.
                    int count = 0;
                    int diarycount = 0;
                    // Starts as false, so a session opening with practice shots does not count as
                    // a switch, while one opening with match shots does.
                    bool rememberIsMatch = false;
                    ElementTrace lastTrace = null;
                    var config = this.ConfigurationProvider.ActualConfig;
                    foreach (var item in this.ShotSourceProvider.Shots)
                    {
                        // Only the first trace that is a hit counts as the shot of an entry;
                        // entries without any hit skip the calculation but still advance both
                        // counters.
                        ElementTrace first = item.Value.FirstOrDefault((a) => a.Result != ShotValue.NoHit);
                        if (first != null)
                        {
                            if (first.IsMatch != rememberIsMatch)
                            {
                                rememberIsMatch = first.IsMatch;
                                // On a switch, the gap between the previous shot and the match
                                // start is added to that shot's rhythm, but only when a match
                                // start is known and the new shot lies after it.
                                if (lastTrace != null && this.ShotSourceProvider.StartMatch != DateTime.MinValue)
                                {
                                    if (first.Time.Subtract(this.ShotSourceProvider.StartMatch).TotalSeconds > 0)
                                    {
                                        // Example: previous shot at 10:00:00 and match start at
                                        // 10:02:30 adds 150 seconds to the previous shot's
                                        // AllgemRythmus.
                                        lastTrace.AllgemRythmus += this.ShotSourceProvider.StartMatch.Subtract(lastTrace.Time).TotalSeconds;
                                    }
                                }
                                // Restarting the in-mode counter makes the first shot of the new
                                // mode index 0 in CalcAllMeasureValues.
                                diarycount = 0;
                            }
                            this.CalcProvider.CalcAllMeasureValues(first, item.Value, count, this.ShotSourceProvider, config.Phase2_TT_ShotValue, diarycount);
                        }
                        // Set even when first is null, so an entry without a hit clears lastTrace
                        // and the next switch adds no gap.
                        lastTrace = first;
                        count++;
                        diarycount++;
                    }


                    // Tagebuch Übungsmodus
                    var prohaliste = this.ShotSourceProvider.Shots.Values.Where(n => n.FirstOrDefault((m) => m.Result != ShotValue.NoHit && m.IsMatch == false) != null).Select(n => n.FirstOrDefault((m) => m.Result != ShotValue.NoHit)).ToList();
                    // Practice series are built only when the file brought none, so stored series
                    // are never doubled.
                    if (prohaliste.Count > 0)
                    {
                        if (!this.DiaryProvider.DiaryDatas.Any((n) => n.IsMatch == false))
                        {
                            // Ceiling of count divided by ten: 23 practice shots give 2 + 1 = 3
                            // series, 20 give exactly 2.
                            int sd = (prohaliste.Count / 10) + (((prohaliste.Count % 10) == 0 && (prohaliste.Count > 0)) ? 0 : 1);
                            for (int i = 0; i < sd; i++)
                            {
                                // The last block may be short; with 23 shots the third series runs
                                // from 21 to 23.
                                List<ElementTrace> les = prohaliste.Skip(i * 10).Take(10).ToList();
                                SerieDiaryData sdd = new SerieDiaryData()
                                {
                                    IsMatch = false,
                                    BeginShotNbr = i * 10 + 1,
                                    EndShotNbr = i * 10 + les.Count,
                                    SightColor = config.Diary.SightColor,
                                    SightPoly = config.Diary.SightPoly,
                                    SightDiameter = config.Diary.SightDiameter,
                                    TunnelColor = config.Diary.TunnelColor,
                                    TunnelDiameter = config.Diary.TunnelDiameter
                                };
                                // Each series takes the sight and tunnel settings from the current
                                // common diary configuration.
                                this.DiaryProvider.DiaryDatas.Add(sdd);
                            }
                        }
                    }

                    // Tagebuch Wettkampfmodus
                    var matchliste = this.ShotSourceProvider.Shots.Values.Where(n => n.FirstOrDefault((m) => m.Result != ShotValue.NoHit && m.IsMatch == true) != null).Select(n => n.FirstOrDefault((m) => m.Result != ShotValue.NoHit)).ToList();
                    if (matchliste.Count > 0)
                    {
                        // Same ten-shot blocks for match shots, again only when no match series
                        // exist yet.
                        if (!this.DiaryProvider.DiaryDatas.Any((n) => n.IsMatch == true))
                        {
                            int sd = (matchliste.Count / 10) + (((matchliste.Count % 10) == 0 && (matchliste.Count > 0)) ? 0 : 1);
                            for (int i = 0; i < sd; i++)
                            {
                                List<ElementTrace> les = matchliste.Skip(i * 10).Take(10).ToList();
                                SerieDiaryData sdd = new SerieDiaryData()
                                {
                                    IsMatch = true,
                                    BeginShotNbr = i * 10 + 1,
                                    EndShotNbr = i * 10 + les.Count,
                                    SightColor = config.Diary.SightColor,
                                    SightPoly = config.Diary.SightPoly,
                                    SightDiameter = config.Diary.SightDiameter,
                                    TunnelColor = config.Diary.TunnelColor,
                                    TunnelDiameter = config.Diary.TunnelDiameter
                                };
                                this.DiaryProvider.DiaryDatas.Add(sdd);
                            }
                        }
                    }
                }

                // Setze/Ergänze den Schützen in die Liste
                if (shooter != null)
                {
                    // The shooter from the file is added to the shooter list, which is then saved.
                    this.ShooterProvider.AddShooter(shooter);
                    this.ShooterProvider.SaveShooterList();
                }

                // Defaults to true; it only becomes false below when the first entry holds more
                // than one trace.
                NoElridex = true;

                // An empty shot dictionary returns success with NoElridex still true, and
                // ElementAt(0) below would throw on an empty dictionary.
                if (this.ShotSourceProvider.Shots != null && this.ShotSourceProvider.Shots.Count <= 0)
                {
                    return true;
                }

                if (this.ShotSourceProvider.Shots != null)
                {
                    // Only the first entry in dictionary order is checked.
                    var item = this.ShotSourceProvider.Shots.ElementAt(0);
                    if (item.Value.Count > 1)
                        NoElridex = false;
                }

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// lädt die Sicherheitsdatei
        /// </summary>
        /// <returns></returns>
        public bool LoadSecurityFile(string filename)
        {
            // A missing file gives false before any provider state changes.
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                return false;
            }

            try
            {
                // These flags are set on SaveShotProvider before Load, the same way LoadTmpFile
                // sets them.
                SaveShotProvider.NoElridex = false;
                SaveShotProvider.IsAutoCorrection = true;

                Shooter = new Shooter();

                // Lade Datei
                Shooter shooter = Shooter;
                var result = SaveShotProvider.Load(filename, ref shooter);
                if (result != null)
                {
                    // Security shots go to a separate list, so the current session's shots stay as
                    // they are.
                    this.ShotSourceProvider.SecurityShots = result.Shots;
                }
                // Set to true every time, without checking the traces the way LoadFile does.
                NoElridex = true;
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Speichert die Datei, setzt dabei aber auch einige aktuelle Parameter im Dateiformat
        /// </summary>
        /// <returns></returns>
        public bool SaveFile()
        {
            try
            {
                // Setze aktuelles Ziel
                SaveShotProvider.TargetTyp = this.TargetProvider.ActualTargetType;
                // Configuration values are copied into SaveShotProvider before Save so the written
                // file carries the current target and flags.
                SaveShotProvider.NoElridex = this.ConfigurationProvider.ActualConfig.IsOnlyShot;
                SaveShotProvider.IsAutoCorrection = this.ConfigurationProvider.ActualConfig.IsAutomaticCorrection;

                // Setze den Schützen der Datei, welcher gespeichert werden soll
                Shooter = this.ShooterProvider.ShooterListe.FirstOrDefault((n) => n.IsSelected);
                // With no selected shooter the file is not written and false is returned.
                if (Shooter == null)
                {
                    return false;
                }

                // Speichert die Datei
                SaveShotProvider.Save(this.ShotSourceProvider.Shots, Shooter, this.DiaryProvider.DiaryDatas, this.DiaryProvider.Analyse, this.ConfigurationProvider.ActualConfig.Diary, true);
            }
            catch (Exception e)
            {
                // Any failure in the save is logged and reported as false.
                this.LoggerProvider.Log(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Speichert die Datei, setzt dabei aber auch einige aktuelle Parameter im Dateiformat
        /// </summary>
        /// <returns></returns>
        public bool SaveSingleFile()
        {
            try
            {
                // Setze aktuelles Ziel
                SaveShotProvider.TargetTyp = this.TargetProvider.ActualTargetType;
                SaveShotProvider.NoElridex = this.ConfigurationProvider.ActualConfig.IsOnlyShot;
                SaveShotProvider.IsAutoCorrection = this.ConfigurationProvider.ActualConfig.IsAutomaticCorrection;

                // Setze den Schützen der Datei, welcher gespeichert werden soll
                Shooter = this.ShooterProvider.ShooterListe.FirstOrDefault((n) => n.IsSelected);
                if (Shooter == null)
                {
                    return false;
                }

                // Speichert die Datei
                var item = this.ShotSourceProvider.Shots.LastOrDefault();
                // Builds a dictionary with only the last entry of the session, so only the most
                // recent shot is written.
                Dictionary<int, List<ElementTrace>> shts = new Dictionary<int, List<ElementTrace>>();
                shts.Add(item.Key, item.Value);
                // Passes false as the last argument, where SaveFile passes true.
                SaveShotProvider.Save(shts, Shooter, this.DiaryProvider.DiaryDatas, this.DiaryProvider.Analyse, this.ConfigurationProvider.ActualConfig.Diary, false);
                return true;
            }
            catch (Exception e)
            {
                this.LoggerProvider.Log(e);
                return false;
            }
        }

        /// <summary>
        /// Test ob eine Tempdatei vorhanden ist
        /// </summary>
        /// <returns></returns>
        public bool ExistsTmpFile()
        {
            // Looks only for this instance's temporary file name.
            return File.Exists(TmpFileName);
        }

        /// <summary>
        /// lösche die alten Temp Dateien
        /// </summary>
        public void CleanUpOldTempFiles()
        {
            // Temporary files share one folder, so old ones left by earlier instances are found
            // here.
            var foldername = Path.GetDirectoryName(TmpFileName);
            string[] savefilenames = Directory.GetFiles(foldername, "*.dps");
            foreach (string item in savefilenames)
            {
                DateTime changedate = File.GetCreationTime(item);
                // Compares calendar dates only: a file made on day D is deleted from day D+3 on
                // and kept on D+2, whatever the time of day.
                if (DateTime.Now.Date.Subtract(changedate.Date).TotalDays > 2)
                {
                    try
                    {
                        // A file that cannot be deleted, for example one in use, is skipped and
                        // the loop goes on.
                        File.Delete(item);
                    }
                    catch
                    { }
                }
            }
        }


        /// <summary>
        /// Lösche die Tempdatei
        /// </summary>
        public void DeleteTmpFile()
        {
            // Delete failures are ignored, so the file may still exist afterwards.
            if (ExistsTmpFile())
            {
                try
                {
                    File.Delete(TmpFileName);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// lädt die TepmFile
        /// </summary>
        /// <returns></returns>
        public bool LoadTmpFile()
        {
            // Both checks return false before any provider state changes.
            if (string.IsNullOrEmpty(TmpFileName))
            {
                return false;
            }

            if (!File.Exists(TmpFileName))
            {
                return false;
            }

            try
            {
                // These flags are set before Load so they are in place while the file is read.
                SaveShotProvider.NoElridex = false;
                SaveShotProvider.IsAutoCorrection = true;

                Shooter = new Shooter();

                // Lade Datei
                Shooter shooter = Shooter;
                // Only the shots are taken from the result; diaries and analysis in the providers
                // stay as they are.
                var result = SaveShotProvider.Load(TmpFileName, ref shooter);
                if (result != null)
                {
                    this.ShotSourceProvider.Shots = result.Shots;
                }

                // Setze den Schützen in die Liste
                if (shooter != null)
                {
                    this.ShooterProvider.AddShooter(shooter);
                    this.ShooterProvider.SaveShooterList();
                }

                // Stelle die alte Akutelle Datei wieder her
                this.TargetProvider.ActualTargetType = SaveShotProvider.TargetTyp;
                // Same rule as LoadFile: stays true unless the first entry holds more than one
                // trace.
                NoElridex = true;
                // If Load returned null and no shots were loaded before, Shots is null here and
                // the exception ends in the catch and a false result.
                if (this.ShotSourceProvider.Shots.Count > 0)
                {
                    var item = this.ShotSourceProvider.Shots.ElementAt(0);
                    if (item.Value.Count > 1)
                        NoElridex = false;
                }

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Speichert die Temp. Datei, setzt dabei aber auch einige aktuelle Parameter im Dateiformat
        /// </summary>
        /// <returns></returns>
        public bool SaveTmpFile()
        {
            // Never changed; success returns true directly inside the try, so this value only
            // comes back after an exception.
            bool result = false;

            try
            {
                // Setze aktuelles Ziel
                SaveShotProvider.TargetTyp = this.TargetProvider.ActualTargetType;
                SaveShotProvider.NoElridex = this.ConfigurationProvider.ActualConfig.IsOnlyShot;
                SaveShotProvider.IsAutoCorrection = this.ConfigurationProvider.ActualConfig.IsAutomaticCorrection;

                // Setze den Schützen der Datei, welcher gespeichert werden soll
                Shooter = this.ShooterProvider.ShooterListe.FirstOrDefault((n) => n.IsSelected);
                if (Shooter == null)
                {
                    return false;
                }

                // Speichert die Datei
                SaveShotProvider.Save(TmpFileName, this.ShotSourceProvider.Shots, Shooter, false);
                return true;
            }
            catch
            { }

            return result;
        }

        /// <summary>
        /// Speichert die Datei als XML-Datei ab
        /// </summary>
        /// <returns></returns>
        public bool SaveAsXML(string filename = "", Shooter shooter = null, bool noMsg = false)
        {
            // Checked before any dialog, so a restricted installation sees only the message.
            if (GetTypes() == -44)
            {
                MessageBox.Show(this.LanguageProvider.GetText("Text260"), this.LanguageProvider.GetText("Text182"));
                return false;
            }


            if (string.IsNullOrEmpty(filename))
            {
                // Made only where it is shown: under Mono a file dialog needs the display as soon as it is made.
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.Filter = "Files (*.xml)|*.xml";
                // Suggests the loaded file's name with an .xml extension.
                string t = Path.GetFileNameWithoutExtension(FileName);
                saveFileDialog1.FileName = t + ".xml";
                if (saveFileDialog1.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                filename = saveFileDialog1.FileName;
            }

            // Checked after the dialog, so the user may pick a name and then get the no-shots
            // message.
            if (this.ShotSourceProvider.Shots == null || this.ShotSourceProvider.Shots.Count == 0)
            {
                MessageBox.Show(this.LanguageProvider.GetText("Text261"), this.LanguageProvider.GetText("Text182"));
                return false;
            }

            // The writer is created only now, so the cases above that return early never create a
            // file.
            XmlTextWriter writer = new XmlTextWriter(filename, Encoding.UTF8);
            writer.WriteStartDocument();
            writer.WriteStartElement("ShotAnalyzerExport");
            writer.WriteStartElement("Shooter");

            // Setze den Schützen der Datei, welcher gespeichert werden soll
            if (shooter == null)
                shooter = this.ShooterProvider.ShooterListe.SingleOrDefault((n) => n.IsSelected);
            // SingleOrDefault throws when more than one shooter is selected; with none selected
            // the Shooter element is written without a Name.
            if (shooter != null)
            {
                // Just the first name when the last name is empty, otherwise first and last name
                // joined by a space.
                string a = !string.IsNullOrEmpty(shooter.Nachname) ? shooter.Vorname + " " + shooter.Nachname : shooter.Vorname;
                writer.WriteAttributeString("Name", a);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Shots");
            // Numbers the shots; restarts once when the first match shot is met.
            int count = 0;
            bool rememberMatch = false;
            foreach (var item in this.ShotSourceProvider.Shots)
            {
                writer.WriteStartElement("Shot");
                // First and last traces of the entry give the start and end time and the total
                // duration.
                ElementTrace starttrace = item.Value.FirstOrDefault();
                ElementTrace endtrace = item.Value.LastOrDefault();
                // SingleOrDefault throws when an entry holds more than one hit trace, which ends
                // the export with an exception.
                ElementTrace trace = item.Value.SingleOrDefault((n) => n.Result != ShotValue.NoHit);
                if (trace != null)
                {
                    // Once rememberMatch is true it is never checked again, so the count restarts
                    // only at the first match shot: practice shots 1 to 5 are followed by match
                    // shot 1.
                    if (!rememberMatch)
                    {
                        if (rememberMatch != (trace.AnlagenShot != null ? trace.AnlagenShot.Match : trace.IsMatch))
                        {
                            rememberMatch = true;
                            count = 0;
                        }
                    }
                    // Only hit entries are numbered; an entry without a hit gets a Shot element
                    // without attributes.
                    count++;
                    writer.WriteStartAttribute("ShotNbr");
                    writer.WriteValue(count);
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("Time");
                    if (trace != null)
                    {
                        writer.WriteString(trace.Time.ToString("HH:mm:ss.fff"));
                    }
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("Result");
                    writer.WriteValue(trace.Result);
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("X");
                    writer.WriteValue(trace.X);
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("Y");
                    writer.WriteValue(trace.Y);
                    writer.WriteEndAttribute();

                    // The Real attributes prefer the values of the attached AnlagenShot and fall
                    // back to the trace's own values.
                    writer.WriteStartAttribute("RealResult");
                    writer.WriteValue(trace.AnlagenShot != null ? trace.AnlagenShot.Result : trace.Result);
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("RealTime");
                    writer.WriteString(trace.AnlagenShot != null ? trace.AnlagenShot.Time.ToString("HH:mm:ss.fff") : trace.Time.ToString("HH:mm:ss.fff"));
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("RealX");
                    writer.WriteValue(trace.AnlagenShot != null ? trace.AnlagenShot.X : trace.X);
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("RealY");
                    // Only the AnlagenShot value is negated; without one, the trace's Y is written
                    // as it is.
                    writer.WriteValue(trace.AnlagenShot != null ? -trace.AnlagenShot.Y : trace.Y);
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("IsMatch");
                    writer.WriteValue(trace.AnlagenShot != null ? trace.AnlagenShot.Match : trace.IsMatch);
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("StartTime");
                    if (starttrace != null)
                    {
                        writer.WriteString(starttrace.Time.ToString("dd.MM.yyyy HH:mm:ss.fff"));
                    }
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("EndTime");
                    if (endtrace != null)
                    {
                        writer.WriteString(endtrace.Time.ToString("dd.MM.yyyy HH:mm:ss.fff"));
                    }
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("TotalTimeInMs");
                    if (starttrace != null && endtrace != null)
                    {
                        // Example: start 10:00:01.000 and end 10:00:03.250 gives 2250 ms.
                        writer.WriteValue(endtrace.Time.Subtract(starttrace.Time).TotalMilliseconds);
                    }
                    writer.WriteEndAttribute();
                }
                // All attributes of the Shot element are written above, before any child element,
                // since an XML writer cannot add attributes once content has started.
                if (trace != null && trace.Feedbacks != null && trace.Feedbacks.Count > 0)
                {
                    writer.WriteStartElement("Feedbacks");
                    // Feedbacks are written in time order with microsecond time stamps.
                    foreach (var h in trace.Feedbacks.OrderBy((n) => n.Time))
                    {
                        writer.WriteStartElement("Data");

                        writer.WriteStartAttribute("ReceiveTime");
                        // ReceiveTime and Time both come from the same feedback time.
                        writer.WriteString(h.Time.ToString("HH:mm:ss.ffffff"));
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("Time");
                        writer.WriteString(h.Time.ToString("HH:mm:ss.ffffff"));
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("IsShot");
                        writer.WriteValue(h.IsShot ? 1 : 0);
                        writer.WriteEndAttribute();

                        int k = 1;
                        foreach (var kv in h.Values)
                        {
                            // Attribute names are Value01, Value02 and so on; the format pads to
                            // two digits, so a hundredth value becomes Value100.
                            writer.WriteStartAttribute("Value" + string.Format("{0:00}", k));
                            writer.WriteValue(kv);
                            writer.WriteEndAttribute();
                            k++;
                        }

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                else
                {
                    // Without feedbacks, every trace of the entry is written as a point, including
                    // those before and after the shot.
                    writer.WriteStartElement("Points");
                    foreach (var h in item.Value.ToList())
                    {
                        writer.WriteStartElement("Point");

                        writer.WriteStartAttribute("Time");
                        writer.WriteString(h.Time.ToString("HH:mm:ss.fff"));
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("IsShot");
                        writer.WriteValue(h.IsShot);
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("X");
                        // With an AnlagenShot, its X is added to the trace's X as an offset.
                        writer.WriteValue(h.AnlagenShot != null ? h.X + h.AnlagenShot.X : h.X);
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("Y");
                        // Y is negated in both cases, the sum when an AnlagenShot is present.
                        writer.WriteValue(h.AnlagenShot != null ? -(h.Y + h.AnlagenShot.Y) : -h.Y);
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("Trigger");
                        writer.WriteValue(h.Trigger);
                        writer.WriteEndAttribute();

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
            // Closes the root and shot elements above and releases the file.
            writer.Close();

            // noMsg lets callers export without the confirmation message.
            if (!noMsg)
            {
                MessageBox.Show(this.LanguageProvider.GetText("Text262"), this.LanguageProvider.GetText("Text182"));
            }

            return true;
        }

        /// <summary>
        /// Speicher als BuLi Datei…
        /// </summary>
        public void SaveAsBuLiFile()
        {
            // The folder dialog is created before the registration check; a restricted
            // installation sees only the message.
            FolderBrowserDialog saveFileDialog1 = new FolderBrowserDialog();
            if (GetTypes() == -44)
            {
                MessageBox.Show(this.LanguageProvider.GetText("Text260"), this.LanguageProvider.GetText("Text182"));
                return;
            }

            // Starts the folder dialog in the folder of the loaded file when there is one.
            if (!string.IsNullOrEmpty(FileName))
            {
                string foldername = Path.GetDirectoryName(FileName);
                if (!string.IsNullOrEmpty(foldername))
                {
                    saveFileDialog1.RootFolder = Environment.SpecialFolder.MyComputer;
                    saveFileDialog1.SelectedPath = foldername;
                }
            }

            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string filename = saveFileDialog1.SelectedPath;

            // Copied into SaveShotProvider so the BuLi file carries the current target type.
            SaveShotProvider.TargetTyp = this.TargetProvider.ActualTargetType;

            // Prohalauf ermitteln

            var prohalauf = this.ShotSourceProvider.Shots.Values.Where(n => n.Where((a) => a.Result != ShotValue.NoHit && !a.IsMatch).FirstOrDefault() != null).Select(n => n.First((m) => m.Result != ShotValue.NoHit)).ToList();

            // Wettkamp ermitteln
            var wetkampf = this.ShotSourceProvider.Shots.Values.Where(n => n.Where((a) => a.Result != ShotValue.NoHit && a.IsMatch).FirstOrDefault() != null).Select(n => n.First((m) => m.Result != ShotValue.NoHit)).Take(40).ToList();

            // Berechne die Anzahl der Anlagenschüsse im Wettkampf…
            int score = wetkampf.Sum((n) => (int)n.Result);
            // Plausibility check on the competition score: with 40 match shots the sum must be
            // above 300 and at most 400, meaning an average above 7.5 and no value over 10 per
            // shot. Outside that band nothing is written and no closing message is shown.
            if (score > (wetkampf.Count() * 10 - 100) && score <= (wetkampf.Count() * 10))
            {
                // Latest and earliest match shots give the time the match took.
                var lastprobe = wetkampf.OrderByDescending((n) => n.Time).FirstOrDefault();
                // With no match shots, the method returns here before the reset, so no file and
                // no message are produced and the session is left as it is.
                if (lastprobe == null)
                {
                    return;
                }
                var beginprobe = wetkampf.OrderBy((n) => n.Time).FirstOrDefault();

                // The span is cut to whole minutes, so 49.9 minutes counts as 49 and is accepted,
                // while 50 minutes or more stops the export with a message.
                if ((int)lastprobe.Time.Subtract(beginprobe.Time).TotalMinutes >= 50)
                {
                    MessageBox.Show(this.LanguageProvider.GetText("Text263"), this.LanguageProvider.GetText("Text182"));
                    return;
                }

                // Both shot lists were built with ToList before this call, so they still hold the
                // traces when the provider is reset.
                this.ShotSourceProvider.Reset();

                // Die Anlagenschüsse des Prohalaufes setzen…
                foreach (var item in prohalauf)
                {
                    // Each practice shot is rebuilt from its first hit trace, preferring values
                    // from an existing AnlagenShot.
                    AnlagenShot anlagenshot = new AnlagenShot()
                    {
                        Match = item.IsMatch,
                        Nr = item.ShotIndex,
                        ReseiveTime = item.AnlagenShot != null ? item.AnlagenShot.ReseiveTime : item.Time,
                        Result = item.AnlagenShot != null ? item.AnlagenShot.Result : item.Result,
                        Time = item.AnlagenShot != null ? item.AnlagenShot.Time : item.Time,
                        X = item.AnlagenShot != null ? item.AnlagenShot.X : item.X,
                        Y = item.AnlagenShot != null ? item.AnlagenShot.Y : item.Y
                    };
                    this.ShotSourceProvider.AddShot(anlagenshot, true);
                }

                // Die Anlagenschüsse des Wettkampfes setzen…
                foreach (var item in wetkampf)
                {
                    // Match shots are added after the practice shots, limited to the first 40
                    // taken above.
                    AnlagenShot anlagenshot = new AnlagenShot()
                    {
                        Match = item.IsMatch,
                        Nr = item.ShotIndex,
                        ReseiveTime = item.AnlagenShot != null ? item.AnlagenShot.ReseiveTime : item.Time,
                        Result = item.AnlagenShot != null ? item.AnlagenShot.Result : item.Result,
                        Time = item.AnlagenShot != null ? item.AnlagenShot.Time : item.Time,
                        X = item.AnlagenShot != null ? item.AnlagenShot.X : item.X,
                        Y = item.AnlagenShot != null ? item.AnlagenShot.Y : item.Y
                    };
                    this.ShotSourceProvider.AddShot(anlagenshot, true);
                }

                // Can be null when no shooter is selected; it is passed to Save as it is.
                Shooter shooter = this.ShooterProvider.ShooterListe.FirstOrDefault((n) => n.IsSelected);

                // Speicher die Matchdatei...
                this.SaveShotProvider.Save(Path.Combine(filename , Guid.NewGuid().ToString().Replace("-", "") + ".buli"), this.ShotSourceProvider.Shots, shooter, true);
                // The confirmation is shown only after the file with the GUID name, hyphens
                // removed, has been written to the chosen folder.
                MessageBox.Show(this.LanguageProvider.GetText("Text262"), this.LanguageProvider.GetText("Text182"));
            }
        }

    }
}
