/*
 * Holds one shot from a lane other than the configured default line, numbered in order of arrival.
 */
using System.Collections.Generic;
using ShotAnalyzer.BE;

namespace ShotAnalyzer.BLL
{
    public class OtherShot
    {
        public int Number { get; set; }

        public List<ElementTrace> Data { get; set; }

        public string Lane { get; set; }
    }
}
