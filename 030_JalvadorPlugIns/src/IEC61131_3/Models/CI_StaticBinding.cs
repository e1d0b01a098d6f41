using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A binding on a member of a structure, union or function block: those are laid out with
    /// their parent, so a binding of their own is refused. Resolving it clears the binding.
    /// </summary>
    public class CI_StaticBinding : CI_BindingIssueBase
    {
        private readonly IECObjectGroup _group;

        public CI_StaticBinding(IBindingTarget var)
            : this(var, var?.Binding, null)
        {
        }

        public CI_StaticBinding(IBindingTarget var, VariableBinding binding, IECObjectGroup group)
            : base(var, binding, true)
        {
            _group = group;
        }

        public override string Description
        {
            get
            {
                if (_var == null)
                    return string.Empty;
                return string.Format(Localizable.CI_StaticBinding_Description_Format, _var.VariablePath,
                                     _group != null ? _group.DisplayName : _var.GroupName);
            }
        }

        public override string ResolveAction
        {
            get { return Localizable.CI_StaticBinding_Action; }
        }
    }
}
