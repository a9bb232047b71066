/*
 * A point made of float X and Y values and a double Time.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    public class Coordinate
    {
        public float X { get; set; }
        public float Y { get; set; }
        public Double Time { get; set; }
    }
}
