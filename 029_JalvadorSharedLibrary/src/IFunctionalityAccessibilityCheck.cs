namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Provides the ability to specify other access points for a functionality item
    /// </summary>
    public interface IFunctionalityAccessibilityCheck
    {
        /// <summary>
        /// Returns true if a particular functionality has a secondary access point
        /// </summary>
        /// <param name="key">Functionality key</param>
        /// <returns>Whether the other element is accessible</returns>
        bool IsFunctionalityAccessible(string key);

        /// <summary>
        /// Returns true if a particular UI element has a secondary access point
        /// </summary>
        /// <param name="key">UI element key</param>
        /// <returns>Whether the other element is accessible</returns>
        bool IsUIElementAccessible(string key);
    }
}
