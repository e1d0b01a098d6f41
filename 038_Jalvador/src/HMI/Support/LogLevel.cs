namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Log levels of the page and event code, on TelteRix.Verbosity's scale (this build's own
    /// values): a warning is written above errors-only verbosity, verbose detail at FULL.
    /// </summary>
    public enum LogLevel
    {
        Warning = 2,                            // this build's own value
        Verbose = (int)TelteRix.Verbosity.FULL
    }
}
