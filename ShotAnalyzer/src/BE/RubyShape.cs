/*
 * Describes one shape for the Ruby graphic: ellipse, rectangle or image flags, position and size
 * as numbers or times, angle, fill, colors, z-order, text, thickness, animation timing and image
 * path. The constructor sets a white color, black border and text, and animation speed 1; all
 * other members keep their type defaults.
 */
using System;
using System.Windows.Media;

namespace ShotAnalyzer.BE
{
  [Serializable]
  public class RubyShape
  {
    public RubyShape()
    {
      this.Color = Colors.White;
      this.BorderColor = Colors.Black;
      this.TextColor = Colors.Black;
      this.AnimationSpeed = 1;
    }

    public bool IsEllipse { get; set; }
    public bool IsRectangle { get; set; }
    public bool IsImage { get; set; }
    public double X { get; set; }
    public DateTime XTime { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public DateTime WidthTime { get; set; }
    public double Height { get; set; }
    public double Angle { get; set; }
    public bool Fill { get; set; }
    public Color Color { get; set; }
    public Color BorderColor { get; set; }
    public Color TextColor { get; set; }
    public Int32 ZIndex { get; set; }
    public String Text { get; set; }
    public double Thickness { get; set; }
    public DateTime AnimationTime { get; set; }
    public DateTime AnimationHideTime { get; set; }
    public double AnimationSpeed { get; set; }
    public string ImagePath { get; set; }
  }
}
