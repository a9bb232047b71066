/*
 * Sets up a new tenths game. The user picks a shot count of 10 to 60 and a target total on a
 * slider whose range grows with that count. Picking a count rescales both the slider range and its
 * current value, so the same per-ten-shot target is kept. On confirm, the auto-restart flag, the
 * target and the count are written to the tenths provider's current config and saved. The
 * shot-count handlers share the lastShotCount field, so each one has to know the multiplier left
 * by the one before.
 */
namespace ShotAnalyzer.Forms
{
    using System.Windows;
    using System.Windows.Controls;
    using BLL;

    /// <summary>
    /// Interaction logic for NewGameTenths.xaml
    /// </summary>
    public partial class NewGameTenths : Window
    {
        public NewGameTenths()
        {
            this.InitializeComponent();
            this.SetLanguage();

            // Each case calls the matching handler directly, with null arguments, so the slider
            // range fits the stored shot count before the stored border is applied below. If the
            // border were set first it would be clamped to the 10-shot range.
            switch (ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount)
            {
                case 10:
                    this.Shot10.IsChecked = true;
                    this.Shot10_OnChecked(this, null);
                    break;
                case 20:
                    this.Shot20.IsChecked = true;
                    this.Shot20_OnChecked(this, null);
                    break;
                case 30:
                    this.Shot30.IsChecked = true;
                    this.Shot30_OnChecked(this, null);
                    break;
                case 40:
                    this.Shot40.IsChecked = true;
                    this.Shot40_OnChecked(this, null);
                    break;
                case 60:
                    this.Shot60.IsChecked = true;
                    this.Shot60_OnChecked(this, null);
                    break;
            }

            // This is assigned after the range is set, so the stored total keeps its full size,
            // for example 600 on the 60-shot range 300–636.
            this.ShotBorder.Value = ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue;
            this.AutoRestart.IsChecked = ProviderFactory.Instance.TenthsGameProvider.ActualConfig.HasAutoRestart;
        }

        private void SetLanguage()
        {
            var text = ProviderFactory.Instance.LanguageProvider;
            this.Title = text.GetText("Text92");
            this.Settings.Content = text.GetText("Text51");
            this.Info.Text =text.GetText("Text195");
            this.ShotCount.Content = text.GetText("Text108");
            this.Target.Content = text.GetText("Text139");
            this.Repeate.Content = text.GetText("Text25");
            this.NewGame.Content = text.GetText("Text92");
            this.Cancel.Content = text.GetText("Text20");
        }

        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.TenthsGameProvider.ActualConfig.HasAutoRestart = this.AutoRestart.IsChecked.HasValue && this.AutoRestart.IsChecked.Value;
            // The target is read from the BorderValue label text rather than from the slider, and
            // parsed by CalcProvider.ConvertToDouble.
            ProviderFactory.Instance.TenthsGameProvider.ActualConfig.BorderValue = ProviderFactory.Instance.CalcProvider.ConvertToDouble(this.BorderValue.Content.ToString());
            // Each checked radio button overwrites ShotCount, so with none checked the previous
            // count is kept.
            if (this.Shot10.IsChecked.HasValue)
            {
                if (this.Shot10.IsChecked.Value)
                {
                    ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 10;
                }
            }
            if (this.Shot20.IsChecked.HasValue)
            {
                if (this.Shot20.IsChecked.Value)
                {
                    ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 20;
                }
            }
            if (this.Shot30.IsChecked.HasValue)
            {
                if (this.Shot30.IsChecked.Value)
                {
                    ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 30;
                }
            }
            if (this.Shot40.IsChecked.HasValue)
            {
                if (this.Shot40.IsChecked.Value)
                {
                    ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 40;
                }
            }
            if (this.Shot60.IsChecked.HasValue)
            {
                if (this.Shot60.IsChecked.Value)
                {
                    ProviderFactory.Instance.TenthsGameProvider.ActualConfig.ShotCount = 60;
                }
            }
            ProviderFactory.Instance.TenthsGameProvider.Save();
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Slider bounds for 10 shots. Each handler multiplies them by its factor of 1, 2, 3, 4 or
        /// 6.
        /// </summary>
        private double minValue = 50;
        private double maxValue = 106;
        /// <summary>
        /// Factor of the range now in effect. It starts at 1, which matches the slider's value
        /// before any count is chosen.
        /// </summary>
        private int lastShotCount = 1;

        private void Shot10_OnChecked(object sender, RoutedEventArgs e)
        {
            // The current value is worked out before Minimum and Maximum change, because narrowing
            // the range can clamp Value. For example, going from 60 shots at 600 to 10 shots gives
            // 600 / 6 = 100, even though setting Maximum to 106 may already have cut Value down.
            var current = this.ShotBorder.Value / lastShotCount;
            this.ShotBorder.Minimum = minValue;
            this.ShotBorder.Maximum = maxValue;
            this.ShotBorder.Value = current;
            lastShotCount = 1;
        }

        private void Shot20_OnChecked(object sender, RoutedEventArgs e)
        {
            // The value is converted through the old factor. For example, 100 at 10 shots gives
            // 100 / 1 * 2 = 200 in the 100–212 range, and 300 at 30 shots gives 300 / 3 * 2 = 200.
            var current = this.ShotBorder.Value / lastShotCount * 2;
            this.ShotBorder.Minimum = minValue * 2;
            this.ShotBorder.Maximum = maxValue * 2;
            this.ShotBorder.Value = current;
            lastShotCount = 2;
        }

        private void Shot30_OnChecked(object sender, RoutedEventArgs e)
        {
            var current = this.ShotBorder.Value / lastShotCount * 3;
            this.ShotBorder.Minimum = minValue * 3;
            this.ShotBorder.Maximum = maxValue * 3;
            this.ShotBorder.Value = current;
            lastShotCount = 3;
        }

        private void Shot40_OnChecked(object sender, RoutedEventArgs e)
        {
            var current = this.ShotBorder.Value / lastShotCount * 4;
            this.ShotBorder.Minimum = minValue * 4;
            this.ShotBorder.Maximum = maxValue * 4;
            this.ShotBorder.Value = current;
            lastShotCount = 4;
        }

        private void Shot60_OnChecked(object sender, RoutedEventArgs e)
        {
            // Factor 6 gives a range of 300 to 636.
            var current = this.ShotBorder.Value / lastShotCount * 6;
            this.ShotBorder.Minimum = minValue * 6;
            this.ShotBorder.Maximum = maxValue * 6;
            this.ShotBorder.Value = current;
            lastShotCount = 6;
        }

        private void Minus_OnClick(object sender, RoutedEventArgs e)
        {
            // Steps of 0.1 are small compared with totals of 50 to 636. The slider keeps the
            // result within its current range.
            this.ShotBorder.Value -= 0.1;
        }

        private void Plus_OnClick(object sender, RoutedEventArgs e)
        {
            this.ShotBorder.Value += 0.1;
        }

    }
}
