using System.Collections.Generic;
using System.Windows.Automation.Peers;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents a hierarchy (tree) of modules as it is attached to topology
    /// </summary>
    public interface IDiagramViewModel : IViewModel<IDiagramView>
    {
        /// <summary>
        /// Gets or sets a value indicating whether to use big images when possible
        /// </summary>
        bool UseBigImages { get; set; }

        /// <summary>
        /// Gets root viewmodel for the topology diagram - a pseudo module
        /// representing controller
        /// </summary>
        IDiagramModuleViewModel Root { get; }

        /// <summary>
        /// Gets an enumerable representing root as a list - to use as an items source for control
        /// </summary>
        IEnumerable<IDiagramModuleViewModel> RootAsItemsSource { get; }

    }
}
