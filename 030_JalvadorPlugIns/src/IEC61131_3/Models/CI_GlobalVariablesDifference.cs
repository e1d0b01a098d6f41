using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The global variables of an IEC project differ from the global data of its motion project;
    /// resolving merges the two.
    /// </summary>
    public class CI_GlobalVariablesDifference : CompatibilityIssue
    {
        private readonly IECContainer _project;
        private readonly ProjectCheckGlobalVariables _check;

        public CI_GlobalVariablesDifference(IECContainer project, ProjectCheckGlobalVariables check)
        {
            _project = project;
            _check = check;
        }

        public ProjectCheckGlobalVariables Check
        {
            get { return _check; }
        }

        public override bool CanBeOmitted
        {
            get { return true; }
        }

        public override string Description
        {
            get { return string.Format(Localizable.StrProject_0_HasGlobalVariablesDifferences, _project.DisplayName); }
        }

        public override string ResolveAction
        {
            get { return string.Format(Localizable.StrResolveGlobalVariablesFor_0_, _project.DisplayName); }
        }

        public override void Resolve()
        {
            GlobalVariablesManager.ManagerForProject(_project.Project).MergeGlobals(_project, true);
        }

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            string names = string.Join(", ", _check.Items.Where(i => i.Action != ProjectCheck.Action.Ignore).Select(i => i.Name));
            return new BuildEntry(CompileCheckEntryType.Warning, string.Format("{0} ({1})", Description, names), string.Empty, -1, 0, 0, project) { ElementTarget = CodeElement.Target.Task };
        }
    }
}
