using System;
using System.IO;

namespace ShotAnalyzer.BE.Ruby
{
    /// <summary>
    /// Stellt ein Diagramm für die Auswertung dar
    /// </summary>
    [Serializable]
    public class RubyChartScript
    {
        /// <summary>
        /// Gibt oder setzt eine Referenznummer für dieses Diagramm
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Gibt oder setzt den Skript-Dateinamen dieses Diagramms
        /// </summary>
        public string ScriptFile { get; set; }

        /// <summary>
        /// Gibt oder setzt die Zelle (und ihre Spannweite) im Raster des Diagrammschritts
        /// </summary>
        public int Row { get; set; }

        public int RowSpan { get; set; }

        public int Column { get; set; }

        public int ColumnSpan { get; set; }

        public override string ToString()
        {
            // Shows only the file name of ScriptFile, without the directory.
            return string.Format("{0} {1}", Number, Path.GetFileName(ScriptFile));
        }
    }
}
