/*
 * Base class for a typed parameter addressed by a slot and a slave index. Changing either index
 * renames the parameter and, once initialized, reapplies the current value to the new address.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public abstract class TypedMCConfigParameter_Array<T> : TypedMCConfigParameter<T>
    {
        private int _slotIndex;
        private int _slaveIndex;

        public int Slot
        {
            get { return _slotIndex; }
            set
            {
                if (_slotIndex != value)
                {
                    _slotIndex = value;
                    NotifyPropertyChanged("Slot");

                    // The value is reapplied only when both indices are non-negative. A negative
                    // index leaves it unapplied until both are valid again.
                    if (_slotIndex >= 0 &&
                        _slaveIndex >= 0 &&
                        IsInitialized)
                    {
                        ForceApplyValue(Value);
                    }
                }
            }
        }

        public int Slave
        {
            get { return _slaveIndex; }
            set
            {
                if (_slaveIndex != value)
                {
                    _slaveIndex = value;
                    NotifyPropertyChanged("Slave");

                    // Same rule as Slot: the value is pushed only when both indices are
                    // non-negative and the parameter is initialized.
                    if (_slotIndex >= 0 &&
                        _slaveIndex >= 0 &&
                        IsInitialized)
                    {
                        ForceApplyValue(Value);
                    }
                }
            }
        }

        protected override string PARAMETER_NAME
        {
            // For example, a base name "P" with slot 2 and slave 5 gives "P(2,5)".
            get { return String.Format("{0}({1},{2})", base.PARAMETER_NAME, Slot, Slave); }
        }
        
        public TypedMCConfigParameter_Array(string parameterName, int slot, int slave, T fallbackValue, ParameterValuesProvider parameters, bool isEnumerated)
            : base(parameterName, String.Empty, fallbackValue, parameters, isEnumerated)
        {
            // Assigned to the fields directly, so construction raises no notification and applies
            // no value.
            _slotIndex  = slot;
            _slaveIndex = slave;
        }
    }
}
