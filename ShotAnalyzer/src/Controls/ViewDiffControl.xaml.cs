/*
 * Draws a shooting target as rings on BGCanvas and, on BackgroundCanvas, overlays what
 * ElementTrace aim traces show around each shot: convex hold areas, trace lines and centre markers
 * for three windows (seconds before, milliseconds before and after the shot), plus crosses at the
 * averaged position of a series. Input is either Elemente, one shot's trace, or ShotElemente, a
 * series keyed by index. With Elemente alone, a block of ten shots is fetched from
 * ShotSourceProvider around ActualShotNumber. CreateTarget runs first, because it sets the centre,
 * scale and marker size that every overlay uses. Each redraw clears the old shapes through
 * RemoveAllShots, collects new ones in the Add methods, then places them with the Draw methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls
{
	/// <summary>
	/// Interaktionslogik für ViewDiffControl.xaml
	/// </summary>
	public partial class ViewDiffControl
	{
		#region Variablen

		/// <summary>
		/// Taste für das Vergrößern / Verkleinern der Scheibe
		/// </summary>
		private System.Windows.Input.Key mZoomKey = System.Windows.Input.Key.D1;

		/// <summary>
		/// Enthält die Verschiebung der Mitte
		/// </summary>
		private double[] mElridexDiverence = new double[2] { 0, 0 };

		/// <summary>
		/// Das Probe Symbol
		/// </summary>
		private Polygon mProbeSymbol;

		/// <summary>
		/// Die laufende Schussnummer
		/// </summary>
		private int mShotNumber;

		/// <summary>
		/// Wenn true, wird nur die Scheibe angezeigt.
		/// </summary>
		private bool mIsOnlyTarget;

		/// <summary>
		/// Wenn true, wird die Schussnummer angezeigt.
		/// </summary>
		private bool mUseShotNumber;

		/// <summary>
		/// Enthält den aktuellen Elementtrace
		/// </summary>
		private ElementTrace mActualShot;

		/// <summary>
		/// Enthält die aktuelle Schussnummer
		/// </summary>
		private int mActualShotNbr;

		/// <summary>
		///  Die Liste der Elemente eines Schusses
		/// </summary>
		private List<ElementTrace> mElemente;

		/// <summary>
		/// Das Dictionary mit den Elementen je Schuss
		/// </summary>
		private Dictionary<int, List<ElementTrace>> mShotElemente;

		/// <summary>
		/// Das Liste für die Mitte der Haltefläche Vorladen 
		/// </summary>
		private Dictionary<string, Ellipse> mCenterPointSecondBeforeList;

		/// <summary>
		/// Das Liste für die Mitte der Haltefläche Millisekunden Vorladen 
		/// </summary>
		private Dictionary<string, Ellipse> mCenterPointMsBeforeList;

		/// <summary>
		/// Das Liste für die Mitte der Haltefläche Nachladen 
		/// </summary>
		private Dictionary<string, Ellipse> mCenterPointSecondAfterList;

		/// <summary>
		/// Das Liste für Positionskreuz Vorladen 
		/// </summary>
		private List<Polyline> mOverAllSecondBeforeCross;

		/// <summary>
		/// Das Liste für die Positionskreuz Millisekunden Vorladen 
		/// </summary>
		private List<Polyline> mOverAllMsBeforeCross;

		/// <summary>
		/// Das Liste für Positionskreuz Nachladen 
		/// </summary>
		private List<Polyline> mOverAllSecondAfterCross;

		/// <summary>
		/// Das Liste für die Haltefläche Vorladen 
		/// </summary>
		private List<Polyline> mShotHoldArea;

		/// <summary>
		/// Das Liste für die Haltefläche Millisekunden Vorladen  
		/// </summary>
		private List<Polyline> mShotHoldAreaMsBefore;

		/// <summary>
		///  Das Liste für die Haltefläche Nachladen
		/// </summary>
		private List<Polyline> mShotHoldAreaAfter;

		/// <summary>
		/// Das Liste für die Haltefläche Line Vorladen
		/// </summary>
		private List<Polyline> mShotHoldingLine;

		/// <summary>
		///  Das Liste für die Haltefläche Line Millisekunden Vorladen
		/// </summary>
		private List<Polyline> mShotHoldingLineMsBefore;

		/// <summary>
		///  Das Liste für die Haltefläche Line Nachladen
		/// </summary>
		private List<Polyline> mShotHoldingLineAfter;

		/// <summary>
		/// Das ZIndex wenn beim Schuss zeichnen.
		/// </summary>
		private int mZIndex;

		/// <summary>
		/// Der Schussbeginn
		/// </summary>
		private int mSerienStart;

		/// <summary>
		/// Die Größe eines Schusses auf der Scheibe
		/// </summary>
		private double _shotSize;

		/// <summary>
		/// Die X-Koordinate der Scheibenmitte
		/// </summary>
		private double _centerX;

		/// <summary>
		/// Die Y-Koordinate der Scheibenmitte
		/// </summary>
		private double _centerY;

		/// <summary>
		/// Der Skalierungsfaktor der Scheibe
		/// </summary>
		private double _factor;

		#endregion

		#region Ereignisse

		/// <summary>
		/// Ereignis für das ändern eines Schusses
		/// </summary>
		public ChangeShot OnChangeShot;

		/// <summary>
		/// Ereignis für das abspielen eines Schusses
		/// </summary>
		public PlayShot OnPlayShot;

		#endregion

		#region Konstruktoren	

		/// <summary>
		/// Der Konstruktor
		/// </summary>
		public ViewDiffControl()
		{
			// InitializeComponent has to run before anything touches the named elements such as
			// BGCanvas, BackgroundCanvas or the legend swatches. The constructor itself draws
			// nothing; the first target comes from UserControl_SizeChanged, ReInit or a property
			// setter.
			InitializeComponent();
			// TargetType and Kaliber are only a snapshot here. CreateTarget reads both again from
			// the TargetProvider on every draw, so the provider's current values win over anything
			// set through these properties.
			TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
			Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
		}

        private void SetLanguage()
        {
			// Called from ViewDiffControl_OnLoaded. It does nothing when the factory or its
			// LanguageProvider is missing; otherwise each caption is fetched by its text key.
			if (ProviderFactory.Instance != null && ProviderFactory.Instance.LanguageProvider != null)
			{
				var db = ProviderFactory.Instance.LanguageProvider;
                Shot.Content = db.GetText("Text265"); // Schuss:
                HoldingArea.Content = db.GetText("Text379"); // Haltefläche
                Position.Content = db.GetText("Text380"); // Position:
                MidPoint.Content = db.GetText("Text381"); // Mitte:
                HoldingLine.Content = db.GetText("Text447"); // Linie:
            }
        }

		#endregion

		#region Eigenschaften

		/// <summary>
		/// Sets or gets the zoom step
		/// </summary>
		public System.Windows.Input.Key ZoomStep
		{
			get { return mZoomKey; }
			set
			{
				// Any key is accepted. GetZoomStep maps D1 to D8 onto 1 to 8, D9 and D0 onto 9,
				// and every other key onto 1.
				mZoomKey = value;
			    // Changing the step redraws the rings and rebuilds the series with the
			    // ElridexDiverence shift reset.
			    CreateTarget();
			    InitControlAllShots(true, true);
			}
		}

		/// <summary>
		/// Das aktuelle Eintragstyp
		/// </summary>
		public Target TargetType
		{
			// Set from the TargetProvider in the constructor and again at the start of each
			// CreateTarget. It selects the ring radii, the black area, the label spacing, the
			// marker-size formula and the stroke thickness used by every overlay.
			get;
			set;
		}


		/// <summary>
		/// Das aktuelle Kaliber
		/// </summary>
		public Kaliber Kaliber
		{
			// Refreshed from the provider in CreateTarget. There, getKaliberSize(Kaliber) widens
			// the fitting radius and sets the diameter of every shot marker.
			get;
			set;
		}

		/// <summary>
		/// Lädt die Elemente für das Diagram
		/// </summary>
		public List<ElementTrace> Elemente
		{
			get { return mElemente; }
			set
			{
                // Setting a single trace drops any series, so InitControlAllShots rebuilds a
                // ten-shot block from ShotSourceProvider around ActualShotNumber. A non-null
                // mElemente is also what allows the actual shot's centre markers to be
                // highlighted.
                ShowAllShots = true;
				mShotElemente = null;
				mElemente = value;
				// CreateTarget is not called here. The ring scale, which depends on the shots,
				// stays as computed at the last resize or ReInit until the next one.
				InitControlAllShots(true,false);
			}
		}

		/// <summary>
		/// Gets or sets the actual shot number.
		/// </summary>
		/// <value>
		/// The live shot number.
		/// </value>
		public int ActualShotNumber
		{
			// This is the 1-based number of the shot in focus, compared with the running numbers
			// that InitControlAllShots hands out (block start plus one, upwards). Setting it
			// redraws nothing. It takes effect on the next redraw, and 0 stops a block from being
			// built from Elemente.
			get { return mActualShotNbr; }
			set { mActualShotNbr = value; }
		}

		/// <summary>
		/// Wenn true, wird nur die Scheibe angezeigt mit allen Schüssen
		/// </summary>
		public bool IsOnlyTarget
		{
			get { return mIsOnlyTarget; }
			set
			{
				// Stores the flag and redraws the rings and the single-shot overlay through
				// ReInit, which also zeroes ElridexDiverence.
				mIsOnlyTarget = value;
				ReInit();

			}
		}

		/// <summary>
		/// Wenn true, wird die Schussnummer angezeigt.
		/// </summary>
		public bool UseShotNumber
		{
			get { return mUseShotNumber; }
			set
			{
				// Stores the flag, then redraws the same way as IsOnlyTarget, through ReInit.
				mUseShotNumber = value;
				ReInit();
			}
		}

		/// <summary>
		/// Lädt die Elemente für das Diagram
		/// </summary>
		public Dictionary<int, List<ElementTrace>> ShotElemente
		{
			// The series keys are zero-based positions. Keys divisible by 10 trigger the extra
			// table step in InitControlAllShots when the series holds more than ten lists.
			get { return mShotElemente; }
			set
			{
				// A given series replaces the single trace. With mElemente null, the series is
				// drawn as it is, nothing is fetched from ShotSourceProvider, and no centre marker
				// gets the highlight, since the highlight needs mElemente.
				mShotElemente = value;
                ShowAllShots = true;
				mElemente = null;
				InitControlAllShots(true,false);
			}
		}

		/// <summary>
		/// Lädt die Werte für die Mittelpunktes-Verschiebung
		/// </summary>
		public double[] ElridexDiverence
		{
			// Two entries, a shift in X and in Y. The getter hands out the array itself, so
			// CalcMoving zeroes whatever array was last assigned here, including one still held by
			// the caller.
			get { return mElridexDiverence; }
			set { mElridexDiverence = value; }
		}

		/// <summary>
		/// Konfiguraton für das Bild hinzufügen
		/// </summary>
		public Configuration Configuration
		{
			// Assigned from ActualConfig in ViewDiffControl_OnLoaded. The Add methods read window
			// lengths, colours and the correction mode from here, while many of their on/off
			// checks read ActualConfig directly.
			get;
			set;
		}


        private bool ShowAllShots { get; set; }
		#endregion

		#region Private Methoden

		/// <summary>
		/// Gibt den Abstand zum Bild oben und unten und links und rechts, wie groß der freie Rand zwischen Bild und Kreisen sein soll, entsprechend der Zoomfaktors.
		/// </summary>
		/// <returns></returns>
		private int GetZoomStep()
		{
		    // Maps the number keys to a ring index. CreateTarget passes the result to getMaxRadius
		    // to pick the starting radius of the view, which a far-out shot can still widen up to
		    // the ring-1 cap.
		    switch (mZoomKey)
		    {
                case System.Windows.Input.Key.D9:
                case System.Windows.Input.Key.D0:
		            return 9;
		        case System.Windows.Input.Key.D8:
		            return 8;
		        case System.Windows.Input.Key.D7:
                    return 7;
                case System.Windows.Input.Key.D6:
                    return 6;
                case System.Windows.Input.Key.D5:
                    return 5;
                case System.Windows.Input.Key.D4:
                    return 4;
                case System.Windows.Input.Key.D3:
                    return 3;
                case System.Windows.Input.Key.D2:
                    return 2;
                case System.Windows.Input.Key.D1:
                    return 1;
		        default:
		            return 1;
		    }

		}

		/// <summary>
		/// Zeichnet die Zielscheibe
		/// </summary>
		private void CreateTarget()
		{
		    // The rings are built once per CreateTarget and then stay unchanged. Caching the
		    // canvas as a bitmap lets WPF reuse the rendered rings and labels while the overlay on
		    // BackgroundCanvas is rebuilt.
		    BGCanvas.CacheMode = new BitmapCache();
		    // The canvas is cleared before the size check, so an unsized control ends up with an
		    // empty target. In that case _centerX, _centerY, _factor and _shotSize keep their
		    // values from the last successful draw.
		    BGCanvas.Children.Clear();

			//Bildhöhe und Breite holen
            var width = (int)(ActualWidth == 0.0 ? Width : ActualWidth);
            // ActualWidth and ActualHeight are 0 before the first layout pass, so the explicit
            // Width and Height are used until then. Both results are cast to int, which drops any
            // fraction of a pixel.
            var height = (int)(ActualHeight == 0.0 ? Height : ActualHeight);

			// Wenn wir keine Höhe und Breite haben - schlug die Initialisierung noch nicht fehl
			if (width <= 0 || height <= 0) return;

			// Refreshed from the provider before the radius and the sizes below use them.
			Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
			TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;

			//Radius des Zielscheibenmittelpunktes zurück.
			var radius = ProviderFactory.Instance.CalcProvider.getMaxRadius(GetZoomStep(), TargetType) / 2d;

			// Mittelpunkt berechnen	
			var centerX = _centerX = width / 2.0;
			var centerY = _centerY = height / 2.0;
			// drawingSize is half the shorter side. An 800 × 600 control has its centre at (400,
			// 300) and a drawingSize of 300, so the outermost radius of the view spans 300 pixels
			// and always fits the smaller dimension.
			var drawingSize = (width >= height ? height : width) / 2.0;
			// xy is true when the height is the limiting side. Then only the shot's Y offset can
			// push it out of view, so the fitting step below compares Y; on a tall control it
			// compares X.
			var xy = width >= height;

            // Chooses the hit to keep in view. The first hit of Elemente and the first hit of each
            // ShotElemente list are compared by Result, using the AnlagenShot's Result when there
            // is one. The hit with the smallest Result is kept, and ties stay with the earlier
            // candidate.
            ElementTrace shot = null;
		    if (Elemente != null && Elemente.Count > 0)
		    {
                shot = Elemente.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
		    }

            if (ShotElemente != null && ShotElemente.Count > 0)
            {
                foreach (var bar in ShotElemente.Select(n => n.Value))
                {
                    var elementTrace = bar.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
                    if (elementTrace != null)
                    {
                        if (shot == null)
                        {
                            shot = elementTrace;
                        }
                        else if ((shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result) >
                                 (elementTrace.AnlagenShot != null ? elementTrace.AnlagenShot.Result : elementTrace.Result))
                        {
                            shot = elementTrace;
                        }
                    }
                }
            }

            // Enlarges the radius so the chosen hit fits. Its absolute X or Y, plus
            // kaliberSize/20, is scaled by 10 into the scale of radius. Example: Y = -3.0 with
            // kaliberSize 4.5 gives (3.0 + 0.225) × 10 = 32.25, which replaces any smaller radius
            // on a wide control.
            if (shot != null)
            {
                var x = Math.Abs(shot.AnlagenShot != null ? shot.AnlagenShot.X : shot.X);
                var y = Math.Abs(shot.AnlagenShot != null ? shot.AnlagenShot.Y : shot.Y);
                x += ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) / 20d;
                x *= 10;
                y += ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) / 20d;
                y *= 10;
                if (xy)
                {
                    if (y > radius)
                    {
                        radius = y;
                    }
                }
                else if (x > radius)
                {
                    radius = x;
                }
            }

            // The radius is capped at getMaxRadius(1, TargetType), taken without the halving
            // applied to the starting radius, so no zoom step and no shot can widen the view past
            // that value.
            if (radius > ProviderFactory.Instance.CalcProvider.getMaxRadius(1, TargetType))
            {
                radius = ProviderFactory.Instance.CalcProvider.getMaxRadius(1, TargetType);
            }

			//Farbe den Hintergrund, nicht der auf wird noch sichtbar.
            var brush = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));
            // A frozen brush can no longer change, so WPF can share it without tracking changes.
            // The grey shows wherever the rings leave the canvas uncovered.
            brush.Freeze();
            BGCanvas.Background = brush;
			

			// factor turns target units into pixels: drawingSize 300 over radius 150 gives 2.
			// _factor is raised tenfold below, so trace coordinates, which are a tenth of these
			// units, map straight to pixels (20 in this example).
			var factor = _factor = drawingSize/radius; // Verschiebungsfaktor für die Zielscheibe
			// dotrheight sizes the filled black disc and decides which ring strokes turn white.
			// dotrheight2 decides which ring is the first to be filled black and which labels turn
			// white. Both are multiplied by 10 and halved to match eRadius.
			var dotrheight = ProviderFactory.Instance.CalcProvider.getBlackTargetSize(TargetType) * 10.0 / 2;
			var dotrheight2 = ProviderFactory.Instance.CalcProvider.getFirstBlackNumberTargetSize(TargetType) * 10.0 / 2;

            // _shotSize is the marker diameter in pixels, computed from the local factor before
            // the tenfold raise: kaliberSize/5 × factor on Luftgewehr10m, kaliberSize/2 × factor
            // otherwise. Example: kaliberSize 4.5 and factor 2 give 1.8 px or 4.5 px.
            _shotSize = TargetType == Target.Luftgewehr10m ? (ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) / 5d) * factor : (ProviderFactory.Instance.CalcProvider.getKaliberSize(Kaliber) / 2d) * factor;

			// This must happen before the ring loop. GetEllipse sets the stroke thickness to
			// _factor/10, which then equals factor, one target unit in pixels.
			_factor = _factor*10;

			// drawingDot limits the black disc and the black ring fill to the first ring that
			// reaches dotrheight2. Later rings get no fill and let the black show through them.
			var drawingDot = false;
			int count = 0;
			SolidColorBrush brushblack = Brushes.Black;
            brushblack.Freeze();
			// Eleven rings, i = 1 to 11, each with radius getMaxRadius(i)/2 × factor. They are
			// added in loop order, so within the canvas each later ring lies on top of the earlier
			// ones.
			for (var i = 1; i <= 11; i++)
			{
				var eRadius = ProviderFactory.Instance.CalcProvider.getMaxRadius(i, TargetType)/2d;
                var size = eRadius * factor; // Radius * der Zielscheibe faktor = Größe der Zielscheibe
				// aDistance is getDistance in pixels. The label font size is two thirds of it, and
				// each label is pulled half of it inward from its ring line.
				var aDistance = ProviderFactory.Instance.CalcProvider.getDistance(TargetType) * factor;
				var aTargetEllipse = GetEllipse(i, size, centerX, centerY, count);
			    // The first ring at or inside dotrheight2 adds the black disc of radius dotrheight
			    // just before itself, named TargetEllipse_255 through GetEllipse, and is then
			    // filled black itself.
			    if (dotrheight2 >= eRadius && !drawingDot)
			    {
					//Hier ist das Schwarzen Innenkreis
					if (!drawingDot)
					{
					    var iniScale = dotrheight * factor;
                        var innerCircle = GetEllipse(255, iniScale, centerX, centerY, count);
						innerCircle.Fill = brushblack;
						BGCanvas.Children.Add(innerCircle);
					}


					// Hier ist der Komplett schwarzer Kreis mit Beginn der Schwarzen nummer
					aTargetEllipse.Fill = brushblack;
					drawingDot = true;
			    }

			    // A stroke turns white once its ring lies strictly inside the black disc, so it
			    // shows against the black. On Luftgewehr10m, rings 10 and 11 are also filled
			    // white.
			    aTargetEllipse.Stroke = dotrheight > eRadius ? Brushes.White : Brushes.Black;
			    if (i >= 10 && TargetType == Target.Luftgewehr10m)
			    {
			        aTargetEllipse.Fill = Brushes.White;
			    }
			    BGCanvas.Children.Add(aTargetEllipse);

				// Only rings 1 to 8 are numbered. Each number appears four times, left, right,
				// above and below the centre, and its text is white where the ring lies within
				// dotrheight2.
				if (i <= 8)
				{
					Label block;
					
                    var fontSize = aDistance / 1.5; // Einstellung der Zielscheibe
					var foregroundColor = dotrheight2 >= eRadius ? Brushes.White : Brushes.Black;

					block = new Label();

					// FormattedText only measures the number in the label's font, so each label
					// can be centred on its anchor point. The throwaway Label above supplies that
					// font family.
					var txt = new FormattedText(i + "", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
						new Typeface(block.FontFamily.FamilyNames.First().Value), fontSize, foregroundColor);

					for (var j = 0; j < 4; j++)
					{
						block = new Label
						{
							Content = i + "",
							FontSize = fontSize, 
							Foreground = foregroundColor,
							Name = "TargetText_" + i + "_" +(i + 1),
							Padding = new Thickness(0),
							Margin = new Thickness(0),
							HorizontalContentAlignment = HorizontalAlignment.Left,
							VerticalContentAlignment = VerticalAlignment.Top
						};

						switch (j)
						{
							// Example for case 0: centre (400, 300), size 120, aDistance 20 and a
							// text width of 10 give left = 400 − 5 − 120 + 10 = 285, just inside
							// the left edge of the ring.
							case 0:
								block.SetValue(Canvas.LeftProperty, centerX - txt.Width / 2 - size + aDistance / 2);
								block.SetValue(Canvas.TopProperty, centerY - txt.Height / 2 - txt.Height / 27);
								break;
							case 1:
								block.SetValue(Canvas.LeftProperty, centerX - txt.Width / 2 + size - aDistance / 2);
								block.SetValue(Canvas.TopProperty, centerY - txt.Height / 2 - txt.Height / 27);
								break;
							case 2:
								block.SetValue(Canvas.LeftProperty, centerX  - txt.Width / 2);
								block.SetValue(Canvas.TopProperty, centerY - txt.Height / 2 - txt.Height / 27 - size + aDistance / 2);
								break;
							case 3:
								block.SetValue(Canvas.LeftProperty, centerX - txt.Width / 2);
						        block.SetValue(Canvas.TopProperty, centerY - txt.Height / 2 - txt.Height / 27 + size - aDistance / 2);
								break;
						}

					    BGCanvas.Children.Add(block);
					}
				}
			}
		}

		/// <summary>
		/// Returns an unfilled circle of radius x centred on (centerX, centerY). Its bounding box
		/// starts at the centre minus x and is 2x wide and high. The name carries i, so the disc
		/// built with 255 can be told apart from the ring ellipses.
		/// </summary>
		private Ellipse GetEllipse(int i, double x, double centerX, double centerY, int count)
		{
            var aTargetEllipse = new Ellipse
		    {
		        Name = "TargetEllipse_" + i
		    };

		    aTargetEllipse.SetValue(Canvas.LeftProperty, centerX - x);
			aTargetEllipse.SetValue(Canvas.TopProperty, centerY - x);
			count = count + 1;
			aTargetEllipse.Width = x * 2;
			aTargetEllipse.Height = x * 2;

			// The stroke is one target unit wide, because CreateTarget has already multiplied
			// _factor by 10 before calling this.
			aTargetEllipse.StrokeThickness = _factor / 10; // circle line thickness
			return aTargetEllipse;
		}

		/// <summary>
		/// Initializes the settings.
		/// </summary>
		private void InitSettings()
		{
			// Paints the legend swatches from the saved colours. For each of the three windows,
			// the area swatch, the line stroke, the midpoint and both cross parts take the same
			// colour. It reads ActualConfig, so ViewDiffControl_OnLoaded loads the configuration
			// before calling it.
			Configuration configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			
            SecondBeforeColor.Background = new SolidColorBrush(configuration.SecondsBeforShotColor.ToWPFColor());
            SecondBeforeHoldingLineColor.Stroke = new SolidColorBrush(configuration.SecondsBeforShotColor.ToWPFColor());
            SecondBeforeMidPointColor.Fill = new SolidColorBrush(configuration.SecondsBeforShotColor.ToWPFColor());
            SecondBeforePositionCrossColor1.Fill = new SolidColorBrush(configuration.SecondsBeforShotColor.ToWPFColor());
            SecondBeforePositionCrossColor2.Fill = new SolidColorBrush(configuration.SecondsBeforShotColor.ToWPFColor());

            MsBeforeColor.Background = new SolidColorBrush(configuration.MillisecondsBeforShotColor.ToWPFColor());
			MsBeforeHoldingLineColor.Stroke = new SolidColorBrush(configuration.MillisecondsBeforShotColor.ToWPFColor());
			MsBeforeMidPointColor.Fill = new SolidColorBrush(configuration.MillisecondsBeforShotColor.ToWPFColor());
			MsBeforePositionCrossColor1.Fill = new SolidColorBrush(configuration.MillisecondsBeforShotColor.ToWPFColor());
			MsBeforePositionCrossColor2.Fill = new SolidColorBrush(configuration.MillisecondsBeforShotColor.ToWPFColor());

			SecondAfterColor.Background = new SolidColorBrush(configuration.SecondsAfterShotColor.ToWPFColor());
			SecondAfterHoldingLineColor.Stroke = new SolidColorBrush(configuration.SecondsAfterShotColor.ToWPFColor());
			SecondAfterMidPointColor.Fill = new SolidColorBrush(configuration.SecondsAfterShotColor.ToWPFColor());
			SecondAfterPositionCrossColor1.Fill = new SolidColorBrush(configuration.SecondsAfterShotColor.ToWPFColor());
			SecondAfterPositionCrossColor2.Fill = new SolidColorBrush(configuration.SecondsAfterShotColor.ToWPFColor());

		}


		/// <summary>
		/// Initialisiert das Ziel
		/// </summary>
		private void InitControl(bool visible,bool reset_moving)
		{
			// This is the single-shot redraw used by ReInit, and by UserControl_SizeChanged when
			// no series is set. It draws only mElemente and no overall crosses. Hold areas and
			// lines still need mActualShot, which this path does not set, so they appear only if
			// an earlier series redraw left it non-null.
			try
			{
                Cursor = Cursors.Wait;
				// The z counter restarts at 0 for each redraw. RemoveAllShots must come before any
				// Add call, because it creates the empty collections those methods append to.
				mZIndex = 0;
				RemoveAllShots();
				CalcMoving(mElemente,reset_moving);
				// Loads the configuration when nothing is loaded yet, since every Add method below
				// reads ActualConfig.
				if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null)
				{
			    ProviderFactory.Instance.ConfigurationProvider.Load();
				}

				// This overload reads Elemente without a table position or shot number, so its
				// centre markers carry Tag −1 and are never highlighted.
				InitCenterPoints(visible);
				DrawCenterPoints();
				// Areas and lines are collected per window here and reach the canvas only in
				// DrawHoldAreas and DrawHoldingLines. The z-indexes, not this call order, decide
				// what lies on top.
				AddShotHoldAreaSecondBefore(mElemente);
				AddShotHoldingLineSecondBefore(mElemente);

				AddShotHoldAreaMsBefore(mElemente);
				AddShotHoldingLineMsBefore(mElemente);

				AddShotHoldAreaSecondAfter(mElemente);
				AddShotHoldingLineSecondAfter(mElemente);

				DrawHoldAreas();
				DrawHoldingLines();

                Cursor = null;

			}
			catch(Exception)
			{
			}

            // Reached whether or not an exception was caught above, so the wait cursor is cleared
            // either way.
            Cursor = null;
		}

		/// <summary>
		/// Initialisiert das Ziel
		/// </summary>
		private void InitControlAllShots(bool visible,bool reset_moving)
		{
			// This is the series redraw. It picks the shots to show, the current one
			// (mActualShot), the running shot numbers and the table positions. It then builds
			// centre markers, hold areas and lines for each shown shot, plus the overall crosses.
			// An exception ends it in the catch, before the Draw calls place what was collected.
			try
			{
			    mZIndex = 0;
				CalcMoving(mElemente,reset_moving);
				RemoveAllShots();
				var aStart = 0;
				// A block is built only when no series was given, a single trace is set and
				// ActualShotNumber is not 0. In every other case, mSerienStart keeps its previous
				// value (0 at the start).
				if (mShotElemente == null || mShotElemente.Count == 0)
				{
                    if (mElemente != null && mActualShotNbr != 0)
                    {
                        var shot = mElemente.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
                        
                        if (shot != null)
                        {
                            // mSerienStart is the zero-based start of the ten-shot block that
                            // holds the actual shot. Shot 23 gives (23 − 1) / 10 × 10 = 20, while
                            // shots 1 to 10 give 0.
                            if (mActualShotNbr - 1 >= 10)
                            {
                                mSerienStart = (mActualShotNbr - 1) / 10 * 10;
                            }
                            else
                            {
                                mSerienStart = 0;
                            }

                            //Alle Schüsse holen
                            var anl = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                                n => n.Where(m => m.Result != ShotValue.NoHit && m.IsMatch == shot.IsMatch).FirstOrDefault() != null)
                                .ToList().OrderBy(n => n.First(m => m.Result != ShotValue.NoHit).Time).ToList();
                            // anl holds every shot list from ShotSourceProvider that has a hit of
                            // the same IsMatch kind as the current shot, ordered by the time of
                            // its first hit. The block starting at mSerienStart is keyed by list
                            // index, so shot 23 yields keys 20 to 29.
                            mShotElemente = new Dictionary<int, List<ElementTrace>>();
                            //Wir holen alle 10er aus der Liste
                            var count = mSerienStart;
                            foreach (
                                var val in
                                    anl.Skip(mSerienStart).Take(10).ToList())
                            {
                                mShotElemente.Add(count, val);
                                count++;
                            }
                        }
                    }
				}

                // The running 1-based number of the next shown shot. Shot numbers and
                // ActualShotNumber share this scale, so block 20 numbers its shots from 21
                // upwards.
                mShotNumber = mSerienStart + 1;

                // currentPos is the table position stored in each centre marker's Tag and raised
                // through OnChangeShot on a click. It starts at 1 and advances once per shot, plus
                // one extra step per group of ten.
                var currentPos = 1;

                if (mShotElemente != null)
		        {
                    // On an empty dictionary, FirstOrDefault yields a default pair with a null
                    // Value, so no probe symbol is made. The First call below then throws, and the
                    // catch ends the redraw.
                    var shotlist = mShotElemente.FirstOrDefault().Value;
                    if (shotlist != null)
                    {
                        var shot = shotlist.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
                        if (shot != null)
                        {
                            CreateProbeSymbol(shot.IsMatch);
                        }

                    }
                    var shot1 = mShotElemente.First().Value.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
                    // For match shots, the positions are pushed past the non-match shots: one step
                    // per non-match list, one per group of ten started, plus two. Example: 25 such
                    // lists give 1 + 25 + 3 + 1 + 1 = 31.
                    if (shot1 != null && shot1.IsMatch)
                    {
                        var shotext = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(
                            n => n.Where(m => m.Result != ShotValue.NoHit && !m.IsMatch).FirstOrDefault() != null).Count();
                        currentPos += shotext;
                        currentPos += shotext % 10 == 0 ? shotext / 10 : shotext / 10 + 1;
                        currentPos++;
                        //Schleife für die Label
                        currentPos++;
                    }
                    if (mShotElemente.Count > 0)
                    {
                        // Skips the earlier blocks. A block starting at 20 adds 20 / 10 + 20 = 22
                        // steps, one per earlier shot and one per finished ten.
                        if (mSerienStart > 0)
                        {
                            currentPos += (mSerienStart / 10);
                            currentPos += mSerienStart;
                        }
                    }

                    // listOfShots holds the first hit of each list that has one. Skipping
                    // ActualShotNumber − mShotNumber entries picks the current shot: shot 23 in
                    // block 20 skips 23 − 21 = 2 and takes the third. A negative count acts as 0
                    // in Skip, and a count past the end yields null.
                    var listOfShots = mShotElemente.Where(n => n.Value.FirstOrDefault(m => m.Result != ShotValue.NoHit) != null).Select(n => n.Value.FirstOrDefault(m => m.Result != ShotValue.NoHit));
                    //Das ist der aktuelle Schuss
                    mActualShot = listOfShots.Skip(mActualShotNbr - mShotNumber).FirstOrDefault();
		        }

				if (mShotElemente != null)
				{
					foreach (var item in mShotElemente)
					{
					    var val = item.Value;
					    var anlagenShot = val.FirstOrDefault(n => n.Result != ShotValue.NoHit);
					    // With ViewDiffOnlyShot set, only the current shot's list is drawn. If no
					    // current shot was found, all lists are drawn. aStart counts the drawn
					    // lists.
					    if (!Configuration.ViewDiffOnlyShot || mActualShot == null || mActualShot == anlagenShot)
					    {
					        aStart = aStart + 1;
					        // Passes currentPos as the click Tag and mShotNumber as the shot
					        // number. The centre markers compare that number with ActualShotNumber
					        // to choose the one to highlight.
					        InitCenterPoints(val, visible, currentPos, mShotNumber);
					        AddShotHoldAreaSecondBefore(item.Value);
					        AddShotHoldingLineSecondBefore(item.Value);

					        AddShotHoldAreaMsBefore(item.Value);
					        AddShotHoldingLineMsBefore(item.Value);

					        AddShotHoldAreaSecondAfter(item.Value);
					        AddShotHoldingLineSecondAfter(item.Value);
					        // mZIndex rises by one per drawn shot, so later shots lie above
					        // earlier ones. mShotNumber and currentPos count drawn shots only, so
					        // in only-shot mode the single drawn shot gets the block's first
					        // number.
					        mZIndex++;
                            mShotNumber++;
					        currentPos++;
					        // Only a series longer than ten gets this extra step, taken after each
					        // key divisible by 10 (0, 10, 20 and so on).
					        if (mShotElemente.Count > 10 && item.Key%10 == 0)
					        {
					            currentPos++;
					        }
					    }
					}
				}

			    // The overall crosses are built after the loop because they average over the whole
			    // of mShotElemente, including shots skipped in only-shot mode.
			    AddOverAllMidPointSecondBefore();
				AddOverAllMidPointMsBefore();
				AddOverAllMidPointSecondAfter();
				
				// Nothing collected reaches the canvas before this point. Centre markers go on
				// first, then crosses, then areas and lines, and the z-indexes set the final
				// stacking.
				DrawCenterPoints();
				DrawOverallMidPoints();

				DrawHoldAreas();
				DrawHoldingLines();

			}
			catch (Exception)
			{
			}
		}

        #region Add Liner
        /// <summary>
		/// Add middle points millisecond before
		/// </summary>
		private void AddOverAllMidPointMsBefore()
		{
			// Places a cross at the series' average millisecond-window position. For each shot,
			// the corrected trace points from MillisecondsBeforeShot before the shot up to, but
			// not including, its time are hulled and averaged. Those per-shot points are hulled
			// and averaged again. It returns early without a series or when this cross is switched
			// off.
			if(mShotElemente == null || Configuration.ViewDiffShowHoldingAreaMsBeforeCross == false)
				return;

			//Collect
			var convexList = new List<ConvexhullPoint>();
			foreach (var item in mShotElemente)
			{
				var convexListMs = new List<ConvexhullPoint>();
			    //pos shot inside
				//Get first shot
				var shot = item.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit);
				if(shot != null)
				{
					// correction moves the trace into the AnlagenShot's frame. With automatic
					// correction it is the offset between AnlagenShot and shot position: shot X
					// 1.2 and AnlagenShot X 1.5 shift every point by +0.3. Otherwise the
					// AnlagenShot's ManualCorrection is used. Without an AnlagenShot, both
					// components stay 0.
					var correction = new double[2];
					if (shot.AnlagenShot != null)
					{
						if (Configuration.IsAutomaticCorrection)
						{
							correction[0] = shot.AnlagenShot.X - shot.X;
							correction[1] = shot.AnlagenShot.Y - shot.Y;
							
						}
						else
						{
							correction[0] = shot.AnlagenShot.ManualCorrection[0];
							correction[1] = shot.AnlagenShot.ManualCorrection[1];
						}
					}
					var startTime = shot.Time.AddMilliseconds(-(Configuration.MillisecondsBeforeShot));
					foreach (var n in item.Value.Where(n => n.Time >= startTime && n.Time < shot.Time))
					{
						convexListMs.Add(new ConvexhullPoint(n.X + correction[0], n.Y + correction[1]));
					}
					//Calculate Middle Point
                    if (convexListMs.Count > 0)
                    {
                        // The midpoint is the plain average of the hull vertices, so interior
                        // points don't count. Example: (0,0), (2,0), (0,2) and (0.5,0.5) hull to
                        // three vertices, which average to (0.667, 0.667).
                        var convexPointsMs = Convexhull.convexhull(convexListMs.ToArray());
                        if (convexPointsMs != null && convexPointsMs.Count() > 0)
                        {
                            var convexPointMs = new ConvexhullPoint((convexPointsMs.Sum(n => n.x) / convexPointsMs.Count()),
                                    (convexPointsMs.Sum(n => n.y) / convexPointsMs.Count()));

                            convexList.Add(convexPointMs);
                        }
                    }
					
				}
			}

            // The second hull is checked for null or no points before use, just like the per-shot
            // hulls, so a series without any window points gets no cross.
            var convexPoints = Convexhull.convexhull(convexList.ToArray());
			if(convexPoints == null || convexPoints.Count() == 0)
				return;

            var convexPoint = new Point(convexPoints.Sum(n => n.x) / convexPoints.Count(),
                        convexPoints.Sum(n => n.y) / convexPoints.Count());
			// The cross is two polylines, a horizontal and a vertical bar. Each is _shotSize × 10
			// long and centred on the point mapped to pixels as centre + value × _factor;
			// _shotSize 1.8 gives bars 18 px long.
			var canvas1 = new Polyline();
			canvas1.Name="MsBeforeHoldArea_" + (mOverAllMsBeforeCross.Count + 1);
			// The stroke is _factor / 9 on Luftgewehr10m and _factor / 3 otherwise. With _factor
			// 20 that is about 2.2 or 6.7 px; all the overlay outlines below use the same rule.
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
			{
				canvas1.StrokeThickness = _factor / 9;
			}
			else
			{
				canvas1.StrokeThickness = _factor / 3;
			}
			canvas1.Stroke = (new SolidColorBrush(Configuration.MillisecondsBeforShotColor.ToWPFColor())); // circle line color
			canvas1.Opacity = 1;
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor - ((_shotSize * 10) / 2),
						_centerY + convexPoint.Y * _factor));
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor + ((_shotSize * 10) / 2),
						_centerY + convexPoint.Y * _factor));
			// die größe der Kreis eines Schusses
		    canvas1.SetValue(Panel.ZIndexProperty, 9202);
            // The fixed z-indexes 9202 and 9203 keep this cross above every per-shot shape, whose
            // fixed values end at 9002. The seconds-before cross uses 9200/9201 and the after
            // cross 9204/9205.
            mOverAllMsBeforeCross.Add(canvas1);

			canvas1 = new Polyline();
			canvas1.Name = "MsBeforeHoldArea_" + (mOverAllMsBeforeCross.Count + 1);
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
			{
				canvas1.StrokeThickness = _factor / 9;
			}
			else
			{
				canvas1.StrokeThickness = _factor / 3;
			}
			canvas1.Stroke = (new SolidColorBrush(Configuration.MillisecondsBeforShotColor.ToWPFColor())); // circle line color
			canvas1.Opacity = 1;
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor,
						_centerY + convexPoint.Y * _factor - (_shotSize * 10 / 2)));
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor,
						_centerY + convexPoint.Y * _factor + ((_shotSize * 10) / 2)));
			canvas1.SetValue(Panel.ZIndexProperty, 9203);
			mOverAllMsBeforeCross.Add(canvas1);
		}


		/// <summary>
		/// Add middle points secounds before
		/// </summary>
		private void AddOverAllMidPointSecondBefore()
		{
			// Unlike the other two crosses, this one does not scan the trace. It takes the stored
			// Phase2HalteflaecheMiddlePoint of each list's first hit, hulls those points and
			// places the cross at the average of the hull vertices.
			if(mShotElemente == null || Configuration.ViewDiffShowHoldingAreaSecondBeforeCross == false)
				return;
		
			//Collect
			var convexList = new List<ConvexhullPoint>();
			foreach(var item in mShotElemente)
			{
                //pos middle inside
                convexList.Add(item.Value.Where(n => n.Result != ShotValue.NoHit)
                    .Select(n => n.Phase2HalteflaecheMiddlePoint).FirstOrDefault());
			}
            // Each series list adds exactly one entry above, including a list without a hit, so
            // the hull sees one point per list.
            var convexPoints = Convexhull.convexhull(convexList.ToArray());

			if (convexPoints == null || convexPoints.Count() == 0)
				return;
			var convexPoint = new Point(convexPoints.Sum(n => n.x) / convexPoints.Count(), 
						convexPoints.Sum(n => n.y) / convexPoints.Count());
			var canvas1 = new Polyline();
			canvas1.Name="SecondBeforeHoldArea_" + (mOverAllSecondBeforeCross.Count + 1);
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
			{
				canvas1.StrokeThickness = _factor / 9;
			}
			else
			{
				canvas1.StrokeThickness = _factor / 3;
			}
			canvas1.Stroke = (new SolidColorBrush(Configuration.SecondsBeforShotColor.ToWPFColor())); // circle line color
			canvas1.Opacity = 1;

			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor - ((_shotSize * 10) / 2),
						_centerY + convexPoint.Y * _factor)); // die größe der Kreis eines Schusses
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor + ((_shotSize * 10) / 2),
						_centerY + convexPoint.Y * _factor)); // die größe der Kreis eines Schusses
			canvas1.SetValue(Panel.ZIndexProperty, 9200);
			mOverAllSecondBeforeCross.Add(canvas1);

			canvas1 = new Polyline();
			canvas1.Name = "SecondBeforeHoldArea_" + (mOverAllSecondBeforeCross.Count + 1);
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
			{
				canvas1.StrokeThickness = _factor / 9;
			}
			else
			{
				canvas1.StrokeThickness = _factor / 3;
			}
			canvas1.Stroke = (new SolidColorBrush(Configuration.SecondsBeforShotColor.ToWPFColor())); // circle line color
			canvas1.Opacity = 1;

			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor,
						_centerY + convexPoint.Y * _factor - (_shotSize * 10 / 2))); // die größe der Kreis eines Schusses
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor,
						_centerY + convexPoint.Y * _factor + ((_shotSize * 10) / 2))); // die größe der Kreis eines Schusses
			canvas1.SetValue(Panel.ZIndexProperty, 9201);
			mOverAllSecondBeforeCross.Add(canvas1);
		}

		/// <summary>
		/// Add middle points secounds after
		/// </summary>
		private void AddOverAllMidPointSecondAfter()
		{
			// Uses the same two-stage averaging as the millisecond cross, over the window from
			// SecondsAfterShotMin to SecondsAfterShotMax after the shot, both ends included. Both
			// bounds go straight into AddMilliseconds, so they are read as milliseconds.
			if(mShotElemente == null || Configuration.ViewDiffShowHoldingAreaSecondAfterCross == false)
				return;
						
			//Collect
			var convexList = new List<ConvexhullPoint>();
			foreach(var item in mShotElemente)
			{
				var convexListAfter = new List<ConvexhullPoint>();
				//pos shot inside
				//Get first shot
                var shot = item.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit);
				if (shot != null)
				{
					var correction = new double[2];
					if (shot.AnlagenShot != null)
					{
						if (Configuration.IsAutomaticCorrection)
						{
							correction[0] = shot.AnlagenShot.X - shot.X;
							correction[1] = shot.AnlagenShot.Y - shot.Y;
						}
						else
						{
							correction[0] = shot.AnlagenShot.ManualCorrection[0];
							correction[1] = shot.AnlagenShot.ManualCorrection[1];
						}
					}
					var startTime = shot.Time.AddMilliseconds(Configuration.SecondsAfterShotMin);
					var endTime = shot.Time.AddMilliseconds(Configuration.SecondsAfterShotMax);
					foreach (var n in item.Value.Where(n => n.Time >= startTime && n.Time <= endTime))
					{
						convexListAfter.Add(new ConvexhullPoint(n.X + correction[0], n.Y + correction[1]));
					}
					//Calculate Middle Point
                    if (convexListAfter.Count > 0)
                    {
                        var convexPointsAfter = Convexhull.convexhull(convexListAfter.ToArray());
                        if (convexPointsAfter != null && convexPointsAfter.Count() > 0)
                        {
                            var convexPointAfter = new ConvexhullPoint(convexPointsAfter.Sum(n => n.x) / convexPointsAfter.Count(),
                                 convexPointsAfter.Sum(n => n.y) / convexPointsAfter.Count());
                            convexList.Add(convexPointAfter);
                        }
                    }
					
				}
			}

            var convexPoints = Convexhull.convexhull(convexList.ToArray());
            if (convexPoints == null || convexPoints.Count() == 0)
				return;

            var convexPoint = new Point(
                convexPoints.Sum(n => n.x) / convexPoints.Count(),
                convexPoints.Sum(n => n.y) / convexPoints.Count());
			var canvas1 = new Polyline();
			canvas1.Name="MsBeforeHoldArea_" + (mOverAllSecondAfterCross.Count + 1);
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
			{
				canvas1.StrokeThickness = _factor / 9;
			}
			else
			{
				canvas1.StrokeThickness = _factor / 3;
			}
			canvas1.Stroke = (new SolidColorBrush(Configuration.SecondsAfterShotColor.ToWPFColor())); // circle line color
			canvas1.Opacity = 1;
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor - ((_shotSize * 10) / 2),
						_centerY + convexPoint.Y * _factor)); // die größe der Kreis eines Schusses
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor + ((_shotSize * 10) / 2),
						_centerY + convexPoint.Y * _factor)); // die größe der Kreis eines Schusses
			canvas1.SetValue(Panel.ZIndexProperty, 9204);
			mOverAllSecondAfterCross.Add(canvas1);

			canvas1 = new Polyline();
			canvas1.Name="MsBeforeHoldArea_" + (mOverAllSecondAfterCross.Count + 1);
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
			{
				canvas1.StrokeThickness = _factor / 9;
			}
			else
			{
				canvas1.StrokeThickness = _factor / 3;
			}
			canvas1.Stroke = (new SolidColorBrush(Configuration.SecondsAfterShotColor.ToWPFColor())); // circle line color
			canvas1.Opacity = 1;
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor,
						_centerY + convexPoint.Y * _factor - (_shotSize * 10 / 2))); // die größe der Kreis eines Schusses
			canvas1.Points.Add(new Point(_centerX + convexPoint.X * _factor,
						_centerY + convexPoint.Y * _factor + ((_shotSize * 10) / 2))); // die größe der Kreis eines Schusses
			canvas1.SetValue(Panel.ZIndexProperty, 9205);
			mOverAllSecondAfterCross.Add(canvas1);
		}

        /// <summary>
        /// Draws the over all mid points.
        /// </summary>
	    private void DrawOverallMidPoints()
	    {
            // Adds the three cross collections to BackgroundCanvas as they are. RemoveAllShots
            // replaces each collection with a new one first, so one redraw does not add the same
            // cross twice.
            if (mOverAllSecondBeforeCross != null)
            {
                foreach (var element in mOverAllSecondBeforeCross)
                {
                    BackgroundCanvas.Children.Add(element);
                }
            }
            if (mOverAllMsBeforeCross != null)
            {
                foreach (var element in mOverAllMsBeforeCross)
                {
                    BackgroundCanvas.Children.Add(element);
                }
            }
            if (mOverAllSecondAfterCross != null)
            {
                foreach (var element in mOverAllSecondAfterCross)
                {
                    BackgroundCanvas.Children.Add(element);
                }
            }
	    }


        /// <summary>
        /// Draws the hold areas.
        /// </summary>
        private void DrawHoldAreas()
        {
            // Moves every area and border built during this redraw onto BackgroundCanvas. There is
            // no Contains check, so this relies on RemoveAllShots having taken the previous shapes
            // off and emptied the collections.
            if (mShotHoldArea != null)
            {
                foreach (var element in mShotHoldArea)
                {
                    BackgroundCanvas.Children.Add(element);
                }
            }
            if (mShotHoldAreaMsBefore != null)
            {
                foreach (var element in mShotHoldAreaMsBefore)
                {
                    BackgroundCanvas.Children.Add(element);
                }
            }
            if (mShotHoldAreaAfter != null)
            {
                foreach (var element in mShotHoldAreaAfter)
                {
                    BackgroundCanvas.Children.Add(element);
                }
            }
        }

        /// <summary>
        /// Draws the holding lines.
        /// </summary>
        private void DrawHoldingLines()
        {
            // Works like DrawHoldAreas, for the trace lines of the three windows. Their stacking
            // against the areas comes from the z-indexes set in the Add methods.
            if (mShotHoldingLine != null)
            {
                foreach (var element in mShotHoldingLine)
                {
                    BackgroundCanvas.Children.Add(element);
                }
            }
            if (mShotHoldingLineMsBefore != null)
            {
                foreach (var element in mShotHoldingLineMsBefore)
                {
                    BackgroundCanvas.Children.Add(element);
                }
            }
            if (mShotHoldingLineAfter != null)
            {
                foreach (var element in mShotHoldingLineAfter)
                {
                    BackgroundCanvas.Children.Add(element);
                }
            }
        }

        
        /// <summary>
		/// Add shot center
		/// </summary>
		private void AddShotCenter()
		{
            // Builds a red cross at a shot centre and stores it in mOverAllSecondBeforeCross, so
            // it is drawn and removed together with the seconds-before cross. Without
            // ViewDiffOnlyShot, the centre is the average of the hull vertices of all first hits,
            // using AnlagenShot positions where present. With it, the centre is the current shot's
            // own position.
            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot && mActualShot == null)
                return;
			var correctionX = mActualShot.AnlagenShot != null ? mActualShot.AnlagenShot.X : mActualShot.X;
			var correctionY = mActualShot.AnlagenShot != null ? mActualShot.AnlagenShot.Y : mActualShot.Y;

            if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot)
            {
                var convexList = new List<ConvexhullPoint>();
                foreach (var item in mShotElemente)
                {
                    var shot = item.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit);
                    if (shot != null)
                    {
                        var x = shot.AnlagenShot != null ? shot.AnlagenShot.X : shot.X;
                        var y = shot.AnlagenShot != null ? shot.AnlagenShot.Y : shot.Y;

                        convexList.Add(new ConvexhullPoint(x,
                                y));
                    }
                }

                var centeredPoints = Convexhull.convexhull(convexList.ToArray());
                if (centeredPoints == null || centeredPoints.Count() == 0)
                {
                    return;
                }

                correctionX = centeredPoints.Sum(n => n.x) / centeredPoints.Count();
                correctionY = centeredPoints.Sum(n => n.y) / centeredPoints.Count();
            }


            var canvas1 = new Polyline();
			canvas1.Name="ActShotPoint_" + (mOverAllSecondBeforeCross.Count + 1);
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
			{
				canvas1.StrokeThickness = _factor / 9;
			}
			else
			{
				canvas1.StrokeThickness = _factor / 3;
			}
			canvas1.Stroke = (new SolidColorBrush(System.Windows.Media.Colors.Red)); // circle line color
			canvas1.Opacity = 1;

			canvas1.Points.Add(new Point(_centerX + correctionX * _factor - ((_shotSize * 10) / 2),
						_centerY + correctionY * _factor)); // die größe der Kreis eines Schusses
			canvas1.Points.Add(new Point(_centerX + correctionX * _factor + ((_shotSize * 10) / 2),
						_centerY + correctionY * _factor)); // die größe der Kreis eines Schusses
			// The z-indexes 9102 and 9103 put this cross above the highlighted centre markers
			// (9000 to 9002) and below the overall crosses (9200 and up).
			canvas1.SetValue(Panel.ZIndexProperty, 9102);
			mOverAllSecondBeforeCross.Add(canvas1);

			canvas1 = new Polyline();
			canvas1.Name = "ActShotPoint_" + (mOverAllSecondBeforeCross.Count + 1);
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
			{
				canvas1.StrokeThickness = _factor / 9;
			}
			else
			{
				canvas1.StrokeThickness = _factor / 3;
			}
			canvas1.Stroke = (new SolidColorBrush(System.Windows.Media.Colors.Red)); // circle line color
			canvas1.Opacity = 1;

			canvas1.Points.Add(new Point(_centerX + correctionX * _factor,
						_centerY + correctionY * _factor - (_shotSize * 10 / 2))); // die größe der Kreis eines Schusses
			canvas1.Points.Add(new Point(_centerX + correctionX * _factor,
						_centerY + correctionY * _factor + ((_shotSize * 10) / 2))); // die größe der Kreis eines Schusses
			canvas1.SetValue(Panel.ZIndexProperty, 9103);
            mOverAllSecondBeforeCross.Add(canvas1);
		}

        /// <summary>
		/// Add shot hold area second before
		/// </summary>
		/// <param name="elemente">The elemente.</param>
		private void AddShotHoldAreaSecondBefore(List<ElementTrace> elemente)
		{
			// Builds one shot's seconds-before hold area: the corrected trace points of that
			// window, hulled and drawn as a filled polyline plus a separate outline. Nothing is
			// built when the area is switched off or when no current shot is known.
			var configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			if(!configuration.ViewDiffShowHoldingAreaSecondBefore || mActualShot == null)
				return;
            
            var convexList = new List<ConvexhullPoint>();
			var shot = elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
			if(shot != null)
			{
				var correction = new double[2];
				if (shot.AnlagenShot != null)
				{
					if (Configuration.IsAutomaticCorrection)
					{
						correction[0] = shot.AnlagenShot.X - shot.X;
						correction[1] = shot.AnlagenShot.Y - shot.Y;

					}
					else
					{
						correction[0] = shot.AnlagenShot.ManualCorrection[0];
						correction[1] = shot.AnlagenShot.ManualCorrection[1];
					}
				}
				// SecondsBeforeShot is in seconds, hence the × 1000: a value of 1.5 starts the
				// window 1500 ms before the shot. Points at the shot's own time are left out.
				var startTime = shot.Time.AddMilliseconds(-(configuration.SecondsBeforeShot * 1000));
				foreach (var item in elemente.Where(n => n.Time >= startTime && n.Time < shot.Time))
				{
                    convexList.Add(new ConvexhullPoint(item.X + correction[0], item.Y + correction[1]));
				}
                if (convexList.Count > 0)
                {
                    var convexPoints = Convexhull.convexhull(convexList.ToArray());


                    if (convexPoints != null && convexPoints.Count() > 0)
                    {
                        // canvas1 carries only the fill and canvas2 only the outline. Both get the
                        // same hull vertices mapped to pixels, with the first vertex repeated at
                        // the end to close the shape.
                        var canvas1 = new Polyline
                                          {
                                              Name = "HoldArea_" + (mShotHoldArea.Count + 1),
                                          };

                        if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
                        {
                            canvas1.StrokeThickness = _factor / 9;
                        }
                        else
                        {
                            canvas1.StrokeThickness = _factor / 3;
                        }

                        canvas1.StrokeEndLineCap = PenLineCap.Round;
                        canvas1.StrokeStartLineCap = PenLineCap.Round;
                        canvas1.StrokeLineJoin = PenLineJoin.Round;
                        // Shots other than the current one are drawn at half opacity with a grey
                        // outline. The current shot is drawn fully opaque with an outline in a
                        // fixed highlight colour.
                        canvas1.Opacity = mActualShot != shot ? 0.5 : 1; // background circle opacity
                        canvas1.Fill = (new SolidColorBrush(configuration.SecondsBeforShotColor.ToWPFColor())); // circle line color


                        var canvas2 = new Polyline
                                            {
                                                Name = "HoldAreaBorder_" + (mShotHoldArea.Count + 1),
                                                StrokeEndLineCap = PenLineCap.Round,
                                                StrokeStartLineCap = PenLineCap.Round,
                                                StrokeLineJoin = PenLineJoin.Round
                                            };

                        if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
                        {
                            canvas2.StrokeThickness = _factor / 9;
                        }
                        else
                        {
                            canvas2.StrokeThickness = _factor / 3;
                        }
                        canvas2.Stroke = (mActualShot != shot ? new SolidColorBrush(Colors.Gray) : new SolidColorBrush(System.Windows.Media.Color.FromRgb(0X50, 0xD6, 0xFF))); // circle line color
                        canvas2.Opacity = mActualShot != shot ? 0.5 : 1; // background circle opacity

                        foreach (var point in convexPoints)
                        {
                            canvas1.Points.Add(new Point(_centerX + point.x * _factor,
                                _centerY + point.y * _factor)); // die größe der Kreis eines Schusses
                            canvas2.Points.Add(new Point(_centerX + point.x * _factor,
                                _centerY + point.y * _factor)); // die größe der Kreis eines Schusses
                        }
                        canvas1.Points.Add(new Point(_centerX + convexPoints[0].x * _factor,
                            _centerY + convexPoints[0].y * _factor)); // die größe der Kreis eines Schusses
                        canvas2.Points.Add(new Point(_centerX + convexPoints[0].x * _factor,
                            _centerY + convexPoints[0].y * _factor)); // die größe der Kreis eines Schusses

                        // Other shots sit at the running mZIndex (0, 1, 2 and so on). The current
                        // shot's fill and outline get 8996 and 8997: above all other shots, above
                        // the current after-window area (8994/8995) and below its millisecond area
                        // (8998/8999).
                        canvas1.SetValue(Panel.ZIndexProperty, mActualShot != shot ? mZIndex : 8996);
                        canvas2.SetValue(Panel.ZIndexProperty, mActualShot != shot ? mZIndex : 8997);

                        // When the current shot's area arrives, every area already in the list is
                        // set to 0.5 opacity and moved to one z-index. That z-index is taken from
                        // the first element already at 0.5, or is mZIndex when there is none.
                        // Areas added later belong to other shots and come in dimmed anyway.
                        if (mActualShot == shot)
                        {
                            var last = mShotHoldArea.FirstOrDefault(n => n.Opacity == 0.5);
                            var max = mZIndex;
                            if (last != null)
                            {
                                max = (int)last.GetValue(Panel.ZIndexProperty);
                            }
                            foreach (var element in mShotHoldArea)
                            {
                                element.SetValue(Panel.ZIndexProperty, max);
                                element.Opacity = 0.5;
                                // Only the outlines are recoloured grey. The fill polylines, told
                                // apart by their name prefix, have no stroke to change.
                                if (element.Name.IndexOf("HoldAreaBorder_") != -1)
                                {
                                    element.Stroke = (new SolidColorBrush(Colors.Gray));
                                }
                            }

                        }

                        // Stored but not drawn yet: DrawHoldAreas puts the fill and then the
                        // outline on the canvas at the end of the redraw.
                        mShotHoldArea.Add(canvas1);
                        mShotHoldArea.Add(canvas2);
                    }
                }
					
			}
		}

        /// <summary>
		/// Add shoot hold area millisecond before
		/// </summary>
		/// <param name="elemente">The elemente.</param>
		private void AddShotHoldAreaMsBefore(List<ElementTrace> elemente)
		{
			// Works like the seconds-before area, for the MillisecondsBeforeShot window, which is
			// already in milliseconds, with z 8998/8999 for the current shot. It also writes the
			// hull average back to the shot as Phase2Halteflaeche200MiddlePoint, so the
			// ElementTrace object itself is changed.
			var configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			if(!configuration.ViewDiffShowHoldingAreaMsBefore || mActualShot == null)
				return;
            var convexList = new List<ConvexhullPoint>();
            var shot = elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
			if (shot != null)
			{
				var correction = new double[2];
				if (shot.AnlagenShot != null)
				{
					if (Configuration.IsAutomaticCorrection)
					{
						correction[0] = shot.AnlagenShot.X - shot.X;
						correction[1] = shot.AnlagenShot.Y - shot.Y;

					}
					else
					{
						correction[0] = shot.AnlagenShot.ManualCorrection[0];
						correction[1] = shot.AnlagenShot.ManualCorrection[1];
					}
				}

				var startTime = shot.Time.AddMilliseconds(-(configuration.MillisecondsBeforeShot));
				foreach (var item in elemente.Where(n => n.Time >= startTime && n.Time < shot.Time))
				{
                    convexList.Add(new ConvexhullPoint(item.X + correction[0], item.Y + correction[1]));
				}
                if (convexList.Count > 0)
                {
                    var convexPoints = Convexhull.convexhull(convexList.ToArray());
                    if (convexPoints != null && convexPoints.Count() > 0)
                    {
                        //store mid point
                        shot.Phase2Halteflaeche200MiddlePoint = new ConvexhullPoint(convexPoints.Sum(n => n.x)/convexPoints.Count(),
                                convexPoints.Sum(n => n.y)/convexPoints.Count());

                        var canvas1 = new Polyline
                                          {
                                              Name = "HoldAreaMs_" + (mShotHoldArea.Count + 1),
                                              StrokeEndLineCap = PenLineCap.Round,
                                              StrokeStartLineCap = PenLineCap.Round,
                                              StrokeLineJoin = PenLineJoin.Round
                                          };
                        if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
                        {
                            canvas1.StrokeThickness = _factor / 9;
                        }
                        else
                        {
                            canvas1.StrokeThickness = _factor / 3;
                        }

                        canvas1.Opacity = mActualShot != shot ? 0.5 : 1; // background circle opacity
                        canvas1.Fill = (new SolidColorBrush(configuration.MillisecondsBeforShotColor.ToWPFColor())); // circle line color


                        var canvas2 = new Polyline
                                          {
                                              Name = "HoldAreaMsBorder_" + (mShotHoldArea.Count + 1),
                                              StrokeEndLineCap = PenLineCap.Round,
                                              StrokeStartLineCap = PenLineCap.Round,
                                              StrokeLineJoin = PenLineJoin.Round
                                          };
                        if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
                        {
                            canvas2.StrokeThickness = _factor / 9;
                        }
                        else
                        {
                            canvas2.StrokeThickness = _factor / 3;
                        }

                        canvas2.Stroke = (mActualShot != shot ? new SolidColorBrush(Colors.Gray) : new SolidColorBrush(System.Windows.Media.Color.FromRgb(0X50, 0xD6, 0xFF))); // circle line color
                        canvas2.Opacity = mActualShot != shot ? 0.5 : 1; // background circle opacity

                        foreach (var point in convexPoints)
                        {
                            canvas1.Points.Add(new Point(_centerX + point.x * _factor,
                                _centerY + point.y * _factor));
                            canvas2.Points.Add(new Point(_centerX + point.x * _factor,
                                _centerY + point.y * _factor));
                        }
                        canvas1.Points.Add(new Point(_centerX + convexPoints[0].x * _factor,
                            _centerY + convexPoints[0].y * _factor));
                        canvas2.Points.Add(new Point(_centerX + convexPoints[0].x * _factor,
                            _centerY + convexPoints[0].y * _factor));

                        canvas1.SetValue(Panel.ZIndexProperty, mActualShot != shot ? mZIndex : 8998);
                        canvas2.SetValue(Panel.ZIndexProperty, mActualShot != shot ? mZIndex : 8999);
                        if (mActualShot == shot)
                        {
                            var last = mShotHoldAreaMsBefore.FirstOrDefault(n => n.Opacity == 0.5);
                            var max = mZIndex;
                            if (last != null)
                            {
                                max = (int)last.GetValue(Panel.ZIndexProperty);
                            }
                            foreach (var element in mShotHoldAreaMsBefore)
                            {
                                element.SetValue(Panel.ZIndexProperty, max);
                                element.Opacity = 0.5;
                                // Outlines are told apart from fills by the HoldAreaMsBorder_ name
                                // prefix, so only they turn grey.
                                if (element.Name.IndexOf("HoldAreaMsBorder_") != -1)
                                {
                                    element.Stroke = (new SolidColorBrush(Colors.Gray));
                                }
                            }

                        }
                        mShotHoldAreaMsBefore.Add(canvas1);
                        mShotHoldAreaMsBefore.Add(canvas2);
                    }
                }
			}
			
		}


		/// <summary>
		/// Add shot hold area second after
		/// </summary>
		/// <param name="elemente">The elemente.</param>
		private void AddShotHoldAreaSecondAfter(List<ElementTrace> elemente)
		{
			// Builds the after-window area, from SecondsAfterShotMin to SecondsAfterShotMax past
			// the shot, both ends included. The current shot's shapes take z 8994/8995, the lowest
			// of the three windows, so its before-shot areas cover it.
			var configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			if(!configuration.ViewDiffShowHoldingAreaSecondAfter || mActualShot == null)
				return;
            var convexList = new List<ConvexhullPoint>();
			var shot = elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
			if (shot != null)
			{
                var correction = new double[2];
				if (shot.AnlagenShot != null)
				{
					if (Configuration.IsAutomaticCorrection)
					{
						correction[0] = shot.AnlagenShot.X - shot.X;
						correction[1] = shot.AnlagenShot.Y - shot.Y;

					}
					else
					{
						correction[0] = shot.AnlagenShot.ManualCorrection[0];
						correction[1] = shot.AnlagenShot.ManualCorrection[1];
					}
				}

				var startTime = shot.Time.AddMilliseconds(configuration.SecondsAfterShotMin);
				var endTime = shot.Time.AddMilliseconds(configuration.SecondsAfterShotMax);
                foreach (var item in elemente.Where(n => n.Time >= startTime && n.Time <= endTime))
				{
                    convexList.Add(new ConvexhullPoint(item.X + correction[0], item.Y + correction[1]));
				}
                // An empty window returns here before any hull is built, so the shot keeps its
                // previous Phase3HalteflaecheMiddlePoint.
                if (convexList.Count == 0)
                    return;

                var convexPoints = Convexhull.convexhull(convexList.ToArray());
                if (convexPoints != null && convexPoints.Count() > 0)
                {
                    // Stores the average of the hull vertices on the shot itself, changing the
                    // ElementTrace object that the caller passed in.
                    shot.Phase3HalteflaecheMiddlePoint = new ConvexhullPoint(convexPoints.Sum(n => n.x)/convexPoints.Count(),
                                                                             convexPoints.Sum(n => n.y)/
                                                                             convexPoints.Count());

                    var canvas1 = new Polyline
                                      {
                                          Name = "HoldAreaAfter_" + (mShotHoldAreaAfter.Count + 1),
                                          StrokeEndLineCap = PenLineCap.Round,
                                          StrokeStartLineCap = PenLineCap.Round,
                                          StrokeLineJoin = PenLineJoin.Round
                                      };
                    if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
                    {
                        canvas1.StrokeThickness = _factor / 9;
                    }
                    else
                    {
                        canvas1.StrokeThickness = _factor / 3;
                    }

                    canvas1.Opacity = mActualShot != shot ? 0.5 : 1; // background circle opacity
                    canvas1.Fill = (new SolidColorBrush(configuration.SecondsAfterShotColor.ToWPFColor())); // circle line color
                    // die größe der Kreis eines Schusses


                    var canvas2 = new Polyline
                                      {
                                          Name = "HoldAreaAfterBorder_" + (mShotHoldArea.Count + 1),
                                          StrokeEndLineCap = PenLineCap.Round,
                                          StrokeStartLineCap = PenLineCap.Round,
                                          StrokeLineJoin = PenLineJoin.Round
                                      };

                    if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
                    {
                        canvas2.StrokeThickness = _factor / 9;
                    }
                    else
                    {
                        canvas2.StrokeThickness = _factor / 3;
                    }

                    canvas2.Stroke = (mActualShot != shot ? new SolidColorBrush(Colors.Gray) : new SolidColorBrush(System.Windows.Media.Color.FromRgb(0X50, 0xD6, 0xFF))); // circle line color
                    canvas2.Opacity = mActualShot != shot ? 0.5 : 1; // background circle opacity

                    foreach (var point in convexPoints)
                        {
                            canvas1.Points.Add(new Point(_centerX + point.x*_factor,
                                                         _centerY + point.y*_factor));
                            canvas2.Points.Add(new Point(_centerX + point.x*_factor,
                                                         _centerY + point.y*_factor));
                        }
                        canvas1.Points.Add(new Point(_centerX + convexPoints[0].x*_factor,
                                                     _centerY + convexPoints[0].y*_factor));
                        canvas2.Points.Add(new Point(_centerX + convexPoints[0].x*_factor,
                                                     _centerY + convexPoints[0].y*_factor));

                        canvas1.SetValue(Panel.ZIndexProperty, mActualShot != shot ? mZIndex : 8994);
                        canvas2.SetValue(Panel.ZIndexProperty, mActualShot != shot ? mZIndex : 8995);
                        if (mActualShot == shot)
                        {
                            var last = mShotHoldAreaAfter.FirstOrDefault(n => n.Opacity == 0.5);
                            var max = mZIndex;
                            if (last != null)
                            {
                                max = (int) last.GetValue(Panel.ZIndexProperty);
                            }
                            foreach (var element in mShotHoldAreaAfter)
                            {
                                element.SetValue(Panel.ZIndexProperty, max);
                                element.Opacity = 0.5;
                                if (element.Name.IndexOf("HoldAreaAfterBorder_") != -1)
                                {
                                    element.Stroke = (new SolidColorBrush(Colors.Gray));
                                }
                            }

                        }
                        mShotHoldAreaAfter.Add(canvas1);
                        mShotHoldAreaAfter.Add(canvas2);

                    
                }
			}
		}

		/// <summary>
		/// Converts the <see cref="Color"/> to a <see cref="uint"/>
		/// </summary>
		/// <param name="color">The <see cref="Color"/> value to convert.</param>
		/// <returns>The <see cref="uint"/> value for the <see cref="Color"/>.</returns>		
		private uint ColorToUInt(Color color)
		{
			// Packs the four channels into one 32-bit value with alpha in the top byte. A 255, R
			// 16, G 32 and B 48 give 0xFF102030.
			return (UInt32)((color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B << 0));
		}

		/// <summary>
		/// Converts the <see cref="uint"/> to a <see cref="Color"/>
		/// </summary>
		/// <param name="color">The <see cref="uint"/> value to convert.</param>
		/// <returns>The <see cref="Color"/> value for the <see cref="uint"/>.</returns>	
		private Color UIntToColor(uint color)
		{
			// Takes each channel back out by shifting and truncating to a byte, so 0xFF102030
			// returns A 255, R 16, G 32, B 48, the exact inverse of ColorToUInt.
			byte a = (byte)(color >> 24);
			byte r = (byte)(color >> 16);
			byte g = (byte)(color >> 8);
			byte b = (byte)(color >> 0);
			return Color.FromArgb(a, r, g, b);
		}


		/// <summary>
		/// Adds the holding line second before.
		/// </summary>
		/// <param name="elemente">The elemente.</param>
		private void AddShotHoldingLineSecondBefore(List<ElementTrace> elemente)
		{
			// Draws the raw trace of the seconds-before window as an open polyline through the
			// corrected points in list order, not as a hull. A window without points returns
			// before any line is made.
			var configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			if(!configuration.ViewDiffShowHoldingAreaSecondBeforeLine || mActualShot == null)
				return;

            ElementTrace shot = elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
		    if(shot != null)
			{
				double[] correction = new double[2];
				if (shot.AnlagenShot != null)
				{
					if (Configuration.IsAutomaticCorrection)
					{
						correction[0] = shot.AnlagenShot.X - shot.X;
						correction[1] = shot.AnlagenShot.Y - shot.Y;

					}
					else
					{
						correction[0] = shot.AnlagenShot.ManualCorrection[0];
						correction[1] = shot.AnlagenShot.ManualCorrection[1];
					}
				}
				var startTime = shot.Time.AddMilliseconds(-(configuration.SecondsBeforeShot * 1000));
				var elemente1 = elemente.Where(n => n.Time >= startTime && n.Time < shot.Time);
				if(elemente1.Any() == false)
					return;
				var polyline = new Polyline
				               {
				                   StrokeEndLineCap = PenLineCap.Round,
				                   StrokeStartLineCap = PenLineCap.Round,
				                   StrokeLineJoin = PenLineJoin.Round,
				                   Name = "HoldingLineSecondsBefor_" + (mShotHoldingLine.Count + 1)
				               };

				// die größe der Kreis eines Schusses
				if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
				{
					polyline.StrokeThickness = _factor / 9; // circle line thickness
				}
				else
				{
					polyline.StrokeThickness = _factor / 3; // circle line thickness
				}
				polyline.Opacity = mActualShot != shot ? 0.5 : 1;// background circle opacity
				// The line takes the window colour only when that window's hold area is switched
				// off. Over a filled area of the same colour it is drawn black, so it stands apart
				// from the fill.
				System.Windows.Media.Color color = configuration.SecondsBeforShotColor.ToWPFColor();
				if(configuration.ViewDiffShowHoldingAreaSecondBefore == false)
					polyline.Stroke = (new SolidColorBrush(color)); // circle line color
				else
				{
					color = System.Windows.Media.Colors.Black;
					polyline.Stroke = (new SolidColorBrush(color)); // circle line color
				}
				foreach(var item in elemente1)
				{
					polyline.Points.Add(new Point(_centerX + ((item.X + correction[0]) * _factor),
								_centerY + ((item.Y + correction[1]) * _factor))); // die größe der Kreis eines Schusses
				}
				// The current shot's line gets z 8997, the same as its seconds-before outline.
				// Earlier lines are dimmed and moved to one z-index as for the areas, with no
				// change of stroke.
				polyline.SetValue(Panel.ZIndexProperty, (mActualShot != shot ? mZIndex : 8997));
                if (mActualShot == shot)
                {
                    var last = mShotHoldingLine.FirstOrDefault(n => n.Opacity == 0.5);
                    var max = mZIndex;
                    if (last != null)
                    {
                        max = (int)last.GetValue(Panel.ZIndexProperty);
                    }
                    foreach (var element in mShotHoldingLine)
                    {
                        element.SetValue(Panel.ZIndexProperty, max);
                        element.Opacity = 0.5;
                    }

                }
				mShotHoldingLine.Add(polyline);
			}
		}

		/// <summary>
		/// Adds the holding line millisecond before.
		/// </summary>
		/// <param name="elemente">The elemente.</param>
		private void AddShotHoldingLineMsBefore(List<ElementTrace> elemente)
		{
			// Same as the seconds-before line, for the MillisecondsBeforeShot window. It turns
			// black while the millisecond area is shown, and the current shot's line gets z 8999,
			// matching its millisecond outline.
			var configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			if(!configuration.ViewDiffShowHoldingAreaMsBeforeLine || mActualShot == null)
				return;

			ElementTrace shot = elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
			if(shot != null)
			{
				var correction = new double[2];
				if (shot.AnlagenShot != null)
				{
					if (Configuration.IsAutomaticCorrection)
					{
						correction[0] = shot.AnlagenShot.X - shot.X;
						correction[1] = shot.AnlagenShot.Y - shot.Y;

					}
					else
					{
						correction[0] = shot.AnlagenShot.ManualCorrection[0];
						correction[1] = shot.AnlagenShot.ManualCorrection[1];
					}
				}
				var startTime = shot.Time.AddMilliseconds(-(configuration.MillisecondsBeforeShot));
				var elemente1 = elemente.Where(n => n.Time >= startTime && n.Time < shot.Time);
				if(elemente1.Any() == false)
					return;
				var polyline = new Polyline
				{
					StrokeEndLineCap = PenLineCap.Round,
					StrokeStartLineCap = PenLineCap.Round,
					StrokeLineJoin = PenLineJoin.Round,
					Name = "HoldingLineMsBefor_" + (mShotHoldingLineMsBefore.Count + 1)
				};

				// die größe der Kreis eines Schusses
				if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
				{
					polyline.StrokeThickness = _factor / 9; // circle line thickness
				}
				else
				{
					polyline.StrokeThickness = _factor / 3; // circle line thickness
				}
				polyline.Opacity = mActualShot != shot ? 0.5 : 1;// background circle opacity
				System.Windows.Media.Color color = configuration.MillisecondsBeforShotColor.ToWPFColor();
				if(configuration.ViewDiffShowHoldingAreaMsBefore == false)
					polyline.Stroke = (new SolidColorBrush(color)); // circle line color
				else
				{
					color = System.Windows.Media.Colors.Black;
					polyline.Stroke = (new SolidColorBrush(color)); // circle line color
				}
				foreach(var item in elemente1)
				{
					polyline.Points.Add(new Point(_centerX + ((item.X + correction[0]) * _factor),
								_centerY + ((item.Y + correction[1]) * _factor))); // die größe der Kreis eines Schusses
				}
				polyline.SetValue(Panel.ZIndexProperty, (mActualShot != shot ? mZIndex : 8999));
                if (mActualShot == shot)
                {
                    var last = mShotHoldingLineMsBefore.FirstOrDefault(n => n.Opacity == 0.5);
                    var max = mZIndex;
                    if (last != null)
                    {
                        max = (int)last.GetValue(Panel.ZIndexProperty);
                    }
                    foreach (var element in mShotHoldingLineMsBefore)
                    {
                        element.SetValue(Panel.ZIndexProperty, max);
                        element.Opacity = 0.5;
                    }
                }
                mShotHoldingLineMsBefore.Add(polyline);
			}
		}


		/// <summary>
		/// Add shot hold line after
		/// </summary>
		/// <param name="elemente">The elemente.</param>
		private void AddShotHoldingLineSecondAfter(List<ElementTrace> elemente)
		{
			// Trace line for the window from SecondsAfterShotMin to SecondsAfterShotMax after the
			// shot, both ends included. It turns black while the after area is shown, and the
			// current shot's line gets z 8995, matching its after-window outline.
			var configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
			if(!configuration.ViewDiffShowHoldingAreaSecondAfterLine || mActualShot == null)
				return;

			ElementTrace shot = elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
			if(shot != null)
			{
                var correction = new double[2];
				if (shot.AnlagenShot != null)
				{
					if (Configuration.IsAutomaticCorrection)
					{
						correction[0] = shot.AnlagenShot.X - shot.X;
						correction[1] = shot.AnlagenShot.Y - shot.Y;

					}
					else
					{
						correction[0] = shot.AnlagenShot.ManualCorrection[0];
						correction[1] = shot.AnlagenShot.ManualCorrection[1];
					}
				}
				var startTime = shot.Time.AddMilliseconds(configuration.SecondsAfterShotMin);
				var endTime = shot.Time.AddMilliseconds(configuration.SecondsAfterShotMax);
				var elemente1 = elemente.Where(n => n.Time >= startTime && n.Time <= endTime);
				if(elemente1.Any() == false)
					return;
				var polyline = new Polyline
				{
					StrokeEndLineCap = PenLineCap.Round,
					StrokeStartLineCap = PenLineCap.Round,
					StrokeLineJoin = PenLineJoin.Round,
					Name = "HoldingLineAfter_" + (mShotHoldingLineAfter.Count + 1)
				};

				// die größe der Kreis eines Schusses
				if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m)
				{
					polyline.StrokeThickness = _factor / 9; // circle line thickness
				}
				else
				{
					polyline.StrokeThickness = _factor / 3; // circle line thickness
				}
				polyline.Opacity = mActualShot != shot ? 0.5 : 1;// background circle opacity
				System.Windows.Media.Color color = configuration.SecondsAfterShotColor.ToWPFColor();
				if(configuration.ViewDiffShowHoldingAreaSecondAfter == false)
					polyline.Stroke = (new SolidColorBrush(color)); // circle line color
				else
				{
					color = System.Windows.Media.Colors.Black;
					polyline.Stroke = (new SolidColorBrush(color)); // circle line color
				}
				foreach(var item in elemente1)
				{
					polyline.Points.Add(new Point(_centerX + ((item.X + correction[0]) * _factor),
								_centerY + ((item.Y + correction[1]) * _factor))); // die größe der Kreis eines Schusses
				}
				polyline.SetValue(Panel.ZIndexProperty, (mActualShot != shot ? mZIndex : 8995));
                if (mActualShot == shot)
                {
                    var last = mShotHoldingLineAfter.FirstOrDefault(n => n.Opacity == 0.5);
                    var max = mZIndex;
                    if (last != null)
                    {
                        max = (int)last.GetValue(Panel.ZIndexProperty);
                    }
                    foreach (var element in mShotHoldingLineAfter)
                    {
                        element.SetValue(Panel.ZIndexProperty, max);
                        element.Opacity = 0.5;
                    }
                }
				mShotHoldingLineAfter.Add(polyline);

			}
		}

        #endregion

		/// <summary>
		/// Creates the probe symbol.
		/// </summary>
		/// <param name="isMatch">if set to <c>true</c> [is match].</param>
		private void CreateProbeSymbol(bool isMatch)
		{
			// For non-match shots, adds a dark grey right triangle in the top-right corner with
			// legs a quarter of the control's height; 800 × 600 gives (650, 0), (800, 0), (800,
			// 150). It goes onto the canvas at once, and mProbeSymbol keeps the latest one so
			// RemoveAllShots can take it off.
			var width = (int)(ActualWidth == 0.0 ? Width : ActualWidth);
			var height = (int)(ActualHeight == 0.0 ? Height : ActualHeight);

            if (!isMatch)
            {
                mProbeSymbol = new Polygon();
                mProbeSymbol.Name = "Probe_Polygon";
                mProbeSymbol.Fill = Brushes.DarkGray;
                mProbeSymbol.Points.Add(new Point(width - (height * 0.25d), 0));
                mProbeSymbol.Points.Add(new Point(width - 0, 0));
                mProbeSymbol.Points.Add(new Point(width - 0, height * 0.25d));
                mProbeSymbol.Points.Add(new Point(width - (height * 0.25d), 0));
                BackgroundCanvas.Children.Add(mProbeSymbol);
            }
		}
        
        /// <summary>
        /// Calculates the moving factors
        /// </summary>
        /// <param name="elemente">The elemente.</param>
        /// <param name="reste_moving">if set to <c>true</c> the moving is reset.</param>
        private void CalcMoving(List<ElementTrace> elemente,bool reste_moving)
        {
            // When the reset flag is set, zeroes both entries of the array exposed by
            // ElridexDiverence. Without the flag, the shift stays as it was.
            if (reste_moving)
            {
                ElridexDiverence[0] = 0;
                ElridexDiverence[1] = 0;
            }

        }
        
        /// <summary>
		/// Entfernt alle geschossenen Löcher
		/// </summary>
		private void RemoveAllShots()
		{
            // Takes every overlay shape of the last redraw off BackgroundCanvas, then replaces all
            // twelve collections with empty ones. The Add methods rely on that replacement, since
            // on the first redraw the collections are still null. The rings on BGCanvas are not
            // touched.
            if (mProbeSymbol != null)
            {
                BackgroundCanvas.Children.Remove(mProbeSymbol);
            }

            if (mCenterPointSecondBeforeList != null)
            {
                foreach (var item in mCenterPointSecondBeforeList)
                {
                    // The Contains check skips shapes that were collected but never placed, for
                    // example when a redraw ended in its catch before the Draw calls.
                    if (BackgroundCanvas.Children.Contains(item.Value))
                    {
                        BackgroundCanvas.Children.Remove(item.Value);
                    }
                }
            }

            if (mCenterPointMsBeforeList != null)
            {
                foreach (var item in mCenterPointMsBeforeList)
                {
                    if (BackgroundCanvas.Children.Contains(item.Value))
                    {
                        BackgroundCanvas.Children.Remove(item.Value);
                    }
                }
            }

            if (mCenterPointSecondAfterList != null)
            {
                foreach (var item in mCenterPointSecondAfterList)
                {
                    if (BackgroundCanvas.Children.Contains(item.Value))
                    {
                        BackgroundCanvas.Children.Remove(item.Value);
                    }
                }
            }

            if (mOverAllSecondBeforeCross != null)
            {
                foreach (var item in mOverAllSecondBeforeCross)
                {
                    if (BackgroundCanvas.Children.Contains(item))
                    {
                        BackgroundCanvas.Children.Remove(item);
                    }
                }
            }

            if (mOverAllMsBeforeCross != null)
            {
                foreach (var item in mOverAllMsBeforeCross)
                {
                    if (BackgroundCanvas.Children.Contains(item))
                    {
                        BackgroundCanvas.Children.Remove(item);
                    }
                }
            }

            if (mOverAllSecondAfterCross != null)
            {
                foreach (var item in mOverAllSecondAfterCross)
                {
                    if (BackgroundCanvas.Children.Contains(item))
                    {
                        BackgroundCanvas.Children.Remove(item);
                    }
                }
            }

            if (mShotHoldArea != null)
            {
                foreach (var item in mShotHoldArea)
                {
                    if (BackgroundCanvas.Children.Contains(item))
                    {
                        BackgroundCanvas.Children.Remove(item);
                    }
                }
            }

            if (mShotHoldAreaMsBefore != null)
            {
                foreach (var item in mShotHoldAreaMsBefore)
                {
                    if (BackgroundCanvas.Children.Contains(item))
                    {
                        BackgroundCanvas.Children.Remove(item);
                    }
                }
            }
            
            if (mShotHoldAreaAfter != null)
            {
                foreach (var item in mShotHoldAreaAfter)
                {
                    if (BackgroundCanvas.Children.Contains(item))
                    {
                        BackgroundCanvas.Children.Remove(item);
                    }
                }
            }
            
            if (mShotHoldingLine != null)
            {
                foreach (var item in mShotHoldingLine)
                {
                    if (BackgroundCanvas.Children.Contains(item))
                    {
                        BackgroundCanvas.Children.Remove(item);
                    }
                }
            }

            if (mShotHoldingLineAfter != null)
            {
                foreach (var item in mShotHoldingLineAfter)
                {
                    if (BackgroundCanvas.Children.Contains(item))
                    {
                        BackgroundCanvas.Children.Remove(item);
                    }
                }
            }

            if (mShotHoldingLineMsBefore != null)
            {
                foreach (var item in mShotHoldingLineMsBefore)
                {
                    if (BackgroundCanvas.Children.Contains(item))
                    {
                        BackgroundCanvas.Children.Remove(item);
                    }
                }
            }

            mCenterPointSecondBeforeList = new Dictionary<string, Ellipse>();
            mCenterPointMsBeforeList = new Dictionary<string, Ellipse>();
            mCenterPointSecondAfterList = new Dictionary<string, Ellipse>();
            mOverAllSecondBeforeCross = new List<Polyline>();
            mOverAllMsBeforeCross = new List<Polyline>();
            mOverAllSecondAfterCross = new List<Polyline>();
            mShotHoldArea = new List<Polyline>();
            mShotHoldAreaAfter = new List<Polyline>();
            mShotHoldAreaMsBefore = new List<Polyline>();
            mShotHoldingLine = new List<Polyline>();
            mShotHoldingLineAfter = new List<Polyline>();
            mShotHoldingLineMsBefore = new List<Polyline>();
		}



		/// <summary>
		/// Draws the center points.
		/// </summary>
		private void DrawCenterPoints()
		{
            // Adds the centre markers of all three windows that are not on the canvas yet, walking
            // each dictionary by position with ElementAt.
            for (int i = 0; i < mCenterPointSecondBeforeList.Count; i++)
            {
                var item = mCenterPointSecondBeforeList.ElementAt(i);
                if (!BackgroundCanvas.Children.Contains(item.Value))
                {
                    BackgroundCanvas.Children.Add(item.Value);
                }
            }

            for (int i = 0; i < mCenterPointMsBeforeList.Count; i++)
            {
                var item = mCenterPointMsBeforeList.ElementAt(i);
                if (!BackgroundCanvas.Children.Contains(item.Value))
                {
                    BackgroundCanvas.Children.Add(item.Value);
                }
            }

            for (int i = 0; i < mCenterPointSecondAfterList.Count; i++)
            {
                var item = mCenterPointSecondAfterList.ElementAt(i);
                if (!BackgroundCanvas.Children.Contains(item.Value))
                {
                    BackgroundCanvas.Children.Add(item.Value);
                }
            }
		}

        /// <summary>
        /// Initializes the holding areas and point of middle areas
        /// </summary>
        private void InitCenterPoints(bool visible)
        {
            // Single-shot variant. It takes the first hit of Elemente, shows the probe symbol for
            // non-match shots and adds the three centre markers with Tag −1 and shot number −1,
            // which never equals a positive ActualShotNumber.
            if (Elemente == null || Elemente.Count == 0) return;
            
            var shot = mElemente.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();

            if (shot != null)
            {
                CreateProbeSymbol(shot.IsMatch);

                AddCenterPointSecondBefore(shot, visible);
                AddCenterPointMsBefore(shot, mElemente, visible);
                AddCenterPointSecondAfter(shot, mElemente, visible);
            }
        }


		/// <summary>
		/// Initializes the center points.
		/// </summary>
		/// <param name="elemente">The elemente.</param>
		private void InitCenterPoints(List<ElementTrace> elemente,bool visible, int tabelIndex = -1, int shotnbr = -1)
		{
		    // Series variant: the same three centre markers for one shot list, carrying the table
		    // position as click Tag and the running shot number for the highlight test. A list
		    // without a hit adds nothing.
		    if (elemente == null || elemente.Count == 0) return;

            var shot = elemente.Where(n => n.Result != ShotValue.NoHit).FirstOrDefault();
            if (shot != null)
            {
                AddCenterPointSecondBefore(shot, visible, elemente.Count == 1, tabelIndex, shotnbr);

                AddCenterPointMsBefore(shot, elemente, visible, elemente.Count == 1, tabelIndex, shotnbr);

                AddCenterPointSecondAfter(shot, elemente, visible, elemente.Count == 1, tabelIndex, shotnbr);
            }
		}

		/// <summary>
		/// Add middle point
		/// </summary>
		private void AddCenterPointSecondBefore(ElementTrace et,bool visible,bool isSingle = false, int tabelIndex = -1, int shotnbr = -1)
		{
			// Places a marker of diameter _shotSize at the shot's stored
			// Phase2HalteflaecheMiddlePoint. It is half transparent while the seconds-before area
			// is shown and fully opaque otherwise.
			if (!Configuration.ViewDiffShowHoldingAreaSecondBeforeMidPoint)
				return;
			// The name ends in the current count + 1, so each dictionary key is new within one
			// redraw.
			var ellipse = new Ellipse() { Name = "CenterPointSecondBefore" + (mCenterPointSecondBeforeList.Count + 1), Opacity = Configuration.ViewDiffShowHoldingAreaSecondBefore ? 0.5 : 1 };
			ellipse.Stroke = Brushes.Black;
			ellipse.StrokeThickness = 1;
			// The highlight (full opacity, a 4 px stroke in a fixed colour, z 9000) goes only to
			// the marker whose shot number equals ActualShotNumber, and only while a single trace
			// is set.
			if (shotnbr == mActualShotNbr && mElemente != null)
			{
				ellipse.Opacity = 1;
				ellipse.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0x50, 0xD6, 0xFF));
				ellipse.StrokeThickness = 4;
			}

			System.Windows.Media.Color color = Configuration.SecondsBeforShotColor.ToWPFColor();
			ellipse.Fill = new SolidColorBrush(color);
			ellipse.Width = ellipse.Height = _shotSize;
			var x = et.Phase2HalteflaecheMiddlePoint.x;
			var y = et.Phase2HalteflaecheMiddlePoint.y;

			// The marker is centred by subtracting half its size. Centre (400, 300), point (1.0,
			// −0.5), _factor 20 and _shotSize 4 put its top-left corner at (418, 288).
			ellipse.SetValue(Canvas.LeftProperty, _centerX + (x * _factor) - (_shotSize / 2));
			ellipse.SetValue(Canvas.TopProperty, _centerY + (y * _factor) - (_shotSize / 2));

		    ellipse.SetValue(Panel.ZIndexProperty, (shotnbr == mActualShotNbr && mElemente != null ? 9000 : mZIndex));
			ellipse.Tag = tabelIndex;
			// ellipse_MouseDown reads the Tag back as the table position.
			ellipse.MouseDown += ellipse_MouseDown;
            mCenterPointSecondBeforeList.Add(ellipse.Name, ellipse);
			
		}

		/// <summary>
		/// Add middle points millisecond before
		/// </summary>
        private void AddCenterPointMsBefore(ElementTrace shot, List<ElementTrace> elemente, bool visible, bool isSingle = false, int tabelIndex = -1, int shotnbr = -1)
		{

            // Unlike the seconds-before marker, this one computes its own position: the corrected
            // trace points of the millisecond window are hulled and the hull vertices averaged,
            // the same calculation AddShotHoldAreaMsBefore uses. An empty window gives no marker.
            if (!Configuration.ViewDiffShowHoldingAreaMsBeforeMidPoint)
                return;

            var correction = new double[2];
            if (shot.AnlagenShot != null)
            {
                if (Configuration.IsAutomaticCorrection)
                {
                    correction[0] = shot.AnlagenShot.X - shot.X;
                    correction[1] = shot.AnlagenShot.Y - shot.Y;

                }
                else
                {
                    correction[0] = shot.AnlagenShot.ManualCorrection[0];
                    correction[1] = shot.AnlagenShot.ManualCorrection[1];
                }
            }
		    var convexList = new List<ConvexhullPoint>();
            var startTime = shot.Time.AddMilliseconds(-(Configuration.MillisecondsBeforeShot));
            foreach (var n in elemente.Where(n => n.Time >= startTime && n.Time < shot.Time))
            {
                convexList.Add(new ConvexhullPoint(n.X + correction[0], n.Y + correction[1]));
            }
		    if (convexList.Count > 0)
		    {
		        var convexPoints = Convexhull.convexhull(convexList.ToArray());
		        if (convexPoints != null && convexPoints.Count() > 0)
		        {
		            var convexPoint = new ConvexhullPoint((convexPoints.Sum(n => n.x)/convexPoints.Count()),
		                                                  (convexPoints.Sum(n => n.y)/convexPoints.Count()));

                    var ellipse =new Ellipse(){Name="CenterPointMsBefore" + (mCenterPointMsBeforeList.Count + 1), Opacity = Configuration.ViewDiffShowHoldingAreaMsBefore ? 0.5 : 1};
                    ellipse.Stroke = Brushes.Black;
                    ellipse.StrokeThickness = 1;
                    if (shotnbr == mActualShotNbr && mElemente != null)
                    {
                        ellipse.Opacity = 1;
                        ellipse.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0x50, 0xD6, 0xFF));
                        ellipse.StrokeThickness = 4;
                    }
		            System.Windows.Media.Color color = Configuration.MillisecondsBeforShotColor.ToWPFColor();
                    ellipse.Fill = new SolidColorBrush(color);
		            ellipse.Width = ellipse.Height = _shotSize;
		            ellipse.SetValue(Canvas.LeftProperty, _centerX + (convexPoint.x*_factor) - (_shotSize/2));
		            ellipse.SetValue(Canvas.TopProperty, _centerY + (convexPoint.y * _factor) - (_shotSize/2));
		            // The highlighted marker gets z 9001, one above the seconds-before marker.
		            ellipse.SetValue(Panel.ZIndexProperty, (shotnbr == mActualShotNbr && mElemente != null ? 9001 : mZIndex));
		            ellipse.Tag = tabelIndex;
		            ellipse.MouseDown += ellipse_MouseDown;
                    mCenterPointMsBeforeList.Add(ellipse.Name, ellipse);
		        }
		    }
		}


		/// <summary>
		/// Add middle points secounds after
		/// </summary>
        private void AddCenterPointSecondAfter(ElementTrace shot, List<ElementTrace> elemente, bool visible, bool isSingle = false, int tabelIndex = -1, int shotnbr = -1)
		{
		    // The after-window marker is computed like the millisecond one, over
		    // SecondsAfterShotMin to SecondsAfterShotMax with both ends included. The highlighted
		    // one gets z 9002, the top of the three.
		    if (!Configuration.ViewDiffShowHoldingAreaSecondAfterMidPoint)
		        return;

			var correction = new double[2];
            if (shot.AnlagenShot != null)
            {
                if (Configuration.IsAutomaticCorrection)
                {
                    correction[0] = shot.AnlagenShot.X - shot.X;
                    correction[1] = shot.AnlagenShot.Y - shot.Y;

                }
                else
                {
                    correction[0] = shot.AnlagenShot.ManualCorrection[0];
                    correction[1] = shot.AnlagenShot.ManualCorrection[1];
                }
            }
			var convexList = new List<ConvexhullPoint>();
			var startTime = shot.Time.AddMilliseconds(Configuration.SecondsAfterShotMin);
			var endTime = shot.Time.AddMilliseconds(Configuration.SecondsAfterShotMax);
			foreach (var n in elemente.Where(n => n.Time >= startTime && n.Time <= endTime)) 
			{
				convexList.Add(new ConvexhullPoint(n.X + correction[0], n.Y + correction[1]));
			}

		    if (convexList.Count > 0)
		    {
		        var convexPoints = Convexhull.convexhull(convexList.ToArray());
		        if (convexPoints != null && convexPoints.Count() > 0)
		        {
		            var convexPoint = new ConvexhullPoint(convexPoints.Sum(n => n.x)/convexPoints.Count(),
		                                                  convexPoints.Sum(n => n.y)/convexPoints.Count());
                    var ellipse = new Ellipse() { Name = "CenterPointSecondAfter" + (mCenterPointSecondAfterList.Count + 1), Opacity = Configuration.ViewDiffShowHoldingAreaSecondAfter ? 0.5 : 1 };
                    ellipse.Stroke = Brushes.Black;
                    ellipse.StrokeThickness = 1;
                    if (shotnbr == mActualShotNbr && mElemente != null)
                    {
                        ellipse.Opacity = 1;
                        ellipse.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0x50, 0xD6, 0xFF));
                        ellipse.StrokeThickness = 4;
                    }
		            System.Windows.Media.Color color = Configuration.SecondsAfterShotColor.ToWPFColor();
                    ellipse.Fill = new SolidColorBrush(color);
		            ellipse.Width = ellipse.Height = _shotSize;
		            ellipse.SetValue(Canvas.LeftProperty, _centerX + (convexPoint.x*_factor) - (_shotSize/2));
		            ellipse.SetValue(Canvas.TopProperty, _centerY + (convexPoint.y * _factor) - (_shotSize/2));
		            ellipse.SetValue(Panel.ZIndexProperty, (shotnbr == mActualShotNbr && mElemente != null ? 9002 : mZIndex));
		            ellipse.Tag = tabelIndex;
		            ellipse.MouseDown += ellipse_MouseDown;
                    mCenterPointSecondAfterList.Add(ellipse.Name, ellipse);
		        }
		    }
		}
		#endregion

		#region Events

		/// <summary>
        /// Reinitialize the control.
        /// </summary>
        public void ReInit()
        {
          // Redraws the rings, then the single-shot overlay with ElridexDiverence reset. Unlike
          // UserControl_SizeChanged, it always takes the InitControl path, even when a series is
          // set.
          CreateTarget();
          InitControl(true,true);
        }


		/// <summary>
		/// Ruft die Methode auf zum Steuern der Scheibe
		/// </summary>
		private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
            // Centre and scale both depend on the size, so the rings are rebuilt first and the
            // overlay after. The series path is taken whenever ShotElemente has entries, including
            // a block built earlier from Elemente. The toggle handlers call this with null
            // arguments, which it never reads.
            CreateTarget();
            if (ShotElemente != null && ShotElemente.Count > 0)
            {
                InitControlAllShots(true,true);
            }
            else
            {
                InitControl(true,true);
            }
		}

        

        /// <summary>
        /// Handles the MouseDown event of the ellipse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        void ellipse_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Reacts only to a single left click. The Tag set in the AddCenterPoint methods is
			// cast back to int and raised through OnChangeShot as the table position, −1 for
			// markers from the single-shot path. Nothing happens when no handler is attached.
			if(e.ClickCount == 1 && e.LeftButton == MouseButtonState.Pressed)
			{
				var x = sender as Ellipse;
				if(x.Tag != null)
				{
					int shot = (int)x.Tag;
					if(OnChangeShot != null)
					{
						OnChangeShot.Invoke(this, shot);
					}

				}
			}

			
			
		}
        #endregion

        private void OnlyShot_Checked(object sender, RoutedEventArgs e)
        {
            // Every toggle handler below follows the same steps: write the flag into ActualConfig,
            // save it, then redraw through UserControl_SizeChanged so the change shows at once.
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void OnlyShot_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking only-shot and checking all shots both clear the same ViewDiffOnlyShot
            // flag, so every shot of the series is drawn again.
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void AllShots_OnChecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void ViewDiffControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the factory and its ConfigurationProvider exist. The
            // configuration is loaded if missing before InitSettings and the Configuration
            // property read it.
            if (ProviderFactory.Instance != null && ProviderFactory.Instance.ConfigurationProvider != null)
            {
            SetLanguage();
	            if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null)
	            {
	                ProviderFactory.Instance.ConfigurationProvider.Load();
	            }
            InitSettings();
                Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
                ShowAllShots = true;
                // These copy the saved flags into the check boxes. Setting IsChecked raises the
                // box's Checked or Unchecked event whenever the value actually changes.
                SecondBefore.IsChecked = Configuration.ViewDiffShowHoldingAreaSecondBefore;
                MsBefore.IsChecked = Configuration.ViewDiffShowHoldingAreaMsBefore;
                SecondAfter.IsChecked = Configuration.ViewDiffShowHoldingAreaSecondAfter;
                SecondBeforePosition.IsChecked = Configuration.ViewDiffShowHoldingAreaSecondBeforeCross;
                MsBeforePosition.IsChecked = Configuration.ViewDiffShowHoldingAreaMsBeforeCross;
                SecondAfterPosition.IsChecked = Configuration.ViewDiffShowHoldingAreaSecondAfterCross;
                SecondBeforeMidPoint.IsChecked = Configuration.ViewDiffShowHoldingAreaSecondBeforeMidPoint;
                MsBeforeMidPoint.IsChecked = Configuration.ViewDiffShowHoldingAreaMsBeforeMidPoint;
                SecondAfterMidPoint.IsChecked = Configuration.ViewDiffShowHoldingAreaSecondAfterMidPoint;
                SecondBeforeHoldingLine.IsChecked = Configuration.ViewDiffShowHoldingAreaSecondBeforeLine;
                MsBeforeHoldingLine.IsChecked = Configuration.ViewDiffShowHoldingAreaMsBeforeLine;
                SecondAfterHoldingLine.IsChecked = Configuration.ViewDiffShowHoldingAreaSecondAfterLine;
            }
        }

        /// <summary>
        /// Shows the seconds-before hold areas. With them on, that window's trace lines are drawn
        /// black and its centre markers become half transparent.
        /// </summary>
        private void SecondBefore_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondBefore = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Shows the millisecond hold areas. This also turns that window's lines black and makes
        /// its centre markers half transparent.
        /// </summary>
        private void MsBefore_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaMsBefore = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Shows the after-window hold areas, with the same black-line and half-transparent-marker
        /// effect for that window.
        /// </summary>
        private void SecondAfter_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondAfter = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Shows the seconds-before overall cross, built from the stored midpoints in
        /// AddOverAllMidPointSecondBefore.
        /// </summary>
        private void SecondBeforePosition_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondBeforeCross = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Shows the millisecond overall cross, averaged over the whole series even in only-shot
        /// mode.
        /// </summary>
        private void MsBeforePosition_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaMsBeforeCross = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Shows the after-window overall cross, also averaged over the whole series.
        /// </summary>
        private void SecondAfterPosition_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondAfterCross = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Shows the seconds-before centre markers, which are rebuilt on the redraw that follows.
        /// </summary>
        private void SecondBeforeMidPoint_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondBeforeMidPoint = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void MsBeforeMidPoint_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaMsBeforeMidPoint = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void SecondAfterMidPoint_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondAfterMidPoint = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Shows the seconds-before trace lines. On the series path they appear only when a current
        /// shot is found.
        /// </summary>
        private void SecondBeforeHoldingLine_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondBeforeLine = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void MsBeforeHoldingLine_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaMsBeforeLine = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void SecondAfterHoldingLine_Checked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondAfterLine = true;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Hiding the seconds-before areas also gives that window's lines their own colour back and
        /// makes its centre markers fully opaque.
        /// </summary>
        private void SecondBefore_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondBefore = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Hiding the millisecond areas restores that window's line colour and makes its markers
        /// fully opaque.
        /// </summary>
        private void MsBefore_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaMsBefore = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Hiding the after-window areas restores that window's line colour and makes its markers
        /// fully opaque.
        /// </summary>
        private void SecondAfter_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondAfter = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Hides the seconds-before cross. AddOverAllMidPointSecondBefore then returns before
        /// collecting any points.
        /// </summary>
        private void SecondBeforePosition_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondBeforeCross = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void MsBeforePosition_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaMsBeforeCross = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void SecondAfterPosition_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondAfterCross = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Hides the seconds-before centre markers. AddCenterPointSecondBefore returns at its first
        /// check, so no marker is created at all.
        /// </summary>
        private void SecondBeforeMidPoint_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondBeforeMidPoint = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void MsBeforeMidPoint_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaMsBeforeMidPoint = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void SecondAfterMidPoint_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondAfterMidPoint = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Hides the seconds-before trace lines. The hold area of that window is unaffected.
        /// </summary>
        private void SecondBeforeHoldingLine_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondBeforeLine = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        private void MsBeforeHoldingLine_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaMsBeforeLine = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Hides the after-window trace lines, the last of the twelve display flags these handlers
        /// write.
        /// </summary>
        private void SecondAfterHoldingLine_Unchecked(object sender, RoutedEventArgs e)
        {
            ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffShowHoldingAreaSecondAfterLine = false;
            ProviderFactory.Instance.ConfigurationProvider.Save();
            UserControl_SizeChanged(this, null);
        }

	}
}
