/*
 * Draws a sight picture of the current target on PaintPanel: a frame square, a target-face square
 * and a filled aiming circle, all centred on the panel. Their sizes come from the real sizes of
 * the selected target type, projected onto a view plane by similar triangles and scaled by the
 * zoom setting. Init reads Setting, so Setting must be assigned before a resize or ReInit draws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls
{
  public partial class ViewTargetControl 
  {
    private double mDistance;
    private double mVisirDistance;
    private double mEyeDistance;
    private double mViewDistance;
    private double mTargetRadius;
    private double mZoom;
    private double mRahmenbreite;
    private double mScheibenbreite;

    public ViewTargetControl()
    {
      InitializeComponent();
    }

    public BasicSetting Setting { get; set; }

    /// <summary>
    /// If the target type matches no case, the distance and the two widths keep their values from
    /// the previous call, or zero on the first.
    /// </summary>
    private void SetEnvironmentVariables()
    {
      switch (ProviderFactory.Instance.TargetProvider.ActualTargetType)
      {
        case Target.Luftgewehr10m:
        case Target.Luftpistole10m:
          mDistance = 10000d;
          mRahmenbreite = 334;
          mScheibenbreite = 180;
          break;
        case Target.Kleinkaliber50m:
          mDistance = 50000d;
          mRahmenbreite = 630;
          mScheibenbreite = 510;
          break;
        case Target.Bbr300:
        case Target.Issfkal300:
          mDistance = 300000d;
          mRahmenbreite = 3780;
          mScheibenbreite = 3060;
          break;
      }

      mTargetRadius = ProviderFactory.Instance.CalcProvider.getMaxRadius(33, ProviderFactory.Instance.TargetProvider.ActualTargetType) / 20d;
      mVisirDistance = 850;
      mEyeDistance = 10;
      mViewDistance = 10;

      mZoom = Setting.Zoom;
    }

    private System.Windows.Media.Color ToWPFColor(Color originalColor)
    {
      return System.Windows.Media.Color.FromArgb(originalColor.A, originalColor.R, originalColor.G, originalColor.B);
    }

    private void Init()
    {
      SetEnvironmentVariables();
      PaintPanel.Children.Clear();
      Background = new SolidColorBrush(ToWPFColor(Setting.BackgroundColor));
      
      // Before layout the panel has no size, so the origin is (0,0) and only the cleared panel and
      // background remain.
      Point origin = new Point(PaintPanel.ActualWidth / 2, PaintPanel.ActualHeight / 2);
      if (origin.X == 0 && origin.Y == 0)
        return;

      // A size seen at distance eye+visir+target is scaled to the view distance; for a 10 m air
      // rifle, 10*334/(10+850+10000) is about 0.31, then multiplied by zoom.
      double rahmenbreite = (mViewDistance * mRahmenbreite) / (mEyeDistance + mVisirDistance + mDistance);
      double scheibenbreite = (mViewDistance * mScheibenbreite) / (mEyeDistance + mVisirDistance + mDistance);
      
      // Children are added from largest to smallest, so each later shape draws on top of the one
      // before.
      PaintPanel.Children.Add(CreateRectangle(origin, mZoom, rahmenbreite, rahmenbreite, true, new SolidColorBrush(ToWPFColor(Setting.RahmenColor))));
      PaintPanel.Children.Add(CreateRectangle(origin, mZoom, scheibenbreite, scheibenbreite, true, new SolidColorBrush(ToWPFColor(Setting.ScheibenColor))));

      double targetRadius = (mViewDistance * mTargetRadius) / (mEyeDistance + mVisirDistance + mDistance);
      // A thickness of -1 leaves StrokeThickness unset, so the default value still adds twice its
      // size to the diameter.
      PaintPanel.Children.Add(CreateEllipse(origin, mZoom, targetRadius, -1, true, new SolidColorBrush(ToWPFColor(Setting.TargetColor))));
    }

    private Ellipse CreateEllipse(Point center, double zoom, double radius, double thickness, bool fill, System.Windows.Media.Brush brush)
    {
      Ellipse ret = new Ellipse();
      if (fill)
        ret.Fill = brush;
      else
        ret.Stroke = brush;

      if (thickness != -1)
      {
        ret.StrokeThickness = thickness * zoom;
      }

      ret.Width = ret.Height = radius * 2 * zoom + ret.StrokeThickness * 2;
      ret.SetValue(Canvas.LeftProperty, center.X - (ret.Width / 2));
      ret.SetValue(Canvas.TopProperty, center.Y - (ret.Height / 2));

      return ret;
    }

    /// <summary>
    /// Height comes from radius and width from thickness; Init passes the same value for both,
    /// giving squares centred on the point.
    /// </summary>
    private Rectangle CreateRectangle(Point center, double zoom, double radius, double thickness, bool fill, System.Windows.Media.Brush brush)
    {
      Rectangle ret = new Rectangle();
      if (fill)
        ret.Fill = brush;
      else
        ret.Stroke = brush;
      ret.Height = radius * zoom;
      ret.Width = thickness * zoom;
      ret.SetValue(Canvas.LeftProperty, center.X - (ret.Width / 2));
      ret.SetValue(Canvas.TopProperty, center.Y - (ret.Height / 2));

      return ret;
    }

    /// <summary>
    /// Redraws only while visible; ReInit lets callers redraw after Setting or the target type
    /// changes.
    /// </summary>
    private void ViewTargetControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (Visibility == Visibility.Visible)
      {
        Init();
      }
    }

    public void ReInit()
    {
      Init();
    }
  }
}
