/*
 * Compatibility issue reporting that a variable's binding address collides with another binding;
 * the base class receives the variable and binding, and this class adds an optional other variable
 * used in the text.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Describes binding duplication
    /// </summary>
    public class CI_BindingDuplication : CI_BindingIssueBase
    {
        readonly IBindingTarget _other;

        public CI_BindingDuplication(IBindingTarget var, VariableBinding binding, IBindingTarget other)
            : base(var, binding, true)
        {
            _other = other;
        }

        public override string Description
        {
            get
            {
                // With all three present, the text names both variables and the address; without
                // the other variable only the address is given; otherwise the text is empty.
                if(_var != null && _binding != null && _other != null)
                {
                    return string.Format(Localizable.StrVariable_0_BoundTo_1_HasTheSameAddressAsVariable_2_, _var.VariablePath, _binding.Factory.InlineText(_binding, _var.VariableType), _other.VariablePath);
                }
                else if(_var != null && _binding != null)
                {
                    return string.Format(Localizable.StrAddress_0_IsAlreadyUsed_, _binding.ToGlobalData());
                }
                return string.Empty;
            }
        }
    }
}
