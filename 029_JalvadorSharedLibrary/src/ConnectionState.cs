namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Connection states; External is negative, so a check such as greater than Disconnected treats
    /// it as not connected.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Asked for when the link is lost on a fatal error (a buffer overrun): the connection
        /// goes offline. Negative like External, so no check counts it as connected.
        /// </summary>
        FatalError  = -2,   // this build's own value
        External    = -1,
        Disconnected = 0,   // NOT CONNECTED
        /// <summary>
        /// The values from here on increase by one from zero; the states are compared by their
        /// numeric values, so new members must go after ConnSync.
        /// </summary>
        ConnDirect,         // CONNECTED DIRECTED
        ConnTool,           // CONNECTED com2 thread
        ConnSync,           // CONNECTED DIRECTED but no run time things like sercos
        /// <summary>The IEC plug-in's names for a direct connection.</summary>
        Connected = ConnDirect,
        LoggedOn = ConnDirect,
        // Other names callers use: Online is any connection from the direct one on; Controller
        // and ConnectedAndLoggedIn the project's synchronised connection (as the program's
        // editors take it).
        Online = ConnDirect,
        Controller = ConnSync,
        ConnectedAndLoggedIn = ConnSync
    }
}
