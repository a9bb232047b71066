/*
 * Holds one line for the Ruby graphic: its points and display settings for z-order, thickness,
 * color, visibility, fill and animation. A new line has no points, z-index 1, blue color,
 * thickness 1, animation speed 1 and is visible. Copy gives a new line with the same settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace ShotAnalyzer.BE.Ruby
{
  [Serializable]
  public class RubyLine
  {
    public RubyLine()
    {
      this.Points = new List<RubyPoint>();
      this.ZIndex = 1;
      this.Color = Colors.Blue;
      this.LineThickness = 1;
      this.AnimationSpeed = 1;
      this.Visible = true;
    }

    public List<RubyPoint> Points { get; set; }
    public Int32 ZIndex { get; set; }
    public Int32 LineThickness { get; set; }
    public Color Color { get; set; }
    public DateTime AnimationHideTime { get; set; }
    public Double AnimationSpeed { get; set; }
    public Boolean Visible { get; set; }
    public Boolean Fill { get; set; }

		public RubyLine Copy()
		{
			RubyLine result = new RubyLine();
			result.AnimationHideTime = this.AnimationHideTime;
			result.AnimationSpeed = this.AnimationSpeed;
			result.Color = this.Color;
			result.LineThickness = this.LineThickness;
			result.ZIndex = this.ZIndex;
			result.Visible = this.Visible;
			result.Fill = this.Fill;
			// Each point is copied with RubyPoint.Copy, so the copy's point list is separate and
			// editing its points leaves this line unchanged.
			foreach (RubyPoint item in this.Points)
			{
				result.Points.Add(item.Copy());
			}
			return result;
		}
  }
}
