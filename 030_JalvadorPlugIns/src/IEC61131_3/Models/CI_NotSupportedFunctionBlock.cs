using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A variable whose type is a function block or structure that the controller does not
    /// support. Resolving it removes the variable.
    /// </summary>
    public class CI_NotSupportedFunctionBlock : CompatibilityIssue
    {
        private readonly IECObjectVariable _variable;

        public CI_NotSupportedFunctionBlock(IECObjectVariable variable)
        {
            _variable = variable;
        }

        public override bool CanBeOmitted
        {
            get { return true; }
        }

        public override string Description
        {
            get { return string.Format(Localizable.CI_NotSupportedFunctionBlock_Description, _variable.VariablePath, _variable.VariableType); }
        }

        public override string ResolveAction
        {
            get { return Localizable.CI_NotSupportedFunctionBlock_Action; }
        }

        public override void Resolve()
        {
            _variable.RemoveFromProject();
        }

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            return new BuildEntry(CompileCheckEntryType.Error, Description, _variable.Group.DisplayNameForUI, -1, -1, -1, project)
            {
                ElementTarget = CodeElement.Target.Variable,
                VariableName = _variable.DisplayName,
            };
        }
    }
}
