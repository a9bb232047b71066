/*
 * Loads and saves shooting sessions: file dialogs pick a .dps or .elridex file, SaveShot reads or
 * writes it, and the loaded shots, diary series, analysis and shooter are pushed into the shared
 * providers reached through ProviderFactory.Instance. OpenFile or OpenSecurityFile sets FileName
 * first, and LoadFile then reads it, rebuilding diary series in groups of ten shots when the file
 * brought none. Other loaders fill only the separate security shot list or hand the data back
 * without touching any provider. A per-instance autosave file under the common application data
 * folder is written by SaveTmpFile and read back by LoadTmpFile. The current shots can be exported
 * as XML or as a .buli file, and GetTypes turns the registration status into a code that decides
 * whether exports and the .elridex filter are offered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BE;
using ShotAnalyzer.BE;
using ShotAnalyzer.Converter;
using ShotAnalyzer.Utilities;
using Path = System.IO.Path;

namespace ShotAnalyzer.BLL
{
    public class FileProvider
    {
        /// <summary>
        /// Full path of this instance's autosave file, fixed in the constructor; every temp-file
        /// method reads it and none changes it.
        /// </summary>
        private string TmpFileName { get; set; }

        public bool IsElridexFileLoaded { get; set; }

        /// <summary>
        /// Set by the load methods: true when the loaded data carries only bare results, false when
        /// the first shot slot also holds trace points.
        /// </summary>
        public bool NoElridex { get; set; }

        public string FileName { get; set; }

        public Shooter Shooter { get; set; }

        /// <summary>
        /// Format pattern for the autosave name; the constructor fills the placeholder with a new
        /// GUID, so each instance writes its own file.
        /// </summary>
        private const string AutoSaveFileName = "{0}.dps";

        /// <summary>
        /// Builds the autosave path below the common application data folder, creating that folder
        /// and its ShotAnalyzer subfolder when they are absent. The GUID is new on each
        /// construction, so a fresh instance never finds a file an earlier instance wrote;
        /// ExistsTmpFile and LoadTmpFile only see what SaveTmpFile saved on the same object.
        /// </summary>
        public FileProvider()
        {
			string fileLoc = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

			// Appends the character built from 0x5C only when the path does not already end with
			// it, so the concatenations below never double it.
			if (!fileLoc.EndsWith (Convert.ToString((char)0x5C)))
            {
				fileLoc += Convert.ToString((char)0x5C);
            }

            if (!Directory.Exists(fileLoc))
            {
				Directory.CreateDirectory(fileLoc);
            }

			fileLoc += "ShotAnalyzer"+Convert.ToString((char)0x5C);

            if (!Directory.Exists(fileLoc))
            {
                Directory.CreateDirectory(fileLoc);
            }

            fileLoc = fileLoc + string.Format(FileProvider.AutoSaveFileName, System.Guid.NewGuid().ToString());

            this.TmpFileName = fileLoc;
        }


        /// <summary>
        /// Maps the registration status held by Settings to a code: the trial state returns 36 at
        /// once, a licensed state returns 35, and every other state returns -44. Callers only
        /// compare the result against -44.
        /// </summary>
        private int GetTypes()
        {
            string errorString = string.Empty;
            if (Settings.getInstance().RegStatus == LanveRex.EnumStatus.Trial)
            {
                int TrialTage = LanveRex.RegistrationManager.TrialDaysLeft("ShotAnalyzer", "01.00.00");
                errorString = "Sie haben noch "+ TrialTage.ToString() +" Tage,\ndanach müssen Sie die Sofware registrieren!";
                return 36;
            }
            else if (Settings.getInstance().RegStatus == LanveRex.EnumStatus.TrialOver)
            {
                errorString = "Die 30 Tage sind abgelaufen. Bitte registrieren Sie die Software!";
            }
            else if (Settings.getInstance().RegStatus != LanveRex.EnumStatus.Lizenz)
            {
                errorString = "Fehlerhafte Installation!\nBitte installieren Sie das Programm neu."; 
            }

            if (string.IsNullOrEmpty(errorString))
            {
                return 35;
            }
            else
            {
                return -44;
            }
        }

        /// <summary>
        /// Lets the user pick a .dps file and stores its path in FileName, clearing
        /// IsElridexFileLoaded. With withdialog false it returns true without touching any state,
        /// so the caller must have set FileName already; a cancelled dialog returns false and
        /// leaves FileName as it was.
        /// </summary>
        public bool OpenSecurityFile(bool withdialog = true)
        {
            if (withdialog)
            {
                var fDialog = new System.Windows.Forms.OpenFileDialog();
                fDialog.Filter = "Files (*.dps)|*.dps";
                var result = fDialog.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }

                FileName = fDialog.FileName;
                IsElridexFileLoaded = false;
            }
            return true;
        }

        /// <summary>
        /// Chooses the file that LoadFile reads afterwards. With withdialog false the current
        /// FileName is checked as it is, so it must not be null, or EndsWith throws.
        /// </summary>
        public bool OpenFile(bool withdialog = true)
        {
            if (withdialog)
            {
                var fDialog = new System.Windows.Forms.OpenFileDialog();

                // When GetTypes returns -44 only .dps files are offered; otherwise .elridex files
                // may be picked as well.
                if (this.GetTypes() == -44)
                {
                    fDialog.Filter = "Files (*.dps)|*.dps";
                }
                else
                {
                    fDialog.Filter = "Files (*.dps;*.elridex)|*.dps;*.elridex";
                }

                var result = fDialog.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }

                FileName = fDialog.FileName;
                IsElridexFileLoaded = false;
            }


            // The extension test is case-sensitive, so a file ending in ".ELRIDEX" goes down the
            // native path.
            if (FileName.EndsWith(".elridex"))
            {
                // lade datei 


                var converter = new ElridexConverter();
                // A state of 0 means the external trainer software is missing and a negative state
                // means the plug-in failed to load; in both cases IsElridexFileLoaded stays false.
                int state = converter.LoadElridexReference();

                if(state == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Datei konnte nicht eingelesen werden, weil auf Ihrem System die Elridex-Software nicht installiert ist.\n\nBitte installieren Sie die Elridex-Software.\n\nDownload:\n\nhttp://www.elridex.com", "Hinweis");
                    return false;
                }

                if (state < 0)
                {
                    System.Windows.Forms.MessageBox.Show("Datei konnte nicht eingelesen werden, weil auf das \"ElridexPlugIn\" nicht geladen werden konnte.\n\nBitte installieren Sie die Software neu.", "Hinweis");
                    return false;
                }

                // A positive state is the only case that sets the flag; for other extensions it
                // keeps the value set above, or its earlier value when no dialog was shown.
                IsElridexFileLoaded = true;
            }
            return true;
        }

        // Lade xml file
        public bool LoadFile()
        {
            // Reads FileName through SaveShot and replaces the shared shots, diary series and
            // analysis with the file's contents. Any exception makes it return false, but
            // providers that were already updated before the failure keep their new values.
            if (string.IsNullOrEmpty(FileName))
            {
                return false;
            }


            try
            {
                SaveShot saver = new SaveShot();
                saver.NoElridex = false;
                // Shooter gets a fresh object and tmp is passed by ref, so Load may hand back a
                // different shooter in tmp; tmp, not the Shooter property, is what gets registered
                // with the ShooterProvider below.
                Shooter = new Shooter();

                var tmp = Shooter;
                LoadResults results = saver.Load(FileName, ref tmp);

                // Files flagged as security files are refused before any provider is changed.
                if (saver.IsSecurity == true)
                {
                    System.Windows.Forms.MessageBox.Show("Diese Datei kann nur beim BULI Simulator eingelesen werden.", "Hinweis");
                    return false;
                }


                // The loaded collections replace the shared ones outright; nothing from the
                // previous session is merged in.
                ProviderFactory.Instance.ShotSourceProvider.Shots = results.Shots;
                ProviderFactory.Instance.DiaryProvider.DiaryDatas = results.Diaries;
                ProviderFactory.Instance.DiaryProvider.Analyse = results.Analyse;


                // When the file carries common diary settings they replace the active
                // configuration, so the sight and tunnel values copied into new series below then
                // come from the file.
                if (results.CommonDiaryDatas != null)
                {
                    // Schnitzer Optionen in Configuration schreiben
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary = results.CommonDiaryDatas;
                }


                if (ProviderFactory.Instance.ShotSourceProvider.Shots != null)
                {
                    // shotNbr advances for every slot, including slots with no scored element, so
                    // the index handed to Calc is the slot's position rather than a count of
                    // scored shots.
                    int shotNbr = 0;
                    foreach (var serieShots in ProviderFactory.Instance.ShotSourceProvider.Shots)
                    {
                        // The first element with a result other than -1 stands for the slot's
                        // shot; slots without one are left out of the calculation.
                        var test = serieShots.Value.FirstOrDefault(n => n.Result != -1);
                        if (test != null)
                        {
                            Calc.CalcAllMeasureValues(test, serieShots.Value, shotNbr);
                        }

                        shotNbr++;
                    }


                    // Keeps the slots that hold a scored training element (IsMatch false) and
                    // takes the first scored element of each.
                    var permutated =
                        ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                            n => n.FirstOrDefault(m => m.Result != -1 && m.IsMatch == false) != null).Select(
                                                            n =>
                            n.FirstOrDefault(m => m.Result != -1));

                    if (permutated.Count() > 0)
                    {
                        // ist Probeschnitt, teile Schnitz in 10 Schuessen auf
                        if (ProviderFactory.Instance.DiaryProvider.DiaryDatas.Any(n => n.IsMatch == false) == false)
                        {
                            // Series are generated only when the loaded diary has no training
                            // entry, so diary series saved in the file are kept unchanged.
                            var test = permutated.ToList();

                            // Number of series of ten, rounded up: 25 shots give 2 + 1 = 3 series
                            // covering shots 1-10, 11-20 and 21-25, while 20 shots give exactly 2.
                            // The count is never zero here, since the Count check above passed.
                            int al = test.Count / 10 + ((test.Count % 10 == 0 && test.Count > 0) ? 0 : 1);
                            for (var i = 0; i < al; i++)
                            {
                                var serie = test.Skip(i * 10).Take(10).ToList();

                                var data = new SerieDiaryData();
                                data.IsMatch = false;
                                data.BeginShotNbr = i * 10 + 1;
                                // EndShotNbr uses the series' real size, so the last, shorter
                                // series ends at the final shot number, 25 in the example above.
                                data.EndShotNbr = i * 10 + serie.Count;
                                data.SightColor = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightColor;
                                data.SightPoly = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightPoly;
                                data.SightDiameter = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightDiameter;
                                data.TunnelColor = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.TunnelColor;
                                data.TunnelDiameter = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.TunnelDiameter;
                                ProviderFactory.Instance.DiaryProvider.DiaryDatas.Add(data);
                            }

                        }
                    }

                    // Same grouping for match shots; their numbering starts at 1 again,
                    // independent of the training series.
                    var match = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                            n => n.FirstOrDefault(m => m.Result != -1 && m.IsMatch == true) != null).Select(
                                                            n =>
                                                            n.FirstOrDefault(m => m.Result != -1));

                    if (match.Count() > 0)
                    {
                        // ist Ernst, teile Schnitz in 10 Schuessen auf
                        if (ProviderFactory.Instance.DiaryProvider.DiaryDatas.Any(n => n.IsMatch == true) == false)
                        {
                            // Match series are likewise created only when no match entry exists in
                            // the loaded diary.
                            var test = match.ToList();

                            int al = test.Count / 10 + ((test.Count % 10 == 0 && test.Count > 0) ? 0 : 1);
                            for (var i = 0; i < al; i++)
                            {
                                var serie = test.Skip(i * 10).Take(10).ToList();

                                var data = new SerieDiaryData();
                                data.IsMatch = true;
                                data.BeginShotNbr = i * 10 + 1;
                                data.EndShotNbr = i * 10 + serie.Count;
                                data.SightColor = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightColor;
                                data.SightPoly = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightPoly;
                                data.SightDiameter = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightDiameter;
                                data.TunnelColor = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.TunnelColor;
                                data.TunnelDiameter = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.TunnelDiameter;
                                ProviderFactory.Instance.DiaryProvider.DiaryDatas.Add(data);
                            }
                        }
                    }
                }

                
                // The shooter returned by Load is added and the shooter list is saved at once, so
                // loading a file also persists its shooter.
                if (tmp != null)
                {
                    ProviderFactory.Instance.ShooterProvider.AddShooter(tmp);
                    ProviderFactory.Instance.ShooterProvider.SaveShooterList();
                }


                NoElridex = true;


                // A first slot holding more than one element means trace points were recorded
                // alongside the shot; a single element per slot is treated as a bare result
                // without trace, and an empty dictionary also leaves NoElridex true.
                if (ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
                {
                    if (ProviderFactory.Instance.ShotSourceProvider.Shots.ElementAt(0).Value.Count > 1)
                    {
                        NoElridex = false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
            }
            // Reached only after an exception; the caller gets false and no message is shown.
            return false;
        }


        // load file from security
        public bool LoadSecurityFile(string filename)
        {
            // Loads a file into the separate SecurityShots collection, leaving the regular shots,
            // diary and shooter list as they are. NoElridex is set true whatever the file holds,
            // and a missing file or any exception returns false.
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            // existiert datei?
            if (!System.IO.File.Exists(filename))
            {
                return false;
            }

            try
            {
                SaveShot saver = new SaveShot();
                saver.NoElridex = false;
                // The Shooter property is still replaced by a new object, even though the shooter
                // read here is not registered anywhere.
                Shooter = new Shooter();

                var tmp = Shooter;
                LoadResults results = saver.Load(filename, ref tmp);

                if (results != null)
                {
                    ProviderFactory.Instance.ShotSourceProvider.SecurityShots = results.Shots;
                }

                NoElridex = true;
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        // Verwamdelt Web Schuss dps
        public Dictionary<Shooter, Dictionary<int, List<ElementTrace>>> LoadWebFile(string filename)
        {
            // Reads a file and wraps its shooter and shots in a one-entry dictionary keyed by that
            // shooter; no provider is changed, but the Shooter property is replaced. A missing
            // file, a load without shots or any exception gives null.
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            // existiert datei?
            if (!System.IO.File.Exists(filename))
            {
                return null;
            }

            try
            {
                SaveShot saver = new SaveShot();
                saver.NoElridex = false;
                Shooter = new Shooter();

                var tmp = Shooter;
                LoadResults results = saver.Load(filename, ref tmp);

                if (results != null && results.Shots != null && results.Shots.Count > 0)
                {
                    var lstWebSchuetzen = new Dictionary<Shooter, Dictionary<int, List<ElementTrace>>>();
                    // The key is tmp, which Load may have replaced, so the dictionary holds the
                    // shooter actually read from the file.
                    lstWebSchuetzen.Add(tmp, results.Shots);
                    return lstWebSchuetzen;
                }
            }
            catch (Exception)
            {

            }
            return null;
        }


        // Save file
        public bool SaveFile()
        {
            // Writes the current shots, diary series, analysis and diary settings through the
            // overload that takes no path. A selected shooter is required; without one nothing is
            // saved and false is returned. Exceptions from Save are not caught here.
            var saver = new SaveShot();
            saver.TargetTyp = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            // The flag comes from IsOnlyShot in the active configuration, not from this provider's
            // own NoElridex property.
            saver.NoElridex = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot;
            this.Shooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.IsSelected);
            if (this.Shooter == null)
            {
                return false;
            }

            saver.Save(ProviderFactory.Instance.ShotSourceProvider.Shots, this.Shooter, ProviderFactory.Instance.DiaryProvider.DiaryDatas, ProviderFactory.Instance.DiaryProvider.Analyse, ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary);
            return true;
        }

        /// <summary>
        /// True only for the file named by this instance's GUID, not for older autosaves lying in
        /// the same folder.
        /// </summary>
        public bool ExistsTmpFile()
        {
            return File.Exists(this.TmpFileName);
        }

        /// <summary>
        /// Removes each .dps file in the autosave folder whose creation date is more than 30
        /// calendar days back, including files written by other instances. Only dates are compared:
        /// a file created 31 days before today is deleted, one created exactly 30 days before
        /// stays. A file that cannot be deleted is skipped.
        /// </summary>
        public void CleanUpOldTempFiles() // delete temp files older then 30 days
		{
			var folder = Path.GetDirectoryName(this.TmpFileName);
            var files = System.IO.Directory.GetFiles(folder, "*.dps");

            foreach (var f in files)
            {
                var fileDate = System.IO.File.GetCreationTime(f);
                var today = DateTime.Now;
                if (today.Date.Subtract(fileDate.Date).TotalDays > 30)
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch
                    {
                        
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only this instance's autosave; a failed delete is ignored.
        /// </summary>
        public void DeleteTmpFile()
        {
            if (this.ExistsTmpFile())
            {
                try
                {
                    File.Delete(this.TmpFileName);
                }
                catch
                {
                    
                }
            }
        }

        /// <summary>
        /// Restores what SaveTmpFile wrote: the shots, the shooter (which is added and persisted)
        /// and the target type. Diary series and analysis are not touched. NoElridex follows the
        /// same first-slot rule as in LoadFile, and any exception returns false.
        /// </summary>
        public bool LoadTmpFile()
        {
            if (string.IsNullOrEmpty(this.TmpFileName))
            {
                return false;
            }

            // existiert datei?
            if (!System.IO.File.Exists(this.TmpFileName))
            {
                return false;
            }

            try
            {
				SaveShot saver = new SaveShot();
                saver.NoElridex = false;
                Shooter = new Shooter();

                var tmp = Shooter;
				LoadResults results = saver.Load(this.TmpFileName, ref tmp);

                if (results != null)
                {
                    ProviderFactory.Instance.ShotSourceProvider.Shots = results.Shots;
                }

                if (tmp != null)
                {
                    ProviderFactory.Instance.ShooterProvider.AddShooter(tmp);
                    ProviderFactory.Instance.ShooterProvider.SaveShooterList();
                }

                // The target type stored with the autosave replaces the active one.
                ProviderFactory.Instance.TargetProvider.ActualTargetType = saver.TargetTyp;
                NoElridex = true;


                if (ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
                {
                    if (ProviderFactory.Instance.ShotSourceProvider.Shots.ElementAt(0).Value.Count >1)
                    {
                        NoElridex = false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Writes the current shots with the selected shooter to this instance's autosave path,
        /// passing null for diary data, analysis and settings, matching what LoadTmpFile restores.
        /// Returns false when no shooter is selected or when saving throws.
        /// </summary>
        public bool SaveTmpFile()
        {
            try
            {
                var saver = new SaveShot();
                saver.TargetTyp = ProviderFactory.Instance.TargetProvider.ActualTargetType;
                saver.NoElridex = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot;
                this.Shooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.IsSelected).FirstOrDefault();

                if (this.Shooter == null)
                {
                    return false;
                }

				saver.Save(this.TmpFileName, ProviderFactory.Instance.ShotSourceProvider.Shots, this.Shooter, false, null, null, null);
                return true;
            }
            catch
            {
            }
            return false;
        }

        // Save file
        public bool SaveAsXML()
        {
            // Exports every shot slot to an XML file with the shooter name, per-shot attributes,
            // all trace points and sensor data. The registration check runs before the dialog and
            // the empty-session check after it, so an empty session still shows the save dialog
            // first.
            var languageProvider = ProviderFactory.Instance.LanguageProvider;

            var sfDialog = new System.Windows.Forms.SaveFileDialog();

            if (this.GetTypes() == -44)
            {
                System.Windows.Forms.MessageBox.Show(languageProvider.GetText("Text260"), languageProvider.GetText("Text182"));
                return false;
            }

            sfDialog.Filter = "Files (*.xml)|*.xml";
            // The suggested name is FileName's base name with .xml; when FileName is null or empty
            // the suggestion is just ".xml".
            var fn = Path.GetFileNameWithoutExtension(this.FileName);
            sfDialog.FileName = fn + ".xml";

            var result = sfDialog.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }

            var xmlFileName = sfDialog.FileName;

            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null ||
                ProviderFactory.Instance.ShotSourceProvider.Shots.Count() == 0)
            {
                System.Windows.Forms.MessageBox.Show(languageProvider.GetText("Text261"), languageProvider.GetText("Text182"));
                return false;
            }

            System.Xml.XmlTextWriter tw = new System.Xml.XmlTextWriter(xmlFileName, System.Text.Encoding.UTF8);

            //Anfang
            tw.WriteStartDocument();
            tw.WriteStartElement("ShotAnalyzerExport");

            //weitere Werte
            tw.WriteStartElement("Shooter");


            // SingleOrDefault requires at most one selected shooter; with none, the Shooter
            // element is written without a Name attribute.
            var shooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.SingleOrDefault(n => n.IsSelected);
            if (shooter != null)
            {
                // A surname gives "first last"; an empty surname gives the first name alone.
                var fullName = !string.IsNullOrEmpty(shooter.Nachname) ? shooter.Vorname + " " + shooter.Nachname : shooter.Vorname;
                tw.WriteAttributeString("Name", fullName);
            }

            tw.WriteEndElement();

            tw.WriteStartElement("Shots");
            var shotNbr = 0;
            // isMatch switches from false to true once, at the first match shot, and never back;
            // shotNbr is reset at that moment, so match shots are numbered from 1 again. Example:
            // three training shots get 1, 2 and 3, and the following match shots 1, 2 and so on.
            var isMatch = false;

            foreach (KeyValuePair<int, List<ElementTrace>> entry in ProviderFactory.Instance.ShotSourceProvider.Shots)
            {
                tw.WriteStartElement("Shot");


                var firstShot = entry.Value.FirstOrDefault();
                var lastShot = entry.Value.LastOrDefault();
                // Each slot must hold at most one element with a result other than -1, since
                // SingleOrDefault throws on more; a slot with none gets a Shot element without
                // attributes, holding only Points.
                var shot = entry.Value.SingleOrDefault(n => n.Result != -1);
                if (shot != null)
                {
                    if (isMatch == false)
                    {
                        // The match flag is taken from the attached AnlagenShot when there is one,
                        // otherwise from the element itself; the same choice applies to Result, X
                        // and Y below.
                        if (isMatch != (shot.AnlagenShot != null ? shot.AnlagenShot.Match : shot.IsMatch))
                        {
                            isMatch = true;
                            shotNbr = 0;
                        }
                    }

                    shotNbr++;
                    tw.WriteStartAttribute("ShotNbr");
                    tw.WriteValue(shotNbr);
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("Result");
                    tw.WriteValue(shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result);
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("ShotX");
                    tw.WriteValue(shot.AnlagenShot != null ? shot.AnlagenShot.X : shot.X);
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("ShotY");
                    // Y is written negated, here and for every trace point.
                    tw.WriteValue(shot.AnlagenShot != null ? -shot.AnlagenShot.Y : -shot.Y);
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("IsMatch");
                    tw.WriteValue(shot.AnlagenShot != null ? shot.AnlagenShot.Match : shot.IsMatch);
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("StartTime");
                    if (firstShot != null)
                    {
                        tw.WriteString(firstShot.Time.ToString("dd.MM.yyyy HH:mm:ss.fff"));
                    }
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("EndTime");
                    if (lastShot != null)
                    {
                        tw.WriteString(lastShot.Time.ToString("dd.MM.yyyy HH:mm:ss.fff"));
                    }
                    tw.WriteEndAttribute();

                    // Span from the slot's first to its last element; for example, 12:00:00.000 to
                    // 12:00:03.250 gives 3250.
                    tw.WriteStartAttribute("TotalTimeInMs");
                    if (firstShot != null && lastShot != null)
                    {
                        tw.WriteValue(lastShot.Time.Subtract(firstShot.Time).TotalMilliseconds);
                    }
                    tw.WriteEndAttribute();
                }


                tw.WriteStartElement("Points");
                foreach (ElementTrace point in entry.Value)
                {
                    tw.WriteStartElement("Point");
                    tw.WriteStartAttribute("Time");
                    tw.WriteString(point.Time.ToString("HH:mm:ss.fff"));
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("IsShot");
                    tw.WriteValue(point.IsShot);
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("X");
                    // When a point has an AnlagenShot, that shot's X and Y are added to the
                    // point's own coordinates before writing.
                    tw.WriteValue(point.AnlagenShot != null ? point.X + point.AnlagenShot.X : point.X);
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("Y");
                    tw.WriteValue(point.AnlagenShot != null ? -(point.Y + point.AnlagenShot.Y) : -point.Y);
                    tw.WriteEndAttribute();

                    tw.WriteStartAttribute("Trigger");
                    tw.WriteValue(point.Trigger);
                    tw.WriteEndAttribute();

                    tw.WriteEndElement();
                }
                tw.WriteEndElement();


                // Sensor data is written only for a slot with a scored element that carries
                // Feedbacks.
                if (shot != null && shot.Feedbacks != null)
                {
                    tw.WriteStartElement("Sensor");
                    foreach (Feedback data in shot.Feedbacks)
                    {
                        tw.WriteStartElement("Data");
                        tw.WriteStartAttribute("Time");
                        tw.WriteString(data.Time.ToString("HH:mm:ss.fff"));
                        tw.WriteEndAttribute();

                        // Values get numbered attribute names padded to three digits: Value001,
                        // Value002 and so on.
                        var i = 1;
                        foreach (var uk in data.Values)
                        {
                            var value = (double)uk;

                            tw.WriteStartAttribute("Value" + String.Format("{0:000}", i));
                            tw.WriteValue(value);
                            tw.WriteEndAttribute();

                            i++;
                        }

                        tw.WriteEndElement();
                    }
                    tw.WriteEndElement();
                }
                

                tw.WriteEndElement();
            }

            tw.WriteEndElement();

            tw.WriteEndElement();
            tw.WriteEndDocument();
            tw.Close();

            System.Windows.Forms.MessageBox.Show(languageProvider.GetText("Text262"), languageProvider.GetText("Text182"));
            return true;
        }


        /// <summary>
        /// Writes the scored shots to a .buli file in a folder the user picks, after checks on
        /// registration, the match score sum and the match duration. When the checks pass, the
        /// session's shots are replaced by the rebuilt scored shots and stay that way after the
        /// save.
        /// </summary>
        public void SaveAsBuLiFile()
        {
            var languageProvider = ProviderFactory.Instance.LanguageProvider;

            var fbDialog = new System.Windows.Forms.FolderBrowserDialog();

            if (GetTypes() == -44)
            {
                System.Windows.Forms.MessageBox.Show(languageProvider.GetText("Text260"), languageProvider.GetText("Text182"));
                return;
            }


            if (!string.IsNullOrEmpty(ProviderFactory.Instance.FileProvider.FileName))
            {
                // Reads FileName from the FileProvider held by ProviderFactory, not from this
                // instance, to start the folder browser in that file's directory.
                var defaultPath = Path.GetDirectoryName(ProviderFactory.Instance.FileProvider.FileName);
                if (!string.IsNullOrEmpty(defaultPath))
                {
                    fbDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
                    fbDialog.SelectedPath = defaultPath;
                }
            }

            var result = fbDialog.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            var dirPath = fbDialog.SelectedPath;
            var saveShotLib = new SaveShot();

            // Non-match slots with a scored element, each reduced to its first scored element; all
            // of them are kept.
            var allShots = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                n =>
                n.Where(a => a.Result != -1).FirstOrDefault(t=> t.IsMatch == false) != null)
                .Select(n => n.Where(m => m.Result != -1).First()).ToList();

            // Match slots reduced the same way, but only the first 40 are taken, so the score sum
            // and time span below cover at most 40 shots.
            var allMatch = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                n =>
                n.Where(a => a.Result != -1).FirstOrDefault(t => t.IsMatch == true) != null)
                .Select(n => n.Where(m => m.Result != -1).First()).Take(40).ToList();


            // The sum is checked to lie within 100 points below the maximum of 10 per shot: with
            // 40 shots it must be above 300 and at most 400. Otherwise no file is written and no
            // completion message is shown.
            var all = allMatch.Sum(n => (int)n.Result);
            if (all > (allMatch.Count() * 10 - 100) && all <= (allMatch.Count() * 10))
            {
                var max = allMatch.OrderByDescending(n => n.Time).FirstOrDefault();
                // With no match shots the method returns before the session is cleared, without
                // writing a file or showing a message.
                if (max == null)
                {
                    return;
                }
                // min and max are the earliest and the latest match shot by Time.
                var min = allMatch.OrderBy(n => n.Time).FirstOrDefault();

                // Match shots spanning 50 minutes or more from first to last are refused; the
                // session is left as it is.
                if ((int)max.Time.Subtract(min.Time).TotalMinutes >= 50)
                {
                    System.Windows.Forms.MessageBox.Show(languageProvider.GetText("Text263"), languageProvider.GetText("Text182"));
                    return;
                }

                // Once the checks pass, the shared shots are reset and refilled below; only the
                // values copied into each new AnlagenShot are handed to AddShot.
                ProviderFactory.Instance.ShotSourceProvider.Reset();

                // kopiere alle tmpShots in aktuelle Dictionary
                foreach (var shot in allShots)
                {
                    // Values come from the attached AnlagenShot when there is one, otherwise from
                    // the element itself, whose Time then also serves as ReseiveTime.
                    var aShot = new AnlagenShot();
                    aShot.Match = shot.IsMatch;
                    aShot.Nr = shot.ShotIndex;
                    aShot.ReseiveTime = shot.AnlagenShot != null ? shot.AnlagenShot.ReseiveTime : shot.Time;
                    aShot.Result = shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result;
                    aShot.Time = shot.AnlagenShot != null ? shot.AnlagenShot.Time : shot.Time;
                    aShot.X = shot.AnlagenShot != null ? shot.AnlagenShot.X : shot.X;
                    aShot.Y = shot.AnlagenShot != null ? shot.AnlagenShot.Y : shot.Y;

                    // Training shots are added first, then the match shots in the loop below.
                    ProviderFactory.Instance.ShotSourceProvider.AddShot(aShot, false);
                }


                // kopiere alle tmpShots in aktuelle Dictionary
                foreach (var shot in allMatch)
                {
                    var aShot = new AnlagenShot();
                    aShot.Match = shot.IsMatch;
                    aShot.Nr = shot.ShotIndex;
                    aShot.ReseiveTime = shot.AnlagenShot != null ? shot.AnlagenShot.ReseiveTime : shot.Time;
                    aShot.Result = shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result;
                    aShot.Time = shot.AnlagenShot != null ? shot.AnlagenShot.Time : shot.Time;
                    aShot.X = shot.AnlagenShot != null ? shot.AnlagenShot.X : shot.X;
                    aShot.Y = shot.AnlagenShot != null ? shot.AnlagenShot.Y : shot.Y;

                    ProviderFactory.Instance.ShotSourceProvider.AddShot(aShot, false);
                }
                var sh = ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.IsSelected).FirstOrDefault();
                // The file name is a new GUID without dashes plus .buli, so each export creates a
                // new file in the chosen folder.
                saveShotLib.Save(Path.Combine(dirPath, Guid.NewGuid().ToString().Replace("-", "") + ".buli"), ProviderFactory.Instance.ShotSourceProvider.Shots, sh, true, null, null, null);
                System.Windows.Forms.MessageBox.Show(languageProvider.GetText("Text262"), languageProvider.GetText("Text182"));
            }
        }
    }
}
