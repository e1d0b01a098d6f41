using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A variable of a type that cannot carry a binding (a structure or block) that is bound in
    /// the global, task or retain variables. Resolving it clears the binding.
    /// </summary>
    public class CI_NotSupportedTypeForBinding : CI_BindingIssueBase
    {
        public CI_NotSupportedTypeForBinding(IBindingTarget var, VariableBinding binding)
            : base(var, binding ?? var?.Binding, true)
        {
        }

        public override string Description
        {
            get { return _var == null ? string.Empty : string.Format("{0}: {1} ({2})", _var.VariablePath, Localizable.StrNotSupportedType, _var.VariableType); }
        }
    }
}
