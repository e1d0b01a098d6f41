/*
 * Identifies a kind of device extension by comms type, vendor ID, product ID and display name. It
 * creates that extension for a given device, its controller module and controller, and a parent
 * extension.
 */
using Jalvador.CommunicationsLibrary;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IIntelligentDeviceExtensionDescriptor : IFunctionalityProvider
    {
        KnownModuleIDs CommsType { get; }
        uint VendorID { get; }
        uint ProductID { get; }
        string DisplayName { get; }
        IIntelligentDeviceExtension CreateDeviceExtension(
            IIntelligentDevice intelligentDevice,
            IControllerModuleControl module,
            IController controller,
            IIntelligentDeviceExtension parent);
    }
}
