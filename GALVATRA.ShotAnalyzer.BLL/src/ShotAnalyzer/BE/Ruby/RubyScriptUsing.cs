using System;


namespace ShotAnalyzer.BE.Ruby
{
    /// <summary>
    /// Contains information about used ruby scripts.
    /// </summary>
    [Serializable]
    public class RubyScriptUsing
    {
        /// <summary>
        /// Fetches or sets the path to the ruby script.
        /// </summary>
        public string ScriptFile { get; set; }


        /// <summary>
        /// A public field, not a property, with an initial value of 100.
        /// </summary>
        public int ActualVersion = 100;

    }
}
