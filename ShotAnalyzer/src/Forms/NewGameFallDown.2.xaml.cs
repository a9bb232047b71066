/*
 * Sets up a new falling-down game. The constructor loads the FallDownGameProvider's current
 * configuration into the controls: auto restart, the border slider, the rescue slider and one of
 * five shot-count radio buttons. NewGame_Click writes the edited values back, calls SaveHighScore
 * and closes with a true result. ShotBorder_OnValueChanged keeps the rescue slider one tenth above
 * the border. The plus and minus buttons step either slider by 0.1, and Cancel closes with a false
 * result without touching the configuration.
 */
using System.Windows;
using System.Windows.Controls;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Uni;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for NewGameFallDown.xaml
    /// </summary>
    public partial class NewGameFallDown
    {

        # region Konstruktor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public NewGameFallDown()
        {
            this.InitializeComponent();
            this.SetLanguage();
            this.AutoRestart.IsChecked = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HasAutoRestart;
            // ShotBorder is set before ShotMin so that the stored rescue value is applied last and
            // replaces any rescue value derived from the border change.
            this.ShotBorder.Value = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.BorderValue;
            this.ShotMin.Value = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.RescueValue;

            // Only the counts 10, 20, 30, 40 and 60 select a button; any other stored count leaves
            // the radio buttons as the layout defines them.
            switch (ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount)
            {
                case 10: Shot10.IsChecked = true; break;
                case 20: Shot20.IsChecked = true; break;
                case 30: Shot30.IsChecked = true; break;
                case 40: Shot40.IsChecked = true; break;
                case 60: Shot60.IsChecked = true; break;
            }
        }

        #endregion

        #region Language

        /// <summary>
        /// Inhalt des Dialoges wird sprachabhängig dargestellt
        /// </summary>
        private void SetLanguage()
        {
            LanguageProvider language = ProviderFactory.Instance.LanguageProvider;

            this.Title = language.GetText("Text92");
            this.Settings.Content = language.GetText("Text51");
            this.Info.Text  = language.GetText("Text191");
            this.Threshold.Content = language.GetText("Text62");
            this.RescueValue.Content = language.GetText("Text103");
            this.MaxShots.Content = language.GetText("Text79");
            this.Repeate.Content = language.GetText("Text25");
            this.NewGame.Content = language.GetText("Text92");
            this.Cancel.Content = language.GetText("Text20");
        }

        #endregion

        #region Event OnClick

        private void ShotBorder_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The handler can run while InitializeComponent is still creating the sliders, before
            // both fields are assigned, so it does nothing until both exist.
            if (this.ShotMin != null && this.ShotBorder != null)
            {
                // Example: a border of 9.84 rounds to 9.8 and gives a rescue value of 9.9, while a
                // border of 10.9 keeps the rescue value at 10.9 instead of 11.0.
                double value = (System.Math.Round(this.ShotBorder.Value, 1));
                this.ShotMin.Value = value == 10.9 ? 10.9 : value + 0.1;
            }
        }

        #endregion Event OnClick

        #region Auswertungs-Buttons

        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate check box (null) counts as false.
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HasAutoRestart = this.AutoRestart.IsChecked != null && this.AutoRestart.IsChecked.Value;
            // Border and rescue values are parsed with Calc.ConvertToDouble from the text of the
            // BorderValue and MinValue labels, not read from the sliders.
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.BorderValue = Calc.ConvertToDouble(this.BorderValue.Content.ToString());
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.RescueValue = Calc.ConvertToDouble(this.MinValue.Content.ToString());

            // The first checked radio button wins; if none of the five is checked, ShotCount keeps
            // its previous value.
            if (Shot10.IsChecked != null && Shot10.IsChecked.Value)
            {
                ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 10;
            }
            else
            {
                if (Shot20.IsChecked != null && Shot20.IsChecked.Value)
                {
                    ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 20;
                }
                else
                {
                    if (Shot30.IsChecked != null && Shot30.IsChecked.Value)
                    {
                        ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 30;
                    }
                    else
                    {
                        if (Shot40.IsChecked != null && Shot40.IsChecked.Value)
                        {
                            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 40;
                        }
                        else
                        {
                            if (Shot60.IsChecked != null && Shot60.IsChecked.Value)
                            {
                                ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 60;
                            }
                        }
                    }
                }
            }

            // SaveHighScore runs only after every field of ActualConfig has been set from the
            // dialog, and setting DialogResult then closes the modal window with a true result.
            ProviderFactory.Instance.FallDownGameProvider.SaveHighScore();
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void GrenzMinus_OnClick(object sender, RoutedEventArgs e)
        {
            // Steps of 0.1; WPF clamps the result to the slider's Minimum and Maximum, so repeated
            // clicks stop at the ends of the range.
            this.ShotBorder.Value -= 0.1;
        }

        private void GrenzPlus_OnClick(object sender, RoutedEventArgs e)
        {
            this.ShotBorder.Value += 0.1;
        }

        private void Minus_OnClick(object sender, RoutedEventArgs e)
        {
            // Adjusts the rescue value on its own, also clamped to its slider's range.
            this.ShotMin.Value -= 0.1;
        }

        private void Plus_OnClick(object sender, RoutedEventArgs e)
        {
            this.ShotMin.Value += 0.1;
        }

        #endregion Events für Buttons
    }
}
