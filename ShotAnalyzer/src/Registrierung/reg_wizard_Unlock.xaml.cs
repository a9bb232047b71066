/*
 * Shows a summary of a registration. The constructor labels the view from the language provider,
 * then copies each contact and licensing field of the passed UserData into its own text box, with
 * the product box disabled. The only action is abort, which raises closeRegistration with empty
 * arguments; nothing typed into the boxes is written back to the record by this class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.Registrierung
{
    /// <summary>
    /// Interaktionslogik für reg_wizard_Unlock.xaml
    /// </summary>
    public partial class reg_wizard_Unlock : UserControl
    {
        private UserData m_userdata;

        public event EventHandler closeRegistration;

        /// <summary>
        /// Only the product box is disabled here; the other boxes keep whatever enabled state the
        /// markup gives them.
        /// </summary>
        public reg_wizard_Unlock(UserData data)
        {
            InitializeComponent();
            SetLanguage();
            logoImage.Source = Utilities.BitmapHelper.GetImageLogo();
            m_userdata = data;
            tbProduct.Text = "ShotAnalyzer 01.00.00";
                tbProduct.IsEnabled = false;
            tbActivate.Text = data.Activation;
            tbcity.Text = data.City;
            tbcompany.Text = data.Company;
            tbfirstname.Text = data.Firstname;
            tblastname.Text = data.Lastname;
            tbmail.Text = data.Email;
            tbpostalcode.Text = data.PostalCode;
            tbserial.Text = data.Serial;
            tbstreet.Text = data.Street;
            tbtele.Text = data.Telephon;
            tbUnlock.Text = data.Unlock;
        }

        /// <summary>
        /// Field labels get a colon appended to the translated text, while the group header and the
        /// abort button use the text unchanged.
        /// </summary>
        private void SetLanguage()
        {
            GALVATRA.ShotAnalyzer.BLL.Provider.LanguageProvider languageProvider = ShotAnalyzer.BLL.ProviderFactory.Instance.LanguageProvider;
            this.textbl_schritt_Ueberschrift.Text = languageProvider.GetText("Text273");
            this.UnLockBox.Header = languageProvider.GetText("Text302");
            this.ProductName.Text = languageProvider.GetText("Text279") + ":";
            this.Serialnbr.Text = languageProvider.GetText("Text287") + ":";
            this.Activationnbr.Text = languageProvider.GetText("Text288") + ":";
            this.UnlockCode.Text = languageProvider.GetText("Text299") + ":";
            this.Company.Text = languageProvider.GetText("Text289") + ":";
            this.Firstname.Text = languageProvider.GetText("Text136") + ":";
            this.Lastname.Text = languageProvider.GetText("Text88") + ":";
            this.Street.Text = languageProvider.GetText("Text291") + ":";
            this.Zip.Text = languageProvider.GetText("Text292") + ":";
            this.EMail.Text = languageProvider.GetText("Text294") + ":";
            this.Phone.Text = languageProvider.GetText("Text295") + ":";
            this.btn_abort.Content = languageProvider.GetText("Text283");
        }

        private void btn_abort_Click(object sender, RoutedEventArgs e)
        {
            // Plain EventArgs carry no data, so a handler that needs the record must keep its own
            // reference to it.
            closeRegistration(this, new EventArgs());
        }
    }
}
