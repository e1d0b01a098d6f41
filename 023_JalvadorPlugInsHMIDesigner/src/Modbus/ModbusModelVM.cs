/*
 * View models for editing Modbus settings, with per-property validation errors shown through
 * INotifyDataErrorInfo. ModbusValidationBaseVM hands error storage to a NotifyDataErrorHelper,
 * which calls back into RaiseErrorChanged and RaiseHasErrorsChanged. Derived classes override
 * RaiseHasErrorsChanged to forward the change to their owning device or server, so error state
 * rises to the parent. ModbusConnParamVM holds one name/value pair whose value rules are checked
 * by its device. ModbusRegisterRangesVM keeps a start and count for each of the four Modbus
 * register areas, keeps start text that fails to parse until valid text replaces it, and checks
 * each range stays within 0..65535.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// Base view model that stores validation errors per property name in a helper and reports them
    /// to bound controls through INotifyDataErrorInfo.
    /// </summary>
    public class ModbusValidationBaseVM : NotifyPropertyChangedBase, INotifyDataErrorInfo
    {
        private readonly NotifyDataErrorHelper _notifyDataErrorHelper;

        public virtual bool HasErrors => _notifyDataErrorHelper.HasErrors;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Passed to the helper as its callback, so the helper decides when ErrorsChanged fires for
        /// a property.
        /// </summary>
        protected void RaiseErrorChanged(string propName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propName));
        }

        /// <summary>
        /// With CallerMemberName, a call from inside a property setter attaches the error to that
        /// property unless a name is passed.
        /// </summary>
        public void AddError(string errorText, [CallerMemberName] string propName = "")
        {
            _notifyDataErrorHelper.AddError(errorText, propName);
        }

        protected void ClearError(string errorText, [CallerMemberName] string propName = "")
        {
            _notifyDataErrorHelper.ClearError(errorText, propName);
        }

        protected void AddOrRemoveError(bool condition, string errorText, [CallerMemberName] string propName = "")
        {
            _notifyDataErrorHelper.AddOrRemoveError(condition, errorText, propName);
        }

        protected void ClearErrors([CallerMemberName] string propName = "")
        {
            _notifyDataErrorHelper.ClearErrors(propName);
        }

        /// <summary>
        /// A null or empty name returns null without asking the helper, so only per-property error
        /// lists are handed out here.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            return string.IsNullOrEmpty(propertyName) ? null : (_notifyDataErrorHelper.GetErrors(propertyName));
        }

        /// <summary>
        /// Does nothing here; the overrides in this file treat a null or empty name as a request to
        /// validate everything.
        /// </summary>
        public virtual void Validate([CallerMemberName] string propName = "")
        { }

        /// <summary>
        /// Builds inline text with a LineBreak only between errors, never before the first or after
        /// the last; for errors "A" and "B" it yields Run A, LineBreak, Run B.
        /// </summary>
        public virtual IEnumerable<Inline> AllErrors {
            get {
                bool lb = false;
                foreach (var error in _notifyDataErrorHelper.GetAllErrors()) {
                    if (lb) {
                        yield return new LineBreak();
                    }
                    lb = true;
                    yield return new Run(error);
                }
            }
        }

        public ModbusValidationBaseVM()
        {
            // The helper gets both callbacks here, so HasErrors and all error methods depend on
            // this constructor having run.
            _notifyDataErrorHelper = new NotifyDataErrorHelper(RaiseErrorChanged, RaiseHasErrorsChanged);
        }

        /// <summary>
        /// Notifies both HasErrors and AllErrors so bound UI re-reads the flag and the text
        /// together; overrides call this first and then notify their parent.
        /// </summary>
        public virtual void RaiseHasErrorsChanged()
        {
            NotifyPropertyChanged("HasErrors");
            NotifyPropertyChanged("AllErrors");
        }
    } // ModbusValidationBaseVM

    /// <summary>
    /// Adds a change-notifying Name plus static helpers for generating numbered names and asking
    /// the user for a unique one.
    /// </summary>
    public class ModbusNamedBaseVM : ModbusValidationBaseVM
    {
        private string _name;
        public virtual string Name {
            get { return _name; }
            set {
                if (_name != value) {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Splits trailing digits off the trimmed base and returns the highest number seen plus
        /// one. Example: "Device3 " becomes base "Device" with nr 3; existing "Device7" gives 7,
        /// "device2" matches case-insensitively but 2 is lower, "DeviceX" fails to parse, so the
        /// result is "Device8". With no digits and no matches the result is the base followed by 1.
        /// </summary>
        public static string GenerateNextName(string nameBase, IEnumerable<ModbusNamedBaseVM> existingItems)
        {
            nameBase = nameBase.Trim();

            int nr = 0;
            int nrIdx = nameBase.Length;
            while (nrIdx > 0 && Char.IsDigit(nameBase[nrIdx-1]))
                nrIdx--;

            if (nrIdx < nameBase.Length) {
                nr = int.Parse(nameBase.Substring(nrIdx));
                nameBase = nameBase.Substring(0, nrIdx);
            }

            foreach (var di in existingItems) {
                if (di.Name != null) {
                    if (di.Name.StartsWith(nameBase, StringComparison.OrdinalIgnoreCase)) {
                        int n;
                        if (int.TryParse(di.Name.Substring(nameBase.Length), out n)) {
                            if (n > nr) {
                                nr = n;
                            }
                        }
                    }
                }
            }
            nr++;
            return string.Format("{0}{1}", nameBase, nr);
        }

        /// <summary>
        /// Shows a name dialog whose validator returns an error text or null for an acceptable
        /// name; returns the entered name, or null if the dialog is not confirmed.
        /// </summary>
        public static string ChooseName(
            System.Windows.FrameworkElement sender,
            IEnumerable<ModbusNamedBaseVM> items, string startName,
            ModbusNamedBaseVM target, string title, string header)
        {
            var dlg = new NameDialog(header, (o, n) => {
                // The validator trims before checking, so a name of spaces only counts as empty.
                string name = n?.Trim() ?? string.Empty;
                if (name.Length == 0) {
                    return Properties.Localizable.ErrNameCannotBeEmpty;
                }

                // The comparison is case-insensitive and skips target itself, so an item can keep
                // its own name when renamed.
                if (items.Any((i) => i != target && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase))) {
                    return Jalvador.SharedLibrary.Properties.Localizable.StrNameAlreadyInUse;
                }

                return null;
            });

            dlg.Title = title;
            // The owner is the window containing sender, which CenterOwner needs to place the
            // dialog.
            dlg.Owner = System.Windows.Window.GetWindow(sender);
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            dlg.ItemName = startName;
            dlg.CharacterCasing = System.Windows.Controls.CharacterCasing.Normal;

            if (MPSingletons.MainWindow.ShowChildDialog(sender, dlg, true) == true) {
                return dlg.ItemName;
            }
            else {
                return null;
            }
        }
    }

    /// <summary>
    /// One named connection parameter of a device; the name is fixed at construction and only the
    /// value is editable and validated.
    /// </summary>
    public class ModbusConnParamVM : ModbusValidationBaseVM
    {
        private string _value;

        public ModbusDeviceVM Device { get; }

        public string Name { get; }

        /// <summary>
        /// The value is validated only when it changes, and the rules come from the owning device.
        /// </summary>
        public string Value { get {
                return _value;
            } set {
                if (_value != value) {
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    Validate(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Device is assigned before Value so the validation run by the Value setter can reach the
        /// device; in the other order construction would skip the device check.
        /// </summary>
        public ModbusConnParamVM(ModbusDeviceVM device, string name, string value)
        {
            Device = device;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// With a null param both Name and Value stay null and no validation runs.
        /// </summary>
        public ModbusConnParamVM(ModbusDeviceVM device, ModbusConnParam param)
        {
            Device = device;
            if (param != null) {
                Name = param.Name;
                Value = param.Value;
            }
        }

        public ModbusConnParam ToDataModel()
        {
            return new ModbusConnParam {
                Name = Name,
                Value = Value,
            };
        }

        public override void Validate([CallerMemberName] string propName = "")
        {
            base.Validate(propName);

            // Only a full validation or a Value change asks the device to check the value.
            if (string.IsNullOrEmpty(propName) || propName == nameof(Value)) {
                Device?.ValidateConnParamValue(this);
            }
        }

        /// <summary>
        /// Public so the device can set or clear an error on this parameter's Value property.
        /// </summary>
        public void AddOrRemoveValueError(bool condition, string msg)
        {
            AddOrRemoveError(condition, msg, nameof(Value));
        }

        /// <summary>
        /// Forwards to the device so its HasErrors and AllErrors refresh when a parameter's errors
        /// change.
        /// </summary>
        public override void RaiseHasErrorsChanged()
        {
            base.RaiseHasErrorsChanged();
            Device?.RaiseHasErrorsChanged();
        }
    } // ModbusConnParamVM

    /// <summary>
    /// Start and count of each Modbus register area a server exposes, with a text form of each
    /// start for editing.
    /// </summary>
    public class ModbusRegisterRangesVM : ModbusValidationBaseVM
    {
        private ushort _startDiscrInputs;
        /// <summary>
        /// Holds typed start text that failed to parse; null means the text is formatted from the
        /// numeric start.
        /// </summary>
        private string _strStartDiscrInputs;
        private ushort _countDiscrInputs;

        private ushort _startCoils;
        private string _strStartCoils;
        private ushort _countCoils;

        private ushort _startInputRegs;
        private string _strStartInputRegs;
        private ushort _countInputRegs;

        private ushort _startHoldRegs;
        private string _strStartHoldRegs;
        private ushort _countHoldRegs;

        public ModbusServerVM Server { get; }

        /// <summary>
        /// A new start re-validates the count because the bounds error is kept on the count
        /// property. The pending text is cleared even when the value is unchanged, so valid text
        /// that parses to the current start still discards the earlier bad text.
        /// </summary>
        public ushort StartDiscrInputs {
            get => _startDiscrInputs;
            set {
                if (_startDiscrInputs != value) {
                    _startDiscrInputs = value;
                    NotifyPropertyChanged(nameof(StartDiscrInputs));
                    Validate(nameof(CountDiscrInputs));
                }
                if (_strStartDiscrInputs != null) {
                    _strStartDiscrInputs = null;
                    NotifyPropertyChanged(nameof(StrStartDiscrInputs));
                }
            }
        }

        /// <summary>
        /// The setter clears old errors first. Text that parses sets the numeric start, which
        /// clears the pending text. Otherwise the raw text is kept for display and an error is
        /// added only if the parser returned one.
        /// </summary>
        public string StrStartDiscrInputs {
            get { return _strStartDiscrInputs ?? HmiModbusModelVM.PDUIndexToString(_startDiscrInputs, ModbusRegisterType.DiscreteInputs); }
            set {
                ClearErrors(nameof(StrStartDiscrInputs));
                if (HmiModbusModelVM.PDUIndexFromString(value, ModbusRegisterType.DiscreteInputs, out ushort strVal, out string error)) {
                    StartDiscrInputs = strVal;
                }
                else {
                    _strStartDiscrInputs = value;
                    NotifyPropertyChanged(nameof(StrStartDiscrInputs));
                    if (error != null)
                        AddError(error, nameof(StrStartDiscrInputs));
                }
            }
        }

        /// <summary>
        /// After checking its own bounds, a count change asks the server to recheck its bindings
        /// against the new range size.
        /// </summary>
        public ushort CountDiscrInputs {
            get => _countDiscrInputs;
            set {
                if (_countDiscrInputs != value) {
                    _countDiscrInputs = value;
                    NotifyPropertyChanged(nameof(CountDiscrInputs));
                    Validate(nameof(CountDiscrInputs));
                    Server?.ValidateBindingCountOfRange(ModbusRegisterType.DiscreteInputs);
                }
            }
        }

        /// <summary>
        /// Coils, input registers and holding registers below follow the same start, text and count
        /// pattern as discrete inputs.
        /// </summary>
        public ushort StartCoils {
            get => _startCoils;
            set {
                if (_startCoils != value) {
                    _startCoils = value;
                    NotifyPropertyChanged(nameof(StartCoils));
                    Validate(nameof(CountCoils));
                }
                if (_strStartCoils != null) {
                    _strStartCoils = null;
                    NotifyPropertyChanged(nameof(StrStartCoils));
                }
            }
        }

        public string StrStartCoils {
            get => _strStartCoils ?? HmiModbusModelVM.PDUIndexToString(_startCoils, ModbusRegisterType.Coils);
            set {
                ClearErrors(nameof(StrStartCoils));
                if (HmiModbusModelVM.PDUIndexFromString(value, ModbusRegisterType.Coils, out ushort strVal, out string error)) {
                    StartCoils = strVal;
                }
                else {
                    _strStartCoils = value;
                    NotifyPropertyChanged(nameof(StrStartCoils));
                    if (error != null)
                        AddError(error, nameof(StrStartCoils));
                }
            }
        }

        /// <summary>
        /// Same as the discrete input count: own bounds check, then the server rechecks coil
        /// bindings.
        /// </summary>
        public ushort CountCoils {
            get => _countCoils;
            set {
                if (_countCoils != value) {
                    _countCoils = value;
                    NotifyPropertyChanged(nameof(CountCoils));
                    Validate(nameof(CountCoils));
                    Server?.ValidateBindingCountOfRange(ModbusRegisterType.Coils);
                }
            }
        }

        public ushort StartInputRegs {
            get => _startInputRegs;
            set {
                if (_startInputRegs != value) {
                    _startInputRegs = value;
                    NotifyPropertyChanged(nameof(StartInputRegs));
                    Validate(nameof(CountInputRegs));
                }
                if (_strStartInputRegs != null) {
                    _strStartInputRegs = null;
                    NotifyPropertyChanged(nameof(StrStartInputRegs));
                }
            }
        }

        public string StrStartInputRegs {
            get { return _strStartInputRegs ?? HmiModbusModelVM.PDUIndexToString(_startInputRegs, ModbusRegisterType.InputRegisters); }
            set {
                ClearErrors(nameof(StrStartInputRegs));
                if (HmiModbusModelVM.PDUIndexFromString(value, ModbusRegisterType.InputRegisters, out ushort strVal, out string error)) {
                    StartInputRegs = strVal;
                }
                else {
                    _strStartInputRegs = value;
                    NotifyPropertyChanged(nameof(StrStartInputRegs));
                    if (error != null)
                        AddError(error, nameof(StrStartInputRegs));
                }
            }
        }

        public ushort CountInputRegs {
            get => _countInputRegs;
            set {
                if (_countInputRegs != value) {
                    _countInputRegs = value;
                    NotifyPropertyChanged(nameof(CountInputRegs));
                    Validate(nameof(CountInputRegs));
                    Server?.ValidateBindingCountOfRange(ModbusRegisterType.InputRegisters);
                }
            }
        }

        public ushort StartHoldRegs {
            get => _startHoldRegs;
            set {
                if (_startHoldRegs != value) {
                    _startHoldRegs = value;
                    NotifyPropertyChanged(nameof(StartHoldRegs));
                    Validate(nameof(CountHoldRegs));
                }
                if (_strStartHoldRegs != null) {
                    _strStartHoldRegs = null;
                    NotifyPropertyChanged(nameof(StrStartHoldRegs));
                }
            }
        }

        public string StrStartHoldRegs {
            get { return _strStartHoldRegs ?? HmiModbusModelVM.PDUIndexToString(_startHoldRegs, ModbusRegisterType.HoldingRegisters); }
            set {
                ClearErrors(nameof(StrStartHoldRegs));
                if (HmiModbusModelVM.PDUIndexFromString(value, ModbusRegisterType.HoldingRegisters, out ushort strVal, out string error)) {
                    StartHoldRegs = strVal;
                }
                else {
                    _strStartHoldRegs = value;
                    NotifyPropertyChanged(nameof(StrStartHoldRegs));
                    if (error != null)
                        AddError(error, nameof(StrStartHoldRegs));
                }
            }
        }

        public ushort CountHoldRegs {
            get => _countHoldRegs;
            set {
                if (_countHoldRegs != value) {
                    _countHoldRegs = value;
                    NotifyPropertyChanged(nameof(CountHoldRegs));
                    Validate(nameof(CountHoldRegs));
                    Server?.ValidateBindingCountOfRange(ModbusRegisterType.HoldingRegisters);
                }
            }
        }

        /// <summary>
        /// Any change to the application settings refreshes the four start texts, so displayed
        /// start indexes are formatted again.
        /// </summary>
        public ModbusRegisterRangesVM(ModbusServerVM server)
        {
            Server = server;
            Properties.Settings.Default.PropertyChanged += (o, e) => {
                NotifyPropertyChanged(nameof(StrStartDiscrInputs));
                NotifyPropertyChanged(nameof(StrStartCoils));
                NotifyPropertyChanged(nameof(StrStartInputRegs));
                NotifyPropertyChanged(nameof(StrStartHoldRegs));
            };
        }

        /// <summary>
        /// A null model leaves all values unchanged. Each setter validates as it goes, and the
        /// closing Validate(null) rechecks all four ranges once every start and count is set.
        /// </summary>
        public void FromDataModel(ModbusRegisterRanges ranges)
        {
            if (ranges != null) {
                StartDiscrInputs = ranges.StartDiscrInputs;
                CountDiscrInputs = ranges.CountDiscrInputs;
                StartCoils = ranges.StartCoils;
                CountCoils = ranges.CountCoils;
                StartInputRegs = ranges.StartInputRegs;
                CountInputRegs = ranges.CountInputRegs;
                StartHoldRegs = ranges.StartHoldRegs;
                CountHoldRegs = ranges.CountHoldRegs;
                Validate(null);
            }
        }

        /// <summary>
        /// Only the numeric values are copied; start text that failed to parse is not part of the
        /// data model.
        /// </summary>
        public ModbusRegisterRanges ToDataModel()
        {
            return new ModbusRegisterRanges {
                StartDiscrInputs = StartDiscrInputs,
                CountDiscrInputs = CountDiscrInputs,
                StartCoils = StartCoils,
                CountCoils = CountCoils,
                StartInputRegs = StartInputRegs,
                StartHoldRegs = StartHoldRegs,
                CountInputRegs = CountInputRegs,
                CountHoldRegs = CountHoldRegs,
            };
        }

        /// <summary>
        /// Each check runs for a full validation or when its count property is named. Two ushort
        /// values add as int, so the sum cannot wrap: start 65000 plus count 600 is 65600, above
        /// 0xFFFF, and the error is set on the count property. Start 65535 with count 0 passes.
        /// </summary>
        public override void Validate([CallerMemberName] string propName = "")
        {
            base.Validate(propName);

            bool doAll = string.IsNullOrEmpty(propName);

            if (doAll || propName == nameof(CountDiscrInputs))
                AddOrRemoveError(StartDiscrInputs + CountDiscrInputs > 0xFFFF,
                    Properties.Localizable.StrDiscreteInputRangeIsOutOfBounds_0_65535_, nameof(CountDiscrInputs));

            if (doAll || propName == nameof(CountCoils))
                AddOrRemoveError(StartCoils + CountCoils > 0xFFFF,
                    Properties.Localizable.StrCoilsRangeIsOutOfBounds_0_65535_, nameof(CountCoils));

            if (doAll || propName == nameof(CountInputRegs))
                AddOrRemoveError(StartInputRegs + CountInputRegs > 0xFFFF,
                    Properties.Localizable.StrInputRegisterRangeIsOutOfBounds_0_65535_, nameof(CountInputRegs));

            if (doAll || propName == nameof(CountHoldRegs))
                AddOrRemoveError(StartHoldRegs + CountHoldRegs > 0xFFFF,
                    Properties.Localizable.StrHoldingRegisterRangeIsOutOfBounds_0_65535_, nameof(CountHoldRegs));
        }

        /// <summary>
        /// Tests the half-open range start to start + count, computed in int. With start 100 and
        /// count 10, indexes 100 to 109 are inside and 110 is not. A count of 0 always gives false,
        /// as does any other register type.
        /// </summary>
        public bool CheckRegisterIndexInRange(int registerStartIndex, ModbusRegisterType registerType)
        {
            switch (registerType) {
                case ModbusRegisterType.DiscreteInputs:
                    return (registerStartIndex >= _startDiscrInputs && registerStartIndex < _startDiscrInputs + _countDiscrInputs);
                case ModbusRegisterType.Coils:
                    return (registerStartIndex >= _startCoils && registerStartIndex < _startCoils + _countCoils);
                case ModbusRegisterType.InputRegisters:
                    return (registerStartIndex >= _startInputRegs && registerStartIndex < _startInputRegs + _countInputRegs);
                case ModbusRegisterType.HoldingRegisters:
                    return (registerStartIndex >= _startHoldRegs && registerStartIndex < _startHoldRegs + _countHoldRegs);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Forwards to the server so its error state reflects errors in its register ranges.
        /// </summary>
        public override void RaiseHasErrorsChanged()
        {
            base.RaiseHasErrorsChanged();
            Server?.RaiseHasErrorsChanged();
        }
    } // ModbusRegisterRangesVM
} // namespace Jalvador.PlugIns.HMIDesigner.Modbus
