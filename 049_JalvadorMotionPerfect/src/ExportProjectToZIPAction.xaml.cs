/*
 * Asks the user, in a modal task dialog, whether a project export to ZIP should include backups.
 * AskUserToIncludeBackups builds the dialog, hosts a new instance of this control as its content
 * and shows it. The control's button handlers write the shared ExportBackups flag and then set the
 * hosting window's DialogResult. After Show, a true result returns the flag and anything else
 * throws OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ExportProjectToZIPAction.xaml
    /// </summary>
    public partial class ExportProjectToZIPAction : UserControl
    {
        private Pelrorix.Windows.Controls.TaskDialogWindow _parent;

        /// <summary>
        /// Read only after a true DialogResult, and both buttons that set true assign this flag
        /// first, so the default is never what is returned.
        /// </summary>
        private bool ExportBackups = true;

        public ExportProjectToZIPAction(Pelrorix.Windows.Controls.TaskDialogWindow parent)
        {
            _parent = parent;
            InitializeComponent();

            __btnCancel.Click += (o, e) =>
                {
                    _parent.DialogResult = false;
                };

            __btnExportWithBackups.Click += (o, e) =>
                {
                    ExportBackups = true;
                    _parent.DialogResult = true;
                };

            __btnExportWithoutBackups.Click += (o, e) =>
                {
                    ExportBackups = false;
                    _parent.DialogResult = true;
                };


        }


        public static bool AskUserToIncludeBackups()
        {
            Pelrorix.Windows.Controls.TaskDialog dlg = new Pelrorix.Windows.Controls.TaskDialog();
            MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Question);
            dlg.Header = LocalResources.StringTable.TitleExportBackups;
            dlg.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(MainWindow.Instance).Handle;

            dlg.TaskDialogWindow.Owner = MainWindow.Instance;
            // With no built-in buttons, the control's three buttons are the only way to set a
            // result.
            dlg.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.None;

            ExportProjectToZIPAction action = new ExportProjectToZIPAction(dlg.TaskDialogWindow);
            dlg.Content = action;
            dlg.Show();
            // Cancel gives false and closing the window without a button leaves null; both throw
            // OperationCanceledException, so callers must handle it as a cancel.
            if (!dlg.TaskDialogWindow.DialogResult.GetValueOrDefault())
                throw new OperationCanceledException();

            return action.ExportBackups;
        }
    }
}
