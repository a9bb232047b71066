/*
 * Handles the main window's File menu and forwards the other menu entries to existing button
 * handlers, with all shared state reached through the ProviderFactory.Instance singleton. To open
 * a file, the user picks it on the UI thread. Any running game animations are stopped, and then a
 * background thread loads the file. That thread marshals four steps onto the dispatcher in a fixed
 * order: show the wait panel, load, update the UI, hide the panel. The export, print and settings
 * paths all read the same shot collection. Accepting the settings dialog recomputes measure values
 * for every shot list and redraws the table and targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ShotAnalyzer.Sichten;
using ShotAnalyzer.Spiele;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Anlagen;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.Utilities;
using System.Threading;
using System.Windows.Threading;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {

        /// <summary>
        /// Returns true only when at least one shot list exists and SaveAsXML reports success. It
        /// returns false when there are no shots or the save fails.
        /// </summary>
        private bool Export()
        {
            if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
            {
                if (ProviderFactory.Instance.FileProvider.SaveAsXML())
                {
                    return true;
                }
            }
            return false;
        }

        private bool ExportAsBuLiFile()
        {
            if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
            {
                LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;
                // Keeps each shot list that contains an element with Result != -1 and IsMatch set.
                // From each kept list it takes the first element with Result != -1, which need not
                // be the IsMatch one, and caps the result at 40. For example, 45 qualifying lists
                // give 40 entries and the file is written, while 39 give 39 and the message is
                // shown.
                List<ElementTrace> shoterShots = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.Where(m => m.Result != -1 && m.IsMatch).FirstOrDefault() != null).Select(n => n.Where(m => m.Result != -1).First()).Take(40).ToList();
                // Because Take(40) caps the count, this test passes for 40 or more qualifying
                // lists and fails for fewer.
                if (shoterShots.Count == 40)
                {
                    ProviderFactory.Instance.FileProvider.SaveAsBuLiFile();
                }
                else
                {
                    MessageBox.Show(lp.GetText("Text259"), lp.GetText("Text182"));
                }
            }
            // Returns true on every path, including when no shots exist or the count check fails,
            // so the result does not report whether a file was written.
            return true;
        }

        private void MenuItem_Datei_Öffnen_Click(object sender, RoutedEventArgs e)
        {
            // Opening is refused while a device is connected or the startup worker flag
            // mStartAnlagenWorker is set, so loaded data cannot mix with live shots.
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected || mStartAnlagenWorker)
            {
                MessageBox.Show(ProviderFactory.Instance.LanguageProvider.GetText("Text253"), ProviderFactory.Instance.LanguageProvider.GetText("Text182"));
            }
            else
            {
                // OpenFile(true) only has to return true for loading to start; the file contents
                // are read later by LoadFile on the worker thread.
                if (ProviderFactory.Instance.FileProvider.OpenFile(true))
                {
                    // Animations are stopped before loading; UpdateUIAfterLoadFile restarts those
                    // whose control is still visible.
                    PyramidGame.StopAnimation();
                    FallDownGame.StopAnimation();
                    TenthsGame.StopAnimation();

                    // Event mit Handler starten
                    ShowWaitPanelEvent += ShowWaitInfoControlForLoad;
                    // LoadWorker shows and hides the wait panel only when these events have
                    // subscribers, so the subscriptions must exist before the thread starts.
                    HideWaitPanelEvent += HideWaitInfoControl;

                    // The window is handed to the thread as its parameter, and LoadWorker casts it
                    // back to reach the dispatcher.
                    mLoadThread = new Thread(LoadWorker);
                    mLoadThread.Start(this);
                }
            }
        }

        /// <summary>
        /// Aktualisiert die Controller für die Schiebnenansicht
        /// </summary>
        private void UpdateTargetSettings()
        {
            this.Target.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
        }

        /// <summary>
        /// Aktualisiert die Controller für die Halteraumverteilung
        /// </summary>
        private void UpdateViewDiffSettings()
        {
            this.ViewDiffView.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            this.ViewDiffView.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            this.ViewDiffView.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
        }

        /// <summary>
        /// Runs on mLoadThread. Each UI step goes through Dispatcher.Invoke, which blocks until the
        /// UI thread has run it, so show, update and hide happen strictly in order around the load.
        /// </summary>
        private void LoadWorker(object param)
        {
            // Any parameter that is not a MainWindow makes the worker return without doing
            // anything.
            if (param is MainWindow)
            {
                var control = param as MainWindow;
                if (control.ShowWaitPanelEvent != null)
                {
                    // Called synchronously so the wait panel is visible before the load starts;
                    // the worker passes itself as sender and null event args.
                    control.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<Object, EventArgs>(control.ShowWaitInfoControlForLoad), this, null);
                }
                // The load itself runs on the background thread, so the UI thread stays free while
                // the file is read.
                bool valid_load = control.LoadFile();
                // The UI update runs even after a failed load, so visible games still get their
                // animations restarted.
                control.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<bool>(control.UpdateUIAfterLoadFile), valid_load);
                if (control.HideWaitPanelEvent != null)
                {
                    control.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<Object, EventArgs>(control.HideWaitInfoControl), this, null);
                }
            }
        }

        private bool LoadFile()
        {
            return ProviderFactory.Instance.FileProvider.LoadFile();
        }

        /// <summary>
        /// On success, the controls are refreshed and the temporary file is deleted; on failure,
        /// both are skipped. In both cases each visible game restarts its animation.
        /// </summary>
        private void UpdateUIAfterLoadFile(bool valid_load)
        {
            if (valid_load)
            {
                UpdateControlsAfterOpenFile();
                // The temporary file is deleted only after the controls have been updated from the
                // loaded data.
                ProviderFactory.Instance.FileProvider.DeleteTmpFile();
            }
            if (this.PyramidGame.Visibility == Visibility.Visible)
            {
                this.PyramidGame.StartAnimation();
            }
            if (this.FallDownGame.Visibility == Visibility.Visible)
            {
                this.FallDownGame.StartAnimation();
            }
            if (this.TenthsGame.Visibility == Visibility.Visible)
            {
                this.TenthsGame.StartAnimation();
            }
        }

        private void MenuItem_Datei_Speichern_Click(object sender, RoutedEventArgs e)
        {
            this.Save();
        }

        private void MenuItem_Datei_Export_Click(object sender, RoutedEventArgs e)
        {
            this.Export();
        }

        private void MenuItem_Datei_ExportAsBuLi_Click(object sender, RoutedEventArgs e)
        {
            this.ExportAsBuLiFile();
        }

        private void MenuItem_Datei_Druckvorschau_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the shots, the current configuration, the first selected shooter (null if
                // none is selected), the target type and the Kaliber. Any exception from this
                // call, not only a missing printer, leads to the same printer message.
                ProviderFactory.Instance.PrintProvider.PrintPreview(ProviderFactory.Instance.ShotSourceProvider.Shots, ProviderFactory.Instance.ConfigurationProvider.ActualConfig, ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.IsSelected).FirstOrDefault(), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
            }
            catch (Exception)
            {
                MessageBox.Show("Es konnte kein Drucker gefunden werden.\n\nBitte stellen Sie sicher, dass ein Drucker installiert ist.", "Hinweis");
            }
        }

        private void MenuItem_Datei_Drucken_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Takes the same inputs as the preview but prints directly, with the same
                // catch-all handling of exceptions.
                ProviderFactory.Instance.PrintProvider.Print(ProviderFactory.Instance.ShotSourceProvider.Shots, ProviderFactory.Instance.ConfigurationProvider.ActualConfig, ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.IsSelected).FirstOrDefault(), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
            }
            catch (Exception)
            {
                MessageBox.Show("Es konnte kein Drucker gefunden werden.\n\nBitte stellen Sie sicher, dass ein Drucker installiert ist.", "Hinweis");
            }
        }

        private void MenuItem_Datei_Beenden_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //Menü Spiele
        private void MenueItem_Spiele_Pyramide_OnClick(object sender, RoutedEventArgs e)
        {
            // Each game and view menu entry forwards to the matching button handler with the
            // window as sender and null event args, so those handlers must not rely on e.
            this.PyramidGameBtn_Click(this, null);
        }

        private void MenueItem_Spiele_Tennis_OnClick(object sender, RoutedEventArgs e)
        {
            this.TennisGameBtn_Click(this, null);
        }

        private void MenueItem_Spiele_Bleib_Drueber_OnClick(object sender, RoutedEventArgs e)
        {
            this.FallDownGameBtn_Click(this, null);
        }

        private void MenueItem_Spiele_Zehntel_OnClick(object sender, RoutedEventArgs e)
        {
            this.TenthsGameBtn_OnClick(this, null);
        }

        private void MenueItem_Spiele_Buli_OnClick(object sender, RoutedEventArgs e)
        {
            this.BuliGameBtn_OnClick(this, null);
        }

        //Menü Sichten
        private void MenueItem_Sichten_Scheibe_OnClick(object sender, RoutedEventArgs e)
        {
            // View menu entries reuse the view button handlers in the same way, so menu and
            // buttons switch views identically.
            this.ScheibensichtBtn_Click(this, null);
        }

        private void MenueItem_Sichten_Schuetzensicht_OnClick(object sender, RoutedEventArgs e)
        {
            this.SchuetzenansichtBtn_Click(this, null);
        }

        private void MenueItem_Sichten_Trefferbilder_OnClick(object sender, RoutedEventArgs e)
        {
            this.TrefferbilderBtn_Click(this, null);
        }

        private void MenueItem_Sichten_Halteraumverteilung_OnClick(object sender, RoutedEventArgs e)
        {
            this.ViewDiffBtn_OnClick(this, null);
        }

        private void MenueItem_Sichten_Statistik_OnClick(object sender, RoutedEventArgs e)
        {
            this.Spread_OnClick(this, null);
        }

        private void MenueItem_Sichten_Tagebuch_OnClick(object sender, RoutedEventArgs e)
        {
            this.Diary_OnClick(this, null);
        }

        private void MenueItem_Sichten_Praesentation_OnClick(object sender, RoutedEventArgs e)
        {
            this.TV_OnClick(this, null);
        }

        //Menü Konfiguration
        private void MenueItem_Konfiguration_Anlagen_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally, so the main window waits until the configuration dialog closes.
            var config = new ConfigurationWindow();
            config.ShowDialog();
        }

        //Menü Help
        private void MenueItem_Help_Registrierung_Click(object sender, RoutedEventArgs e)
        {
            LanveRex.EnumStatus status = Settings.getInstance().RegStatus;

            // The registration dialog is offered only for None, Trial, TrialOver or
            // RegistrationFileDefect; any other status shows the reinstall message instead.
            if (status == LanveRex.EnumStatus.None || status == LanveRex.EnumStatus.Trial || status == LanveRex.EnumStatus.TrialOver
                    || status == LanveRex.EnumStatus.RegistrationFileDefect)
            {
                // A defective registration file first shows an explanation and then still opens
                // the dialog.
                if (status == LanveRex.EnumStatus.RegistrationFileDefect)
                    System.Windows.MessageBox.Show("Die Registrierung konnte nicht erfolgreich gelesen werden. \nBitte führen Sie die Registrierung erneut aus, oder wenden Sie sich an den Systemadministrator.");

                System.Windows.Window registerWindow = new Registrierung.RegistrationWindow();
                registerWindow.ShowDialog();
                // After the dialog closes, the status is queried again from RegistrationManager
                // and stored in Settings, so later checks see the new registration state.
                LanveRex.EnumStatus statusNew = LanveRex.RegistrationManager.StatusRegistration("ShotAnalyzer", "01.00.00");
                Settings.getInstance().RegStatus = statusNew;
            }
            else
            {
                System.Windows.MessageBox.Show("Das Programm ist fehlerhaft installiert!\nBitte installieren Sie das Produkt neu.");
            }
        }

        //Menü Netzwerk
        private void MenueItem_Netzwerk_Einrichten_Click(object sender, RoutedEventArgs e)
        {
            // Opened modally; this handler does nothing with its result.
            var networkSettings = new NetworkSettings();
            networkSettings.ShowDialog();
        }

        private void MenueItem_Konfiguration_Einstellungen(object sender, RoutedEventArgs e)
        {
            DiverseConfigurationWindow diverseConfiguration = new DiverseConfigurationWindow();
            bool? dialogResult = diverseConfiguration.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true (the dialog was
            // accepted) triggers the recalculation.
            if ((dialogResult.HasValue) && (dialogResult.Value))
            {
                if(ProviderFactory.Instance.ShotSourceProvider.Shots != null)
                {
                    // currentRing advances only for lists that contain a valid element, so it is a
                    // zero-based index over qualifying lists. For lists A (valid), B (all -1) and
                    // C (valid), A gets 0 and C gets 1.
                    int currentRing = 0;
                    foreach (var shotList in ProviderFactory.Instance.ShotSourceProvider.Shots)
                    {
                        if (shotList.Value != null)
                        {
                            // The first element with Result != -1 is passed, together with its
                            // whole list and the running index, to Calc.CalcAllMeasureValues.
                            ElementTrace match = shotList.Value.Where(n => n.Result != -1).FirstOrDefault();
                            if (match != null)
                            {
                                Calc.CalcAllMeasureValues(match, shotList.Value, currentRing);
                                currentRing++;
                            }
                        }
                    }
                }
                // The table and all targets are redrawn after any accepted dialog, even when Shots
                // is null.
                this.ShotTable.Refresh(true);
                this.UpdateAllTargets();
            }
        }

    }
}
