namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Connection states; External is negative, so a check such as greater than Disconnected treats
    /// it as not connected.
    /// </summary>
    public enum ConnectionState
    {
        External    = -1,
        Disconnected = 0,   // NOT CONNECTED
        /// <summary>
        /// The values from here on increase by one from zero; the states are compared by their
        /// numeric values, so new members must go after ConnSync.
        /// </summary>
        ConnDirect,         // CONNECTED DIRECTED
        ConnTool,           // CONNECTED com2 thread
        ConnSync            // CONNECTED DIRECTED but no run time things like sercos
    }
}
