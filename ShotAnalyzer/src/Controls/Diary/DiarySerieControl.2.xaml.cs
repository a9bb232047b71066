/*
 * Shows one diary series as a shot target plus editable sight and tunnel settings: filter and poly
 * icons picked from combo boxes, and free-text diameters. The constructor loads texts and lists
 * the embedded filter and poly image resources. InitControl must run after that and after IsTotal
 * is set. It sizes fonts to the control width, configures Target, fills the combos and restores
 * saved choices from the diary record matching this series' start shot and match flag. Each
 * display element switches to its editor on click and back on lost focus, Enter or Escape, writing
 * changes into that same record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.Diary
{
  /// <summary>
  /// Interaction logic for DiarySerieControl.xaml
  /// </summary>
  public partial class DiarySerieControl : UserControl
  {
    #region Members

    private LanguageProvider mLanguageProvider;
    /// <summary>
    /// Sorted resource keys of the filter icons; a combo's SelectedIndex indexes this list, so the
    /// order fixes what a stored SightColor or TunnelColor number means.
    /// </summary>
    private List<string> mFilterImages;
    /// <summary>
    /// Sorted resource keys of the poly icons, indexed by the stored SightPoly value.
    /// </summary>
    private List<string> mPolyImages;
    private bool mNoLostFocus;
    /// <summary>
    /// Combo boxes whose dropdown is currently open; their LostFocus is ignored so the editor stays
    /// visible while the list is in use.
    /// </summary>
    private List<object> mNoLostFocusObjects;

    #endregion

    #region Constructor

    public DiarySerieControl()
    {
      InitializeComponent();
      mNoLostFocusObjects = new List<object>();
      SetLanguage();
      mFilterImages = GetImages("Filter");
      mPolyImages = GetImages("Poly");
    }

    /// <summary>
    /// Reads the assembly's compiled WPF resource table and keeps the keys under
    /// "images/&lt;imageArt&gt;/". The prefix is lowercased, so only lowercase keys match. The keys
    /// are sorted, so combo indexes stay stable as long as the set of images does not change.
    /// </summary>
    private List<string> GetImages(string imageArt)
    {
      var assembly = Assembly.GetExecutingAssembly();
      var resourceName = assembly.GetName().Name + ".g.resources";
      using (var stream = assembly.GetManifestResourceStream(resourceName))
      using (var reader = new ResourceReader(stream))
      {
        return reader.Cast<System.Collections.DictionaryEntry>()
                     .Select(entry => (string)entry.Key)
                     .Where(n => n.StartsWith(("Images/" + imageArt + "/").ToLower()))
                     .OrderBy(n => n)
                     .ToList();
      }
    }

    /// <summary>
    /// Builds a pack URI into the ShotAnalyzer assembly; name is one of the resource keys returned
    /// by GetImages.
    /// </summary>
    private static BitmapImage GetPicture(string name)
    {
      return new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/" + name));
    }

    #endregion

    #region Handles

    /// <summary>
    /// Caches the language provider, which InitControl reuses for the total label.
    /// </summary>
    private void SetLanguage()
    {
      mLanguageProvider = ProviderFactory.Instance.LanguageProvider;
      Sight.Content = "Ø " + mLanguageProvider.GetText("Text71");
      Tunnel.Content = "Ø " + mLanguageProvider.GetText("Text349");
    }

    #endregion

    #region Properties

    /// <summary>
    /// Must be set before InitControl: true shows one spanning caption instead of ten shot numbers
    /// and hides the common values.
    /// </summary>
    public bool IsTotal { get; set; }

    #endregion

    #region Methodes

    /// <summary>
    /// Fills the control for one series; shots must hold at least one entry once diary data exists,
    /// because the record lookup reads the first shot's IsMatch flag.
    /// </summary>
    public void InitControl(List<ElementTrace> shots, List<List<ElementTrace>> elridexShots, int firstShotNbr)
    {
      // ActualWidth is zero before the first layout pass, so the declared Width is used then.
      double serieWidth = ActualWidth > 0 ? ActualWidth : Width;
      double maxWidth = serieWidth / 10.0;
      int fontSize = 8;
      // Shrinks fontSize from 8 until "10" is narrower than half a tenth of the width. For a width
      // of 200, "10" must be under 10 px. If no size fits, the loop ends with fontSize 2. The
      // Label only supplies the default font family and foreground for the measurement.
      for (int i = fontSize; i > 2; i--)
      {
        Label l = new Label();
        l.FontSize = fontSize;
        l.Padding = new Thickness(0);
        l.HorizontalAlignment = HorizontalAlignment.Center;
        FormattedText ft = new FormattedText("10", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, 
          new Typeface(l.FontFamily.FamilyNames.First().Value), l.FontSize, l.Foreground);
        if (ft.Width < (maxWidth / 2.0))
          break;
        fontSize--;
      }
      Target.MainGrid.Margin = new Thickness(5);
      Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
      Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
      Target.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
      Target.Serie = shots;
      Target.ElridexSerie = elridexShots;
      Target.Titel.Visibility = Visibility.Collapsed;
      // Number of the last shot in the series; for example first shot 11 with 10 shots gives 20.
      Target.ActualShotNr = firstShotNbr + (shots.Count - 1);
      Target.StartShotNr = firstShotNbr;

      // Two separate Image instances are created because a WPF element can have only one visual
      // parent, so each combo needs its own copy.
      foreach (var filterImage in mFilterImages)
      {
        var image = new Image();
        image.Source = GetPicture(filterImage);
        image.Height = fontSize * 1.5;
        SightFilterCombo.Items.Add(image);
        image = new Image();
        image.Source = GetPicture(filterImage);
        image.Height = fontSize * 1.5;
        TunnelFilterCombo.Items.Add(image);
      }

      foreach (var polyImage in mPolyImages)
      {
        var image = new Image();
        image.Source = GetPicture(polyImage);
        image.Height = fontSize * 1.5;
        SightPolyCombo.Items.Add(image);
      }

      var diaryData = ProviderFactory.Instance.DiaryProvider.DiaryDatas;
      if (diaryData != null)
      {
        // Same lookup as in every edit handler: the record whose BeginShotNbr equals the start
        // shot and whose IsMatch equals the first shot's flag.
        var data = diaryData.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);
        if (data != null)
        {
          // Setting SelectedIndex raises the SelectionChanged handlers. They find this same record
          // with an equal value and so write nothing back.
          SightFilterCombo.SelectedIndex = data.SightColor;
          SightPolyCombo.SelectedIndex = data.SightPoly;
          TunnelFilterCombo.SelectedIndex = data.TunnelColor;
          // An index of -1 means nothing is saved, so the icon is left unset instead of indexing
          // the list.
          if (SightFilterCombo.SelectedIndex >= 0)
            SightFilter.Source = GetPicture(mFilterImages[SightFilterCombo.SelectedIndex]);
          if (SightPolyCombo.SelectedIndex >= 0)
            SightPoly.Source = GetPicture(mPolyImages[SightPolyCombo.SelectedIndex]);
          if (TunnelFilterCombo.SelectedIndex >= 0)
            TunnelFilter.Source = GetPicture(mFilterImages[TunnelFilterCombo.SelectedIndex]);
          // A null diameter is shown as an empty text.
          SightValue.Content = data.SightDiameter ?? "";
          SightValueText.Text = data.SightDiameter ?? "";
          TunnelValue.Content = data.TunnelDiameter ?? "";
          TunnelValueText.Text = data.TunnelDiameter ?? "";
        }
      }

      // Totals and setting rows use 1.75 times the shot-number size; for example fontSize 8 gives
      // 14.
      Target.Total.FontSize = fontSize * 1.75;
      Target.TotalComma.FontSize = fontSize * 1.75;
      Target.TotalTime.FontSize = fontSize * 1.75;
      Target.TotalMM.FontSize = fontSize * 1.75;

      Sight.FontSize = fontSize * 1.75;
      SightFilter.Height = fontSize * 1.75;
      SightPoly.Height = fontSize * 1.75;
      SightValue.FontSize = fontSize * 1.75;
      SightValueText.FontSize = fontSize * 1.75;

      Tunnel.FontSize = fontSize * 1.75;
      TunnelFilter.Height = fontSize * 1.75;
      TunnelValue.FontSize = fontSize * 1.75;
      TunnelValueText.FontSize = fontSize * 1.75;

      // Redraws the target after all of its inputs above have been assigned.
      Target.Update();

      if (IsTotal)
      {
        Label l = new Label();
        l.Content = mLanguageProvider.GetText("Text216");
        l.FontSize = fontSize;
        l.Padding = new Thickness(0);
        l.HorizontalAlignment = HorizontalAlignment.Center;
        // The single caption spans all ten number columns.
        l.SetValue(Grid.ColumnSpanProperty, 10);
        l.SetValue(Grid.RowProperty, 0);
        Number.Children.Add(l);
        CommonValues.Visibility = Visibility.Collapsed;
      }
      else
      {
        // Always ten labels, numbered firstShotNbr through firstShotNbr+9, whatever the shot
        // count.
        for (int i = 0; i < 10; i++)
        {
          Label l = new Label();
          l.Content = "" + (firstShotNbr + i);
          l.FontSize = fontSize;
          l.Padding = new Thickness(0);
          l.HorizontalAlignment = HorizontalAlignment.Center;
          l.SetValue(Grid.ColumnProperty, i);
          l.SetValue(Grid.RowProperty, 0);
          Number.Children.Add(l);
        }
      }
    }

    /// <summary>
    /// Swaps the diameter label for its text box editor.
    /// </summary>
    private void SightValue_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      SightValue.Visibility = Visibility.Collapsed;
      SightValueText.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Commits the sight diameter. The record stores the trimmed text, but the label shows the text
    /// as typed. Also called from the key handler with null event args, so it must not read e.
    /// </summary>
    private void SightValueText_OnLostFocus(object sender, RoutedEventArgs e)
    {
      var diaryData = ProviderFactory.Instance.DiaryProvider.DiaryDatas;
      if (diaryData != null)
      {
        var data = diaryData.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);
        if (data != null)
        {
          if (data.SightDiameter != SightValueText.Text.Trim())
            data.SightDiameter = SightValueText.Text.Trim();
        }
      }

      SightValue.Content = SightValueText.Text;
      SightValue.Visibility = Visibility.Visible;
      SightValueText.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Swaps the tunnel diameter label for its text box editor.
    /// </summary>
    private void TunnelValue_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      TunnelValue.Visibility = Visibility.Collapsed;
      TunnelValueText.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Tunnel counterpart of the sight commit, with the same trimming and null-args rule.
    /// </summary>
    private void TunnelValueText_OnLostFocus(object sender, RoutedEventArgs e)
    {
      var diaryData = ProviderFactory.Instance.DiaryProvider.DiaryDatas;
      if (diaryData != null)
      {
        var data = diaryData.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);
        if (data != null)
        {
          if (data.TunnelDiameter != TunnelValueText.Text.Trim())
            data.TunnelDiameter = TunnelValueText.Text.Trim();
        }
      }

      TunnelValue.Content = TunnelValueText.Text;
      TunnelValue.Visibility = Visibility.Visible;
      TunnelValueText.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Enter commits through the lost-focus handler. Escape restores the text from the label,
    /// discarding the edit without touching the record.
    /// </summary>
    private void SightValueText_OnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
        SightValueText_OnLostFocus(this, null);
      if (e.Key == Key.Escape)
      {
        SightValueText.Text = SightValue.Content.ToString();
        SightValue.Visibility = Visibility.Visible;
        SightValueText.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Acts on the tunnel text box, not the label: Enter commits and Escape reverts to the label
    /// text.
    /// </summary>
    private void TunnelValue_OnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
        TunnelValueText_OnLostFocus(this, null);
      if (e.Key == Key.Escape)
      {
        TunnelValueText.Text = TunnelValue.Content.ToString();
        TunnelValue.Visibility = Visibility.Visible;
        TunnelValueText.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Swaps the filter icon for its combo box.
    /// </summary>
    private void SightFilter_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      SightFilter.Visibility = Visibility.Collapsed;
      SightFilterCombo.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Writes the new index into the record immediately and updates the icon, so closing the combo
    /// later needs no save step.
    /// </summary>
    private void SightFilterCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var diaryData = ProviderFactory.Instance.DiaryProvider.DiaryDatas;
      if (diaryData != null)
      {
        var data = diaryData.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);
        if (data != null)
        {
          if (data.SightColor != SightFilterCombo.SelectedIndex)
          {
            data.SightColor = SightFilterCombo.SelectedIndex;
            SightFilter.Source = GetPicture(mFilterImages[data.SightColor]);
          }
        }
      }
    }

    /// <summary>
    /// While the dropdown is open (see OnDropDownOpened) the combo stays visible and the event is
    /// marked handled.
    /// </summary>
    private void SightFilterCombo_OnLostFocus(object sender, RoutedEventArgs e)
    {
      if (mNoLostFocusObjects.Contains(sender))
      {
        e.Handled = true;
        return;
      }
      SightFilter.Visibility = Visibility.Visible;
      SightFilterCombo.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Enter and Escape both close the editor and clear the open-dropdown mark. Escape does not
    /// undo a selection already written by SelectionChanged.
    /// </summary>
    private void SightFilterCombo_OnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape || e.Key == Key.Return)
      {
        mNoLostFocusObjects.Remove(sender);
        SightFilter.Visibility = Visibility.Visible;
        SightFilterCombo.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Swaps the poly icon for its combo box.
    /// </summary>
    private void SightPoly_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      SightPoly.Visibility = Visibility.Collapsed;
      SightPolyCombo.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Same immediate write-back as the filter combo, for the poly index.
    /// </summary>
    private void SightPolyCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var diaryData = ProviderFactory.Instance.DiaryProvider.DiaryDatas;
      if (diaryData != null)
      {
        var data = diaryData.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);
        if (data != null)
        {
          if (data.SightPoly != SightPolyCombo.SelectedIndex)
          {
            data.SightPoly = SightPolyCombo.SelectedIndex;
            SightPoly.Source = GetPicture(mPolyImages[data.SightPoly]);
          }
        }
      }
    }

    /// <summary>
    /// Hides whichever combo raised the event, unless its dropdown is open.
    /// </summary>
    private void SightPolyCombo_OnLostFocus(object sender, RoutedEventArgs e)
    {
      if (mNoLostFocusObjects.Contains(sender))
      {
        e.Handled = true;
        return;
      }
      SightPoly.Visibility = Visibility.Visible;
      (sender as ComboBox).Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Closes the poly editor on Enter or Escape and clears its open-dropdown mark.
    /// </summary>
    private void SightPolyCombo_OnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape || e.Key == Key.Return
        )
      {
        mNoLostFocusObjects.Remove(sender);
        SightPoly.Visibility = Visibility.Visible;
        (sender as ComboBox).Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Shared by the combos: marks the sender so its LostFocus is ignored while the list is open.
    /// </summary>
    private void OnDropDownOpened(object sender, EventArgs e)
    {
      mNoLostFocusObjects.Add(sender);
    }

    /// <summary>
    /// Clears the mark so the next LostFocus closes the editor again.
    /// </summary>
    private void OnDropDownClosed(object sender, EventArgs e)
    {
      mNoLostFocusObjects.Remove(sender);
    }

    /// <summary>
    /// Swaps the tunnel filter icon for its combo box.
    /// </summary>
    private void TunnelFilter_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      TunnelFilter.Visibility = Visibility.Collapsed;
      TunnelFilterCombo.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Writes the tunnel filter index into the record and refreshes its icon from the shared filter
    /// image list.
    /// </summary>
    private void TunnelFilterCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var diaryData = ProviderFactory.Instance.DiaryProvider.DiaryDatas;
      if (diaryData != null)
      {
        var data = diaryData.FirstOrDefault(n => n.BeginShotNbr == Target.StartShotNr && n.IsMatch == Target.Serie.First().IsMatch);
        if (data != null)
        {
          if (data.TunnelColor != TunnelFilterCombo.SelectedIndex)
          {
            data.TunnelColor = TunnelFilterCombo.SelectedIndex;
            TunnelFilter.Source = GetPicture(mFilterImages[data.TunnelColor]);
          }
        }
      }
    }

    /// <summary>
    /// Hides the tunnel filter combo on lost focus, unless its dropdown is open.
    /// </summary>
    private void TunnelFilterCombo_OnLostFocus(object sender, RoutedEventArgs e)
    {
      if (mNoLostFocusObjects.Contains(sender))
      {
        e.Handled = true;
        return;
      }
      TunnelFilter.Visibility = Visibility.Visible;
      (sender as ComboBox).Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Closes the tunnel filter editor on Enter or Escape and clears its open-dropdown mark.
    /// </summary>
    private void TunnelFilterCombo_OnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape || e.Key == Key.Return
        )
      {
        mNoLostFocusObjects.Remove(sender);
        TunnelFilter.Visibility = Visibility.Visible;
        (sender as ComboBox).Visibility = Visibility.Collapsed;
      }
    }

    #endregion
  }
}
