/*
 * Binds one alarm value set to one data field value set and holds the raw string for that pair.
 * Setting RawValue first reports the previous value to the owning AlarmsItemData through a
 * container collection, then raises PropertyChanged. ValidateValue hands the value to a validator,
 * and validators report back through SetValueError, which records errors per slot. When the error
 * state turns on or off, the value registers or unregisters itself with both value sets.
 * GetDefaultValue proposes a starting value for a new cell.
 */
using System;
using System.ComponentModel;

namespace Jalvador.PlugIns.AlarmSupport
{
    using BaseLib;
    using System.Collections;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Provides data validation and access to alarm data.
    /// Each data field is provided by an instance of this class.
    /// Conceptually it is a tuple providing an alarm attribute(<see cref="Alarm"/>) with a data field(<see cref="DataField"/>),
    /// that defines the domain, purpose and validation of values.
    /// <para>An instance should never be re-assigned, nor should its properties be changed.
    /// The instances are managed by <see cref="AlarmsItemData"/> and its alarm value set collections.
    /// </para>
    /// </summary>
    [DebuggerDisplay("DataValue: {DataField.Name.RawValue}, {RawValue}")]
    public class DataValue : NotifyPropertyChangedBase, IRawValue, INotifyDataErrorInfo
    {
        #region Construction

        ValueSetBase _alarm;
        ValueSetBase _dataField;
        string       _rawValue;
        /// <summary>
        /// Stays null until a non-null error is first set, so every reader checks for null.
        /// </summary>
        ErrorRegistry _errors;

        /// <summary>
        /// Gets or sets the <see cref="Alarm"/> object for this instance
        /// </summary>
        public ValueSetBase Alarm
        {
            get { return _alarm; }
            set
            {
                if (_alarm != value)
                {
                    _alarm = value;
                    NotifyPropertyChanged("Alarm");
                }
            }
        }


        /// <summary>
        /// Gets or sets the <see cref="DataField"/> for this instance.
        /// </summary>
        public ValueSetBase DataField
        {
            get { return _dataField; }
            set
            {
                if (_dataField != value)
                {
                    _dataField = value;
                    NotifyPropertyChanged("DataField");
                }
            }
        }


        public string RawValue
        {
            get { return _rawValue; }
            set
            {
                if (_rawValue != value)
                {
                    var lastValue = _rawValue;
                    _rawValue = value;

                    // The data field's container collection takes precedence; the alarm's is used
                    // only when the field has none. With neither, the owner is not told of the
                    // change at all.
                    if (DataField?.ContainerCollection != null)
                        DataField.ContainerCollection.Owner.AlarmValueChanged(this, lastValue);
                    else if (Alarm?.ContainerCollection != null)
                        Alarm.ContainerCollection.Owner.AlarmValueChanged(this, lastValue);

                    NotifyPropertyChanged("RawValue");
                }
            }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="alarm">The alarm object</param>
        /// <param name="dataField">The data field for the alarm</param>
        /// <param name="rawValue">The <see cref="RawValue"/> for the new instance</param>
        public DataValue(ValueSetBase alarm, ValueSetBase dataField, string rawValue)
        {
            // RawValue is assigned last so its setter can already reach the owner through Alarm or
            // DataField; reversing the order would skip the owner notification for the initial
            // value.
            Alarm = alarm;
            DataField = dataField;
            RawValue = rawValue;
        }

        /// <summary>
        /// HasErrors implies _errors is set, so this shows the first error text; otherwise it shows
        /// the alarm name and the field name on two lines.
        /// </summary>
        public string ToolTip 
            => this.HasErrors 
                ? _errors?.FirstError 
                : string.Format("{0}\n{1}", Alarm.Name.RawValue, DataField.Name);

        #endregion


        internal string GetDefaultValue()
        {
            string defaultValue = string.Empty;
            if (DataField.IsMandatory)
            {
                if (DataField.CanDelete)
                {
                    defaultValue = string.Empty;
                }
                else if (DataField.Name?.RawValue == "@code")
                {
                    // max starts at 1 and rises to the highest parsable code. For codes 3 and 7 it
                    // is 7, giving "8"; with no parsable codes the default is "2".
                    ushort min = 0xFFFF, max = 0x0001;
                    foreach (var alarm in Alarm.ContainerCollection)
                    {
                        if (alarm is Alarm alarm2
                            && UInt16.TryParse(alarm2.Code.RawValue, out ushort code))
                        {
                            if (code > max)
                                max = code;
                            if (code < min)
                                min = code;
                        }
                    }
                    // A code of 0xFFFF means max + 1 no longer fits a ushort, so a free code is
                    // searched for instead.
                    if (max != 0xFFFF)
                    {
                        defaultValue = (max + 1).ToString();
                    }
                    else
                    {
                        // start ends as the last parsable code in collection order. For codes
                        // 65535, 4 and 5 it is 5, which becomes 6; 6 is unused, so the result is
                        // "6".
                        ushort start = 1;
                        ushort[] codes = new ushort[Alarm.ContainerCollection.Count];
                        int i = 0;
                        foreach (var alarm in Alarm.ContainerCollection)
                        {
                            if (alarm is Alarm alarm2
                                && UInt16.TryParse(alarm2.Code.RawValue, out ushort code))
                            {
                                codes[i++] = code;
                                start = code;
                            }
                        }
                        start = (ushort)(start + 1);
                        if (start == 0xFFFF)
                            start = 1;
                        // The search stops at 0xFFFF, so if every later code is taken the result
                        // is "65535".
                        while (start != 0xFFFF && codes.Contains(start))
                        {
                            ++start;
                        }
                        defaultValue = start.ToString();
                    }
                }
                else if (DataField.Name?.RawValue == "@class")
                {
                    var curAlarm = (Alarm)Alarm;
                    // The previous alarm is used. The first alarm (index 0 gives -1) looks at
                    // index 1, its successor. An alarm not found gives -2, which becomes 0.
                    int index = curAlarm.ContainerCollection.IndexOf(curAlarm) - 1;
                    if (index < 0)
                        index += 2;
                    // The range check covers a collection with a single alarm, where index 1 does
                    // not exist and the default becomes null.
                    var prevAlarm = (index < 0 || index >= curAlarm.ContainerCollection.Count) ? null : curAlarm.ContainerCollection[index] as Alarm;
                    defaultValue = prevAlarm?.Class?.RawValue;
                }
            }
            else
            {
                defaultValue = ((Alarm)Alarm).GetDefaultValue(this);
            }
            return defaultValue;
        }

        public bool HasErrors => _errors != null && _errors.ErrorCount > 0;

        /// <summary>
        /// One shared instance suffices because errors are only ever reported for RawValue.
        /// </summary>
        private static DataErrorsChangedEventArgs rawValue_DataErrorsChangedEventArgs
            = new DataErrorsChangedEventArgs(nameof(RawValue));

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// A null or empty name asks for errors of the whole object, which here are the same as the
        /// RawValue errors.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName) || propertyName == "RawValue")
            {
                return HasErrors ? _errors.Errors : null;
            }
            else
            {
                return null;
            }
        }


        public string Error => _errors?.FirstError;


        // for UI updates
        public void Raise_RawValueChanged() => NotifyPropertyChanged(nameof(RawValue));


        /// <summary>
        /// Each slot holds one error text, and a null error clears a slot. With a null error and a
        /// negative slot, work goes ahead whenever any error is recorded. A null error never
        /// creates the registry.
        /// </summary>
        public void SetValueError(string error, int slot)
        {
            bool isValueError;

            if (error == null)
            {
                isValueError = (_errors != null && (slot < 0 ? _errors.ErrorCount > 0 : _errors.Error(slot) != error));
            }
            else
            {
                if (_errors == null)
                    _errors = new ErrorRegistry(4);
                isValueError = _errors.Error(slot) != error;
            }

            if (isValueError)
            {
                bool hadError = _errors.ErrorCount > 0;
                _errors.SetError(error, slot);
                // Registration and notifications happen only when the value goes from no errors to
                // some errors, or back. Changing one slot while others still hold errors changes
                // nothing visible.
                if (hadError != (_errors.ErrorCount > 0))
                {
                    if (HasErrors)
                    {
                        // Both sides are registered so the field and the alarm can each track
                        // which of their values hold errors.
                        DataField?.RegisterErrorValue(this);
                        Alarm?.RegisterErrorValue(this);
                    }
                    else
                    {
                        DataField?.UnregisterErrorValue(this);
                        Alarm?.UnregisterErrorValue(this);
                    }
                    // RawValue is re-raised so bindings on the value re-run and pick up the new
                    // error state.
                    Raise_RawValueChanged();
                    ErrorsChanged?.Invoke(this, rawValue_DataErrorsChangedEventArgs);
                    NotifyPropertyChanged(nameof(ToolTip));
                    NotifyPropertyChanged(nameof(Error));
                    NotifyPropertyChanged(nameof(HasErrors));
                }
            }
        }

        /// <summary>
        /// Returns null when no error has ever been set.
        /// </summary>
        public string GetValueError(int slot) => _errors?.Error(slot);

        /// <summary>
        /// Called by the UI to initiate value validation according to the used validator.
        /// </summary>
        public virtual void ValidateValue()
        {
            // With validation disabled nothing runs and existing errors remain. The field's
            // validator wins over the alarm's, and with neither, every slot is cleared.
            if (DataField.ValidationEnabled)
            {
                if (DataField.ValueValidator != null)
                {
                    DataField.ValueValidator.ValidateValue(this);
                }
                else if (Alarm.ValueValidator != null)
                {
                    Alarm.ValueValidator.ValidateValue(this);
                }
                else
                {
                    SetValueError(null, -1);
                }
            }
        }
    }
}
