using System;

namespace GALVATRA.ShotAnalyzer.BE.Events
{
    /// <summary>
    /// A shot entered by hand in the manual recording view, with the notes the view keeps for it.
    /// </summary>
    public class AddShotEventArg : EventArgs
    {
        public AnlagenShot Shot { get; set; }
        public bool HasDryFire { get; set; }
        public bool IsSkipped { get; set; }
        public sbyte ShotQuality { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Time from the start of the entry to the shot.
        /// </summary>
        public TimeSpan ShotTime { get; set; }
    }

    /// <summary>
    /// New values for the manual shot with number ManualEntryShotNbr in the sighting (IsMatch
    /// false) or match series.
    /// </summary>
    public class EditShotEventArg : EventArgs
    {
        public AnlagenShot Shot { get; set; }
        public bool HasDryFire { get; set; }
        public bool IsSkipped { get; set; }
        public sbyte ShotQuality { get; set; }
        public string Note { get; set; }
        public int ManualEntryShotNbr { get; set; }
        public bool IsMatch { get; set; }
    }

    /// <summary>
    /// The manual shot with number ManualEntryShotNbr to delete.
    /// </summary>
    public class DeleteShotEventArg : EventArgs
    {
        public int ManualEntryShotNbr { get; set; }
        public bool IsMatch { get; set; }
    }
}
