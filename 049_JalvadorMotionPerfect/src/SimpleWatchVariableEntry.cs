using System;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Entry whose value is always treated as a floating-point number.
    /// </summary>
    public class SimpleWatchVariableEntry : NotifyPropertyChangedBase, IWatchVariableEntryType
    {
        private const string UnknownType = "Unknown";
        /// <summary>
        /// Type is fixed to double and has no setter, so SetValueType never changes it.
        /// </summary>
        private Type _type = typeof(double);
        private string _variableType = "Unknown";

        public SimpleWatchVariableEntry(WatchVariableEntry entry)
        { 
        }

        /// <summary>
        /// The actual type that this value represents. This value is determined from the VariableType
        /// </summary>
        public Type Type
        {
            get { return _type; }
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
        /// The argument is ignored; every call yields "FLOAT".
        /// </summary>
        public void SetValueType(Object valueType)
        {
            VariableType = "FLOAT";
        }
    }
}
