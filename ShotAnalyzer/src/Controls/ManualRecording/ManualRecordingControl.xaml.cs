/*
 * Lets a user record shots by hand on a target and review them in series of ten, with per-shot
 * views, series and phase sums, smallest-enclosing-circle diameters, times, and a trend and a bar
 * chart. Start opens a session in the sighting phase and runs a one-second clock, StartMatch
 * switches to the match phase and Stop ends recording; CanRecord gates every recording button in
 * between. To add a shot, StartShot stamps the time and lets MainTarget take the placement, and
 * the dry-fire, quality and note buttons set pending values. SaveShot or SkippedShot then raise
 * AddManualEntryEvent, or EditManualEntryEvent after a shot view was clicked. The control never
 * writes to the shot source itself: after each event InitControl rereads ProviderFactory's shot
 * source, rebuilds mSeries, selects its last series and redraws through UpdateShotViews and
 * UpdateCharts, which also run on series navigation, with mSeries, mSeriesCount and mActualTarget
 * as the state these steps share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls.Spread;

namespace ShotAnalyzer.Controls.ManualRecording
{
	public partial class ManualRecordingControl : UserControl
	{
		/// <summary>
		/// Raised by SaveManualEntryShot for a new or skipped shot outside edit mode; the control
		/// keeps no shot list of its own, so the new shot appears only after InitControl rereads
		/// the shot source.
		/// </summary>
		public event AddManualEntryShot AddManualEntryEvent;

		/// <summary>
		/// Raised from DeleteShot_Click after the user confirms; carries the shot number and phase
		/// of the highlighted view.
		/// </summary>
		public event DeleteManualEntryShot DeleteManualEntryEvent;

		/// <summary>
		/// Raised by SaveManualEntryShot in edit mode, that is after a shot view was clicked while
		/// recording.
		/// </summary>
		public event EditManualEntryShot EditManualEntryEvent;

		private bool IsShotTimerActive { get; set; }

		private bool IsBreakTimerActive { get; set; }

		/// <summary>
		/// True from Start until Stop; every recording handler returns early while it is false, and
		/// InitControl appends an empty series for the next shot only while it is true.
		/// </summary>
		public bool CanRecord { get; set; }

		/// <summary>
		/// Set true by Start and false by StartMatch, which copies it to MainTarget.IsProbe; true
		/// means the sighting phase.
		/// </summary>
		private bool IsProbe { get; set; }

		/// <summary>
		/// Whether the note box is shown; SaveManualEntryShot attaches the note text only while
		/// this is true and otherwise sends an empty string.
		/// </summary>
		private bool IsNoteOpen { get; set; }

		/// <summary>
		/// Time since mShotTimeBegin at the moment the shot timer was started; zero means StartShot
		/// has not been pressed since the last save, and SaveManualEntryShot and ShotNote_Click
		/// then refuse a new shot.
		/// </summary>
		private TimeSpan LastShotTimeSpan { get; set; }

		/// <summary>
		/// Wall-clock moment StartShot or SkippedShot was pressed; on save it becomes the shot's
		/// Time and the next mShotTimeBegin.
		/// </summary>
		private DateTime LastShotTimestamp { get; set; }

		/// <summary>
		/// One brush per distinct result of the shown series, built by UpdateCharts and handed to
		/// BarChart; keyed by the raw double result, so equal results share a colour.
		/// </summary>
		private Dictionary<double, SolidColorBrush> Colors { get; set; }

		/// <summary>
		/// True after a shot view was clicked while recording; SaveManualEntryShot then raises the
		/// edit event instead of the add event.
		/// </summary>
		private bool IsEditMode { get; set; }

		/// <summary>
		/// Read from the target provider in the constructor and again in Start, and passed to the
		/// main target and both charts.
		/// </summary>
		public Target TargetType { get; set; }

		public Kaliber Kaliber { get; set; }

		/// <summary>
		/// Reads target type and calibre before SetDefaultValues because that call initialises both
		/// charts with them. mSeries is still the empty field list here, so the highlight done
		/// inside SetDefaultValues takes its no-series branch. The eight styles are looked up once
		/// so the handlers can swap them later.
		/// </summary>
		public ManualRecordingControl()
		{
			this.InitializeComponent();
			this.SetLanguage();
			this.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
			this.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
			this.SetDefaultValues();
			this.shotTimestampGreenStyle = (this.FindResource("ShotTimestampGreen") as Style);
			this.shotTimestampStyle = (this.FindResource("ShotTimestamp") as Style);
			this.dryFireGreenStyle = (this.FindResource("DryFireGreen") as Style);
			this.dryFireStyle = (this.FindResource("DryFire") as Style);
			this.addNoteStyle = (this.FindResource("AddNote") as Style);
			this.addNoteGreenStyle = (this.FindResource("AddNoteGreen") as Style);
			this.normalRoundedButtonWithPaddingStyle = (this.FindResource("NormalRoundedButtonWithPadding") as Style);
			this.normalRoundedButtonWithPaddingGreenStyle = (this.FindResource("NormalRoundedButtonWithPaddingGreen") as Style);
			// Pinch and wheel both step MainTarget.ZoomStep along the same D1 to D9 ladder as the
			// zoom buttons.
			this.MainTarget.ManipulationDelta += this.OnManipulationDelta;
			this.MainTarget.MouseWheel += this.OnMouseWheel;
		}

		/// <summary>
		/// Fills every caption from language provider text keys; InitControl calls it again, so
		/// captions follow the provider's current language on each rebuild.
		/// </summary>
		private void SetLanguage()
		{
			this.mLanguageProvider = ProviderFactory.Instance.LanguageProvider;
			this.ShotTime.Content = this.mLanguageProvider.GetText("Text360");
			this.SaveShot.Content = this.mLanguageProvider.GetText("Text361");
			this.DryFire.Content = this.mLanguageProvider.GetText("Text362");
			this.DryFire.Content = this.mLanguageProvider.GetText("Text362");
			this.NotSeen.Content = this.mLanguageProvider.GetText("Text363");
			this.DeleteShot.Content = this.mLanguageProvider.GetText("Text364");
			this.ZoomIn.Content = this.mLanguageProvider.GetText("Text365");
			this.ZoomOut.Content = this.mLanguageProvider.GetText("Text366");
			this.ShotNote.Content = this.mLanguageProvider.GetText("Text367");
			this.CentreSerie.Content = this.mLanguageProvider.GetText("Text368");
			this.CentreTotal.Content = this.mLanguageProvider.GetText("Text369");
			this.SeriesBack.Content = this.mLanguageProvider.GetText("Text377");
			this.SeriesNext.Content = this.mLanguageProvider.GetText("Text377");
			this.Total.Content = this.mLanguageProvider.GetText("Text216");
			this.Serial.Content = this.mLanguageProvider.GetText("Text377");
		}

		/// <summary>
		/// Begins a recording session in the sighting phase: clears the local series, resets
		/// pending dry fire and quality, starts the shot clock at now and starts a one-second timer
		/// that drives the TotalTime label. It does not call InitControl itself.
		/// </summary>
		public void Start()
		{
			this.IsProbe = true;
			this.TotalMatchTime.Content = "00:00";
			this.SerienTime.Content = "00:00";
			this.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
			this.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
			this.mSeries = new List<Serie>();
			this.mIsDryFire = false;
			this.mShotQuality = 0;
			this.IsShotTimerActive = false;
			// mShotTimeBegin is the reference for the first shot's ShotTime; each save moves it
			// forward to that shot's timestamp.
			this.mShotTimeBegin = DateTime.Now;
			this.MainTarget.ResetManualEntryShot();
			this.IsBreakTimerActive = false;
			this.CanRecord = true;
			this.SetDefaultValues();
			// The main target enters manual-entry mode, but drawing stays off until StartShot is
			// pressed, and pan and zoom manipulation stays on meanwhile.
			this.MainTarget.IsManualEntry = true;
			this.MainTarget.CanDrawManualEntryShot = false;
			this.MainTarget.IsManipulationEnabled = true;
			this.mStartCompetitionBegin = DateTime.Now;
			// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the
			// handler marshals to the dispatcher.
			this.mStartCompetitionTimer = new System.Timers.Timer();
			this.mStartCompetitionTimer.Elapsed += this.mStartCompetitionTimer_Elapsed;
			this.mStartCompetitionTimer.Interval = 1000.0;
			this.mStartCompetitionTimer.Enabled = true;
		}

		/// <summary>
		/// Turns the elapsed ticks since mStartCompetitionBegin into a DateTime and prints it as
		/// HH:mm:ss, which works for spans under 24 hours; e.g. 3725 seconds shows 01:02:05. Invoke
		/// blocks the timer thread until the label is set on the UI thread.
		/// </summary>
		private void mStartCompetitionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			base.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(this.UpdateCompetitionTime), new DateTime(DateTime.Now.Subtract(this.mStartCompetitionBegin).Ticks).ToString("HH:mm:ss"));
		}

		private void UpdateCompetitionTime(string content)
		{
			this.TotalTime.Content = content;
		}

		/// <summary>
		/// Ends recording: stops the clock, switches off placement on MainTarget and resets the
		/// button styles; afterwards every recording handler ignores input.
		/// </summary>
		public void Stop()
		{
			this.mStartCompetitionEnd = DateTime.Now;
			this.mStartCompetitionTimer.Stop();
			this.mStartCompetitionTimer.Enabled = false;
			this.CanRecord = false;
			this.MainTarget.CanDrawManualEntryShot = false;
			this.MainTarget.IsManipulationEnabled = true;
			this.ResetStyles();
		}

		/// <summary>
		/// Approximates the hit circle of one shot by points on a circle of radius
		/// getKaliberSize(Kaliber) divided by 20 around its centre, stepping the angle by one
		/// degree, so roughly 360 points per shot. The same points go to the series outline and to
		/// the running total outline, so a smallest enclosing circle over them covers every such
		/// circle rather than only the centres.
		/// </summary>
		private void GetKreisPunkte(ConvexhullPoint p, ref List<ConvexhullPoint> seriesPoints, ref List<ConvexhullPoint> totalPoints)
		{
			double radius = ProviderFactory.Instance.CalcProvider.getKaliberSize(this.Kaliber) / 20.0;
			for (double angle = 0.0; angle < 2 * Math.PI; angle += Math.PI / 180)
			{
				ConvexhullPoint offset = new ConvexhullPoint(radius * Math.Sin(angle), radius * Math.Cos(angle));
				seriesPoints.Add(new ConvexhullPoint(p.x + offset.x, p.y + offset.y));
				totalPoints.Add(new ConvexhullPoint(p.x + offset.x, p.y + offset.y));
			}
		}

		/// <summary>
		/// Rebuilds mSeries from the shot source in two passes, sighting shots first and then match
		/// shots, cutting each into series of ten with sums and diameters; it then selects the last
		/// series and redraws views and charts. Any exception is logged and swallowed, leaving
		/// whatever was drawn so far.
		/// </summary>
		public void InitControl(bool reInit = false)
		{
			try
			{
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				this.SetLanguage();
				this.mSeries = new List<Serie>();
				// Each rebuild closes and empties the note box, so an unsaved note is dropped.
				this.Note.Visibility = Visibility.Collapsed;
				this.Note.Document.Blocks.Clear();
				this.IsNoteOpen = false;
				int integerTotal = 0;
				double decimalTotal = 0.0;
				this.TotalMatchTime.Content = "00:00";
				this.SerienTime.Content = "00:00";
				this.MainTarget.Kaliber = this.Kaliber;
				this.MainTarget.TargetType = this.TargetType;
				// With no shots at all, mSeries stays empty, mSeriesCount becomes -1 and
				// UpdateShotViews resets the ten views and returns false.
				if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
				{
					// Both stay MinValue when no trace is found; the match pass below tests
					// firstShotTime for this to fill it from match traces.
					DateTime firstShotTime = DateTime.MinValue;
					DateTime lastShotTime = DateTime.MinValue;
					// An entry counts as a sighting shot when it holds a hit trace with IsMatch
					// false, and the shot used is the entry's first hit trace.
					IEnumerable<List<ElementTrace>> sightingShotTraces = from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
					where n.FirstOrDefault((ElementTrace m) => m.Result != ShotValue.NoHit && !m.IsMatch) != null
					select n;
					List<ElementTrace> sightingShots = (from n in sightingShotTraces
					select n.FirstOrDefault((ElementTrace m) => m.Result != ShotValue.NoHit)).ToList<ElementTrace>();
					List<ElementTrace> firstShotTraces = sightingShotTraces.FirstOrDefault<List<ElementTrace>>();
					List<ElementTrace> lastShotTraces = sightingShotTraces.LastOrDefault<List<ElementTrace>>();
					if (firstShotTraces != null)
					{
						ElementTrace firstTrace = firstShotTraces.FirstOrDefault<ElementTrace>();
						if (firstTrace != null)
						{
							firstShotTime = firstTrace.Time;
						}
					}
					if (lastShotTraces != null)
					{
						ElementTrace lastTrace = lastShotTraces.LastOrDefault<ElementTrace>();
						if (lastTrace != null)
						{
							lastShotTime = lastTrace.Time;
						}
					}
					// Entries holding any non-match trace, sorted by key, supply each series'
					// ElridexShots.
					IEnumerable<KeyValuePair<int, List<ElementTrace>>> orderedEntries = from n in ProviderFactory.Instance.ShotSourceProvider.Shots
					where n.Value.Any((ElementTrace m) => !m.IsMatch)
					orderby n.Key
					select n;
					List<ConvexhullPoint> totalOutline = new List<ConvexhullPoint>();
					// Count/10 + 1 pages cover a partial last page; 23 shots give pages of 10, 10
					// and 3, while for 20 shots the third page is empty and skipped by the Count
					// check.
					for (int i = 0; i < sightingShots.Count / 10 + 1; i++)
					{
						List<ElementTrace> seriesShots = (from n in sightingShots.Skip(i * 10).Take(10)
						select n).ToList<ElementTrace>();
						if (seriesShots.Count != 0)
						{
							Dictionary<int, List<ElementTrace>> elridexShots = new Dictionary<int, List<ElementTrace>>();
							// ElridexShots come from the key-ordered trace lists and are paged with
							// the same Skip/Take as the shots, so the n-th entry is paired by
							// position with the n-th shot of the series.
							foreach (KeyValuePair<int, List<ElementTrace>> keyValuePair in (from n in orderedEntries.Skip(i * 10).Take(10)
							select n).ToList<KeyValuePair<int, List<ElementTrace>>>())
							{
								elridexShots.Add(keyValuePair.Key, keyValuePair.Value);
							}
							Serie serie = new Serie();
							// Index is the position in mSeries, SerienNbr counts from 1 within the
							// phase, and FirstShotNbr is the number of the series' first shot;
							// e.g. the third sighting series has SerienNbr 3 and FirstShotNbr 21.
							serie.Index = this.mSeries.Count;
							serie.SerienNbr = i + 1;
							serie.FirstShotNbr = i * 10 + 1;
							serie.IsMatch = false;
							serie.shots = seriesShots;
							serie.ElridexShots = elridexShots;
							this.mSeries.Add(serie);
							// Each result comes from AnlagenShot when present, else from the
							// trace; the integer total truncates each result before adding, so
							// 10.4 and 9.8 add up to 20.2 and 19.
							decimalTotal += serie.shots.Sum((ElementTrace n) => (n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result);
							integerTotal += serie.shots.Sum((ElementTrace n) => (int)((n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result));
							List<ConvexhullPoint> seriesOutline = new List<ConvexhullPoint>();
							foreach (ElementTrace shot in seriesShots)
							{
								double x = (shot.AnlagenShot != null) ? shot.AnlagenShot.X : shot.X;
								double y = (shot.AnlagenShot != null) ? shot.AnlagenShot.Y : shot.Y;
								// Both ref lists are appended to: seriesOutline for this series
								// only, totalOutline across all sighting series.
								this.GetKreisPunkte(new ConvexhullPoint(x, y), ref seriesOutline, ref totalOutline);
							}
							double seriesDiameter = 0.0;
							ConvexhullPoint seriesCentre = new ConvexhullPoint(0.0, 0.0);
							// The value Calc writes is doubled and rounded to one decimal, e.g.
							// 12.34 becomes 24.7. Invariant formatting keeps a point as separator,
							// and ".0" is appended to whole numbers, so 25 shows as "Ø 25.0mm".
							ProviderFactory.Instance.SmallestCircleProvider.Calc(seriesOutline, ref seriesCentre, ref seriesDiameter);
							seriesDiameter = Math.Round(seriesDiameter * 2.0, 1);
							string diameterText = seriesDiameter.ToString(CultureInfo.InvariantCulture);
							if (diameterText.IndexOf('.') == -1)
							{
								diameterText += ".0";
							}
							// Overwritten for each series, so after the loop it shows the last
							// one; UpdateShotViews later replaces it with the shown series'
							// Diametre.
							this.SerialDiameter.Content = "Ø " + diameterText + "mm";
							serie.Diametre = seriesDiameter;
						}
					}
					double totalDiameter = 0.0;
					ConvexhullPoint totalCentre = new ConvexhullPoint(0.0, 0.0);
					ProviderFactory.Instance.SmallestCircleProvider.Calc(totalOutline, ref totalCentre, ref totalDiameter);
					totalDiameter = Math.Round(totalDiameter * 2.0, 1);
					string totalDiameterText = totalDiameter.ToString(CultureInfo.InvariantCulture);
					if (totalDiameterText.IndexOf('.') == -1)
					{
						totalDiameterText += ".0";
					}
					this.TotalDiameter.Content = "Ø " + totalDiameterText + "mm";
					// count marks where the sighting series end: the sighting total diameter goes
					// to series 0 to count-1, and the match total diameter, if any, to count
					// onward.
					int count = this.mSeries.Count;
					for (int j = 0; j < count; j++)
					{
						if (j < this.mSeries.Count)
						{
							this.mSeries[j].TotalDiametre = totalDiameter;
						}
					}
					// Same selection as for sighting shots, but for hit traces with IsMatch true.
					IEnumerable<List<ElementTrace>> matchShotTraces = from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
					where n.FirstOrDefault((ElementTrace m) => m.Result != ShotValue.NoHit && m.IsMatch) != null
					select n;
					List<ElementTrace> matchShots = (from n in matchShotTraces
					select n.FirstOrDefault((ElementTrace m) => m.Result != ShotValue.NoHit)).ToList<ElementTrace>();
					// When there were no sighting shots, the first match trace supplies the first
					// shot time.
					if (firstShotTime == DateTime.MinValue)
					{
						firstShotTraces = matchShotTraces.FirstOrDefault<List<ElementTrace>>();
						if (firstShotTraces != null)
						{
							ElementTrace firstTrace = firstShotTraces.FirstOrDefault<ElementTrace>();
							if (firstTrace != null)
							{
								firstShotTime = firstTrace.Time;
							}
						}
					}
					lastShotTraces = matchShotTraces.LastOrDefault<List<ElementTrace>>();
					if (firstShotTime == DateTime.MinValue && lastShotTraces != null)
					{
						ElementTrace lastTrace = lastShotTraces.LastOrDefault<ElementTrace>();
						if (lastTrace != null)
						{
							lastShotTime = lastTrace.Time;
						}
					}
					// Now selects entries holding any match trace, key-ordered, paged in step with
					// the match shots.
					orderedEntries = from n in ProviderFactory.Instance.ShotSourceProvider.Shots
					where n.Value.Any((ElementTrace m) => m.IsMatch)
					orderby n.Key
					select n;
					// Clearing the outline makes the match total diameter cover match shots only.
					totalOutline.Clear();
					for (int k = 0; k < matchShots.Count / 10 + 1; k++)
					{
						List<ElementTrace> seriesShots = (from n in matchShots.Skip(k * 10).Take(10)
						select n).ToList<ElementTrace>();
						if (seriesShots.Count != 0)
						{
							Dictionary<int, List<ElementTrace>> elridexShots = new Dictionary<int, List<ElementTrace>>();
							foreach (KeyValuePair<int, List<ElementTrace>> keyValuePair in (from n in orderedEntries.Skip(k * 10).Take(10)
							select n).ToList<KeyValuePair<int, List<ElementTrace>>>())
							{
								elridexShots.Add(keyValuePair.Key, keyValuePair.Value);
							}
							// Totals restart at the first match series, so once any match shot
							// exists the sums printed below count match shots only; with no match
							// shots they keep the sighting sums.
							if (k == 0)
							{
								integerTotal = 0;
								decimalTotal = 0.0;
							}
							Serie serie = new Serie();
							serie.Index = this.mSeries.Count;
							serie.SerienNbr = k + 1;
							serie.FirstShotNbr = k * 10 + 1;
							serie.IsMatch = true;
							serie.shots = seriesShots;
							serie.ElridexShots = elridexShots;
							this.mSeries.Add(serie);
							decimalTotal += serie.shots.Sum((ElementTrace n) => (n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result);
							integerTotal += serie.shots.Sum((ElementTrace n) => (int)((n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result));
							List<ConvexhullPoint> seriesOutline = new List<ConvexhullPoint>();
							foreach (ElementTrace shot in seriesShots)
							{
								double x = (shot.AnlagenShot != null) ? shot.AnlagenShot.X : shot.X;
								double y = (shot.AnlagenShot != null) ? shot.AnlagenShot.Y : shot.Y;
								this.GetKreisPunkte(new ConvexhullPoint(x, y), ref seriesOutline, ref totalOutline);
							}
							double seriesDiameter = 0.0;
							ConvexhullPoint seriesCentre = new ConvexhullPoint(0.0, 0.0);
							ProviderFactory.Instance.SmallestCircleProvider.Calc(seriesOutline, ref seriesCentre, ref seriesDiameter);
							seriesDiameter = Math.Round(seriesDiameter * 2.0, 1);
							string diameterText = seriesDiameter.ToString(CultureInfo.InvariantCulture);
							if (diameterText.IndexOf('.') == -1)
							{
								diameterText += ".0";
							}
							this.SerialDiameter.Content = "Ø " + diameterText + "mm";
							serie.Diametre = seriesDiameter;
						}
					}
					bool seriesAdded = false;
					// While recording, an empty series is appended when the current phase's shots
					// fill whole series (0, 10, 20, ...), which gives the selected last series a
					// free view for the next shot; e.g. 20 match shots give SerienNbr 3 and
					// FirstShotNbr 21. The phase is taken from MainTarget.IsProbe.
					if (this.CanRecord && !this.MainTarget.IsProbe)
					{
						if (matchShots.Count == 0 || matchShots.Count % 10 == 0)
						{
							Serie emptySerie = new Serie();
							emptySerie.Index = this.mSeries.Count;
							emptySerie.SerienNbr = ((matchShots.Count == 0) ? 1 : (matchShots.Count / 10 + 1));
							emptySerie.FirstShotNbr = ((matchShots.Count == 0) ? 1 : (matchShots.Count + 1));
							emptySerie.IsMatch = true;
							emptySerie.shots = new List<ElementTrace>();
							emptySerie.Diametre = 0.0;
							emptySerie.TotalDiametre = 0.0;
							this.mSeries.Add(emptySerie);
							if (matchShots.Count == 0)
							{
								// With no shots in the phase, labels, views and charts go back to
								// their defaults.
								this.SetDefaultValues();
							}
							seriesAdded = true;
						}
					}
					else if (this.CanRecord && this.MainTarget.IsProbe && (sightingShots.Count == 0 || sightingShots.Count % 10 == 0))
					{
						Serie emptySerie = new Serie();
						emptySerie.Index = this.mSeries.Count;
						emptySerie.SerienNbr = ((sightingShots.Count == 0) ? 1 : (sightingShots.Count / 10 + 1));
						emptySerie.FirstShotNbr = ((sightingShots.Count == 0) ? 1 : (sightingShots.Count + 1));
						emptySerie.IsMatch = false;
						emptySerie.shots = new List<ElementTrace>();
						emptySerie.Diametre = 0.0;
						emptySerie.TotalDiametre = 0.0;
						this.mSeries.Add(emptySerie);
						if (sightingShots.Count == 0)
						{
							this.SetDefaultValues();
						}
						seriesAdded = true;
					}
					// When an empty series was appended, the totals are left to UpdateShotViews,
					// which recomputes them for the shown series' phase.
					if (!seriesAdded)
					{
						this.TotalKommaSum.Content = string.Format("{0:0.0}", decimalTotal);
						this.TotalSum.Content = string.Format("{0:0}", integerTotal);
					}
					// Runs only with match shots; its loop goes from count to the end, so it also
					// overwrites the zero TotalDiametre of an appended empty match series.
					if (matchShots.Count > 0)
					{
						totalDiameter = 0.0;
						totalCentre = new ConvexhullPoint(0.0, 0.0);
						ProviderFactory.Instance.SmallestCircleProvider.Calc(totalOutline, ref totalCentre, ref totalDiameter);
						totalDiameter = Math.Round(totalDiameter * 2.0, 1);
						totalDiameterText = totalDiameter.ToString(CultureInfo.InvariantCulture);
						if (totalDiameterText.IndexOf('.') == -1)
						{
							totalDiameterText += ".0";
						}
						this.TotalDiameter.Content = "Ø " + totalDiameterText + "mm";
						for (int l = count; l < this.mSeries.Count; l++)
						{
							if (l < this.mSeries.Count)
							{
								this.mSeries[l].TotalDiametre = totalDiameter;
							}
						}
					}
				}
				// Selects the last series, which after an append is the empty one waiting for the
				// next shot; mSeriesCount is an index, -1 when there are no series.
				this.mSeriesCount = this.mSeries.Count - 1;
				stopwatch.Stop();
				stopwatch.Reset();
				// Charts are redrawn only when the views could be filled.
				if (this.UpdateShotViews())
				{
					stopwatch.Start();
					stopwatch.Stop();
					stopwatch.Reset();
					stopwatch.Start();
					this.UpdateCharts();
					stopwatch.Stop();
				}
			}
			catch (Exception ex)
			{
				ProviderFactory.Instance.LoggerProvider.Log(ex);
			}
		}

		/// <summary>
		/// Maps a 1-based slot to one of the ten shot views; any other number returns null, which
		/// callers use to skip shots beyond ten.
		/// </summary>
		private ShotViewControl GetShotViewControl(int nbr)
		{
			switch (nbr)
			{
			case 1:
				return this.ShotView1;
			case 2:
				return this.ShotView2;
			case 3:
				return this.ShotView3;
			case 4:
				return this.ShotView4;
			case 5:
				return this.ShotView5;
			case 6:
				return this.ShotView6;
			case 7:
				return this.ShotView7;
			case 8:
				return this.ShotView8;
			case 9:
				return this.ShotView9;
			case 10:
				return this.ShotView10;
			default:
				return null;
			}
		}

		/// <summary>
		/// Draws the series at mSeriesCount: sets the main target's phase, the series and total
		/// times, sums and diameters, and fills one view per shot while resetting the rest. Returns
		/// false after resetting all views when the index is out of range or the series has no shot
		/// list, and also when any step throws.
		/// </summary>
		private bool UpdateShotViews()
		{
			try
			{
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				if (this.mSeries == null || this.mSeriesCount < 0 || this.mSeriesCount >= this.mSeries.Count)
				{
					this.ResetAllShotView(1, 1);
					return false;
				}
				else
				{
					Serie serie = this.mSeries[this.mSeriesCount];
					if (serie.shots == null)
					{
						this.ResetAllShotView(1, 1);
						return false;
					}
					else
					{
						// The main target's phase follows the shown series; ResetAllShotView later
						// copies it to the empty views.
						this.MainTarget.IsProbe = !serie.IsMatch;
						this.MainTarget.ReInit(false);
						ElementTrace firstShot = null;
						ElementTrace lastShot = null;
						if (serie.shots != null && serie.shots.Count > 0)
						{
							firstShot = serie.shots.First<ElementTrace>();
							lastShot = serie.shots.Last<ElementTrace>();
						}
						if (firstShot != null && lastShot != null)
						{
							// By default the series span runs from the first to the last shot's
							// time; the branches below move either end.
							DateTime seriesBegin = firstShot.Time;
							DateTime seriesEnd = lastShot.Time;
							if (serie.ElridexShots != null)
							{
								// When ElridexShots are present, they override the span with the
								// first trace of the first shot and the last trace of the last
								// shot.
								KeyValuePair<int, List<ElementTrace>> keyValuePair = serie.ElridexShots.First<KeyValuePair<int, List<ElementTrace>>>();
								seriesBegin = keyValuePair.Value.First<ElementTrace>().Time;
								keyValuePair = serie.ElridexShots.Last<KeyValuePair<int, List<ElementTrace>>>();
								seriesEnd = keyValuePair.Value.Last<ElementTrace>().Time;
							}
							// For the first series, the start moves to the phase start recorded by
							// the shot source when that is set, and a sighting series directly
							// followed by a match series ends at the match start.
							if (this.mSeriesCount == 0)
							{
								if (serie.IsMatch && ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
								{
									seriesBegin = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
								}
								else if (!serie.IsMatch && ProviderFactory.Instance.ShotSourceProvider.StartProbe != DateTime.MinValue)
								{
									seriesBegin = ProviderFactory.Instance.ShotSourceProvider.StartProbe;
								}
								if (this.mSeries.Count > 1 && this.mSeries[this.mSeriesCount + 1].IsMatch && !serie.IsMatch && ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
								{
									seriesEnd = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
								}
							}
							else
							{
								// A later series starts where the previous series of the same
								// phase ended, so its time includes the pause before its first
								// shot; the first match series after sighting starts at StartMatch
								// instead.
								Serie previousSerie = this.mSeries[this.mSeriesCount - 1];
								if (previousSerie.ElridexShots != null && serie.IsMatch == previousSerie.IsMatch)
								{
									KeyValuePair<int, List<ElementTrace>> keyValuePair = previousSerie.ElridexShots.Last<KeyValuePair<int, List<ElementTrace>>>();
									seriesBegin = keyValuePair.Value.Last<ElementTrace>().Time;
								}
								if (!previousSerie.IsMatch && serie.IsMatch && ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
								{
									seriesBegin = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
								}
								if (!serie.IsMatch && this.mSeries.Count - 1 > this.mSeriesCount && this.mSeries[this.mSeriesCount + 1].IsMatch && ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
								{
									seriesEnd = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
								}
							}
							// Only a positive span is shown; otherwise SerienTime keeps its old
							// text, "00:00" after InitControl.
							if (seriesBegin < seriesEnd)
							{
								this.SerienTime.Content = new DateTime(seriesEnd.Subtract(seriesBegin).Ticks).ToString("HH:mm:ss");
							}
						}
						// Series sums use the same result source as InitControl; the integer label
						// adds the count of results of at least 10.2 with an x, e.g. 10.4, 9.8 and
						// 10.3 show 30.5 and "29 - 2x".
						this.SerialKommaSum.Content = string.Format("{0:0.0}", Math.Round(serie.shots.Sum((ElementTrace n) => (n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result), 1));
						this.SerialSum.Content = serie.shots.Sum((ElementTrace n) => (int)((n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result)).ToString() + " - " + serie.shots.Count((ElementTrace n) => ((n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result) >= 10.2).ToString() + "x";
						List<ElementTrace> elemente = new List<ElementTrace>();
						// Totals cover every series in the same phase as the shown one; series is
						// a deferred query over mSeries and is evaluated again at each use below.
						IEnumerable<Serie> series = from n in this.mSeries
						where n.IsMatch == serie.IsMatch
						select n;
						foreach (Serie phaseSerie in series)
						{
							elemente.AddRange(phaseSerie.shots);
						}
						this.TotalKommaSum.Content = string.Format("{0:0.0}", Math.Round(elemente.Sum((ElementTrace n) => (n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result), 1));
						this.TotalSum.Content = elemente.Sum((ElementTrace n) => (int)((n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result)).ToString() + " - " + elemente.Count((ElementTrace n) => ((n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result) >= 10.2).ToString() + "x";
						// Sighting view: with the clock stopped or absent, both labels show the
						// sighting duration StartMatch minus StartProbe; with the clock running,
						// only TotalMatchTime is set, from StartProbe to the last trace of the
						// phase's last series.
						if (ProviderFactory.Instance.ShotSourceProvider.StartProbe != DateTime.MinValue && this.MainTarget.IsProbe)
						{
							if (this.mStartCompetitionTimer == null || !this.mStartCompetitionTimer.Enabled)
							{
								if (ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
								{
									this.TotalTime.Content = new DateTime(ProviderFactory.Instance.ShotSourceProvider.StartMatch.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartProbe).Ticks).ToString("HH:mm:ss");
									this.TotalMatchTime.Content = new DateTime(ProviderFactory.Instance.ShotSourceProvider.StartMatch.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartProbe).Ticks).ToString("HH:mm:ss");
								}
							}
							else if (series != null && series.Any<Serie>())
							{
								// The last series is often the appended empty one, so the one
								// before it (Skip(n-2).Take(1)) supplies the end time instead;
								// ElridexShots are preferred over plain shots in both cases.
								Serie lastSerie = series.Last<Serie>();
								if (lastSerie.ElridexShots != null && lastSerie.ElridexShots.Any<KeyValuePair<int, List<ElementTrace>>>())
								{
									KeyValuePair<int, List<ElementTrace>> keyValuePair = lastSerie.ElridexShots.Last<KeyValuePair<int, List<ElementTrace>>>();
									this.TotalMatchTime.Content = new DateTime(keyValuePair.Value.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartProbe).Ticks).ToString("HH:mm:ss");
								}
								else if (lastSerie.shots != null && lastSerie.shots.Any<ElementTrace>())
								{
									this.TotalMatchTime.Content = new DateTime(lastSerie.shots.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartProbe).Ticks).ToString("HH:mm:ss");
								}
								else if (series.Count<Serie>() > 1)
								{
									lastSerie = series.Skip(series.Count<Serie>() - 2).Take(1).Last<Serie>();
									if (lastSerie.ElridexShots != null && lastSerie.ElridexShots.Any<KeyValuePair<int, List<ElementTrace>>>())
									{
										KeyValuePair<int, List<ElementTrace>> keyValuePair = lastSerie.ElridexShots.Last<KeyValuePair<int, List<ElementTrace>>>();
										this.TotalMatchTime.Content = new DateTime(keyValuePair.Value.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartProbe).Ticks).ToString("HH:mm:ss");
									}
									else if (lastSerie.shots != null && lastSerie.shots.Any<ElementTrace>())
									{
										this.TotalMatchTime.Content = new DateTime(lastSerie.shots.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartProbe).Ticks).ToString("HH:mm:ss");
									}
								}
							}
						}
						else if (ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue && !this.MainTarget.IsProbe)
						{
							// Match view: with the clock stopped, both labels show the last match
							// trace's time minus StartMatch; with it running, TotalMatchTime is
							// measured from StartMatch the same way as for sighting.
							if (this.mStartCompetitionTimer == null || !this.mStartCompetitionTimer.Enabled)
							{
								// Picks the last shot-source entry holding a hit in the current
								// phase.
								List<ElementTrace> lastShotTraces = ProviderFactory.Instance.ShotSourceProvider.Shots.Values.Where(delegate(List<ElementTrace> n)
								{
									return n.FirstOrDefault((ElementTrace m) => m.Result != ShotValue.NoHit && m.IsMatch == !this.MainTarget.IsProbe) != null;
								}).LastOrDefault<List<ElementTrace>>();
								if (lastShotTraces != null)
								{
									this.TotalTime.Content = new DateTime(lastShotTraces.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartMatch).Ticks).ToString("HH:mm:ss");
									this.TotalMatchTime.Content = new DateTime(lastShotTraces.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartMatch).Ticks).ToString("HH:mm:ss");
								}
							}
							else if (series != null && series.Any<Serie>())
							{
								Serie lastSerie = series.Last<Serie>();
								if (lastSerie.ElridexShots != null && lastSerie.ElridexShots.Any<KeyValuePair<int, List<ElementTrace>>>())
								{
									KeyValuePair<int, List<ElementTrace>> keyValuePair = lastSerie.ElridexShots.Last<KeyValuePair<int, List<ElementTrace>>>();
									this.TotalMatchTime.Content = new DateTime(keyValuePair.Value.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartMatch).Ticks).ToString("HH:mm:ss");
								}
								else if (lastSerie.shots != null && lastSerie.shots.Any<ElementTrace>())
								{
									this.TotalMatchTime.Content = new DateTime(lastSerie.shots.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartMatch).Ticks).ToString("HH:mm:ss");
								}
								else if (series.Count<Serie>() > 1)
								{
									lastSerie = series.Skip(series.Count<Serie>() - 2).Take(1).Last<Serie>();
									if (lastSerie.ElridexShots != null && lastSerie.ElridexShots.Any<KeyValuePair<int, List<ElementTrace>>>())
									{
										KeyValuePair<int, List<ElementTrace>> keyValuePair = lastSerie.ElridexShots.Last<KeyValuePair<int, List<ElementTrace>>>();
										this.TotalMatchTime.Content = new DateTime(keyValuePair.Value.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartMatch).Ticks).ToString("HH:mm:ss");
									}
									else if (lastSerie.shots != null && lastSerie.shots.Any<ElementTrace>())
									{
										this.TotalMatchTime.Content = new DateTime(lastSerie.shots.Last<ElementTrace>().Time.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartMatch).Ticks).ToString("HH:mm:ss");
									}
								}
							}
						}
						else if (!this.CanRecord)
						{
							// Outside recording and without a phase start time, both labels show
							// the span from the phase's first trace to its last trace.
							IEnumerable<List<ElementTrace>> shotTraces = from n in ProviderFactory.Instance.ShotSourceProvider.Shots.Values
							where n.FirstOrDefault((ElementTrace m) => m.Result != ShotValue.NoHit && m.IsMatch == !this.MainTarget.IsProbe) != null
							select n;
							List<ElementTrace> firstShotTraces = shotTraces.FirstOrDefault<List<ElementTrace>>();
							List<ElementTrace> lastShotTraces = shotTraces.LastOrDefault<List<ElementTrace>>();
							if (firstShotTraces != null && lastShotTraces != null)
							{
								this.TotalTime.Content = new DateTime(lastShotTraces.Last<ElementTrace>().Time.Subtract(firstShotTraces.First<ElementTrace>().Time).Ticks).ToString("HH:mm:ss");
								this.TotalMatchTime.Content = new DateTime(lastShotTraces.Last<ElementTrace>().Time.Subtract(firstShotTraces.First<ElementTrace>().Time).Ticks).ToString("HH:mm:ss");
							}
						}
						this.SerialDiameter.Content = "Ø " + serie.Diametre.ToString() + "mm";
						this.TotalDiameter.Content = "Ø " + serie.TotalDiametre.ToString() + "mm";
						stopwatch.Stop();
						stopwatch.Reset();
						stopwatch.Start();
						// Slots beyond ten get null from GetShotViewControl and are skipped.
						for (int i = 0; i < serie.shots.Count; i++)
						{
							ElementTrace shot = serie.shots[i];
							ShotViewControl shotViewControl = this.GetShotViewControl(i + 1);
							if (shotViewControl != null)
							{
								// Shot numbers continue across series, e.g. the fourth shot of
								// series 2 is number 14.
								shotViewControl.ShotValue.Content = serie.FirstShotNbr + i;
								// For match shot number 1 the time runs from StartMatch to the
								// last trace of the ElridexShots entry at the same position; every
								// other shot shows its stored ShotTime. Both print as mm:ss, so
								// minutes wrap after an hour.
								if (serie.FirstShotNbr + i == 1 && shot.IsMatch && ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
								{
									DateTime shotTime;
									if (serie.ElridexShots != null && serie.ElridexShots.Count > 0)
									{
										KeyValuePair<int, List<ElementTrace>> keyValuePair = serie.ElridexShots.Skip(i).Take(1).First<KeyValuePair<int, List<ElementTrace>>>();
										shotTime = keyValuePair.Value.Last<ElementTrace>().Time;
									}
									else
									{
										shotTime = serie.shots[i].Time;
									}
									shotViewControl.ShotTime.Content = new DateTime(shotTime.Subtract(ProviderFactory.Instance.ShotSourceProvider.StartMatch).Ticks).ToString("mm:ss");
								}
								else
								{
									shotViewControl.ShotTime.Content = new DateTime(shot.ShotTime.Ticks).ToString("mm:ss");
								}
								shotViewControl.ShotTime.Foreground = Brushes.White;
								shotViewControl.ShotQuality.Content = this.GetShotQuality(shot.ShotQuality);
								shotViewControl.DryFireImage.Visibility = (shot.HasDryFire ? Visibility.Visible : Visibility.Hidden);
								// Break markers: two minutes or more shows the red marker, one
								// minute or more the green one, e.g. a 90-second break shows green
								// only.
								if (shot.BreakTime.TotalMinutes >= 2.0)
								{
									shotViewControl.BreakRed.Visibility = Visibility.Visible;
									shotViewControl.BreakGreen.Visibility = Visibility.Collapsed;
								}
								else if (shot.BreakTime.TotalMinutes >= 1.0)
								{
									shotViewControl.BreakRed.Visibility = Visibility.Collapsed;
									shotViewControl.BreakGreen.Visibility = Visibility.Visible;
								}
								else
								{
									shotViewControl.BreakRed.Visibility = Visibility.Collapsed;
									shotViewControl.BreakGreen.Visibility = Visibility.Collapsed;
								}
								// The skipped border is only switched on here; ResetAllShotView is
								// where it is collapsed.
								if (shot.SkippedShot)
								{
									shotViewControl.SkippedBorder.Visibility = Visibility.Visible;
								}
								shotViewControl.HighlightBorder.Visibility = Visibility.Collapsed;
								shotViewControl.Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
								shotViewControl.Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
								shotViewControl.Target.IsProbe = !serie.IsMatch;
								// Zoom key D8 for Kleinkaliber50m targets and D7 for all others;
								// each view shows only its own shot.
								Key zoom = (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Kleinkaliber50m) ? Key.D8 : Key.D7;
								shotViewControl.Target.SetZoomAndShot(zoom, new List<ElementTrace>
								{
									shot
								});
								shotViewControl.ShotResult.Content = string.Format("{0:0.0}", (shot.AnlagenShot != null) ? shot.AnlagenShot.Result : shot.Result);
								shotViewControl.ShotResult.Visibility = Visibility.Visible;
								if (!string.IsNullOrEmpty(shot.Note))
								{
									shotViewControl.ShotNote.Visibility = Visibility.Visible;
								}
								else
								{
									shotViewControl.ShotNote.Visibility = Visibility.Collapsed;
								}
								// A full series highlights its tenth view; a partial one has its
								// first empty view highlighted by ResetAllShotView below.
								if (i + 1 == 10)
								{
									this.HighLightShotView(shotViewControl);
								}
							}
							stopwatch.Stop();
							stopwatch.Reset();
							stopwatch.Start();
						}
						// E.g. three shots in a series starting at 11 reset views 4 to 10 and
						// number them 14 to 20.
						if (serie.shots.Count < 10)
						{
							this.ResetAllShotView(serie.shots.Count + 1, serie.FirstShotNbr + serie.shots.Count);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ProviderFactory.Instance.LoggerProvider.Log(ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Feeds the trend and bar charts with the shown series and builds Colors; the colour range
		/// is taken from the shown shots plus, for a short series, the last shots of the previous
		/// series.
		/// </summary>
		private void UpdateCharts()
		{
			if (this.mSeries == null || this.mSeriesCount < 0 || this.mSeriesCount >= this.mSeries.Count)
			{
				return;
			}
			Serie serie = this.mSeries[this.mSeriesCount];
			if (serie.shots == null)
			{
				return;
			}
			List<ElementTrace> rangeShots = new List<ElementTrace>();
			List<ElementTrace> seriesShots = new List<ElementTrace>();
			List<List<ElementTrace>> shotTraces = new List<List<ElementTrace>>();
			foreach (ElementTrace shot in serie.shots)
			{
				seriesShots.Add(shot);
				shotTraces.Add(new List<ElementTrace>
				{
					shot
				});
			}
			// With at most four shots and an earlier series, the last 4 - n shots of a full
			// previous series are borrowed; e.g. n = 1 skips 7 and borrows 3, so the range holds
			// four shots.
			if (seriesShots.Count <= 4 && this.mSeriesCount > 0)
			{
				foreach (ElementTrace item in this.mSeries[this.mSeriesCount - 1].shots.Skip(10 - (4 - seriesShots.Count)))
				{
					rangeShots.Add(item);
				}
			}
			rangeShots.AddRange(seriesShots);
			// Bounds used when the range is empty.
			double lowest = 10.0;
			double highest = 10.9;
			if (rangeShots.Count > 0)
			{
				IOrderedEnumerable<ElementTrace> byResult = from n in rangeShots
				orderby (n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result
				select n;
				ElementTrace lowestShot = byResult.FirstOrDefault<ElementTrace>();
				lowest = ((lowestShot.AnlagenShot != null) ? lowestShot.AnlagenShot.Result : lowestShot.Result);
				ElementTrace highestShot = byResult.LastOrDefault<ElementTrace>();
				highest = ((highestShot.AnlagenShot != null) ? highestShot.AnlagenShot.Result : highestShot.Result);
			}
			// middle is the mean of lowest and highest, e.g. 8.5 and 10.5 give 9.5.
			double middle = (highest * 10.0 + lowest * 10.0) / 20.0;
			int shadeIndex = 0;
			// lowerStep is 128 divided by the number of range shots below middle, at least 1 and
			// truncated, e.g. 3 such shots give 42; upperStep is built the same way from shots at
			// or above middle.
			int halfCount = (from n in rangeShots
			where ((n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result) < middle
			select n).Count<ElementTrace>();
			if (halfCount < 1)
			{
				halfCount = 1;
			}
			int lowerStep = (int)(128.0 / halfCount);
			halfCount = (from n in rangeShots
			where ((n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result) >= middle
			select n).Count<ElementTrace>();
			if (halfCount < 1)
			{
				halfCount = 1;
			}
			int upperStep = (int)(128.0 / halfCount);
			this.Colors = new Dictionary<double, SolidColorBrush>();
			bool lowerStarted = false;
			// Each distinct result of the current series, best first, gets one brush, and equal
			// results share it through the Colors key. Results at or above the midpoint run down
			// from full green in upperStep steps; with 4 such results the green values are 255, 223,
			// 191 and 159. The rest restart at index 1, with red and green falling together from
			// 255 and 196 in lowerStep steps. Because the counts include the borrowed shots, the values
			// stay at or above 127 and 68, so the byte casts do not wrap.
			foreach (ElementTrace shot in from n in seriesShots
			orderby (n.AnlagenShot != null) ? n.AnlagenShot.Result : n.Result descending
			select n)
			{
				double result = (shot.AnlagenShot != null) ? shot.AnlagenShot.Result : shot.Result;
				if (!this.Colors.ContainsKey(result))
				{
					SolidColorBrush brush;
					if (result >= middle)
					{
						brush = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, (byte)(255 - shadeIndex * upperStep), 0));
					}
					else
					{
						if (!lowerStarted)
						{
							lowerStarted = true;
							shadeIndex = 1;
						}
						brush = new SolidColorBrush(Color.FromArgb(byte.MaxValue, (byte)(255 - shadeIndex * lowerStep), (byte)(196 - shadeIndex * lowerStep), 0));
					}
					this.Colors.Add(result, brush);
					shadeIndex++;
				}
			}
			// TrendChart shows at most ten shots; BarChart gets the brushes and one single-trace
			// list per shot.
			this.TrendChart.MaxShots = 10;
			this.TrendChart.InitControl(seriesShots, this.TargetType, this.Kaliber);
			this.BarChart.InitControl(seriesShots, this.TargetType, this.Kaliber, this.Colors, shotTraces);
		}

		/// <summary>
		/// Switches to the match phase: restarts the clock reference so TotalTime counts from now,
		/// reinitialises the main target for match shots and rebuilds, which appends the first
		/// empty match series while recording.
		/// </summary>
		public void StartMatch()
		{
			this.IsProbe = false;
			this.mStartCompetitionBegin = DateTime.Now;
			this.MainTarget.IsProbe = this.IsProbe;
			this.MainTarget.ReInit(false);
			this.InitControl(false);
		}

		/// <summary>
		/// Clears views from slot begin to 10, numbering them from nbr, and highlights slot begin,
		/// which becomes mActualTarget and thus the slot the next manual shot is entered into.
		/// </summary>
		private void ResetAllShotView(int begin = 1, int nbr = 1)
		{
			int shotNbr = nbr;
			for (int i = begin; i <= 10; i++)
			{
				ShotViewControl shotViewControl = this.GetShotViewControl(i);
				if (shotViewControl != null)
				{
					if (i == begin)
					{
						this.mActualTarget = shotViewControl;
					}
					shotViewControl.SkippedBorder.Visibility = Visibility.Collapsed;
					shotViewControl.HighlightBorder.Visibility = Visibility.Collapsed;
					// This number is read back with int.Parse by StartShot, delete, save and
					// HighLightShotView, so it must stay a plain integer.
					shotViewControl.ShotValue.Content = shotNbr.ToString();
					shotViewControl.ShotTime.Content = "00:00";
					shotViewControl.ShotQuality.Content = "o";
					shotViewControl.DryFireImage.Visibility = Visibility.Hidden;
					shotViewControl.BreakRed.Visibility = Visibility.Collapsed;
					shotViewControl.BreakGreen.Visibility = Visibility.Collapsed;
					// Empty views take the main target's phase.
					if (shotViewControl.Target.IsProbe != this.MainTarget.IsProbe)
					{
						shotViewControl.Target.IsProbe = this.MainTarget.IsProbe;
					}
					shotViewControl.Target.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
					shotViewControl.Target.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
					Key zoom = (ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Kleinkaliber50m) ? Key.D8 : Key.D7;
					shotViewControl.Target.SetZoomAndShot(zoom, null);
					shotViewControl.ShotNote.Visibility = Visibility.Collapsed;
					shotViewControl.ShotResult.Content = "";
					shotViewControl.ShotResult.Visibility = Visibility.Collapsed;
					shotNbr++;
				}
			}
			if (this.mActualTarget != null)
			{
				this.HighLightShotView(this.mActualTarget);
			}
		}

		/// <summary>
		/// Resets labels, views and both charts to their empty state on a grey background; Colors
		/// gets a fresh empty map before BarChart receives it.
		/// </summary>
		private void SetDefaultValues()
		{
			this.TotalTime.Content = "00:00:00";
			this.TotalDiameter.Content = "Ø 0.0";
			this.TotalKommaSum.Content = "0.0";
			this.TotalSum.Content = "0";
			this.SerialDiameter.Content = "Ø 0.0";
			this.SerialKommaSum.Content = "0.0";
			this.SerialSum.Content = "0";
			this.ResetAllShotView(1, 1);
			this.HighLightShotView(this.GetShotViewControl(1));
			this.Colors = new Dictionary<double, SolidColorBrush>();
			this.TrendChart.InitControl(null, this.TargetType, this.Kaliber);
			this.TrendChart.BackgroundCanvas.Background = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 110, 110, 110));
			this.BarChart.BackgroundCanvas.Background = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 110, 110, 110));
			this.BarChart.InitControl(null, this.TargetType, this.Kaliber, this.Colors, null);
		}

		private void ChartFlipPanel_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Starts timing a new shot: stamps now, lets MainTarget accept a placement and turns off
		/// its manipulation, so a touch places the shot instead of panning. The shot number comes
		/// from the highlighted view, and edit mode ends, so the next save adds rather than edits.
		/// </summary>
		private void StartShot_Click(object sender, RoutedEventArgs e)
		{
			if (!this.CanRecord)
			{
				return;
			}
			this.ShotTime.Style = this.shotTimestampGreenStyle;
			this.LastShotTimestamp = DateTime.Now;
			// A non-zero LastShotTimeSpan is what the save and note buttons check for.
			this.LastShotTimeSpan = DateTime.Now.Subtract(this.mShotTimeBegin);
			this.MainTarget.CanDrawManualEntryShot = true;
			this.MainTarget.IsManipulationEnabled = false;
			this.mActualStartTimerTarget = this.mActualTarget;
			this.mActualStartTimeIsProbe = this.mActualTarget.Target.IsProbe;
			this.mActualStartTimeShotNbr = this.mActualTarget.ShotValue.Content.ToString();
			this.IsEditMode = false;
			this.mManualEntryShotNr = int.Parse(this.mActualTarget.ShotValue.Content.ToString());
			this.HighLightShotView(this.mActualStartTimerTarget);
			// Clears the previous placement on MainTarget.
			this.MainTarget.ResetManualEntryShot();
		}

		/// <summary>
		/// Toggles pending dry fire; the flag travels with the next save and is cleared afterwards.
		/// </summary>
		private void DryFire_Click(object sender, RoutedEventArgs e)
		{
			if (!this.CanRecord || this.mActualTarget == null)
			{
				return;
			}
			this.mIsDryFire = !this.mIsDryFire;
			if (this.mIsDryFire)
			{
				this.mActualTarget.DryFireImage.Visibility = Visibility.Visible;
				this.DryFire.Style = this.dryFireGreenStyle;
				return;
			}
			this.mActualTarget.DryFireImage.Visibility = Visibility.Hidden;
			this.DryFire.Style = this.dryFireStyle;
		}

		/// <summary>
		/// Lowers the pending quality by one, floored at -2; the styles show its sign, so negative
		/// lights Bad, positive lights Good and zero neither. E.g. from 0, two clicks give -2
		/// ("--") and a third keeps -2.
		/// </summary>
		private void BadShot_Click(object sender, RoutedEventArgs e)
		{
			if (!this.CanRecord || this.mActualTarget == null)
			{
				return;
			}
			this.mShotQuality -= 1;
			if (this.mShotQuality < 0)
			{
				this.BadShot.Style = this.normalRoundedButtonWithPaddingGreenStyle;
				this.GoodShot.Style = this.normalRoundedButtonWithPaddingStyle;
			}
			else if (this.mShotQuality == 0)
			{
				this.BadShot.Style = this.normalRoundedButtonWithPaddingStyle;
				this.GoodShot.Style = this.normalRoundedButtonWithPaddingStyle;
			}
			else
			{
				this.BadShot.Style = this.normalRoundedButtonWithPaddingStyle;
				this.GoodShot.Style = this.normalRoundedButtonWithPaddingGreenStyle;
			}
			if (this.mShotQuality < -2)
			{
				this.mShotQuality = -2;
			}
			if (this.mActualTarget != null)
			{
				this.mActualTarget.ShotQuality.Content = this.GetShotQuality(this.mShotQuality);
			}
		}

		/// <summary>
		/// Raises the pending quality by one, capped at 2, with the same style rule as
		/// BadShot_Click; e.g. from -1, one click gives 0 and both buttons turn plain.
		/// </summary>
		private void GoodShot_Click(object sender, RoutedEventArgs e)
		{
			if (!this.CanRecord || this.mActualTarget == null)
			{
				return;
			}
			this.mShotQuality += 1;
			if (this.mShotQuality < 0)
			{
				this.BadShot.Style = this.normalRoundedButtonWithPaddingGreenStyle;
				this.GoodShot.Style = this.normalRoundedButtonWithPaddingStyle;
			}
			else if (this.mShotQuality == 0)
			{
				this.BadShot.Style = this.normalRoundedButtonWithPaddingStyle;
				this.GoodShot.Style = this.normalRoundedButtonWithPaddingStyle;
			}
			else
			{
				this.BadShot.Style = this.normalRoundedButtonWithPaddingStyle;
				this.GoodShot.Style = this.normalRoundedButtonWithPaddingGreenStyle;
			}
			if (this.mShotQuality > 2)
			{
				this.mShotQuality = 2;
			}
			if (this.mActualTarget != null)
			{
				this.mActualTarget.ShotQuality.Content = this.GetShotQuality(this.mShotQuality);
			}
		}

		/// <summary>
		/// Deletes the highlighted shot: it must exist in the shot source with the view's number
		/// and phase, else a message is shown and nothing else happens. Once found, the event is
		/// raised only with a subscriber and a Yes answer, and InitControl runs either way.
		/// </summary>
		private void DeleteShot_Click(object sender, RoutedEventArgs e)
		{
			if (!this.CanRecord || this.mActualTarget == null)
			{
				return;
			}
			this.IsEditMode = false;
			int shotNbr = int.Parse(this.mActualTarget.ShotValue.Content.ToString());
			bool isProbe = this.mActualTarget.Target.IsProbe;
			// Phase is compared as IsMatch == !isProbe, taken from the highlighted view's target.
			if (!ProviderFactory.Instance.ShotSourceProvider.Shots.Where(delegate(KeyValuePair<int, List<ElementTrace>> p)
			{
				return p.Value.FirstOrDefault((ElementTrace m) => m.ManualEntryShotNbr == shotNbr && m.IsMatch == !isProbe) != null;
			}).Any<KeyValuePair<int, List<ElementTrace>>>())
			{
				MessageBox.Show(this.mLanguageProvider.GetText("Text373"), this.mLanguageProvider.GetText("Text182"));
				return;
			}
			if (this.DeleteManualEntryEvent != null && MessageBox.Show(this.mLanguageProvider.GetText("Text374"), this.mLanguageProvider.GetText("Text182"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				this.DeleteManualEntryEvent(this, new DeleteShotEventArg
				{
					IsMatch = !isProbe,
					ManualEntryShotNbr = shotNbr
				});
			}
			this.InitControl(false);
		}

		/// <summary>
		/// Returns the five toggle buttons to their plain styles; the pending flags themselves are
		/// not cleared here.
		/// </summary>
		private void ResetStyles()
		{
			this.ShotTime.Style = this.shotTimestampStyle;
			this.DryFire.Style = this.dryFireStyle;
			this.ShotNote.Style = this.addNoteStyle;
			this.BadShot.Style = this.normalRoundedButtonWithPaddingStyle;
			this.GoodShot.Style = this.normalRoundedButtonWithPaddingStyle;
		}

		/// <summary>
		/// Saves the pending shot and rebuilds only on success; a refused save leaves the button
		/// styles and views as they are.
		/// </summary>
		private void SaveShot_Click(object sender, RoutedEventArgs e)
		{
			if (!this.CanRecord || this.mActualTarget == null)
			{
				return;
			}
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			if (!this.SaveManualEntryShot(false))
			{
				return;
			}
			stopwatch.Stop();
			this.ResetStyles();
			this.InitControl(false);
		}

		/// <summary>
		/// Copies the shot placed on MainTarget and raises the add or edit event with the pending
		/// dry-fire, quality, skip and note values. For a new shot it returns false after a message
		/// when the timer was not started or no placement exists; on success the pending values are
		/// cleared. The wait cursor is restored on every return path.
		/// </summary>
		private bool SaveManualEntryShot(bool isSkipped = false)
		{
			this.Cursor = Cursors.Wait;
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			AnlagenShot anlagenShot = this.MainTarget.ManualEntryShot.Clone();
			stopwatch.Stop();
			stopwatch.Reset();
			stopwatch.Start();
			// Drawing is switched off and manipulation back on before the checks below, so they
			// stay that way even when the save is refused.
			this.MainTarget.CanDrawManualEntryShot = false;
			this.MainTarget.IsManipulationEnabled = true;
			anlagenShot.IsManualEntryShot = true;
			if (!this.IsEditMode)
			{
				this.MainTarget.ManualEntryShot.Time = this.LastShotTimestamp;
				anlagenShot.ManualEntryShotNr = this.mManualEntryShotNr;
				// Zero means StartShot was not pressed since the last save; SkippedShot_Click sets
				// its own span before calling.
				if (this.LastShotTimeSpan.TotalMilliseconds == 0.0)
				{
					this.Cursor = Cursors.Arrow;
					MessageBox.Show(this.mLanguageProvider.GetText("Text376"), this.mLanguageProvider.GetText("Text182"));
					return false;
				}
				// A Result of -1 counts as no placement; a skipped shot passes this check and is
				// stored with result and position zero.
				if (anlagenShot.Result == -1.0 && !isSkipped)
				{
					this.Cursor = Cursors.Arrow;
					MessageBox.Show(this.mLanguageProvider.GetText("Text375"), this.mLanguageProvider.GetText("Text182"));
					return false;
				}
				if (isSkipped)
				{
					anlagenShot.Result = 0.0;
					anlagenShot.X = 0.0;
					anlagenShot.Y = 0.0;
					anlagenShot.SkippedShot = isSkipped;
				}
				if (this.AddManualEntryEvent != null)
				{
					AddShotEventArg addShotEventArg = new AddShotEventArg();
					addShotEventArg.HasDryFire = this.mIsDryFire;
					addShotEventArg.IsSkipped = isSkipped;
					addShotEventArg.ShotQuality = this.mShotQuality;
					addShotEventArg.Note = (this.IsNoteOpen ? new TextRange(this.Note.Document.ContentStart, this.Note.Document.ContentEnd).Text : string.Empty);
					// ShotTime is the gap from the previous shot's timestamp, e.g. StartShot
					// pressed 95 seconds after it gives 1:35.
					addShotEventArg.ShotTime = this.LastShotTimestamp.Subtract(this.mShotTimeBegin);
					anlagenShot.Time = this.LastShotTimestamp;
					addShotEventArg.Shot = anlagenShot;
					stopwatch.Stop();
					stopwatch.Reset();
					stopwatch.Start();
					this.AddManualEntryEvent(this, addShotEventArg);
					stopwatch.Stop();
					stopwatch.Reset();
				}
				// Resetting the span forces StartShot before the next save, and the next shot's
				// time is measured from this shot's timestamp.
				this.LastShotTimeSpan = default(TimeSpan);
				this.mShotTimeBegin = this.LastShotTimestamp;
			}
			else
			{
				// In edit mode the number and phase come from the highlighted view, and IsSkipped
				// comes from mIsSkipped rather than the parameter.
				if (this.EditManualEntryEvent != null)
				{
					int shotNbr = int.Parse(this.mActualTarget.ShotValue.Content.ToString());
					bool isProbe = this.mActualTarget.Target.IsProbe;
					EditShotEventArg editShotEventArg = new EditShotEventArg();
					editShotEventArg.HasDryFire = this.mIsDryFire;
					editShotEventArg.ShotQuality = this.mShotQuality;
					editShotEventArg.IsSkipped = this.mIsSkipped;
					editShotEventArg.Shot = anlagenShot;
					editShotEventArg.Note = (this.IsNoteOpen ? new TextRange(this.Note.Document.ContentStart, this.Note.Document.ContentEnd).Text : string.Empty);
					editShotEventArg.ManualEntryShotNbr = shotNbr;
					editShotEventArg.IsMatch = !isProbe;
					this.EditManualEntryEvent(this, editShotEventArg);
				}
				stopwatch.Stop();
			}
			// Pending values are cleared whether or not any subscriber handled the event.
			this.mIsDryFire = false;
			this.mShotQuality = 0;
			this.mIsSkipped = false;
			this.Cursor = Cursors.Arrow;
			return true;
		}

		/// <summary>
		/// Toggles the note box and focuses it when opening; for a new shot, StartShot must have
		/// been pressed first.
		/// </summary>
		private void ShotNote_Click(object sender, RoutedEventArgs e)
		{
			if (!this.CanRecord || this.mActualTarget == null)
			{
				return;
			}
			if (this.LastShotTimeSpan.TotalMilliseconds == 0.0 && !this.IsEditMode)
			{
				MessageBox.Show(this.mLanguageProvider.GetText("Text376"), this.mLanguageProvider.GetText("Text182"));
				return;
			}
			this.ShotNote.Style = (this.IsNoteOpen ? this.addNoteStyle : this.addNoteGreenStyle);
			this.Note.Visibility = (this.IsNoteOpen ? Visibility.Collapsed : Visibility.Visible);
			if (!this.IsNoteOpen)
			{
				this.Note.Focus();
			}
			this.IsNoteOpen = !this.IsNoteOpen;
		}

		/// <summary>
		/// Records a skipped shot without StartShot: outside edit mode it stamps the time itself,
		/// then saves with isSkipped true and rebuilds. In edit mode it raises the edit event with
		/// IsSkipped set.
		/// </summary>
		private void SkippedShot_Click(object sender, RoutedEventArgs e)
		{
			if (!this.CanRecord || this.mActualTarget == null)
			{
				return;
			}
			this.mIsSkipped = true;
			if (!this.IsEditMode)
			{
				this.LastShotTimestamp = DateTime.Now;
				this.LastShotTimeSpan = DateTime.Now.Subtract(this.mShotTimeBegin);
			}
			if (!this.SaveManualEntryShot(true))
			{
				return;
			}
			this.IsEditMode = false;
			this.InitControl(false);
		}

		/// <summary>
		/// Shows the previous series; sighting and match series share one list, so going back from
		/// the first match series shows the last sighting series. Nothing happens at index 0.
		/// </summary>
		private void SeriesBack_Click(object sender, RoutedEventArgs e)
		{
			if (this.mSeries == null || this.mSeries.Count == 0 || this.mSeriesCount == 0)
			{
				return;
			}
			this.mSeriesCount--;
			if (this.UpdateShotViews())
			{
				this.UpdateCharts();
			}
		}

		/// <summary>
		/// Shows the next series and stops at the last one, which while recording is the empty
		/// series waiting for a shot.
		/// </summary>
		private void SeriesNext_Click(object sender, RoutedEventArgs e)
		{
			if (this.mSeries == null || this.mSeries.Count == 0 || this.mSeriesCount + 1 == this.mSeries.Count)
			{
				return;
			}
			this.mSeriesCount++;
			if (this.UpdateShotViews())
			{
				this.UpdateCharts();
			}
		}

		/// <summary>
		/// Steps MainTarget.ZoomStep one key up from D1 towards D9 and stays at D9; any other key
		/// is left unchanged.
		/// </summary>
		private void ZoomIn_Click(object sender, RoutedEventArgs e)
		{
			switch (this.MainTarget.ZoomStep)
			{
			case Key.D1:
				this.MainTarget.ZoomStep = Key.D2;
				return;
			case Key.D2:
				this.MainTarget.ZoomStep = Key.D3;
				return;
			case Key.D3:
				this.MainTarget.ZoomStep = Key.D4;
				return;
			case Key.D4:
				this.MainTarget.ZoomStep = Key.D5;
				return;
			case Key.D5:
				this.MainTarget.ZoomStep = Key.D6;
				return;
			case Key.D6:
				this.MainTarget.ZoomStep = Key.D7;
				return;
			case Key.D7:
				this.MainTarget.ZoomStep = Key.D8;
				return;
			case Key.D8:
				this.MainTarget.ZoomStep = Key.D9;
				return;
			case Key.D9:
				this.MainTarget.ZoomStep = Key.D9;
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Steps MainTarget.ZoomStep one key down towards D1 and stays at D1; any other key is left
		/// unchanged.
		/// </summary>
		private void ZoomOut_Click(object sender, RoutedEventArgs e)
		{
			switch (this.MainTarget.ZoomStep)
			{
			case Key.D1:
				this.MainTarget.ZoomStep = Key.D1;
				return;
			case Key.D2:
				this.MainTarget.ZoomStep = Key.D1;
				return;
			case Key.D3:
				this.MainTarget.ZoomStep = Key.D2;
				return;
			case Key.D4:
				this.MainTarget.ZoomStep = Key.D3;
				return;
			case Key.D5:
				this.MainTarget.ZoomStep = Key.D4;
				return;
			case Key.D6:
				this.MainTarget.ZoomStep = Key.D5;
				return;
			case Key.D7:
				this.MainTarget.ZoomStep = Key.D6;
				return;
			case Key.D8:
				this.MainTarget.ZoomStep = Key.D7;
				return;
			case Key.D9:
				this.MainTarget.ZoomStep = Key.D8;
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Maps quality -2 to 2 to "--", "-", "o", "+" and "++"; any other value shows "o".
		/// </summary>
		private string GetShotQuality(sbyte quality)
		{
			switch (quality)
			{
			case 0:
				return "o";
			case 1:
				return "+";
			case 2:
				return "++";
			default:
				if (quality == -1)
				{
					return "-";
				}
				if (quality != -2)
				{
					return "o";
				}
				return "--";
			}
		}

		/// <summary>
		/// Clicking a view always highlights it. While recording it also enters edit mode and loads
		/// the dry fire, note, quality and number of the view's last trace into the pending state;
		/// for an empty view it loads defaults and takes the number from the view's label.
		/// </summary>
		private void ShotView_OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			ShotViewControl shotViewControl = sender as ShotViewControl;
			if (shotViewControl == null)
			{
				return;
			}
			if (this.CanRecord)
			{
				this.ResetStyles();
				this.IsEditMode = true;
				this.mIsSkipped = false;
				// The last trace is used here, while HighLightShotView reads the note from the
				// view's first hit trace.
				ElementTrace elementTrace = shotViewControl.Target.Elemente.LastOrDefault<ElementTrace>();
				if (elementTrace != null)
				{
					this.mIsDryFire = elementTrace.HasDryFire;
					if (this.mIsDryFire)
					{
						this.DryFire.Style = this.FindResource("DryFireGreen") as Style;
					}
					else
					{
						this.DryFire.Style = this.FindResource("DryFire") as Style;
					}
					this.mManualEntryShotNr = elementTrace.ManualEntryShotNbr;
					if (string.IsNullOrEmpty(elementTrace.Note))
					{
						this.Note.Visibility = Visibility.Collapsed;
						this.Note.Document.Blocks.Clear();
						this.IsNoteOpen = false;
						this.ShotNote.Style = this.FindResource("AddNote") as Style;
					}
					else
					{
						this.Note.Visibility = Visibility.Visible;
						this.Note.Document.Blocks.Clear();
						this.Note.Document.Blocks.Add(new Paragraph(new Run(elementTrace.Note)));
						this.IsNoteOpen = true;
						this.ShotNote.Style = this.FindResource("AddNoteGreen") as Style;
					}
					this.mShotQuality = elementTrace.ShotQuality;
					if (this.mShotQuality < 0)
					{
						this.BadShot.Style = this.FindResource("NormalRoundedButtonWithPaddingGreen") as Style;
						this.GoodShot.Style = this.FindResource("NormalRoundedButtonWithPadding") as Style;
					}
					else if (this.mShotQuality == 0)
					{
						Style style = this.FindResource("NormalRoundedButtonWithPadding") as Style;
						this.BadShot.Style = style;
						this.GoodShot.Style = style;
					}
					else
					{
						this.BadShot.Style = this.FindResource("NormalRoundedButtonWithPadding") as Style;
						this.GoodShot.Style = this.FindResource("NormalRoundedButtonWithPaddingGreen") as Style;
					}
				}
				else
				{
					this.mIsDryFire = false;
					this.mShotQuality = 0;
					this.Note.Visibility = Visibility.Collapsed;
					this.Note.Document.Blocks.Clear();
					this.IsNoteOpen = false;
					this.ShotNote.Style = this.FindResource("AddNote") as Style;
					this.mManualEntryShotNr = int.Parse(shotViewControl.ShotValue.Content.ToString());
				}
			}
			// Runs last, so its note handling and its mManualEntryShotNr from the label win over
			// the values set above.
			this.HighLightShotView(shotViewControl);
		}

		/// <summary>
		/// Moves the highlight to target and makes it mActualTarget, the view the action buttons
		/// act on. With series loaded, it gives MainTarget the shown series' shots, every shot of
		/// that phase and the selected view's traces, and shows the selected shot's note; this
		/// needs mSeriesCount to be a valid index. Without series it reinitialises MainTarget and
		/// closes the note.
		/// </summary>
		private void HighLightShotView(ShotViewControl target)
		{
			if (target == null)
			{
				return;
			}
			if (this.mActualTarget != null)
			{
				this.mActualTarget.HighlightBorder.Visibility = Visibility.Collapsed;
			}
			target.HighlightBorder.Visibility = Visibility.Visible;
			this.mActualTarget = target;
			this.mManualEntryShotNr = int.Parse(this.mActualTarget.ShotValue.Content.ToString());
			if (this.mSeries != null && this.mSeries.Count > 0)
			{
				Serie serie = this.mSeries[this.mSeriesCount];
				List<ElementTrace> phaseShots = new List<ElementTrace>();
				foreach (Serie phaseSerie in from n in this.mSeries
				where n.IsMatch == serie.IsMatch
				select n)
				{
					phaseShots.AddRange(phaseSerie.shots);
				}
				this.MainTarget.SetManualEntryShots(serie.shots, phaseShots, this.mActualTarget.Target.Elemente);
				if (this.mActualTarget.Target.Elemente != null)
				{
					ElementTrace elementTrace = (from n in this.mActualTarget.Target.Elemente
					where n.Result != ShotValue.NoHit
					select n).FirstOrDefault<ElementTrace>();
					if (elementTrace != null && !string.IsNullOrEmpty(elementTrace.Note))
					{
						this.Note.Visibility = Visibility.Visible;
						this.Note.Document.Blocks.Clear();
						this.Note.Document.Blocks.Add(new Paragraph(new Run(elementTrace.Note)));
						this.IsNoteOpen = true;
						return;
					}
					this.Note.Visibility = Visibility.Collapsed;
					this.Note.Document.Blocks.Clear();
					this.IsNoteOpen = false;
					return;
				}
			}
			else
			{
				this.MainTarget.ReInit(false);
				this.Note.Visibility = Visibility.Collapsed;
				this.Note.Document.Blocks.Clear();
				this.IsNoteOpen = false;
			}
		}

		/// <summary>
		/// Pinch gestures: an expansion growing on both axes by more than 5 zooms in one step, and
		/// one shrinking on both axes by more than 2 zooms out one step, with D0 jumping to D9.
		/// Each delta event moves at most one step, so a long pinch moves several; nothing happens
		/// while MainTarget is hidden.
		/// </summary>
		private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			if (this.MainTarget.Visibility != Visibility.Visible)
			{
				return;
			}
			ManipulationDelta deltaManipulation = e.DeltaManipulation;
			if (deltaManipulation.Expansion.X > 0.0)
			{
				if (deltaManipulation.Expansion.Y > 0.0)
				{
					if (deltaManipulation.Expansion.Length > 5.0)
					{
						Console.WriteLine("Delta: " + deltaManipulation.Expansion.Length.ToString());
						switch (this.MainTarget.ZoomStep)
						{
						case Key.D1:
							this.MainTarget.ZoomStep = Key.D2;
							return;
						case Key.D2:
							this.MainTarget.ZoomStep = Key.D3;
							return;
						case Key.D3:
							this.MainTarget.ZoomStep = Key.D4;
							return;
						case Key.D4:
							this.MainTarget.ZoomStep = Key.D5;
							return;
						case Key.D5:
							this.MainTarget.ZoomStep = Key.D6;
							return;
						case Key.D6:
							this.MainTarget.ZoomStep = Key.D7;
							return;
						case Key.D7:
							this.MainTarget.ZoomStep = Key.D8;
							return;
						case Key.D8:
							this.MainTarget.ZoomStep = Key.D9;
							return;
						case Key.D9:
							this.MainTarget.ZoomStep = Key.D9;
							return;
						default:
							return;
						}
					}
				}
			}
			if (deltaManipulation.Expansion.X < 0.0 && deltaManipulation.Expansion.Y < 0.0 && deltaManipulation.Expansion.Length > 2.0)
			{
				switch (this.MainTarget.ZoomStep)
				{
				case Key.D1:
					this.MainTarget.ZoomStep = Key.D1;
					return;
				case Key.D2:
					this.MainTarget.ZoomStep = Key.D1;
					return;
				case Key.D3:
					this.MainTarget.ZoomStep = Key.D2;
					return;
				case Key.D4:
					this.MainTarget.ZoomStep = Key.D3;
					return;
				case Key.D5:
					this.MainTarget.ZoomStep = Key.D4;
					return;
				case Key.D6:
					this.MainTarget.ZoomStep = Key.D5;
					return;
				case Key.D7:
					this.MainTarget.ZoomStep = Key.D6;
					return;
				case Key.D8:
					this.MainTarget.ZoomStep = Key.D7;
					return;
				case Key.D9:
					this.MainTarget.ZoomStep = Key.D8;
					return;
				case Key.D0:
					break;
				default:
					return;
				}
				this.MainTarget.ZoomStep = Key.D9;
			}
		}

		/// <summary>
		/// Each wheel event moves one zoom step, in for a positive delta and out for zero or
		/// negative, with D0 jumping to D9 on the way out; nothing happens while MainTarget is
		/// hidden.
		/// </summary>
		private void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (this.MainTarget.Visibility != Visibility.Visible)
			{
				return;
			}
			if (e.Delta > 0)
			{
				switch (this.MainTarget.ZoomStep)
				{
				case Key.D1:
					this.MainTarget.ZoomStep = Key.D2;
					return;
				case Key.D2:
					this.MainTarget.ZoomStep = Key.D3;
					return;
				case Key.D3:
					this.MainTarget.ZoomStep = Key.D4;
					return;
				case Key.D4:
					this.MainTarget.ZoomStep = Key.D5;
					return;
				case Key.D5:
					this.MainTarget.ZoomStep = Key.D6;
					return;
				case Key.D6:
					this.MainTarget.ZoomStep = Key.D7;
					return;
				case Key.D7:
					this.MainTarget.ZoomStep = Key.D8;
					return;
				case Key.D8:
					this.MainTarget.ZoomStep = Key.D9;
					return;
				case Key.D9:
					this.MainTarget.ZoomStep = Key.D9;
					return;
				default:
					return;
				}
			}
			else
			{
				switch (this.MainTarget.ZoomStep)
				{
				case Key.D1:
					this.MainTarget.ZoomStep = Key.D1;
					return;
				case Key.D2:
					this.MainTarget.ZoomStep = Key.D1;
					return;
				case Key.D3:
					this.MainTarget.ZoomStep = Key.D2;
					return;
				case Key.D4:
					this.MainTarget.ZoomStep = Key.D3;
					return;
				case Key.D5:
					this.MainTarget.ZoomStep = Key.D4;
					return;
				case Key.D6:
					this.MainTarget.ZoomStep = Key.D5;
					return;
				case Key.D7:
					this.MainTarget.ZoomStep = Key.D6;
					return;
				case Key.D8:
					this.MainTarget.ZoomStep = Key.D7;
					return;
				case Key.D9:
					this.MainTarget.ZoomStep = Key.D8;
					return;
				case Key.D0:
					break;
				default:
					return;
				}
				this.MainTarget.ZoomStep = Key.D9;
			}
		}

		/// <summary>
		/// Fetched once in the constructor; handlers switch between plain and green variants to
		/// show which toggles are on.
		/// </summary>
		private Style shotTimestampGreenStyle;

		private Style shotTimestampStyle;

		private Style dryFireStyle;

		private Style dryFireGreenStyle;

		private Style addNoteStyle;

		private Style addNoteGreenStyle;

		private Style normalRoundedButtonWithPaddingStyle;

		private Style normalRoundedButtonWithPaddingGreenStyle;

		/// <summary>
		/// Sighting series first, then match series, each with at most ten shots, plus at most one
		/// empty series at the end while recording; InitControl rebuilds it.
		/// </summary>
		private List<Serie> mSeries = new List<Serie>();

		/// <summary>
		/// Index of the shown series into mSeries, -1 when there are none.
		/// </summary>
		private int mSeriesCount;

		/// <summary>
		/// Reference for ShotTime, set in Start and moved to each new shot's timestamp on save.
		/// </summary>
		private DateTime mShotTimeBegin;

		private DateTime mShotTimeEnd;

		private System.Timers.Timer mStartTimer = new System.Timers.Timer();

		/// <summary>
		/// Replaced in Start; its Elapsed updates TotalTime each second, and UpdateShotViews checks
		/// Enabled to choose between running and final totals.
		/// </summary>
		private System.Timers.Timer mStartCompetitionTimer = new System.Timers.Timer();

		/// <summary>
		/// Start of the clock, set in Start and again in StartMatch.
		/// </summary>
		private DateTime mStartCompetitionBegin;

		private DateTime mStartCompetitionEnd;

		/// <summary>
		/// The highlighted shot view; dry fire, quality, delete and edit read their number and
		/// phase from it.
		/// </summary>
		private ShotViewControl mActualTarget;

		private ShotViewControl mActualStartTimerTarget;

		private bool mActualStartTimeIsProbe;

		private string mActualStartTimeShotNbr;

		/// <summary>
		/// Number sent with a new shot, taken from the highlighted view's label or the clicked
		/// trace's ManualEntryShotNbr.
		/// </summary>
		private int mManualEntryShotNr;

		private bool mIsDryFire;

		private bool mIsSkipped;

		/// <summary>
		/// Pending quality, kept between -2 and 2 by the buttons.
		/// </summary>
		private sbyte mShotQuality;

		private LanguageProvider mLanguageProvider;
	}
}
