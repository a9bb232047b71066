namespace Bravorio.Communication.BravorioApi.ClientLib
{
    public enum BravorioApiConnectionState
    {
        Disconnected,
        Connected,
        /// <summary>
        /// A connect attempt did not reach the server.
        /// </summary>
        ConnectionFailed
    }
}
