/*
 * Turns live sensor feedback into chart setup and chart data for an online display. OnlineCharts
 * adds three steps to a config, each holding one chart numbered 1, 3 or 4. CalcValues later walks
 * every chart in that config, clears its lines and refills it by number from the provider's
 * feedback history, after first writing derived sound values into the tail of the value array.
 * ElridexCalc is separate: it keeps a moving average of position offsets in static lists that
 * persist between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ShotAnalyzer.BE;
using System.Windows.Media;
using System.IO;
using ShotAnalyzer.BLL;
using System.Linq;
using ShotAnalyzer.BLL.ElridexMXProvider;

public class OnlineFeedback
    {

    /// <summary>
    /// Indexes of the two feedback values used as X and Y by the position chart, the sound math and
    /// the two-line chart.
    /// </summary>
    private const int CalcValue1RealNr = 0;
    private const int CalcValue2RealNr = 1;

    /// <summary>
    /// Static, so the averaging window is shared by all callers and persists across calls;
    /// ElridexCalc keeps at most five entries here and clears it when the position is invalid.
    /// </summary>
    static List<double> FilterDataX = new List<double>();
    static List<double> FilterDataY = new List<double>();

    /// <summary>
    /// Smooths the rotated offsets with a moving average of up to five samples and writes the
    /// result into calcData, scaled down by 10000 and rounded to two decimals. Example: offsets
    /// 10000, 20000 and 30000 average to 20000, giving 2.0.
    /// </summary>
    public static void ElridexCalc(ref ElridexStatus fetchStatus, ref ElridexMassagedData massageData, ref ElridexStatus afterShotStatus, ref ElridexCalcData calcData) {
        // An invalid position resets the window, so averaging restarts from the next valid sample;
        // double.MinValue in both outputs marks the missing position.
        if (fetchStatus.pos_valid == 0) {
            FilterDataX.Clear();
            FilterDataY.Clear();
            calcData.xpos = double.MinValue;
            calcData.ypos = double.MinValue;
            return;
        }
        // Dropping the oldest entry before adding keeps the window at five samples.
        if (FilterDataX.Count >= 5) {
            FilterDataX.RemoveAt(0);
            FilterDataY.RemoveAt(0);
        }
        FilterDataX.Add(massageData.xoffs_rot);
        FilterDataY.Add(massageData.yoffs_rot);

        calcData.xpos = Math.Round((FilterDataX.Sum(n => n) / FilterDataX.Count)  / 10000, 2);
        calcData.ypos = Math.Round((FilterDataY.Sum(n => n) / FilterDataY.Count)  / 10000, 2);

    }

    /// <summary>
    /// Appends three single-chart steps to config. The Number values 1, 3 and 4 are what
    /// FillChart1, FillChart3 and FillChart4 match on, so changing a number changes which fill
    /// routine draws that chart.
    /// </summary>
    public static void OnlineCharts(ref RubyConfig config) {
        // elridex 
        RubyConfigStep step = new RubyConfigStep();
        step.CanRepeate = false;
        step.Invisible = false;
        // Shot Verlauf
        RubyOutput onlineChart = CreateXYChartWithTarget("Verlauf");
        onlineChart.Number = 1;
        step.OnlineCharts.Add(onlineChart);
        config.Steps.Add(step);

        // Measurement Sound
        step = new RubyConfigStep();
        step.CanRepeate = false;
        step.Invisible = false;
        onlineChart = CreateTimeChart("Sensor1");
        onlineChart.YAxisCaption = "Sensor values";
        onlineChart.Number = 3;
        // These limits replace the plus or minus 23 defaults set by CreateTimeChart.
        onlineChart.ChartYAxisMin = -1800;
        onlineChart.ChartYAxisMax = 1800;
        onlineChart.ChartYAxisStep = 10;
        step.OnlineCharts.Add(onlineChart);
        config.Steps.Add(step);

        // Measurement Sound2
        step = new RubyConfigStep();
        step.CanRepeate = false;
        step.Invisible = false;
        onlineChart = CreateTimeChart("Sensor2");
        onlineChart.YAxisCaption = "Sensor values";
        onlineChart.Number = 4;
        onlineChart.ChartYAxisMin = -200;
        onlineChart.ChartYAxisMax = 200;
        onlineChart.ChartYAxisStep = 10;
        step.OnlineCharts.Add(onlineChart);
        config.Steps.Add(step);

    }

    #region CreateOnlineChart's
    /// <summary>
    /// Builds a time-based chart. Its X range starts as one second from the current time;
    /// FillChart3 and FillChart4 replace it once feedback arrives.
    /// </summary>
    private static RubyOutput CreateTimeChart(string title) {
        RubyConfigStep step = new RubyConfigStep();
        RubyOutput onlineChart = step.CreateOnlineChart();
        onlineChart.Title = title;
        onlineChart.XAxisCaption = "Time";
        onlineChart.YAxisCaption = "Elridex X and Y";
        onlineChart.DisableGrid = true;
        onlineChart.AxisVisibility = true;
        onlineChart.ChartXAxisTimeMin = DateTime.Now;
        onlineChart.ChartXAxisTimeMax = onlineChart.ChartXAxisTimeMin.AddSeconds(1);
        // The step is stored as a DateTime and read as a duration measured from DateTime.MinValue,
        // so MinValue plus one second means a one-second step.
        onlineChart.ChartXAxisTimeStep = DateTime.MinValue;
        onlineChart.ChartXAxisTimeStep = onlineChart.ChartXAxisTimeStep.AddSeconds(1);
        onlineChart.ChartYAxisMin = -23;
        onlineChart.ChartYAxisMax = 23;
        onlineChart.ChartYAxisStep = 1;
        onlineChart.UseTime = true;
        onlineChart.DrawTarget = false;
        onlineChart.ChartColor = Colors.Gray;
        onlineChart.AspectRatioEqual = false;
        return onlineChart;
    }

    private static RubyOutput CreateXYChart(string title) {
        RubyConfigStep step = new RubyConfigStep();
        RubyOutput onlineChart = step.CreateOnlineChart();
        onlineChart.Title = title;
        onlineChart.XAxisCaption = "";
        onlineChart.YAxisCaption = "";
        onlineChart.DisableGrid = true;
        onlineChart.AxisVisibility = true;
        onlineChart.ChartXAxisMin = -23;
        onlineChart.ChartXAxisMax = 23;
        onlineChart.ChartXAxisStep = 1;
        onlineChart.ChartYAxisMin = -23;
        onlineChart.ChartYAxisMax = 23;
        onlineChart.ChartYAxisStep = 1;
        onlineChart.UseTime = false;
        onlineChart.DrawTarget = false;
        onlineChart.ChartColor = Colors.Gray;
        onlineChart.AspectRatioEqual = false;
        return onlineChart;
    }

    /// <summary>
    /// Same square plus or minus 23 range as CreateXYChart, but with the axes hidden, the target
    /// drawn and an equal aspect ratio.
    /// </summary>
    private static RubyOutput CreateXYChartWithTarget(string title) {
        RubyConfigStep step = new RubyConfigStep();
        RubyOutput onlineChart = step.CreateOnlineChart();
        onlineChart.Title = title;
        onlineChart.XAxisCaption = "";
        onlineChart.YAxisCaption = "";
        onlineChart.DisableGrid = true;
        onlineChart.AxisVisibility = false;
        onlineChart.ChartXAxisMin = -23;
        onlineChart.ChartXAxisMax = 23;
        onlineChart.ChartXAxisStep = 1;
        onlineChart.ChartYAxisMin = -23;
        onlineChart.ChartYAxisMax = 23;
        onlineChart.ChartYAxisStep = 1;
        onlineChart.UseTime = false;
        onlineChart.DrawTarget = true;
        onlineChart.ChartColor = Colors.Gray;
        onlineChart.AspectRatioEqual = true;
        return onlineChart;
    }
    #endregion

    
    /// <summary>
    /// Sound values are derived first, then every chart in config is refilled from the feedback
    /// history. Each fill routine checks the chart number and does nothing for other charts, so
    /// calling all three per chart is harmless.
    /// </summary>
    public static void CalcValues(ref double[] values, ref OnlineFeedBackProvider input, ref RubyConfig config) {
        SetSoundValues(values);

        List<Feedback> list = input.GetCalcFeedbackArrays().ToList<Feedback>();

        foreach (RubyConfigStep step in config.Steps)
            foreach (RubyOutput onlineChart in step.OnlineCharts) {
                onlineChart.Lines.Clear();
                // FillChart1 runs before the trim below. However, once any loop pass has trimmed
                // the list, later charts see only the trimmed entries.
                FillChart1(onlineChart, list);
                if (list != null && list.Count > 1) {
                    Feedback fbLast = list.Last();
                    if (fbLast != null) {
                        // Keeps only entries at most 10000 ms older than the newest entry.
                        // Example: with the newest at 25 s, an entry at 14 s (11000 ms) is removed
                        // and one at 15 s (exactly 10000 ms) is kept.
                        list.RemoveAll(n => fbLast.Time.Subtract(n.Time).TotalMilliseconds > 10000);
                    }
                }
                FillChart3(onlineChart, list);
                FillChart4(onlineChart, list);
            }

    }

    /// <summary>
    /// Writes three derived values and a constant into the last four slots of values. It reads
    /// slots 0 and 1, so the array needs at least four slots.
    /// </summary>
    private static void SetSoundValues(double[] values) {

        // double.MaxValue in either input marks a missing reading, and the tail slots are then
        // left as they were.
        if (values[CalcValue1RealNr] == double.MaxValue || values[CalcValue2RealNr] == double.MaxValue) return;

        #region Sound 1 links + rechts addiert
        double Channels_1_2 = values[CalcValue2RealNr];
        double Channels_1_2_Mv0 = -22.75;
        double Channels_1_2_Schritt = 100.0 / 2.0;
        double Channels_3_4 = values[CalcValue1RealNr];
        double Channels_3_4_Mv0 = 0.0;
        double Channels_3_4_Schritt = 1.0 / 22.75;
        // Magnitude of the two-value vector, used to scale both volumes.
        double Channel_1_4 = Math.Sqrt(Math.Pow(values[CalcValue1RealNr], 2) + Math.Pow(values[CalcValue2RealNr], 2));
        double Channel_1_4_1 = Channel_1_4;
        double Channel_1_4_Mv0 = 0.0;
        double Channel_1_4_Schritt = 1.0 / 22.75;

        double calcV1 = CalcValue(Channels_1_2, Channels_1_2_Mv0, Channels_1_2_Schritt);
        double calcV2 = CalcValue(Channels_3_4, Channels_3_4_Mv0, Channels_3_4_Schritt);
        double calcV3 = CalcValue(Channel_1_4_1, Channel_1_4_Mv0, Channel_1_4_Schritt);

        // The balance value is clamped to the range -1 to 1 so the two volumes below stay between
        // 0 and 1.
        if (calcV2 > 1) calcV2 = 1;
        else if (calcV2 < -1) calcV2 = -1;

        if (calcV3 > 1) calcV3 = 1;
        else if (calcV3 < -1) calcV3 = -1;

        // The balance splits between the two outputs and is then scaled by the magnitude. Example:
        // values[0]=11.375 and values[1]=0 give calcV2=0.5 and calcV3=0.5, so the volumes are
        // 0.25*0.5=0.125 and 0.75*0.5=0.375, while calcV1=(0+22.75)*50=1137.5.
        float floatVolume = (float)(0.5 - (calcV2 * 0.5));
        float floatVolume2 = (float)(0.5 + (calcV2 * 0.5));

        floatVolume = (float)(floatVolume * Math.Abs(calcV3));
        floatVolume2 = (float)(floatVolume2 * Math.Abs(calcV3));

        values[values.Length - 4] = calcV1;
        values[values.Length - 3] = floatVolume;
        values[values.Length - 2] = floatVolume2;
        #endregion

        // The last slot is set to 8192 on every call that gets past the early return.
        values[values.Length - 1] = 8192;
    }

    /// <summary>
    /// Draws six lines from feedback values at indexes 8 to 13 (2 + 6 + i for sensor 2), unscaled.
    /// The X axis is then fitted to the list's time span.
    /// </summary>
    private static void FillChart4(RubyOutput onlineChart, List<Feedback> list) {
        if (onlineChart.Number == 4) {
            int countSensors = 6;
            int SensorNr = 2;

            List<RubyLine> lines = new List<RubyLine>();
            #region Lines erstellen
            for (int i = 0; i < countSensors; i++) {
                RubyLine line = new RubyLine();
                line.ZIndex = 100 + (i + 1);
                line.Color = Colors.Blue;
                lines.Add(line);
            }
            #endregion
            #region Lines will be filled
            foreach (Feedback fb in list) {
                for (int i = 0; i < lines.Count; i++) {
                    RubyPoint point = new RubyPoint();
                    point.XTime = fb.Time;
                    point.Y = fb.Values[2 + ((SensorNr - 1) * 6) + i];
                    lines[i].Points.Add(point);

                }
            }
            #endregion
            #region add Lines
            foreach (RubyLine line in lines) {
                onlineChart.Lines.Add(line);
            }
            #endregion
            Feedback fbFirst = list.FirstOrDefault();
            if (fbFirst != null) {
                onlineChart.ChartXAxisTimeMin = fbFirst.Time;
            }
            Feedback fbLast = list.LastOrDefault();
            if (fbLast != null) {
                if (fbFirst != null)
                    if (fbLast.Time.Subtract(fbFirst.Time).TotalMilliseconds == 0) {
                        // When the first and last entries have the same time, the axis is widened
                        // by one step, and the step itself is left unchanged.
                        onlineChart.ChartXAxisTimeMax = fbFirst.Time.AddMilliseconds(onlineChart.ChartXAxisTimeStep.Subtract(DateTime.MinValue).TotalMilliseconds);
                        return;
                    }

                onlineChart.ChartXAxisTimeMax = fbLast.Time.AddMilliseconds(onlineChart.ChartXAxisTimeStep.Subtract(DateTime.MinValue).TotalMilliseconds);
                // The new step is one tenth of the axis span. Example: entries from 0 s to 5 s
                // with a 1 s step give a maximum of 6 s and a new step of 0.6 s. With an empty
                // list, the axis is left unchanged.
                onlineChart.ChartXAxisTimeStep = DateTime.MinValue.AddMilliseconds(onlineChart.ChartXAxisTimeMax.Subtract(onlineChart.ChartXAxisTimeMin).TotalMilliseconds / 10);
            }
        }
    }

    /// <summary>
    /// Like FillChart4, but uses indexes 2 to 7 for sensor 1, divides each value by 10000 and
    /// prunes old points per line.
    /// </summary>
    private static void FillChart3(RubyOutput onlineChart, List<Feedback> list) {
        if (onlineChart.Number == 3) {
            int countSensors = 6;
            int SensorNr = 1;

            List<RubyLine> lines = new List<RubyLine>();
            #region Lines erstellen
            for (int i = 0; i < countSensors; i++) {
                RubyLine line = new RubyLine();
                line.ZIndex = 100 + (i + 1);
                line.Color = Colors.Blue;
                lines.Add(line);
            }
            #endregion
            #region Lines will be filled
            foreach (Feedback fb in list) {
                for (int i = 0; i < lines.Count; i++) {
                    RubyPoint point = new RubyPoint();
                    point.XTime = fb.Time;
                    point.Y = fb.Values[2 + ((SensorNr - 1) * 6) + i] / 10000;
                    // Once a line has more than two points, points more than 30000 ms older than
                    // its newest point are removed before the next point is added.
                    if (lines[i].Points.Count > 2) {
                        RubyPoint lastTime = lines[i].Points.Last();
                        lines[i].Points.RemoveAll(n => lastTime.XTime.Subtract(n.XTime).TotalMilliseconds > 30000);
                    }
                    lines[i].Points.Add(point);

                }
            }
            #endregion
            #region add Lines
            foreach (RubyLine line in lines) {
                onlineChart.Lines.Add(line);
            }
            #endregion

            Feedback fbFirst = list.FirstOrDefault();
            if (fbFirst != null) {
                onlineChart.ChartXAxisTimeMin = fbFirst.Time;
            }
            Feedback fbLast = list.LastOrDefault();
            if (fbLast != null) {
                if (fbFirst != null)
                    if (fbLast.Time.Subtract(fbFirst.Time).TotalMilliseconds == 0) {
                        onlineChart.ChartXAxisTimeMax = fbFirst.Time.AddMilliseconds(onlineChart.ChartXAxisTimeStep.Subtract(DateTime.MinValue).TotalMilliseconds);
                        return;
                    }

                onlineChart.ChartXAxisTimeMax = fbLast.Time.AddMilliseconds(onlineChart.ChartXAxisTimeStep.Subtract(DateTime.MinValue).TotalMilliseconds);
                onlineChart.ChartXAxisTimeStep = DateTime.MinValue.AddMilliseconds(onlineChart.ChartXAxisTimeMax.Subtract(onlineChart.ChartXAxisTimeMin).TotalMilliseconds / 10);
            }
        }
    }

    /// <summary>
    /// Plots feedback values 0 and 1 over time as two lines. It then sets the Y step and fits the X
    /// axis the same way as FillChart3.
    /// </summary>
    private static void FillChart2(RubyOutput onlineChart, List<Feedback> list) {
        if (onlineChart.Number == 2) {
            #region Lines erstellen
            RubyLine lineLinks = new RubyLine();
            lineLinks.ZIndex = 100;
            lineLinks.Color = Colors.Blue;
            RubyLine lineRechts = new RubyLine();
            lineRechts.Color = Colors.Blue;
            lineRechts.ZIndex = 200;
            #endregion
            #region Lines werden gefüllt
            foreach (Feedback fb in list) {
                RubyPoint pointLinks = new RubyPoint();
                pointLinks.XTime = fb.Time;
                pointLinks.Y = fb.Values[CalcValue1RealNr];

                RubyPoint pointRechts = new RubyPoint();
                pointRechts.XTime = fb.Time;
                pointRechts.Y = fb.Values[CalcValue2RealNr];

                lineLinks.Points.Add(pointLinks);
                lineRechts.Points.Add(pointRechts);
            }
            #endregion

            onlineChart.Lines.Add(lineLinks);
            onlineChart.Lines.Add(lineRechts);

            Feedback fbFirst = list.FirstOrDefault();
            if (fbFirst != null) {
                onlineChart.ChartXAxisTimeMin = fbFirst.Time;
            }
            Feedback fbLast = list.LastOrDefault();
            if (fbLast != null) {
                // A Y span under 10 uses a step of 1; otherwise the step is a tenth of the span,
                // for example -1800 to 1800 gives 360.
                if (onlineChart.ChartYAxisMax - onlineChart.ChartYAxisMin < 10) {
                    onlineChart.ChartYAxisStep = 1;
                }
                else {
                    onlineChart.ChartYAxisStep = Math.Round((onlineChart.ChartYAxisMax - onlineChart.ChartYAxisMin) / 10, 2);
                }

                if (fbFirst != null)
                    if (fbLast.Time.Subtract(fbFirst.Time).TotalMilliseconds == 0) {
                        onlineChart.ChartXAxisTimeMax = fbFirst.Time.AddMilliseconds(onlineChart.ChartXAxisTimeStep.Subtract(DateTime.MinValue).TotalMilliseconds);
                        return;
                    }

                onlineChart.ChartXAxisTimeMax = fbLast.Time.AddMilliseconds(onlineChart.ChartXAxisTimeStep.Subtract(DateTime.MinValue).TotalMilliseconds);
                onlineChart.ChartXAxisTimeStep = DateTime.MinValue.AddMilliseconds(onlineChart.ChartXAxisTimeMax.Subtract(onlineChart.ChartXAxisTimeMin).TotalMilliseconds / 10);
            }
        }
    }

    /// <summary>
    /// Plots each entry as an X/Y point from values 0 and 1. Entries are kept in list order, with
    /// no time axis.
    /// </summary>
    private static void FillChart1(RubyOutput onlineChart, List<Feedback> list) {
        if (onlineChart.Number == 1) {

            #region Lines erstellen
            RubyLine line = new RubyLine();
            line.Color = Color.FromArgb(255, 0, 255, 0);
            line.ZIndex = 100;
            line.LineThickness = 2;
            #endregion
            #region Lines werden gefüllt
            foreach (Feedback fb in list) {

                // Skips entries that carry the double.MaxValue missing-reading marker, the same
                // marker SetSoundValues checks.
                if (fb.Values[CalcValue1RealNr] == double.MaxValue || fb.Values[CalcValue2RealNr] == double.MaxValue) continue;

                RubyPoint point = new RubyPoint();
                point.X = fb.Values[CalcValue1RealNr];
                // Y is negated before plotting.
                point.Y = fb.Values[CalcValue2RealNr] * -1;

                line.Points.Add(point);
            }
            #endregion

            onlineChart.Lines.Add(line);
        }
    }

    /// <summary>
    /// Appends one line per call to a CSV file: a time stamp with milliseconds, then each value
    /// followed by "; ", ending with CRLF.
    /// </summary>
    private static void LogValues(double[] values) {
        StringBuilder sb = new StringBuilder();
        sb.Append(DateTime.Now.ToString("HH:mm:ss.fff") + "; ");
        foreach (double value in values) {
            sb.Append(value);
            sb.Append("; ");
        }
        sb.Append("\r\n");
        File.AppendAllText("d:\\CalcValues.csv", sb.ToString());
    }

    /// <summary>
    /// Linear mapping: subtract the reference, then multiply by the slope. Example: channel 0,
    /// reference -22.75 and slope 50 give 1137.5.
    /// </summary>
    private static double CalcValue(double channel, double referenzValue, double steigung) {
        double ergebnis = ((channel - referenzValue) * steigung);
        return ergebnis;
    }

}
