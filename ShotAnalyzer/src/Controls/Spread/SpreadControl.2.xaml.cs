/*
 * Assigns a colour to each distinct shot value, then hands the shots and colours to the bar and
 * trend reports. Values at or above a midpoint get shades of green, starting from bright green for
 * the highest. Values below it get darkening orange shades. InitControl uses TargetType and
 * Kaliber, so both must be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.Controls.Spread
{
    /// <summary>
    /// Interaction logic for SpreadControl.xaml
    /// </summary>
    public partial class SpreadControl
    {
        public Target TargetType { get; set; }
        public Kaliber Kaliber { get; set; }
        public Dictionary<double, SolidColorBrush> Colors { get; set; }
        public bool IsMatch { get; set; }

        public SpreadControl()
        {
            InitializeComponent();
            IsMatch = false;
        }

        public void InitControl(List<ElementTrace> shots, List<List<ElementTrace>> elridexShots)
        {
            // The value-to-count table is built the same way as the bar chart's.
            var mDataChart = new Dictionary<double, double>();

            if (shots != null)
            {
                foreach (var elementTrace in shots)
                {
                    var value = (elementTrace.AnlagenShot != null) ? elementTrace.AnlagenShot.Result : Calc.getSchusswert(new System.Drawing.PointF((float)elementTrace.X, (float)elementTrace.Y), TargetType, Kaliber);

                    if (!(mDataChart).ContainsKey(value))
                    {
                        (mDataChart).Add(value, 1);
                    }
                    else
                    {
                        (mDataChart)[value]++;
                    }
                }
            }

            // With no shots, these defaults still produce a midpoint, but no colours are added.
            var min = 10.0;
            var max = 10.9;

            if (mDataChart.Count > 0)
            {
                var minObj = mDataChart.OrderBy(n => n.Key).FirstOrDefault();
                min = minObj.Key;

                var maxObj = mDataChart.OrderByDescending(n => n.Key).FirstOrDefault();
                max = maxObj.Key;
            }

            // The midpoint is capped at 10.1; for values from 9.1 to 10.5 it is round(9.8, 1) =
            // 9.8.
            var middle = Math.Round((max + min) / 2, 1);

            if (middle > 10.1)
            {
                middle = 10.1;
            }

            var tmpColorFactor = 0;

            var lower10Count = mDataChart.Count(n => n.Key < middle);
            if (lower10Count < 1)
            {
                lower10Count = 1;
            }

            // Integer division spreads the shades over 128 steps; 3 upper values give a step of
            // 42. Because the product stays at or below 128, the byte casts never go negative.
            var lowerFactor = 128 / lower10Count;

            var greater10Count = mDataChart.Count(n => n.Key >= middle);
            if (greater10Count < 1)
            {
                greater10Count = 1;
            }

            var greaterFactor = 128 / greater10Count;

            Colors = new Dictionary<double, SolidColorBrush>();

            var firstIn10Done = false;

            foreach (var value in mDataChart.OrderByDescending(n => n.Key))
            {
                SolidColorBrush color;

                if (value.Key >= middle)
                {
                    // Descending values get green 255, 213 and 171 for steps of 42.
                    color = new SolidColorBrush(Color.FromArgb(255, 0, (byte)(255 - (tmpColorFactor * greaterFactor)), 0));
                }
                else
                {
                    // The counter restarts at 1 for the first value below the midpoint, so the
                    // orange shades start darker than full orange.
                    if (!firstIn10Done)
                    {
                        firstIn10Done = true;
                        // Start Orange Value
                        tmpColorFactor = 1;
                    }

                    // Red and green fall by the same step, so a single lower value with step 128
                    // becomes red 127, green 68.
                    color = new SolidColorBrush(Color.FromArgb(255, (byte)(255 - (tmpColorFactor * lowerFactor)), (byte)(196 - (tmpColorFactor * lowerFactor)), 0));
                }

                Colors.Add(value.Key, color);
                tmpColorFactor++;
            }

            // Both reports receive the same colour table, so a given value has the same colour in
            // each.
            BarReport.InitControl(shots, TargetType, Kaliber, Colors, elridexShots);
            TrendReport.InitControl(shots, TargetType, Kaliber, Colors);
        }
    }
}
