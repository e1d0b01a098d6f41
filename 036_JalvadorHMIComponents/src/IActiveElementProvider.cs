namespace Jalvador.HMIComponents
{
    using System.Collections.Generic;

    /// <summary>
    /// The base interface for view models that provide the active element (the
    /// control the user has selected in the editing canvas).
    /// </summary>
    public interface IActiveElementProvider
    {
        /// <summary>
        /// Get the active element(s), decorated with events and properties indicating
        /// unacceptable parameters. Hence this is not the same as returning the active
        /// control from the
        /// <see cref="IEditingCanvas"/>, because <see cref="IActiveElementProvider.GetActiveElements" />
        /// can return what the ControlHost.Content property returns, which may be a wrapper
        /// with validation decorations.
        /// </summary>
        /// <returns>The active elements.</returns>
        IEnumerable<object> GetActiveElements { get; }

        /// <summary>
        /// Get all elements, decorated with events and properties indicating
        /// unacceptable parameters. Hence this is not the same as returning the
        /// controls from the
        /// <see cref="IEditingCanvas"/>, because <see cref="IActiveElementProvider.GetAllElements" />
        /// can return what the ControlHost.Content property returns, which may be a wrapper
        /// with validation decorations.
        /// </summary>
        /// <returns>All elements.</returns>
        IEnumerable<object> GetAllElements { get; }

        /// <summary>
        /// This is raised when the active element has changed.
        /// </summary>
        event System.EventHandler ActiveElementChanged;

        /// <summary>
        /// This is raised when the element collection has changed.
        /// </summary>
        event System.EventHandler ElementCollectionChanged;

        /// <summary>
        /// Set the active element(s).
        /// </summary>
        /// <param name="elements">The list of elements (can be empty), which will
        /// the new selected element(s).</param>
        void SetActiveElements(IEnumerable<object> elements);
    }
}
