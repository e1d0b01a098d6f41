/*
 * Abstract base for devices that sit under a parent module, exposing identity data such as
 * address, position, vendor, product, serial number and firmware as properties that raise change
 * notifications. Three capabilities are derived lazily from the device extension's property list
 * by ID: restart, motor enabled and visual identification. Each is cached in a nullable flag and
 * hooks the matching property's PropertyChanged, so a value change re-raises the derived property.
 * The extension is created on the first read of DeviceExtension through CreateDeviceExtensionCore,
 * and assigning a new one clears the cached flags. InitializeCore creates and initializes the
 * extension, DisposeCore disposes and clears it, and GetValueInContextCore runs a read against the
 * controller in a cancelable thread, committing the value only on success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    public abstract class IntelligentDeviceBase<TParentModule, TChildModule> : ModuleControlBase<TChildModule>, IIntelligentDevice
        where TParentModule : class, IModuleControl
        where TChildModule : class, IModuleControl
    {

        #region External

        /// <summary>
        /// The function gets a communications context, may update value by reference, and returns
        /// whether the read succeeded.
        /// </summary>
        public delegate bool InContextDelegate<T>(ICommunicationsContext context, ref T value);



        public bool GetValueInContext<T>(InContextDelegate<T> function, ref T value)
        {
            // Returns false without touching the controller while the device is not initialized;
            // otherwise it uses the global controller.
            return IsInitialized == false ? false : GetValueInContextCore(MPSingletons.Controller, function, ref value);
        }


        public static bool GetValueInContextCore<T>(IController controller, InContextDelegate<T> function, ref T value)
        {
            try
            {
                // A ref parameter cannot be captured by a lambda, so the work runs on this local
                // copy. The copy is written back only after success, so on failure or exception
                // the caller's value is left unchanged.
                T tempValue = value;

                // The context's timeout is twice the controller's command timeout; for example, a
                // TimeoutCommand of 500 gives 1000.
                TimeoutCommunicationsContext context = new TimeoutCommunicationsContext(controller.ConnectionSettings.TimeoutCommand * 2);

                // ReSharper disable once AccessToModifiedClosure
                if (!CancelableOperation.ExecuteWithResultInThread(context1 => function(context1, ref tempValue), context, 2000))
                {
                    // When the threaded call fails or is cancelled, only the context's error or
                    // cancel reason is logged, at debug level, and false is returned.
                    Logger.LogMessage(LogMessageType.Debug, CommunicationsContextExtensions.ErrorStringOrCancelReason(context));
                    return false;
                }
                
                value = tempValue;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading the controller's connection settings,
                // is logged as an error and turned into false rather than propagated.
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                return false;
            }
        }

        #endregion

        #region Restart

        /// <summary>
        /// Does nothing when there is no extension, no "NeedRestart" property, or that property's
        /// editor has no EditAction.
        /// </summary>
        public virtual void Restart(bool reinitialize, ICommunicationsContext oc)
        {
            IIntelligentDeviceProperty restartControlProperty = DeviceExtension?.Properties.FirstOrDefault(p => p.ID == "NeedRestart");

            if (restartControlProperty?.Editor?.EditAction != null)
            {
                if (restartControlProperty.Editor.CanEditAction != null)
                {
                    // A non-empty message from CanEditAction blocks the restart and is thrown as
                    // an InvalidOperationException carrying that text.
                    string s = restartControlProperty.Editor.CanEditAction();
                    if (!string.IsNullOrEmpty(s))
                        throw new InvalidOperationException(s);
                }

                // If the parent is not a controller module, this is null. The using block then
                // gets null and runs the edit action without an external-initialize scope, and
                // reinitialization is skipped.
                IControllerModuleControl controllerModule = Parent as IControllerModuleControl;

                // The scope wraps both the edit action and the reinitialization, and its status
                // text is built from the product name, the module slot and the device address.
                using (controllerModule?.BeginExternalInitialize(false, false, string.Format(Localizable.StrRestartDevice_0_1_2___, ProductName, controllerModule.Module.Slot, Address)))
                {
                    restartControlProperty.Editor.EditAction(MPSingletons.MainWindow, MPSingletons.MainWindow.Window);
                    // Reinitialization is done on the whole controller module with both flags
                    // true, passing the caller's context.
                    if (reinitialize)
                        if (controllerModule != null) controllerModule.Initialize(true, true, oc);
                }
            }
        }






        #endregion

        #region Visual Idnetification

        /// <summary>
        /// Default is a no-op; derived devices override it to perform the identification.
        /// </summary>
        public virtual void IdentifyVisually()
        {
        }


        #endregion

        #region Protected Fields

        uint _address;
        uint _position;

        String _series;

        String _vendorName;
        String _productName;
        uint? _productID;
        uint? _vendorID;
        string _serialNo;
        uint? _revisionNo;
        double? _firmwareVersion;

        IIntelligentDeviceExtension _deviceExtension;

        #endregion



        public virtual bool IsAxis
        {
            get { return false; }
        }

        public virtual bool IsDrive
        {
            get { return false; }
        }

        public virtual bool IsSlice
        {
            get { return false; }
        }

        /// <summary>
        /// Like the other identity properties, the setter raises PropertyChanged only when the
        /// value actually differs, so assigning the same value again is silent.
        /// </summary>
        public virtual uint Address
        {
            get { return _address; }
            protected set
            {
                if (_address != value)
                {
                    _address = value;
                    NotifyPropertyChanged(nameof(Address));
                }
            }
        }

        public virtual uint Position
        {
            get { return _position; }
            protected set
            {
                if (_position != value)
                {
                    _position = value;
                    NotifyPropertyChanged(nameof(Position));
                }
            }
        }

        System.Windows.ResourceKey _smallImageKey;
        System.Windows.ResourceKey _bigImageKey;

        public virtual System.Windows.ResourceKey SmallImageKey
        {
            get { return _smallImageKey; }
            protected set
            {
                if (_smallImageKey != value)
                {
                    _smallImageKey = value;
                    NotifyPropertyChanged(nameof(SmallImageKey));
                }
            }
        }

        public virtual System.Windows.ResourceKey BigImageKey
        {
            get { return _bigImageKey; }
            protected set
            {
                if (_bigImageKey != value)
                {
                    _bigImageKey = value;
                    NotifyPropertyChanged(nameof(BigImageKey));
                }
            }
        }

        public virtual String Series
        {
            get { return _series; }
            protected set
            {
                if (_series != value)
                {
                    _series = value;
                    NotifyPropertyChanged(nameof(Series));
                }
            }
        }

        /// <summary>
        /// Unlike the other identity properties, VendorName has a public setter.
        /// </summary>
        public virtual string VendorName
        {
            get { return _vendorName; }
            set
            {
                if (_vendorName != value)
                {
                    _vendorName = value;
                    NotifyPropertyChanged(nameof(VendorName));
                }
            }
        }

        public virtual string ProductName
        {
            get { return _productName; }
            protected set
            {
                if (_productName != value)
                {
                    _productName = value;
                    NotifyPropertyChanged(nameof(ProductName));
                }
            }
        }

        public virtual uint? ProductID
        {
            get { return _productID; }
            protected set
            {
                if (_productID != value)
                {
                    _productID = value;
                    NotifyPropertyChanged(nameof(ProductID));
                }
            }
        }

        public virtual uint? VendorID
        {
            get { return _vendorID; }
            protected set
            {
                if (_vendorID != value)
                {
                    _vendorID = value;
                    NotifyPropertyChanged(nameof(VendorID));
                }
            }
        }

        public virtual string SerialNo
        {
            get { return _serialNo; }
            protected set
            {
                if (_serialNo != value)
                {
                    _serialNo = value;
                    NotifyPropertyChanged(nameof(SerialNo));
                }
            }
        }

        public virtual uint? Revision
        {
            get { return _revisionNo; }
            protected set
            {
                if (_revisionNo != value)
                {
                    _revisionNo = value;
                    NotifyPropertyChanged(nameof(Revision));
                }
            }
        }

        public virtual double? FirmwareVersion
        {
            get { return _firmwareVersion; }
            protected set
            {
                if (_firmwareVersion != value)
                {
                    _firmwareVersion = value;
                    NotifyPropertyChanged(nameof(FirmwareVersion));
                }
            }
        }

        #region Need Restart


        /// <summary>
        /// Null means not yet evaluated. The flag is filled on the first read of SupportRestart and
        /// reset to null by OnDeviceExtensionChanged.
        /// </summary>
        bool? _supportsRestart;


        public virtual bool SupportRestart
        {
            get
            {
                if (_supportsRestart == null)
                {
                    // False is stored first, so a missing extension or property list caches false
                    // until the extension changes.
                    _supportsRestart = false;

                    if (DeviceExtension != null && DeviceExtension.Properties != null)
                    {
                        if (DeviceExtension.Properties.Any(p => p.ID == "NeedRestart"))
                        {
                            _supportsRestart = true;

                            // The handler is attached to the first property with this ID, so later
                            // value changes of that property re-raise NeedRestart.
                            DeviceExtension.Properties.FirstOrDefault(p => p.ID == "NeedRestart").PropertyChanged += NeedRestartProperty_PropertyChanged;

                            NotifyPropertyChanged("NeedRestart");
                        }
                    }
                }

                return _supportsRestart.Value;
            }
        }

        public virtual bool NeedRestart
        {
            get
            {
                if(SupportRestart)
                {
                    // Only a boxed bool true counts. A null value, a missing property or a value
                    // of any other type reads as false.
                    return (DeviceExtension.Properties.FirstOrDefault(p => p.ID == "NeedRestart")?.Value as Boolean?) == true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void NeedRestartProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the property's Value are forwarded; other property notifications are
            // ignored.
            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("NeedRestart");
            }
        }


        #endregion



        #region Motor Enabled


        bool? _supportsMotorEnabled;


        public bool SupportsMotorEnabled
        {
            get
            {
                if (_supportsMotorEnabled == null)
                {
                    // Same lazy pattern as SupportRestart, keyed on the "IsSON" property.
                    _supportsMotorEnabled = false;

                    if (DeviceExtension != null && DeviceExtension.Properties != null)
                    {
                        if (DeviceExtension.Properties.Any(p => p.ID == "IsSON"))
                        {
                            _supportsMotorEnabled = true;

                            DeviceExtension.Properties.FirstOrDefault(p => p.ID == "IsSON").PropertyChanged += ServoOnProperty_PropertyChanged;

                            NotifyPropertyChanged("SupportsMotorEnabled");
                        }
                    }
                }

                return _supportsMotorEnabled.Value;
            }
        }

        public virtual bool MotorEnabled
        {
            get
            {
                if(SupportsMotorEnabled)
                {
                    // The motor counts as enabled only when the "IsSON" value is a boxed bool
                    // true.
                    return (DeviceExtension.Properties.FirstOrDefault(p => p.ID == "IsSON")?.Value as Boolean?) == true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void ServoOnProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("MotorEnabled");
            }
        }


        #endregion



        #region Visual Identification


        bool? _supportVisualIdentification;


        public virtual bool SupportVisualIdentification
        {
            get
            {
                if (_supportVisualIdentification == null)
                {
                    // Same lazy pattern, keyed on the "VisualIdentification" property.
                    _supportVisualIdentification = false;

                    if (DeviceExtension != null && DeviceExtension.Properties != null)
                    {
                        if (DeviceExtension.Properties.Any(p => p.ID == "VisualIdentification"))
                        {
                            _supportVisualIdentification = true;

                            DeviceExtension.Properties.FirstOrDefault(p => p.ID == "VisualIdentification").PropertyChanged += VisualIdentification_PropertyChanged;

                            NotifyPropertyChanged("SupportVisualIdentification");
                        }
                    }
                }

                return _supportVisualIdentification.Value;
            }
        }

        public virtual bool IsVisualIdentificationOn
        {
            get
            {
                if (SupportVisualIdentification)
                {
                    if (DeviceExtension != null)
                    {
                       // Unlike the other two flags, this value must be exactly the string "1"; a
                       // bool true or "true" reads as off.
                       return DeviceExtension.Properties.FirstOrDefault(p => p.ID == "VisualIdentification")?.Value as string == "1";
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        private void VisualIdentification_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("IsVisualIdentificationOn");
            }
        }


        #endregion

        #region Device Extension

        /// <summary>
        /// Clears all three capability caches and notifies, so the next read of each re-evaluates
        /// against the current extension and subscribes to its properties.
        /// </summary>
        protected virtual void OnDeviceExtensionChanged()
        {
            _supportVisualIdentification = null;
            NotifyPropertyChanged("SupportVisualIdentification");

            _supportsMotorEnabled = null;
            NotifyPropertyChanged("SupportsMotorEnabled");

            _supportsRestart = null;
            NotifyPropertyChanged("SupportRestart");
        }

        #endregion

        public override string HelpKeyword { get; }

        IEnumerable<connectorInfo_t> _connectorsInfo;

        public virtual IEnumerable<connectorInfo_t> ConnectorsInfo
        {
            get => _connectorsInfo;
            protected set
            {
                if (_connectorsInfo != value)
                {
                    _connectorsInfo = value;
                    NotifyPropertyChanged(nameof(ConnectorsInfo));
                }
            }
        }

        #region ModuleControl

        /// <summary>
        /// The same parent passed to the base constructor, kept here with its specific type; it is
        /// assigned only in the constructor.
        /// </summary>
        public TParentModule ModuleControl
        {
            get; private set;
        }

        #endregion  

        #region iIntelligentDevice Members



        /// <summary>
        /// Returns the field directly, so unlike DeviceExtension it never triggers creation.
        /// </summary>
        public IIntelligentDeviceExtension GetDeviceExtension()
        {
            return _deviceExtension;
        }


        public IIntelligentDeviceExtension GetOrCreateDeviceExtension()
        {
            return DeviceExtension;
        }



        /// <summary>
        /// Guards against re-entry. If CreateDeviceExtensionCore reads DeviceExtension, the nested
        /// read returns the current field instead of recursing.
        /// </summary>
        bool _creatingDeviceExtension;

        public IIntelligentDeviceExtension DeviceExtension
        {
            get
            {
                if (_deviceExtension == null)
                {
                    // While the extension stays null, every read outside creation calls
                    // CreateDeviceExtensionCore again.
                    if (!_creatingDeviceExtension)
                    {
                        try
                        {
                            _creatingDeviceExtension = true;

                            // The getter returns whatever _deviceExtension holds after this call,
                            // so an override must set it for any extension to appear.
                            CreateDeviceExtensionCore();
                        }
                        finally
                        {
                            // The flag is cleared even if creation throws, so a later read can
                            // retry.
                            _creatingDeviceExtension = false;
                        }
                    }
                }
                return _deviceExtension;
            }
            protected set
            {
                if (_deviceExtension != value)
                {
                    _deviceExtension = value;
                    NotifyPropertyChanged("DeviceExtension");

                    if (_deviceExtension != null)
                    {
                        // The descriptor's display name fills ProductName only when it is empty,
                        // so a name already set is kept.
                        if (string.IsNullOrEmpty(ProductName))
                            ProductName = _deviceExtension.Descriptor.DisplayName;
                    }

                    // Runs after the new extension is stored, so capability flags re-evaluated
                    // from notifications see the new properties.
                    OnDeviceExtensionChanged();
                }
            }
        }

        protected virtual void CreateDeviceExtensionCore()
        {
           
        }


        /// <summary>
        /// Ignores remote, force and childrenNeedInit and always reports success. A device without
        /// an extension initializes with nothing to do.
        /// </summary>
        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            IIntelligentDeviceExtension ext = GetOrCreateDeviceExtension();

            if (ext != null)
            {
                ext.Initialize(context);
            }

            return true;
        }



        /// <summary>
        /// Default claims no protocol; derived devices override it.
        /// </summary>
        public virtual bool SupportsProtocol(string protocolName)
        {
            return false;
        }

        #endregion

        #region IIntelligentDevice Members


        public virtual void UpdateDeviceError()
        {
        }

        public virtual void CheckRemoteError(ICommunicationsContext context)
        {
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="IntelligentDeviceBase{TParentModule, TChildModule}"/> class.
        /// </summary>
        /// <param name="parent">Parent of this device.</param>
        protected IntelligentDeviceBase(TParentModule parent) : base(parent)
        {
            // Base is constructed first with the same parent before the typed reference is stored.
            ModuleControl = parent;
        }

        #endregion

        public override IDiagramModuleViewModel CreateDiagramViewModel(IDiagramViewModel diagramViewModel)
        {
            // The diagram gets the intelligent-device view model wrapping this device.
            return new IntelligentDeviceDiagramViewModel(diagramViewModel, this);
        }


        protected override void DisposeCore()
        {
            // Checks the field through GetDeviceExtension so disposal never creates an extension
            // just to dispose it. Setting null then notifies and resets the capability caches.
            if (GetDeviceExtension() != null)
            {
                DeviceExtension.Dispose();
                DeviceExtension = null;
            }

            // Base disposal runs last, after the extension is released.
            base.DisposeCore();
        }

    }
}
