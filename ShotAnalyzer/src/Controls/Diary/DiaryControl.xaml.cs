using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;

namespace ShotAnalyzer.Controls.Diary
{
    /// <summary>
    /// Das Tagebuch der Probe oder der Wertung: die gemeinsamen Angaben (Wetter, Munition, Visier ...),
    /// je zehn Schüsse eine Serie mit Trefferbild, Visier und Tunnel, und das Gesamtbild.
    /// </summary>
    public partial class DiaryControl : UserControl
    {
        /// <summary>
        /// Breite einer Serie; DiarySerieControl richtet seine Schriftgröße danach.
        /// </summary>
        private const double SerieWidth = 260;

        public DiaryControl()
        {
            InitializeComponent();
        }

        public bool IsMatch { get; set; }

        public Target TargetType { get; set; }

        public Kaliber Kaliber { get; set; }

        /// <summary>
        /// firsts: der Schuss jeder Serie der Schussliste (Result != -1), lists: dieselben Einträge
        /// mit allen Elementen; start und end begrenzen den Abschnitt (Probe oder Wertung).
        /// </summary>
        public void InitControl(List<ElementTrace> firsts, List<List<ElementTrace>> lists, DateTime start, DateTime end)
        {
            Series.Children.Clear();
            CommonDatas.InitControl();
            if (firsts == null || firsts.Count == 0)
                return;

            var serieStart = start;
            for (int i = 0; i < firsts.Count; i += 10)
            {
                var shots = firsts.Skip(i).Take(10).ToList();
                var elridexShots = lists.Skip(i).Take(10).ToList();
                // Eine Serie endet mit ihrem letzten Element, die nächste beginnt dort
                var serieEnd = i + 10 >= firsts.Count ? end : elridexShots.Last().Last().Time;
                var serie = new DiarySerieControl { Width = SerieWidth, Height = SerieWidth * 1.6, Start = serieStart, End = serieEnd };
                Series.Children.Add(serie);
                serie.InitControl(shots, elridexShots, i + 1);
                serieStart = serieEnd;
            }

            var total = new DiarySerieControl { Width = SerieWidth, Height = SerieWidth * 1.6, IsTotal = true, Start = start, End = end };
            Series.Children.Add(total);
            total.InitControl(firsts, lists, 1);
        }
    }
}
