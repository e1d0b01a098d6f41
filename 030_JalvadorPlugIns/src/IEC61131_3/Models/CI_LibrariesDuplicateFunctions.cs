/*
 * Compatibility issue for functions or function blocks whose names occur more than once in a
 * task's libraries; it maps each name to a list of containers, may be skipped, appears as a
 * program-targeted error, and is resolved through a dialog.
 */
using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Describes duplication between functions and function blocs in libraries.
    /// </summary>
    public class CI_LibrariesDuplicateFunctions : CompatibilityIssue
    {
        ContainerTask _task;
        Dictionary<string, List<IECContainer>> _duplicateFunc;

        public CI_LibrariesDuplicateFunctions(ContainerTask task, Dictionary<string, List<IECContainer>> duplicateFunc)
        {
            _task = task;
            _duplicateFunc = duplicateFunc;
        }

        public override bool CanBeOmitted
        {
            get { return true; }
        }

        public override string Description
        {
            get { return Localizable.StrFunctionsOrFunctionBlocksWithDuplicateNamesDetected_; }
        }

        public override string ResolveAction
        {
            get { return Localizable.StrRenameOrDeleteFunctionsWithDuplicateNames_; }
        }

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            return new BuildEntry(CompileCheckEntryType.Error, this.Description, _task.DisplayName, -1, -1, -1, project) { ElementTarget = CodeElement.Target.Program };
        }

        public override void Resolve()
        {
            var window = new DuplicateFunctionsResolveWindow(_duplicateFunc);

            // The dialog is modal over the main window; any result other than an explicit true,
            // including a missing task main window (null), ends in OperationCanceledException,
            // which the caller receives as a cancellation.
            if (_task.MainWindow?.ShowChildDialog(MPSingletons.MainWindow?.Window, window, true) != true)
            {
                throw new OperationCanceledException();
            }
        }
    }
}
