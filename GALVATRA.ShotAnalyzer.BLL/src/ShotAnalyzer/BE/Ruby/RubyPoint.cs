using System;
using System.Windows.Media;

namespace ShotAnalyzer.BE.Ruby
{
    /// <summary>
    /// Point with x and y value
    /// </summary>
    [Serializable]
    public class RubyPoint
    {

        /// <summary>
        /// The SD bounds start as NaN, the SD times as DateTime.MinValue and the SD colours as
        /// Transparent. These mark an unset deviation, so unless the bounds are set the SD markers
        /// stay invisible.
        /// </summary>
        public RubyPoint()
        {
            YSDPlus = double.NaN;
            YSDMinus = double.NaN;
            XSDPlus = double.NaN;
            XSDMinus = double.NaN;

            XTimeSDPlus = DateTime.MinValue;
            XTimeSDMinus = DateTime.MinValue;

            SDPlusColor = Colors.Transparent;
            SDMinusColor = Colors.Transparent;
        }
        /// <summary>
        /// TIme
        /// </summary>
        public DateTime XTime { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// Plus value of x-axis used for SD
        /// </summary>
        public double XSDPlus { get; set; }

        /// <summary>
        /// Minus value of x-value used for SD
        /// </summary>
        public double XSDMinus { get; set; }

        /// <summary>
        /// Plus value of time at the x-axis
        /// </summary>
        public DateTime XTimeSDPlus { get; set; }

        /// <summary>
        /// Minus value of time at the x-axis
        /// </summary>
        public DateTime XTimeSDMinus { get; set; }

        /// <summary>
        /// Plus value of y-value used for SD calculation
        /// </summary>
        public double YSDPlus { get; set; }

        /// <summary>
        /// Minus value of y-value used for SD calculation
        /// </summary>
        public double YSDMinus { get; set; }

        /// <summary>
        /// Color for display plus SD
        /// </summary>
        public Color SDPlusColor { get; set; }

        /// <summary>
        /// Color for display minus SD
        /// </summary>
        public Color SDMinusColor { get; set; }

        /// <summary>
        /// Indicates that the point is a vertex and hence it should be drawn at the chart area. 
        /// </summary>
        public bool IsVertex { get; set; }

        /// <summary>
        /// If the point is a vertex this parameter defines the color that the vertex should have.
        /// </summary>
        public Color VertexColor { get; set; }

        /// <summary>
        /// Duration of showing animation
        /// </summary>
        public DateTime AnimationTime { get; set; }

        /// <summary>
        /// Member-by-member copy. All the members are value types, so the copy shares no state with
        /// the original.
        /// </summary>
        public RubyPoint Copy()
        {
            return new RubyPoint
            {
                AnimationTime = this.AnimationTime,
                IsVertex = this.IsVertex,
                SDMinusColor = this.SDMinusColor,
                SDPlusColor = this.SDPlusColor,
                VertexColor = this.VertexColor,
                X = this.X,
                Y = this.Y,
                XSDMinus = this.XSDMinus,
                XSDPlus = this.XSDPlus,
                XTime = this.XTime,
                XTimeSDMinus = this.XTimeSDMinus,
                XTimeSDPlus = this.XTimeSDPlus,
                YSDMinus = this.YSDMinus,
                YSDPlus = this.YSDPlus
            };
        }
    }
}
