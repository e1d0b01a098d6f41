using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface which must be implemented by any entity which is registered as a functionality
    /// </summary>
    public interface IFunctionality
    {
        /// <summary>
        /// Unique Key which maps to a UI element
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Name of the UI element, user friendly string
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Description of the UI
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Icon for the UI element
        /// </summary>
        object Icon { get; }

        /// <summary>
        /// Navigation path of the functionality (the point at which it 
        /// is grouped in the UI)
        /// </summary>
        FunctionalityPath Path { get; }

        /// <summary>
        /// Gets the configuration page for this Functionality
        /// </summary>
        /// <returns>Configuration page</returns>
        IFunctionalitySettingsPage GetConfigurator();

        /// <summary>
        /// Applies the given configuration.
        /// </summary>
        /// <param name="configuration">New configuration to apply</param>
        /// <returns>Null if successful, IFunctionalityAccessibilityCheck if additional context 
        /// menu items need to be enabled in other elements to give access to this UI Element</returns>
        IFunctionalityAccessibilityCheck ApplyConfiguration(IFunctionalityConfiguration configuration);

        /// <summary>
        /// Gets the default configuration of the functionality.
        /// </summary>
        FunctionalityConfiguration DefaultConfiguration { get; }
    }
}
