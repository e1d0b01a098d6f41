/*
 * Presents one controller module and its device tree to a view. It combines module-level list view
 * models with those created by the extensions of intelligent child devices. It forwards periodic
 * update locks and sync calls to the diagram and to every list. It also keeps an aggregated list
 * of error entries: PropertyChanged is hooked on each device in the tree and CollectionChanged on
 * each error log, and any change schedules one coalesced rebuild of AllErrors on the dispatcher
 * captured at construction. Hooks are redone when the module's IsInitialized changes, child lists
 * are rebuilt when its Children change, and the last settings loaded from XML are reapplied
 * whenever the view is initialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public class IntelligentDeviceModuleViewModel :
        ViewModelWithPeriodicUpdate<IntelligentDeviceModuleView>
    {

        #region Fields
        /// <summary>
        /// Dispatcher of the constructing thread; all hooking, unhooking and error rebuilds run on
        /// it, so DisposeCore clears it only after unhooking.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Number of update requests since the last rebuild; only the step from 0 to 1 posts a
        /// rebuild, so a burst of changes costs one pass.
        /// </summary>
        private int _updateDispatchCount;
        /// <summary>
        /// Module-level list view models from the constructor; may be null, in which case
        /// ListViewModels yields only the child ones.
        /// </summary>
        private IEnumerable<IModuleListViewModel> _moduleListViewModels;
        private const string s_keyUseBigImages = "UseBigImages";
        /// <summary>
        /// Last content passed to FromXml, kept so InitializeView can reapply it to a view created
        /// later.
        /// </summary>
        private XElement _mostRecentSettings;
        /// <summary>
        /// Guards _trackedDevices, which both hooking and unhooking read and modify.
        /// </summary>
        private object _errorsLock = new object();
        private ObservableCollection<ErrorEntry> _allErrors = new ObservableCollection<ErrorEntry>();
        /// <summary>
        /// Error logs already subscribed, used to avoid a second subscription and to know which
        /// logs to unsubscribe.
        /// </summary>
        private List<INotifyCollectionChanged> _trackedDevices = new List<INotifyCollectionChanged>();
        /// <summary>
        /// List view models produced by child devices' extensions; this class disposes them when
        /// rebuilding and on disposal.
        /// </summary>
        private List<IModuleListViewModel> _childListViewModels = new List<IModuleListViewModel>();
        #endregion

        public IControllerModuleControl Control { get; private set; }

        public IDiagramViewModel DiagramViewModel { get; private set; }

        #region Constructors

        public IntelligentDeviceModuleViewModel(IControllerModuleControl control,
                                                IDiagramViewModel diagramViewModel,
                                                IEnumerable<IModuleListViewModel> listViewModels,
                                                IViewModel buttonsBarModel,
                                                Func<IntelligentDeviceModuleView> viewCreator = null)
            : base(viewCreator)
        {
            // Captured from the current thread, so the object has to be created on the thread
            // whose dispatcher should run error updates.
            _dispatcher = Dispatcher.CurrentDispatcher;
            if (control == null) throw new ArgumentNullException("control");
            Control = control;
            DiagramViewModel = diagramViewModel;
            _moduleListViewModels = listViewModels;
            // Needs Control to be set first, because it reads Control.Children.
            UpdateChildListViewModels();
            ButtonsBarModel = buttonsBarModel;
            // Hooks the whole device tree now; later IsInitialized changes rehook it through
            // OnModulePropertyChanged.
            HookDevicesForErrors(Control);
            Control.PropertyChanged += OnModulePropertyChanged;
        }

        /// <summary>
        /// For a module with one device list and no buttons bar.
        /// </summary>
        public IntelligentDeviceModuleViewModel(IControllerModuleControl control,
                                                IDiagramViewModel diagramViewModel,
                                                IModuleListViewModel listViewModel)
            : this(control, diagramViewModel, listViewModel == null ? null : new[] { listViewModel }, null)
        {
        }
        #endregion

        /// <summary>
        /// Disposes each child list view model before dropping it, so a rebuild does not keep the
        /// previous set alive.
        /// </summary>
        private void ClearChildListViewModels()
        {
            foreach (var childListViewModel in _childListViewModels)
                childListViewModel.Dispose();
            _childListViewModels.Clear();
        }

        /// <summary>
        /// Each child that is an IIntelligentDevice with a non-null DeviceExtension contributes
        /// whatever CreateListViewModels returns; other children add nothing, and a null Children
        /// leaves the list empty.
        /// </summary>
        private void UpdateChildListViewModels()
        {
            ClearChildListViewModels();
            var children = Control.Children;
            if (children != null)
            {
                foreach (var device in children)
                {
                    var intelligentDevice = device as IIntelligentDevice;
                    if (intelligentDevice != null)
                    {
                        var listViewModels = intelligentDevice.DeviceExtension?.CreateListViewModels();
                        if (listViewModels != null)
                            _childListViewModels.AddRange(listViewModels);
                    }
                }
            }

            // Notify if needed
            // NOTE: can't just use {get} in the property if we create it dynamically
            NotifyPropertyChanged(nameof(ListViewModels));
        }

        #region ListViewModels

        /// <summary>
        /// Lazily yields module-level list view models first, then child ones; every enumeration
        /// reads the current fields, so callers see rebuilt children without needing a new
        /// collection.
        /// </summary>
        public IEnumerable<IModuleListViewModel> ListViewModels
        {
            get
            {
                if (_moduleListViewModels != null)
                {
                    foreach (var listViewModel in _moduleListViewModels)
                        yield return listViewModel;
                }

                foreach (var childListViewModel in _childListViewModels)
                    yield return childListViewModel;
            }
        }
        #endregion

        #region ButtonsBarModel

        public IViewModel ButtonsBarModel { get; private set; }
        #endregion

        #region Dispose

        /// <summary>
        /// Order matters: the tree is unhooked while Control and _dispatcher still exist, because
        /// unhooking walks Control and runs through the dispatcher.
        /// </summary>
        protected override void DisposeCore()
        {
            if (Control != null)
            {
                Control.IsDiagnosticsEnabled = false;
                UnHookDevicesForErrors(Control, false);
                Control.PropertyChanged -= OnModulePropertyChanged;
            }

            base.DisposeCore();

            DiagramViewModel?.Dispose();
            DiagramViewModel = null;

            ClearChildListViewModels();

            Control = null;
            _dispatcher = null;

            _allErrors?.Clear();
            _allErrors = null;
            _trackedDevices?.Clear();
            _trackedDevices = null;
        }
        #endregion

        #region Base overrides
        /// <summary>
        /// Takes the base lock plus the lock of the diagram and of each list view model that
        /// supports periodic updates, returned as one disposable so they are released together.
        /// </summary>
        public override IDisposable GetUpdateLock()
        {
            var locks = new List<IDisposable>();

            locks.Add(base.GetUpdateLock());

            if (DiagramViewModel is IPeriodicUpdate iPU)
                locks.Add(iPU.GetUpdateLock());

            foreach (var vm in ListViewModels)
            {
                if (vm is IPeriodicUpdate iPU2)
                    locks.Add(iPU2.GetUpdateLock());
            }

            return new UpdateLockHelper.MultiLock(locks);
        }

        /// <summary>
        /// Forwards the sync to the diagram and to each list view model implementing
        /// IPeriodicUpdate; the others are skipped.
        /// </summary>
        protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            if (DiagramViewModel is IPeriodicUpdate iPU)
                iPU.SyncUpdate(fullUpdate, context);

            foreach (var vm in ListViewModels)
            {
                if (vm is IPeriodicUpdate iPU2)
                    iPU2.SyncUpdate(fullUpdate, context);
            }
        }
        #endregion

        #region Error Handling
        /// <summary>
        /// Per-device callback for TraverseDeviceTree: returning false stops the whole walk, and
        /// its out value becomes the walk's result.
        /// </summary>
        private delegate bool TraverseDeviceTreeHandler<T, TParam>(IModuleControl device, TParam parameter, out T result);

        /// <summary>
        /// Depth-first, parent-before-children walk; result carries the out value of the last
        /// handler call. Example: root fine, first child in warning; the check handler sets result
        /// true and returns false, that false propagates up, and the walk ends with result true.
        /// </summary>
        private bool TraverseDeviceTree<T, TParam>(IModuleControl device, TParam parameter, out T result, TraverseDeviceTreeHandler<T, TParam> deviceHandler)
        {
            // A null device is passed over, so no handler has to check for one.
            if (device == null) { result = default(T); return true; }
            if (!deviceHandler(device, parameter, out result)) return false;

            var children = (device != null ? device.Children : null);
            if (children != null)
            {
                foreach (var child in children)
                {
                    if (!TraverseDeviceTree(child, parameter, out result, deviceHandler)) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets isInError when the device is in error or has a warning and returns the opposite, so
        /// the walk stops at the first such device.
        /// </summary>
        private bool CheckDeviceForErrorOrWarning(IModuleControl device, bool dummy, out bool isInError)
        {
            return !(isInError = (device != null && (device.IsInError || device.HasWarning)));
        }

        /// <summary>
        /// Callable from any thread. Example: three error-log changes before the dispatcher runs
        /// give counts 1, 2 and 3, and only the first posts a BeginInvoke.
        /// </summary>
        private void DispatchUpdate()
        {
            if (Interlocked.Increment(ref _updateDispatchCount) == 1)
            {
                // NOTE: dispatch to the dispatcher at lower notification level
                // so that it may be raised all at once after detecting several errors
                _dispatcher.BeginInvoke(new Action(UpdateErrors),
                                        DispatcherPriority.Background);
            }
        }

        private void UpdateErrors()
        {
            // Runs on the dispatcher. The count is reset before rebuilding, so a change arriving
            // during the rebuild queues another pass instead of being lost.
            try
            {
                // Any error will dispatch an update after its done,
                // we'll take care of several at once
                Interlocked.Exchange(ref _updateDispatchCount, 0);

                // Clear current list
                _allErrors?.Clear();

                // Build new list
                if (Control != null)
                {
                    bool unused;
                    // Appends every device's entries in walk order to the same observable
                    // collection.
                    TraverseDeviceTree(Control, false, out unused, AddDeviceErrors);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Debug, ex.Message, ex, LogMessageSystemInfo.None);

                // If there was an exception updating the errors,
                // we need to update the errors again to make sure the 'All Errors' list is up-to-date.
                DispatchUpdate();
            }
        }

        /// <summary>
        /// Always returns true, so every device in the tree is visited.
        /// </summary>
        private bool AddDeviceErrors(IModuleControl device, bool dummy, out bool result)
        {
            var entries = device.ErrorLog;
            if (entries != null)
            foreach (var entry in entries)
            {
                _allErrors.Add(entry);
            }

            return (result = true);
        }
        private bool HookForErrors(IModuleControl device, bool dummy, out bool unused)
        {
            unused = true;
            // Removing before adding keeps exactly one handler even when a device is hooked twice.
            device.PropertyChanged -= OnDevicePropertyChanged;
            device.PropertyChanged += OnDevicePropertyChanged;

            var collection = device.ErrorLog as INotifyCollectionChanged;
            if (collection != null)
            {
                lock (_errorsLock)
                {
                    // Only a newly tracked log is subscribed and triggers a rebuild, so rehooking
                    // an unchanged tree posts nothing.
                    if (!_trackedDevices.Contains(collection))
                    {
                        _trackedDevices.Add(collection);
                        collection.CollectionChanged -= OnErrorCollectionChanged;
                        collection.CollectionChanged += OnErrorCollectionChanged;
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

        /// <summary>
        /// Mirror of HookForErrors; the walk's parameter decides whether dropping a tracked log
        /// triggers a rebuild.
        /// </summary>
        private bool UnHookForErrors(IModuleControl device, bool dispatchUpdate, out bool unused)
        {
            unused = true;
            device.PropertyChanged -= OnDevicePropertyChanged;

            var collection = device.ErrorLog as INotifyCollectionChanged;
            if (collection != null)
            {
                lock (_errorsLock)
                {
                    if (_trackedDevices.Remove(collection))
                    {
                        collection.CollectionChanged -= OnErrorCollectionChanged;
                        if (dispatchUpdate) DispatchUpdate();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only IsInError and HasWarning changes matter; they re-raise AnyInErrorOrWarning for the
        /// module as a whole.
        /// </summary>
        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IModuleControl.IsInError) ||
                e.PropertyName == nameof(IModuleControl.HasWarning))
            {
                NotifyPropertyChanged(nameof(AnyInErrorOrWarning));
            }
        }

        private void OnModulePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While IsInitialized is null the tree is unhooked and AllErrors rebuilt; any other
            // value unhooks quietly and rehooks the current tree, which may now hold different
            // devices.
            if (e.PropertyName == nameof(IControllerModuleControl.IsInitialized))
            {
                if (Control != null && Control.IsInitialized == null)
                    UnHookDevicesForErrors(Control, true);
                else
                {
                    UnHookDevicesForErrors(Control, false);
                    HookDevicesForErrors(Control);
                }
            }

            if (e.PropertyName == nameof(IModuleControl.Children))
            {
                UpdateChildListViewModels();
            }
        }

        private void HookDevicesForErrors(IModuleControl device)
        {
            // Invoke is synchronous, so the hooks are in place when this returns, whichever thread
            // raised the change.
            _dispatcher.Invoke(new Action(() =>
            {
                bool unused;
                TraverseDeviceTree(device, false, out unused,
                    HookForErrors);
            }));
        }

        private void UnHookDevicesForErrors(IModuleControl device, bool dispatchUpdate)
        {
            _dispatcher.Invoke(new Action(() =>
            {
                bool unused;
                TraverseDeviceTree(device, dispatchUpdate, out unused,
                    UnHookForErrors);
            }));
        }

        /// <summary>
        /// True when any device in the tree, the module included, is in error or has a warning; a
        /// null device gives false.
        /// </summary>
        private bool AnyInErrorOrWarningCore(IModuleControl device)
        {
            bool anyInErrorOrWarning;
            TraverseDeviceTree(device, false, out anyInErrorOrWarning,
                               CheckDeviceForErrorOrWarning);

            return anyInErrorOrWarning;
        }

        public bool AnyInErrorOrWarning
        {
            get
            {
                return AnyInErrorOrWarningCore(Control);
            }
        }

        /// <summary>
        /// The live observable collection, cleared and refilled by each rebuild; null after
        /// disposal.
        /// </summary>
        public IEnumerable<ErrorEntry> AllErrors
        {
            get
            {
                return _allErrors;
            }
        }

        #endregion

        #region Persistence

        protected override void InitializeView()
        {
            base.InitializeView();

            if (_mostRecentSettings != null) this.FromXml(_mostRecentSettings);
        }

        public XElement ToXml(string elementName)
        {
            // Without a view a bare element is written, still carrying the diagram's image size
            // setting.
            XElement mainView = View?.ToXml(elementName);
            if (mainView == null) mainView = new XElement(elementName);

            if (DiagramViewModel != null)
            {
                mainView.Add(new XAttribute(s_keyUseBigImages, DiagramViewModel.UseBigImages));
            }

            return mainView;
        }

        public void FromXml(XElement content)
        {
            View?.FromXml(content);

            // A missing attribute reads as false; without a diagram the value is read but not
            // applied.
            bool useBigImages = content.GetAttributeValueOrDefault(s_keyUseBigImages, false);
            if (DiagramViewModel != null)
            {
                DiagramViewModel.UseBigImages = useBigImages;
            }

            // Stored even when no view exists yet, so InitializeView can apply it later.
            _mostRecentSettings = content;
        }
        #endregion
    }
}
