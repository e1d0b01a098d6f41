using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// An I/O binding in a mode the controller does not offer for the variable. Resolving it
    /// clears the binding.
    /// </summary>
    public class CI_NotSupportedIOMode : CI_BindingIssueBase
    {
        public CI_NotSupportedIOMode(IBindingTarget var, VariableBindingIO io)
            : base(var, io, true)
        {
        }

        public override string Description
        {
            get
            {
                VariableBindingIO io = _binding as VariableBindingIO;
                return _var == null ? string.Empty : string.Format(Localizable.CI_NotSupportedIOMode_Description, _var.VariablePath, io?.Mode?.ModeName);
            }
        }

        public override string ResolveAction
        {
            get { return Localizable.CI_NotSupportedIOMode_Action; }
        }
    }
}
