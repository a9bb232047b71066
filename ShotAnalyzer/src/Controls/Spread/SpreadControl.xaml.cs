/*
 * Scores the given shots, assigns each distinct value a colour, and passes the shots and colours
 * to the bar chart and trend controls. Values are split at a middle point: those at or above it
 * get green shades, and those below get orange shades. Both sides darken as the value falls. The
 * map is rebuilt on every call and exposed through Colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.Spread
{
    /// <summary>
    /// Interaction logic for SpreadControl.xaml
    /// </summary>
    public partial class SpreadControl
    {
        public Target TargetType { get; set; }

        public Kaliber Kaliber { get; set; }

        /// <summary>
        /// Rebuilt by each InitControl call, with keys added from the highest value to the lowest.
        /// </summary>
        public Dictionary<double, SolidColorBrush> Colors { get; set; }

        public bool IsMatch { get; set; }

        public SpreadControl()
        {
            InitializeComponent();
            IsMatch = false;
        }

        public void InitControl(List<ElementTrace> shots,  List<List<ElementTrace>> elridexShots)
        {
            var dic = new Dictionary<double, double>();
            if (shots != null)
            {
                foreach (ElementTrace item in shots)
                {
                    // Uses the same scoring as the bar chart, so TargetType and Kaliber must be
                    // set before calling when shots lack a stored result.
                    double value = item.AnlagenShot != null ? item.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)(item.X), (float)(item.Y)), TargetType, Kaliber);
                    if (!dic.ContainsKey(value))
                    {
                        dic.Add(value, 1);
                    }
                    else
                    {
                        dic[value]++;
                    }
                }
            }

            var minShot = 10d;
            var maxShot = 10.9d;
            if (dic.Count>0)
            {
                minShot = dic.OrderBy(n => n.Key).FirstOrDefault().Key;
                maxShot = dic.OrderByDescending(n => n.Key).FirstOrDefault().Key;
            }

            // The split point is the midpoint of the lowest and highest value rounded to one
            // decimal and capped at 10.1; for example, 9.1 and 10.9 give 10.0.
            var middle = Math.Round((maxShot+minShot)/2,1);
            if(middle>10.1)
            {
                middle = 10.1;
            }
            int colorIndex = 0;
            int countMin = dic.Count(n => n.Key < middle);
            if (countMin < 1) countMin = 1;
            // Dividing 128 among each group keeps green at 128 or above on the upper side, and red
            // at 127 or above and green at 68 or above on the lower side, so the byte casts cannot
            // wrap.
            int minFarbe = 128 / countMin;
            int countMax = dic.Count(n => n.Key >= middle);
            if (countMax < 1) countMax = 1;
            int maxFarbe = 128 / countMax;

            Colors = new Dictionary<double, SolidColorBrush>();

            var tenPossible = false;
            // Highest value first, so index 0 is the brightest green; for example, three values at
            // or above the middle get a step of 42, giving green 255, 213 and 171.
            foreach (var data in dic.OrderByDescending(n => n.Key))
            {
                SolidColorBrush value;
                if (data.Key >= middle)
                {
                    value = new SolidColorBrush(Color.FromArgb(255,0,(byte)(255-(colorIndex*maxFarbe)),0));
                }
                else
                {
                    if(!tenPossible)
                    {
                        tenPossible = true;
                        // The first value below the middle restarts the index at 1, so that side
                        // begins one step darker than red 255, green 196.
                        colorIndex = 1;
                    }
                    value = new SolidColorBrush(Color.FromArgb(255, (byte)(255 - (colorIndex * minFarbe)), (byte)((196) - (colorIndex * minFarbe)), 0));
                }
                
                Colors.Add(data.Key, value);
                colorIndex++;
            }

            // Both reports receive the same map, so their colours match.
            BarReport.InitControl(shots, TargetType, Kaliber, Colors, elridexShots);

            TrendReport.InitControl(shots, TargetType, Kaliber, Colors, elridexShots);
        }
    }
}
