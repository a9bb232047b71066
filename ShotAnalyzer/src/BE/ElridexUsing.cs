using System;
using System.Collections.Generic;

namespace ShotAnalyzer.BE
{
  [Serializable]
  public class ElridexUsing
  {
    public List<ElridexUsingItem> UsingList { get; set; }
    public int ActualVersion = 100;
  }

  [Serializable]
  public class ElridexUsingItem
  {
    public int Number { get; set; }
    public string Title { get; set; }
    public int MainWindowHandle { get; set; }
    public int UsingCount { get; set; }

		/// <summary>
		/// The text is German and reads the use count, for example 3 gives "Elridex Verwendet: 3
		/// mal".
		/// </summary>
		public override string ToString()
    {
      return "Elridex Verwendet: " + this.UsingCount + " mal";
    }
  }
}
