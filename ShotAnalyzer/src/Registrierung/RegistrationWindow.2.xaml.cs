/*
 * Hosts the registration wizard in one window, showing a single step control at a time inside
 * containerPanel. The constructor loads the previously stored user data and checks whether the
 * product is already unlocked. If it is, the unlock control is shown; otherwise the first wizard
 * step is shown. Each step's events are wired to handlers here that either swap in the next step,
 * store the data through RegistrationManager, or store it, notify closeRegistration subscribers
 * and close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ShotAnalyzer.BLL;
using LanveRex;

namespace ShotAnalyzer.Registrierung
{
    /// <summary>
    /// Interaction logic for RegistrationWindow.xaml
    /// </summary>
    public partial class RegistrationWindow : Window
    {

        /// <summary>
        /// Raised only from saveAndCloseRegistration, after the data has been stored; closing
        /// through the unlock control shuts the window without raising it.
        /// </summary>
        public event EventHandler<EventArgsUserReg> closeRegistration;

        public RegistrationWindow()
        {
            InitializeComponent();
            SetLanguage();
            // Every RegistrationManager call in this window and its step controls passes the same
            // product name and version literals.
            UserData data = RegistrationManager.GetOldData("ShotAnalyzer", "01.00.00");
            bool unlockDone = RegistrationManager.IsUnlock("ShotAnalyzer", "01.00.00");
            // An unlocked product skips the data-entry steps; its control only offers a way to
            // close.
            if (unlockDone == true)
            {
                reg_wizard_Unlock winUnlock = new reg_wizard_Unlock(data);
                winUnlock.closeRegistration +=
                    new System.EventHandler(this.reg_unlock_closeRegistration);
                containerPanel.Children.Add(winUnlock);
            }
            else
            {
                reg_wizard0 win = new reg_wizard0(data);
                win.saveAndCloseRegistration +=
                    new System.EventHandler<EventArgsUserReg>(this.saveAndCloseRegistration);
                win.nextRegStep +=
                    new System.EventHandler<EventArgsUserReg>(this.reg_wiz0_nextRegStep);
                containerPanel.Children.Add(win);
            }
        }

        private void SetLanguage()
        {
            LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;

            this.Title = lp.GetText("Text273");
        }

        private void reg_unlock_closeRegistration(object sender,
            EventArgs e)
        {
            this.Close();
        }

        private void reg_wiz0_nextRegStep(object sender,
            EventArgsUserReg e)
        {
            // Clearing first keeps exactly one step in the panel; without it the new step would
            // stack below the old one.
            this.containerPanel.Children.Clear();
            reg_wizard1 win = new reg_wizard1(e.RegistraionUserData);
            win.saveAndCloseRegistration +=
                new System.EventHandler<EventArgsUserReg>(this.saveAndCloseRegistration);
            win.saveRegistration += new System.EventHandler<EventArgsUserReg>(this.saveRegistration);
            win.nextRegStep +=
                new System.EventHandler<EventArgsUserReg>(this.reg_wiz1_nextRegStep);
            containerPanel.Children.Add(win);
        }

        private void reg_wiz1_nextRegStep(object sender,
            EventArgsUserReg e)
        {
            this.containerPanel.Children.Clear();
            reg_wizard2 win = new reg_wizard2(e.RegistraionUserData);
            win.saveAndCloseRegistration +=
                new System.EventHandler<EventArgsUserReg>(this.saveAndCloseRegistration);
            // The last step's next event is routed to saveRegistration, so it stores the data but
            // neither closes the window nor raises closeRegistration.
            win.nextRegStep +=
                new System.EventHandler<EventArgsUserReg>(this.saveRegistration);
            containerPanel.Children.Add(win);
        }

        private void saveRegistration(object sender,
            EventArgsUserReg e)
        {
            // Stores the data while the window stays open; used by the second step's save event
            // and the third step's next event.
            RegistrationManager.CloseRegistration("ShotAnalyzer", "01.00.00", e.RegistraionUserData);
        }

        private void saveAndCloseRegistration(object sender,
            EventArgsUserReg e)
        {
            // The data is stored before subscribers are notified and before the window closes, so
            // handlers of closeRegistration run after the save.
            RegistrationManager.CloseRegistration("ShotAnalyzer", "01.00.00", e.RegistraionUserData);

            if (closeRegistration != null)
                closeRegistration(this, e);

            this.Close();
        }
    }
}
