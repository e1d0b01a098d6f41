/*
 * Holds one alarm class as a row of raw string values, one per field name of its owning
 * ClassCollection. The name, three color pairs and the acknowledge flag are views onto fixed
 * positions in that row. The owner supplies the field count and those positions, so a class only
 * makes sense with the collection that built it. Every write to a value goes through
 * DataValue.RawValue, which first hands the old and new value to the collection and then marks the
 * class modified and raises change notification. The acknowledge flag is a character inside the
 * flags value, so NeedsAck is recomputed from that text on each read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AlarmSupport
{
    /// <summary>
    /// a single alarm class with its values, colors and flags
    /// </summary>
    public class AlarmClass : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Character kept in the flags value; its presence anywhere in the text makes NeedsAck
        /// true.
        /// </summary>
        const char flagAck = 'A';
        /// <summary>
        /// Property name raised by ItemColor.Name; it equals nameof(ItemColor.Name).
        /// </summary>
        const string s_keyName = "Name";

        DataValue _name;
        bool _isFixed;
        ClassCollection _owner;

        protected ObservableCollectionEx<DataValue> _dataValues = new ObservableCollectionEx<DataValue>();

        public AlarmClass(IEnumerable<string> values, ClassCollection owner, bool isFixed)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            _isFixed = isFixed;

            // A non-null sequence must have exactly one entry per field name of the owner, so
            // positions line up with the owner's idx fields; null builds a row of null values of
            // that same length instead.
            if (values != null && values.Count() != owner.FieldCount)
                throw new ApplicationException("Class data field count mismatch");

            if (values != null)
            {
                foreach (string value in values)
                    _dataValues.Add(new DataValue(this, value));
            }
            else
            {
                for (int i = 0; i < owner.FieldCount; i++)
                    _dataValues.Add(new DataValue(this, null));
            }

            // Name and colors are resolved once here from the owner's indices; SafeGet yields null
            // for an index outside the row, so a color pair can hold a null back or fore value.
            _name = SafeGet(owner.idxName);
            RaisedColor = new ItemColor(null, SafeGet(owner.idxColorRaised_Bkg), SafeGet(owner.idxColorRaised_Frg));
            ClearedColor = new ItemColor(null, SafeGet(owner.idxColorCleared_Bkg), SafeGet(owner.idxColorCleared_Frg));
            AcknowledgedColor = new ItemColor(null, SafeGet(owner.idxColorAcked_Bkg), SafeGet(owner.idxColorAcked_Frg));

            // the flags value drives NeedsAck
            Values[owner.idxFlags].PropertyChanged += (sender, e) =>
            {
                // Any write to the flags value, not only through the NeedsAck setter, raises a
                // NeedsAck change here, so bindings follow the flags text even when it is set
                // directly by field index.
                if (e.PropertyName == nameof(DataValue.RawValue))
                    NotifyPropertyChanged(nameof(this.NeedsAck));
            };
        }

        public DataValue Name => _name;

        public ItemColor RaisedColor { get; set; }

        public ItemColor ClearedColor { get; set; }

        public ItemColor AcknowledgedColor { get; set; }

        public bool IsFixed => _isFixed;

        public bool NeedsAck
        {
            get => HasFlag(flagAck);
            set
            {
                // Writing the current state does nothing; a real change rewrites the flags text
                // through ChangeFlag.
                if (NeedsAck != value)
                {
                    ChangeFlag(flagAck, value);
                    NotifyPropertyChanged(nameof(this.NeedsAck));
                }
            }
        }

        public IList<DataValue> Values => _dataValues;

        private DataValue SafeGet(int index)
        {
            if (index < 0)
                return null;
            if (index >= _dataValues.Count)
                return null;
            return _dataValues[index];
        }

        private bool HasFlag(char flagChar)
        {
            // Null or empty flags text means no flag is set.
            string flags = Values[_owner.idxFlags].RawValue;
            return !string.IsNullOrEmpty(flags) && flags.IndexOf(flagChar) >= 0;
        }

        /// <summary>
        /// Adds or removes one flag character and reports whether the text changed. Setting appends
        /// the character once, so a null flags value becomes "A". Clearing removes every occurrence
        /// one at a time, so "AxA" becomes "xA" and then "x". Each removal is a separate RawValue
        /// write with its own notification and collection callback.
        /// </summary>
        private bool ChangeFlag(char flagChar, bool set)
        {
            bool hasFlag = HasFlag(flagChar);
            if (set)
            {
                if (!hasFlag)
                {
                    Values[_owner.idxFlags].RawValue += flagChar.ToString();
                    return true;
                }
            }
            else if (hasFlag)
            {
                int pos;
                while ((pos = Values[_owner.idxFlags].RawValue.IndexOf(flagChar)) >= 0)
                {
                    Values[_owner.idxFlags].RawValue = Values[_owner.idxFlags].RawValue.Remove(pos, 1);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Forwards to the owning collection, which only reaches its IModified target if one was
        /// supplied.
        /// </summary>
        public void SetModified()
        {
            _owner.SetModified();
        }

        /// <summary>
        /// Writes by field position through the RawValue setter, so the change reaches the
        /// collection like any other edit.
        /// </summary>
        internal void SetValue(int idx, string value)
        {
            _dataValues[idx].RawValue = value;
        }

        /// <summary>
        /// a single value of an alarm class
        /// </summary>
        public class DataValue : NotifyPropertyChangedBase, IRawValue, INotifyDataErrorInfo
        {
            /// <summary>
            /// One shared event args instance, reused for every ErrorsChanged raise because only
            /// RawValue carries errors.
            /// </summary>
            private static DataErrorsChangedEventArgs rawValue_DataErrorsChangedEventArgs = new DataErrorsChangedEventArgs(nameof(RawValue));

            private AlarmClass _owner;
            private string _rawValue;
            private ErrorRegistry _errors;

            public DataValue(AlarmClass owner, string rawValue)
            {
                _owner = owner;
                _rawValue = rawValue;
            }

            public AlarmClass Owner => _owner;

            public string RawValue
            {
                get => _rawValue;
                set
                {
                    // Equal strings change nothing. Otherwise the new value is stored first, then
                    // the collection is told with the old value, and only after that are the class
                    // and bindings notified.
                    if (_rawValue != value)
                    {
                        string oldValue = _rawValue;
                        _rawValue = value;
                        ClassCollection collection = _owner?._owner;
                        if (collection != null)
                            collection.ValueChanged(this, oldValue);
                        OnRawValueChanged();
                    }
                }
            }

            protected virtual void OnRawValueChanged()
            {
                _owner.SetModified();
                Raise_RawValueChanged();
                ValidateValue();
            }

            public bool HasErrors => _errors != null && _errors.ErrorCount > 0;

            public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

            public IEnumerable GetErrors(string propertyName)
            {
                // Errors belong only to RawValue; a null or empty property name, meaning the whole
                // object, returns them as well.
                if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(RawValue))
                    return _errors?.Errors;
                return null;
            }

            public string Error => _errors?.FirstError;

            public void Raise_RawValueChanged()
            {
                NotifyPropertyChanged(nameof(this.RawValue));
            }

            /// <summary>
            /// Keeps one error text per slot. The registry is created only when the first non-null
            /// error arrives, so clearing a slot on a value that never had an error returns at
            /// once. Notifications fire only when HasErrors flips, so replacing one error text by
            /// another while still in error raises nothing.
            /// </summary>
            public void SetValueError(string error, int slot)
            {
                if (error != null && _errors == null)
                    _errors = new ErrorRegistry(4);
                if (_errors == null)
                    return;

                if (_errors.Error(slot) != error)
                {
                    bool hadErrors = HasErrors;
                    _errors.SetError(error, slot);
                    if (hadErrors != HasErrors)
                    {
                        Raise_RawValueChanged();
                        ErrorsChanged?.Invoke(this, rawValue_DataErrorsChangedEventArgs);
                        NotifyPropertyChanged(nameof(this.Error));
                        NotifyPropertyChanged(nameof(this.HasErrors));
                    }
                }
            }

            public string GetValueError(int slot)
            {
                return _errors?.Error(slot);
            }

            public void ValidateValue()
            {
            }
        }

        /// <summary>
        /// a pair of back and fore color values
        /// </summary>
        public class ItemColor : NotifyPropertyChangedBase
        {
            private string _name;
            private DataValue _backColor;
            private DataValue _foreColor;

            /// <summary>
            /// Keeps references to the class's own DataValue objects, so editing a color edits the
            /// class row directly; either reference may be null.
            /// </summary>
            internal ItemColor(string name, DataValue backColor, DataValue foreColor)
            {
                Name = name;
                _backColor = backColor;
                _foreColor = foreColor;
            }

            public string Name
            {
                get => _name;
                private set
                {
                    if (_name != value)
                    {
                        _name = value;
                        NotifyPropertyChanged(s_keyName);
                    }
                }
            }

            public DataValue BackColor => _backColor;

            public DataValue ForeColor => _foreColor;
        }
    }
}
