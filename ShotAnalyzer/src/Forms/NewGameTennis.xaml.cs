/*
 * A modal dialog that sets up a tennis shooting game. The constructor copies the current settings
 * from TennisGameProvider.ActualConfig into the controls and fills four device selectors from
 * ConfigurationProvider. NewGame_Click writes the controls back, checks that every checked device
 * has a selection, then saves and closes with DialogResult true. The device radio buttons are kept
 * mutually exclusive by CheckTheDevice and UncheckAllRadioButtons, which detach and reattach
 * Device_OnChecked around each IsChecked change.
 */
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.Properties;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for NewGameTennis.xaml
    /// </summary>
    public partial class NewGameTennis : Window
    {
        public NewGameTennis()
        {
            // InitializeComponent creates the named controls, and SetLanguage and every assignment
            // below touch them, so it has to run first.
            InitializeComponent();
            SetLanguage();

            ShotMin.Value = ProviderFactory.Instance.TennisGameProvider.ActualConfig.MinValue;
            ComputerDelay.Value = ProviderFactory.Instance.TennisGameProvider.ActualConfig.PCDelay;
            // Staerke 3 checks StaerkeLeicht, 2 checks StaerkeMittel and 1 checks StaerkeSchwer,
            // the same codes NewGame_Click writes back; any other value, for example 0 or 4, falls
            // back to StaerkeLeicht.
            if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.Staerke == 3)
            {
                StaerkeLeicht.IsChecked = true;
            }
            else if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.Staerke == 2)
            {
                StaerkeMittel.IsChecked = true;
            }
            else if (ProviderFactory.Instance.TennisGameProvider.ActualConfig.Staerke == 1)
            {
                StaerkeSchwer.IsChecked = true;
            }
            else
            {
                StaerkeLeicht.IsChecked = true;
            }


            Computer.IsChecked = ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsComputer;

            MeytonDevice.IsChecked = ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsMeytonDefault;
            // The addresses are listed in sorted order, whatever order the configuration stores
            // them in.
            foreach (var ip in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIps.OrderBy(n => n))
            {
                this.MeytonIps.Items.Add(ip);
            }
            // When the equipment is connected and Meyton is the configured default, the
            // configuration's own MeytonIP is removed from the choices so it cannot be picked
            // here, and the first remaining entry is selected.
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsMeytonDefault)
            {
                this.MeytonIps.Items.Remove(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIP);
                this.MeytonIps.SelectedIndex = 0;
            }

            // A non-empty address in the game config overrides the first-entry selection above;
            // SingleOrDefault throws if MeytonIps holds that address twice and yields null if it
            // is absent.
            if (!string.IsNullOrEmpty(ProviderFactory.Instance.TennisGameProvider.ActualConfig.MeytonIP))
            {
                this.MeytonIps.SelectedItem =
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MeytonIps.SingleOrDefault(
                        n => n == ProviderFactory.Instance.TennisGameProvider.ActualConfig.MeytonIP);
            }


            BravorioDevice.IsChecked = ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsBravorioDefault;
            foreach (var nr in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.OrderBy(n => n))
            {
                this.BravorioLaneNbrs.Items.Add(nr);
            }
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsBravorioDefault)
            {
                // Bravorio follows the Meyton pattern: the configuration's BravorioLine is dropped
                // from the list and the first lane is selected.
                this.BravorioLaneNbrs.Items.Remove(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLine);
                this.BravorioLaneNbrs.SelectedIndex = 0;
            }

            if (!string.IsNullOrEmpty(ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioLane))
            {
                this.BravorioLaneNbrs.SelectedItem =
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BravorioLaneNbrs.SingleOrDefault(
                        n => n == ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioLane);
            }


            HeringDevice.IsChecked = ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsESADefault;
            // ESA entries are LaneConfig objects sorted by LaneNbr, not plain strings.
            foreach (var nr in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALaneNbrs.OrderBy(n => n.LaneNbr))
            {
                this.HeringLaneNbrs.Items.Add(nr);
            }
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsESADefault)
            {
                this.HeringLaneNbrs.Items.Remove(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALine);
                this.HeringLaneNbrs.SelectedIndex = 0;
            }

            // The stored lane is a number, so it is turned back into the matching LaneConfig by
            // LaneNbr; SingleOrDefault throws if two entries share that LaneNbr.
            if (!string.IsNullOrEmpty(ProviderFactory.Instance.TennisGameProvider.ActualConfig.ESALane.ToString(CultureInfo.InvariantCulture)))
            {
                this.HeringLaneNbrs.SelectedItem =
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ESALaneNbrs.SingleOrDefault(
                        n => n.LaneNbr == ProviderFactory.Instance.TennisGameProvider.ActualConfig.ESALane);
            }


            DisagDevice.IsChecked = ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsDisagDefault;
            // Disag follows the ESA pattern, including matching the stored lane by LaneNbr.
            foreach (var nr in ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLaneNbrs.OrderBy(n => n.LaneNbr))
            {
                this.DisagLaneNbrs.Items.Add(nr);
            }
            if (ProviderFactory.Instance.AnlagenProvider.IsConnected && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsDisagDefault)
            {
                this.DisagLaneNbrs.Items.Remove(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLine);
                this.DisagLaneNbrs.SelectedIndex = 0;
            }

            if (!string.IsNullOrEmpty(ProviderFactory.Instance.TennisGameProvider.ActualConfig.DisagLane.ToString(CultureInfo.InvariantCulture)))
            {
                this.DisagLaneNbrs.SelectedItem =
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DisagLaneNbrs.SingleOrDefault(
                        n => n.LaneNbr == ProviderFactory.Instance.TennisGameProvider.ActualConfig.DisagLane);
            }
        }

        private void SetLanguage()
        {
            LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;
            // Each caption is looked up by key; the window title and the NewGame button share
            // Text92.
            this.Title = lp.GetText("Text92");
            this.Settings.Content = lp.GetText("Text51");
            this.WinSets.Text = lp.GetText("Text192");
            this.PCStrong.Text = lp.GetText("Text193");
            this.LightL.Content = lp.GetText("Text75");
            this.StrongL.Content = lp.GetText("Text119");
            this.NormalL.Content = lp.GetText("Text93");
            this.PCDelay.Text = lp.GetText("Text194");
            this.NewGame.Content = lp.GetText("Text92");
            this.Cancel.Content = lp.GetText("Text20");

            this.GegnerText.Text = lp.GetText("Text322");
            Computer_Label.Content = lp.GetText("Text30");
        }


        #region Event Handler

        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;
            // Values are read from the captions MinValue, ComputerDelayValue and GamesValue rather
            // than from the ShotMin, ComputerDelay and Games controls; int.Parse throws a
            // FormatException if the games caption is not a whole number.
            ProviderFactory.Instance.TennisGameProvider.ActualConfig.MinValue = ProviderFactory.Instance.CalcProvider.ConvertToDouble(MinValue.Content.ToString());
            ProviderFactory.Instance.TennisGameProvider.ActualConfig.PCDelay = ProviderFactory.Instance.CalcProvider.ConvertToDouble(ComputerDelayValue.Content.ToString());
            ProviderFactory.Instance.TennisGameProvider.ActualConfig.Games = int.Parse(GamesValue.Content.ToString());

            // The three checks run in order with no else, so if more than one were checked
            // StaerkeSchwer would decide, and if none is checked Staerke keeps its previous value.
            if (StaerkeLeicht.IsChecked != null && (bool)StaerkeLeicht.IsChecked)
            {
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.Staerke = 3;
            }
            if (StaerkeMittel.IsChecked != null && (bool)StaerkeMittel.IsChecked)
            {
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.Staerke = 2;
            }
            if (StaerkeSchwer.IsChecked != null && (bool)StaerkeSchwer.IsChecked)
            {
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.Staerke = 1;
            }

            // A null IsChecked counts as false here and for each device flag below.
            ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsComputer = Computer.IsChecked != null && (bool) Computer.IsChecked;

            ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsMeytonDefault = MeytonDevice.IsChecked != null && (bool)MeytonDevice.IsChecked;
            ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsBravorioDefault = BravorioDevice.IsChecked != null && (bool)BravorioDevice.IsChecked;
            ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsESADefault = HeringDevice.IsChecked != null && (bool)HeringDevice.IsChecked;
            ProviderFactory.Instance.TennisGameProvider.ActualConfig.IsDisagDefault = DisagDevice.IsChecked != null && (bool)DisagDevice.IsChecked;

            // Selections are copied only when present, so an empty selector leaves the previously
            // stored address or lane in the config.
            if (MeytonIps.SelectedItem != null)
            {
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.MeytonIP = (string)MeytonIps.SelectedItem;
            }

            if (BravorioLaneNbrs.SelectedItem != null)
            {
                ProviderFactory.Instance.TennisGameProvider.ActualConfig.BravorioLane = (string)BravorioLaneNbrs.SelectedItem;
            }

            if (HeringLaneNbrs.SelectedItem != null)
            {
                // The as-cast skips any item that is not a LaneConfig, leaving ESALane unchanged.
                var sLaneConfig = HeringLaneNbrs.SelectedItem as LaneConfig;
                if (sLaneConfig != null)
                {
                    ProviderFactory.Instance.TennisGameProvider.ActualConfig.ESALane = sLaneConfig.LaneNbr;
                }
            }

            if (DisagLaneNbrs.SelectedItem != null)
            {
                var dLaneConfig = DisagLaneNbrs.SelectedItem as LaneConfig;
                if (dLaneConfig != null)
                {
                    ProviderFactory.Instance.TennisGameProvider.ActualConfig.DisagLane = dLaneConfig.LaneNbr;
                }
            }

            // Validation runs after ActualConfig has been updated, so a rejected attempt still
            // leaves its values in the config. Each checked device without a selection appends
            // Text323 once, so with two such devices the message holds the text twice.
            var errorMsg = string.Empty;
            if (MeytonDevice.IsChecked != null && (bool)MeytonDevice.IsChecked)
            {
                var dp = (string)MeytonIps.SelectedItem;
                if (string.IsNullOrEmpty(dp))
                {
                    errorMsg += lp.GetText("Text323");
                }
            }
            if (BravorioDevice.IsChecked != null && (bool)BravorioDevice.IsChecked)
            {
                var dp = (string)BravorioLaneNbrs.SelectedItem;
                if (string.IsNullOrEmpty(dp))
                {
                    errorMsg += lp.GetText("Text323");
                }
            }
            if (HeringDevice.IsChecked != null && (bool)HeringDevice.IsChecked)
            {
                // For LaneConfig selectors, both an empty selection and an item of another type
                // count as missing.
                if (!(HeringLaneNbrs.SelectedItem is LaneConfig))
                {
                    errorMsg += lp.GetText("Text323");
                }
            }
            if (DisagDevice.IsChecked != null && (bool)DisagDevice.IsChecked)
            {
                if (!(DisagLaneNbrs.SelectedItem is LaneConfig))
                {
                    errorMsg += lp.GetText("Text323");
                }
            }
            if (!string.IsNullOrEmpty(errorMsg))
            {
                // Returning keeps the dialog open so a lane can be picked and the button pressed
                // again.
                MessageBox.Show(errorMsg, lp.GetText("Text182"));
                return;
            }


            // SaveHighScore runs only when every checked device has a selection; setting
            // DialogResult then closes the window and makes ShowDialog return true.
            ProviderFactory.Instance.TennisGameProvider.SaveHighScore();
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written to ActualConfig here, though values from an earlier rejected
            // NewGame attempt remain there.
            this.DialogResult = false;
        }

        private void Plus_OnClick(object sender, RoutedEventArgs e)
        {
            // Each press moves the delay by 0.1; any limit on the range comes from the control,
            // not from this code.
            ComputerDelay.Value += 0.1;
        }

        private void Minus_OnClick(object sender, RoutedEventArgs e)
        {
            ComputerDelay.Value -= 0.1;
        }

        private void SatzMinus_OnClick(object sender, RoutedEventArgs e)
        {
            // Games moves in whole steps, matching the integer parse of GamesValue in
            // NewGame_Click.
            Games.Value -= 1;
        }

        private void SatzPlus_OnClick(object sender, RoutedEventArgs e)
        {
            Games.Value += 1;
        }

        private void Device_OnChecked(object sender, RoutedEventArgs e)
        {
            // The cast throws InvalidCastException if this handler is attached to anything other
            // than a RadioButton.
            CheckTheDevice((RadioButton)sender);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the Computer, Meyton and Bravorio buttons are wired to Device_OnChecked. The device
        /// radio buttons have no GroupName and each sits in its own StackPanel, so WPF does not
        /// make them exclusive. This method enforces one choice by hand: it clears every button
        /// under Devices, then checks the sender.
        /// </summary>
        private void CheckTheDevice(RadioButton device)
        {
            UncheckAllRadioButtons(Devices);
            // After the clear, setting IsChecked to true raises Checked; with the handler attached
            // that would call CheckTheDevice again, clear everything and recurse without end, so
            // it is detached around the assignment.
            device.Checked -= Device_OnChecked;
            device.IsChecked = true;
            device.Checked += Device_OnChecked;
        }

        private void UncheckAllRadioButtons(Panel parent)
        {
            // Walks the tree depth first, descending only into children that are Panels, so radio
            // buttons inside other kinds of containers are not reached.
            for (int i = parent.Children.Count - 1; i >= 0; i--)
            {

                if (parent.Children[i] is RadioButton)
                {
                    var rb = (parent.Children[i] as RadioButton);
                    if (rb != null)
                    {
                        // Because += runs for every radio button found, a button that had no
                        // Device_OnChecked handler before leaves this method wired to it; removing
                        // an absent handler does nothing.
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
        #endregion
    }
}
