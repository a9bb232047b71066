using System;
using Bravorio.Communication.BravorioApi.Contracts;

namespace Bravorio.Communication.BravorioApi.ClientLib
{
    public class ConnectionStateEventArgs : EventArgs
    {
        public ConnectionStateEventArgs(BravorioApiConnectionState newState)
        {
            NewState = newState;
        }

        public BravorioApiConnectionState NewState { get; private set; }
    }

    public class LoginResponseEventArgs : EventArgs
    {
        public LoginResponseEventArgs(bool successful)
        {
            Successful = successful;
        }

        /// <summary>
        /// False when another client is logged in under the same name.
        /// </summary>
        public bool Successful { get; private set; }
    }

    public class RCIEventArgs : EventArgs
    {
        public RCIEventArgs(RCIUnknown message)
        {
            Message = message;
        }

        public RCIUnknown Message { get; private set; }
    }

    public class DeviceListEventArgs : EventArgs
    {
        public DeviceListEventArgs(string deviceList)
        {
            DeviceList = deviceList;
        }

        /// <summary>
        /// One line per device: "ID:'...'   Info:'...'".
        /// </summary>
        public string DeviceList { get; private set; }
    }
}
