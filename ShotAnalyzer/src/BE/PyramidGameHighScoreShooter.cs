/*
 * Serializable high score entry holding a shooter's name, score and shot count.
 */
using System;

namespace ShotAnalyzer.BE
{
  [Serializable]
  public class PyramidGameHighScoreShooter
  {
    public string Name { get; set; }
    public double Score { get; set; }
    public int ShotCount { get; set; }
  }
}
