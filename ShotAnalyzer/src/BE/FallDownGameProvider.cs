/*
 * Serializable game settings and high scores: auto-restart, border and rescue values, shot count,
 * and high score entries that repeat these values and list their shooters.
 */
using System;
using System.Collections.Generic;

namespace ShotAnalyzer.BE
{
  [Serializable]
  public class FallDownGameConfig
  {
    public FallDownGameConfig()
    {
      // The list starts empty rather than null, so entries can be added right away.
      this.HighScoreList = new List<FallDownGameHighScore>();
    }

    public bool HasAutoRestart { get; set; }
    public double BorderValue { get; set; }
    public double RescueValue { get; set; }
    public int ShotCount { get; set; }
    public List<FallDownGameHighScore> HighScoreList { get; set; }
  }

  [Serializable]
  public class FallDownGameHighScore
  {
    public FallDownGameHighScore()
    {
      this.Shooter = new List<FallDownGameHighScoreShooter>();
    }

    public double BorderValue { get; set; }
    public double RescueValue { get; set; }
    public int ShotCount { get; set; }
    public List<FallDownGameHighScoreShooter> Shooter { get; set; }
  }

  [Serializable]
  public class FallDownGameHighScoreShooter
  {
    public string Name { get; set; }
    public double Score { get; set; }
    public int ShotCount { get; set; }
  }
}
