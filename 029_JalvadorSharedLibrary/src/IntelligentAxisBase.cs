/*
 * Combines an intelligent drive and its assigned axis into one device. The drive supplies the
 * product and vendor IDs and the restart behaviour; the axis supplies the error and warning state.
 * Change events from both are routed into this object: drive restart flags are raised again here,
 * and axis error changes call UpdateDeviceError, which writes the axis state into the device's
 * error log. That log entry can carry details from an error handler found lazily in the device
 * extension. Setting Axis registers this object as the axis's motor and subscribes to its events;
 * setting it to null, as disposal does, undoes both.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public abstract class IntelligentAxisBase<TIntelligentDrive> : IntelligentDeviceBase<TIntelligentDrive, IModuleControl>, IIntelligentAxis
        where TIntelligentDrive : class, IIntelligentDrive
    {
        /// <summary>
        /// Guards _errorHandlerChecked and _errorHandler, which are read by the ErrorHandler getter
        /// and reset by OnDeviceExtensionChanged.
        /// </summary>
        private readonly object _errorHandlerLock = new object();

        private readonly TIntelligentDrive _drive;
        private IAxis                      _axis;

        /// <summary>
        /// True once a device extension was present when ErrorHandler was read. It stays false
        /// while there is no extension, so the lookup is retried on later reads.
        /// </summary>
        private bool                       _errorHandlerChecked;
        private IRemoteDriveErrorInfo      _errorHandler;

        public abstract int? CtrlMode { get; }

        public override bool IsAxis
        {
            get { return true; }
        }

        public TIntelligentDrive Drive
        {
            get { return _drive; }
        }
        IIntelligentDrive IIntelligentAxis.Drive
        {
            get { return _drive; }
        }


        public IAxis Axis
        {
            get { return _axis; }
            private set
            {
                // Assigning the same instance again does nothing, so there is no detach/attach
                // cycle and no extra notification.
                if (!ReferenceEquals(_axis, value))
                {
                    if (_axis != null)
                    {
                        _axis.DetachMotor(this);
                        _axis.PropertyChanged -= OnAxisPropertyChanged;
                    }

                    _axis = value;
                    NotifyPropertyChanged("Axis");

                    if (_axis != null)
                    {
                        _axis.AssignMotor(this);
                        // Removing before adding means the handler is subscribed only once, even
                        // if it was already attached to this axis.
                        _axis.PropertyChanged -= OnAxisPropertyChanged;
                        _axis.PropertyChanged += OnAxisPropertyChanged;
                    }

                    // Runs on every change, including the change to null. With no axis this raises
                    // the "axis number not assigned" error.
                    UpdateDeviceError();
                }
            }
        }

        public IntelligentAxisBase(TIntelligentDrive drive, IAxis axis)
            : base(drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive");
            }

            _drive   = drive;
            _drive.PropertyChanged += OnDrivePropertyChanged;

            // Goes through the setter, so the motor is assigned and UpdateDeviceError runs here,
            // before Address is set below.
            Axis = axis;

            if (axis != null)
            {
                Address = (uint)axis.Index;
            }
            else
            {
                // With no axis, uint.MaxValue is used as the address.
                Address = uint.MaxValue;
            }
        }

        /// <summary>
        /// NeedRestart and SupportRestart are read from the drive, so only the drive's change
        /// events for those two names are raised again for this object's listeners.
        /// </summary>
        private void OnDrivePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NeedRestart":
                case "SupportRestart":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// The three watched names are the axis members that UpdateDeviceError reads, so any change
        /// to them refreshes the error log.
        /// </summary>
        private void OnAxisPropertyChanged(object o, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsInError":
                case "IsInWarning":
                case "ErrorDescription":
                    UpdateDeviceError();
                    break;
            }
        }

        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            base.InitializeCore(remote, force, ref childrenNeedInit, context);
            // Set after the base call, so this device always reports that its children need no
            // initialization. The method then returns true once the error state is refreshed.
            childrenNeedInit = false;

            UpdateDeviceError();
            return true;
        }

        protected override void DisposeCore()
        {
            base.DisposeCore();
            _drive.PropertyChanged -= OnDrivePropertyChanged;
            // Through the setter, this detaches the motor and unsubscribes from the axis.
            this.Axis = null;
        }

        public override IDisposable GetUpdateLock()
        {
            var axis = Axis;
            if (axis != null)
            {
                // While an axis is assigned, the returned lock holds both this device's update
                // lock and the axis's.
                return new UpdateLockHelper.MultiLock(base.GetUpdateLock(), axis.GetUpdateLock());
            }

            return base.GetUpdateLock();
        }

        protected abstract void ResetFaultCore();

        public virtual void ResetFault()
        {
            // Clear the stored error immediately so we can trigger a new one if the reset fails for the same reason
            ClearErrorLog(false, true);

            ResetFaultCore();

            UpdateDeviceError();
        }

        /// <summary>
        /// Reads the extension property with ID "ErrorInfo" on first use and caches it.
        /// Notifications and UpdateDeviceError run after the lock is released. When
        /// UpdateDeviceError reads this getter again, _errorHandlerChecked is already true, so it
        /// does not recurse.
        /// </summary>
        public IRemoteDriveErrorInfo ErrorHandler
        {
            get
            {
                bool notifyErrorHandlerChange   = false;
                bool recheckErrorStatus         = false;
                IRemoteDriveErrorInfo errorInfo = null;

                lock (_errorHandlerLock)
                {
                    if (!_errorHandlerChecked)
                    {
                        var deviceExtension = DeviceExtension;
                        if (deviceExtension != null)
                        {
                            _errorHandlerChecked = true;

                            IIntelligentDeviceExtension ext = deviceExtension;
                            if (ext != null)
                            {
                                if (ext.Properties != null)
                                {
                                    var property = ext.Properties.FirstOrDefault(p => p.ID == "ErrorInfo");
                                    if (property != null)
                                    {
                                        _errorHandler = property.Value as IRemoteDriveErrorInfo;
                                        notifyErrorHandlerChange = true;
                                    }

                                    // Set whenever the property list exists, even if it has no
                                    // "ErrorInfo" entry, so the error state is still refreshed
                                    // once.
                                    recheckErrorStatus = true;
                                }
                            }
                        }
                    }

                    errorInfo = _errorHandler;
                }

                if (notifyErrorHandlerChange)
                {
                    NotifyPropertyChanged("ErrorHandler");
                }

                if (recheckErrorStatus)
                {
                    UpdateDeviceError();
                }

                return errorInfo;
            }
        }

        protected override void OnDeviceExtensionChanged()
        {
            base.OnDeviceExtensionChanged();

            lock (_errorHandlerLock)
            {
                // Clearing both fields makes the next ErrorHandler read search the new extension.
                _errorHandlerChecked = false;
                _errorHandler        = null;
            }

            NotifyPropertyChanged("ErrorHandler");
        }

        public override void UpdateDeviceError()
        {
            base.UpdateDeviceError();

            IAxis axis = this.Axis;
            if (axis == null)
            {
                // With no axis, the entry is labelled with the drive's address.
                RaiseError(string.Format(Localizable.StrAddress_0_, Drive.Address), 
                           Localizable.StrAxisNumberNotAssigned, 
                           null, 
                           LogMessageType.Error, 
                           true);
            }
            else
            {
                // Read once so that either branch can attach its details. Reading it may trigger
                // the first lookup.
                IRemoteDriveErrorInfo errorInfo = ErrorHandler;

                if (axis.IsInError)
                {
                    string error = axis.ErrorDescription;
                    RaiseError(axis.FriendlyNameWithIndex, 
                               error, 
                               errorInfo != null ? errorInfo.Details : null,
                               LogMessageType.Error, 
                               true);
                }
                else if (axis.IsInWarning)
                {
                    string warning = axis.ErrorDescription;
                    RaiseError(axis.FriendlyNameWithIndex, 
                               warning, 
                               (errorInfo != null) ? errorInfo.Details : null,
                               LogMessageType.Warning, 
                               true);
                }
                else
                {
                    // Neither error nor warning: the log is cleared, with arguments that differ
                    // from those ResetFault uses.
                    ClearErrorLog(false, false);
                }
            }
        }

        /// <summary>
        /// Joins all messages with newlines and flags whether any entry is an error or a warning.
        /// An empty log gives null, not an empty context.
        /// </summary>
        protected override SafeErrorContext? CreateSafeErrorContext(System.Collections.Generic.IEnumerable<ErrorEntry> errorLog)
        {
            if (errorLog.Any())
            {
                string message = errorLog.Format(Environment.NewLine, e => e.Message);

                SafeErrorContext safeContext = new SafeErrorContext()
                {
                    Message    = message,
                    AnyError   = errorLog.Any(err => err.MessageType == LogMessageType.Error),
                    AnyWarning = errorLog.Any(err => err.MessageType == LogMessageType.Warning),
                };
                return safeContext;
            }else
            {
                return null;
            }
        }

        public override uint? ProductID
        {
            get { return Drive?.ProductID; }
            // The setter ignores assignments, so these IDs always come from the drive.
            protected set { }
        }
        public override uint? VendorID
        {
            get { return Drive?.VendorID; }
            protected set { }
        }

        #region IRestartable
            public override bool NeedRestart 
            {
                get { return Drive.NeedRestart; }
            }
            public override bool SupportRestart
            {
                get { return Drive.SupportRestart; }
            }

            /// <summary>
            /// Restart is delegated wholly to the drive, which owns the restart flags above.
            /// </summary>
            public override void Restart(bool reinitialize, ICommunicationsContext oc)
            {
                Drive.Restart(reinitialize, oc);
            }
        #endregion

    }

}
