using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ShotAnalyzer.BE.Ruby
{
    /// <summary>
    /// Output-object to display in a canvas of WPF to display the statistics of a match. This results of
    /// scripts executed from the software "Ruby". It stores information for the chart appearance and the 
    /// points of each line of the chart.
    /// </summary>
    [Serializable]
    public class RubyOutput
    {
        /// <summary>
        /// Starts with empty Lines, Shapes and TelNetCommands lists so that scripts and Copy can
        /// add to them without null checks.
        /// </summary>
        public RubyOutput()
        {
            // Number defaults to 1, and Copy carries it over unchanged.
            Number = 1;

            Lines = new List<RubyLine>();

            Shapes = new List<RubyShape>();

            //Set the default values of chart. 
            ChartColor = Colors.Black;
            ChartBackgroundColor = Colors.White;

            //By standard the axis-labels are visible in the chart.
            AxisVisibility = true;

            //By default there is a value format of four after comma in the axis
            ChartYFormat = "{0:0.0000}";

            //Create list of telnet-commands which should be executed after result displaying
            TelNetCommands = new List<string>();
        }

        public int Number { get; set; }

        /// <summary>
        /// The color of the background of the chart-area.
        /// </summary>
        public Color ChartBackgroundColor { get; set; }

        /// <summary>
        /// This indicates that x-axis displays time.
        /// </summary>
        public bool UseTime { get; set; }
        /// <summary>
        /// TYhis indicates that the target should be drawn around the chart-area.
        /// </summary>
        public bool DrawTarget { get; set; }

        /// <summary>
        /// This indicates that x-axis and y-axis are proportional.
        /// </summary>
        public bool AspectRatioEqual { get; set; }

        /// <summary>
        /// This indicates that x-axis and y-axis are visible.
        /// </summary>
        public bool AxisVisibility { get; set; }

        /// <summary>
        /// This indicates that animation is used at beginning and at the end of the chart.
        /// </summary>
        public bool UseAnimation { get; set; }

        /// <summary>
        /// Duration of startup-animation.
        /// </summary>
        public DateTime AnimationTime { get; set; }

        ////The color of chart-lines
        public Color ChartColor { get; set; }

        /// <summary>
        /// Title of the chart
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Caption of x-axis
        /// </summary>
        public string XAxisCaption { get; set; }

        /// <summary>
        /// Caption of y-axis
        /// </summary>
        public string YAxisCaption { get; set; }

        /// <summary>
        /// Minimum value of x-axis
        /// </summary>
        public double ChartXAxisMin { get; set; }

        /// <summary>
        /// Maximum value of x-axis
        /// </summary>
        public double ChartXAxisMax { get; set; }

        /// <summary>
        /// Step-value of x-axis (increase the min-value)
        /// </summary>
        public double ChartXAxisStep { get; set; }

        /// <summary>
        /// Minimum value of time at x-axis
        /// </summary>
        public DateTime ChartXAxisTimeMin { get; set; }

        /// <summary>
        /// Maximum value of time at the x-axis
        /// </summary>
        public DateTime ChartXAxisTimeMax { get; set; }

        /// <summary>
        /// Step-value of time at the x-axix.
        /// </summary>
        public DateTime ChartXAxisTimeStep { get; set; }

        /// <summary>
        /// Date at which the timescale of x-axis should start.
        /// </summary>
        public DateTime ZeroTime { get; set; }

        /// <summary>
        /// This indicates that the labels of x-axis should be set in an inverted manner
        /// </summary>
        public bool InvertXAxisLabels { get; set; }


        /// <summary>
        /// Minimum value of y-axis
        /// </summary>
        public double ChartYAxisMin { get; set; }

        /// <summary>
        /// Maximum value of y-axis
        /// </summary>
        public double ChartYAxisMax { get; set; }
            
        /// <summary>
        /// Step-value of y-axis
        /// </summary>
        public double ChartYAxisStep { get; set; }

        /// <summary>
        /// Format-string y-axis
        /// </summary>
        public string ChartYFormat { get; set; }

        //Definition of chart area in the whole view area.

        /// <summary>
        /// Row of the grid where the chart should be positioned.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Row-Span of the grid where the chart should be positioned.
        /// </summary>
        public int RowSpan { get; set; }

        /// <summary>
        /// Column of the grid where the chart should be positioned.
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Column-Span of the grid where the chart should be positioned.
        /// </summary>
        public int ColumnSpan { get; set; }

        /// <summary>
        /// This indicates if the grid under the chart should be displayed or not.
        /// </summary>
        public bool DisableGrid { get; set; }


        /// <summary>
        /// This indicates that the execution of the script is without errors. 
        /// </summary>
        public bool RunOK { get; set; }


        /// <summary>
        /// Lines of charts, each line defines a group of points
        /// </summary>
        public List<RubyLine> Lines { get; set; }

        /// <summary>
        /// Shapes like ellipse or rectangle
        /// </summary>
        public List<RubyShape> Shapes { get; set; }

        /// <summary>
        /// Integer-value that must be displayed
        /// </summary>
        public int TotalMatch { get; set; }

        /// <summary>
        /// Double-value that must be displayed
        /// </summary>
        public double TotalCommaMatch { get; set; }

        /// <summary>
        /// Integer-value that must be displayed
        /// </summary>
        public int TotalSighter { get; set; }

        /// <summary>
        /// Double-value that must be displayed
        /// </summary>
        public double TotalCommaSighter { get; set; }

        /// <summary>
        /// List of telnet-commands
        /// </summary>
        public List<string> TelNetCommands { get; set; }

        /// <summary>
        /// This indicates that streaming data are coming from telnet-connection.
        /// </summary>
        public bool StreamingOn { get; set; }

        /// <summary>
        /// This indicates that the force-sensors are on
        /// </summary>
        public bool EnableForceSensors { get; set; }

        /// <summary>
        /// Returns DateTime.MinValue (year 1, midnight), so a script can build time values as
        /// offsets from a shared zero.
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

        public List<double> CreateDoubleList()
        {
            return new List<double>();
        }

        /// <summary>
        /// Sample standard deviation, dividing by n - 1. For 1, 2 and 3 the mean is 2, the squared
        /// deviations add up to 2, and 2 / 2 = 1 gives a result of 1. An empty input returns 0.
        /// </summary>
        public double CalculateStdDev(IEnumerable<double> values)
        {
            double ret = 0;

            // Materialises the sequence once so that Any, Average, Sum and Count do not enumerate
            // a lazy source several times.
            IList<double> listvalues = values as IList<double> ?? values.ToList(); ;

            if (listvalues.Any())
            {
                double avg = listvalues.Average();
                // With exactly one value both the sum and the divisor are zero, so 0 / 0 gives NaN
                // rather than 0.
                ret = Math.Sqrt(listvalues.Sum(d => Math.Pow(d - avg, 2)) / (listvalues.Count()  - 1));
            }

            //Return standard deviation.
            return ret;
        }

        public List<RubyLine> CreateLineList()
        {
            return new List<RubyLine>();
        }

        public Dictionary<int, List<RubyLine>> CreateLineDictionary()
        {
            return new Dictionary<int, List<RubyLine>>();
        }

        public RubyPoint CreatePoint()
        {
            return new RubyPoint();
        }

        public List<RubyPoint> CreatePointList()
        {
            return new List<RubyPoint>();
        }

        public Color GetColor(byte alpha,byte r, byte g, byte b)
        {
            return Color.FromArgb(alpha, r, g, b);
        }

        /// <summary>
        /// Thresholds run from the top down: 10 and above is red, 9 up to but not including 10 is
        /// yellow, and anything lower, including NaN, is blue.
        /// </summary>
        public Color GetColorByValue(double result)
        {
            byte alpha = 255;
            Color color;
            if (result >= 10) { color = Color.FromArgb(alpha, 255, 0, 0); }
            else if (result >= 9) { color = Color.FromArgb(alpha, 255, 255, 0); }
            else { color = Color.FromArgb(alpha, 0, 0, 255); }

            return color;
        }

        /// <summary>
        /// The copy has its own lists. Lines and shapes are copied one by one through their own
        /// Copy methods.
        /// </summary>
        public RubyOutput Copy()
        {
            //Copy all header informations.
            var ret = new RubyOutput
            {
                AnimationTime = this.AnimationTime,
                AspectRatioEqual = this.AspectRatioEqual,
                AxisVisibility = this.AxisVisibility,
                ChartBackgroundColor = this.ChartBackgroundColor,
                ChartColor = this.ChartColor,
                ChartXAxisMax = this.ChartXAxisMax,
                ChartXAxisMin = this.ChartXAxisMin,
                ChartXAxisStep = this.ChartXAxisStep,
                ChartXAxisTimeMax = this.ChartXAxisTimeMax,
                ChartXAxisTimeMin = this.ChartXAxisTimeMin,
                ChartXAxisTimeStep = this.ChartXAxisTimeStep,
                ChartYAxisMax = this.ChartYAxisMax,
                ChartYAxisMin = this.ChartYAxisMin,
                ChartYAxisStep = this.ChartYAxisStep,
                DisableGrid = this.DisableGrid,
                DrawTarget = this.DrawTarget,
                EnableForceSensors = this.EnableForceSensors,
                RunOK = this.RunOK,
                StreamingOn = this.StreamingOn,
                Title = this.Title,
                TotalCommaMatch = this.TotalCommaMatch,
                TotalCommaSighter = this.TotalCommaSighter,
                TotalMatch = this.TotalMatch,
                TotalSighter = this.TotalSighter,
                TelNetCommands = new List<string>(this.TelNetCommands),
                UseAnimation = this.UseAnimation,
                UseTime = this.UseTime,
                XAxisCaption = this.XAxisCaption,
                YAxisCaption = this.YAxisCaption,
                Number = this.Number,
                Row = this.Row,
                RowSpan = this.RowSpan,
                Column = this.Column,
                ColumnSpan = this.ColumnSpan,
                ChartYFormat = this.ChartYFormat,
                ZeroTime = this.ZeroTime,
                InvertXAxisLabels = this.InvertXAxisLabels
            };

            //Now copy the lines
            foreach (var line in this.Lines.ToArray())
            {
                // Iterating over a ToArray snapshot means the source list is not enumerated
                // directly while the copy is being built.
                ret.Lines.Add(line.Copy());
            }

            foreach (var shape in this.Shapes.ToArray())
            {
                ret.Shapes.Add(shape.Copy());
            }

            return ret;

        }

    }
}
