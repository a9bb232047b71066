using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ShotAnalyzer.BE
{
    /// <summary>
    /// Konfiguration
    /// </summary>
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// Die Versionsnr wurde in dieser Version hinzugefügt
        /// Da die Felder einer XML Datei in der Reihenfolge des Programm Codes eingelesen werden
        /// </summary>
        public static int Version103 = 103;
        /// <summary>
        /// Each VersionNNN marks the first saved settings version that carries the fields
        /// ExtendProperties fills for it; a file with a lower Version gets those fields reset to
        /// defaults on upgrade.
        /// </summary>
        public static int Version104 = 104;
        public static int Version105 = 105;
        public static int Version106 = 106;
        public static int Version107 = 107;
        public static int Version108 = 108;
        public static int Version109 = 109;
        public static int Version110 = 110;
        public static int Version111 = 111;
        public static int Version112 = 112;
        public static int Version113 = 113;
        public static int Version114 = 114;
        public static int Version115 = 115;
        public static int Version116 = 116;
        public static int Version117 = 117;

        /// <summary>
        /// JetztMomentane Versionsnummer
        /// </summary>
        public static int ActualVersion = 118;

        #region Konfigurations-Variablen
        /// <summary>
        /// Versionsnummer
        /// </summary>
        public int Version { get; set; }

        #region Allgemein
        /// <summary>
        /// Automatisch Nachgestellte Schüsse Anzeigen
        /// </summary>
        public bool AllgemeinAutoReplay { get; set; }
        /// <summary>
        /// Trefferkreis auf dem Aufsichtsbild einzeichnen
        /// </summary>
        public bool AllgemeinTrefferKreis { get; set; }
        /// <summary>
        /// Streuschüsse nicht in Wertung einbeziehen
        /// </summary>
        public bool AllgemeinNoElridex { get; set; }
        #endregion

        #region Phasen-Anzeige
        public bool Phase1Gerade { get; set; }
        public bool Phase1Speed { get; set; }
        public bool Phase1Winkel { get; set; }
        public bool Phase1Pendelwert { get; set; }

        public bool Phase2Area { get; set; }
        public bool Phase2Area200 { get; set; }
        public bool Phase2Speed { get; set; }
        public bool Phase2SD { get; set; }
        public bool Phase2DeepPoint { get; set; }
        public bool Phase2DW { get; set; }

        public bool Phase3Area { get; set; }
        public bool Phase3SD { get; set; }
        #endregion

        #region Trefferanalyse
        /// <summary>
        /// Diopter anzeigen
        /// </summary>
        public bool Diopter { get; set; }
        /// <summary>
        /// 20er Trefferring anzeigen
        /// </summary>
        public bool Klick20er { get; set; }
        /// <summary>
        /// 15er Trefferringe anzeigen
        /// </summary>
        public bool Klick15er { get; set; }
        /// <summary>
        /// 10er Trefferringe anzeigen
        /// </summary>
        public bool Klick10er { get; set; }
        /// <summary>
        /// Rhytmus Treffer Intervalle pro Schuss
        /// </summary>
        public bool ProSchuss { get; set; }
        /// <summary>
        /// Rhythmus Treffer Intervalle pro Trefferbild
        /// </summary>
        public bool ProTrefferbild { get; set; }
        /// <summary>
        /// Momentaner Rhythmus des Treffers
        /// </summary>
        public bool MomentanSchuss { get; set; }
        /// <summary>
        /// Trefferfarbe
        /// </summary>
        public bool Trefferfarbe { get; set; }
        /// <summary>
        /// Kleinster Kreis
        /// </summary>
        public bool KleinsterKreis { get; set; }
        /// <summary>
        /// Kleinste Fläsche
        /// </summary>
        public bool KleinsteFlaesche { get; set; }
        /// <summary>
        /// Soll der Rhytmus im Schussbyschuss Fenster angezeigt werden
        /// </summary>
        public bool ShotRhytmusColumn { get; set; }
        /// <summary>
        /// Gutes und Schlechtes hervorheben
        /// </summary>
        public bool HighLightGoodAndBadValues { get; set; }
        public bool Trefferanzeige { get; set; }
        #endregion

        /// <summary>
        /// Typ der Zielscheibe
        /// </summary>
        public Enums.Target TargetTyp { get; set; }

        /// <summary>
        /// Verzeichnis für ESA Dateien
        /// </summary>
        public string ESADirectory { get; set; }
        /// <summary>
        /// Lane Nummer für ESA Verzeichnis
        /// </summary>
        public int ESALine { get; set; }

        /// <summary>
        /// Verzeichnis für Disag Dateien
        /// </summary>
        public string DisagDirectory { get; set; }
        /// <summary>
        /// Lane Nummer für Disag Verzeichnis
        /// </summary>
        public int DisagLine { get; set; }

        /// <summary>
        /// Für Meyton
        /// </summary>
        public string NetworkDeviceName { get; set; }
        /// <summary>
        /// Für Meyton
        /// </summary>
        public string MeytonIP { get; set; }

        /// <summary>
        /// Für FT
        /// </summary>
        public string FTNetworkDeviceName { get; set; }
        /// <summary>
        /// Für FT
        /// </summary>
        public string FTIP { get; set; }

        public bool BravorioPerBravorioData { get; set; }
        public bool BravorioPerBravorioAPI { get; set; }
        public int BravorioLine { get; set; }
        public bool BravorioHasServer { get; set; }
        public string BravorioServerIP { get; set; }
        public bool BravorioHasControlUnit { get; set; }
        /// <summary>
        /// F+R Unterschiede bei der y Wertung korrigieren
        /// </summary>
        public double BravorioYCorrectur { get; set; }

        /// <summary>
        /// In der Einstellung soll die IP etc. nicht angezeigt werden
        /// </summary>
        public bool keineAnlage { get; set; }
        /// <summary>
        /// Für die Einstellung
        /// </summary>
        public bool FennozoAnlage { get; set; }
        /// <summary>
        /// Für die Einstellung
        /// </summary>
        public bool MeytonAnlage { get; set; }
        /// <summary>
        /// Für die Einstellung
        /// </summary>
        public bool DisagAnlage { get; set; }
        /// <summary>
        /// Für die Einstellung
        /// </summary>
        public bool BravorioAnlage { get; set; }

        /// <summary>
        /// IP der Netzwerkkarte
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// SubnetMask der Netzwerkkarte
        /// </summary>
        public string SubnetMask{ get; set; }

        /// <summary>
        /// Für Positionsdaten
        /// </summary>
        public bool IsMeytonDefault { get; set; }
        /// <summary>
        /// Für Positionsdaten 
        /// </summary>
        public bool IsESADefault { get; set; }
        public bool IsDisagDefault { get; set; }
        public bool IsBravorioDefault { get; set; }

        /// <summary>
        /// Wird die Anlage nur per GALVATRA gesteuert
        /// </summary>
        public bool WithoutElectronicMachine { get; set; }
        /// <summary>
        /// Einstellung im Tuner
        /// </summary>
        public bool IsOnlyShot { get; set; }

        /// <summary>
        /// Zeige Serien und Messerten auch von Streuschüssen
        /// Wenn wenig Schuss dabei sind kann es durch die anderen Schüsse zu verfälschten Ergebnissen führen
        /// </summary>
        public bool WithElridex { get; set; }
        /// <summary>
        /// Keine Linien zeichnen
        /// </summary>
        public bool NoLines { get; set; }
        /// <summary>
        /// Keine Schusslöcher zeichnen
        /// </summary>
        public bool NoShot { get; set; }
        /// <summary>
        /// Grüne Linien ausblenden
        /// </summary>
        public bool NoGreenLines { get; set; }
        /// <summary>
        /// Rote Linien ausblenden
        /// </summary>
        public bool NoRedLines { get; set; }
        /// <summary>
        /// Graue Linien ausblenden
        /// </summary>
        public bool NoGrayLines { get; set; }
        /// <summary>
        /// Braune Linien ausblenden
        /// </summary>
        public bool NoBrownLines { get; set; }
        /// <summary>
        /// Gelbe Linien ausblenden
        /// </summary>
        public bool NoYellowLines { get; set; }
        /// <summary>
        /// Blaue Linien ausblenden
        /// </summary>
        public bool NoBlueLines { get; set; }
        /// <summary>
        /// Hellgrüne Linien ausblenden
        /// </summary>
        public bool NoLightGreenLines { get; set; }

        /// <summary>
        /// Anzeige von Schussphasendiagramme soll Anzeige der Trefferlage nur auf Schusspunkte machen
        /// </summary>
        public bool ViewDiffOnlyShot { get; set; }

        /// <summary>
        /// Standardwerte laden und verwerfen
        /// </summary>
        public void SetDefault()
        {
            // Stamping the current version means ExtendProperties leaves freshly defaulted
            // settings untouched.
            Version = ActualVersion;

            MomentanSchuss = true;
            Trefferfarbe = true;
            AllgemeinAutoReplay = false;
            Diopter = true;
            Klick10er = false;
            Klick20er = true;
            ESADirectory = string.Empty;
            ESALine = 0;
            AllgemeinTrefferKreis = true;
            ProSchuss = true;
            ProTrefferbild = false;
            DisagDirectory = string.Empty;
            DisagLine = 0;
            BravorioLine = 0;
            BravorioHasServer = false;
            // Loopback is only a placeholder until the user enters a server address; BravorioHasServer
            // starts false, so the address is not in use yet.
            BravorioServerIP = "127.0.0.1";
            IsMeytonDefault = true;
            IsDisagDefault = false;
            IsESADefault = false;
            IsBravorioDefault = false;
            WithoutElectronicMachine = false;
            IsOnlyShot = false;

            Phase1Gerade = true;
            Phase1Speed = false;
            Phase1Winkel = false;
            Phase1Pendelwert = false;

            Phase2Area = true;
            Phase2Area200 = false;
            Phase2SD = false;
            Phase2Speed = false;
            Phase2DeepPoint = true;
            Phase2DW = false;

            Phase3Area = true;
            Phase3SD = false;

            Trefferanzeige = true;

            ReplayDelay = 1;

            ShotRhytmusColumn = true;

            // Number of samples searched for the deepest value; the property comment asks for at
            // least 2.
            DeepPointBeforeShot = 4;
            // SecondsAfterShotMax must stay at or above SecondsAfterShotMin (1000 against 300
            // here).
            SecondsAfterShotMax = 1000;
            SecondsAfterShotMin = 300;
            SecondsBeforeShot = 1;
            MillisecondsBeforeShot = 200;

            LastShotLineColor = System.Drawing.Color.Gray;
            BaseBeforShotLineColor = System.Drawing.Color.FromArgb(255, 0, 255, 0);
            BaseAfterShotLineColor = System.Drawing.Color.FromArgb(255, 255, 0, 0);
            Phase1GeradeColor = System.Drawing.Color.FromArgb(255,80,214,255);
            DeepPointColor = System.Drawing.Color.BlueViolet;
            DeepPointLineColor = System.Drawing.Color.FromArgb(255, 0, 255, 0);
            SecondsBeforShotColor = System.Drawing.Color.Yellow;
            MillisecondsBeforShotColor = System.Drawing.Color.Blue;
            SecondsAfterShotColor = System.Drawing.Color.Orange;

            Language = "German";

            ViewDiffOnlyShot = true;

            HighLightGoodAndBadValues = true;

            // Saved as a plain int; the same value is restored for files older than Version106.
            LineThickness = 100;

            PrintSerienAndMesswerte = true;
            PrintStatistik = true;

            // Lists start empty rather than null so callers can add and enumerate without null
            // checks.
            MeytonIps = new List<string>();
            BravorioLaneNbrs = new List<string>();
            ESALaneNbrs = new List<LaneConfig>();
            DisagLaneNbrs = new List<LaneConfig>();

            BravorioPerBravorioData = true;
            BravorioPerBravorioAPI = false;
            BravorioHasControlUnit = true;

            Diary = new DiaryConfig();

            BravorioYCorrectur = 0;

            // New settings print the diary, while files upgraded from before Version113 get
            // PrintDiary false, so the two paths deliberately disagree.
            PrintDiary = true;

            GALVATRACompetitionSet = false;
            // Kept as a string so it can be edited and saved as typed; it is not checked to be a
            // number here.
            GALVATRACompetitionPort = "11000";

            Debug = false;

            GenerateSound = false;
            // Restored for files older than Version115; GenerateSound itself is not touched by the
            // upgrade.
            FrequenceStep = 200;

            RubyScripts = new List<RubyChartScript>();
            RubyAutoRunScripts = new List<RubyScript>();
            FTIps = new List<string>();
        }

        /// <summary>
        /// Erweitert die vorhandenen Properties auf die Werte der aktuellen Version
        /// </summary>
        public void ExtendProperties()
        {
            // The blocks run in ascending order and each one only fills fields added in its
            // version, so a file several versions old runs every later block. A new version needs
            // a new constant, a new block placed before the final one, and a bump of
            // ActualVersion.
            if (Version < Version103)
            {
                BaseBeforShotLineColor = System.Drawing.Color.FromArgb(255, 0, 255, 0);
                BaseAfterShotLineColor = System.Drawing.Color.FromArgb(255, 255, 0, 0);
                Phase1GeradeColor = System.Drawing.Color.FromArgb(255, 80, 214, 255);
                DeepPointColor = System.Drawing.Color.BlueViolet;
                DeepPointLineColor = System.Drawing.Color.FromArgb(255, 0, 255, 0);
                SecondsBeforShotColor = System.Drawing.Color.Yellow;
                MillisecondsBeforShotColor = System.Drawing.Color.Blue;
                SecondsAfterShotColor = System.Drawing.Color.Orange;
            }
            if (Version < Version105)
            {
                LastShotLineColor = System.Drawing.Color.Gray;
                Language = "German";
                ViewDiffOnlyShot = true;
            }
            if (Version < Version106)
            {
                LineThickness = 100;
            }
            if (Version < Version107)
            {
                PrintSerienAndMesswerte = true;
                PrintStatistik = true;
            }
            if (Version < Version108)
            {
                // The single MeytonIP from older files becomes the first list entry, trimmed; an
                // empty address leaves the list empty.
                MeytonIps = new List<string>();
                if (!String.IsNullOrEmpty(MeytonIP))
                    MeytonIps.Add(MeytonIP.Trim());
            }
            if (Version < Version109)
            {
                BravorioLaneNbrs = new List<string>();
                // An int always formats to a non-empty string, so the old BravorioLine, even 0, always
                // becomes one list entry.
                if (!String.IsNullOrEmpty(BravorioLine.ToString(CultureInfo.InvariantCulture)))
                    BravorioLaneNbrs.Add(BravorioLine.ToString(CultureInfo.InvariantCulture));
            }
            if (Version < Version110)
            {
                ESALaneNbrs = new List<LaneConfig>();
                if (!String.IsNullOrEmpty(ESADirectory))
                {
                    // The migrated ESA directory keeps the old ESA lane number.
                    var lane = new LaneConfig();
                    lane.LaneNbr = ESALine;
                    lane.LaneDetail = ESADirectory;
                    ESALaneNbrs.Add(lane);
                }
                DisagLaneNbrs = new List<LaneConfig>();
                if (!String.IsNullOrEmpty(DisagDirectory))
                {
                    var lane = new LaneConfig();
                    lane.LaneNbr = DisagLine;
                    lane.LaneDetail = DisagDirectory;
                    // Disag lanes keep their old lane number and are listed without the path, so
                    // ToString shows only the number.
                    lane.WithoutPath = true;
                    DisagLaneNbrs.Add(lane);
                }
            }
            if (Version < Version111)
            {
                BravorioPerBravorioData = true;
                BravorioPerBravorioAPI = false;
                BravorioHasControlUnit = true;
            }
            if (Version < Version112)
            {
                // Any diary settings stored by earlier versions are replaced by a new DiaryConfig.
                Diary = new DiaryConfig();
            }
            if (Version < Version113)
            {
                BravorioYCorrectur = 0;
                PrintDiary = false;
            }
            if (Version < Version114)
            {
                GALVATRACompetitionSet = false;
                GALVATRACompetitionPort = "11000";
                Debug = false;
            }
            if (Version < Version115)
            {
                FrequenceStep = 200;
            }
            if (Version < Version116)
            {
                RubyScripts = new List<RubyChartScript>();
            }
            if (Version < Version117)
            {
                RubyAutoRunScripts = new List<RubyScript>();
            }
            // Compares with ActualVersion rather than a constant, so this block must become a
            // VersionNNN check once ActualVersion is raised, or FTIps would be wiped again on
            // every later upgrade.
            if (Version < ActualVersion)
            {
                FTIps = new List<string>();
            }
        }

        /// <summary>
        /// Konturfarbe Vergleich Kontur beim Anschauen Schusswerte eines Schusses
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color BaseBeforShotLineColor { get; set; }

        /// <summary>
        /// Color is not written by XmlSerializer, so each colour is stored as an ARGB int under the
        /// old element name; renaming this element would make existing files fall back to black
        /// (ARGB 0).
        /// </summary>
        [XmlElement("BaseBeforShotLineColor")]
        public int BaseBeforShotLineColorAsArgb
        {
            get
            {
                return BaseBeforShotLineColor.ToArgb();
            }
            set
            {
                // FromArgb(int) keeps the alpha byte, so transparency survives a save and reload.
                BaseBeforShotLineColor = System.Drawing.Color.FromArgb(value);
            }
        }

        /// <summary>
        /// Konturfarbe Basis Kontur beim Einzel Schuss
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color BaseAfterShotLineColor { get; set; }

        [XmlElement("BaseAfterShotLineColor")]
        public int BaseAfterShotLineColorAsArgb
        {
            get
            {
                return BaseAfterShotLineColor.ToArgb();
            }
            set
            {
                BaseAfterShotLineColor = System.Drawing.Color.FromArgb(value);
            }
        }

        /// <summary>
        /// Konturfarbe Kontur Vorletzter Schuss
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color LastShotLineColor { get; set; }

        [XmlElement("LastShotLineColor")]
        public int LastShotLineColorAsArgb
        {
            get
            {
                return LastShotLineColor.ToArgb();
            }
            set
            {
                LastShotLineColor = System.Drawing.Color.FromArgb(value);
            }
        }

        /// <summary>
        /// Konturfarbe Tiefenkontur
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color DeepPointLineColor { get; set; }

        /// <summary>
        /// Only the element name is read from files, so the doubled word in the property name is
        /// harmless; changing the attribute name would break old files.
        /// </summary>
        [XmlElement("DeepPointLineColor")]
        public int DeepPointLineColorColorAsArgb
        {
            get
            {
                return DeepPointLineColor.ToArgb();
            }
            set
            {
                DeepPointLineColor = System.Drawing.Color.FromArgb(value);
            }
        }

        /// <summary>
        /// Hintergrundfarbe Tiefenkontur
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color DeepPointColor { get; set; }

        [XmlElement("DeepPointColor")]
        public int DeepPointColorAsArgb
        {
            get
            {
                return DeepPointColor.ToArgb();
            }
            set
            {
                DeepPointColor = System.Drawing.Color.FromArgb(value);
            }
        }

        /// <summary>
        /// Phase 1 Farbe
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color Phase1GeradeColor { get; set; }

        [XmlElement("Phase1GeradeColor")]
        public int Phase1GeradeColorAsArgb
        {
            get
            {
                return Phase1GeradeColor.ToArgb();
            }
            set
            {
                Phase1GeradeColor = System.Drawing.Color.FromArgb(value);
            }
        }
        /// <summary>
        /// Sekunden vor Schuss Farbe
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color SecondsBeforShotColor { get; set; }

        [XmlElement("SecondsBeforShotColor")]
        public int SecondsBeforShotColorAsArgb
        {
            get
            {
                return SecondsBeforShotColor.ToArgb();
            }
            set
            {
                SecondsBeforShotColor = System.Drawing.Color.FromArgb(value);
            }
        }
        /// <summary>
        /// Millisekunden vor Schuss Farbe
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color MillisecondsBeforShotColor { get; set; }

        [XmlElement("MillisecondsBeforShotColor")]
        public int MillisecondsBeforShotColorAsArgb
        {
            get
            {
                return MillisecondsBeforShotColor.ToArgb();
            }
            set
            {
                MillisecondsBeforShotColor = System.Drawing.Color.FromArgb(value);
            }
        }
        /// <summary>
        /// Sekunden nach Schuss Farbe
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color SecondsAfterShotColor { get; set; }

        [XmlElement("SecondsAfterShotColor")]
        public int SecondsAfterShotColorAsArgb
        {
            get
            {
                return SecondsAfterShotColor.ToArgb();
            }
            set
            {
                SecondsAfterShotColor = System.Drawing.Color.FromArgb(value);
            }
        }


        /// <summary>
        /// Pauzenzeit zwischen den Schüssen bei der Schusswiedergabe
        /// </summary>
        public int ReplayDelay { get; set; }

        /// <summary>
        /// Anzahl der Messwerte zur Ermittlung des tiefsten Wertes, Minimum 2
        /// </summary>
        public int DeepPointBeforeShot { get; set; }
        /// <summary>
        /// Sekunden vor dem Schuss
        /// </summary>
        public int SecondsBeforeShot { get; set; }
        /// <summary>
        /// This value is neither defaulted nor upgraded and stays 0 unless a saved file sets it.
        /// </summary>
        public int TiefsterWertBeforeShot { get; set; }
        /// <summary>
        /// Millisekunden vor dem Schuss
        /// </summary>
        public int MillisecondsBeforeShot { get; set; }
        /// <summary>
        /// Millisekunden nach dem Schuss (Minimum)
        /// </summary>
        public int SecondsAfterShotMin { get; set; }
        /// <summary>
        /// Millisekunden nach dem Schuss (Maximum)
        /// </summary>
        public int SecondsAfterShotMax { get; set; }

        /// <summary>
        /// Dicke der Kontur im Trefferbild
        /// </summary>
        public int LineThickness { get; set; }

        /// <summary>
        /// Anzeige von Serien etc. unterscheiden, wenn Schussabstände groß sind
        /// </summary>
        public int TimeDiff { get; set; }

        /// <summary>
        /// Sprache der Anwendung
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Logbuch
        /// </summary>
        public DiaryConfig Diary { get; set; }

        /// <summary>
        /// Drucke Serien und Messerten aus
        /// </summary>
        public bool PrintSerienAndMesswerte { get; set; }
        /// <summary>
        /// Drucke Statistik
        /// </summary>
        public bool PrintStatistik { get; set; }
        /// <summary>
        /// Logbuch drucken
        /// </summary>
        public bool PrintDiary { get; set; }

        /// <summary>
        /// IP der oder den Anlagen die für das Meyton System zur Verfügung steht
        /// </summary>
        public List<string> MeytonIps { set; get; }

        public List<string> FTIps { set; get; }
        public List<string> BravorioLaneNbrs { set; get; }
        public List<LaneConfig> ESALaneNbrs { set; get; }
        public List<LaneConfig> DisagLaneNbrs { set; get; }

        /// <summary>
        /// Soundausgabe nach jedem Schuss mit unter scheidlichen Tonhöhen für verschiedene Ringe etc.
        /// </summary>
        public bool GenerateSound { get; set; }
        /// <summary>
        /// Step size only; it gets the same default, 200, for new settings and for files older than
        /// Version115.
        /// </summary>
        public int FrequenceStep { get; set; }
        /// <summary>
        /// Ausgabe von selbsterstellen oder installierten Ruby Scripts
        /// </summary>
        public List<RubyChartScript> RubyScripts { get; set; }
        /// <summary>
        /// Ausführung von Ruby Scripts nach jedem Schuss
        /// </summary>
        public List<RubyScript> RubyAutoRunScripts { get; set; }

        /// <summary>
        /// Schussergebnisse werden im GALVATRACompetition.exe dargestellt
        /// </summary>
        public bool GALVATRACompetitionSet { get; set; }
        /// <summary>
        /// Port der Server Wertung
        /// </summary>
        public string GALVATRACompetitionPort { get; set; }
        /// <summary>
        /// Server der Wertung
        /// </summary>
        public string GALVATRACompetitionServer{ get; set; }
        /// <summary>
        /// Standnummer in Wettkampf Wertung
        /// </summary>
        public string GALVATRACompetitionLaneNbr { get; set; }

        public bool Debug { get; set; }

        #endregion
    }

    [Serializable]
    public class LaneConfig
    {
        /// <summary>
        /// Lane entry for ESA and Disag; LaneDetail holds the directory, and for migrated Disag
        /// entries it is still kept even though display hides it.
        /// </summary>
        public int LaneNbr { get; set; }

        public string LaneDetail { get; set; }

        public bool WithoutPath { get; set; }

        public override string ToString()
        {
            var detail = LaneDetail;
            // Long paths are cut to 40 characters plus "..." for list display; LaneDetail may be
            // null.
            if (detail != null && detail.Length> 40)
            {
                detail = detail.Substring(0, 40) + "...";
            }
            if (!WithoutPath)
                return LaneNbr + "  " + detail;

            // Invariant culture keeps the lane number free of group separators.
            return LaneNbr.ToString(CultureInfo.InvariantCulture);
        }
    }
}
