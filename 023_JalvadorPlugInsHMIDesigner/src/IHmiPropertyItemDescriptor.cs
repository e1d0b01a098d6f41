namespace Jalvador.PlugIns.HMIDesigner
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using Jalvador.HMIComponents;
    using Jalvador.HMIComponents.Editor;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Defines the contract for metadata concerning properties in the property grid.
    /// </summary>
    public interface IHmiPropertyItemDescriptor : IPropertyItemDescriptor
    {
        /// <summary>
        /// Returns whether this instance has a single property host.
        /// </summary>
        bool HasSingleInstance
        {
            // True when only one property host is being edited; PropertyHosts then holds only that
            // one.
            get;
        }

        /// <summary>Provides the name of an associated member.</summary>
        string Name
        {
            get;
        }

        /// <summary>Provides access to the associated editor instance.</summary>
        PageEditor Editor
        {
            get;
        }

        /// <summary>Provides a reference to the design element currently edited.</summary>
        RootItem RootItem
        {
            get;
        }

        /// <summary>Provides access to all active property hosts (i.e. control hosts, page host and design hosts).</summary>
        IEnumerable<IPropertyHost> PropertyHosts
        {
            // Holds every active host (control, page and design hosts) when several are selected.
            // PropertyHost is the single one currently in focus.
            get;
        }

        /// <summary>Provides the active property host.</summary>
        IPropertyHost PropertyHost
        {
            get;
        }

        /// <summary>
        /// Gets the validation context working on interactive edits.
        /// </summary>
        IValidatorInEditorContext Validator
        {
            // Validation context for interactive edits; it gives editor-side information beyond
            // the plain IValidatorContext.
            get;
        }
    }
}
