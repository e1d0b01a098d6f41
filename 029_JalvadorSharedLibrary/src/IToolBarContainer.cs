namespace Jalvador.SharedLibrary
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a main console which can has multiple tool bars.
    /// Used for restoring toolbar state when windows is destroyed.
    /// </summary>
    public interface IToolBarContainer
    {
        /// <summary>
        /// Identifies the main window whose toolbars are stored under this key.
        /// </summary>
        string Key
        {
            get;
        }

        /// <summary>
        /// Names of tool bars in this console.
        /// </summary>
        IEnumerable<string> ToolBarNames
        {
            get;
        }

        /// <summary>
        /// Returns a tool bar control by its name, or null if tool bar with the given name does not exist.
        /// </summary>
        ToolBar this[string toolBarName]
        {
            get;
        }
    }
}
