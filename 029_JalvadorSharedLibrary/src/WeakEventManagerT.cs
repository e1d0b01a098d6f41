using System;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base class for WeakEventManagers.  It improves the usability & type safety of WeakEventManager,
    /// while doing no more than the code you would write by hand to use an arbitrary WeakEventManager.
    /// </summary>
    /// <typeparam name="TManager">The type of the WeakEventManager (the "subclass").</typeparam>
    /// <typeparam name="TEventSource">The type of the source of the event.</typeparam>
    public abstract class WeakEventManagerT<TManager, TEventSource> : WeakEventManager
       where TManager : WeakEventManagerT<TManager, TEventSource>, new()
       where TEventSource : class
    {
        #region abstract methods

        /// <summary>
        /// Called when the first listener is added.
        /// </summary>
        /// <param name="source">The source on which to start listening.</param>
        protected abstract void StartListening(TEventSource source);

        /// <summary>
        /// Called when the last listener is removed.
        /// </summary>
        /// <param name="source">The source on which to stop listening.</param>
        protected abstract void StopListening(TEventSource source);

        #endregion

        #region public helpers

        /// <summary>
        /// Add a listener.
        /// </summary>
        /// <param name="source">The source on which to listen.</param>
        /// <param name="listener">The listener to add.</param>
        public static void AddListener(TEventSource source, IWeakEventListener listener)
        {
            // WeakEventManager calls StartListening when the first listener is added for a source.
            CurrentManager.ProtectedAddListener(source, listener);
        }

        /// <summary>
        /// Remove a listener.
        /// </summary>
        /// <param name="source">The source to stop listening on.</param>
        /// <param name="listener">The listener to remove.</param>
        public static void RemoveListener(TEventSource source, IWeakEventListener listener)
        {
            // WeakEventManager calls StopListening after the last listener for a source goes.
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        #endregion

        #region WeakEventManager hooks

        /// <summary>
        /// Start listening to the source.
        /// </summary>
        /// <param name="source">The source on which to listen.</param>
        protected sealed override void StartListening(object source)
        {
            // The cast throws InvalidCastException if the source is not a TEventSource.
            if (source == null)
                throw new ArgumentNullException("source");
            StartListening((TEventSource)source);
        }

        /// <summary>
        /// Stop listening to the source.
        /// </summary>
        /// <param name="source">The source on which to listen.</param>
        protected sealed override void StopListening(object source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            StopListening((TEventSource)source);
        }

        /// <summary>
        /// Returns the <seealso cref="WeakEventManager"/>, creating one if necessary.
        /// </summary>
        protected static TManager CurrentManager
        {
            get
            {
                Type managerType = typeof(TManager);
                // WeakEventManager keeps its managers per dispatcher thread, so each UI thread
                // gets its own TManager, created on first use. This needs TManager's public
                // parameterless constructor.
                TManager manager = (TManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new TManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }

        #endregion
    }
}
