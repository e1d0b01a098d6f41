/*
 * Value type for imported entries that match no drive parameter. It stores any text as both raw
 * and display value and always reports valid, default and Sync. Its data type is unknown and its
 * Info is null. Its formatter passes text through unchanged. None of its setters raise
 * PropertyChanged.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using SharedLibrary;
    using SharedLibrary.XSD;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    class ParameterValue_Unknown :  IParameterValue
    {     
        #region IParameterValue Members

        public string DisplayDefaultValue
        {
            get { return String.Empty; }
        }

        public string RawDefaultValue
        {
            get { return String.Empty; }
        }
        
        public string DisplayValueRange
        {
            get { return String.Empty; }
        }

        public paramDataType_t DataType
        {
            get { return (paramDataType_t)paramDataType_t.unknown; }
        }
        public string RawValue{get;set;}
        /// <summary>
        /// Display and raw value share one property, so setting either changes both.
        /// </summary>
        public string DisplayValue
        {
            get { return RawValue; }
            set { RawValue = value; }
        }


        public bool IsValid
        {
            get { return true; }
        }

        public ValueState State
        {
            get
            {
                return ValueState.Sync;
            }
            // Writes to State are ignored; reads always return Sync.
            set
            {

            }
        }

        public string Units
        {
            get;
            set;
        }

        public bool IsValueDefault
        {
            get { return true; }
        }

        public deviceParameter_t Info
        {
            get { return null; }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// A memberwise copy: RawValue and Units are copied, while the Formatter instance and event
        /// subscribers are shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public IParameterValueFormatter Formatter
        {
            get;
        } = new ParameterUnkonownValue_Formater();
    }

    class ParameterUnkonownValue_Formater : IParameterValueFormatter
    {
        public string FormatValue(string driveValue)
        {
            return driveValue;
        }

        public string ParseValue(string displayValue)
        {
            return displayValue;
        }

        public int MaximumSymbols
        {
            get;
        }
    }
}
