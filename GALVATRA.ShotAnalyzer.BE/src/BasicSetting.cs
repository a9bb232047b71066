/*
 * Holds the display settings for a target view. CornSetting extends them with the diameters,
 * thicknesses and colours of the ring, tunnel, duplex and iris parts. Every Color property is kept
 * out of the XML by XmlIgnore. Its Int32 twin converts it with ToArgb and FromArgb and writes it
 * under the Color's own element name. CornSetting's constructor fills all defaults before a
 * deserializer assigns anything, so any element missing from a file keeps its default value.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace GALVATRA.ShotAnalyzer.BE
{
    [Serializable()]
    // Conversion Type für den Serializer anpassen, weil Color in XML nicht serialisiert werden kann
    public class BasicSetting
    {
        /// <summary>
        /// A plain BasicSetting starts at 0. Only CornSetting's constructor sets the default of
        /// 400.
        /// </summary>
        public double Zoom { get; set; }
        public bool StandByShot { get; set; }

        /// <summary>
        /// On a plain BasicSetting all four colours start as Color.Empty. Empty writes as 0, and 0
        /// reads back through FromArgb as a transparent black that is no longer IsEmpty.
        /// </summary>
        [XmlIgnore]
        public Color BackgroundColor { get; set; }
        [XmlElement("BackgroundColor")]
        public Int32 BackgroundColorAsArgb // serializable version of your Color
        {
            // ToArgb packs the alpha, red, green and blue bytes into one Int32, so colour names
            // are lost. For example, a Beige background reads back as an unnamed colour with the
            // same ARGB, and == then reports it unequal to Color.Beige.
            get { return BackgroundColor.ToArgb(); }
            set { BackgroundColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color RahmenColor { get; set; }
        [XmlElement("RahmenColor")]
        public Int32 RahmenColorAsArgb // serializable version of your Color
        {
            get { return RahmenColor.ToArgb(); }
            set { RahmenColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color ScheibenColor { get; set; }
        [XmlElement("ScheibenColor")]
        public Int32 ScheibenColorAsArgb // serializable version of your Color
        {
            get { return ScheibenColor.ToArgb(); }
            set { ScheibenColor = Color.FromArgb(value); }
        }

        [XmlIgnore]
        public Color TargetColor { get; set; }
        [XmlElement("TargetColor")]
        public Int32 TargetColorAsArgb // serializable version of your Color
        {
            get { return TargetColor.ToArgb(); }
            set { TargetColor = Color.FromArgb(value); }

        }
    }

    [Serializable()]
    public class CornSetting : BasicSetting
    {
        /// <summary>
        /// The serializer also needs this parameterless constructor, so new objects and loaded ones
        /// start from the same defaults. Loaded values then overwrite them.
        /// </summary>
        public CornSetting()
        {
            SetCornDefault();
        }

        ///--- Ringkorn ---///
        public double RingkornDurchmessser { get; set; }
        public double RingkornDicke { get; set; }
        [XmlIgnore]
        public Color RingkornColor { get; set; }
        [XmlElement("RingkornColor")]
        public Int32 RingkornColorAsArgb // serializable version of your Color
        {
            get { return RingkornColor.ToArgb(); }
            set { RingkornColor = Color.FromArgb(value); }
        }
        [XmlIgnore]
        public Color RingkornDickeColor { get; set; }
        [XmlElement("RingkornDickeColor")]
        public Int32 RingkornDickeColorAsArgb // serializable version of your Color
        {
            get { return RingkornDickeColor.ToArgb(); }
            set { RingkornDickeColor = Color.FromArgb(value); }
        }

        ///--- Korntunnel ---///
        public double KorntunnelDurchmessser { get; set; }
        public double KorntunnelDicke { get; set; }
        [XmlIgnore]
        public Color KorntunnelColor { get; set; }
        [XmlElement("KorntunnelColor")]
        public Int32 KorntunnelColorAsArgb // serializable version of your Color
        {
            get { return KorntunnelColor.ToArgb(); }
            set { KorntunnelColor = Color.FromArgb(value); }
        }

        /// <summary>
        /// Off by default. The duplex size and colour values are stored either way.
        /// </summary>
        public bool IsDuplexActive { get; set; }
        public double DuplexDurchmessser { get; set; }
        public double DuplexDicke { get; set; }
        [XmlIgnore]
        public Color DuplexColor { get; set; }
        [XmlElement("DuplexColor")]
        public Int32 DuplexColorAsArgb // serializable version of your Color
        {
            get { return DuplexColor.ToArgb(); }
            set { DuplexColor = Color.FromArgb(value); }
        }
        [XmlIgnore]
        public Color DuplexDickeColor { get; set; }
        [XmlElement("DuplexDickeColor")]
        public Int32 DuplexDickeColorAsArgb // serializable version of your Color
        {
            get { return DuplexDickeColor.ToArgb(); }
            set { DuplexDickeColor = Color.FromArgb(value); }
        }


        ///--- Iris ---///
        public double IrisDurchmessser { get; set; }
        public double IrisDicke { get; set; }
        [XmlIgnore]
        public Color IrisColor { get; set; }
        [XmlElement("IrisColor")]
        public Int32 IrisColorAsArgb // serializable version of your Color
        {
            get { return IrisColor.ToArgb(); }
            set { IrisColor = Color.FromArgb(value); }
        }
        [XmlIgnore]
        public Color IrisDickeColor { get; set; }
        [XmlElement("IrisDickeColor")]
        public Int32 IrisDickeColorAsArgb // serializable version of your Color
        {
            get { return IrisDickeColor.ToArgb(); }
            set { IrisDickeColor = Color.FromArgb(value); }
        }

        /// <summary>
        /// Also assigns the four colours and two flags of the base class, so a CornSetting never
        /// carries Color.Empty unless a caller sets it later.
        /// </summary>
        private void SetCornDefault()
        {
            // RingKorn
            RingkornDurchmessser = 3.8;
            RingkornDicke = 0.6;
            RingkornColor = Color.Transparent;
            RingkornDickeColor = Color.Black;

            // KornTunnel
            KorntunnelDurchmessser = 18;
            KorntunnelDicke = 2.6;
            KorntunnelColor = Color.Black;

            //DuplexKorn
            IsDuplexActive = false;
            DuplexDurchmessser = 50;
            DuplexDicke = 2.6;
            DuplexDickeColor = Color.Black;
            // Transparent has alpha 0. Because alpha is part of the packed Int32, it survives the
            // XML round trip.
            DuplexColor = Color.Transparent;

            // Iris
            IrisDurchmessser = 0.8;
            IrisDicke = 0.6;
            IrisDickeColor = Color.Black;
            IrisColor = Color.Transparent;

            // General
            Zoom = 400;
            StandByShot = true;
            // An explicit ARGB value with alpha 255, so the frame colour is fully opaque.
            RahmenColor = Color.FromArgb(255, 139, 140, 111);
            BackgroundColor = Color.Beige;
            ScheibenColor = Color.White;
            TargetColor = Color.Black;

        }
    }

}
