using System;

namespace GALVATRA.ShotAnalyzer.BE.Events
{
    /// <summary>
    /// Event data for a picked image: the image name, the ImageArt the control held at the time,
    /// and the row index the image sat in.
    /// </summary>
    public class SelectionArgs : EventArgs
    {
        public string ImageName { get; set; }

        public string ImageArt { get; set; }

        public int Index { get; set; }
    }
}
