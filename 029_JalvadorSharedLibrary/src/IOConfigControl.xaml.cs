/*
 * Wraps a set of caller-supplied IO banks in view models for display and visibility editing.
 * BindToContext turns each bank into an IOStatus. Banks with the same Index and equivalent
 * hardware are joined into one BankPair with input and output halves, and the pairs are grouped
 * into Device objects by hardware kind and addressing. The pair list feeds the bank visibility
 * list box and the device list feeds the device list. Visibility and merge edits stay in the
 * wrappers until UpdateToSource copies them back to the source banks, while each Device listens to
 * its banks to keep a three-state visibility summary current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.IOSPACE;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// This object presents the IO as used by the controller in several different kinds of display,  optionally allowing the 
    /// user to select which IO should or should not be visible
    /// </summary>
    public partial class IOConfigControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs kept in the order their first bank was seen; BindToContext replaces this list
        /// rather than clearing it.
        /// </summary>
        private List<BankPair> _bankPairs = new List<BankPair>();
        private List<Device> _devices = new List<Device>();
        /// <summary>
        /// Shared by all instances, so the layout last chosen through DisplayAsList becomes the
        /// starting value of controls created afterwards.
        /// </summary>
        private static Boolean _displayAsListStatic = true; 
        /// <summary>
        /// Copied from the static field once per instance at construction; later changes to the
        /// static do not reach existing instances.
        /// </summary>
        private Boolean _displayAsList = _displayAsListStatic;

        /// <summary>
        /// Kept for Device construction, where it is handed to HWBankToStringConverter to look up
        /// device names.
        /// </summary>
        private IController _controller;

        /// <summary>
        /// Constructs a new IOConfigControl
        /// </summary>
        public IOConfigControl()
        {
            // Set before InitializeComponent so XAML bindings without an explicit source resolve
            // against this control's own properties, such as DisplayAsList.
            this.DataContext = this;
            InitializeComponent();

        }

        /// <summary>
        /// Rebind the control to a new set of banks.
        /// </summary>
        public void BindToContext(IEnumerable<IBankWithVisibility> banks, IController controller)
        {
            // Internally bind to controller for friendly names and port numbers
            _controller = controller;
            // Fresh lists are built on every rebind; List<T> raises no collection change
            // notifications, so the bound controls only see new content through the ItemsSource
            // assignments below.
            _bankPairs = new List<BankPair>();
            _devices = new List<Device>();

            // Order matters: _InitializeDevices walks _bankPairs, so pairs must exist before
            // devices are built from them.
            _InitializeBanks(banks);
            _InitializeDevices();

            __lbBanksVisibilitySelector.ItemsSource = _bankPairs;
            __listDevices.ItemsSource = _devices; 
       }

        #region IBankWithVisibility
        /// <summary>
        /// Contract for the banks a caller supplies: Index and HwBank decide pairing and device
        /// grouping, DeviceName and HwDescription feed HWBankToStringConverter, and IsVisible and
        /// IsMerged are written back by UpdateToSource.
        /// </summary>
        public interface IBankWithVisibility
        {
            Int32 Index { get; }
            Int32 StartLine { get; }
            Int32 EndLine { get; }
            Bank HwBank { get; }
            String DeviceName { get; }
            String HwDescription { get; }

            /// <summary>
            /// Represents whether given io should be visible to the user
            /// </summary>
            Boolean IsVisible { get; set; }

            /// <summary>
            /// Represents that a combination io bank should be treated as a single input/output bank
            /// </summary>
            Boolean IsMerged { get; set; }

        }
        #endregion
        // For UI use
        private class IOStatus : NotifyPropertyChangedBase
        {
            #region IsVisible
            /// <summary>
            /// The setter raises a notification on every assignment, even when the value is
            /// unchanged; each owning Device listens for it to refresh its aggregate.
            /// </summary>
            public Boolean IsVisible
            {
                get { return _isVisible; }
                set
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }

            private Boolean _isVisible;
            #endregion

            #region IsMerged
            /// <summary>
            /// Text and EffectiveDescription depend on the merged state, so all three notifications
            /// are raised, but only when the value actually changes.
            /// </summary>
            public Boolean IsMerged
            {
                get { return _isMerged; }
                set
                {
                    if (_isMerged != value)
                    {
                        _isMerged = value;
                        NotifyPropertyChanged("IsMerged");
                        NotifyPropertyChanged("Text");
                        NotifyPropertyChanged("EffectiveDescription");
                    }
                }
            }

            private Boolean _isMerged;
            #endregion

            #region Text
            public String Text => $"{IOTypeToString(EffectiveDirection)} @ {Bank.StartLine}-{Bank.EndLine}";

            /// <summary>
            /// Passes the inverse of the merged flag as the second argument, so the description is
            /// verbose only for an unmerged bank.
            /// </summary>
            public String EffectiveDescription => IOHwToString.ToString(Bank.HwBank, !_isMerged);

            /// <summary>
            /// A merged bank is presented as bidirectional; an unmerged one reports its hardware
            /// direction.
            /// </summary>
            public Direction EffectiveDirection
            {
                get
                {
                    if (!_isMerged)
                    {
                        return Bank.HwBank.direction;
                    }

                    return Direction.IO;
                }
            }

            #endregion

            public IBankWithVisibility Bank { get; private set; }

            /// <summary>
            /// Only visibility is copied from the bank here; the merged state arrives later through
            /// BankPair.IsMerged during _InitializeBanks.
            /// </summary>
            public IOStatus(IBankWithVisibility bank)
            {
                Bank = bank;
                _isVisible = bank.IsVisible;
            }
        }

        #region BankPair
        private class BankPair : NotifyPropertyChangedBase
        {
            /// <summary>
            /// Reads the index from whichever half is present and requires at least one half to be
            /// set; _InitializeBanks sets a half right after adding each pair, before any Index is
            /// read.
            /// </summary>
            public Int32 Index => (BankIn ?? BankOut).Bank.Index;

            private Boolean _isMerged;
            /// <summary>
            /// Pushes the value into both halves so their Text and EffectiveDescription update
            /// along with the pair.
            /// </summary>
            public Boolean IsMerged
            {
                get { return _isMerged; }
                set
                {
                    _isMerged = value;
                    NotifyPropertyChanged("IsMerged");

                    if (BankIn != null)
                    {
                        BankIn.IsMerged = value;
                    }

                    if (BankOut != null)
                    {
                        BankOut.IsMerged = value;
                    }
                }
            }
            
            /// <summary>
            /// BankIn receives banks whose hardware direction is In; BankOut receives banks of any
            /// other direction.
            /// </summary>
            public IOStatus BankIn { get; set; }
            public IOStatus BankOut { get; set; }
        }
        #endregion

        #region Device

        /// <summary>
        /// When a row checkbox is toggled and its bank belongs to one of the selected rows, the new
        /// visibility is copied to both halves of every selected pair, so a multi-selection toggles
        /// together. The value is read back from the IOStatus, so the checkbox binding must already
        /// have written it. A checkbox outside the selection only changes its own bank.
        /// </summary>
        private void Selection_CheckUncheck(Object sender, System.Windows.RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            // With no enclosing ListBox found, nothing is propagated.
            var parent = cb?.FindVisualParent<ListBox>();
            if (parent != null)
            {
                var cbbs = cb.DataContext as IOStatus;
                if (cbbs != null)
                {
                    // The list box is fed _bankPairs, so every selected item is cast to BankPair.
                    var selectedItems = parent.SelectedItems.Cast<BankPair>();
                    if (selectedItems.Any(bp => bp.BankIn == cbbs || bp.BankOut == cbbs))
                    {
                        var isVisible = cbbs.IsVisible;
                        foreach (var selectedItem in selectedItems)
                        {
                            if (selectedItem.BankIn != null)
                            {
                                selectedItem.BankIn.IsVisible = isVisible;
                            }
                            if (selectedItem.BankOut != null)
                            {
                                selectedItem.BankOut.IsVisible = isVisible;
                            }
                        }
                    }
                }
            }
        }

        private void _InitializeBanks(IEnumerable<IBankWithVisibility> banks)
        {
            // A null sequence leaves both lists empty, and the bound controls show nothing.
            if (banks != null)
            {
                var childStatuses = new List<IOStatus>(banks.Count());
                // Each bank adds at most one pair, so the bank count is an upper bound for the
                // pair list.
                _bankPairs.Capacity = childStatuses.Capacity;
                // generate a pair of bank status structs.
                // These wrap the banks, and present display properties and selected property
                // for greying out, and colours etc
                // _bankPairs keeps the associations of banks in logical order
                foreach (var bank in banks)
                {
                    // create child object
                    var cbbs = new IOStatus(bank);
                    childStatuses.Add(cbbs);

                    // Finds an existing pair with the same Index whose present half has Equivalent
                    // hardware. For example, an In bank with index 3 followed by an equivalent Out
                    // bank with index 3 share one pair, while a non-equivalent bank with index 3
                    // starts a new pair.
                    var bankPair = _bankPairs
                        .Select(bp => new { bp, bs = bp.BankIn ?? bp.BankOut })
                        .Select(a => new { a.bp, hb = (a.bs == null) ? null : a.bs.Bank.HwBank })
                        .Where(a => a.bp.Index == bank.Index && (a.hb == null || a.hb.Equivalent(bank.HwBank)))
                        .Select(a => a.bp)
                        .FirstOrDefault();
                    if (bankPair == null)
                    {
                        // create new entry pair
                        bankPair = new BankPair();
                        _bankPairs.Add(bankPair);
                    }

                    // add this child to the pair
                    if (bank.HwBank.direction == Direction.In)
                    {
                        // A later In bank matching the same pair replaces the earlier one in this
                        // slot; the same holds for BankOut below.
                        bankPair.BankIn = cbbs;

                    }
                    else
                    {
                        bankPair.BankOut = cbbs;
                    }

                    // Set after each bank is added, so the last bank placed in a pair decides the
                    // merged state of both halves.
                    bankPair.IsMerged = bank.IsMerged;
                }
            }
        }

        /// <summary>
        /// Each pair goes to the first device that owns it, or to a new device built from it, and
        /// devices are then ordered by Device.CompareTo.
        /// </summary>
        private void _InitializeDevices()
        {
            // Create devices from the IO banks by inspecting each to see if this is the owning parent
            // We don't know what the hardware ids will be, so we create a distinct device object which
            // can determine if another IO bank belongs to that device
            foreach (var breezeBank in _bankPairs)
            {
                // Search for owning device
                var breezeDevice = FindOrCreateDevice(breezeBank);
                if (breezeDevice != null)
                {
                    breezeDevice.AddBank(breezeBank);
                }
            }
            // Sorting puts virtual devices last and orders the rest by the index of their first
            // pair.
            _devices.Sort();
        }

        /// <summary>
        /// Linear search in creation order; the first device whose IsOwnerOf accepts the pair wins.
        /// </summary>
        private Device FindOrCreateDevice(BankPair breezeBank)
        {
            // Search the existing devices for the owner
            foreach (var device in _devices)
            {
                if (device.IsOwnerOf(breezeBank))
                {
                    return device;
                }
            }

            var dev = Device.CreateOwnerDevice(breezeBank, _controller);
            _devices.Add(dev);
            return dev;
        }

        /// <summary>
        /// Any direction other than In or Out, including IO, maps to the IO label.
        /// </summary>
        private static String IOTypeToString(Direction direction)
        {
            switch (direction)
            {
                case Direction.In:
                    return Properties.Localizable.StrIn;

                case Direction.Out:
                    return Properties.Localizable.StrOut;

                default:
                    return Properties.Localizable.StrIO;
            }
        }


        /// <summary>
        /// Groups pairs that belong to one piece of hardware; each subclass decides ownership from
        /// the hardware kind plus its own addressing fields, captured from the bank it was created
        /// with.
        /// </summary>
        private abstract class Device : NotifyPropertyChangedBase, IComparable<Device>
        {
            private String _text;
            /// <summary>
            /// True while the IsVisible setter writes to its banks, so the per-bank notifications
            /// are suppressed and one notification is raised at the end.
            /// </summary>
            private Boolean _isInIsVisibleSetter;
            public abstract Boolean IsOwnerOf(Bank bank);

            public String Text
            {
                get { return _text; }
                private set
                {
                    _text = value;
                    NotifyPropertyChanged("Text");
                }
            }

            /// <summary>
            /// Three-state summary over both halves of all pairs. For example, 3 visible and 0
            /// hidden gives true, 0 visible and 2 hidden gives false, and 2 visible and 1 hidden
            /// gives null. A device with no halves at all also gives null.
            /// </summary>
            public Boolean? IsVisible
            {
                get
                {
                    Int32 trues = 0;
                    Int32 falses = 0;
                    foreach (var bankPair in _bankPairs)
                    {
                        if (bankPair.BankIn != null)
                        {
                            if (bankPair.BankIn.IsVisible)
                            {
                                trues++;
                            }
                            else
                            {
                                falses++;
                            }
                        }

                        if (bankPair.BankOut != null)
                        {
                            if (bankPair.BankOut.IsVisible)
                            {
                                trues++;
                            }
                            else
                            {
                                falses++;
                            }
                        }
                    }

                    if (trues > 0 )
                    {
                        if (falses <= 0)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (falses > 0)
                        {
                            return false;
                        }
                    }

                    return null;
                }

                set
                {
                    // A null value, as from an indeterminate checkbox, changes no bank but still
                    // raises the notification so the UI re-reads the aggregate.
                    if (value.HasValue)
                    {
                        try
                        {
                            _isInIsVisibleSetter = true;
                            foreach (var bankPair in _bankPairs)
                            {
                                if (bankPair.BankIn != null)
                                {
                                    bankPair.BankIn.IsVisible = value.Value;
                                }

                                if (bankPair.BankOut != null)
                                {
                                    bankPair.BankOut.IsVisible = value.Value;
                                }
                            }
                        }
                        finally
                        {
                            _isInIsVisibleSetter = false;
                        }
                    }

                    NotifyPropertyChanged("IsVisible");
                }
            }

            /// <summary>
            /// Pairs owned by this device only; this is separate from the control's own list of all
            /// pairs.
            /// </summary>
            private List<BankPair> _bankPairs = new List<BankPair>();
            public List<BankPair> BankPairs => _bankPairs;

            public Device(Bank bank, IController controller)
            {
                // The caption is fixed at construction from the creating bank; the controller goes
                // in as the converter parameter, where the converter uses it to find the device
                // name.
                Text = HWBankToStringConverter.Instance.Convert(bank, typeof(String), controller, System.Globalization.CultureInfo.InvariantCulture).ToString();
            }


            /// <summary>
            /// Ownership is judged from BankIn when present, otherwise from BankOut; only one half
            /// is checked.
            /// </summary>
            public Boolean IsOwnerOf(BankPair bankPair)
            {
                if (bankPair.BankIn != null)
                {
                    return IsOwnerOf(bankPair.BankIn.Bank.HwBank);
                }

                if (bankPair.BankOut != null)
                {
                    return IsOwnerOf(bankPair.BankOut.Bank.HwBank);
                }

                return false;
            }


            /// <summary>
            /// Subscribes to both halves so visibility changes from any bank, such as its own
            /// checkbox, refresh this device's summary.
            /// </summary>
            public void AddBank(BankPair bankPair)
            {
                _bankPairs.Add(bankPair);

                if (bankPair.BankIn != null)
                {
                    bankPair.BankIn.PropertyChanged += OnBankPropertyChanged;
                }

                if (bankPair.BankOut != null)
                {
                    bankPair.BankOut.PropertyChanged += OnBankPropertyChanged;
                }
            }

            /// <summary>
            /// Ignores other properties, and ignores IsVisible while this device's own setter is
            /// running.
            /// </summary>
            private void OnBankPropertyChanged(Object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsVisible" && !_isInIsVisibleSetter)
                {
                    NotifyPropertyChanged("IsVisible");
                }
            }

            /// <summary>
            /// Picks the subclass from the hardware kind of the pair's first half and returns null
            /// for a pair with no halves. DeviceUnknown only accepts banks whose hardware is
            /// Unknown, so later pairs with an unlisted kind are not grouped into it and each
            /// creates its own device.
            /// </summary>
            public static Device CreateOwnerDevice(BankPair bankPair, IController controller)
            {
                // determine type of device from the bank type
                var bankStatus = bankPair.BankIn ?? bankPair.BankOut;
                var bank = bankStatus?.Bank.HwBank;
                if (bank == null)
                {
                    return null;
                }

                switch (bank.hardware)
                {
                    case Hardware.BuiltIn:
                        return new DeviceBuiltIn(bank, controller);

                    case Hardware.Virtual:
                        return new DeviceVirtual(bank, controller);

                    case Hardware.Reserved:
                        return new DeviceReserved(bank, controller);

                    case Hardware.Module:
                        return new DeviceModule(bank, controller);

                    case Hardware.CANIO:
                        return new DeviceCANIO(bank, controller);

                    case Hardware.CANopen:
                        return new DeviceCANopen(bank, controller);

                    case Hardware.RTEX:
                        return new DeviceRTEX(bank, controller);

                    case Hardware.ECat:
                        return new DeviceECAT(bank, controller);

                    case Hardware.MSBus:
                        return new DeviceMSBus(bank, controller);

                    default:
                        return new DeviceUnknown(bank, controller);
                }
            }

            /// <summary>
            /// Virtual devices sort after all others; otherwise the comparison uses the Index of
            /// the first pair. Every device in the list has at least one pair, because AddBank
            /// follows creation.
            /// </summary>
            public Int32 CompareTo(Device other)
            {
                var thisIsVirtualDevice = this is DeviceVirtual;
                var otherIsVirtualDevice = other is DeviceVirtual;

                if (thisIsVirtualDevice && !otherIsVirtualDevice)
                {
                    return 1;
                }
                if (!thisIsVirtualDevice & otherIsVirtualDevice)
                {
                    return -1;
                }


                return BankPairs[0].Index.CompareTo(other.BankPairs[0].Index);

            }
        }

        private class DeviceReserved : Device
        {
            public DeviceReserved(Bank bank, IController controller) : base(bank, controller) { }

            /// <summary>
            /// Reserved, virtual, built-in and CANopen devices compare the hardware kind only, so
            /// every bank of such a kind gathers under one device.
            /// </summary>
            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                return bank.hardware == Hardware.Reserved;
            }
        }

        private class DeviceVirtual : Device
        {
            public DeviceVirtual(Bank bank, IController controller) : base(bank, controller) { }

            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                return bank.hardware == Hardware.Virtual;
            }
        }


        private class DeviceBuiltIn : Device
        {

            public DeviceBuiltIn(Bank bank, IController controller) : base(bank, controller) { }

            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                return bank.hardware == Hardware.BuiltIn;
            }
        }

        private class DeviceModule : Device
        {
            private Int32 _slot;

            public DeviceModule(Bank bank, IController controller) : base(bank, controller)
            {
                // Slot -1 marks a Module bank that is not a ModuleBank; all such banks then share
                // one device.
                _slot = (bank is ModuleBank) ? (bank as ModuleBank).slot : -1;
            }

            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                if (bank.hardware != Hardware.Module)
                {
                    return false;
                }

                // Module banks group by slot, so two banks in slot 2 share one device while a bank
                // in slot 3 starts another.
                return ((bank is ModuleBank) ? (bank as ModuleBank).slot : -1) == _slot;
            }
        }

        private class DeviceCANIO : Device
        {
            private Int32 _p_number;
            private Int32 _address;

            private String _firmware;
            public DeviceCANIO(Bank bank, IController controller) : base(bank, controller)
            {
                var iOBank = bank as CANIOBank;
                _p_number = (iOBank != null) ? iOBank.p_number : -1;
                _address = (iOBank != null) ? iOBank.address : -1;
                _firmware = (iOBank != null) ? iOBank.firmware_version : String.Empty;
            }

            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                if (bank.hardware != Hardware.CANIO)
                {
                    return false;
                }

                var iOBank = bank as CANIOBank;
                if (iOBank != null)
                {
                    // Both the p_number and the address must match; a CANIO bank that is not a
                    // CANIOBank matches only a device created from another such bank, through the
                    // -1 markers.
                    return _p_number == iOBank.p_number && _address == iOBank.address;
                }
                else
                {
                    return _p_number == -1 && _address == -1;
                }
            }
            
        }

        private class DeviceCANopen : Device
        {

            public DeviceCANopen(Bank bank, IController controller) : base(bank, controller) { }

            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                return bank.hardware == Hardware.CANopen;
            }
        }

        private class DeviceRTEX : Device
        {
            private Int32 _axis;

            public DeviceRTEX(Bank bank, IController controller) : base(bank, controller)
            {
                _axis = (bank is RTEXBank) ? (bank as RTEXBank).axis : -1;
            }

            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                if (bank.hardware != Hardware.RTEX)
                {
                    return false;
                }

                var rTEXBank = bank as RTEXBank;
                if (rTEXBank != null)
                {
                    // RTEX banks group by axis, with -1 standing for a bank that is not an
                    // RTEXBank.
                    return _axis == rTEXBank.axis;
                }
                else
                {
                    return _axis == -1;
                }
            }
        }

        private class DeviceECAT : Device
        {
            private Int32 _slot;
            private Int32 _auto_inc_address;
            public DeviceECAT(Bank bank, IController controller) : base(bank, controller)
            {
                var eCATBank = bank as EtherCATBank;
                _slot = (eCATBank != null) ? eCATBank.slot : -1;
                _auto_inc_address = (eCATBank != null) ? eCATBank.auto_inc_address : -1;
            }

            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                if (bank.hardware != Hardware.ECat)
                {
                    return false;
                }

                var eCATBank = bank as EtherCATBank;
                if (eCATBank != null)
                {
                    // EtherCAT banks need both the slot and the auto increment address to match.
                    return _slot == eCATBank.slot && _auto_inc_address == eCATBank.auto_inc_address;
                }
                else
                {
                    return _slot == -1 && _auto_inc_address == -1;
                }
            }
        }

        private class DeviceMSBus : Device
        {
            private Int32 _slot;
            private Int32 _address;
            public DeviceMSBus(Bank bank, IController controller) : base(bank, controller)
            {
                var mSBusBank = bank as MSBusBank;
                _slot = (mSBusBank != null) ? mSBusBank.slot : -1;
                _address = (mSBusBank != null) ? mSBusBank.address : -1;
            }

            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                if (bank.hardware != Hardware.MSBus)
                {
                    return false;
                }

                var mSBusBank = bank as MSBusBank;
                if (mSBusBank != null)
                {
                    // MSBus banks need both the slot and the address to match, with -1 used for a
                    // bank that is not an MSBusBank.
                    return _slot == mSBusBank.slot && _address == mSBusBank.address;
                }
                else
                {
                    return _slot == -1 && _address == -1;
                }
            }
        }

        private class DeviceUnknown : Device
        {

            public DeviceUnknown(Bank bank, IController controller) : base(bank, controller) { }

            public override Boolean IsOwnerOf(Bank bank)
            {
                if (bank == null)
                {
                    return false;
                }

                // Only banks whose hardware is Unknown are accepted.
                return bank.hardware == Hardware.Unknown;
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name when none is passed; here DisplayAsList passes it
        /// explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region IProgrammingPageSettings

        /// <summary>
        /// Writes the instance and static fields together so controls created later start with this
        /// choice; an unchanged value raises no notification.
        /// </summary>
        public Boolean DisplayAsList
        {
            get
            {
                return _displayAsList;
            }
            set
            {
                if (_displayAsList != value)
                {
                    _displayAsListStatic = _displayAsList = value;
                    NotifyPropertyChanged("DisplayAsList");
                }
            }
        }
        #endregion

        #region Interface

        /// <summary>
        /// Updates the behind-the-scenes status of the its elements to the hardware.
        /// Normally this is called after the user has editted its state,
        /// as no editting events are automatically commited for performance.
        /// </summary>
        public void UpdateToSource()
        {
            // Copies each half's visibility back to its source bank, and gives both halves the
            // pair's merged state.
            foreach (var bankPair in _bankPairs)
            {
                UpdateToSource(bankPair.BankIn, bankPair.IsMerged);
                UpdateToSource(bankPair.BankOut, bankPair.IsMerged);
            }
        }

        #endregion

        #region Data Manipulation
        private void UpdateToSource(IOStatus bankStatus, Boolean isMerged)
        {
            // A pair may lack one half, so a null half is skipped.
            if (bankStatus == null)
            {
                return;
            }

            bankStatus.Bank.IsVisible = bankStatus.IsVisible;
            bankStatus.Bank.IsMerged = isMerged;
        }
        #endregion
    }

    #region IValueConverter
    /// <summary>
    /// Converts a HW bank to a displayable string. Each conversion can be parameterised to be more or less verbose in description.
    /// </summary>
    public class HWBankToStringConverter : Singleton<HWBankToStringConverter>, IValueConverter
    {
        /// <summary>
        /// Constructs the bank description. The hardware description is followed by a deviceName in brackets if not blank.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is parsed as Boolean text; when parsing fails, TryParse leaves the
            // flag false, so the result is non-verbose.
            var bVerbose = false;
            if (parameter != null)
            {
                Boolean.TryParse(parameter.ToString(), out bVerbose);
            }

            var sHardwareSnippet = String.Empty;
            var sDeviceName = String.Empty;

            // A bank that implements IBankWithVisibility supplies its own description and device
            // name, and the verbose flag and controller are not used.
            var ibbv = value as IOConfigControl.IBankWithVisibility;
            if (ibbv != null)
            {
                sHardwareSnippet = ibbv.HwDescription;

                sDeviceName = ibbv.DeviceName;
            }
            else
            {
                var bank = value as Bank;
                if (bank != null)
                {
                    sHardwareSnippet = IOHwToString.ToString(bank, bVerbose);

                    // The device name is looked up only through a parameter that is an
                    // IController.
                    sDeviceName = IOHwToString.DeviceName(bank, parameter as IController);
                }
            }

            // For example, a hardware text X with device name Y yields "X(Y)", with no space; an
            // empty or null name yields X alone.
            if (String.IsNullOrEmpty(sDeviceName))
            {
                return sHardwareSnippet;
            }
            return $"{sHardwareSnippet}({sDeviceName})";
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing tells WPF to leave the source unchanged on target-to-source
            // updates.
            return Binding.DoNothing;
        }
    }
    #endregion
}
