/*
 * Shows one shot series as a target picture with shot numbers, and lets the user edit the diary
 * notes for it: sight and tunnel diameters as text, and filter and poly choices picked from images
 * built into the assembly. The constructor loads the image resource names. InitControl must then
 * be called with the shots to size the fonts, set up the embedded Target, fill the combo boxes and
 * load the matching diary record. Each edit handler looks up that record again and writes changes
 * straight into it. Each editable value has a display element and an editor, swapped by toggling
 * Visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.Diary
{
    /// <summary>
    /// Interaction logic for DiarySerieControl.xaml
    /// </summary>
    public partial class DiarySerieControl : UserControl
    {
        private LanguageProvider mLanguageProvider;

        /// <summary>
        /// Sorted resource keys of the filter images. A combo's SelectedIndex, as stored in the
        /// diary record, is a position in this list, and both the sight and the tunnel filter combo
        /// use it.
        /// </summary>
        private List<string> mFilterImages;
        /// <summary>
        /// Sorted resource keys of the poly images; SightPolyCombo indices refer to positions in
        /// this list.
        /// </summary>
        private List<string> mPolyImages;
        private bool         mNoLostFocus;
        /// <summary>
        /// Combo boxes whose drop-down is currently open; their LostFocus handlers do nothing while
        /// they are listed, so the editor is not swapped back while the user picks from the list.
        /// </summary>
        private List<object> mNoLostFocusObjects;

        public DiarySerieControl()
        {
            InitializeComponent();

            mNoLostFocusObjects = new List<object>();

            // Also caches mLanguageProvider, which InitControl later uses for the total caption.
            SetLanguage();

            mFilterImages = GetImages("Filter");
            mPolyImages   = GetImages("Poly");
        }

        /// <summary>
        /// Returns the keys of the compiled WPF resources under Images/&lt;imageArt&gt;/, sorted.
        /// The prefix is lowercased because WPF stores these keys in lowercase. The sort gives each
        /// image its index, so adding or renaming an image file shifts the indices saved in diary
        /// records.
        /// </summary>
        private List<string> GetImages(string imageArt)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resName  = assembly.GetName().Name + ".g.resources";

            using (var stream = assembly.GetManifestResourceStream(resName))
            {
                using (var reader = new ResourceReader(stream))
                {
                    return reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string) entry.Key).
                                  Where(n => n.StartsWith(("Images/" + imageArt + "/").ToLower())).
                                  OrderBy(n => n).ToList();
                }
            }
        }

        /// <summary>
        /// Builds a pack URI into the application's resources from a key returned by GetImages;
        /// each call creates a new BitmapImage.
        /// </summary>
        private BitmapImage GetPicture(string name)
        {
            return new BitmapImage(new System.Uri("pack://application:,,,/ShotAnalyzer;component/" + name));
        }

        private void SetLanguage()
        {
            // Cached here and reused by InitControl for the total caption.
            mLanguageProvider = ProviderFactory.Instance.LanguageProvider;

            Sight.Content  = "Ø " + mLanguageProvider.GetText("Text71");
            Tunnel.Content = "Ø " + mLanguageProvider.GetText("Text349");
        }

        public bool IsTotal { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        /// <summary>
        /// Reads IsTotal, Start and End, so these must be set before the call. shots must hold at
        /// least one element, because the diary lookup uses its first shot. firstShotNbr is the
        /// number of the first shot in this series.
        /// </summary>
        public void InitControl(List<ElementTrace> shots, List<List<ElementTrace>> elridexShots, int firstShotNbr)
        {
            // One tenth of the width, since the numbering row has ten columns. ActualWidth is zero
            // before layout, so the assigned Width is used then.
            var widthFont = (ActualWidth > 0 ? ActualWidth : Width)/10;

            // Bestimme die Schriftgröße
            var fontSize = 8;

            // Shrinks fontSize from 8 until the text "10" is narrower than half a column. The
            // counter i only limits this to six steps, so fontSize ends between 8 and 2. Example:
            // a width of 200 gives columns of 20, so the first size at which "10" is narrower than
            // 10 is kept.
            for (var i = fontSize; i > 2; i--)
            {
                // This label only supplies the default font family and foreground for the
                // measurement; it is never added to the visual tree.
                var label = new Label();

                label.FontSize          = fontSize;
                label.Padding           = new Thickness(0);
                label.HorizontalAlignment = HorizontalAlignment.Center;

                var formattedText = new FormattedText("10", System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                                             new Typeface(label.FontFamily.FamilyNames.First().Value), label.FontSize, label.Foreground);

                if (formattedText.Width < widthFont / 2)
                {
                    break;
                }
                fontSize--;
            }


            Target.MainGrid.Margin = new Thickness(5);

            // Target takes its type, calibre and configuration from the providers' current
            // settings, not from the shots.
            Target.TargetType    = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Target.Kaliber       = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            Target.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            Target.Serie         = shots;
            Target.ElridexSerie    = elridexShots;

            Target.Titel.Visibility   = Visibility.Collapsed;
            // Example: firstShotNbr 11 with 10 shots gives ActualShotNr 20.
            Target.ActualShotNr       = firstShotNbr + (shots.Count - 1);
            Target.StartShotNr        = firstShotNbr;

            // Die Filter
            foreach (var filterImage in mFilterImages)
            {
                // Each image is created twice because a WPF element can have only one parent, so
                // one Image cannot be an item of both combo boxes.
                var image = new Image();
                
                image.Source = GetPicture(filterImage);
                image.Height = fontSize * 1.5;

                SightFilterCombo.Items.Add(image);

                image = new Image();

                image.Source = GetPicture(filterImage);
                image.Height = fontSize * 1.5;

                TunnelFilterCombo.Items.Add(image);
            }

            // Die Polys
            foreach (var polyImage in mPolyImages)
            {
                var image = new Image();

                image.Source = GetPicture(polyImage);
                image.Height = fontSize * 1.5;

                SightPolyCombo.Items.Add(image);
            }

            // Die Zusatzdaten
            var diaryDatas = ProviderFactory.Instance.DiaryProvider.DiaryDatas;

            if (diaryDatas != null)
            {
                // The record for this series is the one whose BeginShotNbr equals the start shot
                // number and whose IsMatch equals that of the first shot. Every edit handler below
                // repeats this lookup.
                var diaryData = diaryDatas.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);

                if (diaryData != null)
                {
                    // Setting SelectedIndex raises SelectionChanged, but those handlers write
                    // nothing here because the stored index already equals the selection. In that
                    // case they also leave the display images unchanged, so the images are copied
                    // from the selected items below.
                    SightFilterCombo.SelectedIndex = diaryData.SightColor;
                    SightPolyCombo.SelectedIndex = diaryData.SightPoly;
                    TunnelFilterCombo.SelectedIndex = diaryData.TunnelColor;

                    var sightFilterItem = SightFilterCombo.SelectedItem as Image;
                    if (sightFilterItem != null) SightFilter.Source = sightFilterItem.Source;
                    var sightPolyItem = SightPolyCombo.SelectedItem as Image;
                    if (sightPolyItem != null) SightPoly.Source = sightPolyItem.Source;
                    var tunnelFilterItem = TunnelFilterCombo.SelectedItem as Image;
                    if (tunnelFilterItem != null) TunnelFilter.Source = tunnelFilterItem.Source;

                    // Both the label and its text box get the value, so either one can be shown; a
                    // null diameter becomes empty text.
                    SightValue.Content   = diaryData.SightDiameter ?? "";
                    SightValueText.Text  = diaryData.SightDiameter ?? "";
                    TunnelValue.Content  = diaryData.TunnelDiameter ?? "";
                    TunnelValueText.Text = diaryData.TunnelDiameter ?? "";
                }
            }

            // Der Gültigkeitsbereich
            if (Start != DateTime.MinValue)
            {
                Target.Start = Start;
            }

            if (End != DateTime.MinValue)
            {
                Target.End = End;
            }

            // Values and headings are drawn at 1.75 times the numbering size, e.g. 10.5 for a
            // fontSize of 6.
            Target.Total.FontSize      = fontSize * 1.75;
            Target.TotalComma.FontSize = fontSize * 1.75;
            Target.TotalTime.FontSize  = fontSize * 1.75;
            Target.TotalMM.FontSize    = fontSize * 1.75;

            Sight.FontSize         = fontSize * 1.75;
            SightFilter.Height     = fontSize * 1.75;
            SightPoly.Height       = fontSize * 1.75;
            SightValue.FontSize    = fontSize * 1.75;
            SightValueText.FontSize = fontSize * 1.75;

            Tunnel.FontSize         = fontSize * 1.75;
            TunnelFilter.Height     = fontSize * 1.75;
            TunnelValue.FontSize    = fontSize * 1.75;
            TunnelValueText.FontSize = fontSize * 1.75;

            // Called after all properties above are set, so Target redraws with the complete
            // configuration.
            Target.Update();

            // A total shows one caption spanning all ten columns instead of shot numbers, and
            // hides the per-series diary values.
            if (IsTotal)
            {
                var label = new Label();

                label.Content     = mLanguageProvider.GetText("Text216");
                label.FontSize    = fontSize;
                label.Padding     = new Thickness(0);
                label.HorizontalAlignment = HorizontalAlignment.Center;
                label.SetValue(Grid.ColumnSpanProperty, 10);
                label.SetValue(Grid.RowProperty, 0);

                Number.Children.Add(label);

                CommonValues.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Nummerierung
                for (var i = 0; i < 10; i++)
                {
                    // Ten labels numbered from firstShotNbr, one per grid column, whatever
                    // shots.Count is; e.g. 21 to 30 for firstShotNbr 21.
                    var label = new Label();
                    
                    label.Content     = (firstShotNbr + i).ToString() ?? "";
                    label.FontSize    = fontSize;
                    label.Padding     = new Thickness(0);
                    label.HorizontalAlignment = HorizontalAlignment.Center;
                    label.SetValue(Grid.ColumnProperty, i);
                    label.SetValue(Grid.RowProperty, 0);

                    Number.Children.Add(label);
                }
            }
        }

        /// <summary>
        /// Clicking the diameter label swaps it for its text box. The LostFocus and KeyUp handlers
        /// below swap it back.
        /// </summary>
        private void SightValue_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SightValue.Visibility     = Visibility.Collapsed;
            SightValueText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Writes the trimmed text into the series' diary record only when it differs, while the
        /// label shows the untrimmed text. If no record matches, nothing is stored, but the label
        /// still changes.
        /// </summary>
        private void SightValueText_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var diaryDatas = ProviderFactory.Instance.DiaryProvider.DiaryDatas;

            if (diaryDatas != null)
            {
                var diaryData = diaryDatas.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);

                if (diaryData != null && diaryData.SightDiameter != SightValueText.Text.Trim())
                {
                    diaryData.SightDiameter = SightValueText.Text.Trim();
                }
            }

            SightValue.Content        = SightValueText.Text;
            SightValue.Visibility     = Visibility.Visible;
            SightValueText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same swap as for the sight diameter.
        /// </summary>
        private void TunnelValue_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TunnelValue.Visibility   = Visibility.Collapsed;
            TunnelValueText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Mirrors SightValueText_OnLostFocus for the tunnel diameter and its record field.
        /// </summary>
        private void TunnelValueText_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var diaryDatas = ProviderFactory.Instance.DiaryProvider.DiaryDatas;

            if (diaryDatas != null)
            {
                var diaryData = diaryDatas.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);

                if (diaryData != null && diaryData.TunnelDiameter != TunnelValueText.Text.Trim())
                {
                    diaryData.TunnelDiameter = TunnelValueText.Text.Trim();
                }
            }

            TunnelValue.Content        = TunnelValueText.Text;
            TunnelValue.Visibility     = Visibility.Visible;
            TunnelValueText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Return commits by calling the LostFocus handler directly, which ignores its arguments.
        /// Escape discards the edit: it restores the text from the label and swaps back without
        /// touching the diary record.
        /// </summary>
        private void SightValueText_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SightValueText_OnLostFocus(this, null);
            }
            if (e.Key == Key.Escape)
            {
                SightValueText.Text = SightValue.Content.ToString();

                SightValue.Visibility     = Visibility.Visible;
                SightValueText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same Return and Escape handling as for the sight diameter, applied to the tunnel text
        /// box and label.
        /// </summary>
        private void TunnelValue_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                TunnelValueText_OnLostFocus(this, null);
            }

            if (e.Key == Key.Escape)
            {
                TunnelValueText.Text = TunnelValue.Content.ToString();
                
                TunnelValue.Visibility     = Visibility.Visible;
                TunnelValueText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clicking the filter image shows the combo box in its place.
        /// </summary>
        private void SightFilter_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SightFilter.Visibility      = Visibility.Collapsed;
            SightFilterCombo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stores the new index in the diary record and reloads the displayed image from
        /// mFilterImages at that index. When the index equals the stored one, neither the record
        /// nor the image changes.
        /// </summary>
        private void SightFilterCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var diaryDatas = ProviderFactory.Instance.DiaryProvider.DiaryDatas;

            if (diaryDatas != null)
            {
                var diaryData = diaryDatas.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);

                if (diaryData != null && diaryData.SightColor != SightFilterCombo.SelectedIndex)
                {
                    diaryData.SightColor  = SightFilterCombo.SelectedIndex;
                    SightFilter.Source = GetPicture(mFilterImages[diaryData.SightColor]);
                }
            }
        }

        /// <summary>
        /// While this combo's drop-down is open it is listed in mNoLostFocusObjects, so the event
        /// is marked handled and the combo stays visible.
        /// </summary>
        private void SightFilterCombo_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (mNoLostFocusObjects.Contains(sender))
            {
                e.Handled = true;
                return;
            }

            SightFilter.Visibility      = Visibility.Visible;
            SightFilterCombo.Visibility = Visibility.Collapsed;
        }

         
        /// <summary>
        /// Escape and Return both close the editor. SelectionChanged has already stored the
        /// selection, so Escape does not undo it. Removing the sender makes sure a later LostFocus
        /// is not ignored.
        /// </summary>
        private void SightFilterCombo_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                mNoLostFocusObjects.Remove(sender);

                SightFilter.Visibility      = Visibility.Visible;
                SightFilterCombo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same swap as for the sight filter, using the poly image and combo.
        /// </summary>
        private void SightPoly_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SightPoly.Visibility      = Visibility.Collapsed;
            SightPolyCombo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Works like the filter handler but indexes mPolyImages and writes SightPoly.
        /// </summary>
        private void SightPolyCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var diaryDatas = ProviderFactory.Instance.DiaryProvider.DiaryDatas;

            if (diaryDatas != null)
            {
                var diaryData = diaryDatas.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);

                if (diaryData != null && diaryData.SightPoly != SightPolyCombo.SelectedIndex)
                {
                    diaryData.SightPoly = SightPolyCombo.SelectedIndex;
                    SightPoly.Source = GetPicture(mPolyImages[diaryData.SightPoly]);
                }
            }
        }

        /// <summary>
        /// Same open-drop-down guard as the filter combo; otherwise shows the poly image and hides
        /// the sender.
        /// </summary>
        private void SightPolyCombo_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (mNoLostFocusObjects.Contains(sender))
            {
                e.Handled = true;
                return;
            }

            SightPoly.Visibility      = Visibility.Visible;
            (sender as ComboBox).Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Same Escape and Return handling as SightFilterCombo_OnKeyUp, for the poly combo.
        /// </summary>
        private void SightPolyCombo_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                mNoLostFocusObjects.Remove(sender);

                SightPoly.Visibility      = Visibility.Visible;
                (sender as ComboBox).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Lists the sender as having an open drop-down, so its LostFocus handler ignores focus
        /// loss until the drop-down closes or Escape or Return is pressed.
        /// </summary>
        private void OnDropDownOpened(object sender, System.EventArgs e)
        {
            mNoLostFocusObjects.Add(sender);
        }


        /// <summary>
        /// Removes one entry for the sender, so the next LostFocus hides the combo again.
        /// </summary>
        private void OnDropDownClosed(object sender, System.EventArgs e)
        {
            mNoLostFocusObjects.Remove(sender);
        }

        /// <summary>
        /// Same swap as for the sight filter, using the tunnel filter image and combo.
        /// </summary>
        private void TunnelFilter_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TunnelFilter.Visibility      = Visibility.Collapsed;
            TunnelFilterCombo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The tunnel filter shares mFilterImages with the sight filter, so the same index shows
        /// the same image in both.
        /// </summary>
        private void TunnelFilterCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var diaryDatas = ProviderFactory.Instance.DiaryProvider.DiaryDatas;

            if (diaryDatas != null)
            {
                var diaryData = diaryDatas.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);

                if (diaryData != null && diaryData.TunnelColor != TunnelFilterCombo.SelectedIndex)
                {
                    diaryData.TunnelColor  = TunnelFilterCombo.SelectedIndex;
                    TunnelFilter.Source = GetPicture(mFilterImages[diaryData.TunnelColor]);
                }
            }
        }

        /// <summary>
        /// Same open-drop-down guard as the sight filter combo; otherwise shows the tunnel filter
        /// image and hides the sender.
        /// </summary>
        private void TunnelFilterCombo_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (mNoLostFocusObjects.Contains(sender))
            {
                e.Handled = true;
                return;
            }

            TunnelFilter.Visibility      = Visibility.Visible;
            (sender as ComboBox).Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Same Escape and Return handling as the sight filter combo; the selection already stored
        /// is kept.
        /// </summary>
        private void TunnelFilterCombo_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                mNoLostFocusObjects.Remove(sender);

                TunnelFilter.Visibility      = Visibility.Visible;
                (sender as ComboBox).Visibility = Visibility.Collapsed;
            }
        }
    }
}
