using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using System.Xml.Linq;
using System.Threading;

using Jalvador.CommunicationsLibrary;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// View model for devices using the IntelligentDrive module.
    /// </summary>
    public class IntelligentDriveModuleViewModel : ViewModelWithPeriodicUpdate<IntelligentDriveModuleView>
    {
        #region Fields

        // Right now the dispatcher is used purely to marshall listening to control property changes from the 
        // calling thread into the UI thread. We need to do all the error watching work on the UI thread 
        // independent of binding and things, so that we can notify if we've missed a property change.
        private Dispatcher _dispatcher;

        #endregion

        public IControllerModuleControl Control { get; private set; }

        public IDiagramViewModel DiagramViewModel { get; private set; }

        public IModuleListViewModel DrivesListViewModel { get; private set; }

        public IModuleListViewModel OtherDevicesListViewModel { get; private set; }

        public IViewModel ButtonsBarModel { get; private set; }

        #region Constructor & disposal

        public IntelligentDriveModuleViewModel(IControllerModuleControl control, IDiagramViewModel diagramViewModel, IModuleListViewModel drivesListViewModel, IModuleListViewModel otherDevicesListViewModel,
            IViewModel buttonsBarModel, Func<IntelligentDriveModuleView> viewCreator = null)
            :base(viewCreator)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;

            // Control is required; the other view models may be null and every later use of them
            // is null-guarded.
            if (control == null) throw new ArgumentNullException(nameof(control));
            Control = control;
            DiagramViewModel = diagramViewModel;
            DrivesListViewModel = drivesListViewModel;
            OtherDevicesListViewModel = otherDevicesListViewModel;
            ButtonsBarModel = buttonsBarModel;

            HookDevicesForErrors(Control);
            Control.PropertyChanged += OnModulePropertyChanged;
        }

        /// <summary>
        /// Switch off diagnostics and stop watching the control's errors before releasing it.
        /// </summary>
        /// <seealso cref="DisposableBase.DisposeCore"/>
        protected override void DisposeCore()
        {
            // Diagnostics are switched off and handlers removed before the children are disposed,
            // so no event reaches a half-disposed model.
            if (Control != null)
            {
                Control.IsDiagnosticsEnabled = false;
                UnHookDevicesForErrors(Control, false);
                Control.PropertyChanged -= OnModulePropertyChanged;
            }

            base.DisposeCore();

            DiagramViewModel?.Dispose();
            DiagramViewModel = null;
            DrivesListViewModel?.Dispose();
            DrivesListViewModel = null;
            OtherDevicesListViewModel?.Dispose();
            OtherDevicesListViewModel = null;
            Control = null;

            _dispatcher = null;
            if (_allErrors != null)
            {
                _allErrors.Clear();
                _allErrors = null;
            }
            if (_trackedDevices != null)
            {
                _trackedDevices.Clear();
                _trackedDevices = null;
            }
        }

        /// <summary>
        /// Use UpdateLockHelper.MultiLock here to lock both the Control and the Diagram that we're looking at.
        /// </summary>
        public override IDisposable GetUpdateLock()
        {
            // Takes this model's lock plus the lock of every child that supports periodic updates,
            // releasing them together through one MultiLock.
            List<IDisposable> locks = new List<IDisposable>();
            locks.Add(base.GetUpdateLock());
            IPeriodicUpdate pv = DiagramViewModel as IPeriodicUpdate;
            if (pv != null)
                locks.Add(pv.GetUpdateLock());
            pv = DrivesListViewModel as IPeriodicUpdate;
            if (pv != null)
                locks.Add(pv.GetUpdateLock());
            pv = OtherDevicesListViewModel as IPeriodicUpdate;
            if (pv != null)
                locks.Add(pv.GetUpdateLock());
            return new UpdateLockHelper.MultiLock(locks);
        }

        protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            IPeriodicUpdate pv = DiagramViewModel as IPeriodicUpdate;
            pv?.SyncUpdate(fullUpdate, context);
            pv = DrivesListViewModel as IPeriodicUpdate;
            pv?.SyncUpdate(fullUpdate, context);
            pv = OtherDevicesListViewModel as IPeriodicUpdate;
            pv?.SyncUpdate(fullUpdate, context);
        }

        #endregion

        #region Error tracking

        // Pass over the entire hierarchy and fire a callback for each device, supporting early abort
        private delegate bool TraverseDeviceTreeHandler<T, TParam>(IModuleControl device, TParam parameter, out T result);

        /// <summary>
        /// Depth-first, parent before children. Stops at the first handler returning false; result
        /// then holds that handler's output, otherwise the last device visited.
        /// </summary>
        private bool TraverseDeviceTree<T, TParam>(IModuleControl device, TParam parameter, out T result, TraverseDeviceTreeHandler<T, TParam> deviceHandler)
        {
            // A null device is passed over, so no handler has to check for one.
            if (device == null) { result = default(T); return true; }
            // Abort if parent fails
            if (!deviceHandler(device, parameter, out result))
                return false;

            IEnumerable<IModuleControl> children = device?.Children;
            if (children != null)
                foreach (IModuleControl c in children)
                    if (!TraverseDeviceTree(c, parameter, out result, deviceHandler))
                        return false;
            return true;
        }

        private bool CheckDeviceForErrorOrWarning(IModuleControl device, bool dummy, out bool isInError)
        {
            // Returns false (stop) as soon as a device is in error or has a warning, so isInError
            // ends true only when one was found.
            return (!(isInError = (device != null && (device.IsInError || device.HasWarning))));
        }

        // Use Interlocked.Increment on this to track how many dispatch operations have been queued to dispatch an UpdateErrors operation.
        // That way we don't flood the dispatch queue with either plain errors or property changed calls, we keep reissuing them until
        // we can actually handle it.
        int _updateDispatchCount;

        private void DispatchUpdate()
        {
            // Only the first request after a reset queues UpdateErrors; later ones just bump the
            // counter until it runs.
            if (Interlocked.Increment(ref _updateDispatchCount) == 1)
                _dispatcher.BeginInvoke(new Action(UpdateErrors), DispatcherPriority.Background);
        }

        const string s_keyUseBigImages = "UseBigImages";

        XElement _mostRecentSettings = null;

        // Updates the Errors in the UI appropriately
        private void UpdateErrors()
        {
            try
            {
                // Reset our counter before we get going, efectively.
                Interlocked.Exchange(ref _updateDispatchCount, 0);

                // The list is rebuilt in full from every device's log each time, not patched
                // incrementally.
                _allErrors?.Clear();
                if (Control != null)
                {
                    TraverseDeviceTree(Control, false, out bool unused, AddDeviceErrors);
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Debug, e.Message, e);
                // On failure another rebuild is queued so the list is retried rather than left
                // partly filled.
                DispatchUpdate();
            }
        }

        private bool AddDeviceErrors(IModuleControl device, bool dummy, out bool result)
        {
            // Runs on the UI thread via the dispatcher, so adding to the bound
            // ObservableCollection is allowed here.
            foreach (ErrorEntry entry in device.ErrorLog ?? Enumerable.Empty<ErrorEntry>())
                _allErrors.Add(entry);
            return result = true;
        }

        /// <summary>
        /// We watch errors through TraverseDeviceTree on the UI thread.
        /// </summary>
        private object _errorsLock = new object();

        // Hook every device in the hierarchy for errors
        private bool HookForErrors(IModuleControl device, bool dummy, out bool unused)
        {
            unused = true;
            // Removing first keeps a device from being subscribed twice when the tree is hooked
            // again.
            device.PropertyChanged -= OnDevicePropertyChanged;
            device.PropertyChanged += OnDevicePropertyChanged;

            // Some device error logs may not implement INotifyCollectionChanged
            if (device.ErrorLog is INotifyCollectionChanged m_collection)
            {
                lock (_errorsLock)
                {
                    // The tracked list stops a log from being subscribed and refreshed twice when
                    // it is seen again.
                    if (!_trackedDevices.Contains(m_collection))
                    {
                        _trackedDevices.Add(m_collection);
                        m_collection.CollectionChanged -= OnErrorCollectionChanged;
                        m_collection.CollectionChanged += OnErrorCollectionChanged;

                        DispatchUpdate();
                    }
                }
            }

            return true;
        }

        private void OnErrorCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DispatchUpdate();
        }

        // Unhook every device in the hierarchy from watching the error collection entirely
        private bool UnHookForErrors(IModuleControl device, bool dispatchUpdate, out bool unused)
        {
            unused = true;
            device.PropertyChanged -= OnDevicePropertyChanged;

            if (device.ErrorLog is INotifyCollectionChanged m_collection)
            {
                lock (_errorsLock)
                {
                    // Only logs that were tracked are unsubscribed; unknown ones are skipped
                    // without error.
                    if (_trackedDevices.Remove(m_collection))
                    {
                        m_collection.CollectionChanged -= OnErrorCollectionChanged;

                        if (dispatchUpdate)
                            DispatchUpdate();
                    }
                }
            }
            return true;
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any error or warning change in the tree re-raises AnyInErrorOrWarning, which is
            // recomputed by a full traversal.
            if (e.PropertyName == nameof(IModuleControl.IsInError) || e.PropertyName == nameof(IModuleControl.HasWarning))
                NotifyPropertyChanged(nameof(AnyInErrorOrWarning));
        }

        private void OnModulePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IControllerModuleControl.IsInitialized))
            {
                if (Control != null)
                {
                    // It's no longer initialized, so unhook and refresh the error list
                    if (!Control.IsInitialized.HasValue)
                    {
                        UnHookDevicesForErrors(Control, true);
                        return;
                    }
                }
                // Otherwise the tree is rehooked from scratch, since devices may have changed
                // after initialisation.
                UnHookDevicesForErrors(Control, false);
                HookDevicesForErrors(Control);
            }
        }

        private void HookDevicesForErrors(IModuleControl device)
        {
            // Invoke blocks until the traversal finishes on the UI thread, so hooks are in place
            // when this returns.
            _dispatcher.Invoke(new Action(() => TraverseDeviceTree(device, false, out bool unused, HookForErrors)));
        }

        private void UnHookDevicesForErrors(IModuleControl device, bool dispatchUpdate)
        {
            _dispatcher.Invoke(new Action(() => TraverseDeviceTree(device, dispatchUpdate, out bool unused, UnHookForErrors)));
        }

        private bool AnyInErrorOrWarningCore(IModuleControl device)
        {
            TraverseDeviceTree(device, false, out bool anyInError, CheckDeviceForErrorOrWarning);
            return anyInError;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Whether any device in our module is in an error or warning state.
        /// </summary>
        public bool AnyInErrorOrWarning => AnyInErrorOrWarningCore(Control);

        /// <summary>
        /// List of errors that the UI should display. 
        /// </summary>
        public IEnumerable<ErrorEntry> AllErrors => _allErrors;

        private ObservableCollection<ErrorEntry> _allErrors = new ObservableCollection<ErrorEntry>();

        // Used to improve the speed of unhooking for errors by providing a lighter weight tracking list to work with.
        private List<INotifyCollectionChanged> _trackedDevices = new List<INotifyCollectionChanged>();

        #endregion

        #region IView management

        protected override void InitializeView()
        {
            base.InitializeView();

            // If we've got settings we haven't used, pass them in
            if (_mostRecentSettings != null)
                FromXml(_mostRecentSettings);
        }

        public XElement ToXml(string elementName)
        {
            XElement element = View?.ToXml(elementName);
            // Always returns an element, even with no view, so older settings stay readable.
            if (element == null)
                element = new XElement(elementName); // So that we can manage backwards compatibility without nulls everywhere
            if (DiagramViewModel != null)
                element.Add(new XAttribute(s_keyUseBigImages, DiagramViewModel.UseBigImages));
            return element;
        }

        public void FromXml(XElement content)
        {
            View?.FromXml(content);
            bool useBigImages = content.GetAttributeValueOrDefault(s_keyUseBigImages, false);
            if (DiagramViewModel != null)
                DiagramViewModel.UseBigImages = useBigImages;
            // Kept so a view created later can apply the same layout.
            _mostRecentSettings = content;
        }

        #endregion
    }
}
