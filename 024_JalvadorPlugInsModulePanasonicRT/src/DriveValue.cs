/*
 * Wraps one drive register address and keeps its last read value as text plus a hex form, with
 * change notifications for binding. DriveValue reads through DRIVE_READ using the stored address.
 * Subclasses differ mainly in how they build that address. ParamDriveValue adds the parameter
 * description. ParamValue adds editing, the default and range from that description, and writing
 * through DRIVE_WRITE. MonitorValue and AlarmValue each derive the address from their own base and
 * stride constants. An edit flows from EditValue through WriteValue, then a read-back refreshes
 * Value.
 */
using System;
using System.Diagnostics;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    public class DriveValue : NotifyPropertyChangedBase, IVisible
    {
        /// <summary>
        /// Fixed at construction. It is cast to int for both DRIVE_READ and DRIVE_WRITE.
        /// </summary>
        public readonly uint _valueAddress;

        string _value = string.Empty;
        public virtual string Value
        {
            get { return _value; }
            set { if (_value != value) { _value = value; NotifyPropertyChanged("Value"); } }
        }

        string _hexValue;
        public string HexValue
        {
            get { return _hexValue; }
            set { if (_hexValue != value) { _hexValue = value; NotifyPropertyChanged("HexValue"); } }
        }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { if (_isSelected != value) { _isSelected = value; NotifyPropertyChanged("IsSelected"); } }
        }

        bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { if (_isVisible != value) { _isVisible = value; NotifyPropertyChanged("IsVisible"); } }
        }

        public bool ForceUpdate { get; set; }

        public DriveValue(uint valueIndex)
        {
            _valueAddress = valueIndex;
        }

        public bool ReadValue(CommandQueue commandQueue, int axis, ICommunicationsContext context)
        {
            return ReadValue(commandQueue, axis, 0, context);
        }

        /// <summary>
        /// Value and HexValue change only on success; on failure they keep their last contents, the
        /// context error is logged, and false is returned. If the text parses as an int, HexValue
        /// gets a "$"-prefixed hex string. Otherwise, for example for a value with fraction digits,
        /// HexValue repeats the raw text.
        /// </summary>
        public bool ReadValue(CommandQueue commandQueue, int axis, int numFractionDigits, ICommunicationsContext context)
        {
            string value;

            if (DRIVE_READ.Execute(commandQueue, (int)_valueAddress, axis, numFractionDigits, out value, context))
            {
                Value = value;

                int intValue;
                if (int.TryParse(value, out intValue))
                {
                    HexValue = HexStringConverter.ConvertValueToString(intValue, "$", false);
                }
                else
                {
                    HexValue = value;
                }

                return true;
            }
            else
            {
                Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                return false;
            }
        }
    }

    public class ParamDriveValue : DriveValue
    {
        public deviceParameter_t Info { get; private set; }

        public string Name { get { if (Info != null) return Info.name; return null; } }

        /// <summary>
        /// Info is never null after construction, because the constructor rejects null, so this
        /// does not need the null check that Name has.
        /// </summary>
        public bool ChangeRequiresReset { get { return Info.requiresReset; } }

        public ParamDriveValue(deviceParameter_t info, uint valueIndex)
            : base(valueIndex)
        {
            if (info == null) throw new ArgumentNullException("info");

            Info = info;
        }
    }

    [DebuggerDisplay("G={Info.group}, N={Info.number}, V={_value}")]
    public class ParamValue : ParamDriveValue, IDriveParamValue, IDriveParamValueInfo
    {
        /// <summary>
        /// The constructor below multiplies the group by a literal 256, which equals
        /// baseParamGroup.
        /// </summary>
        public const uint baseParams = 0;
        public const uint baseParamGroup = 256;

        public readonly SystemVariable.Info_t _infoWriteValue = new SystemVariable.Info_t();

        bool _isEditing;

        /// <summary>
        /// IsValueDefault is recomputed only when the text actually changes. An empty value counts
        /// as default, and so does text equal to DefaultValue. Its initial true matches the initial
        /// empty value.
        /// </summary>
        public override string Value
        {
            get { return base.Value; }
            set
            {
                if (base.Value != value)
                {
                    base.Value = value;
                    IsValueDefault = string.IsNullOrEmpty(Value) || Value == DefaultValue;
                }
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }

            // Only entering edit mode copies the current Value into EditValue. Leaving edit mode
            // keeps the edited text, and Value stays unchanged.
            set
            {
                if (_isEditing != value)
                {
                    _isEditing = value;

                    if (value)
                        EditValue = Value;

                    NotifyPropertyChanged("IsEditing");
                }
            }
        }

        string _editValue = string.Empty;
        public virtual string EditValue
        {
            get { return _editValue; }
            // Also raises IsValueEdited, so anything bound to it re-evaluates whenever the edit
            // text changes.
            set { if (_editValue != value) { _editValue = value; NotifyPropertyChanged("EditValue"); NotifyPropertyChanged("IsValueEdited"); } }
        }

        public string DefaultValue
        {
            get
            {
                // Null when the parameter's Item is not a valueInfo_i. ValueRange below follows
                // the same rule.
                valueInfo_i vi = Info.Item as valueInfo_i;
                if (vi != null)
                {
                    return vi.defaultAsString;
                }
                return null;
            }
        }

        public string ValueRange
        {
            get
            {
                valueInfo_i vi = Info.Item as valueInfo_i;
                if (vi != null)
                {
                    return vi.rangeAsString;
                }
                return null;
            }
        }

        bool _isValueDefault = true;
        public bool IsValueDefault
        {
            get { return _isValueDefault; }
            private set { if (_isValueDefault != value) { _isValueDefault = value; NotifyPropertyChanged("IsValueDefault"); } }
        }


        /// <summary>
        /// Address is group * 256 + number; for example, group 3 and number 5 give 773.
        /// </summary>
        public ParamValue(deviceParameter_t info)
            : base(info, info.group * 256 + info.number)
        {
        }

        /// <summary>
        /// Sends EditValue, not Value. Value is not touched here, so it still shows the previous
        /// reading until a read follows.
        /// </summary>
        public bool WriteValue(CommandQueue commandQueue, int axis, ICommunicationsContext context)
        {
            if (DRIVE_WRITE.Execute(commandQueue, (int)_valueAddress, axis, EditValue, context))
            {
                return true;
            }
            else
            {
                Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                return false;
            }
        }

        public void WriteAndUpdateValue(CommandQueue commandQueue, int axis, ICommunicationsContext context)
        {
            // The read-back runs only after a successful write, and it uses zero fraction digits.
            // Value then shows what the drive reports rather than the edit text.
            if (WriteValue(commandQueue, axis, context))
                ReadValue(commandQueue, axis, context);
        }
    }

    public class MonitorValue : ParamDriveValue
    {
        public const uint baseMonitors = 196608;
        public const uint baseMonitorIndex = 4096;

        /// <summary>
        /// Address is baseMonitors + index * 4096 + number; for example, index 1 and number 2 give
        /// 196608 + 4096 + 2 = 200706.
        /// </summary>
        public MonitorValue(deviceParameter_t info)
            : base(info, baseMonitors + info.index * baseMonitorIndex + info.number)
        {
        }
    }

    public class AlarmValue : DriveValue
    {
        public const uint _maxAlarms = 15;

        public const uint baseAlarms = 131072 /* 0x20000 */;
        public const uint baseAlarmIndex = 4096 /* 0x1000 */;

        public uint Index { get; private set; }

        /// <summary>
        /// Accepts indexes 0 to 14 and throws IndexOutOfRangeException from 15 up. Index 2 gives
        /// address 131072 + 2 * 4096 = 139264.
        /// </summary>
        public AlarmValue(uint index)
            : base(baseAlarms + index * baseAlarmIndex)
        {
            if (index < 0 || index >= _maxAlarms) throw new IndexOutOfRangeException();

            Index = index;
        }
    }
}
