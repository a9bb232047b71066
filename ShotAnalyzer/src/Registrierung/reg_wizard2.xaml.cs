/*
 * Runs the unlock step of registration. The constructor fills the boxes from a UserData record,
 * and the user types an unlock code, which RegistrationManager then checks. On success the checked
 * record goes back to the host through saveAndCloseRegistration. On failure a hint asks for the
 * correct code. Abort hands the record back through the same event, carrying the typed code
 * unchecked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.Registrierung
{
    /// <summary>
    /// Interaktionslogik für reg_wizard2.xaml
    /// </summary>
    public partial class reg_wizard2 : UserControl
    {
        /// <summary>
        /// The record shared with the host; it is replaced by whatever CheckUnlockData returns, so
        /// the host receives that returned instance in the event arguments.
        /// </summary>
        private UserData m_userdata;
        private GALVATRA.ShotAnalyzer.BLL.Provider.LanguageProvider mLanguageProvider;

        public event EventHandler<EventArgsUserReg> saveAndCloseRegistration;
        public event EventHandler<EventArgsUserReg> nextRegStep;

        /// <summary>
        /// SetLanguage runs before mLanguageProvider is assigned, which is why it fetches its own
        /// provider rather than reading the field; tbHint stays hidden until an unlock attempt is
        /// made.
        /// </summary>
        public reg_wizard2(UserData data)
        {
            InitializeComponent();
            SetLanguage();
            logoImage.Source = Utilities.BitmapHelper.GetImageLogo();
            m_userdata = data;
            tbProduct.Text = "ShotAnalyzer 01.00.00";
            tbProduct.IsEnabled = false;
            tbHint.Visibility = System.Windows.Visibility.Hidden;
            tbserial.Text = data.Serial;
            tbactivate.Text = data.Activation;
            tbunlock.Text = data.Unlock;
            mLanguageProvider = ShotAnalyzer.BLL.ProviderFactory.Instance.LanguageProvider;
        }

        private void SetLanguage()
        {
            GALVATRA.ShotAnalyzer.BLL.Provider.LanguageProvider languageProvider = ShotAnalyzer.BLL.ProviderFactory.Instance.LanguageProvider;
            this.textbl_schritt_Ueberschrift.Text = languageProvider.GetText("Text273");
            this.Step3Box.Header = languageProvider.GetText("Text284");
            this.textbl_schritt0.Text = languageProvider.GetText("Text301");
            this.ProductName.Text = languageProvider.GetText("Text279") + ":";
            this.Serialnbr.Text = languageProvider.GetText("Text287") + ":";
            this.Activationnbr.Text = languageProvider.GetText("Text288") + ":";
            this.UnlockCode.Text = languageProvider.GetText("Text299") + ":";
            this.tbHint.Text = languageProvider.GetText("Text286");
            this.btn_unlock.Content = languageProvider.GetText("Text300");
            this.btn_abort.Content = languageProvider.GetText("Text283");
        }

        private void btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            // The typed code is trimmed before checking, so spaces around a pasted code do not
            // make the check fail.
            m_userdata.Unlock = tbunlock.Text.Trim();
            // Reassigning m_userdata means GetIsUnlocked below reads the checked record, not the
            // one that was passed in.
            m_userdata = RegistrationManager.CheckUnlockData(m_userdata);
            if (m_userdata.GetIsUnlocked())
            {
                tbHint.Text = mLanguageProvider.GetText("Text42");
                tbHint.Visibility = System.Windows.Visibility.Visible;
                // The code box is disabled after success so the confirmed code cannot be edited
                // while the confirmation is shown.
                tbunlock.IsEnabled = false;
                this.Cursor = null;
                MessageBox.Show(mLanguageProvider.GetText("Text42"), mLanguageProvider.GetText("Text182"));
                // Raised only after the message box is dismissed, because MessageBox.Show blocks
                // until the user closes it.
                saveAndCloseRegistration(this, new EventArgsUserReg(m_userdata));
            }
            else
            {
                tbHint.Text = "Bitte tragen Sie den korrekten Freischaltcode ein!";
                tbHint.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void btn_abort_Click(object sender, RoutedEventArgs e)
        {
            // Abort stores the code exactly as typed, untrimmed and unchecked, and closes through
            // the same event as a successful unlock.
            m_userdata.Unlock = tbunlock.Text;
            saveAndCloseRegistration(this, new EventArgsUserReg(m_userdata));
        }
    }
}
