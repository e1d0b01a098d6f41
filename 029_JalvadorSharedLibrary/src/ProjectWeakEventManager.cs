using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Weak managers for project events, letting views observe a project without the project
    /// holding them in memory.
    /// </summary>
    public static class ProjectWeakEventManager
    {
        #region Weak Event Managers
        /// <summary>
        /// Weak event manager for wrapping the <see cref="INotifyPropertyChanged.PropertyChanged"/> event
        /// </summary>
        public sealed class PropertyChanged
            : WeakEventManagerT<PropertyChanged, IProject>
        {
            #region Overrides of WeakEventManager

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(IProject source)
            {
                // Removing first guarantees a single subscription even if listening is started
                // again for the same project.
                source.PropertyChanged -= DeliverEvent;
                source.PropertyChanged += DeliverEvent;
            }

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(IProject source)
            {
                source.PropertyChanged -= DeliverEvent;
            }

            #endregion
        }

        #endregion Weak Event Managers
    }
}
