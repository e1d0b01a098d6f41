using System;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Views.Tools;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Represents the online tuning tool that is bound to a specific EtherCAT drive, communication address.
    /// </summary>
    internal class OnlineTuningTool_EtherCAT : SharedLibrary.Tool<OnlineTuningControl>
    {
        private Drive _drive = null;
        private IControllerModuleControl _module = null;
        private EtherCATDeviceAddress _address;
        
        /// <summary>
        /// The combined address packs slot index and device address; the same value names the tool
        /// reference.
        /// </summary>
        public OnlineTuningTool_EtherCAT(OnlineTuningControl control, uint address)
            : base(control, OnlineTuningControlToolFactory_EtherCAT.Instance, OnlineTuningControlToolFactory_EtherCAT.Instance.CreateRefName(address))
        {
            _address = new EtherCATDeviceAddress(address);
            Title = string.Format(DrivesLib.Properties.Localizable.StrDX4Drive_Slot_0_Address_1_, _address.slotIndex, _address.deviceAddress);
        }

        protected override void OnWakeUp()
        {
            base.OnWakeUp();
            
            // Need to find this drive:
            
            try
            {
                // Runs off the UI thread with a 500 timeout; failures are logged rather than
                // propagated so waking the tool never throws.
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                {
                    IControllerModuleControl device = null;
                    
                    if (Controller != null && Controller.Modules != null)
                    {
                        var module = Controller.Modules.FirstOrDefault(m => m.Slot == _address.slotIndex);
                        if (module != null)
                        {
                            device = module.Control;
                        }
                    }

                    // We need to open the device to be able to communicate with it... otherwise we will find it empty!
                    //
                    if (device != null)
                    {
                        if (!device.IsInitialized.GetValueOrDefault())
                        {
                            // Initialized with controllingComms false so the tool only reads
                            // through the module and does not take over its communications.
                            device.Initialize(controllingComms: false, context: (ICommunicationsContext) oc);
                        }
                    }
                    
                    // The tool will now look for the device. If navigation is off-line... it will show nothing at all.
                    //
                    
                    Module = device;
                    
                    // Called directly as well as from the IsInitialized handler, since an already
                    // initialized module raises no further change.
                    UpdateDeviceInstance();
                }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        protected override void OnHibernate()
        {
            // Clearing Drive releases the reference taken in its setter; Module is cleared to
            // detach the property handler.
            Drive = null;
            Module = null;
            base.OnHibernate();
        }

        public IControllerModuleControl Module
        {
            get => _module;
            private set
            {
                // Unsubscribing from the old module before replacing it keeps a hibernated tool
                // from reacting to a module it no longer shows.
                if (!ReferenceEquals(_module, value))
                {
                    if (_module != null)
                        _module.PropertyChanged -= OnModulePropertyChanged;
                    
                    _module = value;
                    
                    if (_module != null)
                        _module.PropertyChanged += OnModulePropertyChanged;
                    
                    NotifyPropertyChanged();
                }
            }
        }

        private void OnModulePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IControllerModuleControl.IsInitialized))
            {
                UpdateDeviceInstance();
            }
        }

        private void UpdateDeviceInstance()
        {
            // When module instance is valid, look for the axis and obtain the drive from the axis configuration.
            //
            Drive drive = null;
            if (_module != null)
            {
                if (_module.IsInitialized.GetValueOrDefault() && _module.Children != null)
                {
                    // The axis is matched by device address within the module found by slot index.
                    var axis = _module.Children.FirstOrDefault(d => d is IIntelligentDrive && (d as IIntelligentDrive).Address == _address.deviceAddress) as IIntelligentDrive;
                    if (axis != null)
                    {
                        int _ = -1;
                        drive = axis.FindDriveInstance(out _);
                    }
                }
            }
            
            // Update the drive instance.
            //
            Drive = drive;
        }
        
        /// <summary>
        /// Gets the EtherCAT drive described by this tool.
        /// </summary>
        public Drive Drive
        {
            get => _drive;
            private set
            {
                // AddRef and Release stay balanced: each distinct drive assigned here is released
                // exactly once when replaced or cleared.
                if (!ReferenceEquals(_drive, value))
                {
                    if (_drive != null) {
                        // Release the controll over this drive object (if we had any).
                        
                        _drive.Release();
                    }
                    _drive = value;
                    if (_drive != null) {
                        // Add a reference to the drive object.
                        
                        _drive.AddRef();
                    }
     
                    NotifyPropertyChanged();
                    // Motor is derived from Drive, so it must be re-announced whenever Drive
                    // changes.
                    NotifyPropertyChanged(nameof (Motor));
                }
            }
        }

        /// <summary>
        /// Gets the drive's motor parameters.
        /// </summary>
        public Module Motor => _drive?.Modules.FirstOrDefault();
    }
}
