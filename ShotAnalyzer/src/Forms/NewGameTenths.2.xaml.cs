/*
 * Sets up a new tenths game from the TenthsGameProvider's configuration. NewGame_Click writes the
 * edited shot count, border value and auto-restart flag back before saving. The border slider's
 * range depends on the chosen shot count. Each shot-count handler scales the ten-shot range of
 * 50.0 to 106.0 by a factor of 1, 2, 3, 4 or 6, and it rescales the current border value from the
 * previous factor, which lastShotCount remembers. The constructor therefore applies the stored
 * shot count's range before restoring the stored border value. Plus and minus step the border by
 * 0.1, and Cancel closes without touching the configuration.
 */
using System.Windows;
using System.Windows.Controls;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for NewGameTenths.xaml
    /// </summary>
    public partial class NewGameTenths
    {
        /// <summary>
        /// Border range for ten shots; each shot-count handler multiplies both bounds by its
        /// factor.
        /// </summary>
        private double minValue = 50.0, maxValue = 106.0;
        /// <summary>
        /// Factor of the range currently applied to the slider (1 for 10 shots up to 6 for 60), not
        /// the shot count itself; it starts at 1 to match the unscaled range.
        /// </summary>
        private int lastShotCount = 1;

        # region Konstruktor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public NewGameTenths()
        {
            this.InitializeComponent();
            this.SetLanguage();
            switch (ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount)
            {
                // The handler is called directly so the slider range and lastShotCount match the
                // stored count. If checking the button already ran it, the second call leaves the
                // value unchanged, because dividing and multiplying by the same factor cancel out.
                case 10: Shot10.IsChecked = true; this.Shot10_OnChecked(this, null); break;
                case 20: Shot20.IsChecked = true; this.Shot20_OnChecked(this, null); break;
                case 30: Shot30.IsChecked = true; this.Shot30_OnChecked(this, null); break;
                case 40: Shot40.IsChecked = true; this.Shot40_OnChecked(this, null); break;
                case 60: Shot60.IsChecked = true; this.Shot60_OnChecked(this, null); break;
            }

            // Restored after the range is set, so the stored border is checked against the range
            // for the stored shot count. For example, a stored 240 for 30 shots fits 150 to 318,
            // while the ten-shot range would clamp it to 106.
            this.ShotBorder.Value = ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue;
            this.AutoRestart.IsChecked = ProviderFactory.Instance.TenthsGameProvider.ActualConfig.HasAutoRestart;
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
            this.Info.Text = language.GetText("Text195");
            this.ShotCount.Content = language.GetText("Text108");
            this.Target.Content = language.GetText("Text139");
            this.Repeate.Content = language.GetText("Text25");
            this.NewGame.Content = language.GetText("Text92");
            this.Cancel.Content = language.GetText("Text20");
        }

        #endregion
        
        #region Auswertungs-Buttons

        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate check box (null) counts as false.
            ProviderFactory.Instance.TenthsGameProvider.ActualConfig.HasAutoRestart = this.AutoRestart.IsChecked != null && this.AutoRestart.IsChecked.Value;
            // The border is parsed with Calc.ConvertToDouble from the text of the BorderValue
            // label rather than read from the slider.
            ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue = Calc.ConvertToDouble(this.BorderValue.Content.ToString());

            // The first checked button decides; with none checked, ShotCount keeps its previous
            // value.
            if (Shot10.IsChecked != null && Shot10.IsChecked.Value)
            {
                ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 10;
            }
            else
            {
                if (Shot20.IsChecked != null && Shot20.IsChecked.Value)
                {
                    ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 20;
                }
                else
                {
                    if (Shot30.IsChecked != null && Shot30.IsChecked.Value)
                    {
                        ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 30;
                    }
                    else
                    {
                        if (Shot40.IsChecked != null && Shot40.IsChecked.Value)
                        {
                            ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 40;
                        }
                        else
                        {
                            if (Shot60.IsChecked != null && Shot60.IsChecked.Value)
                            {
                                ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 60;
                            }
                        }
                    }
                }
            }

            ProviderFactory.Instance.TenthsGameProvider.Save();
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion Events für Buttons

        #region Event OnClick für Knöpfe

        /// <summary>
        /// 10 Schüsse gewählt
        /// </summary>
        private void Shot10_OnChecked(object sender, RoutedEventArgs e)
        {
            // The new value is computed before Minimum and Maximum change, because WPF clamps
            // Value whenever the range changes and the old value would otherwise be lost. Example:
            // coming from 30 shots with 240, 240 / 3 gives 80, which fits 50 to 106.
            double shotMin = this.ShotBorder.Value / this.lastShotCount;

            this.ShotBorder.Minimum = this.minValue;
            this.ShotBorder.Maximum = this.maxValue;
            this.ShotBorder.Value = shotMin;
            this.lastShotCount = 1;
        }

        /// <summary>
        /// 20 Schüsse gewählt
        /// </summary>
        private void Shot20_OnChecked(object sender, RoutedEventArgs e)
        {
            // Rescaled from the previous factor to factor 2; e.g. 80 at factor 1 becomes 160,
            // inside the new range of 100 to 212.
            double shotMin = this.ShotBorder.Value / this.lastShotCount * 2;

            this.ShotBorder.Minimum = this.minValue * 2.0;
            this.ShotBorder.Maximum = this.maxValue * 2.0;
            this.ShotBorder.Value = shotMin;
            this.lastShotCount = 2;
        }

        /// <summary>
        /// 30 Schüsse gewählt
        /// </summary>
        private void Shot30_OnChecked(object sender, RoutedEventArgs e)
        {
            // Example: 160 at factor 2 becomes 160 / 2 * 3 = 240, inside 150 to 318.
            double shotMin = this.ShotBorder.Value / this.lastShotCount * 3;

            this.ShotBorder.Minimum = this.minValue * 3.0;
            this.ShotBorder.Maximum = this.maxValue * 3.0;
            this.ShotBorder.Value = shotMin;
            this.lastShotCount = 3;
        }

        /// <summary>
        /// 40 Schüsse gewählt
        /// </summary>
        private void Shot40_OnChecked(object sender, RoutedEventArgs e)
        {
            // Example: 240 at factor 3 becomes 240 / 3 * 4 = 320, inside 200 to 424.
            double shotMin = this.ShotBorder.Value / this.lastShotCount * 4;

            this.ShotBorder.Minimum = this.minValue * 4.0;
            this.ShotBorder.Maximum = this.maxValue * 4.0;
            this.ShotBorder.Value = shotMin;
            this.lastShotCount = 4;
        }

        /// <summary>
        /// 60 Schüsse gewählt
        /// </summary>
        private void Shot60_OnChecked(object sender, RoutedEventArgs e)
        {
            // Example: 320 at factor 4 becomes 320 / 4 * 6 = 480, inside 300 to 636.
            double shotMin = this.ShotBorder.Value / this.lastShotCount * 6;

            this.ShotBorder.Minimum = this.minValue * 6.0;
            this.ShotBorder.Maximum = this.maxValue * 6.0;
            this.ShotBorder.Value = shotMin;
            this.lastShotCount = 6;
        }

        private void Minus_OnClick(object sender, RoutedEventArgs e)
        {
            // Steps of 0.1; WPF clamps the result to the range of the current shot count.
            this.ShotBorder.Value -= 0.1;
        }

        private void Plus_OnClick(object sender, RoutedEventArgs e)
        {
            this.ShotBorder.Value += 0.1;
        }

        #endregion Event OnClick

    }
}
