/*
 * Fills a hit-image panel with a target view and summary figures for a series of shots. The
 * constructor takes target type, calibre and configuration from the provider factory singleton,
 * then InitControl pushes them to the HitTarget child and fills the total, decimal-total, time and
 * circle-diameter labels from Serie. Callers set Serie, StartShotNr, ActualShotNr and optionally
 * ElridexSerie, then call Update, which reruns InitControl. When the preview configuration is
 * active, the layout changes: scaled fonts, hidden time and diameter labels, totals per block of
 * ten shots, only the last shot shown, and a different zoom step.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Utilities;
using Point = ShotAnalyzer.Utilities.Point;
using PointF = System.Drawing.PointF;

#endregion

namespace ShotAnalyzer.Controls
{
    public partial class HitImageControl
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the type of the target.
        /// </summary>
        /// <value>The type of the target.</value>
        public Target TargetType { get; set; }

        /// <summary>
        /// Gets or sets the kaliber.
        /// </summary>
        /// <value>The kaliber.</value>
        public Kaliber Kaliber { get; set; }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public Configuration Configuration { get; set; }

        /// <summary>
        /// Gets or sets the lane.
        /// </summary>
        /// <value>The lane.</value>
        public string Lane { get; set; }

        /// <summary>
        /// Gets or sets the start shot nr.
        /// </summary>
        /// <value>The start shot nr.</value>
        public int StartShotNr { get; set; }

        /// <summary>
        /// Gets or sets the actual shot nr.
        /// </summary>
        /// <value>The actual shot nr.</value>
        public int ActualShotNr { get; set; }

        /// <summary>
        /// Gets or sets the total comma value.
        /// </summary>
        /// <value>The total comma value.</value>
        public double TotalCommaValue { get; set; }

        /// <summary>
        /// Gets or sets the Radiuse value.
        /// </summary>
        /// <value>The Radiuse value.</value>
        public double RadiusValue { get; set; }

        /// <summary>
        /// Gets or sets the serie.
        /// </summary>
        /// <value>The serie.</value>
        public List<ElementTrace> Serie { get; set; }

        /// <summary>
        /// Gets or sets the serie.
        /// </summary>
        /// <value>The serie.</value>
        public List<List<ElementTrace>> ElridexSerie { get; set; }
        #endregion Public Properties

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="HitImageControl"/> class.
        /// </summary>
        public HitImageControl()
        {
            InitializeComponent();

            TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;

            // A test configuration is created only when no configuration is loaded yet and loading
            // from storage also fails.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null &&
                !ProviderFactory.Instance.ConfigurationProvider.Load())
            {
                ProviderFactory.Instance.ConfigurationProvider.CreateTestCfg();
            }
            Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

            // Serie is still null here, so this first call takes the empty branch and shows zero
            // placeholders. Real figures appear only after Update.
            InitControl();
        }

        #endregion Initialization

        #region Private Methods
        
        /// <summary>
        /// Initializes the control.
        /// </summary>
        private void InitControl()
        {
            HitTarget.TargetType = TargetType;
            HitTarget.Kaliber = Kaliber;
            HitTarget.Configuration = Configuration;
            HitTarget.IsOnlyTarget = true;
            HitTarget.UseShotNumber = true;
            if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
            {
                // The font is 4.5% of the control height. For example, Height 400 gives 18, while
                // Height 100 gives 4, which falls back to 14.
                int fontSize = (int)(Height * 0.045);
                if (fontSize < 6)
                {
                    fontSize = 14;
                }

                Titel.FontSize = fontSize;
                Total.FontSize = fontSize;
                // In preview, Total spans two grid rows, and the time and diameter labels below
                // are collapsed.
                Grid.SetRowSpan(Total, 2);
                TotalComma.FontSize = fontSize;

                TotalTime.Visibility = Visibility.Collapsed;
                TotalMM.Visibility = Visibility.Collapsed;

                // The last column of ValueGrid is sized to its content so the enlarged preview
                // text fits.
                var widthColumn = ValueGrid.ColumnDefinitions.LastOrDefault();
                if (widthColumn != null)
                {
                    widthColumn.Width = GridLength.Auto;
                }
            }

            if (Serie != null && Serie.Count > 0)
            {
                HitTarget.StartShotNumber = StartShotNr;
                HitTarget.ActualShotNumber = ActualShotNr;

                // Keys run consecutively from StartShotNumber, one list per shot. For example,
                // StartShotNr 5 with three shots gives keys 5, 6 and 7.
                var shotElemente = new Dictionary<int, List<ElementTrace>>();
                int shotNumber = HitTarget.StartShotNumber;
                foreach (var einzelschuss in Serie)
                {
                    shotElemente.Add(shotNumber, new List<ElementTrace> { einzelschuss });
                    shotNumber++;
                }
                HitTarget.ShotElemente = shotElemente;

                // schussWert adds the integer part of each rounded result, totalValue adds the
                // decimal result, and aso counts results above 10.1.
                int schussWert = 0;
                
                int aso = 0;

                var totalValue = 0.0;

                double lon, lot;

                var kreisPunkte = new List<Point>();

                foreach (var elementTrace in Serie)
                {
                    // The value comes from AnlagenShot when present; otherwise it is computed from
                    // the trace position. Either way it is rounded to one decimal, so 10.46
                    // becomes 10.5.
                    var result = Math.Round(elementTrace.AnlagenShot != null
                                                ? elementTrace.AnlagenShot.Result
                                                : Calc.getSchusswert(
                                                    new PointF((float)elementTrace.X, (float)elementTrace.Y),
                                                    TargetType, Kaliber),
                                            1);
                    // 10.2 is counted here, but 10.1 is not.
                    if (result > 10.1)
                    {
                        aso++;
                    }

                    schussWert += (int)result;
                    totalValue += result;

                    // Circle points use the AnlagenShot position when present, matching the source
                    // of the result value.
                    lon = elementTrace.AnlagenShot != null ? elementTrace.AnlagenShot.X : elementTrace.X;
                    lot = elementTrace.AnlagenShot != null ? elementTrace.AnlagenShot.Y : elementTrace.Y;

                    // nicht bei Preview
                    if (!ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                    {
                        // Outside preview, each shot adds a ring of points around its position for
                        // the smallest-circle calculation.
                        GetKreisPunkte(new Point(lon, lot), ref kreisPunkte);
                    }
                }

                double totalMillieSeconds;

                // With ElridexSerie, the duration runs from the first element of its first list to
                // the last element of its last list. Otherwise it runs from the first to the last
                // entry of Serie.
                if (ElridexSerie != null && ElridexSerie.Any())
                {
                    var endTime = ElridexSerie.Last().Last().Time;
                    var diff = endTime.Subtract(ElridexSerie.First().First().Time);
                    totalMillieSeconds = diff.TotalMilliseconds;
                }
                else
                {
                    var endTime = Serie.Last().Time;
                    var diff = endTime.Subtract(Serie.First().Time);
                    totalMillieSeconds = diff.TotalMilliseconds;
                }

                // Rounding removes floating-point drift from the sum. For example, 10.1 + 10.2
                // adds up to 20.299999999999997 and rounds to 20.3.
                totalValue = Math.Round(totalValue, 1);

                TotalCommaValue = totalValue;

                // Results 10.5, 9.8 and 10.2 give 10 + 9 + 10 = 29 with two results above 10.1, so
                // the label reads "29 - 2x".
                Total.Content = schussWert.ToString(CultureInfo.InvariantCulture) + " - " + aso + "x";

                // Invariant culture guarantees '.' as the decimal separator, so a missing '.'
                // means a whole number, and 30 becomes "30.0".
                var totalCountBlack = totalValue.ToString(CultureInfo.InvariantCulture);
                if (totalCountBlack.IndexOf('.') == -1)
                {
                    totalCountBlack += ".0";
                }

                if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                {
                    // In preview, this reads, for example, "  30.5 (29)": the decimal total
                    // followed by the integer total.
                    TotalComma.Content = "  " + totalCountBlack.ToString(CultureInfo.InvariantCulture) + " (" + schussWert + ")";
                    const int TO_BE_DIVIDED_IN = 10;
                    var totalValueString = new StringBuilder();
                    // The block count is Count / 10 + 1, so 25 shots give blocks of 10, 10 and 5.
                    // With 20 shots the third block is empty and is skipped by the Count check
                    // below.
                    var loopsInWhichEveryCharacterIs10Shots = Serie.Count / TO_BE_DIVIDED_IN + 1;
                    for (var tb = 0; tb < loopsInWhichEveryCharacterIs10Shots; tb++)
                    {
                        var tenShotsAtATime = Serie.Skip(tb * 10).Take(TO_BE_DIVIDED_IN).ToList();

                        var schussWertInt = 0;
                        var totalValueDouble = 0.0;
                        foreach (var t in tenShotsAtATime)
                        {
                            var result =
                                Math.Round(
                                    t.AnlagenShot != null
                                        ? t.AnlagenShot.Result
                                        : Calc.getSchusswert(new PointF((float)t.X, (float)t.Y), TargetType, Kaliber),
                                1);
                            schussWertInt += (int)result;
                            totalValueDouble += result;
                        }

                        if (tenShotsAtATime.Count > 0)
                        {
                            // Block sums are not rounded again before formatting. This reuses
                            // totalCountBlack after TotalComma has already been set from it.
                            totalCountBlack = totalValueDouble.ToString(CultureInfo.InvariantCulture);
                            if (totalCountBlack.IndexOf('.') == -1)
                            {
                                totalCountBlack += ".0";
                            }

                            // Blocks are joined with "| ", as in "98.4| 101.2| 50.3". The wrapping
                            // TextBlock then replaces the "29 - 2x" text in Total.
                            if (totalValueString.Length == 0)
                            {
                                totalValueString.Append(totalCountBlack);
                            }
                            else
                            {
                                totalValueString.Append("| " + totalCountBlack);
                            }
                        }
                    }

                    Total.Content = new TextBlock
                    {
                        Text = totalValueString.ToString(),
                        TextWrapping = TextWrapping.Wrap
                    };
                }
                else
                {
                    TotalComma.Content = totalCountBlack;
                }

                // Schusszeit
                var dat = new DateTime(1977, 1, 1, 0, 0, 0);
                // The fixed base date only anchors the elapsed milliseconds so they can be
                // formatted as a clock time. Hour > 0 selects HH:mm:ss; otherwise mm:ss is used,
                // so 125000 ms shows "02:05".
                dat = dat.AddMilliseconds(totalMillieSeconds);

                TotalTime.Content = dat.Hour > 0 ? dat.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : dat.ToString("mm:ss", CultureInfo.InvariantCulture);

                // nicht bei Preview
                if (!ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                {
                    // Kleinsten Kreis bestimmen
                    var radius = 0.0;
                    var center = new Point(0, 0);
                    var smallestCircle = new SmallestCircle();
                    // Calc returns the centre and radius through its ref parameters. Because the
                    // input points trace each hole's outline, the circle encloses whole holes, not
                    // just their centres.
                    smallestCircle.Calc(kreisPunkte, ref center, ref radius);
                    // The radius is doubled, so both this variable and RadiusValue hold the
                    // circle's diameter.
                    radius = Math.Round(radius * 2, 1);
                    RadiusValue = Math.Round(radius, 1);

                    var radius2 = radius.ToString(CultureInfo.InvariantCulture);
                    if (radius2.IndexOf('.') == -1)
                    {
                        radius2 += ".0";
                    }

                    // A diameter of 12 is shown as "Ø 12.0mm".
                    TotalMM.Content = "Ø " + radius2 + "mm";
                }
            }
            else
            {
                // With no shots, the labels show zero placeholders in the format of the current
                // mode, and ShotElemente is reset to an empty dictionary so the target shows no
                // hits.
                try
                {
                    if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
                    {
                        Total.Content = new TextBlock { Text = "0.0", TextWrapping = TextWrapping.Wrap };
                        TotalComma.Content = "0.0 (0)";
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
                catch
                {
                }
            }

            // spezialfall
            if (ProviderFactory.Instance.PreviewProvider.ActualConfig.IsActive)
            {
                // Preview shows only the most recent shot and uses zoom step D7; the normal view
                // uses D8.
                HitTarget.ShowOnlyTheLastShot = true;
                HitTarget.ZoomStep = Key.D7;
            }
            else
            {
                HitTarget.ZoomStep = Key.D8;
            }
        }

        /// <summary>
        /// Adds to the list one point per one-degree step on a circle around p. The circle's radius
        /// is the calibre size from Calc.getKaliberSize divided by 20, and all shots of the series
        /// share this radius.
        /// </summary>
        private void GetKreisPunkte(Point p, ref List<Point> list)
        {
            // This is half of the calibre size divided by 10; it serves as the radius around each
            // shot centre.
            double h = Calc.getKaliberSize(Kaliber) / 20.0;

            for (double Winkel = 0; Winkel < 2 * Math.PI; Winkel += 1.0 / 360 * 2 * Math.PI)
            {
                //Kartesische Koordinaten
                Point diff = new Point(h * Math.Sin(Winkel), h * Math.Cos(Winkel));

                list.Add(new Point(p.x + diff.x, p.y + diff.y));
            }
        }

        /// <summary>
        /// This is the public entry point for refreshing the control. It reapplies target settings,
        /// font sizing from the current Height, and all figures from the current Serie properties,
        /// so it must be called after they are set.
        /// </summary>
        public void Update()
        {
            InitControl();
        }
        #endregion Private Methods
    }
}
