/*
 * Hosts an IEC program editor in a modal window so that a running task's program can be edited and
 * then pushed to the controller as an online change. The constructor keeps the program's text.
 * LoadContent then asks the view factory for an editor, places it in the window, and takes over
 * its command bindings, toolbar commands and caret properties. Clipboard, undo and symbol commands
 * forward to that editor and are enabled only when it reports it can act. Apply saves the editor
 * into the program, compiles the task, performs the online change and closes the dialog on
 * success, while OnClosing writes the kept text back after a failed attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using static Jalvador.SharedLibrary.Known;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for OnlineChangeEditor.xaml
    /// </summary>
    public partial class OnlineChangeEditor : TWindow, IHelp
    {
        #region Constructors

        /// <summary>
        /// The text is captured before InitializeComponent and LoadContent, so it holds the program
        /// as it was before the editor could touch it.
        /// </summary>
        public OnlineChangeEditor(IECObjectPOU program, IItemView parent)
        {
            _program = program;
            _parent = parent;

            // Take a copy of the original source code
            _originalSourceCode = _program.Text;

            InitializeComponent();

            LoadContent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns keyword String defining help topic.
        /// </summary>
        public string HelpKeyword
        {
            get { return @"IEC/" + IECHelpKeyword.GeneralIECTopic; }
        }

        #endregion

        #region Commands

        // Apply changes.
        public static readonly RoutedUICommand Cmd_Apply = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrApply, "Cmd_Apply", typeof(OnlineChangeEditor));

        private void Cmd_Apply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Apply is offered only once the editor reports modifications, so an untouched program
            // cannot be sent to the task.
            e.CanExecute = _editor != null && _editor.IsModified;
        }

        private void Cmd_Apply_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The task that owns this program does the disconnect, check, compile and online
            // change; the cast takes the program's container to be a ContainerTask.
            var task = _program.Container as ContainerTask;

            // Cleared before the attempt so that a failure at any step leaves it false, which
            // makes OnClosing restore the original text and keeps the dialog open.
            _onlineChangeSucceeded = false;

            try
            {
                // The work runs as a cancelable operation in the UI context; throwing an
                // ApplicationException inside it skips the remaining steps and lands in the catch
                // below.
                CancelableOperation.ExecuteInUIContext(oc =>
                {
                    // Need to disconnect for compilation etc
                    task.DebugManager.Disconnect();

                    // Writes the editor's contents into the program model; this has to come before
                    // CheckProgram, which is given the editor's model, and before Compile.
                    _editor.SaveContents(null);

                    // Check that the PLC program appears as if it is the one we are editing
                    if (!task.CheckProgram(_editor.Model as IECObjectPOU))
                        throw new ApplicationException(Localizable.PromptRunPrevious);

                    // Compile
                    IEnumerable<ICompileCheckEntry> errors;
                    // Compile errors come back through the out list, which is not read here; only
                    // the success flag decides whether the online change is attempted.
                    bool successful = task.Compile(true, out errors);

                    if (successful)
                    {
                        // Do an online change
                        task.DoOnlineChange();
                        // Marks the task dirty after the change has gone through, then records
                        // success for OnClosing and for the DialogResult below.
                        task.SetDirty("ApplyOnlineChanges");
                        _onlineChangeSucceeded = true;
                    }
                    else
                    {
                        // Report and treat as error so that user has a chance to fix this up
                        throw new ApplicationException(Localizable.StrWarningCompilationErrorsNoOnlineChangeMade);
                    }
                }, 500);
            }
            catch(Exception ex)
            {
                // A user cancel is dropped silently; any other failure, including the
                // ApplicationExceptions thrown above, is reported and the dialog stays open so the
                // code can be fixed.
                if (ex.IsCancel())
                {
                    // do nothing
                }
                else
                {
                    // Let user know that task has not uses his editted POU
                    MPErrorReport.ReportError(this, Localizable.StrError, ex);
                }
            }
            finally
            {
                // Runs on success, cancel and error alike, so the debugger disconnected above is
                // reconnected in every case.
                if (!task.DebugManager.IsConnected)
                    task.ConnectIfNeeded(true);
            }

            // Setting DialogResult closes the modal window, which goes through OnClosing with the
            // flag true, so the new text is kept.
            if (_onlineChangeSucceeded)
                DialogResult = true;
        }

        // Cut selected text.
        private void Cmd_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editor != null && _editor.CanCut;
        }

        private void Cmd_Cut_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The null checks let these handlers do nothing once OnClosing has disposed and
            // cleared the editor.
            if (_editor != null)
                _editor.Cut();
        }

        // Copy selected text.
        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editor != null && _editor.CanCopy;
        }

        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editor != null)
                _editor.Copy();
        }

        // Paste.
        private void Cmd_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editor != null && _editor.CanPaste;
        }

        private void Cmd_Paste_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editor != null)
                _editor.Paste();
        }

        // Undo.
        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editor != null && _editor.CanUndo;
        }

        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editor != null)
                _editor.Undo();
        }

        // Redo.
        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editor != null && _editor.CanRedo;
        }

        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editor != null)
                _editor.Redo();
        }

        // Select or replace axis symbol.
        public static readonly RoutedUICommand Cmd_SelectReplaceSymbol = new RoutedUICommand(Localizable.Cmd_SelectReplaceSymbol,
                                 "Cmd_SelectReplaceSymbol", typeof(OnlineChangeEditor));

        private void Cmd_SelectReplaceSymbol_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editor != null && _editor.CanSelectReplaceSymbol;
        }

        /// <summary>
        /// Relies on CanExecute having confirmed the editor exists; an empty string is passed as
        /// the starting symbol text.
        /// </summary>
        private void Cmd_SelectReplaceSymbol_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Select / replace a global symbol or, motion symbol, or variable
            _editor.SelectReplaceSymbol(String.Empty);
        }

        // Change block command.
        public static readonly RoutedUICommand Cmd_ChangeBlock = new RoutedUICommand(Localizable.Cmd_SelectBlock,
                               "Cmd_ChangeBlock", typeof(OnlineChangeEditor));

        private void Cmd_ChangeBlock_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editor != null && _editor.CanChangeBlock;
        }

        private void Cmd_ChangeBlock_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editor.ChangeBlock();
        }

        #endregion

        #region Override methods

        protected override void OnClosing(CancelEventArgs e)
        {
            // Restores when an earlier handler has cancelled the close or when the last Apply
            // failed; the flag starts true, so closing without ever pressing Apply skips the
            // restore.
            if (e != null && e.Cancel || !_onlineChangeSucceeded)
            {
                // Restore program to what it was originally
                if (_editor != null)
                {
                    // Container notifications are held off while the text is rewritten, and the
                    // lock is lifted only for the assignment and then put back as it was.
                    using (_program.Container.DisableNotifications(false))
                    {
                        bool oldLock = _program.IsLocked;
                        _program.IsLocked = false;
                        _program.Text = _originalSourceCode;
                        _program.IsLocked = oldLock;
                    }
                }
            }

            // Clean up
            if (_editor != null)
            {
                // Disposed and cleared so that the command handlers and the context menu, which
                // test for null, stop using it.
                _editor.Dispose();
                _editor = null;
            }

            // Clear messages in compile check for this task
            if (!e.Cancel)
            {
                // Removes any compile messages for this task from the compile check tool window,
                // if that window is found.
                var ccTool = _program.MainWindow.FindToolWindow("tool_CompileCheckControl") as ICompileCheckTool;
                if (ccTool != null)
                {
                    ccTool.RemoveAll(_program.Container);
                }
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Order matters here: status bar bindings from the XAML are cleared and hidden first, the
        /// editor is created and hosted, its commands and toolbar items are taken over, caret
        /// bindings are added only if it has caret info, and only then are its contents loaded and
        /// edit mode forced.
        /// </summary>
        private void LoadContent()
        {
            //
            // Fix up Status Bar binding
            //
            __caretPosition.Visibility = Visibility.Collapsed;
            BindingOperations.ClearBinding(__caretLineText, TextBlock.TextProperty);
            BindingOperations.ClearBinding(__caretColText, TextBlock.TextProperty);
            BindingOperations.ClearBinding(__caretLineTextPrefix, TextBlock.TextProperty);
            BindingOperations.ClearBinding(__caretColTextPrefix, TextBlock.TextProperty);
            __statusBar.Visibility = Visibility.Collapsed;

            //
            // Create the appropriate editor view
            //
            IItemView view = ViewFactory.CreateView(_program);
            _editor = view;

            // Create builds the editor's visual for the given container, which then shows it as
            // its content.
            var editorElement = view.Create(__editorContainer);
            __editorContainer.Content = editorElement;

            //
            // Map editor command bindings
            //
            foreach (CommandBinding eb in _editor.CommandBindings)
            {
                // Copying the editor's bindings into the window lets commands routed to the
                // window, such as the toolbar and menu items, reach the editor's handlers.
                this.CommandBindings.Add(eb);
            }

            //
            // Create Specific Tool Bar Items
            //
            __toolbarSpecific.ItemsSource = _editor.ControlCommands.Where(command => command is IControlCommand && (command as IControlCommand).AppearsInToolBar);

            // When no editor command is marked for the toolbar, the specific toolbar keeps the
            // visibility it has in the XAML; UpdateLayout makes it measure the new items at once.
            if (__toolbarSpecific.Items.Count > 0)
            {
                __toolbarSpecific.Visibility = Visibility.Visible;
                __toolbarSpecific.UpdateLayout();
            }
            //
            // Create Status Bar
            //
            if (_editor.HasCaretInfo)
            {
                // Binding for location of caret
                __statusBar.Visibility = Visibility.Visible;

                {
                    // Each binding uses the editor itself as its source, so the status bar reads
                    // caret line, column and their prefix texts straight from the editor's
                    // properties.
                    var binding = new Binding("CaretLine");
                    binding.Source = _editor;
                    BindingOperations.SetBinding(__caretLineText, TextBlock.TextProperty, binding);
                }
                {
                    var binding = new Binding("CaretLineText");
                    binding.Source = _editor;
                    BindingOperations.SetBinding(__caretLineTextPrefix, TextBlock.TextProperty, binding);
                }
                {
                    var binding = new Binding("CaretColumn");
                    binding.Source = _editor;
                    BindingOperations.SetBinding(__caretColText, TextBlock.TextProperty, binding);
                }
                {
                    var binding = new Binding("CaretColumnText");
                    binding.Source = _editor;
                    BindingOperations.SetBinding(__caretColTextPrefix, TextBlock.TextProperty, binding);
                }

                this.__caretPosition.Visibility = Visibility.Visible;
            }

            view.LoadContents(false);   // editor will enable automatically if needed

            // Forces the editor into edit mode so the program can be changed while its task is
            // online.
            view.ForceEditMode(true, false);

            // Take the document name and set the window title to it
            var documentToEdit = _parent.Container;
            // Without a parent container, the window keeps its XAML title.
            if (documentToEdit != null)
                Title = documentToEdit.Title;
        }
        #endregion

        #region Event Handlers

        private void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // if the editor has gone, the context menu needs to not to.
            // This can happen if we get the menu up and then the content is switched.
            if (_editor == null)
            {
                __contextMenu.IsOpen = false;
                return;
            }

            // Items are rebuilt on every opening from the tool items, the editor's own control
            // commands and the edit items; an empty result closes the menu rather than showing an
            // empty popup.
            __contextMenu.ItemsSource = ContextMenuBuilder.BuildContextMenuItems(_editor, Resources["ContextMenuItems_Tool"] as IEnumerable<object>, _editor.ControlCommands, Resources["ContextMenuItems_Edit"] as IEnumerable<object>);

            if (__contextMenu.Items.Count == 0)
                __contextMenu.IsOpen = false;
        }

        #endregion

        #region Private Fields
        private IECObjectPOU _program = null;
        /// <summary>
        /// Null before LoadContent runs and again after OnClosing disposes it.
        /// </summary>
        private IItemView _editor = null;
        private IItemView _parent = null;
        /// <summary>
        /// Starts true; Apply clears it before each attempt and sets it again only on success.
        /// </summary>
        private bool _onlineChangeSucceeded = true;
        /// <summary>
        /// Program text as it was when the window opened, written back by OnClosing.
        /// </summary>
        private string _originalSourceCode = String.Empty;
        #endregion

    }
}
