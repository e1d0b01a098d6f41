using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.CancelableOperation;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Interaction logic for OnlineChangeEditor.xaml
    /// </summary>
    public partial class OnlineChangeEditor : Window
    {
        /// <summary>
        /// _editor is created in LoadContent and disposed and nulled in OnClosing. Every handler
        /// checks it for null except SelectVar/SelectBlock, which depend on their CanExecute having
        /// passed.
        /// </summary>
        private ProjectItemProgram _program = null;
        private IK5Control _editor = null;
        private IK5Control _parent = null;
        /// <summary>
        /// Both flags start true, so closing without ever pressing Apply skips the source revert
        /// but still resets the project's dirty state.
        /// </summary>
        private bool _revertModifiedState = true;
        private bool _onlineChangeSucceeded = true;

        /// <summary>
        /// This copy of the orginal source code is needed to revert online changes 
        /// made in this editor, but not applied
        /// </summary>
        private string _originalSourceCode = String.Empty;

        /// <summary>
        /// Construct new online change editor given
        /// the program being modified
        /// </summary>
        /// <param name="program"></param>
        public OnlineChangeEditor(ProjectItemProgram program, IK5Control parent, string originalSourceCode)
        {
            _program = program;
            _parent = parent;
            _originalSourceCode = originalSourceCode;
            // InitializeComponent must run first, since LoadContent uses the named XAML elements
            // and the XAML command bindings it clears.
            InitializeComponent();
            LoadContent();
        }

        /// <summary>
        /// Any close without a successful apply (cancelled or failed apply) puts the original
        /// source back into the editor. IsModified is forced so the save below actually writes it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            //  NOTE: the editor canceled which is kind of misleading
            if (e?.Cancel == true || !_onlineChangeSucceeded)
            {
                if (_editor != null)
                {
                    _editor.Text = _originalSourceCode;
                    _editor.IsModified = true;
                    //  Need to unbind from state machine
                    _editor.SaveContents(null);
                }
            }

            // Stays true unless a compile succeeded during apply. In that case the task was marked
            // dirty on purpose and must not be reset here.
            if (_revertModifiedState)
            {
                _program.IECProject.ResetDirty();
            }

            //  NOTE: When we stop caring about maintaining IK5 in .Net Framework
            //  this code won't be needed since reloading the M++ editor reloads the IK5 editor
            if (_editor != null)
            {
                _editor.Dispose();
                _editor = null;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Hook up commands, load file and start parse symbols
        /// Set editor title with task name and path
        /// </summary>
        private void LoadContent()
        {
            //  Hide caret position until we can serialize IK5 state
            __caretPosition.Visibility = Visibility.Collapsed;

            //  Clear out bindings with status bar before we are closed (since IK5 will be gone by then)
            BindingOperations.ClearBinding(__caretLineText, TextBlock.TextProperty);
            // Bindings are cleared even on first load, so the status bar never holds a binding to
            // an editor from an earlier load. They are re-created below only when caret info
            // exists.
            BindingOperations.ClearBinding(__caretColText, TextBlock.TextProperty);
            BindingOperations.ClearBinding(__caretLineTextPrefix, TextBlock.TextProperty);
            BindingOperations.ClearBinding(__caretColTextPrefix, TextBlock.TextProperty);
            __statusBar.Visibility = Visibility.Collapsed;

            //  Remove listeners assigned to StandardEditor
            CommandBindings.Clear();

            //  Create a new control
            _editor = ControlFactory.CreateControl(_program);
            // The control must be created and placed in the container before LoadContents runs
            // further down.
            var ownedHandle = _editor.CreateControl(__editorContainer);
            __editorContainer.Content = ownedHandle;

            //  Add command bindings from IK5
            foreach (CommandBinding binding in _editor.CommandBindings)
            {
                CommandBindings.Add(binding);
            };

            //  Load task-specific commands on toolbars
            __toolbarSpecific.ItemsSource = _editor.ControlCommands.Where((command) => command is K5ControlBase.ControlCommand_Base kControlCommand && kControlCommand.AppearsInToolBar);

            //  Toggle appearance of toolbar given its item count gating on visibility
            if (__toolbarSpecific.Items.Count > 0)
            {
                __toolbarSpecific.Visibility = Visibility.Visible;
                __toolbarSpecific.UpdateLayout();
            }

            //  Bind caret position
            if (_editor.HasCaretInfo)
            {
                __statusBar.Visibility = Visibility.Visible;
                var lineColBinding = new Binding("CaretLine")
                {
                    Source = _editor
                };
                __caretLineText.SetBinding(TextBlock.TextProperty, lineColBinding);

                lineColBinding = new Binding("CaretLineText")
                {
                    Source = _editor
                };
                __caretLineTextPrefix.SetBinding(TextBlock.TextProperty, lineColBinding);

                lineColBinding = new Binding("CaretColumn")
                {
                    Source = _editor
                };
                __caretColText.SetBinding(TextBlock.TextProperty, lineColBinding);

                lineColBinding = new Binding("CaretColumnText")
                {
                    Source = _editor
                };
                __caretColTextPrefix.SetBinding(TextBlock.TextProperty, lineColBinding);

                __caretPosition.Visibility = Visibility.Visible;
            }

            //  Now tell the editor to load contents after all settings have been made
            _editor.LoadContents();

            //  Force read/write mode
            _editor.SetEditorMode(true, false);

            //  HACK: get tab name from container title (includes full path). interface changes needed
            //  for a better fix
            if ((_parent.Owner as K5EditorControl) is K5EditorControl owner)
            {
                Title = owner.Container.Title;
            }
        }

        #region Routed Events
        #region Toolbar/context menu events

        /// <summary>
        /// Build pen context menu when it is openned
        /// </summary>
        private void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // The context menu can open after close has disposed the editor. It is shut rather
            // than built.
            if (_editor == null)
            {
                __contextMenu.IsOpen = false;
                return;
            }

            //  Insert common commands with specific commands provided by IK5 (M++ when this was developed)
            var menuItems = K5ControlBase.BuildContextMenuItems(
                Resources["ContextMenuItems_Tool"] as System.Collections.Generic.IEnumerable<object>,
                _editor.ControlCommands,
                Resources["ContextMenuItems_Edit"] as System.Collections.Generic.IEnumerable<object>);
            __contextMenu.ItemsSource = menuItems;

            //  Don't open context menu if there are no commands
            if (__contextMenu.Items.Count == 0)
            {
                __contextMenu.IsOpen = false;
            }
        }
        #endregion

        #region Command handling
        public static readonly RoutedUICommand Cmd_Apply = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrApply, "Cmd_Apply", typeof(OnlineChangeEditor));

        public static readonly RoutedUICommand Cmd_SelectVar = new RoutedUICommand(Properties.Localizable.Cmd_SelectVar, "Cmd_SelectVar", typeof(OnlineChangeEditor));

        public static readonly RoutedUICommand Cmd_SelectBlock = new RoutedUICommand(Properties.Localizable.Cmd_SelectBlock, "Cmd_SelectBlock", typeof(OnlineChangeEditor));

        /// <summary>
        /// Apply is enabled only after an edit, so an unchanged program is never recompiled or
        /// sent.
        /// </summary>
        private void Cmd_Apply_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = (_editor != null && _editor.IsModified); }
        private void Cmd_Apply_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var task = _program.IECProject as IECTask;
            // Cleared before the work starts, so any throw or cancel inside the operation leaves
            // it false. Then OnClosing reverts the source.
            _onlineChangeSucceeded = false;

            try
            {
                // The debug manager is dropped before saving and compiling. The finally block
                // below reconnects it whatever the outcome.
                CancelableOperation.ExecuteInUIContext(oc =>
                {
                    //  Forcing debug manager to drop might be better handled
                    //  via proper state management for IECTask and its debug manager
                    task.DebugManager.Disconnect();

                    _editor.SaveContents(null);

                    // A program that fails this check is never compiled or sent. The thrown
                    // message is reported to the user, unless the exception counts as a cancel.
                    if (!task.CheckProgram(_editor.Context as ProjectItemProgram))
                    {
                        throw new ApplicationException(Properties.Localizable.PromptRunPrevious);
                    }

                    var compileSucceeded = task.Compile(true);
                    if (compileSucceeded)
                    {
                        // The order here matters. The revert flag is cleared and the task marked
                        // dirty before DoOnlineChange. So if DoOnlineChange throws, the compiled
                        // state is still not reset on close, yet _onlineChangeSucceeded stays
                        // false and the source is reverted.
                        _revertModifiedState = false;
                        task.SetDirty();
                        task.DoOnlineChange();
                        _onlineChangeSucceeded = true;
                    }
                    else
                    {
                        throw new ApplicationException(Properties.Localizable.StrWarningCompilationErrorsNoOnlineChangeMade);
                    }
                }, 500);
            }
            catch (Exception exception)
            {
                //  A canceled operation is not reported
                if (!exception.IsCancel())
                {
                    MPErrorReport.ReportError(this, Properties.Localizable.StrError, exception);
                }
            }
            finally
            {
                //  If something happens (in MC) where we are disconnected, make sure we connected (resource lock)
                if (!task.DebugManager.IsConnected)
                {
                    task.ConnectIfNeeded(true);
                }
            }

            // Setting DialogResult closes the window. That happens only on success, so a failed
            // apply keeps the editor open for further edits.
            if (_onlineChangeSucceeded)
            {
                DialogResult = true;
            }
        }

        private void Cmd_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = (_editor != null && _editor.CanCut); }
        private void Cmd_Cut_Execute(object sender, ExecutedRoutedEventArgs e) { if (_editor != null) _editor.Cut(); }

        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = (_editor != null && _editor.CanCopy); }
        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e) { if (_editor != null) _editor.Copy(); }

        private void Cmd_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = (_editor != null && _editor.CanPaste); }
        private void Cmd_Paste_Execute(object sender, ExecutedRoutedEventArgs e) { if (_editor != null) _editor.Paste(); }

        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = (_editor != null && _editor.CanUndo); }
        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e) { if (_editor != null) _editor.Undo(); }

        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = (_editor != null && _editor.CanRedo); }
        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e) { if (_editor != null) _editor.Redo(); }

        private void Cmd_SelectVar_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = (_editor != null && _editor.CanSelectVar); }
        private void Cmd_SelectVar_Execute(object sender, ExecutedRoutedEventArgs e) { _editor.SelectVariable(true); }

        private void Cmd_SelectBlock_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = (_editor != null && _editor.CanSelectBlock); }
        private void Cmd_SelectBlock_Execute(object sender, ExecutedRoutedEventArgs e) { _editor.SelectBlock(true); }
        #endregion
        #endregion
    }//class
}//namespace
