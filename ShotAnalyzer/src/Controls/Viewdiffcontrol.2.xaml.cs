/*
 * Draws a shooting target on BGCanvas and lays shot markers and two crosshairs over it on
 * BackgroundCanvas. CreateTarget works out the scale fields (_factor, _shotSize, _centerX,
 * _centerY) from the control size, the zoom key and the target type and caliber held by
 * TargetProvider. The shot paths read those fields: InitControl draws from the single list
 * Elemente, while InitControlAllShots draws from the ShotElemente dictionary or from a ten-shot
 * series it builds out of ShotSourceProvider. Each redraw first clears the old markers with
 * RemoveAllShots, and CalcMoving updates ElridexDiverence. Clicking a marker raises OnChangeShot
 * with its Tag, and the radio buttons save ViewDiffOnlyShot and then redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;
using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BLL;

using ShotAnalyzer.Utilities;
using Point = System.Windows.Point;

namespace ShotAnalyzer.Controls
{
	/// <summary>
	/// Interaktionslogik für ViewDiffControl.xaml
	/// </summary>
	public partial class ViewDiffControl : UserControl
	{
		/// <summary>
		/// Gibt an wie die Zoomen-Taste von den Einstellungen abgefragt werden soll
		/// Key.D1; Key.D2; ...
		/// </summary>
		private Key mZoomKey = Key.D1;

		/// <summary>
		/// Setzt bzw. holt die Zoomstufe
		/// </summary>
		public Key ZoomStep
		{
			get { return mZoomKey; }
			set
			{
				mZoomKey = value;
				// The rings are rebuilt first because CreateTarget recomputes _factor and
				// _shotSize, which the shot redraw uses for placing markers. The redraw also
				// resets ElridexDiverence.
				CreateTarget();
				InitControlAllShots(true, true);
			}
		}
		/// <summary>
		/// Setzt bzw. holt den Targetstyp
		/// </summary>
		public Target TargetType { get; set; }

		/// <summary>
		/// Setzt bzw. holt den Kaliber
		/// </summary>
		public Kaliber Kaliber { get; set; }

		/// <summary>
		/// Enthält die Schüsse
		/// Achtung: bei Member wird dann nur mit diesen Schüssen gearbeitet
		/// </summary>
		public List<ElementTrace> Elemente
		{
			get { return mElemente; }
			set
			{
				// Elemente and ShotElemente exclude each other: assigning one nulls the other's
				// field, and InitControlAllShots picks its source by which one is set. With
				// ShotElemente cleared, the redraw builds a ten-shot series from ActualShotNumber,
				// so that number has to be set before this property.
				ShowAllShots = true;
				mShotElemente = null;
				mElemente = value;
				InitControlAllShots(true, false);

			}
		}
		public int StartShotNumber { get; set; }
		public int ActualShotNumber
		{
			get
			{
				// Holds the 1-based number of the current shot. AddShot highlights the marker
				// whose shotnbr matches it, and InitControlAllShots takes the series start from
				// it. Setting it does not redraw.
				return mActualShotNbr;
			}
			set
			{
				mActualShotNbr = value;
			}
		}
		public bool IsOnlyTarget
		{
			get { return mIsOnlyTarget; }
			set
			{
				mIsOnlyTarget = value;
				// This setter and UseShotNumber's both redraw through ReInit, which uses the
				// single-list path InitControl.
				ReInit();
			}
		}

		public bool UseShotNumber
		{
			get { return mUseShotNumber; }
			set
			{
				mUseShotNumber = value;
				ReInit();
			}
		}

		/// <summary>
		/// Enthält die Schüsse nach der Nummerierung sortiert
		/// Achtung: bei Member wird dann nur mit diesen Schüssen gearbeitet
		/// </summary>
		public Dictionary<int, List<ElementTrace>> ShotElemente
		{
			get
			{
				return mShotElemente;
			}
			set
			{
				// Keys act as series positions. When there are more than ten entries, a key
				// divisible by 10 pushes the following marker indexes one step further.
				mShotElemente = value;
				ShowAllShots = true;
				mElemente = null;
				InitControlAllShots(true, false);
			}
		}

		/// <summary>
		/// Speichert die Schussdifferenz
		/// </summary>
		private double[] mElridexDiverence = new double[2];

		/// <summary>
		/// Speichert die Schussdifferenz
		/// </summary>
		public double[] ElridexDiverence
		{
			// Index 0 holds the X offset and index 1 the Y offset, each AnlagenShot minus the
			// trace's own coordinate as computed by CalcMoving. The setter replaces the array that
			// CalcMoving writes into.
			get { return mElridexDiverence; }
			set { mElridexDiverence = value; }
		}

		public Configuration Configuration { get; set; }

		private bool ShowAllShots { get; set; }

		public ViewDiffControl()
		{
			InitializeComponent();

			// von der WorldKlasse die Configuration holen 
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null)
			{
				// Loading only when ActualConfig is null reuses a configuration that is already
				// loaded.
				ProviderFactory.Instance.ConfigurationProvider.Load();
			}
			Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;

			Kaliber = Kaliber.LG;

			ShowAllShots = true;

			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot)
			{
				// The saved ViewDiffOnlyShot flag decides which radio button starts checked.
				OnlyShot.IsChecked = true;
			}
			else
			{
				AllShots.IsChecked = true;
			}
            SetLanguage();
		}

        private void SetLanguage()
        {
            // Label texts are looked up in LanguageProvider by key.
            LanguageProvider lp = ProviderFactory.Instance.LanguageProvider;
            ShotPositionLbl.Content = lp.GetText("Text264");
            OnlyShotLbl.Content = lp.GetText("Text265");
            AllShotsLbl.Content = lp.GetText("Text266");
        }

		private int GetZoomStep()
		{
			// Maps the digit key to a zoom step from 1 to 9. D0 shares step 9 with D9, and any
			// other key falls back to 1. The step goes to Calc.getMaxRadius to pick the ring
			// radius the view starts from.
			switch (mZoomKey)
			{
				case Key.D9:
				case Key.D0:
					return 9;
				case Key.D8:
					return 8;
				case Key.D7:
					return 7;
				case Key.D6:
					return 6;
				case Key.D5:
					return 5;
				case Key.D4:
					return 4;
				case Key.D3:
					return 3;
				case Key.D2:
					return 2;
				case Key.D1:
					return 1;
				default:
					return 1;
			}
		}
		void CreateTarget()
		{
			// Damit es nicht ruckelt.. ;-)
			BGCanvas.CacheMode = new BitmapCache();

			BGCanvas.Children.Clear();

			// Before layout ActualWidth and ActualHeight are 0, so the declared size is used
			// instead. If neither gives a positive size, the method returns with the canvas
			// cleared, and _factor and the centre fields keep their previous values.
			int _actual_width = (int)(ActualWidth == 0 ? Width : ActualWidth);
			int _actual_height = (int)(ActualHeight == 0 ? Height : ActualHeight);
			if (_actual_width <= 0 || _actual_height <= 0) return;

			// Kaliber and TargetType are refreshed from the TargetProvider before anything below
			// uses them.
			Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
			TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
			// _outer_circle is the radius, in target units, that must fit into half the shorter
			// side of the control. It starts at half the ring radius for the zoom step and may
			// grow below so that a shot stays in view.
			double _outer_circle = Calc.getMaxRadius(GetZoomStep(), TargetType) / 2;
			double center_x = (double)_actual_width / 2;
			double center_y = (double)_actual_height / 2;

			_centerX = center_x;
			_centerY = center_y;

			// Uses half the smaller side, e.g. 400 x 300 gives 150, so the target fits both
			// dimensions.
			double _shorter_one = (_actual_width >= _actual_height ? _actual_height : _actual_width) / 2d;
			bool _is_weidth_longer_than_height = (_actual_width >= _actual_height);

			ElementTrace _max_shot = null;
			// bei max_shot soll nur ein Schuss geholt werden, dann wird auch der erste Schuss nahe der Mitte nicht richtig angezeigt 
			if (Elemente != null && Elemente.Count > 0)
			{
				_max_shot = Elemente.Where(n => n.Result != -1).FirstOrDefault();
			}
			if (ShotElemente != null && ShotElemente.Count > 0)
			{
				IEnumerable<List<ElementTrace>> _shot_list = ShotElemente.Select(n => n.Value);

				foreach (List<ElementTrace> l_et in _shot_list)
				{
					ElementTrace _shot = l_et.Where(n => n.Result != -1).FirstOrDefault();
					if (_shot != null)
					{
						// Keeps the shot with the lowest Result, using AnlagenShot's Result when
						// one exists. For example, lists with Results 9.8 and then 7.2 keep 7.2.
						if (_max_shot == null)
						{
							_max_shot = _shot;
						}
						else if ((_max_shot.AnlagenShot != null ? _max_shot.AnlagenShot.Result : _max_shot.Result) > (_shot.AnlagenShot != null ? _shot.AnlagenShot.Result : _shot.Result))
						{
							_max_shot = _shot;
						}
					}
				}
			}

			// Größtes (Y-Wert) vom Max-Shot holen	
			if (_max_shot != null)
			{
				// Takes the shot's absolute X and Y, adds a twentieth of the caliber size and
				// multiplies by 10 to reach the units of _outer_circle, e.g. X = -3 with caliber
				// size 4.5 gives (3 + 0.225) * 10 = 32.25. When the control is wider than tall
				// only Y is compared, otherwise only X, so the shorter axis widens just enough to
				// show the shot.
				double _t = Math.Abs((_max_shot.AnlagenShot != null ? _max_shot.AnlagenShot.X : _max_shot.X));
				double _q = Math.Abs((_max_shot.AnlagenShot != null ? _max_shot.AnlagenShot.Y : _max_shot.Y));

				_t += Calc.getKaliberSize(this.Kaliber) / 20;
				_t *= 10;
				_q += Calc.getKaliberSize(this.Kaliber) / 20;
				_q *= 10;
				if (_is_weidth_longer_than_height)
				{
					if (_q > _outer_circle)
						_outer_circle = _q;
				}
				else
				{
					if (_t > _outer_circle)
						_outer_circle = _t;
				}
			}
			// Caps the radius at zoom step 1's ring, so the view never covers more than that ring.
			if (_outer_circle > Calc.getMaxRadius(1, TargetType))
			{
				_outer_circle = Calc.getMaxRadius(1, TargetType);
			}
			// The brush is frozen before it is assigned, so WPF can share it.
			SolidColorBrush gray_color = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));
			gray_color.Freeze();
			BGCanvas.Background = gray_color;

			// Umrechnungsfaktor
			double _out_circ_factor = _factor = _shorter_one / _outer_circle;

			// _out_circ_factor converts target units to pixels, e.g. 150 px / 30 units = 5 px per
			// unit. _black_size is the radius of the black area in the same units as the ring
			// radii.
			double _black_size = Calc.getBlackTargetSize(TargetType) * 10d / 2d;
			double _first_black_number_size = Calc.getFirstBlackNumberTargetSize(TargetType) * 10d / 2d;

			if (TargetType == Target.LGStaff500_200)
			{
				// Sets the marker diameter in pixels. LGStaff500_200 uses a fifth of the caliber
				// size instead of a half.
				_shotSize = Calc.getKaliberSize(Kaliber) / 5d * _out_circ_factor;
			}
			else
			{
				_shotSize = Calc.getKaliberSize(Kaliber) / 2d * _out_circ_factor;
			}
			// Shot coordinates are a tenth of target units, as the * 10 above shows, so _factor
			// becomes pixels per shot unit and is used directly by AddShot and the crosses.
			_factor *= 10;
					
			bool _nb_inserted = false;

			int _count = 0;
			SolidColorBrush black_color = Brushes.Black;
			black_color.Freeze();
			// Rings are added in order of i, so each later ellipse is drawn over the earlier ones.
			for (int i = 1; i <= 11; i++)
			{
				double _size = Calc.getMaxRadius(i, TargetType) / 2;

				double _act_cirlce_size = _size * _out_circ_factor;
				double _dist = Calc.getDistance(TargetType) * _out_circ_factor;
				Ellipse _ellipse = GetEllipse(i, _act_cirlce_size, center_x, center_y, _count);

				// The first ring whose radius lies within the first black-number size is filled
				// black. Just before it, one extra ellipse with the black area's radius is added
				// and also filled black; its name uses 255 instead of a ring number. _nb_inserted
				// limits this to a single time.
				if (_first_black_number_size >= _size && !_nb_inserted)
				{
					if (!_nb_inserted)
					{
						double _nb_size = _black_size * _out_circ_factor;
						Ellipse _nb = GetEllipse(255, _nb_size, center_x, center_y, _count);
						_nb.Fill = black_color;
						BGCanvas.Children.Add(_nb);
					}
					_ellipse.Fill = black_color;
					_nb_inserted = true;
				}
				// Rings inside the black area get a white outline so they stay visible against the
				// black fill.
				_ellipse.Stroke = _black_size > _size ? Brushes.White : Brushes.Black;
				if (i >= 10)
				{
					// On LGStaff500_200, rings 10 and 11 are filled white.
					if (TargetType == Target.LGStaff500_200)
					{
						_ellipse.Fill = Brushes.White;
					}
				}
				BGCanvas.Children.Add(_ellipse);

				// Only rings 1 to 8 are numbered. Each number is placed four times, on the left,
				// right, top and bottom, half a ring distance inside its ring, in white when the
				// ring is within the black area.
				if (i <= 8)
				{
					double _str_size = _dist / 1.5;
					SolidColorBrush _color = _first_black_number_size >= _size ? Brushes.White : Brushes.Black;

					Label _label = new Label();

					FormattedText _formattedText;
					// FormattedText measures the digit so that each label can be centred on its
					// anchor point.
					_formattedText = new FormattedText(
						i.ToString(),
						System.Globalization.CultureInfo.CurrentCulture,
						System.Windows.FlowDirection.LeftToRight,
						new Typeface(_label.FontFamily.FamilyNames.First().Value),
						_str_size,
						_color);

					for (int iLbl = 0; iLbl < 4; iLbl++)
					{
						_label = new Label()
						{
							Content = i.ToString(),
							FontSize = _str_size,
							Foreground = _color,
							Name = "TargetText_" + i + "_" + (i + 1),
							Padding = new Thickness(0),
							Margin = new Thickness(0),
							HorizontalContentAlignment = HorizontalAlignment.Left,
							VerticalContentAlignment = VerticalAlignment.Top
						};
						switch (iLbl)
						{
							case 0:
								_label.SetValue(Canvas.LeftProperty, center_x - (_formattedText.Width / 2) - _act_cirlce_size + (_dist / 2));
								_label.SetValue(Canvas.TopProperty, center_y - (_formattedText.Height / 2) - (_formattedText.Height / 27));
								break;
							case 1:
								_label.SetValue(Canvas.LeftProperty, center_x - (_formattedText.Width / 2) + _act_cirlce_size - (_dist / 2));
								_label.SetValue(Canvas.TopProperty, center_y - (_formattedText.Height / 2) - (_formattedText.Height / 27));
								break;
							case 2:
								_label.SetValue(Canvas.LeftProperty, center_x - (_formattedText.Width / 2));
								_label.SetValue(Canvas.TopProperty, center_y - (_formattedText.Height / 2) - (_formattedText.Height / 27) - _act_cirlce_size + (_dist / 2));
								break;
							case 3:
								_label.SetValue(Canvas.LeftProperty, center_x - (_formattedText.Width / 2));
								_label.SetValue(Canvas.TopProperty, center_y - (_formattedText.Height / 2) - (_formattedText.Height / 27) + _act_cirlce_size - (_dist / 2));
								break;
						}
						BGCanvas.Children.Add(_label);
					}
				}
			}
		}
		Ellipse GetEllipse(int i, double x, double centerX, double centerY, int count)
		{
			// Returns a circle of radius x centred on the given point. _factor has already been
			// multiplied by 10 at this point, so the stroke is _out_circ_factor pixels, one target
			// unit wide.
			Ellipse _ellipse = new Ellipse();
			_ellipse.Name = "TargetEllipse_" + i.ToString();
			_ellipse.SetValue(Canvas.LeftProperty, centerX - x);
			_ellipse.SetValue(Canvas.TopProperty, centerY - x);
			count++;
			_ellipse.Width = x * 2;
			_ellipse.Height = x * 2;
			_ellipse.StrokeThickness = _factor / 10;
			return _ellipse;
		}
		/// <summary>
		/// Darstellung der Einschüsse
		/// </summary>
		void InitControl(bool visible, bool reset_moving)
		{
			try
			{
				// Single-list path: clears old markers, updates ElridexDiverence from mElemente,
				// then adds at most one marker, for the first valid shot of Elemente. Exceptions
				// are caught and ignored, and the cursor reset after the catch runs either way.
				this.Cursor = Cursors.Wait;
				mZIndex = 0;
				RemoveAllShots();

				CalcMoving(mElemente, reset_moving);

				if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null)
				{
					ProviderFactory.Instance.ConfigurationProvider.Load();
				}
				InitShots(visible);
				DrawShot();
				this.Cursor = null;
			}
			catch (Exception)
			{ }
			this.Cursor = null;
		}




		private Dictionary<int, List<ElementTrace>> mShotElemente;
		/// <summary>
		/// Shot markers and labels are keyed by name, alongside the crosshair lines. RemoveAllShots
		/// takes these off BackgroundCanvas and replaces them with empty collections.
		/// </summary>
		private Dictionary<string, Ellipse> mShotList;
		private Dictionary<string, Label> mShotListLabel;

		private List<Polyline> mShotCross;

		private int mShotNumber;
		/// <summary>
		/// z-index for ordinary markers. It is reset to 0 on each redraw and raised once per drawn
		/// shot in the all-shots path.
		/// </summary>
		private int mZIndex;
		private bool mIsOnlyTarget;
		private bool mUseShotNumber;
		/// <summary>
		/// Zero-based position of the first shot of the current ten-shot series.
		/// </summary>
		private int mSerienStart;
		private int mActualShotNbr; 

		/// <summary>
		/// Set by AddShot when the marker for ActualShotNumber is added. AddShotCenter places the
		/// red cross on it in only-shot mode.
		/// </summary>
		ElementTrace mActualShot;
		List<ElementTrace> mElemente;



		/// <summary>
		/// Darstellung der Einschüsse
		/// </summary>
		void InitControlAllShots(bool visible, bool reset_moving)
		{
			try
			{
				mZIndex = 0;
				CalcMoving(mElemente, reset_moving);

				RemoveAllShots();

				int _count = 0;
				mSerienStart = 0;
				mShotNumber = StartShotNumber;

				// With no ShotElemente, but a single-shot Elemente and a current number, the
				// series is rebuilt from ShotSourceProvider. Only lists whose valid shot has the
				// same IsMatch flag are kept, they are ordered by that shot's Time, and ten are
				// taken from the series start. For example, shot 23 gives (23 - 1) / 10 * 10 = 20,
				// so shots 21 to 30 are shown under keys 20 to 29.
				if ((ShotElemente == null || ShotElemente.Count == 0))
				{
					// Die elemente sollten nur einen Schuss enthalten
					if (mElemente != null && mActualShotNbr != 0)
					{
						ElementTrace _shot = mElemente.Where(n=>n.Result != -1).FirstOrDefault();
						if (_shot != null)
						{
							// Schuss aus der Shotsource holen und darstellen
							if (mActualShotNbr - 1 >= 10)
							{
								mSerienStart = ((mActualShotNbr - 1) / 10) * 10;
							}
							else
							{
								mSerienStart = 0;
							}

							IEnumerable<List<ElementTrace>> _shot_list = ProviderFactory.Instance.ShotSourceProvider.Shots.Values;
							_shot_list = _shot_list.Where(n => n.Where(m => m.Result != -1 && m.IsMatch == _shot.IsMatch).FirstOrDefault() != null);
							List<List<ElementTrace>> _l_list = _shot_list.ToList();
							// First cannot fail here because the filter above kept only lists that
							// contain such a shot.
							IOrderedEnumerable<List<ElementTrace>> _list = _l_list.OrderBy(n => n.First(m => m.Result != -1).Time);

							mShotElemente = new Dictionary<int, List<ElementTrace>>();
							int _it = mSerienStart;

							foreach (List<ElementTrace> _l in _list.Skip(mSerienStart).Take(10).ToList())
							{
								mShotElemente.Add(_it, _l);
								_it++;
							}
						}
					}
				}

				// Numbering of the drawn shots starts at mSerienStart + 1, e.g. 21 for the series
				// above.
				mShotNumber = mSerienStart + 1;

				int _zindex = 1;
				if (mShotElemente != null)
				{
					// On an empty dictionary FirstOrDefault yields a pair with a null Value, so no
					// probe symbol is created.
					var _i = mShotElemente.FirstOrDefault();
					if (_i.Value != null)
					{
						ElementTrace _shot = _i.Value.Where(n => n.Result != -1).FirstOrDefault();
						if (_shot != null)
						{
							// The first valid shot of the series decides whether the probe corner
							// mark is drawn.
							CreateProbeSymbol(_shot.IsMatch);
						}
					}
					ElementTrace _trueshot = mShotElemente.First().Value.Where(n => n.Result != -1).FirstOrDefault();
					if (_trueshot != null)
					{
						if (_trueshot.IsMatch)
						{
							// For match shots the index starts after all non-match shots: one per
							// such shot, plus one per started group of ten, plus two. For example,
							// 23 of them give 1 + 23 + 3 + 2 = 29.
							IEnumerable<List<ElementTrace>> list = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(n => n.Where(m => m.Result != -1 && !m.IsMatch).FirstOrDefault() != null);
							int _delta = list.Count();
							_zindex = _zindex + _delta;
							_zindex += (_delta % 10 == 0 ? _delta / 10 : _delta / 10 + 1);
							_zindex++;
							_zindex++;
						}
					}
					if (mShotElemente.Count > 0 && mSerienStart > 0)
					{
						// A later series adds one step per earlier series and one per earlier
						// shot, e.g. mSerienStart 20 turns 1 into 23.
						_zindex = _zindex + mSerienStart / 10;
						_zindex = _zindex + mSerienStart;
					}
					foreach (KeyValuePair<int, List<ElementTrace>> t in mShotElemente)
					{
						List<ElementTrace> _item = t.Value;
						// _zindex is passed as tabelIndex, so it ends up as the marker's Tag and
						// is the value OnChangeShot reports on a click. The arithmetic above
						// therefore decides those reported indexes. DrawShot adds only markers
						// that are new.
						InitShots(_item, visible, _zindex, mShotNumber);
						_count++;
						DrawShot();
						mZIndex++;
						mShotNumber++;
						_zindex++;
						if (mShotElemente.Count > 10 && t.Key % 10 == 0)
						{
							// With more than ten entries, each key divisible by 10 skips one extra
							// index.
							_zindex++;
						}
					}
				}

				// berechnet den Schwerpunkt und setzt den Zendpunkt darauf
				AddDiffCenter();
				// The crosses are built after the markers. DrawDiffCenter then adds every line in
				// mShotCross: the yellow pair first, then the red pair.
				AddShotCenter();
				DrawDiffCenter();
			}
			catch (Exception)
			{ }
		}


		private void AddDiffCenter()
		{
			if (mShotElemente == null)
			{
				return;
			}
			List<Utilities.Point> _center_points = new List<Utilities.Point>();
			foreach (KeyValuePair<int, List<ElementTrace>> pair in mShotElemente)
			{
				// Contributes one point per list, the Phase2HalteflaecheMiddlePoint of its first
				// valid shot. A list without a valid shot contributes FirstOrDefault's default
				// value.
				_center_points.Add(pair.Value.Where(n => n.Result != -1).Select(n => n.Phase2HalteflaecheMiddlePoint).FirstOrDefault());
			}
			Utilities.Point[] _hull = Convexhull.convexhull(_center_points.ToArray());

			if (_hull == null || _hull.Count() == 0)
			{
				return;
			}

			// The yellow cross sits at the mean of the hull vertices, not of all points. For
			// example, a hull of (0,0), (4,0) and (0,4) gives (1.33, 1.33).
			Point _pDiffCenter = new Point(_hull.Sum(n => n.x) / _hull.Count(), _hull.Sum(n => n.y) / _hull.Count());

			Polyline _cross = new Polyline();
			_cross.Name = "DeepPoint_" + (mShotCross.Count + 1);

			// Strich
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.LGStaff500_200)
			{
				// Line thickness is _factor / 9 on LGStaff500_200 and _factor / 3 otherwise. The
				// same rule applies to every cross line below.
				_cross.StrokeThickness = (this._factor / 9);
			}
			else
			{
				_cross.StrokeThickness = this._factor / 3;
			}

			_cross.Stroke = new SolidColorBrush(Color.FromRgb(230, 230, 20));
			_cross.Opacity = 1;

			// Horizontal
			_cross.Points.Add(new Point(_centerX + (_pDiffCenter.X * this._factor) - (this._shotSize * 10 / 2), _centerY + _pDiffCenter.Y * this._factor));
			// Each arm spans _shotSize * 10 pixels centred on the point, which is converted with
			// _centerX, _centerY and _factor like the shot markers.
			_cross.Points.Add(new Point(_centerX + (_pDiffCenter.X * this._factor) + (this._shotSize * 10 / 2), _centerY + _pDiffCenter.Y * this._factor));
			// Z-indexes 9100 to 9103 keep the crosses above the markers, including the current
			// shot at 9000.
			_cross.SetValue(Canvas.ZIndexProperty, 9100);

			mShotCross.Add(_cross);

			_cross = new Polyline();
			_cross.Name = "DeepPoint_" + (mShotCross.Count + 1);

			// Senkrecht
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.LGStaff500_200)
			{
				_cross.StrokeThickness = (this._factor / 9);
			}
			else
			{
				_cross.StrokeThickness = this._factor / 3;
			}

			_cross.Stroke = new SolidColorBrush(Color.FromRgb(230, 230, 20));
			_cross.Opacity = 1;

			// Vertikal
			_cross.Points.Add(new Point(_centerX + _pDiffCenter.X * _factor, _centerY + (_pDiffCenter.Y * _factor) - ((_shotSize * 10) / 2)));
			_cross.Points.Add(new Point(_centerX + _pDiffCenter.X * _factor, _centerY + (_pDiffCenter.Y * _factor) + ((_shotSize * 10) / 2)));
			_cross.SetValue(Canvas.ZIndexProperty, 9101);

			mShotCross.Add(_cross);
		}
		private void DrawDiffCenter()
		{
			if (mShotCross != null)
			{
				foreach (var t in mShotCross)
				{
					// The crosses go onto BackgroundCanvas together with the markers, so
					// RemoveAllShots can take them off again.
					BackgroundCanvas.Children.Add(t);
				}
			}
		}

		private void AddShotCenter()
		{
			// In only-shot mode the red cross marks mActualShot and is skipped if there is none.
			// Otherwise it marks the mean of the convex hull vertices of each series shot's
			// position, using AnlagenShot coordinates where present rather than
			// Phase2HalteflaecheMiddlePoint.
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot && mActualShot == null)
			{
				return;
			}
			double _actx = 0;
			double _acty = 0;
			if (mActualShot != null)
			{
				_actx = mActualShot.AnlagenShot != null ? mActualShot.AnlagenShot.X : mActualShot.X;
				_acty = mActualShot.AnlagenShot != null ? mActualShot.AnlagenShot.Y : mActualShot.Y;
			}

			if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot)
			{
				List<Utilities.Point> _center_points = new List<Utilities.Point>();
				foreach (KeyValuePair<int, List<ElementTrace>> pair in mShotElemente)
				{
					ElementTrace _trace = pair.Value.Where(n => n.Result != -1).FirstOrDefault();
					if (_trace != null)
					{
						double x = _trace.AnlagenShot != null ? _trace.AnlagenShot.X : _trace.X;
						double y = _trace.AnlagenShot != null ? _trace.AnlagenShot.Y : _trace.Y;
						_center_points.Add(new Utilities.Point(x, y));
					}
				}
				Utilities.Point[] _hull = Convexhull.convexhull(_center_points.ToArray());

				if (_hull == null || _hull.Count() == 0)
				{
					return;
				}

				_actx = _hull.Sum(n => n.x) / _hull.Count();
				_acty = _hull.Sum(n => n.y) / _hull.Count();
			}

			Polyline _cross = new Polyline();
			_cross.Name = "ActShotPoint_" + (mShotCross.Count + 1);

			// Strich
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.LGStaff500_200)
			{
				_cross.StrokeThickness = (this._factor / 9);
			}
			else
			{
				_cross.StrokeThickness = this._factor / 3;
			}

			_cross.Stroke = new SolidColorBrush(Colors.Red);
			_cross.Opacity = 1;

			// Horizontal
			_cross.Points.Add(new Point(_centerX + (_actx * this._factor) - (this._shotSize * 10 / 2), _centerY + _acty * this._factor));
			_cross.Points.Add(new Point(_centerX + (_actx * this._factor) + (this._shotSize * 10 / 2), _centerY + _acty * this._factor));
			// The red cross uses AnlagenShot or X/Y coordinates, while the markers use
			// Phase2HalteflaecheMiddlePoint, so the two need not coincide.
			_cross.SetValue(Canvas.ZIndexProperty, 9102);

			mShotCross.Add(_cross);

			_cross = new Polyline();
			_cross.Name = "ActShotPoint_" + (mShotCross.Count + 1);

			// Senkrecht
			if (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.LGStaff500_200)
			{
				_cross.StrokeThickness = (this._factor / 9);
			}
			else
			{
				_cross.StrokeThickness = this._factor / 3;
			}

			_cross.Stroke = new SolidColorBrush(Colors.Red);
			_cross.Opacity = 1;

			// Vertikal
			_cross.Points.Add(new Point(_centerX + _actx * _factor, _centerY + (_acty * _factor) - ((_shotSize * 10) / 2)));
			_cross.Points.Add(new Point(_centerX + _actx * _factor, _centerY + (_acty * _factor) + ((_shotSize * 10) / 2)));
			_cross.SetValue(Canvas.ZIndexProperty, 9103);

			mShotCross.Add(_cross);
		}

		private void CreateProbeSymbol(bool isMatch)
		{
			int _actual_width = (int)(ActualWidth == 0 ? Width : ActualWidth);
			int _actual_height = (int)(ActualHeight == 0 ? Height : ActualHeight);

			// For non-match shots, a dark gray triangle is drawn in the top-right corner with legs
			// a quarter of the control height. The fourth point repeats the first. RemoveAllShots
			// removes only the triangle last stored in mProbeSymbol.
			if (!isMatch)
			{
				mProbeSymbol = new Polygon();
				mProbeSymbol.Name = "Probe_Polygon";
				mProbeSymbol.Fill = Brushes.DarkGray;
				mProbeSymbol.Points.Add(new Point((_actual_width - (_actual_height * 0.25)), 0));
				mProbeSymbol.Points.Add(new Point(_actual_width, 0));
				mProbeSymbol.Points.Add(new Point(_actual_width, (_actual_height * 0.25)));
				mProbeSymbol.Points.Add(new Point((_actual_width - (_actual_height * 0.25)), 0));
				BackgroundCanvas.Children.Add(mProbeSymbol);
			}
		}
		private Polygon mProbeSymbol;

		/// <summary>
		/// ElridexDiverence holds AnlagenShot minus X/Y from the latest shot list that has an
		/// AnlagenShot. When elemente is given, only lists at or before the current shot's
		/// ShotIndex count. Without reste_moving the old values stay when nothing is found.
		/// </summary>
		private void CalcMoving(List<ElementTrace> elemente, bool reste_moving)
		{
			if (reste_moving)
			{
				ElridexDiverence[0] = 0.0;
				ElridexDiverence[1] = 0.0;
			}
			if (ProviderFactory.Instance.ShotSourceProvider.Shots != null)
			{
				if (Configuration != null)
				{
					// Nothing is computed when the configuration says the electronic machine is
					// not used.
					if (!Configuration.WithoutElectronicMachine)
					{
						ElementTrace _actshot = null;
						// In diesem Modus soll von der Übergeneigten Methode das letzten Element der losen Schuss geholt werden
						if (elemente == null)
						{
							// LastOrDefault on the dictionary takes the last entry, in enumeration
							// order, that has an AnlagenShot. The default pair has a null Value,
							// which leaves the offsets unchanged and falls through.
							var v1 = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.FirstOrDefault(m => m.AnlagenShot != null) != null);
							if (v1.Value != null)
							{
								ElementTrace t = v1.Value.Where(n => n.AnlagenShot != null).FirstOrDefault();
								if (t != null)
								{
									ElridexDiverence[0] = t.AnlagenShot.X - t.X;
									ElridexDiverence[1] = t.AnlagenShot.Y - t.Y;
								}
								return;
							}
						}
						else
						{
							// Wenn die Enumeration Nummerwiese abgearbeitet wird dann wird das letzten Element in der Messung gesucht.
							// Ist das der Fall passiert die weitere Abarbeitung hier statt.
							_actshot = elemente.Where(n => n.Result != -1).FirstOrDefault();
							// When the given list has no valid shot, the same latest-AnlagenShot
							// lookup as above is used.
							if (_actshot == null)
							{
								var v1 = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.FirstOrDefault(m => m.AnlagenShot != null) != null);

								if (v1.Value != null)
								{
									ElementTrace t = v1.Value.Where(n => n.AnlagenShot != null).FirstOrDefault();
									if (t != null)
									{
										ElridexDiverence[0] = t.AnlagenShot.X - t.X;
										ElridexDiverence[1] = t.AnlagenShot.Y - t.Y;
									}
									return;
								}
							}
						}

						// Hier die Abarbeitung wenn Numerweise durch die Schussliste gegangen wird
						var _v_shot = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.FirstOrDefault(m => m.AnlagenShot != null && m.ShotIndex <= _actshot.ShotIndex) != null);
						
						// _actshot is set here, and only lists with an AnlagenShot whose ShotIndex
						// is at most the current shot's count. If none is found, the offsets keep
						// their earlier or reset values.
						if (_v_shot.Value != null)
						{
							ElementTrace t = _v_shot.Value.Where(n => n.AnlagenShot != null).FirstOrDefault();
							if (t != null) {
								ElridexDiverence[0] = t.AnlagenShot.X - t.X;
								ElridexDiverence[1] = t.AnlagenShot.Y - t.Y;
							} else {
								ElridexDiverence[0] = 0;
								ElridexDiverence[1] = 0;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Alle Schüsse im Target löschen
		/// </summary>
		void RemoveAllShots()
		{
			if (mProbeSymbol != null)
			{
				BackgroundCanvas.Children.Remove(mProbeSymbol);
			}
			if (mShotList != null)
			{
				foreach (KeyValuePair<string, Ellipse> pair in mShotList)
				{
					if (BackgroundCanvas.Children.Contains(pair.Value))
					{
						BackgroundCanvas.Children.Remove(pair.Value);
					}
				}
			}
			if (mShotListLabel != null)
			{
				foreach (KeyValuePair<string, Label> pair in mShotListLabel)
				{
					if (BackgroundCanvas.Children.Contains(pair.Value))
					{
						BackgroundCanvas.Children.Remove(pair.Value);
					}
				}
			}
			if (mShotCross != null)
			{
				foreach (Polyline _cross in mShotCross)
				{
					if (BackgroundCanvas.Children.Contains(_cross))
					{
						BackgroundCanvas.Children.Remove(_cross);
					}
				}
			}
			// Fresh collections make the marker and cross names restart at Shot1 and DeepPoint_1
			// on each redraw.
			mShotList = new Dictionary<string, Ellipse>();
			mShotListLabel = new Dictionary<string, Label>();
			mShotCross = new List<Polyline>();
		}
		#region SchussART
		void AddShot(ElementTrace et, bool visible, DateTime start, bool isSingle = false, int tabelIndex = -1, int shotnbr = -1)
		{
			Ellipse _ellipse = new Ellipse()
			{
				Name = "Shot" + (mShotList.Count + 1),
				Opacity = visible ? 1 : 0
			};

			// The default fill comes from the configuration. When Elemente is in use, the marker
			// whose shotnbr equals ActualShotNumber gets a light blue fill and is stored as
			// mActualShot.
			Color _color = Configuration.SecondsBeforShotColor.ToWPFColor();

			if (shotnbr == mActualShotNbr && mElemente != null)
			{
				_color = Color.FromArgb(255, 80, 214, 255);
				mActualShot = et;
			}
			_ellipse.Fill = new SolidColorBrush(_color);
			_ellipse.StrokeThickness = 1;
			_ellipse.Stroke = Brushes.Black;
			_ellipse.Width = _ellipse.Height = _shotSize;

			// Shuss ins Target setzen
			double _shot_point_x = et.Phase2HalteflaecheMiddlePoint.x;
			double _shot_point_y = et.Phase2HalteflaecheMiddlePoint.y;

			_ellipse.SetValue(Canvas.LeftProperty, _centerX + _shot_point_x * _factor - _shotSize / 2);
			_ellipse.SetValue(Canvas.TopProperty, _centerY + _shot_point_y * _factor - _shotSize / 2);
			// The marker whose tabelIndex equals ActualShotNumber is lifted to z-index 9000, above
			// the other markers.
			_ellipse.SetValue(Canvas.ZIndexProperty, tabelIndex == mActualShotNbr && mElemente != null ? 9000 : mZIndex);

			// The Tag is -1 on the single-list path. ellipse_MouseDown reads it back as an int.
			_ellipse.Tag = tabelIndex;
			_ellipse.MouseDown += new MouseButtonEventHandler(ellipse_MouseDown);
			mShotList.Add(_ellipse.Name, _ellipse);
		}

		/// <summary>
		/// Schüsse zeichnen
		/// </summary>
		void DrawShot()
		{
			// Adds only markers not yet on the canvas, so calling it after each InitShots adds
			// every marker once.
			for (int i = 0; i < mShotList.Count; i++)
			{
				KeyValuePair<string, Ellipse> _pair = mShotList.ElementAt(i);
				if (!BackgroundCanvas.Children.Contains(_pair.Value))
				{
					BackgroundCanvas.Children.Add(_pair.Value);
				}
			}
		}

		/// <summary>
		/// Liste aller Schüsse laden
		/// </summary>
		/// <param name="visible"></param>
		private void InitShots(bool visible)
		{
			if (Elemente == null || Elemente.Count == 0)
			{
				return;
			}

			ElementTrace firstShot = Elemente.Where(n => n.Result != -1).FirstOrDefault();
			if (firstShot != null)
			{
				// Uses the default tabelIndex and shotnbr of -1, after choosing the probe mark
				// from the shot's IsMatch flag.
				CreateProbeSymbol(firstShot.IsMatch);

				AddShot(firstShot, visible, Elemente[0].Time);
			}
		}

		/// <summary>
		/// Liste aller Schüsse laden
		/// </summary>
		/// <param name="visible"></param>
		private void InitShots(List<ElementTrace> elemente, bool visible, int tabelIndex = -1, int shotnbr = -1)
		{
			if (elemente == null || elemente.Count == 0)
			{
				return;
			}

			ElementTrace firstShot = elemente.Where(n => n.Result != -1).FirstOrDefault();

			if (firstShot != null)
			{
				// Passes whether the list holds exactly one trace, along with the given table
				// index and shot number.
				AddShot(firstShot, visible, elemente[0].Time, elemente.Count == 1, tabelIndex, shotnbr);
			}
		}

		#endregion

		public void ReInit()
		{
			// Rebuilds the rings, then the single-list shot view with ElridexDiverence reset.
			CreateTarget();
			InitControl(true, true);
		}

		void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			CreateTarget();
			// Takes the all-shots path whenever a ShotElemente dictionary exists, including one
			// built from ShotSourceProvider by an earlier redraw. Otherwise it takes the
			// single-list path.
			if (ShotElemente != null && ShotElemente.Count > 0)
			{
				InitControlAllShots(true, true);
			}
			else
			{
				InitControl(true, true);
			}
		}
		public ChangeShot OnChangeShot;
		public PlayShot OnPlayShot;
		void ellipse_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Reacts only to a single left click. The Tag is unboxed as the table index set by
			// AddShot.
			if (e.ClickCount == 1 && e.LeftButton == MouseButtonState.Pressed)
			{
				Ellipse _ellipse = sender as Ellipse;
				if (_ellipse.Tag != null)
				{
					int _tabelIndex = (int)_ellipse.Tag;
					if (OnChangeShot != null)
					{
						OnChangeShot(this, _tabelIndex);
					}
				}
			}
		}

		private void OnlyShot_OnChecked(object sender, RoutedEventArgs e)
		{
			// Stores and saves the mode, then redraws through the size-change handler, which does
			// not read its event arguments.
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot = true;
			ProviderFactory.Instance.ConfigurationProvider.Save();
			UserControl_SizeChanged(this, null);
		}

		private void AllShots_OnChecked(object sender, RoutedEventArgs e)
		{
			ProviderFactory.Instance.ConfigurationProvider.ActualConfig.ViewDiffOnlyShot = false;
			ProviderFactory.Instance.ConfigurationProvider.Save();
			UserControl_SizeChanged(this, null);
		}
		/// <summary>
		/// Marker diameter in pixels, set by CreateTarget.
		/// </summary>
		private double _shotSize;

		/// <summary>
		/// Canvas centre in pixels. Shot positions are offsets from it.
		/// </summary>
		private double _centerX;

		private double _centerY;

		/// <summary>
		/// Pixels per shot coordinate unit: the ring scale multiplied by 10.
		/// </summary>
		private double _factor;
	}
}
