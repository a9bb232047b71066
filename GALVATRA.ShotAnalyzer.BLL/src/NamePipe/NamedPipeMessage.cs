/*
 * Defines a callback type that hands one pipe message, as a byte array, to its handler.
 */
namespace GALVATRA.ShotAnalyzer.BLL.NamePipe
{
    public delegate void DelegateMessage(byte[] pipeMessage);
}
