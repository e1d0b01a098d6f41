using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    public partial class EtherCATDeviceControl
    {
        #region tool

        /// <summary>
        /// Tool side of the window: each time it wakes up it finds the device at its address among
        /// the EtherCAT modules of the controller, builds the models of its axes, its profiles and
        /// its CoE objects, and then refreshes the selected page every 500 ms.
        /// </summary>
        internal class MyTool : ToolWithPeriodicUpdate<EtherCATDeviceControl>
        {
            private const string _keySelectedCategoryName = "SelectedCategoryName";

            private EtherCATDevice _device;
            private EtherCATModuleControl _moduleControl;
            private List<AxisRef> _axes = new List<AxisRef>();
            private DeviceProfileManager _profileManager;
            private EtherCAT_CoE_Info _coeInfo;
            private readonly ObservableCollection<CoEObjectWritableValue> _coeObjects = new ObservableCollection<CoEObjectWritableValue>();
            private string _selectedCategoryName;
            private string _lastGoodCategoryName;
            private NameAndId _vendor;
            private NameAndId _product;

            internal MyTool(EtherCATDeviceControl control, EtherCATDeviceAddress address)
                : base(control, EtherCATDeviceControl.Factory, EtherCATDeviceControl.Factory.CreateRefName(address.combinedAddress))
            {
                Address = address;
                Title = string.Format("{0} {1}:{2}", Properties.Localizable.StrEtherCAT, address.slotIndex, address.deviceAddress);
                PeriodicUpdateRateMS = 500; // ms
            }

            #region properties

            public EtherCATDeviceAddress Address { get; }

            /// <summary>
            /// The device; null while no EtherCAT module of the controller lists it.
            /// </summary>
            public EtherCATDevice Device => _device;

            public EtherCATModuleControl ModuleControl => _moduleControl;

            /// <summary>
            /// One model per axis of the device, the first being the base of the others' profile
            /// offsets.
            /// </summary>
            public IEnumerable<AxisRef> Axes => _axes;

            public DeviceProfileManager ProfileManager => _profileManager;

            public NameAndId Vendor => _vendor;

            public NameAndId Product => _product;

            public string VendorText => _vendor?.Name;

            public string ProductText => _product?.Name ?? _device?.ProductName;

            /// <summary>
            /// The CoE objects of the selected category, with their values.
            /// </summary>
            public ObservableCollection<CoEObjectWritableValue> CoE_Objects => _coeObjects;

            public IEnumerable<string> CategoryNames => _coeInfo?.Categories.Select(c => c.Name).ToArray();

            public string SelectedCategoryName
            {
                get => _selectedCategoryName;
                set
                {
                    if (_selectedCategoryName != value)
                    {
                        _selectedCategoryName = value;
                        NotifyPropertyChanged(nameof(SelectedCategoryName));
                    }
                }
            }

            /// <summary>
            /// The last selected category that the device's categories hold.
            /// </summary>
            public string LastGoodCategoryName => _lastGoodCategoryName;

            #endregion properties

            #region wake up and hibernate

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                AsyncHelper.AddAction(InitDevice);
            }

            protected override void OnHibernate()
            {
                DeactivatePeriodicUpdate();
                AsyncHelper.ClearActionList();
                SetDevice(null, null, null);
                base.OnHibernate();
            }

            /// <summary>
            /// Finds the device at the tool's address, initialising its module when needed, and
            /// builds the device's models.
            /// </summary>
            private void InitDevice(ICommunicationsContext context)
            {
                var moduleControl = Controller?.Modules?.FirstOrDefault(m => m.Slot == Address.slotIndex)?.Control as EtherCATModuleControl;
                if (moduleControl != null && !moduleControl.IsInitialized.GetValueOrDefault(false))
                    moduleControl.Initialize(false, false, context);
                var device = moduleControl?.Children?.FirstOrDefault(d => d.Address == Address.deviceAddress);
                if (device != null && !device.IsInitialized.GetValueOrDefault(false))
                    device.Initialize(false, false, context);

                var axes = new List<AxisRef>();
                if (device != null && device.Children != null)
                {
                    AxisRef baseAxis = null;
                    foreach (var axis in device.Children.OfType<EtherCATAxis>())
                    {
                        var axisRef = new AxisRef(Controller, axis, baseAxis);
                        axisRef.InitPropertyGroups();
                        axisRef.InitBlockDriveData(context);
                        baseAxis = baseAxis ?? axisRef;
                        axes.Add(axisRef);
                    }
                }
                SetDevice(moduleControl, device, axes);

                if (device != null)
                {
                    if (device.VendorID.HasValue)
                    {
                        _vendor = EtherCATStaticData.GetVendor(device.VendorID.Value, context) ?? new NameAndId(device.VendorID.Value, null);
                        if (device.ProductID.HasValue)
                            _product = EtherCATStaticData.GetProduct(device.VendorID.Value, device.ProductID.Value, context) ?? new NameAndId(device.ProductID.Value, device.ProductName);
                    }
                    NotifyPropertyChanged(nameof(Vendor));
                    NotifyPropertyChanged(nameof(Product));
                    NotifyPropertyChanged(nameof(VendorText));
                    NotifyPropertyChanged(nameof(ProductText));

                    _profileManager = new DeviceProfileManager(this);
                    _profileManager.Refresh(Controller, false, context);
                    NotifyPropertyChanged(nameof(ProfileManager));

                    _coeInfo = new EtherCAT_CoE_Info(device.InfoService);
                    if (!_coeInfo.LoadFromContent())
                        _coeInfo.LoadDeviceDefault();
                    NotifyPropertyChanged(nameof(CategoryNames));

                    ActivatePeriodicUpdate();
                }

                _control.Dispatcher.BeginInvoke((Action)_control.OnDeviceChanged);
                AsyncUpdate(true);
            }

            private void SetDevice(EtherCATModuleControl moduleControl, EtherCATDevice device, List<AxisRef> axes)
            {
                foreach (var axis in _axes)
                {
                    axis.ReleaseBlockDriveData(new SimpleCommunicationsContext());
                    axis.Dispose();
                }
                _axes = axes ?? new List<AxisRef>();
                _profileManager?.Dispose();
                _profileManager = null;
                _coeInfo = null;
                _coeObjects.Clear();
                _moduleControl = moduleControl;
                _device = device;
                NotifyPropertyChanged(nameof(ModuleControl));
                NotifyPropertyChanged(nameof(Device));
                NotifyPropertyChanged(nameof(Axes));
            }

            #endregion wake up and hibernate

            #region updates

            public override void AsyncUpdate(bool fullUpdate)
            {
                if (_device != null)
                {
                    // A full update is queued with value 0 and a periodic one with -1.
                    AsyncHelper.AddAction(ctx => _control.SyncUpdate(ctx, fullUpdate), fullUpdate ? 0 : -1);
                }
            }

            /// <summary>
            /// The status page: the slave's state and, on a full update, its ports.
            /// </summary>
            public void UpdateStatus(ICommunicationsContext context, bool fullUpdate)
            {
                var device = _device;
                if (device == null) { return; }

                device.UpdateState(context);
                if (fullUpdate)
                    device.UpdatePortStatus(context);
            }

            #endregion updates

            #region CoE

            /// <summary>
            /// Shows the objects of the selected category; when the device's categories do not hold
            /// it, those of the first category.
            /// </summary>
            public void UpdateCoEObjectsList()
            {
                _coeObjects.Clear();
                var coeInfo = _coeInfo;
                if (coeInfo == null) { return; }

                var category = coeInfo.GetCategoryByName(_selectedCategoryName) ?? coeInfo.Categories.FirstOrDefault();
                if (category == null) { return; }

                _lastGoodCategoryName = category.Name;
                if (_selectedCategoryName != category.Name)
                    SelectedCategoryName = category.Name;

                if (category.Objects != null)
                {
                    foreach (var address in category.Objects)
                    {
                        var info = coeInfo.GetCustomInfo(address);
                        _coeObjects.Add(new CoEObjectWritableValue(address, info?.DataType, info?.Access, info?.Name));
                    }
                }
                AsyncUpdate(true);
            }

            /// <summary>
            /// Reads the values of the shown objects: on a full update all of them, else only those
            /// not read yet or forced.
            /// </summary>
            public void UpdateCoEValues(ICommunicationsContext context, bool fullUpdate)
            {
                var device = _device;
                var coeInfo = _coeInfo;
                if (device == null || coeInfo == null) { return; }

                foreach (var obj in _coeObjects.ToArray())
                {
                    if (!(obj.ForceUpdate || (obj.IsVisible && (fullUpdate || obj.Value == null))) || obj.InError)
                        continue;
                    obj.ForceUpdate = false;

                    if (obj.DataType == null || obj.Name == null)
                    {
                        var info = coeInfo.GetCombinedInfo(obj.Address, context);
                        if (info != null)
                            obj.SetInfo(info.DataType, info.Access, info.Name);
                    }
                    obj.Read(device, context);
                }
            }

            /// <summary>
            /// Writes the edited value of an object to the device and reads it back.
            /// </summary>
            public void ApplyEditedValue(CoEObjectWritableValue obj)
            {
                var device = _device;
                if (device == null) { return; }

                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    obj.Write(device, oc);
                    obj.Read(device, oc);
                }, new SimpleCommunicationsContext(), 500);
            }

            #endregion CoE

            #region settings

            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                var res = base.ToXml(xeContent, userSettings);
                if (!userSettings && !string.IsNullOrEmpty(_lastGoodCategoryName))
                {
                    xeContent.SetAttributeValue(_keySelectedCategoryName, _lastGoodCategoryName);
                    res = true;
                }
                return res;
            }

            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
                if (!userSettings)
                {
                    var name = xeToolContent.GetAttributeValueOrDefault(_keySelectedCategoryName, (string)null);
                    if (!string.IsNullOrEmpty(name))
                        _selectedCategoryName = _lastGoodCategoryName = name;
                }
            }

            #endregion settings
        }

        #endregion tool
    }
}
