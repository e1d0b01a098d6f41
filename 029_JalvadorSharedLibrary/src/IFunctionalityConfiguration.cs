using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface for getting a configuration
    /// </summary>
    public interface IFunctionalityConfiguration
    {
        /// <summary>
        /// Gets the key
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Gets a value indicating whether this feature is enabled
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Gets a value indicating whether this feature is using default settings
        /// </summary>
        bool UseDefault { get; }

        /// <summary>
        /// XML representation of the configuration.
        /// </summary>
        XElement Configuration { get; }
    }
}
