using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE.Events
{
    /// <summary>
    /// A shot from any target system. The Meyton-specific fields stay unset for other sources, and
    /// IP holds the lane number for ESA and Disag shots.
    /// </summary>
    public class ShotEventArgs : EventArgs
    {
        public AnlagenShot Shot { get; set; }
        public List<ElementTrace> ShotDatas { get; set; }
        public bool IsMeytonPackedS { get; set; }
        public Byte[] Datas { get; set; }
        public string IP { get; set; }
        public string Lane { get; set; }
        /// <summary>
        /// Shooter, club and series totals a Meyton packet carries with the shot; null for other
        /// sources.
        /// </summary>
        public MeytonMetaData MeytonMetaData { get; set; }
    }

    public class ElementTraceEventArgs : EventArgs
    {
        public ElementTrace Shot { get; set; }
    }

    public class MeytonShotsEventArgs : EventArgs
    {
        public List<ShotEventArgs> Shots { get; set; }
    }
}
