namespace Jalvador.SharedLibrary.PerformanceTracking
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Process-wide list of trackers, so a display can enumerate every tracker without holding
    /// references to them.
    /// </summary>
    public static class PerformanceTrackerRegistry
    {
        public static event EventHandler<CollectionChangeEventArgs> CollectionChanged;

        /// <summary>
        ///     Registers a tracker for updates on thread scheduling times.
        /// </summary>
        public static void Register(IPerformanceTracker tracker)
        {
            lock (_dataLock)
            {
                _trackers.Add(tracker);
            }

            // The event is raised outside the lock, so handlers may call back into the registry
            // without deadlocking. It is raised even when Remove found nothing.
            CollectionChanged?.Invoke(null,
                new CollectionChangeEventArgs(CollectionChangeAction.Add, tracker));
        }

        public static void Unregister(IPerformanceTracker tracker)
        {
            lock (_dataLock)
            {
                _trackers.Remove(tracker);
            }

            CollectionChanged?.Invoke(null,
                new CollectionChangeEventArgs(CollectionChangeAction.Remove, tracker));
        }

        /// <summary>
        /// Copies into the caller's list while holding the lock, so the caller can iterate
        /// afterwards without blocking registration. Existing entries in the list are kept.
        /// </summary>
        public static void EnumTrackers(IList<IPerformanceTracker> trackers)
        {
            lock (_dataLock)
            {
                foreach (var tracker in _trackers)
                {
                    trackers.Add(tracker);
                }
            }
        }

        /// <summary>
        ///     The object used to lock op accessing the data fields. Why use an
        ///     object and not <tt>typeof(PerformanceTracker)</tt>?
        ///     http://stackoverflow.com/questions/2158191/c-sharp-type-object-lock
        ///     It seems that 'lock (typeof(Type))' is not advisable.
        /// </summary>
        private static object _dataLock = new object();

        /// <summary>
        ///     Contains a list of all the trackers that have registered for
        ///     updates.
        /// </summary>
        private static List<IPerformanceTracker> _trackers = new List<IPerformanceTracker>();
    }
}
