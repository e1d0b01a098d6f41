/*
 * Abstract encoder whose value is a count per motor revolution, derived from a nominator and a
 * denominator drive value, an encoder-resolution info field and an optional motor-revolutions
 * field. The outer class owns these inputs for monitoring and reading: ReadValue refreshes each
 * one from the drive before the base class reads the value. The nested EncoderCountsPerRevValue
 * computes the result on demand from the same inputs. It turns their change events into its own
 * RawValue, DisplayValue, State and IsValid notifications, so it never stores a result and can't
 * be written.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    public abstract class EncoderCountsPerRevBase : Encoder
    {
        #region Fields

        /// <summary>
        /// Its data link reads the nominator and denominator in ReadValue.
        /// </summary>
        private Module _module;

        private DriveValue _nominator;
        private DriveValue _denominator;

        /// <summary>
        /// Without motor revolutions this is used as a bit count; with them, it is divided by the
        /// revolutions (see EvaluateValueBase).
        /// </summary>
        private IInfoField _encoderResolution;
        /// <summary>
        /// Optional; null switches the calculation to the power-of-two formula.
        /// </summary>
        private IInfoField _motorRevolutions;

        #endregion

        #region Constructor

        protected EncoderCountsPerRevBase(
            Module module, 
            DriveValue nominator, 
            DriveValue denominator, 
            IInfoField encoderResolution, 
            IInfoField motorRevolutions,
            deviceParameter_t info,
            IValue value)
            : base(
                info,
                value,
                null)
        {
            _module = module;

            _nominator = nominator;
            _denominator = denominator;

            _encoderResolution = encoderResolution;
            _motorRevolutions = motorRevolutions;

        }
        #endregion
        #region Dispose Pattern
        /// <summary>
        /// Base disposal runs first; the references are dropped afterwards.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _module = null;
            _nominator = null;
            _denominator = null;
            _encoderResolution = null;
            _motorRevolutions = null;
        }
        #endregion

        #region Properties
        protected Module Module
        {
            get { return _module; }
        }
        #endregion

        #region Overrides of Encoder
        /// <summary>
        /// Adds the two drive values directly and lets the info fields add whatever they depend on;
        /// motor revolutions are added only when present.
        /// </summary>
        public override void AddToMonitorList(IList<DriveValue> list)
        {
            list.Add(_nominator);
            list.Add(_denominator);

            _encoderResolution.AddToMonitorList(list);

            if (_motorRevolutions != null)
            {
                _motorRevolutions.AddToMonitorList(list);
            }
        }

        /// <summary>
        /// Refreshes every input that is present, in a fixed order, so the base read sees current
        /// numbers; null inputs are skipped.
        /// </summary>
        public override string ReadValue(ICommunicationsContext context)
        {
            if (_nominator != null)
            {
                _module.DataLink.ReadObjectValue(_nominator, context);
            }

            if (_denominator != null)
            {
                _module.DataLink.ReadObjectValue(_denominator, context);
            }

            if (_encoderResolution != null)
            {
                _encoderResolution.ReadValue(context);
            }

            if (_motorRevolutions != null)
            {
                _motorRevolutions.ReadValue(context);
            }

            return base.ReadValue(context);
        }
        #endregion

        #region Inner Classes

        /// <summary>
        /// Read-only IValue computed from the inputs each time it is read.
        /// </summary>
        protected class EncoderCountsPerRevValue : NotifyPropertyChangedBase, IValue
        {
            #region Fields

            protected DriveValue _nominator;
            protected DriveValue _denominator;

            protected IInfoField _encoderResolution;
            protected IInfoField _motorRevolutions;

            protected bool _resolutionIsNumberOfBits = false;

            #endregion

            #region Constructor
            public EncoderCountsPerRevValue(
                DriveValue nominator, 
                DriveValue denominator, 
                IInfoField encoderResolution, 
                IInfoField motorRevolutions,
                deviceParameter_t info)
            {
                _nominator = nominator;
                _denominator = denominator;

                _encoderResolution = encoderResolution;
                _motorRevolutions = motorRevolutions;
                Info = info;

                // Subscribing to every input keeps this value's listeners in step; nominator,
                // denominator and encoder resolution must be non-null at this point.
                _nominator.Value.PropertyChanged += OnValuePropertyChanged;
                _denominator.Value.PropertyChanged += OnValuePropertyChanged;

                _encoderResolution.PropertyChanged += OnValuePropertyChanged;
                if (_motorRevolutions != null)
                {
                    _motorRevolutions.PropertyChanged += OnValuePropertyChanged;
                }
            }
            #endregion

            #region Dispose Pattern
            /// <summary>
            /// The null checks let Dispose run twice, because the second call finds every field
            /// already cleared.
            /// </summary>
            public virtual void Dispose()
            {
                if (_nominator != null)
                {
                    _nominator.Value.PropertyChanged -= OnValuePropertyChanged;
                }

                if (_denominator != null)
                {
                    _denominator.Value.PropertyChanged -= OnValuePropertyChanged;
                }

                if (_encoderResolution != null)
                {
                    _encoderResolution.PropertyChanged -= OnValuePropertyChanged;
                }

                if (_motorRevolutions != null)
                {
                    _motorRevolutions.PropertyChanged -= OnValuePropertyChanged;
                }

                _nominator = null;
                _denominator = null;
                _encoderResolution = null;
                _motorRevolutions = null;

                Info = null;

            }
            #endregion

            #region Event Handlers

            /// <summary>
            /// RawValue and DisplayValue are computed from every input, so each relevant input
            /// change re-raises both; State and IsValid changes are passed on as well.
            /// </summary>
            protected void OnValuePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "RawValue" || e.PropertyName == "Value")
                {
                    NotifyPropertyChanged("RawValue");
                    NotifyPropertyChanged("DisplayValue");
                }
                else if (e.PropertyName == "State")
                {
                    NotifyPropertyChanged("State");
                    NotifyPropertyChanged("RawValue");
                    NotifyPropertyChanged("DisplayValue");
                }
                else if (e.PropertyName == "IsValid")
                {
                    NotifyPropertyChanged("IsValid");
                    NotifyPropertyChanged("RawValue");
                    NotifyPropertyChanged("DisplayValue");
                }
            }
            #endregion

            #region Implementation of IDriveParamValueInfo

            /// <summary>
            /// Reported as ANYBIT whatever the inputs' types are.
            /// </summary>
            public paramDataType_t DataType
            {
                get
                {
                    return paramDataType_t.ANYBIT;
                }
            }

            /// <summary>
            /// Returns an empty string until every input has text, the value is synchronized and no
            /// divisor is zero. The &amp;&amp; chain short-circuits, so HasNonZeroDivisors parses
            /// numbers only after the text checks and the Sync check pass.
            /// </summary>
            protected virtual string EvaluateValue()
            {
                if (_encoderResolution != null
                    && !string.IsNullOrEmpty(_encoderResolution.Value)
                    && (_motorRevolutions == null || !string.IsNullOrEmpty(_motorRevolutions.Value))
                    && State == ValueState.Sync
                    && HasNonZeroDivisors)
                {
                    return EvaluateValueBase().ToString();
                }

                return string.Empty;

            }

            /// <summary>
            /// EvaluateValueBase divides by the nominator and the motor revolutions, so it is only
            /// called when this is true.
            /// </summary>
            protected bool HasNonZeroDivisors
            {
                // decimal.Parse throws on text that is not a number, so both values must be
                // numeric once they are synchronized.
                get
                {
                    return decimal.Parse(_nominator.Value.RawValue) != 0
                        && (_motorRevolutions == null || decimal.Parse(_motorRevolutions.Value) != 0);
                }
            }

            /// <summary>
            /// Uses two formulas. Without motor revolutions it is 2 to the power of the resolution,
            /// times denominator over nominator: resolution 17, denominator 1 and nominator 4 give
            /// 131072 × 0.25 = 32768. With motor revolutions it is resolution divided by
            /// revolutions, times denominator over nominator: 4096 / 2 × (3 / 1) = 6144. The cast
            /// to int drops any fraction toward zero.
            /// </summary>
            protected int EvaluateValueBase()
            {
                var result = 0;

                if (_motorRevolutions == null)
                {
                    result = (int)((decimal)(1 << int.Parse(_encoderResolution.Value)) * (decimal.Parse(_denominator.Value.RawValue)/decimal.Parse(_nominator.Value.RawValue)));
                }
                else
                {
                    result = (int)(decimal.Parse(_encoderResolution.Value) / decimal.Parse(_motorRevolutions.Value) * (decimal.Parse(_denominator.Value.RawValue) / decimal.Parse(_nominator.Value.RawValue)));
                }

                return result;
            }
            #endregion

            #region Implementation of IValue

            /// <summary>
            /// RawValue and DisplayValue return the same computed text; the setters throw because
            /// the value is derived.
            /// </summary>
            public string RawValue
            {
                get { return EvaluateValue(); }
                set { throw new NotSupportedException(); }
            }

            public string DisplayValue
            {
                get { return EvaluateValue(); }
                set { throw new NotSupportedException(); }
            }

            /// <summary>
            /// Valid when both drive values report valid and the info fields have text. The
            /// zero-divisor check is not part of it, so a valid value can still evaluate to empty.
            /// </summary>
            public virtual bool IsValid
            {
                get
                {
                    return _nominator != null
                        && _denominator != null
                        && _encoderResolution != null
                        && _nominator.Value.IsValid
                        && _denominator.Value.IsValid
                        && !string.IsNullOrEmpty(_encoderResolution.Value)
                        && (_motorRevolutions == null || !string.IsNullOrEmpty(_motorRevolutions.Value));
                }
            }

            /// <summary>
            /// Sync only when both drive values are synchronized and the info fields have text;
            /// every other case is Unknown.
            /// </summary>
            public virtual ValueState State
            {
                get
                {
                    if (_nominator != null
                        && _denominator != null
                        && _encoderResolution != null
                        && _nominator.Value.State == ValueState.Sync
                        && _denominator.Value.State == ValueState.Sync
                        && !string.IsNullOrEmpty(_encoderResolution.Value)
                        && (_motorRevolutions == null || !string.IsNullOrEmpty(_motorRevolutions.Value)))
                    {
                        return ValueState.Sync;
                    }

                    return ValueState.Unknown;
                }
                set { throw new NotSupportedException(); }
            }

            public string Units
            {
                get { return string.Empty; }
            }

            public IParameterValueFormatter Formatter
            {
                // Shared decimal formatter instance.
                get { return ParameterValueFormatter_ToDecimal.Instance; }
            }
            public deviceParameter_t Info { get; private set; }

            #endregion
        }

        #endregion
    }
}
