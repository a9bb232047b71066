/*
 * First wizard step: collects first name, last name and email, prefilled from the UserData passed
 * in, beside a fixed product field. Both the email-serial and next buttons apply the same check.
 * All fields must be non-empty and the address must pass CheckIsMail; otherwise a hint is shown.
 * Next and abort copy the text boxes back into the held UserData and hand it to the hosting window
 * through events. Next does so only after the check passes, while abort always does. The email
 * button sends the entered data but leaves the UserData unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanveRex;
using ShotAnalyzer.BLL;
using System.Windows.Media.Animation;

namespace ShotAnalyzer.Registrierung
{
    /// <summary>
    /// Interaction logic for reg_wizard0.xaml
    /// </summary>
    public partial class reg_wizard0 : UserControl
    {
        public event EventHandler<EventArgsUserReg> saveAndCloseRegistration;
        public event EventHandler<EventArgsUserReg> nextRegStep;

        /// <summary>
        /// Edited in place by the next and abort handlers before being passed on in the event
        /// arguments.
        /// </summary>
        private UserData m_userdata;

        public reg_wizard0(UserData data)
        {
            InitializeComponent();
            SetLanguage();

            m_userdata = data;
            // Fixed to the same product name and version used in the RegistrationManager calls,
            // and disabled so the user cannot edit it; it therefore always passes the non-empty
            // check.
            this.tbProduct.Text = "ShotAnalyzer 01.00.00";
            this.tbProduct.IsEnabled = false;
            // Hidden at start and shown only after a failed check; a later successful email
            // request hides it again.
            this.tbHint.Visibility = Visibility.Hidden;
            this.tbMail.Text = data.Email;
            this.tbfirstname.Text = data.Firstname;
            this.tblastname.Text = data.Lastname;
        }

        private void SetLanguage()
        {
            LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;

            this.textbl_schritt_Ueberschrift.Text = lp.GetText("Text273");
            this.textbl_schritt_Ueberschrifttext.Text = lp.GetText("Text274");
            this.Step1Box.Header = lp.GetText("Text275");
            this.textbl_schritt0.Text = lp.GetText("Text276");
            // Each field label is the localized text with a colon appended.
            this.Name.Text = lp.GetText("Text277") + ":";
            this.EMail.Text = lp.GetText("Text278") + ":";
            this.Produktname.Text = lp.GetText("Text279") + ":";
            this.tbHint.Text = lp.GetText("Text280");
            this.btn_emailSerial.Content = lp.GetText("Text281");
            this.btn_serialExists.Content = lp.GetText("Text282");
            this.btn_abort.Content = lp.GetText("Text283");
        }

       
        private void btn_emailSerial_Click(
            object sender,
            RoutedEventArgs e)
        {
            // string.IsNullOrEmpty does not reject whitespace, so a field holding only a space
            // passes this part of the check.
            if (!string.IsNullOrEmpty(this.tbProduct.Text) &&
                !string.IsNullOrEmpty(this.tbfirstname.Text) &&
                !string.IsNullOrEmpty(this.tblastname.Text) &&
                !string.IsNullOrEmpty(this.tbMail.Text) &&
                RegistrationManager.CheckIsMail(this.tbMail.Text))
            {
                this.tbHint.Visibility = Visibility.Hidden;
                // The full name is built as first name, one space, last name.
                bool mailSend = RegistrationManager.SendMailDataSerial(
                    this.tbfirstname.Text + " " + this.tblastname.Text,
                    this.tbMail.Text, "ShotAnalyzer", "01.00.00");
                // Only a failed send gives feedback. Its message is a fixed German text, not taken
                // from the LanguageProvider, and asks the user to email the data manually. A
                // successful send shows nothing.
                if (mailSend == false)
                {
                    MessageBox.Show("Es konnte keine Email automatische erstellt werden. Bitte senden Sie die Daten manuell in einer Email " +
                        "an die genannte EmailAdresse!",
                        "Email",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            else
            {
                this.tbHint.Visibility = Visibility.Visible;
            }
        }

        private void btn_next_Click(
           object sender,
           RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.tbProduct.Text) &&
                !string.IsNullOrEmpty(this.tbfirstname.Text) &&
                !string.IsNullOrEmpty(this.tblastname.Text) &&
                !string.IsNullOrEmpty(this.tbMail.Text) &&
                RegistrationManager.CheckIsMail(this.tbMail.Text))
            {
                m_userdata.Firstname = this.tbfirstname.Text;
                m_userdata.Lastname = this.tblastname.Text;
                m_userdata.Email = this.tbMail.Text;
                // The hosting window reacts by replacing this control with the next step.
                this.nextRegStep(this, new EventArgsUserReg(m_userdata));
            }
            else
            {
                this.tbHint.Visibility = Visibility.Visible;
            }
        }

        private void btn_abort_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Abort copies the fields without any check, so empty or partial input is stored by
            // the hosting window's save-and-close handler.
            m_userdata.Firstname = this.tbfirstname.Text;
            m_userdata.Lastname = this.tblastname.Text;
            m_userdata.Email = this.tbMail.Text;
            this.saveAndCloseRegistration(this, new EventArgsUserReg(m_userdata));
        }
    }
}
