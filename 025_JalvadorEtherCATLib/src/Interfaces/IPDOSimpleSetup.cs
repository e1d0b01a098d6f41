using Jalvador.EtherCATLib.Models;

namespace Jalvador.EtherCATLib.Interfaces
{
    /// <summary>
    /// A ready-made PDO setup that can be offered for selection.
    /// </summary>
    public interface IPDOSimpleSetup
    {
        string DisplayName { get; }

        /// <summary>
        /// Whether the device's process data already is this setup.
        /// </summary>
        bool Match(Device device);
    }
}
