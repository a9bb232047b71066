/*
 * Bundles the results of a load (shot traces keyed by number, diary data, analysis data and the
 * shared diary configuration) into one object.
 */
using System.Collections.Generic;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;



namespace ShotAnalyzer.Utilities
{
    public class LoadResults
    {
        public Dictionary<int, List<ElementTrace>> Shots { get; set; }
        public List<SerieDiaryData> Diaries { get; set; }
        public AnalyseData Analyse { get; set; }
        public DiaryConfig CommonDiaryDatas { get; set; }
    }
}
