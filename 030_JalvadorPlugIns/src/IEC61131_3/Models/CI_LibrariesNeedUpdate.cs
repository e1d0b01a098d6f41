/*
 * Compatibility issue marking a task whose library references are out of date; it may be skipped,
 * appears as a warning with no position and no element target, and resolving it calls the task's
 * UpdateLibraries with true.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Describes the issue updating library dependencies.
    /// </summary>
    public class CI_LibrariesNeedUpdate : CompatibilityIssue
    {
        ContainerTask _task;

        public CI_LibrariesNeedUpdate(ContainerTask task)
        {
            _task = task;
        }
        
        public override bool CanBeOmitted
        {
            get { return true; }
        }

        public override void Resolve()
        {
            _task.UpdateLibraries(true);
        }

        public override string Description
        {
            get { return Localizable.StrLibraryReferencesForThisTaskAreOutOfDateAndNeedToBeUpdated_; }
        }

        public override string ResolveAction
        {
            get { return Localizable.StrLibraryReferencesWillBeUpdated_; }
        }

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            // Line, line base and column are all -1; the task display name goes in as the program
            // name, and the container argument supplies the project.
            return new BuildEntry(CompileCheckEntryType.Warning, this.Description, _task.DisplayName, -1, -1, -1, project) { ElementTarget = CodeElement.Target.None };
        }
    }
}
