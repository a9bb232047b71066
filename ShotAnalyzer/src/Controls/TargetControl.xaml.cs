/*
 * Holds the state of a WPF target view and decides how far it is zoomed for the shots it shows.
 * Shot traces arrive either as one list (Elemente) or as a dictionary of shot lists
 * (ShotElemente), while a separate set of fields tracks shots placed by hand. Assigning the shot
 * data or the zoom step stops any running playback, asks CheckZoom whether the zoom key must
 * change, and redraws through CreateTarget and InitControl or InitControlAllShots. CheckZoom picks
 * one reference shot, measures its distance from the centre including the calibre, and turns that
 * into a zoom key from D1 to D9. Target coordinates become canvas coordinates through _centerX,
 * _centerY and _factor, so anything that converts positions must run after the target has been
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using GALVATRA.ShotAnalyzer.BE;
using System.Threading;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Model;
using Enums = GALVATRA.ShotAnalyzer.BE.Enums;
using Events = GALVATRA.ShotAnalyzer.BE.Events;
using Input = System.Windows.Input;


namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaction logic for TargetControl.xaml
    /// </summary>
    public partial class TargetControl : UserControl
    {
        public Events.ChangeShot OnChangeShot;
        public Events.PlayShot OnPlayShot;
        public Events.CorrectionChange OnCorrectionChange;

        #region Animation Slider Widget
        System.Windows.Forms.Timer mReSizeTimer = new System.Windows.Forms.Timer();
        private Dictionary<Polyline, Petzold.AnimationExtensions.PointCollectionAnimationUsingKeyFrames> mKeyFrameList;
        private bool isAnimationSliderSettingsOpen = false;
        #endregion
        #region Manual Entry Settings
        /// <summary>
        /// Manual entry state: the shots entered so far, their cross markers, and the ellipse and
        /// labels used for the shot being placed. When no trace is being moved, CheckZoom picks its
        /// reference shot from mManualEntryShots.
        /// </summary>
        private List<ElementTrace> mManualEntryShots = new List<ElementTrace>();
        private List<ElementTrace> mManualEntryTrendShots = null;
        private List<Polyline> mManualEntryShotCross = new List<Polyline>();
        private int mManualEntryActualShotNbr = 0;
        private Ellipse mManualEntryEllipse = new Ellipse();
        private Label mManualEntryLabel = new Label();
        private Label mManualEntryLabelTop = new Label();
        private Label mManualEntryLabelBottom = new Label();
        private Label mManualEntryLabelLeft = new Label();
        private Label mManualEntryLabelRight = new Label();
        private bool mManualEntryActive = false;

        /// <summary>
        /// Position and result of the shot being placed by hand. It is kept in target units, not
        /// canvas pixels, so it can be converted again after every zoom change.
        /// </summary>
        private AnlagenShot mManualEntryShot = new AnlagenShot();

        #endregion

        private List<Point> mHoldingAreaPoints = new List<Point>();

        private FormattedText mTargetFontSize;
        private List<Ellipse> mCurrentLinePoints = new List<Ellipse>();
        private Polyline mCurrentLine;
        /// <summary>
        /// The zoom step is stored as a key rather than a number, and GetZoomStep maps it to 1..9.
        /// mZoomKeyBefore is set to the old key in the ZoomStep setter, but CheckZoom sets it to
        /// the new key.
        /// </summary>
        private Input.Key mZoomKey = Input.Key.D1;
        private Input.Key mZoomKeyBefore = Input.Key.D1;
        private bool mIsMainTarget = false;
        private Shooter mLastShooter = null;


        /// <summary>
        /// Two values that start at zero. The public setter replaces the whole array reference
        /// instead of copying values into it.
        /// </summary>
        private double[] mElridexDiverence = new double[2] { 0, 0 };

        private int mHoldingAreaStatus = 0;
        private bool mShotHasHoldingAreaValues = false;
        private Point mLastMousePosition = new Point();
        private Ellipse mHighlightPoint;
        private AimingTraceLineModel aimingTraceLineModel = new AimingTraceLineModel();
        private bool mUseHoldingArea = false;
        private bool mHoldingAreaActive = false;
        private bool mAudioFeedbackActive = false;
        private bool mAudioFeedbackIsAreaEntered = false;
        private bool mIsHoldingAreaShowing = false;
        private Polyline mLastPolyline;
        private Polyline mActPolyLine;
        private Storyboard mStoryboard;
        private DiopterControl mDiopter;
        private Sensor.SensorControl mSensor;
        private AnimationSlider mAnimSlider;
        private ShotValuesControl mShotValues;
        private CheckBox mNoLines;
        private bool mIsManualEntry = false;
        private DateTime lastPointTime = DateTime.MinValue;

        public TargetControl()
        {
            InitializeComponent();
            // The configuration is loaded only if none is loaded yet. PlaySpeed and CheckZoom read
            // ActualConfig and related providers without a null check, so this must happen first.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null)
            {
                ProviderFactory.Instance.ConfigurationProvider.Load();
            }
            mLiveAimingLine = LiveAimingLine;
            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
            // Defaults: caliber Nr45, single-shot view, AutoZoom on, probe mode.
            Kaliber = Enums.Kaliber.Nr45;
            ShowAllShots = false;
            ShowOnlyTheLastShot = false;
            AutoZoom = true;
            IsProbe = true;
            // Interval is in milliseconds, so this timer would tick every 100 ms once started.
            mReSizeTimer.Interval = 100;
            mReSizeTimer.Tick += new EventHandler(mReSizeTimer_Tick);
        }

        private void mReSizeTimer_Tick(object sender, EventArgs e)
        {
        }

        public bool CanDrawManualEntryShot { get; set; }

        public AnimationSlider AnimationSlider
        {
            get { return mAnimSlider; }
        }

        public bool IsMainTarget
        {
            get { return mIsMainTarget; }
            set
            {
                mIsMainTarget = value;
            }
        }

        /// <summary>
        /// Read from the current configuration on each access, never cached, so a changed setting
        /// takes effect on the next read.
        /// </summary>
        public int PlaySpeed
        {
            get
            { return ProviderFactory.Instance.ConfigurationProvider.ActualConfig.PlaySpeed; }
        }

        public bool IsManualEntry
        {
            get { return mIsManualEntry; }
            set { mIsManualEntry = value; }
        }

        public bool IsManualEntryActive
        {
            get { return mManualEntryActive; }
        }

        private bool ShowAllShots { get; set; }

        public bool ShowOnlyTheLastShot { get; set; }

        private bool IsPlaying { get; set; }

        /// <summary>
        /// Every assignment clears mHoldingAreaActive and renames both buttons, even if the value
        /// has not changed. AddHoldingArea is called for both true and false, after the buttons are
        /// shown or removed.
        /// </summary>
        public bool UseHoldingArea
        {
            get { return mUseHoldingArea; }
            set
            {
                mUseHoldingArea = value;
                mHoldingAreaActive = false;
                NameHoldingAreaButton();
                NameAudioFeedbackButton();
                if (!mUseHoldingArea)
                {
                    RemoveHoldingAreaButton();
                    RemoveAudioFeedbackButton();
                }
                else
                {
                    ShowHoldingAreaButton();
                    ShowAudioFeedbackButton();
                }
                this.AddHoldingArea();
            }
        }

        public AimingTraceLineModel AimingTraceLineModel
        {
            get
            {
                return aimingTraceLineModel;
            }
        }

        public bool IsHoldingAreaShowing
        {
            get
            {
                return mIsHoldingAreaShowing;
            }
            set
            {
                mIsHoldingAreaShowing = value;
            }
        }

        public bool IsHoldingAreaActive
        {
            get { return mHoldingAreaActive; }
            set { mHoldingAreaActive = value; }
        }

        public bool AutoZoom { get; set; }

        public bool IsManuelEntryTarget { get; set; }

        /// <summary>
        /// Changing the zoom step always stops playback and rebuilds the target first, so _centerX,
        /// _centerY and _factor reflect the new step before any shot is converted to canvas
        /// coordinates.
        /// </summary>
        public Input.Key ZoomStep
        {
            get
            {
                return mZoomKey;
            }
            set
            {
                bool reload = false;
                mZoomKeyBefore = mZoomKey;
                mZoomKey = value;
                this.StopPlayShot(true);
                CreateTarget();
                reload = true;

                // On a manual-entry target, the visible placed shot is saved in target units
                // before InitControlAllManualShots runs and placed again afterwards.
                if (IsManuelEntryTarget)
                {
                    bool shotExist = false;
                    Point shotPoint = new Point();
                    if (mManualEntryEllipse.Visibility == Visibility.Visible)
                    {
                        shotExist = true;
                        shotPoint.X = mManualEntryShot.X;
                        shotPoint.Y = mManualEntryShot.Y;
                    }
                    InitControlAllManualShots();
                    if (shotExist)
                    {
                        // Target units become canvas pixels with the new scale. For example, with
                        // _centerX 200 and _factor 50, a shot at X 1.2 lands at 260.
                        shotPoint.X = _centerX + shotPoint.X * _factor;
                        shotPoint.Y = _centerY + shotPoint.Y * _factor;

                        SetManualEntryShot(shotPoint, false, false);
                    }
                }
                else
                {
                    if (ShotElemente != null && ShotElemente.Count > 0)
                    {
                        this.InitControlAllShots(true);
                    }
                    else if (Elemente != null && Elemente.Count > 0)
                    {
                        this.InitControl();
                    }
                    else if (!reload)
                    {
                        CreateTarget();
                    }
                }

                // While manual entry is on, the placed shot is positioned again from
                // mManualEntryShot. The third argument here is true, unlike the call above.
                if (mIsManualEntry)
                {
                    Point point = new Point();
                    point.X = _centerX + mManualEntryShot.X * this._factor;
                    point.Y = _centerY + mManualEntryShot.Y * this._factor;
                    SetManualEntryShot(point, false, true);
                }

                // The holding-area and audio-feedback overlays are added only when active, after
                // the target and shots have been redrawn for the new step.
                if (mHoldingAreaActive)
                {
                    this.AddHoldingArea();
                }

                if (mAudioFeedbackActive)
                {
                    this.AddAudioFeedbackArea();
                }

            }
        }
        public Enums.Target TargetType { get; set; }

        public Enums.Kaliber Kaliber { get; set; }
        private List<ElementTrace> mElements;

        /// <summary>
        /// Assigning a list stops playback, switches to single-list mode (ShowAllShots false), and
        /// then redraws.
        /// </summary>
        public List<ElementTrace> Elemente
        {
            get { return mElements; }
            set
            {
                if (this.IsPlaying)
                {
                    this.StopPlayShot(false);
                }
                ShowAllShots = false;
                mElements = value;
                // The zoom is checked only when IsOnlyTarget is set. Because of the &&
                // short-circuit, CheckZoom is not called otherwise and the current zoom key stays
                // as it is.
                if (IsOnlyTarget && !CheckZoom())
                {
                    CreateTarget();
                }
                this.InitControl();
            }
        }

        public AnlagenShot ManualEntryShot
        {
            get { return mManualEntryShot; }
        }

        private bool mIsOnlyTarget;
        private bool mUseShotNumber;
        private bool lastHiddenAnimation = false;
        private bool mOnlyTV;
        private bool mIsElridexReseiveActiv = false;

        public bool OnlyTV
        {
            get { return mOnlyTV; }
            set { mOnlyTV = value; }
        }

        public int StartShotNumber { get; set; }

        public int ActualShotNumber { get; set; }

        /// <summary>
        /// Each assignment re-initialises the control through ReInit(false).
        /// </summary>
        public bool IsOnlyTarget
        {
            get { return mIsOnlyTarget; }
            set
            {
                mIsOnlyTarget = value;
                ReInit(false);
            }
        }

        public bool UseShotNumber
        {
            get { return mUseShotNumber; }
            set { mUseShotNumber = value; }
        }

        private Dictionary<int, List<ElementTrace>> mShotElemente = new Dictionary<int, List<ElementTrace>>();

        /// <summary>
        /// Unlike Elemente, this setter always runs CheckZoom, which may change mZoomKey. The
        /// target is rebuilt only when CheckZoom reports false, and the shots are then drawn with
        /// InitControlAllShots(true).
        /// </summary>
        public Dictionary<int, List<ElementTrace>> ShotElemente
        {
            get { return mShotElemente; }
            set
            {
                if (this.IsPlaying)
                {
                    this.StopPlayShot(false);
                }
                mShotElemente = value;
                ShowAllShots = true;
                if (!CheckZoom())
                {
                    CreateTarget();
                }

                this.InitControlAllShots(true);
            }
        }

        public double[] ElridexDiverence
        {
            get { return mElridexDiverence; }
            set { mElridexDiverence = value; }
        }

        public Configuration Configuration { get; set; }

        private Dictionary<string, Polyline> mLineList = new Dictionary<string, Polyline>();
        private Dictionary<string, Ellipse> mShotList = new Dictionary<string, Ellipse>();
        private Dictionary<string, Label> mShotListLabel = new Dictionary<string, Label>();
        private List<Polyline> mGeradeList = new List<Polyline>();
        private List<Polyline> mDeepPointList = new List<Polyline>();
        private List<Polyline> mShot300Cross = new List<Polyline>();
        private Polyline mLiveAimingLine;
        private List<Line> mShotCross = new List<Line>();
        private Dictionary<double, List<Shape>> mAnimateControls = new Dictionary<double, List<Shape>>();
        private Dictionary<double, List<Label>> mAnimateLabelControls = new Dictionary<double, List<Label>>();
        private Dictionary<double, List<Shape>> mAnimateGeradeControls = new Dictionary<double, List<Shape>>();
        private Dictionary<double, List<Shape>> mAnimateDeepPointControls = new Dictionary<double, List<Shape>>();
        private Label mShotValueLabel = null;
        private int mZIndex = 0;
        private double mAnimationLastTime = 0;
        private Polygon mProbeSymbol;
        private Rectangle mWinnerSymbol;
        private Dictionary<string, Ellipse> mMomentanShots = new Dictionary<string, Ellipse>();
        private bool mMoveShot = false;
        private bool mMoveShotVisible = false;
        /// <summary>
        /// Scale and centre used to turn target coordinates into canvas positions, as in canvasX =
        /// _centerX + x * _factor.
        /// </summary>
        private double _shotSize;
        private double _centerX;
        private double _centerY;
        private double _factor;
        private int mShotNumber = 0;

        private bool mShowWinnerSign = false;
        /// <summary>
        /// Every assignment redraws through InitControl, even when the value is the same.
        /// </summary>
        public bool ShowWinnerSign
        {
            get
            {
                return mShowWinnerSign;
            }
            set
            {
                mShowWinnerSign = value;
                this.InitControl();

            }
        }

        public bool ManuelProbeSign { get; set; }
        public bool IsProbe { get; set; }

        /// <summary>
        /// D0 and NumPad0 count as step 9, the same as D9. Any key outside the number row and
        /// number pad gives 1, so the result is always 1..9.
        /// </summary>
        int GetZoomStep()
        {
            switch (mZoomKey)
            {
                case Input.Key.D9:
                case Input.Key.NumPad9:
                case Input.Key.D0:
                case Input.Key.NumPad0:
                    return 9;
                case Input.Key.D8:
                case Input.Key.NumPad8:
                    return 8;
                case Input.Key.D7:
                case Input.Key.NumPad7:
                    return 7;
                case Input.Key.D6:
                case Input.Key.NumPad6:
                    return 6;
                case Input.Key.D5:
                case Input.Key.NumPad5:
                    return 5;
                case Input.Key.D4:
                case Input.Key.NumPad4:
                    return 4;
                case Input.Key.D3:
                case Input.Key.NumPad3:
                    return 3;
                case Input.Key.D2:
                case Input.Key.NumPad2:
                    return 2;
                case Input.Key.D1:
                case Input.Key.NumPad1:
                    return 1;
                default:
                    return 1;


            }
        }

        /// <summary>
        /// Maps 0 and 1 to D1, and 9 and 10 to D9. Luftpistole10m never goes beyond D8. Anything else,
        /// including negatives from the subtraction in CheckZoom, falls back to D1.
        /// </summary>
        Input.Key GetZoomKey(int value)
        {
            switch (value)
            {
                case 0:
                case 1:
                    return Input.Key.D1;
                case 2:
                    return Input.Key.D2;
                case 3:
                    return Input.Key.D3;
                case 4:
                    return Input.Key.D4;
                case 5:
                    return Input.Key.D5;
                case 6:
                    return Input.Key.D6;
                case 7:
                    return Input.Key.D7;
                case 8:
                    return Input.Key.D8;
                case 9:
                    if (TargetType != Enums.Target.Luftpistole10m)
                    {
                        return Input.Key.D9;
                    }
                    else
                    {
                        return Input.Key.D8;
                    }
                case 10:
                    if (TargetType != Enums.Target.Luftpistole10m)
                    {
                        return Input.Key.D9;
                    }
                    else
                    {
                        return Input.Key.D8;
                    }

                default:
                    return Input.Key.D1;
            }
        }
        /// <summary>
        /// Returns false when the caller should rebuild the target: auto zoom is off, the control
        /// has no size yet, or a new zoom key has just been stored. Returns true when the current
        /// key still fits or no reference shot was found.
        /// </summary>
        bool CheckZoom(bool ismoving = false)
        {
            // When auto zoom is off, it returns false straight away, unless a manual shot is being
            // moved while manual entry is active. In that case the zoom is always recalculated.
            if (!ismoving || !mManualEntryActive)
                if (!AutoZoom)
                    return false;


            // Before layout, ActualWidth and ActualHeight are 0, so the declared Width and Height
            // are used instead.
            int width = (int)(ActualWidth == 0 ? Width : ActualWidth);
            int height = (int)(ActualHeight == 0 ? Height : ActualHeight);
            if (width <= 0 || height <= 0)
                return false;

            double maxRange = Math.Round(ProviderFactory.Instance.CalcProvider.getMaxRadius(GetZoomStep(), TargetType) / 2, 1);
            ElementTrace enteredShot = null;
            // A shot being moved is wrapped in a temporary trace. Otherwise the entered shot with
            // the lowest Result is used, taking AnlagenShot.Result when present; on a tie the
            // earlier shot is kept.
            if (mManualEntryActive)
            {
                if (ismoving)
                {
                    enteredShot = new ElementTrace(mManualEntryShot.Time, mManualEntryShot.X, mManualEntryShot.Y, System.Drawing.Color.FromArgb(255, 255, 0, 0), false, mManualEntryShot.Result);
                }
                else
                {
                    foreach (ElementTrace item in mManualEntryShots)
                    {
                        if (enteredShot == null)
                            enteredShot = item;
                        else
                        {
                            if ((enteredShot.AnlagenShot != null ? enteredShot.AnlagenShot.Result : enteredShot.Result) > (item.AnlagenShot != null ? item.AnlagenShot.Result : item.Result))
                                enteredShot = item;
                        }
                    }
                }
            }
            else
            {
                if (Elemente != null && Elemente.Count > 0)
                {
                    // In single-list mode, the reference is the first trace that is not
                    // ShotValue.NoHit.
                    enteredShot = Elemente.FirstOrDefault(n => (n.Result != ShotValue.NoHit));
                }
                else if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive && ShotElemente != null && ShotElemente.Count > 0)
                {
                    // In preview mode, only the last entry in the dictionary's enumeration order
                    // is considered.
                    KeyValuePair<int, List<ElementTrace>> actual = ShotElemente.LastOrDefault();
                    if (actual.Value != null)
                        enteredShot = actual.Value.FirstOrDefault(n => (n.Result != ShotValue.NoHit));
                }
                else if (ShotElemente != null && ShotElemente.Count > 0)
                {
                    // Otherwise, the first hit of each shot list is compared, and the one with the
                    // lowest Result (again preferring AnlagenShot) becomes the reference.
                    foreach (List<ElementTrace> item in ShotElemente.Select(n => (n.Value)))
                    {
                        ElementTrace newEnteredShot = item.FirstOrDefault(n => (n.Result != ShotValue.NoHit));
                        if (newEnteredShot != null)
                        {
                            if (enteredShot == null)
                                enteredShot = newEnteredShot;
                            else
                            {
                                if ((enteredShot.AnlagenShot != null ? enteredShot.AnlagenShot.Result : enteredShot.Result) > (newEnteredShot.AnlagenShot != null ? newEnteredShot.AnlagenShot.Result : newEnteredShot.Result))
                                    enteredShot = newEnteredShot;
                            }
                        }
                    }
                }
            }

            if (enteredShot != null)
            {
                // The range is the larger of |X| and |Y| plus the calibre term, times 10. For
                // example, if getKaliberSize returns 4.4, the term is 0.22. A shot at X -0.8, Y
                // 0.5 then gives 10.2 and 7.2, so maxRange is 10.2.
                double kaliber = ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) / 20;
                double newXRange = Math.Abs(enteredShot.AnlagenShot != null ? enteredShot.AnlagenShot.X : enteredShot.X);
                double newZRange = Math.Abs(enteredShot.AnlagenShot != null ? enteredShot.AnlagenShot.Y : enteredShot.Y);
                newXRange += kaliber;
                newZRange += kaliber;
                newXRange = newXRange * 10;
                newZRange = newZRange * 10;

                if (newZRange > newXRange)
                    maxRange = newZRange;
                else
                    maxRange = newXRange;
            }
            maxRange = Math.Round(maxRange, 1);

            // The range never exceeds half the maximum radius of zoom step 1.
            if (maxRange > ProviderFactory.Instance.CalcProvider.getMaxRadius(1, TargetType) / 2)
            {
                maxRange = ProviderFactory.Instance.CalcProvider.getMaxRadius(1, TargetType) / 2;
            }

            if (enteredShot != null)
            {
                // The range is turned back into a score along the X axis. Its integer part, minus
                // 1 on Luftgewehr10m and Luftpistole10m, picks the key. For example, 7.4 on Luftgewehr10m gives 6,
                // which maps to D6.
                double schuss = ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)(maxRange / 10), 0), TargetType, Kaliber);

                int bigger10m = 0;
                if (TargetType == Enums.Target.Luftgewehr10m || TargetType == Enums.Target.Luftpistole10m)
                    bigger10m = 1;

                Input.Key act = GetZoomKey((int)schuss - bigger10m);
                if (act != mZoomKey)
                {
                    // The comparisons rely on D0–D9 being consecutive in the Key enum. Preview and
                    // a manual shot being moved cap at D7; Luftpistole10m caps at D8.
                    if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive && act > Input.Key.D7)
                        act = Input.Key.D7;
                    else if (mManualEntryActive && ismoving && act > Input.Key.D7)
                        act = Input.Key.D7;
                    else if (act > Input.Key.D8 && TargetType == Enums.Target.Luftpistole10m)
                        act = Input.Key.D8;

                    // Both keys are set to the new step, so callers that see false rebuild the
                    // target at this zoom.
                    mZoomKey = act;
                    mZoomKeyBefore = act;
                    return false;
                }
            }
            return true;
        }

        private DispatcherTimer audioFeedbackMaxTimeRangeTimer;

        private bool soundActive;
    }
}
