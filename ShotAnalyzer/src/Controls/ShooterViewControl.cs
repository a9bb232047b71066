/*
 * Shows one recorded aiming trace: a sight overlay (CornControl) is moved over a target view
 * (ViewTargetControl) by a Storyboard built from the ElementTrace list, and the shot is drawn as
 * an ellipse that appears at its time. Every rebuild goes through InitControl, which recreates the
 * Storyboard, recomputes the trace offset, sizes and centres both overlays, then adds the sight
 * animations and the shot. A side panel edits a CornSetting for the checked mode with shared Dicke
 * and Durchmesser sliders and Xceed color pickers. Edits are debounced by two System.Timers
 * timers, marshalled to the UI thread, saved to the shooter list and followed by a rebuild. An
 * AnimationSlider whose zero is the shot time drives playing, pausing and seeking.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Data;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using ShotAnalyzer.DAL;
using ShotAnalyzer.Utilities;
using Xceed.Wpf.Toolkit;
using Timer = System.Timers.Timer;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaktionslogik für ShooterViewControl
    /// </summary>
    public partial class ShooterViewControl : UserControl, IDisposable
    {
        #region Fields

        /// <summary>
        /// Trace points in time order; the first element whose Result is not -1 is treated as the
        /// shot. The Elemente property reads and replaces it under lock_obj.
        /// </summary>
        private List<ElementTrace> mElemente;
        private object lock_obj = new object();
        private Shooter mShooter;
        private Ellipse mShotEllipse;
        private Storyboard mStoryboard;
        private CornControl mCorn;
        private ViewTargetControl mTarget;
        private AnimationSlider mAnimSlider;
        /// <summary>
        /// X offset at index 0 and Y offset at index 1 between the shot's own coordinates and its
        /// trace point; added to trace points that have no AnlagenShot.
        /// </summary>
        private double[] mElridexDiverence = new double[2];
        /// <summary>
        /// Middle of the target view; recomputed in InitCornAnimation and AddShot, while
        /// InitControl uses the value left from the previous pass.
        /// </summary>
        private Point Center { get; set; }
        /// <summary>
        /// Zoom slider value rounded to a whole number, copied into CornSetting.Zoom when settings
        /// are saved.
        /// </summary>
        private double ZoomStep { get; set; }
        /// <summary>
        /// Settings being edited: the shooter's own Setting object, or a fresh default when there
        /// is none.
        /// </summary>
        private CornSetting CornSetting { get; set; }
        /// <summary>
        /// True while a play started by PlayShot runs; while set, the shot ellipse is created
        /// hidden and the Storyboard reveals it.
        /// </summary>
        private bool IsPlaying { get; set; }
        /// <summary>
        /// Debounce timers: each change restarts one, and when it elapses it stops itself and runs
        /// UpdateValue (100 ms) or UpdateZoom (50 ms) on the UI thread.
        /// </summary>
        private Timer mValueTimer;
        private Timer mZoomTimer;
        /// <summary>
        /// True while the settings panel is wide; only Canvas_MouseDown toggles it. While true, the
        /// sight stays centred instead of being moved to the trace end.
        /// </summary>
        private bool mSettingExpand = false;

        /// <summary>
        /// mColorPicker edits the ring or thickness colour and mFilterColorPicker the fill colour
        /// of the current mode; the other three edit the background, frame and sheet colours.
        /// </summary>
        private ColorPicker mColorPicker;
        private ColorPicker mFilterColorPicker;
        private ColorPicker mBGColorPicker;
        private ColorPicker mBorderColorPicker;
        private ColorPicker mSheetColorPicker;
        /// <summary>
        /// Palettes shared by the pickers; the filter lists hold semi-transparent variants made by
        /// ConvertToFilterColor.
        /// </summary>
        private ObservableCollection<ColorItem> mStandardColors = new ObservableCollection<ColorItem>();
        private ObservableCollection<ColorItem> mCustomerColors = new ObservableCollection<ColorItem>();
        private ObservableCollection<ColorItem> mFilterStandardColors = new ObservableCollection<ColorItem>();
        private ObservableCollection<ColorItem> mFilterCustomerColors = new ObservableCollection<ColorItem>();

        /// <summary>
        /// Set while the mode handlers and BG_OnChecked load setting values into the controls, so
        /// the picker change events they raise don't call UpdateValue and write half-loaded values
        /// back.
        /// </summary>
        private bool IgnoreUpdateData;

        #endregion

        #region Init
        LanguageProvider langProvider;
        /// <summary>
        /// Order matters: SetLanguage sets langProvider, which SetColorFilter needs for picker
        /// headers, and SetColorFilter creates the pickers that Ringkorn_Checked fills. The final
        /// call runs the settings toggle once, which widens the panel (mSettingExpand becomes true)
        /// and builds the view.
        /// </summary>
        public ShooterViewControl()
        {
            InitializeComponent();
            SetLanguage();

            // Both timers are assigned only after InitializeComponent; ZoomSlider_ValueChanged
            // returns while mZoomTimer is still null.
            mValueTimer = new Timer();
            mValueTimer.Interval = 100;
            mValueTimer.Elapsed += mValueTimer_Elapsed;

            mZoomTimer = new Timer();
            mZoomTimer.Interval = 50;
            mZoomTimer.Elapsed += mZoomTimer_Elapsed;

            CornSetting = new CornSetting();

            SetColorFilter();
            // The background comes from the fresh default setting, before any shooter is assigned.
            TargetCanvas.Background = new SolidColorBrush(CornSetting.BackgroundColor.ToWPFColor());
            // Loads the Ringkorn values into the sliders and pickers without a real event.
            Ringkorn_Checked(this, null);
            this.DataContext = this;

            Canvas_MouseDown(this, null);
        }

        private void SetLanguage()
        {
            // Labels and tooltips are looked up by text key from the shared language provider;
            // langProvider stays in the field for SetColorFilter.
            langProvider = ProviderFactory.Instance.LanguageProvider;
            ViewShotMoment.Content = langProvider.GetText("Text137");
            SettingLabel.Text = langProvider.GetText("Text217");
            Hintergrund.Content = langProvider.GetText("Text67");
            HintergrundfarbeLbl.Content = langProvider.GetText("Text218");
            RingkornLbl.Content = langProvider.GetText("Text104");
            KorntunnelLbl.Content = langProvider.GetText("Text74");
            DublexLbl.Content = langProvider.GetText("Text47");
            DublexVisibleLbl.Content = langProvider.GetText("Text133");
            IrisLbl.Content = langProvider.GetText("Text71");
            FilterLbl.Content = langProvider.GetText("Text57");
            ScheibeLbl.Content = langProvider.GetText("Text105");
            RahmenLbl.Content = langProvider.GetText("Text99");
            FarbeLbl.Content = langProvider.GetText("Text55");
            ImportBtn.Content = langProvider.GetText("Text68");
            ImportBtn.ToolTip = langProvider.GetText("Text220");
            ExportBtn.Content = langProvider.GetText("Text54");
            ExportBtn.ToolTip = langProvider.GetText("Text221");
            DefaultBtn.Content = langProvider.GetText("Text101");
            DefaultBtn.ToolTip = langProvider.GetText("Text219");
        }

        private void SetColorFilter()
        {
            // Standard palette: plain colours plus a transparent no-colour entry.
            mStandardColors.Add(new ColorItem(Colors.Transparent, "Kein Farbe"));
            mStandardColors.Add(new ColorItem(Color.FromArgb(218, 221, 221, 221), "Crystal"));
            mStandardColors.Add(new ColorItem(Colors.Yellow, "Gelb"));
            mStandardColors.Add(new ColorItem(Colors.YellowGreen, "GelbGrün"));
            mStandardColors.Add(new ColorItem(Colors.Orange, "Orange"));
            mStandardColors.Add(new ColorItem(Colors.Red, "Rot"));
            mStandardColors.Add(new ColorItem(Colors.LightGreen, "Hellgrün"));
            mStandardColors.Add(new ColorItem(Colors.Green, "Grün"));
            mStandardColors.Add(new ColorItem(Colors.LightBlue, "Hellblau"));
            mStandardColors.Add(new ColorItem(Colors.Blue, "Blau"));
            mStandardColors.Add(new ColorItem(Colors.LightGray, "Hellgrau"));
            mStandardColors.Add(new ColorItem(Colors.DarkGray, "Grau"));
            mStandardColors.Add(new ColorItem(Colors.Gray, "Dunkelgrau"));

            // Filter palette: the same hues passed through ConvertToFilterColor, so a chosen
            // filter lets the target show through.
            mFilterStandardColors.Add(new ColorItem(Colors.Transparent, "Kein Filter"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.Yellow), "Gelb"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.YellowGreen), "GelbGrün"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.Orange), "Orange"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.Red), "Rot"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.LightGreen), "Hellgrün"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.Green), "Grün"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.LightBlue), "Hellblau"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.Blue), "Blau"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.LightGray), "Hellgrau"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.DarkGray), "Grau"));
            mFilterStandardColors.Add(new ColorItem(ConvertToFilterColor(Colors.Gray), "Dunkelgrau"));
            
            // Custom palette entries shared by every picker except the filter picker.
            mCustomerColors.Add(new ColorItem(Colors.Beige, "Hintergrundfarbe"));
            mCustomerColors.Add(new ColorItem(Color.FromArgb(255, 139, 140, 111), "Rahmenfarbe"));
            mCustomerColors.Add(new ColorItem(Colors.White, "Scheibenfarbe"));
            mCustomerColors.Add(new ColorItem(Colors.Black, "Scheibenspiegelfarbe"));

            // All five pickers share one change handler, so any colour pick triggers UpdateValue.
            // They differ only in palettes and in the panel they are placed in.
            mColorPicker = new ColorPicker();
            mColorPicker.Name = "FarbBox";
            mColorPicker.Width = 60;
            mColorPicker.Padding = new Thickness(0);
            mColorPicker.AvailableColors = mCustomerColors;
            mColorPicker.StandardColors = mStandardColors;
            mColorPicker.AvailableColorsHeader = langProvider.GetText("Text189");
            mColorPicker.StandardColorsHeader = langProvider.GetText("Text190");
            mColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            Farben.Children.Add(mColorPicker);


            // The filter picker uses the filter palettes; mFilterCustomerColors starts empty.
            mFilterColorPicker = new ColorPicker();
            mFilterColorPicker.Name = "FilterBox";
            mFilterColorPicker.Width = 60;
            mFilterColorPicker.Padding = new Thickness(0);
            mFilterColorPicker.AvailableColors = mFilterCustomerColors;
            mFilterColorPicker.StandardColors = mFilterStandardColors;
            mFilterColorPicker.AvailableColorsHeader = langProvider.GetText("Text189");
            mFilterColorPicker.StandardColorsHeader = langProvider.GetText("Text190");
            mFilterColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            Filter.Children.Add(mFilterColorPicker);

            mBGColorPicker = new ColorPicker();
            mBGColorPicker.Name = "BGColorBox";
            mBGColorPicker.Width = 60;
            mBGColorPicker.Padding = new Thickness(0);
            mBGColorPicker.AvailableColors = mCustomerColors;
            mBGColorPicker.StandardColors = mStandardColors;
            mBGColorPicker.AvailableColorsHeader = langProvider.GetText("Text189");
            mBGColorPicker.StandardColorsHeader = langProvider.GetText("Text190");
            mBGColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            BGColor.Children.Add(mBGColorPicker);

            mBorderColorPicker = new ColorPicker();
            mBorderColorPicker.Name = "BorderColorBox";
            mBorderColorPicker.Width = 60;
            mBorderColorPicker.Padding = new Thickness(0);
            mBorderColorPicker.AvailableColors = mCustomerColors;
            mBorderColorPicker.StandardColors = mStandardColors;
            mBorderColorPicker.AvailableColorsHeader = langProvider.GetText("Text189");
            mBorderColorPicker.StandardColorsHeader = langProvider.GetText("Text190");
            mBorderColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            BorderColor.Children.Add(mBorderColorPicker);

            mSheetColorPicker = new ColorPicker();
            mSheetColorPicker.Name = "BorderColorBox";
            mSheetColorPicker.Width = 60;
            mSheetColorPicker.Padding = new Thickness(0);
            mSheetColorPicker.AvailableColors = mCustomerColors;
            mSheetColorPicker.StandardColors = mStandardColors;
            mSheetColorPicker.AvailableColorsHeader = langProvider.GetText("Text189");
            mSheetColorPicker.StandardColorsHeader = langProvider.GetText("Text190");
            mSheetColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            SheetColor.Children.Add(mSheetColorPicker);
        }

        /// <summary>
        /// Runs synchronously on every picker change; UpdateValue returns early while
        /// IgnoreUpdateData is set.
        /// </summary>
        void mColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            UpdateValue();
        }

        /// <summary>
        /// Keeps the RGB and sets alpha to 80 of 255, about 31% opacity; for example, Red
        /// (255,255,0,0) becomes (80,255,0,0).
        /// </summary>
        private Color ConvertToFilterColor(Color color)
        {
            return Color.FromArgb(80, color.R, color.G, color.B);
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread. Stopping first makes the timer one-shot, and
        /// Dispatcher.Invoke runs UpdateValue on the UI thread, blocking until it finishes.
        /// </summary>
        void mValueTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            mValueTimer.Stop();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(UpdateValue));
        }

        /// <summary>
        /// Same pattern for zoom changes: one-shot, then UpdateZoom on the UI thread.
        /// </summary>
        void mZoomTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            mZoomTimer.Stop();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(UpdateZoom));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning a shooter adopts its Setting object, or a fresh default when the shooter or
        /// its Setting is null. ResetValues then pushes those values into the panel and rebuilds
        /// the view.
        /// </summary>
        public Shooter Shooter
        {
            get { return mShooter; }
            set
            {
                mShooter = value;
                if (mShooter != null && mShooter.Setting != null)
                {
                    CornSetting = mShooter.Setting;
                }
                else
                {
                    CornSetting = new CornSetting();
                }
                ResetValues();
            }
        }

        /// <summary>
        /// The setter stops a running play first, then stores the new list and rebuilds only when
        /// the control is visible. A hidden control keeps its old drawing until the next rebuild.
        /// </summary>
        public List<ElementTrace> Elemente
        {
            get
            {
                lock (lock_obj)
                {
                    return mElemente;
                }
            }
            set
            {
                lock (lock_obj)
                {
                    if (IsPlaying)
                    {
                        StopPlayShot();
                    }
                    mElemente = value;
                    if (Visibility == Visibility.Visible)
                    {
                        InitControl(true);
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the two-element offset array itself; CalcMoving writes into whatever array is
        /// set here.
        /// </summary>
        public double[] ElridexDiverence
        {
            get { return mElridexDiverence; }
            set { mElridexDiverence = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copies panel values into CornSetting for each checked mode. Dicke and Durchmesser are
        /// shared by all corn modes, so only the checked mode receives them, and the background
        /// colours are taken only when BG is checked. Then zoom and the stand-by flag are stored,
        /// the setting is attached to the shooter, the shooter list is saved and the view is
        /// rebuilt.
        /// </summary>
        private void UpdateValue()
        {
            if (IgnoreUpdateData) { return; }
            if (BG.IsChecked.Value)
            {
                CornSetting.BackgroundColor = mBGColorPicker.SelectedColor.ToDrawColor();
                CornSetting.RahmenColor = mBorderColorPicker.SelectedColor.ToDrawColor();
                CornSetting.ScheibenColor = mSheetColorPicker.SelectedColor.ToDrawColor();
            }
            if (Ringkorn.IsChecked.Value)
            {
                CornSetting.RingkornDicke = Dicke.Value;
                CornSetting.RingkornDurchmessser = Durchmesser.Value;
                CornSetting.RingkornDickeColor = mColorPicker.SelectedColor.ToDrawColor();
                CornSetting.RingkornColor = mFilterColorPicker.SelectedColor.ToDrawColor();
            }
            if (Korntunnel.IsChecked.Value)
            {
                CornSetting.KorntunnelDicke = Dicke.Value;
                CornSetting.KorntunnelDurchmessser = Durchmesser.Value;
                CornSetting.KorntunnelColor = mColorPicker.SelectedColor.ToDrawColor();
            }
            if (Duplex.IsChecked.Value)
            {
                CornSetting.DuplexDicke = Dicke.Value;
                CornSetting.DuplexDurchmessser = Durchmesser.Value;
                CornSetting.DuplexDickeColor = mColorPicker.SelectedColor.ToDrawColor();
                CornSetting.DuplexColor = mFilterColorPicker.SelectedColor.ToDrawColor();
            }
            if (Iris.IsChecked.Value)
            {
                CornSetting.IrisDicke = Dicke.Value;
                CornSetting.IrisDurchmessser = Durchmesser.Value;
                CornSetting.IrisDickeColor = mColorPicker.SelectedColor.ToDrawColor();
                CornSetting.IrisColor = mFilterColorPicker.SelectedColor.ToDrawColor();
            }
            CornSetting.Zoom = ZoomStep;
            // A null (indeterminate) checkbox counts as unchecked.
            CornSetting.StandByShot = StandByShot.IsChecked.HasValue && StandByShot.IsChecked.Value;

            if (mShooter != null)
            {
                mShooter.Setting = CornSetting;
                ProviderFactory.Instance.ShooterProvider.SaveShooterList();
            }
            InitControl(true);
        }

        /// <summary>
        /// Zoom-only save: skips the mode and colour values, stores ZoomStep, saves and rebuilds.
        /// </summary>
        private void UpdateZoom()
        {
            CornSetting.Zoom = ZoomStep;

            if (mShooter != null)
            {
                mShooter.Setting = CornSetting;
                ProviderFactory.Instance.ShooterProvider.SaveShooterList();
            }
            InitControl(true);
        }

        /// <summary>
        /// Detaches the old Storyboard's handlers before replacing it, so a discarded Storyboard
        /// can no longer move the slider or call StopPlayShot. With no elements nothing is created,
        /// and mStoryboard keeps its old value.
        /// </summary>
        private void CreateStoryboard()
        {
            if (Elemente == null) return;

            if (mStoryboard != null)
            {
                mStoryboard.CurrentTimeInvalidated -= mStoryboard_CurrentTimeInvalidated;
                mStoryboard.Completed -= mStoryboard_Completed;
                mStoryboard = null;
            }

            mStoryboard = new Storyboard();
            mStoryboard.Completed += mStoryboard_Completed;
            mStoryboard.CurrentTimeInvalidated += mStoryboard_CurrentTimeInvalidated;
        }

        /// <summary>
        /// Adds one straight-line move of the sight: two DoubleAnimations on Canvas.Top and
        /// Canvas.Left with the same start time and duration in milliseconds, so X and Y arrive
        /// together.
        /// </summary>
        private void CreateAnimation(Point start, Point end, double starttime, double duration)
        {
            if (mStoryboard == null) return;

            DoubleAnimation anim_y = new DoubleAnimation()
            {
                From = start.Y,
                To = end.Y,
                Duration = new Duration(TimeSpan.FromMilliseconds(duration)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };

            Storyboard.SetTarget(anim_y, mCorn);
            Storyboard.SetTargetProperty(anim_y, new PropertyPath("(Canvas.Top)"));
            mStoryboard.Children.Add(anim_y);

            DoubleAnimation anim_x = new DoubleAnimation()
             {
                 From = start.X,
                 To = end.X,
                 Duration = new Duration(TimeSpan.FromMilliseconds(duration)),
                 BeginTime = TimeSpan.FromMilliseconds(starttime)
             };

            Storyboard.SetTarget(anim_x, mCorn);
            Storyboard.SetTargetProperty(anim_x, new PropertyPath("(Canvas.Left)"));
            mStoryboard.Children.Add(anim_x);
        }

        /// <summary>
        /// Reveals a shot ellipse starttime ms after the first trace element by animating Opacity
        /// to 1 over 1 ms. With no From, the animation starts from the ellipse's current opacity,
        /// which AddShot sets to 0 during play.
        /// </summary>
        private void CreateShotAnimation(Ellipse el, double starttime)
        {
            if (mStoryboard == null) return;

            DoubleAnimation anim_y = new DoubleAnimation()
            {
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime)
            };

            Storyboard.SetTarget(anim_y, el);
            Storyboard.SetTargetProperty(anim_y, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(anim_y);
        }

        /// <summary>
        /// Sets ElridexDiverence to the shot's own coordinates minus its trace coordinates, using
        /// the first element with Result not -1 that has an AnlagenShot. When reste_moving is false
        /// and no such element exists, the previous offset stays. Example: AnlagenShot (120, -40)
        /// and trace point (100, -30) give (20, -10).
        /// </summary>
        private void CalcMoving(bool reste_moving)
        {
            if (reste_moving)
            {
                ElridexDiverence[0] = 0;
                ElridexDiverence[1] = 0;
            }
            if (Elemente != null && Elemente.Count > 0)
            {
                var et = mElemente.Where(n => n.Result != -1).FirstOrDefault();
                if (et != null && et.AnlagenShot != null)
                {
                    ElridexDiverence[0] = et.AnlagenShot.X - et.X;
                    ElridexDiverence[1] = et.AnlagenShot.Y - et.Y;
                }
            }
        }

        /// <summary>
        /// Builds the sight's movement: each trace point is scaled to canvas pixels and collected
        /// into a segment. A segment is closed into one animation once 50 ms have passed since it
        /// began, or when the point is the shot. Afterwards the sight is parked at the last point,
        /// or at the shot when StandByShot is set, unless the settings panel is expanded.
        /// </summary>
        private void InitCornAnimation()
        {
            if (mElemente == null || mElemente.Count == 0)
            {
                return;
            }

            // Center depends on the target view's laid-out size, so it is zero before layout has
            // run.
            Center = new Point((double)mTarget.ActualWidth / 2, (double)mTarget.ActualHeight / 2);

            var sp = new Polyline();
            // time marks the start of the open segment; animation begin times are offsets from the
            // first element's time.
            DateTime time = mElemente[0].Time;
            Point endPoint = new Point();
            for (int i = 0; i < mElemente.Count; i++)
            {
                var et = mElemente[i];
                // Points without a shot value of their own are shifted by ElridexDiverence, the
                // offset between the first shot's value and its trace point, so the trace ends
                // exactly on the shot.
                var x = et.AnlagenShot == null ? et.X + ElridexDiverence[0] : et.AnlagenShot.X;
                var y = et.AnlagenShot == null ? et.Y + ElridexDiverence[1] : et.AnlagenShot.Y;
                var zoom = ZoomSlider.Value;
                // Scale factor is a/(a+b+c) times zoom. With c = 10000 it is 10/10860 ≈ 0.00092
                // per unit, so x = 1000 at zoom 10 lands about 9.2 px from centre. The
                // Kleinkaliber_50m target uses c = 50000, which shrinks the same coordinate to
                // about a fifth.
                double _a = 10;
                double _b = 850;
                double _c =
                               ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Kleinkaliber_50m ?
                                   50000 : 10000;

                // The sight control is as big as the canvas, so subtracting half its size puts its
                // centre, not its corner, on the point.
                x = Center.X - mCorn.Width / 2 +
                      _a*x/(_c + _a + _b)*zoom;
                y = Center.Y - mCorn.Height / 2 +
                           _a*y/(_c + _a + _b)*zoom;

                // Remembers the shot position; the loop keeps the last element whose Result is not
                // -1.
                if (et.Result != -1)
                {
                    endPoint.X = x;
                    endPoint.Y = y;
                }

                sp.Points.Add(new Point(x, y));

                // Example: points at 0, 20, 40 and 60 ms. At 60 ms the segment closes into one
                // move from the 0 ms point to the 60 ms point, beginning at 0 and lasting 60 ms,
                // and a new segment starts. Intermediate points don't shape the path, which is a
                // straight line.
                if (et.Time.Subtract(time).TotalMilliseconds >= 50 || mElemente[i].Result != -1)
                {
                    if (sp.Points.Count > 0)
                    {
                        CreateAnimation(sp.Points[0], sp.Points[sp.Points.Count - 1],
                                   time.Subtract(mElemente[0].Time).TotalMilliseconds,
                                   et.Time.Subtract(time).TotalMilliseconds);
                    }
                    // The new segment starts at the current point, so consecutive moves join
                    // without a jump.
                    sp = new Polyline();
                    time = et.Time;
                    sp.Points.Add(new Point(x, y));
                }

            }

            // sp holds at least the last point here, because the list has at least one element. If
            // StandByShot is set and no element has a Result other than -1, endPoint is still (0,
            // 0).
            if (!mSettingExpand)
            {
                Point tmp = sp.Points[sp.Points.Count - 1];
                if (CornSetting.StandByShot)
                {
                    tmp = endPoint;
                }
                mCorn.SetValue(Canvas.LeftProperty, tmp.X);
                mCorn.SetValue(Canvas.TopProperty, tmp.Y);
            }
            // Always true after the loop, so the slider is created or refreshed on each rebuild.
            if (sp.Points.Count > 0)
            {
                ShowAnimationSlider();
            }
        }

        /// <summary>
        /// Rebuilds the whole view. The Storyboard must exist before InitCornAnimation and InitShot
        /// add animations to it, and CalcMoving must run before the trace points are shifted. The
        /// target and sight controls are created once and afterwards only resized, given the
        /// current setting and re-centred.
        /// </summary>
        private void InitControl(bool resteMoving)
        {
            // The slider can hold NaN; in that case the stored zoom is kept.
            if (!Double.IsNaN(ZoomSlider.Value))
            {
                CornSetting.Zoom = ZoomSlider.Value;
            }
            StandByShot.IsChecked = CornSetting.StandByShot;
            CreateStoryboard();

            CalcMoving(resteMoving);


            if (mTarget == null)
            {
                mTarget = new ViewTargetControl() { Name = "Target" };
                mTarget.SetValue(Grid.ColumnProperty, 0);
                TargetCanvas.Children.Add(mTarget);
            }
            mTarget.Width = TargetCanvas.ActualWidth;
            mTarget.Height = TargetCanvas.ActualHeight;
            mTarget.Setting = CornSetting;
            // Uses Center from the previous pass, since InitCornAnimation recalculates it later.
            // The half size comes from PaintPanel's Width, or from its laid-out width when Width
            // is NaN (auto).
            mTarget.SetValue(Canvas.LeftProperty, Center.X - (!Double.IsNaN(mTarget.PaintPanel.Width) ? mTarget.PaintPanel.Width / 2 : mTarget.PaintPanel.ActualWidth / 2));
            mTarget.SetValue(Canvas.TopProperty, Center.Y - (!Double.IsNaN(mTarget.PaintPanel.Height) ? mTarget.PaintPanel.Height / 2 : mTarget.PaintPanel.ActualHeight / 2));
            mTarget.ReInit();

            if (mCorn == null)
            {
                mCorn = new CornControl() { Name = "Corn" };
                mCorn.SetValue(Grid.ColumnProperty, 0);
                TargetCanvas.Children.Add(mCorn);
            }
            mCorn.Width = TargetCanvas.ActualWidth;
            mCorn.Height = TargetCanvas.ActualHeight;
            mCorn.Setting = CornSetting;
            // Same centring for the sight; InitCornAnimation later moves it along the trace unless
            // the panel is expanded.
            mCorn.SetValue(Canvas.LeftProperty, Center.X - (!Double.IsNaN(mCorn.PaintCanvas.Width) ? mCorn.PaintCanvas.Width / 2 : mCorn.PaintCanvas.ActualWidth / 2));
            mCorn.SetValue(Canvas.TopProperty, Center.Y - (!Double.IsNaN(mCorn.PaintCanvas.Height) ? mCorn.PaintCanvas.Height / 2 : mCorn.PaintCanvas.ActualHeight / 2));
            mCorn.ReInit();
            InitCornAnimation();
            InitShot();
        }

        /// <summary>
        /// Draws the shot for the first element whose Result is not -1. It is hidden while playing
        /// so the Storyboard can reveal it at its time; nothing happens when no shot exists.
        /// </summary>
        private void InitShot()
        {
            if (mElemente == null)
            {
                return;
            }

            var et = mElemente.Where(n => n.Result != -1).FirstOrDefault();
            if (et != null)
            {
                AddShot(et, !IsPlaying, mElemente[0].Time);
            }
        }

        /// <summary>
        /// Replaces the single shot ellipse, removing the old one first so rebuilds don't stack
        /// ellipses. The radius is the size from Calc.getKaliberSize divided by 20, scaled with the
        /// same a/(a+b+c)·zoom factor as the trace. The ellipse is placed at the scaled point minus
        /// its radius, so its centre sits on the shot.
        /// </summary>
        private void AddShot(ElementTrace et, bool visible, DateTime start)
        {
            TargetCanvas.Children.Remove(mShotEllipse);
            mShotEllipse = new Ellipse() { Name = "Shot", Opacity = visible ? 1 : 0 };
            Center = new Point((double)mTarget.ActualWidth / 2, (double)mTarget.ActualHeight / 2);
            Color c = Colors.Pink;
            mShotEllipse.Fill = new SolidColorBrush(c);

            // Unlike InitCornAnimation, a missing AnlagenShot uses the raw trace point without
            // ElridexDiverence.
            double x = et.AnlagenShot == null ? et.X : et.AnlagenShot.X;
            double y = et.AnlagenShot == null ? et.Y : et.AnlagenShot.Y;
            var zoom = ZoomSlider.Value;
            double _a = 10;
            double _b = 850;
            double _c =
                ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Kleinkaliber_50m ?
                    50000 : 10000;
            double _ds = _a * (Calc.getKaliberSize(ProviderFactory.Instance.TargetProvider.ActualKaliber) / 20d) / (_c + _a + _b) * zoom;
            x = Center.X + _a * x / (_c + _a + _b) * zoom;
            y = Center.Y + _a * y / (_c + _a + _b) * zoom;
            mShotEllipse.Width = mShotEllipse.Height = _ds * 2;
            mShotEllipse.SetValue(Canvas.LeftProperty, x - _ds);
            mShotEllipse.SetValue(Canvas.TopProperty, y - _ds);
            TargetCanvas.Children.Add(mShotEllipse);
            // The start offset uses the same time base as the sight animations: the first
            // element's time.
            CreateShotAnimation(mShotEllipse, et.Time.Subtract(start).TotalMilliseconds);
        }

        /// <summary>
        /// Creates the slider once, then sets its range in seconds with the shot at 0. Minimum is
        /// minus the time from the first element to the shot; Maximum is the time from the shot to
        /// the last element. Example: elements at 0 s and 4 s with the shot at 3 s give Minimum -3
        /// and Maximum 1, and the value starts at 1. Without a shot, the method returns before the
        /// slider gets the new Storyboard.
        /// </summary>
        private void ShowAnimationSlider()
        {
            if (mAnimSlider == null)
            {
                mAnimSlider = new AnimationSlider() { IsSingle = true };
                // Play and pause from the slider come back through Play_Click and Pause_Click.
                mAnimSlider.Playing += Play_Click;
                mAnimSlider.Pause += Pause_Click;
                mAnimSlider.NoLines.Visibility = Visibility.Collapsed;
                mAnimSlider.NoShot.Visibility = Visibility.Collapsed;
                mAnimSlider.MoreLbl.Visibility = Visibility.Collapsed;

                mAnimSlider.AniSlider.TickFrequency = 0.1;

                var st = new ScaleTransform() { ScaleX = 0.75, ScaleY = 0.75 };
                mAnimSlider.LayoutTransform = st;
                PlayCanvas.Children.Add(mAnimSlider);
                // A high z-index keeps the slider above the other PlayCanvas children.
                mAnimSlider.SetValue(Panel.ZIndexProperty, 20000);
            }
            {
                var t = mElemente.FirstOrDefault(n => n.Result != -1);
                if (t == null) return;
                // starttime is the number of seconds from the shot to the last element.
                var starttime = mElemente[mElemente.Count - 1].Time.Subtract(t.Time).TotalSeconds;
                mAnimSlider.AniSlider.Minimum = -Math.Round(mElemente[mElemente.Count - 1].Time.Subtract(mElemente[0].Time).TotalSeconds - starttime, 2);
                mAnimSlider.AniSlider.Maximum = Math.Round(starttime, 2);
                mAnimSlider.AniSlider.Value = mAnimSlider.AniSlider.Maximum;
            }

            mAnimSlider.InitBackground(true);
            mAnimSlider.Storyboard = mStoryboard;
        }

        /// <summary>
        /// Any resize rebuilds, since centring and scaling depend on the canvas size.
        /// </summary>
        private void BackgroundCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitControl(true);
        }

        /// <summary>
        /// Converts the slider value to a Storyboard offset and plays from there; a value at
        /// Maximum restarts from Minimum. Setting IsPlaying before InitControl makes the rebuild
        /// hide the shot. Both branches give |Minimum| + value: with Minimum -3 and Maximum 1,
        /// value -1 gives 2 s, value 0.5 gives 3.5 s, and value 1 restarts at 0 s.
        /// </summary>
        public void PlayShot()
        {
            if (mAnimSlider == null) { return; }

            var tmpValue = mAnimSlider.AniSlider.Value;
            if (tmpValue == mAnimSlider.AniSlider.Maximum)
            {
                tmpValue = mAnimSlider.AniSlider.Minimum;
            }

            if (Elemente != null && Elemente.Count > 0 && !IsPlaying)
            {
                IsPlaying = true;
                InitControl(true);
            }
            mAnimSlider.IsPause = false;
            var tmp = Math.Abs(mAnimSlider.AniSlider.Minimum) + mAnimSlider.AniSlider.Maximum;
            double st = 0;
            if (tmpValue < 0)
            {
                st = tmp - mAnimSlider.AniSlider.Maximum - Math.Abs(tmpValue);
            }
            else
            {
                st = tmp - (mAnimSlider.AniSlider.Maximum - tmpValue);
            }

            // Begin starts at time 0, so the Seek right after it jumps to the chosen position.
            mStoryboard.Begin();
            mStoryboard.Seek(TimeSpan.FromSeconds(st), TimeSeekOrigin.BeginTime);
        }

        /// <summary>
        /// Rebuilds and shows the Storyboard frozen at the slider position, using the same offset
        /// as PlayShot. It returns when the slider range is empty (both bounds 0), skips the Seek
        /// for a zero offset, and leaves IsPlaying unchanged.
        /// </summary>
        public void PauseShot()
        {
            if (mAnimSlider == null) { return; }

            var tmpValue = mAnimSlider.AniSlider.Value;
            if (tmpValue == mAnimSlider.AniSlider.Maximum)
            {
                tmpValue = mAnimSlider.AniSlider.Minimum;
            }

            if (mAnimSlider.AniSlider.Maximum == 0 && mAnimSlider.AniSlider.Minimum == 0)
            {
                return;
            }
            InitControl(true);

            var tmp = Math.Abs(mAnimSlider.AniSlider.Minimum) + mAnimSlider.AniSlider.Maximum;
            double st = 0;
            if (tmpValue < 0)
            {
                st = tmp - mAnimSlider.AniSlider.Maximum - Math.Abs(tmpValue);
            }
            else
            {
                st = tmp - (mAnimSlider.AniSlider.Maximum - tmpValue);
            }

            mStoryboard.Begin();
            if (st > 0)
                mStoryboard.Seek(TimeSpan.FromSeconds(st), TimeSeekOrigin.BeginTime);
            mStoryboard.Pause();
        }

        /// <summary>
        /// Stops the Storyboard and detaches its time handler so the slider no longer follows. It
        /// then clears IsPlaying and rebuilds so the shot is visible again.
        /// </summary>
        public void StopPlayShot()
        {
            if (mStoryboard != null)
            {
                mStoryboard.Stop();
                mStoryboard.CurrentTimeInvalidated -= mStoryboard_CurrentTimeInvalidated;
                IsPlaying = false;
            }

            mAnimSlider.IsPause = true;
            if (Elemente != null && Elemente.Count > 0)
            {
                InitControl(true);
            }
        }

        /// <summary>
        /// Public entry for a full rebuild with the trace offset recomputed.
        /// </summary>
        public void ReInit()
        {
            InitControl(true);
        }

        /// <summary>
        /// Maps Storyboard clock time back to slider seconds by subtracting |Minimum|: with Minimum
        /// -3, clock 2 s gives -1 and clock 3.5 s gives 0.5. Both branches give the same result;
        /// without IsSingle the clock time is used unchanged.
        /// </summary>
        private void mStoryboard_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            // sender is the Storyboard's clock; CurrentProgress is null while the clock is not
            // active.
            Clock s = (Clock)sender;
            if (s.CurrentProgress != null && mAnimSlider != null)
            {
                var tmp = s.CurrentTime.Value.TotalSeconds;
                if (mAnimSlider.IsSingle)
                {
                    if (tmp > Math.Abs(mAnimSlider.AniSlider.Minimum))
                    {
                        tmp -= Math.Abs(mAnimSlider.AniSlider.Minimum);
                    }
                    else
                    {
                        tmp = -(Math.Abs(mAnimSlider.AniSlider.Minimum) - tmp);
                    }
                }
                mAnimSlider.AniSlider.Value = tmp;
            }
        }

        /// <summary>
        /// Collapses an expanded settings panel first, because an expanded panel keeps the sight
        /// centred; then plays on the UI thread.
        /// </summary>
        private void Play_Click(object sender, EventArgs e)
        {
            if (mSettingExpand)
            {
                Canvas_MouseDown(this, null);
            }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(PlayShot));
        }

        private void Pause_Click(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(PauseShot));
        }

        /// <summary>
        /// Reaching the end of the Storyboard resets playback the same way as a stop.
        /// </summary>
        private void mStoryboard_Completed(object sender, EventArgs e)
        {
            StopPlayShot();
        }
        #endregion

        /// <summary>
        /// Toggles the settings panel between 260 and 25 px wide. UpdateLayout runs before the
        /// rebuild so the sizes read in InitControl are current.
        /// </summary>
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!mSettingExpand)
            {
                SettingWrapPanel.Width = 260;
                SettingDirection.Text = ">>";
            }
            else
            {
                SettingWrapPanel.Width = 25;
                SettingDirection.Text = "<<";
            }
            mSettingExpand = !mSettingExpand;
            UpdateLayout();
            InitControl(true);
        }

        /// <summary>
        /// Loads the Ringkorn values into the shared controls. Ranges are set before Value so the
        /// value isn't clamped to the previous mode's range: coming from Korntunnel (diameter 10 to
        /// 30), a Ringkorn diameter of 3 would otherwise be raised to 10. Returns only when both
        /// sliders are still null.
        /// </summary>
        private void Ringkorn_Checked(object sender, RoutedEventArgs e)
        {
            if (Dicke == null && Durchmesser == null) { return; }
            IgnoreUpdateData = true;
            CornValues.Visibility = Visibility.Visible;
            BackgroundValues.Visibility = Visibility.Collapsed;
            Dicke.Minimum = 0.1;
            Dicke.Maximum = 1;
            Dicke.Value = CornSetting.RingkornDicke;
            Dicke.TickFrequency = 0.1;
            Durchmesser.Minimum = 2;
            Durchmesser.Maximum = 5;
            Durchmesser.Value = CornSetting.RingkornDurchmessser;
            Durchmesser.TickFrequency = 0.1;
            mColorPicker.SelectedColor = CornSetting.RingkornDickeColor.ToWPFColor();
            Filter.Visibility = Visibility.Visible;
            mFilterColorPicker.SelectedColor = CornSetting.RingkornColor.ToWPFColor();
            IgnoreUpdateData = false;
        }
        /// <summary>
        /// Korntunnel has one colour, so the filter picker is hidden and keeps its previous value;
        /// UpdateValue doesn't read it for this mode.
        /// </summary>
        private void Korntunnel_Checked(object sender, RoutedEventArgs e)
        {
            if (Dicke == null && Durchmesser == null) { return; }
            IgnoreUpdateData = true;
            CornValues.Visibility = Visibility.Visible;
            BackgroundValues.Visibility = Visibility.Collapsed;
            Dicke.Minimum = 1;
            Dicke.Maximum = 4;
            Dicke.Value = CornSetting.KorntunnelDicke;
            Dicke.TickFrequency = 0.1;
            Durchmesser.Minimum = 10;
            Durchmesser.Maximum = 30;
            Durchmesser.Value = CornSetting.KorntunnelDurchmessser;
            Durchmesser.TickFrequency = 0.1;
            mColorPicker.SelectedColor = CornSetting.KorntunnelColor.ToWPFColor();
            Filter.Visibility = Visibility.Collapsed;
            IgnoreUpdateData = false;
        }
        /// <summary>
        /// Duplex ranges are 1 to 5 for thickness and 10 to 60 for diameter; ring and fill colours
        /// load as for Ringkorn.
        /// </summary>
        private void Duplex_Checked(object sender, RoutedEventArgs e)
        {
            if (Dicke == null && Durchmesser == null) { return; }
            IgnoreUpdateData = true;
            CornValues.Visibility = Visibility.Visible;
            BackgroundValues.Visibility = Visibility.Collapsed;
            Dicke.Minimum = 1;
            Dicke.Maximum = 5;
            Dicke.Value = CornSetting.DuplexDicke;
            Dicke.TickFrequency = 0.1;
            Durchmesser.Minimum = 10;
            Durchmesser.Maximum = 60;
            Durchmesser.Value = CornSetting.DuplexDurchmessser;
            Durchmesser.TickFrequency = 0.1;
            mColorPicker.SelectedColor = CornSetting.DuplexDickeColor.ToWPFColor();
            Filter.Visibility = Visibility.Visible;
            mFilterColorPicker.SelectedColor = CornSetting.DuplexColor.ToWPFColor();
            IgnoreUpdateData = false;
        }
        /// <summary>
        /// Iris uses 0.5 to 1 for both sliders. TickFrequency is set before Value here, which
        /// doesn't affect clamping.
        /// </summary>
        private void Iris_Checked(object sender, RoutedEventArgs e)
        {
            if (Dicke == null && Durchmesser == null) { return; }
            IgnoreUpdateData = true;
            CornValues.Visibility = Visibility.Visible;
            BackgroundValues.Visibility = Visibility.Collapsed;
            Dicke.Minimum = 0.5;
            Dicke.Maximum = 1;
            Dicke.TickFrequency = 0.1;
            Dicke.Value = CornSetting.IrisDicke;
            Durchmesser.Minimum = 0.5;
            Durchmesser.Maximum = 1;
            Durchmesser.TickFrequency = 0.1;
            Durchmesser.Value = CornSetting.IrisDurchmessser;
            mColorPicker.SelectedColor = CornSetting.IrisDickeColor.ToWPFColor();
            Filter.Visibility = Visibility.Visible;
            mFilterColorPicker.SelectedColor = CornSetting.IrisColor.ToWPFColor();
            IgnoreUpdateData = false;
        }

        /// <summary>
        /// Restarting the timer on each change means a drag saves once, 100 ms after the last
        /// movement, rather than on every step.
        /// </summary>
        private void Dicke_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            mValueTimer.Stop();
            mValueTimer.Interval = 100;
            mValueTimer.Start();
        }

        /// <summary>
        /// Same debounce as for Dicke.
        /// </summary>
        private void Durchmesser_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            mValueTimer.Stop();
            mValueTimer.Interval = 100;
            mValueTimer.Start();
        }

        /// <summary>
        /// Replaces the setting with a fresh default object and pushes it into the controls.
        /// </summary>
        private void DefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            CornSetting = new CornSetting();
            ResetValues();
        }

        /// <summary>
        /// Pushes CornSetting into the controls: zoom and the duplex flag first, then a rebuild.
        /// Then the handler of whichever mode radio is checked reloads the sliders and pickers.
        /// </summary>
        private void ResetValues()
        {
            ZoomSlider.Value = CornSetting.Zoom;
            IsDuplexActive.IsChecked = CornSetting.IsDuplexActive;
            InitControl(true);
            if (Ringkorn.IsChecked.Value)
            {
                Ringkorn_Checked(this, null);
            }
            if (Korntunnel.IsChecked.Value)
            {
                Korntunnel_Checked(this, null);
            }
            if (Duplex.IsChecked.Value)
            {
                Duplex_Checked(this, null);
            }
            if (Iris.IsChecked.Value)
            {
                Iris_Checked(this, null);
            }
            if (BG.IsChecked.Value)
            {
                BG_OnChecked(this, null);
            }
            UpdateLayout();
        }

        /// <summary>
        /// If a shooter is already shown, only its Setting is replaced; otherwise the imported
        /// shooter is adopted through the Shooter property, whose setter already calls ResetValues.
        /// The setting is then reloaded into the controls and saved to the shooter list. A null
        /// result, or one without a Setting, changes nothing except a layout pass.
        /// </summary>
        private void ImportBtn_Click(object sender, RoutedEventArgs e)
        {
            var shooter = ProviderFactory.Instance.ShooterProvider.ImportShooter();
            if (shooter != null && shooter.Setting != null)
            {
                if (Shooter != null)
                {
                    Shooter.Setting = shooter.Setting;
                }
                else
                {
                    Shooter = shooter;
                }
                CornSetting = Shooter.Setting;
                ResetValues();
                if (mShooter != null)
                {
                    mShooter.Setting = CornSetting;
                    ProviderFactory.Instance.ShooterProvider.SaveShooterList();
                }
            }
            UpdateLayout();
        }

        /// <summary>
        /// With no shooter, a blank one is stored in mShooter so the Shooter getter returns it.
        /// Placeholder names are filled in only when both first and last name are empty, and the
        /// current setting is attached before export.
        /// </summary>
        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Shooter == null)
            {
                mShooter = new Shooter();
            }
            if (string.IsNullOrEmpty(Shooter.Vorname) && string.IsNullOrEmpty(Shooter.Nachname))
            {
                Shooter.Vorname = "Max";
                Shooter.Nachname = "Mustermann";
                Shooter.Verein = "Musterverein e.V.";
            }
            Shooter.Setting = CornSetting;
            ProviderFactory.Instance.ShooterProvider.ExportShooter(Shooter);
        }

        /// <summary>
        /// Writes the flag at once, with an indeterminate box counting as false, then saves through
        /// the debounced UpdateValue.
        /// </summary>
        private void IsDuplexActive_Checked(object sender, RoutedEventArgs e)
        {
            this.CornSetting.IsDuplexActive = IsDuplexActive.IsChecked.HasValue ? IsDuplexActive.IsChecked.Value : false;
            mValueTimer.Stop();
            mValueTimer.Interval = 100;
            mValueTimer.Start();
        }

        /// <summary>
        /// Zoom is rounded to whole steps, so 7.6 becomes 8. mZoomTimer is null before the
        /// constructor assigns it and after Dispose; in that case the change is only stored in
        /// ZoomStep.
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ZoomStep = Math.Round(e.NewValue, 0);
            if (mZoomTimer == null) { return; }
            mZoomTimer.Stop();
            mZoomTimer.Interval = 50;
            mZoomTimer.Start();
        }

        /// <summary>
        /// Toggling stand-by saves and rebuilds at once, without going through the timer.
        /// </summary>
        private void StandByShot_OnChecked(object sender, RoutedEventArgs e)
        {
            UpdateValue();
        }

        private void StandByShot_OnUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateValue();
        }

        /// <summary>
        /// Shows the background panel and loads its three colours under IgnoreUpdateData, so the
        /// picker events don't save.
        /// </summary>
        private void BG_OnChecked(object sender, RoutedEventArgs e)
        {
            IgnoreUpdateData = true;
            CornValues.Visibility = Visibility.Collapsed;
            BackgroundValues.Visibility = Visibility.Visible;
            mBGColorPicker.SelectedColor = CornSetting.BackgroundColor.ToWPFColor();
            mBorderColorPicker.SelectedColor = CornSetting.RahmenColor.ToWPFColor();
            mSheetColorPicker.SelectedColor = CornSetting.ScheibenColor.ToWPFColor();
            IgnoreUpdateData = false;
        }

        /// <summary>
        /// The ±0.1 buttons change Value, so slider coercion keeps the result between Minimum and
        /// Maximum.
        /// </summary>
        private void DurchmesserMinus_OnClick(object sender, RoutedEventArgs e)
        {
            Durchmesser.Value -= 0.1;
        }

        private void DurchmesserPlus_OnClick(object sender, RoutedEventArgs e)
        {
            Durchmesser.Value += 0.1;
        }

        private void DickeMinus_OnClick(object sender, RoutedEventArgs e)
        {
            Dicke.Value -= 0.1;
        }

        private void DickePlus_OnClick(object sender, RoutedEventArgs e)
        {
            Dicke.Value += 0.1;
        }

        /// <summary>
        /// Zoom buttons step by one whole zoom unit; slider coercion keeps the value in range.
        /// </summary>
        private void ZoomMinus_OnClick(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value -= 1;
        }

        private void ZoomPlus_OnClick(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value += 1;
        }

        #region IDisposable Members

        /// <summary>
        /// Public entry of the dispose pattern; only the two timers are released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes and nulls both debounce timers; after that, ZoomSlider_ValueChanged finds null
        /// and ignores later zoom changes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mZoomTimer != null)
                {
                    mZoomTimer.Dispose();
                    mZoomTimer = null;
                }
                if (mValueTimer != null)
                {
                    mValueTimer.Dispose();
                    mValueTimer = null;
                }
            }
        }

        #endregion
    }
}
