/*
 * A minimum and maximum timer period pair, plus a one-shot or periodic timer mode.
 */
namespace ShotAnalyzer.Controls
{
   public struct TimerCaps
   {
      public int periodMin;

      public int periodMax;
   }

   public enum TimerMode
   {
      OneShot = 0,

      Periodic = 1
   }
}
