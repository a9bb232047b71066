/*
 * Draws, on PaintCanvas, the outline of a pistol's rear sight notch with the front sight post
 * inside it, scaled by perspective from the shooter's eye. PistolSetting supplies the sizes, arm
 * and barrel lengths and a zoom. Init copies the distances into fields, clears the canvas and
 * builds one filled polyline around the canvas centre. It runs from the constructor, from ReInit
 * after Setting changes, and on resize while the control is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using GALVATRA.ShotAnalyzer.BE;


namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaction logic for PistolControl.xaml
    /// </summary>
    public partial class PistolControl : UserControl
    {
        private double mVisirDistance;

        private double mEyeDistance;

        private double mViewDistance;

        public PistolControl()
        {
            this.InitializeComponent();
            
            this.Setting = new PistolSetting();
            this.Init();
        }

        public PistolSetting Setting { get; set; }

        public void ReInit()
        {
            this.Init();
        }

        private void Init()
        {
            this.SetEnvironmentVariables();

            this.PaintCanvas.Children.Clear();

            Point p = new Point(this.PaintCanvas.ActualWidth / 2, this.PaintCanvas.ActualHeight / 2);

            // Before layout, ActualWidth and ActualHeight are 0, so the cleared canvas stays empty
            // until a later redraw.
            if (p.X == 0 && p.Y == 0) return;

            Polyline rear = new Polyline();
            rear.Fill = Brushes.Black;

            // Each size is multiplied by the view distance, divided by its distance from the eye,
            // then multiplied by Zoom. For example, RearTotalWidth 6, ArmLength 600 and Zoom 1000
            // give dx = 10*3/600 = 0.05, which puts the outer edge 50 pixels from the centre.
            double dx = this.mViewDistance * (this.Setting.RearTotalWidth / 2) / this.mEyeDistance;
            double dy = this.mViewDistance * (this.Setting.RearTotalHeight / 2) / this.mEyeDistance;

            // WPF y grows downward, so p.Y plus an offset lies below the centre, and the rear top
            // edge sits at p.Y.
            double x = p.X - dx * this.Setting.Zoom;
            double y = p.Y;
            rear.Points.Add(new Point(x, y));

            double dxi = this.mViewDistance * (this.Setting.RearWidth / 2) / this.mEyeDistance;
            double dyi = (this.mViewDistance * this.Setting.RearHeight) / this.mEyeDistance;
            
            x = p.X - dxi * this.Setting.Zoom;
            y = p.Y;
            rear.Points.Add(new Point(x, y));

            x = p.X - dxi * this.Setting.Zoom;
            y = p.Y + dyi * this.Setting.Zoom;
            rear.Points.Add(new Point(x, y));

            // The front post is a barrel length farther from the eye, so the same width shows
            // smaller; its top lies level with the rear top at p.Y.
            double dxa = this.mViewDistance * (this.Setting.FrontTotalWidth / 2) / (this.mEyeDistance + this.mVisirDistance);

            x = p.X - dxa * this.Setting.Zoom;
            y = p.Y + dyi * this.Setting.Zoom;
            rear.Points.Add(new Point(x, y));

            x = p.X - dxa * this.Setting.Zoom; ;
            y = p.Y;
            rear.Points.Add(new Point(x, y));

            x = p.X + dxa * this.Setting.Zoom;
            y = p.Y;
            rear.Points.Add(new Point(x, y));

            x = p.X + dxa * this.Setting.Zoom;
            y = p.Y + dyi * this.Setting.Zoom;
            rear.Points.Add(new Point(x, y));

            x = p.X + dxi * this.Setting.Zoom;
            y = p.Y + dyi * this.Setting.Zoom;
            rear.Points.Add(new Point(x, y));

            x = p.X + dxi * this.Setting.Zoom;
            y = p.Y;
            rear.Points.Add(new Point(x, y));

            x = p.X + dx * this.Setting.Zoom;
            y = p.Y;
            rear.Points.Add(new Point(x, y));

            x = p.X + dx * this.Setting.Zoom;
            // dy holds half of RearTotalHeight, so doubling it puts the bottom edge a full height
            // below the centre.
            y = p.Y + dy * 2 * this.Setting.Zoom;
            rear.Points.Add(new Point(x, y));

            x = p.X - dx * this.Setting.Zoom;
            y = p.Y + dy * 2 * this.Setting.Zoom;
            rear.Points.Add(new Point(x, y));

            this.PaintCanvas.Children.Add(rear);
        }

        private void SetEnvironmentVariables()
        {
            this.mVisirDistance = this.Setting.BarrelLength;

            this.mEyeDistance = this.Setting.ArmLength;

            this.mViewDistance = 10;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A hidden control is not redrawn on resize.
            if (this.Visibility == Visibility.Visible)
            {
                this.Init();
            }
        }
    }
}
