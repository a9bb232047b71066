/*
 * Converts trace points in both directions between the analyzer's ElementTrace type and this
 * lighter model. The match flag, time and X and Y coordinates are copied unchanged, and the
 * overloads are picked by argument type.
 */
using Newtonsoft.Json;
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class ElementTraceLightModel
    {
        public bool IsMatch { get; set; }

        public DateTime Time { get; set; }

        public double X {  get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Stored as float. The cast in the first Convert narrows the analyzer's value, so a round
        /// trip can lose digits: 10.123456789 comes back as about 10.123457.
        /// </summary>
        public float Result { get; set; }

        public static ElementTraceLightModel Convert(ShotAnalyzer.BE.ElementTrace elementTrace)
        {
            return new ElementTraceLightModel()
            {
                IsMatch = elementTrace.IsMatch,
                Time = elementTrace.Time,
                X = elementTrace.X,
                Y = elementTrace.Y,
                Result = (float) elementTrace.Result
            };
        }

        public static ShotAnalyzer.BE.ElementTrace Convert(ElementTraceLightModel elementTraceLightModel)
        {
            return new ShotAnalyzer.BE.ElementTrace()
            {
                IsMatch = elementTraceLightModel.IsMatch,
                Time = elementTraceLightModel.Time,
                X = elementTraceLightModel.X,
                Y = elementTraceLightModel.Y,
                Result = elementTraceLightModel.Result
            };
        }

    }
}
