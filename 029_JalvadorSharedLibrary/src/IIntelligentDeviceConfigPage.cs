using System.Xml.Serialization;
using System.Windows;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// One page of a device's configuration UI; the pages can form a tree through Parent.
    /// </summary>
    public interface IIntelligentDeviceConfigPage : IHelp
    {
        string DisplayName { get; }
        ResourceKey IconKey { get; }
        IIntelligentDevice Device { get; }
        bool IsAdvanced { get; }

        /// <summary>
        /// The host is passed in so the view can interact with the control that shows it.
        /// </summary>
        UIElement CreateView(IDevicePageHostControl host);

        /// <summary>
        /// Allows the configuration pages to be created with a hierarchy to them.
        /// </summary>
        IIntelligentDeviceConfigPage Parent { get; }
    }
}
