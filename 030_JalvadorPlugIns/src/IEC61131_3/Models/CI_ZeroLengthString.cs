/*
 * Reports a string variable declared with zero length. Resolving it sets the variable's string
 * length to 255, which is given as text.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class CI_ZeroLengthString : CI_BindingIssueBase
    {
        /// <summary>
        /// This constructor takes the binding from the variable itself.
        /// </summary>
        public CI_ZeroLengthString(IBindingTarget var) : this(var, var.Binding)
        {
        }

        public CI_ZeroLengthString(IBindingTarget var, VariableBinding binding) : base(var, binding, true)
        {
        }
        
        public override void Resolve()
        {
            // Without a variable there is nothing to change.
            if (_var != null)
                _var.StringLength = "255";
        }

        public override string Description => string.Format(Localizable.StrVariable_0_IsAStringVariableWithZeroLength, _var.VariablePath);

        public override string ResolveAction => Localizable.StrStringLengthWillBeSetTo255;
    }
}
