/*
 * Provides the shared base for module controls: a node in a device tree that owns its children and
 * tracks initialization state, comms status per port, selection, diagnostics and hidden flags.
 * Property change notifications are delivered on each subscriber's own dispatcher thread when it
 * has one. Initialize runs the subclass's InitializeCore under a lock, then initializes children,
 * and finally raises notifications queued through AddPropertyForDelayedUpdate. Errors with the
 * same message and source are merged into one entry whose counter grows; after each change the log
 * is summarized into ErrorMessage with IsInError and HasWarning notifications. Periodic sync only
 * runs while an update lock is held.
 */
using static Jalvador.SharedLibrary.DiagramWiringAdorner;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Device-specific behaviour attached to a device: Upload and Download exchange data whose
    /// shape the implementation decides, and CreateListViewModels supplies list view models, which
    /// the module view model collects from child devices.
    /// </summary>
    public interface IDeviceModuleExtension
    {
        object Upload(string rootElementName, bool uploadAll);
        void Download(object data, bool initialize);
        IEnumerable<IModuleListViewModel> CreateListViewModels();
    }

    public delegate IModuleControl ModuleControlFactory(IModuleParent parent);
    public delegate IModuleControl IntelligentDeviceFactory();

    public delegate IModuleListViewModel ModuleListViewModelFactory(
            IModuleControl control, 
            IEnumerable<Action<IDeviceModuleExtension>> setters,
            IEnumerable<Func<IDeviceModuleExtension, ICommunicationsContext, IModuleListViewModel>> creators);

    #region IModuleControl implementation

    /// <summary>
    /// Base for module controls whose children are of type TChildModule; the error log storage and
    /// entry creation come from ErrorLogImpl.
    /// </summary>
    public abstract class ModuleControlBase<TChildModule> : ErrorLogImpl, IModuleControl
            where TChildModule : IModuleControl
    {

        #region Fields

        /// <summary>
        /// false: not initialized; null: Initialize or an external initialize lock is in progress;
        /// true: initialized.
        /// </summary>
        private bool? _isInitialized = false;
        /// <summary>
        /// Serializes Initialize, so two callers cannot run InitializeCore at the same time.
        /// </summary>
        private object _lockInit = new object();
        /// <summary>
        /// Property names whose notifications wait until the end of Initialize; being a set, each
        /// name is raised once. The set also serves as its own lock.
        /// </summary>
        private HashSet<string> _propertyNamesForDelayedUpdate = new HashSet<string>();

        private bool _hasCommsIssues;
        /// <summary>
        /// Bit n set means port n reported a comms issue since the last all-clear.
        /// </summary>
        private int _portStatusBitMask;
        private string _errorMessage;

        private bool _isSelected;
        private bool _isDiagnosticsEnabled;
        private bool _isHidden;

        private UpdateLockHelper _lockHelper = new UpdateLockHelper();

        private IEnumerable<TChildModule> _children;
        private HashSet<InterconnectionInfo> _interconnectionInfos;

        private object _toolTip;
        private object _contextMenu;
        private UIElement[] _contextMenuItems;

        /// <summary>
        /// Serializes lookup and insertion in RaiseError and removal in ClearErrorLog.
        /// </summary>
        private object _errorLogLock = new object();
        #endregion
        #region Constructors

        protected ModuleControlBase(IModuleControl parent) : base(string.Empty)
        {
            Parent = parent;
        }
        #endregion

        #region AbstractMethods

        /// <summary>
        /// Returns the new IsInitialized value; setting childrenNeedInit to false stops Initialize
        /// from initializing the children.
        /// </summary>
        protected abstract bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context);
        public abstract IDiagramModuleViewModel CreateDiagramViewModel(IDiagramViewModel diagramViewModel);

        #endregion

        #region Internal methods

        // Invokes event handlers on the UI thread
        public static void InvokeEventHandler<THandler>(THandler eventHandler, Action<THandler> invokeHandler)
            where THandler : class // must be a delegate type
        {
            // A null event has no subscribers and returns here.
            var multicastHandler = eventHandler as MulticastDelegate;
            if (multicastHandler == null) return;

            foreach (var individualHandler in multicastHandler.GetInvocationList())
            {
                var handler = individualHandler as THandler;
                if (handler == null) continue;

                // Subscribers whose target is a DispatcherObject owned by another thread are
                // called synchronously on its dispatcher at DataBind priority; static handlers and
                // other targets run on the calling thread.
                var dispatchHandler = individualHandler.Target as DispatcherObject;
                if (dispatchHandler != null && !dispatchHandler.CheckAccess())
                {
                    dispatchHandler.Dispatcher.Invoke(DispatcherPriority.DataBind,
                                                      invokeHandler, handler);
                }
                else
                {
                    // Call this event handler on the current thread
                    invokeHandler(handler);
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged
        protected override void NotifyPropertyChangedCore(
            PropertyChangedEventHandler propertyChanged,
            PropertyChangedEventArgs args)
        {
            // Routes every property notification through the per-subscriber dispatching above.
            InvokeEventHandler(propertyChanged, h => h(this, args));
        }
        #endregion

        #region Control API

        public virtual string HelpKeyword { get; }

        #region IsInitialized

        public virtual bool? IsInitialized
        {
            get
            {
                return _isInitialized;
            }

            protected set
            {
                // Any change, including one to null, first switches diagnostics off (which
                // cascades to the children), then calls OnIsInitializedChanged, then notifies.
                if (_isInitialized != value)
                {
                    // Disable diagnostics on uninit
                    IsDiagnosticsEnabled = false;
                    var oldValue = _isInitialized;
                    _isInitialized = value;
                    OnIsInitializedChanged(oldValue, _isInitialized);
                    NotifyPropertyChanged(nameof(IsInitialized));
                }
            }
        }

        protected virtual void OnIsInitializedChanged(bool? oldValue, bool? newValue)
        {
        }
        #endregion

        #region HasCommsIssues

        public virtual bool HasCommsIssues
        {
            get
            {
                return _hasCommsIssues;
            }

            private set
            {
                if (_hasCommsIssues != value)
                {
                    _hasCommsIssues = value;
                    NotifyPropertyChanged(nameof(HasCommsIssues));
                }
            }
        }

        /// <summary>
        /// A clear status resets all port bits. An issue sets the port's bit only for ports 0 to
        /// 31, while other ports still raise HasCommsIssues. Example: issues on ports 1 and 3 give
        /// mask 2 | 8 = 10.
        /// </summary>
        protected void SetCommsStatus(bool hasCommsIssues, int port)
        {
            if (!hasCommsIssues)
            {
                _portStatusBitMask = 0;
                HasCommsIssues = false;
            }
            else
            {
                // update the port bit mask
                if (port >= 0 && port < 32)
                {
                    _portStatusBitMask |= (1 << port);
                }

                HasCommsIssues = true;
            }
        }

        // This is a temp workaround for BT9473. It translates motor number to port, because at least during initialization
        // TMR indicators will be shown based on comms issue status reading from ECAT only. The port based status information
        // will fix the issue.
        public virtual bool HasCommsIssuesOnPort(int port)
        {
            // Ports outside 0 to 31 fall back to the overall flag. Example: mask 10 with
            // HasCommsIssues true gives true for port 3, false for port 2 and true for port 40.
            return HasCommsIssues && (port < 0 || port >= 32 || ((_portStatusBitMask & (1 << port)) != 0));
        }
        #endregion

        #region ErrorMessage

        public virtual string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            private set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    NotifyPropertyChanged(nameof(ErrorMessage));
                }
            }
        }
        #endregion

        #region IsSelected
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }
        #endregion

        #region IsDiagnosticsEnabled
        public virtual bool IsDiagnosticsEnabled
        {
            get
            {
                return _isDiagnosticsEnabled;
            }
            set
            {
                // The same value is pushed to each child before notifying; the unchanged check
                // ends the cascade when a child already has that value.
                if (_isDiagnosticsEnabled != value)
                {
                    _isDiagnosticsEnabled = value;
                
                    // Enable / disable diagnostics in child circuit modules
                    if (Children != null)
                    {
                        foreach (var child in Children)
                        {
                            child.IsDiagnosticsEnabled = value;
                        }
                    }

                    NotifyPropertyChanged(nameof(IsDiagnosticsEnabled));
                }
            }
        }
        #endregion

        #region IsHidden
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ModuleControlBase{TChildModule}"/> is hidden.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is hidden; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// Hide means not shown independently, only when shown as a part of a larger composite
        /// </remarks>
        public bool IsHidden
        {
            get
            {
                return _isHidden;
            }
            set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    NotifyPropertyChanged(nameof(IsHidden));
                }
            }
        }
        #endregion

        /// <summary>
        /// InitializeCore runs only when the module is uninitialized (false, not null) or when
        /// remote or force is set. Diagnostics mode is saved because changing IsInitialized turns
        /// it off, and it is restored afterwards. Children are initialized outside the lock, only
        /// when the module ends up initialized and actualInit is still true, and each child applies
        /// the same test for itself.
        /// </summary>
        public virtual void Initialize(bool remote, bool force, ICommunicationsContext context)
        {
            // NOTE: actualInit tells us whether InitializeCore updated new data for the device
            // if so, we go on to initialize the children
            bool actualInit = true;
            try
            {
                lock (_lockInit)
                {
                    if (IsInitialized == false || remote || force)
                    {
                        bool isInDiagnosticMode = IsDiagnosticsEnabled;

                        IsInitialized = null;

                        try
                        {
                            // Clear the error log
                            ClearErrorLog(true, true);
                            IsInitialized = InitializeCore(remote, force, ref actualInit, context);
                        }
                        catch (Exception)
                        {
                            // A failed core leaves the module uninitialized, with diagnostics off
                            // and children not initialized.
                            IsInitialized = false;

                            // Rethrow the exception
                            throw;
                        }

                        IsDiagnosticsEnabled = isInDiagnosticMode;
                    }
                }

                if (actualInit)
                {
                    if (IsInitialized == true)
                    {
                        if (Children != null)
                        {
                            // Initialize the child modules as well
                            foreach (var module in Children)
                            {
                                module.Initialize(remote, force, context);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when initialization throws, so queued notifications are always raised.
                string[] pendingPropList;

                // Update pending properties
                lock (_propertyNamesForDelayedUpdate)
                {
                    // Copied and cleared under the lock, then raised outside it, so handlers run
                    // without the lock held.
                    pendingPropList = _propertyNamesForDelayedUpdate.ToArray();
            
                    // Clear buffer
                    _propertyNamesForDelayedUpdate.Clear();
                }

                foreach (var propName in pendingPropList)
                {
                    // Notify delayedProperty
                    NotifyPropertyChanged(propName);
                }
            }
        }

        // Called when the user selects this entry and requests the tool window for this module is open
        public virtual IToolControl OpenToolWindow(FrameworkElement sender)
        {
            return null;
        }

        public IModuleControl Parent { get; private set; }
        
        public IEnumerable<TChildModule> Children
        {
            get
            {
                return _children;
            }
            set
            {
                // Replacing the collection disposes every old child first; assigning the same
                // instance does nothing.
                if (_children != value)
                {
                    if (_children != null)
                    {
                        foreach (var child in _children)
                        {
                            child.Dispose();
                        }
                    }
                    _children = value;
                    NotifyPropertyChanged(nameof(Children));
                }
            }
        }

        IEnumerable<IModuleControl> IModuleControl.Children
        {
            // The double cast relies on interface covariance to expose the stored sequence without
            // wrapping it; the setter's Cast is lazy, so each item is converted only when
            // enumerated.
            get { return (IEnumerable<IModuleControl>)(object)_children; }
            set { Children = (value != null ? value.Cast<TChildModule>() : null); }
        }

        /// <summary>
        /// Null until the first AddInterconnectionInfo; duplicates are dropped by the set.
        /// </summary>
        public IEnumerable<InterconnectionInfo> InterconnectionInfos => _interconnectionInfos;

        public void AddInterconnectionInfo(InterconnectionInfo interconnectionInfo)
        {
            if (_interconnectionInfos == null)
                _interconnectionInfos = new HashSet<InterconnectionInfo>();

            _interconnectionInfos.Add(interconnectionInfo);
        }

        public void RemoveInterconnectionInfo(InterconnectionInfo interconnectionInfo)
        {
            if (_interconnectionInfos != null)
                _interconnectionInfos.Remove(interconnectionInfo);
        }

        #region ToolTip

        public virtual object ToolTip
        {
            get
            {
                return _toolTip;
            }

            protected set
            {
                if (_toolTip != value)
                {
                    _toolTip = value;
                    NotifyPropertyChanged(nameof(ToolTip));
                }
            }
        }

        #endregion

        #region ContextMenu

        public virtual object ContextMenu
        {
            get
            {
                return _contextMenu;
            }

            protected set
            {
                if (_contextMenu != value)
                {
                    _contextMenu = value;
                    NotifyPropertyChanged(nameof(ContextMenu));
                }
            }
        }

        #endregion

        #region ContextMenuItems

        public virtual UIElement[] ContextMenuItems
        {
            get
            {
                return _contextMenuItems;
            }

            protected set
            {
                if (_contextMenuItems != value)
                {
                    _contextMenuItems = value;
                    NotifyPropertyChanged(nameof(ContextMenuItems));
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// With no argument, CallerMemberName records the calling member's name; queued names are
        /// raised at the end of the next Initialize.
        /// </summary>
        public void AddPropertyForDelayedUpdate(
            [System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            lock (_propertyNamesForDelayedUpdate)
            {
                _propertyNamesForDelayedUpdate.Add(propName);
            }
        }
        #region PeriodicUpdate

        public virtual IDisposable GetUpdateLock()
        {
            return _lockHelper.GetLock();
        }

        public bool IsLockedForUpdate
        {
            get
            {
                return _lockHelper.IsLocked;
            }
        }

        /// <summary>
        /// Does nothing unless an update lock is held, so callers take GetUpdateLock first and sync
        /// while holding it.
        /// </summary>
        public void SyncUpdate(bool fullUpdate, ICommunicationsContext context)
        {
            if (_lockHelper.IsLocked)
            {
                SyncUpdateCore(fullUpdate, context);
            }
        }

        protected virtual void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            // Snapshot of children implementing IPeriodicUpdate, so a Children change during
            // syncing does not affect this pass.
            var iPUs = _children?.OfType<IPeriodicUpdate>().ToArray();
            if (iPUs != null)
            {
                foreach (var iPU in iPUs)
                {
                    iPU.SyncUpdate(fullUpdate, context);
                }
            }
        }

        #endregion

        #region Errors

        /// <summary>
        /// Summary of the error log, used to set ErrorMessage and to decide whether errors or
        /// warnings are flagged.
        /// </summary>
        protected struct SafeErrorContext
        {

            public string Message { get; set; }
            public bool AnyError { get; set; }
            public bool AnyWarning { get; set; }
        }

        /// <summary>
        /// Entries are matched by message and source, and a match is reused instead of adding
        /// another. Either way the entry's counter is incremented and its source and details are
        /// refreshed. Notifications are suspended while the log changes, and the summary is taken
        /// inside the lock so it reflects the log at that point.
        /// </summary>
        public void RaiseError(
            string source,
            string errorMessage,
            string description = null,
            LogMessageType messageType = LogMessageType.Error,
            bool canBeCleared = true)
        {
            SafeErrorContext? errorContext = null;
            ErrorEntry currentError = null;

            // Make sure no other errors can be added concurrently
            using (SuspendNotifications())
            {
                lock (_errorLogLock)
                {
                    currentError = ErrorLog.FirstOrDefault(e => (e.Message == errorMessage) && (e.Source == source));

                    // Add the new error if we don't find any matching previous error with the same messageType.
                    if (currentError == null)
                    {
                        currentError = base.RaiseError(errorMessage, messageType, canBeCleared);
                    }

                    errorContext = CreateSafeErrorContext(ErrorLog);
                }

                if (currentError != null)
                {
                    currentError.IncrementCounter();
                    currentError.UpdateSource(source);
                    currentError.UpdateDetails(description);

                    // Don't ever update a warning to an error.
                    if (messageType == LogMessageType.Error && messageType != currentError.MessageType)
                    {
                        currentError.UpdateMessageType(messageType);
                    }
                }

                // Runs inside the suspension, after the entry's fields are final.
                UpdateCurrentError(errorContext);
            }
        }

        private void SetErrorMessage(string errorMessage, bool error, bool warning)
        {
            ErrorMessage = errorMessage;
            NotifyPropertyChanged(nameof(IsInError));
            NotifyPropertyChanged(nameof(HasWarning));
        }

        private void ClearError()
        {
            NotifyPropertyChanged(nameof(IsInError));
            NotifyPropertyChanged(nameof(HasWarning));
            ErrorMessage = null;
        }

        /// <summary>
        /// Removes clearable entries, or all entries with force, from this module and then from
        /// each descendant in turn.
        /// </summary>
        public virtual void ClearErrors(bool force)
        {
            ClearErrorLog(false, force);

            if (Children != null)
            {
                foreach (var childModule in Children)
                {
                    childModule.ClearErrors(force);
                }
            }
        }

        public virtual void ResetErrorCounters(bool remoteReset, ICommunicationsContext oc)
        {
        }

        /// <summary>
        /// force also removes entries marked as not clearable. Matches are copied to a list first,
        /// so the log is not modified while it is enumerated. delayNotification also queues
        /// IsInError and HasWarning for the end of Initialize, which is how Initialize calls it.
        /// </summary>
        public void ClearErrorLog(bool delayNotification = false, bool force = false)
        {
            SafeErrorContext? errorContext = null;

            // Disable notifications when clearing the errors
            using (SuspendNotifications())
            {
                lock (_errorLogLock)
                {
                    var entriesToClear = ErrorLog.Where(e => force || e.CanBeCleared).ToList();

                    foreach (var entry in entriesToClear)
                    {
                        RemoveError(entry);
                    }
                }

                errorContext = CreateSafeErrorContext(ErrorLog);
            }

            UpdateCurrentError(errorContext);

            if (delayNotification)
            {
                AddPropertyForDelayedUpdate(nameof(IsInError));
                AddPropertyForDelayedUpdate(nameof(HasWarning));
            }
        }

        /// <summary>
        /// Zero entries give null; one entry gives its own message and type; more give the
        /// localized multiple-problems text, with flags set from any entry. Example: one Warning
        /// and one Error set both flags, while entries of other types set neither.
        /// </summary>
        protected virtual SafeErrorContext? CreateSafeErrorContext(IEnumerable<ErrorEntry> errorLog)
        {
            // Multiple errors.
            if (errorLog.Count() > 1)
            {
                SafeErrorContext context = new SafeErrorContext()
                {
                    Message = Jalvador.SharedLibrary.Properties.Localizable.StrMultipleProblemsDetected,
                    AnyError = errorLog.Any(err => err.MessageType == LogMessageType.Error),
                    AnyWarning = errorLog.Any(err => err.MessageType == LogMessageType.Warning),
                };

                return context;
            }

            // Only one error.
            if (errorLog.Count() == 1)
            {
                SafeErrorContext context = new SafeErrorContext()
                {
                    Message = errorLog.First().Message,
                    AnyError = errorLog.First().MessageType == LogMessageType.Error,
                    AnyWarning = errorLog.First().MessageType == LogMessageType.Warning,
                };

                return context;
            }

            return null;
        }

        private void UpdateCurrentError(SafeErrorContext? errorContext)
        {
            // A log that holds only entries that are neither errors nor warnings is treated as
            // clear.
            if (errorContext.HasValue && (errorContext.Value.AnyError || errorContext.Value.AnyWarning))
            {
                SetErrorMessage(errorContext.Value.Message, errorContext.Value.AnyError, errorContext.Value.AnyWarning);
            }
            else
            {
                ClearError();
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            DisposeCore();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Assigning an empty sequence disposes the current children; marking the module
        /// uninitialized then switches diagnostics off over no children, and Children ends as null.
        /// </summary>
        protected virtual void DisposeCore()
        {
            Children = Enumerable.Empty<TChildModule>();
            IsInitialized = false;
            Children = null;
        }
        #endregion

        #region Delayed update

        public virtual IDisposable BeginExternalInitialize(bool? newDefaultState, bool setNewState, string displayText)
        {
            return new ExternalInitializeLock(this, newDefaultState, setNewState);
        }

        /// <summary>
        /// Sets IsInitialized to null when created. On Dispose it sets IsInitialized, if
        /// setNewState, to newDefaultState or, when that is null, to the earlier state, and
        /// restores diagnostics; only the first Dispose has any effect.
        /// </summary>
        private class ExternalInitializeLock : IDisposable
        {
            private ModuleControlBase<TChildModule> _module;
            private bool? _oldValue, _newDefaultState;
            private bool _setNewState;
            private bool _wasDiagnosticsEnabled;

            public ExternalInitializeLock(ModuleControlBase<TChildModule> module, bool? newDefaultState, bool setNewState)
            {
                _module = module;
                // we can't set state to uninitialized while diagnostics are enabled
                // IsInitialized will set IsDiagnosticsEnabled = false and we don't know
                // we will unfortunately lose any diag window data that the user might have seen
                _oldValue = _module.IsInitialized;
                _newDefaultState = newDefaultState;
                _setNewState = setNewState;
                // Read before IsInitialized is nulled, because that assignment turns diagnostics
                // off.
                _wasDiagnosticsEnabled = _module.IsDiagnosticsEnabled;

                _module.IsInitialized = null;
            }
            public void Dispose()
            {
                if (_module != null)
                {
                    if (_setNewState)
                        _module.IsInitialized = _newDefaultState.HasValue ? _newDefaultState.Value : _oldValue;

                    // Restored whether or not the initialization state was set back.
                    _module.IsDiagnosticsEnabled = _wasDiagnosticsEnabled;

                    _module = null;
                    _oldValue = null;
                }
            }
        }
        #endregion
    }

    #endregion
}
