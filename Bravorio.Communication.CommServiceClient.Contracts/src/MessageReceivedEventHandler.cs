/*
 * Declares the handler signature for the socket interface's OnReceive event.
 */
namespace Bravorio.Communication.CommServiceClient.Contracts
{
    public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);
}
