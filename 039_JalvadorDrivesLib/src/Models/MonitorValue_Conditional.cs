/*
 * Wraps a monitored value and substitutes another value's reading while that other value matches a
 * condition. When the conditional value is synchronized and its RawValue equals the condition
 * string exactly, RawValue returns the conditional raw text and DisplayValue formats it with the
 * aggregated value's formatter; otherwise both come from the aggregated value. Writes, State,
 * validity, units and the descriptor always go to the aggregated value, and change events from
 * both sources are re-raised under this object's property names.
 */
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;
using System.ComponentModel;

namespace Jalvador.DrivesLib.Models
{
    internal class MonitorValue_Conditional : NotifyPropertyChangedBase, IValue
    {
        private IValue _aggregatedValue;
        private IValue _conditionalValue;
        private string _condition;
        private IParameterValueFormatter _formatter;

        public MonitorValue_Conditional(IValue aggregatedValue, IValue conditionalValue, string condition)
        {
            _aggregatedValue = aggregatedValue;
            _conditionalValue = conditionalValue;
            _condition = condition;
            // The formatter is captured once, at construction.
            _formatter = _aggregatedValue.Formatter;

            _conditionalValue.PropertyChanged += OnConditionalValueChanged;
            _aggregatedValue.PropertyChanged += OnAggregatedValueChanged;
        }

        private void OnAggregatedValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RawValue" 
                || e.PropertyName == "DisplayValue" 
                || e.PropertyName == "IsValid" 
                || e.PropertyName == "State")
            {
                NotifyPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// The conditional value affects only RawValue and DisplayValue; a State change can switch
        /// the condition on or off, so both are re-raised.
        /// </summary>
        private void OnConditionalValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RawValue"
                || e.PropertyName == "DisplayValue")
            {
                NotifyPropertyChanged(e.PropertyName);
            }
            else if (e.PropertyName == "State")
            {
                NotifyPropertyChanged("RawValue");
                NotifyPropertyChanged("DisplayValue");
            }
        }
        #region Implementation of IDriveParamValueInfo

        public paramDataType_t DataType
        {
            get { return _aggregatedValue.DataType; }
        }

        /// <summary>
        /// Uses ordinal string equality: with condition "1", a conditional raw value of "1" matches
        /// but "01" does not.
        /// </summary>
        private bool IsConditionTrue
        {
            get
            {
                return _conditionalValue.State == ValueState.Sync 
                    && _conditionalValue.RawValue == _condition;
            }
        }

        #endregion

        #region Implementation of IValue

        public string RawValue
        {
            get { return IsConditionTrue ? _conditionalValue.RawValue : _aggregatedValue.RawValue; }
            // Writes bypass the condition and always go to the aggregated value.
            set { _aggregatedValue.RawValue = value; }
        }

        public string DisplayValue
        {
            get { return IsConditionTrue ? _formatter.FormatValue(_conditionalValue.RawValue) : _aggregatedValue.DisplayValue; }
            set { _aggregatedValue.DisplayValue = value; }
        }

        public bool IsValid
        {
            get { return _aggregatedValue.IsValid; }
        }

        public ValueState State
        {
            get { return _aggregatedValue.State; }
            set { _aggregatedValue.State = value; }
        }

        public string Units
        {
            get { return _aggregatedValue.Units; }
        }

        public IParameterValueFormatter Formatter
        {
            get { return _formatter; }
        }
        public deviceParameter_t Info
        {
            get { return _aggregatedValue.Info; }
        }
        #endregion
    }
}
