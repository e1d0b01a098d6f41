/*
 * Keeps a numeric, enum or encoder-count setting as both user-edited text and a typed value, and
 * keeps the two in step while tracking whether the current input is valid. Text assigned to
 * ValueAsString is parsed by the derived SetValueFromString into the typed Value; assigning Value
 * writes its text form back through ValueAsString. Either path ends in RangeCheck, whose code goes
 * into ValidityState, which then produces the localized Error text through SetError. A subclass's
 * private _inValueFromString flag is set while parsing, so the Value setter does not write the
 * text back during that step. Property-change notifications and ReportModified tell bindings and
 * owners about each change.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.MathLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Holds the shared state (text, error, validity code, limit brackets, lock) and the order in
    /// which it changes; each derived class supplies the parse, range check, error text and clone.
    /// </summary>
    public abstract class ValueFieldBase : NotifyPropertyChangedBase, ICloneable, IValueField
    {
        /// <summary>
        /// Bracket characters for the range: '[' or '(' for the lower end and ']' or ')' for the
        /// upper end, where '[' and ']' include the limit and '\0' turns that side's check off.
        /// </summary>
        private char _minLimitType;
        private char _maxLimitType;
        private string _valueAsString;
        private string _error;
        /// <summary>
        /// Holds one of the vc_ codes below and starts at 0, which is vc_Ok.
        /// </summary>
        private Int32 _validityState;
        private string _featureSupportName;
        /// <summary>
        /// Text pinned by LockValue; while _isValueLocked is set, ValueAsString refuses any other
        /// text.
        /// </summary>
        private string _lockedValueAsString;
        private bool _isValueLocked;
        private bool _inValueFromString;

        /// <summary>
        /// Validity codes that RangeCheck and SetValueFromString return or set, and that
        /// SetErrorFromCode turns into messages.
        /// </summary>
        public const int vc_Ok = 0;
        public const int vc_Lower = 1;
        public const int vc_Upper = 2;
        public const int vc_Format = 3;
        public const int vc_NotSet = 4;
        public const int vc_Zero = 5;

        /// <summary>
        /// Derived classes turn a code into Error text, return the code for the current typed
        /// value, and parse text into Value.
        /// </summary>
        protected abstract void SetError(Int32 validity_code);
        protected abstract Int32 RangeCheck();
        protected abstract void SetValueFromString(String value);
        public abstract object Clone();

        /// <summary>
        /// Receives SetModified whenever a derived Value actually changes; when it is null, nobody
        /// is told.
        /// </summary>
        public IModifiable ReportModified { get; set; }

        public char LowerLimitType
        {
            get { return _minLimitType; }
        }
        public char UpperLimitType
        {
            get { return _maxLimitType; }
        }
        public Boolean IsSupported
        {
            // A field with no feature name counts as supported; otherwise the controller is asked
            // whether that feature is present.
            get { return String.IsNullOrEmpty(_featureSupportName) || MPSingletons.Controller.SupportsFeature(_featureSupportName); }
        }
        /// <summary>
        /// if set, FormatException will be thrown on error.
        /// </summary>
        /// <remarks>
        /// By default, this flag is off, allowing tweaking this value freely via UI.
        /// </remarks>
        public bool ThrowOnError { get; set; }


        /// <summary>
        /// Builds the Error message for a code, putting the limit value into the message, and picks
        /// the strict or inclusive wording from the bracket character.
        /// </summary>
        protected void SetErrorFromCode<T>(Int32 validity_code, char lowerLimitType, T lowerLimit, T upperLimit, char upperLimitType)
        {
            switch (validity_code)
            {
                case vc_Ok:
                    Error = String.Empty;
                    break;
                case vc_Lower:
                    // An open '(' lower bracket means the value had to be strictly greater, so
                    // with a lower limit of 0 the message asks for a number greater than 0; any
                    // other bracket uses the greater-or-equal text.
                    Error = String.Format(lowerLimitType == '(' ? Jalvador.SharedLibrary.Properties.Localizable.StrPleaseEnterANumberGreaterThan_0_ : Jalvador.SharedLibrary.Properties.Localizable.StrPleaseEnterANumberGEThan_0_,
                        lowerLimit);
                    break;
                case vc_Upper:
                    Error = String.Format(upperLimitType == ')' ? Jalvador.SharedLibrary.Properties.Localizable.StrPleaseEnterANumberLessThan_0_ : Jalvador.SharedLibrary.Properties.Localizable.StrPleaseEnterANumberLEThan_0_,
                        upperLimit);
                    break;
                case vc_Format:
                    Error = Jalvador.SharedLibrary.Properties.Localizable.StrNotANumber;
                    break;
                case vc_NotSet:
                    Error = Jalvador.SharedLibrary.Properties.Localizable.StrNotSet;
                    break;
                case vc_Zero:
                    // The zero message always puts in the literal "0", whatever the value type.
                    Error = String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrPleaseEnterAValueDifferentThan_0_, "0");
                    break;
                // Codes outside the six vc_ values get the generic unexpected-error text.
                default:
                    Error = Jalvador.SharedLibrary.Properties.Localizable.StrUnexpected;
                    break;
            }
        }

        /// <summary>
        /// SetError runs only when the code changes, so callers that need Error rebuilt for an
        /// unchanged code call SetError themselves, as ClearError and the derived Initialize
        /// methods do.
        /// </summary>
        protected Int32 ValidityState
        {
            get
            {
                return _validityState;
            }
            set
            {
                if (_validityState != value)
                {
                    _validityState = value;
                    SetError(_validityState);
                }
            }
        }

        public virtual bool HasError
        {
            // An error counts if either the code is not vc_Ok or an Error text is present, so a
            // message set directly also makes the field report an error.
            get { return _validityState != 0 || !String.IsNullOrEmpty(Error); }
        }

        public ValueFieldBase(char minLimitType, char maxLimitType, string featureSupportName = null)
        {
            Initialize(minLimitType, maxLimitType, featureSupportName);
        }
        /// <summary>
        /// Copies only the limit brackets and feature name; limits and value are left to the
        /// derived copy constructor and CopyValueFrom.
        /// </summary>
        public ValueFieldBase(ValueFieldBase other)
        {
            Initialize(other.LowerLimitType, other.UpperLimitType, other._featureSupportName);
        }

        protected void Initialize(char minLimitType, char maxLimitType, string featureSupportName)
        {
            _minLimitType = minLimitType;
            _maxLimitType = maxLimitType;
            _featureSupportName = featureSupportName;
        }

        /// <summary>
        /// Entry point for text from the UI: if the text changed it is stored, parsed into Value
        /// and validated, then ValueAsString change is raised.
        /// </summary>
        public string ValueAsString
        {
            get
            {
                return _valueAsString;
            }
            set
            {
                if (_valueAsString != value)
                {
                    // While locked, differing text is dropped, but the change notification still
                    // fires so a bound editor reads back and shows the locked text again.
                    if (_isValueLocked)
                    {
                        NotifyPropertyChanged("ValueAsString");
                        return;
                    }
                    _valueAsString = value;

                    if (!_inValueFromString)
                    {
                        // The parse may set Value, which re-runs RangeCheck and updates
                        // ValidityState and Error before the throw check below.
                        SetValueFromString(_valueAsString);
                        // Throws only after the new text has been stored, so the field keeps the
                        // bad text and its error state even when the exception propagates.
                        if (ThrowOnError && HasError)
                        {
                            throw new FormatException(Error);
                        }
                    }
                    NotifyPropertyChanged("ValueAsString");
                }
            }
        }

        /// <summary>
        /// Raises HasError together with Error because HasError depends on the error text.
        /// </summary>
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                if (_error != value)
                {
                    _error = value;
                    NotifyPropertyChanged("Error");
                    NotifyPropertyChanged("HasError");
                }
            }
        }
        public string FeatureSupportName { get { return _featureSupportName; } }

        /// <summary>
        /// Returns the previous lock state so a caller can restore it. Locking stores the text as
        /// both the current and the locked text and parses it so Value follows; unlocking only
        /// clears the locked text and keeps the current value.
        /// </summary>
        public bool LockValue(Boolean @lock, String value)
        {
            bool was_locked = _isValueLocked;
            _isValueLocked = @lock;
            if (@lock)
            {
                // Writes the backing field directly, bypassing the ValueAsString setter, which
                // would reject the text if the field were already locked.
                _valueAsString = _lockedValueAsString = value;
                SetValueFromString(_lockedValueAsString);
            }
            else
            {
                _lockedValueAsString = null;
            }
            // Raised in both cases so bindings refresh after the lock or unlock.
            NotifyPropertyChanged("ValueAsString");
            return was_locked;
        }

        /// <summary>
        /// Resets to vc_Ok and rebuilds Error explicitly, because the setter skips SetError when
        /// the state was already vc_Ok but an Error text was left over.
        /// </summary>
        public virtual void ClearError()
        {
            ValidityState = vc_Ok;
            SetError(ValidityState);
        }

        /// <summary>
        /// Re-runs the derived range check on the current value and stores the result, which
        /// updates Error if the code changed.
        /// </summary>
        public void RangeValidation()
        {
            ValidityState = RangeCheck();
        }
    }

    /// <summary>
    /// Double-valued field whose value starts as NaN, so it reports vc_NotSet until a value or
    /// parseable text arrives.
    /// </summary>
    public class ValueField_D : ValueFieldBase
    {
        private double _minValue;
        private double _maxValue;
        private double _value;
        private bool _inValueFromString;

        public double LowerLimit
        {
            get { return _minValue; }
        }
        public double UpperLimit
        {
            get { return _maxValue; }
        }

        /// <summary>
        /// Defaults to a range of 0 to double.MaxValue with no upper bracket, so only a lower bound
        /// is checked unless a caller passes maxLimitType.
        /// </summary>
        public ValueField_D(char minLimitType, double minValue = 0, double maxValue = double.MaxValue, char maxLimitType = default, string featureSupportName = null)
            : base(minLimitType, maxLimitType, featureSupportName)
        {
            // The base constructor has already stored the brackets and feature name, so they are
            // read back from the base properties and passed on.
            Initialize(LowerLimitType, minValue, maxValue, UpperLimitType, FeatureSupportName);
        }
        public ValueField_D(ValueField_D other)
            : base(other)
        {
            Initialize(other.LowerLimitType, other.LowerLimit, other.UpperLimit, other.UpperLimitType, other.FeatureSupportName);
        }

        protected void Initialize(char minLimitType, double minValue, double maxValue, char maxLimitType, string featureSupportName)
        {
            Initialize(minLimitType, maxLimitType, featureSupportName);
            _minValue = minValue;
            _maxValue = maxValue;
            // NaN marks "not set"; RangeCheck maps it to vc_NotSet.
            _value = Double.NaN;
            // The state starts at vc_Ok, so when RangeCheck also returns vc_Ok the setter does
            // nothing; the explicit SetError then turns the null Error into String.Empty.
            ValidityState = RangeCheck();
            SetError(ValidityState);
        }

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Because NaN never equals anything, assigning NaN always goes through this
                // branch, even when the value was already NaN.
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                    ReportModified?.SetModified();
                    // When the value comes from parsing text, the user's text is kept as typed
                    // instead of being replaced by the value's ToString form.
                    if (!_inValueFromString)
                    {
                        ValueAsString = _value.ToString();
                    }
                }
                // Runs even when the value did not change, so assigning a valid value clears an
                // earlier vc_Format or vc_NotSet left by bad text.
                ValidityState = RangeCheck();
            }
        }

        /// <summary>
        /// Returns the first failing code in this order: not set, then lower bound, then upper
        /// bound.
        /// </summary>
        protected override Int32 RangeCheck()
        {
            // check for NaN
            if (Double.IsNaN(_value))
            {
                return ValueFieldBase.vc_NotSet;
            }

            // check min&max
            if (_minValue >= _maxValue)
            {
                return ValueFieldBase.vc_Ok;
            }

            // check lower boundary
            if (LowerLimitType != '\0')
            {
                // With '[' and a minimum of 0, a value of 0 passes; with '(' the same value
                // returns vc_Lower.
                if ((LowerLimitType == '[' && _value < _minValue) ||
                    (LowerLimitType == '(' && _value <= _minValue))
                {
                    return ValueFieldBase.vc_Lower;
                }
            }

            // check upper boundary
            if (UpperLimitType != '\0')
            {
                // With ']' and a maximum of 10, 10 passes; with ')' the value 10 returns vc_Upper.
                if ((UpperLimitType == ']' && _value > _maxValue) ||
                    (UpperLimitType == ')' && _value >= _maxValue))
                {
                    return ValueFieldBase.vc_Upper;
                }
            }

            return ValueFieldBase.vc_Ok;
        }

        protected override void SetError(Int32 validity_code)
        {
            SetErrorFromCode(validity_code, LowerLimitType, LowerLimit, UpperLimit, UpperLimitType);
        }

        /// <summary>
        /// Empty or null text gives vc_NotSet and unparseable text gives vc_Format; in both cases
        /// Value keeps its previous number and only the validity code changes.
        /// </summary>
        protected override void SetValueFromString(string value)
        {
            try
            {
                if (String.IsNullOrEmpty(value))
                {
                    ValidityState = ValueFieldBase.vc_NotSet;
                    return;
                }

                double d;
                // Double.TryParse without a format provider parses with the current culture's
                // number format.
                if (!Double.TryParse(value, out d))
                {
                    ValidityState = ValueFieldBase.vc_Format;
                    return;
                }
                // Set just before assigning Value so the Value setter does not write the text back
                // over what the user typed.
                _inValueFromString = true;
                Value = d;
            }
            finally
            {
                // The finally block clears the flag even if a notification handler throws during
                // the assignment.
                _inValueFromString = false;
            }
        }

        /// <summary>
        /// Assigns the number first, which writes its ToString form as this field's text, then
        /// parses the other field's text, so a vc_Format or vc_NotSet state on the other field
        /// carries over while this field's text stays the formatted number.
        /// </summary>
        public void CopyValueFrom(ValueField_D other)
        {
            Value = other.Value;
            SetValueFromString(other.ValueAsString);
        }
        /// <summary>
        /// The copy constructor resets the value to NaN, so CopyValueFrom is what brings the value
        /// and validity across.
        /// </summary>
        public override object Clone()
        {
            ValueField_D copy = new ValueField_D(this);
            copy.CopyValueFrom(this);
            return copy;
        }
    }
    /// <summary>
    /// Single-precision version of ValueField_D, except that its Value setter can also throw.
    /// </summary>
    public class ValueField_F : ValueFieldBase
    {
        private float _minValue;
        private float _maxValue;
        private float _value;
        private bool _inValueFromString;

        public float LowerLimit
        {
            get { return _minValue; }
        }
        public float UpperLimit
        {
            get { return _maxValue; }
        }

        public ValueField_F(char minLimitType, float minValue, float maxValue, char maxLimitType, string featureSupportName = null)
            : base(minLimitType, maxLimitType, featureSupportName)
        {
            Initialize(LowerLimitType, minValue, maxValue, UpperLimitType, FeatureSupportName);
        }

        /// <summary>
        /// With no brackets, and limits spanning the whole float range, this field accepts every
        /// non-NaN value.
        /// </summary>
        public ValueField_F(string featureSupportName = null)
            : base('\0', '\0')
        {
            Initialize(LowerLimitType, Single.MinValue, Single.MaxValue, UpperLimitType, featureSupportName);
        }

        public ValueField_F(ValueField_F other)
            : base(other)
        {
            Initialize(other.LowerLimitType, other.LowerLimit, other.UpperLimit, other.UpperLimitType, other.FeatureSupportName);
        }

        protected void Initialize(char minLimitType, float minValue, float maxValue, char maxLimitType, string featureSupportName)
        {
            Initialize(minLimitType, maxLimitType, featureSupportName);
            _minValue = minValue;
            _maxValue = maxValue;
            _value = Single.NaN;
            ValidityState = RangeCheck();
            SetError(ValidityState);
        }

        public float Value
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
                    NotifyPropertyChanged("Value");
                    ReportModified?.SetModified();
                    if (!_inValueFromString)
                    {
                        ValueAsString = _value.ToString();
                    }
                }
                ValidityState = RangeCheck();

                // Unlike the other typed setters, this one also throws when ThrowOnError is set
                // and the assigned value fails validation; the value stays assigned.
                if (ThrowOnError && HasError)
                {
                    throw new FormatException(Error);
                }
            }
        }

        protected override Int32 RangeCheck()
        {
            // check for NaN
            if (Single.IsNaN(_value))
            {
                return ValueFieldBase.vc_NotSet;
            }

            // check min&max
            if (_minValue >= _maxValue)
            {
                return ValueFieldBase.vc_Ok;
            }

            // check lower boundary
            if (LowerLimitType != '\0')
            {
                if ((LowerLimitType == '[' && _value < _minValue) ||
                    (LowerLimitType == '(' && _value <= _minValue))
                {
                    return ValueFieldBase.vc_Lower;
                }
            }

            // check upper boundary
            if (UpperLimitType != '\0')
            {
                if ((UpperLimitType == ']' && _value > _maxValue) ||
                    (UpperLimitType == ')' && _value >= _maxValue))
                {
                    return ValueFieldBase.vc_Upper;
                }
            }

            return ValueFieldBase.vc_Ok;
        }

        protected override void SetError(Int32 validity_code)
        {
            SetErrorFromCode(validity_code, LowerLimitType, LowerLimit, UpperLimit, UpperLimitType);
        }

        protected override void SetValueFromString(string value)
        {
            try
            {
                if (String.IsNullOrEmpty(value))
                {
                    ValidityState = ValueFieldBase.vc_NotSet;
                    return;
                }

                float f;
                if (!Single.TryParse(value, out f))
                {
                    ValidityState = ValueFieldBase.vc_Format;
                    return;
                }
                _inValueFromString = true;
                Value = f;
            }
            finally
            {
                _inValueFromString = false;
            }
        }

        public void CopyValueFrom(ValueField_F other)
        {
            Value = other.Value;
            SetValueFromString(other.ValueAsString);
        }
        public override object Clone()
        {
            ValueField_F copy = new ValueField_F(this);
            copy.CopyValueFrom(this);
            return copy;
        }
    }
    /// <summary>
    /// Int32 field; there is no NaN, so the starting value is checked against the limits like any
    /// other number.
    /// </summary>
    public class ValueField_I : ValueFieldBase
    {
        private Int32 _minValue;
        private Int32 _maxValue;
        private Int32 _value;
        private bool _inValueFromString;

        public Int32 LowerLimit
        {
            get { return _minValue; }
        }
        public Int32 UpperLimit
        {
            get { return _maxValue; }
        }

        /// <summary>
        /// Defaults the starting value to Int32.MinValue; with a '[' lower bracket and a minimum of
        /// 0 it starts as vc_Lower.
        /// </summary>
        public ValueField_I(char minLimitType, Int32 minValue, Int32 maxValue, char maxLimitType, Int32 value = Int32.MinValue, string featureSupportName = null)
            : base(minLimitType, maxLimitType, featureSupportName)
        {
            Initialize(LowerLimitType, minValue, maxValue, UpperLimitType, value, FeatureSupportName);
        }
        public ValueField_I(ValueField_I other)
            : base(other)
        {
            // Unlike the other copy constructors, this one carries the value over directly, so the
            // copy is validated against the copied value at once.
            Initialize(LowerLimitType, other._minValue, other._maxValue, UpperLimitType, other.Value, FeatureSupportName);
        }

        private void Initialize(char lowerLimitType, Int32 minValue, Int32 maxValue, char upperLimitType, Int32 value, string featureSupportName)
        {
            Initialize(lowerLimitType, upperLimitType, featureSupportName);
            _minValue = minValue;
            _maxValue = maxValue;
            _value = value;
            ValidityState = RangeCheck();
            SetError(ValidityState);
        }

        public Int32 Value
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
                    NotifyPropertyChanged("Value");
                    ReportModified?.SetModified();
                    if (!_inValueFromString)
                    {
                        ValueAsString = _value.ToString();
                    }
                }
                ValidityState = RangeCheck();
            }
        }

        /// <summary>
        /// Has no not-set check, so a value of Int32.MinValue counts as a real number here.
        /// </summary>
        protected override Int32 RangeCheck()
        {
            // check min&max
            if (_minValue >= _maxValue)
            {
                return ValueFieldBase.vc_Ok;
            }

            // check lower boundary
            if (LowerLimitType != '\0')
            {
                if ((LowerLimitType == '[' && _value < _minValue) ||
                    (LowerLimitType == '(' && _value <= _minValue))
                {
                    return ValueFieldBase.vc_Lower;
                }
            }

            // check upper boundary
            if (UpperLimitType != '\0')
            {
                if ((UpperLimitType == ']' && _value > _maxValue) ||
                    (UpperLimitType == ')' && _value >= _maxValue))
                {
                    return ValueFieldBase.vc_Upper;
                }
            }

            return ValueFieldBase.vc_Ok;
        }

        protected override void SetError(Int32 validity_code)
        {
            SetErrorFromCode(validity_code, LowerLimitType, LowerLimit, UpperLimit, UpperLimitType);
        }

        protected override void SetValueFromString(string value)
        {
            try
            {
                if (String.IsNullOrEmpty(value))
                {
                    ValidityState = ValueFieldBase.vc_NotSet;
                    return;
                }

                Int32 i;
                if (!Int32.TryParse(value, out i))
                {
                    ValidityState = ValueFieldBase.vc_Format;
                    return;
                }
                _inValueFromString = true;
                Value = i;
            }
            finally
            {
                _inValueFromString = false;
            }
        }

        public void CopyValueFrom(ValueField_I other)
        {
            Value = other.Value;
            SetValueFromString(other.ValueAsString);
        }
        public override object Clone()
        {
            ValueField_I copy = new ValueField_I(this);
            copy.CopyValueFrom(this);
            return copy;
        }
    }
    /// <summary>
    /// Int64 field whose value starts at Int64.MinValue and is validated like any other number.
    /// </summary>
    public class ValueField_L : ValueFieldBase
    {
        private Int64 _minValue;
        private Int64 _maxValue;
        private Int64 _value;
        private bool _inValueFromString;

        public Int64 LowerLimit
        {
            get { return _minValue; }
        }
        public Int64 UpperLimit
        {
            get { return _maxValue; }
        }

        public ValueField_L(char minLimitType, Int64 minValue, Int64 maxValue, char maxLimitType, string featureSupportName = null)
            : base(minLimitType, maxLimitType, featureSupportName)
        {
            Initialize(LowerLimitType, minValue, maxValue, UpperLimitType, FeatureSupportName);
        }
        /// <summary>
        /// Passes the source's brackets and feature name directly to the base constructor, which
        /// has the same effect as the base copy constructor.
        /// </summary>
        public ValueField_L(ValueField_L other)
            : base(other.LowerLimitType, other.UpperLimitType, other.FeatureSupportName)
        {
            Initialize(LowerLimitType, other.LowerLimit, other.UpperLimit, UpperLimitType, FeatureSupportName);
        }

        private void Initialize(char minLimitType, Int64 minValue, Int64 maxValue, char maxLimitType, string featureSupportName)
        {
            Initialize(minLimitType, maxLimitType, featureSupportName);
            _minValue = minValue;
            _maxValue = maxValue;
            // Starting value; RangeCheck then judges it against the limits, so a lower bracket
            // above Int64.MinValue makes a new field start in vc_Lower.
            _value = Int64.MinValue;
            ValidityState = RangeCheck();
            SetError(ValidityState);
        }

        public Int64 Value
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
                    NotifyPropertyChanged("Value");
                    ReportModified?.SetModified();
                    if (!_inValueFromString)
                    {
                        ValueAsString = _value.ToString();
                    }
                }
                ValidityState = RangeCheck();
            }
        }

        protected override Int32 RangeCheck()
        {
            // check min&max
            if (_minValue >= _maxValue)
            {
                return ValueFieldBase.vc_Ok;
            }

            // check lower boundary
            if (LowerLimitType != '\0')
            {
                if ((LowerLimitType == '[' && _value < _minValue) ||
                    (LowerLimitType == '(' && _value <= _minValue))
                {
                    return ValueFieldBase.vc_Lower;
                }
            }

            // check upper boundary
            if (UpperLimitType != '\0')
            {
                if ((UpperLimitType == ']' && _value > _maxValue) ||
                    (UpperLimitType == ')' && _value >= _maxValue))
                {
                    return ValueFieldBase.vc_Upper;
                }
            }

            return ValueFieldBase.vc_Ok;
        }

        protected override void SetError(Int32 validity_code)
        {
            SetErrorFromCode(validity_code, LowerLimitType, LowerLimit, UpperLimit, UpperLimitType);
        }

        protected override void SetValueFromString(string value)
        {
            try
            {
                if (String.IsNullOrEmpty(value))
                {
                    ValidityState = ValueFieldBase.vc_NotSet;
                    return;
                }

                Int64 i;
                if (!Int64.TryParse(value, out i))
                {
                    ValidityState = ValueFieldBase.vc_Format;
                    return;
                }
                _inValueFromString = true;
                Value = i;
            }
            finally
            {
                _inValueFromString = false;
            }
        }

        public void CopyValueFrom(ValueField_L other)
        {
            Value = other.Value;
            SetValueFromString(other.ValueAsString);
        }
        public override object Clone()
        {
            ValueField_L copy = new ValueField_L(this);
            copy.CopyValueFrom(this);
            return copy;
        }
    }

    /// <summary>
    /// Adds a non-zero rule on top of the Int64 range check.
    /// </summary>
    public class ValueField_L_NonZero : ValueField_L
    {
        public ValueField_L_NonZero(char minLimitType, Int64 minValue, Int64 maxValue, char maxLimitType, string featureSupportName = null)
            : base(minLimitType, minValue, maxValue, maxLimitType, featureSupportName)
        {
        }
        public ValueField_L_NonZero(ValueField_L_NonZero other)
            : base(other)
        {
        }
        protected override int RangeCheck()
        {
            // Zero is rejected only when the range check passed, so an out-of-range value keeps
            // its lower or upper message. Range checking may be off because the minimum is not
            // below the maximum; zero is still rejected then.
            int vc = base.RangeCheck();
            if (vc == vc_Ok && Value == 0)
            {
                vc = vc_Zero;
            }
            return vc;
        }
    }

    /// <summary>
    /// Int32 version of the non-zero rule.
    /// </summary>
    public class ValueField_I_NonZero : ValueField_I
    {
        public ValueField_I_NonZero(char minLimitType, Int32 minValue, Int32 maxValue, char maxLimitType, Int32 value = Int32.MinValue, string featureSupportName = null)
            : base(minLimitType, minValue, maxValue, maxLimitType, value, featureSupportName)
        {
        }
        public ValueField_I_NonZero(ValueField_I_NonZero other)
            : base(other)
        {
        }
        protected override int RangeCheck()
        {
            // C# dispatches virtual calls from constructors, so this override already runs inside
            // ValueField_I's Initialize; a field created with value 0 starts as vc_Zero.
            int vc = base.RangeCheck();
            if (vc == vc_Ok && Value == 0)
            {
                vc = vc_Zero;
            }
            return vc;
        }
    }
    /// <summary>
    /// Double version of the non-zero rule; a new field is NaN, so it starts as vc_NotSet, not
    /// vc_Zero.
    /// </summary>
    public class ValueField_D_NonZero : ValueField_D
    {
        public ValueField_D_NonZero(char minLimitType, Double minValue, Double maxValue, char maxLimitType, string featureSupportName = null)
            : base(minLimitType, minValue, maxValue, maxLimitType, featureSupportName)
        {
        }
        public ValueField_D_NonZero(ValueField_D_NonZero other)
            : base(other)
        {
        }
        protected override int RangeCheck()
        {
            // For example, with limits [-5, 5] the value 0 passes the base check and is turned
            // into vc_Zero here.
            int vc = base.RangeCheck();
            if (vc == vc_Ok && Value == 0)
            {
                vc = vc_Zero;
            }
            return vc;
        }
    }
    /// <summary>
    /// Holds an enum value as text using its member name; there are no limits, so RangeCheck always
    /// returns vc_Ok.
    /// </summary>
    public class ValueField_Enum<T> : ValueFieldBase where T : struct
    {
        private T _value;
        private bool _inValueFromString;

        public ValueField_Enum(T value = default(T), string featureSupportName = null)
            : base('\0', '\0', featureSupportName)
        {
            Initialize(value, FeatureSupportName);
        }
        public ValueField_Enum(ValueField_Enum<T> other)
            : base(other)
        {
            Initialize(other.Value, FeatureSupportName);
        }

        private void Initialize(T value, string featureSupportName)
        {
            Initialize('\0', '\0', featureSupportName);
            _value = value;
            ValidityState = RangeCheck();
            SetError(ValidityState);
        }

        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Equals is used because == is not available on an unconstrained struct type
                // parameter.
                if (!_value.Equals(value))
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                    ReportModified?.SetModified();
                    if (!_inValueFromString)
                    {
                        // The old text is saved to detect when writing the new text changes
                        // nothing.
                        var strvalue_before = ValueAsString;
                        ValueAsString = _value.ToString();
                        // Same text means the base setter skipped parsing, so the parse is forced
                        // here to rebuild the validity state from the current text.
                        if (ValueAsString == strvalue_before)
                        {
                            SetValueFromString(ValueAsString);
                        }
                    }
                }
                // Always vc_Ok after an assignment, which clears an earlier vc_Format or
                // vc_NotSet.
                ValidityState = RangeCheck();
            }
        }

        protected override Int32 RangeCheck()
        {
            return ValueFieldBase.vc_Ok;
        }

        protected override void SetError(Int32 validity_code)
        {
            // The limits are placeholders; RangeCheck never returns vc_Lower or vc_Upper for
            // enums, so they are never shown.
            SetErrorFromCode(validity_code, LowerLimitType, default(T), default(T), UpperLimitType);
        }

        protected override void SetValueFromString(string value)
        {
            try
            {
                if (String.IsNullOrEmpty(value))
                {
                    ValidityState = ValueFieldBase.vc_NotSet;
                    return;
                }

                T t;
                // Accepts member names and numeric text; Enum.TryParse throws ArgumentException
                // when T is a struct that is not an enum.
                if (!Enum.TryParse(value, out t))
                {
                    ValidityState = ValueFieldBase.vc_Format;
                    return;
                }
                _inValueFromString = true;
                Value = t;
            }
            finally
            {
                _inValueFromString = false;
            }
        }

        public void CopyValueFrom(ValueField_Enum<T> other)
        {
            Value = other.Value;
            SetValueFromString(other.ValueAsString);
        }
        public override object Clone()
        {
            ValueField_Enum<T> copy = new ValueField_Enum<T>(this);
            copy.CopyValueFrom(this);
            return copy;
        }
    }

    #region ValueField_EncoderCountsPerRevolution

    /// <summary>
    /// Holds an encoder resolution as a base and an exponent parsed from text; it has no typed
    /// Value, and ToBAS writes it back out.
    /// </summary>
    public class ValueField_EncoderCountsPerRevolution : ValueFieldBase
    {
        private long _exp_base;
        private long _exp_pow;

        /// <summary>
        /// No RangeCheck runs here, so a new instance starts with vc_Ok and a null Error even
        /// though both numbers are 0.
        /// </summary>
        public ValueField_EncoderCountsPerRevolution()
            : base('\0', '\0')
        {
        }

        protected override void SetValueFromString(String value)
        {
            // Both out fields are overwritten whether or not parsing succeeds.
            bool ok = Parser_BAS.Parse_EcoderCountsPerRevolution(value, out _exp_base, out _exp_pow);
            if (!ok)
            {
                ValidityState = ValueFieldBase.vc_Format;
            }
            else if (_exp_base == 0 || _exp_pow == 0)
            {
                // A zero base or a zero exponent is rejected, matching RangeCheck.
                ValidityState = ValueFieldBase.vc_Zero;
            }
            else
            {
                ValidityState = ValueFieldBase.vc_Ok;
            }
            // Reports a change after every parse, valid or not.
            ReportModified?.SetModified();
        }

        protected override void SetError(Int32 validity_code)
        {
            // Reads the stored state instead of the argument; both hold the same code when this is
            // called from the ValidityState setter. A format failure gets a message describing the
            // expected number-or-power input.
            if (ValidityState == ValueFieldBase.vc_Format)
            {
                Error = Jalvador.SharedLibrary.Properties.Localizable.StrInvalidFormat_ANumberOrX_YExpected;
            }
            else
            {
                SetErrorFromCode(validity_code, '\0', 0, 0, '\0');
            }
        }

        /// <summary>
        /// Used only through RangeValidation, since SetValueFromString sets the state itself.
        /// </summary>
        protected override Int32 RangeCheck()
        {
            if (_exp_base == 0 || _exp_pow == 0)
            {
                return ValueFieldBase.vc_Zero;
            }
            return ValueFieldBase.vc_Ok;
        }

        /// <summary>
        /// Empty while the field has an error. An exponent above 1 gives a parenthesized power, for
        /// example a base of 2 and an exponent of 12 give "(2^12)"; otherwise only the base is
        /// written, for example "4096".
        /// </summary>
        public String ToBAS
        {
            get
            {
                if (HasError) return String.Empty;

                if (_exp_pow > 1)
                {
                    return String.Format("({0}^{1})", _exp_base, _exp_pow);
                }
                return _exp_base.ToString();
            }
        }

        /// <summary>
        /// Copies only the two numbers; the text, validity state and Error are not copied.
        /// </summary>
        public void CopyValuesFrom(ValueField_EncoderCountsPerRevolution other)
        {
            this._exp_base = other._exp_base;
            this._exp_pow = other._exp_pow;
        }

        public override object Clone()
        {
            // The copy is built with the parameterless constructor, so it carries no feature name
            // or text.
            ValueField_EncoderCountsPerRevolution copy = new ValueField_EncoderCountsPerRevolution();
            copy.CopyValuesFrom(this);
            return copy;
        }
    }

    #endregion
}

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Direction-invert parameter that treats any invalid input as 0 and writes only 0 or 1 to the
    /// BAS command.
    /// </summary>
    public class ParameterField_DirectionInvert : ParameterField
    {
        public ParameterField_DirectionInvert()
            : base("AXIS_MODE.16", '\0', 0, 0, '\0')
        {
            // Starts at 0, so a fresh parameter writes "= 0".
            Value = 0;
        }

        protected override void SetValueFromString(String value)
        {
            // If the base parse leaves any non-zero validity code, such as for empty or malformed
            // text, the text "0" is parsed in its place.
            base.SetValueFromString(value);
            if (ValidityState != 0)
            {
                base.SetValueFromString("0");
            }
        }
        /// <summary>
        /// Writes "Name = 1" for any valid non-zero value, for example 5, and "Name = 0" when the
        /// value is 0 or the field has an error, followed by a line break.
        /// </summary>
        public override void AddBASCommand(System.Text.StringBuilder output)
        {
            output.AppendFormat("{0} = {1}", Name, (HasError || Value == 0) ? "0" : "1");
            output.AppendLine();
        }
    }
}
