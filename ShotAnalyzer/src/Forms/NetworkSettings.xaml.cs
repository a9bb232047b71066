/*
 * Switches a selected network adapter to a fixed IP address and subnet mask, and later switches it
 * back to how it was. On load, the adapter list comes from the sniffer provider and one adapter is
 * preselected, and choosing an adapter copies its current IP and mask into the form. The shared
 * NetworkSettingProvider.OriginalNetworkSetting decides what the apply button does. When it is
 * null, the adapter's current settings are saved there and a new static setting is written. When
 * it is set, the saved setting is written back and then cleared, so the two branches alternate
 * across dialog openings.
 */
#region NameSpaces

using System.Collections.Generic;
using System.Drawing;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.WinPCap;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;

#endregion

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for NetworkSettings.xaml
    /// </summary>
    public partial class NetworkSettings : Window
    {
        public NetworkSettings()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Í‡ÔÓÎ̌ÂÌËÂ ÒÔËÒ͇ ÁÌ‡˜ÂÌËflÏË
        /// </summary>
        private void FillCombobox()
        {
            // If the capture check fails, a localized message (looked up by key through
            // LanguageProvider) is shown and the combo box stays empty, so SelectedIndex remains
            // -1 and validation later rejects any apply.
            if (!ProviderFactory.Instance.SnifferProvider.TestWCap())
            {
                LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;
                MessageBox.Show(lp.GetText("Text443"), lp.GetText("Text182"));
                return;
            }
            IList<NetworkDevices> devices = ProviderFactory.Instance.SnifferProvider.GetAllNetworkDevices();

            for (int i = 0; i < devices.Count; i++)
            {
                NetworkDevices d = devices[i];
                // The items are the NetworkDevices objects themselves, which is why the handlers
                // below cast Items[SelectedIndex] back to NetworkDevices.
                NetworkCombobox.Items.Add(d);
            }
            if (devices.Count == 0)
                Umstellen.IsEnabled = false;
            else
            {
                // A stored device name from the configuration takes priority, and an empty or null
                // name falls back to the first adapter.
                if (!string.IsNullOrEmpty(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NetworkDeviceName))
                {
                    NetworkCombobox.Text = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NetworkDeviceName;

                }
                else
                {
                    // Selecting index 0 raises NetworkCombobox_SelectionChanged, which loads that
                    // adapter's IP and mask into the text fields.
                    NetworkCombobox.SelectedIndex = 0;
                }
            }
        }

        


        /// <summary>
        /// Fenster wird geschlossen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Abbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool IsAdministrator
        {
            get
            {
                // Tests the current Windows identity against the built-in Administrators role,
                // because changing adapter settings needs elevated rights.
                return (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Umstellen der Einstellungen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Umstellen_Click(object sender, RoutedEventArgs e)
        {
            // Without administrator rights nothing is changed, and a message explains how to start
            // the application elevated.
            if (!IsAdministrator)
            {
                MessageBox.Show("Diese Funktion können Sie nur benutzen, wenn Sie Administrator sind\n" + 
                    "oder die Anwendung als Administrator gestarten haben.\n\n" + 
                    "Wenn Sie Windows Vista oder 7 benutzen,\n" + 
                    "dann klicken Sie mit der rechten Maustaste auf das Start-Icon\n" +
                    "und wählen anschließend \"Als Administrator ausführen\" aus.");
                return;
            }
            if (ValidateEnteredSettings())
            {
                Cursor = Cursors.Wait;
                // A null original means no change is active yet, so this branch saves the current
                // settings and applies new ones; the else branch restores.
                if (ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting == null)
                {
                    NetworkDevices device = (NetworkDevices)NetworkCombobox.Items[NetworkCombobox.SelectedIndex];
                    NetworkSetting original = ProviderFactory.Instance.NetworkSettingProvider.GetNetworkSettings(device.MAC);
                    // If no settings can be read for the adapter's MAC, nothing is saved and the
                    // cursor is reset, so the next click takes this branch again.
                    if (original == null)
                    {
                        Cursor = null;
                        return;
                    }
                    ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting = original;
                    // The device name is taken from the combo box's SelectedValue text, and the
                    // new setting below copies it from the original.
                    ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting.NetworkDevice = NetworkCombobox.SelectedValue.ToString();

                    // neue Einstellungen erstellen
                    ProviderFactory.Instance.NetworkSettingProvider.CustomerNetworkSetting = new NetworkSetting
                        {
                            EnableDHCP = false, 
                            DNSServer = ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting.DNSServer, 
                            IP = IPAdress.Text, 
                            SubnetMask = Subnetzmask.Text, 
                            Gateway = ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting.Gateway, 
                            MAC = ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting.MAC, 
                            DefaultGateways = ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting.DefaultGateways, 
                            NetworkDevice = ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting.NetworkDevice 
                        };

                    // Einstellungen ‰ndern
                    // On a failure the original stays saved, so the dialog offers to restore it.
                    try
                    {
                        // The new setting turns DHCP off and takes only the IP and subnet mask
                        // from the form; DNS server, gateway, default gateways, MAC and device
                        // name come from the saved original.
                        ProviderFactory.Instance.NetworkSettingProvider.SetIP(
                            ProviderFactory.Instance.NetworkSettingProvider.CustomerNetworkSetting);
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    Cursor = Cursors.AppStarting;
                    // The window closes after both a successful change and a reported exception.
                    Close();
                }
                else
                {
                    // urspr¸ngliche Einstellungen wiederherstellen
                    try
                    {
                        ProviderFactory.Instance.NetworkSettingProvider.SetIP(
                            ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting);
                        // The original is cleared only after SetIP returns; if the restore throws,
                        // it stays stored and the next opening still offers the restore.
                        ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting = null;
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    Cursor = Cursors.AppStarting;
                    Close();
                }
            }
            else
            {
                // A missing adapter selection or an empty IP or mask field shows the hint and
                // leaves the adapter untouched.
                ValidationHint.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// pr¸ft die eingegebenen Werte auf Richtigkeit
        /// </summary>
        /// <returns></returns>
        private bool ValidateEnteredSettings()
        {
            // Only emptiness and a selection are checked, so the text of the IP and mask fields is
            // passed to SetIP without any format check.
            if (NetworkCombobox.SelectedIndex == -1 || IPAdress.Text == "" || Subnetzmask.Text == "")
                return false;
            return true;
        }

        /// <summary>
        /// Beim Laden werden die wichtigen Netzeinstellungen abgerufen
        /// und in die entsprechenden Felder geschrieben.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FillCombobox();

            // While an earlier change is still stored, the button is relabelled for restoring,
            // matching the else branch of Umstellen_Click.
            if (ProviderFactory.Instance.NetworkSettingProvider.OriginalNetworkSetting != null)
                Umstellen.Content = "Rücksetzen";
        }

        /// <summary>
        /// Bei Auswahl einer Internetkarte werden sofort Angaben
        /// angezeigt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the selected adapter's current settings by its MAC; on null the fields keep
            // whatever they showed before.
            NetworkDevices device = (NetworkDevices)NetworkCombobox.Items[NetworkCombobox.SelectedIndex];
            NetworkSetting setting = ProviderFactory.Instance.NetworkSettingProvider.GetNetworkSettings(device.MAC);
            if (setting == null)
                return;
            IPAdress.Text = setting.IP;
            if (!string.IsNullOrEmpty(setting.SubnetMask))
                Subnetzmask.Text = setting.SubnetMask;
            else
                Subnetzmask.Text = "255.255.255.0";

        }
    }
}
