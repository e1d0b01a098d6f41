namespace Jalvador.HMIComponents
{
    using System;
    using Jalvador.HMIComponents.Editor;
    using Jalvador.TGDLib;
    using OwnResources = Jalvador.HMIComponents.Editor.Resources;

    /// <summary>
    /// Holds information describing a HMI component that is to be added to source
    /// code. The description does not know which language the component is for.
    /// </summary>
    public interface IHMIComponentDescription
    {
        /// <summary>
        /// The component descriptor.
        /// </summary>
        object ComponentDescriptor { get; }

        /// <summary>
        /// The full name of the type that is described, hence the concetenation of
        /// the name space and the actual type name, delimited by a full stop.
        /// </summary>
        string ComponentTypeName { get; }

        /// <summary>
        /// Name of the component (instance name), identifies the component type.
        /// </summary>
        string ComponentName { get; }

        /// <summary>
        /// Name of the component assembly that contains the component type.
        /// </summary>
        string ComponentAssemblyName { get; }    

        /// <summary>
        /// Full path to the image showing a thumbnail of the control (for display purposes only).
        /// </summary>
        Uri Preview { get; }

        /// <summary>
        /// Resources provided by the HMI component.
        /// </summary>
        OwnResources Resources { get;  }
    }
}
