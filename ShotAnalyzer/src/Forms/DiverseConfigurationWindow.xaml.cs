/*
 * Lets the user edit the application's settings in a modal dialog with tabs for analysis values,
 * display colours and lines, general options, Ruby scripts and a special sound tab that is kept
 * hidden. On Loaded it takes the provider's live configuration, keeps a serialized copy of it, and
 * fills the controls from the live object. UpdateConfig later copies every control back into that
 * same object. Colour pickers, the Debug box and the sound box write back at once, and the script
 * buttons change the live script lists directly. Save writes the controls back and has the
 * provider store the configuration; Cancel restores value, string and Ruby-prefixed properties
 * from the copy.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ShotAnalyzer.BLL;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Ruby;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.Core.Extensions;

using Xceed.Wpf.Toolkit;
using Microsoft.Win32;

namespace ShotAnalyzer.Forms
{
  /// <summary>
  /// Interaction logic for DiverseConfigurationWindow.xaml
  /// </summary>
  public sealed partial class DiverseConfigurationWindow : System.Windows.Window, System.Windows.Forms.IWin32Window
  {
    /// <summary>
    /// The configuration being edited is the provider's live ActualConfig object itself. It is set
    /// in Window_Loaded, so it stays null until the window has loaded.
    /// </summary>
    private Configuration mConfig;
    /// <summary>
    /// Independent copy of the configuration as it stood on loading; only Button_Config_Cancel
    /// reads it.
    /// </summary>
    private Configuration mSavedConfig;
    /// <summary>
    /// Standard palette shared by all seven pickers; InitColors fills it once.
    /// </summary>
    private ObservableCollection<ColorItem> mStandardColors = new ObservableCollection<ColorItem>();
    /// <summary>
    /// Every picker gets this list as its available colours; nothing in this class adds to it, so
    /// it starts empty.
    /// </summary>
    private ObservableCollection<ColorItem> mCustomerColors = new ObservableCollection<ColorItem>();
    /// <summary>
    /// While true, mColorPicker_SelectedColorChanged skips UpdateConfig. It is set while the
    /// pickers are built and while InitTabItems assigns their colours from the configuration.
    /// </summary>
    private bool IgnoreUpdateData;
    /// <summary>
    /// These pickers are created in code by InitColors and added to panels with the same names
    /// minus the m prefix; each maps to one colour property of the configuration.
    /// </summary>
    private ColorPicker mCommonColor;
    private ColorPicker mPhase1GeradeColor;
    private ColorPicker mDeepPointColor;
    private ColorPicker mDeepPointLineColor;
    private ColorPicker mSecondsBeforShotColor;
    private ColorPicker mMillisecondsBeforShotColor;
    private ColorPicker mSecondsAfterShotColor;

    /// <summary>
    /// Lets Windows Forms APIs that take an IWin32Window owner use this WPF window. The handle
    /// comes from the HwndSource behind the window, so it is only there once the window has been
    /// shown.
    /// </summary>
    IntPtr System.Windows.Forms.IWin32Window.Handle { get { return ((HwndSource)HwndSource.FromVisual(this)).Handle; } }

    public DiverseConfigurationWindow()
    {
      // InitializeComponent has to come first, because SetLanguage and InitColors use the named
      // XAML elements; configuration values are only loaded later, in Window_Loaded.
      this.InitializeComponent();
      SetLanguage();
      this.InitColors();
    }

    
    /// <summary>
    /// Sets the title, tab headers, labels and button captions from the language provider by text
    /// key. Each tab has its own Save and Cancel pair with the same two keys, and BeforeShot1 and
    /// BeforeShot2 share one key.
    /// </summary>
    private void SetLanguage()
    {
      LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
      this.Title = languageProvider.GetText("Text157");

      TabAnalyse.Header = languageProvider.GetText("Text184");
      Phase1.Content = languageProvider.GetText("Text14");
      P1GS.Content = languageProvider.GetText("Text5");
      P1AW.Content = languageProvider.GetText("Text4");
      P1PW.Content = languageProvider.GetText("Text6");

      Phase2.Content = languageProvider.GetText("Text17");
      P2GS.Content = languageProvider.GetText("Text8");
      P2H1.Content = languageProvider.GetText("Text9");
      P2H2.Content = languageProvider.GetText("Text10");
      P2SD.Content = languageProvider.GetText("Text11");
      P2DW.Content = languageProvider.GetText("Text7");

      Phase3.Content = languageProvider.GetText("Text19");
      P3H1.Content = languageProvider.GetText("Text12");
      P3SD.Content = languageProvider.GetText("Text13");

      CommonValues.Content = languageProvider.GetText("Text23");
      TimeDiv.Content = languageProvider.GetText("Text138");

      SaveBtn1.Content = languageProvider.GetText("Text115");
      CancelBtn1.Content = languageProvider.GetText("Text20");

      GoodAndBadValuesLbl.Content = languageProvider.GetText("Text268");

      Darstellung.Header = languageProvider.GetText("Text185");
      TrefferUndHalteraum.Content = languageProvider.GetText("Text125");
      HitColor.Content = languageProvider.GetText("Text123");

      MomentSchussLabel.Content = languageProvider.GetText("Text85");
      this.MomentSchussLabel.ToolTip = languageProvider.GetText("Text187");

      DrehhilfeLabel.Content = languageProvider.GetText("Text46");
      DiopterType.Content = languageProvider.GetText("Text43");
      Klick_10er_Label.Content = languageProvider.GetText("Text15");
      Klick_15er_Label.Content = languageProvider.GetText("Text16");
      Klick_20er_Label.Content = languageProvider.GetText("Text18");
      Berechnung.Content = languageProvider.GetText("Text27");

      PerShot.Content = languageProvider.GetText("Text72");
      PerShotGroup.Content = languageProvider.GetText("Text49");
      LineConfig.Content = languageProvider.GetText("Text76");
      MittlereGerade.Content = languageProvider.GetText("Text84");
      SagLine.Content = languageProvider.GetText("Text48");
      FindSagLine.Content = languageProvider.GetText("Text135");
      BeforeShot1.Content = languageProvider.GetText("Text134");
      BeforeShot2.Content = languageProvider.GetText("Text134");
      AfteShot.Content = languageProvider.GetText("Text87");

      PerShot.Content = languageProvider.GetText("Text72");
      PerShot.Content = languageProvider.GetText("Text72");
      SaveBtn2.Content = languageProvider.GetText("Text115");
      CancelBtn2.Content = languageProvider.GetText("Text20");

      LineThicknessLbl.Content = languageProvider.GetText("Text269");
      CommonColorLbl.Content = languageProvider.GetText("Text270");
      Common.Header = languageProvider.GetText("Text188");
      RepeateShot.Content = languageProvider.GetText("Text24");
      SleepRepeateTime.Content = languageProvider.GetText("Text96");

      SaveBtn3.Content = languageProvider.GetText("Text115");
      CancelBtn3.Content = languageProvider.GetText("Text20");

      Special.Header = languageProvider.GetText("Text353");
      lPlaySound.Content = languageProvider.GetText("Text352");
      lFrequenceStep.Content = languageProvider.GetText("Text354");

      SaveBtn4.Content = languageProvider.GetText("Text115");
      CancelBtn4.Content = languageProvider.GetText("Text20");
    }

    /// <summary>
    /// Builds the seven colour pickers in code, each with the shared palettes, localized palette
    /// headers and the common change handler. They get identical width, padding and margin and
    /// differ only in the panel they are added to.
    /// </summary>
    private void InitColors()
    {
      LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;

      // mConfig is still null here because Window_Loaded has not run yet, so no picker event
      // raised during construction may reach UpdateConfig.
      IgnoreUpdateData = true;

      this.mStandardColors.Add(new ColorItem(Colors.Yellow, "Gelb"));
      this.mStandardColors.Add(new ColorItem(Colors.YellowGreen, "GelbGrün"));
      this.mStandardColors.Add(new ColorItem(Colors.Orange, "Orange"));
      this.mStandardColors.Add(new ColorItem(Colors.Red, "Rot"));
      // Hellgrün is built from ARGB values as full-alpha pure green.
      this.mStandardColors.Add(new ColorItem(Color.FromArgb(255, 0, 255, 0), "Hellgrün"));
      this.mStandardColors.Add(new ColorItem(Colors.Green, "Grün"));
      this.mStandardColors.Add(new ColorItem(Colors.LightBlue, "Hellblau"));
      this.mStandardColors.Add(new ColorItem(Colors.Blue, "Blau"));
      this.mStandardColors.Add(new ColorItem(Colors.BlueViolet, "Blau"));

      mCommonColor = new ColorPicker();
      mCommonColor.Width = 60;
      mCommonColor.Padding = new Thickness(0);
      mCommonColor.StandardColors = this.mStandardColors;
      mCommonColor.AvailableColors = this.mCustomerColors;
      mCommonColor.AvailableColorsHeader = languageProvider.GetText("Text189");
      mCommonColor.StandardColorsHeader = languageProvider.GetText("Text190");
      // All pickers share one handler, and UpdateConfig rereads every picker, so a change in any
      // single picker rewrites all seven colour properties of the live configuration.
      this.mCommonColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(this.mColorPicker_SelectedColorChanged);
      mCommonColor.Margin = new Thickness(10, 5, 0, 0);
      CommonColor.Children.Add(mCommonColor);

      mPhase1GeradeColor = new ColorPicker();
      mPhase1GeradeColor.Width = 60;
      mPhase1GeradeColor.Padding = new Thickness(0);
      mPhase1GeradeColor.StandardColors = this.mStandardColors;
      mPhase1GeradeColor.AvailableColors = this.mCustomerColors;
      mPhase1GeradeColor.AvailableColorsHeader = languageProvider.GetText("Text189");
      mPhase1GeradeColor.StandardColorsHeader = languageProvider.GetText("Text190");
      this.mPhase1GeradeColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(this.mColorPicker_SelectedColorChanged);
      mPhase1GeradeColor.Margin = new Thickness(10, 5, 0, 0);
      Phase1GeradeColor.Children.Add(mPhase1GeradeColor);

      mDeepPointColor = new ColorPicker();
      mDeepPointColor.Width = 60;
      mDeepPointColor.Padding = new Thickness(0);
      mDeepPointColor.StandardColors = this.mStandardColors;
      mDeepPointColor.AvailableColors = this.mCustomerColors;
      mDeepPointColor.AvailableColorsHeader = languageProvider.GetText("Text189");
      mDeepPointColor.StandardColorsHeader = languageProvider.GetText("Text190");
      this.mDeepPointColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(this.mColorPicker_SelectedColorChanged);
      mDeepPointColor.Margin = new Thickness(10, 5, 0, 0);
      DeepPointColor.Children.Add(mDeepPointColor);

      mDeepPointLineColor = new ColorPicker();
      mDeepPointLineColor.Width = 60;
      mDeepPointLineColor.Padding = new Thickness(0);
      mDeepPointLineColor.StandardColors = this.mStandardColors;
      mDeepPointLineColor.AvailableColors = this.mCustomerColors;
      mDeepPointLineColor.AvailableColorsHeader = languageProvider.GetText("Text189");
      mDeepPointLineColor.StandardColorsHeader = languageProvider.GetText("Text190");
      this.mDeepPointLineColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(this.mColorPicker_SelectedColorChanged);
      mDeepPointLineColor.Margin = new Thickness(10, 5, 0, 0);
      DeepPointLineColor.Children.Add(mDeepPointLineColor);

      mSecondsBeforShotColor = new ColorPicker();
      mSecondsBeforShotColor.Width = 60;
      mSecondsBeforShotColor.Padding = new Thickness(0);
      mSecondsBeforShotColor.StandardColors = this.mStandardColors;
      mSecondsBeforShotColor.AvailableColors = this.mCustomerColors;
      mSecondsBeforShotColor.AvailableColorsHeader = languageProvider.GetText("Text189");
      mSecondsBeforShotColor.StandardColorsHeader = languageProvider.GetText("Text190");
      this.mSecondsBeforShotColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(this.mColorPicker_SelectedColorChanged);
      mSecondsBeforShotColor.Margin = new Thickness(10, 5, 0, 0);
      SecondBeforShotColor.Children.Add(mSecondsBeforShotColor);

      mMillisecondsBeforShotColor = new ColorPicker();
      mMillisecondsBeforShotColor.Width = 60;
      mMillisecondsBeforShotColor.Padding = new Thickness(0);
      mMillisecondsBeforShotColor.StandardColors = this.mStandardColors;
      mMillisecondsBeforShotColor.AvailableColors = this.mCustomerColors;
      mMillisecondsBeforShotColor.AvailableColorsHeader = languageProvider.GetText("Text189");
      mMillisecondsBeforShotColor.StandardColorsHeader = languageProvider.GetText("Text190");
      this.mMillisecondsBeforShotColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(this.mColorPicker_SelectedColorChanged);
      mMillisecondsBeforShotColor.Margin = new Thickness(10, 5, 0, 0);
      MillisecondsBeforeShotColor.Children.Add(mMillisecondsBeforShotColor);

      mSecondsAfterShotColor = new ColorPicker();
      mSecondsAfterShotColor.Width = 60;
      mSecondsAfterShotColor.Padding = new Thickness(0);
      mSecondsAfterShotColor.StandardColors = this.mStandardColors;
      mSecondsAfterShotColor.AvailableColors = this.mCustomerColors;
      mSecondsAfterShotColor.AvailableColorsHeader = languageProvider.GetText("Text189");
      mSecondsAfterShotColor.StandardColorsHeader = languageProvider.GetText("Text190");
      this.mSecondsAfterShotColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(this.mColorPicker_SelectedColorChanged);
      mSecondsAfterShotColor.Margin = new Thickness(10, 5, 0, 0);
      SecondsAfterShotColor.Children.Add(mSecondsAfterShotColor);

      IgnoreUpdateData = false;
    }

    /// <summary>
    /// Writes a picked colour into the live configuration immediately, except while
    /// IgnoreUpdateData marks initialization.
    /// </summary>
    private void mColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
    {
      if (IgnoreUpdateData)
      {
        return;
      }

      this.UpdateConfig();
    }

    /// <summary>
    /// Controls are copied into mConfig first, then that object is set as ActualConfig and saved by
    /// the provider. Because mConfig already is the live ActualConfig, the assignment hands back
    /// the same object. DialogResult is set to true only here, while Cancel closes without setting
    /// it, so a ShowDialog caller can tell the two apart.
    /// </summary>
    private void Button_Config_Save(object sender, RoutedEventArgs e)
    {
      UpdateConfig();
      ProviderFactory.Instance.ConfigurationProvider.ActualConfig = mConfig;
      ProviderFactory.Instance.ConfigurationProvider.Save();

      DialogResult = true;
      Close();
    }

    private void Button_Config_Cancel(object sender, RoutedEventArgs e)
    {
      // The settings and scripts go back to the copy taken when the dialog opened. The other lists
      // and the diary stay the objects that other views hold.
      foreach (PropertyInfo property in typeof(Configuration).GetProperties().Where(n => n.CanWrite && (n.PropertyType.IsValueType || n.PropertyType == typeof(string) || n.Name.StartsWith("Ruby"))))
      {
        // Each selected property takes the copy's value. For RubyScripts and RubyAutoRunScripts
        // this assigns the copy's list objects themselves, so a chart script added during editing
        // is gone again. For example, if RubyScripts held 2 entries at load and the user added
        // one, it holds the 2 loaded entries again after Cancel.
        property.SetValue(mConfig, property.GetValue(mSavedConfig));
      }
      Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The dialog edits the live ActualConfig object directly, which the views keep a reference
      // to, so changes written by UpdateConfig during editing (colour, debug or sound toggles) and
      // script changes reach it at once. The copy taken here, as the file is written and read, lets
      // Cancel put the opening values back.
      mConfig = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
      // The serializer round trip gives mSavedConfig new instances for every list and nested
      // object the serializer writes, so edits to the live object's lists do not show up in the
      // copy.
      var serializer = GALVATRA.ShotAnalyzer.Core.Serializer.CreateDefaultXmlSerializer(typeof(Configuration));
      var xml = new StringWriter();
      serializer.Serialize(xml, mConfig);
      mSavedConfig = (Configuration)serializer.Deserialize(new StringReader(xml.ToString()));
      // InitTabItems reads mConfig, so it can only run after the assignment above; that is why the
      // controls are filled on Loaded and not in the constructor.
      InitTabItems();
    }

    /// <summary>
    /// Copies the configuration into the controls. Setting IsChecked raises Checked or Unchecked
    /// whenever the value changes, so handlers on the boxes run while the form is being filled.
    /// Debug_OnChecked and PlaySound_OnUnchecked call UpdateConfig without checking
    /// IgnoreUpdateData.
    /// </summary>
    private void InitTabItems()
    {
      Momentanschuss.IsChecked = mConfig.MomentanSchuss;
      Trefferfarbe.IsChecked = mConfig.Trefferfarbe;
      Schusswiederholung.IsChecked = mConfig.AllgemeinAutoReplay;
      Drehhilfe.IsChecked = mConfig.Diopter;
      Klick_10er.IsChecked = mConfig.Klick10er;
      Klick_15er.IsChecked = mConfig.Klick15er;
      Klick_20er.IsChecked = mConfig.Klick20er;
      ProSchuss.IsChecked = mConfig.ProSchuss;
      ProTrefferbild.IsChecked = mConfig.ProTrefferbild;
      Phase1Speed.IsChecked = mConfig.Phase1Speed;
      Phase1Winkel.IsChecked = mConfig.Phase1Winkel;
      Phase1Pendelwert.IsChecked = mConfig.Phase1Pendelwert;

      Phase2Area.IsChecked = mConfig.Phase2Area;
      Phase2Area200.IsChecked = mConfig.Phase2Area200;
      Phase2Speed.IsChecked = mConfig.Phase2Speed;
      Phase2SD.IsChecked = mConfig.Phase2SD;
      Phase2DeepPoint.IsChecked = mConfig.Phase2DeepPoint;
      Phase2DW.IsChecked = mConfig.Phase2DW;

      Phase3Area.IsChecked = mConfig.Phase3Area;
      Phase3SD.IsChecked = mConfig.Phase3SD;



      Trefferanzeige.IsChecked = mConfig.Trefferanzeige;
      Phase1Gerade.IsChecked = mConfig.Phase1Gerade;

      // Numbers are written with ToString() in the current culture and read back by UpdateConfig
      // with int.Parse, also in the current culture; only FrequenceStep uses the invariant culture
      // here.
      ReplayDelay.Text = mConfig.ReplayDelay.ToString();

      ShotRhytmusColumn.IsChecked = mConfig.ShotRhytmusColumn;
      GoodAndBadValues.IsChecked = mConfig.HighLightGoodAndBadValues;

      DeepPointBeforeShot.Text = mConfig.DeepPointBeforeShot.ToString();
      SecondsBeforeShot.Text = mConfig.SecondsBeforeShot.ToString();
      MillisecondsBeforeShot.Text = mConfig.MillisecondsBeforeShot.ToString();
      SecondsAfterShotMin.Text = mConfig.SecondsAfterShotMin.ToString();
      SecondsAfterShotMax.Text = mConfig.SecondsAfterShotMax.ToString();

      // Without the flag, the first picker assignment would run UpdateConfig while LineThickness,
      // the GALVATRA boxes, Debug and FrequenceStep still hold their initial contents. Those
      // contents would overwrite the stored values; for example, the server name would become
      // whatever the unfilled server box holds. UpdateConfig would also read SelectedColor.Value
      // on pickers that have no colour yet.
      IgnoreUpdateData = true;
      mCommonColor.SelectedColor = mConfig.BaseBeforShotLineColor.ToWPFColor();
      mPhase1GeradeColor.SelectedColor = mConfig.Phase1GeradeColor.ToWPFColor();
      mDeepPointColor.SelectedColor = mConfig.DeepPointColor.ToWPFColor();
      mDeepPointLineColor.SelectedColor = mConfig.DeepPointLineColor.ToWPFColor();
      mSecondsBeforShotColor.SelectedColor = mConfig.SecondsBeforShotColor.ToWPFColor();
      mMillisecondsBeforShotColor.SelectedColor = mConfig.MillisecondsBeforShotColor.ToWPFColor();
      mSecondsAfterShotColor.SelectedColor = mConfig.SecondsAfterShotColor.ToWPFColor();

      LineThickness.Text = mConfig.LineThickness.ToString();

      GALVATRACompServer.Text = mConfig.GALVATRACompetitionServer;
      GALVATRACompLaneNbr.Text = mConfig.GALVATRACompetitionLaneNbr;
      GALVATRACompetitionSet.IsChecked = mConfig.GALVATRACompetitionSet;
      GALVATRACompPort.Text = mConfig.GALVATRACompetitionPort;

      Debug.IsChecked = mConfig.Debug;

      FrequenceStep.Text = mConfig.FrequenceStep.ToString(CultureInfo.InvariantCulture);
      PlaySound.IsChecked = mConfig.GenerateSound;

      // The Special tab is hidden and the sound box is cleared whatever GenerateSound held, which
      // replaces the value just loaded. If the box was checked, PlaySound_OnUnchecked then runs
      // and writes GenerateSound false into the live configuration.
      Special.Visibility = Visibility.Hidden;
      PlaySound.IsChecked = false;

      IgnoreUpdateData = false;

      // Scripts are shown last; UpdateScripts reads mConfig and rebuilds the script grid.
      UpdateScripts();
    }

    /// <summary>
    /// Shows the Start, Match, Stop and Close auto-run scripts in their boxes, with the display
    /// text from the script's ToString and the full path in Tag. A box is only written when a
    /// script of that type exists and has a file, so when none exists the box keeps whatever it
    /// held before.
    /// </summary>
    private void UpdateScripts()
    {
      RubyScript script = mConfig.RubyAutoRunScripts.FirstOrDefault(n => n.ScriptType == RubyScriptTyp.Start);
      if ((script != null) && !string.IsNullOrEmpty(script.ScriptFile))
      {
        StartScriptFile.Text = script.ToString();
        StartScriptFile.Tag = script.ScriptFile;
      }
      script = mConfig.RubyAutoRunScripts.FirstOrDefault(n => n.ScriptType == RubyScriptTyp.Match);
      if ((script != null) && !string.IsNullOrEmpty(script.ScriptFile))
      {
        MatchScriptFile.Text = script.ToString();
        MatchScriptFile.Tag = script.ScriptFile;
      }
      script = mConfig.RubyAutoRunScripts.FirstOrDefault(n => n.ScriptType == RubyScriptTyp.Stop);
      if ((script != null) && !string.IsNullOrEmpty(script.ScriptFile))
      {
        StopScriptFile.Text = script.ToString();
        StopScriptFile.Tag = script.ScriptFile;
      }
      script = mConfig.RubyAutoRunScripts.FirstOrDefault(n => n.ScriptType == RubyScriptTyp.Close);
      if ((script != null) && !string.IsNullOrEmpty(script.ScriptFile))
      {
        CloseScriptFile.Text = script.ToString();
        CloseScriptFile.Tag = script.ScriptFile;
      }

      // Suggests one past the highest chart number in use, not the first gap: numbers 2 and 5 give
      // 6, and an empty list gives 1.
      ChartNumber.Text = "1";
      if (mConfig.RubyScripts.Count > 0)
      {
        ChartNumber.Text = (mConfig.RubyScripts.Max(n => n.Number) + 1).ToString(CultureInfo.InvariantCulture);
      }

      // The grid is cleared and rebuilt on every call so that added or deleted scripts leave no
      // stale rows. It gets one auto-sized row per script, a label column and a delete-button
      // column.
      ScriptConfig.Children.Clear();
      this.ScriptConfig.RowDefinitions.Clear();
      this.ScriptConfig.ColumnDefinitions.Clear();

      ScriptConfig.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });
      ScriptConfig.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) });

      for (int i = 0; i < mConfig.RubyScripts.Count; i++)
      {
        ScriptConfig.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Auto) });
      }


      int row = 0;
      // Rows follow ascending Number, whatever order the list holds.
      foreach (var item in mConfig.RubyScripts.OrderBy(n => n.Number))
      {
        Label lbl = new Label();
        lbl.Content = item.ToString();
        lbl.Padding = new Thickness(0);
        lbl.Margin = new Thickness(2);
        lbl.Foreground = Brushes.White;
        ScriptConfig.Children.Add(lbl);
        Grid.SetColumn(lbl, 0);
        Grid.SetRow(lbl, row);

        Button button = new Button();
        button.Content = "X";
        button.Width = 20;
        button.Height = 20;
        button.FontSize = 12;
        button.Margin = new Thickness(5, 1, 1, 1);
        button.Foreground = Brushes.White;
        button.Background = new SolidColorBrush(Color.FromArgb(170, 132, 34, 49));
        button.BorderBrush = new SolidColorBrush(Color.FromArgb(149, 255, 255, 255));
        // The button carries the script object itself, so DeleteScript removes that exact instance
        // by reference.
        button.Tag = item;
        button.Click += DeleteScript;
        // FindResource throws when no resource with this key is in scope; the as cast yields null
        // only when the resource found is not a Style.
        button.Style = this.FindResource("RoundedButton") as Style;
        ScriptConfig.Children.Add(button);
        Grid.SetColumn(button, 1);
        Grid.SetRow(button, row);

        row++;
      }
    }

    /// <summary>
    /// Removes the chart script tagged on the clicked button from the live list, then redraws the
    /// grid, which also recomputes the suggested number.
    /// </summary>
    private void DeleteScript(object sender, RoutedEventArgs e)
    {
      Button btn = sender as Button;
      if (btn == null)
      {
        return;
      }

      this.mConfig.RubyScripts.Remove((RubyChartScript)btn.Tag);
      this.UpdateScripts();
    }

    /// <summary>
    /// Copies every control back into the live configuration. Check boxes are read through
    /// IsChecked.Value and pickers through SelectedColor.Value, so each must hold a value. Numeric
    /// boxes go through int.Parse, which throws on text that is not a whole number within int
    /// range; an empty box stores 0.
    /// </summary>
    private void UpdateConfig()
    {
      this.mConfig.Trefferanzeige = Trefferanzeige.IsChecked.Value;
      // No control here is tied to AllgemeinTrefferKreis; every call resets it to false.
      this.mConfig.AllgemeinTrefferKreis = false;
      this.mConfig.MomentanSchuss = Momentanschuss.IsChecked.Value;
      this.mConfig.Trefferfarbe = Trefferfarbe.IsChecked.Value;
      this.mConfig.AllgemeinAutoReplay = Schusswiederholung.IsChecked.Value;
      this.mConfig.Diopter = Drehhilfe.IsChecked.Value;
      this.mConfig.Klick10er = Klick_10er.IsChecked.Value;
      this.mConfig.Klick15er = Klick_15er.IsChecked.Value;
      this.mConfig.Klick20er = Klick_20er.IsChecked.Value;
      this.mConfig.ProSchuss = ProSchuss.IsChecked.Value;
      this.mConfig.ProTrefferbild = ProTrefferbild.IsChecked.Value;
      this.mConfig.Phase1Speed = Phase1Speed.IsChecked.Value;
      this.mConfig.Phase1Winkel = Phase1Winkel.IsChecked.Value;
      this.mConfig.Phase1Pendelwert = Phase1Pendelwert.IsChecked.Value;
      this.mConfig.Phase1Gerade = Phase1Gerade.IsChecked.Value;

      this.mConfig.Phase2Area = Phase2Area.IsChecked.Value;
      this.mConfig.Phase2Area200 = Phase2Area200.IsChecked.Value;
      this.mConfig.Phase2Speed = Phase2Speed.IsChecked.Value;
      this.mConfig.Phase2SD = Phase2SD.IsChecked.Value;
      this.mConfig.Phase2DeepPoint = Phase2DeepPoint.IsChecked.Value;
      this.mConfig.Phase2DW = Phase2DW.IsChecked.Value;

      this.mConfig.Phase3Area = Phase3Area.IsChecked.Value;
      this.mConfig.Phase3SD = Phase3SD.IsChecked.Value;

      this.mConfig.HighLightGoodAndBadValues = GoodAndBadValues.IsChecked.Value;
      this.mConfig.ShotRhytmusColumn = ShotRhytmusColumn.IsChecked.Value;

      if (!string.IsNullOrEmpty(ReplayDelay.Text))
      {
        this.mConfig.ReplayDelay = int.Parse(ReplayDelay.Text);
      }
      else
      {
        mConfig.ReplayDelay = 0;
      }

      if (!string.IsNullOrEmpty(DeepPointBeforeShot.Text))
      {
        this.mConfig.DeepPointBeforeShot = int.Parse(DeepPointBeforeShot.Text);
      }
      else
      {
        mConfig.DeepPointBeforeShot = 0;
      }

      if (!string.IsNullOrEmpty(SecondsBeforeShot.Text))
      {
        this.mConfig.SecondsBeforeShot = int.Parse(SecondsBeforeShot.Text);
      }
      else
      {
        mConfig.SecondsBeforeShot = 0;
      }

      if (!string.IsNullOrEmpty(MillisecondsBeforeShot.Text))
      {
        this.mConfig.MillisecondsBeforeShot = int.Parse(MillisecondsBeforeShot.Text);
      }
      else
      {
        mConfig.MillisecondsBeforeShot = 0;
      }

      if (!string.IsNullOrEmpty(SecondsAfterShotMin.Text))
      {
        this.mConfig.SecondsAfterShotMin = int.Parse(SecondsAfterShotMin.Text);
      }
      else
      {
        mConfig.SecondsAfterShotMin = 0;
      }

      if (!string.IsNullOrEmpty(SecondsAfterShotMax.Text))
      {
        this.mConfig.SecondsAfterShotMax = int.Parse(SecondsAfterShotMax.Text);
      }
      else
      {
        mConfig.SecondsAfterShotMax = 0;
      }

      mConfig.BaseBeforShotLineColor = mCommonColor.SelectedColor.Value.ToDrawColor();
      mConfig.Phase1GeradeColor = mPhase1GeradeColor.SelectedColor.Value.ToDrawColor();
      mConfig.DeepPointColor = mDeepPointColor.SelectedColor.Value.ToDrawColor();
      mConfig.DeepPointLineColor = mDeepPointLineColor.SelectedColor.Value.ToDrawColor();
      mConfig.SecondsBeforShotColor = mSecondsBeforShotColor.SelectedColor.Value.ToDrawColor();
      mConfig.MillisecondsBeforShotColor = mMillisecondsBeforShotColor.SelectedColor.Value.ToDrawColor();
      mConfig.SecondsAfterShotColor = mSecondsAfterShotColor.SelectedColor.Value.ToDrawColor();

      this.mConfig.GALVATRACompetitionServer = GALVATRACompServer.Text;
      this.mConfig.GALVATRACompetitionPort = GALVATRACompPort.Text;
      this.mConfig.GALVATRACompetitionLaneNbr = GALVATRACompLaneNbr.Text;
      // The GALVATRA texts are stored whether or not their boxes are enabled; unchecking the
      // competition box only stops editing them. Reading HasValue first makes an indeterminate box
      // count as false.
      this.mConfig.GALVATRACompetitionSet = GALVATRACompetitionSet.IsChecked.HasValue && GALVATRACompetitionSet.IsChecked.Value;

      // An empty LineThickness keeps the stored thickness; 0 would draw the lines with no width.
      if (!string.IsNullOrEmpty(LineThickness.Text))
      {
        this.mConfig.LineThickness = int.Parse(LineThickness.Text);
      }

      // Debug uses the same rule, where an indeterminate box counts as false.
      this.mConfig.Debug = Debug.IsChecked.HasValue && Debug.IsChecked.Value;

      this.mConfig.GenerateSound = PlaySound.IsChecked.HasValue && PlaySound.IsChecked.Value;
      // Empty or unparsable FrequenceStep text falls back to 50. Unlike the other numbers this one
      // goes through TryParse, so bad text never throws: "abc" stores 50 and "120" stores 120.
      if (string.IsNullOrEmpty(FrequenceStep.Text))
      {
        mConfig.FrequenceStep = 50;
      }
      else
      {
        int nbr = 50;
        mConfig.FrequenceStep = int.TryParse(FrequenceStep.Text, out nbr) ? nbr : 50;
      }
    }

    /// <summary>
    /// Rejects keystrokes that would take ReplayDelay outside 1 to 60. A true result marks the
    /// input handled, which cancels it.
    /// </summary>
    private void ReplayDelay_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = CheckTextAndIntervall(e, sender as TextBox, 1, 60);
    }

    /// <summary>
    /// The delay box is editable only while automatic replay is checked.
    /// </summary>
    private void Schusswiederholung_Checked(object sender, RoutedEventArgs e)
    {
      ReplayDelay.IsEnabled = true;
    }

    private void Schusswiederholung_Unchecked(object sender, RoutedEventArgs e)
    {
      ReplayDelay.IsEnabled = false;
    }

    /// <summary>
    /// Returns true when the typed text should be rejected. A non-numeric character is always
    /// rejected. Otherwise it removes the selection from the box text, appends the typed text at
    /// the end, and rejects the result when it parses outside min to max. With 1 to 60, "6" then
    /// "1" gives 61 and is rejected; "0" into an empty box gives 0 and is rejected; with "45" fully
    /// selected, typing "7" gives 7 and is accepted.
    /// </summary>
    private bool CheckTextAndIntervall(TextCompositionEventArgs e, TextBox textBox, int min, int max)
    {
      bool handled = false;
      int actualValue;
      if (!Int32.TryParse(e.Text, out actualValue))
      {
        handled = true;
      }

      string replayDelayTxt = textBox.Text;

      // SelectionLength is never negative, so the removal always runs; with no selection it
      // removes nothing.
      if (textBox.SelectionLength >= 0)
      {
        replayDelayTxt = replayDelayTxt.Remove(textBox.SelectionStart, textBox.SelectionLength);
      }

      // This tests the event's own flag, not the local result, so the range test also runs after a
      // non-digit was rejected; it can only add a rejection, never undo one.
      if (!e.Handled)
      {
        // The candidate puts the new text at the end, not at the caret: with "15" and the caret
        // before the 1, typing 9 is checked as 159. A candidate that does not parse, such as one
        // beyond int range, is not rejected here.
        if (Int32.TryParse(replayDelayTxt + e.Text, out actualValue))
        {
          if (actualValue < min)
          {
            handled = true;
          }
          else if (actualValue > max)
          {
            handled = true;
          }
        }
      }

      return handled;
    }

    /// <summary>
    /// Cleans text that reaches the box without PreviewTextInput, such as pasted text, keeping only
    /// digits and control characters, so "1a2" becomes "12". The caret goes back to its old index,
    /// clamped to the new length.
    /// </summary>
    private void textBoxNumeric_TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox tt = sender as TextBox;
      int oldSelected = tt.SelectionStart;

      string txt = string.Empty;
      foreach (var item in tt.Text.ToCharArray())
      {
        if (char.IsDigit(item) || char.IsControl(item))
        {
          txt += item;
        }
      }

      tt.Text = txt;
      tt.SelectionStart = (oldSelected <= tt.Text.Length) ? oldSelected : tt.Text.Length;
    }

    /// <summary>
    /// Keystrokes for line thickness are limited to 1 to 600.
    /// </summary>
    private void LineThickness_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = CheckTextAndIntervall(e, sender as TextBox, 1, 600);
    }

    /// <summary>
    /// The server, lane and port boxes are editable only while the competition box is checked.
    /// </summary>
    private void GALVATRACompetitionSet_OnChecked(object sender, RoutedEventArgs e)
    {
      this.GALVATRACompLaneNbr.IsEnabled = true;
      this.GALVATRACompServer.IsEnabled = true;
      this.GALVATRACompPort.IsEnabled = true;
    }

    private void GALVATRACompetitionSet_OnUnchecked(object sender, RoutedEventArgs e)
    {
      this.GALVATRACompLaneNbr.IsEnabled = false;
      this.GALVATRACompServer.IsEnabled = false;
      this.GALVATRACompPort.IsEnabled = false;
    }

    /// <summary>
    /// A Debug change goes into the live configuration as soon as the box changes, not only on
    /// Save.
    /// </summary>
    private void Debug_OnChecked(object sender, RoutedEventArgs e)
    {
      UpdateConfig();
    }

    private void Debug_OnUnchecked(object sender, RoutedEventArgs e)
    {
      UpdateConfig();
    }

    /// <summary>
    /// Keystrokes are limited to 1 to 20000 through CheckTextAndIntervall.
    /// </summary>
    private void PlaySound_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = CheckTextAndIntervall(e, sender as TextBox, 1, 20000);
    }

    /// <summary>
    /// Enables the step box and writes GenerateSound, together with every other control, into the
    /// live configuration at once.
    /// </summary>
    private void PlaySound_OnChecked(object sender, RoutedEventArgs e)
    {
      this.FrequenceStep.IsEnabled = true;
      this.UpdateConfig();
    }

    private void PlaySound_OnUnchecked(object sender, RoutedEventArgs e)
    {
      this.FrequenceStep.IsEnabled = false;
      this.UpdateConfig();
    }

    /// <summary>
    /// Lets the user pick a .rb file for a new chart script, starting in Uni\Ruby under the
    /// executable's folder. The box shows only the file name, and the full path goes into Tag for
    /// Add_Script_OnClick. Cancelling the file dialog leaves both unchanged.
    /// </summary>
    private void Scripte_OnClick(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
      dlg.Filter = "Files (*.rb)|*.rb";
      string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      path = System.IO.Path.Combine(path, "Uni\\Ruby\\");
      dlg.InitialDirectory = path;
      if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        ScriptFile.Text = System.IO.Path.GetFileName(dlg.FileName);
        ScriptFile.Tag = dlg.FileName;
      }
    }

    /// <summary>
    /// Adds a chart script only while fewer than 8 exist, and only when the number box is not
    /// empty, no script already uses that number and a file has been chosen.
    /// </summary>
    private void Add_Script_OnClick(object sender, RoutedEventArgs e)
    {
      if (mConfig.RubyScripts.Count >= 8)
      {
        return;
      }

      int number = 1;
      // TryParse sets number to 0 when the text is not a number, so such text adds a script
      // numbered 0 if no script has that number yet.
      int.TryParse(this.ChartNumber.Text, out number);
      if (!string.IsNullOrEmpty(ChartNumber.Text) && mConfig.RubyScripts.All(n => n.Number != number) && !string.IsNullOrEmpty(ScriptFile.Text))
      {
        var script = new RubyChartScript();
        script.Number = number;
        script.ScriptFile = (string)ScriptFile.Tag;
        mConfig.RubyScripts.Add(script);
        // Only Text is cleared and Tag keeps the old path, but the empty Text blocks another add
        // until a new file is picked, which also replaces Tag.
        ScriptFile.Text = string.Empty;

        // Redraws the grid and moves the suggested number past the new highest.
        this.UpdateScripts();
      }
    }

    /// <summary>
    /// Unlike a chart script, an auto-run script goes into the live configuration as soon as its
    /// file is picked, with no separate add step.
    /// </summary>
    private void BrowseStartScript_OnClick(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
      dlg.Filter = "Files (*.rb)|*.rb";
      string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      path = System.IO.Path.Combine(path, "Uni\\Ruby\\");
      dlg.InitialDirectory = path;
      if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        StartScriptFile.Text = System.IO.Path.GetFileName(dlg.FileName);
        StartScriptFile.Tag = dlg.FileName;
        AddAutoRunScript(dlg, RubyScriptTyp.Start);
      }
    }

    /// <summary>
    /// Same flow as the start script, for the Match type.
    /// </summary>
    private void BrowseMatchScript_OnClick(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
      dlg.Filter = "Files (*.rb)|*.rb";
      string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      path = System.IO.Path.Combine(path, "Uni\\Ruby\\");
      dlg.InitialDirectory = path;
      if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        MatchScriptFile.Text = System.IO.Path.GetFileName(dlg.FileName);
        MatchScriptFile.Tag = dlg.FileName;
        AddAutoRunScript(dlg, RubyScriptTyp.Match);
      }
    }

    /// <summary>
    /// Keeps one auto-run entry per type through this path: an existing entry of that type gets the
    /// new path, otherwise a new entry is added. If the list already holds several entries of the
    /// type, only the first is updated.
    /// </summary>
    private void AddAutoRunScript(System.Windows.Forms.OpenFileDialog dlg, RubyScriptTyp type)
    {
      RubyScript script = mConfig.RubyAutoRunScripts.FirstOrDefault(n => n.ScriptType == type);
      if (script != null)
      {
        script.ScriptFile = dlg.FileName;
        return;
      }

      script = new RubyScript();
      script.ScriptType = type;
      script.ScriptFile = dlg.FileName;
      mConfig.RubyAutoRunScripts.Add(script);
    }

    /// <summary>
    /// Same flow as the start script, for the Stop type.
    /// </summary>
    private void BrowseStopScript_OnClick(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
      dlg.Filter = "Files (*.rb)|*.rb";
      string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      path = System.IO.Path.Combine(path, "Uni\\Ruby\\");
      dlg.InitialDirectory = path;
      if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        StopScriptFile.Text = System.IO.Path.GetFileName(dlg.FileName);
        StopScriptFile.Tag = dlg.FileName;
        AddAutoRunScript(dlg, RubyScriptTyp.Stop);
      }
    }

    /// <summary>
    /// Same flow as the start script, for the Close type.
    /// </summary>
    private void BrowseCloseScript_OnClick(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
      dlg.Filter = "Files (*.rb)|*.rb";
      string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      path = System.IO.Path.Combine(path, "Uni\\Ruby\\");
      dlg.InitialDirectory = path;
      if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        CloseScriptFile.Text = System.IO.Path.GetFileName(dlg.FileName);
        CloseScriptFile.Tag = dlg.FileName;
        AddAutoRunScript(dlg, RubyScriptTyp.Close);
      }
    }
  }
}
