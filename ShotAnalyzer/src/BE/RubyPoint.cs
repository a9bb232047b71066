using System;
using System.Windows.Media;

namespace ShotAnalyzer.BE
{
  /// <summary>
  /// Enthält alle Informationen zu Punkt auf der RubyGrafik
  /// </summary>
  [Serializable]
  public class RubyPoint
  {
    #region Constructor

    /// <summary>
    /// Standard-Konstruktor
    /// </summary>
    public RubyPoint()
    {
      // NaN and DateTime.MinValue mark that no standard deviation was set, and the transparent
      // colours keep such bands invisible.
      this.YSDPlus = double.NaN;
      this.YSDMinus = double.NaN;
      this.XSDPlus = double.NaN;
      this.XSDMinus = double.NaN;
      this.XTimeSDPlus = DateTime.MinValue;
      this.XTimeSDMinus = DateTime.MinValue;
      this.SDPlusColor = Colors.Transparent;
      this.SDMinusColor = Colors.Transparent;
    }

    #endregion Constructor

    #region Properties
    
    /// <summary>
    /// Zeitpunkt des Punktes
    /// </summary>
    public DateTime XTime { get; set; }

    /// <summary>
    /// X-Wert des Punktes
    /// </summary>
    public double X { get; set; }

    /// <summary>
    /// Y-Wert des Punktes
    /// </summary>
    public double Y { get; set; }

    /// <summary>
    /// Standardabweichung der X-Werte
    /// </summary>
    public double XSDPlus { get; set; }

    /// <summary>
    /// Standardabweichung minus der X-Werte
    /// </summary>
    public double XSDMinus { get; set; }

    /// <summary>
    /// Standardabweichung Plus der XTime-Werte
    /// </summary>
    public DateTime XTimeSDPlus { get; set; }

    /// <summary>
    /// Standardabweichung minus der XTime-Werte
    /// </summary>
    public DateTime XTimeSDMinus { get; set; }

    /// <summary>
    /// Standardabweichung der Y-Werte
    /// </summary>
    public double YSDPlus { get; set; }

    /// <summary>
    /// Standardabweichung minus der Y-Werte
    /// </summary>
    public double YSDMinus { get; set; }

    /// <summary>
    /// Farbe+ der Standardabweichung
    /// </summary>
    public Color SDPlusColor { get; set; }

    /// <summary>
    /// Farbe- der Standardabweichung
    /// </summary>
    public Color SDMinusColor { get; set; }

    /// <summary>
    /// Gibt an, ob der Punkt ein Eckpunkt ist oder nicht
    /// </summary>
    public Boolean IsVertex { get; set; }

    /// <summary>
    /// Farbe des Eckpunkt-Symbols 
    /// </summary>
    public Color VertexColor { get; set; }

		public DateTime AnimationTime { get; set; }

		#endregion Properties

		/// <summary>
		/// All listed values are copied field by field; the result shares nothing with this point.
		/// </summary>
		public RubyPoint Copy()
		{
			return new RubyPoint()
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
				YSDPlus = this.YSDPlus,
			};
		}
  }
}
