/*
 * A WPF window that is built from its XAML, then fills its title, caption, four labels and OK
 * button with text looked up by key from the shared language provider. Clicking OK closes it.
 */
using System.Windows;
using System.Windows.Controls;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for ShortcutsWindow.xaml
    /// </summary>
    public partial class ShortcutsWindow : Window
    {
        public ShortcutsWindow()
            : base()
        {
            this.InitializeComponent();
            // This call must come after InitializeComponent, because the named elements it sets do
            // not exist until the XAML has loaded.
            this.SetLanguage();
        }        

        //set language
        private void SetLanguage()
        {
            LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;
            // The same key fills both the window title and the caption.
            this.Title = lp.GetText("Text161");
            this.Caption.Text = lp.GetText("Text161");
            this.StartRecord.Text = lp.GetText("Text172");
            this.PlayShot.Text = lp.GetText("Text199");
            this.BreakPlaying.Text = lp.GetText("Text198");
            this.Zoom.Text = lp.GetText("Text197");
            this.Button_OK.Content = lp.GetText("Text107");
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
