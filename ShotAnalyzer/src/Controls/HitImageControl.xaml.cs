/*
 * Shows one series of shots on an embedded target view with summary labels: an integer total with
 * a count of values above 10.1, a one-decimal total, elapsed time and the diameter of the smallest
 * circle around all shot holes. The constructor takes target type, calibre and configuration from
 * ProviderFactory and runs InitControl once. Serie is still null at that point, so the labels
 * start at zero. Callers set Serie, StartShotNr, ActualShotNr, Start, End and ElridexSerie, then
 * call Update to recompute. When the preview configuration is active, the layout is compacted,
 * only the last shot is shown and totals are split into groups of ten.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaction logic for HitImageControl.xaml
    /// </summary>
    public partial class HitImageControl : UserControl
    {
        public Target TargetType { get; set; }
        public Kaliber Kaliber { get; set; }
        public Configuration Configuration { get; set; }
        public string Lane { get; set; }
        public int StartShotNr { get; set; }
        public int ActualShotNr { get; set; }
        /// <summary>
        /// Written by InitControl as the series total rounded to one decimal; left unchanged when
        /// the series is empty.
        /// </summary>
        public double TotalCommaValue { get; set; }
        /// <summary>
        /// Written by InitControl only outside preview mode with a non-empty series, and it holds
        /// the doubled enclosing-circle value.
        /// </summary>
        public double RadiusValue { get; set; }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>
        /// Each trace is one shot; its index plus StartShotNr gives its shot number on the target.
        /// </summary>
        public List<ElementTrace> Serie { get; set; }
        /// <summary>
        /// Used only for timing: the first trace of the first group and the last trace of the last
        /// group bound the elapsed time.
        /// </summary>
        public List<List<ElementTrace>> ElridexSerie { get; set; }

        public HitImageControl()
        {
            InitializeComponent();
            TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            // A configuration is loaded only when none is active, and CreateTestCfg is the
            // fallback when loading fails.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null && !ProviderFactory.Instance.ConfigurationProvider.Load()) ProviderFactory.Instance.ConfigurationProvider.CreateTestCfg();
            Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            InitControl();
        }

        private void InitControl()
        {
            Stopwatch measureTime = new Stopwatch();
            measureTime.Start();

            HitTarget.TargetType = TargetType;
            HitTarget.Kaliber = Kaliber;
            HitTarget.Configuration = Configuration;
            HitTarget.IsOnlyTarget = true;
            HitTarget.UseShotNumber = true;

            if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
            {
                // Font scales with control height, e.g. Height 400 gives 18; a result under 6
                // falls back to 14.
                int fontSize = (int)(Height * 0.045);
                if (fontSize < 6) fontSize = 14;
                Titel.FontSize = fontSize;
                Total.FontSize = fontSize;
                Grid.SetRowSpan(Total, 2); // Labels across both rows
                TotalComma.FontSize = fontSize;
                TotalTime.Visibility = Visibility.Collapsed;
                TotalMM.Visibility = Visibility.Collapsed;
                ColumnDefinition def = ValueGrid.ColumnDefinitions.LastOrDefault();
                if (def != null) def.Width = GridLength.Auto;
            }

            HitTarget.AutoZoom = true;
            if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
            {
                HitTarget.ShowOnlyTheLastShot = true;
                HitTarget.ZoomStep = Key.D8;
            }
            else HitTarget.ZoomStep = Key.D4;

            if (Serie != null && Serie.Count > 0)
            {
                HitTarget.StartShotNumber = StartShotNr;
                HitTarget.ActualShotNumber = ActualShotNr;
                HitTarget.IsOnlyTarget = true;
                Dictionary<int, List<ElementTrace>> newList = new Dictionary<int, List<ElementTrace>>();
                // Keys start at StartShotNumber and rise by one per trace, e.g. StartShotNr 11
                // with three traces gives keys 11, 12, 13, each mapping to a single-trace list.
                int i = HitTarget.StartShotNumber;
                foreach (ElementTrace e in Serie)
                {
                    newList.Add(i, new List<ElementTrace>() { e });
                    i++;
                }
                HitTarget.ZoomStep = Key.D8;

                measureTime.Stop();
                measureTime.Reset();
                measureTime.Start();

                HitTarget.ShotElemente = newList;

                measureTime.Stop();
                measureTime.Reset();
                measureTime.Start();

                int TotalInt = 0;
                double Total = 0;
                List<ConvexhullPoint> hullTotal = new List<ConvexhullPoint>();
                double KaliberCalc;

                KaliberCalc = 0;
                int CountMiss = 0;
                double res = 0;

                foreach (ElementTrace et in Serie)
                {
                    // A result from AnlagenShot takes precedence over one computed from the
                    // trace's X/Y, and either is rounded to one decimal. TotalInt sums truncated
                    // values, so 9.8 adds 9 there but 9.8 to Total.
                    res = Math.Round(et.AnlagenShot != null ? et.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new PointF((float)et.X, (float)et.Y), TargetType, Kaliber), 1);
                    // Values above 10.1 are counted in CountMiss and shown after the integer
                    // total, e.g. "95 - 2x".
                    if (res > 10.1) CountMiss++;
                    TotalInt += (int)res;
                    Total += res;

                    // Hull points use the AnlagenShot coordinates when present, matching the
                    // source of the value.
                    double x = et.AnlagenShot != null ? et.AnlagenShot.X : et.X;
                    double y = et.AnlagenShot != null ? et.AnlagenShot.Y : et.Y;

                    if (!ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                    {
                        GetKreisPunkte(new ConvexhullPoint(x, y), ref hullTotal);
                    }
                }

                // Time prefers End minus Start, then last trace minus Start, then first to last
                // trace; trace times come from ElridexSerie when present, else from Serie.
                double Time = 0;
                if (ElridexSerie != null && ElridexSerie.Any())
                {
                    if (Start != DateTime.MinValue)
                    {
                        if (End != DateTime.MinValue) Time = End.Subtract(Start).TotalMilliseconds;
                        else Time = ElridexSerie.Last().Last().Time.Subtract(Start).TotalMilliseconds;
                    }
                    else
                    {
                        Time = ElridexSerie.Last().Last().Time.Subtract(ElridexSerie.First().First().Time).TotalMilliseconds;
                    }
                }
                else if (Start != DateTime.MinValue)
                {
                    if (End != DateTime.MinValue) Time = End.Subtract(Start).TotalMilliseconds;
                    else Time = Serie.Last().Time.Subtract(Start).TotalMilliseconds;
                }
                else
                {
                    Time = Serie.Last().Time.Subtract(Serie.First().Time).TotalMilliseconds;
                }

                // Rounding after summing removes floating-point drift from adding one-decimal
                // values.
                Total = Math.Round(Total, 1);
                TotalCommaValue = Total;
                this.Total.Content = $"{TotalInt.ToString(CultureInfo.InvariantCulture)} - {CountMiss}x";
                string readableFormat = Total.ToString(CultureInfo.InvariantCulture);
                // InvariantCulture keeps "." as separator, and a whole number such as 95 becomes
                // "95.0" so one decimal is always shown.
                if (readableFormat.IndexOf('.') == -1) readableFormat += ".0";
                if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                {
                    TotalComma.Content = $"  {readableFormat.ToString(CultureInfo.InvariantCulture)} ({TotalInt})";
                    StringBuilder result = new StringBuilder();
                    // Count/10+1 groups: 25 shots give three groups (10, 10, 5), and 20 shots also
                    // give three, with the empty third skipped by the Count check below.
                    int i10 = Serie.Count / 10 + 1;
                    for (int i1 = 0; i1 < i10; i1++)
                    {
                        List<ElementTrace> serie10 = Serie.Skip(i1 * 10).Take(10).ToList();
                        int TotalInt10 = 0;
                        double Total10 = 0;
                        foreach (ElementTrace et in serie10)
                        {
                            // Same value rule as the main loop, recomputed per group of ten.
                            res = Math.Round(et.AnlagenShot != null ? et.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new PointF((float)et.X, (float)et.Y), TargetType, Kaliber), 1);
                            TotalInt10 += (int)res;
                            Total10 += res;
                        }
                        if (serie10.Count > 0)
                        {
                            readableFormat = Math.Round(Total10, 1).ToString(CultureInfo.InvariantCulture);
                            if (readableFormat.IndexOf('.') == -1) readableFormat += ".0";
                            if (result.Length == 0)
                            {
                                result.Append(readableFormat);
                            }
                            else
                            {
                                result.Append($"| {readableFormat}");
                            }
                        }
                    }

                    // In preview the integer-total label is replaced by wrapped group sums, e.g.
                    // "48.3| 50.1| 24.0".
                    this.Total.Content = new TextBlock() { Text = result.ToString(), TextWrapping = TextWrapping.Wrap };
                }
                else
                {
                    TotalComma.Content = readableFormat;
                }
                // Milliseconds are added to a midnight base so the span formats as a clock: 754000
                // ms shows as "12:34", and any hour component switches to HH:mm:ss. Only
                // time-of-day parts are shown.
                DateTime dt = new DateTime(1977, 1, 1, 0, 0, 0);
                dt = dt.AddMilliseconds(Time);
                TotalTime.Content = dt.Hour > 0 ? dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : dt.ToString("mm:ss", CultureInfo.InvariantCulture);

                if (!ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                {
                    KaliberCalc = 0.0;
                    ConvexhullPoint hullCenter = new ConvexhullPoint(0, 0);
                    // The provider returns the centre and radius through ref parameters, and the
                    // radius is then doubled, e.g. 12.34 becomes 24.68 and rounds to 24.7.
                    ProviderFactory.Instance.SmallestCircleProvider.Calc(hullTotal, ref hullCenter, ref KaliberCalc);
                    KaliberCalc = Math.Round(KaliberCalc * 2, 1);
                    // RadiusValue receives the doubled value, not the raw radius.
                    RadiusValue = Math.Round(KaliberCalc, 1);
                    readableFormat = KaliberCalc.ToString(CultureInfo.InvariantCulture);
                    if (readableFormat.IndexOf('.') == -1) readableFormat += ".0";
                    TotalMM.Content = $"Ø {readableFormat}mm";
                }
            }
            else
            {
                try
                {
                    // With no series, labels are reset to zero in the same formats used for real
                    // values, and the target gets an empty shot dictionary.
                    if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                    {
                        Total.Content = new TextBlock() { Text = "0.0", TextWrapping = TextWrapping.Wrap };
                        TotalComma.Content = $"0.0 (0)";
                    }
                    else
                    {
                        Total.Content = "0";
                        TotalComma.Content = "0.0";
                    }
                    TotalTime.Content = "00:00";
                    TotalMM.Content = "Ø 0.0mm";
                    HitTarget.ShotElemente = new Dictionary<int, List<ElementTrace>>();
                }
                catch { }
            }
            measureTime.Stop();
        }
        /// <summary>
        /// Appends a ring of points around one shot centre to the shared list, so the enclosing
        /// circle later covers the extent of each hole and not just its centre. The list is never
        /// cleared here, so the rings from all shots accumulate.
        /// </summary>
        private void GetKreisPunkte(ConvexhullPoint p, ref List<ConvexhullPoint> list)
        {
            // Ring radius is getKaliberSize(Kaliber) divided by 20.
            double pin = ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) / 20.0;
            // The angle steps by one degree from 0 toward 2π, adding about 360 points per shot.
            for (double fi = 0; fi < Math.PI * 2; fi += Math.PI / 180)
            {
                ConvexhullPoint kreisPoint = new ConvexhullPoint(pin * Math.Sin(fi), pin * Math.Cos(fi));
                list.Add(new ConvexhullPoint(p.x + kreisPoint.x, p.y + kreisPoint.y));
            }
        }
        public void Update()
        {
            // Recomputes everything from the current properties, so call it after setting Serie
            // and the related timing and numbering properties.
            InitControl();
        }
    }
}
