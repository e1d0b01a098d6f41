/*
 * Wraps one recipe value string and raises a Value change notice only when an assignment differs
 * from the current string.
 */
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class RecipeValue: Jalvador.BaseLib.NotifyPropertyChangedBase
    {
        public RecipeValue()
        { }

        public RecipeValue(string value)
        {
            _value = value;
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Strings compare by content, so assigning equal text raises nothing.
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        private string _value;
    }

}
