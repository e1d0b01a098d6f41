/*
 * One element of a ParameterValue_Compound. It keeps the compound and the slot index returned by
 * AddChild, reads and writes its display text through the compound's indexer, and borrows the
 * compound's Formatter. RaiseValueChanged announces every derived property at once after the
 * slot's text changes.
 */
using System.Collections.Generic;
using System.Resources;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    public class ParameterValue_Child : ParameterValue_Base
    {
        /// <summary>
        /// The base constructor runs before _value is set, so Formatter is still null there and the
        /// base subscribes to property changes. The "Formatter" notification below then computes
        /// the defaults once the compound is attached.
        /// </summary>
        public ParameterValue_Child(deviceParameter_t info, ParameterValue_Compound value, IEnumerable<ResourceManager> resourceManagers) : base(info, resourceManagers)
        {
            _value = value;
            _index = _value.AddChild(this);

            NotifyPropertyChanged("Formatter");
        }



        public override IParameterValueFormatter Formatter => _value?.Formatter;


        public override string DisplayValue
        {
            get
            {
                return _value[_index];
            }
            set
            {
                // Only IsValueDefault is raised here; the other change notifications come through
                // RaiseValueChanged.
                if (_value[_index] != value)
                {
                    _value[_index] = value;
                    NotifyPropertyChanged("IsValueDefault");
                }
            }
        }

        public override string RawValue
        {
            get
            {
                if (Formatter == null)
                {
                    return DisplayValue;
                }

                return Formatter.ParseValue(DisplayValue);
            }

            set
            {
                // For example, with the hex formatter, raw "255" is stored as "ff"; nothing is
                // written if the text is unchanged.
                string newOne = Formatter != null ? Formatter.FormatValue(value) : value;
                if (newOne != DisplayValue)
                {
                    DisplayValue = newOne;
                }
            }
        }

        public override bool IsValid
        {
            get
            {
                var info = Info.Item as valueInfo_i;
                if (info == null)
                {
                    return true;
                }
                try
                {
                    // Validity is checked on the raw form. Info without valueInfo_i is always
                    // valid, and a parse failure is invalid.
                    var raw = Formatter != null ? Formatter.ParseValue(_value[_index]) : _value[_index];
                    return info.IsValidValue(raw);
                }
                catch
                {

                }
                return false;
            }
        }

        public void RaiseValueChanged()
        {
            NotifyPropertyChanged("DisplayValue");
            NotifyPropertyChanged("RawValue");
            NotifyPropertyChanged("IsValid");
            NotifyPropertyChanged("IsValueDefault");
            NotifyPropertyChanged("State");
        }


        #region private member
        int _index;
        ParameterValue_Compound _value;
        #endregion

        public override object Clone()
        {
            return Clone(_value);
        }

        /// <summary>
        /// The copy keeps the slot index but points at the given compound, so a cloned compound can
        /// attach its cloned children.
        /// </summary>
        public ParameterValue_Child Clone(ParameterValue_Compound compoundValue)
        {
            ParameterValue_Child paramValue = base.Clone() as ParameterValue_Child;
            paramValue._value = compoundValue;
            return paramValue;
        }
    }

}
