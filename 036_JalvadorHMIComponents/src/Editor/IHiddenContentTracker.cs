namespace Jalvador.HMIComponents.Editor
{
    using System;

    /// <summary>
    /// Tracks the number of elements in the design space that cannot be seen
    /// although they are present in the HMI file.
    /// </summary>
    public interface IHiddenContentTracker
    {
        /// <summary>
        /// Current number of elements that cannot be seen.
        /// </summary>
        int InvisibleHosts { get; }

        /// <summary>
        /// Raised when the number of invisible hosts changes. Unsubscribed
        /// when the object is disposed.
        /// </summary>
        event EventHandler InvisibleHostsChanged;
    }

}
