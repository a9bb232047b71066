/*
 * Holds a list of SerieDiaryData and an AnalyseData for other code to set and read, with no logic
 * of its own beyond the base constructor.
 */
using System.Collections.Generic;
using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class DiaryProvider : BaseProvider
    {
        public List<SerieDiaryData> DiaryDatas { get; set; }
        public AnalyseData Analyse { get; set; }

        /// <summary>
        /// Only passes both providers to the base class; both properties stay null until assigned.
        /// </summary>
        public DiaryProvider(LoggerProvider loggerProvider,ConfigurationProvider configurationProvider)
            : base(loggerProvider, configurationProvider)
        {

        }
    }
}
