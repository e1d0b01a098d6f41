using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// What the drive tools ask of the controller's module controls and devices.
    /// </summary>
    public static class ModuleControlExtensions
    {
        /// <summary>
        /// Initializes the module; one that is not controlling the communications (a tool that only reads through
        /// it) is initialized as the controller does, neither remotely nor forced.
        /// </summary>
        public static void Initialize(this IModuleControl module, bool controllingComms, ICommunicationsContext context)
        {
            module.Initialize(controllingComms, false, context);
        }

        /// <summary>
        /// The drive object of an EtherCAT device, as DeviceExtension_EtherCAT.FindDriveInstance finds it.
        /// </summary>
        public static Drive FindDriveInstance(this IIntelligentDevice device, out int position)
        {
            return DeviceExtension_EtherCAT.FindDriveInstance(device, out position);
        }
    }
}
