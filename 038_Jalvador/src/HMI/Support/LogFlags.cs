namespace Jalvador.HMI.Support
{
    /// <summary>
    /// The design file reader's log level: information about what it loads, written above
    /// warnings and below TelteRix.Verbosity.FULL (this build's own value).
    /// </summary>
    public enum LogFlags
    {
        Information = 3                         // this build's own value
    }
}
