namespace ShotAnalyzer.Forms
{
   using GALVATRA.ShotAnalyzer.BE;
   using System.Linq;

   /// <summary>
   /// Konfigurationsfenster für Schützen
   /// </summary>
   public partial class ShooterConfiguration
   {
      #region fields
      /// <summary>
      /// Set by New (false) and Edit (true). Read by Save to decide which entry gets replaced.
      /// </summary>
      bool _isEditMode;
      #endregion

      #region public
      /// <summary>
      /// Kostruktor für ShooterConfiguration
      /// </summary>
      public ShooterConfiguration()
      {
         this.InitializeComponent();
         // Labels can only be set after InitializeComponent has created the named controls.
         this.SetLanguage();
      }
      /// <summary>
      /// <para>Property mit dem letzten ausgewählten Schutzen</para>
      /// </summary>
      public Shooter LastSelectedShooter { get; set; }
      #endregion

      #region private

      /// <summary>
      /// Setzt Sprache für das Formular aus der Sprachtabelle
      /// </summary>
      private void SetLanguage()
      {
         var lp = ShotAnalyzer.BLL.ProviderFactory.Instance.LanguageProvider;

         this.Title = lp.GetText("Text156");
         ShooterSelection.Content = lp.GetText("Text110");
         Button_New.Content = lp.GetText("Text91");
         Button_Edit.Content = lp.GetText("Text26");
         Button_Delete.Content = lp.GetText("Text77");
         Button_Save.Content = lp.GetText("Text115");
         Button_Cancel.Content = lp.GetText("Text20");
         Button_Close.Content = lp.GetText("Text107");
         Detail.Content = lp.GetText("Text196");
         FirstnameLbl.Content = lp.GetText("Text136");
         SurenameLbl.Content = lp.GetText("Text88");
         ClubLbl.Content = lp.GetText("Text131");
         GeburtstagLbl.Content = lp.GetText("Text436");
      }

      /// <summary>
      /// Handles the Loaded event of the Window control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
      private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
      {
         this.InitShooter();
         this.ShooterListBox.Focus();
      }

      /// <summary>
      /// Where the shooters are initialized.
      /// </summary>
      private void InitShooter()
      {
         // The list is shown sorted by FullName, but the stored list keeps its own order.
         this.ShooterListBox.ItemsSource = ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.OrderBy(n => n.FullName);

         var selectedshooter = ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.IsSelected);
         if (selectedshooter != null)
         {
            this.ShooterListBox.SelectedItem = selectedshooter;
         }
         else if (ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.Count > 0)
         {
            // With no shooter flagged IsSelected, the first entry in stored order is chosen. It
            // need not be the top row of the sorted list.
            this.ShooterListBox.SelectedItem = ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe[0];
         }

         this.ShooterListBox.ScrollIntoView(this.ShooterListBox.SelectedItem);

         if (this.ShooterListBox.SelectedItem != null)
         {
            this.LastSelectedShooter = this.ShooterListBox.SelectedItem as Shooter;
         }
         else
         {
            this.LastSelectedShooter = null;
         }
      }

      /// <summary>
      /// Handles the Click event of the Button_New control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
      private void Button_New_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         // False makes Save treat the fields as a new shooter, not as a change to the selected
         // one.
         this._isEditMode = false;
         this.Button_Save.IsEnabled = true;
         this.Button_Cancel.IsEnabled = true;
         this.Firstname.IsReadOnly = false;
         this.Firstname.Text = string.Empty;
         this.Surename.IsReadOnly = false;
         this.Surename.Text = string.Empty;
         this.Club.IsReadOnly = false;
         this.Club.Text = string.Empty;
         this.ID.IsReadOnly = false;
         this.ID.Text = string.Empty;
         this.Male.IsEnabled = true;
         this.Female.IsEnabled = true;
         this.Geburtstag.IsEnabled = true;
         // New entries start with a birthday of 1 January 1980 instead of an empty date.
         this.Geburtstag.SelectedDate = new System.DateTime(1980, 1, 1);
         this.Firstname.Focus();
      }

      /// <summary>
      /// Handles the Click event of the Button_Edit control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
      private void Button_Edit_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         // Edit does nothing when no shooter is selected.
         if (this.ShooterListBox.SelectedIndex == -1)
         {
            return;
         }

         this.Button_Save.IsEnabled = true;
         this.Button_Cancel.IsEnabled = true;
         this.Firstname.IsReadOnly = false;
         this.Surename.IsReadOnly = false;
         this.Club.IsReadOnly = false;
         this.ID.IsReadOnly = false;
         this._isEditMode = true;
         this.Geburtstag.IsEnabled = true;
         this.Male.IsEnabled = true;
         this.Female.IsEnabled = true;
      }

      /// <summary>
      /// Handles the Click event of the Button_Delete control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
      private void Button_Delete_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         if (this.ShooterListBox.SelectedIndex == -1)
         {
            return;
         }

         var lp = ShotAnalyzer.BLL.ProviderFactory.Instance.LanguageProvider;
         var tmp = (Shooter)this.ShooterListBox.SelectedItem;

         // Text208 is formatted with the first name as {0} and the last name as {1}. Only Yes
         // continues.
         if (System.Windows.MessageBox.Show(string.Format(lp.GetText("Text208"), tmp.Vorname, tmp.Nachname), lp.GetText("Text209"), System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes)
         {
            return;
         }

         ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.DeleteShooter(tmp);
         // A deletion is written to storage at once. It does not wait for Save.
         ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.SaveShooterList();
         this.InitShooter();
      }

      /// <summary>
      /// Handles the Click event of the Button_Save control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
      private void Button_Save_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         // When the list is empty, this block adds the new shooter and selects it, so the block
         // below also runs for the same input.
         if (this.ShooterListBox.Items.Count == 0)
         {
            var tmp = new Shooter
            {
               Vorname = this.Firstname.Text,
               Nachname = this.Surename.Text,
               Verein = this.Club.Text,
               Birthday = this.Geburtstag.SelectedDate ?? System.DateTime.Now,
               ID = this.ID.Text,
               Geschlecht = this.Male.IsChecked == true ? "M" : "F"
            };
            ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.Add(tmp);

            // The OrderBy query does not report changes to the list box. Reassigning ItemsSource
            // re-reads and re-sorts the list so the added entry appears.
            this.ShooterListBox.ItemsSource = ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.OrderBy(n => n.FullName);

            ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.SaveShooterList();

            this.ShooterListBox.SelectedItem = tmp;
            this.LastSelectedShooter = tmp;
         }

         // An existing entry is replaced by removing it and adding a Shooter built from the
         // fields. In edit mode the selected entry itself takes the fields and is added back, so
         // its other data is kept. Otherwise any entry whose ToString equals the new one's is
         // removed, so saving a new entry that matches it replaces it instead of duplicating it.
         if (this.ShooterListBox.SelectedIndex != -1)
         {
            var tmp = new Shooter
            {
               Vorname = this.Firstname.Text,
               Nachname = this.Surename.Text,
               Verein = this.Club.Text,
               Birthday = this.Geburtstag.SelectedDate ?? System.DateTime.Now,
               ID = this.ID.Text,
               Geschlecht = this.Male.IsChecked == true ? "M" : "F"
            };

            var tmpOld = (Shooter)this.ShooterListBox.Items[this.ShooterListBox.SelectedIndex];

            if (this._isEditMode)
            {
               // The match is by ToString, but the removal below is of the selected instance
               // itself. This works because the list box items are the list's own objects.
               var t = ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.ToString() == tmpOld.ToString());
               if (t != null)
               {
                  ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.Remove(tmpOld);
                  tmpOld.Vorname = tmp.Vorname;
                  tmpOld.Nachname = tmp.Nachname;
                  tmpOld.Verein = tmp.Verein;
                  tmpOld.Birthday = tmp.Birthday;
                  tmpOld.ID = tmp.ID;
                  tmpOld.Geschlecht = tmp.Geschlecht;
                  tmp = tmpOld;
               }
            }
            else
            {
               var t = ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.FirstOrDefault(n => n.ToString() == tmp.ToString());
               if (t != null)
               {
                  ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.Remove(t);
               }
            }

            ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.Add(tmp);

            // Reassigning ItemsSource is what makes the list box show the change and re-sort by
            // FullName.
            this.ShooterListBox.ItemsSource = ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.OrderBy(n => n.FullName);

            ShotAnalyzer.BLL.ProviderFactory.Instance.ShooterProvider.SaveShooterList();

            // Reassigning ItemsSource clears the selection. Selecting the saved entry again raises
            // SelectionChanged, which refills the fields from it.
            this.ShooterListBox.SelectedItem = tmp;
            this.LastSelectedShooter = tmp;
         }

         this.Button_Save.IsEnabled = false;
         this.Button_Cancel.IsEnabled = false;
         this.Firstname.IsReadOnly = true;
         this.Surename.IsReadOnly = true;
         this.Club.IsReadOnly = true;
         this.ID.IsReadOnly = true;
         this.Geburtstag.IsEnabled = false;
         this.Male.IsEnabled = false;
         this.Female.IsEnabled = false;
      }

      /// <summary>
      /// Handles the Click event of the Button_Cancel control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
      private void Button_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         this.Button_Save.IsEnabled = false;
         this.Button_Cancel.IsEnabled = false;
         this.Firstname.IsReadOnly = true;
         this.Surename.IsReadOnly = true;
         this.Club.IsReadOnly = true;
         this.ID.IsReadOnly = true;
         this.Geburtstag.IsEnabled = false;
         this.Male.IsEnabled = false;
         this.Female.IsEnabled = false;
      }

      /// <summary>
      /// Handles the SelectionChanged event of the ShooterListBox control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
      private void ShooterListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         // The index is -1 while ItemsSource is being replaced. The fields then keep their
         // previous values.
         if (this.ShooterListBox.SelectedIndex == -1)
         {
            return;
         }

         var tmp = this.ShooterListBox.Items[this.ShooterListBox.SelectedIndex] as Shooter;

         if (tmp == null)
         {
            return;
         }

         this.LastSelectedShooter = tmp;

         this.ID.Text = tmp.ID;
         this.Firstname.Text = tmp.Vorname;
         this.Surename.Text = tmp.Nachname;
         this.Club.Text = tmp.Verein;
         this.Geburtstag.SelectedDate = tmp.Birthday;
         // An empty gender clears both buttons. Any value other than "M" is shown as female.
         if (string.IsNullOrEmpty(tmp.Geschlecht))
         {
            this.Male.IsChecked = false;
            this.Female.IsChecked = false;
         }
         else if (tmp.Geschlecht == "M")
         {
            this.Male.IsChecked = true;
         }
         else
         {
            this.Female.IsChecked = true;
         }
      }

      /// <summary>
      /// Handles the Click event of the btn_Close control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
      private void btn_Close_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         this.Close();
      }
      #endregion
   }
}
