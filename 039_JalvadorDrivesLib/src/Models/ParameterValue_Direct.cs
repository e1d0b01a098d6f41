/*
 * A parameter value that keeps the display text as its only state. RawValue is derived from it
 * through the formatter, and IsValid checks it against the parameter's range when one is defined.
 */
using System.Collections.Generic;
using System.Resources;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    public class ParameterValue_Direct : ParameterValue_Base
    {
        private string _value;

        public ParameterValue_Direct(deviceParameter_t info, IEnumerable<ResourceManager> resourceManagers = null)
            : base(info, resourceManagers)
        {
        }

        public override string DisplayValue
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged("DisplayValue");
                    NotifyPropertyChanged("IsValid");
                    NotifyPropertyChanged("IsValueDefault");
                    State = ValueState.Modified;
                    // ParseValue is not guarded here. If it throws, the exception leaves the
                    // setter after _value, the notifications and State have already changed. Blank
                    // text is copied to RawValue unchanged.
                    if (Formatter != null && !string.IsNullOrWhiteSpace(_value))
                    {
                        RawValue = Formatter.ParseValue(_value);
                    }
                    else
                    {
                        RawValue = _value;
                    }
                }
            }
        }

        public override bool IsValid
        {
            get
            {
                var valueInfo = Info.Item as valueInfo_i;
                // An empty or unbounded value counts as valid. Otherwise the parsed raw value is
                // checked against the range, or the value itself when no formatter is set.
                return valueInfo == null || _value == null || valueInfo.IsValidValue(Formatter != null ? Formatter.ParseValue(_value) : _value);
            }
        }

        public override object Clone()
        {
            var newObject = base.Clone() as ParameterValue_Direct;
            // Clears the clone's text. If the copied text was not null, the setter runs, marks the
            // clone Modified and sets RawValue to null.
            newObject.DisplayValue = null;
            return newObject;
        }
    }
}
