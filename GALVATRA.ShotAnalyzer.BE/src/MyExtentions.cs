/*
 * JustNow ignores its DateTime receiver and returns HiPerfTimer.GetDate() instead.
 */
namespace GALVATRA.ShotAnalyzer.BE
{
    public static class MyExtentions
    {
        public static System.DateTime JustNow(this System.DateTime dateTime)
        {
            return HiPerfTimer.GetDate();
        }
    }
}
