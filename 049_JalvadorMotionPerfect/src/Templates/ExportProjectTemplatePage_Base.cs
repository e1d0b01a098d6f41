/*
 * Shared base for the template export wizard pages. It supplies the help topic, exposes the
 * wizard's data context as the export context, and wraps the project folder browser. The browser
 * helper returns the chosen project file and cleanup mode, or an empty path when the user cancels.
 */
using System.Collections.Generic;
using System.Windows;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Templates
{
    public class ExportProjectTemplatePage_Base : WizardPageWithErrorToolTipBase
    {
        public override bool SupportsHelp
        {
            get { return true; }
        }

        public override string HelpKeyword
        {
            get { return "MotionPerfect/Template_Creation"; }
        }

        public ExportProjectTemplatePage_Base() : base() { }
        public ExportProjectTemplatePage_Base(string title, string description, WizardDialog wizard) : base(title, description, wizard) { }

        public ExportProjectTemplateContext Context
        {
            // Null when the wizard's data context is not an `ExportProjectTemplateContext`.
            get { return Wizard.DataContext as ExportProjectTemplateContext; }
        }

        /// <summary>
        /// On cancel it returns an empty string with cleanup mode `None`, so callers test the path
        /// with `IsNullOrEmpty`.
        /// </summary>
        protected string BrowseForProjectPath(FrameworkElement sender, bool openExisting, string path, out FolderCleanupMode cleanUp)
        {
            // The final `true` makes the dialog start at `path` rather than a location of its own
            // choosing.
            var descriptor = ProjectSelectFolder(sender, openExisting ? SharedLibrary.UI.ProjectFolderBrowserDialog.Mode.OpenExisting : SharedLibrary.UI.ProjectFolderBrowserDialog.Mode.OpenOrCreate, path, true);
            if (descriptor != null)
            {
                cleanUp = descriptor.ProjectFolderCleanupMode;
                return descriptor.ProjectFile;
            }
            cleanUp = FolderCleanupMode.None;
            return string.Empty;
        }

        private ProjectFolderBrowserDescriptor ProjectSelectFolder(FrameworkElement sender, ProjectFolderBrowserDialog.Mode mode, string initialProjectPath, bool forceInitialPath)
        {
            var dlg = new ProjectFolderBrowserDialog(Context.MainWindow.ProjectManager, mode, initialProjectPath, forceInitialPath, string.Empty, Context.MainWindow.ProjectManager.CreateValidator())
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // A null dialog result is treated the same as a cancel.
            if (!Context.MainWindow.ShowChildDialog(sender, dlg, true, Jalvador.Themes.WindowLocation.Center).GetValueOrDefault())
                return null;

            // Bundles the mode with the user's choices from the dialog.
            return new ProjectFolderBrowserDescriptor(mode, dlg.ProjectPath, dlg.ProjectFolderCleanupMode, dlg.LoadDesktopLayout, dlg.LoadToolSettings);
        }
    }
}
