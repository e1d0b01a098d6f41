namespace Jalvador.HMI.Support
{
    /// <summary>
    /// The action parser's log level: verbose detail, written at TelteRix.Verbosity.FULL.
    /// </summary>
    public enum JalvadorLogFlags
    {
        verbose = (int)TelteRix.Verbosity.FULL
    }
}
