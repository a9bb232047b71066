/*
 * Registration wizard page that shows a UserData record in editable fields, validates it, and gets
 * an unlock in one of several ways: online registration through the registration service, a
 * prepared email, a printout, or handing off to the next wizard step. The constructor copies the
 * record into the controls. Each button handler first copies the controls back into the shared
 * m_userdata via SetUserDataFromTextboxes, and most then run checkUserData before acting. Typing
 * in the serial field recomputes the activation number live. Results reach the hosting wizard only
 * through the three events, which carry m_userdata, so the host is expected to subscribe to them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanveRex;
using ShotAnalyzer.BLL;
using ShotAnalyzer.RegService;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;

namespace ShotAnalyzer.Registrierung
{
    /// <summary>
    /// Interaktionslogik für reg_wizard1.xaml
    /// </summary>
    public partial class reg_wizard1 : UserControl
    {
        /// <summary>
        /// Receives the record whose values prefill the form. The instance is kept in m_userdata
        /// and later overwritten in place by the button handlers.
        /// </summary>
        public reg_wizard1(UserData data)
        {
            InitializeComponent();

            // Labels are localized before any data is filled in, so the hint text set later in the
            // handlers overrides the localized Text296 hint.
            this.SetLanguage();
            this.m_userdata = data;

            // Product name and version are fixed and read-only. The same "ShotAnalyzer" /
            // "01.00.00" pair is passed to every RegistrationManager call below.
            this.tbProduct.Text = "ShotAnalyzer 01.00.00";
            this.tbProduct.IsEnabled = false;
            this.tbHint.Visibility = Visibility.Collapsed;

            // The stored activation number is shown as is. It is not recomputed from the serial
            // here.
            this.tbActivate.Text = data.Activation;
            if (data.Female)
            {
                this.rbFemale.IsChecked = true;

            }
            else
            {
                this.rbMale.IsChecked = true;
            }
            this.tbcity.Text = data.City;
            this.tbcompany.Text = data.Company;
            this.tbfirstname.Text = data.Firstname;
            this.tblastname.Text = data.Lastname;
            this.tbmail.Text = data.Email;
            this.tbpostalcode.Text = data.PostalCode;
            this.tbserial.Text = data.Serial;
            this.tbstreet.Text = data.Street;
            this.tbtele.Text = data.Telephon;
            // The handler is attached only after tbserial.Text has been set. Loading the stored
            // serial therefore does not trigger validation or overwrite the stored activation
            // number.
            this.tbserial.TextChanged += this.tbserial_textchanged;
            // The list must be filled before SelectedItem is set. A Country value not present in
            // CountryArrays.Names leaves the combo box without a selection.
            this.FillCountries();
            this.tbcountry.SelectedItem = data.Country;
        }

        /// <summary>
        /// Fetches every label and button caption from the shared LanguageProvider by text key.
        /// Labels ending in ":*" mark the fields that checkUserData actually requires, plus sex and
        /// country.
        /// </summary>
        private void SetLanguage()
        {
            LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;
            this.textbl_schritt_Ueberschrift.Text = lp.GetText("Text273");
            this.Step2Box.Header = lp.GetText("Text284");
            this.textbl_schritt0.Text = lp.GetText("Text285");
            this.ProductName.Text = lp.GetText("Text279") + ":";
            this.Serialnbr.Text = lp.GetText("Text287") + ":*";
            this.Activationnbr.Text = lp.GetText("Text288") + ":";
            this.Company.Text = lp.GetText("Text289") + ":";
            this.Sex.Text = lp.GetText("Text290") + ":*";
            this.Firstname.Text = lp.GetText("Text136") + ":*";
            this.Lastname.Text = lp.GetText("Text88") + ":*";
            this.Street.Text = lp.GetText("Text291") + ":*";
            this.Zip.Text = lp.GetText("Text292") + ":*";
            this.Country.Text = lp.GetText("Text293") + ":*";
            this.EMail.Text = lp.GetText("Text294") + ":*";
            this.Phone.Text = lp.GetText("Text295") + ":";
            this.Pflichtfelder.Text = "*" + lp.GetText("Text303");
            this.tbHint.Text = lp.GetText("Text296");
            this.btn_autoReg.Content = lp.GetText("Text297");
            this.btn_offReg.Content = lp.GetText("Text298");
            this.btn_abort.Content = lp.GetText("Text283");
        }

        /// <summary>
        /// Clears the list first, so calling this again does not duplicate entries.
        /// </summary>
        private void FillCountries()
        {
            tbcountry.Items.Clear();
            foreach (string country in CountryArrays.Names)
            {
                tbcountry.Items.Add(country);
            }
        }

        /// <summary>
        /// Email route: recomputes the activation number from the serial and raises
        /// saveRegistration so the host stores the data. It then asks RegistrationManager to
        /// prepare an unlock email. The hint stays visible afterwards with instructions for the
        /// user.
        /// </summary>
        private void btn_emailSerial_Click(object sender, RoutedEventArgs e)
        {
            this.SetUserDataFromTextboxes();
            if (this.checkUserData(this.m_userdata))
            {
                // The activation number is derived again from the validated serial rather than
                // trusted from the text box, then written back to the field so the UI and
                // m_userdata agree.
                this.m_userdata.Activation = RegistrationManager.GetActivateNr(this.m_userdata.Serial, "ShotAnalyzer", "01.00.00");
                this.tbActivate.Text = this.m_userdata.Activation;
                this.saveRegistration(this, new EventArgsUserReg(this.m_userdata));
                bool send = RegistrationManager.SendMailDataUnlock(this.m_userdata, "ShotAnalyzer", "01.00.00");
                this.tbHint.Visibility = Visibility.Visible;
                if (send)
                {
                    this.tbHint.Text = "Schicken Sie bitte die Email ab.\n\nNach Erhalt der Freischaltnummer tragen Sie diese bitte hier ein.";
                }
                else
                {
                    // Fallback when the email could not be created: the attachment text is written
                    // to a fixed file name in the temp folder and opened with the program
                    // associated with .txt files. Any existing file is deleted first so stale
                    // content is replaced. Any failure along the way, including Process.Start,
                    // only changes the hint text.
                    try //programm-Aufruf sicherheitshalber in der Exception abfangen... 
                    {
                        string path = Path.GetTempPath();
                        if (Directory.Exists(path))
                        {
                            string textPath = Path.Combine(path, "FreischaltungMailAnhang.txt");
                            if (File.Exists(textPath))
                            {
                                File.Delete(textPath);
                            }
                            File.WriteAllText(textPath, RegistrationManager.MaiAnhang);
                            System.Diagnostics.Process.Start(textPath);
                        }
                        this.tbHint.Text = "Das automatische erstellen der Email ist fehlgeschlagen,\nbitte senden Sie die Daten als Email an die genannte EmailAdresse!";
                    }
                    catch (Exception)
                    {
                        this.tbHint.Text = "Das automatische erstellen der Email ist fehlgeschlagen,\nbitte senden Sie die Daten an die genannte EmailAdresse!";
                    }
                }
            }
        }

        /// <summary>
        /// Moves to the next wizard step only when all mandatory fields pass checkUserData.
        /// </summary>
        private void btn_next_Click(object sender, RoutedEventArgs e)
        {
            this.SetUserDataFromTextboxes();
            if (this.checkUserData(this.m_userdata))
            {
                this.nextRegStep(this, new EventArgsUserReg(this.m_userdata));
            }
        }

        /// <summary>
        /// Cancelling skips validation. The current form contents are still handed to the host for
        /// saving before it closes the wizard.
        /// </summary>
        private void btn_abort_Click(object sender, RoutedEventArgs e)
        {
            this.SetUserDataFromTextboxes();
            this.saveAndCloseRegistration(this, new EventArgsUserReg(this.m_userdata));
        }

        /// <summary>
        /// Print route: recomputes the activation number like the email route and prints the data
        /// with the embedded logo resource. The hint is shown only if printing reports failure.
        /// </summary>
        private void btn_print_Click(object sender, RoutedEventArgs e)
        {
            this.SetUserDataFromTextboxes();
            if (this.checkUserData(this.m_userdata))
            {
                this.m_userdata.Activation = RegistrationManager.GetActivateNr(this.m_userdata.Serial, "ShotAnalyzer", "01.00.00");
                this.tbActivate.Text = this.m_userdata.Activation;
                bool print = RegistrationManager.PrintData(this.m_userdata, "ShotAnalyzer", "01.00.00", "ShotAnalyzer.Images.logoprint_dark.png");
                if (!print)
                {
                    this.tbHint.Visibility = Visibility.Visible;
                    this.tbHint.Text = "Druck fehlgeschlagen! Bitte schicken Sie die Daten per Post (Musterfirma GbR, Beispielweg 1, 12345 Musterstadt) oder Email (info@vendor.example). ";
                }
                else
                {
                    this.tbHint.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Validation requires non-empty activation, serial, city, email, first name, last name,
        /// postal code and street. The email must also pass RegistrationManager.CheckIsMail, which
        /// is evaluated only after the non-empty test. Company, phone, gender and country are not
        /// checked. On success the hint is hidden. On failure a generic mandatory-fields hint is
        /// shown.
        /// </summary>
        private bool checkUserData(UserData data)
        {
            if (!(!string.IsNullOrEmpty(data.Activation) && !string.IsNullOrEmpty(data.Serial) && !string.IsNullOrEmpty(data.City) &&
                 !string.IsNullOrEmpty(data.Email) && RegistrationManager.CheckIsMail(data.Email)
                 && !string.IsNullOrEmpty(data.Firstname) && !string.IsNullOrEmpty(data.Lastname) && !string.IsNullOrEmpty(data.PostalCode) && !string.IsNullOrEmpty(data.Street)))
            {
                this.tbHint.Visibility = Visibility.Visible;
                this.tbHint.Text = "Bitte alle Pflichtfelder ausfüllen!";
                return false;
            }

            this.tbHint.Visibility = Visibility.Collapsed;

            return true;
        }

        /// <summary>
        /// Live serial check: only a text of exactly 24 characters is passed to GetActivateNr. An
        /// empty result from it is treated as an invalid serial. Any other length clears the
        /// activation field and shows the invalid-serial hint immediately, so the hint appears
        /// while the user is still typing.
        /// </summary>
        private void tbserial_textchanged(object sender, TextChangedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // The hint text is cleared first, so every path below either sets new text or hides
            // the hint.
            this.tbHint.Text = "";
            if (this.tbserial.Text.Length == 24)
            {
                this.tbActivate.Text = RegistrationManager.GetActivateNr(this.tbserial.Text, "ShotAnalyzer", "01.00.00");
                if (this.tbActivate.Text == "")
                {
                    this.tbHint.Visibility = Visibility.Visible;
                    this.tbHint.Text = "Die Seriennummer ist ungültig!";
                }
                else
                {
                    this.tbHint.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.tbHint.Visibility = Visibility.Visible;
                this.tbActivate.Text = "";
                this.tbHint.Text = "Die Seriennummer ist ungültig!";
            }

            this.Cursor = null;
        }

        /// <summary>
        /// Copies all form fields, trimmed, into the shared m_userdata. Unlock is not touched, so a
        /// value set by the online registration survives a later call.
        /// </summary>
        private void SetUserDataFromTextboxes()
        {

            this.m_userdata.Company = this.tbcompany.Text.Trim();
            // Female is true whenever rbMale is not checked. If neither radio button is checked,
            // the record is stored as female.
            this.m_userdata.Female = this.rbMale.IsChecked != true;
            this.m_userdata.Firstname = this.tbfirstname.Text.Trim();
            this.m_userdata.Lastname = this.tblastname.Text.Trim();
            this.m_userdata.Street = this.tbstreet.Text.Trim();
            this.m_userdata.PostalCode = this.tbpostalcode.Text.Trim();
            this.m_userdata.City = this.tbcity.Text.Trim();
            this.m_userdata.Country = this.tbcountry.Text.Trim();
            this.m_userdata.Email = this.tbmail.Text.Trim();
            this.m_userdata.Telephon = this.tbtele.Text.Trim();
            this.m_userdata.Serial = this.tbserial.Text.Trim();
            this.m_userdata.Activation = this.tbActivate.Text.Trim();
        }

        /// <summary>
        /// Online route: sends the validated data to the registration service and maps its
        /// ErrorCode to a hint. On success it stores the returned unlock number and has it checked
        /// locally. Every early return resets the wait cursor that was set at the start.
        /// </summary>
        private void Btn_autoReg_OnClick(object sender, RoutedEventArgs e)
        {
            this.SetUserDataFromTextboxes();
            if (this.checkUserData(this.m_userdata))
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;

                try
                {
                    RegisterInParam inPar = new RegisterInParam();
                    inPar.Serial = this.m_userdata.Serial;
                    inPar.ActivateSerial = this.m_userdata.Activation;
                    inPar.Company = this.m_userdata.Company;
                    // Gender is the inverse of Female, so true here means male.
                    inPar.Gender = !this.m_userdata.Female;
                    inPar.FirstName = this.m_userdata.Firstname;
                    inPar.LastName = this.m_userdata.Lastname;
                    inPar.Street = this.m_userdata.Street;
                    inPar.Postal = this.m_userdata.PostalCode;
                    inPar.City = this.m_userdata.City;
                    inPar.Country = this.m_userdata.Country;
                    inPar.Mail = this.m_userdata.Email;
                    inPar.Phone = this.m_userdata.Telephon;

                    GALVATRARegServiceClient service = new GALVATRARegServiceClient();

                    RegisterOutParam outParam = service.RegisterProduct(inPar);
                    this.tbHint.Visibility = Visibility.Visible;

                    // Codes -33 and -34 are shown as an invalid serial and an invalid activation
                    // number. -43 and -44 additionally open a message box. Any other non-zero code
                    // is shown with its number.
                    if (outParam.ErrorCode == -33)
                    {
                        this.tbHint.Text = "Die Seriennummer ist ungültig!";
                        this.Cursor = null;
                        return;
                    }

                    if (outParam.ErrorCode == -34)
                    {
                        this.tbHint.Text = "Die Activierungsnummer ist ungültig!";
                        this.Cursor = null;
                        return;
                    }

                    if (outParam.ErrorCode == -43)
                    {
                        this.tbHint.Text = "Das Product ist noch nicht bezahlt!";
                        MessageBox.Show("Das Product ist noch nicht bezahlt!\n\nBitte versuchen Sie die Freischaltung zu einem späteren Zeitpunkt,\nwenn Sie die Bezahlung getätigt haben.\nSobald die Buchung bestätigt ist, wird das Product für Sie freigeschaltet.", "Hinweis");
                        this.Cursor = null;
                        return;
                    }

                    if (outParam.ErrorCode == -44)
                    {
                        this.tbHint.Text = "Das Product wurde zu oft freigeschaltet!";
                        MessageBox.Show("Das Product wurde zu oft freigeschaltet!\n\nBitte kontaktieren Sie uns.", "Hinweis");
                        this.Cursor = null;
                        return;
                    }

                    if (outParam.ErrorCode != 0)
                    {
                        this.tbHint.Text = "Die Registrierung ist fehlgeschlagen.\n\nErrorCode: " + outParam.ErrorCode;
                        this.Cursor = null;
                        return;
                    }

                    // Reached only with ErrorCode 0. CheckUnlockData returns the record that
                    // replaces m_userdata. If it does not report unlocked, the code sets -55
                    // locally, only for the displayed message.
                    if (outParam.ErrorCode == 0)
                    {
                        this.m_userdata.Unlock = outParam.UnLockNbr;
                        this.m_userdata = RegistrationManager.CheckUnlockData(this.m_userdata);
                        if (this.m_userdata.GetIsUnlocked())
                        {
                            this.tbHint.Text = "Die Software ist freigeschaltet!";
                            this.tbHint.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            outParam.ErrorCode = -55;
                            this.tbHint.Text = "Die Registrierung ist fehlgeschlagen.\n\nErrorCode: " + outParam.ErrorCode;
                            this.Cursor = null;
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    this.Cursor = null;
                    MessageBox.Show("Es konnte keine Verbindung zum Server aufgebaut werden!\n\nBitte überprüfen Sie Ihre Internetverbindung oder versuchen Sie es zu einem späteren Zeitpunkt noch mal.", "Hinweis");
                    return;
                }

                this.Cursor = null;
                MessageBox.Show("Die Software ist freigeschaltet!", "Hinweis");

                // Reloads the form fields into the record returned by CheckUnlockData, keeping its
                // unlock value, before handing it to the host to save and close.
                this.SetUserDataFromTextboxes();
                this.saveAndCloseRegistration(this, new EventArgsUserReg(this.m_userdata));
            }
        }

        /// <summary>
        /// Offline route: does nothing when no host listens to nextRegStep. Otherwise it behaves
        /// like btn_next_Click.
        /// </summary>
        private void Btn_offReg_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.nextRegStep != null)
            {
                this.SetUserDataFromTextboxes();
                if (this.checkUserData(this.m_userdata))
                {
                    this.nextRegStep(this, new EventArgsUserReg(this.m_userdata));
                }
            }
        }

        /// <summary>
        /// Raised on cancel and after a successful online registration, carrying the current data.
        /// </summary>
        public event EventHandler<EventArgsUserReg> saveAndCloseRegistration;

        /// <summary>
        /// Raised by the email route so the host can persist the data without closing the wizard.
        /// </summary>
        public event EventHandler<EventArgsUserReg> saveRegistration;

        /// <summary>
        /// Raised by the next and offline buttons after validation passes.
        /// </summary>
        public event EventHandler<EventArgsUserReg> nextRegStep;


        /// <summary>
        /// The working record shared by all handlers. It starts as the constructor argument and is
        /// replaced by the result of CheckUnlockData after a successful online registration.
        /// </summary>
        private UserData m_userdata;
    }
}
