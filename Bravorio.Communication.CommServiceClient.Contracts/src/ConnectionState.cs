/*
 * Names the three states that IsConnected and ConnectionChanged report.
 */
namespace Bravorio.Communication.CommServiceClient.Contracts
{
    public enum ConnectionState
    {
        Disconnected,
        Unregistered,
        Registered
    }
}
