using System;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Display type of a program variable, derived from its controller symbol type.
    /// </summary>
    public class ProgramWatchVariableEntry : NotifyPropertyChangedBase, IWatchVariableEntryType
    {
        private const string UnknownType = "Unknown";
        private Type _type;
        private string _variableType = "Unknown";

        public ProgramWatchVariableEntry(WatchVariableEntry entry)
        { }

        /// <summary>
        /// The actual type that this value represents. This value is determined from the VariableType
        /// </summary>
        public Type Type
        {
            get { return _type; }
            // Changing Type also raises VariableType so bindings keyed on either name refresh
            // together.
            private set
            {
                if (_type != value)
                {
                    _type = value;
                    base.NotifyPropertyChanged("Type");
                    base.NotifyPropertyChanged("VariableType");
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
        /// A value that is not a SymbolType_t sets VariableType to "Unknown" and leaves Type as it
        /// was, which is null until a valid type has been set.
        /// </summary>
        public void SetValueType(Object valueType)
        {
            SymbolType_t? symbolType = valueType as SymbolType_t?;
            if (symbolType == null)
                VariableType = UnknownType;
            else
            {
                switch (symbolType)
                {
                    case SymbolType_t.SCALAR:
                    case SymbolType_t.VECTOR:
                    case SymbolType_t.LABEL:
                    case SymbolType_t.INCLUDE:
                    case SymbolType_t.ARRAY:
                    // Default shares the float branch, so any symbol type not listed elsewhere
                    // shows as FLOAT backed by double.
                    default:
                        VariableType = "FLOAT";
                        Type = typeof(double);
                        break;
                    case SymbolType_t.STRING:
                        VariableType = "STRING";
                        Type = typeof(string);
                        break;
                    case SymbolType_t.INTEGER:
                    // ST_TASK is shown as an integer, stored as Int64.
                    case SymbolType_t.ST_TASK:
                        VariableType = "INTEGER";
                        Type = typeof(Int64);
                        break;
                    case SymbolType_t.BOOLEAN:
                    case SymbolType_t.BOOLEAN_ARRAY:
                        VariableType = "BOOLEAN";
                        Type = typeof(Boolean);
                        break;
                }
            }
        }
    }
}
