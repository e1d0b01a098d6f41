using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.RemoteDeviceLib.ViewModels
{
    /// <summary>
    /// Optional interface that gateway views can implement to participate
    /// in save/load/apply of their gateway-specific configuration.
    /// </summary>
    public interface IGatewayConfiguration
    {
        /// <summary>
        /// Configures using an appropriate string.
        /// </summary>
        void FromString(string configuration);
        /// <summary>
        /// Do we have a configuration string.
        /// </summary>
        bool HasConfiguration { get; }
        /// <summary>
        /// Loads configuration from the gateway.
        /// </summary>
        void Load(IRemoteDeviceGateway gateway, ICommunicationsContext context);
        /// <summary>
        /// Applies configuration to the gateway.
        /// </summary>
        void Apply(IRemoteDeviceGateway gateway, ICommunicationsContext context);
    }

}
