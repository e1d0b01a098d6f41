using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// ModbusValueRangeBaseVM is the base class for Modbus ValueRange view models.
    /// </summary>
    public class ModbusValueRangeBaseVM : ModbusValidationBaseVM
    {
        /// <summary>
        /// These fields hold the current editable state. The start index is kept both as the last
        /// valid number and as any invalid text still being edited.
        /// </summary>
        private bool _skip;
        private string _description;
        private int _rowIndex;
        private ModbusRegisterType _registerType;
        private ModbusValueType _valueType;
        private ushort _registerStartIndex;
        /// <summary>
        /// This is null unless the last typed start index failed to parse.
        /// </summary>
        private string _strRegisterStartIndex;
        private int _startIndex;
        private int _count;

        /// <summary>
        /// Gets or sets if the value range is to be skipped.
        /// </summary>
        public bool Skip
        {
            get => _skip;
            set
            {
                if (_skip != value)
                {
                    _skip = value;
                    NotifyPropertyChanged(nameof(Skip));
                }
            }
        }

        /// <summary>
        /// User Description
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// Gets or sets the row index in the list of value ranges for user's information only.
        /// This does not get saved to or loaded from Modbus.xml
        /// </summary>
        public int RowIndex
        {
            get => _rowIndex;
            set
            {
                if (_rowIndex != value)
                {
                    _rowIndex = value;
                    NotifyPropertyChanged(nameof(RowIndex));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Modbus register type such as Discrete Inputs, Coils, Input Registers, Holding Registers.
        /// </summary>
        public ModbusRegisterType RegisterType
        {
            get => _registerType;
            set
            {
                if (_registerType != value)
                {
                    _registerType = value;
                    NotifyPropertyChanged(nameof(RegisterType));
                    // The formatted start index depends on the register type, so the text field
                    // must refresh even though the stored index is unchanged.
                    NotifyPropertyChanged(nameof(StrRegisterStartIndex));
                    NotifyPropertyChanged(nameof(PossibleValueTypes));
                    Validate(nameof(RegisterType));
                    // The end-of-range check in Count depends on the value type, so it must be
                    // re-run whenever the register type changes.
                    Validate(nameof(Count));
                    // This runs after the register type is validated. Setting ValueType raises its
                    // own notifications and checks Count again with the new element size.
                    if(value == ModbusRegisterType.DiscreteInputs || value == ModbusRegisterType.Coils)
                    {
                        ValueType = ModbusValueType.Bool;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value type of this value range.
        /// </summary>
        public ModbusValueType ValueType
        {
            get => _valueType;
            set
            {
                if (_valueType != value)
                {
                    _valueType = value;
                    NotifyPropertyChanged(nameof(ValueType));
                    // IsBitRange and BitFromValueType are derived from the value type and have no
                    // setters, so listeners learn of their change only here.
                    NotifyPropertyChanged(nameof(IsBitRange));
                    NotifyPropertyChanged(nameof(BitFromValueType));
                    Validate(nameof(ValueType));
                    // Changing the value type changes the register count or the bit start, so
                    // Count is checked again.
                    Validate(nameof(Count));
                }
            }
        }

        /// <summary>
        /// Gets the supported value types based on the current register type, e.g. Discrete inputs only support Boolean value types.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tuple<ModbusValueType, string>> PossibleValueTypes
        {
            get
            {
                switch(_registerType)
                {
                    case ModbusRegisterType.DiscreteInputs:
                    case ModbusRegisterType.Coils: return _valueTypesBoolOnly;
                    case ModbusRegisterType.InputRegisters: return _valueTypeInputReg;
                    case ModbusRegisterType.HoldingRegisters: return _valueTypesHoldingReg;
                    // With no valid register type, no value type list is offered.
                    case ModbusRegisterType.Invalid: return null;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Gets if this value range is for bit range.
        /// </summary>
        public bool IsBitRange
        {
            get
            {
                // The range test relies on every bit value type lying between Bit0 and Bit15MW in
                // the enum, masked-write variants included, and on no other value type lying
                // between them.
                return _valueType >= ModbusValueType.Bit0 && _valueType <= ModbusValueType.Bit15MW;
            }
        }

        /// <summary>
        /// Gets the starting bit for the bit ranges, -1 if not a bit range
        /// </summary>
        public int BitFromValueType
        {
            get
            {
                if (!IsBitRange)
                {
                    return -1;
                }
                // Difference between Bit range value and Bit0
                int optionTypeDiff = (int)_valueType - (int)ModbusValueType.Bit0;
                // Divided by two to account for MaskedWrite enum variants
                optionTypeDiff /= 2;
                return optionTypeDiff;
            }
        }

        /// <summary>
        /// Gets or sets the 16-bit starting register start index
        /// </summary>
        public ushort RegisterStartIndex
        {
            get => _registerStartIndex;
            set
            {
                if(_registerStartIndex != value)
                {
                    _registerStartIndex = value;
                    NotifyPropertyChanged(nameof(RegisterStartIndex));
                    if(_strRegisterStartIndex == null) NotifyPropertyChanged(nameof(StrRegisterStartIndex));
                    Validate(nameof(RegisterStartIndex));
                    Validate(nameof(Count));
                }
                // The raw text is dropped even when the index did not change. Typing valid text
                // that parses to the current index must still clear earlier invalid text shown in
                // the field.
                if(_strRegisterStartIndex != null)
                {
                    _strRegisterStartIndex = null;
                    NotifyPropertyChanged(nameof(StrRegisterStartIndex));
                }
            }
        }

        /// <summary>
        /// Gets or sets the string version of the starting register index, that is either an 16-bit unsigned integer as is, or a 16-bit unsigned integer
        /// with optional size qualifier followed by a 32-bit unsigned integer.
        /// For applicable ranges, if the start index exceeds 65,535 the size qualifier must be specified, and is 4 for HoldingRegisters and 3 for InputRegisters.
        /// </summary>
        public string StrRegisterStartIndex
        {
            get
            {
                if(_strRegisterStartIndex != null)
                {
                    // While invalid text is held, it is shown instead of the formatted index. It
                    // is cleared only when a valid index is set.
                    return _strRegisterStartIndex; // User input, not validated, do not modify!
                }
                else
                {
                    return HmiModbusModelVM.PDUIndexToString(_registerStartIndex, _registerType);
                }
            }
            set
            {
                // Errors from the last attempt are cleared first, so a successful parse leaves no
                // stale message behind.
                ClearErrors(nameof(StrRegisterStartIndex));
                UInt16 pduIndex;
                string errorMsg;
                // The parse depends on the register type. The same text can be valid for one
                // register type and invalid for another.
                if(HmiModbusModelVM.PDUIndexFromString(value, _registerType, out pduIndex, out errorMsg))
                {
                    // Valid!
                    RegisterStartIndex = pduIndex;
                }
                else
                {
                    // Invalid integer format or register type
                    _strRegisterStartIndex = value;
                    NotifyPropertyChanged(nameof(StrRegisterStartIndex));
                    // If the parse fails without a message, the text is still kept, but no error
                    // is recorded for it.
                    if(errorMsg != null)
                    {
                        AddError(errorMsg, nameof(StrRegisterStartIndex));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of 16-bit registers represented by this value range
        /// e.g. holding registers are 16-bit so a Boolean value range for 13 points will require 13 registers,
        /// while a 32-bit ValueType will require 2 registers for each element.
        /// </summary>
        public int RegisterCount
        {
            get
            {
                switch(_valueType)
                {
                    case ModbusValueType.Bool: return _count;
                    case ModbusValueType.Int16: return _count;
                    case ModbusValueType.UInt16: return _count;

                    case ModbusValueType.Int32_LSWF: return _count * 2;
                    case ModbusValueType.Int32_MSWF: return _count * 2;
                    case ModbusValueType.UInt32_LSWF: return _count * 2;
                    case ModbusValueType.UInt32_MSWF: return _count * 2;
                    case ModbusValueType.Float_LSWF: return _count * 2;
                    case ModbusValueType.Float_MSWF: return _count * 2;

                    case ModbusValueType.Int64_LSWF: return _count * 4;
                    case ModbusValueType.Int64_MSWF: return _count * 4;
                    case ModbusValueType.UInt64_LSWF: return _count * 4;
                    case ModbusValueType.UInt64_MSWF: return _count * 4;
                    case ModbusValueType.Double_LSWF: return _count * 4;
                    case ModbusValueType.Double_MSWF: return _count * 4;

                    default:
                        // A bit range always takes exactly one register, whatever Count is. Its
                        // Count is limited by the bit check in Validate instead.
                        if(_valueType >= ModbusValueType.Bit0 && _valueType <= ModbusValueType.Bit15MW)
                        {
                            return 1;
                        }
                        // Any other value type, Invalid included, is counted as one register per
                        // element.
                        return _count;
                }
            }
        }

        /// <summary>
        /// Gets or sets the zero-based start index to POINTS CSV file
        /// </summary>
        public int StartIndex
        {
            get => _startIndex;
            set
            {
                if(_startIndex != value)
                {
                    _startIndex = value;
                    NotifyPropertyChanged(nameof(StartIndex));
                    Validate(nameof(StartIndex));
                }
            }
        }

        /// <summary>
        /// Gets or sets the count of this value range specified by the user.
        /// </summary>
        public int Count
        {
            get => _count;
            set
            {
                if (_count != value)
                {
                    _count = value;
                    NotifyPropertyChanged(nameof(Count));
                    Validate(nameof(Count));
                }
            }
        }

        /// <summary>
        /// Protected Constructor
        /// </summary>
        protected ModbusValueRangeBaseVM() : base()
        {
            // Listen for changes to the PDU string setting
            Properties.Settings.Default.PropertyChanged += (o, e) => { NotifyPropertyChanged(nameof(StrRegisterStartIndex)); };
        }

        /// <summary>
        /// Copies from the specified data model to this VM
        /// </summary>
        /// <param name="valueRange">Instance of the <see cref="ModbusValueRangeBase"/> to copy from</param>
        public void FromDataModel(ModbusValueRangeBase valueRange)
        {
            // A null model leaves the view model unchanged.
            if(valueRange != null)
            {
                Skip = valueRange.Skip;
                Description = valueRange.Description;
                // RegisterType is set before ValueType. For Discrete Inputs and Coils it forces
                // Bool, and the stored value type is then applied over that.
                RegisterType = valueRange.RegisterType;
                ValueType = valueRange.ValueType;
                // Setting the start index also drops any invalid text the user typed earlier.
                RegisterStartIndex = valueRange.RegisterStartIndex;
                StartIndex = valueRange.StartIndex;
                Count = valueRange.Count;
            }
        }

        /// <summary>
        /// Copies from this VM to the specified data model
        /// </summary>
        /// <param name="valueRange">Instance of the <see cref="ModbusValueRangeBase"/> to copy to</param>
        protected void CopyToDataModel(ModbusValueRangeBase valueRange)
        {
            // A null target is ignored. RowIndex is not copied.
            if(valueRange != null)
            {
                valueRange.Skip = Skip;
                valueRange.Description = Description;
                valueRange.RegisterType = RegisterType;
                valueRange.ValueType = ValueType;
                // Only the last valid numeric index is copied. Invalid text held in the string
                // field is not stored.
                valueRange.RegisterStartIndex = RegisterStartIndex;
                valueRange.StartIndex = StartIndex;
                valueRange.Count = Count;
            }
        }

        /// <summary>
        /// Validate properties of this view model.
        /// </summary>
        /// <param name="propName">Property to validate</param>
        public override void Validate([CallerMemberName] string propName = "")
        {
            // The base checks run first. The checks below then add or remove errors only for their
            // own properties.
            base.Validate(propName);
            // An empty or null property name runs every check in this method.
            bool isAllValidations = string.IsNullOrEmpty(propName);
            if (isAllValidations || propName == nameof(RegisterType))
            {
                AddOrRemoveError(_registerType == ModbusRegisterType.Invalid, Localizable.StrSelectValidRegisterType, nameof(RegisterType));
            }

            if (isAllValidations || propName == nameof(ValueType))
            {
                AddOrRemoveError(_valueType == ModbusValueType.Invalid, Localizable.StrSelectValidLocalValueType, nameof(ValueType));
            }

            if (isAllValidations || propName == nameof(StartIndex))
            {
                AddOrRemoveError(_startIndex < 0, Localizable.StrStartIndexMustBeNon_negativeValue, nameof(StartIndex));
            }

            if (isAllValidations || propName == nameof(Count))
            {
                // Count is checked three times against the same property name. Each
                // AddOrRemoveError call adds or removes only its own message.
                AddOrRemoveError(_count <= 0, Localizable.StrCountMustBePositiveValue, nameof(Count));

                // Bit ranges must stay within one 16-bit register. For example, start bit 12 with
                // Count 5 gives 17 and is an error, while Count 4 gives 16 and passes.
                AddOrRemoveError(IsBitRange && (BitFromValueType + Count) > 16, Localizable.StrBitCountMustBeNotMoreThan16MinusStartingBitIndex, nameof(Count));
                // The sum is an int, so it cannot wrap at 65535. For example, start index 65534
                // with one Int32 element uses 2 registers and ends at 65536, which passes. Two
                // elements end at 65538, which is an error.
                AddOrRemoveError(!IsBitRange && (this.RegisterStartIndex + this.RegisterCount) > 0x10000, Localizable.StrResultingObjectCountMustBeLessThan65536, nameof(Count));
            }
        }

        /// <summary>
        /// Collection of all Modbus register types together with resource strings for each item
        /// </summary>
        public static Tuple<ModbusRegisterType, string>[] RegisterTypes { get; } = new[] {
            Tuple.Create(ModbusRegisterType.Invalid, Localizable.Str_SelectObjectType_),
            Tuple.Create(ModbusRegisterType.DiscreteInputs, Localizable.StrDiscreteInputs),
            Tuple.Create(ModbusRegisterType.Coils, Localizable.StrCoils),
            Tuple.Create(ModbusRegisterType.InputRegisters, Localizable.StrInputRegisters),
            Tuple.Create(ModbusRegisterType.HoldingRegisters, Localizable.StrHoldingRegisters)};

        /// <summary>
        /// Collection of bool only value types together with resource strings for each item
        /// </summary>
        private static Tuple<ModbusValueType, string>[] _valueTypesBoolOnly { get; } = new[] {
            Tuple.Create(ModbusValueType.Invalid, Localizable.Str_SelectValueType_),
            Tuple.Create(ModbusValueType.Bool, Localizable.StrBoolean)};

        /// <summary>
        /// Collection of 16 bit register only value types together with resource strings for each item
        /// </summary>
        private static Tuple<ModbusValueType,string>[] _valueTypeInputReg { get; }= new[] {
            Tuple.Create(ModbusValueType.Invalid, Localizable.Str_SelectValueType_),
            Tuple.Create(ModbusValueType.Bool, Localizable.StrBoolean),
            Tuple.Create(ModbusValueType.Int16, Localizable.StrSignedInteger16_bits),
            Tuple.Create(ModbusValueType.UInt16, Localizable.StrUnsignedInteger16_bits),
            Tuple.Create(ModbusValueType.Int32_LSWF, Localizable.StrSInt32LowWordFirst),
            Tuple.Create(ModbusValueType.Int32_MSWF, Localizable.StrSInt32HighWordFirst),
            Tuple.Create(ModbusValueType.UInt32_LSWF, Localizable.StrUInt32LowWordFirst),
            Tuple.Create(ModbusValueType.UInt32_MSWF, Localizable.StrUInt32HighWordFirst),
            Tuple.Create(ModbusValueType.Int64_LSWF, Localizable.StrSInt64LowWordFirst),
            Tuple.Create(ModbusValueType.Int64_MSWF, Localizable.StrSInt64HighWordFirst),
            Tuple.Create(ModbusValueType.UInt64_LSWF, Localizable.StrUInt64LowWordFirst),
            Tuple.Create(ModbusValueType.UInt64_MSWF, Localizable.StrUInt64HighWordFirst),
            Tuple.Create(ModbusValueType.Float_LSWF, Localizable.StrFloat32LowWordFirst),
            Tuple.Create(ModbusValueType.Float_MSWF, Localizable.StrFloat32HighWordFirst),
            Tuple.Create(ModbusValueType.Double_LSWF, Localizable.StrFloat64LowWordFirst),
            Tuple.Create(ModbusValueType.Double_MSWF, Localizable.StrFloat64HighWordFirst),
            Tuple.Create(ModbusValueType.Bit0, string.Format(Localizable.StrBit_0_,0)),
            Tuple.Create(ModbusValueType.Bit1, string.Format(Localizable.StrBit_0_,1)),
            Tuple.Create(ModbusValueType.Bit2, string.Format(Localizable.StrBit_0_,2)),
            Tuple.Create(ModbusValueType.Bit3, string.Format(Localizable.StrBit_0_,3)),
            Tuple.Create(ModbusValueType.Bit4, string.Format(Localizable.StrBit_0_,4)),
            Tuple.Create(ModbusValueType.Bit5, string.Format(Localizable.StrBit_0_,5)),
            Tuple.Create(ModbusValueType.Bit6, string.Format(Localizable.StrBit_0_,6)),
            Tuple.Create(ModbusValueType.Bit7, string.Format(Localizable.StrBit_0_,7)),
            Tuple.Create(ModbusValueType.Bit8, string.Format(Localizable.StrBit_0_,8)),
            Tuple.Create(ModbusValueType.Bit9, string.Format(Localizable.StrBit_0_,9)),
            Tuple.Create(ModbusValueType.Bit10, string.Format(Localizable.StrBit_0_,10)),
            Tuple.Create(ModbusValueType.Bit11, string.Format(Localizable.StrBit_0_,11)),
            Tuple.Create(ModbusValueType.Bit12, string.Format(Localizable.StrBit_0_,12)),
            Tuple.Create(ModbusValueType.Bit13, string.Format(Localizable.StrBit_0_,13)),
            Tuple.Create(ModbusValueType.Bit14, string.Format(Localizable.StrBit_0_,14)),
            Tuple.Create(ModbusValueType.Bit15, string.Format(Localizable.StrBit_0_,15)),
        };

        /// <summary>
        /// Collection of holding register only value types together with resource strings for each item
        /// </summary>
        private static Tuple<ModbusValueType, string>[] _valueTypesHoldingReg { get; } = new[] {
            Tuple.Create(ModbusValueType.Invalid, Localizable.Str_SelectValueType_),
            Tuple.Create(ModbusValueType.Bool, Localizable.StrBoolean),
            Tuple.Create(ModbusValueType.Int16, Localizable.StrSignedInteger16_bits),
            Tuple.Create(ModbusValueType.UInt16, Localizable.StrUnsignedInteger16_bits),
            Tuple.Create(ModbusValueType.Int32_LSWF, Localizable.StrSInt32LowWordFirst),
            Tuple.Create(ModbusValueType.Int32_MSWF, Localizable.StrSInt32HighWordFirst),
            Tuple.Create(ModbusValueType.UInt32_LSWF, Localizable.StrUInt32LowWordFirst),
            Tuple.Create(ModbusValueType.UInt32_MSWF, Localizable.StrUInt32HighWordFirst),
            Tuple.Create(ModbusValueType.Int64_LSWF, Localizable.StrSInt64LowWordFirst),
            Tuple.Create(ModbusValueType.Int64_MSWF, Localizable.StrSInt64HighWordFirst),
            Tuple.Create(ModbusValueType.UInt64_LSWF, Localizable.StrUInt64LowWordFirst),
            Tuple.Create(ModbusValueType.UInt64_MSWF, Localizable.StrUInt64HighWordFirst),
            Tuple.Create(ModbusValueType.Float_LSWF, Localizable.StrFloat32LowWordFirst),
            Tuple.Create(ModbusValueType.Float_MSWF, Localizable.StrFloat32HighWordFirst),
            Tuple.Create(ModbusValueType.Double_LSWF, Localizable.StrFloat64LowWordFirst),
            Tuple.Create(ModbusValueType.Double_MSWF, Localizable.StrFloat64HighWordFirst),
            Tuple.Create(ModbusValueType.Bit0, string.Format(Localizable.StrBit_0_,0)),
            Tuple.Create(ModbusValueType.Bit1, string.Format(Localizable.StrBit_0_,1)),
            Tuple.Create(ModbusValueType.Bit2, string.Format(Localizable.StrBit_0_,2)),
            Tuple.Create(ModbusValueType.Bit3, string.Format(Localizable.StrBit_0_,3)),
            Tuple.Create(ModbusValueType.Bit4, string.Format(Localizable.StrBit_0_,4)),
            Tuple.Create(ModbusValueType.Bit5, string.Format(Localizable.StrBit_0_,5)),
            Tuple.Create(ModbusValueType.Bit6, string.Format(Localizable.StrBit_0_,6)),
            Tuple.Create(ModbusValueType.Bit7, string.Format(Localizable.StrBit_0_,7)),
            Tuple.Create(ModbusValueType.Bit8, string.Format(Localizable.StrBit_0_,8)),
            Tuple.Create(ModbusValueType.Bit9, string.Format(Localizable.StrBit_0_,9)),
            Tuple.Create(ModbusValueType.Bit10, string.Format(Localizable.StrBit_0_,10)),
            Tuple.Create(ModbusValueType.Bit11, string.Format(Localizable.StrBit_0_,11)),
            Tuple.Create(ModbusValueType.Bit12, string.Format(Localizable.StrBit_0_,12)),
            Tuple.Create(ModbusValueType.Bit13, string.Format(Localizable.StrBit_0_,13)),
            Tuple.Create(ModbusValueType.Bit14, string.Format(Localizable.StrBit_0_,14)),
            Tuple.Create(ModbusValueType.Bit15, string.Format(Localizable.StrBit_0_,15)),
            Tuple.Create(ModbusValueType.Bit0MW, string.Format(Localizable.StrBit_0_maskedWrite_,0)),
            Tuple.Create(ModbusValueType.Bit1MW, string.Format(Localizable.StrBit_0_maskedWrite_,1)),
            Tuple.Create(ModbusValueType.Bit2MW, string.Format(Localizable.StrBit_0_maskedWrite_,2)),
            Tuple.Create(ModbusValueType.Bit3MW, string.Format(Localizable.StrBit_0_maskedWrite_,3)),
            Tuple.Create(ModbusValueType.Bit4MW, string.Format(Localizable.StrBit_0_maskedWrite_,4)),
            Tuple.Create(ModbusValueType.Bit5MW, string.Format(Localizable.StrBit_0_maskedWrite_,5)),
            Tuple.Create(ModbusValueType.Bit6MW, string.Format(Localizable.StrBit_0_maskedWrite_,6)),
            Tuple.Create(ModbusValueType.Bit7MW, string.Format(Localizable.StrBit_0_maskedWrite_,7)),
            Tuple.Create(ModbusValueType.Bit8MW, string.Format(Localizable.StrBit_0_maskedWrite_,8)),
            Tuple.Create(ModbusValueType.Bit9MW, string.Format(Localizable.StrBit_0_maskedWrite_,9)),
            Tuple.Create(ModbusValueType.Bit10MW, string.Format(Localizable.StrBit_0_maskedWrite_,10)),
            Tuple.Create(ModbusValueType.Bit11MW, string.Format(Localizable.StrBit_0_maskedWrite_,11)),
            Tuple.Create(ModbusValueType.Bit12MW, string.Format(Localizable.StrBit_0_maskedWrite_,12)),
            Tuple.Create(ModbusValueType.Bit13MW, string.Format(Localizable.StrBit_0_maskedWrite_,13)),
            Tuple.Create(ModbusValueType.Bit14MW, string.Format(Localizable.StrBit_0_maskedWrite_,14)),
            Tuple.Create(ModbusValueType.Bit15MW, string.Format(Localizable.StrBit_0_maskedWrite_,15)),
        };
    }
}
