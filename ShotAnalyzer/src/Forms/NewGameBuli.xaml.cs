/*
 * Edits and stores the settings for a new game through the shared provider objects from
 * ProviderFactory.Instance. The constructor copies BuliGameProvider.ActualConfig into the
 * controls: times, shot count, file name, the computer option, the device choice and the selection
 * for each device. The device lists are filled from ConfigurationProvider. NewGame_Click writes
 * the controls back into ActualConfig, checks the input, and only then calls Save and closes with
 * a true DialogResult. The device radio buttons are made mutually exclusive by CheckTheDevice,
 * which detaches Device_OnChecked while it changes checked states, so those changes don't call the
 * handler again.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ComboBox = System.Windows.Controls.ComboBox;
using StackPanel = System.Windows.Controls.StackPanel;
using TextBox = System.Windows.Controls.TextBox;
using RadioButton = System.Windows.Controls.RadioButton;
using Panel = System.Windows.Controls.Panel;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaktionslogik für NewGameBuli.xaml
    /// </summary>
    public partial class NewGameBuli : Window
    {
        /// <summary>
        /// Fills the controls from the stored game config; SetLanguage runs right after
        /// InitializeComponent because it writes into the named controls that InitializeComponent
        /// creates. A stored ShotCount outside 10, 20, 30, 40 and 60 (for example 50) checks no
        /// radio button, and NewGame_Click then leaves that value unchanged.
        /// </summary>
        public NewGameBuli()
        {
            InitializeComponent();
            SetLanguage();
            ProbeBorder.Value = ProviderFactory.Instance.BuliGameProvider.ActualConfig.ProbeTime;
            MatchBorder.Value = ProviderFactory.Instance.BuliGameProvider.ActualConfig.MatchTime;
            switch (ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount)
            {
                case 10:
                    Shot10.IsChecked = true;
                    break;

                case 20:
                    Shot20.IsChecked = true;
                    break;

                case 30:
                    Shot30.IsChecked = true;
                    break;

                case 40:
                    Shot40.IsChecked = true;
                    break;

                case 60:
                    Shot60.IsChecked = true;
                    break;
            }
            // Only the file name is shown, while the full path stays in ActualConfig.FileName; a
            // path that no longer exists shows as an empty box, which NewGame_Click rejects when
            // the computer option is on.
            if (String.IsNullOrEmpty(ProviderFactory.Instance.BuliGameProvider.ActualConfig.FileName) || !File.Exists(ProviderFactory.Instance.BuliGameProvider.ActualConfig.FileName))
            {
                txtDatei.Text = "";
            }
            else
            {
                txtDatei.Text = Path.GetFileName(ProviderFactory.Instance.BuliGameProvider.ActualConfig.FileName);
            }
            Computer.IsChecked = ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer;
            MeytonDevice.IsChecked = ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsMeytonDefault;
            // The same pattern repeats for each device: fill the list sorted, drop the configured
            // line when AnlagenProvider is connected and that device is the configured default,
            // then restore the stored selection.
            foreach (var ip in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIps.OrderBy(n => n))
            {
                MeytonIps.Items.Add(ip);
            }
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsMeytonDefault)
            {
                MeytonIps.Items.Remove(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP);
                MeytonIps.SelectedIndex = 0;
            }
            if (!String.IsNullOrEmpty(ProviderFactory.Instance.BuliGameProvider.ActualConfig.MeytonIP))
            {
                // SingleOrDefault gives null when the stored IP is not in the configured list,
                // which leaves no item selected; it throws if the list holds that IP twice.
                MeytonIps.SelectedItem = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIps.SingleOrDefault(n => n == ProviderFactory.Instance.BuliGameProvider.ActualConfig.MeytonIP);
            }
            BravorioDevice.IsChecked = ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsBravorioDefault;
            foreach (var lane in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.OrderBy(n => n))
            {
                BravorioLaneNbrs.Items.Add(lane);
            }
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsBravorioDefault)
            {
                BravorioLaneNbrs.Items.Remove(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLine);
                BravorioLaneNbrs.SelectedIndex = 0;
            }
            if (!String.IsNullOrEmpty(ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane))
            {
                BravorioLaneNbrs.SelectedItem = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.SingleOrDefault(n => n == ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane);
            }
            HeringDevice.IsChecked = ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsESADefault;
            // The ESA list holds LaneConfig objects sorted by LaneNbr, not strings, so the stored
            // lane is matched through LaneNbr below.
            foreach (var lane in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALaneNbrs.OrderBy(n => n.LaneNbr))
            {
                HeringLaneNbrs.Items.Add(lane);
            }
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsESADefault)
            {
                HeringLaneNbrs.Items.Remove(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALine);
                HeringLaneNbrs.SelectedIndex = 0;
            }
            if (!String.IsNullOrEmpty(ProviderFactory.Instance.BuliGameProvider.ActualConfig.ESALane.ToString(CultureInfo.InvariantCulture)))
            {
                HeringLaneNbrs.SelectedItem = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALaneNbrs.SingleOrDefault(n => n.LaneNbr == ProviderFactory.Instance.BuliGameProvider.ActualConfig.ESALane);
            }
            DisagDevice.IsChecked = ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsDisagDefault;
            foreach (var lane in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLaneNbrs.OrderBy(n => n.LaneNbr))
            {
                DisagLaneNbrs.Items.Add(lane);
            }
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsDisagDefault)
            {
                DisagLaneNbrs.Items.Remove(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLine);
                DisagLaneNbrs.SelectedIndex = 0;
            }
            if (!String.IsNullOrEmpty(ProviderFactory.Instance.BuliGameProvider.ActualConfig.DisagLane.ToString(CultureInfo.InvariantCulture)))
            {
                DisagLaneNbrs.SelectedItem = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLaneNbrs.SingleOrDefault(n => n.LaneNbr == ProviderFactory.Instance.BuliGameProvider.ActualConfig.DisagLane);
            }
        }
        /// <summary>
        /// Every caption comes from LanguageProvider by key; the window title and the NewGame
        /// button share one key, so they always show the same text.
        /// </summary>
        private void SetLanguage()
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            Title = languageProvider.GetText("Text92");
            Settings.Content = languageProvider.GetText("Text51");
            ShotCount.Content = languageProvider.GetText("Text108");
            NewGame.Content = languageProvider.GetText("Text92");
            Cancel.Content = languageProvider.GetText("Text20");
            lblDatei.Content = languageProvider.GetText("Text142");
            ProbeTime.Content = languageProvider.GetText("Text241");
            MatchTime.Content = languageProvider.GetText("Text242");
            Computer_Label.Content = languageProvider.GetText("Text30");
        }
        /// <summary>
        /// Control values are copied into ActualConfig before any validation. An early return keeps
        /// the dialog open, and the values already copied stay in memory without Save being called.
        /// </summary>
        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            // These checks are independent ifs, so if no shot radio is checked, ShotCount keeps
            // its earlier value.
            if (Shot10.IsChecked == true)
            {
                ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount = 10;
            }
            if (Shot20.IsChecked == true)
            {
                ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount = 20;
            }
            if (Shot30.IsChecked == true)
            {
                ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount = 30;
            }
            if (Shot40.IsChecked == true)
            {
                ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount = 40;
            }
            if (Shot60.IsChecked == true)
            {
                ProviderFactory.Instance.BuliGameProvider.ActualConfig.ShotCount = 60;
            }
            // The int cast truncates a fractional value, so 12.7 is stored as 12.
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.ProbeTime = (int)ProbeBorder.Value;
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.MatchTime = (int)MatchBorder.Value;
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsComputer = (Computer.IsChecked == true);
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsMeytonDefault = (MeytonDevice.IsChecked == true);
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsBravorioDefault = (BravorioDevice.IsChecked == true);
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsESADefault = (HeringDevice.IsChecked == true);
            ProviderFactory.Instance.BuliGameProvider.ActualConfig.IsDisagDefault = (DisagDevice.IsChecked == true);
            if (Computer.IsChecked == true)
            {
                if (String.IsNullOrEmpty(txtDatei.Text))
                {
                    System.Windows.MessageBox.Show(languageProvider.GetText("Text256"), languageProvider.GetText("Text182"));
                    return;
                }
                // The check uses the full path in the config, not txtDatei, because the text box
                // holds only the file name.
                if (!File.Exists(ProviderFactory.Instance.BuliGameProvider.ActualConfig.FileName))
                {
                    System.Windows.MessageBox.Show(languageProvider.GetText("Text257"), languageProvider.GetText("Text182"));
                    return;
                }
            }
            // A selection is written back only when one exists, so a list with no selection keeps
            // the earlier value in the config.
            if (MeytonIps.SelectedItem != null)
            {
                ProviderFactory.Instance.BuliGameProvider.ActualConfig.MeytonIP = (string)MeytonIps.SelectedItem;
            }
            if (BravorioLaneNbrs.SelectedItem != null)
            {
                ProviderFactory.Instance.BuliGameProvider.ActualConfig.BravorioLane = (string)BravorioLaneNbrs.SelectedItem;
            }
            if (HeringLaneNbrs.SelectedItem != null)
            {
                // The ESA and Disag lists hold LaneConfig objects, while the Meyton and Bravorio lists
                // hold strings. The casts must match how each list was filled in the constructor.
                var laneConfig = HeringLaneNbrs.SelectedItem as LaneConfig;
                if (laneConfig != null)
                {
                    ProviderFactory.Instance.BuliGameProvider.ActualConfig.ESALane = laneConfig.LaneNbr;
                }
            }
            if (DisagLaneNbrs.SelectedItem != null)
            {
                var laneConfig = DisagLaneNbrs.SelectedItem as LaneConfig;
                if (laneConfig != null)
                {
                    ProviderFactory.Instance.BuliGameProvider.ActualConfig.DisagLane = laneConfig.LaneNbr;
                }
            }

            // Each checked device with no selection appends the same message, one copy per missing
            // selection. The dialog stays open until the text is empty.
            var errorMsg = String.Empty;
            if (MeytonDevice.IsChecked == true)
            {
                // The Meyton and Bravorio lists hold strings, so a direct cast works; a missing
                // selection is null, and String.IsNullOrEmpty catches it.
                string meytonipselected = (string) MeytonIps.SelectedItem;
                if (String.IsNullOrEmpty(meytonipselected))
                {
                    errorMsg += languageProvider.GetText("Text323");
                }
            }
            if (BravorioDevice.IsChecked == true)
            {
                string lanNbr = (string) BravorioLaneNbrs.SelectedItem;
                if (String.IsNullOrEmpty(lanNbr))
                {
                    errorMsg += languageProvider.GetText("Text323");
                }
            }
            if (HeringDevice.IsChecked == true)
            {
                // For the LaneConfig lists, "as" yields null both when nothing is selected and
                // when the item is some other type, and either case counts as missing.
                LaneConfig lanNbr = HeringLaneNbrs.SelectedItem as LaneConfig;
                if (lanNbr == null)
                {
                    errorMsg += languageProvider.GetText("Text323");
                }
            }
            if (DisagDevice.IsChecked == true)
            {
                LaneConfig lanNbr = DisagLaneNbrs.SelectedItem as LaneConfig;
                if (lanNbr == null)
                {
                    errorMsg += languageProvider.GetText("Text323");
                }
            }
            if (!String.IsNullOrEmpty(errorMsg))
            {
                System.Windows.MessageBox.Show(errorMsg, languageProvider.GetText("Text182"));
                return;
            }

            // Save runs only after all checks pass. Setting DialogResult then closes the window
            // and hands true to the caller of ShowDialog.
            ProviderFactory.Instance.BuliGameProvider.Save();
            DialogResult = true;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void BtnBrowse_OnClick(object sender, RoutedEventArgs e)
        {
            OpenSecurityFile();
        }
        /// <summary>
        /// With withdialog false nothing changes and true is returned. With the dialog, cancelling
        /// returns false and leaves both the text box and the stored path as they were. Only files
        /// with the .buli extension are offered.
        /// </summary>
        public bool OpenSecurityFile(bool withdialog = true)
        {
            if (withdialog)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Files (*.buli)|*.buli";
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                // The text box gets the file name only, while ActualConfig keeps the full path
                // that the existence check in NewGame_Click reads.
                txtDatei.Text = Path.GetFileName(dialog.FileName);
                ProviderFactory.Instance.BuliGameProvider.ActualConfig.FileName = dialog.FileName;
            }

            return true;
        }
        private void MatchMinus_OnClick(object sender, RoutedEventArgs e)
        {
            // The step is a fixed 1 per click; any limit on the value depends on the control
            // itself, since nothing here clamps it.
            MatchBorder.Value -= 1;
        }
        private void MatchPlus_OnClick(object sender, RoutedEventArgs e)
        {
            MatchBorder.Value += 1;
        }
        private void ProbeMinus_OnClick(object sender, RoutedEventArgs e)
        {
            ProbeBorder.Value -= 1;
        }
        private void ProbePlus_OnClick(object sender, RoutedEventArgs e)
        {
            ProbeBorder.Value += 1;
        }
        /// <summary>
        /// Called when a device radio button is checked by the user; the sender must be a
        /// RadioButton, or the cast throws.
        /// </summary>
        private void Device_OnChecked(object sender, RoutedEventArgs e)
        {
            CheckTheDevice((RadioButton)sender);
        }
        /// <summary>
        /// UncheckAllRadioButtons also clears the button that was just clicked. Checking it again
        /// would raise Checked and call this method again, so the handler is detached around that
        /// write.
        /// </summary>
        private void CheckTheDevice(RadioButton device)
        {
            UncheckAllRadioButtons(Devices);
            device.Checked -= Device_OnChecked;
            device.IsChecked = true;
            device.Checked += Device_OnChecked;
        }
        /// <summary>
        /// Walks the children from last to first and recurses into nested Panels, so radio buttons
        /// inside inner panels are cleared too. A radio button inside a container that is not a
        /// Panel is never reached.
        /// </summary>
        private void UncheckAllRadioButtons(Panel parent)
        {
            for (int i = parent.Children.Count - 1; i >= 0; i--)
            {
                if (parent.Children[i] is RadioButton)
                {
                    var rb = parent.Children[i] as RadioButton;
                    if (rb != null)
                    {
                        // The handler is detached and reattached around the write so that changing
                        // the state in code does not call Device_OnChecked.
                        rb.Checked -= Device_OnChecked;
                        rb.IsChecked = false;
                        rb.Checked += Device_OnChecked;
                    }
                }
                if (parent.Children[i] is Panel)
                {
                    UncheckAllRadioButtons(parent.Children[i] as Panel);
                }
            }
        }
    }
}
