using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents view of a module displayed on a diagram hierarchy
    /// </summary>
    public interface IDiagramModuleView : IView
    {
        /// <summary>
        /// Gets additonal size requested by the layout
        /// </summary>
        Size ModuleSize { get; }

        /// <summary>
        /// Gets enumeration of connectors needs to be overlayed with the module.
        /// </summary>
        IEnumerable<DiagramConnector> Connectors { get; }
    }
}
