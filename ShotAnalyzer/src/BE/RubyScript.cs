/*
 * Links a script file to its script type; ToString shows only the file name, without its folder.
 */
using System;
using System.IO;

namespace ShotAnalyzer.BE
{
  [Serializable]
  public class RubyScript
  {
    public RubyScriptTyp ScriptType { get; set; }
    public String ScriptFile { get; set; }
    public override string ToString()
    {
      return String.Format("{0}", Path.GetFileName(ScriptFile));
    }
  }
}
