/*
 * Shows every recorded shot as a grid of hit-target images, with one image per series of up to ten
 * shots plus a total image, split into a practice grid and a match grid. InitControl reads the
 * shots from the shot source provider and picks one representative trace element per shot. It
 * groups practice and match shots separately and gives each image a start and end time, taken
 * either from the provider's practice and match start times or from the shot traces. It then
 * derives one column count and row height from the control's actual size and places the images row
 * by row. Update and every size change rebuild everything from scratch; a timer callback can
 * re-zoom and re-initialise the targets on the UI thread, and the button prints the scrolled
 * content.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Timers;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaktionslogik für AllHitImagesControl.xaml
    /// </summary>
    public partial class AllHitImagesControl : UserControl
    {
        /// <summary>
        /// One-shot timer whose Elapsed handler stops it and hands UpdateTargets to the UI thread;
        /// Update replaces it with a new instance on each call.
        /// </summary>
        private Timer mTimer;
        /// <summary>
        /// Source of the localised label texts and total-image titles used by InitControl.
        /// </summary>
        private LanguageProvider langProvider;

        public AllHitImagesControl()
        {
            InitializeComponent();
            // Fetched once here; InitControl reads it for the Probe and Wertung labels and the
            // total titles, so it has to be set before any size change or Update can run.
            langProvider = ProviderFactory.Instance.LanguageProvider;
        }

        #region Init and Update

        /// <summary>
        /// Rebuilds both grids completely: it clears the old children, creates new HitImageControl
        /// instances from the current shots and provider settings, then computes the layout. It
        /// returns early when the control has no width yet.
        /// </summary>
        private void InitControl()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            Probe.Content = langProvider.GetText("Text241");
            Wertung.Content = langProvider.GetText("Text242");

            List<HitImageControl> allShotImages = new List<HitImageControl>();
            List<HitImageControl> allMatchSerieImages = new List<HitImageControl>();

            // Old images are removed first so a rebuild never shows stale series next to new ones;
            // the row and column definitions are cleared later, just before the width check.
            HitImagesProbe.Children.Clear();
            HitImagesMatch.Children.Clear();

            // Without shots, or without a licence, the else branch shows a
            // single empty practice target instead.
            if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0
                && Settings.getInstance().RegStatus == GALVATRA.ShotAnalyzer.BLL.Registration.EnumStatus.Unlock)
            {
                //Alle Fehlschussen werden aus die Serien herausfiltert
                List<ElementTrace[]> SerieSorted = ProviderFactory.Instance.ShotSourceProvider.Shots.Where(n => n.Value.Count > 0).Select(n => new ElementTrace[] { n.Value.First(), n.Value.Where(m => m.Result != ShotValue.NoHit).DefaultIfEmpty(n.Value.First()).First(), n.Value.Last() }).ToList();

                // Each SerieSorted entry is [first trace element, first element that is not NoHit
                // (or the first element when all are NoHit), last element]; the middle one stands
                // for the shot. Shots whose middle is still NoHit are dropped, and IsMatch of the
                // middle element alone decides practice versus match.
                List<ElementTrace[]> shotElements = SerieSorted.Where(n => n[1].Result != ShotValue.NoHit && !n[1].IsMatch).ToList();
                List<ElementTrace[]> matchElements = SerieSorted.Where(n => n[1].Result != ShotValue.NoHit && n[1].IsMatch).ToList();

                // Both counters are 1-based: serieIndex numbers the images, and shotIndex counts
                // shots so that shotIndex == sprobe marks the last shot of the group.
                int serieIndex = 1;
                int shotIndex = 1;

                //Wenn nach der letzen Serie die alle nur 9 Elemente hatte (Serie 9 Schuss)
                //muss der End-Wert des StackPanel der Serien nach nicht leer sind 10 Schuss hat) gesetzt werden.
                //Wir Merken uns hier wenn wir eine Serie anlegen den Zeitpunkt des Iteams um in der nächsten 10. Serie den End-Wert festzulegen.
                DateTime last = DateTime.MinValue;
                int sprobe = shotElements.Count;
                // serieProbe and clusterProbe collect the current series and are replaced after
                // each image; getProbe and clusterAllProbe keep every practice shot for the total
                // image. Each image keeps the list instance it was given, which is why the lists
                // are replaced rather than cleared.
                List<ElementTrace> serieProbe = new List<ElementTrace>();
                List<ElementTrace> getProbe = new List<ElementTrace>();
                List<List<ElementTrace>> clusterProbe = new List<List<ElementTrace>>();
                List<List<ElementTrace>> clusterAllProbe = new List<List<ElementTrace>>();

                // Guards the total image's times so they are assigned at most once.
                bool first = false;

                stopWatch.Stop();
                stopWatch.Reset();
                stopWatch.Start();

                foreach (ElementTrace[] e in shotElements)
                {
                    serieProbe.Add(e[1]);
                    getProbe.Add(e[1]);

                    // elridex holds all three trace elements of the shot, so
                    // clusterProbe.Last().Last() is the last trace element of the latest shot.
                    List<ElementTrace> elridex = new List<ElementTrace>();
                    elridex.AddRange(e);
                    clusterProbe.Add(elridex);
                    clusterAllProbe.Add(elridex);

                    // Closes a series every 10 shots and also at the last shot, so a trailing
                    // partial series still gets an image. Example: 23 practice shots give series
                    // at shots 10, 20 and 23, and the third has StartShotNr 23 - (3 - 1) = 21.
                    if (serieProbe.Count % 10 == 0 || shotIndex == sprobe)  //Wenn 10 Schuss dann neue Serie
                    {
                        //Bestimme die Startzeit
                        HitImageControl image = new HitImageControl() { Name = "Serie" + string.Format("{0:D2}", serieIndex), ActualShotNr = shotIndex, StartShotNr = shotIndex - (serieProbe.Count - 1), TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType, Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber, Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig, Serie = serieProbe, ElridexSerie = clusterProbe, Titel = { Content = string.Format("- {0:D2} -", serieIndex) } };

                        // The first series starts at the provider's practice start time when one
                        // is set (MinValue means unset), otherwise at its first shot's first trace
                        // element; later series start where the previous one ended.
                        if (serieIndex == 1)
                        {
                            if (ProviderFactory.Instance.ShotSourceProvider.StartProbe != DateTime.MinValue)
                            {
                                image.Start = ProviderFactory.Instance.ShotSourceProvider.StartProbe;
                            }
                            else
                            {
                                image.Start = clusterProbe.First().First().Time;
                            }
                        }
                        else
                        {
                            image.Start = last;
                        }

                        // For the final practice series the end is the match start time when set,
                        // so the practice range runs up to the match; other series end at the last
                        // trace element of their last shot.
                        if (shotIndex == sprobe) //Im letzten Serie bestimme die letzte Zeit
                        {
                            if (serieIndex == 1) // nur eine Serie
                            {
                                if (ProviderFactory.Instance.ShotSourceProvider.StartProbe != DateTime.MinValue)
                                {
                                    image.Start = ProviderFactory.Instance.ShotSourceProvider.StartProbe;
                                }
                                else
                                {
                                    image.Start = clusterProbe.First().First().Time;
                                }
                            }
                            else
                            {
                                if (last != DateTime.MinValue)
                                {
                                    image.Start = last;
                                }
                            }

                            if (ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
                            {
                                image.End = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
                            }
                            else
                            {
                                image.End = clusterProbe.Last().Last().Time;
                            }
                        }
                        else
                        {
                            image.End = clusterProbe.Last().Last().Time;
                        }

                        #region test
                        Stopwatch stopWatchC = new Stopwatch();
                        stopWatchC.Start();
                        stopWatchC.Stop();
                        #endregion

                        allShotImages.Add(image);
                        serieProbe = new List<ElementTrace>();

                        // last has to be read before clusterProbe is replaced, and End above also
                        // reads clusterProbe, so these steps must stay after the image times are
                        // set.
                        last = clusterProbe.Last().Last().Time;
                        clusterProbe = new List<List<ElementTrace>>();

                        serieIndex++;

                        // After the final series a total image covering all practice shots is
                        // added, numbered from 1 and timed from practice start to match start; it
                        // is therefore the last item in allShotImages.
                        if (shotIndex == sprobe)
                        {
                            //Gesamt-Wertung
                            image = new HitImageControl() { Name = "GesamtProbe", ActualShotNr = shotIndex, StartShotNr = 1, TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType, Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber, Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig, Serie = getProbe, ElridexSerie = clusterAllProbe, Titel = { Content = string.Format("- " + langProvider.GetText("Text216") + " -") } };
                            if (!first)
                            {
                                image.Start = ProviderFactory.Instance.ShotSourceProvider.StartProbe;

                                if (shotIndex == sprobe) //alle Schuss oder Nur ProbeSchuss-> bestimme end-Zeit
                                {
                                    image.End = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
                                }
                                else
                                {
                                    image.End = clusterProbe.Last().Last().Time;
                                }

                                first = true;
                            }
                            allShotImages.Add(image);
                        }
                    }

                    shotIndex++;
                }

                stopWatch.Stop();
                stopWatch.Reset();
                stopWatch.Start();
                #region Matchserie
                // Same grouping for match shots; every accumulator is reset so that no practice
                // shot carries over.
                first = false;
                serieIndex = 1;
                shotIndex = 1;
                sprobe = matchElements.Count;
                serieProbe = new List<ElementTrace>();
                getProbe = new List<ElementTrace>();
                clusterProbe = new List<List<ElementTrace>>();
                clusterAllProbe = new List<List<ElementTrace>>();

                foreach (ElementTrace[] e in matchElements)
                {
                    serieProbe.Add(e[1]);
                    getProbe.Add(e[1]);

                    List<ElementTrace> elridex = new List<ElementTrace>();
                    elridex.AddRange(e);
                    clusterProbe.Add(elridex);
                    clusterAllProbe.Add(elridex);

                    if (serieProbe.Count % 10 == 0 || shotIndex == sprobe)  //Wenn 10 Schuss dann neue Serie
                    {
                        //Bestimme die Startzeit
                        HitImageControl image = new HitImageControl() { Name = "MatchSerie" + string.Format("{0:D2}", serieIndex), ActualShotNr = shotIndex, StartShotNr = shotIndex - (serieProbe.Count - 1), TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType, Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber, Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig, Serie = serieProbe, ElridexSerie = clusterProbe };
                        image.Titel.Content = string.Format("- {0:D2} -", serieIndex);

                        // Match series start at the provider's match start time when set, else at
                        // the first shot's first trace element; unlike practice, the last match
                        // series ends at its own last trace element.
                        if (serieIndex == 1)
                        {
                            if (ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
                            {
                                image.Start = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
                            }
                            else
                            {
                                image.Start = clusterProbe.First().First().Time;
                            }
                        }
                        else
                        {
                            image.Start = last;
                        }

                        if (shotIndex == sprobe) //Im letzten Serie bestimme die letzte Zeit
                        {
                            if (serieIndex == 1) // nur eine Serie
                            {
                                if (ProviderFactory.Instance.ShotSourceProvider.StartMatch != DateTime.MinValue)
                                {
                                    image.Start = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
                                }
                                else
                                {
                                    image.Start = clusterProbe.First().First().Time;
                                }
                            }
                            else
                            {
                                if (last != DateTime.MinValue)
                                {
                                    image.Start = last;
                                }
                            }

                            image.End = clusterProbe.Last().Last().Time;
                        }
                        else
                        {
                            image.End = clusterProbe.Last().Last().Time;
                        }

                        last = clusterProbe.Last().Last().Time;
                        clusterProbe = new List<List<ElementTrace>>();
                        serieProbe = new List<ElementTrace>();

                        allMatchSerieImages.Add(image);
                        serieIndex++;

                        // The match total runs from the match start time to the last trace element
                        // of the final match shot; if match start is unset, its Start stays
                        // MinValue.
                        if (shotIndex == sprobe)
                        {
                            //Gesamt-Wertung
                            image = new HitImageControl() { Name = "GesamtMatch", ActualShotNr = shotIndex, StartShotNr = 1, TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType, Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber, Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig, Serie = getProbe, ElridexSerie = clusterAllProbe };
                            if (!first)
                            {
                                image.Start = ProviderFactory.Instance.ShotSourceProvider.StartMatch;
                                image.End = clusterAllProbe.Last().Last().Time;
                                first = true;
                            }
                            image.Titel.Content = string.Format("- " + langProvider.GetText("Text216") + " -");
                            allMatchSerieImages.Add(image);
                        }
                    }

                    shotIndex++;
                }

                // The Wertung heading is made visible only when at least one match image exists;
                // its height is then also taken off the row height below.
                if (allMatchSerieImages.Count > 0)
                {
                    Wertung.Visibility = System.Windows.Visibility.Visible;
                }
                #endregion
            }
            else
            {
                // Without shots, or without the Unlock status, a single empty target titled 01 is
                // shown and the match heading is hidden.
                HitImageControl image = new HitImageControl() { TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType, Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber, Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig };
                image.Titel.Content = string.Format("- 01 -");

                allShotImages.Add(image);
                Wertung.Visibility = Visibility.Collapsed;
            }


            HitImagesProbe.RowDefinitions.Clear();
            HitImagesProbe.ColumnDefinitions.Clear();
            HitImagesMatch.RowDefinitions.Clear();
            HitImagesMatch.ColumnDefinitions.Clear();

            // Aims for seven columns, each at least 200 wide: a width of 1050 gives 150, raised to
            // 200, so 5 columns; a width of 2100 gives 300 and 7 columns.
            double w = this.ActualWidth / 7;

            // ActualWidth is 0 before the first layout pass; returning here leaves both grids
            // empty until SizeChanged calls InitControl again.
            if (this.ActualWidth == 0)
                return;

            if (w < 200)
                w = 200;

            int columnCount = (int)(this.ActualWidth / w);

            // Caps the count at 7 and replaces 0 with 7.
            if (columnCount > 7 || columnCount == 0)
                columnCount = 7;

            // Rows are the ceiling of images over columns: 12 images in 5 columns give 12/5 + 1 =
            // 3 rows, while 10 images give 3 and then 2 because 10 % 5 == 0; an empty list gives 0
            // rows.
            int ProbelineCount = allShotImages.Count / columnCount + 1;

            if (allShotImages.Count % columnCount == 0)
                ProbelineCount--;

            int MarkerlineCount = allMatchSerieImages.Count / columnCount + 1;

            if (allMatchSerieImages.Count % columnCount == 0)
                MarkerlineCount--;

            // Splits the height over the rows of both grids, minus twice the Probe heading's
            // height and the Wertung heading when visible. The row height is then capped at w so
            // cells are no taller than that, but never drops below 250, so the content can grow
            // past the visible height.
            double h = this.ActualHeight / (MarkerlineCount + ProbelineCount) - Probe.ActualHeight * 2;

            if (Wertung.Visibility == Visibility.Visible)
                h -= Wertung.ActualHeight;

            if (w < h)
                h = w;

            if (h < 250)
                h = 250;

            // Columns share the width equally and rows get the fixed height h; both grids use the
            // same column count and row height so their cells line up.
            for (int i = 0; i < columnCount; i++)
                HitImagesProbe.ColumnDefinitions.Add(new ColumnDefinition());

            for (int i = 0; i < ProbelineCount; i++)
                HitImagesProbe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(h) });

            for (int line = 0; line < ProbelineCount; line++)
            {
                for (int item = 0; item < columnCount; item++)
                {
                    // Images are placed row by row at index item + columnCount * line; this check
                    // ends the last, partly filled row.
                    if (item + columnCount * line > allShotImages.Count - 1)
                        break;

                    HitImageControl image = allShotImages[item + columnCount * line];
                    image.SetValue(Grid.RowProperty, line);
                    image.SetValue(Grid.ColumnProperty, item);
                    HitImagesProbe.Children.Add(image);
                    // Each image is drawn by its own Update once it has its data and its grid
                    // cell.
                    image.Update();
                }
            }

            for (int i = 0; i < columnCount; i++)
                HitImagesMatch.ColumnDefinitions.Add(new ColumnDefinition());

            for (int i = 0; i < MarkerlineCount; i++)
                HitImagesMatch.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(h) });

            for (int line = 0; line < MarkerlineCount; line++)
            {
                for (int item = 0; item < columnCount; item++)
                {
                    // Same row-by-row placement for the match images, with the same stop in the
                    // last row.
                    if (item + columnCount * line > allMatchSerieImages.Count - 1)
                        break;

                    HitImageControl image = allMatchSerieImages[item + columnCount * line];
                    image.SetValue(Grid.RowProperty, line);
                    image.SetValue(Grid.ColumnProperty, item);
                    HitImagesMatch.Children.Add(image);

                    stopWatch.Stop();
                    stopWatch.Start();
                    image.Update();
                    stopWatch.Stop();
                }
            }

            stopWatch.Stop();
        }

        /// <summary>
        /// Public entry point: rebuilds the grids and creates a fresh 50 ms timer wired to
        /// timer_Elapsed; the timer is not started here.
        /// </summary>
        public void Update()
        {
            InitControl();

            mTimer = new Timer();
            mTimer.Interval = 50;
            mTimer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the timer is stopped to
        /// make it fire once, and the target refresh is marshalled to the UI thread, which owns the
        /// grid children.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            mTimer.Stop();

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(UpdateTargets));
        }

        /// <summary>
        /// Sets every target's zoom step by target type, Key.D8 for Luftgewehr10m and Key.D9
        /// otherwise, and re-initialises it; children that are not HitImageControl are skipped by
        /// the as-cast.
        /// </summary>
        private void UpdateTargets()
        {
            for (int i = HitImagesProbe.Children.Count - 1; i >= 0; i--)
            {
                HitImageControl item = HitImagesProbe.Children[i] as HitImageControl;

                if (item != null)
                {
                    item.HitTarget.ZoomStep = ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m ? Key.D8 : Key.D9;
                    item.HitTarget.ReInit(true);
                }
            }

            for (int i = HitImagesMatch.Children.Count - 1; i >= 0; i--)
            {
                HitImageControl item = HitImagesMatch.Children[i] as HitImageControl;

                if (item != null)
                {
                    item.HitTarget.ZoomStep = ProviderFactory.Instance.TargetProvider.ActualTargetType == Target.Luftgewehr10m ? Key.D8 : Key.D9;
                    item.HitTarget.ReInit(true);
                }
            }
        }

        /// <summary>
        /// Prints the scroll pane's content. The background is set to white and the view is
        /// scrolled to the top first, so the print starts at the top of the content; the white
        /// background is not restored afterwards.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();

            this.Background = Brushes.White;
            ScrollPane.ScrollToTop();

            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual(ScrollPane.Content as Visual, "Print Button");
            }
        }

        #endregion

        /// <summary>
        /// Column count and row height depend on the actual size, so every resize rebuilds all
        /// images.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitControl();
        }
    }
}
