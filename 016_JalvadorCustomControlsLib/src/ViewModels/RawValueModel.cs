/*
 * Provides string-backed, self-validating values that report errors through INotifyDataErrorInfo.
 * RawValueModel stores the text and runs the subclass's ValidateValue on every change. Validation
 * reports back through SetValueError, which records messages in a lazily created four-slot
 * ErrorRegistry and raises error notifications only when the model moves between having and not
 * having errors. ValueModel validates and converts the text against a target type with invariant
 * culture, and ValueModelParameter carries an extra object alongside.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.CustomControlsLib.Validation;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.CustomControlsLib.ViewModels {
    public interface IRawValueModel : INotifyDataErrorInfo, INotifyPropertyChanged {
        string RawValue { get; set; }
        void SetValueError(string error, int slot);
        string GetValueError(int slot);
        Type ValueType { get; }
        bool AllowEmptyValue { get; }
    }
    public abstract class RawValueModel : NotifyPropertyChangedBase, IRawValueModel {
        string _rawValue;
        public abstract bool AllowEmptyValue { get; }
        ErrorRegistry _errors;

        public abstract void ValidateValue(IRawValueModel value);

        public string RawValue {
            // A text that was never set, or was set to null, reads as an empty string.
            get { return _rawValue ?? string.Empty; }
            set {
                if (_rawValue != value) {
                    _rawValue = value;
                    // Listeners are told of the new text before validation, so error notifications
                    // raised during ValidateValue follow the RawValue change.
                    NotifyPropertyChanged("RawValue");
                    ValidateValue(this);
                }
            }
        }

        public virtual Type ValueType {
            get { return null; }
        }

        #region INotifyDataErrorInfo

        static readonly DataErrorsChangedEventArgs rawValue_DataErrorsChangedEventArgs =
            new DataErrorsChangedEventArgs("RawValue");

        /// <summary>
        /// This stays false until the first non-null error creates the registry.
        /// </summary>
        public bool HasErrors { get { return _errors != null && _errors.ErrorCount > 0; } }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName) {
            // Errors apply only to RawValue; a null or empty name asks for all errors, which come
            // back in slot order.
            if (String.IsNullOrEmpty(propertyName) || propertyName == "RawValue") return HasErrors ? _errors.Errors : null;
            return null;
        }

        public string GetValueError(int slot) {
            return _errors == null
                ? null
                : _errors.Error(slot);
        }

        public string Error {
            get { return _errors == null ? null : _errors.FirstError; }
        }

        #endregion

        public void Raise_RawValueChanged() {
            NotifyPropertyChanged("RawValue");
        }

        /// <summary>
        /// A slot must lie from 0 to 3. A negative slot with a null error clears every slot, while
        /// a negative slot with an error throws from ErrorRegistry.Error.
        /// </summary>
        public void SetValueError(string error, int slot) {
            bool newError;

            if (error != null) {
                if (_errors == null) {
                    _errors = new ErrorRegistry(4);
                }

                // Setting the same text again in a slot changes nothing.
                newError = _errors.Error(slot) != error;
            }
            else {
                newError = _errors != null &&
                           (slot < 0
                               ? _errors.ErrorCount > 0
                               : _errors.Error(slot) != error);
            }

            if (newError) {
                bool hasErrors = _errors.ErrorCount > 0;

                _errors.SetError(error, slot);

                // Events fire only when HasErrors flips: changing slot 0 from one message to
                // another while it stays filled updates the registry without any event.
                if (hasErrors != _errors.ErrorCount > 0) {
                    Raise_RawValueChanged();

                    if (ErrorsChanged != null)
                        ErrorsChanged(this, rawValue_DataErrorsChangedEventArgs);

                    NotifyPropertyChanged("Error");
                    NotifyPropertyChanged("HasErrors");
                }
            }
        }
    }

    public class ValueModel : RawValueModel {
        private readonly Type _valueType;

        public virtual object Value
        {
            get
            {
                // For bool types, an empty text yields an empty string rather than null, and text
                // that StringToBoolConverter rejects yields null.
                if (ValueType == typeof(bool) || ValueType == typeof(bool?))
                {
                    if (RawValue == string.Empty)
                        return RawValue;

                    object convertedValue = StringToBoolConverter.Convert(RawValue, false);
                    if (convertedValue != DependencyProperty.UnsetValue)
                        return convertedValue;
                    return null;
                }
                // Any conversion failure is swallowed and reported as null.
                try { return System.ComponentModel.TypeDescriptor.GetConverter(_valueType).ConvertFrom(null, CultureInfo.InvariantCulture, RawValue); }
                catch (Exception) { return null; }
            }
        }

        public override Type ValueType { get { return _valueType; } }
        public override bool AllowEmptyValue { get; }

        public StringAreaSettings StringAreaSettings {
            get { return defaultStringSettingsArea; }
            set { 
                if (defaultStringSettingsArea != value) {
                    defaultStringSettingsArea = value;
                    NotifyPropertyChanged("StringAreaSettings");
                }
            }
        }
        /// <summary>
        /// Each ValueModel starts with its own settings instance.
        /// </summary>
        private StringAreaSettings defaultStringSettingsArea = new StringAreaSettings();

        /// <summary>
        /// The type and AllowEmptyValue are set before RawValue because assigning RawValue runs
        /// ValidateValue, which reads both; with no valueType, a null value throws here.
        /// Convert.ToString turns a null value into an empty string and formats other values with
        /// invariant culture, so 1.5 becomes "1.5".
        /// </summary>
        public ValueModel(object value, Type valueType = null, bool allowEmptyValue = false) {
            _valueType = valueType ?? value.GetType();
            AllowEmptyValue = allowEmptyValue;
            RawValue = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Checks the given model's text against this model's type and AllowEmptyValue. It always
        /// uses error slot 0 and clears that slot when the text converts.
        /// </summary>
        public override void ValidateValue(IRawValueModel value) {
            if (string.IsNullOrEmpty(value.RawValue)) {
                ValidateNullOrEmptyValue(value);
                return;
            }

            if (_valueType == typeof(bool) ||
                _valueType == typeof(bool?))
            {
                // Bool text must first be accepted by StringToBoolConverter, meaning the result is
                // not UnsetValue; text that passes still goes through the type converter below.
                if (StringToBoolConverter.Convert(value.RawValue, false) == DependencyProperty.UnsetValue)
                {
                    value.SetValueError(SharedLibrary.Properties.Localizable.StrInvalidFormat, 0);
                    return;
                }
            }

            try { System.ComponentModel.TypeDescriptor.GetConverter(ValueType).ConvertFrom(null, CultureInfo.InvariantCulture, value.RawValue); }

            catch (Exception ex)
            {
                // The standard numeric converters wrap parse failures, so the inner exception
                // gives the cause. For a byte, "300" gives OverflowException and the range
                // message, and "abc" gives FormatException and the format message; anything else
                // gets the generic message.
                Type innerType = ex.InnerException?.GetType();
                if (innerType == typeof(System.OverflowException))
                    value.SetValueError(SharedLibrary.Properties.Localizable.StrInvalidRange, 0);
                else if (innerType == typeof(System.FormatException))
                    value.SetValueError(SharedLibrary.Properties.Localizable.StrInvalidFormat, 0);
                else
                    value.SetValueError(SharedLibrary.Properties.Localizable.MsgInvalidValue, 0);

                return;
            }

            value.SetValueError(null, 0);

        }

        protected void ValidateNullOrEmptyValue(IRawValueModel value) {
            if (AllowEmptyValue)
                value.SetValueError(null, 0);
            else
                value.SetValueError(SharedLibrary.Properties.Localizable.StrCannotBeEmpty, 0);
        }
    }

    /// <summary>
    /// Width, height and AcceptsReturn settings with change notification. The defaults are 200 for
    /// min and max width, 150 for min and max height, and AcceptsReturn true, and each setter
    /// notifies only when the value actually changes.
    /// </summary>
    public class StringAreaSettings : NotifyPropertyChangedBase {
        private double _minWidth = 200;
        private double _maxWidth = 200;
        private double _minHeight = 150;
        private double _maxHeight = 150;
        private bool _acceptsReturn = true;

        public double MinWidth {
            get { return _minWidth; }
            set {
                if (_minWidth != value)
                {
                    _minWidth = value;
                    NotifyPropertyChanged("MinWidth");
                }
            }
        }

        public double MaxWidth {
            get { return _maxWidth; }
            set {
                if (_maxWidth != value)
                {
                    _maxWidth = value;
                    NotifyPropertyChanged("MaxWidth");
                }
            }
        }

        public double MinHeight {
            get { return _minHeight; }
            set {
                if (_minHeight != value)
                {
                    _minHeight = value;
                    NotifyPropertyChanged("MinHeight");
                }
            }
        }

        public double MaxHeight {
            get { return _maxHeight; }
            set {
                if (_maxHeight != value)
                {
                    _maxHeight = value;
                    NotifyPropertyChanged("MaxHeight");
                }
            }
        }

        public bool AcceptsReturn {
            get { return _acceptsReturn; }
            set {
                if (_acceptsReturn != value) {
                    _acceptsReturn = value;
                    NotifyPropertyChanged("AcceptsReturn");
                }
            }
        }
    }

    public class ValueModelParameter : ValueModel {

        #region Public Properties

        public object Parameter { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Uses the base defaults, so the type comes from value.GetType(), a null value throws and
        /// empty text is reported as an error.
        /// </summary>
        public ValueModelParameter(object value, object parameter) : base(value) {
            Parameter = parameter;
        }

        #endregion
    }
}
