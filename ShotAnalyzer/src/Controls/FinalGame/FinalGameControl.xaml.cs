using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.FinalGame
{
    /// <summary>
    /// Das Final: eine Scheibe je Stand aus FinalGameProvider.ActualConfig.RangeDatas. Probeschüsse
    /// zählen nicht; in der Wertung werden die Schüsse in die Serien der Stände gezählt, die Stände
    /// nach ihrem Gesamtergebnis gereiht.
    /// </summary>
    public partial class FinalGameControl : UserControl
    {
        private bool mIsMatch;
        private LanguageProvider mLanguageProvider;

        public FinalGameControl()
        {
            InitializeComponent();
            mLanguageProvider = ProviderFactory.Instance.LanguageProvider;
            BtnProbe.Content = mLanguageProvider.GetText("Text241");
            BtnMatch.Content = mLanguageProvider.GetText("Text242");
            // Das Hauptfenster liest die Stände schon beim Start einer Aufnahme
            if (!ProviderFactory.Instance.FinalGameProvider.Load())
                ProviderFactory.Instance.FinalGameProvider.ActualConfig = new FinalGameConfig();
        }

        private FinalGameConfig Config
        {
            get { return ProviderFactory.Instance.FinalGameProvider.ActualConfig; }
        }

        /// <summary>
        /// Liest die Finalkonfiguration (FinalGame.cfg) und legt für jeden Stand Name, Scheibe und
        /// Ergebnis an.
        /// </summary>
        public void InitControl()
        {
            if (Config == null && !ProviderFactory.Instance.FinalGameProvider.Load())
                ProviderFactory.Instance.FinalGameProvider.ActualConfig = new FinalGameConfig();

            Titel.Content = Config.Disziplin != null ? Config.Disziplin.Name : string.Empty;
            Phase.Content = string.Empty;
            mIsMatch = false;
            RangesGrid.Children.Clear();
            foreach (var range in Config.RangeDatas)
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var name = new Label { Content = string.IsNullOrEmpty(range.Name) ? range.FinalRangeNbr : range.Name, HorizontalAlignment = HorizontalAlignment.Center };
                var target = new TargetControl
                {
                    TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType,
                    Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber,
                    Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig,
                    IsOnlyTarget = true,
                    UseShotNumber = true,
                    ManuelProbeSign = true,
                    IsProbe = true
                };
                var result = new Label { HorizontalAlignment = HorizontalAlignment.Center, FontWeight = FontWeights.Bold };
                Grid.SetRow(target, 1);
                Grid.SetRow(result, 2);
                grid.Children.Add(name);
                grid.Children.Add(target);
                grid.Children.Add(result);
                RangesGrid.Children.Add(grid);

                range.Grid = grid;
                range.Target = target;
                range.ResultLabel = result;
                range.CanShotReceive = true;
                range.Total = 0;
                range.LastResult = 0;
                range.IndexOfSerie = 0;
                range.SighterShots.Clear();
                range.MatchShots.Clear();
                foreach (var serie in range.Serials)
                {
                    serie.Count = 0;
                    serie.Total = 0;
                }
            }
        }

        /// <summary>
        /// Ein Schuss vom Stand rangeNbr (Bahn, bei Meyton die IP, am Rechner der Dateiname).
        /// </summary>
        public void AddShot(string rangeNbr, ElementTrace shot)
        {
            if (Config == null || !Config.IsStarted || shot == null)
                return;
            var range = Config.RangeDatas.FirstOrDefault(n => n.FinalRangeNbr == rangeNbr || n.RangeNbr == rangeNbr);
            if (range == null || !range.CanShotReceive)
                return;

            var value = shot.AnlagenShot != null ? shot.AnlagenShot.Result : shot.Result;
            range.LastResult = value;
            List<ElementTrace> shown;
            if (!mIsMatch)
            {
                range.SighterShots.Add(shot);
                shown = range.SighterShots;
            }
            else
            {
                // Eine volle Serie schließt ab, der Schuss zählt in die nächste
                var serie = range.Serials[range.IndexOfSerie];
                if (serie.Count >= serie.MaxShotCount && range.IndexOfSerie < range.Serials.Count - 1)
                {
                    range.IndexOfSerie++;
                    serie = range.Serials[range.IndexOfSerie];
                }
                serie.Count++;
                serie.Total = System.Math.Round(serie.Total + value, 1);
                range.MatchShots.Add(shot);
                range.ShotNumber = range.MatchShots.Count;
                range.Total = System.Math.Round(range.Total + value, 1);
                shown = range.MatchShots.Skip(range.MatchShots.Count - serie.Count).ToList();
                SetPositions();
            }

            var target = range.Target as TargetControl;
            if (target != null)
            {
                var shots = new Dictionary<int, List<ElementTrace>>();
                var nbr = 1;
                foreach (var item in shown)
                    shots.Add(nbr++, new List<ElementTrace> { item });
                target.StartShotNumber = 1;
                target.ActualShotNumber = shots.Count;
                target.ShotElemente = shots;
            }
            ShowResult(range);
        }

        /// <summary>
        /// Platz nach dem Gesamtergebnis, gleiche Ergebnisse teilen den Platz.
        /// </summary>
        private void SetPositions()
        {
            foreach (var range in Config.RangeDatas)
            {
                range.Position = Config.RangeDatas.Count(n => n.Total > range.Total) + 1;
                ShowResult(range);
            }
        }

        private void ShowResult(RangeData range)
        {
            var label = range.ResultLabel as Label;
            if (label == null)
                return;
            label.Content = mIsMatch
                ? $"{range.LastResult:0.0}   {mLanguageProvider.GetText("Text216")} {range.Total:0.0}   ({range.Position}.)"
                : $"{range.LastResult:0.0}";
        }

        /// <summary>
        /// Die Probe beginnt: die Stände nehmen Schüsse an.
        /// </summary>
        private void BtnProbe_OnClick(object sender, RoutedEventArgs e)
        {
            InitControl();
            Config.IsStarted = true;
            Phase.Content = mLanguageProvider.GetText("Text241");
        }

        /// <summary>
        /// Die Wertung beginnt: ab jetzt zählen die Schüsse.
        /// </summary>
        private void BtnMatch_OnClick(object sender, RoutedEventArgs e)
        {
            if (Config == null || !Config.IsStarted)
                BtnProbe_OnClick(sender, e);
            mIsMatch = true;
            Phase.Content = mLanguageProvider.GetText("Text242");
            SetPositions();
        }

        /// <summary>
        /// Das Final endet, die Stände nehmen keine Schüsse mehr an.
        /// </summary>
        public void Stop()
        {
            if (Config == null)
                return;
            Config.IsStarted = false;
            foreach (var range in Config.RangeDatas)
                range.CanShotReceive = false;
        }
    }
}
