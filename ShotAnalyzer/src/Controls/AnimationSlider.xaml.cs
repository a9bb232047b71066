/*
 * Playback bar for a shot animation. It combines a slider whose background is painted as colored
 * time bands around the shot, play and pause toggling that notifies listeners through the Playing
 * and Pause delegates, and a collapsible settings panel whose checkboxes and speed box write
 * straight into the shared configuration. The constructor copies the current configuration into
 * the controls and swatches. InitBackground must be called after OriginalMinimum and
 * OriginalMaximum are set, because every gradient offset is computed from them. Each checkbox
 * handler flips one configuration flag and saves at once, while the speed box waits for a 300 ms
 * timer whose callback returns to the UI thread before validating and saving.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    ///     Interaktionslogik für AnimationSlider.xaml
    /// </summary>
    public partial class AnimationSlider : UserControl
    {
        /// <summary>
        /// These are plain public delegate fields, not events, so a caller assigning with =
        /// replaces every other subscriber. All of them are raised with null event args.
        /// </summary>
        public EventHandler Playing;
        public EventHandler Pause;

        /// <summary>
        /// Raised only from the More label's mouse-down handler, never when IsSettingsOpen is
        /// assigned.
        /// </summary>
        public EventHandler SettingsOpen;
        public EventHandler SettingsClosed;

        /// <summary>
        /// Pending timer for the speed box, null when no change is waiting. It is replaced on each
        /// text change and disposed either there or when it fires.
        /// </summary>
        private System.Timers.Timer mTextChangeTimer;

        /// <summary>
        /// True only while the constructor runs, and cleared at its end, which a readonly field
        /// allows inside a constructor. UpdateSpeed returns early while it is true.
        /// </summary>
        readonly bool IsInit = true;
        public AnimationSlider()
        {
            this.InitializeComponent();
            SetLanguage();

            // Starts paused, so the first key press or canvas capture calls SetStart.
            this.IsPause = true;
            // Each control mirrors the stored configuration, and each *Rect fill is set to the
            // configured color of the matching line type.
            Speed.Text = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PlaySpeed.ToString();
            NoLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLines;
            NoShot.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoShot;
            NoGreenLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGreenLines;
            NoGreenLinesRect.Fill = new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BaseBeforShotLineColor.ToWPFColor());
            NoRedLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoRedLines;
            NoGrayLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGrayLines;
            NoYellowLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoYellowLines;
            NoYellowLinesRect.Fill = new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.SecondsBeforShotColor.ToWPFColor());
            // The orange checkbox is tied to the NoBrownLines setting, here and in its Checked and
            // Unchecked handlers.
            NoOrangeLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBrownLines;
            NoOrangeLinesRect.Fill = new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.SecondsAfterShotColor.ToWPFColor());
            NoBlueLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBlueLines;
            NoBlueLinesRect.Fill = new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MillisecondsBeforShotColor.ToWPFColor());
            NoLightGreenLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLightGreenLines;
            NoLightGreenLinesRect.Fill = new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DeepPointLineColor.ToWPFColor());
            IsInit = false;
        }
        /// <summary>
        /// Fills the labels from the language provider by key. All seven colored-line labels share
        /// one key, and the More label gets the down arrow that IsSettingsOpen and the click
        /// handler also use for the closed state.
        /// </summary>
        void SetLanguage()
        {
            var languageProvider = ProviderFactory.Instance.LanguageProvider;
            NoLinesLbl.Content = languageProvider.GetText("Text2");
            NoShotLbl.Content = languageProvider.GetText("Text1");

            NoGreenLinesLbl.Content = languageProvider.GetText("Text233");
            NoLightGreenLinesLbl.Content = languageProvider.GetText("Text233");
            NoYellowLinesLbl.Content = languageProvider.GetText("Text233");
            NoBlueLinesLbl.Content = languageProvider.GetText("Text233");
            NoRedLinesLbl.Content = languageProvider.GetText("Text233");
            NoOrangeLinesLbl.Content = languageProvider.GetText("Text233");
            NoGrayLinesLbl.Content = languageProvider.GetText("Text233");

            MoreLbl.Content =languageProvider.GetText("Text234") + " ▼";
        }

        bool isSettingsOpen = false;
        /// <summary>
        /// Shows or hides the settings panel and swaps the arrow on the More label. Unlike the
        /// click handler, it raises neither SettingsOpen nor SettingsClosed.
        /// </summary>
        public bool IsSettingsOpen
        {
            get => isSettingsOpen; set
            {
                isSettingsOpen = value;
                var languageProvider = ProviderFactory.Instance.LanguageProvider;
                if (isSettingsOpen)
                {
                    SettingPannel.Visibility = System.Windows.Visibility.Visible;
                    MoreLbl.Content = languageProvider.GetText("Text234") + " ▲";
                }
                else
                {
                    SettingPannel.Visibility = System.Windows.Visibility.Collapsed;
                    MoreLbl.Content = languageProvider.GetText("Text234") + " ▼";
                }
            }
        }

        public bool IgnorStoryTimes { get; set; }


        public bool IsPause { get; set; }
        public bool IsSingle { get; set; }

        /// <summary>
        /// InitBackground maps time t to (|OriginalMinimum| + t) / (OriginalMaximum +
        /// |OriginalMinimum|). That mapping places OriginalMinimum at offset 0 only when it is zero
        /// or negative.
        /// </summary>
        public double OriginalMinimum { get; set; }

        public double OriginalMaximum { get; set; }

        public Storyboard Storyboard { get; set; }
        public Dictionary<double, List<Shape>> AnimationControls { get; set; }

        /// <summary>
        /// Capturing the slider always pauses, so dragging it never resumes playback.
        /// </summary>
        private void AniSlider_GotMouseCapture(object sender, MouseEventArgs e)
        {
            this.SetPause();
        }

        /// <summary>
        /// Any key toggles between play and pause, not just one specific key.
        /// </summary>
        private void AniSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!this.IsPause)
            {
                this.SetPause();
            }
            else
            {
                this.SetStart();
            }
        }

        /// <summary>
        /// Listeners run before IsPause changes, so inside a Pause handler IsPause still holds the
        /// previous value.
        /// </summary>
        private void SetPause()
        {
            this.Pause?.Invoke(this, null);
            this.IsPause = true;
        }

        /// <summary>
        /// As in SetPause, Playing subscribers run while IsPause is still true.
        /// </summary>
        private void SetStart()
        {
            this.Playing?.Invoke(this, null);
            this.IsPause = false;
        }

        /// <summary>
        /// Rebuilds the background gradient as hard-edged color bands around the shot. Each band
        /// boundary gets two stops at the same offset, the closing color and then the next one, so
        /// the colors switch sharply instead of blending. When single is false, the stops are only
        /// cleared and the brush is left with none.
        /// </summary>
        public void InitBackground(bool single)
        {
            // The configuration is read at call time, so calling this again picks up changed
            // colors and durations. If OriginalMaximum + |OriginalMinimum| is 0, every division
            // below yields NaN or infinity.
            var config = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            this.BackBrush.GradientStops.Clear();
            if (single)
            {
                // Horizontal gradient across the middle, so offset 0 is the left end of the time
                // range and 1 is the right end.
                this.BackBrush.StartPoint = new System.Windows.Point(0, 0.5);
                this.BackBrush.EndPoint = new System.Windows.Point(1, 0.5);

                GradientStop secondsbeforeBrushStop = new GradientStop();
                // With Phase2DeepPoint, an extra DeepPointLineColor band runs from
                // DeepPointBeforeShot to SecondsBeforeShot seconds before the shot. The stops are
                // added in increasing order only when DeepPointBeforeShot is at least
                // SecondsBeforeShot.
                if (config.Phase2DeepPoint)
                {
                    secondsbeforeBrushStop.Color = config.BaseBeforShotLineColor.ToWPFColor();
                    // Example: OriginalMinimum -5, OriginalMaximum 3 and DeepPointBeforeShot 4
                    // give (5 - 4) / (3 + 5) = 0.125. The area left of the first stop takes that
                    // stop's color, so the base color fills 0 to 0.125.
                    secondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) - config.DeepPointBeforeShot) / (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                    this.BackBrush.GradientStops.Add(secondsbeforeBrushStop);

                    secondsbeforeBrushStop = new GradientStop();
                    secondsbeforeBrushStop.Color = config.DeepPointLineColor.ToWPFColor();
                    secondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) - config.DeepPointBeforeShot) / (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                    this.BackBrush.GradientStops.Add(secondsbeforeBrushStop);

                    secondsbeforeBrushStop = new GradientStop();
                    secondsbeforeBrushStop.Color = config.DeepPointLineColor.ToWPFColor();
                    secondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) - config.SecondsBeforeShot) / (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                    this.BackBrush.GradientStops.Add(secondsbeforeBrushStop);
                }
                else
                {

                    // Without the deep point, one stop is enough here: the base color runs from
                    // the left end to SecondsBeforeShot seconds before the shot.
                    secondsbeforeBrushStop.Color = config.BaseBeforShotLineColor.ToWPFColor();
                    secondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) - config.SecondsBeforeShot) /
                                                (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                    this.BackBrush.GradientStops.Add(secondsbeforeBrushStop);
                }

                // SecondsBeforeShot and DeepPointBeforeShot are used as seconds.
                // MillisecondsBeforeShot and the SecondsAfterShot limits below are divided by
                // 1000, so they are milliseconds.
                secondsbeforeBrushStop = new GradientStop();
                secondsbeforeBrushStop.Color = config.SecondsBeforShotColor.ToWPFColor();
                secondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) - config.SecondsBeforeShot) /
                                                (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                this.BackBrush.GradientStops.Add(secondsbeforeBrushStop);

                GradientStop millisecondsbeforeBrushStop = new GradientStop();
                millisecondsbeforeBrushStop.Color = config.SecondsBeforShotColor.ToWPFColor();
                // Continuing the example, MillisecondsBeforeShot 500 gives (5 - 0.5) / 8 = 0.5625.
                // With SecondsBeforeShot 2 (offset 0.375), the SecondsBeforShotColor band spans
                // 0.375 to 0.5625.
                millisecondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) - config.MillisecondsBeforeShot / 1000.0) /
                                              (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                this.BackBrush.GradientStops.Add(millisecondsbeforeBrushStop);

                millisecondsbeforeBrushStop = new GradientStop();
                millisecondsbeforeBrushStop.Color = config.MillisecondsBeforShotColor.ToWPFColor();
                millisecondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) - config.MillisecondsBeforeShot / 1000.0) /
                                              (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                this.BackBrush.GradientStops.Add(millisecondsbeforeBrushStop);

                millisecondsbeforeBrushStop = new GradientStop();
                millisecondsbeforeBrushStop.Color = config.MillisecondsBeforShotColor.ToWPFColor();
                // The shot, time 0, sits at |OriginalMinimum| / span, which is 5 / 8 = 0.625 in
                // the example. Here the before-shot colors give way to BaseAfterShotLineColor.
                millisecondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum)) /
                                              (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                this.BackBrush.GradientStops.Add(millisecondsbeforeBrushStop);

                millisecondsbeforeBrushStop = new GradientStop();
                millisecondsbeforeBrushStop.Color = config.BaseAfterShotLineColor.ToWPFColor();
                millisecondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum)) /
                                              (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                this.BackBrush.GradientStops.Add(millisecondsbeforeBrushStop);

                millisecondsbeforeBrushStop = new GradientStop();
                millisecondsbeforeBrushStop.Color = config.BaseAfterShotLineColor.ToWPFColor();
                // After the shot, the base color lasts until SecondsAfterShotMin ms, and then
                // SecondsAfterShotColor runs to SecondsAfterShotMax ms. With a minimum of 200, the
                // switch is at (5 + 0.2) / 8 = 0.65.
                millisecondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) + config.SecondsAfterShotMin / 1000.0) /
                                              (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                this.BackBrush.GradientStops.Add(millisecondsbeforeBrushStop);

                millisecondsbeforeBrushStop = new GradientStop();
                millisecondsbeforeBrushStop.Color = config.SecondsAfterShotColor.ToWPFColor();
                millisecondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) + config.SecondsAfterShotMin / 1000.0) /
                                              (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                this.BackBrush.GradientStops.Add(millisecondsbeforeBrushStop);

                millisecondsbeforeBrushStop = new GradientStop();
                millisecondsbeforeBrushStop.Color = config.SecondsAfterShotColor.ToWPFColor();
                millisecondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) + config.SecondsAfterShotMax / 1000.0) /
                                              (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                this.BackBrush.GradientStops.Add(millisecondsbeforeBrushStop);

                millisecondsbeforeBrushStop = new GradientStop();
                millisecondsbeforeBrushStop.Color = config.LastShotLineColor.ToWPFColor();
                millisecondsbeforeBrushStop.Offset = (Math.Abs(this.OriginalMinimum) + config.SecondsAfterShotMax / 1000.0) /
                                              (this.OriginalMaximum + Math.Abs(this.OriginalMinimum));
                this.BackBrush.GradientStops.Add(millisecondsbeforeBrushStop);

                millisecondsbeforeBrushStop = new GradientStop(); ;
                millisecondsbeforeBrushStop.Color = config.LastShotLineColor.ToWPFColor();
                // The last stop pins LastShotLineColor to the right end, closing the band that
                // starts at SecondsAfterShotMax.
                millisecondsbeforeBrushStop.Offset = 1;
                this.BackBrush.GradientStops.Add(millisecondsbeforeBrushStop);
            }
        }

        /// <summary>
        /// Unlike a capture on the slider, a capture on the canvas toggles, so it resumes a paused
        /// animation.
        /// </summary>
        private void Canvas_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (!this.IsPause)
            {
                this.SetPause();
            }
            else
            {
                this.SetStart();
            }
        }

        /// <summary>
        /// Each checkbox handler writes one flag and calls Save right away, so every click persists
        /// without a separate apply step.
        /// </summary>
        private void NoLines_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLines = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();

        }
        private void NoShot_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoShot = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();

        }

        private void NoLines_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLines = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }
        private void NoShot_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoShot = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();

        }

        private void NoGreenLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGreenLines = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoGreenLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGreenLines = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        /// <summary>
        /// Toggles the settings panel by its current visibility and raises SettingsOpen or
        /// SettingsClosed. It never updates isSettingsOpen, so after a click the IsSettingsOpen
        /// getter can differ from what is shown.
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var languagePack = ProviderFactory.Instance.LanguageProvider;
            if (this.SettingPannel.Visibility == Visibility.Collapsed)
            {
                this.SettingPannel.Visibility = System.Windows.Visibility.Visible;
                MoreLbl.Content = languagePack.GetText("Text234") + " ▲";
                SettingsOpen?.Invoke(this, null);
            }
            else
            {
                this.SettingPannel.Visibility = System.Windows.Visibility.Collapsed;
                MoreLbl.Content = languagePack.GetText("Text234") + " ▼";
                SettingsClosed?.Invoke(this, null);
            }
        }

        private void NoRedLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoRedLines = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoRedLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoRedLines = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoGrayLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGrayLines = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoGrayLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGrayLines = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoYellowLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoYellowLines = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoYellowLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoYellowLines = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        /// <summary>
        /// Bound to NoBrownLines, matching the constructor.
        /// </summary>
        private void NoOrangeLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBrownLines = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoOrangeLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBrownLines = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoBlueLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBlueLines = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoBlueLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBlueLines = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoLightGreenLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLightGreenLines = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        private void NoLightGreenLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLightGreenLines = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
        }

        /// <summary>
        /// Each change disposes any pending timer and starts a fresh 300 ms one, so only the last
        /// edit in a burst reaches UpdateSpeed. Typing 5 and then 0 within 300 ms gives a single
        /// check of 50.
        /// </summary>
        private void Speed_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mTextChangeTimer != null)
            {
                this.mTextChangeTimer.Stop();
                this.mTextChangeTimer.Dispose();
                this.mTextChangeTimer = null;
            }
            this.mTextChangeTimer = new System.Timers.Timer();
            this.mTextChangeTimer.Interval = 300;//300ms
            this.mTextChangeTimer.Elapsed += this.TextChangeTimer_Elapsed;
            this.mTextChangeTimer.Start();
        }

        /// <summary>
        /// Accepts whole numbers from 1 to 100 and saves them as PlaySpeed. Any other input, such
        /// as 0, 150 or abc, is replaced with the saved PlaySpeed. Empty text is left alone and
        /// nothing is saved, so a cleared box stays empty.
        /// </summary>
        private void UpdateSpeed()
        {
            int speed = 0;
            if (string.IsNullOrEmpty(this.Speed.Text) || IsInit)
            {
                return;
            }
            if (int.TryParse(this.Speed.Text, out speed))
            {
                if (speed > 0 && speed <= 100)
                {
                    ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PlaySpeed = speed;
                    ProviderFactory.Instance.ConfigurationProvider.Save();
                }
                else
                {
                    this.Speed.Text = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PlaySpeed.ToString();
                }
            }
            else
            {
                this.Speed.Text = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PlaySpeed.ToString();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. System.Timers.Timer repeats by default, so it is stopped
        /// and disposed on its first tick. The speed box may only be touched on the UI thread,
        /// hence BeginInvoke.
        /// </summary>
        private void TextChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.mTextChangeTimer != null)
            {
                this.mTextChangeTimer.Stop();
                this.mTextChangeTimer.Dispose();
                this.mTextChangeTimer = null;
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => this.UpdateSpeed()));
        }
    }
}
