/*
 * Holds a modifier as a fixed name plus a free-form value. It renders the pair as Name(Value) and
 * raises a change notification when Value changes.
 */
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.MC_CONFIG
{
    public class MCConfigModifierBase : BaseLib.NotifyPropertyChangedBase, IMCConfigModifier
    {
        #region Private fields - Public Constants - Ctor

        private readonly string _name = string.Empty;
        private string _value;

        public MCConfigModifierBase(string name, string value)
        {
            this._name = name;
            this._value = value;
        }

        public MCConfigModifierBase(string name)
            : this(name, string.Empty)
        {
        }
        #endregion

        #region Impl default IMCConfigModifier

        public string Name { get { return this._name; } }
        public string Value
        {
            get { return this._value; }
            set
            {
                if (this._value != value)
                {
                    this._value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public IMCConfigModifier Clone()
        {
            return new MCConfigModifierBase(this.Name) { Value = this.Value };
        }

        #endregion

        public override string ToString()
        {
            // Produces the form that MCConfigParameterBase.ParseModifier splits back into name and
            // value; for example, name Unit and value mm give Unit(mm).
            return string.Format("{0}({1})", this.Name, this.Value);
        }
    }
}
