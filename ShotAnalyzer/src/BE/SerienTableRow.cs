/*
 * One row of a series table. Each metric comes as a numeric value, an int colour code and a
 * preformatted string, all set from outside. IsSumRow, IsGesamtSumRow and IsHeader mark rows that
 * are not single shots. The only computed members are six flags that grade P2HR_Value and
 * P3HR_Value into three bands split at 13 and 16.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace ShotAnalyzer.BE
{
    public class SerienTableRow
    {
        public int Nr { get; set; }

        public double ShotValue { get; set; }
        public string ShotValueStr { get; set; }

        public BitmapSource Direction { get; set; }

        /// <summary>
        /// The int colour codes are stored independently of the Is*Value* flags, which are derived
        /// only from the two HR values.
        /// </summary>
        public double P1SP_Value { get; set; }
        public int P1SP_Color { get; set; }
        public string P1SP_ValueStr { get; set; }

        public double P1AW_Value { get; set; }
        public int P1AW_Color { get; set; }
        public string P1AW_ValueStr { get; set; }

        public double P1PW_Value { get; set; }
        public int P1PW_Color { get; set; }
        public string P1PW_ValueStr { get; set; }

        public double P2HR_Value { get; set; }
        public int P2HR_Color { get; set; }
        public string P2HR_ValueStr { get; set; }

        public double P2HR200_Value { get; set; }
        public int P2HR200_Color { get; set; }
        public string P2HR200_ValueStr { get; set; }

        public double P2SD_Value { get; set; }
        public int P2SD_Color { get; set; }
        public string P2SD_ValueStr { get; set; }

        public double P2SP_Value { get; set; }
        public int P2SP_Color { get; set; }
        public string P2SP_ValueStr { get; set; }

        public double P2DW_Value { get; set; }
        public int P2DW_Color { get; set; }
        public string P2DW_ValueStr { get; set; }

        /// <summary>
        /// The bands are below 13 for green, 13 up to under 16 for orange, and 16 and above for
        /// red, so exactly one of the three flags is true for any number. A value of 14.2 gives
        /// orange, and NaN makes all three false.
        /// </summary>
        public bool IsHValueGreen
        {
            get
            {
                return P2HR_Value < 13;
            }
        }
        public bool IsHValueOrange
        {
            get
            {
                return P2HR_Value >= 13 && P2HR_Value < 16;
            }
        }

        public bool IsHValueRed
        {
            get
            {
                return P2HR_Value >= 16;
            }
        }


        /// <summary>
        /// The same bands are applied to P3HR_Value, which is declared further down.
        /// </summary>
        public bool IsNValueGreen
        {
            get
            {
                return P3HR_Value < 13;
            }
        }
        public bool IsNValueOrange
        {
            get
            {
                return P3HR_Value >= 13 && P3HR_Value < 16;
            }
        }

        public bool IsNValueRed
        {
            get
            {
                return P3HR_Value >= 16;
            }
        }

        public double P3HR_Value { get; set; }
        public int P3HR_Color { get; set; }
        public string P3HR_ValueStr { get; set; }

        public double P3SD_Value { get; set; }
        public int P3SD_Color { get; set; }
        public string P3SD_ValueStr { get; set; }

        /// <summary>
        /// RYTH has no colour code, unlike the phase metrics.
        /// </summary>
        public double RYTH_Value { get; set; }
        public string RYTH_ValueStr { get; set; }

        public double ShotTime { get; set; }
        public string ShotTimeStr { get; set; }

        public double GesShotTime { get; set; }
        public string GesShotTimeStr { get; set; }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public List<ElementTrace> ShotDatas { get; set; }

        public bool IsMatch { get; set; }

        public bool IsSumRow { get; set; }

        public bool IsGesamtSumRow { get; set; }

        public int LastNr { get; set; }

        public string IsMatchKennung { get; set; }

        public bool IsHeader { get; set; }

        public string Text { get; set; }

        public bool HasNoElridexShot { get; set; }
    }
}
