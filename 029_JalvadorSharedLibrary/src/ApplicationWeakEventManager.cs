namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Groups weak managers for application-level events, so listeners do not keep subscribers
    /// alive through the long-lived Application object.
    /// </summary>
    public static class ApplicationWeakEventManager
    {
        #region Weak Event Managers

        /// <summary>
        /// Weak event manager for wrapping the <see cref="System.Windows.Application.Deactivated"/> event
        /// </summary>
        public sealed class Deactivated
          : WeakEventManagerT<Deactivated, System.Windows.Application>
        {
            #region Overrides of WeakEventManager

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(System.Windows.Application source)
            {
                // Removing before adding keeps the handler attached at most once, so a repeated
                // StartListening for the same source never delivers the event twice.
                source.Deactivated -= DeliverEvent;
                source.Deactivated += DeliverEvent;
            }

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(System.Windows.Application source)
            {
                // Detaching a handler that was never attached does nothing, so this is harmless
                // after a failed or skipped start.
                source.Deactivated -= DeliverEvent;
            }

            #endregion
        }

        /// <summary>
        /// Weak event manager for wrapping the <see cref="System.Windows.Application.Activated"/> event
        /// </summary>
        public sealed class Activated
          : WeakEventManagerT<Activated, System.Windows.Application>
        {
            #region Overrides of WeakEventManagerT

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(System.Windows.Application source)
            {
                // The remove-then-add pair keeps exactly one DeliverEvent subscription per
                // application source.
                source.Activated -= DeliverEvent;
                source.Activated += DeliverEvent;
            }

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(System.Windows.Application source)
            {
                source.Activated -= DeliverEvent;
            }

            #endregion
        }
        #endregion Weak Event Managers
    }
}
