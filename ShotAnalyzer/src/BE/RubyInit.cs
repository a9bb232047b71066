/*
 * Holds the scripts to run automatically and builds a RubyScript from a type name and a file path.
 */
using System;
using System.Collections.Generic;
using ShotAnalyzer.BE.Ruby;

namespace ShotAnalyzer.BE
{
  [Serializable]
  public class RubyInit
  {
    public RubyInit()
    {
      this.AutoRunScripts = new List<RubyScript>();
    }
    public List<RubyScript> AutoRunScripts { get; set; }
		public RubyScript CreateRubyScript(string scripttype, string file)
		{
			RubyScriptTyp val;
			// The text must parse as a RubyScriptTyp member name or number, or an exception is
			// thrown.
			if (Enum.TryParse<RubyScriptTyp>(scripttype, out val))
			{
				return new RubyScript()
				{
					ScriptType = val,
					ScriptFile = file,
				};
			}
			throw new Exception("Der Script-Type ist nicht bekannt. Value: " + val);
		}
  }
}
