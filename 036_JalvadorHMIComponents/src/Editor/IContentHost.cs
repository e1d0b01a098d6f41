namespace Jalvador.HMIComponents.Editor
{
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Base interface for content hosts.
    /// </summary>
    public interface IContentHost
    {
        /// <summary>
        /// Editor to which the host belongs.
        /// </summary>
        HMIEditor Editor { get; }

        /// <summary>
        /// The value of the <see cref="ControlHost.Content"/> property.
        /// </summary>
        object Content { get; }

        /// <summary>
        /// The name of the content host.
        /// </summary>
        string ContentName { get; }

        /// <summary>
        /// IPropertyHost: All PropertyHost instances.
        /// </summary>
        IEnumerable<IPropertyHost> PropertyHosts { get; }

        /// <summary>
        /// IEventHost: All EventHost instances.
        /// </summary>
        IEnumerable<IEventHost> EventHosts { get; }

        /// <summary>
        /// Returns the value of a particular property of the <c>Content</c>.
        /// Can be either a .... of the <c>Content</c>, hence can access
        /// a sub-level of the <c>Content</c>.
        /// </summary>
        /// <param name="descriptor">Property descriptor.</param>
        /// <returns>Value.</returns>
        object GetValueThroughDescriptor(PropertyDescriptor descriptor);

        /// <summary>
        /// Sets the value for a particular property of the <c>Content</c>.
        /// Can be either a .... of the <c>Content</c>, hence can access
        /// a sub-level of the <c>Content</c>.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="descriptor">Property descriptor.</param>
        void SetValueThroughDescriptor(object value, PropertyDescriptor descriptor);
    }
}
