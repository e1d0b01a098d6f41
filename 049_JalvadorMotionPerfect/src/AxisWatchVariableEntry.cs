/*
 * Maps an axis parameter display format to a display type name and a .NET type for a
 * watch-variable entry, raising property-change notifications so bound views refresh. SetValueType
 * is the only path that changes either value; until it runs, Type is null and VariableType is
 * "Unknown".
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    public class AxisWatchVariableEntry : NotifyPropertyChangedBase, IWatchVariableEntryType
    {
        private const string UnknownType = "Unknown";
        private Type _type;
        private string _variableType = "Unknown";

        /// <summary>
        /// The entry argument is not read; both properties keep their field defaults.
        /// </summary>
        public AxisWatchVariableEntry(WatchVariableEntry entry)
        { }

        /// <summary>
        /// The actual type that this value represents. This value is determined from the VariableType
        /// </summary>
        public Type Type
        {
            get { return _type; }
            // Raises "Type" only when the value changes, so repeating a call with the same format
            // sends no notification.
            private set 
            {
                if (_type != value)
                {
                    _type = value;
                    base.NotifyPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// This is the type that the value represents for display of how to format it.
        /// The types are controller dependant and do not reflect the data type on the controller and is 
        /// used for displaying purposes only
        /// </summary>
        public string VariableType
        {
            get { return _variableType; }
            private set 
            {
                if (_variableType != value)
                {
                    _variableType = value;
                    base.NotifyPropertyChanged("VariableType");
                }
            }
        }

        /// <summary>
        /// Accepts any object, but only a boxed AxisParametersLayout.DisplayAs is recognised.
        /// </summary>
        public void SetValueType(object valueType)
        {
            VariableType = (valueType as AxisParametersLayout.DisplayAs?)?.ToString() ?? UnknownType;

            // The as-cast yields null for null or any other type, and null falls to default,
            // giving FLOAT with double. Every branch sets VariableType again, so it always ends as
            // FLOAT, INTEGER, STRING or BOOLEAN. Example: Hex gives INTEGER with uint, so the
            // value is held unsigned.
            switch (valueType as AxisParametersLayout.DisplayAs?)
            {
                case AxisParametersLayout.DisplayAs.None:
                    VariableType = "FLOAT";
                    this.Type = typeof(double);
                    break;

                case AxisParametersLayout.DisplayAs.Int32:
                    VariableType = "INTEGER";
                    this.Type = typeof(int);
                    break;

                case AxisParametersLayout.DisplayAs.Hex:
                    VariableType = "INTEGER";
                    this.Type = typeof(uint);
                    break;

                case AxisParametersLayout.DisplayAs.Int64:
                    VariableType = "INTEGER";
                    this.Type = typeof(long);
                    break;

                case AxisParametersLayout.DisplayAs.UInt64:
                    VariableType = "INTEGER";
                    this.Type = typeof(ulong);
                    break;

                // Binary is held as a string, so the bit pattern is kept as text rather than a
                // number.
                case AxisParametersLayout.DisplayAs.Binary:
                    VariableType = "STRING";
                    this.Type = typeof(string);
                    break;

                case AxisParametersLayout.DisplayAs.Bit:
                    VariableType = "BOOLEAN";
                    this.Type = typeof(bool);
                    break;

                default:
                    VariableType = "FLOAT";
                    this.Type = typeof(double);
                    break;
            }
        }
    }
}
