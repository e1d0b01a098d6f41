/*
 * A named modifier with a string value that notifies listeners when the value changes. ToString
 * renders it as "Name(Value)", for example name "X" with value "5" gives "X(5)".
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    /// <summary>
    /// Generic modifier implementation
    /// </summary>
    public class MCConfigModifierBase
        :
        NotifyPropertyChangedBase,
        IMCConfigModifier
    {
        #region Data

        readonly string _name;
        string _value;

        #endregion

        #region Constructor(s)

        public MCConfigModifierBase(string name, string value)
            : base()
        {
            _name = name;
            _value = value;
        }

        public MCConfigModifierBase(string name)
            : this(name, string.Empty)
        {
        }

        #endregion

        #region IMCConfigModifier implementation

        public string Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // String equality is ordinal, so a change in letter case counts as a change and
                // raises notification.
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public IMCConfigModifier Clone()
        {
            // The clone starts with an empty value, and the initializer then assigns the copied
            // value through the setter.
            return new MCConfigModifierBase(this.Name)
            {
                Value = this.Value
            };
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0}({1})", Name, Value);
        }
    }
}
