/*
 * Reports that online change is not supported for a task. The issue cannot be omitted, so
 * IsOmitted always reads false. Resolving it switches online change off in the task settings.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class CI_OnlineChangeNotSupported : CompatibilityIssue
    {
        private ContainerTask _task;

        public CI_OnlineChangeNotSupported(ContainerTask task)
        {
            _task = task;
        }

        #region ICompatilityIssue
        public override bool CanBeOmitted
        {
            get { return false; }
        }

        public override void Resolve()
        {
            _task.Settings.IsOnlineChangeEnabled = false;
            // Apply follows the flag change so that the edited settings are committed.
            _task.Settings.Apply();
        }

        public override string Description => Localizable.StrOnlineChangeNotSupported;

        public override string ResolveAction => Localizable.StrOnlineChangeWillBeDisabledForThisProject;

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            return new BuildEntry(CompileCheckEntryType.Info, Description, _task.DisplayName, -1, -1, -1, project) { ElementTarget = CodeElement.Target.None };
        }

        #endregion
    }
}
