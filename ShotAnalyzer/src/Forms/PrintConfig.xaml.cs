/*
 * Lets the user choose which sections to print: series and readings, statistics charts, and the
 * diary. The three checkboxes start from the shared configuration. Confirming writes the choices
 * back and saves the configuration before the dialog returns true. Cancelling returns false and
 * leaves the stored configuration as it was.
 */
using System.Windows;

namespace ShotAnalyzer.Forms
{
    using BLL;

    /// <summary>
    /// Interaktionslogik für PrintConfig.xaml
    /// </summary>
    public partial class PrintConfig : Window
    {

        #region constructor

        public PrintConfig()
        {
            InitializeComponent();
            this.SetLanguage();

            this.Serials.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintSerienAndMesswerte;
            this.Charts.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintStatistik;
            this.Diary.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintDiary;
        }

        #endregion

        #region private methods

        private void SetLanguage()
        {
            var text = ProviderFactory.Instance.LanguageProvider;
            this.Title = text.GetText("Text316");
            this.Choose.Content = text.GetText("Text317");
            this.SerialsText.Content = text.GetText("Text318");
            this.ChartsText.Content = text.GetText("Text319");
            this.DiaryText.Content = text.GetText("Text327");
            this.Button_Print.Content = text.GetText("Text320");
            this.Button_Abbrechen.Content = text.GetText("Text20");
        }

        /// <summary>
        /// An indeterminate (null) checkbox is stored as false. All three flags are written before
        /// Save, so they are persisted together.
        /// </summary>
        private void UpdateConfig()
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintSerienAndMesswerte = this.Serials.IsChecked.HasValue ? this.Serials.IsChecked.Value : false;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintStatistik = this.Charts.IsChecked.HasValue ? this.Charts.IsChecked.Value : false;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintDiary = this.Diary.IsChecked.HasValue ? this.Diary.IsChecked.Value : false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        #endregion

        #region control events

        private void Button_Print_OnClick(object sender, RoutedEventArgs e)
        {
            // The config is saved before DialogResult is set, so the caller can read the updated
            // flags as soon as ShowDialog returns true.
            this.UpdateConfig();
            this.DialogResult = true;
            this.Close();
        }

        private void Button_Abbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing is written back, so checkbox changes made in this dialog are discarded.
            this.DialogResult = false;
            this.Close();
        }

        #endregion

    }
}
