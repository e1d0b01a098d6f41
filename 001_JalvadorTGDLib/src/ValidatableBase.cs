/*
 * Base for validatable nodes: validation runs the node's own check, then recurses into the
 * IValidatable children found by WalkChildren, and stores the combined result in the IsValid
 * property, which raises change notifications.
 */
using System.Collections.Generic;
using Jalvador.BaseLib;

namespace Jalvador.TGDLib
{
    public abstract class ValidatableBase : NotifyPropertyChangedBase, IValidatable
    {
        public abstract IEnumerable<string> PrivateValidationErrors { get; }

        private bool _isValid;

        public virtual bool IsValid
        {
            get { return _isValid; }
            set
            {
                // Notifies only on a real change, so validating again with the same result raises
                // no PropertyChanged event.
                if (_isValid != value)
                {
                    _isValid = value;
                    NotifyPropertyChanged("IsValid");
                }
            }
        }

        public abstract bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location);

        public virtual bool ValidateAgainst(IValidatorContext validator, string contextControlName,
            SearchPath location = null, NodeValidationDelegate nvd = null)
        {
            return ValidateAgainst(this, validator, contextControlName, location, nvd);
        }

        /// <summary>
        /// Static so that IValidatable types which do not derive from this class can reuse the same
        /// recursive walk.
        /// </summary>
        public static bool ValidateAgainst(IValidatable This, IValidatorContext validator, string contextControlName,
            SearchPath location = null, NodeValidationDelegate nvd = null)
        {
            if (nvd != null)
                nvd(This, validator, contextControlName, location);

            bool thisValid = This.ValidateNodeData(validator, contextControlName, location);

            IPathNode thisNode = This as IPathNode;
            // Results are combined with &=, so one invalid child makes the parent invalid. The
            // walk still returns Continue, so every child is checked and has its IsValid set.
            thisNode?.WalkChildren((s, l) =>
            {
                var childValidatable = s as IValidatable;
                if (s is IValidatable)
                {
                    var name = contextControlName;
                    // A setter with an ExplicitTarget such as "Btn1" under control "Page1" is
                    // validated against "Btn1". A component's own name overrides either choice.
                    if (s is TGDData.Style.ISetter setter)
                        name = !string.IsNullOrEmpty(setter.ExplicitTarget) ? setter.ExplicitTarget : contextControlName;
                    if (s is IControlComponent component)
                        name = component.ComponentName;
                    thisValid &= childValidatable.ValidateAgainst(validator, name, l, nvd);
                }

                return TraverseResult.Continue;
            }, location);

            // Set after the children are walked, so it reflects the whole subtree.
            This.IsValid = thisValid;

            return thisValid;
        }
    }
}
