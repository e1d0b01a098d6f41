namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// A named choice of PDO mapping objects that a device configuration offers; the active one is
    /// named in every module configuration.
    /// </summary>
    public interface IPdoMappingGroup
    {
        /// <summary>
        /// The text shown for the group, also the name each module configuration carries.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The group's name in the drive description.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The Rx PDO mapping object (e.g. "0x1601") this group assigns, or null where each module keeps its own.
        /// </summary>
        string RxPdoMapping { get; }

        /// <summary>
        /// The Tx PDO mapping object (e.g. "0x1A01") this group assigns, or null where each module keeps its own.
        /// </summary>
        string TxPdoMapping { get; }
    }
}
