using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Weak managers for window events, so subscribers to a window are not held alive by that
    /// window.
    /// </summary>
    public static class WindowWeakEventManager
    {
        #region Weak Event Managers

        /// <summary>
        /// Weak event manager for wrapping the <see cref="Window.Closed"/> event
        /// </summary>
        public sealed class Closed : WeakEventManagerT<Closed, Window>
        {
            #region Overrides of WeakEventManager

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(Window source)
            {
                // The remove-then-add pattern keeps one handler per window, so Closed is delivered
                // once per listener.
                source.Closed -= DeliverEvent;
                source.Closed += DeliverEvent;
            }

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(Window source)
            {
                source.Closed -= DeliverEvent;
            }

            #endregion
        }

        /// <summary>
        /// Weak event manager for wrapping the <see cref="Window.LocationChanged"/> event
        /// </summary>
        public sealed class LocationChanged
            : WeakEventManagerT<LocationChanged, Window>
        {
            #region Overrides of WeakEventManager

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(Window source)
            {
                // LocationChanged fires repeatedly while a window is dragged, so a duplicate
                // subscription here would multiply every delivery.
                source.LocationChanged -= DeliverEvent;
                source.LocationChanged += DeliverEvent;
            }

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(Window source)
            {
                source.LocationChanged -= DeliverEvent;
            }

            #endregion
        }

        /// <summary>
        /// Weak event manager for wrapping the <see cref="Window.Activated"/> event
        /// </summary>
        public sealed class Activated
          : WeakEventManagerT<Activated, Window>
        {
            #region Overrides of WeakEventManagerT

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(Window source)
            {
                // Same single-subscription guarantee as the other window managers.
                source.Activated -= DeliverEvent;
                source.Activated += DeliverEvent;
            }

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(Window source)
            {
                source.Activated -= DeliverEvent;
            }

            #endregion
        }

        /// <summary>
        /// Weak event manager for wrapping the <see cref="Window.Deactivated"/> event
        /// </summary>
        public sealed class Deactivated
          : WeakEventManagerT<Deactivated, Window>
        {
            #region Overrides of WeakEventManager

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(Window source)
            {
                // Removing first keeps Deactivated delivery to one per listener.
                source.Deactivated -= DeliverEvent;
                source.Deactivated += DeliverEvent;
            }

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(Window source)
            {
                source.Deactivated -= DeliverEvent;
            }

            #endregion
        }
        #endregion Weak Event Managers
    }
}
