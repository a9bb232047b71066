/*
 * Keeps all persisted application settings in one XML-serializable object: display and analysis
 * switches, chart colours, lane lists for each scoring system, serial ports, and competition and
 * database connection data. A new configuration is filled by SetDefault, which also stamps the
 * current version. A configuration read from an older file is brought forward by ExtendProperties.
 * It compares the stored Version with a ladder of version constants and assigns defaults only to
 * settings introduced after that version. Colours are kept as Color for code and written through
 * paired Int32 ARGB properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using GALVATRA.ShotAnalyzer.BE.Enums;
using ShotAnalyzer.BE.Ruby;

namespace GALVATRA.ShotAnalyzer.BE
{
    /// <summary>
    /// The root element has an empty namespace, so files read back must use an unqualified root
    /// element.
    /// </summary>
    [Serializable()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Configuration
    {
        /// <summary>
        /// ExtendProperties compares this stored schema number with the constants below. A file
        /// without a Version element deserializes it as 0, which is older than every step, so every
        /// migration block runs.
        /// </summary>
        public int Version { get; set; }
        public bool AllgemeinAutoReplay { get; set; }
        public bool AllgemeinTrefferKreis { get; set; }
        public bool AllgemeinNoElridex { get; set; }
        public bool Diopter { get; set; }
        public bool Klick20er { get; set; }
        public bool Klick15er { get; set; }
        public bool Klick10er { get; set; }
        public bool ProSchuss { get; set; }
        public bool ProTrefferbild { get; set; }
        public bool MomentanSchuss { get; set; }
        public bool Trefferfarbe { get; set; }
        public bool KleinsterKreis { get; set; }
        public bool KleinsteFlaesche { get; set; }
        public int PlaySpeed { get; set; }

        [XmlElement(typeof(Target))]
        public Target TargetTyp { get; set; }

        public bool IsIrosaDefault { get; set; }
        public bool IsInBandDefault { get; set; }
        public bool IsSetaDefault { get; set; }
        public string ESADirectory { get; set; }
        public int ESALine { get; set; }
        public string DisagDirectory { get; set; }
        public int DisagLine { get; set; }
        public string MegaLinkDirectory { get; set; }
        public int MegaLinkLine { get; set; }
        public string SetaDirectory { get; set; }
        /// <summary>
        /// Folder of InBand Scoring's logfile.txt; empty: the VirtualStore copy of the "Inband
        /// Scoring" folder under Program Files (x86).
        /// </summary>
        public string InBandDirectory { get; set; } = string.Empty;
        public string NetworkDeviceName { get; set; }
        public string MeytonIP { get; set; }
        /// <summary>
        /// Address the Meyton targets send their datagrams to (the all-hosts group); the sniffer
        /// captures only what goes there.
        /// </summary>
        public string MeytonDestinationIP { get; set; } = "224.0.0.1";
        public string FTNetworkDeviceName { get; set; }
        public string FTIP { get; set; }
        public bool BravorioPerBravorioData { get; set; }
        public bool BravorioPerBravorioAPI { get; set; }
        public int BravorioLine { get; set; }
        public bool BravorioHasServer { get; set; }
        public string BravorioServerIP { get; set; }
        public bool BravorioHasControlUnit { get; set; }
        public double BravorioYCorrectur { get; set; }

        public bool keineAnlage { get; set; }
        public bool FennozoAnlage { get; set; }
        public bool MeytonAnlage { get; set; }
        public bool DisagAnlage { get; set; }
        public bool BravorioAnlage { get; set; }
        public bool MegaLinkAnlage { get; set; }

        public string IP { get; set; }
        public string SubnetMask { get; set; }
        public bool IsMeytonDefault { get; set; }
        public bool IsESADefault { get; set; }
        public bool IsDisagDefault { get; set; }
        public bool IsBravorioDefault { get; set; }
        public bool IsBravorioClubDefault { get; set; }
        public bool IsMegaLinkDefault { get; set; }
        public bool WithoutElectronicMachine { get; set; }
        public bool IsOnlyShot { get; set; }
        public bool IsAutomatic { get; set; }
        public bool IsAutomaticCorrection { get; set; }
        public bool WithElridex { get; set; }
        public bool WithElridexExpert { get; set; }
        public bool WithElridexExpertUsb { get; set; }
        public bool WithElridexTap01 { get; set; }
        public bool WithMTrigger { get; set; }
        public bool NoLines { get; set; }
        public bool NoShot { get; set; }
        public bool NoGreenLines { get; set; }
        public bool NoRedLines { get; set; }
        public bool NoGrayLines { get; set; }
        public bool NoBrownLines { get; set; }
        public bool NoYellowLines { get; set; }
        public bool NoBlueLines { get; set; }
        public bool NoLightGreenLines { get; set; }
        public bool Debug { get; set; }
        public bool ViewDiffOnlyShot { get; set; }
        public bool ViewDiffShowHoldingAreaSecondBefore { get; set; }
        public bool ViewDiffShowHoldingAreaMsBefore { get; set; }
        public bool ViewDiffShowHoldingAreaSecondAfter { get; set; }
        public bool ViewDiffShowHoldingAreaSecondBeforeCross { get; set; }
        public bool ViewDiffShowHoldingAreaMsBeforeCross { get; set; }
        public bool ViewDiffShowHoldingAreaSecondAfterCross { get; set; }
        public bool ViewDiffShowHoldingAreaSecondBeforeMidPoint { get; set; }
        public bool ViewDiffShowHoldingAreaMsBeforeMidPoint { get; set; }
        public bool ViewDiffShowHoldingAreaSecondAfterMidPoint { get; set; }
        public bool ViewDiffShowHoldingAreaSecondBeforeLine { get; set; }
        public bool ViewDiffShowHoldingAreaMsBeforeLine { get; set; }
        public bool ViewDiffShowHoldingAreaSecondAfterLine { get; set; }
        public bool Phase1Speed { get; set; }
        public bool Phase1Winkel { get; set; }
        public bool Phase1Pendelwert { get; set; }
        public bool Phase2Area { get; set; }
        public bool Phase2Area200 { get; set; }
        public bool Phase2Speed { get; set; }
        public bool Phase2SD { get; set; }
        public bool Phase2DeepPoint { get; set; }
        public bool Phase2DW { get; set; }
        public bool Phase2_10 { get; set; }
        public bool Phase2_10A0 { get; set; }
        public bool Phase2_105 { get; set; }
        public bool Phase2_10A5 { get; set; }
        public bool Phase2_L { get; set; }
        public bool Phase2_TT { get; set; }
        public double Phase2_TT_ShotValue { get; set; }
        public bool Teiler { get; set; }
        public bool Phase3Area { get; set; }
        public bool Phase3SD { get; set; }
        public bool ShotRhytmusColumn { get; set; }
        public int LineThickness { get; set; }
        public bool HighLightGoodAndBadValues { get; set; }
        public bool Trefferanzeige { get; set; }
        public bool Phase1Gerade { get; set; }
        public int ReplayDelay { get; set; }
        public int DeepPointBeforeShot { get; set; }
        public int SecondsBeforeShot { get; set; }
        public int TiefsterWertBeforeShot { get; set; }
        public int MillisecondsBeforeShot { get; set; }
        public int SecondsAfterShotMin { get; set; }
        public int SecondsAfterShotMax { get; set; }
        public string Language { get; set; }
        public bool HoldingAreaSound { get; set; }
        public double AudioFeedbackRingSize { get; set; }
        public double AudioFeedbackMaxTimeInSeconds { get; set; }

        [XmlElement(typeof(DiaryConfig))]
        public DiaryConfig Diary { get; set; }

        public string MySqlServer { get; set; }
        public string MySqlUser { get; set; }
        public string MySqlPassword { get; set; }
        /// <summary>
        /// Name of the Irosa's serial port without its number: "COM" gives COM1 to COM19.
        /// </summary>
        public string IrosaPortName { get; set; } = "COM";
        public bool MTriggerIsFoatend { get; set; }
        public int MTriggerChartRange { get; set; }
        public int MTriggerSecBeforeShot { get; set; }
        public int MTriggerSecAfterShot { get; set; }
        public int MTriggerDisplayGraphAfterAddShot { get; set; }
        /// <summary>
        /// Name of the MTrigger's serial port without its number: "COM" gives COM1, COM2, ...
        /// </summary>
        public string MTriggerPortName { get; set; }
        public bool GenerateSound { get; set; }
        public int FrequenceStep { get; set; }
        public bool GALVATRACompetitionSet { get; set; }
        public string GALVATRACompetitionPort { get; set; }
        public string GALVATRACompetitionServer { get; set; }
        public string GALVATRACompetitionLaneNbr { get; set; }

        public bool PrintSerienAndMesswerte { get; set; }
        public bool PrintStatistik { get; set; }
        public bool PrintDiary { get; set; }
        /// <summary>
        ///  nicht verwenden für FTIP
        /// </summary>
        public List<string> FTIps { get; set; }
        /// <summary>
        /// Ausgabe von selbsterstellen oder installierten Ruby Scripts
        /// </summary>
        public List<RubyChartScript> RubyScripts { get; set; }
        /// <summary>
        /// Ausführung von Ruby Scripts nach jedem Schuss
        /// </summary>
        public List<RubyScript> RubyAutoRunScripts { get; set; }
        /// <summary>
        /// nicht verwenden für MeytonIp, verwende stattdessen Properties.MeytonIp!
        /// </summary>
        public List<string> MeytonIps { get; set; }

        /// <summary>
        /// nicht verwenden für BravorioIps, verwende stattdessen Properties.BravorioLaneNbr!
        /// </summary>
        public List<string> BravorioLaneNbrs { get; set; }

        /// <summary>
        ///  nicht verwenden für BravorioClubIp
        /// </summary>
        public List<string> BravorioClubLaneNbrs { get; set; }

        public int BravorioClubLine { get; set; }

        /// <summary>
        /// nicht verwenden für ESAIp, verwende stattdessen Properties.ESAIp!
        /// </summary>
        public List<LaneConfig> ESALaneNbrs { get; set; }

        /// <summary>
        /// nicht verwenden für DisagIp, verwende stattdessen Properties.DisagIp!
        /// </summary>
        public List<LaneConfig> DisagLaneNbrs { get; set; }

        /// <summary>
        /// nicht verwenden für MegaLink, verwende stattdessen Properties.MegaLinkLaneNbr!
        /// </summary>
        public List<LaneConfig> MegaLinkLaneNbrs { get; set; }

        public string CompetitionSystemUser { get; set; }
        public string CompetitionSystemPassword { get; set; }

        #region Colors

        /// <summary>
        /// Each colour pair writes the XmlElement name given in the attribute, not the property
        /// name. For example, opaque green (255, 0, 255, 0) packs to 0xFF00FF00 and is written as
        /// -16711936, because alpha 255 sets the sign bit.
        /// </summary>
        [XmlIgnore]
        public Color BaseBeforShotLineColor { get; set; }
        [XmlElement("BaseBeforShotLineColor")]
        public Int32 BaseBeforShotLineColorAsArgb // serializable version of your Color
        {
            get { return BaseBeforShotLineColor.ToArgb(); }
            set { BaseBeforShotLineColor = Color.FromArgb(value); }
        }


        [XmlIgnore]
        public Color BaseAfterShotLineColor { get; set; }
        [XmlElement("BaseAfterShotLineColor")]
        public Int32 BaseAfterShotLineColorAsArgb // serializable version of your Color
        {
            get { return BaseAfterShotLineColor.ToArgb(); }
            set { BaseAfterShotLineColor = Color.FromArgb(value); }
        }


        /// <summary>
        /// SetDefault and the pre-105 migration assign Color.Gray here. After a save and load it
        /// comes back as an unnamed colour with the same ARGB, so compare with ToArgb, not ==.
        /// </summary>
        [XmlIgnore]
        public Color LastShotLineColor { get; set; }
        [XmlElement("LastShotLineColor")]
        public Int32 LastShotLineColorAsArgb // serializable version of your Color
        {
            get { return LastShotLineColor.ToArgb(); }
            set { LastShotLineColor = Color.FromArgb(value); }
        }


        [XmlIgnore]
        public Color DeepPointLineColor { get; set; }
        /// <summary>
        /// The property name differs from the element name. Only the attribute string decides the
        /// XML element, so renaming the property leaves old files readable. Changing the string
        /// leaves the colour at Color.Empty when an old file loads.
        /// </summary>
        [XmlElement("DeepPointLineColor")]
        public Int32 DeepPointLineColorColorAsArgb // serializable version of your Color
        {
            get { return DeepPointLineColor.ToArgb(); }
            set { DeepPointLineColor = Color.FromArgb(value); }
        }


        [XmlIgnore]
        public Color DeepPointColor { get; set; }
        [XmlElement("DeepPointColor")]
        public Int32 DeepPointColorAsArgb // serializable version of your Color
        {
            get { return DeepPointColor.ToArgb(); }
            set { DeepPointColor = Color.FromArgb(value); }
        }


        [XmlIgnore]
        public Color Phase1GeradeColor { get; set; }
        [XmlElement("Phase1GeradeColor")]
        public Int32 Phase1GeradeColorAsArgb // serializable version of your Color
        {
            get { return Phase1GeradeColor.ToArgb(); }
            set { Phase1GeradeColor = Color.FromArgb(value); }
        }


        [XmlIgnore]
        public Color SecondsBeforShotColor { get; set; }
        [XmlElement("SecondsBeforShotColor")]
        public Int32 SecondsBeforShotColorAsArgb // serializable version of your Color
        {
            get { return SecondsBeforShotColor.ToArgb(); }
            set { SecondsBeforShotColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color MillisecondsBeforShotColor { get; set; }
        [XmlElement("MillisecondsBeforShotColor")]
        public Int32 MillisecondsBeforShotColorAsArgb // serializable version of your Color
        {
            get { return MillisecondsBeforShotColor.ToArgb(); }
            set { MillisecondsBeforShotColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color SecondsAfterShotColor { get; set; }
        [XmlElement("SecondsAfterShotColor")]
        public Int32 SecondsAfterShotColorAsArgb // serializable version of your Color
        {
            get { return SecondsAfterShotColor.ToArgb(); }
            set { SecondsAfterShotColor = Color.FromArgb(value); }
        }

        #endregion

        /// <summary>
        /// Defaults for a new configuration. It stamps ActualVersion, so a later ExtendProperties
        /// call changes nothing.
        /// </summary>
        public void SetDefault()
        {
            // Stamping Version first matters only to callers. No assignment in this method reads
            // another property.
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
            Phase2_TT = false;
            Phase2_TT_ShotValue = 8;
            Teiler = false;
            Phase3Area = true;
            Phase3SD = false;
            Trefferanzeige = true;

            ReplayDelay = 1;
            ShotRhytmusColumn = true;
            DeepPointBeforeShot = 4;
            SecondsAfterShotMax = 1000;
            SecondsAfterShotMin = 300;
            SecondsBeforeShot = 1;
            MillisecondsBeforeShot = 200;

            LastShotLineColor = Color.Gray;
            BaseBeforShotLineColor = Color.FromArgb(255, 0, 255, 0);
            BaseAfterShotLineColor = Color.FromArgb(255, 255, 0, 0);
            Phase1GeradeColor = Color.FromArgb(255, 80, 214, 255);
            DeepPointColor = Color.BlueViolet;
            DeepPointLineColor = Color.FromArgb(255, 0, 255, 0);
            SecondsBeforShotColor = Color.Yellow;
            MillisecondsBeforShotColor = Color.Blue;
            SecondsAfterShotColor = Color.Orange;

            // A new configuration gets "English". A file older than version 105 is given "German"
            // by ExtendProperties instead.
            Language = "English";
            IsAutomatic = true;
            IsAutomaticCorrection = true;
            ViewDiffOnlyShot = true;
            HighLightGoodAndBadValues = true;
            LineThickness = 100;

            PrintSerienAndMesswerte = true;
            PrintStatistik = true;

            // Every list is replaced with a new empty one. Calling SetDefault on a loaded
            // configuration therefore drops all of its configured lanes and scripts.
            MeytonIps = new List<string>();
            BravorioLaneNbrs = new List<string>();
            BravorioClubLaneNbrs = new List<string>();
            ESALaneNbrs = new List<LaneConfig>();
            DisagLaneNbrs = new List<LaneConfig>();
            MegaLinkLaneNbrs = new List<LaneConfig>();

            BravorioPerBravorioData = true;
            BravorioPerBravorioAPI = false;
            BravorioHasControlUnit = true;

            Diary = new DiaryConfig();
            BravorioYCorrectur = 0.0d;
            // True for a new configuration. Files older than version 113 get false from
            // ExtendProperties.
            PrintDiary = true;
            GALVATRACompetitionSet = false;
            GALVATRACompetitionPort = "11000";
            Debug = false;

            GenerateSound = false;
            FrequenceStep = 200;
            ViewDiffShowHoldingAreaSecondBefore = true;
            FTIps = new List<string>();
            RubyScripts = new List<RubyChartScript>();
            RubyAutoRunScripts = new List<RubyScript>();

            MySqlServer = "192.168.178.202";
            MySqlUser = "siusclub";
            MySqlPassword = "<mysql-password>";
            MTriggerSecAfterShot = 2;
            MTriggerSecBeforeShot = 20;
            MTriggerDisplayGraphAfterAddShot = 10;
            MTriggerChartRange = 10;
            MTriggerIsFoatend = false;
            MTriggerPortName = "COM";

            HoldingAreaSound = true;
            AudioFeedbackRingSize = 8.0d;
            AudioFeedbackMaxTimeInSeconds = 4.0d;

            WithElridexExpertUsb = false;
            MegaLinkDirectory = @"C:\Megalink\Range";
            MegaLinkLine = 0;
            WithElridexTap01 = false;
            this.PlaySpeed = 100;
        }

        /// <summary>
        /// Each constant is one schema step, and its value equals its number. Steps up to 126 are
        /// private. Those from 127 on are public and readable by other classes.
        /// </summary>
        private static readonly int Version103 = 103;
        private static readonly int Version105 = 105;
        private static readonly int Version106 = 106;
        private static readonly int Version107 = 107;
        private static readonly int Version108 = 108;
        private static readonly int Version109 = 109;
        private static readonly int Version110 = 110;
        private static readonly int Version111 = 111;
        private static readonly int Version112 = 112;
        private static readonly int Version113 = 113;
        private static readonly int Version114 = 114;
        private static readonly int Version115 = 115;
        private static readonly int Version116 = 116;
        private static readonly int Version117 = 117;
        private static readonly int Version118 = 118;
        private static readonly int Version119 = 119;
        private static readonly int Version120 = 120;
        private static readonly int Version121 = 121;
        private static readonly int Version122 = 122;
        private static readonly int Version123 = 123;
        private static readonly int Version124 = 124;
        private static readonly int Version125 = 125;
        private static readonly int Version126 = 126;
        
        public static readonly int Version127 = 127;
        public static readonly int Version128 = 128;
        public static readonly int Version129 = 129;
        public static readonly int Version130 = 130;
        public static readonly int Version131 = 131;
        public static readonly int Version132 = 132;
        public static readonly int Version133 = 133;
        public static readonly int Version134 = 134;
        public static readonly int Version135 = 135;
        public static readonly int Version136 = 136;
        /// <summary>
        /// SetDefault stamps this value. The last block of ExtendProperties also uses it as its
        /// threshold, so the settings in that block belong to whatever number this holds.
        /// </summary>
        public static readonly int ActualVersion = 137;

        /// <summary>
        /// The blocks are separate ifs, not else-ifs, so every block whose threshold is above the
        /// stored Version runs, in ascending order. For example, Version 120 skips everything up to
        /// the 120 block (120 &lt; 120 is false) and then runs 122, 123, 124 and each block from
        /// 126 on. Version 137 runs none. Version is read but never written here, so calling this
        /// again on the same object repeats the same blocks.
        /// </summary>
        public void ExtendProperties()
        {
            // The same colours SetDefault uses, given to files that predate the colour settings.
            if (Version < Version103)
            {
                this.BaseBeforShotLineColor = Color.FromArgb(255, 0, 255, 0);
                this.BaseAfterShotLineColor = Color.FromArgb(255, 255, 0, 0);
                this.Phase1GeradeColor = Color.FromArgb(255, 80, 214, 255);
                this.DeepPointColor = Color.BlueViolet;
                this.DeepPointLineColor = Color.FromArgb(255, 0, 255, 0);
                this.SecondsBeforShotColor = Color.Yellow;
                this.MillisecondsBeforShotColor = Color.Blue;
                this.SecondsAfterShotColor = Color.Orange;
            }

            if (Version < Version105)
            {
                this.LastShotLineColor = Color.Gray;
                // Migrated files get German, while new configurations get English from SetDefault.
                this.Language = "German";
                this.ViewDiffOnlyShot = true;
            }

            if (Version < Version106)
            {
                this.LineThickness = 100;
            }

            if (Version < Version107)
            {
                this.PrintSerienAndMesswerte = true;
                this.PrintStatistik = true;
            }

            if (Version < Version108)
            {
                // Replaces any existing list. The old single-IP property is trimmed and added only
                // when it is neither null nor empty, so a blank value leaves the list empty.
                this.MeytonIps = new List<string>();
                if (!string.IsNullOrEmpty(this.MeytonIP))
                    this.MeytonIps.Add(this.MeytonIP.Trim());
            }

            if (Version < Version109)
            {
                this.BravorioLaneNbrs = new List<string>();
                // The lane number is stored as invariant text, so a line of 0 becomes the entry
                // "0".
                if (!string.IsNullOrEmpty(this.BravorioLine.ToString(System.Globalization.CultureInfo.InvariantCulture)))
                    this.BravorioLaneNbrs.Add(this.BravorioLine.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            if (Version < Version110)
            {
                // The single ESA directory keeps its old lane number, ESALine.
                this.ESALaneNbrs = new List<LaneConfig>();
                // ESA entries keep WithoutPath false. LaneConfig.ToString then shows the number,
                // two spaces and the directory cut to 40 characters plus "...".
                if (!string.IsNullOrEmpty(this.ESADirectory))
                {
                    LaneConfig il = new LaneConfig();
                    il.LaneNbr = this.ESALine;
                    il.LaneDetail = this.ESADirectory;
                    this.ESALaneNbrs.Add(il);
                }

                // Built from the old single directory and line, with WithoutPath set.
                // LaneConfig.ToString then shows only the number: lane 3 displays as "3".
                this.DisagLaneNbrs = new List<LaneConfig>();
                if (!string.IsNullOrEmpty(this.DisagDirectory))
                {
                    LaneConfig il = new LaneConfig();
                    il.LaneNbr = this.DisagLine;
                    il.LaneDetail = this.DisagDirectory;
                    il.WithoutPath = true;
                    this.DisagLaneNbrs.Add(il);
                }
            }

            if (Version < Version111)
            {
                this.BravorioPerBravorioData = true;
                this.BravorioPerBravorioAPI = false;
                this.BravorioHasControlUnit = true;
            }

            if (Version < Version112)
            {
                // A fresh DiaryConfig replaces whatever the file held, so any diary settings read
                // from a pre-112 file are discarded.
                this.Diary = new DiaryConfig();
            }

            if (Version < Version113)
            {
                this.BravorioYCorrectur = 0.0d;
                // Migrated files get false here, while SetDefault gives new configurations true.
                this.PrintDiary = false;
            }

            if (Version < Version114)
            {
                this.GALVATRACompetitionSet = false;
                this.GALVATRACompetitionPort = "11000";
                this.Debug = false;
            }

            if (Version < Version115)
            {
                this.FrequenceStep = 200;
            }

            if (Version < Version116)
            {
                this.RubyScripts = new List<RubyChartScript>();
            }

            if (Version < Version117)
            {
                this.RubyAutoRunScripts = new List<RubyScript>();
            }

            if (Version < Version118)
            {
                this.FTIps = new List<string>();
            }

            if (Version < Version119)
            {
                this.IsAutomatic = true;
            }

            if (Version < Version120)
            {
                this.ViewDiffShowHoldingAreaSecondBefore = true;
            }

            if (Version < Version122)
            {
                this.Teiler = false;
            }

            if (Version < Version123)
            {
                this.MySqlServer = "192.168.178.202";
                this.MySqlUser = "siusclub";
                this.MySqlPassword = "<mysql-password>";
            }

            if (Version < Version124)
            {
                this.MTriggerIsFoatend = false;
                this.MTriggerChartRange = 10;
                this.MTriggerSecBeforeShot = 20;
                this.MTriggerSecAfterShot = 2;
            }

            // The threshold 126 also catches files stamped 124 or 125.
            if (Version < Version126)
            {
                this.MTriggerDisplayGraphAfterAddShot = 10;
            }

            if (Version < Version127)
            {
                this.PlaySpeed = 100;
            }

            if (Version < Version128)
            {
                this.HoldingAreaSound = true;
            }

            if (Version < Version129)
            {
                this.WithElridexExpert = false;
            }

            if (Version < Version130)
            {
                this.Phase2_TT = false;
            }

            if (Version < Version131)
            {
                this.AudioFeedbackRingSize = 8.0d;
            }

            if (Version < Version132)
            {
                this.AudioFeedbackMaxTimeInSeconds = 4.0d;
            }

            if (Version < Version133)
            {
                // The same value 8 that SetDefault assigns.
                this.Phase2_TT_ShotValue = 8;
            }

            if (Version < Version134)
            {
                this.IsAutomaticCorrection = true;
            }

            if (Version < Version135)
            {
                this.WithElridexExpertUsb = false;
            }

            if (Version < Version136)
            {
                this.MegaLinkDirectory = @"C:\Megalink\Range";
            }

            // This threshold moves with ActualVersion. Any file below the current version, even
            // one that passed every earlier step, gets this setting reset to false.
            if (Version < ActualVersion)
            {
                this.WithElridexTap01 = false;
            }
        }
    }
}
