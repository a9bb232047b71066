/*
 * Holds fixed string names for four digital channel commands and, set apart from them, one name
 * for an input value.
 */
namespace Bravorio.Communication.Common
{
    public class UsbBoardCommands
    {
        public const string cClearDigitalChannel = "ClearDigitalChannel";
        public const string cSetDigitalChannel = "SetDigitalChannel";
        public const string cGetDigitalInputValue = "GetDigitalInputValue";
        public const string cReadAllDigital = "ReadAllDigital";

        public const string cInputValue = "InputValue";
    }
}
