/*
 * Draws a scaled front view of the current target as concentric shapes: an outer square, an inner
 * square and a filled circle, all centred in PaintPanel. Init runs on every size change while
 * visible and on every ReInit call. Each run re-reads the target type and Setting through
 * SetEnvironmentVariables, clears the panel and rebuilds the shapes. Every size goes through the
 * same perspective division before it is scaled by the zoom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Utilities;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Ellipse = System.Windows.Shapes.Ellipse;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaction logic for ViewTargetControl.xaml
    /// </summary>
    public partial class ViewTargetControl : UserControl
    {
        public ViewTargetControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be assigned before the first resize or ReInit, because SetEnvironmentVariables
        /// reads Setting.Zoom and Init reads its colors.
        /// </summary>
        public CornSetting Setting { get; set; }

        private double mDistance;
        private double mVisirDistance;
        private double mEyeDistance;
        private double mViewDistance;
        private double mTargetRadius;
        private double mZoom;
        private double mRahmenbreite;
        private double mScheibenbreite;

        /// <summary>
        /// required for init, repaint
        /// </summary>
        private void SetEnvironmentVariables()
        {
            // The target type is re-read on every Init, so a change of target shows up at the next
            // redraw.
            mDistance = ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Kleinkaliber_50m ? 50000 : 10000;
            mTargetRadius = Calc.getMaxRadius(33, ProviderFactory.Instance.TargetProvider.ActualTargetType) / 20d;
            mVisirDistance = 850;
            mEyeDistance = 10;
            mViewDistance = 10;

            // Outer frame width and inner disc width are picked by the same target-type test as
            // the distance.
            mRahmenbreite = ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Kleinkaliber_50m ? 630 : 334;
            mScheibenbreite = ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Kleinkaliber_50m ? 510 : 180;

            mZoom = Setting.Zoom;
        }

        /// <summary>
        /// required to transform drawing colors to wpf colors
        /// </summary>
        /// <param name="originalColor"></param>
        /// <returns></returns>
        private System.Windows.Media.Color ToWPFColor(System.Drawing.Color originalColor)
        {
            // Copies the alpha, red, green and blue bytes one to one, so transparency is kept.
            return System.Windows.Media.Color.FromArgb(originalColor.A, originalColor.R, originalColor.G, originalColor.B);
        }

        /// <summary>
        /// initializes the whole painting environment
        /// </summary>
        private void Init()
        {
            // Must run first, since every projected size below is computed from the fields it
            // sets.
            SetEnvironmentVariables();
            PaintPanel.Children.Clear();
            Background = new SolidColorBrush(ToWPFColor(Setting.BackgroundColor));

            // The center is (0,0) only when ActualWidth and ActualHeight are both zero, for
            // example before layout.
            Point center = new Point(PaintPanel.ActualWidth / 2, PaintPanel.ActualHeight / 2);

            // WORKAROUND: to prevent crash on mainwindow !!!
            if (center.X == 0 && center.Y == 0)
            {
                // The panel has already been cleared and the background set, so it stays empty
                // until the next resize or ReInit.
                return;
            }
                

            // Each size is scaled by viewDistance / (eye + visir + distance); for a
            // non-Kleinkaliber target the frame is 10*334/10860 ≈ 0.3076, about 307.6 px at zoom
            // 1000.
            double maxRadiusThickness = mViewDistance * mRahmenbreite / (mEyeDistance + mVisirDistance + mDistance);
            double minRadiusThickness = mViewDistance * mScheibenbreite / (mEyeDistance + mVisirDistance + mDistance);

            // Later children are rendered above earlier ones, so the disc covers the middle of the
            // frame and the circle covers the disc.
            PaintPanel.Children.Add(CreateRectangle(center, mZoom, maxRadiusThickness, maxRadiusThickness, true, new SolidColorBrush(ToWPFColor(Setting.RahmenColor))));
            PaintPanel.Children.Add(CreateRectangle(center, mZoom, minRadiusThickness, minRadiusThickness, true, new SolidColorBrush(ToWPFColor(Setting.ScheibenColor))));

            double targetRadius = mViewDistance * mTargetRadius / (mEyeDistance + mVisirDistance + mDistance);

            // Passing -1 as thickness keeps the ellipse's default stroke thickness.
            PaintPanel.Children.Add(CreateEllipse(center, mZoom, targetRadius, -1, true, new SolidColorBrush(ToWPFColor(Setting.TargetColor))));
        }

        /// <summary>
        /// creates and returns a customized ellipse for drawing
        /// </summary>
        /// <param name="center"></param>
        /// <param name="zoom"></param>
        /// <param name="radius"></param>
        /// <param name="thickness"></param>
        /// <param name="fill"></param>
        /// <param name="brush"></param>
        /// <returns></returns>
        private Ellipse CreateEllipse(Point center, double zoom, double radius, double thickness, bool fill, Brush brush)
        {
            Ellipse tmpEllipse = new Ellipse();
            if (fill)
            {
                tmpEllipse.Fill = brush;
            }
            else
            {
                tmpEllipse.Stroke = brush;
            }
            if (thickness != -1)
            {
                tmpEllipse.StrokeThickness = thickness * zoom;
            }
            // With thickness -1, StrokeThickness keeps the WPF default of 1, so the ellipse is 2
            // px wider than the projected diameter.
            tmpEllipse.Width = tmpEllipse.Height = radius * 2 * zoom + tmpEllipse.StrokeThickness * 2;

            tmpEllipse.SetValue(Canvas.LeftProperty, center.X - (tmpEllipse.Width / 2));
            tmpEllipse.SetValue(Canvas.TopProperty, center.Y - (tmpEllipse.Height / 2));
            return tmpEllipse;
        }

        /// <summary>
        /// creates and returns a customized rectangle for drawing
        /// </summary>
        /// <param name="center"></param>
        /// <param name="zoom"></param>
        /// <param name="radius"></param>
        /// <param name="thickness"></param>
        /// <param name="fill"></param>
        /// <param name="brush"></param>
        /// <returns></returns>
        private Rectangle CreateRectangle(Point center, double zoom, double radius, double thickness, bool fill, Brush brush)
        {
            Rectangle tmpEllipse = new Rectangle();
            if (fill)
            {
                tmpEllipse.Fill = brush;
            }
            else
            {
                tmpEllipse.Stroke = brush;
            }
            // The radius argument becomes the height and the thickness argument the width; Init
            // passes equal values, so both shapes are squares.
            tmpEllipse.Height = radius * zoom;
            tmpEllipse.Width = thickness * zoom;

            // Offsetting by half the size puts the shape's middle on the center point.
            tmpEllipse.SetValue(Canvas.LeftProperty, center.X - (tmpEllipse.Width / 2));
            tmpEllipse.SetValue(Canvas.TopProperty, center.Y - (tmpEllipse.Height / 2));
            return tmpEllipse;
        }

        /// <summary>
        /// fired after size was changed
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void ViewTargetControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A hidden control is not redrawn on resize; ReInit forces a redraw.
            if (Visibility == Visibility.Visible)
            {
                Init();
            }
        }

        /// <summary>
        /// can be used to reinit the whole control without resizing the window
        /// </summary>
        public void ReInit()
        {
            Init();
        }
    }
}
