/*
 * Compatibility issue for a variable bound to more than one address; it keeps the variable's
 * current binding and compares its text with that of another binding, and resolving it reapplies
 * the current binding so that only this binding remains.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Describes multiple binding issue.
    /// </summary>
    public class CI_MultipleBindings : CI_BindingIssueBase
    {
        string _this;
        string _other;
        VariableBinding _newBinding;

        public CI_MultipleBindings(IBindingTarget var, VariableBinding binding, IECContainer container)
            : base(var, binding, true)
        {
            // Both texts are rendered with the variable's own type; the constructor reads
            // _var.Binding, so the variable and its current binding must not be null here.
            _this                   = _var.Binding.Factory.InlineText(_var.Binding, _var.VariableType);
            _other                  = binding.Factory.InlineText(binding, _var.VariableType);
            _newBinding             = _var.Binding;
        }

        public override string Description
        {
            get
            {
                if(_var != null)
                {
                    // Equal texts, e.g. both rendering the same address, give the single-address
                    // message.
                    if (_this != _other)
                        return string.Format(Localizable.StrVariable_0_HasMultipleBindingsToAddress_1_AndAddress_2_, _var.VariablePath, _this, _other);
                    else
                        return string.Format(Localizable.StrVariable_0_HasMultipleBindingsToAddress_1_, _var.VariablePath, _this);
                }
                return string.Empty;
            }
        }

        public override void Resolve()
        {
            if (_var != null)
                _newBinding.ApplyTo(_var);
        }

        public override string ResolveAction
        {
            get { return string.Format(Localizable.StrOnlyTheBindingToAddress_0_WillBePreserved_, this._this); }
        }
    }
}
