using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Shared memory bindings share one similar property - Size. All shared memory structures
    /// must have size specified.
    /// </summary>
    public abstract class SMBindingBase : VariableBinding
    {
        /// <summary>
        /// The target class decides the text prefix, such as VR or TABLE, and whether the binding
        /// is treated as global when shown.
        /// </summary>
        private readonly BindingClass _target;
        protected SMBindingBase(VariableBindingFactory factory, BindingClass target) : base(factory)
        {
            _target = target;
        }
        /// <summary>
        /// Loads the binding from given variable. Global variables can't have bindings.
        /// Some variables can't have bindings at all.
        /// </summary>
        /// <param name="var">The variable to load binding from.</param>
        public override void LoadFrom(IBindingTarget var)
        {
            // var is dereferenced here before the null test on the next line, so a null var throws
            // at this point.
            if (var.IsGlobal)
            {
                return;
            }
            // If the project is null, or it has no manager for this binding type, nothing is
            // allocated.
            var binder = ((var != null) && (var.Manager.Project != null)) ? var.Manager.Project.GetBindingManager(VariableBindingType) : null;
            binder?.AllocateBinding(var);
        }
        /// <summary>
        /// Loads the binding from given profile.
        /// </summary>
        /// <param name="profile">The embedded profile.</param>
        public override void LoadFrom(string profile)
        {
            base.LoadFrom(profile);
        }

        public override string ToGlobalData()
        {
            // An incomplete binding shows the localized not-set text in place of an index.
            return string.Format("{0}({1})", _target.ToString().ToUpperInvariant(), IsComplete ? Index.ToString() : Localizable.StrNotSet);
        }
        /// <summary>
        /// Return the human readable binding.
        /// </summary>
        /// <returns>Human readable binding.</returns>
        public override string ToString()
        {
            // Non-global auto bindings show "Auto" and append the index in parentheses only once
            // an index of zero or more has been given.
            if (IsAuto && _target != BindingClass.Global)
            {
                string text = "Auto";
                if (Index >= 0)
                {
                    text += string.Format("({0})", Index);
                }
                return text;
            }
            else if (_target == BindingClass.Global)
            {
                // A global binding whose index is -1 is shown by its class name alone, for example
                // "GLOBAL".
                if ( Index >= 0)
                {
                    return _target.ToString().ToUpperInvariant() + "(" + Index.ToString() + ")";
                }
                else
                {
                    return _target.ToString().ToUpperInvariant();
                }

            }
            else
            {
                return string.Format("{0}({1})", _target.ToString().ToUpperInvariant(), IsComplete ? Index.ToString() : Localizable.StrNotSet);
            }
        }
        /// <summary>
        /// Returns the human readable binding.
        /// </summary>
        /// <param name="localized">True - localized, false - global memory value.</param>
        /// <returns>Human readable binding.</returns>
        public override string ToString(bool localized)
        {
            // The localized flag is ignored and the global data form is always returned.
            return ToGlobalData();
        }
        /// <summary>
        /// Apply given binding to given variable and repllaces other variables bindings if any is loaded.
        /// </summary>
        /// <param name="var">The variable to be bounded to this element.</param>
        /// <returns>The binding that was replaced when this binding is loaded to variable.</returns>
        public override VariableBinding ApplyTo(IBindingTarget var)
        {
            // The old binding is cleared before the profile is applied, so the variable never
            // holds both. The cleared binding is returned to the caller.
            var oldBind = var.ClearBinding(true);
            var.ApplyProfile(this, ProfileName, null, true);
            return oldBind;
        }
    }
}
