/*
 * The first registration step: a form that collects first name, last name and mail address,
 * prefilled from a UserData object. Each button that checks input accepts it only when the
 * product, name and mail fields are non-empty and RegistrationManager.CheckIsMail accepts the
 * address; otherwise tbHint is shown. The host moves on by subscribing to nextRegStep, and ends
 * the wizard through saveAndCloseRegistration. Before either event is raised, the form values are
 * written back into the held UserData, and that UserData is passed in the event args.
 */
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using ShotAnalyzer.BLL;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ShotAnalyzer.Registrierung {
   public partial class reg_wizard0:UserControl {
      /// <summary>
      /// Raised by abort with whatever is in the form, without any validation.
      /// </summary>
      public event EventHandler<EventArgsUserReg> saveAndCloseRegistration;
      /// <summary>
      /// Raised only after all fields are filled and the mail address passes CheckIsMail.
      /// </summary>
      public event EventHandler<EventArgsUserReg> nextRegStep;
      private UserData m_userdata;

      public reg_wizard0(UserData data) {
         InitializeComponent();
         // SetLanguage runs after InitializeComponent because it writes into the named controls
         // that InitializeComponent creates.
         SetLanguage();
         m_userdata=data;
         // The product text is fixed and disabled, so the product part of the non-empty checks
         // below is always met.
         this.tbProduct.Text="ShotAnalyzer 01.00.00";
         this.tbProduct.IsEnabled=false;
         this.tbHint.Visibility=Visibility.Hidden;
         this.tbMail.Text=data.Email;
         this.tbfirstname.Text=data.Firstname;
         this.tblastname.Text=data.Lastname;
      }

      private void SetLanguage()
      {
         LanguageProvider langProvider=ProviderFactory.Instance.LanguageProvider;
         this.textbl_schritt_Ueberschrift.Text=langProvider.GetText("Text273");
         this.textbl_schritt_Ueberschrifttext.Text=langProvider.GetText("Text274");
         this.Step1Box.Header=langProvider.GetText("Text275");
         this.textbl_schritt0.Text=langProvider.GetText("Text276");
         this.Name.Text=langProvider.GetText("Text277")+":";
         this.EMail.Text=langProvider.GetText("Text278")+":";
         this.Produktname.Text=langProvider.GetText("Text279")+":";
         this.tbHint.Text=langProvider.GetText("Text280");
         this.btn_emailSerial.Content=langProvider.GetText("Text281");
         this.btn_serialExists.Content=langProvider.GetText("Text282");
         this.btn_abort.Content=langProvider.GetText("Text283");
      }

      #region building registration

      /// <summary>
      /// Sends the entered data through SendMailDataSerial without copying it into m_userdata; only
      /// a false return from the send shows a message.
      /// </summary>
      private void btn_emailSerial_Click(object sender ,RoutedEventArgs e) {
         // IsNullOrEmpty lets whitespace-only entries pass.
         if ((!string.IsNullOrEmpty(this.tbProduct.Text))&&(!string.IsNullOrEmpty(this.tbfirstname.Text))&&(!string.IsNullOrEmpty(this.tblastname.Text))&&(!string.IsNullOrEmpty(this.tbMail.Text))) {
            if(RegistrationManager.CheckIsMail(this.tbMail.Text)==true) {
               this.tbHint.Visibility=Visibility.Hidden;
               // The name is joined with one space, e.g. first "A" and last "B" give "A B".
               if (RegistrationManager.SendMailDataSerial(this.tbfirstname.Text+" "+this.tblastname.Text ,this.tbMail.Text ,"ShotAnalyzer" ,"01.00.00")==false)
               {
                  LanguageProvider langProvider=ProviderFactory.Instance.LanguageProvider;
                  MessageBox.Show(langProvider.GetText("Text418") ,langProvider.GetText("Text182") ,MessageBoxButton.OK ,MessageBoxImage.Information);
               }
            }
            else
               this.tbHint.Visibility=Visibility.Visible;
         }
         else                                                      
            this.tbHint.Visibility=Visibility.Visible;
      }

      /// <summary>
      /// Uses the same checks as the mail button, then copies the untrimmed texts into m_userdata
      /// before raising nextRegStep.
      /// </summary>
      private void btn_next_Click(object sender ,RoutedEventArgs e) {
         if ((!string.IsNullOrEmpty(this.tbProduct.Text))&&(!string.IsNullOrEmpty(this.tbfirstname.Text))&&(!string.IsNullOrEmpty(this.tblastname.Text))&&(!string.IsNullOrEmpty(this.tbMail.Text))) {
            if(RegistrationManager.CheckIsMail(this.tbMail.Text)==true) {
               m_userdata.Firstname=this.tbfirstname.Text;
               m_userdata.Lastname=this.tblastname.Text;
               m_userdata.Email=this.tbMail.Text;
               this.nextRegStep(this ,new EventArgsUserReg(m_userdata));
            }
            else
               this.tbHint.Visibility=Visibility.Visible;
         }
         else
            this.tbHint.Visibility=Visibility.Visible;
      }

      /// <summary>
      /// No check here, so partial or empty entries are kept for a later session.
      /// </summary>
      private void btn_abort_Click(object sender ,RoutedEventArgs e) {
         m_userdata.Firstname=this.tbfirstname.Text;
         m_userdata.Lastname=this.tblastname.Text;
         m_userdata.Email=this.tbMail.Text;

         this.saveAndCloseRegistration(this ,new EventArgsUserReg(m_userdata));
      }
      #endregion
   }
}
