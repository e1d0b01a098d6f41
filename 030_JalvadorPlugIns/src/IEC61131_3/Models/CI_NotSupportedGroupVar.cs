/*
 * Reports a variable group that is not supported. The issue can be omitted, and resolving it
 * removes every variable of the group from the project. It appears as an info build entry that has
 * no position in a file.
 */
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class CI_NotSupportedGroupVar : CompatibilityIssue
    {
        private IECObjectGroup _instance;

        public CI_NotSupportedGroupVar(IECObjectGroup instance)
        {
            _instance = instance;
        }

        public override bool CanBeOmitted
        {
            get { return true; }
        }

        public override void Resolve()
        {
            // The variables are copied to a list first, so the loop does not enumerate the group's
            // Variables while it removes them from the project.
            var variables = _instance.Variables.ToList();
            foreach (var item in variables)
            {
                item.RemoveFromProject();
            }
        }

        public override string Description
        {
            get
            {
                return string.Format(Localizable.CI_NotSupportedVarGroup_Description,
                                    _instance.DisplayNameForUI);
            }
        }

        public override string ResolveAction => Localizable.CI_NotSupportedVarGroup_Action;

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            return new BuildEntry(CompileCheckEntryType.Info,
                                  Description,
                                  _instance != null ?_instance.DisplayNameForUI : project.DisplayName,
                                  -1,
                                  -1,
                                  -1,
                                  project)
            { ElementTarget = CodeElement.Target.None };
        }
    }
}
