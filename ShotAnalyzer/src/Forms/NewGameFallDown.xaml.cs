/*
 * Collects settings for a new fall-down game and writes them back to the fall-down provider's
 * current config. The constructor copies the stored auto-restart flag, border value, rescue value
 * and shot count into the controls. The +/- buttons move the two sliders in steps of 0.1. Moving
 * the border slider also pulls the rescue slider to just above it. On confirm, the values are read
 * back from the controls and saved through SaveHighScore before the dialog closes with a true
 * result.
 */
using GALVATRA.ShotAnalyzer.BE;

namespace ShotAnalyzer.Forms
{
    using System;
    using System.Windows;
    using BLL;

    /// <summary>
    /// Interaction logic for NewGameFallDown.xaml
    /// </summary>
    public partial class NewGameFallDown : Window
    {
        public NewGameFallDown()
        {
            this.InitializeComponent();
            this.SetLanguage();

            // The order of the next three lines matters. Setting ShotBorder raises
            // ShotBorder_OnValueChanged, which overwrites ShotMin, so the stored rescue value has
            // to be assigned after the border.
            this.AutoRestart.IsChecked = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HasAutoRestart;
            this.ShotBorder.Value = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.BorderValue;
            this.ShotMin.Value = ProviderFactory.Instance.FallDownGameProvider.ActualConfig.RescueValue;
            // Only 10, 20, 30, 40 and 60 select a radio button. Any other stored count leaves all
            // five unchecked.
            switch (ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount)
            {
                case 10:
                    this.Shot10.IsChecked = true;
                    break;
                case 20:
                    this.Shot20.IsChecked = true;
                    break;
                case 30:
                    this.Shot30.IsChecked = true;
                    break;
                case 40:
                    this.Shot40.IsChecked = true;
                    break;
                case 60:
                    this.Shot60.IsChecked = true;
                    break;
            }
        }

        private void SetLanguage()
        {
            var text = ProviderFactory.Instance.LanguageProvider;
            this.Title = text.GetText("Text92");
            this.Settings.Content = text.GetText("Text51");
            this.Info.Text =text.GetText("Text191");
            this.Threshold.Content = text.GetText("Text62");
            this.RescueValue.Content = text.GetText("Text103");
            this.MaxShots.Content = text.GetText("Text79");
            this.Repeate.Content = text.GetText("Text25");
            this.NewGame.Content = text.GetText("Text92");
            this.Cancel.Content = text.GetText("Text20");
        }

        /// <summary>
        /// ValueChanged can fire while InitializeComponent is still building the window, before the
        /// named controls are assigned, so both are null-checked. The border is rounded to one
        /// decimal and the rescue value set 0.1 above it, for example 9.54 becomes 9.5 and then
        /// 9.6. A border of 10.9 keeps the rescue value at 10.9 instead of 11.0.
        /// </summary>
        private void ShotBorder_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.ShotMin != null)
            {
                if (this.ShotBorder != null)
                {
                    var current = Math.Round(this.ShotBorder.Value, 1);
                    this.ShotMin.Value = current == 10.9 ? 10.9 : current + 0.1;
                }
            }
        }

        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) check state counts as unchecked.
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.HasAutoRestart = this.AutoRestart.IsChecked.HasValue && this.AutoRestart.IsChecked.Value;
            // Border and rescue values come from the text of the BorderValue and MinValue labels,
            // not from the sliders, and are parsed by CalcProvider.ConvertToDouble.
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.BorderValue = ProviderFactory.Instance.CalcProvider.ConvertToDouble(this.BorderValue.Content.ToString());
            ProviderFactory.Instance.FallDownGameProvider.ActualConfig.RescueValue = ProviderFactory.Instance.CalcProvider.ConvertToDouble(this.MinValue.Content.ToString());
            // Each checked radio button overwrites ShotCount, so if none is checked the previous
            // count stays.
            if (this.Shot10.IsChecked.HasValue)
            {
                if (this.Shot10.IsChecked.Value)
                {
                    ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 10;
                }
            }
            if (this.Shot20.IsChecked.HasValue)
            {
                if (this.Shot20.IsChecked.Value)
                {
                    ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 20;
                }
            }
            if (this.Shot30.IsChecked.HasValue)
            {
                if (this.Shot30.IsChecked.Value)
                {
                    ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 30;
                }
            }
            if (this.Shot40.IsChecked.HasValue)
            {
                if (this.Shot40.IsChecked.Value)
                {
                    ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 40;
                }
            }
            if (this.Shot60.IsChecked.HasValue)
            {
                if (this.Shot60.IsChecked.Value)
                {
                    ProviderFactory.Instance.FallDownGameProvider.ActualConfig.ShotCount = 60;
                }
            }
            ProviderFactory.Instance.FallDownGameProvider.SaveHighScore();
            // Setting DialogResult closes the window and tells the caller to start the game.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        // ReSharper disable once InconsistentNaming
        private void GrenzMinus_OnClick(object sender, RoutedEventArgs e)
        {
            // The slider keeps the value within its Minimum and Maximum. The change also resets
            // ShotMin through ShotBorder_OnValueChanged.
            this.ShotBorder.Value -= 0.1;
        }

        // ReSharper disable once InconsistentNaming
        private void GrenzPlus_OnClick(object sender, RoutedEventArgs e)
        {
            this.ShotBorder.Value += 0.1;
        }

        private void Minus_OnClick(object sender, RoutedEventArgs e)
        {
            // This changes only the rescue value, so it can drift away from border + 0.1 until the
            // border moves again.
            this.ShotMin.Value -= 0.1;
        }

        private void Plus_OnClick(object sender, RoutedEventArgs e)
        {
            this.ShotMin.Value += 0.1;
        }

    }
}
