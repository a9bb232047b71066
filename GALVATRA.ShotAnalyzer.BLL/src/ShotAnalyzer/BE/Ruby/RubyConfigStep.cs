using System;
using System.Collections.Generic;


namespace ShotAnalyzer.BE.Ruby
{
    /// <summary>
    /// Beschreibt den Diagrammschritt einer Segserie
    /// </summary>
    [Serializable]
    public class RubyConfigStep
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public RubyConfigStep()
        {
            this.Invisible = false;
            // int.MinValue marks that no shot number has been set.
            this.ShotNbr = int.MinValue;
            this.IsMatch = false;
            this.CanRepeate = false;
            this.Charts = new List<RubyChartScript>();
            this.OnlineCharts = new List<RubyOutput>();
        }

        /// <summary>
        /// Gibt oder setzt ob dieser Diagrammschritt immer zu sehen ist
        /// </summary>
        public Boolean Invisible { get; set; }

        /// <summary>
        /// Gibt oder setzt ab dem wievielten Schuss der Diagrammschritt sichtbar gemacht wird
        /// </summary>
        public int ShotNbr { get; set; }

        /// <summary>
        /// Gibt oder setzt ob der Diagrammschritt erst bei einem Treffer angezeigt wird
        /// </summary>
        public Boolean IsMatch { get; set; }

        /// <summary>
        /// Gibt oder setzt ob der Diagrammschritt erneut anzuzeigen ist wenn der Schuss direkt wiederholt wird
        /// </summary>
        public Boolean CanRepeate { get; set; }

        /// <summary>
        /// Gibt oder setzt die Auallistung der Offline-Diagrammen, die in diesem Diagrammschritt angezeigt werden.
        /// </summary>
        public List<RubyChartScript> Charts { get; set; }

        /// <summary>
        /// Gibt oder setzt der Auflistung der Online-Diagrammen, die in diesem Diagrammschritt angezeigt werden.
        /// </summary>
        public List<RubyOutput> OnlineCharts { get; set; }

        /// <summary>
        /// Gibt oder setzt die Anzahl der Zeilen und Spalten des Rasters, in dem die Diagramme liegen
        /// </summary>
        public int Rows { get; set; }

        public int Columns { get; set; }

        /// <summary>
        /// Erstellt ein neues Offline-Diagramm
        /// </summary>
        /// <returns></returns>
        public RubyChartScript CreateChart()
        {
            return new RubyChartScript();
        }

        /// <summary>
        /// Erstellt ein neuen Online-Diagramm
        /// </summary>
        /// <returns></returns>
        public RubyOutput CreateOnlineChart()
        {
            return new RubyOutput();
        }

        /// <summary>
        /// Erstellt einen Kopie des Schrittes
        /// </summary>
        /// <returns></returns>
        public RubyConfigStep Copy()
        {
            RubyConfigStep c = new RubyConfigStep();

            c.CanRepeate = this.CanRepeate;
            c.Invisible = this.Invisible;
            c.IsMatch = this.IsMatch;
            c.ShotNbr = this.ShotNbr;
            c.Rows = this.Rows;
            c.Columns = this.Columns;

            // The online charts are copied; the offline charts are taken over by reference.
            c.Charts.AddRange(this.Charts);

            foreach (var output in this.OnlineCharts)
            {
                RubyOutput o = output.Copy();
                c.OnlineCharts.Add(o);
            }

            return c;
        }
    }
}
