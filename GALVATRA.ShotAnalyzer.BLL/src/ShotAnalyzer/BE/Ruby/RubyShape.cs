using System;
using System.Linq;
using System.Windows.Media;

namespace ShotAnalyzer.BE.Ruby
{
    /// <summary>
    /// This shape could be an ellipse or a rectangle.
    /// </summary>
    [Serializable]
    public class RubyShape
    {
        /// <summary>
        /// The constructor sets the default colours here. AnimationSpeed starts at 1 rather than 0
        /// because it is used as a speed factor.
        /// </summary>
        public RubyShape()
        {
            //Default values
            Color = Colors.White;
            BorderColor = Colors.Black;

            TextColor = Colors.Black;

            //Animationsspeed faktor for shifting
            AnimationSpeed = 1;
        }

        /// <summary>
        /// Indicates that the shape is an ellipse.
        /// </summary>
        public bool IsEllipse { get; set; }

        /// <summary>
        /// Indicates that the shape is an rectangle.
        /// </summary>
        public bool IsRectangle { get; set; }

        /// <summary>
        /// Indicated that the shape is an image.
        /// </summary>
        public bool IsImage { get; set; }

        /// <summary>
        /// Indicates that the shape is a table
        /// </summary>
        public bool IsTable { get; set; }
        /// <summary>
        /// Starting position of x on the x-axis.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Exact Datetime point, where the shape should be represented on x-axis.
        /// </summary>
        public DateTime XTime { get; set; }

        /// <summary>
        /// Starting postition of y on the y-axis.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Width of the shape.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Width of the shape measured in time instead of on x-axis.
        /// The datetime is depended from the "ZeroTime", if the difference of "XTime" and "WidthTime" is one
        /// second than the width is equal the width of one shot on x-axis. If we use time for axis for example
        /// 2010-09-08 14:32:22. 2010-09-08 14:32:23 and 2010-09-08 14:32:24, the width of one shot is the difference
        /// between 2010-09-08 14:32:23 and 2010-09-08 14:32:24 or the same value.  
        /// </summary>
        public DateTime WidthTime { get; set; }

        /// <summary>
        /// Height of the shape.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Angle the shape should have while displaying.
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// Indicates that the original shape, defined by the software "Ruby", should be redrawn or not. (Currently not used)
        /// </summary>
        public bool Fill { get; set; }

        /// <summary>
        /// Color of fill-color.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Color of border.
        /// </summary>
        public Color BorderColor { get; set; }

        /// <summary>
        /// Color of text.
        /// </summary>
        public Color TextColor { get; set; }

        /// <summary>
        /// Z-order of the shape. 0=not ordered, 1,2... more the higher the value more on the top.
        /// </summary>
        public int ZIndex { get; set; }

        /// <summary>
        /// Displayed test in the shape.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Thickness of border line.
        /// </summary>
        public double Thickness { get; set; }

        /// <summary>
        /// Start-time of the animation, that the shape should be displayed n the chart.
        /// </summary>
        public DateTime AnimationTime { get; set; }

        /// <summary>
        /// End-Time of the animation, which should be used for hiding.
        /// </summary>
        public DateTime AnimationHideTime { get; set; }

        /// <summary>
        /// Factor for animation-speed of shifting.
        /// </summary>
        public double AnimationSpeed { get; set; }

        /// <summary>
        /// Path to a image that should be displayed
        /// </summary>
        public string ImagePath { get; set; }


        /// <summary>
        /// Each member is copied one by one. Any new property has to be added here as well, or
        /// copies will fall back to the constructor defaults. Text and ImagePath are strings, so
        /// the copy and the original share the same references.
        /// </summary>
        public RubyShape Copy()
        {
            return new RubyShape {
                IsEllipse = this.IsEllipse,
                IsImage = this.IsImage,
                IsRectangle = this.IsRectangle,
                IsTable = this.IsTable,
                AnimationTime = this.AnimationTime,
                AnimationHideTime = this.AnimationHideTime,
                AnimationSpeed = this.AnimationSpeed,
                Color = this.Color,
                Width = this.Width,
                Height = this.Height,
                X = this.X,
                Y = this.Y,
                XTime = this.XTime,
                Text = this.Text,
                Fill = this.Fill,
                WidthTime = this.WidthTime,
                Angle = this.Angle,
                BorderColor = this.BorderColor,
                TextColor = this.TextColor,
                Thickness = this.Thickness,
                ZIndex = this.ZIndex,
                ImagePath = this.ImagePath
        };
        }
    }
}
