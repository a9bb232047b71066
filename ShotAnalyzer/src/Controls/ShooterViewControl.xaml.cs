/*
 * Shows one shot's aiming trace on a target and edits the display settings kept in the current
 * Shooter's CornSetting. Setting Elemente, resizing, toggling the settings panel or changing a
 * setting runs InitControl, which rebuilds the storyboard, computes the trace offset, places the
 * target and the CornControl, turns the trace into position animations and adds the pink hit
 * ellipse and the AnimationSlider. Slider and picker changes go through two one-shot timers
 * (mValueTimer, mZoomTimer) that are re-armed on each change, then reach UpdateValue or UpdateZoom
 * on the UI thread, which write CornSetting, save the shooter list and redraw. Playback maps the
 * AnimationSlider value, which is 0 at the first hit, to a storyboard seek, and
 * CurrentTimeInvalidated maps storyboard time back onto the slider.
 */
using Autofac;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using ShotAnalyzer.BLL;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Xceed.Wpf.Toolkit;
using UserControl = System.Windows.Controls.UserControl;
using GColor = System.Windows.Media.Color;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaktionslogik für ShooterViewControl.xaml
    /// </summary>
    public partial class ShooterViewControl : UserControl, IDisposable
    {
        /// <summary>
        /// Trace samples for one shot; the code treats the list as time-ordered, with [0] as the
        /// start of playback and the last entry as its end.
        /// </summary>
        private List<ElementTrace> mElemente;
        /// <summary>
        /// Backing field for Shooter; ExportBtn_Click assigns it directly, which skips the property
        /// setter's ResetValues.
        /// </summary>
        private Shooter mShooter;
        /// <summary>
        /// Current hit marker on TargetCanvas; AddShot removes it and replaces it on every
        /// InitControl.
        /// </summary>
        private Ellipse mShotEllipse;
        /// <summary>
        /// Replaced on each InitControl by CreateStoryboard; both the corn moves and the shot
        /// reveal are added to the instance that is current at that time.
        /// </summary>
        private Storyboard mStoryboard;
        /// <summary>
        /// Pixel centre of mTarget, recomputed in InitCornAnimation and AddShot and read by
        /// InitControl when placing the target and corn.
        /// </summary>
        private Point Center { get; set; }
        /// <summary>
        /// Created once by InitControl and moved by Canvas.Left/Canvas.Top animations along the
        /// trace.
        /// </summary>
        private CornControl mCorn;
        private ViewTargetControl mTarget;
        /// <summary>
        /// Created on the first ShowAnimationSlider call; its range is reset on every redraw.
        /// </summary>
        private AnimationSlider mAnimSlider;
        /// <summary>
        /// One-shot delay before UpdateValue: each change stops and restarts it, so a burst of
        /// slider steps ends in a single UpdateValue 100 ms after the last step.
        /// </summary>
        private Timer mValueTimer;
        /// <summary>
        /// Same pattern as mValueTimer with 50 ms, leading to UpdateZoom.
        /// </summary>
        private Timer mZoomTimer;
        /// <summary>
        /// ZoomSlider value rounded to a whole number by ZoomSlider_ValueChanged.
        /// </summary>
        private double ZoomStep { get; set; }
        /// <summary>
        /// True while the settings panel is 260 wide, false while it is 25 wide; the constructor's
        /// Canvas_MouseDown call leaves it true.
        /// </summary>
        private bool mSettingExpand;
        private ColorPicker mColorPicker;
        private ColorPicker mFilterColorPicker;
        private ColorPicker mBGColorPicker;
        private ColorPicker mBorderColorPicker;
        private ColorPicker mSheetColorPicker;
        /// <summary>
        /// Set by the *_Checked handlers while they load stored values into the shared controls, so
        /// that the picker events they raise do not write those values straight back through
        /// UpdateValue.
        /// </summary>
        private bool IgnoreUpdateData;
        private CornSetting CornSetting { get; set; }
        /// <summary>
        /// Lock object for the Elemente property.
        /// </summary>
        private object lock_obj = new object();
        /// <summary>
        /// Holds the X and Y offset. CalcMoving writes indexes 0 and 1, so any array assigned
        /// through ElridexDiverence needs at least two entries.
        /// </summary>
        private double[] mElridexDiverence = new double[2];
        /// <summary>
        /// True from PlayShot until StopPlayShot; InitShot hides the hit ellipse while it is set.
        /// </summary>
        private bool IsPlaying { get; set; }
        private LanguageProvider langProvider;

        /// <summary>
        /// Switching shooter loads that shooter's CornSetting, or fresh defaults when the shooter
        /// or its setting is null, and pushes it into the controls through ResetValues.
        /// </summary>
        public Shooter Shooter
        {
            get
            {
                return this.mShooter;
            }
            set
            {
                this.mShooter = value;
                if (this.mShooter != null && this.mShooter.CornSetting != null)
                {
                    this.CornSetting = this.mShooter.CornSetting;
                }
                else
                {
                    this.CornSetting = new CornSetting();
                }
                this.ResetValues();
            }
        }

        /// <summary>
        /// The order matters: SetLanguage fills langProvider before SetColorFilter reads picker
        /// headers from it, and the pickers exist before Ringkorn_Checked assigns their colours.
        /// The closing Canvas_MouseDown call expands the panel (260 wide) and draws for the first
        /// time.
        /// </summary>
        public ShooterViewControl()
        {
            this.InitializeComponent();
            this.SetLanguage();
            this.mValueTimer = new Timer();
            this.mValueTimer.Interval = 100d;
            // System.Timers.Timer raises Elapsed on a worker thread, which is why both handlers go
            // through the Dispatcher.
            this.mValueTimer.Elapsed += mValueTimer_Elapsed;

            this.mZoomTimer = new Timer();
            this.mZoomTimer.Interval = 50d;
            this.mZoomTimer.Elapsed += mZoomTimer_Elapsed;

            this.CornSetting = new CornSetting();
            this.SetColorFilter();
            BackgroundValues.Visibility = Visibility.Collapsed;

            TargetCanvas.Background = new SolidColorBrush(CornSetting.BackgroundColor.ToWPFColor());

            // Loads the Ringkorn values into the shared sliders and pickers as the starting view.
            Ringkorn_Checked(this, null);
            this.DataContext = this;

            Canvas_MouseDown(this, null);
        }
        /// <summary>
        /// Added to the scale denominator used for every trace point and for the shot.
        /// </summary>
        private const int mTargetScale = 850;

        /// <summary>
        /// Read from the configuration on each access. The time factor (100 + 200 - 2·PlaySpeed) /
        /// 100 is 1 at 100, 2 at 50 and 3 at 0, so lower values slow playback down.
        /// </summary>
        public int PlaySpeed
        {
            get { return ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PlaySpeed; }
        }

        /// <summary>
        /// Also sets langProvider, which SetColorFilter uses later.
        /// </summary>
        private void SetLanguage()
        {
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

        /// <summary>
        /// Fills the palettes and builds the five ColorPickers. The field initializers for the
        /// collections run before the constructor body, so the lists already exist here. Every
        /// picker reports to the same handler, so any colour change leads to UpdateValue.
        /// </summary>
        private void SetColorFilter()
        {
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

            // The filter palette repeats the standard colours at alpha 80 through
            // ConvertToFilterColor, with a transparent first entry.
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

            mCustomerColors.Add(new ColorItem(Colors.Beige, "Hintergrundfarbe"));
            mCustomerColors.Add(new ColorItem(Color.FromArgb(255, 139, 140, 111), "Rahmenfarbe"));
            mCustomerColors.Add(new ColorItem(Colors.White, "Scheibenfarbe"));
            mCustomerColors.Add(new ColorItem(Colors.Black, "Scheibenspiegelfarbe"));

            #region Pickers
            // Three of the pickers share mCustomerColors and mStandardColors as their palettes;
            // the filter picker uses the filter lists.
            this.mColorPicker = new ColorPicker()
            {
                Name = "FarbBox",
                Width = 60,
                Padding = new Thickness(0),
                AvailableColors = this.mCustomerColors,
                StandardColors = this.mStandardColors,
                AvailableColorsHeader = langProvider.GetText("Text189"),
                StandardColorsHeader = langProvider.GetText("Text190"),
            };
            this.mColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            Farben.Children.Add(mColorPicker);

            mFilterColorPicker = new ColorPicker()
            {
                Name = "FilterBox",
                Width = 60,
                Padding = new Thickness(0),
                AvailableColors = this.mFilterCustomerColors,
                StandardColors = this.mFilterStandardColors,
                AvailableColorsHeader = langProvider.GetText("Text189"),
                StandardColorsHeader = langProvider.GetText("Text190"),
            };
            this.mFilterColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            Filter.Children.Add(mFilterColorPicker);

            this.mBGColorPicker = new ColorPicker()
            {
                Name = "BGColorBox",
                Width = 60,
                Padding = new Thickness(0),
                AvailableColors = this.mCustomerColors,
                StandardColors = this.mStandardColors,
                AvailableColorsHeader = langProvider.GetText("Text189"),
                StandardColorsHeader = langProvider.GetText("Text190"),
            };
            this.mBGColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            BGColor.Children.Add(mBGColorPicker);

            this.mBorderColorPicker = new ColorPicker()
            {
                Name = "BorderColorBox",
                Width = 60,
                Padding = new Thickness(0),
                AvailableColors = this.mCustomerColors,
                StandardColors = this.mStandardColors,
                AvailableColorsHeader = langProvider.GetText("Text189"),
                StandardColorsHeader = langProvider.GetText("Text190"),
            };
            this.mBorderColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            BorderColor.Children.Add(mBorderColorPicker);

            this.mSheetColorPicker = new ColorPicker()
            {
                Name = "BorderColorBox",
                Width = 60,
                Padding = new Thickness(0),
                AvailableColors = this.mCustomerColors,
                StandardColors = this.mStandardColors,
                AvailableColorsHeader = langProvider.GetText("Text189"),
                StandardColorsHeader = langProvider.GetText("Text190"),
            };
            this.mSheetColorPicker.SelectedColorChanged += mColorPicker_SelectedColorChanged;
            SheetColor.Children.Add(mSheetColorPicker);
            #endregion
        }

        /// <summary>
        /// Runs at once, not through mValueTimer; the *_Checked handlers suppress it through
        /// IgnoreUpdateData while they set colours.
        /// </summary>
        private void mColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<GColor?> e)
        {
            this.UpdateValue();
        }

        private ObservableCollection<ColorItem> mStandardColors = new ObservableCollection<ColorItem>();
        private ObservableCollection<ColorItem> mCustomerColors = new ObservableCollection<ColorItem>();
        private ObservableCollection<ColorItem> mFilterStandardColors = new ObservableCollection<ColorItem>();
        private ObservableCollection<ColorItem> mFilterCustomerColors = new ObservableCollection<ColorItem>();
        
        /// <summary>
        /// Keeps RGB and fixes alpha at 80: Red (255,255,0,0) becomes (80,255,0,0).
        /// </summary>
        private Color ConvertToFilterColor(Color color)
        {
            return Color.FromArgb(80, color.R, color.G, color.B);
        }

        /// <summary>
        /// Stop makes the timer fire only once per restart; Invoke moves UpdateValue onto the UI
        /// thread that owns the controls.
        /// </summary>
        private void mValueTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.mValueTimer.Stop();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.UpdateValue));
        }

        private void mZoomTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.mZoomTimer.Stop();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.UpdateZoom));
        }

        /// <summary>
        /// Both accessors take lock_obj. Because the lock is re-entrant, StopPlayShot and
        /// InitControl can read Elemente through the getter while the setter holds it on the same
        /// thread.
        /// </summary>
        public List<ElementTrace> Elemente
        {
            get 
            {
                lock (this.lock_obj)
                {
                    return this.mElemente;
                }
            }
            set
            {
                lock (this.lock_obj)
                {
                    // Any running playback is stopped before the list it animates is replaced.
                    if (this.IsPlaying)
                    {
                        this.StopPlayShot();
                    }
                    this.mElemente = value;
                    // Redraws only while the control is visible; otherwise the new trace is drawn
                    // by the next InitControl, for example from SizeChanged or ReInit.
                    if (this.Visibility == Visibility.Visible)
                    {
                        this.InitControl();
                    }
                }
            }
        }

        public double[] ElridexDiverence
        {
            get { return this.mElridexDiverence; }
            set { this.mElridexDiverence = value; }
        }

        /// <summary>
        /// Copies the shared sliders and pickers into the CornSetting fields of each checked
        /// option, then zoom and StandByShot. It saves the shooter list when a shooter is set and
        /// redraws. Dicke and Durchmesser are a single pair of controls reused by every option, so
        /// they only hold the right values after that option's *_Checked handler has loaded them.
        /// </summary>
        private void UpdateValue()
        {
            // Slider changes arrive later through mValueTimer, after the flag has been cleared
            // again. By then the controls hold the values just loaded, so those values are written
            // back unchanged.
            if (IgnoreUpdateData)
                return;

            // The background section uses its own three pickers and does not read Dicke or
            // Durchmesser.
            if (this.BG.IsChecked.Value)
            {
                if (this.mBGColorPicker.SelectedColor.HasValue)
                {
                    CornSetting.BackgroundColor = this.mBGColorPicker.SelectedColor.Value.ToDrawColor();
                }
                if (this.mBorderColorPicker.SelectedColor.HasValue)
                {
                    CornSetting.RahmenColor = this.mBorderColorPicker.SelectedColor.Value.ToDrawColor();
                }
                if (this.mSheetColorPicker.SelectedColor.HasValue)
                {
                    CornSetting.ScheibenColor = this.mSheetColorPicker.SelectedColor.Value.ToDrawColor();
                }
            }

            // For Ringkorn, Duplex and Iris, mColorPicker feeds the *DickeColor field and
            // mFilterColorPicker feeds the option's other colour field.
            if (this.Ringkorn.IsChecked.Value)
            {
                this.CornSetting.RingkornDicke = this.Dicke.Value;
                this.CornSetting.RingkornDurchmessser = this.Durchmesser.Value;
                if (this.mColorPicker.SelectedColor.HasValue)
                {
                    this.CornSetting.RingkornDickeColor = this.mColorPicker.SelectedColor.Value.ToDrawColor();
                }
                if (this.mFilterColorPicker.SelectedColor.HasValue)
                {
                    this.CornSetting.RingkornColor = this.mFilterColorPicker.SelectedColor.Value.ToDrawColor();
                }
            }
            // Korntunnel has no filter colour; its single colour comes from mColorPicker.
            if (this.Korntunnel.IsChecked.Value)
            {
                this.CornSetting.KorntunnelDicke = this.Dicke.Value;
                this.CornSetting.KorntunnelDurchmessser = this.Durchmesser.Value;
                if (this.mColorPicker.SelectedColor.HasValue)
                {
                    this.CornSetting.KorntunnelColor = this.mColorPicker.SelectedColor.Value.ToDrawColor();
                }
            }
            if (this.Duplex.IsChecked.Value)
            {
                this.CornSetting.DuplexDicke = this.Dicke.Value;
                this.CornSetting.DuplexDurchmessser = this.Durchmesser.Value;
                if (this.mColorPicker.SelectedColor.HasValue)
                {
                    this.CornSetting.DuplexDickeColor = this.mColorPicker.SelectedColor.Value.ToDrawColor();
                }
                if (this.mFilterColorPicker.SelectedColor.HasValue)
                {
                    this.CornSetting.DuplexColor = this.mFilterColorPicker.SelectedColor.Value.ToDrawColor();
                }
            }
            if (this.Iris.IsChecked.Value)
            {
                this.CornSetting.IrisDicke = this.Dicke.Value;
                this.CornSetting.IrisDurchmessser = this.Durchmesser.Value;
                if (this.mColorPicker.SelectedColor.HasValue)
                {
                    this.CornSetting.IrisDickeColor = this.mColorPicker.SelectedColor.Value.ToDrawColor();
                }
                if (this.mFilterColorPicker.SelectedColor.HasValue)
                {
                    this.CornSetting.IrisColor = this.mFilterColorPicker.SelectedColor.Value.ToDrawColor();
                }
            }
            // ZoomStep may still hold the previous rounded value if mZoomTimer has not fired yet;
            // InitControl then copies the live ZoomSlider value over it.
            this.CornSetting.Zoom = this.ZoomStep;
            this.CornSetting.StandByShot = StandByShot.IsChecked.HasValue && StandByShot.IsChecked.Value;
            if (this.mShooter != null)
            {
                this.mShooter.CornSetting = this.CornSetting;
                ProviderFactory.Instance.ShooterProvider.SaveShooterList();
            }
            // Redraws with resteMoving = true, so CalcMoving starts again from a zero offset.
            this.InitControl();
        }

        /// <summary>
        /// The zoom-only counterpart of UpdateValue, reached 50 ms after the last ZoomSlider
        /// change.
        /// </summary>
        private void UpdateZoom()
        {
            CornSetting.Zoom = ZoomStep;
            if (this.mShooter != null)
            {
                this.mShooter.CornSetting = this.CornSetting;
                ProviderFactory.Instance.ShooterProvider.SaveShooterList();
            }
            this.InitControl();
        }

        /// <summary>
        /// Returns without touching mStoryboard when there is no trace, so the previous storyboard
        /// stays in place.
        /// </summary>
        private void CreateStoryboard()
        {
            if (Elemente == null)
                return;
            // Detaching the handlers means the old storyboard's clock can no longer move the
            // slider or call StopPlayShot.
            if (this.mStoryboard != null)
            {
                mStoryboard.CurrentTimeInvalidated -= mStoryboard_CurrentTimeInvalidated;
                mStoryboard.Completed -= mStoryboard_Completed;
                mStoryboard = null;
            }
            mStoryboard = new Storyboard();
            mStoryboard.Completed += new EventHandler(mStoryboard_Completed);
            mStoryboard.CurrentTimeInvalidated += new EventHandler(mStoryboard_CurrentTimeInvalidated);
        }

        /// <summary>
        /// Adds two animations on mCorn with the same timing. The one named xani drives Canvas.Top
        /// from the Y values and yani drives Canvas.Left from the X values. Times are in
        /// milliseconds from the start of the storyboard.
        /// </summary>
        private void CreateAnimation(Point start, Point end, double starttime, double duration)
        {
            if (this.mStoryboard == null)
                return;
            DoubleAnimation xani = new DoubleAnimation()
            {
                From = start.Y,
                To = end.Y,
                Duration = new Duration(TimeSpan.FromMilliseconds(duration)),
                BeginTime = TimeSpan.FromMilliseconds(starttime),
            };

            Storyboard.SetTarget(xani, this.mCorn);
            Storyboard.SetTargetProperty(xani, new PropertyPath("(Canvas.Top)"));
            mStoryboard.Children.Add(xani);

            DoubleAnimation yani = new DoubleAnimation()
            {
                From = start.X,
                To = end.X,
                Duration = new Duration(TimeSpan.FromMilliseconds(duration)),
                BeginTime = TimeSpan.FromMilliseconds(starttime),
            };

            Storyboard.SetTarget(yani, this.mCorn);
            Storyboard.SetTargetProperty(yani, new PropertyPath("(Canvas.Left)"));
            mStoryboard.Children.Add(yani);
        }

        /// <summary>
        /// A 1 ms animation to Opacity 1 at starttime, so an ellipse created with Opacity 0 appears
        /// the moment playback reaches the hit.
        /// </summary>
        private void CreateShotAnimation(Ellipse el, double starttime)
        {
            if (this.mStoryboard == null)
                return;

            DoubleAnimation ani2 = new DoubleAnimation()
            {
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(1)),
                BeginTime = TimeSpan.FromMilliseconds(starttime),
            };

            Storyboard.SetTarget(ani2, el);
            Storyboard.SetTargetProperty(ani2, new PropertyPath("Opacity"));
            mStoryboard.Children.Add(ani2);
        }

        /// <summary>
        /// Sets the offset that InitCornAnimation adds to trace points that have no AnlagenShot. It
        /// uses the first element that is not NoHit: with automatic correction the offset is
        /// AnlagenShot minus the trace position, for example AnlagenShot.X 120 and X 100 give 20;
        /// otherwise it uses the stored ManualCorrection pair.
        /// </summary>
        private void CalcMoving(bool reste_moving)
        {
            // Without a reset, the offset from an earlier call stays in place when no hit with an
            // AnlagenShot is found.
            if (reste_moving)
            {
                this.ElridexDiverence[0] = 0;
                this.ElridexDiverence[1] = 0;
            }
            if (this.Elemente != null && this.Elemente.Count > 0)
            {
                ElementTrace e = this.mElemente.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
                if (e != null && e.AnlagenShot != null)
                {
                    if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsAutomaticCorrection)
                    {
                        this.ElridexDiverence[0] = (e.AnlagenShot.X - e.X);
                        this.ElridexDiverence[1] = (e.AnlagenShot.Y - e.Y);
                    }
                    else
                    {
                        this.ElridexDiverence[0] = (e.AnlagenShot.ManualCorrection[0]);
                        this.ElridexDiverence[1] = (e.AnlagenShot.ManualCorrection[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Converts trace samples to canvas positions and groups them into segments. A segment
        /// closes once 50 ms have passed since it began or when it reaches a hit. Each closed
        /// segment becomes one CreateAnimation from its first to its last point, so points in
        /// between are not animated. Samples at 0, 20, 40 and 60 ms give a single 60 ms move from
        /// point 0 to point 3.
        /// </summary>
        private void InitCornAnimation()
        {
            if (this.mElemente == null || this.mElemente.Count == 0)
                return;
            double _targetScale = mTargetScale;
            int targetSize = 0;
            // Target types not listed here leave targetSize at 0, so the denominator is 10 + 850 =
            // 860.
            switch (ProviderFactory.Instance.TargetProvider.ActualTargetType)
            {
                case Target.Luftgewehr10m:
                case Target.Luftpistole10m:
                    {
                        targetSize = 10000;
                        break;
                    }
                case Target.Kleinkaliber50m:
                    {
                        targetSize = 500 * 100;
                        break;
                    }
                case Target.Bbr300:
                case Target.Issfkal300:
                    {
                        targetSize = 3000 * 100;
                        break;
                    }
            }
            // Center is recomputed from the target's current size before any point is mapped.
            Center = new Point(this.mTarget.ActualWidth / 2, this.mTarget.ActualHeight / 2);
            Polyline part = new Polyline();
            DateTime start = this.mElemente[0].Time;
            Point lastp = new Point(0, 0);
            for (int i = 0; i < this.mElemente.Count; i++)
            {
                ElementTrace et = this.mElemente[i];
                // Elements that carry AnlagenShot use the device position as it is. All other
                // points are shifted by ElridexDiverence so that the trace lines up with the shot.
                double x = (et.AnlagenShot == null) ? et.X + this.ElridexDiverence[0] : et.AnlagenShot.X;
                double y = (et.AnlagenShot == null) ? et.Y + this.ElridexDiverence[1] : et.AnlagenShot.Y;
                double zoomFactor = this.ZoomSlider.Value;
                double out_target = 10; // cm
                // Device units to pixels: 10·x / (10 + targetSize + 850) · zoom, offset so the
                // corn's centre lands on the point. On an air target (10000) with x = 1086 and
                // zoom 5: 10·1086/10860 = 1, times 5 = 5 px right of centre.
                x = Center.X - mCorn.Width / 2 + (out_target * (x / (out_target + targetSize + _targetScale))) * zoomFactor;
                y = Center.Y - mCorn.Height / 2 + (out_target * (y / (out_target + targetSize + _targetScale))) * zoomFactor;
                // lastp ends at the last hit sample's position, and stays (0,0) when there is
                // none.
                if (et.Result != ShotValue.NoHit)
                {
                    lastp.X = x;
                    lastp.Y = y;
                }

                part.Points.Add(new Point(x, y));
                // A hit always closes its segment, so the corn arrives at the hit point exactly at
                // the hit time; a hit at index 0 gives a zero-length animation.
                if (et.Time.Subtract(start).TotalMilliseconds >= 50 || this.mElemente[i].Result != ShotValue.NoHit) // 50 ms
                {
                    if (part.Points.Count > 0)
                    {
                        // Both the start offset and the duration are stretched by the PlaySpeed
                        // factor: at PlaySpeed 50, a segment starting at 300 ms and lasting 60 ms
                        // becomes 600 ms and 120 ms.
                        double starttime = start.Subtract(this.mElemente[0].Time).TotalMilliseconds;
                        starttime *= (100 + (200 - (200 * (this.PlaySpeed / 100.0)))) / 100.0;
                        double duration = et.Time.Subtract(start).TotalMilliseconds;
                        duration *= (100 + (200 - (200 * (this.PlaySpeed / 100.0)))) / 100.0;
                        this.CreateAnimation(part.Points[0], part.Points[part.Points.Count - 1], starttime, duration);
                    }
                    // The new segment begins with the closing point, so consecutive animations
                    // join end to start. Samples after the last closed segment (less than 50 ms)
                    // get no animation.
                    part = new Polyline();
                    start = et.Time;
                    part.Points.Add(new Point(x, y));
                }
            }
            // Only while the panel is collapsed is the resting corn moved to the end of the trace,
            // or to the last hit with StandByShot; while it is expanded, the corn keeps the
            // centred placement from InitControl.
            if (!this.mSettingExpand)
            {
                var v = part.Points[part.Points.Count - 1];
                if (CornSetting.StandByShot)
                {
                    v = lastp;
                }
                this.mCorn.SetValue(Canvas.LeftProperty, v.X);
                this.mCorn.SetValue(Canvas.TopProperty, v.Y);
            }
            if (part.Points.Count > 0)
            {
                this.ShowAnimationSlider();
            }
        }

        /// <summary>
        /// Full redraw; every path that changes data, settings, size or playback state ends here.
        /// Order matters: the storyboard must exist before InitCornAnimation and AddShot add to it,
        /// and CalcMoving must run before InitCornAnimation reads the offset.
        /// </summary>
        private void InitControl(bool resteMoving = true)
        {
            // Keeps the stored zoom in step with the slider unless the slider value is NaN.
            if (!double.IsNaN(this.ZoomSlider.Value))
                CornSetting.Zoom = this.ZoomSlider.Value;
            StandByShot.IsChecked = CornSetting.StandByShot;

            this.CreateStoryboard();
            this.CalcMoving(resteMoving);
            // Target and corn are created once and reused; later calls only resize, re-set and
            // re-place them.
            if (this.mTarget == null)
            {
                this.mTarget = new ViewTargetControl() { Name = "Target" };
                this.mTarget.SetValue(Grid.ColumnProperty, 0);
                this.TargetCanvas.Children.Add(this.mTarget);
            }
            this.mTarget.Width = this.TargetCanvas.ActualWidth;
            this.mTarget.Height = this.TargetCanvas.ActualHeight;
            this.mTarget.Setting = this.CornSetting;
            // Center at this point still holds the value from the previous InitCornAnimation or
            // AddShot, and is (0,0) on the first pass.
            this.mTarget.SetValue(Canvas.LeftProperty, Center.X - ((mTarget.PaintPanel.Width != double.NaN) ? (mTarget.PaintPanel.Width / 2) : (mTarget.PaintPanel.ActualWidth / 2)));
            this.mTarget.SetValue(Canvas.TopProperty, Center.Y - ((mTarget.PaintPanel.Height != double.NaN) ? (mTarget.PaintPanel.Height / 2) : (mTarget.PaintPanel.ActualHeight / 2)));
            this.mTarget.ReInit();

            if (this.mCorn == null)
            {
                this.mCorn = new CornControl() { Name = "Corn" };
                this.mCorn.SetValue(Grid.ColumnProperty, 0);
                this.TargetCanvas.Children.Add(this.mCorn);
            }
            this.mCorn.Width = this.TargetCanvas.ActualWidth;
            this.mCorn.Height = this.TargetCanvas.ActualHeight;
            this.mCorn.Setting = this.CornSetting;
            this.mCorn.SetValue(Canvas.LeftProperty, Center.X - ((mCorn.PaintCanvas.Width != double.NaN) ? (mCorn.PaintCanvas.Width / 2) : (mCorn.PaintCanvas.ActualWidth / 2)));
            this.mCorn.SetValue(Canvas.TopProperty, Center.Y - ((mCorn.PaintCanvas.Height != double.NaN) ? (mCorn.PaintCanvas.Height / 2) : (mCorn.PaintCanvas.ActualHeight / 2)));
            this.mCorn.ReInit();

            // The corn animations are built before the shot so that the shot's reveal is added to
            // the same fresh storyboard.
            this.InitCornAnimation();
            this.InitShot();
        }

        /// <summary>
        /// Draws the first hit of the trace; when there is no hit, no ellipse is added and the old
        /// one stays.
        /// </summary>
        private void InitShot()
        {
            if (this.mElemente == null)
                return;
            ElementTrace et = this.mElemente.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
            if (et != null)
                this.AddShot(et, (this.IsPlaying) ? false : true, this.mElemente[0].Time);
        }

        /// <summary>
        /// Replaces the hit marker. While playing it starts transparent and CreateShotAnimation
        /// reveals it at the hit time; otherwise it is visible at once.
        /// </summary>
        private void AddShot(ElementTrace et, bool visible, DateTime start)
        {
            this.TargetCanvas.Children.Remove(this.mShotEllipse);
            this.mShotEllipse = new Ellipse()
            {
                Name = "Shot",
                Opacity = visible ? 1 : 0,
            };
            // Recomputed here so the shot uses the same centre as the trace points.
            Center = new Point(this.mTarget.ActualWidth / 2, this.mTarget.ActualHeight / 2);
            Color colorShot = Colors.Pink;
            this.mShotEllipse.Fill = new SolidColorBrush(colorShot);
            // Unlike trace points, no ElridexDiverence is added here.
            double x = (et.AnlagenShot == null) ? et.X : et.AnlagenShot.X;
            double y = (et.AnlagenShot == null) ? et.Y : et.AnlagenShot.Y;
            double zoomFactor = this.ZoomSlider.Value;
            double out_target = 10; // cm
            double _targetScale = mTargetScale;
            int targetSize = 0;
            switch (ProviderFactory.Instance.TargetProvider.ActualTargetType)
            {
                case Target.Luftgewehr10m:
                case Target.Luftpistole10m:
                    {
                        targetSize = 10000;
                        break;
                    }
                case Target.Kleinkaliber50m:
                    {
                        targetSize = 500 * 100;
                        break;
                    }
                case Target.Bbr300:
                case Target.Issfkal300:
                    {
                        targetSize = 3000 * 100;
                        break;
                    }
            }
            // caluclate the size of the shot
            double size = out_target * (((ProviderFactory.Instance.CalcProvider.getKaliberSize(ProviderFactory.Instance.TargetProvider.ActualKaliber) * 0.5)) / 10) / ((double)targetSize + out_target + _targetScale) * zoomFactor;

            // caluclate the position of the shot
            x = Center.X + out_target * (x / (targetSize + out_target + _targetScale)) * zoomFactor;
            y = Center.Y + out_target * (y / (targetSize + out_target + _targetScale)) * zoomFactor;

            // size is a radius: 10 · (calibre size · 0.5 / 10) / (targetSize + 860) · zoom. The
            // ellipse is twice that wide and is offset by size, so it is centred on the mapped
            // point.
            this.mShotEllipse.Width = this.mShotEllipse.Height = (size * 2);
            this.mShotEllipse.SetValue(Canvas.LeftProperty, x - size);
            this.mShotEllipse.SetValue(Canvas.TopProperty, y - size);
            this.TargetCanvas.Children.Add(this.mShotEllipse);
            // The delay is measured from the first sample and stretched by the same PlaySpeed
            // factor as the corn animations, so both line up.
            double starttime = et.Time.Subtract(start).TotalMilliseconds;
            starttime *= (100 + (200 - (200 * (this.PlaySpeed / 100.0)))) / 100.0;
            this.CreateShotAnimation(this.mShotEllipse, starttime);
        }

        /// <summary>
        /// Builds the slider once, then sets its range so that 0 marks the first hit: Minimum is
        /// minus the stretched time before the hit, and Maximum is the stretched time after it.
        /// </summary>
        private void ShowAnimationSlider()
        {
            if (this.mAnimSlider == null)
            {
                this.mAnimSlider = new AnimationSlider();
                this.mAnimSlider.IsSingle = true;
                this.mAnimSlider.Playing += Play_Click;
                this.mAnimSlider.Pause += Pause_Click;
                this.mAnimSlider.NoLines.Visibility = Visibility.Hidden;
                this.mAnimSlider.NoShot.Visibility = Visibility.Hidden;
                this.mAnimSlider.MoreSettingPannel.Visibility = Visibility.Collapsed;
                this.mAnimSlider.AniSlider.TickFrequency = 0.1;
                ScaleTransform trans = new ScaleTransform()
                {
                    ScaleY = 0.9,
                    ScaleX = 0.9
                };
                this.mAnimSlider.LayoutTransform = trans;
                this.PlayCanvas.Children.Add(this.mAnimSlider);
                this.mAnimSlider.SetValue(Canvas.ZIndexProperty, 20000);
            }
            // With no hit, the method returns before setting the range, InitBackground or the
            // Storyboard link.
            ElementTrace et = this.mElemente.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
            if (et != null)
            {
                // part1 is the time after the hit, and part2 is the total span minus part1. With
                // samples over 0 to 3 s and a hit at 2 s at PlaySpeed 100: Minimum -2 and Maximum
                // 1.
                double part1 = this.mElemente[this.mElemente.Count - 1].Time.Subtract(et.Time).TotalSeconds;
                double part2 = this.mElemente[this.mElemente.Count - 1].Time.Subtract(this.mElemente[0].Time).TotalSeconds - part1;
                part2 *= (100 + (200 - (200 * (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PlaySpeed / 100.0)))) / 100.0;
                this.mAnimSlider.AniSlider.Minimum = -Math.Round(part2, 2);
                part2 = part1;
                part2 *= (100 + (200 - (200 * (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PlaySpeed / 100.0)))) / 100.0;
                this.mAnimSlider.AniSlider.Maximum = Math.Round(part2, 2);
                // Setting Value to Maximum puts the slider at the end, which PlayShot reads as
                // "start from the beginning".
                this.mAnimSlider.AniSlider.Value = this.mAnimSlider.AniSlider.Maximum;
            }
            else
            {
                return;
            }
            // Hands over the storyboard InitControl just built, so the slider follows the current
            // playback.
            this.mAnimSlider.InitBackground(true);
            this.mAnimSlider.Storyboard = this.mStoryboard;
        }

        /// <summary>
        /// A size change moves Center and the scale, so everything is rebuilt.
        /// </summary>
        private void BackgroundCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.InitControl();
        }

        /// <summary>
        /// Converts the slider value to a storyboard time. The total span is |Minimum| + Maximum.
        /// Below 0 the seek is |Minimum| − |from|, otherwise |Minimum| + from. With Minimum -2 and
        /// Maximum 1, from -0.5 seeks to 1.5 s.
        /// </summary>
        public void PlayShot()
        {
            if (this.mAnimSlider == null)
                return;
            // Read before InitControl, because ShowAnimationSlider resets the slider to Maximum.
            double from = this.mAnimSlider.AniSlider.Value;
            if (from == this.mAnimSlider.AniSlider.Maximum)
            {
                from = this.mAnimSlider.AniSlider.Minimum;
            }
            // Setting IsPlaying before the rebuild makes InitShot create the ellipse hidden, so it
            // only appears when the animation reveals it.
            if (this.Elemente != null && this.Elemente.Count > 0 && !this.IsPlaying)
            {
                this.IsPlaying = true;
                this.InitControl();
            }
            this.mAnimSlider.IsPause = false;
            double part2 = Math.Abs(this.mAnimSlider.AniSlider.Minimum) + this.mAnimSlider.AniSlider.Maximum;
            double seek = 0;
            if (from < 0)
            {
                seek = part2 - this.mAnimSlider.AniSlider.Maximum - Math.Abs(from);
            }
            else
            {
                seek = part2 - (this.mAnimSlider.AniSlider.Maximum - from);
            }
            this.mStoryboard.Begin();
            // Negative seeks are raised to 0.1 s; a seek of exactly 0 is passed through unchanged.
            if (seek < 0)
                seek = 0.1;
            this.mStoryboard.Seek(TimeSpan.FromSeconds(seek));
        }

        /// <summary>
        /// Moves to the slider position and freezes there: it rebuilds, begins, seeks and pauses.
        /// It does not change IsPlaying, so the shot stays visible after the rebuild unless a
        /// playback is in progress.
        /// </summary>
        public void PauseShot()
        {
            if (this.mAnimSlider == null)
                return;
            double from = this.mAnimSlider.AniSlider.Value;
            if (from == this.mAnimSlider.AniSlider.Maximum)
            {
                from = this.mAnimSlider.AniSlider.Minimum;
            }
            
            // A zero-width range means ShowAnimationSlider found no hit, so there is nothing to
            // seek within.
            if (this.mAnimSlider.AniSlider.Maximum == 0 && this.mAnimSlider.AniSlider.Minimum == 0)
                return;

            this.InitControl();
            double part2 = Math.Abs(this.mAnimSlider.AniSlider.Minimum) + this.mAnimSlider.AniSlider.Maximum;
            double seek = 0;
            if (from < 0)
            {
                seek = part2 - this.mAnimSlider.AniSlider.Maximum - Math.Abs(from);
            }
            else
            {
                seek = part2 - (this.mAnimSlider.AniSlider.Maximum - from);
            }
            this.mStoryboard.Begin();
            // When seek is 0 or negative, the storyboard is paused at its beginning.
            if (seek > 0)
                this.mStoryboard.Seek(TimeSpan.FromSeconds(seek));
            this.mStoryboard.Pause();
        }

        /// <summary>
        /// Stops the clock, clears IsPlaying and redraws with the shot visible again. The redraw
        /// also creates a new storyboard with handlers attached.
        /// </summary>
        public void StopPlayShot()
        {
            if (this.mStoryboard != null)
            {
                this.mStoryboard.Stop();
                this.mStoryboard.CurrentTimeInvalidated -= this.mStoryboard_CurrentTimeInvalidated;
                this.IsPlaying = false;
            }
            this.mAnimSlider.IsPause = true;
            if (this.Elemente != null && this.Elemente.Count > 0)
            {
                this.InitControl();
            }
        }
        
        /// <summary>
        /// Public entry point for callers that need a full redraw.
        /// </summary>
        public void ReInit()
        {
            this.InitControl();
        }

        /// <summary>
        /// Moves the slider along with the storyboard clock, shifted so 0 is the hit. Each branch
        /// gives clock seconds minus |Minimum|: with Minimum -2, a clock at 1.5 s shows -0.5 and at
        /// 2.5 s shows 0.5.
        /// </summary>
        private void mStoryboard_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            Clock c = (Clock)sender;
            if (c.CurrentProgress != null)
            {
                if (this.mAnimSlider != null)
                {
                    double val = c.CurrentTime.Value.TotalSeconds;
                    if (this.mAnimSlider.IsSingle)
                    {
                        if (val > Math.Abs(this.mAnimSlider.AniSlider.Minimum))
                        {
                            val = val - Math.Abs(this.mAnimSlider.AniSlider.Minimum);
                        }
                        else if (val > Math.Abs(this.mAnimSlider.AniSlider.Minimum))
                        {
                            val = val - Math.Abs(this.mAnimSlider.AniSlider.Minimum);
                        }
                        else
                        {
                            val = -Math.Abs(this.mAnimSlider.AniSlider.Minimum) + val;
                        }
                    }
                    this.mAnimSlider.AniSlider.Value = val;
                }
            }
        }

        // Button play
        private void Play_Click(object sender, EventArgs e)
        {
            // Collapses the settings panel first, so after the redraw the corn rests at the end of
            // the trace rather than the centre.
            if (this.mSettingExpand)
            {
                this.Canvas_MouseDown(this, null);
            }
            // Invoke runs PlayShot on the UI thread whichever thread raised the slider event.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.PlayShot));
        }

        // Button pause
        private void Pause_Click(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.PauseShot));
        }

        /// <summary>
        /// Playing to the end resets the state as a manual stop would.
        /// </summary>
        private void mStoryboard_Completed(object sender, EventArgs e)
        {
            this.StopPlayShot();
        }

        /// <summary>
        /// Toggles the settings panel between 260 and 25 wide. UpdateLayout makes the new canvas
        /// size take effect before InitControl reads ActualWidth and ActualHeight.
        /// </summary>
        private void Canvas_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Expand
            this.SettingWrapPanel.Width = (!this.mSettingExpand) ? 260 : 25;
            this.SettingDirection.Text = (this.mSettingExpand) ? "<<" : ">>";
            this.mSettingExpand = !this.mSettingExpand;
            this.UpdateLayout();
            this.InitControl();
        }

        /// <summary>
        /// Loads the Ringkorn values and ranges into the shared Dicke and Durchmesser sliders and
        /// pickers. The same pattern repeats for Korntunnel, Duplex and Iris, each with its own
        /// ranges. It returns when neither slider is assigned yet, as happens when the handler runs
        /// before InitializeComponent has set the named controls.
        /// </summary>
        private void Ringkorn_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Dicke == null && this.Durchmesser == null)
                return;

            IgnoreUpdateData = true;

            CornValues.Visibility = Visibility.Visible;
            BackgroundValues.Visibility = Visibility.Collapsed;

            // The range is set before Value so that the stored value is applied against this
            // option's limits rather than the previous option's.
            this.Dicke.Minimum = 0.1;
            this.Dicke.Maximum = 1.0;
            this.Dicke.Value = this.CornSetting.RingkornDicke;
            this.Dicke.TickFrequency = 0.1;

            this.Durchmesser.Minimum = 2;
            this.Durchmesser.Maximum = 5;
            this.Durchmesser.Value = this.CornSetting.RingkornDurchmessser;
            this.Durchmesser.TickFrequency = 0.1;

            // mColorPicker shows the *DickeColor field for this option and mFilterColorPicker
            // shows its other colour field, matching the mapping in UpdateValue.
            mColorPicker.SelectedColor = CornSetting.RingkornDickeColor.ToWPFColor();

            Filter.Visibility = Visibility.Visible;
            this.mFilterColorPicker.SelectedColor = CornSetting.RingkornColor.ToWPFColor();

            IgnoreUpdateData = false;
        }

        /// <summary>
        /// Korntunnel uses 1 to 4 and 10 to 30 and hides the filter picker; its single colour is
        /// KorntunnelColor.
        /// </summary>
        private void Korntunnel_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Dicke == null && this.Durchmesser == null)
                return;

            IgnoreUpdateData = true;

            CornValues.Visibility = Visibility.Visible;
            BackgroundValues.Visibility = Visibility.Collapsed;

            this.Dicke.Minimum = 1;
            this.Dicke.Maximum = 4;
            this.Dicke.Value = this.CornSetting.KorntunnelDicke;
            this.Dicke.TickFrequency = 0.1;

            this.Durchmesser.Minimum = 10;
            this.Durchmesser.Maximum = 30;
            this.Durchmesser.Value = this.CornSetting.KorntunnelDurchmessser;
            this.Durchmesser.TickFrequency = 0.1;

            mColorPicker.SelectedColor = CornSetting.KorntunnelColor.ToWPFColor();

            Filter.Visibility = Visibility.Collapsed;

            IgnoreUpdateData = false;
        }

        /// <summary>
        /// Duplex ranges are 1 to 5 for Dicke and 10 to 60 for Durchmesser, with both pickers in
        /// use.
        /// </summary>
        private void Duplex_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Dicke == null && this.Durchmesser == null)
                return;

            IgnoreUpdateData = true;

            CornValues.Visibility = Visibility.Visible;
            BackgroundValues.Visibility = Visibility.Collapsed;

            this.Dicke.Minimum = 1;
            this.Dicke.Maximum = 5;
            this.Dicke.Value = this.CornSetting.DuplexDicke;
            this.Dicke.TickFrequency = 0.1;

            this.Durchmesser.Minimum = 10;
            this.Durchmesser.Maximum = 60;
            this.Durchmesser.Value = this.CornSetting.DuplexDurchmessser;
            this.Durchmesser.TickFrequency = 0.1;

            mColorPicker.SelectedColor = CornSetting.DuplexDickeColor.ToWPFColor();

            Filter.Visibility = Visibility.Visible;
            this.mFilterColorPicker.SelectedColor = CornSetting.DuplexColor.ToWPFColor();

            IgnoreUpdateData = false;
        }

        /// <summary>
        /// Iris uses 0.5 to 1 on both sliders. Unlike the other options, TickFrequency is set
        /// before Value here.
        /// </summary>
        private void Iris_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Dicke == null && this.Durchmesser == null)
                return;

            IgnoreUpdateData = true;

            CornValues.Visibility = Visibility.Visible;
            BackgroundValues.Visibility = Visibility.Collapsed;

            this.Dicke.Minimum = 0.5;
            this.Dicke.Maximum = 1;
            this.Dicke.TickFrequency = 0.1;
            this.Dicke.Value = this.CornSetting.IrisDicke;

            this.Durchmesser.Minimum = 0.5;
            this.Durchmesser.Maximum = 1;
            this.Durchmesser.TickFrequency = 0.1;
            this.Durchmesser.Value = this.CornSetting.IrisDurchmessser;

            mColorPicker.SelectedColor = CornSetting.IrisDickeColor.ToWPFColor();

            Filter.Visibility = Visibility.Visible;
            this.mFilterColorPicker.SelectedColor = CornSetting.IrisColor.ToWPFColor();

            IgnoreUpdateData = false;
        }

        /// <summary>
        /// Dicke and Durchmesser changes are coalesced by restarting mValueTimer, so UpdateValue
        /// runs once, 100 ms after the last change.
        /// </summary>
        private void Dicke_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.mValueTimer.Stop();
            this.mValueTimer.Interval = 100;
            this.mValueTimer.Start();
        }

        private void Durchmesser_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.mValueTimer.Stop();
            this.mValueTimer.Interval = 100;
            this.mValueTimer.Start();
        }

        /// <summary>
        /// Replaces the setting with defaults and reloads the controls. The shooter receives the
        /// new setting only when a later UpdateValue or UpdateZoom runs, such as one started by the
        /// control changes ResetValues makes.
        /// </summary>
        private void DefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            CornSetting = new CornSetting();
            this.ResetValues();
        }

        /// <summary>
        /// Pushes CornSetting into every control: zoom and IsDuplexActive first, then a redraw,
        /// then reloads whichever options are checked so the shared sliders and pickers show that
        /// option's values.
        /// </summary>
        private void ResetValues()
        {
            // A changed value also restarts mZoomTimer, which leads to UpdateZoom 50 ms later.
            this.ZoomSlider.Value = this.CornSetting.Zoom;
            // Changing the box raises IsDuplexActive_Checked, which stores its state back into the
            // CornSetting just assigned.
            IsDuplexActive.IsChecked = this.CornSetting.IsDuplexActive;
            this.InitControl();

            if (this.Ringkorn.IsChecked.Value)
            {
                Ringkorn_Checked(this, null);
            }
            if (this.Korntunnel.IsChecked.Value)
            {
                Korntunnel_Checked(this, null);
            }
            if (this.Duplex.IsChecked.Value)
            {
                Duplex_Checked(this, null);
            }
            if (this.Iris.IsChecked.Value)
            {
                Iris_Checked(this, null);
            }
            if (this.BG.IsChecked.Value)
            {
                BG_OnChecked(this, null);
            }
            this.UpdateLayout();
        }

        /// <summary>
        /// Takes only the CornSetting from an imported shooter and ignores imports without one.
        /// With a current shooter only its setting is replaced; with none, the imported shooter
        /// becomes current.
        /// </summary>
        private void ImportBtn_Click(object sender, RoutedEventArgs e)
        {
            Shooter newShooter = ProviderFactory.Instance.ShooterProvider.ImportShooter();
            if (newShooter != null && newShooter.CornSetting != null)
            {
                if (Shooter != null)
                {
                    Shooter.CornSetting = newShooter.CornSetting;
                }
                else
                {
                    // Going through the property setter also runs ResetValues, so the controls are
                    // reloaded a second time at 1015.
                    Shooter = newShooter;
                }

                CornSetting = Shooter.CornSetting;
                ResetValues();

                // Stores the imported setting right away, so it is saved without waiting for a
                // control change.
                if (mShooter != null)
                {
                    this.mShooter.CornSetting = this.CornSetting;
                    ProviderFactory.Instance.ShooterProvider.SaveShooterList();
                }
            }
            this.UpdateLayout();
        }

        /// <summary>
        /// Exports the current setting. With no shooter, a blank one is created directly in
        /// mShooter, which leaves CornSetting untouched; placeholder name fields are filled when
        /// both name parts are empty.
        /// </summary>
        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Shooter == null)
            {
                this.mShooter = new Shooter();
            }
            if (string.IsNullOrEmpty(Shooter.Vorname) && string.IsNullOrEmpty(Shooter.Nachname))
            {
                Shooter.Vorname = "Max";
                Shooter.Nachname = "Mustermann";
                Shooter.Verein = "Musterverein e.V.";
            }
            Shooter.CornSetting = CornSetting;
            ProviderFactory.Instance.ShooterProvider.ExportShooter(Shooter);
        }
        #region Handlers

        /// <summary>
        /// Stores the box state at once (a null IsChecked counts as false), then schedules the
        /// debounced UpdateValue to save and redraw.
        /// </summary>
        private void IsDuplexActive_Checked(object sender, RoutedEventArgs e)
        {
            CornSetting.IsDuplexActive = (IsDuplexActive.IsChecked.HasValue) ? IsDuplexActive.IsChecked.Value : false;
            mValueTimer.Stop();
            mValueTimer.Interval = 100;
            mValueTimer.Start();
        }

        /// <summary>
        /// Rounds to a whole step (4.6 becomes 5) and restarts the zoom timer. The null check
        /// matters because the timers are created after InitializeComponent, and this event can
        /// fire before then.
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.ZoomStep = Math.Round(e.NewValue, 0);
            if (mZoomTimer != null)
            {
                this.mZoomTimer.Stop();
                this.mZoomTimer.Interval = 50;
                this.mZoomTimer.Start();
            }
        }

        /// <summary>
        /// Both StandByShot handlers save and redraw at once, without the timer.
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
        /// Switches the panel to the three background pickers and loads their stored colours; the
        /// flag stops the picker events from writing those values back at once.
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
        /// The plus and minus buttons step the sliders by 0.1 (1 for zoom); the resulting
        /// ValueChanged events go through the usual timer path.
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

        private void ZoomMinus_OnClick(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value -= 1;
        }

        private void ZoomPlus_OnClick(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value += 1;
        }
        #endregion

        /// <summary>
        /// Dispose pattern: the public Dispose disposes the managed timers and suppresses
        /// finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the two timers are released; each field is set to null after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.mZoomTimer != null)
                {
                    this.mZoomTimer.Dispose();
                    this.mZoomTimer = null;
                }
                if (this.mValueTimer != null)
                {
                    this.mValueTimer.Dispose();
                    this.mValueTimer = null;
                }
            }
        }
    }
}
