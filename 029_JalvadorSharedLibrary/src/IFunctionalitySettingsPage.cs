using System.Windows;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface for connecting a UI element with a Settings Page
    /// </summary>
    public interface IFunctionalitySettingsPage : IXmlSerializable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        bool IsReadOnly { get; set; }

        /// <summary>
        /// An Event which if implemented allows the user to preview the IU element
        /// Suppose they have clicked on the current preview. If they then click on
        /// New button and want to preview on a selected UI Element, this method
        /// should be called to revert any previous settings
        /// </summary>
        event ChangeUIElementPreview OnPreviewUIElementChange;

        /// <summary>
        /// The functionality item this settings page relates to
        /// </summary>
        IFunctionality Functionality { get; }

        /// <summary>
        /// Method for binding a IU element to a settings page
        /// </summary>
        /// <param name="uiElement">The UI element</param>
        void UpdateSelection(object uiElement);
    }
}
