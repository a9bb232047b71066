/*
 * Draws a ring target on BGCanvas scaled to the control's size and the chosen zoom step, then
 * replays a recorded trace over time by filling the Points collection. CreateTarget runs on every
 * resize and whenever ZoomStep is set. It stores the pixel centre in mCenter and the pixel scale
 * in _factor, and Play_OnClick reads both to map trace coordinates to the screen. Playback first
 * groups points by their millisecond offset from the first element. A BackgroundWorker then
 * repeatedly pushes every point whose offset has elapsed to the UI thread, and the completion
 * handler sets the final set.
 */
namespace ShotAnalyzer.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    using ShotAnalyzer.BE;
    using ShotAnalyzer.BE.Enums;
    using ShotAnalyzer.Utilities;

    using Color = System.Windows.Media.Color;
    using Point = System.Windows.Point;

    using BLL;

    public partial class PlayTargetControl : UserControl, IDisposable
    {
        /// <summary>
        /// Trace elements. CreateTarget reads Result and coordinates from them; Play_OnClick reads
        /// X, Y and Time.
        /// </summary>
        private List<ElementTrace> mElemente;

        private bool mIsOnlyTarget;

        private Point mCenter;

        /// <summary>
        /// Pixel scale. CreateTarget sets it to the available pixel radius divided by the target
        /// radius and then multiplies it by 10. Play_OnClick multiplies raw trace coordinates by
        /// it, and GetEllipse derives stroke thickness from it.
        /// </summary>
        private double _factor;

        /// <summary>
        /// Calibre size in pixels, recomputed on each CreateTarget.
        /// </summary>
        private double _shotSize;

        /// <summary>
        /// The default D1 key maps to zoom step 1.
        /// </summary>
        private Key mZoomKey = Key.D1;

        private BackgroundWorker mPlayThread;

        /// <summary>
        /// Map from millisecond offset (relative to the first element's Time) to all screen points
        /// recorded at that offset. Entries are added in the order of Elemente. The reading loops
        /// stop at the first key past the elapsed time, so that order decides what is shown.
        /// </summary>
        private Dictionary<double, List<Point>> mPointList;

        /// <summary>
        /// Written on the worker thread when playback starts and read later by RunWorkerCompleted.
        /// </summary>
        private DateTime mPlayStart;

        /// <summary>
        /// SetPoints refills this same collection instance in place; it is not replaced.
        /// </summary>
        public ObservableCollection<Point> Points { get; set; }

        public PlayTargetControl()
        {
            Points = new ObservableCollection<Point>();
            InitializeComponent();
            // With DataContext set to itself, bindings inside the control resolve against its own
            // properties, such as Points.
            DataContext = this;
        }

        public Key ZoomStep
        {
            get
            {
                return this.mZoomKey;
            }
            set
            {
                // Setting the zoom key redraws the target immediately, using the new radius.
                this.mZoomKey = value;
                this.CreateTarget();
            }
        }

        public Target TargetType { get; set; }

        public Kaliber Kaliber { get; set; }

        public List<ElementTrace> Elemente
        {
            get
            {
                return this.mElemente;
            }
            set
            {
                this.mElemente = value;
            }
        }

        public int StartShotNumber { get; set; }

        public int ActualShotNumber { get; set; }

        public bool IsOnlyTarget
        {
            get
            {
                return this.mIsOnlyTarget;
            }
            set
            {
                this.mIsOnlyTarget = value;
            }
        }

        public Configuration Configuration { get; set; }

        /// <summary>
        /// Maps digit keys D1 to D9 to steps 1 to 9. D0 also gives 9, and any other key falls back
        /// to 1.
        /// </summary>
        private int GetZoomStep()
        {
            switch (mZoomKey)
            {
                case Key.D0:
                case Key.D9:
                    return 9;
                case Key.D8:
                    return 8;
                case Key.D7:
                    return 7;
                case Key.D6:
                    return 6;
                case Key.D5:
                    return 5;
                case Key.D4:
                    return 4;
                case Key.D3:
                    return 3;
                case Key.D2:
                    return 2;
                case Key.D1:
                    return 1;
            }
            return 1;
        }

        /// <summary>
        /// Builds a circle of radius x centred on (centerX, centerY). The stroke thickness is
        /// _factor/10, so it depends on _factor already being set. Inside CreateTarget, _factor has
        /// been multiplied by 10 by then, so the stroke equals the unmultiplied factor.
        /// </summary>
        private Ellipse GetEllipse(int i, double x, double centerX, double centerY)
        {
            var element = new Ellipse();
            element.Name = "TargetEllipse_" + i;
            element.SetValue(Canvas.LeftProperty, centerX - x);
            element.SetValue(Canvas.TopProperty, centerY - x);
            element.Width = x * 2;
            element.Height = x * 2;
            element.StrokeThickness = this._factor / 10;
            return element;
        }

        private void CreateTarget()
        {
            this.BGCanvas.Children.Clear();
            // Before layout, ActualWidth is 0, so the declared Width is used instead. Either value
            // is truncated to a whole pixel.
            int width = (int)(this.ActualWidth == 0 ? this.Width : this.ActualWidth);
            int height = (int)(this.ActualHeight == 0 ? this.Height : this.ActualHeight);

            if (width <= 0 || height <= 0)
                return;

            // Half of getMaxRadius for the current zoom step is the target radius that will be
            // mapped onto the available pixel radius.
            var realRadius = ShotAnalyzer.Utilities.Calc.getMaxRadius(this.GetZoomStep(), this.TargetType) / 2;


            var centerX = width / 2d;
            var centerY = height / 2d;
            this.mCenter.X = centerX;
            this.mCenter.Y = centerY;

            var radius = (width >= height ? height : width) / 2d;

            var IsLand = (width >= height);

            // Takes the first element whose Result is not -1. It does not search for the largest
            // offset.
            ElementTrace maxShot = null;
            if (this.Elemente != null && this.Elemente.Count > 0)
                maxShot = Elemente.Where(n => !(n.Result == -1)).FirstOrDefault();

            if (maxShot != null)
            {
                // Coordinates come from AnlagenShot when it exists, otherwise from the element
                // itself.
                var x = (Math.Abs(maxShot.AnlagenShot != null ? maxShot.AnlagenShot.X : maxShot.X));
                var y = (Math.Abs(maxShot.AnlagenShot != null ? maxShot.AnlagenShot.Y : maxShot.Y));

                // (x + k/20) * 10 equals 10x + k/2, where k is the calibre size. This puts the
                // shot's outer edge on the same scale as realRadius.
                x += ShotAnalyzer.Utilities.Calc.getKaliberSize(Kaliber) / 20;
                x *= 10;

                y += ShotAnalyzer.Utilities.Calc.getKaliberSize(Kaliber) / 20;
                y *= 10;

                // Only the coordinate along the shorter side is checked: y in landscape, x in
                // portrait. That side limits the pixel radius. The view widens when the shot would
                // fall outside it.
                if (IsLand)
                {
                    if (y > realRadius)
                        realRadius = y;
                }
                else if (x > realRadius)
                    realRadius = x;
            }
            // However large the shot, the radius never exceeds getMaxRadius at zoom step 1.
            if (realRadius > Calc.getMaxRadius(1, this.TargetType))
                realRadius = ShotAnalyzer.Utilities.Calc.getMaxRadius(1, this.TargetType);

            var brush = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));
            brush.Freeze();
            this.BGCanvas.Background = brush;

            // Pixels per target unit. For example, a 400×300 control gives radius 150; with
            // realRadius 75 the factor is 2.
            var factor = this._factor = radius / realRadius;

            // Black-area radii are converted to the same scale as realRadius (×10, halved).
            var blackTarget = Calc.getBlackTargetSize(TargetType) * 10 / 2;
            var blackNumberTarget = Calc.getFirstBlackNumberTargetSize(TargetType) * 10 / 2;

            // Kaliber is overwritten from the provider on every redraw. The shot adjustment above
            // therefore used the value held before this call.
            Kaliber = BLL.ProviderFactory.Instance.TargetProvider.ActualKaliber;
            this._shotSize = Calc.getKaliberSize(Kaliber) * factor;

            // After this, _factor maps raw trace coordinates straight to pixels, matching the ×10
            // applied to shot coordinates above.
            this._factor *= 10;

            var isblack = false;

            var firstBrush = Brushes.Black;
            firstBrush.Freeze();

            // Rings 1 to 11 are added in that order, so each later ring is drawn over the earlier
            // ones.
            for (int i = 1; i <= 11; i++)
            {
                var r = ShotAnalyzer.Utilities.Calc.getMaxRadius(i, this.TargetType) / 2;
                var radK = r * factor;
                var distance = Calc.getDistance(TargetType) * factor;

                var element = GetEllipse(i, radK, centerX, centerY);

                // The first ring whose radius fits inside the first black numbered ring starts the
                // black area. A black disc of the black-target radius (named TargetEllipse_255) is
                // added underneath, and that ring is filled black. isblack makes this happen once.
                if (blackNumberTarget >= r && isblack == false)
                {
                    if (!isblack)
                    {
                        var blackRadius = blackTarget * factor;
                        var blackElement = GetEllipse(255, blackRadius, centerX, centerY);
                        blackElement.Fill = firstBrush;
                        this.BGCanvas.Children.Add(blackElement);
                    }
                    element.Fill = firstBrush;
                    isblack = true;
                }

                // Rings inside the black target get a white outline so they stay visible on the
                // black fill.
                element.Stroke = ((blackTarget > r) ? Brushes.White : Brushes.Black);
                // On rifle targets, the two innermost rings (10 and 11) are filled white.
                if (i >= 10 && TargetType == Target.Rifle)
                {
                    element.Fill = Brushes.White;
                }

                this.BGCanvas.Children.Add(element);

                // Only rings 1 to 8 are numbered. Each number appears four times (left, right,
                // top, bottom), placed half a ring spacing inside the ring's edge. Numbers within
                // the black area are white, the rest black.
                if (i <= 8)
                {
                    // The font size is two thirds of the scaled ring spacing.
                    var rad = distance / 1.5;
                    var bb = ((blackNumberTarget >= r) ? Brushes.White : Brushes.Black);

                    var lbl = new Label();
                    // This measured text supplies the width and height used to centre each label.
                    // The temporary Label only provides the default font family.
                    var formatBold = new FormattedText(i + String.Empty,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(lbl.FontFamily.FamilyNames.First().Value),
                        rad,
                        bb);

                    for (int j = 0; j < 4; j++)
                    {
                        lbl = new Label
                      {
                          Content = i + string.Empty,
                          FontSize = rad,
                          Foreground = bb,
                          Name = "TargetText_" + i + "_" + (i + 1),
                          Padding = new Thickness(0),
                          Margin = new Thickness(0),
                          
                          HorizontalContentAlignment = HorizontalAlignment.Left,
                          VerticalContentAlignment = VerticalAlignment.Top
                      };
                        switch (j)
                        {
                            case 0:
                                lbl.SetValue(Canvas.LeftProperty, centerX - (formatBold.Width / 2) - radK + distance / 2);
                                lbl.SetValue(Canvas.TopProperty, centerY - (formatBold.Height / 2) - (formatBold.Height / 27));
                                break;
                            case 1:
                                lbl.SetValue(Canvas.LeftProperty, centerX - (formatBold.Width / 2) + radK - distance / 2);
                                lbl.SetValue(Canvas.TopProperty, centerY - (formatBold.Height / 2) - (formatBold.Height / 27));
                                break;
                            case 2:
                                lbl.SetValue(Canvas.LeftProperty, centerX - (formatBold.Width / 2));
                                lbl.SetValue(Canvas.TopProperty, centerY - (formatBold.Height / 2) - (formatBold.Height / 27) - radK + distance / 2);
                                break;
                            case 3:
                                lbl.SetValue(Canvas.LeftProperty, centerX - (formatBold.Width / 2));
                                lbl.SetValue(Canvas.TopProperty, centerY - (formatBold.Height / 2) - (formatBold.Height / 27) + radK - distance / 2);
                                break;
                        }
                        this.BGCanvas.Children.Add(lbl);
                    }

                }
            }
        }

        /// <summary>
        /// A resize redraws the target, which also refreshes mCenter and _factor for the next
        /// playback.
        /// </summary>
        private void PlayTargetControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CreateTarget();
        }

        /// <summary>
        /// Clears and refills the bound collection in place. Each Add raises its own change
        /// notification.
        /// </summary>
        private void SetPoints(List<Point> points)
        {
            Points.Clear();
            foreach (var point in points)
            {
                Points.Add(point);
            }
        }

        /// <summary>
        /// Elemente must be non-null and non-empty, since First is called on it. Each point is
        /// centre plus coordinate times _factor; for example, centre 200, X 1.5 and _factor 20 give
        /// 230. Elements sharing the same millisecond offset are grouped under one key.
        /// </summary>
        private void Play_OnClick(object sender, RoutedEventArgs e)
        {
            mPointList = new Dictionary<double, List<Point>>();
            var first = Elemente.First();
            double newx, newy;
            foreach (var shot in Elemente)
            {
                newx = mCenter.X + (shot.X * this._factor);
                newy = mCenter.Y + (shot.Y * this._factor);
                var key = shot.Time.Subtract(first.Time).TotalMilliseconds;
                if (mPointList.ContainsKey(key))
                {
                    mPointList[key].Add(new Point(newx, newy));
                }
                else
                {
                    mPointList.Add(key, new List<Point>() { new Point(newx, newy) });
                }
            }

            // Each click creates a new worker and replaces the reference held in mPlayThread.
            this.mPlayThread = new BackgroundWorker();
            mPlayThread.DoWork += mPlayThread_DoWork;
            mPlayThread.RunWorkerCompleted += mPlayThread_RunWorkerCompleted;
            mPlayThread.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread after DoWork has replayed the trace in the background.
        /// </summary>
        private void mPlayThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result is rebuilt from the elapsed time once more. Because DoWork runs until the
            // last key has passed, this normally shows every point.
            double ms = (DateTime.Now.Subtract(mPlayStart)).TotalMilliseconds;

            var last = new List<Point>();
            foreach (var ce in mPointList)
            {
                if (ce.Key > ms)
                {
                    break;
                }

                foreach (var pi in ce.Value)
                {
                    last.Add(new Point(pi.X, pi.Y));
                }
            }
            SetPoints(last);
        }

        /// <summary>
        /// Runs on the worker thread. Every ~10 ms it collects all points whose offset is at most
        /// the elapsed time, and passes them to SetPoints on the UI thread through
        /// Dispatcher.Invoke, which waits for the update. The loop ends once the elapsed time
        /// passes the last entry's key.
        /// </summary>
        void mPlayThread_DoWork(object sender, DoWorkEventArgs e)
        {
            mPlayStart = DateTime.Now;
            var max = mPointList.Last();
            // Elapsed time starts near 0, so the first frame shows only the points at offset 0,
            // which belong to the first element.
            double ms = (DateTime.Now.Subtract(mPlayStart)).TotalMilliseconds;
            while (max.Key >= DateTime.Now.Subtract(mPlayStart).TotalMilliseconds)
            {
                List<Point> lst = new List<Point>();
                foreach (var ce in mPointList)
                {
                    if (ce.Key > ms)
                    {
                        break;
                    }
                    foreach (var pi in ce.Value)
                    {
                        lst.Add(new Point(pi.X, pi.Y));
                    }
                }
                this.Dispatcher.Invoke(new Action(() => SetPoints(lst)));
                Thread.Sleep(10);
                ms = (DateTime.Now.Subtract(mPlayStart)).TotalMilliseconds;
            }
        }

        #region IDisposable Member

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup happens only when disposing is true. Clearing the reference makes a second call
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.mPlayThread != null)
            {
                this.mPlayThread.Dispose();
                this.mPlayThread = null;
            }
        }

        #endregion
    }
}
