/*
 * Describes one audio clip: its file path and, for spoken-command clips, the command and language
 * parsed from the file name.
 */
#region Namespaces

using GALVATRA.ShotAnalyzer.BE.Enums;

#endregion

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class AudioFile
    {
        #region Properties

        public string Language { get; set; }

        public FinalCommands Command { get; set; }

        public string File { get; set; }

        #endregion
    }
}
