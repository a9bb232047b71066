/*
 * The second registration step: a form for serial number, activation number and full contact data,
 * prefilled from a UserData. When the serial reaches exactly 24 characters, an activation number
 * is derived through RegistrationManager.GetActivateNr. Every button first copies the trimmed form
 * values into m_userdata through SetUserDataFromTextboxes, and all of them except abort then
 * validate with checkUserData. Online registration sends the data to the registration web service
 * client and, if the returned unlock number passes CheckUnlockData, saves and closes. The mail
 * path raises saveRegistration and then tries to send the data by mail, falling back to a
 * temporary text file. Next and offline registration hand control to the host through nextRegStep.
 */
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.Registration;
using ShotAnalyzer.RegService;
using ShotAnalyzer.BLL;
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Application=System.Windows.Forms.Application;
using Cursor=System.Windows.Input.Cursor;
using Cursors=System.Windows.Input.Cursors;
using MessageBox=System.Windows.MessageBox;

namespace ShotAnalyzer.Registrierung
{
   /// <summary>
   /// Interaction logic for reg_wizard1.xaml
   /// </summary>
   public partial class reg_wizard1:System.Windows.Controls.UserControl
   {
      public event EventHandler<EventArgsUserReg> saveAndCloseRegistration;
      /// <summary>
      /// Raised by the mail button before the send is attempted, so the host can store the data
      /// even if mailing fails.
      /// </summary>
      public event EventHandler<EventArgsUserReg> saveRegistration;
		public event EventHandler<EventArgsUserReg> nextRegStep;
      private UserData m_userdata;
		
		public reg_wizard1(UserData data)
		{
			InitializeComponent();
			SetLanguage();
         m_userdata=data;
         this.tbProduct.Text="ShotAnalyzer 01.00.00";
         this.tbProduct.IsEnabled=false;
         this.tbHint.Visibility=Visibility.Hidden;
         // The text fields are filled before the TextChanged handler is attached below. Setting
         // tbserial therefore does not fire tbserial_textchanged, which would clear the stored
         // activation for any serial that is not 24 characters long.
         this.tbActivate.Text=data.Activation;

         // When Female is false, the male button is chosen, so one of the two buttons starts
         // checked.
         if(data.Female)
            this.rbFemale.IsChecked=true;
         else
            this.rbMale.IsChecked=true;
         this.tbcity.Text=data.City;
         this.tbcompany.Text=data.Company;
         this.tbfirstname.Text=data.Firstname;
         this.tblastname.Text=data.Lastname;
         this.tbmail.Text=data.Email;
         this.tbpostalcode.Text=data.PostalCode;
         this.tbserial.Text=data.Serial;
         this.tbstreet.Text=data.Street;
         this.tbtele.Text=data.Telephon;

         this.tbserial.TextChanged+=tbserial_textchanged;
         FillCountries();
         // This must come after FillCountries so the stored country name can match one of the
         // added items.
         this.tbcountry.SelectedItem=data.Country;
      }


     private void SetLanguage()
     {
            LanguageProvider langProvider=ProviderFactory.Instance.LanguageProvider;
            this.textbl_schritt_Ueberschrift.Text=langProvider.GetText("Text273");
            this.Step2Box.Header=langProvider.GetText("Text284");
            this.textbl_schritt0.Text=langProvider.GetText("Text285");
            this.ProductName.Text=langProvider.GetText("Text279")+":";
            this.Serialnbr.Text=langProvider.GetText("Text287")+":*";
            this.Activationnbr.Text=langProvider.GetText("Text288")+":";
            this.Company.Text=langProvider.GetText("Text289")+":";
            this.Sex.Text=langProvider.GetText("Text290")+":*";
            this.Firstname.Text=langProvider.GetText("Text136")+":*";
            this.Lastname.Text=langProvider.GetText("Text88")+":*";
            this.Street.Text=langProvider.GetText("Text291")+":*";
            this.Zip.Text=langProvider.GetText("Text292")+":*";
            this.Country.Text=langProvider.GetText("Text293")+":*";
            this.EMail.Text=langProvider.GetText("Text294")+":*";
            this.Phone.Text=langProvider.GetText("Text295")+":";
            // The asterisk added to the labels above marks the fields the user is told are
            // required.
            this.Pflichtfelder.Text="*"+langProvider.GetText("Text303");
            this.rbMaleLbl.Content=langProvider.GetText("Text65");
            this.rbFemaleLbl.Content=langProvider.GetText("Text58");
            this.tbHint.Text=langProvider.GetText("Text296");
            this.btn_autoReg.Content=langProvider.GetText("Text297");
            this.btn_offReg.Content=langProvider.GetText("Text298");
            this.btn_abort.Content=langProvider.GetText("Text283");
        }



		#region building registration

		/// <summary>
		/// The list is cleared first, so repeated calls do not duplicate the entries.
		/// </summary>
		private void FillCountries()
		{
			tbcountry.Items.Clear();
			foreach(string str in CountryArrays.Names)
			{
				tbcountry.Items.Add(str);
			}
		}

      /// <summary>
      /// Email mit bereits generiertem Schlüssel
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
		private void btn_emailSerial_Click(object sender ,RoutedEventArgs e)
		{
         SetUserDataFromTextboxes();
         if(checkUserData(m_userdata))
         {
            m_userdata.Activation=RegistrationManager.GetActivateNr(m_userdata.Serial , "ShotAnalyzer" ,"01.00.00");
            tbActivate.Text=m_userdata.Activation;
            saveRegistration(this ,new EventArgsUserReg(m_userdata));
            var res =RegistrationManager.SendMailDataUnlock(m_userdata ,"ShotAnalyzer" ,"01.00.00");
            tbHint.Visibility=Visibility.Visible;

            // versuch das ganze auch anders zu senden
            if (res)
            {
               tbHint.Text= "Schicken Sie bitte die Email ab.\n\nNach Erhalt der Freischaltnummer tragen Sie diese bitte hier ein.";
               return;
            }
            try
            {
               string homepath =  Path.GetTempPath();
               if (Directory.Exists(homepath))
               {
                  string filepath = Path.Combine(homepath, "FreischaltungMailAnhang.txt");
                  // An earlier copy of the file is deleted first, so the file only holds the
                  // current data.
                  if (File.Exists(filepath))
                  {
                     File.Delete(filepath);
                  }
                  File.WriteAllText(filepath,RegistrationManager.MaiAnhang);
                  Process.Start(filepath);
               }
               // This hint is set even when the temp directory check fails and no file was
               // written.
               tbHint.Text = "Das automatische erstellen der Email ist fehlgeschlagen,\nbitte senden Sie die Daten als Email an die genannte EmailAdresse!";

            }
            catch (Exception)
            {
               tbHint.Text = "Das automatische erstellen der Email ist fehlgeschlagen,\nbitte senden Sie die Daten an die genannte EmailAdresse!";
            }
         }
		}

		private void btn_next_Click(object sender ,RoutedEventArgs e)
		{
         // This runs the same sequence as the offline button, but without checking for subscribers
         // first.
         SetUserDataFromTextboxes();
         if(checkUserData(m_userdata))
         {
            nextRegStep(this ,new EventArgsUserReg(m_userdata));
         }
		}

		private void btn_abort_Click(object sender ,RoutedEventArgs e)
		{
         // The abort button trims the fields but skips validation, so incomplete data can still be
         // saved.
         SetUserDataFromTextboxes();
         this.saveAndCloseRegistration(this ,new EventArgsUserReg(m_userdata));
		}

		/// <summary>
		/// Returns true only when activation, serial, city, mail, first name, last name, postal
		/// code and street are non-empty and the mail passes CheckIsMail. Company, phone and
		/// country are not checked. As a side effect, it shows or hides tbHint.
		/// </summary>
		private bool checkUserData(UserData data)
		{
			if((!string.IsNullOrEmpty(data.Activation))&&(!string.IsNullOrEmpty(data.Serial))&&
				(!string.IsNullOrEmpty(data.City))&&(!string.IsNullOrEmpty(data.Email))&&(RegistrationManager.CheckIsMail(data.Email))&&
				(!string.IsNullOrEmpty(data.Firstname))&&(!string.IsNullOrEmpty(data.Lastname))&&
				(!string.IsNullOrEmpty(data.PostalCode))&&(!string.IsNullOrEmpty(data.Street)))
			{
				this.tbHint.Visibility=Visibility.Hidden;
				return true;
			}
         else{
            LanguageProvider langProvider=ProviderFactory.Instance.LanguageProvider;
            this.tbHint.Visibility=Visibility.Visible;
            this.tbHint.Text=langProvider.GetText("Text28");
         }
			return false;
		}

		/// <summary>
		/// This runs on every keystroke. Typing 23 characters clears the activation and shows
		/// Text41; the 24th character triggers GetActivateNr. An empty result from that call shows
		/// the same hint.
		/// </summary>
		private void tbserial_textchanged(object sender ,TextChangedEventArgs e)
		{
         LanguageProvider langProvider=ProviderFactory.Instance.LanguageProvider;
			this.Cursor=Cursors.Wait;
			this.tbHint.Text="";
			if(this.tbserial.Text.Length==24)
			{
            tbActivate.Text=RegistrationManager.GetActivateNr(this.tbserial.Text ,"ShotAnalyzer" ,"01.00.00");
				if(this.tbActivate.Text=="")
				{
               this.tbHint.Visibility=Visibility.Visible;
               this.tbHint.Text=langProvider.GetText("Text41");
				}
				else
					this.tbHint.Visibility=Visibility.Hidden;
			}
			else {
				this.tbHint.Visibility=Visibility.Visible;
				this.tbActivate.Text="";
            this.tbHint.Text=langProvider.GetText("Text41");
			}
			this.Cursor=null;
		}

      private void SetUserDataFromTextboxes()
      {
         m_userdata.Company=this.tbcompany.Text.Trim();
         // IsChecked is nullable, so when neither radio button is checked, null==true is false and
         // the user is stored as female.
         m_userdata.Female=!(this.rbMale.IsChecked==true);
         m_userdata.Firstname=this.tbfirstname.Text.Trim();
         m_userdata.Lastname=this.tblastname.Text.Trim();
         m_userdata.Street=this.tbstreet.Text.Trim();
         m_userdata.PostalCode=this.tbpostalcode.Text.Trim();
         m_userdata.City=this.tbcity.Text.Trim();
         // The country is read from the combo box text, not from SelectedItem.
         m_userdata.Country=this.tbcountry.Text.Trim();
         m_userdata.Email=this.tbmail.Text.Trim();
         m_userdata.Telephon=this.tbtele.Text.Trim();
         // Unlock is not among the copied fields, so a value set earlier survives later calls.
         m_userdata.Serial=this.tbserial.Text.Trim();
         m_userdata.Activation=this.tbActivate.Text.Trim();
      }

      /// <summary>
      /// Registers online. A service error code or an exception keeps the wizard open; only a
      /// confirmed unlock leads to saveAndCloseRegistration.
      /// </summary>
      private void Btn_autoReg_OnClick(object sender ,RoutedEventArgs e) {
         LanguageProvider langProvider=ProviderFactory.Instance.LanguageProvider;
         this.SetUserDataFromTextboxes();
         if(checkUserData(m_userdata)) {
            this.Cursor=Cursors.Wait;
            try {
               RegisterInParam regInParam=new RegisterInParam();
               regInParam.Serial=m_userdata.Serial;
               regInParam.ActivateSerial=m_userdata.Activation;
               regInParam.Company=m_userdata.Company;
               // Gender is the inverse of Female, so true is sent for male.
               regInParam.Gender=!m_userdata.Female;
               regInParam.FirstName=m_userdata.Firstname;
               regInParam.LastName=m_userdata.Lastname;
               regInParam.Street=m_userdata.Street;
               regInParam.Postal=m_userdata.PostalCode;
               regInParam.City=m_userdata.City;
               regInParam.Country=m_userdata.Country;
               regInParam.Mail=m_userdata.Email;
               regInParam.Phone=m_userdata.Telephon;

               // A new service client is created for each click.
               GALVATRARegServiceClient Regservice=new GALVATRARegServiceClient();
               RegisterOutParam regOutParam=Regservice.RegisterProduct(regInParam);
               this.tbHint.Visibility=Visibility.Visible;
               // Codes -34 and -44 show the same Text412 hint; -43 and -44 also open a message
               // box.
               if(regOutParam.ErrorCode==-33) {
                  this.tbHint.Text=langProvider.GetText("Text41");
                  this.Cursor=null;
                  return;
               }
               if(regOutParam.ErrorCode==-34) {
                  this.tbHint.Text=langProvider.GetText("Text412");
                  this.Cursor=null;
                  return;
               }
               if(regOutParam.ErrorCode==-43) {
                  this.tbHint.Text=langProvider.GetText("Text414");
                  System.Windows.MessageBox.Show(langProvider.GetText("Text414")+"\n\n"+ langProvider.GetText("Text415") ,langProvider.GetText("Text182"));
                  this.Cursor=null;
                  return;
               } 
               if(regOutParam.ErrorCode==-44) {
                  this.tbHint.Text=langProvider.GetText("Text412");
                  System.Windows.MessageBox.Show(langProvider.GetText("Text412") +"\n\n" + "Please contact us." ,langProvider.GetText("Text182"));
                  this.Cursor=null;
                  return;
               }

               // Any other non-zero code is formatted into Text40; for example, -12 replaces the
               // placeholder with -12.
               if(regOutParam.ErrorCode!=0){
                  this.tbHint.Text=string.Format(langProvider.GetText("Text40"), regOutParam.ErrorCode);
                  this.Cursor=null;
                  return;
               }

               if(regOutParam.ErrorCode==0) {
                  m_userdata.Unlock=regOutParam.UnLockNbr;
                  // CheckUnlockData returns the UserData that replaces m_userdata, and
                  // GetIsUnlocked on that result decides success.
                  m_userdata=GALVATRA.ShotAnalyzer.BLL.Registration.RegistrationManager.CheckUnlockData(m_userdata);
                  if(m_userdata.GetIsUnlocked()) {
                     this.tbHint.Text=langProvider.GetText("Text42");
                     this.tbHint.Visibility=Visibility.Visible;
                  }     
                  else {
                     // A failed local unlock check is reported as code -55 through the same Text40
                     // format.
                     regOutParam.ErrorCode=-55;
                     this.tbHint.Text=string.Format(langProvider.GetText("Text40") ,regOutParam.ErrorCode);
                     this.Cursor=null;
                     return;
                  }
               }
            }
            catch(Exception) {
               this.Cursor=null;
               System.Windows.MessageBox.Show(langProvider.GetText("Text416") ,langProvider.GetText("Text182"));
               return;
            }
            this.Cursor=null;
            System.Windows.MessageBox.Show(langProvider.GetText("Text42") ,langProvider.GetText("Text182"));
            // The form is read again before closing; Unlock is not touched by this, so the value
            // returned by the service is kept.
            SetUserDataFromTextboxes();
            this.saveAndCloseRegistration(this ,new EventArgsUserReg(m_userdata));
         }
      }

      private void Btn_offReg_OnClick(object sender ,RoutedEventArgs e) {
         // Nothing happens when no host is subscribed to nextRegStep.
         if(this.nextRegStep!=null) {
            this.SetUserDataFromTextboxes();
            if(this.checkUserData(m_userdata)){
               this.nextRegStep(this ,new EventArgsUserReg(m_userdata));
            }
         }
      }

      #endregion
   }
}
