using System;

namespace ShotAnalyzer.BE
{
	/// <summary>
	/// Serializable record of a script file; ActualVersion starts at 100.
	/// </summary>
	[Serializable]
	public class RubyScriptUsing
	{
		public Int32 ActualVersion = 100;
		public string ScriptFile { get; set; }
	}
}
