using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Base of the issues found in the binding of one variable. Unless a subclass says otherwise,
    /// resolving an issue clears the variable's binding, and its build entry points at the
    /// variable.
    /// </summary>
    public abstract class CI_BindingIssueBase : CompatibilityIssue
    {
        protected readonly IBindingTarget _var;
        protected readonly VariableBinding _binding;
        private readonly bool _canBeOmitted;

        protected CI_BindingIssueBase(IBindingTarget var, VariableBinding binding, bool canBeOmitted)
        {
            _var = var;
            _binding = binding;
            _canBeOmitted = canBeOmitted;
        }

        public override bool CanBeOmitted
        {
            get { return _canBeOmitted; }
        }

        public override void Resolve()
        {
            if (_var != null)
                _var.ClearBinding(true);
        }

        public override string ResolveAction
        {
            get { return Localizable.StrClearBinding; }
        }

        /// <summary>
        /// An error on the variable, in the group that holds it.
        /// </summary>
        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            BuildEntry entry = new BuildEntry(CompileCheckEntryType.Error, Description,
                                              _var != null ? _var.GroupName : project.DisplayName, -1, -1, -1, project);
            entry.ElementTarget = CodeElement.Target.Variable;
            if (_var != null)
                entry.VariableName = _var.DisplayName;
            return entry;
        }
    }
}
