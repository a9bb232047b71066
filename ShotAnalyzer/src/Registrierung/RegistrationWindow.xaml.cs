/*
 * Hosts the registration wizard in containerPanel, showing one step control at a time. The
 * constructor loads the stored user data and picks either the unlock view or the first wizard
 * step. Each nextRegStep handler clears the panel and builds the next step from the data carried
 * in EventArgsUserReg. Saving goes to RegistrationManager.CloseRegistration with the product name
 * and version from Settings. saveAndCloseRegistration also raises closeRegistration and then
 * closes the window.
 */
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using ShotAnalyzer.BLL;
using System;
using System.Windows;

namespace ShotAnalyzer.Registrierung
{
    /// <summary>
    /// Interaction logic for RegistrationWindow.xaml
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        public event EventHandler<EventArgsUserReg> closeRegistration;

        #region CTORS

        public RegistrationWindow()
        {
            InitializeComponent();

            SetLanguage();

            // The stored data seeds whichever first view is shown.
            var userData = RegistrationManager.GetOldData(Settings.PRODUKTNAME, Settings.VERSION_PRODUKT);

            // The unlock view's close event only closes the window, without calling
            // CloseRegistration.
            if (RegistrationManager.IsUnlock(Settings.PRODUKTNAME, Settings.VERSION_PRODUKT))
            {

                reg_wizard_Unlock regWizard0 = new reg_wizard_Unlock(userData);
                regWizard0.closeRegistration += reg_unlock_closeRegistration;

                this.containerPanel.Children.Add(regWizard0);
            }
            else
            {
                reg_wizard0 regWizard0 = new reg_wizard0(userData);
                regWizard0.saveAndCloseRegistration += saveAndCloseRegistration;
                regWizard0.nextRegStep += reg_wiz0_nextRegStep;

                this.containerPanel.Children.Add(regWizard0);
            }
        }

        private void SetLanguage()
        {
            LanguageProvider langProv = ProviderFactory.Instance.LanguageProvider;
            this.Title = langProv.GetText("Text273");
        }

        private void reg_unlock_closeRegistration(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Clearing first keeps a single step in the panel. The user data is passed forward from
        /// the event rather than read again.
        /// </summary>
        private void reg_wiz0_nextRegStep(object sender, EventArgsUserReg e)
        {
            this.containerPanel.Children.Clear();

            reg_wizard1 regWizard1 = new reg_wizard1(e.RegistraionUserData);
            regWizard1.saveAndCloseRegistration += saveAndCloseRegistration;
            regWizard1.saveRegistration += saveRegistration;
            regWizard1.nextRegStep += reg_wiz1_nextRegStep;

            this.containerPanel.Children.Add(regWizard1);
        }

        private void reg_wiz1_nextRegStep(object sender, EventArgsUserReg e)
        {
            this.containerPanel.Children.Clear();

            reg_wizard2 regWizard2 = new reg_wizard2(e.RegistraionUserData);
            regWizard2.saveAndCloseRegistration += saveAndCloseRegistration;
            // In the last step, moving on saves the data without closing the window.
            regWizard2.nextRegStep += saveRegistration;
            this.containerPanel.Children.Add(regWizard2);
        }

        private void saveRegistration(object sender, EventArgsUserReg e)
        {
            RegistrationManager.CloseRegistration(Settings.PRODUKTNAME, Settings.VERSION_PRODUKT, e.RegistraionUserData);
        }

        private void saveAndCloseRegistration(object sender, EventArgsUserReg e)
        {
            RegistrationManager.CloseRegistration(Settings.PRODUKTNAME, Settings.VERSION_PRODUKT, e.RegistraionUserData);
            // Raised after saving and before Close. Subscribers receive the same event args that
            // carry the user data.
            if (this.closeRegistration != null)
                this.closeRegistration(this, e);

            this.Close();
        }
        #endregion
    }
}
