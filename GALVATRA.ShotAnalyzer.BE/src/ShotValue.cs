namespace GALVATRA.ShotAnalyzer.BE
{
    /// <summary>
    /// Special values of ElementTrace.Result.
    /// </summary>
    public static class ShotValue
    {
        /// <summary>
        /// A trace point of the aiming line, not the shot: every point of a shot's trace but the
        /// shot itself carries this Result.
        /// </summary>
        public const double NoHit = -1.0;
    }
}
