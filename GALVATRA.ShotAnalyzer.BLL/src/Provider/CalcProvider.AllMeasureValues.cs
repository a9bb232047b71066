using GALVATRA.ShotAnalyzer.BE;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// The piece of CalcProvider that takes the ShotSourceProvider; it builds together with
    /// ShotSourceProvider.
    /// </summary>
    public partial class CalcProvider
    {
        /// <summary>
        /// Berechnet alle Messwerte des Schusses (Phase 1 to 3, Ruhe, Teiler, Zeit im Ring
        /// phase2TtShotValue) after the shot source has cut its trace to the unbroken run of
        /// samples around the shot (ShotSourceProvider.CleanUp). index and diaryIndex are the
        /// callers' shot counters; the values depend on the shot and its trace only.
        /// </summary>
        public void CalcAllMeasureValues(ElementTrace shot, List<ElementTrace> trace, int index, ShotSourceProvider shotSourceProvider, double phase2TtShotValue, int diaryIndex = 0)
        {
            shotSourceProvider.CleanUp(trace);
            CalcMeasureValues(shot, trace, phase2TtShotValue);
        }
    }
}
