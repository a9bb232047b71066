/*
 * Holds display settings with defaults: old-shot alpha from 0.5 to 1.0, and five old shots.
 */
namespace GALVATRA.CompetitionSystem.BLL.Util
{
    public class VisualizeSettings
    {
        public double OldShotAlphaMaxValue { get; set; } = 1.0;
        public double OldShotAlphaMinValue { get; set; } = 0.5;
        public int CountOfOldShots { get; set; } = 5;
    }
}
