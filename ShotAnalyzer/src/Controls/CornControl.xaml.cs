/*
 * Draws a front-view picture of a sight onto PaintCanvas: a ring with its tunnel, a holder bar and
 * a disc below it, an optional duplex ring, and an iris ring. The constructor fills Setting with
 * default sizes. Each call to Init, from ReInit or a size change, copies Setting into the fields,
 * clears the canvas and redraws everything. Every size is scaled by perspective and then by zoom.
 * Shapes added later are drawn over earlier ones.
 */
namespace ShotAnalyzer.Controls
{
	#region Using Directives

	using System.Windows;
	using GALVATRA.ShotAnalyzer.BE;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Animation;

	using System.Windows.Shapes;

	#endregion Using Directives
	public partial class CornControl : UserControl
	{
		/// <summary>
		/// Working copies of Setting values, refreshed by SetEnvironmentVariables at the start of
		/// every Init; diameters are halved into radii here.
		/// </summary>
		private double mDuplexRadius;
		private double mDuplexThickness;
		private double mCornRadius;
		private double mCornThickness;
		private double mCornTunnelRadius;
		private double mCornTunnelThickness;
		private double mIrisRadius;
		private double mIrisThickness;
		private double mVisirDistance;
		private double mEyeDistance;
		private double mViewDistance;
		private double mCornHolder;
		private double mCornHolderThickness;
		private double mLaufRadius;
		private double mZoom;

		/// <summary>
		/// Colors are not assigned here, so the ring, tunnel, duplex and iris colors keep whatever
		/// CornSetting itself supplies.
		/// </summary>
		public CornControl()
		{
			this.InitializeComponent();

			this.Setting = new CornSetting();
			this.Setting.RingkornDurchmessser = 3.8;
			this.Setting.RingkornDicke = 0.4;

			this.Setting.KorntunnelDurchmessser = 25;
			this.Setting.KorntunnelDicke = 3;

			this.Setting.IsDuplexActive = false;
			this.Setting.DuplexDurchmessser = 30;
			this.Setting.DuplexDicke = 2;

			this.Setting.IrisDurchmessser = 0.8;
			this.Setting.IrisDicke = 10;
			this.Setting.Zoom = 400;
		}

		/// <summary>
		/// Init reads this object on every redraw, so changes to it or its values show only after
		/// the next ReInit or size change.
		/// </summary>
		public CornSetting Setting { get; set; }
			
		
		/// <summary>
		/// Sets the environment variables.
		/// </summary>
		private void SetEnvironmentVariables()
		{
			this.mDuplexRadius = this.Setting.DuplexDurchmessser / 2;
			this.mDuplexThickness = this.Setting.DuplexDicke;
			this.mCornRadius = this.Setting.RingkornDurchmessser / 2;
			this.mCornThickness = this.Setting.RingkornDicke;
			this.mCornTunnelRadius = this.Setting.KorntunnelDurchmessser / 2;
			this.mCornTunnelThickness = this.Setting.KorntunnelDicke;
			this.mIrisRadius = this.Setting.IrisDurchmessser / 2;
			this.mIrisThickness = this.Setting.IrisDicke;
			// These distances and the bar radius are fixed and do not come from Setting.
			this.mVisirDistance = 850;
			this.mEyeDistance = 10;
			this.mViewDistance = 10;
			this.mLaufRadius = 15;
			// With the default tunnel diameter 25 and thickness 3, this gives 40 - 12.5 - 1.5 =
			// 26.
			this.mCornHolder = 40 - this.mCornTunnelRadius - this.mCornTunnelThickness / 2;
			this.mCornHolderThickness = 5;

			this.mZoom = this.Setting.Zoom;
		}

		private Color ToWPFColor(System.Drawing.Color originalColor)
		{
			// Copies each channel, including alpha, so transparency carries over to the WPF brush.
			return Color.FromArgb(originalColor.A, originalColor.R, originalColor.G, originalColor.B);
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		private void Init()
		{
			//get the environment variables
			SetEnvironmentVariables();

			//clear canvas
			PaintCanvas.Children.Clear();

			//calculate the center
			Point center = new Point(PaintCanvas.ActualWidth / 2, PaintCanvas.ActualHeight / 2);

			// Before layout the canvas has no size, so the canvas is left empty and nothing is
			// drawn.
			if (center.X == 0 && center.Y == 0)
				return;


			////calculate the size of the drawings
			double duplexRadian = (mViewDistance * mDuplexRadius) / (mEyeDistance + mVisirDistance);
			// Each size is multiplied by mViewDistance / (mEyeDistance + mVisirDistance), then by
			// mZoom when drawn; default ring radius 1.9 gives 10 * 1.9 / 860 ≈ 0.022, times 400 ≈
			// 8.8 pixels.
			double duplexThickness = (mViewDistance * mDuplexThickness) / (mEyeDistance + mVisirDistance);
			double cornRadius = (mViewDistance * mCornRadius) / (mEyeDistance + mVisirDistance);
			double cornThickness = (mViewDistance * mCornThickness) / (mEyeDistance + mVisirDistance);
			double cornTunnelRadius = (mViewDistance * mCornTunnelRadius) / (mEyeDistance + mVisirDistance);
			double cornTunnelThickness = (mViewDistance * mCornTunnelThickness) / (mEyeDistance + mVisirDistance);
			double laufRadius = (mViewDistance * mLaufRadius) / (mEyeDistance + mVisirDistance);
			double cornHolder = (mViewDistance * mCornHolder) / (mEyeDistance + mVisirDistance);
			double cornHolderThickness = (mViewDistance * mCornHolderThickness) / (mEyeDistance + mVisirDistance);

			// The iris is scaled by eye distance alone, so it appears much larger: default radius
			// 0.4 gives 10 * 0.4 / 10 = 0.4, times 400 = 160 pixels.
			double irisRadius = (mViewDistance * mIrisRadius) / mEyeDistance;
			double irisThickness = (mViewDistance * mIrisThickness) / mEyeDistance;


		
			////draw ring corn Kreis
			PaintCanvas.Children.Add(CreateCombinedEllipse(center, mZoom, cornTunnelRadius, cornRadius + cornThickness, new SolidColorBrush(ToWPFColor(Setting.RingkornColor))));
			// The gradient runs from gray at the center to the ring thickness color and is used as
			// the ring's stroke.
			var gradient1 = new RadialGradientBrush(System.Windows.Media.Colors.Gray, ToWPFColor(Setting.RingkornDickeColor));
			PaintCanvas.Children.Add(CreateEllipse(center, mZoom, cornRadius, cornThickness, false, gradient1));

			////draw corn tunnel kreis			
			var ellipseCornTunnel = CreateEllipse(center, mZoom, cornTunnelRadius, cornTunnelThickness, false, new SolidColorBrush(ToWPFColor(Setting.KorntunnelColor)));
			// The bar's top edge sits one tunnel stroke width above the bottom of the tunnel
			// ellipse's bounds; setcenter false makes the given point its top edge.
			var ellipseCornHolder = CreateRectangle(new Point(center.X, (center.Y + ellipseCornTunnel.Height / 2) - (cornTunnelThickness * mZoom)), mZoom, cornHolder, cornHolderThickness, true, System.Windows.Media.Brushes.Black, false);
			PaintCanvas.Children.Add(ellipseCornHolder);
			// The disc's center is computed from the tunnel height, its stroke width and half the
			// bar height; a thickness of -1 leaves the stroke width unset.
			var ellipseLauf = CreateEllipse(new Point(center.X, center.Y + ellipseCornTunnel.Height - (cornTunnelThickness * mZoom) + ellipseCornHolder.Height / 2), mZoom, laufRadius,
				-1, true, System.Windows.Media.Brushes.Black);
			PaintCanvas.Children.Add(ellipseLauf);
			// The tunnel is added after the bar and disc, so it is drawn on top of them.
			PaintCanvas.Children.Add(ellipseCornTunnel);

			////draw duplex kreis
            if(Setting.IsDuplexActive)
            {
                PaintCanvas.Children.Add(
                    CreateCombinedEllipse(center, mZoom, irisRadius, duplexRadian + duplexThickness, new SolidColorBrush(ToWPFColor(Setting.DuplexColor))));
                gradient1 = new RadialGradientBrush(System.Windows.Media.Colors.Gray, ToWPFColor(Setting.DuplexDickeColor));
                var ellipseDuplex = CreateEllipse(center, mZoom, duplexRadian, duplexThickness, false, gradient1);
                PaintCanvas.Children.Add(ellipseDuplex);
            }

			////draw iris kreis
			gradient1 = new RadialGradientBrush(System.Windows.Media.Colors.Gray, ToWPFColor(Setting.IrisDickeColor));
			// The iris goes last, so its filled disc and gradient ring cover everything drawn
			// before.
			PaintCanvas.Children.Add(CreateEllipse(center, mZoom, irisRadius, -1, true, new SolidColorBrush(ToWPFColor(Setting.IrisColor))));
			PaintCanvas.Children.Add(CreateEllipse(center, mZoom, irisRadius, irisThickness, false, gradient1));
		}

		/// <summary>
		/// Xor of two concentric discs leaves only the band between the two radii, so the fill
		/// forms a ring whichever radius is larger.
		/// </summary>
		private Path CreateCombinedEllipse(Point center, double zoom, double radius1, double radius2, Brush brush)
		{
			EllipseGeometry ellispe = new EllipseGeometry();
			ellispe.Center = center;
			ellispe.RadiusX = radius1 * zoom;
			ellispe.RadiusY = radius1 * zoom;

			EllipseGeometry ellispe2 = new EllipseGeometry();
			ellispe2.Center = center;
			ellispe2.RadiusX = radius2 * zoom;
			ellispe2.RadiusY = radius2 * zoom;
			
			PathGeometry g = Geometry.Combine(ellispe, ellispe2, GeometryCombineMode.Xor, null);

			return new Path() 
			{ 
				Fill = brush, 
				Data = g 
			};
		}

		/// <summary>
		/// Creates the ellipse.
		/// </summary>
		/// <param name="center">The center.</param>
		/// <param name="radius">The radius.</param>
		/// <param name="fill">if set to <c>true</c> [fill].</param>
		/// <param name="brush">The brush.</param>
		/// <returns></returns>
		private Ellipse CreateEllipse(Point center, double zoom, double radius, double thickness, bool fill, Brush brush)
		{
			Ellipse ellipse = new Ellipse();
			if (fill)
				ellipse.Fill = brush;
			else
				ellipse.Stroke = brush;

			// -1 means no thickness was given, so StrokeThickness keeps its default value.
			if (thickness != -1)
				ellipse.StrokeThickness = thickness * zoom;

			// The size covers the zoomed diameter plus the stroke width on both sides; the Canvas
			// offsets then center the ellipse on center.
			ellipse.Width = ellipse.Height = ((radius * 2) * zoom) + (ellipse.StrokeThickness * 2);

			ellipse.SetValue(Canvas.LeftProperty, center.X - ellipse.Width / 2);
			ellipse.SetValue(Canvas.TopProperty, center.Y - ellipse.Height / 2);

			return ellipse;
		}

		/// <summary>
		/// Creates the rectangle.
		/// </summary>
		/// <param name="center">The center.</param>
		/// <param name="radius">The radius.</param>
		/// <param name="fill">if set to <c>true</c> [fill].</param>
		/// <param name="brush">The brush.</param>
		/// <returns></returns>
		private Rectangle CreateRectangle(Point center, double zoom, double radius, double thickness, bool fill, Brush brush, bool setcenter = true)
		{
			Rectangle rectangle = new Rectangle();
			if (fill)
				rectangle.Fill = brush;
			else
				rectangle.Stroke = brush;

			// Height comes from the radius argument and width from thickness, so the bar stands
			// upright.
			rectangle.Height = radius * zoom;
			rectangle.Width = thickness * zoom;

			rectangle.SetValue(Canvas.LeftProperty, center.X - rectangle.Width / 2);
			// With setcenter false, no half-height is subtracted and center gives the top middle
			// of the rectangle.
			rectangle.SetValue(Canvas.TopProperty, center.Y - (setcenter ? rectangle.Height / 2 : 0));
			return rectangle;
		}

		private void UserControl_SizeChanged_1(object sender, SizeChangedEventArgs e)
		{
			// A control that is not visible skips redrawing; its picture updates only after a
			// later size change or ReInit.
			if (this.Visibility == Visibility.Visible)
				this.Init();
		}

		/// <summary>
		/// Reinitializes this instance.
		/// </summary>
		public void ReInit()
		{
			// Lets callers redraw after changing Setting, since nothing else watches it for
			// changes.
			this.Init();
		}
	}
}
