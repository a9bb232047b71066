using System;

namespace LanveRex
{
    public class LicenceData
    {
        public string ProduktName;
        public string ProduktVersion;
        public DateTime Time;
        public DateTime LastTime;
        public bool Sperre;
        public int TimeManipulationCounter;
        public int MaxTrialDays;

        public override string ToString()
        {
            return ProduktName + " " + ProduktVersion;
        }
    }

}
