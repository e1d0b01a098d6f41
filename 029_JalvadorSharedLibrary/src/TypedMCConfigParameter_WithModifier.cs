/*
 * Base class for a typed parameter whose modifier name carries an index. Changing the index
 * renames the modifier and, once initialized, reapplies the current value.
 */
namespace Jalvador.SharedLibrary
{
    public abstract class TypedMCConfigParameter_WithModifier<T> : TypedMCConfigParameter<T>
    {
        private int _modifierIndex;

        public int Modifier
        {
            get { return _modifierIndex; }
            set
            {
                if (_modifierIndex != value)
                {
                    _modifierIndex = value;
                    NotifyPropertyChanged("Modifier");

                    // A negative modifier is stored but triggers no apply. The value is pushed
                    // again only for indices of zero or more, and only after initialization.
                    if (_modifierIndex >= 0 &&
                        IsInitialized)
                    {
                        ForceApplyValue(Value);
                    }
                }
            }
        }

        protected override string MODIFIER_NAME
        {
            // For example, a base modifier name "M" with Modifier 3 gives "M(3)".
            get { return string.Format("{0}({1})", base.MODIFIER_NAME, Modifier); }
        }

        public TypedMCConfigParameter_WithModifier(string parameterName, string modifierName, int modifier, T fallbackValue, ParameterValuesProvider parameters, bool isEnumerated)
            : base(parameterName, modifierName, fallbackValue, parameters, isEnumerated)
        {
            // Assigned to the field directly, so construction raises no notification and applies
            // no value.
            _modifierIndex = modifier;
        }
    }
}
