/*
 * No member has an explicit number, so each takes its position from zero: Unlock is 0 and Error is
 * 10.
 */
namespace LanveRex
{
    public enum EnumStatus
    {
        Unlock,
        Trial,
        CorrectInstalled,
        FolderNotExist,
        EventMessageNotExist,
        ProduktKeyNotExist,
        RegistrationFileDefect,
        TrialOver,
        TimeManipulation,
        Unknown,
        Error
    }
}
