/*
 * Keeps an observable list of breakpoints gathered from the breakpoint-providing items of the
 * bound main window's project. Binding, project item changes, active document changes, provider
 * change events and toggling TrackAllBreakpoints all call ScheduleUpdate, which queues at most one
 * pending UpdateBreakpointProviders on the dispatcher captured at construction. That pass brings
 * the provider subscriptions in line with the project's items, then UpdateCollection clears the
 * pending marker and queues a second dispatcher pass that reconciles the list, either with all
 * providers' breakpoints or only those IsTarget accepts for the active document.
 * DeleteAllBreakpoints holds back list updates while providers delete, then schedules one refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class BreakpointManager : NotifyPropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// The bound window, null until BindTo receives a non-null window; every update pass reads
        /// the project and active document through it.
        /// </summary>
        private MainWindow _mw;
        /// <summary>
        /// Captured in the constructor, so every update runs on the thread that created the
        /// manager; construct it on the UI thread.
        /// </summary>
        private Dispatcher _myDispatcher;
        /// <summary>
        /// Non-null while an update pass is queued; ScheduleUpdate uses it to collapse a burst of
        /// change events into one pass, and UpdateCollection resets it.
        /// </summary>
        private DispatcherOperation _scheduledUpdate;
        private ObservableCollection<IBreakpoint> _breakpoints = new ObservableCollection<IBreakpoint>();
        /// <summary>
        /// Providers whose events are currently subscribed; kept in step with the project items by
        /// UpdateBreakpointProviders.
        /// </summary>
        private List<IBreakpointProvider> _breakpointProviders = new List<IBreakpointProvider>();
        /// <summary>
        /// When false, only breakpoints that IsTarget matches to the active document are listed.
        /// </summary>
        private bool _trackAllBreakpoints = true;
        /// <summary>
        /// Cleared while DeleteAllBreakpoints runs so that the providers' change events during the
        /// deletion don't rebuild the list piecemeal.
        /// </summary>
        private bool _enableCollectionUpdate = true;

        #endregion Fields

        #region Construction

        public BreakpointManager()
        {
            _myDispatcher = Dispatcher.CurrentDispatcher;
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// Exposes the live observable collection, so bound views see individual adds and removes
        /// as well as the Breakpoints notification.
        /// </summary>
        public IEnumerable<IBreakpoint> Breakpoints => _breakpoints;

        public bool TrackAllBreakpoints
        {
            get { return _trackAllBreakpoints; }
            set
            {
                if (value != _trackAllBreakpoints)
                {
                    _trackAllBreakpoints = value;
                    NotifyPropertyChanged("TrackAllBreakpoints");
                    ScheduleUpdate();
                }
            }
        }

        public bool HasAnyBreakpoints => _breakpoints.Count > 0;

        #endregion Properties

        #region Public

        /// <summary>
        /// Passing a window subscribes to it; passing null unsubscribes from the current one.
        /// Either way an update pass is queued.
        /// </summary>
        public void BindTo(MainWindow mw)
        {
            if (mw != null)
            {
                // Binding is one-shot: a second non-null window is ignored until null has been
                // passed.
                if (_mw != null) return;

                _mw = mw;
                _mw.ActiveDocumentChanged += MainDockingManager_ActiveDocumentChanged;
                // Subscribed only when the items collection raises change notifications; otherwise
                // project membership changes reach the manager only through other triggers.
                if (_mw.Project.Items is INotifyCollectionChanged items)
                {
                    items.CollectionChanged += Programs_CollectionChanged;
                }
            }
            else if (_mw != null)
            {
                _mw.ActiveDocumentChanged -= MainDockingManager_ActiveDocumentChanged;
                if (_mw.Project.Items is INotifyCollectionChanged items)
                {
                    items.CollectionChanged -= Programs_CollectionChanged;
                }
                _mw = null;
            }

            ScheduleUpdate();
        }

        public void DeleteAllBreakpoints()
        {
            try
            {
                _enableCollectionUpdate = false;
                foreach (var provider in _breakpointProviders)
                {
                    provider.DeleteAllBreakpoints();
                }
            }
            finally
            {
                // Restored in finally so a throwing provider can't leave updates switched off; the
                // single ScheduleUpdate then picks up all deletions at once.
                _enableCollectionUpdate = true;
                ScheduleUpdate();
            }
        }

        #endregion Public

        #region Private

        private void AddProvider(IBreakpointProvider bpp)
        {
            // Removing the handler before adding it keeps it from being attached twice to the same
            // provider.
            bpp.PropertyChanged -= Provider_PropertyChanged;
            bpp.PropertyChanged += Provider_PropertyChanged;
            _breakpointProviders.Add(bpp);

            // Providers that are themselves collections also trigger an update whenever their
            // contents change.
            if (bpp is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged += OnProviderCollectionChanged;
            }
        }

        private void RemoveProvider(IBreakpointProvider bpp)
        {
            bpp.PropertyChanged -= Provider_PropertyChanged;
            _breakpointProviders.Remove(bpp);

            if (bpp is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged -= OnProviderCollectionChanged;
            }
        }

        private void OnProviderCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ScheduleUpdate();
        }

        /// <summary>
        /// Reconciles subscriptions by set difference. Example: subscribed {A, B}, project holds B
        /// and C: B is found and nulled in the copy, C is added, and A is left non-null and so
        /// removed.
        /// </summary>
        private void UpdateBreakpointProviders()
        {
            // The copy is a checklist: each provider still in the project is nulled out of it, so
            // the entries that survive are the ones to drop.
            var existing = _breakpointProviders.ToArray();

            if (_mw != null)
            {
                foreach (IProjectItem item in _mw.Project.Items)
                {
                    if (item is IBreakpointProvider provider)
                    {
                        if (!CheckAndZeroExisting(existing, provider))
                        {
                            AddProvider(provider);
                        }
                    }
                }

                // whatever is left is no longer part of the project
                for (var i = 0; i < existing.Length; i++)
                {
                    if (existing[i] != null)
                    {
                        RemoveProvider(existing[i]);
                    }
                }
            }

            // Runs even when unbound, so the pending-update marker is always cleared.
            UpdateCollection();
        }

        /// <summary>
        /// Matches by reference. Nulling the matched slot means each slot can match once, so two
        /// equal elements consume two slots; an element not present returns false and changes
        /// nothing.
        /// </summary>
        private static bool CheckAndZeroExisting(object[] arr, object element)
        {
            for (var i = 0; i < arr.Length; i++)
            {
                if (arr[i] == element)
                {
                    arr[i] = null;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The lock makes the check-and-queue atomic against UpdateCollection clearing the marker.
        /// </summary>
        private void ScheduleUpdate()
        {
            lock (this)
            {
                // If a pass is already queued nothing more is needed, since that pass reads the
                // current state when it runs.
                if (_scheduledUpdate == null)
                {
                    _scheduledUpdate = _myDispatcher.BeginInvoke(new Action(() => UpdateBreakpointProviders()));
                }
            }
        }

        private void UpdateCollection()
        {
            lock (this)
            {
                // Cleared before the list is rebuilt so that changes arriving during the rebuild
                // queue a fresh pass instead of being lost.
                _scheduledUpdate = null;
            }

            // While deleting, the list is left alone; DeleteAllBreakpoints schedules a pass
            // afterwards.
            if (!_enableCollectionUpdate) return;

            // The list is rebuilt in a second dispatcher operation, after the provider pass has
            // completed.
            _myDispatcher.BeginInvoke(new Action(() =>
            {
                if (_mw != null)
                {
                    // Same checklist pattern as for providers: breakpoints still reported are
                    // nulled out, new ones appended.
                    var existing = _breakpoints.ToArray();

                    if (TrackAllBreakpoints)
                    {
                        foreach (IProjectItem item in _mw.Project.Items)
                        {
                            if (item is IBreakpointProvider provider)
                            {
                                foreach (IBreakpoint breakpoint in provider.AllBreakpoints)
                                {
                                    if (!CheckAndZeroExisting(existing, breakpoint))
                                    {
                                        _breakpoints.Add(breakpoint);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        var activeDocument = _mw.ActiveDocument;
                        if (activeDocument != null)
                        {
                            foreach (IProjectItem item in _mw.Project.Items)
                            {
                                if (item is IBreakpointProvider provider)
                                {
                                    foreach (IBreakpoint breakpoint in provider.AllBreakpoints)
                                    {
                                        if (_mw.IsTarget(activeDocument, breakpoint))
                                        {
                                            if (!CheckAndZeroExisting(existing, breakpoint))
                                            {
                                                _breakpoints.Add(breakpoint);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no active document, no breakpoint can target it, so the list is
                            // emptied.
                            _breakpoints.Clear();
                        }
                    }

                    // remove the breakpoints that no longer exist
                    if (_breakpoints.Count > 0)
                    {
                        // Entries still non-null in the copy were not reported this time and are
                        // removed; nulled slots match nothing.
                        for (var i = 0; i < existing.Length; i++)
                        {
                            _breakpoints.Remove(existing[i]);
                        }
                    }
                }

                // Raised after every pass, also when unbound, so bindings re-read the list.
                NotifyPropertyChanged("Breakpoints");
            }));
        }

        private void Provider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only AllBreakpoints changes matter; other provider property changes are ignored.
            if (string.Compare(e.PropertyName, "AllBreakpoints") == 0)
            {
                ScheduleUpdate();
            }
        }

        private void MainDockingManager_ActiveDocumentChanged(object sender, EventArgs e)
        {
            ScheduleUpdate();
        }

        private void Programs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ScheduleUpdate();
        }

        #endregion Private
    }
}
