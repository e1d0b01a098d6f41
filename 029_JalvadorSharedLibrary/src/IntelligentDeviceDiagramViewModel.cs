using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Diagram view model of an intelligent device (drive, axis or slice); its view is an
    /// <see cref="IntelligentDeviceView"/> and its Module is the device.
    /// </summary>
    public class IntelligentDeviceDiagramViewModel : DiagramModuleViewModel<IntelligentDeviceView>
    {
        public IntelligentDeviceDiagramViewModel(IDiagramViewModel diagramViewModel, IIntelligentDevice device)
            : base(diagramViewModel, device, () => new IntelligentDeviceView())
        {
        }

        /// <summary>
        /// The help topic of the device.
        /// </summary>
        public string HelpKeyword => (Module as IHelp)?.HelpKeyword;
    }
}
