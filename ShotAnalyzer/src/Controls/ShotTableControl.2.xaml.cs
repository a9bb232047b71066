/*
 * Shows the shots from the shot source provider as a table grouped into series of ten, with series
 * sum rows, block sum rows and header rows that split a practice block from a match block, and
 * draws the shots of the selected row on TargetImage. InitControl builds SerienTableRow objects
 * from ProviderFactory.Instance.ShotSourceProvider.Shots after InsertColumns has built the
 * GridView columns, whose cell templates come from CreateColumnTemplate and SetCellTrigger.
 * Selecting a row restarts a 500 ms timer. Its Elapsed handler runs UpdateView on the dispatcher,
 * which maps the table row back to a shot entry by subtracting header and sum rows, then hands the
 * matching series or block to TargetImage. Refresh and RefreshAfterAddShot trigger rebuilds, and
 * the SelectionChanged and CustomerKeyUp delegates pass events out. The direction images must be
 * loaded before any rebuild, and Dispose releases the timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Timers;
using ShotAnalyzer.BLL;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.Utilities;
using System.Reflection;
using ShotAnalyzer.Converter;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaktionslogik für ShotTableControl.xaml
    /// </summary>
    public partial class ShotTableControl : UserControl, IDisposable
    {
        /// <summary>
        /// Supplies localized header and tooltip texts by key through GetText. Both constructors
        /// assign it first, because InsertColumns, reached from the constructor, reads it.
        /// </summary>
        private readonly LanguageProvider langProvider;

        /// <summary>
        /// Takes target type, kaliber and configuration from the providers' current state.
        /// LoadDirectionImages has to run before Refresh, because InitControl picks an arrow image
        /// for every shot row and CalcSum reads slot 9 of the image array for every sum row.
        /// </summary>
        public ShotTableControl()
        {
            langProvider = ProviderFactory.Instance.LanguageProvider;
            InitializeComponent();
            TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            LoadDirectionImages();
            Refresh(true);
        }

        /// <summary>
        /// Uses the given target, kaliber and configuration and builds the table through
        /// InitControl directly, so the zoom step and TargetImage.ReInit done by Refresh are
        /// skipped. Which optional columns appear still follows the provider's ActualConfig inside
        /// InsertColumns; the Configuration passed here only feeds the numbers shown in some
        /// tooltips.
        /// </summary>
        public ShotTableControl(Target target, Kaliber kaliber, Configuration cfg)
        {
            langProvider = ProviderFactory.Instance.LanguageProvider;
            InitializeComponent();
            TargetType = target;
            Kaliber = kaliber;
            Configuration = cfg;
            LoadDirectionImages();
            InitControl(true);
        }

        public Target TargetType { get; set; }

        public Kaliber Kaliber { get; set; }

        public Configuration Configuration { get; set; }

        /// <summary>
        /// UpdateForSumRow and UpdateForGesamtSumRow fill this with the full trace lists of the
        /// shown shots, keyed by table row index. UpdateView clears it and leaves it empty when a
        /// single shot row is selected.
        /// </summary>
        public Dictionary<int, List<ElementTrace>> AllShots { get; set; }

        /// <summary>
        /// Invoked after the target image has been updated, with the selected SerienTableRow as
        /// sender and null event args. It is a public field, so any caller can assign or replace
        /// it.
        /// </summary>
        public SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Receives the table's key-up events through SerienTable_KeyUp, with this control as
        /// sender.
        /// </summary>
        public KeyEventHandler CustomerKeyUp;

        /// <summary>
        /// Holds ten images filled by LoadDirectionImages: slot 0 for a shot valued 10.9, slots 1
        /// to 8 for bearings 0, 45 and so on up to 315 degrees, and slot 9 for sum rows.
        /// DirectionImage depends on this order.
        /// </summary>
        private BitmapSource[] mDirectionImages;

        /// <summary>
        /// Debounce timer for table selection. InitControl recreates it whenever shots exist, and
        /// Dispose releases it. Its Elapsed event is raised off the UI thread.
        /// </summary>
        private Timer mSelectedTimer;

        /// <summary>
        /// Handles left clicks on text cells. On the second click of a double click it replays the
        /// Space key through ProcessInput, so a double click acts like pressing Space.
        /// </summary>
        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ProcessInput(Key.Space);
            }
        }

        /// <summary>
        /// Raises a KeyDown and then a KeyUp event on this control. It reuses one KeyEventArgs and
        /// only switches its RoutedEvent, so handlers see a complete press of the given key.
        /// </summary>
        internal void ProcessInput(Key key)
        {
            KeyEventArgs keyEventArgs = new KeyEventArgs(InputManager.Current.PrimaryKeyboardDevice, Keyboard.PrimaryDevice.ActiveSource, Environment.ProcessorCount, key);
            keyEventArgs.RoutedEvent = UIElement.KeyDownEvent;
            RaiseEvent(keyEventArgs);

            keyEventArgs.RoutedEvent = UIElement.KeyUpEvent;
            RaiseEvent(keyEventArgs);
        }

        /// <summary>
        /// Builds a cell DataTemplate in code. Without an image the tree is a DockPanel holding a
        /// Grid with tooltip and click handler, a Border with a right-aligned TextBlock bound to
        /// bindingpath, and a gripper Thumb; SetCellTrigger may add colour triggers. With hasImage
        /// the cell shows the row's Direction image next to a ContentPresenter bound to
        /// bindingpath2. That variant uses only toolTip2 and gets neither the click handler nor
        /// colour triggers.
        /// </summary>
        private DataTemplate CreateColumnTemplate(string bindingpath, string toolTip, bool hasImage = false, string bindingpath2 = null, string toolTip2 = null)
        {
            DataTemplate dt = new DataTemplate();
            if (!hasImage)
            {
                // erzeugt den DataTemplate des VisualTree 
                FrameworkElementFactory panelFactory = new FrameworkElementFactory(typeof(DockPanel));
                panelFactory.SetValue(DockPanel.LastChildFillProperty, true);

                FrameworkElementFactory gridFactory = new FrameworkElementFactory(typeof(Grid));
                gridFactory.SetValue(ToolTipProperty, toolTip);

                FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
                borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(0));
                borderFactory.SetValue(PaddingProperty, new Thickness(0));
                borderFactory.SetValue(ToolTipProperty, toolTip);

                FrameworkElementFactory textblockElementFactory = new FrameworkElementFactory(typeof(TextBlock));
                // Every text cell gets this same element name. SetCellTrigger uses textblock.Name
                // as the setter target, which is why it is called only after the name is set.
                textblockElementFactory.SetValue(NameProperty, "TextP2HR");
                textblockElementFactory.SetValue(TextBlock.TextProperty, new Binding(bindingpath));
                textblockElementFactory.SetValue(MarginProperty, new Thickness(0));
                textblockElementFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);

                //Set Trigger 
                borderFactory.AppendChild(textblockElementFactory);

                // Adds the triggers to the template itself, so they apply to every cell built from
                // it.
                SetCellTrigger(bindingpath, textblockElementFactory, dt);

                // The Thumb takes the gripper style through a resource reference, which is looked
                // up when the cell is created. The negative right margin pushes it 15 units past
                // the cell's right edge.
                FrameworkElementFactory thumbFactory = new FrameworkElementFactory(typeof(Thumb));
                thumbFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                thumbFactory.SetValue(MarginProperty, new Thickness(0, 0, -15, 0));
                thumbFactory.SetResourceReference(StyleProperty, "GridViewColumnHeaderGripper");
                gridFactory.AppendChild(borderFactory);
                gridFactory.AppendChild(thumbFactory);

                // The handler sits on the Grid, so a click anywhere in the cell reaches
                // OnDoubleClick.
                gridFactory.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnDoubleClick));

                panelFactory.AppendChild(gridFactory);

                dt.VisualTree = panelFactory;
            }
            else
            {
                // erzeugt den DataTemplate des VisualTree 
                FrameworkElementFactory panelFactory = new FrameworkElementFactory(typeof(DockPanel));
                panelFactory.SetValue(DockPanel.LastChildFillProperty, true);

                FrameworkElementFactory gridFactory = new FrameworkElementFactory(typeof(Grid));

                FrameworkElementFactory imageFactory = new FrameworkElementFactory(typeof(Image));
                // Bound to the fixed path Direction; the bindingpath argument is not used in this
                // branch.
                imageFactory.SetValue(Image.SourceProperty, new Binding("Direction"));
                // Fixed width of 12, so the arrow does not grow with the column.
                imageFactory.SetValue(WidthProperty, 12.0);

                FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
                borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(0));
                borderFactory.SetValue(PaddingProperty, new Thickness(0));
                borderFactory.SetValue(ToolTipProperty, toolTip2);

                // A ContentPresenter is used here instead of a TextBlock, so no colour trigger
                // applies to this second value.
                FrameworkElementFactory plainTextFactory = new FrameworkElementFactory(typeof(ContentPresenter));
                plainTextFactory.SetValue(MarginProperty, new Thickness(0));
                plainTextFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                plainTextFactory.SetValue(ContentPresenter.ContentProperty, new Binding(bindingpath2));

                borderFactory.AppendChild(plainTextFactory);

                FrameworkElementFactory thumbFactory = new FrameworkElementFactory(typeof(Thumb));
                thumbFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                thumbFactory.SetValue(MarginProperty, new Thickness(0, 0, -15, 0));
                thumbFactory.SetResourceReference(StyleProperty, "GridViewColumnHeaderGripper");

                gridFactory.AppendChild(imageFactory);
                gridFactory.AppendChild(borderFactory);
                gridFactory.AppendChild(thumbFactory);

                panelFactory.AppendChild(gridFactory);

                dt.VisualTree = gridFactory;
            }

            return dt;
        }

        /// <summary>
        /// Adds colour triggers only for paths of the form prefix_ValueStr, where prefix is
        /// everything before the first underscore. Example: P2HR200_ValueStr gives prefix P2HR200,
        /// so the cell watches P2HR200_Color and turns green at 1 and red at -1; any other value
        /// keeps the default foreground. Paths without an underscore, such as Nr or ShotValueStr,
        /// get no triggers.
        /// </summary>
        private static void SetCellTrigger(string bindingpath, FrameworkElementFactory textblock, DataTemplate dt)
        {
            if (bindingpath.IndexOf("_") == -1)
            {
                //No Trigger
                return;
            }

            string binding = bindingpath.Substring(0, bindingpath.IndexOf("_"));
            if (bindingpath == (binding + "_ValueStr"))
            {
                //Less
                DataTrigger trigger = new DataTrigger();
                trigger.Binding = new Binding(binding + "_Color");
                trigger.Value = 1;
                trigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Green, textblock.Name));
                dt.Triggers.Add(trigger);

                //More
                trigger = new DataTrigger();
                trigger.Binding = new Binding(binding + "_Color");
                trigger.Value = -1;
                trigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Red, textblock.Name));
                dt.Triggers.Add(trigger);
            }
        }

        /// <summary>
        /// Rebuilds the GridView columns, but only when the table view is a GridView and newcolumns
        /// is true; otherwise the existing columns stay, which RefreshAfterAddShot relies on. The
        /// first three columns, and RYTH when enabled, are added whenever the rebuild runs. The
        /// phase columns follow only if the checks on the shot source pass, and each depends on its
        /// own configuration flag. A width of NaN lets the GridView size a column to its content.
        /// </summary>
        private void InsertColumns(bool newcolumns = false)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Column choice reads the provider's ActualConfig, not this control's Configuration
            // property; that property is only used in the tooltip texts below.
            ShotAnalyzer.BE.Configuration config = ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            if (!(SerienTable.View is GridView gView))
            {
                return;
            }
            if (!newcolumns)
            {
                return;
            }
            // Clearing first makes the column order exactly the order of the Add calls below,
            // which the cell bindings do not depend on but the header layout does.
            gView.Columns.Clear();
            sw.Stop();
            sw.Reset();
            sw.Start();
            GridViewColumn gc = null;
            gc = new GridViewColumn();
            gc.Header = langProvider.GetText("Text222");
            gc.Width = 38;
            gc.CellTemplate = CreateColumnTemplate("Nr", langProvider.GetText("Text224"));
            gView.Columns.Add(gc);

            gc = new GridViewColumn();
            gc.Header = langProvider.GetText("Text223");
            gc.Width = 50;
            gc.CellTemplate = CreateColumnTemplate("ShotValueStr", langProvider.GetText("Text225"));
            gView.Columns.Add(gc);

            gc = new GridViewColumn();
            gc.Header = "R";
            gc.Width = Double.NaN;
            // This column shows the direction arrow beside GesShotTimeStr, which InitControl fills
            // only through CalcSum, that is on sum rows.
            gc.CellTemplate = CreateColumnTemplate("Direction", langProvider.GetText("Text226"), true, "GesShotTimeStr",
                                                   langProvider.GetText("Text227"));
            gView.Columns.Add(gc);

            if (config.ShotRhytmusColumn)
            {
                gc = new GridViewColumn();
                gc.Header = "RYTH";
                gc.Width = Double.NaN;
                gc.CellTemplate = CreateColumnTemplate("RYTH_ValueStr", langProvider.GetText("Text228"));
                gView.Columns.Add(gc);
            }

            // Without a shot dictionary only the base columns are shown.
            if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
            {
                return;
            }
            var list = ProviderFactory.Instance.ShotSourceProvider.Shots.Where(n => n.Value.Count > 2);
            // Stops before the phase columns when shots exist but none has more than two trace
            // elements. Example: three shots with one or two elements each give an empty list and
            // a non-empty dictionary, so only the base columns remain. An empty dictionary passes
            // this check.
            if (list.Count() == 0 && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
            {
                return;
            }
            // With IsOnlyShot set, an empty shot dictionary also ends here. Without it, the phase
            // columns are added even when no shots exist yet.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot)
            {
                if (ProviderFactory.Instance.ShotSourceProvider.Shots == null ||
                    ProviderFactory.Instance.ShotSourceProvider.Shots.Count == 0)
                {
                    return;
                }
            }

            if (config.Phase1Speed)
            {
                gc = new GridViewColumn();
                gc.Header = "P1GS";
                gc.Width = Double.NaN;
                gc.CellTemplate = CreateColumnTemplate("P1SP_ValueStr", "Durchschnittliche Einfahrgeschwindigkeit in mm/s");
                gView.Columns.Add(gc);
            }

            if (config.Phase1Winkel)
            {
                gc = new GridViewColumn();
                gc.Header = "P1AW";
                gc.Width = Double.NaN;
                gc.CellTemplate = CreateColumnTemplate("P1AW_ValueStr", "Mittlerer Annäherungswinkel");
                gView.Columns.Add(gc);
            }

            if (config.Phase1Pendelwert)
            {
                gc = new GridViewColumn();
                gc.Header = "P1PW";
                gc.Width = Double.NaN;
                gc.CellTemplate = CreateColumnTemplate("P1PW_ValueStr", "Mittlerer Abstand zur Annäherungsgerade (Schlingerwert)");
                gView.Columns.Add(gc);
            }

            if (config.Phase2Area)
            {
                gc = new GridViewColumn();
                gc.Header = "P2H1";
                gc.Width = Double.NaN;
                // Tooltip numbers come from the Configuration property, so they show the values
                // set by the constructor or the last Refresh.
                gc.CellTemplate = CreateColumnTemplate("P2HR_ValueStr", "Halteraum " + Configuration.SecondsBeforeShot + "s vor dem Schuss");
                gView.Columns.Add(gc);
            }

            if (config.Phase2Area200)
            {
                gc = new GridViewColumn();
                gc.Header = "P2H2";
                gc.Width = Double.NaN;
                gc.CellTemplate = CreateColumnTemplate("P2HR200_ValueStr", "Halteraum " + Configuration.MillisecondsBeforeShot + "ms vor dem Schuss");
                gView.Columns.Add(gc);
            }

            if (config.Phase2SD)
            {
                gc = new GridViewColumn();
                gc.Header = "P2SD";
                gc.Width = Double.NaN;
                gc.CellTemplate = CreateColumnTemplate("P2SD_ValueStr", "Abstand zwischen Schuss und Zentrum des Halteraums");
                gView.Columns.Add(gc);
            }

            if (config.Phase2Speed)
            {
                gc = new GridViewColumn();
                gc.Header = "P2GS";
                gc.Width = Double.NaN;
                gc.CellTemplate = CreateColumnTemplate("P2SP_ValueStr", "Stabilität der Haltegeschwindigkeit (Mittelwert aus den Geschwindigkeitsdifferenzen zw. den Messpunkten)");
                gView.Columns.Add(gc);
            }

            if (config.Phase2DW)
            {
                gc = new GridViewColumn();
                gc.Header = "P2DW";
                gc.Width = Double.NaN;
                gc.CellTemplate = CreateColumnTemplate("P2DW_ValueStr", "Durchsackwert (tiefster Punkt vor dem Schuss im Bereich von Schusszeitpunkt minus " + Configuration.DeepPointBeforeShot + " sec)");
                gView.Columns.Add(gc);
            }

            if (config.Phase3Area)
            {
                gc = new GridViewColumn();
                gc.Header = "P3H1";
                gc.Width = Double.NaN;
                // Both bounds are divided by 1000 for display, so a stored 1500 appears as 1.5s.
                gc.CellTemplate = CreateColumnTemplate("P3HR_ValueStr", "Nachhalteraum(orange) im Bereich von " + Configuration.SecondsAfterShotMin / 1000.0 + "s bis " + Configuration.SecondsAfterShotMax / 1000.0 + "s nach dem Schuss");
                gView.Columns.Add(gc);
            }

            if (config.Phase2SD)
            {
                gc = new GridViewColumn();
                gc.Header = "P3SD";
                gc.Width = Double.NaN;
                gc.CellTemplate = CreateColumnTemplate("P3SD_ValueStr", "Abstand zwischen Schuss und Zentrum des Nachhalteraums");
                gView.Columns.Add(gc);
            }
            sw.Stop();
        }

        /// <summary>
        /// Rebuilds the table rows from the shot source. With shots present it creates a fresh
        /// selection timer and walks the shots in dictionary order. It adds a shot row per
        /// non-empty trace list, a series sum row after every ten shots or at the end of a block,
        /// and a block sum row (IsGesamtSumRow) when a block ends, plus the header rows P R O B E
        /// and M A T C H. It then colours values and sets ItemsSource. Without shots it sets an
        /// empty list and hands TargetImage the current settings and no shots.
        /// </summary>
        private void InitControl(bool newcolumns)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var list = new ObservableCollection<SerienTableRow>();
            InsertColumns(newcolumns);
            sw.Stop();
            sw.Reset();
            sw.Start();
            if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
            {
                // Each rebuild with shots replaces the old timer and wires its Elapsed handler
                // here, so a timer exists only after a rebuild that found shots.
                if (mSelectedTimer != null)
                {
                    mSelectedTimer.Dispose();
                    mSelectedTimer = null;
                }
                mSelectedTimer = new Timer();
                mSelectedTimer.Elapsed += mSelectedTimer_Elapsed;

                // Shot number shown in the Nr column. It keeps counting across series and restarts
                // at 1 only when the block switches.
                int serienshotcount = 1;
                // Block flag compared with each shot's IsMatch. It starts false, so a leading
                // match shot also counts as a block change.
                bool matchKennung = false;
                var shots = ProviderFactory.Instance.ShotSourceProvider.Shots;
                // Each entry is a pair of the first trace element and the first element whose
                // Result is not -1; the row's values are read from the second one. First throws if
                // a non-empty trace list has no such element, so every non-empty list has to
                // contain one.
                var shotlist = shots.Where(n => n.Value.Count > 0).Select(n => new[] { n.Value.First(), n.Value.Where(m => m.Result != -1.0).First() }).ToList();
                // This list drops empty entries just like shotlist. It is indexed with the same
                // index as shotlist.
                var shotdatalist = shots.Where(n => n.Value.Count > 0).Select(n => n.Value).ToList();

                // One more than the number of shots in the open series; reaching 11 closes the
                // series.
                int generalSerienIndex = 1;
                // One more than the number of closed series in the current block; it is used as
                // the divisor for the block sum row.
                int matchSerienIndex = 1;

                // Running totals for the block and for the open series. CalcSum turns them into
                // averages when they are added to the list.
                SerienTableRow sumMatchRow = new SerienTableRow() { IsGesamtSumRow = true };
                SerienTableRow sumRow = new SerienTableRow() { IsSumRow = true };

                //Erste Zeile der Nachfragespalten mit Probe
                SerienTableRow fakeRow = new SerienTableRow() { IsHeader = true, Text = "P R O B E" };
                SerienTableRow fakeRow1 = new SerienTableRow() { IsHeader = true, Text = "M A T C H", IsMatch = true };
                // The practice header is the first row whenever shots exist, even if every shot is
                // a match shot; in that case the match header follows right after it.
                list.Add(fakeRow);

                // Number of shots in the open series. After the loop it decides whether a last,
                // unfinished series still needs its sum rows.
                int sumrowShotcount = 0;

                bool matchPhaseSummary = false;
                // Shots in the open series whose rhythm is 0; CalcSum leaves them out of the
                // rhythm average.
                int nullRhytmusTimeCount = 0;

                // Index of the first shot after the last block change, used for the GesShotTime
                // rule below.
                int numbmer = 0;
                sw.Stop();
                sw.Reset();
                sw.Start();

                // Example: 12 practice shots followed by 5 match shots give this row order:
                // header, shots 1 to 10, sum, shots 11 and 12, sum, block sum, match header, match
                // shots 1 to 5, sum, block sum.
                for (int index = 0; index < shotlist.Count; index++)
                {
                    // Set when this iteration has already closed a block, so the ten-shot check
                    // below does not close the series a second time.
                    bool doSum = false;
                    var item = shotlist[index];
                    // A change between practice and match closes the open series and its block
                    // before the first shot of the new block is added.
                    if (item[1].IsMatch != matchKennung)
                    {
                        matchKennung = true;
                        numbmer = index;
                        //Summenzeile einfügen
                        if (sumRow.Nr > 0)
                        {
                            // Sum row for the unfinished series, averaged over the shots it holds
                            // (generalSerienIndex - 1). It runs only if sumRow.Nr, the truncated
                            // ring total, is above zero, so an open series whose shots all scored
                            // below 1 adds no rows here.
                            CalcSum(sumRow, generalSerienIndex - 1, nullRhytmusTimeCount);
                            list.Add(sumRow);
                            nullRhytmusTimeCount = 0;
                            matchSerienIndex++;
                            sumMatchRow.Nr += sumRow.Nr;
                            sumMatchRow.IsMatch = sumRow.IsMatch;
                            sumMatchRow.P1SP_Value += sumRow.P1SP_Value;
                            sumMatchRow.P1AW_Value += sumRow.P1AW_Value;
                            sumMatchRow.P1PW_Value += sumRow.P1PW_Value;
                            sumMatchRow.P2HR_Value += sumRow.P2HR_Value;
                            sumMatchRow.P2HR200_Value += sumRow.P2HR200_Value;
                            sumMatchRow.P2SD_Value += sumRow.P2SD_Value;
                            sumMatchRow.P2SP_Value += sumRow.P2SP_Value;
                            sumMatchRow.P2DW_Value += sumRow.P2DW_Value;
                            sumMatchRow.P3HR_Value += sumRow.P3HR_Value;
                            sumMatchRow.P3SD_Value += sumRow.P3SD_Value;
                            sumMatchRow.RYTH_Value += sumRow.RYTH_Value;
                            // The sum row just added is the last list entry, so its LastNr becomes
                            // the block's last shot number.
                            sumMatchRow.LastNr = list[list.Count - 1].LastNr;
                            sumMatchRow.ShotTime += sumRow.ShotTime;
                            sumMatchRow.GesShotTime += sumRow.GesShotTime;
                            sumMatchRow.ShotValue += sumRow.ShotValue;
                            // Block totals are divided by the number of series, so block values
                            // are means of series means. Example: series means 20 and 30 for P2HR
                            // add up to 50, divided by 2 gives 25.
                            CalcSum(sumMatchRow, matchSerienIndex - 1);
                            list.Add(sumMatchRow);
                            doSum = true;
                            sumrowShotcount = 0;
                        }
                        // The match header is added only once, on the first block change.
                        if (!matchPhaseSummary)
                        {
                            list.Add(fakeRow1);
                            matchPhaseSummary = true;
                        }
                        // Numbering, series totals and block totals start afresh for the new
                        // block.
                        serienshotcount = 1;
                        sumRow = new SerienTableRow { IsSumRow = true };
                        generalSerienIndex = 1;
                        sumMatchRow = new SerienTableRow { IsGesamtSumRow = true };
                        matchSerienIndex = 1;
                    }

                    // Ring value is taken from AnlagenShot when present; otherwise it is computed
                    // from the element's X and Y for the current target type and kaliber.
                    double result = item[1].AnlagenShot != null ? item[1].AnlagenShot.Result : ShotAnalyzer.Utilities.Calc.getSchusswert(new System.Drawing.PointF((float)item[1].X, (float)item[1].Y), TargetType, Kaliber);
                    // Seconds from the first trace element to the shot element, rounded to two
                    // places: 8.127 becomes 8.13 and is displayed with one decimal.
                    double ShotTimeSpan = Math.Round((item[1].Time - item[0].Time).TotalSeconds, 2);
                    SerienTableRow row = new SerienTableRow
                    {
                        ShotDatas = shotdatalist[index],
                        Nr = serienshotcount,
                        ShotValue = result,
                        ShotValueStr = String.Format("{0:F1}", result),
                        ShotTime = ShotTimeSpan,
                        ShotTimeStr = String.Format("{0:F1}", ShotTimeSpan),
                        IsSumRow = false,
                        LastNr = serienshotcount,
                        IsMatchKennung = item[1].IsMatch ? "M" : "P",
                        HasNoElridexShot = item[1].HasNoElridexShot
                    };
                    serienshotcount++;
                    // The arrow direction uses the same coordinate source as the ring value.
                    double x = item[1].AnlagenShot != null ? item[1].AnlagenShot.X : item[1].X;
                    double y = item[1].AnlagenShot != null ? item[1].AnlagenShot.Y : item[1].Y;
                    BitmapSource image = DirectionImage(result, x, y);
                    row.Direction = image;
                    row.P1SP_Value = (item[1].Phase1Speed);
                    row.P1SP_ValueStr = String.Format("{0:F1}", row.P1SP_Value);
                    row.P1AW_Value = (item[1].Phase1Winkel);
                    row.P1AW_ValueStr = String.Format("{0:F1}", row.P1AW_Value);
                    row.P1PW_Value = (item[1].Phase1Pendelwert);
                    row.P1PW_ValueStr = String.Format("{0:F1}", row.P1PW_Value);
                    row.P2HR_Value = (item[1].Phase2Halteflaeche);
                    row.P2HR_ValueStr = String.Format("{0:F1}", row.P2HR_Value);
                    row.P2HR200_Value = (item[1].Phase2Halteflaeche200);
                    row.P2HR200_ValueStr = String.Format("{0:F1}", row.P2HR200_Value);
                    row.P2SD_Value = (item[1].Phase2ShotDistance);
                    row.P2SD_ValueStr = String.Format("{0:F1}", row.P2SD_Value);
                    row.P2SP_Value = (item[1].Phase2Speed);
                    row.P2SP_ValueStr = String.Format("{0:F1}", row.P2SP_Value);
                    // The deep point is stored negated, so 3.2 shows as -3.2.
                    row.P2DW_Value = ((item[1].Phase2DeepPoint) * -1);
                    row.P2DW_ValueStr = String.Format("{0:F1}", row.P2DW_Value);
                    row.P3HR_Value = (item[1].Phase3Halteflaeche);
                    row.P3HR_ValueStr = String.Format("{0:F1}", row.P3HR_Value);
                    row.P3SD_Value = (item[1].Phase3ShotDistance);
                    row.P3SD_ValueStr = String.Format("{0:F1}", row.P3SD_Value);
                    if (item[1].AllgemRythmus == 0)
                    {
                        nullRhytmusTimeCount++;
                    }
                    row.RYTH_Value = item[1].AllgemRythmus;
                    // Seconds formatted as minutes and seconds: 125.4 gives 02:05.
                    row.RYTH_ValueStr = String.Format("{0:00}:{1:00}", (int)(row.RYTH_Value / 60), row.RYTH_Value - ((int)(row.RYTH_Value / 60) * 60));
                    row.IsMatch = item[1].IsMatch;
                    list.Add(row);
                    generalSerienIndex++;
                    sumrowShotcount++;

                    // Series totals; CalcSum later replaces most of them by averages.
                    sumRow.IsMatch = item[1].IsMatch;
                    // serienshotcount has already been advanced, so minus one is the number of
                    // this shot.
                    sumRow.LastNr = serienshotcount - 1;
                    sumRow.ShotValue += row.ShotValue;
                    sumRow.P1SP_Value += row.P1SP_Value;
                    sumRow.P1AW_Value += row.P1AW_Value;
                    sumRow.P1PW_Value += row.P1PW_Value;
                    sumRow.P2HR_Value += row.P2HR_Value;
                    sumRow.P2HR200_Value += row.P2HR200_Value;
                    sumRow.P2SD_Value += row.P2SD_Value;
                    sumRow.P2SP_Value += row.P2SP_Value;
                    sumRow.P2DW_Value += row.P2DW_Value;
                    sumRow.P3HR_Value += row.P3HR_Value;
                    sumRow.P3SD_Value += row.P3SD_Value;
                    sumRow.RYTH_Value += row.RYTH_Value;
                    sumRow.ShotTime += row.ShotTime;
                    // For the first shot overall and the first shot of a new block, the series
                    // time adds that shot's own trace duration. Every other shot adds the time
                    // from the previous trace's last element to its own last element. Example: the
                    // previous trace ends at 10:00:30 and this one at 10:01:20, so 50 seconds are
                    // added.
                    if (index == 0 || numbmer == index)
                    {
                        sumRow.GesShotTime += (shotdatalist[index].Last().Time - shotdatalist[index].First().Time).TotalSeconds;
                    }
                    else
                    {
                        sumRow.GesShotTime += (shotdatalist[index].Last().Time - shotdatalist[index - 1].Last().Time).TotalSeconds;
                    }


                    // Nr of a sum row holds the truncated ring total: 9.8 and 10.4 add 9 and 10,
                    // giving 19.
                    sumRow.Nr += (int)row.ShotValue;
                    // After the tenth shot of a series generalSerienIndex is 11, which closes the
                    // series.
                    if (generalSerienIndex > 10 && !doSum)
                    {
                        CalcSum(sumRow, generalSerienIndex - 1, nullRhytmusTimeCount);
                        list.Add(sumRow);
                        matchSerienIndex++;
                        nullRhytmusTimeCount = 0;

                        sumMatchRow.Nr += sumRow.Nr;
                        sumMatchRow.IsMatch = sumRow.IsMatch;
                        sumMatchRow.P1SP_Value += sumRow.P1SP_Value;
                        sumMatchRow.P1AW_Value += sumRow.P1AW_Value;
                        sumMatchRow.P1PW_Value += sumRow.P1PW_Value;
                        sumMatchRow.P2HR_Value += sumRow.P2HR_Value;
                        sumMatchRow.P2HR200_Value += sumRow.P2HR200_Value;
                        sumMatchRow.P2SD_Value += sumRow.P2SD_Value;
                        sumMatchRow.P2SP_Value += sumRow.P2SP_Value;
                        sumMatchRow.P2DW_Value += sumRow.P2DW_Value;
                        sumMatchRow.P3HR_Value += sumRow.P3HR_Value;
                        sumMatchRow.P3SD_Value += sumRow.P3SD_Value;
                        sumMatchRow.RYTH_Value += sumRow.RYTH_Value;
                        sumMatchRow.LastNr = sumRow.LastNr;
                        sumMatchRow.ShotTime += sumRow.ShotTime;
                        sumMatchRow.GesShotTime += sumRow.GesShotTime;
                        sumMatchRow.ShotValue += sumRow.ShotValue;
                        // On the last shot the block sum row follows directly. Otherwise the next
                        // shot is checked: if it starts a new block, the block sum row and, once,
                        // the match header are added now. The block change in the next iteration
                        // then finds an empty sumRow and adds nothing more.
                        if (index == (shotlist.Count - 1))
                        {
                            CalcSum(sumMatchRow, matchSerienIndex - 1);
                            list.Add(sumMatchRow);
                        }
                        else if ((index + 1) <= (shotlist.Count - 1))
                        {
                            item = shotlist[index + 1];
                            if (item[1].IsMatch != matchKennung)
                            {
                                CalcSum(sumMatchRow, matchSerienIndex - 1);
                                list.Add(sumMatchRow);

                                if (!matchPhaseSummary)
                                {
                                    list.Add(fakeRow1);
                                    matchPhaseSummary = true;
                                }
                            }
                        }
                        // The next series starts empty. serienshotcount is not reset here, so Nr
                        // keeps counting within the block.
                        sumRow = new SerienTableRow { IsSumRow = true };
                        generalSerienIndex = 1;
                        sumrowShotcount = 0;
                    }
                }
                sw.Stop();
                sw.Reset();
                sw.Start();
                //letzte Summenzeile

                if (shotlist.Count > 0 && sumrowShotcount != 0)
                {
                    CalcSum(sumRow, generalSerienIndex - 1, nullRhytmusTimeCount);
                    list.Add(sumRow);
                    nullRhytmusTimeCount = 0;
                    matchSerienIndex++;

                    sumMatchRow.Nr += sumRow.Nr;
                    sumMatchRow.IsMatch = sumRow.IsMatch;
                    sumMatchRow.P1SP_Value += sumRow.P1SP_Value;
                    sumMatchRow.P1AW_Value += sumRow.P1AW_Value;
                    sumMatchRow.P1PW_Value += sumRow.P1PW_Value;
                    sumMatchRow.P2HR_Value += sumRow.P2HR_Value;
                    sumMatchRow.P2HR200_Value += sumRow.P2HR200_Value;
                    sumMatchRow.P2SD_Value += sumRow.P2SD_Value;
                    sumMatchRow.P2SP_Value += sumRow.P2SP_Value;
                    sumMatchRow.P2DW_Value += sumRow.P2DW_Value;
                    sumMatchRow.P3HR_Value += sumRow.P3HR_Value;
                    sumMatchRow.P3SD_Value += sumRow.P3SD_Value;
                    sumMatchRow.RYTH_Value += sumRow.RYTH_Value;
                    sumMatchRow.LastNr = sumRow.LastNr;
                    sumMatchRow.ShotTime += sumRow.ShotTime;
                    sumMatchRow.GesShotTime += sumRow.GesShotTime;
                    sumMatchRow.ShotValue += sumRow.ShotValue;
                    CalcSum(sumMatchRow, matchSerienIndex - 1);
                    list.Add(sumMatchRow);
                }
                sw.Stop();
                sw.Reset();
                sw.Start();
                //neue Spalten mit Einfärben einfügen
                //Werte aus P2HR
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.HighLightGoodAndBadValues)
                {
                    if (ProviderFactory.Instance.ShotSourceProvider.Shots != null &&
                        ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 2)
                    {
                        // Only shot rows take part. items1 is a lazy query and is evaluated again
                        // by each Min, Max and Where below.
                        var items1 = list.Where(n => !n.IsGesamtSumRow && !n.IsSumRow && !n.IsHeader);

                        // P1AW, P2DW and RYTH get no colour value here, so their cell triggers do
                        // not fire from this method.
                        double rate = 0.2;
                        double min, max, diff;
                        double bestValues;
                        double badValues;

                        {
                            min = items1.Min(n => n.P2HR_Value);
                            max = items1.Max(n => n.P2HR_Value);
                            diff = max - min;
                            bestValues = min + (diff * rate);
                            badValues = max - (diff * rate);

                            foreach (var item in items1.Where(n => n.P2HR_Value <= bestValues))
                            {
                                item.P2HR_Color = 1;
                            }
                            // The red pass runs second, so a value in both bands ends up red. When
                            // all values are equal the range is 0 and every row gets -1.
                            foreach (var item in items1.Where(n => n.P2HR_Value >= badValues))
                            {
                                item.P2HR_Color = -1;
                            }
                        }

                        {
                            min = items1.Min(n => n.P2HR200_Value);
                            max = items1.Max(n => n.P2HR200_Value);
                            diff = max - min;
                            bestValues = min + (diff * rate);
                            badValues = max - (diff * rate);
                            foreach (var item in items1.Where(n => n.P2HR200_Value <= bestValues))
                            {
                                item.P2HR200_Color = 1;
                            }
                            foreach (var item in items1.Where(n => n.P2HR200_Value >= badValues))
                            {
                                item.P2HR200_Color = -1;
                            }
                        }
                        {
                            min = items1.Min(n => n.P2SD_Value);
                            max = items1.Max(n => n.P2SD_Value);
                            diff = max - min;
                            bestValues = min + (diff * rate);
                            badValues = max - (diff * rate);
                            foreach (var item in items1.Where(n => n.P2SD_Value <= bestValues))
                            {
                                item.P2SD_Color = 1;
                            }
                            foreach (var item in items1.Where(n => n.P2SD_Value >= badValues))
                            {
                                item.P2SD_Color = -1;
                            }
                        }
                        {
                            min = items1.Min(n => n.P2SP_Value);
                            max = items1.Max(n => n.P2SP_Value);
                            diff = max - min;
                            bestValues = min + (diff * rate);
                            badValues = max - (diff * rate);
                            foreach (var item in items1.Where(n => n.P2SP_Value <= bestValues))
                            {
                                item.P2SP_Color = 1;
                            }
                            foreach (var item in items1.Where(n => n.P2SP_Value >= badValues))
                            {
                                item.P2SP_Color = -1;
                            }
                        }
                        {
                            min = items1.Min(n => n.P3HR_Value);
                            max = items1.Max(n => n.P3HR_Value);
                            diff = max - min;
                            bestValues = min + (diff * rate);
                            badValues = max - (diff * rate);
                            foreach (var item in items1.Where(n => n.P3HR_Value <= bestValues))
                            {
                                item.P3HR_Color = 1;
                            }
                            foreach (var item in items1.Where(n => n.P3HR_Value >= badValues))
                            {
                                item.P3HR_Color = -1;
                            }
                        }
                        {
                            min = items1.Min(n => n.P3SD_Value);
                            max = items1.Max(n => n.P3SD_Value);
                            diff = max - min;
                            bestValues = min + (diff * rate);
                            badValues = max - (diff * rate);
                            foreach (var item in items1.Where(n => n.P3SD_Value <= bestValues))
                            {
                                item.P3SD_Color = 1;
                            }
                            foreach (var item in items1.Where(n => n.P3SD_Value >= badValues))
                            {
                                item.P3SD_Color = -1;
                            }
                        }
                        {
                            min = items1.Min(n => n.P1PW_Value);
                            max = items1.Max(n => n.P1PW_Value);
                            diff = max - min;
                            bestValues = min + (diff * rate);
                            badValues = max - (diff * rate);
                            foreach (var item in items1.Where(n => n.P1PW_Value <= bestValues))
                            {
                                item.P1PW_Color = 1;
                            }
                            foreach (var item in items1.Where(n => n.P1PW_Value >= badValues))
                            {
                                item.P1PW_Color = -1;
                            }
                        }
                        {
                            min = items1.Min(n => n.P1SP_Value);
                            max = items1.Max(n => n.P1SP_Value);
                            diff = max - min;
                            bestValues = min + (diff * rate);
                            badValues = max - (diff * rate);
                            foreach (var item in items1.Where(n => n.P1SP_Value <= bestValues))
                            {
                                item.P1SP_Color = 1;
                            }
                            foreach (var item in items1.Where(n => n.P1SP_Value >= badValues))
                            {
                                item.P1SP_Color = -1;
                            }
                        }

                    }
                }
                sw.Stop();
                sw.Reset();
                sw.Start();

                // Returns here, so the TargetImage reset below happens only when there are no
                // shots.
                SerienTable.ItemsSource = list;
                sw.Stop();
                return;
            }


            // No shots: the table is emptied, and TargetImage gets the current settings and an
            // empty shot dictionary. The selection timer is not recreated in this case.
            SerienTable.ItemsSource = list;
            TargetImage.Kaliber = Kaliber;
            TargetImage.TargetType = TargetType;
            TargetImage.Configuration = Configuration;
            TargetImage.ShotElemente = new Dictionary<int, List<ElementTrace>>();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Stopping the timer makes each start fire once. UpdateView
        /// touches controls, so it is run synchronously on the control's dispatcher.
        /// </summary>
        private void mSelectedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            mSelectedTimer.Stop();
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(UpdateView));
        }

        /// <summary>
        /// Turns totals into averages in place: each measure is divided by serienshotcount and
        /// rounded to one or two places, while ShotValue, GesShotTime and Nr stay totals. For a
        /// series row the divisor is its shot count, and for a block row its series count. Callers
        /// pass at least 1.
        /// </summary>
        private void CalcSum(SerienTableRow sumRow, int serienshotcount, int nullTimeCount = 0)
        {
            sumRow.ShotValue = sumRow.ShotValue;
            sumRow.ShotValueStr = String.Format("{0:F1}", sumRow.ShotValue);
            sumRow.P1SP_Value = Math.Round(sumRow.P1SP_Value / serienshotcount, 1);
            sumRow.P1SP_ValueStr = String.Format("{0:F1}", sumRow.P1SP_Value);
            sumRow.P1AW_Value = Math.Round(sumRow.P1AW_Value / serienshotcount, 1);
            sumRow.P1AW_ValueStr = String.Format("{0:F1}", sumRow.P1AW_Value);
            sumRow.P1PW_Value = Math.Round(sumRow.P1PW_Value / serienshotcount, 2);
            sumRow.P1PW_ValueStr = String.Format("{0:F1}", sumRow.P1PW_Value);
            sumRow.P2HR_Value = Math.Round(sumRow.P2HR_Value / serienshotcount, 1);
            sumRow.P2HR_ValueStr = String.Format("{0:F1}", sumRow.P2HR_Value);
            sumRow.P2SD_Value = Math.Round(sumRow.P2SD_Value / serienshotcount, 1);
            sumRow.P2SD_ValueStr = String.Format("{0:F1}", sumRow.P2SD_Value);
            sumRow.P2HR200_Value = Math.Round(sumRow.P2HR200_Value / serienshotcount, 1);
            sumRow.P2HR200_ValueStr = String.Format("{0:F1}", sumRow.P2HR200_Value);
            sumRow.P2SP_Value = Math.Round(sumRow.P2SP_Value / serienshotcount, 1);
            sumRow.P2SP_ValueStr = String.Format("{0:F1}", sumRow.P2SP_Value);
            sumRow.P2DW_Value = Math.Round(sumRow.P2DW_Value / serienshotcount, 1);
            sumRow.P2DW_ValueStr = String.Format("{0:F1}", sumRow.P2DW_Value);
            sumRow.ShotTime = Math.Round(sumRow.ShotTime / serienshotcount, 2);
            sumRow.ShotTimeStr = String.Format("{0:F1}", sumRow.ShotTime);
            sumRow.GesShotTime = sumRow.GesShotTime;
            // Total seconds are shown as minutes and seconds through a DateTime: 754 s gives
            // 12:34. An hour or more wraps around, so 3700 s gives 01:40.
            sumRow.GesShotTimeStr = new DateTime(TimeSpan.FromSeconds(sumRow.GesShotTime).Ticks).ToString("mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            sumRow.P3HR_Value = Math.Round(sumRow.P3HR_Value / serienshotcount, 2);
            sumRow.P3HR_ValueStr = String.Format("{0:F1}", sumRow.P3HR_Value);
            sumRow.P3SD_Value = Math.Round(sumRow.P3SD_Value / serienshotcount, 2);
            sumRow.P3SD_ValueStr = String.Format("{0:F1}", sumRow.P3SD_Value);

            // The rhythm average leaves out shots with rhythm 0. Example: ten shots, two of them
            // 0, with a total of 640 give 640 / 8 = 80, shown as 01:20. If every shot has 0, the
            // full count is used and the result stays 0. Block rows pass no count, so all their
            // series are averaged.
            if (nullTimeCount > 0 && (serienshotcount - nullTimeCount) > 0)
            {
                sumRow.RYTH_Value = Math.Round(sumRow.RYTH_Value / (serienshotcount - nullTimeCount), 0);
            }
            else
            {
                sumRow.RYTH_Value = Math.Round(sumRow.RYTH_Value / serienshotcount, 0);
            }
            // The absolute value is taken before formatting.
            sumRow.RYTH_ValueStr = new DateTime(TimeSpan.FromSeconds(Math.Abs(sumRow.RYTH_Value)).Ticks).ToString("mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            sumRow.Nr = sumRow.Nr; 
            // Sum rows show the image in slot 9.
            sumRow.Direction = mDirectionImages[9];
        }

        /// <summary>
        /// Loads the embedded PNG with the given name into the given slot. A missing resource
        /// leaves the slot null, and rows using it then show no image.
        /// </summary>
        private void AddImageToList(int index, String name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            System.IO.Stream stream = assembly.GetManifestResourceStream("ShotAnalyzer.Images.Directions." + name + ".png");
            if (stream != null)
            {
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(stream);
                mDirectionImages[index] = BitmapConverter.ToBitmapSource(bmp);
            }
        }

        /// <summary>
        /// Slot order must match DirectionImage: index i + 1 belongs to the sector around bearing
        /// 45 * i.
        /// </summary>
        private void LoadDirectionImages()
        {
            mDirectionImages = new BitmapSource[10];
            AddImageToList(0, "Mittig");
            AddImageToList(1, "Pfeil_oben");
            AddImageToList(2, "Pfeil_rechts_oben");
            AddImageToList(3, "Pfeil_rechts");
            AddImageToList(4, "Pfeil_rechts_unten");
            AddImageToList(5, "Pfeil_unten");
            AddImageToList(6, "Pfeil_links_unten");
            AddImageToList(7, "Pfeil_links");
            AddImageToList(8, "Pfeil_links_oben");
            AddImageToList(9, "None");
        }

        /// <summary>
        /// Returns the image for a shot offset (x, y). A ring value of exactly 10.9 gives slot 0.
        /// Otherwise the angle between the offset and (0, 1) becomes a bearing: 180 minus the angle
        /// for x &gt;= 0, and 180 plus the angle for x &lt; 0. Offsets (0, -1), (1, 0), (0, 1) and
        /// (-1, 0) give bearings 0, 90, 180 and 270.
        /// </summary>
        private BitmapSource DirectionImage(double result, double x, double y)
        {
            if (result == 10.9)
            {
                return mDirectionImages[0];
            }
            double lx = 0.0;
            double ly = 1.0;
            double cosa = (x * lx + y * ly) / (Math.Sqrt(Math.Pow(x, 2.0) + Math.Pow(y, 2.0)) * Math.Sqrt(Math.Pow(lx, 2.0) + Math.Pow(ly, 2.0)));
            double grad = Math.Acos(cosa) * 180.0 / Math.PI;
            // The two steps for negative x net to 180 plus the angle; x = -1, y = 0 gives angle 90
            // and bearing 270, which maps to slot 7.
            if (x < 0)
            {
                grad = 360.0 - grad;
                grad = 180 + (180 - (grad - 180.0));
            }
            else
            {
                // Example: x = 3, y = -3 gives cosine -0.707, angle 135, bearing 45, sector 1 and
                // so slot 2.
                grad = 180.0 - grad;
            }
            double step = 360.0 / 8.0;
            // Sector i covers bearings below 45 * i + 22.5. Bearings from 337.5 up, and the NaN
            // from a zero offset, fall through to slot 1.
            for (int i = 0; i < 8; i++)
            {
                if (grad < ((step * i) + (step / 2.0)))
                {
                    return mDirectionImages[i + 1];
                }
            }
            return mDirectionImages[1];
        }

        /// <summary>
        /// Rebuilds everything from the providers' current state. It chooses the TargetImage zoom
        /// step from this control's TargetType (other target types keep the previous step), loads
        /// configuration, target and kaliber into TargetImage, re-initialises it, and rebuilds
        /// columns and rows. With withselection the previously selected index is set again; after
        /// the rebuild that index may point to a different row.
        /// </summary>
        public void Refresh(bool withselection)
        {
            int ind = SerienTable.SelectedIndex;
            if (TargetType == Target.Luftgewehr_10m)
            {
                TargetImage.ZoomStep = Key.D8;
            }
            if (TargetType == Target.Luftpistole_10m)
            {
                TargetImage.ZoomStep = Key.D7;
            }
            if (TargetType == Target.Kleinkaliber_50m)
            {
                TargetImage.ZoomStep = Key.D8;
            }
            Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            TargetImage.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            TargetImage.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            TargetImage.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            TargetImage.ReInit();
            InitControl(true);
            if (withselection)
            {
                SerienTable.SelectedIndex = ind;
            }
        }

        /// <summary>
        /// Rebuilds the rows but keeps the columns. The table ends with the series sum row and the
        /// block sum row, so Count - 3 is the newest shot row. That row is selected while the last
        /// row is scrolled into view.
        /// </summary>
        public void RefreshAfterAddShot()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            InitControl(false);
            sw.Stop();
            sw.Reset();
            sw.Start();
            if (SerienTable.Items.Count > 2)
            {
                SerienTable.SelectedIndex = SerienTable.Items.Count - 3;
                SerienTable.ScrollIntoView(SerienTable.Items[SerienTable.Items.Count - 1]);
            }
            sw.Stop();
        }

        /// <summary>
        /// Selects the first shot row: index 1 follows the practice header. When index 1 is the
        /// match header, because there are no practice shots, index 2 is taken. Focus moves to the
        /// table so the arrow keys work at once.
        /// </summary>
        public void SelectFirst()
        {
            if (SerienTable.Items.Count > 0)
            {
                SerienTable.SelectedIndex = 1;
                var row = SerienTable.SelectedItem as SerienTableRow;
                if (row != null && row.IsHeader)
                {
                    SerienTable.SelectedIndex = 2;
                }
                SerienTable.ScrollIntoView(SerienTable.Items[0]);
            }
            SerienTable.Focus();
        }

        /// <summary>
        /// Debounces selection: each change restarts the 500 ms timer, so quick moves through the
        /// table call UpdateView once, 500 ms after the last change.
        /// </summary>
        private void SerienTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SerienTable.SelectedIndex != -1 && ProviderFactory.Instance.ShotSourceProvider.Shots != null)
            {
                mSelectedTimer.Stop();
                mSelectedTimer.Interval = 500;
                mSelectedTimer.Start();
            }
        }

        /// <summary>
        /// Shows the selected row's shots on the target; sum rows and block sum rows have their own
        /// handlers. For a shot row, the header and sum rows at or above the selection are
        /// subtracted from the table index to get the shot's position in the shot dictionary. Then
        /// the window of up to ten shots of its series is computed and passed to TargetImage,
        /// numbered from the start of the block.
        /// </summary>
        private void UpdateView()
        {
            Cursor = Cursors.Wait;
            if (SerienTable.SelectedIndex != -1 && ((SerienTableRow)SerienTable.Items[SerienTable.SelectedIndex]).IsSumRow)
            {
                UpdateForSumRow();
                Cursor = null;
                return;
            }
            if (SerienTable.SelectedIndex != -1 && ((SerienTableRow)SerienTable.Items[SerienTable.SelectedIndex]).IsGesamtSumRow)
            {
                UpdateForGesamtSumRow();
                Cursor = null;
                return;
            }
            if (AllShots == null)
            {
                AllShots = new Dictionary<int, List<ElementTrace>>();
            }
            AllShots.Clear();

            // Example with 12 practice and 5 match shots: row 18 has headers at rows 16 and 0 and
            // sum rows at rows 11, 14 and 15 above it. The offset is therefore 5, and the row maps
            // to entry 13, the second match shot.
            int offsetRow = 0;
            int containsHeader = 0;
            for (int i = SerienTable.SelectedIndex; i >= 0; i--)
            {
                if (((SerienTableRow)SerienTable.Items[i]).IsHeader)
                {
                    containsHeader++;
                }
                if (((SerienTableRow)SerienTable.Items[i]).IsSumRow || ((SerienTableRow)SerienTable.Items[i]).IsGesamtSumRow)
                {
                    offsetRow++;
                }
            }
            offsetRow = offsetRow + containsHeader;
            var shots = ProviderFactory.Instance.ShotSourceProvider.Shots;
            if ((SerienTable.SelectedIndex != -1) && ((SerienTable.SelectedIndex - offsetRow) >= 0) && (SerienTable.SelectedIndex - offsetRow) < shots.Keys.Count)
            {
                // matchcount counts entries whose first scored element has IsMatch false, and
                // probecount those with IsMatch true. First throws for a non-empty list without a
                // scored element.
                var matchcount = shots.Values.Where(n => n.Count > 0 && !n.Where(n1 => n1.Result != -1).First().IsMatch).Count();
                var probecount = shots.Values.Where(n => n.Count > 0 && n.Where(n1 => n1.Result != -1).First().IsMatch).Count();
                var itemB = shots.ElementAt(SerienTable.SelectedIndex - offsetRow);
                // Publishes the selected entry's position to the shot source.
                ProviderFactory.Instance.ShotSourceProvider.SelectedShotIndex = SerienTable.SelectedIndex - offsetRow;
                int matchcount1 = matchcount;
                int firstindex = matchcount1;
                int probecount1 = probecount;
                ElementTrace matchElement = itemB.Value.Where(n => n.Result != -1).FirstOrDefault();
                int min = 0;
                int max = 0;
                // Practice window: aligned to tens from 0 and capped at matchcount. Example: with
                // 12 practice entries, entry 11 gives min 10 and max 12, and entry 5 gives 0 and
                // 10.
                if (matchElement != null && matchElement.IsMatch == false)
                {
                    min = (SerienTable.SelectedIndex - offsetRow - 10) < 0 ? 0 : (int)((SerienTable.SelectedIndex - offsetRow) / 10.0) * 10;
                    max = (min + 10) > matchcount1 ? matchcount1 : (min + 10);
                }
                else
                {
                    // Match window: aligned to tens from firstindex and capped at the total.
                    // Example: with 12 practice and 20 match entries, entry 24 gives min 22 and
                    // max 32, and entry 13 gives min 12 and max 22.
                    min = (SerienTable.SelectedIndex - offsetRow - 10) < firstindex ? firstindex : (int)((SerienTable.SelectedIndex - offsetRow - firstindex) / 10.0) * 10 + matchcount1;
                    max = (min + 10) > probecount1 + matchcount1 ? probecount1 + matchcount1 : (min + 10);
                }
                List<ElementTrace> elements = new List<ElementTrace>();

                // Takes the first scored element of each entry in the window; entries without one
                // are dropped.
                elements = shots.Values.Skip(min).Take(max - min).Where(n => n.Where(n1 => n1.Result != -1).FirstOrDefault() != null).Select(n => n.Where(n2 => n2.Result != -1).FirstOrDefault()).ToList();

                if (elements.Count > 0)
                {
                    // Match numbering restarts at 1: with min 22 and firstindex 12 the target
                    // shows shots from 11, and entry 24 is shot 13. Practice shots are numbered
                    // from min + 1.
                    TargetImage.StartShotNumber = (elements[0].IsMatch) ? (min - firstindex + 1) : (min + 1);
                    TargetImage.ActualShotNumber = (elements[0].IsMatch) ? (SerienTable.SelectedIndex - offsetRow - matchcount1 + 1) : (SerienTable.SelectedIndex - offsetRow + 1);
                    // The target receives one scored element per shot, keyed by its shot number.
                    Dictionary<int, List<ElementTrace>> shotElemente = new Dictionary<int, List<ElementTrace>>();
                    int startNumb = TargetImage.StartShotNumber;
                    foreach (var element in elements)
                    {
                        shotElemente.Add(startNumb, new List<ElementTrace>() { element });
                        startNumb++;
                    }
                    TargetImage.ShotElemente = shotElemente;
                }
                if (SelectionChanged != null)
                {
                    SelectionChanged(SerienTable.Items[SerienTable.SelectedIndex], null);
                }
                Cursor = null;
            }
        }

        /// <summary>
        /// Handles a series sum row. The sum row itself is counted in the offset, so the computed
        /// position is the last shot of its series, and the same window as in UpdateView covers
        /// exactly that series. Example: sum row 11 after ten practice shots gives offset 2 and
        /// entry 9, so entries 0 to 9 are shown.
        /// </summary>
        private void UpdateForSumRow()
        {

            int offsetRow = 0;
            int containsHeader = 0;
            for (int i = SerienTable.SelectedIndex; i >= 0; i--)
            {
                if (((SerienTableRow)SerienTable.Items[i]).IsHeader)
                {
                    containsHeader++;
                }
                if (((SerienTableRow)SerienTable.Items[i]).IsSumRow || ((SerienTableRow)SerienTable.Items[i]).IsGesamtSumRow)
                {
                    offsetRow++;
                }
            }
            offsetRow = offsetRow + containsHeader;
            var shots = ProviderFactory.Instance.ShotSourceProvider.Shots;
            if ((SerienTable.SelectedIndex != -1) && ((SerienTable.SelectedIndex - offsetRow) >= 0) && (SerienTable.SelectedIndex - offsetRow) < shots.Keys.Count)
            {
                // These counts test for any scored element of the given kind, whereas UpdateView
                // tests only the first scored element.
                var matchcount = shots.Values.Where(n => n.Where(n1 => n1.Result != -1).FirstOrDefault(n1 => !n1.IsMatch) != null).Count();
                var probecount = shots.Values.Where(n => n.Where(n1 => n1.Result != -1).FirstOrDefault(n1 => n1.IsMatch) != null).Count();

                var itemB = shots.ElementAt(SerienTable.SelectedIndex - offsetRow);
                int matchcount1 = matchcount;
                int firstindex = matchcount1;
                int probecount1 = probecount;

                ElementTrace matchElement = itemB.Value.Where(n => n.Result != -1).FirstOrDefault();
                int min = 0;
                int max = 0;
                if (matchElement != null && matchElement.IsMatch == false)
                {
                    min = (SerienTable.SelectedIndex - offsetRow - 10) < 0 ? 0 : (int)((SerienTable.SelectedIndex - offsetRow) / 10.0) * 10;
                    max = (min + 10) > matchcount1 ? matchcount1 : (min + 10);
                }
                else
                {
                    min = (SerienTable.SelectedIndex - offsetRow - 10) < firstindex ? firstindex : (int)((SerienTable.SelectedIndex - offsetRow - firstindex) / 10.0) * 10 + matchcount1;
                    max = (min + 10) > probecount1 + matchcount1 ? probecount1 + matchcount1 : (min + 10);
                }

                if (AllShots == null)
                {
                    AllShots = new Dictionary<int, List<ElementTrace>>();
                }
                AllShots.Clear();

                List<ElementTrace> elements = new List<ElementTrace>();
                // Sum rows sit directly below their shot rows, so subtracting the window size
                // gives the table row of the series' first shot, and AllShots is keyed by these
                // row indices. Example: sum row 14 over the shots in rows 12 and 13 gives keys 12
                // and 13.
                int startValue = SerienTable.SelectedIndex - (max - min);
                for (int i = min; i < max; i++)
                {
                    AllShots.Add(startValue, shots.ElementAt(i).Value);
                    startValue++;
                    matchElement = shots.ElementAt(i).Value.Where(n => n.Result != -1).FirstOrDefault();
                    if (matchElement != null)
                    {
                        elements.Add(matchElement);
                    }
                }

                // Numbering works as in UpdateView, with the series' last shot as the actual shot.
                TargetImage.StartShotNumber = (elements[0].IsMatch) ? (min - firstindex + 1) : (min + 1);
                TargetImage.ActualShotNumber = (elements[0].IsMatch) ? (SerienTable.SelectedIndex - offsetRow - matchcount1 + 1) : (SerienTable.SelectedIndex - offsetRow + 1);
                Dictionary<int, List<ElementTrace>> shotElemente = new Dictionary<int, List<ElementTrace>>();
                int startNumb = TargetImage.StartShotNumber;
                foreach (var element in elements)
                {
                    shotElemente.Add(startNumb, new List<ElementTrace>() { element });
                    startNumb++;
                }
                TargetImage.ShotElemente = shotElemente;

                if (SelectionChanged != null)
                {
                    SelectionChanged(SerienTable.Items[SerienTable.SelectedIndex], null);
                }
            }
        }

        /// <summary>
        /// Handles a block sum row and shows all shots of its block at once. lastIndex counts
        /// entries that have a scored element of the row's kind; for a match block the range starts
        /// after the matchcount practice entries.
        /// </summary>
        private void UpdateForGesamtSumRow()
        {
            var item = (SerienTableRow)SerienTable.SelectedItem;
            var shots = ProviderFactory.Instance.ShotSourceProvider.Shots;
            var lastIndex = shots.Values.Where(n => n.Where(n1 => n1.Result != -1).FirstOrDefault(n1 => n1.IsMatch == item.IsMatch) != null).Count();
            int matchcount = 0; int firstindex = 0;
            int endIndex = 0;
            if (item.IsMatch)
            {
                matchcount = shots.Values.Where(n => n.Where(n1 => n1.Result != -1).FirstOrDefault(n1 => !n1.IsMatch) != null).Count();
                firstindex = matchcount;
                endIndex = lastIndex + matchcount;
            }
            else
            {
                endIndex = lastIndex;
            }

            if (AllShots == null)
            {
                AllShots = new Dictionary<int, List<ElementTrace>>();
            }
            AllShots.Clear();

            //bis die letzte Serie auf einmal angezeigt wird
            int startValue = 1;
            // Example: with 12 practice entries, startValue becomes 1 + 12 + 2 + 2 = 17, the table
            // row of the first match shot.
            if (item.IsMatch)
            {
                startValue = startValue + matchcount;
                // Adds the number of practice series, matchcount / 10 rounded up: 12 practice
                // entries give 2.
                startValue = startValue + ((int)(matchcount / 10) + (((matchcount / 10.0 - (int)(matchcount / 10.0)) > 0) ? 1 : 0));
                startValue += 2; //Matchzähler und KK-Zähler
            }

            int counter = 1;
            List<ElementTrace> elements = new List<ElementTrace>();
            for (int i = firstindex; i < endIndex; i++)
            {
                AllShots.Add(startValue, shots.ElementAt(i).Value);
                // After every tenth shot one extra row is skipped for the series sum row, so the
                // keys run 1 to 10, then 12, 13 and so on.
                if (counter == 10)
                {
                    counter = 0;
                    startValue++;
                }
                counter++;
                startValue++;
                var matchElement = shots.ElementAt(i).Value.Where(n => n.Result != -1).FirstOrDefault();
                if (matchElement != null)
                {
                    elements.Add(matchElement);
                }
            }

            // Numbering starts at 1 in either block, and the actual shot is the block's last one:
            // with 5 match shots it is 5.
            TargetImage.StartShotNumber = (elements[0].IsMatch) ? (firstindex - matchcount + 1) : (firstindex + 1);
            TargetImage.ActualShotNumber = (elements[0].IsMatch) ? (endIndex - matchcount) : (endIndex);
            Dictionary<int, List<ElementTrace>> shotElemente = new Dictionary<int, List<ElementTrace>>();
            int startNumb = TargetImage.StartShotNumber;
            foreach (var element in elements)
            {
                shotElemente.Add(startNumb, new List<ElementTrace>() { element });
                startNumb++;
            }
            TargetImage.ShotElemente = shotElemente;

            if (SelectionChanged != null)
            {
                SelectionChanged(SerienTable.Items[SerienTable.SelectedIndex], null);
            }
        }

        /// <summary>
        /// Forwards only key-ups that are not yet handled and whose key is not in toggled state.
        /// </summary>
        private void SerienTable_KeyUp(object sender, KeyEventArgs e)
        {
            if (CustomerKeyUp != null && !e.IsToggled && !e.Handled)
            {
                CustomerKeyUp(this, e);
            }
        }

        /// <summary>
        /// Gives the table the height the target image leaves over: a control 800 high with a 500
        /// high image leaves 300 for the table.
        /// </summary>
        private void TargetImage_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                if (ActualHeight - TargetImage.ActualHeight >= 0)
                {
                    SerienTable.Height = ActualHeight - e.NewSize.Height;
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the selection timer and tells the garbage collector that no finalization is
        /// needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work. The timer is disposed and set to null, so a
        /// second Dispose call does nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mSelectedTimer != null)
                {
                    mSelectedTimer.Dispose();
                    mSelectedTimer = null;
                }
            }
        }

        #endregion
    }
}
