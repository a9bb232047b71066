using System;
using System.IO;

namespace ShotAnalyzer.BE.Ruby
{
    /// <summary>
    /// Ruby script type.
    /// </summary>
    public enum RubyScriptTyp
    {
        /// <summary>
        /// Numbering starts at 1, so default(RubyScriptTyp), which is 0, is not a named member.
        /// </summary>
        Start = 1,
        Stop,
        Close,
        Match
    }


    /// <summary>
    /// Contains information about ruby scripts.
    /// </summary>
    [Serializable]
    public class RubyScript
    {
        /// <summary>
        /// Fetches or sets the script type.
        /// </summary>
        public RubyScriptTyp ScriptType { get; set; }

        /// <summary>
        /// Fetches or sets the path to the ruby script.
        /// </summary>
        public string ScriptFile { get; set; }

        /// <summary>
        /// Shows only the file name. A null ScriptFile gives an empty string.
        /// </summary>
        public override string ToString()
        {
            return $"{Path.GetFileName(ScriptFile)}";
        }



    }
}
