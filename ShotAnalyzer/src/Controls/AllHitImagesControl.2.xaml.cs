/*
 * Rebuilds two panels of hit-image tiles from the shared shot source. Shots are split by the
 * IsMatch flag of their first trace with a Result other than -1: non-match shots fill
 * HitImagesProbe and match shots fill HitImagesMatch. Each panel gets one tile per run of up to
 * ten shots, then one more tile with all shots of that panel. Update is the public entry point and
 * rebuilds everything each time. With no shots, a single empty tile is shown and the Wertung label
 * is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;


namespace ShotAnalyzer.Controls
{
    /// <summary>
    /// Interaktionslogik für AllHitImagesControl.xaml
    /// </summary>
    public partial class AllHitImagesControl : UserControl
    {
        /// <summary>
        /// Taken from the ProviderFactory singleton once, in the constructor. It supplies the two
        /// header labels and the title of the total tiles.
        /// </summary>
        LanguageProvider langProvider;

        public AllHitImagesControl()
        {
            InitializeComponent();
            // The panels are not filled here, so they stay empty until Update is called.
            this.langProvider = ProviderFactory.Instance.LanguageProvider;
        }

        /// <summary>
        /// Both panels are cleared first, so repeated calls replace the tiles instead of adding to
        /// them.
        /// </summary>
        private void InitControl()
        {
            // Labels setzen
            this.Probe.Content = langProvider.GetText("Text241"); //"Probenscheiben setzen
            this.Wertung.Content = langProvider.GetText("Text242"); // "Wertungsscheiben setzen"

            // HitImages entfernen
            this.HitImagesProbe.Children.Clear();
            this.HitImagesMatch.Children.Clear();

            // Neu einlesen
            if (ProviderFactory.Instance.ShotSourceProvider.Shots != null && ProviderFactory.Instance.ShotSourceProvider.Shots.Count > 0)
            {
                // This branch runs only when Shots is non-null and has at least one entry.
                // Otherwise the else branch shows the placeholder tile.
                var shots = ProviderFactory.Instance.ShotSourceProvider.Shots;
                // Each entry pairs the first trace of a shot with its first trace whose Result is
                // not -1. Shots that have no trace with a Result other than -1 are skipped.
                var overallHits = (from n in shots
                                   where n.Value.Count > 0 && n.Value.Any(m => m.Result != -1)
                                   select new ElementTrace[]
                                  {
                                      n.Value.First(),
                                      n.Value.Where(m => m.Result != -1).First()
                                  }).ToList();

                // Only element [1] (the first scored trace) decides which panel a shot lands in,
                // and only [1] is passed on to the tiles.
                var overallHitsProbe = (from n in overallHits
                                   where n[1].Result != -1 && n[1].IsMatch == false
                                   select n).ToList();

                var overallHitsMatch = (from n in overallHits
                                        where n[1].Result != -1 && n[1].IsMatch == true
                                        select n).ToList();

                // actualShotNr is the 1-based position of the current shot within this panel.
                // Comparing it with overAllShots detects the last shot, so the final, possibly
                // short, series and the total tile are still emitted.
                int actualSerieLiveData = 1;
                int actualShotNr = 1;
                int overAllShots = overallHitsProbe.Count;

                // hitsPerSerie collects the current run of shots. overAllHits keeps every shot of
                // the panel for the total tile.
                var hitsPerSerie = new List<ElementTrace>();
                var overAllHits = new List<ElementTrace>();
                foreach (var live in overallHitsProbe)
                {
                    hitsPerSerie.Add(live[1]);
                    overAllHits.Add(live[1]);
                    // A tile is emitted when the run reaches ten shots or at the panel's last
                    // shot. Example with 23 probe shots: tiles are emitted at shots 10, 20 and 23.
                    // The third holds 3 shots, with StartShotNr = 23 - (3 - 1) = 21.
                    if (hitsPerSerie.Count % 10 == 0 || actualShotNr == overAllShots)
                    {
                        // Erstelle ImageElement
                        var hitImageControl = new HitImageControl()
                        {
                            Name = "Serie" + String.Format("{0:D2}", actualSerieLiveData),
                            Width = 200,
                            Height = 250,
                            ActualShotNr = actualShotNr,
                            StartShotNr = (actualShotNr - (hitsPerSerie.Count - 1)),
                            TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType,
                            Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber,
                            Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig,
                            Serie = hitsPerSerie,
                            Titel = { Content = (String.Format("- {0:D2} -", actualSerieLiveData)) }
                        };

                        // Update runs after every property is set, so the tile draws with the
                        // final Serie and target settings.
                        hitImageControl.Update();
                        this.HitImagesProbe.Children.Add(hitImageControl);
                        // A new list is assigned rather than clearing the old one, so the list
                        // already handed to the tile as Serie is left untouched.
                        hitsPerSerie = new List<ElementTrace>();
                        actualSerieLiveData++;

                        // Nested in the emit branch and checked after the series tile is added, so
                        // the total tile always comes last in the panel.
                        if (actualShotNr == overAllShots)
                        {
                            // Erstelle Gesamte Probe
                            hitImageControl = new HitImageControl()
                            {
                                Name = "GesamtProbe",
                                Width = 200,
                                Height = 250,
                                ActualShotNr = actualShotNr,
                                StartShotNr = 1,
                                TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType,
                                Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber,
                                Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig,
                                Serie = overAllHits,
                                Titel = { Content = (String.Format("- " + langProvider.GetText("Text216") + " -")) }
                            };

                            hitImageControl.Update();
                            this.HitImagesProbe.Children.Add(hitImageControl);
                        }
                    }

                    actualShotNr++;
                }

                // The counters and lists are reset so the match panel numbers its series and shots
                // from 1 again, independent of the probe panel.
                actualSerieLiveData = 1;
                actualShotNr = 1;
                overAllShots = overallHitsMatch.Count;

                hitsPerSerie = new List<ElementTrace>();
                overAllHits = new List<ElementTrace>();
                foreach (var live in overallHitsMatch)
                {
                    hitsPerSerie.Add(live[1]);
                    overAllHits.Add(live[1]);
                    if (hitsPerSerie.Count % 10 == 0 || actualShotNr == overAllShots)
                    {
                        // Erstelle ImageElement
                        var hitImageControl = new HitImageControl()
                        {
                            Name = "MatchSerie" + String.Format("{0:D2}", actualSerieLiveData),
                            Width = 200,
                            Height = 250,
                            ActualShotNr = actualShotNr,
                            StartShotNr = (actualShotNr - (hitsPerSerie.Count - 1)),
                            TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType,
                            Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber,
                            Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig,
                            Serie = hitsPerSerie
                        };

                        // The title is set after construction here, while the probe loop sets it
                        // in the initializer. Both give the same "- NN -" text.
                        hitImageControl.Titel.Content = String.Format("- {0:D2} -", actualSerieLiveData);

                        hitImageControl.Update();
                        this.HitImagesMatch.Children.Add(hitImageControl);
                        hitsPerSerie = new List<ElementTrace>();
                        actualSerieLiveData++;

                        if (actualShotNr == overAllShots)
                        {
                            // Erstelle Gesamte Wertung
                            hitImageControl = new HitImageControl()
                            {
                                Name = "GesamtMatch",
                                Width = 200,
                                Height = 250,
                                ActualShotNr = actualShotNr,
                                StartShotNr = 1,
                                TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType,
                                Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber,
                                Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig,
                                Serie = overAllHits
                            };

                            // The total tile's title uses the same localized text in both panels.
                            hitImageControl.Titel.Content = String.Format("- " + langProvider.GetText("Text216") + " -");

                            hitImageControl.Update();
                            this.HitImagesMatch.Children.Add(hitImageControl);
                        }
                    }

                    actualShotNr++;
                }

                // Wertung is made visible only when match tiles exist. If there are shots but none
                // are matches, its visibility is left as it was.
                if(this.HitImagesMatch.Children.Count > 0)
                {
                    this.Wertung.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Placeholder tile with no Serie and no shot numbers, so it shows only the current
                // target type, caliber and configuration.
                var hitImageControl = new HitImageControl()
                {
                    Width = 200,
                    Height = 250,
                    TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType,
                    Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber,
                    Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig
                };

                // The placeholder always carries the first-series title "- 01 -".
                hitImageControl.Titel.Content = String.Format("- 01 -");

                hitImageControl.Update();
                this.HitImagesProbe.Children.Add(hitImageControl);

                // Hiding the Wertung label matches the empty match panel in this case.
                this.Wertung.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Public refresh. It simply rebuilds both panels through InitControl.
        /// </summary>
        public void Update()
        {
            InitControl();
        }

        /// <summary>
        /// Prints whatever is inside the scroll pane.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            // Hintergrundfarbe auf Weiss setzen, ansonsten erkennt man die Scheiben bei grauem Hintergrund in  Schwarz/Weiss Druck schlecht
            this.Background = Brushes.White;
            // The pane is scrolled to the top before the dialog opens, so the content starts at
            // its top when handed to PrintVisual.
            this.ScrollPane.ScrollToTop();
            // ShowDialog returns a nullable bool, so printing happens only on an explicit true.
            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual(this.ScrollPane.Content as Visual, "Print Button");
            }

        }
    }
}
