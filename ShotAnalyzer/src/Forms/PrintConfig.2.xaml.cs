/*
 * Lets the user choose what to print: series and measurements, statistics charts and the diary.
 * The constructor loads the three check boxes from the ConfigurationProvider's current
 * configuration. Print writes them back and saves the configuration through UpdateConfig, then
 * closes with a true result. Cancel closes with a false result and leaves the configuration
 * unchanged.
 */
using System.Windows;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for PrintConfig.xaml
    /// </summary>
    public partial class PrintConfig
    {
        #region Konstruktor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public PrintConfig()
        {
            this.InitializeComponent();
            this.SetLanguage();
            this.Serials.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintSerienAndMesswerte;
            this.Charts.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintStatistik;
            this.Diary.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintDiary;
        }

        #endregion

        #region Language

        /// <summary>
        /// Inhalt des Dialoges wird sprachabhängig dargestellt
        /// </summary>
        private void SetLanguage()
        {
            LanguageProvider language = ProviderFactory.Instance.LanguageProvider;

            this.Title = language.GetText("Text316");
            this.Choose.Content = language.GetText("Text317");
            this.SerialsText.Content = language.GetText("Text318");
            this.ChartsText.Content = language.GetText("Text319");
            this.DiaryText.Content = language.GetText("Text327");
            this.Button_Print.Content = language.GetText("Text320");
            this.Button_Abbrechen.Content = language.GetText("Text20");
        }

        #endregion

        #region Mehthoden

        private void UpdateConfig()
        {
            // An indeterminate check box (no value) is stored as false, so each print flag ends up
            // as a plain true or false.
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintSerienAndMesswerte = this.Serials.IsChecked.HasValue ? this.Serials.IsChecked.Value : false;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintStatistik = this.Charts.IsChecked.HasValue ? this.Charts.IsChecked.Value : false;
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PrintDiary = this.Diary.IsChecked.HasValue ? this.Diary.IsChecked.Value : false;
            
            // The configuration is saved on every print click, after all three flags have been
            // written.
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }     

        #endregion Methoden

        #region Handle Events

        private void Button_Print_OnClick(object sender, RoutedEventArgs e)
        {
            // The configuration is updated before DialogResult is set, because setting
            // DialogResult on a modal window closes it.
            this.UpdateConfig();
            this.DialogResult = true;
            this.Close();
        }

        private void Button_Abbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing is written here, so the previous print choices remain in the configuration.
            this.DialogResult = false;
            this.Close();
        }

        #endregion
    }
}
