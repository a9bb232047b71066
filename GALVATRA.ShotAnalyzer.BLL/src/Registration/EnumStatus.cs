using System.Timers;

namespace GALVATRA.ShotAnalyzer.BLL.Registration
{
    /// <summary>
    /// No explicit values are given, so each member's numeric value follows its position starting
    /// at Unlock = 0. Reordering the members would change any stored or compared numbers.
    /// </summary>
    public enum EnumStatus
    {
        Unlock ,
        Trial,
        CorrectInstalled ,
        FolderNotExist ,
        EventMessageNotExist ,
        ProduktKeyNotExist ,
        RegistrationFileDefect ,
        TrialOver ,
        TimeManipulation ,
        Unknown ,
        Error ,
        // FileProvider's name for a licensed program (kept last, so no value above moves)
        NoError = Unlock,
    }
}
