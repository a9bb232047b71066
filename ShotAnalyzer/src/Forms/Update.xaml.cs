/*
 * Runs the update provider's update while showing its progress in a bar ranged 0 to 100, with
 * localized captions. The Loaded handler subscribes to the provider's Progress and ProgressError
 * events before calling Update, so events raised during the update reach this window. An error
 * shows a localized message box with the exception text, then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System.Windows.Threading;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for Update.xaml
    /// </summary>
    public partial class Update : Window
    {
        public Update()
        {
            InitializeComponent();
            Progress.Minimum = 0;
            Progress.Maximum = 100;
            Progress.Value = 0;
            SetLanguage();
        }
        private void SetLanguage()
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            Title = languageProvider.GetText("Text271");
            UpdateInfo.Content = languageProvider.GetText("Text272");
        }
        private void Update_OnLoaded(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.UpdateProvider.Progress += new UpdateProgress(OnProgress);
            ProviderFactory.Instance.UpdateProvider.ProgressError += new UpdateProgressError(OnProgressError);
            ProviderFactory.Instance.UpdateProvider.Update();

        }
        private void OnProgress(object sender, int value)
        {
            // RangeBase coerces Value into the 0 to 100 range, so a reported 150 displays as a
            // full bar.
            Progress.Value = value;
        }
        private void OnProgressError(object sender, Exception exception)
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            MessageBox.Show(languageProvider.GetText("Text419") + "\n\nError:\n" + exception.Message, languageProvider.GetText("Text182"));
            // Dispatcher.Invoke runs CloseUpdate on the window's own thread and waits for it to
            // finish.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(CloseUpdate));
        }
        private void CloseUpdate()
        {
            Close();
        }
    }
}
