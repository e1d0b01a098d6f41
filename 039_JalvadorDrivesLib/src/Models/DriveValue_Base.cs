/*
 * A parameter value kept as two linked strings: the raw device form and the display form,
 * converted by a formatter chosen from the parameter's data type and presentation. Setting either
 * string updates the other, raises change notifications for both and marks the value Modified.
 * Without a formatter, the two strings are equal.
 */
using System.Collections.Generic;
using System.Resources;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;


namespace Jalvador.DrivesLib.Models
{
    public class DriveValue_Base : NotifyPropertyChangedBase, IValue, System.ComponentModel.INotifyPropertyChanged, IDriveParamValueInfo
    {
        public virtual IParameterValueFormatter Formatter { get; protected set; }
        public paramDataType_t DataType { get { return Info.dataType; } }

        public virtual string RawValue
        {
            get
            {
                return _rawValue;
            }
            set
            {
                if (_rawValue != value)
                {
                    _rawValue = value;
                    // A blank raw value, or one with no formatter, is copied straight to the
                    // display text. This assignment goes through the DisplayValue setter, which
                    // parses the text back and can overwrite _rawValue with the parsed form.
                    if (Formatter != null && !string.IsNullOrWhiteSpace(_rawValue))
                    {
                        try
                        {
                            // If formatting throws, DisplayValue keeps its old text, while
                            // _rawValue already holds the new value.
                            DisplayValue = Formatter.FormatValue(_rawValue);
                        }
                        catch (System.Exception)
                        {
                            // do nothing, let DisplayValue do the job
                        }
                    }
                    else
                    {
                        DisplayValue = _rawValue;
                    }
                    NotifyPropertyChanged("DisplayValue");
                    NotifyPropertyChanged("RawValue");
                    // Any real change marks the value Modified; only other code sets it back.
                    State = ValueState.Modified;
                }
            }
        }

        public virtual string DisplayValue
        {
            get
            {
                return _displayValue;
            }
            set
            {
                if (_displayValue != value)
                {
                    _displayValue = value;
                    // Only InvalidOperationException and NotSupportedException from parsing are
                    // swallowed, and they leave _rawValue unchanged. Any other exception leaves
                    // the setter after _displayValue has already been replaced.
                    if (Formatter != null)
                    {
                        try
                        {
                            var rawVal = Formatter.ParseValue(_displayValue);
                            _rawValue = rawVal;
                        }
                        catch(System.InvalidOperationException)
                        {
                            // Input string is invalid, do nothing
                        }
                        catch(System.NotSupportedException)
                        {
                            // Neccessary formatter is invalid, do nothing
                        }
                    }
                    else
                    {
                        _rawValue = _displayValue;
                    }
                    NotifyPropertyChanged("DisplayValue");
                    NotifyPropertyChanged("RawValue");
                    State = ValueState.Modified;
                }
            }
        }

        public virtual ValueState State
        {
            get
            {
                return _valueState;
            }
            set
            {
                if (_valueState != value)
                {
                    _valueState = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Always true here; derived values supply real checks.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                return true;
            }
        }

        public string Units { get { return Info.units; } }
        public deviceParameter_t Info { get; private set; }

        private string _rawValue;
        private string _displayValue;
        private ValueState _valueState;

        public DriveValue_Base(deviceParameter_t info, IEnumerable<ResourceManager> resourceManagers = null)
        {
            Info = info;
            // The data types dt8, sel, Item9, str and the value -1 always get the decimal
            // formatter, whatever their presentation. Every other type picks a formatter by
            // presentation.
            if (info.dataType != paramDataType_t.dt8 &&
                info.dataType != paramDataType_t.sel &&
                info.dataType != paramDataType_t.Item9 &&
                info.dataType != paramDataType_t.str &&
                (int)info.dataType != -1)
            {
                if (info.presentation == valuePresentation_t.binary)
                {
                    // binary
                    Formatter = Singleton<ParameterValueFormatter_ToBinary>.Instance;
                }
                else if (info.presentation == valuePresentation_t.hex)
                {
                    // hex
                    Formatter = Singleton<ParameterValueFormatter_ToHex>.Instance;
                }
                else if (info.presentation == valuePresentation_t.dec)
                {
                    // dec
                    Formatter = Singleton<ParameterValueFormatter_ToDecimal>.Instance;
                }
                else if (info.presentation == valuePresentation_t.custom)
                {
                    // custom
                    Formatter = new ParameterValueFormatter_Custom(info.format, resourceManagers);
                }
            }
            else
            {
                Formatter = Singleton<ParameterValueFormatter_ToDecimal>.Instance;
            }
        }
    }
}
