using System;

namespace ShotAnalyzer.BE
{
  /// <summary>
  /// Serializable game settings: border value, shot count and auto-restart.
  /// </summary>
  [Serializable]
  public class TenthsGameConfig
  {
    public double BorderValue { get; set; }
    public int ShotCount { get; set; }
    public bool HasAutoRestart { get; set; }
  }
}
