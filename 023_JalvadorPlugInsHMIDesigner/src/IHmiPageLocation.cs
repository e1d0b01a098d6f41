namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Unique ids for a design and a page location. The stored primary key part is always zero when
    /// read from a file, so the index part tells locations apart.
    /// </summary>
    internal interface IHmiPageLocation
    {
        /// <summary>
        /// Combines the built-in primary key of the HMI design item (always initialized to zero when reading an actual file) with the 1-based page index.
        /// </summary>
        /// <value>
        /// The design unique ID.
        /// </value>
        long DesignID { get; }

        /// <summary>
        /// Combines the built-in primary key of the HMI page item (always initialized to zero when reading an actual file) with the zero-based item index.
        /// </summary>
        /// <value>
        /// The page unique ID.
        /// </value>
        long PageID { get; }
    }
}
