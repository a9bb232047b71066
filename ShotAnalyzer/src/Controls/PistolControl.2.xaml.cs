/*
 * Draws one filled black rectangle on PaintCanvas, sized by Setting.Zoom and horizontally centred,
 * with its top edge at the canvas centre. The constructor sets Zoom to 400 and calls Init. Init
 * draws nothing while the canvas still has zero size, so it has to be called again once the
 * control has been laid out.
 */
namespace ShotAnalyzer.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;

    using ShotAnalyzer.BE;
    using System.Windows.Media;

    public partial class PistolControl : UserControl
    {
        public PistolSetting Setting { get; set; }

        public PistolControl()
        {
            InitializeComponent();
            // Setting is null while the control is being constructed, so a default PistolSetting
            // is created before Zoom is written.
            if (this.Setting == null)
                this.Setting = new PistolSetting();
            this.Setting.Zoom = 400;
            this.Init();
        }

        public void Init()
        {
            this.PaintCanvas.Children.Clear();
            var center = new Point(this.PaintCanvas.ActualWidth / 2, this.PaintCanvas.ActualHeight / 2);
            // Before layout, ActualWidth and ActualHeight are 0, so the centre is (0,0) and the
            // canvas is left empty.
            if (center.X == 0 && center.Y == 0)
                return;
            // With zoom 400, both the 20 height factor and the 20 width factor give 8000 units.
            // Passing false for setcenter puts the rectangle's top edge at the centre point.
            var element = this.CreateRectangle(center, this.Setting.Zoom, 20, 20, true, Brushes.Black, false);
            this.PaintCanvas.Children.Add(element);
        }

        private Rectangle CreateRectangle(Point center, double zoom, double radius, double thickness, bool fill, Brush brush, bool setcenter = true)
        {
            var element = new Rectangle();
            if (fill)
            {
                element.Fill = brush;
            }
            else
            {
                element.Stroke = brush;
            }
            // radius drives the height and thickness drives the width, each multiplied by zoom.
            element.Height = radius * zoom;
            element.Width = thickness * zoom;

            element.SetValue(Canvas.LeftProperty, center.X - element.Width / 2);
            // Horizontally the shape is always centred. Vertically it is centred only when
            // setcenter is true; otherwise its top sits on center.Y.
            element.SetValue(Canvas.TopProperty, center.Y - (setcenter ? element.Height / 2 : 0));

            return element;
        }
    }
}
