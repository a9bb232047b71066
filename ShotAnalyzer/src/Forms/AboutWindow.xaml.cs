/*
 * Fills an about dialog with localized captions, the executing assembly's file version, the
 * registration state and any stored serial. It also provides handlers that open the vendor web
 * page and a prefilled mail draft. ShowVollversion runs once from the constructor, after
 * InitializeComponent, so the named text blocks it writes to already exist. It reads the
 * registration status from the settings singleton, and the trial days and serial from
 * RegistrationManager, both keyed by the product name and the fixed version string "01.00.00".
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Registration;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            ShowVollversion();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void ShowVollversion()
        {
            GALVATRA.ShotAnalyzer.BLL.Provider.LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            Contact.Text = languageProvider.GetText("Text179");
            btn_ok.Content = languageProvider.GetText("Text107");
            RegistierungTxt.Text = languageProvider.GetText("Text162");
            txtcaption.Text = languageProvider.GetText("Text163") + " ShotAnalyzer:";
            txtNameSoftware.Text = "ShotAnalyzer";
            // FirstOrDefault yields null when the assembly declares no AssemblyFileVersion
            // attribute, which selects the fixed fallback below.
            AssemblyFileVersionAttribute assemblyFileVersionAttribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true).FirstOrDefault() as AssemblyFileVersionAttribute;
            if (assemblyFileVersionAttribute != null)
            {
                txtVersion.Text = assemblyFileVersionAttribute.Version;
            }
            else
            {
                // Same literal as the version passed to the registration calls further down.
                txtVersion.Text = "01.00.00";
            }
            // Trial text is the default and stays for every status other than Unlock or TrialOver, e.g.
            // with 12 days left it reads "Trial ( 12 " plus Text176 plus " )".
            string status = string.Format("{0} ( {1} " + languageProvider.GetText("Text176") + " )", EnumStatus.Trial, RegistrationManager.TrialDaysLeft("ShotAnalyzer", "01.00.00"));
            // Yellow marks the trial default; only the Unlock and TrialOver branches replace both
            // text and color, with green and red.
            txtRegStatus.Foreground = System.Windows.Media.Brushes.Yellow;
            if (Settings.getInstance().RegStatus == EnumStatus.Unlock)
            {
                status = languageProvider.GetText("Text177");
                txtRegStatus.Foreground = System.Windows.Media.Brushes.Green;
            }
            else if (Settings.getInstance().RegStatus == EnumStatus.TrialOver)
            {
                status = languageProvider.GetText("Text178");
                txtRegStatus.Foreground = System.Windows.Media.Brushes.Red;
            }
            txtRegStatus.Text = status;
            // Cleared first so the field stays empty when no stored data or an empty serial comes
            // back.
            txtRegSerial.Text = "";
            UserData userData = RegistrationManager.GetOldData("ShotAnalyzer", "01.00.00");
            if (userData != null && !string.IsNullOrEmpty(userData.Serial))
            {
                txtRegSerial.Text = userData.Serial;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Hands the address to Process.Start, which opens it with the system's default handler
            // for web links.
            System.Diagnostics.Process.Start("http://www.shotvendor.example");
        }

        private void Email_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder mailBody = new StringBuilder();
            try
            {
                MAPI messageHandle = new MAPI();
                messageHandle.AddRecipientTo("info@shotvendor.example");
                // AppendLine adds a line break after the embedded ones, so two blank lines
                // separate the greeting from the closing.
                mailBody.AppendLine("Sehr geehrte Damen und Herren,\n\n");
                mailBody.AppendLine("Mit freundlichen Grüßen\n");
                messageHandle.SendMailPopup("info@shotvendor.example", "Information", mailBody.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
