namespace ShotAnalyzer.BLL
{
    using ShotAnalyzer.BE.Enums;

    /// <summary>
    /// Holds the currently selected target type and calibre.
    /// </summary>
    public class TargetProvider
    {
        /// <summary>
        /// Enthält den aktuellen Scheibenstyle
        /// </summary>
        public Target ActualTargetType { get; set; }

        /// <summary>
        /// Enthält den aktuellen Kaliber
        /// </summary>
        public Kaliber ActualKaliber { get; set; }
    }
}
