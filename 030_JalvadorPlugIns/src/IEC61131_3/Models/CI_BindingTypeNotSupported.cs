using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A binding of a kind that the controller does not support; the description says why.
    /// Resolving it clears the binding.
    /// </summary>
    public class CI_BindingTypeNotSupported : CI_BindingIssueBase
    {
        private readonly string _description;

        public CI_BindingTypeNotSupported(IBindingTarget var, VariableBinding binding, bool canBeOmitted, string description)
            : base(var, binding, canBeOmitted)
        {
            _description = description;
        }

        public override string Description
        {
            get { return _var != null ? string.Format("{0}: {1}", _var.VariablePath, _description) : _description; }
        }

        public override string ResolveAction
        {
            get { return Localizable.CI_UnknownBindingType_Action; }
        }
    }
}
