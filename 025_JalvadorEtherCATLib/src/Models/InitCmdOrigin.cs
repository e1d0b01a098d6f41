namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// Where an init command comes from; only User commands are writable.
    /// </summary>
    public enum InitCmdOrigin
    {
        PDO,
        Slot,
        Imported,
        User
    }
}
