/*
 * Add-on attached to one device. It supplies configuration pages, device properties and list view
 * models, and answers capability queries by string. It is initialized over a communications
 * context, writes itself into a supplied XML element (ToXml returns a bool) and reads back with
 * FromXml.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    public interface IIntelligentDeviceExtension : IDisposable
    {
        /// <summary>Gets the descriptor of the extension.</summary>
        IIntelligentDeviceExtensionDescriptor Descriptor { get; }
        IEnumerable<IBaseDeviceConfigPage> ConfigPages { get; }
        IEnumerable<IIntelligentDeviceProperty> Properties { get; }
        IEnumerable<IModuleListViewModel> CreateListViewModels();
        bool CheckCapability(string capability);
        void Initialize(ICommunicationsContext context);
        bool ToXml(XElement xeContent);
        void FromXml(XElement xeContent);
    }
}
