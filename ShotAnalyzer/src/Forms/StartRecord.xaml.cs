/*
 * Drives a start-of-recording dialog: the user picks a shooter, a discipline, an Elridex
 * connection mode, a target system and an entry mode, and the choices are written back to the
 * shared providers. The constructor and Window_Loaded restore the saved configuration into the
 * controls, with the isInit flag holding back the Checked handlers until that is done. Choosing
 * Elridex Expert or TAP01 starts a discovery finder whose answers are marshalled to the UI thread
 * and merged into the device lists. Start re-reads the licence status, then validates, saves the
 * shooter and configuration, records the chosen device and closes. Cancel stops the finders and
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Registrierung;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for StartRecord.xaml
    /// </summary>
    public partial class StartRecord
    {

        /// <summary>
        /// WiFi discovery answers shown in ElridexMxW2Devices. UpdateElridexMxW2Devices replaces
        /// the whole list with each changed answer. It stays null until the constructor finds a
        /// saved Expert device or WithElridexExpert_Checked creates it.
        /// </summary>
        public List<ElridexWifiDiscoveryAnswer> ElridexMxW2DevicesSource { get; set; }
        /// <summary>
        /// USB counterpart of ElridexMxW2DevicesSource, bound to ElridexMxW2DevicesUsb and filled
        /// from answers whose IsUsbDevice is true.
        /// </summary>
        public List<ElridexWifiDiscoveryAnswer> ElridexMxW2DevicesUsbSource { get; set; }
        /// <summary>
        /// TAP01 answers bound to ElridexTap01Devices. Unlike the Expert lists, entries are matched
        /// by IpAddress rather than Ssid. Each Elridex mode switch replaces it with a fresh empty
        /// list.
        /// </summary>
        public List<ElridexTap01DiscoveryAnswer> ElridexTap01DevicesSource { get; set; }
        /// <summary>
        /// Set by Button_START_Click from the USB combo box, or otherwise the WiFi one, and also
        /// saved as the Device of the Elridex Expert configuration. It stays null when no device
        /// was selected.
        /// </summary>
        public ElridexWifiDiscoveryAnswer SelectedElridexMxW2Device { get; set; }
        /// <summary>
        /// Set by Button_START_Click when TAP01 is checked and a device is selected. Unlike the
        /// Expert device, it is not saved anywhere from this window.
        /// </summary>
        public ElridexTap01DiscoveryAnswer SelectedElridexTap01Device { get; set; }

        /// <summary>
        /// The Expert finder's OnDeviceFound is subscribed in WithElridexExpert_Checked.
        /// WithoutElridex_Checked, WithElridex_Checked and Window_Closing unsubscribe it, and Start
        /// and Cancel stop it.
        /// </summary>
        private readonly ElridexW2 elridexW2Finder = new ElridexW2();
        /// <summary>
        /// Readonly but built in the constructor, because it needs the logger and configuration
        /// providers from ProviderFactory.
        /// </summary>
        private readonly ElridexTap01 elridexTap01Finder;

        private LanguageProvider langProvider;
        /// <summary>
        /// True while controls are filled from the saved configuration. The Elridex, Automatic and
        /// ManualEntry Checked handlers return at once while it is set.
        /// </summary>
        private bool isInit;

        public StartRecord()
        {
            // Set before InitializeComponent because values set in XAML can raise Checked events
            // while the controls are built. WithoutElridex_Checked does not test isInit; it
            // returns early while OnlyShot does not exist yet.
            isInit = true;
            InitializeComponent();
            langProvider = ProviderFactory.Instance.LanguageProvider;
            // The TAP01 finder takes the logger and configuration providers, so it can only be
            // created here once ProviderFactory is available.
            elridexTap01Finder = new ElridexTap01(ProviderFactory.Instance.LoggerProvider, ProviderFactory.Instance.ConfigurationProvider);
            SetLanguage();
            // The MTrigger group is hidden for every user. Later code only changes its IsEnabled,
            // never its Visibility.
            this.MTriggerErfassung.Visibility = Visibility.Hidden;
            if (ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig != null)
            {
                if (ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.Device != null)
                {
                    // The lists exist here only when a Elridex Expert device was saved. Otherwise
                    // WithElridexExpert_Checked creates them before discovery starts.
                    if (ElridexMxW2DevicesSource == null)
                    {
                        ElridexMxW2DevicesSource = new List<ElridexWifiDiscoveryAnswer>();
                    }

                    if (ElridexMxW2DevicesUsbSource == null)
                    {
                        ElridexMxW2DevicesUsbSource = new List<ElridexWifiDiscoveryAnswer>();
                    }
                }
            }
            // Unlike the Expert lists, the TAP01 list always exists after construction, so
            // UpdateElridexTap01Devices can read it without a null check.
            ElridexTap01DevicesSource = new List<ElridexTap01DiscoveryAnswer>();
            isInit = false;
        }

        /// <summary>
        /// The finder may raise this on any thread. BeginInvoke queues the list on this window's
        /// dispatcher, so the source lists and combo boxes are touched only on the UI thread.
        /// </summary>
        private void ElridexW2Finder_OnDeviceFound(object sender, List<ElridexWifiDiscoveryAnswer> e)
        {
            this.Dispatcher.BeginInvoke(new Action<List<ElridexWifiDiscoveryAnswer>>(UpdateElridexMxW2Devices), e);
        }

        /// <summary>
        /// Splits one discovery answer into WiFi and USB groups and merges each into its own list.
        /// A group counts as changed at its first device whose Ssid is not yet listed or whose
        /// IpAddress differs, and the whole list is then replaced by that group. Example: the list
        /// holds A; the answer holds A with the same IP and B. B is new, so the list becomes A, B.
        /// A device missing from an answer does not by itself count as a change.
        /// </summary>
        private void UpdateElridexMxW2Devices(List<ElridexWifiDiscoveryAnswer> e)
        {
            var changed = false;
            var usbDevices = e.Where(n => n.IsUsbDevice).ToList();
            var wifiDevices = e.Where(n => n.IsUsbDevice == false).ToList();
            // An answer without WiFi devices leaves the WiFi list and its combo box as they are.
            if (wifiDevices.Any())
            {
                foreach (var devA in wifiDevices)
                {
                    var elementA = ElridexMxW2DevicesSource.Any(n => n.Ssid == devA.Ssid);
                    if (elementA == false)
                    {
                        changed = true;
                        break;
                    }
                    var elementB = ElridexMxW2DevicesSource.FirstOrDefault(n => n.Ssid == devA.Ssid);
                    if (elementB != null && elementB.IpAddress != devA.IpAddress)
                    {
                        ElridexMxW2DevicesSource.Remove(elementB);
                        ElridexMxW2DevicesSource.Add(devA);
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    ElridexMxW2DevicesSource = wifiDevices;
                    // ItemsSource is assigned again because the property now refers to a new list
                    // object, and the combo box would otherwise keep showing the old one.
                    ElridexMxW2Devices.ItemsSource = ElridexMxW2DevicesSource;
                    // Only a single WiFi device is selected automatically, and only then is Start
                    // enabled, provided the WiFi radio is usable. With two or more devices the
                    // user must choose, and Start keeps its state.
                    if (ElridexMxW2DevicesSource.Count == 1)
                    {
                        ElridexMxW2Devices.SelectedItem = ElridexMxW2DevicesSource.First();
                        if (ElridexMxW2DevicesSource.Count > 0 && WithElridexExpertWifi.IsEnabled)
                        {
                            Button_START.IsEnabled = true;
                        }
                    }
                }
            }

            // The USB group follows the same change rules but never touches Button_START. Start
            // for USB is enabled through WithElridexExpertUsb_Checked once a device is selected.
            if (usbDevices.Any())
            {
                foreach (var devA in usbDevices)
                {
                    var elementA = ElridexMxW2DevicesUsbSource.Any(n => n.Ssid == devA.Ssid);
                    if (elementA == false)
                    {
                        changed = true;
                        break;
                    }
                    var elementB = ElridexMxW2DevicesUsbSource.FirstOrDefault(n => n.Ssid == devA.Ssid);
                    if (elementB != null && elementB.IpAddress != devA.IpAddress)
                    {
                        ElridexMxW2DevicesUsbSource.Remove(elementB);
                        ElridexMxW2DevicesUsbSource.Add(devA);
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    ElridexMxW2DevicesUsbSource = usbDevices;
                    ElridexMxW2DevicesUsb.ItemsSource = ElridexMxW2DevicesUsbSource;
                    if (ElridexMxW2DevicesUsbSource.Count == 1)
                    {
                        ElridexMxW2DevicesUsb.SelectedItem = ElridexMxW2DevicesUsbSource.First();
                    }
                }
            }
        }

        /// <summary>
        /// Same dispatcher hand-off as ElridexW2Finder_OnDeviceFound, for TAP01 answers.
        /// </summary>
        private void ElridexTap01Finder_OnDeviceFound(object sender, List<ElridexTap01DiscoveryAnswer> e)
        {
            this.Dispatcher.BeginInvoke(new Action<List<ElridexTap01DiscoveryAnswer>>(UpdateElridexTap01Devices), e);
        }

        /// <summary>
        /// Merges TAP01 answers into ElridexTap01DevicesSource by IpAddress. A change replaces the
        /// list with the incoming answer as it stands.
        /// </summary>
        private void UpdateElridexTap01Devices(List<ElridexTap01DiscoveryAnswer> e)
        {
            var changed = false;

            // Queued answers can arrive after the user has switched away from TAP01. A null or
            // false IsChecked discards them, so the TAP01 list is not refilled.
            if (!WithElridexTap01.IsChecked.HasValue || WithElridexTap01.IsChecked.Value == false)
            {
                return;
            }

            // An empty answer is ignored, so the previous list and selection stay.
            if (e.Any())
            {
                foreach (var devA in e)
                {
                    var elementA = ElridexTap01DevicesSource.Any(n => n.IpAddress == devA.IpAddress);
                    if (elementA == false)
                    {
                        changed = true;
                        break;
                    }
                    var elementB = ElridexTap01DevicesSource.FirstOrDefault(n => n.IpAddress == devA.IpAddress);
                    if (elementB != null && elementB.IpAddress != devA.IpAddress)
                    {
                        ElridexTap01DevicesSource.Remove(elementB);
                        ElridexTap01DevicesSource.Add(devA);
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    ElridexTap01DevicesSource = e;
                    ElridexTap01Devices.ItemsSource = ElridexTap01DevicesSource;
                    // As with WiFi, only a single device is preselected. But the Start rule below
                    // needs just one or more devices, so two found devices also enable Start.
                    if (ElridexTap01DevicesSource.Count == 1)
                    {
                        ElridexTap01Devices.SelectedItem = ElridexTap01DevicesSource.First();
                    }

                    if (ElridexTap01DevicesSource.Count > 0 && WithElridexTap01.IsEnabled)
                    {
                        Button_START.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Fills window texts from the language provider by key. The two Elridex product labels are
        /// fixed strings and are not translated.
        /// </summary>
        private void SetLanguage()
        {
            this.Title = langProvider.GetText("Text172");
            this.SelectShooter.Content = langProvider.GetText("Text110");
            this.SelectDisziplin.Content = langProvider.GetText("Text45");
            this.ElridexConectivity.Content = langProvider.GetText("Text201");
            this.WithoutElridex_Label.Content = langProvider.GetText("Text94");
            this.WithElridex_Label.Content = "Elridex Professional";
            this.WithElridexExpert_Label.Content = "Elridex Expert";

            this.MTriggerConectivity.Content = langProvider.GetText("Text404");
            this.WithMTrigger_Label.Content = langProvider.GetText("Text406");
            this.WithoutMTrigger_Label.Content = langProvider.GetText("Text405");
            this.OnlyShot_Label.Content = langProvider.GetText("Text140");
            this.SystemSettings.Content = langProvider.GetText("Text202");
            this.WithoutElectronicMachine_Label.Content = langProvider.GetText("Text73");
            this.DisagDevice_Label.Content = langProvider.GetText("Text44");
            this.Button_START.Content = langProvider.GetText("Text120");
            this.Button_Abbrechen.Content = langProvider.GetText("Text20");
            this.EntryGroup.Content = langProvider.GetText("Text370");
            this.ManualEntry_Label.Content = langProvider.GetText("Text371");
            this.Automatic_Label.Content = langProvider.GetText("Text378");
            // Automatic and AutomaticCorrection read the same text key, so both labels always show
            // the same wording.
            this.AutomaticCorrection_Label.Content = langProvider.GetText("Text378");
            this.ManualCorrection_Label.Content = langProvider.GetText("Text450");
            this.btn_Schuetzenverwaltung.Content = langProvider.GetText("Text452");

        }

        /// <summary>
        /// Set by DisziplinListBox_SelectionChanged when a discipline is chosen and never cleared
        /// in this window. Callers can read it after the dialog closes.
        /// </summary>
        public bool HasTargetChange { get; private set; }

        /// <summary>
        /// Runs the restore steps in order: configuration, shooters, disciplines, then focus and
        /// the licence banner. The Expert and TAP01 searches start only at the end, after every
        /// control holds its saved value.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitConfigSettings();
            InitShooter();
            InitDisziplin();
            this.ShooterListBox.Focus();
            CheckInfo();
            SetInfo();

            // The Checked handlers were suppressed during InitConfigSettings, so a restored Elridex
            // Expert or TAP01 choice starts its search here, once loading is done.
            if (this.WithElridexExpert.IsChecked.HasValue)
            {
                if (this.WithElridexExpert.IsChecked.Value)
                {
                    // The handler is called directly because isInit suppressed it when
                    // InitConfigSettings set IsChecked. Passing null for the event args is fine
                    // because neither handler reads them.
                    this.WithElridexExpert_Checked(this, null);
                }
            }
            if (this.WithElridexTap01.IsChecked.HasValue)
            {
                if (this.WithElridexTap01.IsChecked.Value)
                {
                    this.WithElridexTap01_Checked(this, null);
                }
            }
        }

        /// <summary>
        /// Resets the licence banner to hidden, then shows it according to RegStatus. Called on
        /// load and again after the registration dialog. Only the Trial and TrialOver cases show
        /// RegistrationButton.
        /// </summary>
        private void SetInfo()
        {
            // Infos, ob zugangsdaten fehlen
            this.RegistrationDockPanel.Visibility = Visibility.Hidden;
            this.RegistrationButton.Visibility = Visibility.Collapsed;
            switch (Settings.getInstance().RegStatus)
            {
                case EnumStatus.Trial:
                    this.RegistrationDockPanel.Visibility = Visibility.Visible;
                    // The remaining trial days are put into the Text113 format string through its
                    // first placeholder.
                    var trialDaysLeft = RegistrationManager.TrialDaysLeft("ShotAnalyzer", "01.00.00");
                    this.RegistrationMessage.Text = String.Format(langProvider.GetText("Text113"), trialDaysLeft.ToString());
                    this.RegistrationMessage.Foreground = System.Windows.Media.Brushes.Orange;
                    this.RegistrationButton.Visibility = Visibility.Visible;
                    break;
                // An expired trial hides Start. Nothing in this window makes it
                // visible again.
                case EnumStatus.TrialOver:
                    this.RegistrationDockPanel.Visibility = Visibility.Visible;
                    this.RegistrationMessage.Text = langProvider.GetText("Text38");
                    this.RegistrationMessage.Foreground = System.Windows.Media.Brushes.Orange;
                    this.RegistrationButton.Visibility = Visibility.Visible;
                    Button_START.Visibility = Visibility.Collapsed;
                    break;
                default:
                    // Any other status except Unlock also hides Start.
                    if (Settings.getInstance().RegStatus == EnumStatus.Unlock) break;

                    this.RegistrationDockPanel.Visibility = Visibility.Visible;
                    this.RegistrationMessage.Text = langProvider.GetText("Text56");
                    this.RegistrationMessage.Foreground = System.Windows.Media.Brushes.Orange;
                    Button_START.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// True only for Trial or Unlock, the two states that Button_START_Click lets through
        /// without IsOnlyCompetitionRecord.
        /// </summary>
        private bool CheckInfo()
        {
            return Settings.getInstance().RegStatus == EnumStatus.Trial ||
                   Settings.getInstance().RegStatus == EnumStatus.Unlock;
        }

        /// <summary>
        /// Escape closes without saving, which also raises Window_Closing. F5 acts like clicking
        /// Start, but only while the button is enabled; it passes null event args, which
        /// Button_START_Click does not read.
        /// </summary>
        private void CustomerKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    Close();
                    break;
                case Key.F5:
                    if (Button_START.IsEnabled)
                    {
                        Button_START_Click(this, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the five disciplines in a fixed order and selects the one matching the provider's
        /// current target type. If no entry matches, SingleOrDefault gives null and nothing is
        /// selected, and UpdateConfig then keeps the stored target type.
        /// </summary>
        private void InitDisziplin()
        {
            var disziplins = new List<Dicipline>
            {
                CreateDisziplin(Target.Luftgewehr10m),
                CreateDisziplin(Target.Luftpistole10m),
                CreateDisziplin(Target.Kleinkaliber50m),
                CreateDisziplin(Target.Pistole25m),
                CreateDisziplin(Target.Pistole50m)
            };

            foreach (var item in disziplins)
            {
                this.DisziplinListBox.Items.Add(item);
            }

            this.DisziplinListBox.SelectedValue = disziplins.SingleOrDefault(n => n.KindOfTarget == ProviderFactory.Instance.TargetProvider.ActualTargetType);
        }

        /// <summary>
        /// KindOfTarget must be set before GetDisziplinName is called, because the provider
        /// receives the whole Dicipline object to derive the name from.
        /// </summary>
        private Dicipline CreateDisziplin(Target targetType)
        {
            var disziplin = new Dicipline
            {
                KindOfTarget = targetType
            };

            disziplin.Name = ProviderFactory.Instance.DisziplinProvider.GetDisziplinName(disziplin);
            return disziplin;
        }

        /// <summary>
        /// Copies the stored configuration into the controls. It runs under isInit so that setting
        /// IsChecked does not start searches or switch areas; isInit is cleared before the
        /// entry-mode radios are set.
        /// </summary>
        private void InitConfigSettings()
        {
            // isInit suppresses the Elridex, Automatic and ManualEntry Checked handlers while the
            // saved values are pushed into the controls. Otherwise a search would start
            // mid-restore.
            isInit = true;
            var cfg = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            // OnlyShot can only be changed when Elridex Professional was saved. The other Elridex
            // handlers switch it on again when chosen.
            this.OnlyShot.IsEnabled = cfg.WithElridex;
            this.OnlyShot.IsChecked = cfg.IsOnlyShot;

            this.WithElridex.IsChecked = cfg.WithElridex;
            // These assignments do not start discovery because isInit is set. Window_Loaded starts
            // Expert or TAP01 discovery afterwards.
            this.WithElridexExpert.IsChecked = cfg.WithElridexExpert;
            this.WithElridexTap01.IsChecked = cfg.WithElridexTap01;

            // Connection flags take effect in this order: WithElridexExpertUsb, then WithElridex, then
            // WithElridexTap01. Only the first one that is true shapes the controls.
            if (cfg.WithElridexExpertUsb)
            {
                this.WithElridexTap01.IsChecked = false;
                this.ElridexTap01Devices.IsEnabled = false;
                this.WithElridexExpertUsb.IsChecked = true;
                // The USB radio and list are usable only when Elridex Expert itself is saved as
                // active. Otherwise they show the stored choice but are disabled.
                this.WithElridexExpertUsb.IsEnabled = cfg.WithElridexExpert;
                this.ElridexMxW2DevicesUsb.IsEnabled = cfg.WithElridexExpert;
                this.WithElridexExpertWifi.IsChecked = false;
                this.WithElridexExpertWifi.IsEnabled = false;
                this.ElridexMxW2Devices.IsEnabled = false;
            }
            else if (cfg.WithElridex)
            {
                this.WithElridexTap01.IsChecked = false;
                this.ElridexTap01Devices.IsEnabled = false;
                this.WithElridexExpertUsb.IsChecked = false;
                this.WithElridexExpertUsb.IsEnabled = false;
                this.ElridexMxW2DevicesUsb.IsEnabled = false;
                this.WithElridexExpertWifi.IsChecked = true;
                this.WithElridexExpertWifi.IsEnabled = cfg.WithElridexExpert;
                this.ElridexMxW2Devices.IsEnabled = cfg.WithElridexExpert;
               
            }
            else if (cfg.WithElridexTap01)
            {
                this.WithElridexTap01.IsChecked = true;
                this.ElridexTap01Devices.IsEnabled = true;

                this.WithElridexExpertUsb.IsChecked = false;
                this.WithElridexExpertUsb.IsEnabled = false;
                this.ElridexMxW2DevicesUsb.IsEnabled = false;
                this.WithElridexExpertWifi.IsChecked = false;
                this.WithElridexExpertWifi.IsEnabled = cfg.WithElridexExpert;
                this.ElridexMxW2Devices.IsEnabled = cfg.WithElridexExpert;
            }
            // WithoutElridex is checked only when none of the three Elridex flags is set.
            // WithElridexExpertUsb alone does not count.
            this.WithoutElridex.IsChecked = !cfg.WithElridex && !cfg.WithElridexExpert && !cfg.WithElridexTap01;

            // All target-system radios share one group, and Device_OnChecked unchecks the rest. If
            // several defaults are stored, the last true one in this order (ending with Seta)
            // stays checked. Example: IsMeytonDefault and IsBravorioDefault both true leaves Bravorio
            // checked.
            this.WithoutElectronicMachine.IsChecked = cfg.WithoutElectronicMachine;
            this.MeytonDevice.IsChecked = cfg.IsMeytonDefault;
            // Addresses are listed in ordinal string order. A saved MeytonIP not in the list
            // leaves nothing selected, and two equal entries would make SingleOrDefault throw.
            foreach (var item in cfg.MeytonIps.OrderBy(n=>n))
            {
                this.MeytonIps.Items.Add(item);
            }
            if (!string.IsNullOrEmpty(cfg.MeytonIP))
                this.MeytonIps.SelectedItem = cfg.MeytonIps.SingleOrDefault(n => n == cfg.MeytonIP);

            this.HeringDevice.IsChecked = cfg.IsESADefault;
            // A null lane list skips both the filling and the selection, so the combo box stays
            // empty.
            if (cfg.ESALaneNbrs != null)
            {
                foreach (var item in cfg.ESALaneNbrs.OrderBy(n=>n.LaneNbr))
                {
                    this.HeringLaneNbrs.Items.Add(item);
                }
                // The saved line is matched against LaneNbr. With no matching LaneConfig,
                // SingleOrDefault returns null and nothing is selected.
                if (!string.IsNullOrEmpty(cfg.ESALine.ToString(CultureInfo.InvariantCulture)))
                    this.HeringLaneNbrs.SelectedItem = cfg.ESALaneNbrs.SingleOrDefault(n => n.LaneNbr == cfg.ESALine);
            }

            this.DisagDevice.IsChecked = cfg.IsDisagDefault;
            if (cfg.DisagLaneNbrs != null)
            {
                foreach (var item in cfg.DisagLaneNbrs.OrderBy(n=>n.LaneNbr))
                {
                    this.DisagLaneNbrs.Items.Add(item);
                }
                if (!string.IsNullOrEmpty(cfg.DisagLine.ToString(CultureInfo.InvariantCulture)))
                    this.DisagLaneNbrs.SelectedItem = cfg.DisagLaneNbrs.SingleOrDefault(n => n.LaneNbr == cfg.DisagLine);
            }

            this.MegaLinkDevice.IsChecked = cfg.IsMegaLinkDefault;
            if (cfg.MegaLinkLaneNbrs != null)
            {
                foreach (var item in cfg.MegaLinkLaneNbrs.OrderBy(n=>n.LaneNbr))
                {
                    this.MegaLinkLaneNbrs.Items.Add(item);
                }
                if (!string.IsNullOrEmpty(cfg.MegaLinkLine.ToString(CultureInfo.InvariantCulture)))
                    this.MegaLinkLaneNbrs.SelectedItem = cfg.MegaLinkLaneNbrs.SingleOrDefault(n => n.LaneNbr == cfg.MegaLinkLine);
            }
            this.BravorioDevice.IsChecked = cfg.IsBravorioDefault;
            if (cfg.BravorioLaneNbrs != null)
            {
                // Bravorio lane numbers are strings, so they sort as text: "1", "10", "2".
                foreach (var item in cfg.BravorioLaneNbrs.OrderBy(n=>n))
                {
                    this.BravorioLaneNbrs.Items.Add(item);
                }
                // The match is against the stored lane in invariant format, e.g. BravorioLine 3
                // matches only the entry "3".
                if (!string.IsNullOrEmpty(cfg.BravorioLine.ToString(CultureInfo.InvariantCulture)))
                    this.BravorioLaneNbrs.SelectedItem = cfg.BravorioLaneNbrs.SingleOrDefault(n => n == cfg.BravorioLine.ToString(CultureInfo.InvariantCulture));
            }
            this.BravorioClubDevice.IsChecked = cfg.IsBravorioClubDefault;
            if (cfg.BravorioClubLaneNbrs != null)
            {
                foreach (var item in cfg.BravorioClubLaneNbrs.OrderBy(n => n))
                {
                    this.BravorioClubLaneNbrs.Items.Add(item);
                }
                if (!string.IsNullOrEmpty(cfg.BravorioClubLine.ToString(CultureInfo.InvariantCulture)))
                    this.BravorioClubLaneNbrs.SelectedItem = cfg.BravorioClubLaneNbrs.SingleOrDefault(n => n == cfg.BravorioClubLine.ToString(CultureInfo.InvariantCulture));
            }
            this.IrosaDevice.IsChecked = cfg.IsIrosaDefault;           
            this.InBand.IsChecked = cfg.IsInBandDefault;
            this.Seta.IsChecked = cfg.IsSetaDefault;
            
            this.WithMTrigger.IsChecked = cfg.WithMTrigger;
            this.WithoutMTrigger.IsChecked = !cfg.WithMTrigger;
            // isInit is cleared before the entry-mode radio is set, so the Automatic or
            // ManualEntry Checked handler runs if the value changes. Automatic_Checked can then
            // disable Start when neither Elridex nor an electronic machine is chosen.
            isInit = false;
            if (cfg.IsAutomatic)
            {
                this.Automatic.IsChecked = true;
                // The three areas are also set directly, because Checked is not raised when the
                // radio was already checked from XAML.
                ElridexArea.IsEnabled = true;
                TargetSystemArea.IsEnabled = true;
                this.MTriggerErfassung.IsEnabled = true;
            }
            else
            {
                this.ManualEntry.IsChecked = true;
                ElridexArea.IsEnabled = false;
                TargetSystemArea.IsEnabled = false;
                this.MTriggerErfassung.IsEnabled = false;
                
            }

            // Both correction radios are set explicitly, so exactly one is checked whatever the
            // XAML default was.
            if (cfg.IsAutomaticCorrection)
            {
                this.AutomaticCorrection.IsChecked = true;
                this.ManualCorrection.IsChecked = false;
             }
            else
            {
                this.AutomaticCorrection.IsChecked = false;
                this.ManualCorrection.IsChecked = true;
             }
        }

        /// <summary>
        /// Binds the shooters sorted by FullName and selects the first one flagged IsSelected. If
        /// none is flagged, the first in sorted order is selected. With an empty list the selection
        /// is cleared, and ValidateShooterValue later reports that.
        /// </summary>
        private void InitShooter()
        {
            ShooterListBox.ItemsSource = ProviderFactory.Instance.ShooterProvider.ShooterListe.OrderBy(n => n.FullName);
            if (ShooterListBox.Items.Count == 0)
            {
                ShooterListBox.SelectedIndex = -1;
                return;
            }

            var i = 0;
            ShooterListBox.SelectedIndex = 0;

            foreach (var item in ShooterListBox.Items)
            {
                if ((item as Shooter).IsSelected)
                {
                    ShooterListBox.SelectedIndex = i;
                    break;
                }
                i++;
            }
            // ScrollIntoView brings the preselected shooter into view even when it sits far down
            // the sorted list.
            ShooterListBox.ScrollIntoView(ShooterListBox.SelectedItem);
        }

        /// <summary>
        /// Marks only the selected shooter as IsSelected, matched by reference, and saves the list.
        /// With nothing selected it returns without saving.
        /// </summary>
        private void UpdateShooter()
        {
            if (!(ShooterListBox.SelectedItem is Shooter selectedShooter)) return;
            foreach (var item in ProviderFactory.Instance.ShooterProvider.ShooterListe)
            {
                item.IsSelected = item == selectedShooter;
            }

            ProviderFactory.Instance.ShooterProvider.SaveShooterList();
        }

        /// <summary>
        /// Writes the control states into the active configuration and saves it, then updates the
        /// target provider. IsChecked.Value requires every read radio to be non-null, which
        /// two-state radios satisfy. Settings for a target system that is not checked keep their
        /// old stored values.
        /// </summary>
        private void UpdateConfig()
        {
            var cfg = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            cfg.WithElridex = this.WithElridex.IsChecked.Value;
            cfg.WithElridexExpert = this.WithElridexExpert.IsChecked.Value;
            cfg.WithElridexExpertUsb = this.WithElridexExpertUsb.IsChecked.Value;
            cfg.WithElridexTap01 = this.WithElridexTap01.IsChecked.Value;
            cfg.WithMTrigger = this.WithMTrigger.IsChecked.Value;
            cfg.IsAutomatic = Automatic.IsChecked.Value;
            cfg.IsAutomaticCorrection = AutomaticCorrection.IsChecked.Value;
            // IsOnlyShot is kept only for Elridex Professional; with Elridex Expert or TAP01 it is
            // always stored as false.
            if (cfg.WithElridexExpert || cfg.WithElridexTap01)
            {
                cfg.IsOnlyShot = false;
            }
            else
            {
                cfg.IsOnlyShot = this.OnlyShot.IsChecked.Value;
            }
          
            cfg.WithoutElectronicMachine = WithoutElectronicMachine.IsChecked.Value;
            cfg.IsMeytonDefault = MeytonDevice.IsChecked.Value;
            // The IP is overwritten only while MeytonDevice is checked. ValidateDevices has
            // already rejected a checked device with no selected IP.
            if (cfg.IsMeytonDefault)
                cfg.MeytonIP = (string)MeytonIps.SelectedItem;
            cfg.IsESADefault = HeringDevice.IsChecked.Value;
            if (cfg.IsESADefault)
                if (HeringLaneNbrs.SelectedItem is LaneConfig)
                { cfg.ESALine = ((LaneConfig)HeringLaneNbrs.SelectedItem).LaneNbr; }
            cfg.IsDisagDefault = DisagDevice.IsChecked.Value;
            if (cfg.IsDisagDefault)
                if (DisagLaneNbrs.SelectedItem is LaneConfig)
                { cfg.DisagLine = ((LaneConfig)DisagLaneNbrs.SelectedItem).LaneNbr; }
            cfg.IsMegaLinkDefault = MegaLinkDevice.IsChecked.Value;
            if (cfg.IsMegaLinkDefault)
                if (MegaLinkLaneNbrs.SelectedItem is LaneConfig)
                { cfg.MegaLinkLine = ((LaneConfig)MegaLinkLaneNbrs.SelectedItem).LaneNbr; }
            cfg.IsBravorioDefault = BravorioDevice.IsChecked.Value;
            if (cfg.IsBravorioDefault)
            {
                // The Bravorio combo box holds strings. If nothing is selected or the entry is not a
                // number, the stored BravorioLine stays unchanged.
                int laneNbr = 1;
                if (int.TryParse((string)BravorioLaneNbrs.SelectedItem, out laneNbr))
                {
                    cfg.BravorioLine = laneNbr;
                }
            }
            cfg.IsBravorioClubDefault = BravorioClubDevice.IsChecked.Value;
            if (cfg.IsBravorioClubDefault)
            {
                int laneNbr = 1;
                if (int.TryParse((string)BravorioClubLaneNbrs.SelectedItem, out laneNbr))
                {
                    cfg.BravorioClubLine = laneNbr;
                }
            }
            cfg.IsInBandDefault = InBand.IsChecked.Value;
            cfg.IsSetaDefault = Seta.IsChecked.Value;
            cfg.IsIrosaDefault = IrosaDevice.IsChecked.Value;

            // With no discipline selected, the stored TargetTyp is kept instead of being cleared.
            cfg.TargetTyp = (DisziplinListBox.SelectedValue as Dicipline)?.KindOfTarget ?? cfg.TargetTyp;

            // The configuration is assigned back before Save, so the provider's active
            // configuration and the saved file match.
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig = cfg;
            ProviderFactory.Instance.ConfigurationProvider.Save();

            // Uses the same fallback as TargetTyp, so the provider and configuration agree on the
            // discipline.
            ProviderFactory.Instance.TargetProvider.ActualTargetType = (DisziplinListBox.SelectedValue as Dicipline)?.KindOfTarget ?? ProviderFactory.Instance.TargetProvider.ActualTargetType;
            // Only Kleinkaliber50m uses Kaliber.Nr56; every other discipline, both pistol distances
            // included, gets Kaliber.Nr45.
            ProviderFactory.Instance.TargetProvider.ActualKaliber = ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Kleinkaliber50m
                 ? Kaliber.Nr56
                 : Kaliber.Nr45;

        }

        /// <summary>
        /// Every key-up goes through CustomerKeyUp and is then marked handled, so no key-up reaches
        /// later handlers.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            CustomerKeyUp(e);
            e.Handled = true;
        }

        /// <summary>
        /// Start runs in a fixed order: stop both finders, re-read the licence status, validate,
        /// save the shooter and configuration, set DialogResult, record the Elridex device, then
        /// close. Both validations must pass before anything is saved.
        /// </summary>
        private void Button_START_Click(object sender, RoutedEventArgs e)
        {
            elridexTap01Finder.Stop();
            elridexW2Finder.Stop();
            // The status is fetched again here rather than trusted from load, so a licence that
            // changed while the window was open is checked now.
            var status = RegistrationManager.StatusRegistration("ShotAnalyzer", "01.00.00");

            Settings.getInstance().RegStatus = status;
            // A licence problem blocks the start unless the program runs in
            // competition-record-only mode. The trial still passes.
            if (Settings.getInstance().RegStatus != EnumStatus.Unlock &&
                Settings.getInstance().RegStatus != EnumStatus.Trial &&
                Settings.getInstance().IsOnlyCompetitionRecord == false)
            {
                if (Settings.getInstance().RegStatus == EnumStatus.TrialOver)
                {
                    MessageBox.Show(langProvider.GetText("Text203"), langProvider.GetText("Text182"));
                    return;
                }

                MessageBox.Show(langProvider.GetText("Text56"), langProvider.GetText("Text204"));
                return;
            }

            // The shooter check runs first; with no valid shooter, ValidateDevices is not called
            // and no device message appears.
            if (!ValidateShooterValue() || !ValidateDevices()) return;
            
            UpdateShooter();
            UpdateConfig();

            // DialogResult can only be set on a window opened with ShowDialog, and setting it
            // starts closing the window. The device steps below still run in this call.
            DialogResult = true;

            if (this.WithElridexExpert.IsChecked.HasValue)
            {
                if (this.WithElridexExpert.IsChecked.Value)
                {
                    // USB takes precedence: the WiFi combo box is used only when USB is not
                    // checked or has no selection. The second condition tests WithElridexExpert
                    // again, which is already true at this point.
                    if (WithElridexExpertUsb.IsChecked != null && (this.WithElridexExpertUsb.IsChecked.Value && this.ElridexMxW2DevicesUsb.SelectedItem != null))
                    {
                        this.SelectedElridexMxW2Device =
                            this.ElridexMxW2DevicesUsb.SelectedItem as ElridexWifiDiscoveryAnswer;
                        // A Elridex Expert configuration is loaded only if none is in memory, so the
                        // chosen device has somewhere to go before saving.
                        if (ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig == null)
                        {
                            ProviderFactory.Instance.ElridexExpertConfigurationProvider.Load();
                        }
                        ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.Device = SelectedElridexMxW2Device;
                        ProviderFactory.Instance.ElridexExpertConfigurationProvider.Save();

                    }
                    else if (this.WithElridexExpert.IsChecked != null && (this.WithElridexExpert.IsChecked.Value && this.ElridexMxW2Devices.SelectedItem != null))
                    {
                        this.SelectedElridexMxW2Device =
                            this.ElridexMxW2Devices.SelectedItem as ElridexWifiDiscoveryAnswer;
                        if (ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig == null)
                        {
                            ProviderFactory.Instance.ElridexExpertConfigurationProvider.Load();
                        }
                        ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.Device = SelectedElridexMxW2Device;
                        ProviderFactory.Instance.ElridexExpertConfigurationProvider.Save();

                    }
                }
            }
            // The TAP01 device is only kept in SelectedElridexTap01Device for the caller and is
            // not saved.
            if (this.WithElridexTap01.IsChecked.HasValue)
            {
                if (this.WithElridexTap01.IsChecked.Value && this.ElridexTap01Devices.SelectedItem != null)
                {
                    this.SelectedElridexTap01Device = this.ElridexTap01Devices.SelectedItem as ElridexTap01DiscoveryAnswer;
                }
            }

            Close();
        }

        /// <summary>
        /// Collects error texts from each device check and shows them in one message box. Manual
        /// entry skips all checks. A checked target system with no lane or IP adds Text323; if two
        /// such devices are checked, the text appears twice.
        /// </summary>
        private bool ValidateDevices()
        {
            var errMsg = "";
            var info = "";
            if (ManualEntry.IsChecked.HasValue)
            {
                if (ManualEntry.IsChecked.Value) return true;
            }
            if (this.WithoutElridex.IsChecked.HasValue)
            {
                if (this.WithoutElridex.IsChecked.Value)
                {


                    // No Elridex and no electronic machine together give Text205, even though
                    // Start is also disabled in that automatic case.
                    if (this.WithoutElectronicMachine.IsChecked.HasValue)
                    {
                        if (this.WithoutElectronicMachine.IsChecked.Value)
                        {
                            errMsg += langProvider.GetText("Text205");
                        }
                    }
                }
            }
            if (MeytonDevice.IsChecked.HasValue)
            {
                // Meyton and both Bravorio lists hold strings, so an empty selection is null.
                // MegaLink holds LaneConfig objects, so its selection is checked by type instead.
                if (MeytonDevice.IsChecked.Value && string.IsNullOrEmpty((string)MeytonIps.SelectedItem))
                    errMsg += langProvider.GetText("Text323");
            }
            if (BravorioDevice.IsChecked.HasValue)
            {
                if (BravorioDevice.IsChecked.Value && string.IsNullOrEmpty((string)BravorioLaneNbrs.SelectedItem))
                    errMsg += langProvider.GetText("Text323");
            }
            if (BravorioClubDevice.IsChecked.HasValue)
            {
                if (BravorioClubDevice.IsChecked.Value && string.IsNullOrEmpty((string)BravorioClubLaneNbrs.SelectedItem))
                    errMsg += langProvider.GetText("Text323");
            }
            if (MegaLinkDevice.IsChecked.HasValue)
            {
                if (MegaLinkDevice.IsChecked.Value && !(MegaLinkLaneNbrs.SelectedItem is LaneConfig))
                    errMsg += langProvider.GetText("Text323");
            }

            if (!string.IsNullOrEmpty(errMsg))
            {
                if (!string.IsNullOrEmpty(info)) 
                    errMsg += info;
                MessageBox.Show(errMsg, langProvider.GetText("Text182"));
                return false;
            }
            else 
            {
                if (string.IsNullOrEmpty(info))
                    return true;
                MessageBox.Show(info, langProvider.GetText("Text182"));
                return true;
            }
        }
        /// <summary>
        /// Rejects an empty shooter list or no selection, each with its own message. Otherwise it
        /// flags the chosen shooter in the provider's list. UpdateShooter later flags it again by
        /// reference.
        /// </summary>
        private bool ValidateShooterValue()
        {
            if (this.ShooterListBox.SelectedIndex == -1)
            {
                if (this.ShooterListBox.Items.Count == 0)
                {
                    MessageBox.Show(langProvider.GetText("Text206"), langProvider.GetText("Text182"));
                    return false;
                }

                MessageBox.Show(langProvider.GetText("Text207"), langProvider.GetText("Text182"));
                return false;
            }

            var shooter = (Shooter)ShooterListBox.Items[ShooterListBox.SelectedIndex];

            for (var i = 0; i < ProviderFactory.Instance.ShooterProvider.ShooterListe.Count; i++)
            {
                ProviderFactory.Instance.ShooterProvider.ShooterListe[i].IsSelected = false;
                // Shooters are matched by ToString, so two shooters with the same text are both
                // flagged IsSelected here.
                if (ProviderFactory.Instance.ShooterProvider.ShooterListe[i].ToString() == shooter.ToString())
                {
                    ProviderFactory.Instance.ShooterProvider.ShooterListe[i].IsSelected = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Cancel stops both finders and closes without saving anything, so DialogResult stays
        /// unset for the caller.
        /// </summary>
        private void Button_Abbrechen_Click(object sender, RoutedEventArgs e)
        {
            elridexTap01Finder.Stop();
            elridexW2Finder.Stop();
            Close();
        }

        private void ShooterListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// After the registration dialog, the status is fetched again and the banner redrawn. A
        /// Start button hidden by an earlier status stays hidden.
        /// </summary>
        private void RegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            var reg = new RegistrationWindow();
            reg.ShowDialog();
            var status = RegistrationManager.StatusRegistration("ShotAnalyzer", "01.00.00");
            Settings.getInstance().RegStatus = status;
            CheckInfo();
            SetInfo();
        }

        /// <summary>
        /// Opens shooter management, reloads the list, then selects the shooter last chosen there,
        /// matched by reference. If that shooter is not found in the reloaded list, index 0 stays
        /// selected. The choice is stored through ChangeSelection and saved right away, before
        /// Start.
        /// </summary>
        private void btn_Schuetzenverwaltung_Click(object sender, RoutedEventArgs e)
        {
            var shooterAdmin = new ShooterConfiguration();
            shooterAdmin.ShowDialog();

            InitShooter();

            if (shooterAdmin.LastSelectedShooter == null) return;

            if (ShooterListBox.Items.Count == 0)
            {
                ShooterListBox.SelectedIndex = -1;
                return;
            }

            var i = 0;
            ShooterListBox.SelectedIndex = 0;

            foreach (var item in ShooterListBox.Items)
            {
                if ((item as Shooter) == shooterAdmin.LastSelectedShooter)
                {
                    ShooterListBox.SelectedIndex = i;
                    break;
                }
                i++;
            }
            ShooterListBox.ScrollIntoView(ShooterListBox.SelectedItem);

            ProviderFactory.Instance.ShooterProvider.ChangeSelection(shooterAdmin.LastSelectedShooter);
            ProviderFactory.Instance.ShooterProvider.SaveShooterList();
        }

        /// <summary>
        /// Stops and unsubscribes both finders, disables every Elridex device list and forces
        /// OnlyShot on. It then decides Start: in automatic mode with no electronic machine, Start
        /// is disabled; otherwise it is enabled.
        /// </summary>
        private void WithoutElridex_Checked(object sender, RoutedEventArgs e)
        {
            if (this.OnlyShot == null) return;

            this.elridexW2Finder.OnDeviceFound -= ElridexW2Finder_OnDeviceFound;
            this.elridexW2Finder.Stop();

            this.elridexTap01Finder.OnDeviceFound -= ElridexTap01Finder_OnDeviceFound; ;
            this.elridexTap01Finder.Stop();

            // Without Elridex, only shot capture is possible, so OnlyShot is checked and locked.
            this.OnlyShot.IsEnabled = false;
            this.OnlyShot.IsChecked = true;

            this.WithElridexExpert.IsChecked = false;
            this.WithElridex.IsChecked = false;

            this.WithElridexExpertUsb.IsEnabled = false;
            this.WithElridexExpertWifi.IsEnabled = true;

            this.ElridexMxW2Devices.IsEnabled = false;
            this.ElridexMxW2DevicesUsb.IsEnabled = false;
            this.WithElridexTap01.IsChecked = false;
            // A new empty TAP01 list is assigned, but the combo box keeps its current ItemsSource.
            // Only the selection is cleared.
            this.ElridexTap01DevicesSource = new List<ElridexTap01DiscoveryAnswer>();
            this.ElridexTap01Devices.SelectedItem = null;
            this.ElridexTap01Devices.UpdateLayout();
            this.ElridexTap01Devices.IsEnabled = false;
            if (this.WithoutElridex.IsChecked.HasValue)
            {
                if (this.WithoutElridex.IsChecked.Value)
                {
                    if (this.WithoutElectronicMachine.IsChecked.HasValue)
                    {
                        if (this.WithoutElectronicMachine.IsChecked.Value)
                        {
                            if (Automatic.IsChecked.Value)
                            {
                                Button_START.IsEnabled = false;
                            }
                            // Returns in manual mode too, leaving Start unchanged, because
                            // ManualEntry_Checked already enabled it.
                            return;
                        }
                    }
                }
            }
            Button_START.IsEnabled = true;
        }

        /// <summary>
        /// Switches to Elridex Professional: stops and unsubscribes both finders, unlocks OnlyShot
        /// unchecked, and disables every Expert and TAP01 control. isInit blocks it during restore.
        /// </summary>
        private void WithElridex_Checked(object sender, RoutedEventArgs e)
        {
            if (isInit) return;
            if (this.OnlyShot == null) return;

            this.elridexW2Finder.OnDeviceFound -= ElridexW2Finder_OnDeviceFound;
            this.elridexW2Finder.Stop();
            this.elridexTap01Finder.OnDeviceFound -= ElridexTap01Finder_OnDeviceFound; ;
            this.elridexTap01Finder.Stop();

            this.OnlyShot.IsEnabled = true;
            OnlyShot.IsChecked = false;

            this.WithElridexExpert.IsChecked = false;
            this.WithoutElridex.IsChecked = false;
            this.WithElridexExpertUsb.IsEnabled = false;
            this.WithElridexExpertWifi.IsEnabled = false;

            this.ElridexMxW2Devices.IsEnabled = false;
            this.ElridexMxW2DevicesUsb.IsEnabled = false;
            this.WithElridexTap01.IsChecked = false;
            this.ElridexTap01DevicesSource = new List<ElridexTap01DiscoveryAnswer>();
            this.ElridexTap01Devices.SelectedItem = null;
            this.ElridexTap01Devices.UpdateLayout();
            this.ElridexTap01Devices.IsEnabled = false;
            // Elridex Professional needs no discovery, so Start is available at once.
            this.Button_START.IsEnabled = true;

        }

        /// <summary>
        /// The provider's target type changes as soon as a discipline is clicked, not only on
        /// Start, so it stays changed even if the dialog is cancelled.
        /// </summary>
        private void DisziplinListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DisziplinListBox.SelectedValue != null)
            {
                ProviderFactory.Instance.TargetProvider.ActualTargetType =
                    ((Dicipline)this.DisziplinListBox.SelectedValue).KindOfTarget;
                HasTargetChange = true;
            }
        }

        /// <summary>
        /// Shared Checked handler for the target-system radios; it enforces one checked device
        /// across the nested Devices panels.
        /// </summary>
        private void Device_OnChecked(object sender, RoutedEventArgs e)
        {
            CheckTheDevice((RadioButton)sender);
        }

        /// <summary>
        /// Clears every radio under Devices, then checks the sender again with its handler
        /// detached, so setting IsChecked does not call back into this method. Afterwards it
        /// applies the same Start rule as WithoutElridex_Checked.
        /// </summary>
        private void CheckTheDevice(RadioButton device)
        {
            UncheckAllRadioButtons(Devices);
            device.Checked -= Device_OnChecked;
            device.IsChecked = true;
            device.Checked += Device_OnChecked;
            if (this.WithoutElridex.IsChecked.HasValue)
            {
                if (this.WithoutElridex.IsChecked.Value)
                {


                    if (this.WithoutElectronicMachine.IsChecked.HasValue)
                    {
                        if (this.WithoutElectronicMachine.IsChecked.Value)
                        {
                            if (Automatic.IsChecked.Value) { Button_START.IsEnabled = false; }
                            return;
                        }
                    }
                }
            }
            Button_START.IsEnabled = true;
        }

        /// <summary>
        /// Walks the children depth first, from last to first, and descends only into Panel
        /// children. A radio inside a non-Panel container such as a Border is not reached.
        /// </summary>
        private void UncheckAllRadioButtons(Panel parent)
        {
            for (var i = parent.Children.Count - 1; i >= 0; i--)
            {
                if (parent.Children[i] is RadioButton child)
                {
                    // The handler is detached around the change, as in CheckTheDevice, so no
                    // Checked handler runs while radios are cleared.
                    child.Checked -= Device_OnChecked;
                    child.IsChecked = false;
                    child.Checked += Device_OnChecked;
                }

                if (parent.Children[i] is Panel panel)
                {
                    UncheckAllRadioButtons(panel);
                }
            }
        }

        /// <summary>
        /// Enables the USB list only while its radio is checked. Start is enabled when a USB device
        /// is already selected; otherwise, in automatic mode, Start is disabled until a device is
        /// chosen.
        /// </summary>
        private void WithElridexExpertUsb_Checked(object sender, RoutedEventArgs e)
        {
            
            ElridexMxW2DevicesUsb.IsEnabled = WithElridexExpertUsb.IsChecked.HasValue &&  WithElridexExpertUsb.IsChecked.Value;
            if (!(ElridexMxW2DevicesUsb.SelectedItem is null))
                if (WithElridexExpertUsb.IsChecked.HasValue && WithElridexExpertUsb.IsChecked.Value)
                {
                    Button_START.IsEnabled = true;
                    return;
                }
            if (Automatic.IsChecked.Value)
                Button_START.IsEnabled = false;
        }

        /// <summary>
        /// Same rule as WithElridexExpertUsb_Checked, applied to the WiFi radio and the
        /// ElridexMxW2Devices list.
        /// </summary>
        private void WithElridexExpertWifi_Checked(object sender, RoutedEventArgs e)
        {
            ElridexMxW2Devices.IsEnabled = WithElridexExpertWifi.IsChecked.HasValue && WithElridexExpertWifi.IsChecked.Value;
            if (!(ElridexMxW2Devices.SelectedItem is null))
                if (WithElridexExpertWifi.IsChecked.HasValue && WithElridexExpertWifi.IsChecked.Value)
                {
                    Button_START.IsEnabled = true;
                    return;
                }
            if (Automatic.IsChecked.Value)
                Button_START.IsEnabled = false;
        }

        /// <summary>
        /// Startet die automatische Suche
        /// </summary>
        private void WithElridexExpert_Checked(object sender, RoutedEventArgs e)
        {
            if (isInit) return;

            // Elridex Expert, like Professional, allows OnlyShot, but it is reset to unchecked.
            // UpdateConfig stores it as false for Expert anyway.
            this.OnlyShot.IsEnabled = true;
            OnlyShot.IsChecked = false;            

            if (ElridexMxW2DevicesSource == null)
            {
                ElridexMxW2DevicesSource = new List<ElridexWifiDiscoveryAnswer>();
            }

            if (ElridexMxW2DevicesUsbSource == null)
            {
                ElridexMxW2DevicesUsbSource = new List<ElridexWifiDiscoveryAnswer>();
            }

            // The lists above must exist before the search starts, because UpdateElridexMxW2Devices
            // reads them.
            elridexW2Finder.OnDeviceFound += ElridexW2Finder_OnDeviceFound;
            // Start is called before the other radios are unchecked. Their handlers may run while
            // the search is already active.
            elridexW2Finder.Start();
            this.WithElridex.IsChecked = false;
            this.WithoutElridex.IsChecked = false;
            // The USB radio is disabled here, so the USB count check below does not apply when
            // Expert is chosen this way.
            this.WithElridexExpertUsb.IsEnabled = false;
            this.WithElridexExpertWifi.IsEnabled = true;
            this.ElridexMxW2Devices.IsEnabled = this.WithElridexExpertWifi.IsChecked.HasValue && this.WithElridexExpertWifi.IsChecked.Value;
            // Each device list is enabled only when its own radio is checked, so the list matches
            // the connection type kept from the saved configuration.
            this.ElridexMxW2DevicesUsb.IsEnabled = this.WithElridexExpertUsb.IsChecked.HasValue && this.WithElridexExpertUsb.IsChecked.Value;
            this.WithElridexTap01.IsChecked = false;
            this.ElridexTap01DevicesSource = new List<ElridexTap01DiscoveryAnswer>();
            this.ElridexTap01Devices.SelectedItem = null;
            this.ElridexTap01Devices.UpdateLayout();
            this.ElridexTap01Devices.IsEnabled = false;
            // Start stays disabled until a WiFi device is reported. UpdateElridexMxW2Devices enables
            // it again when exactly one is found.
            if (ElridexMxW2DevicesSource.Count == 0 && WithElridexExpertWifi.IsEnabled)
            {
                if (Automatic.IsChecked.Value) 
                    Button_START.IsEnabled = false;
            }
            if (ElridexMxW2DevicesUsbSource.Count == 0 && WithElridexExpertUsb.IsEnabled)
            {
                if (Automatic.IsChecked.Value)
                    Button_START.IsEnabled = false;
            }
        }

        /// <summary>
        /// Switches to TAP01: unchecks the other Elridex modes, disables the Expert controls,
        /// subscribes and starts the TAP01 search. An existing TAP01 list is kept. In automatic
        /// mode, Start stays off until UpdateElridexTap01Devices reports at least one device.
        /// </summary>
        private void WithElridexTap01_Checked(object sender, RoutedEventArgs e)
        {
            if (isInit) return;
            this.OnlyShot.IsEnabled = true;
            OnlyShot.IsChecked = false;
            this.WithElridex.IsChecked = false;
            this.WithoutElridex.IsChecked = false;

            this.WithElridexExpert.IsChecked = false;
            this.WithElridexExpertUsb.IsEnabled = false;
            this.WithElridexExpertWifi.IsEnabled = false;
            this.ElridexMxW2Devices.IsEnabled = false;
            this.ElridexMxW2DevicesUsb.IsEnabled = false;
            if (this.ElridexTap01DevicesSource == null)
            {
                this.ElridexTap01DevicesSource = new List<ElridexTap01DiscoveryAnswer>();
            }
            // The TAP01 combo box is left disabled here. Only InitConfigSettings enables it for a
            // saved TAP01 choice.
            this.ElridexTap01Devices.IsEnabled = false;

            this.elridexTap01Finder.OnDeviceFound += ElridexTap01Finder_OnDeviceFound;

            elridexTap01Finder.Start();
            if (ElridexTap01DevicesSource.Count == 0)
            {
                if (Automatic.IsChecked.Value)
                    Button_START.IsEnabled = false;
            }
        }

        /// <summary>
        /// Stops the Elridex Expert search and drops the handler, so no answers reach the closed
        /// window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            elridexW2Finder.Stop();
            elridexW2Finder.OnDeviceFound -= ElridexW2Finder_OnDeviceFound;
        }

        /// <summary>
        /// Manual entry needs no device, so the Elridex, target-system and MTrigger areas are
        /// disabled and Start is enabled at once. ValidateDevices also returns true immediately in
        /// this mode.
        /// </summary>
        private void ManualEntry_Checked(object sender, RoutedEventArgs e)
        {
            if (isInit) return;
            ElridexArea.IsEnabled = false;
            TargetSystemArea.IsEnabled = false;
            MTriggerErfassung.IsEnabled = false;
            Button_START.IsEnabled = true;
        }

        /// <summary>
        /// Re-enables the device areas. If Start was enabled while neither Elridex nor an
        /// electronic machine is chosen, it is disabled, because automatic entry needs one of them.
        /// </summary>
        private void Automatic_Checked(object sender, RoutedEventArgs e)
        {
            if (isInit) return;
            if (Button_START.IsEnabled)
            {
                if (this.WithoutElectronicMachine.IsChecked.Value)
                {
                    if (this.WithoutElridex.IsChecked.Value)
                    {
                        Button_START.IsEnabled = false;
                    }
                }
            }
            ElridexArea.IsEnabled = true;
            TargetSystemArea.IsEnabled = true;
            MTriggerErfassung.IsEnabled = true;
        }

        private void AutomaticCorrection_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ManualCorrection_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Requires exactly three dots before parsing, because IPAddress.TryParse also accepts
        /// shortened dotted forms and IPv6, which have a different dot count. A string with three
        /// dots that TryParse rejects, such as letters or a part above 255, still fails. A null
        /// string throws in Count.
        /// </summary>
        public static bool ValidateIPv4(string ipString)
        {
            if (ipString.Count(c => c == '.') != 3)
                return false;

            return IPAddress.TryParse(ipString, out var address);
        }
    }
}
