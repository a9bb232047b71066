/*
 * Provides a window for adding, editing and deleting shooters in the shooter list held by the
 * ShooterProvider, with a list on one side and first name, surname and club fields on the other.
 * Selecting a list entry fills the fields. New or Edit unlocks the fields and sets IsEditMode, and
 * Save reads that flag to either add a shooter or update the selected one. Save and Delete both
 * change the shared ShooterListe, write it with SaveShooterList and rebind the list box. Save and
 * Cancel then lock the fields again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ShotAnalyzer.BE;

using ShotAnalyzer.BLL;

using Window = System.Windows.Window;
using MessageBox = System.Windows.MessageBox;

namespace ShotAnalyzer.Forms
{
    public partial class ShooterConfiguration : Window
    {
        #region IsEditMode
        /// <summary>
        /// Set to false by New and to true by Edit. Save reads it to decide whether to update the
        /// selected shooter or add a new one.
        /// </summary>
        private bool IsEditMode;
        #endregion

        #region Konstruktoren
        public ShooterConfiguration()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the named controls it fills only exist once
            // the XAML has been loaded.
            SetLanguage();
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Setzt die Texte der Form anhand der Spracheinstellung
        /// </summary>
        private void SetLanguage()
        {
            // Each visible caption is looked up by key from the shared language provider, so the
            // window follows the current language setting.
            LanguageProvider languageProvider = ShotAnalyzer.BLL.ProviderFactory.Instance.LanguageProvider;

            Title                       = languageProvider.GetText("Text156");
            ShooterSelection.Content    = languageProvider.GetText("Text110");
            Button_New.Content          = languageProvider.GetText("Text91");
            Button_Edit.Content         = languageProvider.GetText("Text26");
            Button_Delete.Content       = languageProvider.GetText("Text77");
            Button_Save.Content         = languageProvider.GetText("Text115");
            Button_Cancel.Content       = languageProvider.GetText("Text20");
            Button_Close.Content        = languageProvider.GetText("Text107");
            Detail.Content              = languageProvider.GetText("Text196");
            FirstnameLbl.Content        = languageProvider.GetText("Text136");
            SurenameLbl.Content         = languageProvider.GetText("Text88");
            ClubLbl.Content             = languageProvider.GetText("Text131");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is filled on Loaded rather than in the constructor, then focused so the
            // keyboard works on it straight away.
            InitShooter();
            ShooterListBox.Focus();
        }
        private void InitShooter()
        {
            // The source is ordered by surname, and the view sorts below add finer ordering:
            // shooters with the same surname are ordered by first name, then by club.
            ShooterListBox.ItemsSource = ProviderFactory.Instance.ShooterProvider.ShooterListe.OrderBy(n => n.Nachname);
            ShooterListBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Nachname", ListSortDirection.Ascending));
            ShooterListBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Vorname", ListSortDirection.Ascending));
            ShooterListBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Verein", ListSortDirection.Ascending));

            // A shooter flagged IsSelected is preselected. Otherwise the first element of the
            // underlying list is chosen, which need not be the first row shown, since the view is
            // sorted.
            Shooter currentShooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.IsSelected).FirstOrDefault();
            if (currentShooter != null)
            {
                ShooterListBox.SelectedItem = currentShooter;
            }
            else if (ProviderFactory.Instance.ShooterProvider.ShooterListe.Count > 0)
            {
                ShooterListBox.SelectedItem = ProviderFactory.Instance.ShooterProvider.ShooterListe[0];
            }

            ShooterListBox.ScrollIntoView(ShooterListBox.SelectedItem);
        }
        /// <summary>
        /// Clearing IsEditMode makes Save take the branch that adds a shooter instead of changing
        /// the selected one.
        /// </summary>
        private void Button_New_Click(object sender, RoutedEventArgs e)
        {
            //Editiermodus - Neuer Schütze
            IsEditMode = false;

            //Buttons
            Button_Save.IsEnabled = true;
            Button_Cancel.IsEnabled = true;

            //Felder
            Firstname.IsReadOnly = false;
            Firstname.Text = string.Empty;

            Surename.IsReadOnly = false;
            Surename.Text = string.Empty;

            Club.IsReadOnly = false;
            Club.Text = string.Empty;

            Firstname.Focus();

        }
        private void Button_Edit_Click(object sender, RoutedEventArgs e)
        {
            // Edit needs a selection. The fields keep the values that SelectionChanged already put
            // there, so the user edits them in place.
            if (ShooterListBox.SelectedIndex != -1)
            {
                //Buttons
                Button_Save.IsEnabled = true;
                Button_Cancel.IsEnabled = true;

                //Felder
                Firstname.IsReadOnly = false;
                Surename.IsReadOnly = false;
                Club.IsReadOnly = false;

                //Editiermodus - Schütze bearbeiten
                IsEditMode = true;
            }
        }
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Deleting needs a selection. The confirmation text gets the first name and surname as
            // format arguments.
            if (ShooterListBox.SelectedIndex != -1)
            {
                LanguageProvider languageProvider = ShotAnalyzer.BLL.ProviderFactory.Instance.LanguageProvider;
                Shooter Shooter = (Shooter)ShooterListBox.SelectedItem;
                string AskDeleteMessage = string.Format(languageProvider.GetText("Text208"), Shooter.Vorname, Shooter.Nachname);
                MessageBoxResult res    = MessageBox.Show(AskDeleteMessage, languageProvider.GetText("Text209"), MessageBoxButton.YesNo);

                // Only an explicit Yes removes the shooter. The list is then saved and the window
                // is rebound and reselected through InitShooter.
                if (res == MessageBoxResult.Yes)
                {
                    ProviderFactory.Instance.ShooterProvider.DeleteShooter(Shooter);
                    ProviderFactory.Instance.ShooterProvider.SaveShooterList();
                    InitShooter();
                }
            }
        }
        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            // With an empty list there is nothing to select, so the shooter is created from the
            // fields, added, saved and selected directly.
            if (ShooterListBox.Items.Count == 0)
            {
                Shooter shooter = new Shooter();
                shooter.Vorname = Firstname.Text;
                shooter.Nachname = Surename.Text;
                shooter.Verein = Club.Text;
                ProviderFactory.Instance.ShooterProvider.ShooterListe.Add(shooter);

                ShooterListBox.ItemsSource = ProviderFactory.Instance.ShooterProvider.ShooterListe;

                ProviderFactory.Instance.ShooterProvider.SaveShooterList();

                ShooterListBox.SelectedItem = shooter;
            }

            if (ShooterListBox.SelectedIndex != -1)
            {
                #region ShooterObjekt erzeugen

                Shooter CurrentShooter  = new Shooter();
                CurrentShooter.Vorname  = Firstname.Text;
                CurrentShooter.Nachname = Surename.Text;
                CurrentShooter.Verein   = Club.Text;

                #endregion

                #region Schütze löschen und neu laden

                // The index comes from the list box's sorted view, so the object is read from
                // Items rather than from ShooterListe by position.
                Shooter tmp_old = (Shooter)ShooterListBox.Items[ShooterListBox.SelectedIndex];

                if (IsEditMode)
                {
                    // Edit mode finds the old entry by comparing ToString() values, then removes
                    // the selected object itself, updates its name and club, and adds it back so
                    // its other data is kept.
                    Shooter tmp_old_new = ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.ToString() == tmp_old.ToString()).FirstOrDefault();
                    if (tmp_old_new != null)
                    {
                        ProviderFactory.Instance.ShooterProvider.ShooterListe.Remove(tmp_old);
                        tmp_old.Vorname  = CurrentShooter.Vorname;
                        tmp_old.Nachname = CurrentShooter.Nachname;
                        tmp_old.Verein   = CurrentShooter.Verein;
                        CurrentShooter   = tmp_old;
                    }
                }
                else
                {
                    // Any entry whose ToString text equals that of the new shooter is removed
                    // first, so the add below replaces it instead of putting a second entry with
                    // the same text in the list.
                    Shooter newShooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.ToString() == CurrentShooter.ToString()).FirstOrDefault();
                    if (newShooter != null)
                        ProviderFactory.Instance.ShooterProvider.ShooterListe.Remove(newShooter);
                }

                // In edit mode this re-adds the same updated object. Otherwise it adds the newly
                // built shooter.
                ProviderFactory.Instance.ShooterProvider.ShooterListe.Add(CurrentShooter);

                // The list is rebound and sorted by surname again so the new or changed name
                // appears in its place, then saved.
                ShooterListBox.ItemsSource = ProviderFactory.Instance.ShooterProvider.ShooterListe.OrderBy(n => n.Nachname);
                ProviderFactory.Instance.ShooterProvider.SaveShooterList();

                // Reselecting the saved shooter triggers SelectionChanged, which refills the
                // fields from the stored object.
                ShooterListBox.SelectedItem = CurrentShooter;

                #endregion
            }

            //Buttons
            Button_Save.IsEnabled = false;
            Button_Cancel.IsEnabled = false;

            //Felder
            Firstname.IsReadOnly = true;
            Surename.IsReadOnly = true;
            Club.IsReadOnly = true;
        }
        /// <summary>
        /// Cancel only locks the fields and disables Save and Cancel. Typed text stays in the boxes
        /// until another selection refills them.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            //Buttons
            Button_Save.IsEnabled = false;
            Button_Cancel.IsEnabled = false;

            //Felder
            Firstname.IsReadOnly = true;
            Surename.IsReadOnly = true;
            Club.IsReadOnly = true;
        }
        private void ShooterListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ShooterListBox.SelectedIndex != -1)
            {
                // The "as" cast leaves the fields unchanged if the selected item is not a Shooter.
                Shooter shooter = ShooterListBox.Items[ShooterListBox.SelectedIndex] as Shooter;

                if (shooter != null)
                {
                    Firstname.Text = shooter.Vorname;
                    Surename.Text = shooter.Nachname;
                    Club.Text = shooter.Verein;

                }
            }
        }
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
