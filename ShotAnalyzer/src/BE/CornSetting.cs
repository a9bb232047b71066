/*
 * Holds drawing settings for the sight and target: diameter and thickness of the ring, tunnel,
 * duplex and iris elements, plus zoom, a stand-by flag and colours. Each Color is marked XmlIgnore
 * and stored through an int property under the same element name, so it is written as one ARGB
 * integer. The constructor fills in defaults, and because XmlSerializer runs it before reading,
 * elements missing from a saved file keep those defaults.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace ShotAnalyzer.BE
{
    [System.Serializable()]
    public class CornSetting
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor and calls it before applying the
        /// stored elements.
        /// </summary>
        public CornSetting()
        {
            SetCornDefault();
        }

        /// <summary>
        /// Ringkorn Durchmesser
        /// </summary>
        public double RingkornDurchmessser { get; set; }
        /// <summary>
        /// Ringkorn Dicke
        /// </summary>
        public double RingkornDicke { get; set; }

        [XmlIgnore]
        public Color RingkornColor { get; set; }
        /// <summary>
        /// The round trip goes through ToArgb and FromArgb: Black is saved as -16777216 and
        /// Transparent as 16777215. The restored value has the same ARGB but no known name, so
        /// Equals against Color.Black is false after loading.
        /// </summary>
        [XmlElement("RingkornColor")]
        public int RingkornColorAsArgb
        {
            get { return RingkornColor.ToArgb(); }
            // Any int is accepted; alpha comes from the top byte, so 0x00FF0000 gives a fully
            // transparent red.
            set { RingkornColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color RingkornDickeColor { get; set; }
        [XmlElement("RingkornDickeColor")]
        public int RingkornDickeColorAsArgb
        {
            get { return RingkornDickeColor.ToArgb(); }
            set { RingkornDickeColor = Color.FromArgb(value); }
        }

        /// <summary>
        /// Korntunnel durchmesser
        /// </summary>
        public double KorntunnelDurchmessser { get; set; }
        /// <summary>
        /// Korntunnel  Dicke
        /// </summary>
        public double KorntunnelDicke { get; set; }

        [XmlIgnore]
        public Color KorntunnelColor { get; set; }
        [XmlElement("KorntunnelColor")]
        public int KorntunnelColorAsArgb
        {
            get { return KorntunnelColor.ToArgb(); }
            set { KorntunnelColor = Color.FromArgb(value); }
        }

        /// <summary>
        /// Duplex is the only section with an on/off switch, and it is off by default.
        /// </summary>
        public bool IsDuplexActive { get; set; }

        /// <summary>
        /// Duplex Durchmesser
        /// </summary>
        public double DuplexDurchmessser { get; set; }
        /// <summary>
        /// Duplex Dicke
        /// </summary>
        public double DuplexDicke { get; set; }

        [XmlIgnore]
        public Color DuplexColor { get; set; }
        [XmlElement("DuplexColor")]
        public int DuplexColorAsArgb
        {
            get { return DuplexColor.ToArgb(); }
            set { DuplexColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color DuplexDickeColor { get; set; }
        [XmlElement("DuplexDickeColor")]
        public int DuplexDickeColorAsArgb
        {
            get { return DuplexDickeColor.ToArgb(); }
            set { DuplexDickeColor = Color.FromArgb(value); }
        }

        /// <summary>
        /// Iris Durchmesser
        /// </summary>
        public double IrisDurchmessser { get; set; }
        /// <summary>
        /// Iris Dicke
        /// </summary>
        public double IrisDicke { get; set; }

        [XmlIgnore]
        public Color IrisColor { get; set; }
        [XmlElement("IrisColor")]
        public int IrisColorAsArgb
        {
            get { return IrisColor.ToArgb(); }
            set { IrisColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color IrisDickeColor { get; set; }
        [XmlElement("IrisDickeColor")]
        public int IrisDickeColorAsArgb
        {
            get { return IrisDickeColor.ToArgb(); }
            set { IrisDickeColor = Color.FromArgb(value); }
        }

        public double Zoom { get; set; }

        public bool StandByShot { get; set; }

        [XmlIgnore]
        public Color BackgroundColor { get; set; }
        [XmlElement("BackgroundColor")]
        public int BackgroundColorAsArgb
        {
            get { return BackgroundColor.ToArgb(); }
            set { BackgroundColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color RahmenColor { get; set; }
        [XmlElement("RahmenColor")]
        public int RahmenColorAsArgb
        {
            get { return RahmenColor.ToArgb(); }
            set { RahmenColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color ScheibenColor { get; set; }
        [XmlElement("ScheibenColor")]
        public int ScheibenColorAsArgb
        {
            get { return ScheibenColor.ToArgb(); }
            set { ScheibenColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color TargetColor { get; set; }
        [XmlElement("TargetColor")]
        public int TargetColorAsArgb
        {
            get { return TargetColor.ToArgb(); }
            set { TargetColor = Color.FromArgb(value); }
        }   
         
        /// <summary>
        /// Called only from the constructor, so defaults apply once per new object and never
        /// overwrite values loaded afterwards.
        /// </summary>
        private void SetCornDefault()
        {
            this.RingkornDurchmessser = 3.8d;
            this.RingkornDicke = 0.6d;
            // The fill colours of the ring sight, duplex and iris default to Transparent, while
            // their thickness colours are black.
            this.RingkornColor = System.Drawing.Color.Transparent;
            this.RingkornDickeColor = System.Drawing.Color.Black;

            this.KorntunnelDurchmessser = 18d;
            this.KorntunnelDicke = 2.6d;
            this.KorntunnelColor = System.Drawing.Color.Black;

            this.IsDuplexActive = false;
            // The duplex sizes are set even though duplex is inactive, so turning IsDuplexActive
            // on needs no other change.
            this.DuplexDurchmessser = 50d;
            this.DuplexDicke = 2.6d;
            this.DuplexDickeColor = System.Drawing.Color.Black;
            this.DuplexColor = System.Drawing.Color.Transparent;

            this.IrisDurchmessser = 0.8d;
            this.IrisDicke = 0.6d;
            this.IrisDickeColor = System.Drawing.Color.Black;
            this.IrisColor = System.Drawing.Color.Transparent;

            this.Zoom = 400d;

            this.StandByShot = true;

            // The frame colour is given as an explicit ARGB with alpha 255, so it is fully opaque.
            this.RahmenColor = System.Drawing.Color.FromArgb(255, 139, 140, 111);
            this.BackgroundColor = System.Drawing.Color.Beige;
            this.ScheibenColor = System.Drawing.Color.White;
            this.TargetColor = System.Drawing.Color.Black;
        }
    }
}
