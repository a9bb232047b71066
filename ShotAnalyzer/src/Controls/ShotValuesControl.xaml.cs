/*
 * Draws a histogram of shot values on GraphPanel. The values are sorted into ten equal-width bins
 * between the lowest value and the highest value, which is capped at 10.9. The bin that holds the
 * current shot is filled red and the others light green, with the minimum and maximum written
 * under the baseline. Draw stores its inputs, and the size handler redraws from them. When no
 * values have been stored, the size handler draws random sample data around 9.8–10.7.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// One histogram bin: its value range, the number of shots in it, and whether the current shot
    /// falls into it.
    /// </summary>
    internal class ElridexBin
    {
        internal double LowerLimit { get; set; }
        internal double UpperLimit { get; set; }
        internal int Count {get;set;}
        internal bool CurrentShotBin { get; set; }
    }

    /// <summary>
    /// Interaction logic for ShotValuesControl.xaml
    /// </summary>
    public partial class ShotValuesControl : UserControl
    {
        private const int BinNumber = 10;

        public ShotValuesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Produces between 0 and 11 copies of each value from 9.8 to 10.7 in steps of 0.1.
        /// Rounding each step stops floating-point drift from adding or skipping a value near 10.8.
        /// </summary>
        private List<double> BuildMock()
        {
            var lst = new List<double>();
            var r = new System.Random();
            var c = r.Next(12);
            for (double i = 9.8; i < 10.8;i = System.Math.Round(i + 0.1,1))
            {
                for (var j = 0; j < c;j++)
                {
                    lst.Add(System.Math.Round(i, 1));
                }
                c = r.Next(12);
            }
            return lst;
        }

        private List<double> ShotValues { get; set; }
        private double CurrentShotValue { get; set; }

        /// <summary>
        /// Stores the values first, so a later resize can redraw even if this call returns early
        /// because there is no size yet or no values.
        /// </summary>
        public void Draw(List<double> shotValues, double currentShotValue)
        {
            ShotValues = shotValues;
            CurrentShotValue = currentShotValue;

            this.GraphPanel.CacheMode = new BitmapCache();
            this.GraphPanel.Children.Clear();

            var width = (int)(GraphPanel.ActualWidth == 0 ? GraphPanel.Width : GraphPanel.ActualWidth);
            var height = (int)(GraphPanel.ActualHeight == 0 ? GraphPanel.Height : GraphPanel.ActualHeight);
            if (width <= 0 || height <= 0)
                return;

            if (ShotValues.Count == 0)
                return;

            ElridexBin[] _scattbins = new ElridexBin[BinNumber];
            double minValue = shotValues.Min();
            double maxValue = shotValues.Max();
            // Capping the top at 10.9 keeps the bin range and the maximum label from going above
            // 10.9.
            if (maxValue > 10.9) maxValue = 10.9;
            // For example, min 9.8 and max 10.7 give a bin width of 0.09. If all values are equal
            // the width is 0, so every upper limit equals the minimum.
            double binWidth = (maxValue - minValue)/BinNumber;

            var currentBinSet = false;
            for (int i = 0; i < BinNumber; i++)
            {
                _scattbins[i] = new ElridexBin() { LowerLimit = minValue + binWidth * i, UpperLimit = minValue + binWidth * (i + 1) };
                // The current shot goes to the first bin whose upper limit is above it. A value at
                // or above the top limit falls through to the last bin.
                if (!currentBinSet && currentShotValue < minValue + binWidth * (i + 1))
                {
                    _scattbins[i].CurrentShotBin = true;
                    currentBinSet = true;
                }            
            }
            if (!currentBinSet)
            {
                _scattbins.Last().CurrentShotBin = true;
            }

            foreach (var shotValue in shotValues)
            {
                var i = 0;
                for (; i < BinNumber; i++)
                {
                    if (shotValue < _scattbins[i].UpperLimit) break;
                }
                // A value that is not below any upper limit, such as the maximum itself or a value
                // above 10.9, is counted in the last bin.
                if (i > 9) i = 9;
                _scattbins[i].Count++;
            }

            // The bottom 30% of the height is kept for the labels. The baseline sits at height -
            // fontSize, with 5 px margins on each side.
            double fontSize = height / 10.0 * 3;
            double upperMargin = fontSize - 5;
            var baseLine = new Polyline();
            double x = 5;
            double y = height - fontSize;
            baseLine.Points.Add(new  Point(x,y));
            x = width -5;
            baseLine.Points.Add(new Point(x,y));
            baseLine.Stroke = new SolidColorBrush(Colors.White);
            baseLine.StrokeThickness = 1;
            baseLine.StrokeEndLineCap = PenLineCap.Round;
            baseLine.StrokeStartLineCap = PenLineCap.Round;
            baseLine.StrokeLineJoin = PenLineJoin.Round;
            this.GraphPanel.Children.Add(baseLine);

            var pl = new Polyline();
            int xpos = 0;
            double binSize = (width - 10.0)/_scattbins.Length;
            // The fullest bin reaches the top of the drawing area less 5 px. The other bins scale
            // in proportion to it.
            double gainFactor = (height - fontSize - 5)/_scattbins.Max(n => n.Count); 
            foreach (var item in _scattbins)
            {
                x = 5 + xpos * binSize;
                y = height - fontSize - item.Count*gainFactor;
                pl.Points.Add(new Point(x, y));
                // Each bar is drawn as a closed five-point polyline around its rectangle, so it
                // can take both a fill and an outline.
                Polyline tmp = new Polyline();
                x = 5 + xpos * binSize;
                y = height - fontSize;
                tmp.Points.Add(new Point(x, y));
                x = 5 + xpos * binSize;
                y = height - fontSize - item.Count*gainFactor;
                tmp.Points.Add(new Point(x, y));
                x = 5 + (xpos + 1) * binSize;
                tmp.Points.Add(new Point(x, y));
                x = 5 + (xpos + 1) * binSize;
                y = height - fontSize;
                tmp.Points.Add(new Point(x, y));
                x = 5 + xpos * binSize;
                y = height - fontSize;
                tmp.Points.Add(new Point(x, y));
                tmp.Stroke = new SolidColorBrush(Colors.White);
                if (!item.CurrentShotBin)
                    tmp.Fill = new SolidColorBrush(Colors.LightGreen);
                else
                    tmp.Fill = new SolidColorBrush(Colors.Red);
                tmp.StrokeThickness = 1;
                tmp.StrokeEndLineCap = PenLineCap.Round;
                tmp.StrokeStartLineCap = PenLineCap.Round;
                tmp.StrokeLineJoin = PenLineJoin.Round;
                this.GraphPanel.Children.Add(tmp);
                xpos++;
            }

            pl.Stroke = new SolidColorBrush(Colors.Black);
            pl.StrokeThickness = 1;
            pl.StrokeEndLineCap = PenLineCap.Round;
            pl.StrokeStartLineCap = PenLineCap.Round;
            pl.StrokeLineJoin = PenLineJoin.Round;
            var targetTextColor = Brushes.White;
            {
                var label = new Label();
                FormattedText formattedText = new FormattedText(maxValue.ToString("0.0"),
                                                                System.Globalization.CultureInfo.CurrentCulture,
                                                                FlowDirection.LeftToRight,
                                                                new Typeface(label.FontFamily.FamilyNames.First().Value),
                                                                upperMargin,
                                                                targetTextColor);
                
                // The minimum label is placed at the left edge. The maximum label is right-aligned
                // by using the measured width of its text.
                label = new Label() { Content = minValue.ToString("0.0"), FontSize = upperMargin, Foreground = targetTextColor, Name="MinShotValue",Padding = new Thickness(0), Margin = new Thickness(0), HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Top };
                label.SetValue(Canvas.LeftProperty, (double) 5);
                label.SetValue(Canvas.TopProperty, height - fontSize);
                this.GraphPanel.Children.Add(label);

                label = new Label() { Content = maxValue.ToString("0.0"), FontSize = upperMargin, Foreground = targetTextColor, Name="MaxShotValue",Padding = new Thickness(0), Margin = new Thickness(0), HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Top };
                label.SetValue(Canvas.LeftProperty, width -5- formattedText.Width);
                label.SetValue(Canvas.TopProperty, height - fontSize);
                this.GraphPanel.Children.Add(label);
            }
        }

        /// <summary>
        /// Redraws to fit the new size, using the stored values or, if there are none yet, sample
        /// data with the current shot at 10.4.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ShotValues != null)
            {
                this.Draw(this.ShotValues, CurrentShotValue);
            }
            else
            {
                this.Draw(this.BuildMock(), 10.4);
            }
        }
    }
}
