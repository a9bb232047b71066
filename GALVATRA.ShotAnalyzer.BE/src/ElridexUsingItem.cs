/*
 * Serializable usage counter with a number, title and window handle; ToString shows only the
 * count, e.g. UsingCount 3 gives "Elridex Verwendet: 3 mal".
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE
{
    [Serializable]
    public class ElridexUsingItem
    {
        public int Number { get; set; }
        public string Title { get; set; }
        public int MainWindowHandle { get; set; }
        public int UsingCount { get; set; }
    
        public override string ToString()
        {
            return "Elridex Verwendet: " + UsingCount.ToString() + " mal";
        }
    }
}
