using System;

namespace GALVATRA.ShotAnalyzer.Core
{
    /// <summary>
    /// Hands a second start's command line to the running instance (App.SingleInstanceCallback).
    /// </summary>
    public class InstanceCallbackEventArgs : EventArgs
    {
        public InstanceCallbackEventArgs(string[] commandLineArgs)
        {
            this.CommandLineArgs = commandLineArgs;
        }

        public string[] CommandLineArgs { get; private set; }
    }
}
