using System;
using System.Collections.Generic;

namespace ShotAnalyzer.BE.Ruby
{
    /// <summary>
    /// Beschreibt die Reihenfolge der Diagramme
    /// </summary>
    [Serializable]
    public class RubyConfig
    {
        public RubyConfig()
        {
            this.Steps = new List<RubyConfigStep>();
        }

        /// <summary>
        /// Gibt oder setzt die Diagrammschritte
        /// </summary>
        public List<RubyConfigStep> Steps { get; set; }

        /// <summary>
        /// Erstellt neue Diagrammschritt
        /// </summary>
        /// <returns></returns>
        public RubyConfigStep CreateStep()
        {
            return new RubyConfigStep();
        }

        /// <summary>
        /// Erstellt ein Abbild des RubyConfig
        /// </summary>
        /// <returns></returns>
        public RubyConfig Copy()
        {
            // Each step is copied through RubyConfigStep.Copy, so the copy shares no step objects
            // with this instance.
            RubyConfig c = new RubyConfig();
            foreach (var step in this.Steps)
            {
                RubyConfigStep s = step.Copy();
                c.Steps.Add(s);
            }
            return c;
        }
    }
}
