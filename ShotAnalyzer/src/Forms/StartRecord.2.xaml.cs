/*
 * Runs the start dialog for a new series, where the user picks a shooter, a discipline and a
 * device/lane setup. Window_Loaded fills the controls from the shared configuration, shooter and
 * target providers, then applies the registration state and the reference check. START re-reads
 * the registration status and runs ValidateShooterValue, then ValidateDevices. Only when both pass
 * do UpdateShooter, UpdateConfig and DialogResult = true follow; Escape and Abbrechen close
 * without saving. A discipline change is written to the target provider as soon as it is selected,
 * so it stays in effect even if the dialog is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using System.Linq;
using ShotAnalyzer.BLL;
using System.ComponentModel;
using ShotAnalyzer.Registrierung;
using System.Globalization;
using LanveRex;
using DiagnosticTips;
using ShotAnalyzer.Converter;

namespace ShotAnalyzer.Forms
{
    public partial class StartRecord : Window
    {
        /// <summary>
        /// Shared language provider that supplies every visible text by key. It is fetched once in
        /// the constructor.
        /// </summary>
        private LanguageProvider langProvider;

        public StartRecord()
        {
            InitializeComponent();
            // Must be assigned before SetLanguage runs, because SetLanguage reads every text
            // through this field.
            langProvider = ProviderFactory.Instance.LanguageProvider;

            SetLanguage();
        }

        /// <summary>
        /// Sets the title, labels and buttons from language keys. ElridexConectivity and
        /// SystemSettings both use the same key, so they always show the same text.
        /// </summary>
        private void SetLanguage()
        {
            Title = langProvider.GetText("Text172");
            SelectShooter.Content = langProvider.GetText("Text110");
            SelectDisziplin.Content = langProvider.GetText("Text45");
            ElridexConectivity.Content = langProvider.GetText("Text201");
            WithoutElridex_Label.Content = langProvider.GetText("Text94");
            WithElridex_Label.Content = langProvider.GetText("Text83");
            OnlyShot_Label.Content = langProvider.GetText("Text140");
            SystemSettings.Content = langProvider.GetText("Text201");
            WithoutElectronicMachine_Label.Content = langProvider.GetText("Text73");
            DisagDevice_Label.Content = langProvider.GetText("Text44");
            Button_START.Content = langProvider.GetText("Text120");
            Button_Abbrechen.Content = langProvider.GetText("Text20");
        }
        /// <summary>
        /// Set to true only by DisziplinListBox_SelectionChanged, and never reset here. The caller
        /// can read it after the dialog closes, whether it was closed with START or cancelled.
        /// </summary>
        public bool HasTargetChange { get; private set; }

        /// <summary>
        /// The lane and IP lists are filled before anything else because the saved lane is picked
        /// from those items. The ELRIDEX check runs last, so an unavailable reference overrides the
        /// ELRIDEX choice loaded from the configuration.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Item Source zuerst, da abhängig davon die Lane ausgewählt wird
            InitConfigSettings();
            InitShooter();
            InitDisziplin();
            // Gives the shooter list keyboard focus, so arrow keys pick a shooter right away and
            // F5/Escape still reach OnKeyUp.
            ShooterListBox.Focus();
            CheckInfo();
            SetInfo();

            ElridexConverter elridexConverter = new ElridexConverter();
            int result = elridexConverter.LoadElridexReference();
            // Any result other than 1 means ELRIDEX cannot be used. The dialog is forced to "without
            // ELRIDEX" with "only shot" checked and locked, so UpdateConfig later saves WithElridex as
            // false.
            if (result != 1)
            {
                WithElridex.IsEnabled = false;
                WithElridex.IsChecked = false;
                WithoutElridex.IsChecked = true;
                OnlyShot.IsEnabled = false;
                OnlyShot.IsChecked = true;
            }
        }

        /// <summary>
        /// Starts from a hidden banner and then shows it by status. Trial shows the days left and
        /// the registration button. TrialOver shows a message and the button, and hides START. Any
        /// other status that is not Registered shows a message without the button and hides START.
        /// Registered leaves the banner collapsed. Hiding START does not block F5, so
        /// Button_START_Click checks the status again itself.
        /// </summary>
        private void SetInfo()
        {
            RegistrationDockPanel.Visibility = Visibility.Collapsed;
            RegistrationButton.Visibility = Visibility.Hidden;
            if (Settings.getInstance().RegStatus == EnumStatus.Trial)
            {
                RegistrationDockPanel.Visibility = Visibility.Visible;
                // The day count is filled into the {0} slot of the localized template; for
                // example, 12 days left gives that template with 12 in place.
                int days = RegistrationManager.TrialDaysLeft("ShotAnalyzer", "01.00.00");
                RegistrationMessage.Text = String.Format(langProvider.GetText("Text113"), days.ToString());
                RegistrationMessage.Foreground = System.Windows.Media.Brushes.Orange;
                RegistrationButton.Visibility = Visibility.Visible;
            }
            else if (Settings.getInstance().RegStatus == EnumStatus.TrialOver)
            {
                RegistrationDockPanel.Visibility = Visibility.Visible;
                RegistrationMessage.Text = langProvider.GetText("Text38");
                RegistrationMessage.Foreground = System.Windows.Media.Brushes.Orange;
                RegistrationButton.Visibility = Visibility.Visible;
                Button_START.Visibility = Visibility.Hidden;
            }
            else if (Settings.getInstance().RegStatus != EnumStatus.Registered)
            {
                RegistrationDockPanel.Visibility = Visibility.Visible;
                RegistrationMessage.Text = langProvider.GetText("Text56");
                RegistrationMessage.Foreground = System.Windows.Media.Brushes.Orange;
                Button_START.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns true only for Trial or Registered, the same two states that Button_START_Click
        /// lets through.
        /// </summary>
        private bool CheckInfo()
        {
            if (Settings.getInstance().RegStatus == EnumStatus.Trial || Settings.getInstance().RegStatus == EnumStatus.Registered)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// F5 starts exactly like the START button, and Escape closes without setting DialogResult,
        /// so the caller sees the dialog as cancelled.
        /// </summary>
        private void CustomerKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // Button_START_Click reads neither sender nor the event args, so passing null
                    // args is harmless.
                    Button_START_Click(this, null);
                    break;
                case Key.Escape:
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Befüllt die Comboboxen mit den darstellbaren Ringgrössen
        /// </summary>
        private void InitDisziplin()
        {
            // Exactly three fixed disciplines are offered, each with a distinct target type.
            List<Disziplin> disziplinen = new List<Disziplin>();
            disziplinen.Add(new BE.Disziplin() { Scheibenart = BE.Enums.Target.Luftgewehr_10m });
            disziplinen.Add(new BE.Disziplin() { Scheibenart = BE.Enums.Target.Luftpistole_10m });
            disziplinen.Add(new BE.Disziplin() { Scheibenart = BE.Enums.Target.Kleinkaliber_50m });

            foreach (Disziplin disziplin in disziplinen)
            {
                this.DisziplinListBox.Items.Add(disziplin);
            }

            // Preselects the entry whose target type matches the provider's current one. If the
            // current type is none of the three, SingleOrDefault yields null and nothing is
            // selected.
            DisziplinListBox.SelectedValue = disziplinen.SingleOrDefault(n => n.Scheibenart == ProviderFactory.Instance.TargetProvider.ActualTargetType);
        }

        /// <summary>
        /// Befüllt die Lane-Comboboxen mit den darstellbaren Bahnen
        /// </summary>
        private void InitConfigSettings()
        {
            // Einstellungen holen
            var cfg = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            WithoutElectronicMachine.IsChecked = cfg.WithoutElectronicMachine;
            MeytonDevice.IsChecked = cfg.IsMeytonDefault;

            // Liste von Meyton IP's
            foreach (var ip in cfg.MeytonIps.OrderBy(n => n))
            {
                // The addresses are added in sorted order, so the list shows them ordered no
                // matter how they are stored.
                MeytonIps.Items.Add(ip);
            }

            if (!string.IsNullOrEmpty(cfg.MeytonIP))
            {
                // If the saved address is not in the list, SingleOrDefault yields null and nothing
                // is selected. A duplicate address in the list would make SingleOrDefault throw.
                MeytonIps.SelectedItem = cfg.MeytonIps.SingleOrDefault(n => n == cfg.MeytonIP);
            }

            HeringDevice.IsChecked = cfg.IsESADefault;

            // Liste von ESA anzuzeigenden Bahnen
            foreach (var laneNbr in cfg.ESALaneNbrs.OrderBy(n => n.LaneNbr))
            {
                HeringLaneNbrs.Items.Add(laneNbr);
            }

            if (!string.IsNullOrEmpty(cfg.ESALine.ToString(CultureInfo.InvariantCulture)))
            {
                // The lane is matched by LaneNbr. A saved line with no matching entry leaves the
                // list without a selection.
                HeringLaneNbrs.SelectedItem = cfg.ESALaneNbrs.SingleOrDefault(n => n.LaneNbr == cfg.ESALine);
            }

            DisagDevice.IsChecked = cfg.IsDisagDefault;

            // Liste von Disag anzuzeigenden Bahnen
            foreach (var laneNbr in cfg.DisagLaneNbrs.OrderBy(n => n.LaneNbr))
            {
                DisagLaneNbrs.Items.Add(laneNbr);
            }

            if (!string.IsNullOrEmpty(cfg.DisagLine.ToString(CultureInfo.InvariantCulture)))
            {
                // Works like the HeringLaneNbrs selection: the match is by LaneNbr, and no match
                // means no selection.
                DisagLaneNbrs.SelectedItem = cfg.DisagLaneNbrs.SingleOrDefault(n => n.LaneNbr == cfg.DisagLine);
            }

            BravorioDevice.IsChecked = cfg.IsBravorioDefault;

            // Liste von Bravorio anzuzeigenden Bahnen
            foreach (var laneNbr in cfg.BravorioLaneNbrs.OrderBy(n => n))
            {
                BravorioLaneNbrs.Items.Add(laneNbr);
            }

            if (!string.IsNullOrEmpty(cfg.BravorioLine.ToString(CultureInfo.InvariantCulture)))
            {
                // BRAVORIO lanes are stored as strings, so the saved int lane is turned into text for
                // the compare.
                BravorioLaneNbrs.SelectedItem = cfg.BravorioLaneNbrs.SingleOrDefault(n => n == cfg.BravorioLine.ToString(CultureInfo.InvariantCulture));
            }

            // OnlyShot is set after WithElridex and WithoutElridex because setting them fires their
            // Checked handlers, which overwrite OnlyShot.
            WithElridex.IsChecked = cfg.WithElridex;
            WithoutElridex.IsChecked = !cfg.WithElridex;
            // Only shot can be changed only when WithElridex is on; without it, the box is locked.
            OnlyShot.IsEnabled = cfg.WithElridex ? true : false;
            // Without ELRIDEX, "only shot" is always checked; with ELRIDEX it follows the saved
            // IsOnlyShot.
            OnlyShot.IsChecked = !cfg.WithElridex || cfg.IsOnlyShot ? true : false;
        }

        private void InitShooter()
        {
            // The list is bound to the provider's shooter list, and the sort descriptions below
            // order the view by Nachname, then Vorname, then Verein.
            ShooterListBox.ItemsSource = ProviderFactory.Instance.ShooterProvider.ShooterListe;
            ShooterListBox.Items.SortDescriptions.Add(new SortDescription("Nachname", ListSortDirection.Ascending));
            ShooterListBox.Items.SortDescriptions.Add(new SortDescription("Vorname", ListSortDirection.Ascending));
            ShooterListBox.Items.SortDescriptions.Add(new SortDescription("Verein", ListSortDirection.Ascending));

            if (ShooterListBox.Items.Count == 0)
            {
                ShooterListBox.SelectedIndex = -1;
            }
            else
            {
                // The loop walks the sorted view, so i is the position in display order. If no
                // shooter is flagged IsSelected, index 0 stays selected. Example: a view of [A, B
                // flagged, C] stops at i = 1.
                int i = 0;
                ShooterListBox.SelectedIndex = 0;
                foreach (var person in ShooterListBox.Items)
                {
                    var shooter = person as Shooter;
                    if (shooter.IsSelected == true)
                    {
                        ShooterListBox.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
                // Scrolls so the preselected shooter is visible even when it sits far down a long
                // list.
                ShooterListBox.ScrollIntoView(ShooterListBox.SelectedItem);
            }
        }

        /// <summary>
        /// Leaves exactly one shooter in the provider list flagged IsSelected, the one chosen here,
        /// and saves the list. The next InitShooter then preselects that shooter.
        /// </summary>
        private void UpdateShooter()
        {
            if (ShooterListBox.SelectedItem == null) return;

            var user = ShooterListBox.SelectedItem as Shooter;
            if (user == null) return;

            foreach (var person in ProviderFactory.Instance.ShooterProvider.ShooterListe)
            {
                person.IsSelected = false;

                if (person == user)
                {
                    person.IsSelected = true;
                }
            }

            ProviderFactory.Instance.ShooterProvider.SaveShooterList();
        }

        private void UpdateConfig()
        {
            // The dialog edits the provider's current configuration object in place, then saves it
            // below.
            var cfg = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            cfg.WithElridex = WithElridex.IsChecked.Value;
            cfg.IsOnlyShot = OnlyShot.IsChecked.Value;
            cfg.WithoutElectronicMachine = WithoutElectronicMachine.IsChecked.Value;
            cfg.IsMeytonDefault = MeytonDevice.IsChecked.Value;
            if (cfg.IsMeytonDefault == true)
            {
                // The address is stored only while this device is the default; otherwise the
                // previously saved address is kept. ValidateDevices has already rejected an empty
                // selection here.
                cfg.MeytonIP = (string)MeytonIps.SelectedItem;
            }
            cfg.IsESADefault = HeringDevice.IsChecked.Value;
            if (cfg.IsESADefault == true)
            {
                // If no lane is selected, the saved ESALine is kept. ValidateDevices does not
                // require a lane for this device.
                LaneConfig laneNbr = HeringLaneNbrs.SelectedItem as LaneConfig;
                if (laneNbr != null)
                {
                    cfg.ESALine = laneNbr.LaneNbr;
                }
            }
            cfg.IsDisagDefault = DisagDevice.IsChecked.Value;
            if (cfg.IsDisagDefault == true)
            {
                // Same rule as for HeringLaneNbrs: with no selected lane, the saved DisagLine is
                // kept.
                LaneConfig laneNbr = DisagLaneNbrs.SelectedItem as LaneConfig;
                if (laneNbr != null)
                {
                    cfg.DisagLine = laneNbr.LaneNbr;
                }
            }
            cfg.IsBravorioDefault = BravorioDevice.IsChecked.Value;
            if (cfg.IsBravorioDefault == true)
            {
                // If the BRAVORIO item does not parse as an int, the saved BravorioLine is left unchanged.
                int bravorioLaneNbr = 1;
                if (Int32.TryParse((string)BravorioLaneNbrs.SelectedItem, out bravorioLaneNbr))
                {
                    cfg.BravorioLine = bravorioLaneNbr;
                }
            }
            
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig = cfg;
            // The configuration is saved before the target type and calibre are set, so those two
            // values go only to TargetProvider, not into this save.
            ProviderFactory.Instance.ConfigurationProvider.Save();

            // The target type is kept when no discipline is selected. The calibre is KK only for 50 m small-bore,
            // and LG for everything else, including air pistol.
            if (DisziplinListBox.SelectedValue != null)
                ProviderFactory.Instance.TargetProvider.ActualTargetType = ((Disziplin)DisziplinListBox.SelectedValue).Scheibenart;

            if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Kleinkaliber_50m)
            {
                ProviderFactory.Instance.TargetProvider.ActualKaliber = Kaliber.KK;
            }
            else
            {
                ProviderFactory.Instance.TargetProvider.ActualKaliber = Kaliber.LG;
            }
        }


        ///<summary>
        /// Ereignis, um die Tastatureingabe zu steuern
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Every key release is marked handled, not only F5 and Escape.
            CustomerKeyUp(e);
            e.Handled = true;
        }

        /// <summary>
        /// Button [START] eine neue Serie aufnehmen
        /// </summary>
        private void Button_START_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads the status and stores it in the shared Settings, so a change since the
            // dialog opened, such as an expired trial, is seen before recording starts.
            EnumStatus reg = RegistrationManager.StatusRegistration("ShotAnalyzer", "01.00.00");
            Settings.getInstance().RegStatus = reg;

            if (Settings.getInstance().RegStatus != EnumStatus.Registered && Settings.getInstance().RegStatus != EnumStatus.Trial)
            {
                // Nicht registriert
                if (Settings.getInstance().RegStatus == EnumStatus.TrialOver)
                {
                    // An expired trial gets its own message and caption; any other unaccepted
                    // status gets the generic unregistered message.
                    MessageBox.Show(langProvider.GetText("Text203"), langProvider.GetText("Text182"));
                }
                else
                {
                    MessageBox.Show(langProvider.GetText("Text56"), langProvider.GetText("Text204"));
                }
                return;
            }

            // Order matters: nothing is saved until both validations pass. Shooter flags are set
            // by ValidateShooterValue first, and are written only later by UpdateShooter.
            if (ValidateShooterValue())
            {
                if (!ValidateDevices())
                {
                    return;
                }
                UpdateShooter();
                UpdateConfig();
                // Setting DialogResult closes a window shown with ShowDialog and returns true to
                // the caller.
                this.DialogResult = true;
                this.Close();
            }
        }

            /// <summary>
            /// Collects every error text into one string and shows it in a single message box. It
            /// returns false when any error was found and true otherwise.
            /// </summary>
            private bool ValidateDevices()
            {
                string err = "";
                string warn = "";

                // At least one source of shots is needed: ELRIDEX or an electronic system.
                if (WithoutElridex.IsChecked == true && WithoutElectronicMachine.IsChecked == true)
                {
                    err += langProvider.GetText("Text205");
                }

                if (MeytonDevice.IsChecked == true)
                {
                    string ip = (string)MeytonIps.SelectedItem;

                    if (string.IsNullOrEmpty(ip))
                    {
                        // The same key is used for a missing address and for a missing BRAVORIO
                        // lane, so both failing appends that text twice.
                        err += langProvider.GetText("Text323");
                    }
                }

                if (BravorioDevice.IsChecked == true)
                {
                    // BRAVORIO entries are strings, so the selected item is read as text; null
                    // means nothing is selected.
                    string name = (string)BravorioLaneNbrs.SelectedItem;

                    if (string.IsNullOrEmpty(name))
                    {
                        err += langProvider.GetText("Text323");
                    }
                }

                if (!string.IsNullOrEmpty(err))
                {
                    if (!string.IsNullOrEmpty(warn))
                    {
                        err += warn;
                    }

                    MessageBox.Show(err, langProvider.GetText("Text182"));
                    return false;
                }
                else if (!string.IsNullOrEmpty(warn))
                {
                    MessageBox.Show(warn, langProvider.GetText("Text182"));
                    return true;
                }

                return true;
            }

            /// <summary>
            /// Fails with one message when the list is empty and another when shooters exist but
            /// none is selected. Otherwise it flags the chosen shooter in the provider list.
            /// </summary>
            private bool ValidateShooterValue()
            {
                if (ShooterListBox.SelectedIndex == -1)
                {
                    if (ShooterListBox.Items.Count == 0)
                    {
                        MessageBox.Show(langProvider.GetText("Text206"), langProvider.GetText("Text182"));
                        return false;
                    }
                    else
                    {
                        MessageBox.Show(langProvider.GetText("Text207"), langProvider.GetText("Text182"));
                        return false;
                    }
                }

                else
                {
                    // SelectedIndex refers to the sorted view, so the shooter is read from Items
                    // rather than from the provider list.
                    Shooter selectedItem = (Shooter)ShooterListBox.Items[ShooterListBox.SelectedIndex];
                    for (int i = 0; i < ProviderFactory.Instance.ShooterProvider.ShooterListe.Count; i++)
                    {
                        ProviderFactory.Instance.ShooterProvider.ShooterListe[i].IsSelected = false;
                        // The match is by ToString text, so two shooters with the same text would
                        // both be flagged. UpdateShooter then narrows the flag to the one selected
                        // object.
                        if (ProviderFactory.Instance.ShooterProvider.ShooterListe[i].ToString() == selectedItem.ToString())
                        {
                            ProviderFactory.Instance.ShooterProvider.ShooterListe[i].IsSelected = true;
                        }
                    }
                }
                return true;
            }



            private void Button_Abbrechen_Click(object sender, RoutedEventArgs e)
            {
                Close();
            }

            private void ShooterListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            }

            /// <summary>
            /// Shows the registration window modally, then re-reads the status and redraws the
            /// banner so it reflects any new registration.
            /// </summary>
            private void RegistrationButton_Click(object sender, RoutedEventArgs e)
            {
                RegistrationWindow regWindow = new RegistrationWindow();
                regWindow.ShowDialog();

                EnumStatus reg = RegistrationManager.StatusRegistration("ShotAnalyzer", "01.00.00");
                Settings.getInstance().RegStatus = reg;

                CheckInfo();
                SetInfo();

            }

            /// <summary>
            /// Opens shooter management modally. This dialog does not run InitShooter again
            /// afterwards.
            /// </summary>
            private void btn_Schuetzenverwaltung_Click(object sender, RoutedEventArgs e)
            {
                ShooterConfiguration shooterFrm = new ShooterConfiguration();
                shooterFrm.ShowDialog();
            }

            private void WithoutElridex_Checked(object sender, RoutedEventArgs e)
            {
                // The Checked handler can run before the OnlyShot field is assigned, for example
                // while the XAML is still loading, so the null check avoids an exception.
                if (OnlyShot != null)
                {
                    OnlyShot.IsEnabled = false;
                    OnlyShot.IsChecked = true;
                }
            }

            private void WithElridex_Checked(object sender, RoutedEventArgs e)
            {
                // Switching to WithElridex unlocks Only shot and clears it. It does not restore
                // the saved IsOnlyShot, which is why InitConfigSettings sets OnlyShot after these
                // radio buttons.
                if (OnlyShot != null)
                {
                    OnlyShot.IsEnabled = true;
                    OnlyShot.IsChecked = false;
                }
            }

            private void DisziplinListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // The target type changes immediately, not only on START, and HasTargetChange
                // records it. A null selection leaves both unchanged.
                if (this.DisziplinListBox.SelectedValue != null)
                {
                    ProviderFactory.Instance.TargetProvider.ActualTargetType = ((Disziplin)DisziplinListBox.SelectedValue).Scheibenart;
                    HasTargetChange = true;
                }
            }

            private void Device_OnChecked(object sender, RoutedEventArgs e)
            {
                CheckTheDevice((RadioButton)sender);
            }

            /// <summary>
            /// Radio buttons in different nested panels are not grouped by WPF, so the whole
            /// Devices panel is cleared by hand before the clicked one is checked. The handler is
            /// detached while IsChecked is set, so setting it cannot call Device_OnChecked again.
            /// </summary>
            private void CheckTheDevice(RadioButton device)
            {
                UncheckAllRadioButtons(this.Devices);
                device.Checked -= Device_OnChecked;
                device.IsChecked = true;
                device.Checked += Device_OnChecked;
            }

            /// <summary>
            /// Walks the children from last to first and recurses into child panels. A RadioButton
            /// inside another kind of container is not reached. The handler is detached around each
            /// change, so clearing a button does not start a new check cycle.
            /// </summary>
            private void UncheckAllRadioButtons(Panel parent)
            {
                for (var i = parent.Children.Count - 1; i >= 0; i--)
                {
                    if (parent.Children[i] is RadioButton)
                    {
                        (parent.Children[i] as RadioButton).Checked -= Device_OnChecked;
                        (parent.Children[i] as RadioButton).IsChecked = false;
                        (parent.Children[i] as RadioButton).Checked += Device_OnChecked;
                    }
                    if (parent.Children[i] is Panel)
                    {
                        UncheckAllRadioButtons(parent.Children[i] as Panel);
                    }
                }
            }



        }
    }
