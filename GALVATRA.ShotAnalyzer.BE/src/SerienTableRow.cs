/*
 * One row of a series results table, used for single shots and, through IsSumRow, IsGesamtSumRow
 * and IsHeader, for sum and header rows. Most measurements come as a triple: a numeric value, an
 * integer colour and preformatted text. ShotDatas keeps the trace points behind the row. The only
 * logic sorts P2HR_Value and P3HR_Value into green, orange and red.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class SerienTableRow
    {
        public Int32 Nr { get; set; }
        public Double ShotValue { get; set; }
        public String ShotValueStr { get; set; }

        public BitmapSource Direction { get; set; }

        /// <summary>
        /// Each metric keeps the raw number, an Int32 colour and the display text as separate
        /// properties. Setting one does not update the other two.
        /// </summary>
        public Double P1SP_Value { get; set; }
        public Int32 P1SP_Color { get; set; }
        public String P1SP_ValueStr { get; set; }

        public Double P1AW_Value { get; set; }
        public Int32 P1AW_Color { get; set; }
        public String P1AW_ValueStr { get; set; }

        public Double P1PW_Value { get; set; }
        public Int32 P1PW_Color { get; set; }
        public String P1PW_ValueStr { get; set; }

        public Double P2HR_Value { get; set; }
        public Int32 P2HR_Color { get; set; }
        public String P2HR_ValueStr { get; set; }

        public Double P2HR200_Value { get; set; }
        public Int32 P2HR200_Color { get; set; }
        public String P2HR200_ValueStr { get; set; }

        public Double P2SD_Value { get; set; }
        public Int32 P2SD_Color { get; set; }
        public String P2SD_ValueStr { get; set; }

        public Double P2SP_Value { get; set; }
        public Int32 P2SP_Color { get; set; }
        public String P2SP_ValueStr { get; set; }

        public Double P2DW_Value { get; set; }
        public Int32 P2DW_Color { get; set; }
        public String P2DW_ValueStr { get; set; }

        public String P2_10_ValueStr { get; set; }
        public String P2_10A0_ValueStr { get; set; }
        public String P2_105_ValueStr { get; set; }
        public String P2_10A5_ValueStr { get; set; }
        public String P2_L_ValueStr { get; set; }

        /// <summary>
        /// Numeric counterparts of the P2 text fields above; these have no colour field.
        /// </summary>
        public Double P2_10_Value { get; set; }
        public Double P2_10A0_Value { get; set; }
        public Double P2_105_Value { get; set; }
        public Double P2_10A5_Value { get; set; }
        public Double P2_L_Value { get; set; }
        public Double P2_TT_Value { get; set; }
        public String P2_TT_ValueStr { get; set; }

        public String P2Teiler_ValueStr { get; set; }
        public Double P2Teiler_Value { get; set; }
        public Int32 P2Teiler_Color { get; set; }

        /// <summary>
        /// Green below 13, orange from 13 up to but not including 16, red from 16. For example,
        /// 12.9 is green, 13 and 15.9 are orange, and 16 is red. Exactly one of the three is true
        /// for any number, but all are false for NaN.
        /// </summary>
        public Boolean IsHValueGreen
        {
            get
            {
                return this.P2HR_Value < 13;
            }
        }

        public Boolean IsHValueOrange
        {
            get
            {
                return this.P2HR_Value >= 13 && this.P2HR_Value < 16;
            }
        }

        public Boolean IsHValueRed
        {
            get
            {
                return this.P2HR_Value >= 16;
            }
        }

        /// <summary>
        /// Same thresholds as the H flags, applied to P3HR_Value instead of P2HR_Value.
        /// </summary>
        public Boolean IsNValueGreen
        {
            get
            {
                return this.P3HR_Value < 13;
            }
        }

        public Boolean IsNValueOrange
        {
            get
            {
                return this.P3HR_Value >= 13 && this.P3HR_Value < 16;
            }
        }

        public Boolean IsNValueRed
        {
            get
            {
                return this.P3HR_Value >= 16;
            }
        }

        public Double P3HR_Value { get; set; }
        public Int32 P3HR_Color { get; set; }
        public String P3HR_ValueStr { get; set; }

        public Double P3SD_Value { get; set; }
        public Int32 P3SD_Color { get; set; }
        public String P3SD_ValueStr { get; set; }

        public Double RYTH_Value { get; set; }
        public Double RYTH_Color { get; set; }
        public String RYTH_ValueStr { get; set; }

        public Double ShotTime { get; set; }
        public String ShotTimeStr { get; set; }

        public Double GesShotTime { get; set; }
        public String GesShotTimeStr { get; set; }

        /// <summary>
        /// Trace points held for this row, each an ElementTrace.
        /// </summary>
        public List<ElementTrace> ShotDatas { get; set; }
        public Boolean IsMatch { get; set; }
        /// <summary>
        /// Flags for sum, overall-sum and header rows, which reuse the fields of a shot row.
        /// </summary>
        public Boolean IsSumRow { get; set; }
        public Boolean IsGesamtSumRow { get; set; }
        public Int32 LastNr { get; set; }
        public String IsMatchKennung { get; set; }
        public Boolean IsHeader { get; set; }
        public String Text { get; set; }
        public Boolean HasNoElridexShot { get; set; }
    }
} 
