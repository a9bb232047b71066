using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Neues Final: die Disziplin und je Stand der Schütze, die Anlage und die Bahn. Die Bahn ist
    /// die RangeNbr des Standes (bei Meyton die IP), denn mit ihr ordnen das Hauptfenster und
    /// FinalGameControl die Schüsse zu; ESA, Disag, MegaLink und BravorioClub liest AnlagenWorker
    /// über LaneConfig.LaneNbr.
    /// </summary>
    public partial class NewGameFinal : Window
    {
        private const string Meyton = "Meyton";
        private const string ESA = "ESA";
        private const string Disag = "Disag";
        private const string MegaLink = "MegaLink";
        private const string Bravorio = "Bravorio";
        private const string BravorioClub = "BravorioClub";

        public NewGameFinal()
        {
            InitializeComponent();
            SetLanguage();
            var final = ProviderFactory.Instance.FinalGameProvider.ActualConfig;
            foreach (var item in ProviderFactory.Instance.DisziplinProvider.GetAllDisziplinItems())
            {
                Disziplinen.Items.Add(item);
                if (final != null && final.Disziplin != null && final.Disziplin.Disziplin == item.Disziplin)
                {
                    Disziplinen.SelectedItem = item;
                }
            }
            // MainWindow vergleicht beim Start die Disziplin mit der Scheibe, sie ist nie leer
            if (Disziplinen.SelectedItem == null)
            {
                Disziplinen.SelectedIndex = 0;
            }
            if (final != null)
            {
                foreach (var range in final.RangeDatas)
                {
                    AddRange(range);
                }
            }
            Systems.ItemsSource = new[] { Meyton, ESA, Disag, MegaLink, Bravorio, BravorioClub };
            Systems.SelectedIndex = 0;
        }

        private void SetLanguage()
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            Title = languageProvider.GetText("Text408");
            DisziplinLabel.Content = languageProvider.GetText("Text45");
            ShooterLabel.Content = languageProvider.GetText("Text109");
            SystemLabel.Content = languageProvider.GetText("Text158");
            LaneLabel.Content = languageProvider.GetText("Text118");
            Add.Content = languageProvider.GetText("Text325");
            Remove.Content = languageProvider.GetText("Text77");
            NewGame.Content = languageProvider.GetText("Text92");
            Cancel.Content = languageProvider.GetText("Text20");
        }

        /// <summary>
        /// Die Bahnen der gewählten Anlage aus der Konfiguration, als RangeNbr geschrieben.
        /// </summary>
        private void Systems_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cfg = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            IEnumerable<string> lanes;
            switch ((string)Systems.SelectedItem)
            {
                case Meyton:
                    lanes = cfg.MeytonIps;
                    break;
                case Bravorio:
                    lanes = cfg.BravorioLaneNbrs;
                    break;
                case BravorioClub:
                    lanes = cfg.BravorioClubLaneNbrs;
                    break;
                default:
                    lanes = LaneConfigs((string)Systems.SelectedItem)?.Select(n => n.LaneNbr.ToString(CultureInfo.InvariantCulture));
                    break;
            }
            Lanes.Items.Clear();
            foreach (var lane in lanes ?? Enumerable.Empty<string>())
            {
                Lanes.Items.Add(lane);
            }
        }

        private static List<LaneConfig> LaneConfigs(string system)
        {
            var cfg = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            return system == ESA ? cfg.ESALaneNbrs : system == Disag ? cfg.DisagLaneNbrs : system == MegaLink ? cfg.MegaLinkLaneNbrs : null;
        }

        private void Add_OnClick(object sender, RoutedEventArgs e)
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            var lane = Lanes.SelectedItem as string;
            if (string.IsNullOrEmpty(lane))
            {
                MessageBox.Show(languageProvider.GetText("Text323"), languageProvider.GetText("Text182"));
                return;
            }
            var system = (string)Systems.SelectedItem;
            int laneNbr;
            int.TryParse(lane, NumberStyles.Integer, CultureInfo.InvariantCulture, out laneNbr);
            AddRange(new RangeData
            {
                Name = ShooterName.Text,
                RangeNbr = lane,
                IsMeyton = system == Meyton,
                IsESA = system == ESA,
                IsDisag = system == Disag,
                IsMegaLink = system == MegaLink,
                IsBravorio = system == Bravorio,
                IsBravorioClub = system == BravorioClub,
                // ESA, Disag und MegaLink lesen das Verzeichnis der Bahn aus ihrem Eintrag
                LaneConfig = LaneConfigs(system)?.FirstOrDefault(n => n.LaneNbr == laneNbr) ?? new LaneConfig { LaneNbr = laneNbr, LaneDetail = string.Empty }
            });
            ShooterName.Text = string.Empty;
        }

        private void AddRange(RangeData range)
        {
            var system = range.IsMeyton ? Meyton : range.IsESA ? ESA : range.IsDisag ? Disag : range.IsMegaLink ? MegaLink : range.IsBravorio ? Bravorio : range.IsBravorioClub ? BravorioClub : string.Empty;
            Ranges.Items.Add(new ListBoxItem { Content = range.RangeNbr + "  " + system + "  " + range.Name, Tag = range });
        }

        private void Remove_OnClick(object sender, RoutedEventArgs e)
        {
            if (Ranges.SelectedItem != null)
            {
                Ranges.Items.Remove(Ranges.SelectedItem);
            }
        }

        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            LanguageProvider languageProvider = ProviderFactory.Instance.LanguageProvider;
            if (Ranges.Items.Count == 0)
            {
                MessageBox.Show(languageProvider.GetText("Text323"), languageProvider.GetText("Text182"));
                return;
            }
            // Die übrigen Werte (Zeiten, Töne) der geladenen Konfiguration bleiben
            var provider = ProviderFactory.Instance.FinalGameProvider;
            if (provider.ActualConfig == null)
            {
                provider.ActualConfig = new FinalGameConfig();
            }
            provider.ActualConfig.Disziplin = (DisziplinItem)Disziplinen.SelectedItem;
            provider.ActualConfig.RangeDatas = Ranges.Items.Cast<ListBoxItem>().Select(n => (RangeData)n.Tag).ToList();
            provider.Save();
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
