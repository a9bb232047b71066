using System;

namespace ShotAnalyzer.BE
{
    /// <summary>
    /// Datenklasse welche den Schütze oder den Trainer über einen Schuss mit Wertungsrelevanten Informationen versorgt.
    /// </summary>
    public class Feedback
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public Feedback()
        {
            Time = DateTime.MinValue;
            // 48 slots; double.MaxValue marks a slot with no value yet.
            Values = new double[48];
            // first entry contains shot of sensor. others contains probe of sensor.
            for (int i = 0; i < Values.Length; i++)
            {
                Values[i] = double.MaxValue;
            }
        }

        public bool IsElridex { get; set; }

        public bool IsSensor { get; set; }

        public DateTime Time { get; set; }

        public double[] Values { get; set; }

        public bool IsPrecalculation { get; set; }


        /// <summary>
        /// Deep copy: the Values array is duplicated so that the clone can be changed
        /// independently.
        /// </summary>
        public Feedback Clone()
        {
            Feedback temp = new Feedback();
            temp.IsPrecalculation = this.IsPrecalculation;
            temp.IsElridex = this.IsElridex;
            temp.IsSensor = this.IsSensor;
            temp.Time = this.Time;
            temp.Values = new double[this.Values.Length];
            for (int i = 0; i < this.Values.Length; i++)
            {
                temp.Values[i] = this.Values[i];
            }
            return temp;
        }
    }
}
