using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ShotAnalyzer.Utilities;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.BE
{
	/// <summary>
	/// Diese Klasse dient zur Ausgabe von Daten/Funktionen, die von Ruby gesetzt wurden
	/// </summary>
	[Serializable]
	public class RubyOutput
	{
		#region Constructor

		/// <summary>
		/// Defaults give chart number 1, black drawing on white, visible axes and empty lists so
		/// scripts can add at once.
		/// </summary>
		public RubyOutput()
		{
			this.Number = 1;
			this.Lines = new List<RubyLine>();
			this.Shapes = new List<RubyShape>();
			this.ChartColor = Colors.Black;
			this.ChartBackgroundColor = Colors.White;
			this.AxisVisibility = true;
			this.TelNetCommands = new List<string>();
		}

		#endregion

		#region Properties

		public Int32 Number { get; set; }

		/// <summary>
		/// Hintergrundfarbe des ChartMakers
		/// </summary>
		public Color ChartBackgroundColor { get; set; }

		/// <summary>
		/// true -> nutze die Zeitwerte der Ruby-Linie
		/// false -> Nutze die Wertewerte der Ruby-Linie
		/// </summary>
		public Boolean UseTime { get; set; }

		/// <summary>
		/// true -> zeichne die Zielscheibe ein
		/// false -> Zeichne auf einem umdeklarierten ersten ChartMaker
		/// </summary>
		public Boolean DrawTarget { get; set; }

		/// <summary>
		/// true -> Die Achsen des Charts sind im gleichen Verhältnis
		/// false -> Die Achsen des Charts sind unabhängig voneinander 
		/// </summary>
		public Boolean AspectRatioEqual { get; set; }

		/// <summary>
		/// true -> Die Achsen werden in der Grafik angezeigt
		/// false -> Die Achsen werden in der Grafik nicht angezeigt
		/// </summary>
		public Boolean AxisVisibility { get; set; }

		public Boolean UseAnimation { get; set; }

		public Boolean AutoRunAnimation { get; set; }

		public DateTime AnimationTime { get; set; }

		/// <summary>
		/// Diese Farbe wird in der Grafik verwendet
		/// </summary>
		public Color ChartColor { get; set; }

		/// <summary>
		/// Titel der Grafik
		/// </summary>
		public String Title { get; set; }

		/// <summary>
		/// Bezeichnung der X-Achse
		/// </summary>
		public String XAxisCaption { get; set; }

		/// <summary>
		/// Bezeichnung der Y-Achse
		/// </summary>
		public String YAxisCaption { get; set; }

		/// <summary>
		/// Minimaler zeitwert der x-Achse
		/// </summary>
		public Double ChartXAxisMin { get; set; }

		/// <summary>
		/// Maximaler Zeitwert der x-Achse
		/// </summary>
		public Double ChartXAxisMax { get; set; }

		/// <summary>
		/// Steps der x-Achse
		/// </summary>
		public Double ChartXAxisStep { get; set; }

		/// <summary>
		/// Minimaler zeitwert der x-Achse
		/// </summary>
		public DateTime ChartXAxisTimeMin { get; set; }

		/// <summary>
		/// Maximaler Zeitwert der x-Achse
		/// </summary>
		public DateTime ChartXAxisTimeMax { get; set; }

		/// <summary>
		/// Steps der x-Achse
		/// </summary>
		public DateTime ChartXAxisTimeStep { get; set; }

		/// <summary>
		/// Minimaler Zeitwert der Y-Achse
		/// </summary>
		public Double ChartYAxisMin { get; set; }

		/// <summary>
		/// Maximaler Zeitwert der Y-Achse
		/// </summary>
		public Double ChartYAxisMax { get; set; }

		/// <summary>
		/// Steps der Y-Achse
		/// </summary>
		public Double ChartYAxisStep { get; set; }

		/// <summary>
		/// Legt fest, ob das Grid eingeblendet oder ausgeblendet wird
		/// </summary>
		public Boolean DisableGrid { get; set; }

		/// <summary>
		/// Liste mit allen Linien
		/// </summary>
		public List<RubyLine> Lines { get; set; }

		/// <summary>
		/// Liste mit den Formen
		/// </summary>
		public List<RubyShape> Shapes { get; set; }

		/// <summary>
		/// Wenn die Ausführung fehlschlägt sollte hier false gesetzt werden
		/// </summary>
		public Boolean RunOK { get; set; }

		public Int32 TotalMatch { get; set; }

		public Double TotalCommaMatch { get; set; }

		public Int32 TotalSighter { get; set; }

		public Double TotalCommaSighter { get; set; }

		/// <summary>
		/// Liste mit TelNet-Befehlen die während des Ferndienstes ausgeführt werden sollen
		/// </summary>
		public List<String> TelNetCommands { get; set; }

		public Boolean StreamingOn { get; set; }

		public Boolean EnableForceSensors { get; set; }

		#endregion

		/// <summary>
		/// Gives scripts the DateTime zero point, from which time values for axes and animation are
		/// measured.
		/// </summary>
		public DateTime CreateBaseDateTime()
		{
			return new DateTime(1, 1, 1, 0, 0, 0, 0);
		}

		public RubyShape CreateShape()
		{
			return new RubyShape();
		}

		public RubyLine CreateLine()
		{
			return new RubyLine();
		}

		public RubyPoint CreatePoint()
		{
			return new RubyPoint();
		}

		/// <summary>
		/// Red for a value of 10 or more, yellow from 9, blue below, for example 9.4 gives yellow.
		/// </summary>
		public Color GetColorByValue(ElementTrace et)
		{
			Byte a = 255;
			Color result;
			// A shot recorded by the range system keeps its own result; otherwise the value is
			// computed from X and Y with the current target type and calibre.
			if (et.AnlagenShot != null)
			{
				if (et.AnlagenShot.Result >= 10.0)
				{
					result = Color.FromArgb(a, 255, 0, 0);
				}
				else if (et.AnlagenShot.Result >= 9.0)
				{
					result = Color.FromArgb(a, 255, 255, 0);
				}
				else
				{
					result = Color.FromArgb(a, 0, 0, 255);
				}
			}
			else
			{
				double sw = Calc.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y),
					ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
				if (sw >= 10.0)
				{
					result = Color.FromArgb(a, 255, 0, 0);
				}
				else if (sw >= 9.0)
				{
					result = Color.FromArgb(a, 255, 255, 0);
				}
				else
				{
					result = Color.FromArgb(a, 0, 0, 255);
				}
			}
			return result;
		}

		/// <summary>
		/// TelNetCommands, TotalMatch, TotalSighter, ChartColor axis text and the like are set
		/// here, but Shapes start empty in the copy and are not carried over.
		/// </summary>
		public RubyOutput Copy()
		{
			RubyOutput result = new RubyOutput();
			result.AnimationTime = this.AnimationTime;
			result.AspectRatioEqual = this.AspectRatioEqual;
			result.AutoRunAnimation = this.AutoRunAnimation;
			result.AxisVisibility = this.AxisVisibility;
			result.ChartBackgroundColor = this.ChartBackgroundColor;
			result.ChartColor = this.ChartColor;
			result.ChartXAxisMax = this.ChartXAxisMax;
			result.ChartXAxisMin = this.ChartXAxisMin;
			result.ChartXAxisStep = this.ChartXAxisStep;
			result.ChartXAxisTimeMax = this.ChartXAxisTimeMax;
			result.ChartXAxisTimeMin = this.ChartXAxisTimeMin;
			result.ChartXAxisTimeStep = this.ChartXAxisTimeStep;
			result.ChartYAxisMax = this.ChartYAxisMax;
			result.ChartYAxisMin = this.ChartYAxisMin;
			result.ChartYAxisStep = this.ChartYAxisStep;
			result.DisableGrid = this.DisableGrid;
			result.DrawTarget = this.DrawTarget;
			result.EnableForceSensors = this.EnableForceSensors;
			result.RunOK = this.RunOK;
			result.StreamingOn = this.StreamingOn;
			result.Title = this.Title;
			result.TotalCommaMatch = this.TotalCommaMatch;
			result.TotalCommaSighter = this.TotalCommaSighter;
			result.TotalMatch = this.TotalMatch;
			result.TotalSighter = this.TotalSighter;
			result.TelNetCommands = new List<String>(this.TelNetCommands);
			result.UseAnimation = this.UseAnimation;
			result.UseTime = this.UseTime;
			result.XAxisCaption = this.XAxisCaption;
			result.YAxisCaption = this.YAxisCaption;
			result.Number = this.Number;
			// Each line is copied deeply through RubyLine.Copy.
			foreach (RubyLine rl in this.Lines)
			{
				result.Lines.Add(rl.Copy());
			}
			return result;
		}
	}
}
