/*
 * Hosts a K5EditorControl in a window for editing one ProjectItemGroup's variables as text. The
 * title is the group's display name, wrapped in the X_Variables format for any group other than
 * the project's task and retain variables. Saving goes through the control's SaveContents, both
 * from the Save command and when closing with changes. A SavingContents handler asks for
 * confirmation before the variables are completely overwritten.
 */
using System;
using System.ComponentModel;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;
using Pelrorix.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Interaction logic for EditVariablesAsTextWindow.xaml
    /// </summary>
    public partial class EditVariablesAsTextWindow : Window
    {
        K5EditorControl _control;

        public EditVariablesAsTextWindow(ProjectItemGroup group)
        {
            InitializeComponent();

            this.Closing += OnClosing;
            this.Closed += OnClosed;
            
            this.__contentPanel.Content = _control = new K5EditorControl(group);
            _control.DisplayStatusBar = false;
            if (group == group.IECProject.TaskVariables || group == group.IECProject.RetainVariables)
            {
                this.Title = group.DisplayNameForUI;
            }
            else
            {
                this.Title = string.Format(Localizable.X_Variables, group.DisplayNameForUI);
            }
            _control.Focus();
            _control.Control.Focus();
            _control.Control.SavingContents += OnControlSavingContents;
        }

        // EventHandlers
        void OnControlSavingContents(object sender, CancelEventArgs e)
        {
            // Null args skip the confirmation; any answer but Yes cancels the save.
            if (e != null)
            {
                if (MPMessageBox.Show(MPMessageBox.Outlook.Warn, this, Localizable.TitleSaveChanges,
                    Localizable.StrOverwriteCompletelyVariables, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes)
                {
                    e.Cancel = true;
                }
            }
        }
        void OnClosed(object sender, EventArgs e)
        {
            // Forwards the window close to the editor control, passing a null sender and null
            // args.
            _control.Container_Closed(null, null);
        }

        void OnClosing(object sender, CancelEventArgs e)
        {
            if (_control.Control != null && _control.Control.IsModified)
            {
                TaskDialogResult result = MPMessageBox.Show(MPMessageBox.Outlook.Ask, this, Localizable.TitleSaveChanges,
                        Localizable.StrUnsavedChanges, TaskDialogButton.YesNoCancel, TaskDialogResult.Yes, true);
                // Cancel keeps the window open. Yes saves with the closing args, so if
                // SaveContents cancels them the window also stays open. No closes without saving.
                if (result == TaskDialogResult.Cancel)
                {
                    e.Cancel = true;
                }
                else if (result == TaskDialogResult.Yes)
                {
                    _control.Control.SaveContents(e);
                }
            }
        }

        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is enabled only while the editor holds unsaved changes.
            e.CanExecute = _control != null && _control.Control != null && _control.Control.IsModified;
        }

        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var args = new CancelEventArgs(false);
            _control.Control.SaveContents(args);
            // DialogResult is set only after a save that was not cancelled; setting it closes a
            // window shown with ShowDialog.
            if (!args.Cancel)
            {
                this.DialogResult = true;
            }
        }
    }
}
