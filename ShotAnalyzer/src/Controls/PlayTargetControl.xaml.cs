/*
 * Draws a scoring target on BGCanvas and can replay the shots in Elemente over time as points in
 * the Points collection. CreateTarget clears and rebuilds the canvas on every resize or ZoomStep
 * change. It chooses a scale so the zoomed ring set, or the first hit if it lies further out, fits
 * the shorter side of the control. It stores the centre and scale in mCenter and _factor.
 * Play_OnClick depends on those two fields, so it must run after the target has been drawn.
 * Play_OnClick groups the shots by time offset, and a BackgroundWorker publishes the points that
 * are due every 10 ms through the Dispatcher.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaction logic for PlayTargetControl.xaml
    /// </summary>
    public partial class PlayTargetControl : UserControl, IDisposable
    {
        /// <summary>
        /// Key.D1 gives zoom step 1, so the target starts at the widest view GetZoomStep can
        /// select.
        /// </summary>
        private Key mZoomKey = Key.D1;

        public PlayTargetControl()
        {
            // Points is created before InitializeComponent, and the data context is the control
            // itself, so bindings that use the data context see this collection from the start.
            this.Points = new System.Collections.ObjectModel.ObservableCollection<Point>();

            InitializeComponent();

            this.DataContext = this;
        }

        #region Properies

        public System.Collections.ObjectModel.ObservableCollection<System.Windows.Point> Points { get; set; }

        public Key ZoomStep
        {
            get { return this.mZoomKey; }
            // Changing the key redraws the target at once; CreateTarget returns without drawing
            // while the control has no usable size.
            set { this.mZoomKey = value; this.CreateTarget(); }
        }

        public Target TargetType { get; set; }
        public Kaliber Kaliber { get; set; }
        public List<ElementTrace> Elemente { get; set; }
        public int StartShotNumber { get; set; }
        public int ActualShotNumber { get; set; }
        private bool mIsOnlyTarget;

        public bool IsOnlyTarget
        {
            get { return mIsOnlyTarget; }
            set { mIsOnlyTarget = value; }
        }

        public Configuration Configuration { get; set; }
        #endregion

        #region private

        /// <summary>
        /// Maps the digit keys to a zoom step from 1 to 9. D0 and D9 both give 9, and any other key
        /// falls back to 1.
        /// </summary>
        private int GetZoomStep()
        {
            switch (this.mZoomKey)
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
                default:
                    return 1;
            }
        }

        #endregion

        #region Member Helper

        /// <summary>
        /// x is a radius in pixels, so shifting Left and Top back by x centres the circle on the
        /// given point. _factor / 10 equals the pixel scale from before CreateTarget multiplies
        /// _factor by 10.
        /// </summary>
        private Ellipse GetEllipse(int i, double x, double centerX, double centerY)
        {
            var e = new Ellipse() { Name = "TargetEllipse_" + i.ToString() };
            e.SetValue(Canvas.LeftProperty, centerX - x);
            e.SetValue(Canvas.TopProperty, centerY - x);
            e.Width = x * 2;
            e.Height = x * 2;
            e.StrokeThickness = _factor / 10;
            return e;
        }

        /// <summary>
        /// mCenter and _factor are written by CreateTarget and read by Play_OnClick to turn shot
        /// coordinates into canvas pixels.
        /// </summary>
        private Point mCenter;
        private double _factor;
        private double _shotSize;

        /// <summary>
        /// Rebuilds the whole target: it picks the scale, sets the grey background, draws rings 1
        /// to 11 from outermost to innermost with the black area under them, and labels rings 1 to
        /// 8.
        /// </summary>
        private void CreateTarget()
        {
            this.BGCanvas.Children.Clear();

            // Before layout ActualWidth is 0, so the declared Width and Height are used instead.
            var width = (int)(ActualWidth == 0 ? Width : ActualWidth);
            var height = (int)(ActualHeight == 0 ? Height : ActualHeight);
            if (width <= 0 || height <= 0)
            {
                return;
            }

            var maxRadius = ProviderFactory.Instance.CalcProvider.getMaxRadius(this.GetZoomStep(), TargetType) / 2;
            double centerX = width / 2.0;
            double centerY = height / 2.0;
            mCenter.X = centerX;
            mCenter.Y = centerY;

            //Radius 
            var radius = (width >= height ? height : width) / 2.0;
            // isHeigth is true when the height is the shorter side. In that case the shot's Y
            // distance decides whether the view has to widen, and otherwise its X distance does.
            var isHeigth = width >= height;

            // Only the first element that is not ShotValue.NoHit can widen the view; later shots
            // are not considered.
            ElementTrace et = null;
            if (Elemente != null && Elemente.Count > 0)
                et = Elemente.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();

            if (et != null)
            {
                // The coordinates of AnlagenShot take priority when it is present. A distance plus
                // kaliber/20 is multiplied by 10, which puts it in the same units as maxRadius.
                // For example, 3 plus 0.45/2 gives 32.25.
                var tmpX = Math.Abs(et.AnlagenShot != null ? et.AnlagenShot.X : et.X);
                var tmpY = Math.Abs(et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y);

                tmpX += ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) / 20;
                tmpX *= 10;

                tmpY += ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) / 20;
                tmpY *= 10;

                if (isHeigth)
                {
                    if (tmpY > maxRadius)
                        maxRadius = tmpY;
                }
                else
                {
                    if (tmpX > maxRadius)
                        maxRadius = tmpX;
                }
            }

            // The view never grows beyond the radius that getMaxRadius returns for zoom step 1.
            if (maxRadius > ProviderFactory.Instance.CalcProvider.getMaxRadius(1, TargetType))
            {
                maxRadius = ProviderFactory.Instance.CalcProvider.getMaxRadius(1, TargetType);
            }

            SolidColorBrush graySolid = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));
            graySolid.Freeze();
            this.BGCanvas.Background = graySolid;

            // With a 400×300 control the radius is 150. With maxRadius 75 the factor is 2 pixels
            // per target unit.
            var factor = _factor = radius / maxRadius;
            var uBlackSize = ProviderFactory.Instance.CalcProvider.getBlackTargetSize(TargetType) * 10 / 2;
            var firstBlackSize = ProviderFactory.Instance.CalcProvider.getFirstBlackNumberTargetSize(TargetType) * 10 / 2;

            // Kaliber is replaced by the provider's ActualKaliber only after the shot offset above
            // has used the previous value, so the shot size and that offset can come from
            // different calibres.
            Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            _shotSize = ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) * factor;

            //Kaliber size is mm
            _factor *= 10;


            // first makes sure that only the outermost ring inside the black area gets the black
            // fill and the extra black disc.
            bool first = false;
            var blackBrush = System.Windows.Media.Brushes.Black;
            blackBrush.Freeze();
            for (int i = 1; i <= 11; i++)
            {
                var tmpSize = ProviderFactory.Instance.CalcProvider.getMaxRadius(i, TargetType) / 2;

                var EllipseSize = tmpSize * factor;
                var delta = ProviderFactory.Instance.CalcProvider.getDistance(TargetType) * factor;

                var elipse = GetEllipse(i, EllipseSize, centerX, centerY);

                // The disc with radius uBlackSize is added before the ring that triggers it.
                // Canvas children draw in the order they are added, so this ring and all smaller
                // rings appear on top of the disc.
                if (firstBlackSize >= tmpSize && first == false)
                {

                    if (first == false)
                    {
                        var tmpSize2 = uBlackSize * factor;
                        var elipse2 = GetEllipse(255, tmpSize2, centerX, centerY);
                        elipse2.Fill = blackBrush;
                        this.BGCanvas.Children.Add(elipse2);
                    }

                    elipse.Fill = blackBrush;
                    first = true;
                }

                // Rings that lie inside the black area get a white outline so they stay visible.
                elipse.Stroke = (uBlackSize > tmpSize ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black);
                // For Pistole25m5Ringe, rings 10 and 11 are filled white.
                if (i >= 10 && TargetType == Target.Pistole25m5Ringe)
                {
                    elipse.Fill = System.Windows.Media.Brushes.White;
                }
                this.BGCanvas.Children.Add(elipse);

                ////Write Target numbers
                if (i <= 8)
                {
                    // The font size comes from the ring spacing delta. This keeps each number
                    // between its ring and the next one at every zoom level.
                    double targetTextSize = delta / 1.5;
                    var targetTextColor = (firstBlackSize >= tmpSize ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black);
                    var label = new Label();
                    // formattedText is used only to measure the number, so each label can be
                    // centred on its anchor point.
                    FormattedText formattedText = new FormattedText((i).ToString() ?? "",
                                                                    System.Globalization.CultureInfo.CurrentCulture,
                                                                    FlowDirection.LeftToRight,
                                                                    new Typeface(label.FontFamily.FamilyNames.First().Value),
                                                                    targetTextSize,
                                                                    targetTextColor);
                    // Each ring number is placed four times, at left, right, top and bottom. Each
                    // copy is set half a ring spacing inward from the ring's edge.
                    for (int j = 0; j < 4; j++)
                    {
                        label = new Label() { Content = (i).ToString() ?? "", FontSize = targetTextSize, Foreground = targetTextColor, Name = "TargetText_" + i.ToString() + "_" + (i + 1).ToString(), Padding= new Thickness(0), Margin = new Thickness(0), HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Top };

                        switch (j)
                        {
                            case 0:
                                {
                                    label.SetValue(Canvas.LeftProperty, centerX - formattedText.Width / 2 - EllipseSize + delta / 2);
                                    // The extra Height / 27 moves the text up slightly.
                                    label.SetValue(Canvas.TopProperty, centerY - formattedText.Height / 2 - (formattedText.Height / 27));
                                    break;
                                }
                            case 1:
                                {
                                    label.SetValue(Canvas.LeftProperty, centerX - formattedText.Width / 2 + EllipseSize - delta / 2);
                                    label.SetValue(Canvas.TopProperty, centerY - formattedText.Height / 2 - (formattedText.Height / 27));
                                    break;
                                }
                            case 2:
                                {
                                    label.SetValue(Canvas.LeftProperty, centerX - formattedText.Width / 2);
                                    label.SetValue(Canvas.TopProperty, centerY - formattedText.Height / 2 - (formattedText.Height / 27) - EllipseSize + delta / 2);
                                    break;
                                }
                            case 3:
                                {
                                    label.SetValue(Canvas.LeftProperty, centerX - formattedText.Width / 2);
                                    label.SetValue(Canvas.TopProperty, centerY - formattedText.Height / 2 - (formattedText.Height / 27) + EllipseSize - delta / 2);
                                    break;
                                }
                        }
                        this.BGCanvas.Children.Add(label);
                    }
                }
            }
        }

        #endregion

        #region Eventhandling

        private void PlayTargetControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CreateTarget();
        }

        /// <summary>
        /// Replaces the contents of Points in place rather than assigning a new collection, so a
        /// view bound to Points sees the changes.
        /// </summary>
        private void SetPoints(List<Point> points)
        {
            this.Points.Clear();
            foreach (var item in points)
            {
                this.Points.Add(item);
            }
        }
        #endregion
        System.DateTime mPlayStart;

        /// <summary>
        /// Elemente must hold at least one element, because its first entry is the time origin.
        /// Each shot is mapped from target units to pixels with mCenter and _factor, so these use
        /// the scale from the latest CreateTarget.
        /// </summary>
        private void Play_OnClick(object sender, RoutedEventArgs e)
        {
            this.mPointList = new Dictionary<double, List<Point>>();
            var fe = Elemente.First();
            foreach (var item in Elemente)
            {
                var x = mCenter.X + item.X * this._factor;
                var y = mCenter.Y + item.Y * this._factor;
                // The offset is measured from the first element. For example, shots at 0 s, 0.5 s
                // and 1.2 s get keys 0, 500 and 1200.
                var timeMs = item.Time.Subtract(fe.Time).TotalMilliseconds;

                // Shots with the same offset share one key, so they appear together.
                if (mPointList.ContainsKey(timeMs))
                {
                    mPointList[timeMs].Add(new Point(x, y));
                }
                else
                {
                    mPointList.Add(timeMs, new List<Point>() { new Point(x, y) });
                }
            }

            // The replay runs on a worker so the UI thread stays free. Each click starts a new
            // worker.
            mPlayThread = new BackgroundWorker();
            mPlayThread.DoWork += new System.ComponentModel.DoWorkEventHandler(mPlayThread_DoWork);
            mPlayThread.RunWorkerAsync();
        }

        /// <summary>
        /// Runs off the UI thread. About every 10 ms it collects every point whose key is not later
        /// than the elapsed time, then hands that list to SetPoints on the UI thread.
        /// </summary>
        void mPlayThread_DoWork(object sender, DoWorkEventArgs e)
        {
            mPlayStart = DateTime.Now;

            // The loop runs until the elapsed time passes the key of the last entry added.
            var last = mPointList.Last();

            double diff = DateTime.Now.Subtract(mPlayStart).TotalMilliseconds;

            while (last.Key >= DateTime.Now.Subtract(mPlayStart).TotalMilliseconds)
            {
                List<Point> tmp = new List<Point>();
                foreach (var item in mPointList)
                {
                    // The scan stops at the first key that is later than the elapsed time. With
                    // keys 0, 500 and 1200 at 600 ms, only the first two groups are shown.
                    if (item.Key > diff)
                        break;

                    foreach (var p in item.Value)
                    {
                        tmp.Add(new Point(p.X, p.Y));
                    }
                }

                // Points belongs to the UI thread, so it is updated through a synchronous
                // Dispatcher.Invoke. Each call passes a new list, so the closure never shares a
                // list that is still being filled.
                this.Dispatcher.Invoke(new Action(() => SetPoints(tmp)));
                Thread.Sleep(10);
                diff = DateTime.Now.Subtract(mPlayStart).TotalMilliseconds;
            }

            // A last pass after the loop publishes the points that are due at the final elapsed
            // time.
            List<Point> tmp2 = new List<Point>();
            foreach (var item in mPointList)
            {
                if (item.Key > diff)
                    break;

                foreach (var p in item.Value)
                {
                    tmp2.Add(new Point(p.X, p.Y));
                }
            }

            this.Dispatcher.Invoke(new Action(() => SetPoints(tmp2)));
        }

        private BackgroundWorker mPlayThread;
        private Dictionary<double, List<Point>> mPointList;
        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the replay worker and clears the field when called from Dispose.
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
