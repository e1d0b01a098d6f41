using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// An I/O binding whose index is in the controller's range but names no line of a direction
    /// the mode needs. Resolving it clears the binding.
    /// </summary>
    public class CI_IOPointNotFound : CI_BindingIssueBase
    {
        public CI_IOPointNotFound(IBindingTarget var, VariableBindingIO io)
            : base(var, io, true)
        {
        }

        public override string Description
        {
            get
            {
                VariableBindingIO io = _binding as VariableBindingIO;
                return _var == null || io == null ? string.Empty : string.Format(Localizable.CI_IOPointNotFound_Description, _var.VariablePath, io.Index, io.Mode?.ModeName);
            }
        }

        public override string ResolveAction
        {
            get { return Localizable.CI_IOPointNotFound_Action; }
        }
    }
}
