/*
 * Draws a bar chart of shot scores on a canvas: one column per shot, bars rising or falling from a
 * red middle line, a blue moving-average trend line, and a block of totals under each series of
 * ten shots. InitControl does all the work. It stores its arguments, clears the canvas, derives
 * the score range and label sizes, and draws the Y rows. It then hands the grid, bars, separators,
 * series totals and trend line to the private helpers, passing the layout values it computed.
 * Because the arguments are kept in fields, a size change redraws the whole chart by calling
 * InitControl again. Each score comes from the shot's AnlagenShot result when there is one,
 * otherwise from the calculation provider for the chosen target and calibre.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ShotAnalyzer.Controls.Spread
{
    /// <summary>
    /// Interaction logic for TrendControl.xaml
    /// </summary>
    public partial class TrendControl : UserControl
    {
        #region Variablen für die Größenanzeige
        /// <summary>
        /// Drawing height in pixels, truncated to a whole number by InitControl; the series
        /// separators and the first vertical line span all of it.
        /// </summary>
        private double mHeight;
        /// <summary>
        /// Drawing width in pixels; bar width and the right end of the horizontal lines are derived
        /// from it.
        /// </summary>
        private double mWidth;
        #endregion

        #region Variablen für die Schüsse 
        /// <summary>
        /// Shots from the last InitControl call, kept so UserControl_SizeChanged can redraw with
        /// the same data.
        /// </summary>
        private List<ElementTrace> mShots;
        /// <summary>
        /// Read directly by CalcTrendShots, so it must be set by InitControl before the trend line
        /// is computed.
        /// </summary>
        private Target mTarget;
        /// <summary>
        /// Read directly by CalcTrendShots and GetKreisPunkte, so InitControl stores it before any
        /// bar or hull point is made.
        /// </summary>
        private Kaliber mKaliber;
        /// <summary>
        /// Maps a score rounded to one decimal to its bar brush; AddBar falls back to the first or
        /// last key when a score has no entry, and a null map gives every bar one fixed colour.
        /// </summary>
        private Dictionary<double, SolidColorBrush> mColors;
        
        /// <summary>
        /// Anlagenschuss
        /// </summary>
        private List<List<ElementTrace>> mElridexShots;
        #endregion

        #region Proporties
        /// <summary>
        /// Minimum number of columns. With fewer shots, bars keep the width they would have at
        /// MaxShots shots; with more shots, each shot gets its own narrower column.
        /// </summary>
        public int MaxShots { get; set; }
        #endregion

        #region Konstruktor 
        /// <summary>
        /// Konstruktor
        /// </summary>
        public TrendControl()
        {
            InitializeComponent();
            // Set before the first InitControl call, because bar width, column count and X label
            // size are divided by it.
            MaxShots = 60;            
            // Draws empty axes over the default 10.0 to 10.9 range; no bars appear because both
            // shot lists are null.
            InitControl(null, Target.Luftpistole10m, Kaliber.Nr45, null, null);
        }
        #endregion

        #region Initialienisierung
        /// <summary>
        /// Rebuilds the chart from scratch. Scores shape the Y range only when shots and
        /// elridexShots are both non-null, and bars are drawn only when both are non-empty; colors
        /// may be null.
        /// </summary>
        public void InitControl(List<ElementTrace> shots, Target targettype, Kaliber kaliber, Dictionary<double, SolidColorBrush> colors, List<List<ElementTrace>> elridexShots)
        {
            try
            {
                #region Daten in Variablen Schreiben
                // Stored before any early return, so a later size change can still redraw when the
                // current size is zero.
                this.mShots = shots;
                this.mElridexShots = elridexShots;

                this.mTarget = targettype;
                this.mKaliber = kaliber;
                this.mColors = colors;                
                #endregion

                #region Canvas zurücksetzen
                // Canvas zurücksetzen
                BackgroundCanvas.CacheMode = new BitmapCache();
                // Every earlier label, line and bar is removed, so each call builds the whole
                // chart anew.
                BackgroundCanvas.Children.Clear();
                #endregion

                #region Größe initialisieren
                // Daten zum Zeichnen initialisieren
                mWidth = (int)(ActualWidth == 0 ? Width : ActualWidth);
                // ActualHeight is zero before the first layout pass, so the declared height is
                // used until then.
                mHeight = (int)(ActualHeight == 0 ? Height : ActualHeight);
                #endregion

                #region Gibt es etwas zu Zeichnen
                // Gibt es eine valide Fläche zum zeichnen, ansonsten gibt es gar nichts zu zeichnen                
                if (mWidth <= 0 || mHeight <= 0)
                    return;
                #endregion
                                
                #region Y-Achse Initialisieren

                // Dictionary mit den verwendeten Bewertungen
                Dictionary<double, double> usedValues = new Dictionary<double, double>();

                // Gibt es Daten mit denen gezeichnet werden kann?               
                if (shots != null && elridexShots != null)
                {
                    // Collects each distinct score; only the smallest and largest keys are used
                    // below, so the counts stored as values do not affect the drawing.
                    foreach (ElementTrace shot in shots)
                    {
                        // Schussbewertung ermitteln (Anlagenschuss hat Priorität, Hilfsmittlewert überschreibt den)
                        double val = shot.AnlagenShot != null ? shot.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)shot.X, (float)shot.Y), targettype, kaliber);

                        // Datenstrucktur ergänzen
                        if (!usedValues.ContainsKey(val))
                            usedValues.Add(val, 1);
                        else
                            usedValues[val]++;                        
                    }
                }

                // Standard Werte                
                double min = 10;
                // Range used when there are no scores, so an empty chart shows 10.0 to 10.9.
                double max = 10.9;

                // Min und MAx berechnen
                if (usedValues.Count > 0)
                {
                    // Smallest distinct score. These values are unrounded, unlike the rounded
                    // scores used for the bars.
                    min = usedValues.OrderBy(n => n.Key).FirstOrDefault().Key;
                    max = usedValues.OrderByDescending(n => n.Key).FirstOrDefault().Key;
                }

                // min und max setzen
                double axisMin = min;
                // A narrow range is widened downwards. differenz counts the tenths between min and
                // max, and when it is 10 or less, axisMin drops by 0.1 once for each step from
                // differenz up to 10. Example: min 10.0 and max 10.9 give differenz 9, two steps,
                // axisMin 9.8 and a new differenz of 11. A single score of 10.5 gives eleven steps
                // and axisMin 9.4. Differences of 11 to 14 are left unchanged.
                double axisMax = max;

                // Unnötige Achsenwerte wegoptimieren
                double differenz = Math.Round(axisMax - min, 1) * 10;

                // Ist die Differenz zwischen min und max kleiner als 15, optimieren
                if (differenz < 15)
                {
                    // aufgefüllt Wert berechnen
                    for (int i = (int)differenz; i <= 10; i++)
                    {
                        // aufgefüllt Wert um eine Zehntel Zahl verrigern
                        axisMin -= 0.1;
                    }

                    // Differenz nach 
                    differenz = Math.Round(axisMax - axisMin, 1) * 10;
                }
                #endregion

                #region X-Achse Initializieren

                // Brush für die Y-Achse, die als Achsenbeschriftung für die Y-Achse verwendet wird
                SolidColorBrush forground = Brushes.Black;

                // Der Kleinste, der Mittlere und der Durchschnittswert wird ermittlet, um verscheiden Kreise zu zeichnen
                Label lblAxis = new System.Windows.Controls.Label();
                // Red middle value, taken between min and max rather than the widened axisMin.
                // Example: min 10.0 and max 10.8 give 10.4.
                double middle = Math.Round((axisMax + min) / 2, 1);
                // Upper quarter line, halfway from the middle to the max; 10.6 for the example,
                // and never above axisMax.
                double middleTop = middle + Math.Round((axisMax - middle) / 2, 1);
                // Lower quarter line, halfway from the middle to min; 10.2 for the example.
                double middleBottom = middle - Math.Round((middle - min) / 2, 1);
                middleTop = middleTop > axisMax ? axisMax : middleTop;

                // Reihen Init für die Formattierung in der Y-Achse
                int top = 0;
                // The first Y row is labelled axisMax + 0.1, so a maximum of 10.9 is lowered to
                // 10.8 to keep the top label at 10.9. The middle and quarter values above were
                // computed before this change.
                axisMax = axisMax + 0.1 > 10.9 ? 10.8 : axisMax;

                // -1 means not measured yet; the Y axis loop sets it to the height of the first
                // row label and uses that as the row height for every line position.
                double axisWidth = -1;            // Variable, damit die Schusswerte breite nur eimal Initialisiert wird

                // Variablen Initialisieren, die in der gesammten Methode verwendet werden
                double widthYAchse = -1;           // Höhe und Breite für die Y-Achse, die durch Test ermittelt wird
                double margin = -1;                // Definiert den abstand zwischen Y-Achse und Schussbalken (die breite der Achsenbeschriftung halbiert)
                double barWidth = 0;               // Breite der Schussbalken
                // Right end of the horizontal lines, set while the first Y row is drawn.
                double xLeftMax = 0;               // Position Links

                // The column count is rounded up to a whole series of ten (23 shots give 30
                // columns), unless there are more shots than MaxShots. The grid, the last
                // separator and the last series labels all use this padded count.
                double anzahl =  shots != null ? shots.Count : MaxShots * 1d;
                // Fractional part of anzahl / 10, for example 0.3 for 23 shots, so (1 - 0.3) * 10
                // adds the 7 missing columns.
                double comma = anzahl / 10 - (int)(anzahl / 10);
                
                if (comma > 0 && !(shots != null && shots.Count > MaxShots))
                    anzahl += (1 - comma) * 10; 

                // Höhe eines Schusswertes
                double yHeight = (mWidth / 1.5) / (shots != null && shots.Count > MaxShots ? shots.Count : MaxShots);

                // Starting font size for the Y labels: 90 percent of the height split into
                // differenz + 1 shares, then one share of that value removed. Example: height 400
                // and differenz 11 give 30, then 27.5, rounded to 28.
                double xHeight = mHeight * 0.9 / (differenz + 1);
                xHeight = xHeight - (xHeight / (differenz + 1));
                // xHeight is the Y label font size. yHeight above is two thirds of the width
                // divided by the column count, so 900 px and 60 columns give 10. It is not a
                // height but the font size of the column numbers and series totals.
                xHeight = Math.Round(xHeight, 0);

                // Formattierung damit die Textlänge gemessen werden kann
                FormattedText formatXAchse = null;
                // formatYAchse is measured again for every Y label, so after the Y loop it holds
                // the last row's height, which positions everything below the axis.
                FormattedText formatYAchse = null;

                // Schriftgröße so anpassen, damit alle Werte angezeigt werden können
                for (double size = xHeight; size >= 6; size--)
                { 
                    // Sizes are tried from xHeight down to 6 in steps of 1, measuring "10.9" as a
                    // sample label. The loop stops at the first size where differenz rows plus two
                    // and a half X label heights fit in 90 percent of the height; otherwise it
                    // ends at 6. If the starting size is already below 6, the loop does not run
                    // and xHeight keeps its starting value.
                    xHeight = size;

                    // Beschriftungstitel
                    lblAxis = new System.Windows.Controls.Label() { Content = 10.9, FontSize = xHeight, Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };
                    formatYAchse = new FormattedText("10.9", CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(lblAxis.FontFamily.FamilyNames.First().Value), lblAxis.FontSize, lblAxis.Foreground);

                    // Hilgslinien
                    double startParameter = Math.Round(size * 10, 0);

                    // size is at least 6 here, so this test always passes inside this loop.
                    if (startParameter >= 1)
                    {
                        // zweiter Schleifendurchlauf
                        lblAxis = new Label() { Content = 10.9, FontSize = yHeight, Foreground = forground, Name = "YAchseText_" + startParameter.ToString(), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };

                        // Breite der Y-Achslegende
                        widthYAchse = formatYAchse.Width;

                        // abstand der Y-Achse
                        margin = widthYAchse / 4;

                        // Breite der Schussbalken
                        barWidth = (mWidth - ((widthYAchse + margin) * 2)) / (shots != null && shots.Count < MaxShots ? MaxShots : shots != null ? shots.Count : MaxShots);

                        // Format der X-Achse
                        formatXAchse = new FormattedText("10.9", CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(lblAxis.FontFamily.FamilyNames.First().Value), lblAxis.FontSize, lblAxis.Foreground);

                        // Cancel ponit 
                        if (formatYAchse.Height * differenz + formatXAchse.Height * 2.5 < mHeight * 0.9)
                            break;
                    }
                }
                // Ermittlung der Breite der X-Achse, diese sollte erst initialisiert werden, wenn alle werte angezeigt werden können
                axisWidth = -1;

                // Y-Achse initialiesieren
                for (double i = Math.Round(axisMax + 0.1, 1); i >= axisMin; i = Math.Round(i - 0.1, 1))
                {
                    // Beschriftungstitel
                    string desc = i.ToString(CultureInfo.InvariantCulture);

                    // nachangabe da es sonst im <10 wert falsch aussieht
                    if (desc.IndexOf('.') == -1)
                        desc += ".0";

                    // Hilgslinien
                    double startParameter = Math.Round(i * 10, 0);

                    // Rows run from axisMax + 0.1 down to axisMin in tenths, each rounded to one
                    // decimal so the repeated subtraction does not drift. Labels use
                    // InvariantCulture so the decimal separator is a dot, which the ".0" check
                    // relies on. Values below about 0.05 get no row.
                    if (startParameter >= 1)
                    {
                        // erster Schleifendurchlauf
                        lblAxis = new Label() { Content = desc, FontSize = xHeight, Foreground = forground, Name = "YAchseText_" + startParameter.ToString(), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };

                        // Format der Y-Achse
                        formatYAchse = new FormattedText(desc, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(lblAxis.FontFamily.FamilyNames.First().Value), lblAxis.FontSize, lblAxis.Foreground);

                        // Labels sit at the left edge.
                        lblAxis.SetValue(Canvas.LeftProperty, (double)0);
                        // Each row is placed one measured label height below the previous one.
                        lblAxis.SetValue(Canvas.TopProperty, formatYAchse.Height * top);

                        // Beschriftung hinzufügen
                        BackgroundCanvas.Children.Add(lblAxis);

                        // horintal linie zeichnen
                        Polyline line = new Polyline();
                        {
                            line.Stroke = Brushes.Black;
                            line.StrokeDashOffset = 5;
                        }

                        // Runs only for the first row. Bar width divides the width left over,
                        // after a label column and a margin on each side, by the larger of the
                        // shot count and MaxShots, or by MaxShots when shots is null.
                        if (axisWidth == -1)
                        {
                            // Breite der Y-Achslegende
                            widthYAchse = formatYAchse.Width;

                            // abstand der Y-Achse
                            margin = widthYAchse / 4;

                            // Breite der Schussbalken
                            barWidth = (mWidth - ((widthYAchse + margin) * 2)) / (shots != null && shots.Count < MaxShots ? MaxShots : shots != null ? shots.Count : MaxShots);

                            // Startpunkt der Schussbalken
                            xLeftMax = mWidth - widthYAchse - margin;

                            // Größe der Schussbalken auf die Max Schussbalken größe setzen, wenn die Anzahl an Balken nocht nicht gegeben ist
                            if (shots != null && shots.Count < MaxShots)
                                xLeftMax = barWidth * anzahl + widthYAchse + margin;
                        }

                        // Ermittlung der Breite der X-Achse
                        if (axisWidth == -1)
                            axisWidth = formatYAchse.Height;                      

                        // Each horizontal line runs through the middle of its row, from the start
                        // of the plot area to xLeftMax. With fewer shots than MaxShots, xLeftMax
                        // is the end of the padded columns: 23 shots and MaxShots 60 give 30
                        // columns, so the lines cover half the plot width.
                        line.Points.Add(new Point(widthYAchse + margin, axisWidth * top + axisWidth / 2));
                        line.Points.Add(new Point(xLeftMax, axisWidth * top + axisWidth / 2));

                        BackgroundCanvas.Children.Add(line);

                        // top ends as the number of rows drawn; AddGrid and AddSerialTotalSum
                        // place the column numbers and totals below row top - 1.
                        top++;
                    }
                }                

                // Berechnung der kleinsten, grössten und durchschnitts Wert Linie
                int importentiaTop = (int)Math.Round((axisMax - middle) * 10) + 1;
                // Row k shows axisMax + 0.1 - 0.1k, so the middle value sits in row (axisMax -
                // middle) * 10 + 1. Example: axisMax 10.8 and middle 10.4 give row 5, labelled
                // 10.4. middlePoint is that row's vertical centre.
                double middlePoint = axisWidth * importentiaTop + axisWidth / 2;

                Polyline lineMiddle = new Polyline();
                lineMiddle.Stroke = Brushes.Red;
                lineMiddle.StrokeThickness = 2;
                lineMiddle.Points.Add(new Point(widthYAchse + margin, middlePoint));
                lineMiddle.Points.Add(new Point(xLeftMax, middlePoint));
                // ZIndex 9000 keeps the middle and quarter lines above the bars, which keep the
                // default ZIndex.
                lineMiddle.SetValue(Panel.ZIndexProperty, 9000);

                // Rows between the middle and the upper quarter line; 10.6 over 10.4 gives 2 rows
                // above middlePoint.
                int newTopValue = (int)(Math.Round(middleTop - middle, 1) * 10);
                double linePoint = middlePoint - (axisWidth * newTopValue);

                Polyline top25 = new Polyline();
                top25.Stroke = Brushes.OrangeRed;
                top25.StrokeThickness = 2;
                top25.Points.Add(new Point(widthYAchse + margin, linePoint));
                top25.Points.Add(new Point(xLeftMax, linePoint));
                top25.SetValue(Panel.ZIndexProperty, 9000);

                // Rows down to the lower quarter line, drawn that many rows below middlePoint.
                newTopValue = (int)(Math.Round(middle - middleBottom, 1) * 10);
                linePoint = middlePoint + (axisWidth * newTopValue);

                Polyline bottom25 = new Polyline();
                bottom25.Stroke = Brushes.OrangeRed;
                bottom25.StrokeThickness = 2;
                bottom25.Points.Add(new Point(widthYAchse + margin, linePoint));
                bottom25.Points.Add(new Point(xLeftMax, linePoint));
                bottom25.SetValue(Panel.ZIndexProperty, 9000);
                #endregion

                #region Schussanzeige 
                // Schussauswertung Vorbereiten
                double serialValue = 0;

                // Sum of the integer parts of the series' scores; 10.4 and 9.8 add up to 19.
                int tenValue = 0;
                // Shots in the current series that score above 10.1.
                int serialTenValue = 0;

                // Shots drawn so far; it is the column index of the next bar and triggers a series
                // summary every ten shots.
                int count = 0;

                // Milliseconds summed over the current series, reset together with the other
                // series totals.
                double timeAvg = 0;

                // Flächenanzeige Format erstellen 
                FormattedText format = null;

                // convexhull 
                List<ConvexhullPoint> convexHull = new List<ConvexhullPoint>();

                // Gibt es Schussdaten, gibt es schussdaten
                if ((shots != null && shots.Count > 0) && (elridexShots != null && elridexShots.Count > 0))
                {
                    #region Schwer mitlief Ermittlung

                    // GridDener
                    format = AddGrid(anzahl, yHeight, forground, count, format, widthYAchse, margin, barWidth, formatYAchse, top);

                    #endregion
                    #region Zeitberechnung

                    // The start time defaults to the first scatter point of the first shot. A
                    // StartProbe or StartMatch that is set replaces it, chosen by whether the
                    // first shot is a match shot; DateTime.MinValue counts as unset.
                    DateTime lastTime = elridexShots.First().First().Time;

                    if (!shots.First().IsMatch)
                    {
                        if (ProviderFactory.Instance.ShotSourceProvider.StartProbe != DateTime.MinValue)
                            lastTime = ProviderFactory.Instance.ShotSourceProvider.StartProbe;
                    }
                    else
                    {
                        if (ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
                            lastTime = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
                    }

                    #endregion

                    // Scatter lists are matched to shots by position. elridexShots needs one
                    // non-empty list for each shot; otherwise an exception is raised and caught
                    // below, leaving a partly drawn chart.
                    int i = 0;
                    // For each shot in order: score, time, series totals, hull points, bar, and
                    // the series summary when a series closes.
                    foreach (ElementTrace shot in shots)
                    {
                        // Schussbewertung ermitteln (Anlagenschuss hat Priorität, Hilfsmittlewert überschreibt den)
                        double val = shot.AnlagenShot != null ? shot.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)shot.X, (float)shot.Y), targettype, kaliber);

                        // Aktuele Scatershots
                        List<ElementTrace> scatter = elridexShots[i];
                        // A shot's time is normally the gap from lastTime to its last scatter
                        // point. When StartMatch is set there are two exceptions. The first shot,
                        // if it is a match shot and not also the last shot, counts from StartMatch
                        // to its own time. The last shot of a list whose first shot is not a match
                        // shot adds the gap from lastTime to StartMatch instead. lastTime then
                        // moves to this shot's last scatter point.
                        i++;

                        #region Zeitmessung 

                        // Wurde zwischen dem 1 Schuss und dem letzen Schuss eine Pause gemacht
                        if (count + 1 == shots.Count && ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
                        {
                            if (!shots.First().IsMatch)
                            {
                                // Gibt es nur einen Schuß
                                timeAvg = timeAvg + ProviderFactory.Instance.ShotSourceProvider.StartMatch.Subtract(lastTime).TotalMilliseconds;
                            }
                            else
                            {
                                // Gibt es mehrere Schuss, oder schon eine Pause
                                timeAvg = timeAvg + scatter.Last().Time.Subtract(lastTime).TotalMilliseconds;
                            }
                        }
                        else if (count == 0 && shot.IsMatch && ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
                        {
                            // Gibt es nur ein Schuß wird der erste Schuß ab der Scheibe gezählt
                            timeAvg = timeAvg + shot.Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartMatch).TotalMilliseconds;
                        }
                        else
                        {
                            // Gibt es mehrere Schuss, wird der erste Schuß ab der Scheibe gezählt
                            timeAvg = timeAvg + scatter.Last().Time.Subtract(lastTime).TotalMilliseconds;
                        }

                        // Letzte Zeit setzen
                        lastTime = scatter.Last().Time;
                        #endregion

                        // Wert in doublen runden , damit keine Fehlkalkulation entsteht
                        val = Math.Round(val, 1);

                        // Schussauswertung                      
                        serialValue = serialValue + val;
                        // The score was rounded to one decimal just above, so AddBar finds exact
                        // colour keys and bars land on whole rows. The int cast truncates, so 9.9
                        // adds 9.
                        tenValue = tenValue + (int)val;                        

                        // Wird ein Schuß höher als 10.1 gezählt
                        if (val > 10.1)
                            serialTenValue++;

                        // Schwerpunkt berechnung
                        double shotX = shot.AnlagenShot != null ? shot.AnlagenShot.X : shot.X;
                        // The hull centre uses the AnlagenShot coordinates when there are any, the
                        // same source as the score.
                        double shotY = shot.AnlagenShot != null ? shot.AnlagenShot.Y : shot.Y;
                        
                        #region Schwerpunkt über convexHull

                        // Punke in das Convexhul Format schreiben
                        GetKreisPunkte(new ConvexhullPoint(shotX, shotY), ref convexHull);

                        #endregion
                        #region Schuss Balken zeichnen

                        // BAlken inital vertikal
                        AddBar(colors, val, middle, axisWidth, barWidth, widthYAchse, margin, count, middlePoint);

                        
                        // Only before the first bar: a full-height line marks the left edge of the
                        // plot area.
                        if (count == 0)
                        {
                            // Linke Vertikale Linie
                            Polyline vLine = new Polyline();
                            vLine.Stroke = Brushes.Black;
                            vLine.Points.Add(new Point(widthYAchse + margin + (count * barWidth), 0));
                            vLine.Points.Add(new Point(widthYAchse + margin + (count * barWidth), mHeight));
                            vLine.SetValue(Panel.ZIndexProperty, 9000);
                            BackgroundCanvas.Children.Add(vLine);
                        }

                        // Incremented before the test, so count is the number of shots drawn: 10,
                        // 20 and so on, or the total.
                        count++;

                        // A series closes every ten shots and at the final shot, even if it then
                        // has fewer than ten.
                        if (count % 10 == 0 || count == shots.Count)
                        {
                            // Serien Trenner zeichnen
                            AddSerialTrenner(shots, count, widthYAchse, margin, anzahl, barWidth);

                            // Schussauswertung am Ende anzeigen
                            serialValue = Math.Round(serialValue, 1);

                            // Passes yHeight as the label font size and the column-number
                            // measurement from AddGrid as the X label height. Afterwards all
                            // series counters start over.
                            AddSerialTotalSum(shots, serialValue, tenValue, serialTenValue, timeAvg, convexHull, yHeight, count, widthYAchse, margin, anzahl, barWidth, formatYAchse, top, format);

                            // werte zurücksetzen
                            serialValue = 0;
                            serialTenValue = 0;
                            tenValue = 0;
                            timeAvg = 0;
                            // A fresh list, so the next series' hull does not include earlier
                            // shots.
                            convexHull = new List<ConvexhullPoint>();
                        }

                        #endregion
                    }

                    /// Trendlinie zeichenen
                    AddTrendLine(shots, middle, axisWidth, widthYAchse, margin, barWidth, middlePoint);
                }               
                #endregion

                // Wenn eine Linie auf einer anderen Linie liegt
                BackgroundCanvas.Children.Add(top25);
                // Added last, so these lines are drawn over the vertical lines that share ZIndex
                // 9000.
                BackgroundCanvas.Children.Add(bottom25);
                BackgroundCanvas.Children.Add(lineMiddle);
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed; elements already added to the canvas
                // stay.
                ProviderFactory.Instance.LoggerProvider.Log(e);
            }
        }
        #endregion

        #region Methoden

        #region Grafische Elemente
        /// <summary>
        /// Zeichnet neue Balken
        /// </summary>
        /// <param name="shotCount">balken nr, um das Balken XY position zu ermitteln</param>
        private void AddBar(Dictionary<double, SolidColorBrush> colors, double shotValue, double middle, double yHeight, double barWidth, double xLeftMax, double xLeftMaxMargin, int shotCount, double middleY)
        {
            // Callers pass the row height as yHeight and the Y label width as xLeftMax, with the
            // margin after it.
            Rectangle r1 = new Rectangle();

            if (colors == null)
            {
                r1.Fill = Brushes.LightSeaGreen;
            }
            else if (colors.ContainsKey(shotValue))
            {
                // Exact match on the rounded score.
                r1.Fill = colors[shotValue];
            }
            else if (shotValue > colors.Keys.First())
            {
                // Scores above the first key use its brush and all others use the last key's;
                // which keys come first and last follows the dictionary's enumeration order.
                r1.Fill = colors[colors.Keys.First()];
            }
            else
            {
                r1.Fill = colors[colors.Keys.Last()];
            }

            // Skalierung der Balkenhöhe definieren

            int differenz = (int)(Math.Round(shotValue - middle, 1) * 10);
            // Height counts whole tenths from the middle. Middle 10.4 and score 10.7 give 3 rows;
            // a score equal to the middle gives a zero-height bar.
            double height = yHeight * differenz;

            r1.Height = Math.Abs(height);
            r1.Width = barWidth;
            // Column x position: the plot start plus shotCount bar widths.
            r1.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (shotCount * barWidth));

            // Bars at or above the middle end at the middle line and rise above it; lower bars
            // hang below it.
            if (differenz >= 0)
                r1.SetValue(Canvas.TopProperty, middleY - height);
            else
                r1.SetValue(Canvas.TopProperty, middleY);


            BackgroundCanvas.Children.Add(r1);
        }

        /// <summary>
        /// Trendlinie zeichnen
        /// </summary>
        private void AddTrendLine(List<ElementTrace> shots, double middle, double yHeight, double xLeftMax, double xLeftMaxMargin, double barWidth, double middleY)
        {
            // One moving average per shot, in shot order.
            List<double> res = CalcTrendShots(shots);

            // At least two points are needed to draw a line.
            if (res.Count > 1)
            {
                Polyline trendLine = new Polyline();
                trendLine.Stroke = Brushes.Blue;
                trendLine.StrokeThickness = 2;
                // 9001 places the trend line above the middle and quarter lines at 9000.
                trendLine.SetValue(Panel.ZIndexProperty, 9001);

                // Balken inital vertikal
                int i = 0;

                // Balken zeichnen
                foreach (double shot in res)
                {
                    // ermittlung der differenz zur Mitte
                    int differenz = (int)(Math.Round(shot - middle, 1) * 10);

                    // Skalierung der Balkenhöhe definieren
                    double height = yHeight * differenz;

                    // Points sit at column centres and are scaled like the bars: tenths from the
                    // middle times the row height.
                    trendLine.Points.Add(new Point(xLeftMax + xLeftMaxMargin + (i * barWidth) + (barWidth / 2), middleY - height));

                    // Balken weiter setzen
                    i++;
                }
                BackgroundCanvas.Children.Add(trendLine);
            }
        }

        /// <summary>
        /// erzeugt serien twenner
        /// </summary>
        private void AddSerialTrenner(List<ElementTrace> shots, int shotCount, double xLeftMax, double xLeftMaxMargin, double anzahl, double barWidth)
        {
            // Trennerstich zeichnen
            Polyline vLine2 = new Polyline();
            vLine2.Stroke = Brushes.Black;            
            vLine2.SetValue(Panel.ZIndexProperty, 9000);

            // The final separator goes after the padded column count, so with 23 shots it sits
            // after column 30, where the grid ends.
            if (shotCount == shots.Count)
            {
                vLine2.Points.Add(new Point(xLeftMax + xLeftMaxMargin + (anzahl * barWidth), 0));
                vLine2.Points.Add(new Point(xLeftMax + xLeftMaxMargin + (anzahl * barWidth), mHeight));
            }
            else
            {
                vLine2.Points.Add(new Point(xLeftMax + xLeftMaxMargin + (shotCount * barWidth), 0));
                vLine2.Points.Add(new Point(xLeftMax + xLeftMaxMargin + (shotCount * barWidth), mHeight));
            }

            BackgroundCanvas.Children.Add(vLine2);
        }

        /// <summary>
        /// fügt die Gesamtauswertung für die Serie in das Diagramm
        /// </summary>
        private void AddSerialTotalSum(List<ElementTrace> shots, double serialSum, int totalSum, int innerTen, double timeSum, List<ConvexhullPoint> shotList, double fontSizeXAchse, int shotCount, double xLeftMax, double xLeftMaxMargin, double anzahl, double barWidth, FormattedText formatYAchse, int top, FormattedText formatXAchse)
        {
            SolidColorBrush forground2 = new SolidColorBrush(Colors.Black);

            // desc vorbereiten
            string desc = serialSum.ToString(CultureInfo.InvariantCulture);

            // nachangabe da es sonst im <10 wert falsch aussieht
            if (desc.IndexOf('.') == -1)
                desc += ".0";

            // Label definieren            
            Label lblAxis = new System.Windows.Controls.Label() { Content = desc, FontSize = fontSizeXAchse, FontWeight = FontWeights.Bold, Foreground = forground2, Name = "XAchseText_" + shotCount.ToString(), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };
            // Measured so the label can be right-aligned 5 px to the left of the series separator.
            FormattedText format = new FormattedText(lblAxis.Content.ToString(), CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(lblAxis.FontFamily.FamilyNames.First().Value), lblAxis.FontSize, lblAxis.Foreground);

            // Adding Bar
            if (shotCount == shots.Count)
            {
                lblAxis.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (anzahl * barWidth) - format.Width - 5);
                // Both branches use the same top: just below the column numbers, found from the
                // last Y row and the X label height.
                lblAxis.SetValue(Canvas.TopProperty, formatYAchse.Height * (top - 1) + formatYAchse.Height / 4 + formatXAchse.Height);
            }
            else
            {
                lblAxis.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (shotCount * barWidth) - format.Width - 5);
                lblAxis.SetValue(Canvas.TopProperty, formatYAchse.Height * (top - 1) + formatYAchse.Height / 4 + formatXAchse.Height);
            }

            // Beschriftung hinzufügen
            BackgroundCanvas.Children.Add(lblAxis);

            // Desc vorbereiten
            desc = totalSum.ToString() + " - " + innerTen.ToString() + "x";

            // Label definieren            
            lblAxis = new System.Windows.Controls.Label() { Content = desc, FontSize = fontSizeXAchse, FontWeight = FontWeights.Bold, Foreground = forground2, Name = "XAchseText_" + shotCount.ToString(), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };
            // Second line: the sum of integer parts and the count above 10.1, for example "98 -
            // 3x", placed under the first line by its own height.
            format = new FormattedText(lblAxis.Content.ToString(), CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(lblAxis.FontFamily.FamilyNames.First().Value), lblAxis.FontSize, lblAxis.Foreground);

            // Adding Bar
            if (shotCount == shots.Count)
            {
                lblAxis.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (anzahl * barWidth) - format.Width - 5);
                lblAxis.SetValue(Canvas.TopProperty, formatYAchse.Height * (top - 1) + formatYAchse.Height / 4 + formatXAchse.Height + format.Height);
            }
            else
            {
                lblAxis.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (shotCount * barWidth) - format.Width - 5);
                lblAxis.SetValue(Canvas.TopProperty, formatYAchse.Height * (top - 1) + formatYAchse.Height / 4 + formatXAchse.Height + format.Height);
            }

            // Beschriftung hinzufügen
            BackgroundCanvas.Children.Add(lblAxis);

            // Desc vorbereiten            
            DateTime next = new DateTime(1977, 1, 1, 0, 0, 0);
            // The summed milliseconds are added to a fixed midnight so the time of day reads as
            // elapsed time. Hours appear only after one full hour; 185000 ms shows "03:05".
            next = next.AddMilliseconds(timeSum);

            desc = next.Hour > 0 ? next.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : next.ToString("mm:ss", CultureInfo.InvariantCulture);

            // Label definieren            
            lblAxis = new System.Windows.Controls.Label() { Content = desc, FontSize = fontSizeXAchse, FontWeight = FontWeights.Bold, Foreground = forground2, Name = "XAchseText_" + shotCount.ToString(), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };            
            // First column of the closing series: count 20 gives 1, then 10; count 23 gives 2,
            // then 20. The time and diameter labels start half a margin to the right of that
            // column.
            int lastShotCount = 0;

            if (shotCount % 10 == 0)
                lastShotCount = (int)(shotCount / 10.0) - 1;
            else
                lastShotCount = (int)(shotCount / 10.0);

            lastShotCount = lastShotCount * 10;

            // Adding Bar            
            lblAxis.SetValue(Canvas.LeftProperty, (xLeftMax + xLeftMaxMargin * 1.5) + (lastShotCount * barWidth));            
            lblAxis.SetValue(Canvas.TopProperty, formatYAchse.Height * (top - 1) + formatYAchse.Height / 4 + formatXAchse.Height);

            // Beschriftung hinzufügen
            BackgroundCanvas.Children.Add(lblAxis);

            // Shot Ausgabe

            // Desc vorbereiten            
            double width = 0;
            ConvexhullPoint center = new ConvexhullPoint(0, 0);

            // The provider fills center and width from the hull points of the series; width is
            // doubled, rounded to one decimal, and shown after "Ø" with a "mm" suffix.
            ProviderFactory.Instance.SmallestCircleProvider.Calc(shotList.ToList(), ref center, ref width);

            width = Math.Round(width * 2, 1);
            desc = width.ToString(CultureInfo.InvariantCulture);
            
            // nachangabe da es sonst im <10 wert falsch aussieht
            if (desc.IndexOf('.') == -1)
                desc += ".0";

            // Label definieren            
            lblAxis = new System.Windows.Controls.Label() { Content = "Ø " + desc + "mm", FontSize = fontSizeXAchse, FontWeight = FontWeights.Bold, Foreground = forground2, Name = "XAchseText_" + shotCount.ToString(), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };
                        
            // Adding Bar            
            lblAxis.SetValue(Canvas.LeftProperty, (xLeftMax + xLeftMaxMargin * 1.5) + (lastShotCount * barWidth));            
            // Uses the height of the second total label, the last one measured, to sit under the
            // time label.
            lblAxis.SetValue(Canvas.TopProperty, formatYAchse.Height * (top - 1) + formatYAchse.Height / 4 + formatXAchse.Height + format.Height);
            
            // Beschriftung hinzufügen
            BackgroundCanvas.Children.Add(lblAxis);
        }

        /// <summary>
        /// erzeugt grid
        /// </summary>
        private FormattedText AddGrid(double anzahl, double fontSizeXAchse, SolidColorBrush forground, int shotCount, FormattedText formatXAchse, double xLeftMax, double xLeftMaxMargin, double barWidth, FormattedText formatYAchse, int top)
        {
            #region Achsenbeschriftung und Gitter

            // X-Achse Initializieren
            for (int axis = 0; axis < anzahl; axis++)
            {
                // Achsenlegende Vorbereiten
                Label lblAxis = new System.Windows.Controls.Label() { Content = axis + 1, FontSize = fontSizeXAchse, Foreground = forground, Name = "XAchseText_" + shotCount.ToString(), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };
                // Each column number is measured so it can be centred in its column.
                formatXAchse = new FormattedText(lblAxis.Content.ToString(), CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(lblAxis.FontFamily.FamilyNames.First().Value), lblAxis.FontSize, lblAxis.Foreground);
                
                // Achsenlegende
                lblAxis.SetValue(Canvas.LeftProperty, xLeftMax + xLeftMaxMargin + (axis * barWidth) + ((barWidth - formatXAchse.Width) / 2));
                // Column numbers sit just below the last Y row; the dashed column lines end at the
                // same height.
                lblAxis.SetValue(Canvas.TopProperty, formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5);
                BackgroundCanvas.Children.Add(lblAxis);

                // Vertikale Linie zeichnen
                Polyline vLine = new Polyline();
                {
                    vLine.Stroke = Brushes.Black;
                    vLine.StrokeDashArray = new DoubleCollection { 2 };
                }
                vLine.Points.Add(new Point(xLeftMax + xLeftMaxMargin + (axis * barWidth), 0));
                vLine.Points.Add(new Point(xLeftMax + xLeftMaxMargin + (axis * barWidth), formatYAchse.Height * (top - 1) + formatYAchse.Height / 2.5));

                BackgroundCanvas.Children.Add(vLine);
            }

            #endregion
            // Returns the measurement of the last column number, which InitControl passes on as
            // the X label height. With anzahl 0 the incoming value comes back unchanged.
            return formatXAchse;
        }
        #endregion

        #region Events
        /// <summary>
        /// Die Methode  berechnet den Durchschnittswert bei mehr als 5 Schüssen neu
        /// </summary>        
        private List<double> CalcTrendShots(List<ElementTrace> shots)
        {
            // res receives one average per shot; innerShots holds the latest scores, at most five.
            List<double> res = new List<double>();
            List<double> innerShots = new List<double>();

            foreach (ElementTrace shot in shots)
            {
                // Hinzufügen
                double val = shot.AnlagenShot != null ? shot.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)shot.X, (float)shot.Y), mTarget, mKaliber);
                // Scores are averaged unrounded; only each average is rounded to one decimal.
                innerShots.Add(val);

                // Auswerten
                res.Add(Math.Round((double)innerShots.Sum() / innerShots.Count, 1));

                //Löschen
                if (innerShots.Count == 5)
                    innerShots.Remove(innerShots.First());
            }
            // After the fifth score the oldest is dropped, so the sixth average covers shots 2 to
            // 6. Example: 10.0, 10.2 and 10.4 give 10.0, 10.1 and 10.2.
            return res;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Redraws from the stored fields so the layout follows the new size.
            InitControl(mShots, mTarget, mKaliber, mColors, mElridexShots);
        }

        /// <summary>
        /// Adds points on a circle around p with radius getKaliberSize / 20, about one per degree,
        /// so the series hull covers the outline of each shot and not only its centre.
        /// </summary>
        private void GetKreisPunkte(ConvexhullPoint p, ref List<ConvexhullPoint> list)
        {
            // Radius des Kalibers berechnen
            double radius = ProviderFactory.Instance.CalcProvider.getKaliberSize(mKaliber) / 20;

            // Steps of one degree, in radians, over a full turn.
            for (double i = 0; i < Math.PI * 2; i = i + (1 * Math.PI / 180))
            {
                ConvexhullPoint tmp = new ConvexhullPoint(radius * Math.Sin(i), radius * Math.Cos(i));
                // Moves each circle offset to p's position.
                list.Add(new ConvexhullPoint(p.x + tmp.x, p.y + tmp.y));
            }
        } 
        #endregion
        #endregion
    }
}
