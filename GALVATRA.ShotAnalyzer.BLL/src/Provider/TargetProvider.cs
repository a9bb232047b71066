using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// Shared selection state: the current target, the calibre and whether holding areas are shown.
    /// </summary>
    public class TargetProvider
    {
        #region Eigenschaften
        /// <summary>
        /// Aktuell ausgewählter type
        /// </summary>
        public BE.Enums.Target ActualTargetType { get; set; }
        /// <summary>
        /// Aktuell ausgewähltes Kalibre
        /// </summary>
        public BE.Enums.Kaliber ActualKaliber { get; set; }
        /// <summary>
        /// Halteflächen Anzeige
        /// </summary>
        public bool IsHoldingAreaActive { get; set; }
        #endregion Eigenschaften
    }
}
