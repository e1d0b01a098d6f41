using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Class which allows a UI element to be registered with the settings system
    /// and given security access control rights
    /// </summary>
    public interface IFunctionalityUIComponent
    {
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description of the UI element used in the settings page when the element is selected</value>
        string Description { get; }

        /// <summary>
        /// Gets the keys of the functionalities related to the UI element.
        /// </summary>
        IEnumerable<string> Functionalities { get;}

        /// <summary>
        /// Gets or sets the UI element.
        /// </summary>
        /// <value>The UI element.</value>
        FrameworkElement UIElement { get; set; }

        /// <summary>
        /// Unique Key for the element. If key is null or empty then this item will be treated
        /// as a UI functionality decoration only. Target and Text are renamed as Image path and
        /// Description relative to the GUI components info
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Used by the settings control to display the UI element as a TREE structure
        /// </summary>
        string Target { get; }

        /// <summary>
        /// Used by the settings control to display the UI element as a TREE structure
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Whether the element is reachable under the current settings.
        /// </summary>
        bool IsAccessible { get; set; }
    }
}
