/*
 * Builds a table of shots from the shared shot source provider and keeps a target image control in
 * step with the row the user selects. Constructors store target, caliber and configuration, load
 * the direction arrow bitmaps, then build columns and rows through Refresh or InitControl.
 * InitControl turns every dictionary entry that has a hit into a numbered row, closes each run of
 * ten with a sum row, and ends each probe or match section with a grand-total row. A selection
 * change restarts a 500 ms timer whose Elapsed handler runs UpdateView on the UI thread.
 * UpdateView maps the selected row back to a dictionary position and hands a window of shots to
 * TargetImage, so it depends on the exact order in which InitControl inserts header, sum and total
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaction logic for ShotTableControl.xaml
    /// </summary>
    public partial class ShotTableControl : UserControl, IDisposable
    {
        /// <summary>
        /// Assigned first in both constructors because column building, which looks up every header
        /// and tooltip key through it, runs later in the same constructor.
        /// </summary>
        private readonly LanguageProvider langProvider;

        /// <summary>
        /// Public delegate field rather than an event. UpdateView and its two helpers invoke it
        /// after TargetImage has been updated, passing the selected table row as sender and null as
        /// the arguments.
        /// </summary>
        public SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Invoked from SerienTable_KeyUp with this control as sender and the original key
        /// arguments.
        /// </summary>
        public KeyEventHandler CustomerKeyUp;

        /// <summary>
        /// Default constructor: takes target, caliber and configuration from the provider factory,
        /// then calls Refresh(true). Refresh also sets the zoom step, re-reads the configuration
        /// and re-initialises TargetImage before it builds columns and rows.
        /// </summary>
        public ShotTableControl()
        {
            langProvider = ProviderFactory.Instance.LanguageProvider;

            InitializeComponent();

            TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            // Must run before any row is built, because each shot row and every CalcSum call reads
            // _directionImages; while the array is still null those reads would throw.
            LoadDirectionImages();
            Refresh(true);
        }

        /// <summary>
        /// Takes target, caliber and configuration from the caller. Unlike the default constructor
        /// it goes straight to InitControl, so TargetImage gets no zoom step and no ReInit here.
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

        #region Properties

        /// <summary>
        /// Read by Refresh to choose TargetImage.ZoomStep, and passed to the score calculation when
        /// a shot has no AnlagenShot.
        /// </summary>
        public Target TargetType { get; set; }

        /// <summary>
        /// Passed with TargetType to the score calculation and, when there are no shots, to
        /// TargetImage.
        /// </summary>
        public Kaliber Kaliber { get; set; }

        /// <summary>
        /// InsertColumns reads its column flags from the provider's current configuration, but
        /// reads the numbers it puts into tooltips (seconds and points before or after the shot)
        /// from this property. Refresh overwrites it with the provider's configuration.
        /// </summary>
        public Configuration Configuration { get; set; }

        /// <summary>
        /// Cleared on every non-empty selection update. UpdateForSumRow and UpdateForGesamtSumRow
        /// refill it with keys that equal the table row indexes of the shot rows involved; the
        /// plain shot-row path leaves it empty.
        /// </summary>
        public Dictionary<int, List<ElementTrace>> AllShots { get; set; }

        #endregion

        #region events

        /// <summary>
        /// Hooked to MouseLeftButtonDown on the cell grid of every text column. A second click
        /// within the double-click interval replays a Space key through ProcessInput, so a double
        /// click reaches the same key handlers as pressing Space.
        /// </summary>
        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ProcessInput(Key.Space);
            }
        }

        /// <summary>
        /// Builds one KeyEventArgs for the primary keyboard and raises it on this control, first as
        /// KeyDown and then as KeyUp. Routing starts at this control, so handlers on this control
        /// and its ancestors receive the key.
        /// </summary>
        internal void ProcessInput(Key key)
        {
            KeyEventArgs e = new KeyEventArgs(InputManager.Current.PrimaryKeyboardDevice, Keyboard.PrimaryDevice.ActiveSource, Environment.ProcessorCount, key)
            {
                RoutedEvent = KeyDownEvent
            };
            RaiseEvent(e);
            // The same args object is reused, so anything the KeyDown handlers set on it, such as
            // Handled, is still set when KeyUp is raised.
            e.RoutedEvent = KeyUpEvent;
            RaiseEvent(e);
        }
        #endregion

        /// <summary>
        /// Builds a cell template in code. In the text variant a Grid holds a Border with a
        /// right-aligned TextBlock bound to bindingpath, plus a header-style Thumb; the tooltip
        /// goes on both Grid and Border, and the double-click handler is attached. In the image
        /// variant the Grid holds an Image bound to Direction, a ContentPresenter bound to
        /// bindingpath2 with toolTip2, and the Thumb; bindingpath and toolTip do not reach any
        /// element there.
        /// </summary>
        private DataTemplate CreateColumnTemplate(string bindingpath, string toolTip, bool hasImage = false, string bindingpath2 = null, string toolTip2 = null)
        {
            DataTemplate template = new DataTemplate();
            if (!hasImage)
            {
                FrameworkElementFactory dockPanel = new FrameworkElementFactory(typeof(DockPanel));
                dockPanel.SetValue(DockPanel.LastChildFillProperty, true);

                FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
                // The tooltip is set on the Grid as well as on the Border, so hovering anywhere in
                // the cell shows it, including over the gripper area.
                grid.SetValue(FrameworkElement.ToolTipProperty, toolTip);

                FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
                border.SetValue(Border.BorderThicknessProperty, new Thickness(0));
                border.SetValue(Border.PaddingProperty, new Thickness(0));
                border.SetValue(FrameworkElement.ToolTipProperty, toolTip);

                FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
                textBlock.SetValue(TextBlock.TextProperty, new Binding(bindingpath));
                textBlock.SetValue(FrameworkElement.MarginProperty, new Thickness(0));
                textBlock.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                // The name must be set before SetCellTrigger runs, because its setters target the
                // TextBlock by this name; for example "P2HR_ValueStr" gives
                // "TextblockP2HR_ValueStr".
                textBlock.Name = "Textblock" + bindingpath;
                border.AppendChild(textBlock);

                // Adds colour triggers only for paths of the form prefix_ValueStr; every other
                // path leaves the template without triggers.
                SetCellTrigger(bindingpath, textBlock, template);

                FrameworkElementFactory gripper = new FrameworkElementFactory(typeof(Thumb));
                gripper.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                // The negative right margin lets the thumb reach 15 units past the cell's right
                // edge, over the column boundary.
                gripper.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, -15, 0));
                gripper.SetResourceReference(FrameworkElement.StyleProperty, "GridViewColumnHeaderGripper");

                grid.AppendChild(border);
                grid.AppendChild(gripper);
                // The handler receives every left press on the grid; OnDoubleClick itself keeps
                // only those with ClickCount 2.
                grid.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnDoubleClick));
                dockPanel.AppendChild(grid);

                template.VisualTree = dockPanel;
            }
            else
            {
                FrameworkElementFactory dockPanel = new FrameworkElementFactory(typeof(DockPanel));
                dockPanel.SetValue(DockPanel.LastChildFillProperty, true);

                FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));

                FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                // Bound to the row's Direction bitmap whatever bindingpath was passed.
                image.SetValue(Image.SourceProperty, new Binding("Direction"));
                image.SetValue(FrameworkElement.WidthProperty, 12d);

                FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
                border.SetValue(Border.BorderThicknessProperty, new Thickness(0));
                border.SetValue(Border.PaddingProperty, new Thickness(0));
                border.SetValue(FrameworkElement.ToolTipProperty, toolTip2);

                FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
                presenter.SetValue(FrameworkElement.MarginProperty, new Thickness(0));
                presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                // In the one call that uses this branch, bindingpath2 is "GesShotTimeStr", so the
                // cell shows the formatted time next to the arrow.
                presenter.SetValue(ContentPresenter.ContentProperty, new Binding(bindingpath2));
                border.AppendChild(presenter);

                FrameworkElementFactory gripper = new FrameworkElementFactory(typeof(Thumb));
                gripper.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                gripper.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, -15, 0));
                gripper.SetResourceReference(FrameworkElement.StyleProperty, "GridViewColumnHeaderGripper");

                grid.AppendChild(image);
                grid.AppendChild(border);
                grid.AppendChild(gripper);
                dockPanel.AppendChild(grid);

                template.VisualTree = grid;
            }
            return template;
        }

        /// <summary>
        /// Adds two DataTriggers that colour the named TextBlock by the row's prefix_Color value: 1
        /// turns it green, -1 turns it red, and any other value keeps the default foreground. The
        /// prefix is the text before the first underscore, so "P2HR_ValueStr" binds "P2HR_Color".
        /// "P2_10_ValueStr" yields prefix "P2", fails the prefix_ValueStr test and gets no trigger,
        /// while "ShotValueStr" and "Nr" have no underscore and return at once.
        /// </summary>
        private static void SetCellTrigger(string bindingpath, FrameworkElementFactory textblock, DataTemplate dt)
        {
            if (bindingpath.IndexOf("_", StringComparison.Ordinal) == -1)
                return;

            string prefix = bindingpath.Substring(0, bindingpath.IndexOf("_"));
            if (bindingpath != prefix + "_ValueStr")
                return;

            DataTrigger trigger = new DataTrigger { Binding = new Binding(prefix + "_Color"), Value = 1 };
            // The setter's target name scopes it to the TextBlock inside each generated cell
            // rather than to the template root.
            trigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Green, textblock.Name));
            dt.Triggers.Add(trigger);

            trigger = new DataTrigger { Binding = new Binding(prefix + "_Color"), Value = -1 };
            trigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Red, textblock.Name));
            dt.Triggers.Add(trigger);
        }

        /// <summary>
        /// Rebuilds the GridView columns only when newcolumns is true; with false it only makes
        /// sure a configuration is loaded. Four base columns (number, value, arrow/time, optional
        /// rhythm) always come first. After them the method can return early, and otherwise each
        /// enabled configuration flag adds one metric column, in a fixed order.
        /// </summary>
        private void InsertColumns(bool newcolumns = false)
        {
            Stopwatch watch1 = new Stopwatch();
            watch1.Start();
           
            var configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            // Loads the configuration on first use, when the provider has none yet, and reads it
            // again after loading.
            if (configuration == null)
            {
                ProviderFactory.Instance.ConfigurationProvider.Load();
                configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            }

            // The columns can only be built when the table's View is a GridView; otherwise the
            // method leaves the view untouched.
            GridView view = SerienTable.View as GridView;
            if (view == null)
                return;

            if (newcolumns == true)
            {
                // All columns are removed first, so repeated refreshes do not stack duplicate
                // columns.
                view.Columns.Clear();

                watch1.Stop();
                watch1.Reset();
                watch1.Start();
               
                GridViewColumn column;
                
                #region add Columns

                column = new GridViewColumn();
                column.Header = langProvider.GetText("Text222");
                column.Width = 38;
                column.CellTemplate = CreateColumnTemplate("Nr", langProvider.GetText("Text224"));
                view.Columns.Add(column);

                column = new GridViewColumn();
                column.Header = langProvider.GetText("Text223");
                column.Width = 50;
                column.CellTemplate = CreateColumnTemplate("ShotValueStr", langProvider.GetText("Text225"));
                view.Columns.Add(column);

                column = new GridViewColumn();
                column.Header = "R";
                column.Width = 65;
                // The image column shows the direction arrow and the GesShotTimeStr value; its
                // tooltip comes from the last argument, because the image branch does not use the
                // second one.
                column.CellTemplate = CreateColumnTemplate("Direction", langProvider.GetText("Text226"), true, "GesShotTimeStr", langProvider.GetText("Text227"));
                view.Columns.Add(column);

                if (configuration.ShotRhytmusColumn)
                {
                    column = new GridViewColumn();
                    column.Header = "RYTH";
                    column.Width = 50;
                    column.CellTemplate = CreateColumnTemplate("RYTH_ValueStr", langProvider.GetText("Text228"));
                    view.Columns.Add(column);
                }

                #endregion // add Columns


                // Stops before any metric column when there is no shot dictionary, or, in the
                // check below, when the dictionary has entries but none holds more than two trace
                // elements. For example, a single shot with two elements matches nothing in Count
                // > 2, so only the base columns remain.
                if (ProviderFactory.Instance.ShotSourceProvider.Shots == null) return;

                // falls nur ein Treffer nachher nichts mehr ausgeben
                if (ProviderFactory.Instance.ShotSourceProvider.Shots.Where(n => n.Value.Count > 2).Count() == 0 && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0) return;

                // An empty, non-null dictionary gets past the previous check because that check
                // requires Count > 0; with IsOnlyShot set, an empty set ends here instead.
                if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot)
                {
                    if (ProviderFactory.Instance.ShotSourceProvider.Shots == null ||
                        ProviderFactory.Instance.ShotSourceProvider.Shots.Count == 0)
                        return;
                }

                if (configuration.Teiler)
                {
                    column = new GridViewColumn();
                    column.Header = "Teiler";
                    // A width of NaN makes the GridView column size itself to its content.
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2Teiler_ValueStr", "Teiler");
                    view.Columns.Add(column);
                }

                if (configuration.Phase1Speed)
                {
                    column = new GridViewColumn();
                    column.Header = "P1GS";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P1SP_ValueStr", langProvider.GetText("Text420"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase1Winkel)
                {
                    column = new GridViewColumn();
                    column.Header = "P1AW";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P1AW_ValueStr", langProvider.GetText("Text421"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase1Pendelwert)
                {
                    column = new GridViewColumn();
                    column.Header = "P1PW";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P1PW_ValueStr", langProvider.GetText("Text422"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2Area)
                {
                    column = new GridViewColumn();
                    column.Header = "P2H1";
                    column.Width = Double.NaN;
                    // The configured SecondsBeforeShot value fills the {0} placeholder of the
                    // localized tooltip text.
                    column.CellTemplate = CreateColumnTemplate("P2HR_ValueStr", string.Format(langProvider.GetText("Text423"), Configuration.SecondsBeforeShot));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2Area200)
                {
                    column = new GridViewColumn();
                    column.Header = "P2H2";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2HR200_ValueStr", string.Format(langProvider.GetText("Text424"), Configuration.MillisecondsBeforeShot));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2SD)
                {
                    column = new GridViewColumn();
                    column.Header = "P2SD";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2SD_ValueStr", langProvider.GetText("Text425"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2Speed)
                {
                    column = new GridViewColumn();
                    column.Header = "P2GS";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2SP_ValueStr", langProvider.GetText("Text426"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2DW)
                {
                    column = new GridViewColumn();
                    column.Header = "P2DW";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2DW_ValueStr", string.Format(langProvider.GetText("Text427"), Configuration.DeepPointBeforeShot));
                    view.Columns.Add(column);
                }


                if (configuration.Phase2_10)
                {
                    column = new GridViewColumn();
                    column.Header = "10.0";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2_10_ValueStr", langProvider.GetText("Text428"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2_10A0)
                {
                    column = new GridViewColumn();
                    column.Header = "10a0";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2_10A0_ValueStr", langProvider.GetText("Text429"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2_105)
                {
                    column = new GridViewColumn();
                    column.Header = "10.5";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2_105_ValueStr", langProvider.GetText("Text430"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2_10A5)
                {
                    column = new GridViewColumn();
                    column.Header = "10a5";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2_10A5_ValueStr", langProvider.GetText("Text431"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2_L)
                {
                    column = new GridViewColumn();
                    column.Header = "mm/s";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P2_L_ValueStr", langProvider.GetText("Text432"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase2_TT)
                {
                    column = new GridViewColumn();
                    column.Header = "P2TT";
                    // The one metric column with a fixed width of 60 instead of automatic sizing.
                    column.Width = 60;
                    column.CellTemplate = CreateColumnTemplate("P2_TT_ValueStr", langProvider.GetText("Text444"));
                    view.Columns.Add(column);
                }

                if (configuration.Phase3Area)
                {
                    column = new GridViewColumn();
                    column.Header = "P3H1";
                    column.Width = Double.NaN;
                    // Both configured values are divided by 1000.0 before formatting; for example,
                    // 500 and 1500 appear as 0.5 and 1.5.
                    column.CellTemplate = CreateColumnTemplate("P3HR_ValueStr", string.Format(langProvider.GetText("Text433"), Configuration.SecondsAfterShotMin / 1000.0, Configuration.SecondsAfterShotMax / 1000.0));
                    view.Columns.Add(column);
                }

                if (configuration.Phase3SD)
                {
                    column = new GridViewColumn();
                    column.Header = "P3SD";
                    column.Width = Double.NaN;
                    column.CellTemplate = CreateColumnTemplate("P3SD_ValueStr", langProvider.GetText("Text434"));
                    view.Columns.Add(column);
                }

                watch1.Stop();
            }
        }

        /// <summary>
        /// Creates a new row collection and fills it from the shot dictionary. It builds the
        /// columns, recreates the selection timer, reduces each entry with a hit to a triple, and
        /// walks the triples to emit shot rows, sum rows every ten shots, and section totals. A
        /// switch from probe to match shots adds the "M A T C H" header. Optional highlighting runs
        /// last, and then the collection becomes ItemsSource. Without shots the table gets an empty
        /// collection and TargetImage gets an empty shot set. Any exception is logged, and
        /// ItemsSource is then left as it was.
        /// </summary>
        private void InitControl(bool newcolumns)
        {
            try
            {
               
                Stopwatch watch1 = new Stopwatch();
                watch1.Start();
               
                // A fresh collection on every call; it replaces the previous ItemsSource as a
                // whole, not row by row.
                ObservableCollection<SerienTableRow> shotrows = new ObservableCollection<SerienTableRow>();
                InsertColumns(newcolumns);

                watch1.Stop();
                watch1.Reset();
                watch1.Start();
               
                if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
                {
                    // The old timer is disposed before a new one is created. The new timer is not
                    // started here: SerienTable_SelectionChanged sets its 500 ms interval and
                    // starts it.
                    if (mSelectedTimer != null)
                    {
                        mSelectedTimer.Dispose();
                        mSelectedTimer = null;
                    }
                    mSelectedTimer = new Timer();
                    mSelectedTimer.Elapsed += mSelectedTimer_Elapsed;

                    // Row number shown in Nr for each shot; it counts through a section and
                    // restarts at 1 when the match section begins.
                    int counter = 1;

                    var alleShots = ProviderFactory.Instance.ShotSourceProvider.Shots;
                    //alle Schüsse mit Ergebnis != -1 Filtern
                    List<ElementTrace[]> lstShots = new List<ElementTrace[]>();

                    // Lazy query that keeps entries with at least one element whose Result is not
                    // NoHit. It is enumerated again later by shots.ElementAt(i); index i lines up
                    // with lstShots because both come from this same filter in the same order.
                    var shots = alleShots.Where(n => 
                            n.Value.Count > 0 && n.Value.FirstOrDefault(m => m.Result != ShotValue.NoHit) != null
                    );
                    if (shots.Any())
                    {
                        // Each triple holds [0] the entry's first element, [1] its first hit
                        // element (never null after the filter above) and [2] its last element.
                        // Slot 1 supplies all values of a row, and slot 2 supplies its time.
                        lstShots = shots.Select(n => new ElementTrace[]{n.Value.First(),  
                            n.Value.Where(m => m.Result != ShotValue.NoHit).FirstOrDefault(), 
                            n.Value.Last() }).ToList();
                    }
                   
                    // Every entry, including those without a hit, so its indexes need not match
                    // lstShots. It is used only for the start time of the first shot and for the
                    // time of the very last element.
                    List<List<ElementTrace>> elementshotslist = alleShots.Select(n => n.Value).ToList();

                    // serienshotindex is one more than the number of shots in the open group, and
                    // serienshotindex2 is one more than the number of sum rows closed in the
                    // current section. Minus one, each serves as the divisor in CalcSum.
                    int serienshotindex = 1;
                    int serienshotindex2 = 1;

                    // gessumrow adds up the closed sum rows of the current section, and summrow
                    // adds up the shots of the open group; both are replaced with new rows when a
                    // section or group starts.
                    SerienTableRow gessumrow = new SerienTableRow();
                    gessumrow.IsGesamtSumRow = true;
                    SerienTableRow summrow = new SerienTableRow();
                    summrow.IsSumRow = true;
                    // Always the first item in the table; the row-to-shot mapping in UpdateView
                    // counts it as one of the rows to skip.
                    SerienTableRow headerrow = new SerienTableRow();

                    headerrow.IsHeader = true;
                    headerrow.Text = langProvider.GetText("Text435");
                    // Inserted only once, at the first switch into the match section;
                    // isSetAfterShot guards it.
                    SerienTableRow matchheaderrow = new SerienTableRow();
                    matchheaderrow.IsHeader = true;
                    matchheaderrow.Text = "M A T C H";
                    matchheaderrow.IsMatch = true;

                    shotrows.Add(headerrow);

                    // Number of shots in the open group. A non-zero value after the loop means a
                    // partial group still needs its sum and total rows.
                    int beginn = 0;
                    // Compared with each shot's IsMatch; the section-switch block runs whenever
                    // they differ and then sets this flag to true.
                    bool ifmatch = false;
                    bool isSetAfterShot = false;

                    // Counts the shots in the open group whose AllgemRythmus is 0. It goes to
                    // CalcSum as nullTimeCount, which leaves those shots out of the rhythm
                    // average.
                    int matchShotNumbers = 0;

                    watch1.Stop();
                    watch1.Reset();
                    watch1.Start();
                   

                    // DateTime.MinValue in these provider times means no start time is set; every
                    // time calculation below first checks for it.
                    DateTime lastProbeTime = ProviderFactory.Instance.ShotSourceProvider.StartProbe;
                    DateTime lastMatchTime = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
                    // Reference time from which each shot's time is measured; at the end of each
                    // iteration it moves to that shot's last element time.
                    DateTime laststarttime = DateTime.MinValue;
                    for (int i = 0; i < lstShots.Count; i++)
                    {
                        // The first shot is timed from StartProbe when it is set, and otherwise
                        // from the first element of the first dictionary entry, which can be an
                        // entry without a hit.
                        if (i == 0 && lastProbeTime != DateTime.MinValue)
                        {
                            laststarttime = lastProbeTime;
                        }
                        else if (i == 0 && elementshotslist[i].FirstOrDefault() != null)
                        {
                            laststarttime = elementshotslist[i].First().Time;
                           
                        }
                        // When no match start is known, the current start time is used instead;
                        // both stay MinValue if neither is known.
                        if (lastMatchTime == DateTime.MinValue)
                        {
                            lastMatchTime = laststarttime;
                        }

                        bool match = false;
                        var mshots = lstShots[i];
                        if (mshots[1] != null)
                        {
                            if (mshots[1].IsMatch != ifmatch)
                            {
                                // Entering the match section closes the open probe group and the
                                // probe total, then resets numbering and accumulators for the
                                // match rows.
                                ifmatch = true;

                                // A sum row's Nr adds up the integer parts of its shot values, so
                                // a positive Nr stands for an open group with scoring shots. For
                                // example, shots of 9.8 and 10.4 give Nr 9 + 10 = 19.
                                if (summrow.Nr > 0)
                                {
                                    // Adds the gap between the last probe shot and the match start
                                    // to the open group's times, but only when the match start is
                                    // later.
                                    if (laststarttime != DateTime.MinValue && lastMatchTime != DateTime.MinValue &&
                                        lastMatchTime > laststarttime)
                                    {
                                        summrow.ShotTime += Math.Round(lastMatchTime.Subtract(laststarttime).TotalSeconds, 2);
                                        summrow.GesShotTime += Math.Round(lastMatchTime.Subtract(laststarttime).TotalSeconds, 2);
                                        laststarttime = lastMatchTime;
                                    }
                                    // Turns the group sums into averages over the group's shot
                                    // count.
                                    CalcSum(summrow, serienshotindex - 1, matchShotNumbers);
                                    shotrows.Add(summrow);
                                    matchShotNumbers = 0;
                                    serienshotindex2++;
                                    gessumrow.Nr += summrow.Nr;
                                    gessumrow.IsMatch = summrow.IsMatch;
                                    gessumrow.P1SP_Value += summrow.P1SP_Value;
                                    gessumrow.P1AW_Value += summrow.P1AW_Value;
                                    gessumrow.P1PW_Value += summrow.P1PW_Value;
                                    gessumrow.P2HR_Value += summrow.P2HR_Value;
                                    gessumrow.P2HR200_Value += summrow.P2HR200_Value;
                                    gessumrow.P2SD_Value += summrow.P2SD_Value;
                                    gessumrow.P2SP_Value += summrow.P2SP_Value;
                                    gessumrow.P2DW_Value += summrow.P2DW_Value;
                                    gessumrow.P2_10_Value += summrow.P2_10_Value;
                                    gessumrow.P2_10A0_Value += summrow.P2_10A0_Value;
                                    gessumrow.P2_105_Value += summrow.P2_105_Value;
                                    gessumrow.P2_10A5_Value += summrow.P2_10A5_Value;
                                    gessumrow.P2_L_Value += summrow.P2_L_Value;
                                    gessumrow.P2_TT_Value += summrow.P2_TT_Value;
                                    gessumrow.P2Teiler_Value += summrow.P2Teiler_Value;
                                    gessumrow.P3HR_Value += summrow.P3HR_Value;
                                    gessumrow.P3SD_Value += summrow.P3SD_Value;
                                    gessumrow.RYTH_Value += summrow.RYTH_Value;
                                    // The last row added is the sum row just closed, so the total
                                    // takes its last shot number.
                                    gessumrow.LastNr = shotrows[shotrows.Count - 1].LastNr;
                                    gessumrow.ShotTime += summrow.ShotTime;
                                    gessumrow.GesShotTime += summrow.GesShotTime;
                                    gessumrow.ShotValue += summrow.ShotValue;
                                    // Divides the total by the number of sum rows, which averages
                                    // the group averages without weighting. For example, groups of
                                    // 10 and 4 shots with averages of 50 and 30 show 40. ShotValue
                                    // stays a plain sum.
                                    CalcSum(gessumrow, serienshotindex2 - 1, 0);
                                    shotrows.Add(gessumrow);
                                    // Records that sections were closed in this iteration; the
                                    // group-close check further down requires this flag to be
                                    // false.
                                    match = true;
                                    beginn = 0;
                                }

                                if (isSetAfterShot == false)
                                {
                                    shotrows.Add(matchheaderrow);
                                    isSetAfterShot = true;
                                }
                                counter = 1;
                                summrow = new SerienTableRow();
                                summrow.IsSumRow = true;
                                serienshotindex = 1;
                                gessumrow = new SerienTableRow();
                                gessumrow.IsGesamtSumRow = true;
                                serienshotindex2 = 1;
                              

                                // The first match shot is timed from the match start. The end
                                // reference becomes the time of the last element of the last
                                // dictionary entry, which is later used to add the closing gap.
                                laststarttime = lastMatchTime;
                                lastMatchTime = elementshotslist.Last().Last().Time;
                            }

                            // The score comes from AnlagenShot.Result when one is attached;
                            // otherwise it is computed from the shot's X/Y (cast to float) for the
                            // current target type and caliber.
                            double result = mshots[1].AnlagenShot != null ? mshots[1].AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)mshots[1].X, (float)mshots[1].Y), TargetType, Kaliber);

                            {

                                double diff = 0;
                                {
                                    // Seconds from the reference time to the shot's last element,
                                    // rounded to two decimals. For example, a reference of
                                    // 10:00:00 and a last element at 10:00:42.356 give 42.36,
                                    // shown as "42.4".
                                    diff = Math.Round(mshots[2].Time.Subtract(laststarttime).TotalSeconds, 2);
                                    SerienTableRow scheiheader = new SerienTableRow
                                    {
                                        ShotDatas = shots.ElementAt(i).Value,
                                        Nr = counter,
                                        ShotValue = result,
                                        ShotValueStr = string.Format("{0:F1}", result),
                                        ShotTime = diff,
                                        ShotTimeStr = string.Format("{0:F1}", diff),
                                        IsSumRow = false,
                                        LastNr = counter,
                                        IsMatchKennung = mshots[1].IsMatch ? "M" : "P",
                                        HasNoElridexShot = mshots[1].HasNoElridexShot
                                    };

                                    counter++;
                                    // The arrow uses the same source as the score: AnlagenShot
                                    // coordinates when present, otherwise the trace point.
                                    double directionXValue = mshots[1].AnlagenShot != null ? mshots[1].AnlagenShot.X : mshots[1].X;
                                    double directionYValue = mshots[1].AnlagenShot != null ? mshots[1].AnlagenShot.Y : mshots[1].Y;
                                    scheiheader.Direction = DirectionImage(result, directionXValue, directionYValue);

                                    scheiheader.P1SP_Value = mshots[1].Phase1Speed;
                                    scheiheader.P1SP_ValueStr = string.Format("{0:F1}", scheiheader.P1SP_Value);
                                    scheiheader.P1AW_Value = mshots[1].Phase1Winkel;
                                    scheiheader.P1AW_ValueStr = string.Format("{0:F1}", scheiheader.P1AW_Value);
                                    scheiheader.P1PW_Value = mshots[1].Phase1Pendelwert;
                                    scheiheader.P1PW_ValueStr = string.Format("{0:F1}", scheiheader.P1PW_Value);
                                    scheiheader.P2HR_Value = mshots[1].Phase2Halteflaeche;
                                    scheiheader.P2HR_ValueStr = string.Format("{0:F1}", scheiheader.P2HR_Value);
                                    scheiheader.P2HR200_Value = mshots[1].Phase2Halteflaeche200;
                                    scheiheader.P2HR200_ValueStr = string.Format("{0:F1}", scheiheader.P2HR200_Value);
                                    scheiheader.P2SD_Value = mshots[1].Phase2ShotDistance;
                                    scheiheader.P2SD_ValueStr = string.Format("{0:F1}", scheiheader.P2SD_Value);
                                    scheiheader.P2SP_Value = mshots[1].Phase2Speed;
                                    scheiheader.P2SP_ValueStr = string.Format("{0:F1}", scheiheader.P2SP_Value);

                                    // Stored with its sign flipped; for example, a Phase2DeepPoint
                                    // of 3.2 becomes -3.2, and sums and averages keep that sign.
                                    scheiheader.P2DW_Value = mshots[1].Phase2DeepPoint * -1;
                                    scheiheader.P2DW_ValueStr = string.Format("{0:F1}", scheiheader.P2DW_Value);

                                    scheiheader.P2_10_Value = mshots[1].Steadiness10;
                                    // F0 rounds to whole numbers and the percent sign is literal
                                    // text; for example, 87.6 shows as "88%".
                                    scheiheader.P2_10_ValueStr = string.Format("{0:F0}%", scheiheader.P2_10_Value);

                                    scheiheader.P2_10A0_Value = mshots[1].Steadiness10CenterOfTarget;
                                    scheiheader.P2_10A0_ValueStr = string.Format("{0:F0}%", scheiheader.P2_10A0_Value);

                                    scheiheader.P2_105_Value = mshots[1].Steadiness105;
                                    scheiheader.P2_105_ValueStr = string.Format("{0:F0}%", scheiheader.P2_105_Value);

                                    scheiheader.P2_10A5_Value = mshots[1].Steadiness105CenterOfTarget;
                                    scheiheader.P2_10A5_ValueStr = string.Format("{0:F0}%", scheiheader.P2_10A5_Value);

                                    scheiheader.P2_L_Value = mshots[1].TraceLength;
                                    scheiheader.P2_L_ValueStr = string.Format("{0:F1}", scheiheader.P2_L_Value);

                                    scheiheader.P2_TT_Value = mshots[1].Phase2TotalTime;
                                    // Two decimals with a literal "s"; for example, 1.234 shows as
                                    // "1.23s".
                                    scheiheader.P2_TT_ValueStr = string.Format("{0:F2}s", scheiheader.P2_TT_Value);

                                    scheiheader.P2Teiler_Value = mshots[1].Phase2Teiler;
                                    scheiheader.P2Teiler_ValueStr = string.Format("{0:F1}", scheiheader.P2Teiler_Value);

                                    scheiheader.P3HR_Value = mshots[1].Phase3Halteflaeche;
                                    scheiheader.P3HR_ValueStr = string.Format("{0:F1}", scheiheader.P3HR_Value);

                                    scheiheader.P3SD_Value = mshots[1].Phase3ShotDistance;
                                    scheiheader.P3SD_ValueStr = string.Format("{0:F1}", scheiheader.P3SD_Value);

                                    if (mshots[1].AllgemRythmus == 0)
                                        matchShotNumbers++;

                                    scheiheader.RYTH_Value = mshots[1].AllgemRythmus;
                                    // A negative rhythm leaves the text empty. Other values are
                                    // formatted as mm:ss from time zero, so 75 shows "01:15"; the
                                    // hour is not shown, so 3675 also shows "01:15".
                                    if (mshots[1].AllgemRythmus >= 0)
                                        scheiheader.RYTH_ValueStr = new DateTime().AddSeconds(mshots[1].AllgemRythmus).ToString("mm:ss");

                                    scheiheader.IsMatch = mshots[1].IsMatch;

                                    shotrows.Add(scheiheader);
                                    serienshotindex++;

                                    // The row is counted in the open group; the group is closed
                                    // below once ten shots are in it.
                                    beginn++;
                                    summrow.IsMatch = mshots[1].IsMatch;
                                    // counter has already moved on, so counter - 1 is this shot's
                                    // own number.
                                    summrow.LastNr = counter - 1;
                                    summrow.ShotValue += scheiheader.ShotValue;
                                    summrow.P1SP_Value += scheiheader.P1SP_Value;
                                    summrow.P1AW_Value += scheiheader.P1AW_Value;
                                    summrow.P1PW_Value += scheiheader.P1PW_Value;
                                    summrow.P2HR_Value += scheiheader.P2HR_Value;
                                    summrow.P2HR200_Value += scheiheader.P2HR200_Value;
                                    summrow.P2SD_Value += scheiheader.P2SD_Value;
                                    summrow.P2SP_Value += scheiheader.P2SP_Value;
                                    summrow.P2DW_Value += scheiheader.P2DW_Value;
                                    summrow.P2_10_Value += scheiheader.P2_10_Value;
                                    summrow.P2_10A0_Value += scheiheader.P2_10A0_Value;
                                    summrow.P2_105_Value += scheiheader.P2_105_Value;
                                    summrow.P2_10A5_Value += scheiheader.P2_10A5_Value;
                                    summrow.P2_L_Value += scheiheader.P2_L_Value;
                                    summrow.P2_TT_Value += scheiheader.P2_TT_Value;
                                    summrow.P2Teiler_Value += scheiheader.P2Teiler_Value;
                                    summrow.P3HR_Value += scheiheader.P3HR_Value;
                                    summrow.P3SD_Value += scheiheader.P3SD_Value;
                                    summrow.RYTH_Value += scheiheader.RYTH_Value;
                                    summrow.ShotTime += scheiheader.ShotTime;
                                    // GesShotTime gets the same per-shot times, but CalcSum
                                    // averages only ShotTime. A sum row therefore shows the
                                    // average interval in ShotTimeStr and the total time in
                                    // GesShotTimeStr.
                                    summrow.GesShotTime += scheiheader.ShotTime;
                                    // The cast truncates, so a 10.9 adds 10 to the sum row's Nr.
                                    summrow.Nr += (int) scheiheader.ShotValue;

                                    // serienshotindex starts at 1 and was just incremented, so it
                                    // first exceeds 10 right after the tenth shot of a group.
                                    if (serienshotindex > 10 && !match)
                                    {
                                        // Only for the final shot of all: adds the time from its
                                        // last element to the session end.
                                        if (laststarttime != DateTime.MinValue && lastMatchTime != DateTime.MinValue &&
                                       i + 1 == lstShots.Count && lastMatchTime > laststarttime)
                                        {
                                            summrow.ShotTime += Math.Round(lastMatchTime.Subtract(mshots[2].Time).TotalSeconds, 2);
                                            summrow.GesShotTime += Math.Round(lastMatchTime.Subtract(mshots[2].Time).TotalSeconds, 2);
                                        }

                                        CalcSum(summrow, serienshotindex - 1, matchShotNumbers);
                                        shotrows.Add(summrow);
                                        serienshotindex2++;
                                        matchShotNumbers = 0;
                                        gessumrow.Nr += summrow.Nr;
                                        gessumrow.IsMatch = summrow.IsMatch;
                                        gessumrow.P1SP_Value += summrow.P1SP_Value;
                                        gessumrow.P1AW_Value += summrow.P1AW_Value;
                                        gessumrow.P1PW_Value += summrow.P1PW_Value;
                                        gessumrow.P2HR_Value += summrow.P2HR_Value;
                                        gessumrow.P2HR200_Value += summrow.P2HR200_Value;
                                        gessumrow.P2SD_Value += summrow.P2SD_Value;
                                        gessumrow.P2SP_Value += summrow.P2SP_Value;
                                        gessumrow.P2DW_Value += summrow.P2DW_Value;
                                        gessumrow.P2_10_Value += summrow.P2_10_Value;
                                        gessumrow.P2_10A0_Value += summrow.P2_10A0_Value;
                                        gessumrow.P2_105_Value += summrow.P2_105_Value;
                                        gessumrow.P2_10A5_Value += summrow.P2_10A5_Value;
                                        gessumrow.P2_L_Value += summrow.P2_L_Value;
                                        gessumrow.P2_TT_Value += summrow.P2_TT_Value;
                                        gessumrow.P2Teiler_Value += summrow.P2Teiler_Value;
                                        gessumrow.P3HR_Value += summrow.P3HR_Value;
                                        gessumrow.P3SD_Value += summrow.P3SD_Value;
                                        gessumrow.RYTH_Value += summrow.RYTH_Value;
                                        gessumrow.LastNr = summrow.LastNr;
                                        gessumrow.ShotTime += summrow.ShotTime;
                                        gessumrow.GesShotTime += summrow.GesShotTime;
                                        gessumrow.ShotValue += summrow.ShotValue;

                                        // After the final shot no partial group remains for the
                                        // code after the loop, because beginn is reset below, so
                                        // the total has to be added here.
                                        if (i == lstShots.Count - 1)
                                        {
                                            CalcSum(gessumrow, serienshotindex2 - 1, 0);
                                            shotrows.Add(gessumrow);
                                        }

                                        // Looks at the next shot. When it starts the match
                                        // section, the total and the match header are added now.
                                        // The next iteration then finds a fresh sum row with Nr 0,
                                        // so it does not close anything a second time.
                                        if (i + 1 <= lstShots.Count - 1)
                                        {
                                            mshots = lstShots[i + 1];
                                            if (mshots[1].IsMatch != ifmatch)
                                            {
                                                CalcSum(gessumrow, serienshotindex2 - 1, 0);
                                                shotrows.Add(gessumrow);
                                                if (isSetAfterShot == false)
                                                {
                                                    shotrows.Add(matchheaderrow);
                                                    isSetAfterShot = true;
                                                }
                                            }
                                        }

                                        summrow = new SerienTableRow();
                                        summrow.IsSumRow = true;
                                        serienshotindex = 1;
                                        beginn = 0;
                                    }

                                    // Uses lstShots[i] and not mshots, which may already hold the
                                    // next triple; the next shot's time is measured from this
                                    // shot's last element.
                                    laststarttime = lstShots[i][2].Time;
                                }
                            }
                        }
                    }

                    watch1.Stop();
                    watch1.Reset();
                    watch1.Start();
                  
                    // Closes a group that ended with fewer than ten shots and adds its sum row and
                    // section total.
                    if (lstShots.Count > 0 && beginn != 0)
                    {
                        // Adds the gap from the last shot's end to the session end when that end
                        // is later.
                        if (laststarttime != DateTime.MinValue && lastMatchTime != DateTime.MinValue && lastMatchTime > laststarttime)
                        {
                            summrow.ShotTime += Math.Round(lastMatchTime.Subtract(laststarttime).TotalSeconds, 2);
                            summrow.GesShotTime += Math.Round(lastMatchTime.Subtract(laststarttime).TotalSeconds, 2);
                            laststarttime = lastMatchTime;
                        }

                        CalcSum(summrow, serienshotindex - 1, matchShotNumbers);
                        shotrows.Add(summrow);
                        matchShotNumbers = 0;
                        serienshotindex2++;
                        gessumrow.Nr += summrow.Nr;
                        gessumrow.IsMatch = summrow.IsMatch;
                        gessumrow.P1SP_Value += summrow.P1SP_Value;
                        gessumrow.P1AW_Value += summrow.P1AW_Value;
                        gessumrow.P1PW_Value += summrow.P1PW_Value;
                        gessumrow.P2HR_Value += summrow.P2HR_Value;
                        gessumrow.P2HR200_Value += summrow.P2HR200_Value;
                        gessumrow.P2SD_Value += summrow.P2SD_Value;
                        gessumrow.P2SP_Value += summrow.P2SP_Value;
                        gessumrow.P2DW_Value += summrow.P2DW_Value;
                        gessumrow.P2_10_Value += summrow.P2_10_Value;
                        gessumrow.P2_10A0_Value += summrow.P2_10A0_Value;
                        gessumrow.P2_105_Value += summrow.P2_105_Value;
                        gessumrow.P2_10A5_Value += summrow.P2_10A5_Value;
                        gessumrow.P2_L_Value += summrow.P2_L_Value;
                        gessumrow.P2_TT_Value += summrow.P2_TT_Value;
                        gessumrow.P2Teiler_Value += summrow.P2Teiler_Value;
                        gessumrow.P3HR_Value += summrow.P3HR_Value;
                        gessumrow.P3SD_Value += summrow.P3SD_Value;
                        gessumrow.RYTH_Value += summrow.RYTH_Value;
                        gessumrow.LastNr = summrow.LastNr;
                        gessumrow.ShotTime += summrow.ShotTime;
                        gessumrow.GesShotTime += summrow.GesShotTime;
                        gessumrow.ShotValue += summrow.ShotValue;
                        CalcSum(gessumrow, serienshotindex2 - 1, 0);
                        shotrows.Add(gessumrow);
                    }

                    watch1.Stop();
                    watch1.Reset();
                    watch1.Start();
                   

                    // --- färben der zellen
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.HighLightGoodAndBadValues &&
                        ProviderFactory.Instance.ShotSourceProvider.Shots != null &&
                        ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 2)
                    {
                        // Lazy view of the shot rows only; sum, total and header rows are left out
                        // of both the thresholds and the colouring.
                        IEnumerable<SerienTableRow> newshots = shotrows.Where(n => !n.IsGesamtSumRow && !n.IsSumRow && !n.IsHeader);
                        // The best and worst 20 percent of each value range are marked, with lower
                        // values in green (1) and higher values in red (-1). For example, with min
                        // 10 and max 60 the range is 50, values ≤ 20 turn green and values ≥ 50
                        // turn red. When all values are equal, both thresholds equal min, and the
                        // red loop, which runs second, wins.
                        double proz = 0.2;
                        double min = newshots.Min(n => n.P2HR_Value);
                        double max = newshots.Max(n => n.P2HR_Value);
                        double average = max - min;
                        double bestValues = min + average * proz;
                        double badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.P2HR_Value <= bestValues))
                        {
                            row.P2HR_Color = 1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.P2HR_Value >= badValues))
                        {
                            row.P2HR_Color = -1;
                        }

                        min = newshots.Min(n => n.P2HR200_Value);
                        max = newshots.Max(n => n.P2HR200_Value);
                        average = max - min;
                        bestValues = min + average * proz;
                        badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.P2HR200_Value <= bestValues))
                        {
                            row.P2HR200_Color = 1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.P2HR200_Value >= badValues))
                        {
                            row.P2HR200_Color = -1;
                        }

                        min = newshots.Min(n => n.P2SD_Value);
                        max = newshots.Max(n => n.P2SD_Value);
                        average = max - min;
                        bestValues = min + average * proz;
                        badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.P2SD_Value <= bestValues))
                        {
                            row.P2SD_Color = 1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.P2SD_Value >= badValues))
                        {
                            row.P2SD_Color = -1;
                        }

                        min = newshots.Min(n => n.P2SP_Value);
                        max = newshots.Max(n => n.P2SP_Value);
                        average = max - min;
                        bestValues = min + average * proz;
                        badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.P2SP_Value <= bestValues))
                        {
                            row.P2SP_Color = 1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.P2SP_Value >= badValues))
                        {
                            row.P2SP_Color = -1;
                        }

                        min = newshots.Min(n => n.P2Teiler_Value);
                        max = newshots.Max(n => n.P2Teiler_Value);
                        average = max - min;
                        bestValues = min + average * proz;
                        badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.P2Teiler_Value <= bestValues))
                        {
                            row.P2Teiler_Color = 1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.P2Teiler_Value >= badValues))
                        {
                            row.P2Teiler_Color = -1;
                        }

                        min = newshots.Min(n => n.P3HR_Value);
                        max = newshots.Max(n => n.P3HR_Value);
                        average = max - min;
                        bestValues = min + average * proz;
                        badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.P3HR_Value <= bestValues))
                        {
                            row.P3HR_Color = 1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.P3HR_Value >= badValues))
                        {
                            row.P3HR_Color = -1;
                        }

                        min = newshots.Min(n => n.P3SD_Value);
                        max = newshots.Max(n => n.P3SD_Value);
                        average = max - min;
                        bestValues = min + average * proz;
                        badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.P3SD_Value <= bestValues))
                        {
                            row.P3SD_Color = 1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.P3SD_Value >= badValues))
                        {
                            row.P3SD_Color = -1;
                        }

                        min = newshots.Min(n => n.P1PW_Value);
                        max = newshots.Max(n => n.P1PW_Value);
                        average = max - min;
                        bestValues = min + average * proz;
                        badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.P1PW_Value <= bestValues))
                        {
                            row.P1PW_Color = 1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.P1PW_Value >= badValues))
                        {
                            row.P1PW_Color = -1;
                        }

                        min = newshots.Min(n => n.P1SP_Value);
                        max = newshots.Max(n => n.P1SP_Value);
                        average = max - min;
                        bestValues = min + average * proz;
                        badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.P1SP_Value <= bestValues))
                        {
                            row.P1SP_Color = 1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.P1SP_Value >= badValues))
                        {
                            row.P1SP_Color = -1;
                        }

                        min = newshots.Min(n => n.RYTH_Value);
                        max = newshots.Max(n => n.RYTH_Value);
                        average = max - min;
                        bestValues = min + average * proz;
                        badValues = max - average * proz;

                        foreach (SerienTableRow row in newshots.Where(n => n.RYTH_Value <= bestValues))
                        {
                            row.RYTH_Color = -1;
                        }
                        foreach (SerienTableRow row in newshots.Where(n => n.RYTH_Value >= badValues))
                        {
                            row.RYTH_Color = -1;
                        }
                    }

                    watch1.Stop();
                    watch1.Reset();
                    watch1.Start();
                  

                    // The finished collection is assigned in one step, so the table never shows a
                    // partly built list.
                    SerienTable.ItemsSource = shotrows;

                    watch1.Stop();
                }
                else
                {
                    // Without shots the table gets the empty collection, and TargetImage gets this
                    // control's target settings with an empty shot dictionary.
                    SerienTable.ItemsSource = shotrows;
                    TargetImage.Kaliber = Kaliber;
                    TargetImage.TargetType = TargetType;
                    TargetImage.Configuration = Configuration;
                    TargetImage.ShotElemente = new Dictionary<int, List<ElementTrace>>();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building is logged and not rethrown.
                ProviderFactory.Instance.LoggerProvider.Log(ex);
            }

        }
        /// <summary>
        /// One-shot timer for the selection delay: selection changes set a 500 ms interval and
        /// restart it, and the Elapsed handler stops it, so only the last of several quick
        /// selections leads to an update.
        /// </summary>
        private Timer mSelectedTimer;
        /// <summary>
        /// Elapsed arrives on a thread-pool thread. Dispatcher.Invoke runs UpdateView synchronously
        /// on the UI thread, which owns SerienTable and TargetImage.
        /// </summary>
        void mSelectedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            mSelectedTimer.Stop();
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => UpdateView()));
        }

        // am ende der gruppe summieren
        private void CalcSum(SerienTableRow sumRow, int serienshotcount, int nullTimeCount = 0)
        {
            // Turns the accumulated sums into averages in place by dividing by serienshotcount,
            // rounding, and writing the display strings. ShotValue, GesShotTime and Nr stay as
            // sums. P1PW, P2TT, P3HR and P3SD are rounded to two decimals, RYTH to whole seconds,
            // and the others to one. For example, 10 shots with a P2HR sum of 423 give 42.3.
            try
            {
                sumRow.ShotValue = sumRow.ShotValue;
                sumRow.ShotValueStr = string.Format("{0:F1}", sumRow.ShotValue);

                sumRow.P1SP_Value = Math.Round((sumRow.P1SP_Value / serienshotcount), 1);
                sumRow.P1SP_ValueStr = string.Format("{0:F1}", sumRow.P1SP_Value);

                sumRow.P1AW_Value = Math.Round((sumRow.P1AW_Value / serienshotcount), 1);
                sumRow.P1AW_ValueStr = string.Format("{0:F1}", sumRow.P1AW_Value);

                sumRow.P1PW_Value = Math.Round((sumRow.P1PW_Value / serienshotcount), 2);
                sumRow.P1PW_ValueStr = string.Format("{0:F1}", sumRow.P1PW_Value);

                sumRow.P2HR_Value = Math.Round((sumRow.P2HR_Value / serienshotcount), 1);
                sumRow.P2HR_ValueStr = string.Format("{0:F1}", sumRow.P2HR_Value);

                sumRow.P2SD_Value = Math.Round((sumRow.P2SD_Value / serienshotcount), 1);
                sumRow.P2SD_ValueStr = string.Format("{0:F1}", sumRow.P2SD_Value);

                sumRow.P2HR200_Value = Math.Round((sumRow.P2HR200_Value / serienshotcount), 1);
                sumRow.P2HR200_ValueStr = string.Format("{0:F1}", sumRow.P2HR200_Value);

                sumRow.P2SP_Value = Math.Round((sumRow.P2SP_Value / serienshotcount), 1);
                sumRow.P2SP_ValueStr = string.Format("{0:F1}", sumRow.P2SP_Value);

                sumRow.P2DW_Value = Math.Round((sumRow.P2DW_Value / serienshotcount), 1);
                sumRow.P2DW_ValueStr = string.Format("{0:F1}", sumRow.P2DW_Value);

                sumRow.P2_10_Value = Math.Round((sumRow.P2_10_Value / serienshotcount), 1);
                sumRow.P2_10_ValueStr = string.Format("{0:F0}%", sumRow.P2_10_Value);

                sumRow.P2_10A0_Value = Math.Round((sumRow.P2_10A0_Value / serienshotcount), 1);
                sumRow.P2_10A0_ValueStr = string.Format("{0:F0}%", sumRow.P2_10A0_Value);

                sumRow.P2_105_Value = Math.Round((sumRow.P2_105_Value / serienshotcount), 1);
                sumRow.P2_105_ValueStr = string.Format("{0:F0}%", sumRow.P2_105_Value);

                sumRow.P2_10A5_Value = Math.Round((sumRow.P2_10A5_Value / serienshotcount), 1);
                sumRow.P2_10A5_ValueStr = string.Format("{0:F0}%", sumRow.P2_10A5_Value);

                sumRow.P2_L_Value = Math.Round((sumRow.P2_L_Value / serienshotcount), 1);
                sumRow.P2_L_ValueStr = string.Format("{0:F1}", sumRow.P2_L_Value);

                sumRow.P2_TT_Value = Math.Round((sumRow.P2_TT_Value / serienshotcount), 2);
                sumRow.P2_TT_ValueStr = string.Format("{0:F2}s", sumRow.P2_TT_Value);

                sumRow.P2Teiler_Value = Math.Round((sumRow.P2Teiler_Value / serienshotcount), 1);
                sumRow.P2Teiler_ValueStr = string.Format("{0:F1}", sumRow.P2Teiler_Value);

                // The average interval; for example, 421 s over 10 shots gives 42.1.
                sumRow.ShotTime = Math.Round((sumRow.ShotTime / serienshotcount), 2);
                sumRow.ShotTimeStr = string.Format("{0:F1}", sumRow.ShotTime);

                sumRow.GesShotTime = sumRow.GesShotTime;

                sumRow.P3HR_Value = Math.Round((sumRow.P3HR_Value / serienshotcount), 2);
                sumRow.P3HR_ValueStr = string.Format("{0:F1}", sumRow.P3HR_Value);

                sumRow.P3SD_Value = Math.Round((sumRow.P3SD_Value / serienshotcount), 2);
                sumRow.P3SD_ValueStr = string.Format("{0:F1}", sumRow.P3SD_Value);

                sumRow.Nr = sumRow.Nr;
                // Sum rows show image slot 9 ("None") instead of a direction arrow.
                sumRow.Direction = _directionImages[9];

                // Shots with zero rhythm are left out of the divisor when some exist. For example,
                // a sum of 300 over 10 shots with 2 zeros gives 300 / 8 = 37.5, which Math.Round
                // (banker's rounding) turns into 38. When every shot is zero, the divisor falls
                // back to the full count.
                if (nullTimeCount > 0 && serienshotcount - nullTimeCount > 0) sumRow.RYTH_Value = Math.Round(sumRow.RYTH_Value / (serienshotcount - nullTimeCount), 0);
                else sumRow.RYTH_Value = Math.Round(sumRow.RYTH_Value / serienshotcount, 0);

                // The absolute seconds become a time of day: "mm:ss" under one hour, "h:mm:ss"
                // from one hour on. For example, 3725 shows "1:02:05". Whole days are not shown.
                DateTime d = new DateTime(TimeSpan.FromSeconds(Math.Abs(sumRow.RYTH_Value)).Ticks);
                sumRow.RYTH_ValueStr = d.ToString(d.Hour == 0 ? "mm:ss" : "h:mm:ss", CultureInfo.InvariantCulture);


                // The total time uses the same format; for example, 421 seconds shows "07:01".
                d = new DateTime(TimeSpan.FromSeconds(Math.Abs(sumRow.GesShotTime)).Ticks);
                sumRow.GesShotTimeStr = d.ToString(d.Hour == 0 ? "mm:ss" : "h:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // Logged and not rethrown; fields already converted before the failure keep their
                // new values.
                ProviderFactory.Instance.LoggerProvider.Log(ex);
            }
        }

        #region Richtungspfeile

        /// <summary>
        /// Ten slots: 0 centre, 1 to 8 arrows clockwise starting at "Pfeil_oben", 9 "None". A slot
        /// whose resource cannot be found stays null.
        /// </summary>
        private BitmapSource[] _directionImages;

        /// <summary>
        /// Loads the embedded PNG named "ShotAnalyzer.Images.Directions.&lt;name&gt;.png" and
        /// stores it, converted to a BitmapSource, at the given slot; if the resource is missing,
        /// the slot is left as it was.
        /// </summary>
        private void AddImageToList(int index, string name)
        {
            Stream fs = Assembly.GetExecutingAssembly().GetManifestResourceStream("ShotAnalyzer.Images.Directions." + name + ".png");
            if (fs != null)
            {
                System.Drawing.Bitmap p = new System.Drawing.Bitmap(fs);
                _directionImages[index] = Converter.BitmapConverter.ToBitmapSource(p);
            }
        }

        /// <summary>
        /// The slot order must match the sector numbering in DirectionImage and slot 9 in CalcSum.
        /// </summary>
        private void LoadDirectionImages()
        {
            _directionImages = new BitmapSource[10];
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
        /// Picks an arrow from the shot's offset. Only a result of exactly 10.9 gets the centre
        /// image. Otherwise phi, the angle to (0,1), becomes 180 - phi for x ≥ 0 and 180 + phi for
        /// x &lt; 0. Each 45° sector centred on a multiple of 45° maps to slots 1 to 8. For
        /// example, (0,-1) gives 0° and slot 1, (1,0) gives 90° and slot 3, (0,1) gives 180° and
        /// slot 5, and (-1,0) gives 270° and slot 7.
        /// </summary>
        private BitmapSource DirectionImage(double result, double x, double y)
        {
            if (result == 10.9)
                return _directionImages[0];
            double vecX1 = 0.0f;
            double vecY1 = 1.0f;
            double phi = Math.Acos(((x * vecX1) + (y * vecY1)) / ((Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2)) * Math.Sqrt(Math.Pow(vecX1, 2) + Math.Pow(vecY1, 2))))) * 180 / Math.PI;
            if (x < 0.0f)
            {
                // The two steps together equal 180 + phi; for example, phi 90 gives 270 - 180 +
                // 360 = ... 360 - 90 = 270, then 180 + (180 - 90) = 270.
                phi = (360 - phi);
                phi = (180 + (180 - (phi - 180)));
            }
            else
            {
                phi = 180 - phi;
            }

            double rVal = 45;
            for (int i = 0; i < 8; i++)
            {
                // Sector i covers up to 45·i + 22.5 degrees; for example, 100° first fits at i = 2
                // (limit 112.5) and returns slot 3.
                if (phi < rVal * i + (rVal / 2))
                {
                    return _directionImages[i + 1];
                }
            }

            // Angles of 337.5° and above wrap to the upward slot. At (0,0) the division yields
            // NaN, every comparison fails, and this slot is returned as well.
            return _directionImages[1];
        }

        #endregion // Richtungspfeile

        /// <summary>
        /// Sets TargetImage's zoom step from this control's TargetType; other target types keep the
        /// previous step. It then copies the provider's configuration, target type and caliber into
        /// this control and TargetImage, re-initialises TargetImage, and rebuilds columns and rows.
        /// withselection restores the previous selected index.
        /// </summary>
        public void Refresh(bool withselection)
        {
            int index = this.SerienTable.SelectedIndex;

            if (TargetType == Target.Luftgewehr10m)
                TargetImage.ZoomStep = Key.D8;
            if (TargetType == Target.Luftpistole10m)
                TargetImage.ZoomStep = Key.D7;
            if (TargetType == Target.Kleinkaliber50m)
                TargetImage.ZoomStep = Key.D8;
            if (TargetType == Target.Pistole25m || TargetType == Target.Pistole50m)
                TargetImage.ZoomStep = Key.D7;

            // Overwrites the Configuration passed to the constructor with the provider's current
            // one.
            Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            TargetImage.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            TargetImage.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            TargetImage.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            TargetImage.ReInit(false);
            InitControl(true);

            if (withselection)
            {
                // Restores the numeric position only; after a rebuild that position can hold a
                // different row. Setting it raises SelectionChanged, which restarts the update
                // timer.
                this.SerienTable.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Rebuilds the rows but keeps the columns, since InitControl(false) makes InsertColumns
        /// skip column creation.
        /// </summary>
        public void RefreshAfterAddShot()
        {
            Stopwatch watch1 = new Stopwatch();
            watch1.Start();
            
            InitControl(false);

            watch1.Stop();
            watch1.Reset();
            watch1.Start();
            
            // After a build the last two rows are the closing sum and total rows, so Count - 3 is
            // the newest shot row. Scrolling to the very last item keeps those totals in view.
            if (this.SerienTable.Items.Count > 2)
            {
                this.SerienTable.SelectedIndex = this.SerienTable.Items.Count - 3;
                this.SerienTable.ScrollIntoView(SerienTable.Items[SerienTable.Items.Count - 1]);
            }

            watch1.Stop();
        }
        
        /// <summary>
        /// tabelle auf die erste Zeile selektieren
        /// </summary>
        public void SelectFirst()
        {
            // Index 0 is always the header row. Index 1 is a header too when the first shot is a
            // match shot, because the "M A T C H" header then follows directly, so index 2 is
            // chosen instead.
            if (this.SerienTable.Items.Count > 0)
            {
                this.SerienTable.SelectedIndex = 1;
                SerienTableRow scheiheader = this.SerienTable.SelectedItem as SerienTableRow;
                if (scheiheader != null && scheiheader.IsHeader)
                {
                    this.SerienTable.SelectedIndex = 2;
                }

                // Scrolls back to the top header row, whichever row was selected.
                this.SerienTable.ScrollIntoView(this.SerienTable.Items[0]);
            }

            // Focus goes to the table even when it is empty.
            this.SerienTable.Focus();
        }

        public void SetFocus()
        {
            this.SerienTable.Focus();
        }

        /// <summary>
        /// Fürht aus das sich die Targetübersicht aktualisiert
        /// </summary>
        private void SerienTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No update is scheduled when the selection was cleared or when there is no shot
            // dictionary.
            if (SerienTable.SelectedIndex == -1 || ProviderFactory.Instance.ShotSourceProvider.Shots == null) return;
            this.mSelectedTimer.Stop();
            // The interval is set on every change before the timer restarts, so UpdateView runs
            // 500 ms after the last change.
            this.mSelectedTimer.Interval = 500;
            this.mSelectedTimer.Start();
        }

        /// <summary>
        /// Sum and total rows go to their own handlers. For a shot row, the header, sum and total
        /// rows at or above the selection are counted and subtracted to get a position in the shot
        /// dictionary. That shot's group of ten, taken within its probe or match section, is sent
        /// to TargetImage. The wait cursor is reset in finally, so the early returns reset it too.
        /// </summary>
        private void UpdateView()
        {
            try
            {
                Cursor = Cursors.Wait;
                if (SerienTable.SelectedIndex != -1 && ((SerienTableRow)SerienTable.Items[SerienTable.SelectedIndex]).IsSumRow)
                {
                    UpdateForSumRow();
                    return;
                }
                else if (SerienTable.SelectedIndex != -1 && ((SerienTableRow)SerienTable.Items[SerienTable.SelectedIndex]).IsGesamtSumRow)
                {
                    UpdateForGesamtSumRow();
                    return;
                }

                // This path only clears AllShots; the sum and total handlers refill it.
                if (AllShots == null) AllShots = new Dictionary<int, List<ElementTrace>>();
                AllShots.Clear();

                int matchRows = 0;
                int headerrows = 0;
                // Walks from the selected row up to row 0 inclusive. For example, with header 0,
                // shots 1 to 10, sum row 11 and a selected row 12, one header and one sum row are
                // counted, so 12 - 2 gives dictionary position 10.
                for (int i = SerienTable.SelectedIndex; i >= 0; i--)
                {
                    if (((SerienTableRow)SerienTable.Items[i]).IsHeader)
                        headerrows++;

                    if (((SerienTableRow)SerienTable.Items[i]).IsSumRow || ((SerienTableRow)SerienTable.Items[i]).IsGesamtSumRow)
                    {
                        matchRows++;
                    }
                }

                matchRows += headerrows;



                if (SerienTable.SelectedIndex != -1 && SerienTable.SelectedIndex - matchRows >= 0 && SerienTable.SelectedIndex - matchRows < ProviderFactory.Instance.ShotSourceProvider.Shots.Keys.Count)
                {

                    // Counts entries whose first hit is a probe shot; the next count does the same
                    // for entries whose first hit is a match shot. Entries without a hit are
                    // counted in neither.
                    int shotsWithoutMatch = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Count(n =>
                        {
                            if (n.Count > 0)
                            {
                                if (
                                    n.FirstOrDefault(
                                        a =>
                                        a.Result != ShotValue.NoHit) != null)
                                {
                                    return
                                        n.First(
                                            a =>
                                            a.Result != ShotValue.NoHit).IsMatch ==
                                        false;
                                }
                            }
                            return false;
                        });

                    int shotsWithMatch =
                        ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Count(n =>
                        {
                            if (n.Count > 0)
                            {
                                if (
                                    n.FirstOrDefault(
                                        a =>
                                        a.Result != ShotValue.NoHit) != null)
                                {
                                    return
                                        n.First(
                                            a =>
                                            a.Result != ShotValue.NoHit).IsMatch;
                                }
                            }
                            return false;
                        });


                    // ElementAt follows the dictionary's enumeration order, which is the order
                    // InitControl used to build the rows.
                    KeyValuePair<int, List<ElementTrace>> selectedShot =
                        ProviderFactory.Instance.ShotSourceProvider.Shots.ElementAt(SerienTable.SelectedIndex - matchRows);

                    // Publishes the computed position to the provider, for other parts of the
                    // program to read.
                    ProviderFactory.Instance.ShotSourceProvider.SelectedShotIndex = SerienTable.SelectedIndex - matchRows;

                    int keyValue = shotsWithoutMatch;
                    int rate = keyValue;
                    int withMatch = shotsWithMatch;
                    int matchStartIndex = -1;
                    int matchEndIndex = -1;

                    ElementTrace tel =
                        selectedShot.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit);

                    if (tel != null && !tel.IsMatch)
                    {
                        // Probe shot: the window starts at the multiple of ten at or below the
                        // position and ends after ten entries or at the probe count. For example,
                        // position 23 with 30 probe shots gives 20 to 30; with 25 probe shots it
                        // gives 20 to 25.
                        matchStartIndex = SerienTable.SelectedIndex - matchRows - 10 < 0 ? 0 : ((int)((SerienTable.SelectedIndex - matchRows) / 10.0)) * 10;
                        matchEndIndex = (matchStartIndex + 10) > keyValue ? keyValue : (matchStartIndex + 10);
                    }
                    else
                    {
                        // Match shot: windows start at the probe count and advance in tens. For
                        // example, with 12 probe shots, position 27 gives (27 - 12) / 10 → 1, so
                        // the start is 22, and position 20 gives 12. The end is capped at probe
                        // plus match count.
                        matchStartIndex = SerienTable.SelectedIndex - matchRows - 10 < rate ? rate : (int)((SerienTable.SelectedIndex - matchRows - rate) / 10.0) * 10 + keyValue;
                        matchEndIndex = (matchStartIndex + 10) > withMatch + keyValue ? withMatch + keyValue : (matchStartIndex + 10);
                    }


                    // Keeps only entries in the window that have a hit, reduced to their first hit
                    // element.
                    List<ElementTrace> lstElementTrace =
                        ProviderFactory.Instance.ShotSourceProvider.Shots.Values
                        .Skip(matchStartIndex)
                        .Take(matchEndIndex - matchStartIndex)
                        .Where(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit) != null)
                        .Select(n => n.FirstOrDefault(m => m.Result != ShotValue.NoHit))
                        .ToList();

                    if (lstElementTrace.Count > 0)
                    {
                        // Shot numbers restart at 1 in the match section. For example, a match
                        // window starting at 22 with 12 probe shots begins at number 11, and
                        // position 27 becomes number 16.
                        TargetImage.StartShotNumber = lstElementTrace[0].IsMatch
                            ? matchStartIndex - rate + 1
                            : matchStartIndex + 1;
                        TargetImage.ActualShotNumber = lstElementTrace[0].IsMatch
                            ? SerienTable.SelectedIndex - matchRows - keyValue + 1
                            : SerienTable.SelectedIndex - matchRows + 1;

                        // Keys run on from StartShotNumber by one per element, so they never
                        // repeat.
                        var shotdict = new Dictionary<int, List<ElementTrace>>();
                        int startShotChart = TargetImage.StartShotNumber;
                        foreach (var element in lstElementTrace)
                        {
                            shotdict.Add(startShotChart, new List<ElementTrace>() { element });
                            startShotChart += 1;
                        }
                        TargetImage.ShotElemente = shotdict;
                    }


                    // Raised after TargetImage has its new shots, with the selected row as sender
                    // and null arguments.
                    if (SelectionChanged != null)
                        SelectionChanged(SerienTable.Items[SerienTable.SelectedIndex], null);

                    Cursor = null;
                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown; the finally block below still resets the cursor.
                ProviderFactory.Instance.LoggerProvider.Log(ex);

            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Handles a selected sum row. Counting includes the sum row itself, so the computed
        /// position is the group's last shot; for example, sum row 11 after header 0 and shots 1 to
        /// 10 gives position 9. The probe and match counts here include entries with any hit of
        /// that kind. Exceptions are caught by UpdateView's try block, which calls this method.
        /// </summary>
        private void UpdateForSumRow()
        {
            int matchRows = 0;
            int headerrows = 0;
            for (int i = SerienTable.SelectedIndex; i >= 0; i--)
            {
                if (((SerienTableRow)SerienTable.Items[i]).IsHeader)
                    headerrows++;

                if (((SerienTableRow)SerienTable.Items[i]).IsSumRow || ((SerienTableRow)SerienTable.Items[i]).IsGesamtSumRow)
                {
                    matchRows++;
                }
            }

            matchRows += headerrows;

            var shotDicts = ProviderFactory.Instance.ShotSourceProvider.Shots;


            if (SerienTable.SelectedIndex != -1 && SerienTable.SelectedIndex - matchRows >= 0 && SerienTable.SelectedIndex - matchRows < shotDicts.Keys.Count)
            {
                int shotsWithoutMatch = shotDicts.Values.Count(n =>
                {
                    if (n.Count > 0)
                    {
                        if (
                            n.Where(a => a.Result != ShotValue.NoHit).FirstOrDefault(t => !t.IsMatch) != null)
                        {
                            return true;
                        }
                    }
                    return false;
                });

                int shotsWithMatch =
                    shotDicts.Values.Count(n =>
                    {
                        if (n.Count > 0)
                        {
                            if (
                                n.Where(a => a.Result != ShotValue.NoHit).FirstOrDefault(t => t.IsMatch) != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    });


                KeyValuePair<int, List<ElementTrace>> selectedShot =
                    shotDicts.ElementAt(SerienTable.SelectedIndex - matchRows);

                int keyValue = shotsWithoutMatch;
                int rate = keyValue;
                int withMatch = shotsWithMatch;
                int matchStartIndex = -1;
                int matchEndIndex = -1;

                ElementTrace tel =
                    selectedShot.Value.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();

                if (tel != null && !tel.IsMatch)
                {
                    matchStartIndex = SerienTable.SelectedIndex - matchRows - 10 < 0 ? 0 : ((int)((SerienTable.SelectedIndex - matchRows) / 10.0)) * 10;
                    matchEndIndex = (matchStartIndex + 10) > keyValue ? keyValue : (matchStartIndex + 10);
                }
                else
                {
                    matchStartIndex = SerienTable.SelectedIndex - matchRows - 10 < rate ? rate : (int)((SerienTable.SelectedIndex - matchRows - rate) / 10.0) * 10 + keyValue;
                    matchEndIndex = (matchStartIndex + 10) > withMatch + keyValue ? withMatch + keyValue : (matchStartIndex + 10);
                }

                if (AllShots == null) AllShots = new Dictionary<int, List<ElementTrace>>();
                AllShots.Clear();

                List<ElementTrace> allElement = new List<ElementTrace>();

                // Keys start at the sum row's index minus the window size, so they equal the table
                // row indexes of the group's shots; for example, sum row 11 with a window of 10
                // gives keys 1 to 10.
                int index = SerienTable.SelectedIndex - (matchEndIndex - matchStartIndex);
                for (int i = matchStartIndex; i < matchEndIndex; i++)
                {
                    AllShots.Add(index, shotDicts.ElementAt(i).Value);
                    index++;

                    ElementTrace c = shotDicts.ElementAt(i).Value.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
                    if (c == null)
                        continue;

                    allElement.Add(c);

                }

                // ActualShotNumber ends up as the number of the group's last shot, so the whole
                // group is treated as shown.
                TargetImage.StartShotNumber = allElement[0].IsMatch
                  ? matchStartIndex - rate + 1
                  : matchStartIndex + 1;
                TargetImage.ActualShotNumber = allElement[0].IsMatch
                    ? SerienTable.SelectedIndex - matchRows - keyValue + 1
                    : SerienTable.SelectedIndex - matchRows + 1;

                var shotdict = new Dictionary<int, List<ElementTrace>>();
                int startShotChart = TargetImage.StartShotNumber;
                foreach (var element in allElement)
                {
                    shotdict.Add(startShotChart, new List<ElementTrace>() { element });
                    startShotChart += 1;
                }
                TargetImage.ShotElemente = shotdict;

                if (SelectionChanged != null)
                    SelectionChanged(SerienTable.Items[SerienTable.SelectedIndex], null);
            }
        }

        /// <summary>
        /// Handles a selected total row and shows every shot of its section. For a match total the
        /// window runs from the number of entries with a probe hit to that number plus the match
        /// count; for a probe total it runs from 0 to the probe count. AllShots keys are rebuilt to
        /// equal the table row indexes of those shot rows.
        /// </summary>
        private void UpdateForGesamtSumRow()
        {
            SerienTableRow row = (SerienTableRow)SerienTable.SelectedItem;

            {
                var shotDicts = ProviderFactory.Instance.ShotSourceProvider.Shots;

                // Counts entries with at least one hit whose IsMatch equals that of the selected
                // total row.
                int allShotCount = shotDicts.Values.Count(n =>
                {
                    if (n.Count > 0)
                    {
                        if (n.Where(a => a.Result != ShotValue.NoHit).FirstOrDefault(t => t.IsMatch == row.IsMatch) != null)
                        {
                            return true;
                        }
                    }
                    return false;
                });

                int shotsWithoutMatch = 0;

                int matchStartIndex = 0;
                int matchEndIndex = 0;

                if (row.IsMatch)
                {
                    shotsWithoutMatch = shotDicts.Values.Count(n =>
                    {
                        if (n.Count > 0)
                        {
                            if (
                                n.Where(a => a.Result != ShotValue.NoHit).FirstOrDefault(t => !t.IsMatch) != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    });

                    matchStartIndex = shotsWithoutMatch;
                    matchEndIndex = allShotCount + shotsWithoutMatch;
                }
                else
                {
                    matchStartIndex = 0;
                    matchEndIndex = allShotCount;
                }

                if (AllShots == null) AllShots = new Dictionary<int, List<ElementTrace>>();
                AllShots.Clear();

                int selectCount = 1;

                // Works out the first match shot's row index: header, probe shots, one sum row per
                // started ten, then the probe total and the match header. For example, 23 probe
                // shots give 1 + 23 + 3 + 2 = 29.
                if (row.IsMatch)
                {
                    selectCount += shotsWithoutMatch;
                    // Ceiling of the count divided by ten; for example, 23 gives 2 + 1 = 3, while
                    // 20 gives 2 + 0.
                    selectCount += (int)(shotsWithoutMatch / 10.0) + ((shotsWithoutMatch / 10.0) - (int)(shotsWithoutMatch / 10.0) > 0 ? 1 : 0);
                    selectCount += 2;
                }

                int index = selectCount;

                int countTen = 1;

                List<ElementTrace> allElement = new List<ElementTrace>();
                for (int i = matchStartIndex; i < matchEndIndex; i++)
                {

                    AllShots.Add(index, shotDicts.ElementAt(i).Value);

                    // After every tenth shot one extra index is skipped for the sum row. For
                    // example, shots 1 to 10 get keys 1 to 10 and shot 11 gets key 12, since key
                    // 11 is the sum row.
                    if (countTen == 10)
                    {
                        countTen = 0;
                        index += 1;
                    }

                    countTen += 1;
                    index += 1;

                    ElementTrace c = shotDicts.ElementAt(i).Value.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
                    if (c == null)
                        continue;

                    allElement.Add(c);
                }

                // With no hits at all, StartShotNumber keeps its previous value and TargetImage
                // receives an empty dictionary.
                if (allElement.Any())
                {
                    TargetImage.StartShotNumber = allElement[0].IsMatch
                    ? matchStartIndex - shotsWithoutMatch + 1
                    : matchStartIndex + 1;
                    // The last shot number of the section; for example, 23 probe shots and 17
                    // match shots give 40 - 23 = 17.
                    TargetImage.ActualShotNumber = allElement[0].IsMatch
                        ? matchEndIndex - shotsWithoutMatch
                        : matchEndIndex;
                }

                var shotdict = new Dictionary<int, List<ElementTrace>>();
                int startShotChart = TargetImage.StartShotNumber;
                foreach (var element in allElement)
                {
                    shotdict.Add(startShotChart, new List<ElementTrace>() { element });
                    startShotChart += 1;
                }
                TargetImage.ShotElemente = shotdict;

                if (SelectionChanged != null)
                    SelectionChanged(SerienTable.Items[SerienTable.SelectedIndex], null);
            }
        }

        /// <summary>
        /// Forwards the key to CustomerKeyUp when it is neither toggled nor already handled; Delete
        /// is forwarded in every case.
        /// </summary>
        private void SerienTable_KeyUp(object sender, KeyEventArgs e)
        {
            if ((!e.IsToggled && !e.Handled) || e.Key == Key.Delete)
            {
                //invoke customer defined key up
                if (CustomerKeyUp != null)
                    CustomerKeyUp(this, e);
            }
        }

        /// <summary>
        /// When TargetImage's height changes, the table takes the rest of this control's height,
        /// provided the image fits. For example, 800 - 350 gives a table height of 450. The check
        /// uses the image's ActualHeight, while the new height comes from the event.
        /// </summary>
        private void TargetImage_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                if (this.ActualHeight - TargetImage.ActualHeight >= 0)
                {
                    this.SerienTable.Height = this.ActualHeight - e.NewSize.Height;
                }
            }
        }

        /// <summary>
        /// Releases the selection timer through Dispose(true) and then tells the garbage collector
        /// that no finalizer needs to run for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the timer and setting the field to null is skipped when no timer was
                // ever created.
                if (mSelectedTimer != null)
                {
                    mSelectedTimer.Dispose();
                    mSelectedTimer = null;
                }
            }
        }
    }
}
