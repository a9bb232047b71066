namespace Bravorio.Communication.CommServiceClient.Contracts
{
    /// <summary>
    /// Internal and not derived from EventArgs; ConnectionChanged reports a ConnectionState value
    /// rather than this type.
    /// </summary>
    class ConnectionChangedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionChangedEventArgs"/> class.
        /// </summary>
        public ConnectionChangedEventArgs()
        {
        }
    }
}
