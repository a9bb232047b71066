/*
 * Fills an about dialog: the constructor creates the controls and then fills them with localized
 * texts from the shared language provider, the executing assembly's file version and the
 * registration state. The state text defaults to a trial message with remaining days in yellow,
 * and is replaced by a paid text in green or a trial-over text in red, depending on RegStatus in
 * the settings singleton. Click handlers close the window, open a fixed web address, or start a
 * pre-filled mail through MAPI.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ShotAnalyzer.BLL;
using LanveRex;


namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaktionslogik für AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it writes to the named controls that
            // InitializeComponent creates.
            ShowVollversion();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Voll Version laden
        /// </summary>
        private void ShowVollversion()
        {
            LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;

            Contact.Text = lp.GetText("Text179");

            btn_ok.Content = lp.GetText("Text107");
            RegistierungTxt.Text = lp.GetText("Text162");
            txtcaption.Text = lp.GetText("Text163") + " " + "ShotAnalyzer" + ":";
            txtNameSoftware.Text = "ShotAnalyzer";


            //Assembly Infos holen
            var infos = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), true).FirstOrDefault();
            // FirstOrDefault gives null when the attribute is absent, and the as-cast then stays
            // null, so the check below covers that case.
            System.Reflection.AssemblyFileVersionAttribute FileVersionAttrib = infos as System.Reflection.AssemblyFileVersionAttribute;

            if (FileVersionAttrib != null)
            {
                //Dateiversion
                txtVersion.Text = FileVersionAttrib.Version;
            }
            else
            {
                txtVersion.Text = "01.00.00"; ;
            }

            // The trial text is built first as the default, e.g. with 12 days left it reads "Trial
            // ( 12 <Text176> )"; the lookup uses the fixed product name and version string, not
            // the file version shown above.
            String status = String.Format("{0} ( {1} " + lp.GetText("Text176") + " )", EnumStatus.Trial.ToString(), RegistrationManager.TrialDaysLeft("ShotAnalyzer", "01.00.00"));
            txtRegStatus.Foreground = System.Windows.Media.Brushes.Yellow;
            // Any RegStatus other than Paid or TrialOver keeps the trial text and yellow colour.
            if (Settings.getInstance().RegStatus == EnumStatus.Paid)
            {
                status = lp.GetText("Text177");
                txtRegStatus.Foreground = System.Windows.Media.Brushes.Green;
            }
            else if (Settings.getInstance().RegStatus == EnumStatus.TrialOver)
            {
                status = lp.GetText("Text178");
                txtRegStatus.Foreground = System.Windows.Media.Brushes.Red;
            }

            txtRegStatus.Text = status;

            // Cleared first so the field stays empty when no earlier data or no serial is found.
            txtRegSerial.Text = "";
            UserData data = RegistrationManager.GetOldData("ShotAnalyzer", "01.00.00");

            if (data != null && !String.IsNullOrEmpty(data.Serial))
            {
                txtRegSerial.Text = data.Serial;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }

        private void Email_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // Any exception from creating or sending the mail is caught and dropped, so the dialog
            // stays open with no message.
            try
            {
                MAPI mapi = new MAPI();
                mapi.AddRecipientTo("info@vendor.example");
                // AppendLine adds a line break after the embedded ones, giving blank lines between
                // salutation and closing.
                sb.AppendLine("Sehr geehrte Damen und Herren,\n\n");
                sb.AppendLine("Mit freundlichen Grüßen\n");
                mapi.SendMailPopup("info@vendor.example", "Information", sb.ToString());
            }
            catch (Exception ex)
            {  }

        }

    }
}
