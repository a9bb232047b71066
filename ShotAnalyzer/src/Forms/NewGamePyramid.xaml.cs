#region NameSpaces

using System.Windows;
using System.Windows.Controls;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.BLL;

#endregion

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for NewGamePyramid.xaml
    /// </summary>
    public partial class NewGamePyramid : Window
    {
        public NewGamePyramid()
        {
            this.InitializeComponent();
            SetLanguage();
            
            // The controls start from the stored config, so a cancelled dialog shows the same
            // values next time.
            ShotMin.Value = ProviderFactory.Instance.PyramidGameProvider.ActualConfig.MinValue;
            Umkehren.IsChecked = ProviderFactory.Instance.PyramidGameProvider.ActualConfig.IsRevert;
            ComputerDelay.Value = ProviderFactory.Instance.PyramidGameProvider.ActualConfig.Delay;
        }

        private void SetLanguage()
        {
            LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;
            this.Title = lp.GetText("Text92");
            this.Settings.Content = lp.GetText("Text51");
            this.MinValueLbl.Content = lp.GetText("Text82");
            this.Inverse.Content = lp.GetText("Text81");
            PCDelay.Text = lp.GetText("Text235");
            NewGame.Content = lp.GetText("Text92");
            Cancel.Content = lp.GetText("Text20");
        }

        /// <summary>
        /// aktuelle Einstellungen speichern
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            // The config changes only here. Cancel sets DialogResult false and leaves it
            // untouched. Setting DialogResult closes the window, and ShowDialog returns the value.
            ProviderFactory.Instance.PyramidGameProvider.ActualConfig.MinValue = ShotMin.Value;
            // IsChecked is bool?. Value holds because the checkbox is two-state and was set from a
            // bool.
            ProviderFactory.Instance.PyramidGameProvider.ActualConfig.IsRevert = Umkehren.IsChecked.Value;
            ProviderFactory.Instance.PyramidGameProvider.ActualConfig.Delay = ComputerDelay.Value;

            // Called after all three values are assigned, so it sees the new settings.
            ProviderFactory.Instance.PyramidGameProvider.SaveHighScore();

            this.DialogResult = true;
        }

        /// <summary>
        /// Ab Dialog ohne Ñnderungen beenden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Schuss Mindestgeschwindigkeit um 0,1 km/h senken
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Minus_OnClick(object sender, RoutedEventArgs e)
        {
            // The slider clamps to its range of 0 to 200. Repeated 0.1 steps can drift in binary,
            // e.g. 0.1 + 0.2 = 0.30000000000000004, so the label rounds to one decimal.
            ShotMin.Value -= 0.1;
        }

        /// <summary>
        /// Schuss Mindestgeschwindigkeit um 0,1 km/h erhˆhen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Plus_OnClick(object sender, RoutedEventArgs e)
        {
            ShotMin.Value += 0.1;
        }

        /// <summary>
        /// Computer Wartezeit um 0,1 Sekunde erhˆhen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlusDelay_OnClick(object sender, RoutedEventArgs e)
        {
            // The slider clamps to 0 to 10. As with ShotMin, the label shows one decimal of a
            // value that may drift.
            ComputerDelay.Value += 0.1;
        }

        /// <summary>
        /// Computer Wartezeit um 0,1 Sekunde senken
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinusDelay_OnClick(object sender, RoutedEventArgs e)
        {
            ComputerDelay.Value -= 0.1;
        }
    }
}
