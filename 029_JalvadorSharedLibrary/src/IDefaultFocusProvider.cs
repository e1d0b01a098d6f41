using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Provides suggestion how to focus a particular editor
    /// </summary>
    public interface IDefaultFocusProvider
    {
        /// <summary>
        /// Element to give keyboard focus to when the editor activates.
        /// </summary>
        IInputElement FocusTarget { get; }
    }
}
