/*
 * A WPF control pairs an animation slider and its play/pause state with a panel of checkboxes that
 * mirror display flags on the shared ActualConfig object. The constructor loads each checkbox and
 * colour swatch from that object, and each Checked/Unchecked handler writes its own flag back to
 * it. Mouse capture and key presses call SetPause or SetStart, which raise the Pause or Playing
 * event for the host and then update IsPause. InitBackground paints the slider's background as
 * hard-edged colour bands measured on the slider's Minimum..Maximum range, so it must run after
 * those limits are set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Utilities;
using MessageBox = System.Windows.MessageBox;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaction logic for Animationslider.xaml
    /// </summary>
    public partial class AnimationSlider : UserControl
    {
        /// <summary>
        /// Runs SetLanguage before reading configuration, so labels have text before any checkbox
        /// state is applied.
        /// </summary>
        public AnimationSlider()
        {
            InitializeComponent();
            SetLanguage();
            // Sets the flag directly rather than through SetPause, so no Pause event is raised
            // during construction; the next toggle will call SetStart.
            IsPause = true;
            // Setting IsChecked here can fire the Checked handlers below, but each one writes back
            // the value it just read, so the configuration is left unchanged.
            NoLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLines;
            NoShot.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoShot;
            NoGreenLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGreenLines;
            // Each swatch rectangle is filled with the configured colour of the band its checkbox
            // controls, the same colour InitBackground uses for that band.
            NoGreenLinesRect.Fill = new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.BaseBeforShotLineColor.ToWPFColor());
            NoRedLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoRedLines;
            NoGrayLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGrayLines;
            NoYellowLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoYellowLines;
            NoYellowLinesRect.Fill = new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.SecondsBeforShotColor.ToWPFColor());
            NoOrangeLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBrownLines;
            NoOrangeLinesRect.Fill = new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.SecondsAfterShotColor.ToWPFColor());
            NoBlueLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBlueLines;
            NoBlueLinesRect.Fill = new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.MillisecondsBeforShotColor.ToWPFColor());
            NoLightGreenLines.IsChecked = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLightGreenLines;
            NoLightGreenLinesRect.Fill= new SolidColorBrush(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.DeepPointLineColor.ToWPFColor());
        }

        /// <summary>
        /// Fills the label texts through the language provider; every per-colour label uses the
        /// same key, so they all show the same text.
        /// </summary>
        private void SetLanguage()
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
            MoreLbl.Content = languageProvider.GetText("Text234");
        } 
        /// <summary>
        /// Public delegate fields that SetStart and SetPause invoke with this control as sender and
        /// null event args.
        /// </summary>
        public EventHandler Playing;
        public EventHandler Pause;
        public bool IgnorStoryTimes { get; set; }

        /// <summary>
        /// True while playback is paused; SetPause and SetStart keep it in step with the event they
        /// raise.
        /// </summary>
        public bool IsPause { get; set; }
        public bool IsSingle{ get; set; }
        public Storyboard Storyboard { get; set; }

        public Dictionary<double, List<Shape>> AnimationControls { get; set; }
        /// <summary>
        /// Grabbing the slider always pauses, even when already paused, so the Pause event can fire
        /// more than once in a row.
        /// </summary>
        private void AniSlider_GotMouseCapture(object sender, MouseEventArgs e)
        {
            SetPause();
        }

        /// <summary>
        /// Any key pressed on the slider toggles between play and pause; the key itself is not
        /// inspected.
        /// </summary>
        void AniSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsPause == false)
                SetPause();
            else
                SetStart();
        }

        /// <summary>
        /// The event is raised before IsPause changes, so handlers still see the previous state.
        /// </summary>
        private void SetPause()
        {
            if (Pause != null)
            {
                Pause(this, null);
            }
            IsPause = true;
        }

        /// <summary>
        /// Same order as SetPause: Playing handlers run while IsPause is still true.
        /// </summary>
        private void SetStart()
        {
            if (Playing != null)
            {
                Playing(this, null);
            }
            IsPause = false;
        }

        /// <summary>
        /// Offsets map a slider value v to (|Minimum| + v) / (Maximum + |Minimum|), which assumes
        /// Minimum &lt;= 0 &lt;= Maximum with the shot at 0. Example: Minimum = -5, Maximum = 2
        /// gives the shot at 5/7 ≈ 0.714.
        /// </summary>
        public void InitBackground(bool single)
        {
            Configuration config = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            // Existing stops are cleared first so repeated calls do not stack bands; when single
            // is false the brush is left with no stops.
            this.BackBrush.GradientStops.Clear();

            if (single)
            {
                // A horizontal gradient, so offsets run along the slider's length.
                BackBrush.StartPoint = new Point(0, 0.5);
                BackBrush.EndPoint = new Point(1, 0.5);
                GradientStop gradient1;

                    // In this branch a DeepPoint-coloured band sits between DeepPointBeforeShot
                    // and SecondsBeforeShot seconds before the shot; both values are in seconds.
                    if (config.Phase2DeepPoint)
                    {
                        gradient1 = new GradientStop();
                        gradient1.Color = config.BaseBeforShotLineColor.ToWPFColor();
                        // Example: with Minimum = -5, Maximum = 2 and DeepPointBeforeShot = 3, the
                        // offset is (5 - 3) / 7 ≈ 0.286.
                        gradient1.Offset = (Math.Abs(AniSlider.Minimum) - config.DeepPointBeforeShot) /(AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                        this.BackBrush.GradientStops.Add(gradient1);

                        // Two stops at the same offset with different colours make a sharp edge
                        // instead of a blend; every band boundary below uses this pattern.
                        gradient1 = new GradientStop();
                        gradient1.Color = config.DeepPointLineColor.ToWPFColor();
                        gradient1.Offset = (Math.Abs(AniSlider.Minimum) - config.DeepPointBeforeShot) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                        this.BackBrush.GradientStops.Add(gradient1);

                        gradient1 = new GradientStop();
                        gradient1.Color = config.DeepPointLineColor.ToWPFColor();
                        gradient1.Offset = (Math.Abs(AniSlider.Minimum) - config.SecondsBeforeShot) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                        this.BackBrush.GradientStops.Add(gradient1);
                    }
                    else
                    {
                        // Without the deep-point phase, the base colour runs straight up to the
                        // SecondsBeforeShot boundary.
                        gradient1 = new GradientStop();
                        gradient1.Color = config.BaseBeforShotLineColor.ToWPFColor();
                        gradient1.Offset = (Math.Abs(AniSlider.Minimum) - config.SecondsBeforeShot) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                        this.BackBrush.GradientStops.Add(gradient1);
                    }

                    // The SecondsBeforShot band runs from SecondsBeforeShot seconds before the
                    // shot to MillisecondsBeforeShot milliseconds before it.
                    gradient1 = new GradientStop();
                    gradient1.Color = config.SecondsBeforShotColor.ToWPFColor();
                    gradient1.Offset = (Math.Abs(AniSlider.Minimum) - config.SecondsBeforeShot) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                    this.BackBrush.GradientStops.Add(gradient1);

                    gradient1 = new GradientStop();
                    gradient1.Color = config.SecondsBeforShotColor.ToWPFColor();
                    // MillisecondsBeforeShot is divided by 1000 to convert it to the slider's
                    // seconds scale; example: 500 ms with Minimum = -5, Maximum = 2 gives (5 -
                    // 0.5) / 7 ≈ 0.643.
                    gradient1.Offset = (Math.Abs(AniSlider.Minimum) - (config.MillisecondsBeforeShot / 1000d)) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                    this.BackBrush.GradientStops.Add(gradient1);

                    gradient1 = new GradientStop();

                    gradient1.Color = config.MillisecondsBeforShotColor.ToWPFColor();
                    gradient1.Offset = (Math.Abs(AniSlider.Minimum) - (config.MillisecondsBeforeShot / 1000d)) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                    this.BackBrush.GradientStops.Add(gradient1);

                    // This band ends exactly at the shot, offset |Minimum| / range.
                    gradient1 = new GradientStop();
                    gradient1.Color = config.MillisecondsBeforShotColor.ToWPFColor();
                    gradient1.Offset = (Math.Abs(AniSlider.Minimum)) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                    this.BackBrush.GradientStops.Add(gradient1);

                    // After the shot, the base colour holds until SecondsAfterShotMin.
                    gradient1 = new GradientStop();
                    gradient1.Color = config.BaseAfterShotLineColor.ToWPFColor();
                    gradient1.Offset = (Math.Abs(AniSlider.Minimum)) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                    this.BackBrush.GradientStops.Add(gradient1);

                    gradient1 = new GradientStop();
                    gradient1.Color = config.BaseAfterShotLineColor.ToWPFColor();
                    // SecondsAfterShotMin is also divided by 1000, so it is treated as
                    // milliseconds; example: 200 gives (5 + 0.2) / 7 ≈ 0.743.
                    gradient1.Offset = (Math.Abs(AniSlider.Minimum) + (config.SecondsAfterShotMin / 1000d)) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                    this.BackBrush.GradientStops.Add(gradient1);

                    gradient1 = new GradientStop();
                    gradient1.Color = config.SecondsAfterShotColor.ToWPFColor();
                    gradient1.Offset = (Math.Abs(AniSlider.Minimum) + (config.SecondsAfterShotMin / 1000d)) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                    this.BackBrush.GradientStops.Add(gradient1);

                    // The after-shot band ends at SecondsAfterShotMax, likewise in milliseconds.
                    gradient1 = new GradientStop();
                    gradient1.Color = config.SecondsAfterShotColor.ToWPFColor();
                    gradient1.Offset = (Math.Abs(AniSlider.Minimum) + (config.SecondsAfterShotMax / 1000d)) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                    this.BackBrush.GradientStops.Add(gradient1);

                    // From SecondsAfterShotMax to the end of the slider the LastShotLine colour
                    // fills the rest.
                    gradient1 = new GradientStop();
                    gradient1.Color = config.LastShotLineColor.ToWPFColor();
                    gradient1.Offset = (Math.Abs(AniSlider.Minimum) + (config.SecondsAfterShotMax / 1000d)) / (AniSlider.Maximum + Math.Abs(AniSlider.Minimum));
                    this.BackBrush.GradientStops.Add(gradient1);

                    // A final stop at offset 1 carries the last colour to the right edge.
                    gradient1 = new GradientStop();
                    gradient1.Color = config.LastShotLineColor.ToWPFColor();
                    gradient1.Offset = 1;
                    this.BackBrush.GradientStops.Add(gradient1);
            }
        }

        /// <summary>
        /// Unlike the slider, capture on the canvas toggles: it pauses while playing and starts
        /// while paused.
        /// </summary>
        private void Canvas_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (IsPause == false)
                SetPause();
            else
                SetStart();
        }

        /// <summary>
        /// Each Checked/Unchecked pair below writes one boolean flag on ActualConfig; nothing else
        /// is refreshed here.
        /// </summary>
        private void NoLines_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLines = true;
        }

        private void NoShot_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoShot = true;
        }
        private void NoLines_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLines = false;
        }

        private void NoShot_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoShot = false;
        }

        private void NoGreenLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGreenLines = true;
        }

        private void NoGreenLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGreenLines = false;
        }

        /// <summary>
        /// Clicking the element toggles the panel between a collapsed height of 86 and an expanded
        /// height of 210, shifting the play-button panel's top margin with it.
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The test compares the rendered height exactly, so any height other than 86
            // (including 210) makes the click collapse the panel.
            if (MainStackPanel.ActualHeight == 86)
            {
                // The more negative top margin moves the play-button panel up as the main panel
                // grows.
                MainStackPanel.Height = 210;
                PlayBtnStackPanel.Margin= new Thickness(0,-144,0,0);
            }
            else
            {
                MainStackPanel.Height = 86;
                PlayBtnStackPanel.Margin = new Thickness(0, -19, 0, 0);
            }
                
        }

        /// <summary>
        /// Red, gray, yellow, orange, blue and light-green checkboxes each follow the same
        /// true/false pattern on their own configuration flag.
        /// </summary>
        private void NoRedLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoRedLines = true;
        }

        private void NoRedLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoRedLines = false;
        }

        private void NoGrayLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGrayLines = true;
        }

        private void NoGrayLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoGrayLines = false;
        }

        private void NoYellowLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoYellowLines = false;
        }

        private void NoYellowLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoYellowLines = true;
        }

        /// <summary>
        /// The orange checkbox is tied to NoBrownLines, the same flag the constructor reads for it.
        /// </summary>
        private void NoOrangeLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBrownLines = false;
        }

        private void NoOrangeLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBrownLines = true;
        }

        /// <summary>
        /// Its swatch shows MillisecondsBeforShotColor, the colour of the band just before the
        /// shot.
        /// </summary>
        private void NoBlueLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBlueLines = true;
        }

        private void NoBlueLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoBlueLines = false;
        }

        /// <summary>
        /// Its swatch shows DeepPointLineColor, the colour of the deep-point band in
        /// InitBackground.
        /// </summary>
        private void NoLightGreenLines_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLightGreenLines = true;
        }

        private void NoLightGreenLines_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.NoLightGreenLines = false;
        }
    }
}
