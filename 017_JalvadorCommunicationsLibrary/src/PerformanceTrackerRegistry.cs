using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Implementation of global performance tracker registry
    /// </summary>
    /// 
    public static class PerformanceTrackerRegistry
    {
        /// <summary>
        /// Event notification of register/unregister changes
        /// </summary>
        public static event System.EventHandler<System.ComponentModel.CollectionChangeEventArgs> CollectionChanged;

        /// <summary>
        /// Register a new tracker instance
        /// </summary>
        public static void Register(IPerformanceTracker tracker)
        {
            // The event is raised outside the lock so handlers can call back into the registry
            // without holding it.
            lock (_dataLock)
            {
                _trackers.Add(tracker);
            }
            CollectionChanged?.Invoke(null, new System.ComponentModel.CollectionChangeEventArgs(System.ComponentModel.CollectionChangeAction.Add, tracker));
        }

        /// <summary>
        /// Unregister an existing tracker instance
        /// </summary>
        public static void Unregister(IPerformanceTracker tracker)
        {
            lock (_dataLock)
            {
                // Removes only the first matching entry; a tracker registered twice stays listed
                // once.
                _trackers.Remove(tracker);
            }
            CollectionChanged?.Invoke(null, new System.ComponentModel.CollectionChangeEventArgs(System.ComponentModel.CollectionChangeAction.Remove, tracker));
        }

        /// <summary>
        /// Fill a user provided <param name="trackers"></param> list with all active instances
        /// </summary>
        public static void EnumTrackers(IList<IPerformanceTracker> trackers)
        {
            // Callers get a snapshot, so later register/unregister changes do not disturb their
            // enumeration.
            lock (_dataLock)
            {
                foreach (IPerformanceTracker t in _trackers)
                {
                    trackers.Add(t);
                }
            }
        }

        private static object _dataLock = new object();
        private static List<IPerformanceTracker> _trackers = new List<IPerformanceTracker>();
    }
}
