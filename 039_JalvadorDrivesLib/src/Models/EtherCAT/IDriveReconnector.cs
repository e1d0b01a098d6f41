using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Provides the required logic to connect controller module and drive data and functionality.
    /// </summary>
    /// <remarks>Refactoring: Stage1: Moved from Jalvador.DrivesLib.Models.EtherCAT.OnlineDriveProvider  
    /// and motion modules.
    /// </remarks>
    public interface IDriveReconnector : IAxisProvider
    {
        /// <summary>
        /// Executes all actions required to link controller module and drive awareness of each other in run time environment.
        /// </summary>
        /// <param name="device">Fully functional JalvadorDevice or controller module representing an actor that can issue commands and retrieve FW version from the drive.</param>
        /// <param name="module">Instance of a drive</param>
        /// <param name="fwVersion">Firmware version retrieved from the drive</param>
        Drive OnDriveDiscovered(IIntelligentDevice device, IControllerModuleControl module, string fwVersion);

        /// <summary>
        /// Check ability to provide the required behaviour.
        /// </summary>
        /// <param name="module">Drive component ID</param>
        /// <returns> True if the reconnector provides the required logic for the module</returns>
        bool Match(Module module);
    }
}
