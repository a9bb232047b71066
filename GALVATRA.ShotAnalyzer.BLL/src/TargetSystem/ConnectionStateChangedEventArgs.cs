/*
 * Event arguments holding one ConnectionState; the setter is private, so the value is set only
 * through the constructor.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        public ConnectionState ConnectionState { get; private set; }
    }
}
