/*
 * Builds five encryption tasks once, in the constructor. Each task pairs localized title and
 * description strings and an icon with a static handler that opens a modal wizard over the main
 * window. Two tasks also carry a run-condition predicate that checks the controller's connection
 * state. Install and Uninstall walk the same list and add or remove each task under the
 * "App.EncryptionTask" category, keyed by the task's Id. Each handler catches any exception thrown
 * while building or showing its wizard, reports it, and then returns false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Registers the built-in project encryption tasks with the component host.
    /// </summary>
    public class NativeProjectEncryptorTasks
    {
        #region Member Data

        /// <summary>
        /// Filled once, in the constructor, and never changed afterwards, so Install and Uninstall
        /// always see the same task instances and the same Ids.
        /// </summary>
        private List<IEncryptionTask> _tasks;

        #endregion

        #region Constructors

        public NativeProjectEncryptorTasks()
        {
            _tasks = new List<IEncryptionTask>();

            // In the same argument position where the last task passes CanRunTaskEnterProjectKey,
            // this task passes null, so it has no run-condition predicate.
            _tasks.Add(new ProjectEncryptorTask(StringTable.TitleEncryptProject, true, StringTable.TitleEncryptProject, StringTable.StrEncryptProjectDescription,
                Themes.IconSet.EncryptProject24, TaskProjectEncryptWizard, null, true));

            _tasks.Add(new ProjectEncryptorTask(StringTable.TitleGenerateProjectKey, StringTable.StrGenerateProjectKeyDescription,
                Themes.IconSet.Key_Icon24, TaskGenerateProjectKeyWizard));

            _tasks.Add(new ProjectEncryptorTask(StringTable.TitleGenerateValidationKeys, StringTable.StrGenerateValidationKeysDescription,
                Themes.IconSet.MultiKey_icon24, TaskValidationKeysWizard));

            // This entry and the last one pass predicates with identical logic, so both tasks
            // depend on the same controller connection condition.
            _tasks.Add(new ProjectEncryptorTask(StringTable.TitleStoreUserSecurityCode, StringTable.StrStoreSecurityCode,
                SharedLibrary.Themes.IconSet.StoreKeyToController_24, TaskStoreUserSecurityCode, CanRunTaskStoreUserSecurityCode));

            _tasks.Add(new ProjectEncryptorTask(StringTable.TitleProjectKey, false, StringTable.TitleProjectKey, StringTable.StrEnterControllerKeyDescription,
                SharedLibrary.Themes.IconSet.StoreKeyToController_24, TaskEnterProjectKeyWizard, CanRunTaskEnterProjectKey, false));
        }

        #endregion

        #region Methods

        public void Install(IComponentHost host)
        {
            foreach (IEncryptionTask task in _tasks)
            {
                // The category string must match the one in Uninstall exactly, or the components
                // registered here will not be found by their Id.
                host.InstallComponent("App.EncryptionTask", task.Id, task);
            }
        }

        public void Uninstall(IComponentHost host)
        {
            foreach (IEncryptionTask task in _tasks)
            {
                host.UninstallComponent("App.EncryptionTask", task.Id);
            }
        }

        #endregion

        #region Tasks

        /// <summary>
        /// Returns false when there is no controller. With a controller, it returns true only for
        /// ConnSync or ConnTool; any other connection state gives false.
        /// </summary>
        private static bool CanRunTaskStoreUserSecurityCode(IEncryptionContext context)
        {
            return context.MainWindow.Controller != null &&
                (context.MainWindow.Controller.ConnectionState == ConnectionState.ConnSync ||
                 context.MainWindow.Controller.ConnectionState == ConnectionState.ConnTool);
        }

        /// <summary>
        /// Always returns false, whatever the dialog's outcome, because the result of
        /// ShowChildDialog is discarded.
        /// </summary>
        private static bool TaskStoreUserSecurityCode(IEncryptionContext context)
        {
            try
            {
                Window wnd = ProjectEncryptWizard.CreateStoreUserKeyWizard(context);
                context.MainWindow.ShowChildDialog(context.MainWindow.Window, wnd, true, WindowLocation.MiddleCenterWithOwner);
            }
            catch (Exception ex)
            {
                // Both the wizard factory and the dialog call are inside the try block. A failure
                // in either is reported with the main window as owner, and execution then falls
                // through to return false.
                MPErrorReport.ReportError(context.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, ex);
            }
            return false;
        }

        private static bool TaskProjectEncryptWizard(IEncryptionContext context)
        {
            try
            {
                Window wnd = ProjectEncryptWizard.CreateProjectEncryptWizard(context);
                bool? result = context.MainWindow.ShowChildDialog(context.MainWindow.Window, wnd, true, WindowLocation.MiddleCenterWithOwner);
                // GetValueOrDefault turns a null dialog result into false. The task therefore
                // reports true only when the wizard ends with DialogResult set to true.
                return result.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(context.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, ex);
            }
            return false;
        }

        private static bool TaskGenerateProjectKeyWizard(IEncryptionContext context)
        {
            try
            {
                Window wnd = ProjectEncryptWizard.CreateProjectKeyGenerationWizard(context, true);
                bool? result = context.MainWindow.ShowChildDialog(context.MainWindow.Window, wnd, true, WindowLocation.MiddleCenterWithOwner);
                // As in the encrypt task, a wizard closed without a result (null) counts as false.
                return result.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(context.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, ex);
            }
            return false;
        }

        /// <summary>
        /// Like the security-code task, this one discards the dialog result and returns false on
        /// both success and error.
        /// </summary>
        private static bool TaskValidationKeysWizard(IEncryptionContext context)
        {
            try
            {
                Window wnd = ProjectEncryptWizard.CreateValidationKeyGenerationWizard(context);
                context.MainWindow.ShowChildDialog(context.MainWindow.Window, wnd, true, WindowLocation.MiddleCenterWithOwner);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(context.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, ex);
            }
            return false;
        }

        /// <summary>
        /// Same test as CanRunTaskStoreUserSecurityCode: it needs a non-null controller in either
        /// the ConnSync or the ConnTool state.
        /// </summary>
        private static bool CanRunTaskEnterProjectKey(IEncryptionContext context)
        {
            return context.MainWindow.Controller != null &&
                (context.MainWindow.Controller.ConnectionState == ConnectionState.ConnSync ||
                 context.MainWindow.Controller.ConnectionState == ConnectionState.ConnTool);
        }

        private static bool TaskEnterProjectKeyWizard(IEncryptionContext context)
        {
            try
            {
                Window wnd = ProjectEncryptWizard.CreateEnterProjectKeyWizard(context);
                bool? result = context.MainWindow.ShowChildDialog(context.MainWindow.Window, wnd, true, WindowLocation.MiddleCenterWithOwner);
                // Reports true only when the key-entry wizard closes with DialogResult true. A
                // null or false result, or an exception, gives false.
                return result.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(context.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, ex);
            }
            return false;
        }

        #endregion
    }
}
