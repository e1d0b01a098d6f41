using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents view model of a module displayed on a diagram hierarchy
    /// </summary>
    public interface IDiagramModuleViewModel : IViewModel<IDiagramModuleView>
    {
        /// <summary>
        /// Gets the module control this view represents
        /// </summary>
        IModuleControl Module { get; }

        /// <summary>
        /// Gets enumeration of all direct children of this module
        /// </summary>
        IEnumerable<IDiagramModuleViewModel> Children { get; }

        /// <summary>
        /// Gets or sets whether module is selected
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets topology diagram canvas position of the module
        /// </summary>
        Point TopologyPosition { get; set; }
    }

}
