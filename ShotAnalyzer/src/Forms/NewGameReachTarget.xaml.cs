/*
 * Edits the reach-target game's goal value, shot count and auto-restart flag. On opening, the
 * dialog loads the saved config, or creates and saves a default one if loading fails, then shows
 * its values in two text boxes and a checkbox. On confirm, the texts are parsed back, written into
 * the provider's current config and saved, but only when both parse to a non-zero number.
 */
using System.Globalization;
using GALVATRA.ShotAnalyzer.BE;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Forms
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for NewGameReachTarget.xaml
    /// </summary>
    public partial class NewGameReachTarget : Window
    {
        public NewGameReachTarget()
        {
            this.InitializeComponent();

            // When Load reports failure, a fresh config with border 104 and 10 shots is stored at
            // once, so the fields below always have something to show.
            if (!ProviderFactory.Instance.ReachTargetGameProvider.Load())
            {
                ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig = new ReachTargetGameConfig();
                ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.BorderValue = 104;
                ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.ShotCount = 10;
                ProviderFactory.Instance.ReachTargetGameProvider.Save();
            }

            this.SetLanguage();
            // "F1" with the invariant culture always uses a dot and one decimal, so 104 appears as
            // "104.0".
            BorderValue.Text = ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.BorderValue.ToString("F1", CultureInfo.InvariantCulture);
            ShotValue.Text = ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.ShotCount.ToString();
            AutoRestart.IsChecked = ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.HasAutoRestart;
        }

        private void SetLanguage()
        {
            var text = ProviderFactory.Instance.LanguageProvider;
            this.Title = text.GetText("Text92");
            this.Settings.Content = text.GetText("Text51");
            this.Info.Text =text.GetText("Text195");
            this.ShotCount.Content = text.GetText("Text108");
            this.Target.Content = text.GetText("Text139");
            this.Repeate.Content = text.GetText("Text25");
            this.NewGame.Content = text.GetText("Text92");
            this.Cancel.Content = text.GetText("Text20");
        }

        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            // If either field parses to 0, the handler returns without saving or closing, and the
            // dialog stays open for correction.
            if (ProviderFactory.Instance.CalcProvider.ConvertToDouble(this.BorderValue.Text) == 0 ||
                ProviderFactory.Instance.CalcProvider.ConvertToDouble(this.ShotValue.Text) == 0)
            {
                return;
            }
            ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.HasAutoRestart = this.AutoRestart.IsChecked.HasValue && this.AutoRestart.IsChecked.Value;
            ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.BorderValue = ProviderFactory.Instance.CalcProvider.ConvertToDouble(this.BorderValue.Text);
            // The parsed value is cast to int, which drops the fraction, so "12.7" becomes 12
            // shots.
            ProviderFactory.Instance.ReachTargetGameProvider.ActualConfig.ShotCount = (int)ProviderFactory.Instance.CalcProvider.ConvertToDouble(this.ShotValue.Text);
            ProviderFactory.Instance.ReachTargetGameProvider.Save();
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the provider's config as loaded.
            this.DialogResult = false;
        }
    }
}
