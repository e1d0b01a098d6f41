namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// A PDO mapping group of a drive: its names and the PDO mapping objects it assigns to the modules.
    /// </summary>
    public class PdoMappingGroup : IPdoMappingGroup
    {
        /// <summary>
        /// Initializes a new mapping group.
        /// </summary>
        /// <param name="displayName">The text shown for the group.</param>
        /// <param name="name">The group's name in the drive description.</param>
        /// <param name="rxPdoMapping">The Rx PDO mapping object, or null to keep each module's own.</param>
        /// <param name="txPdoMapping">The Tx PDO mapping object, or null to keep each module's own.</param>
        public PdoMappingGroup(string displayName, string name, string rxPdoMapping, string txPdoMapping)
        {
            DisplayName = displayName;
            Name = name;
            RxPdoMapping = rxPdoMapping;
            TxPdoMapping = txPdoMapping;
        }

        public string DisplayName { get; }

        public string Name { get; }

        public string RxPdoMapping { get; }

        public string TxPdoMapping { get; }

        /// <summary>
        /// The mapping object a module uses under this group: the group's own where it gives one, else the module's.
        /// </summary>
        public static string Select(string groupMapping, string moduleMapping)
        {
            return string.IsNullOrWhiteSpace(groupMapping) ? moduleMapping : groupMapping;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
