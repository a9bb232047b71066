using GALVATRA.ShotAnalyzer.BE;
using System;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// Class to store target messages
    /// </summary>
    [Serializable]
    public class ElridexComMessage
    {
        /// <summary>
        /// Gets or sets the AimingPoint.
        /// </summary>
        public ElementTrace AimingPoint { get; set; }

        /// <summary>
        /// Reason
        /// </summary>
        public uint Reason { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ready for sending.
        /// </summary>
        public bool IsReadyForSending { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in using.
        /// </summary>
        public bool IsInUsing { get; set; }

        /// <summary>
        /// Gets or sets the ticks.
        /// </summary>
        public double Ticks { get; set; }
    }
}
