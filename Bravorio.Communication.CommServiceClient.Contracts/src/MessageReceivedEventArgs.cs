/*
 * Carries one received RemoteCommand to OnReceive handlers; the command is set once in the
 * constructor and exposed read-only.
 */
using System;
using Bravorio.Communication.Common;

namespace Bravorio.Communication.CommServiceClient.Contracts
{
    public class MessageReceivedEventArgs : EventArgs 
    {
        private RemoteCommand mRemoteCommand;

        public MessageReceivedEventArgs(RemoteCommand remoteCommand)
        {
            mRemoteCommand = remoteCommand;
        }

        public RemoteCommand RemoteCommand
        {
            get { return mRemoteCommand; }
        }
    }
}
