using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Binds the shortcuts of a view's commands (edit, snippet, tool, debug and control commands)
    /// and its command bindings to the view's element, so that they work while it has the focus.
    /// </summary>
    public class CommandBinder
    {
        private readonly IItemView _view;

        public CommandBinder(IItemView view)
        {
            _view = view;
            UIElement element = view as UIElement;
            if (element == null)
                return;
            FrameworkElement framework = element as FrameworkElement;
            if (framework != null && !framework.IsLoaded)
                framework.Loaded += (s, e) => Bind(element);
            else
                Bind(element);
        }

        private IEnumerable<IControlCommand> Commands
        {
            get
            {
                return new[] { _view.EditCommands, _view.SnippetCommands, _view.ToolCommands, _view.DebugCommands, _view.ControlCommands }
                       .Where(list => list != null)
                       .SelectMany(list => list.OfType<IControlCommand>());
            }
        }

        private void Bind(UIElement element)
        {
            foreach (CommandBinding binding in _view.CommandBindings ?? Enumerable.Empty<CommandBinding>())
            {
                if (!element.CommandBindings.Contains(binding))
                    element.CommandBindings.Add(binding);
            }
            foreach (IControlCommand command in Commands)
            {
                foreach (InputGesture gesture in command.Shortcuts ?? Enumerable.Empty<InputGesture>())
                {
                    if (!element.InputBindings.OfType<InputBinding>().Any(b => b.Command == command && b.Gesture == gesture))
                        element.InputBindings.Add(new InputBinding(command, gesture));
                }
            }
        }

        #region Edit handlers

        private ContainerTask Task
        {
            get { return _view.Model?.Container as ContainerTask; }
        }

        private static void Set(CanExecuteRoutedEventArgs e, bool canExecute)
        {
            e.CanExecute = canExecute;
            e.Handled = true;
        }

        private void Run(ExecutedRoutedEventArgs e, Action action)
        {
            e.Handled = true;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                    MPErrorReport.ReportError(Window.GetWindow(_view.Owner ?? (_view as DependencyObject)), Properties.Localizable.TitleError, ex);
            }
        }

        public void CB_Edit_Print(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.Print); }
        public void CB_Edit_Cut(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.Cut); }
        public void CB_Edit_CanCut(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.CanCut); }
        public void CB_Edit_Copy(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.Copy); }
        public void CB_Edit_CanCopy(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.CanCopy); }
        public void CB_Edit_Paste(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.Paste); }
        public void CB_Edit_CanPaste(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.CanPaste); }
        public void CB_Edit_Undo(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.Undo); }
        public void CB_Edit_CanUndo(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.CanUndo); }
        public void CB_Edit_Redo(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.Redo); }
        public void CB_Edit_CanRedo(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.CanRedo); }
        public void CB_Edit_SelectAll(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.SelectAll); }
        public void CB_Edit_CanSelectAll(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.CanSelectAll); }
        public void CB_Edit_Delete(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.Delete); }
        public void CB_Edit_CanDelete(object sender, CanExecuteRoutedEventArgs e) { Set(e, !_view.IsReadOnly && _view.HasSelection); }
        public void CB_Edit_ToggleBookmark(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.ToggleBookmark); }
        public void CB_Edit_NextBookmark(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.NavigateToNextBookmark); }
        public void CB_Edit_PrevBookmark(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.NavigateToPrevBookmark); }
        public void CB_Edit_ClearBookmarks(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.DeleteAllBookmarks); }
        public void CB_Edit_CollapseAll(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.CollapseAllSections); }
        public void CB_Edit_ExpandAll(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.ExpandAllSections); }
        public void CB_Edit_Save(object sender, ExecutedRoutedEventArgs e) { Run(e, () => _view.SaveContents(null)); }
        public void CB_Edit_CanSave(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.IsModified && !_view.IsReadOnly); }
        public void CB_Edit_Comment(object sender, ExecutedRoutedEventArgs e) { Run(e, () => _view.CommentSelection(true)); }
        public void CB_Edit_CanComment(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.CanCommentSelection(true)); }
        public void CB_Edit_Uncomment(object sender, ExecutedRoutedEventArgs e) { Run(e, () => _view.CommentSelection(false)); }
        public void CB_Edit_CanUncomment(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.CanCommentSelection(false)); }
        public void CB_Edit_Format(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.Indent); }
        public void CB_Edit_CanIndent(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.CanIndent()); }

        #endregion

        #region Debug handlers

        public void CB_Debug_ToggleBreakpoint(object sender, ExecutedRoutedEventArgs e) { Run(e, _view.ToggleBreakpoint); }
        public void CB_Debug_AddWatch(object sender, ExecutedRoutedEventArgs e) { Run(e, () => _view.AddWatchVariable(0)); }
        public void CB_Debug_ClearBreakpoints(object sender, ExecutedRoutedEventArgs e) { Run(e, () => Task?.BreakpointManager?.DeleteAllBreakpoints()); }
        public void CB_Debug_ProgramRun(object sender, ExecutedRoutedEventArgs e) { Run(e, () => Task?.Run(-1)); }
        public void CB_Debug_CanProgramRun(object sender, CanExecuteRoutedEventArgs e) { Set(e, Task != null && Task.CanRun); }
        public void CB_Debug_ProgramStop(object sender, ExecutedRoutedEventArgs e) { Run(e, () => Task?.Stop(-1)); }
        public void CB_Debug_CanProgramStop(object sender, CanExecuteRoutedEventArgs e) { Set(e, Task != null && Task.IsRunning); }
        public void CB_Debug_ProgramPause(object sender, ExecutedRoutedEventArgs e) { Run(e, () => Task?.DebugManager?.Pause()); }
        public void CB_Debug_CanProgramPause(object sender, CanExecuteRoutedEventArgs e) { Set(e, Task != null && Task.IsRunning && !Task.IsInStepMode(-1)); }
        public void CB_Debug_ProgramStep(object sender, ExecutedRoutedEventArgs e) { Run(e, () => Task?.StepRun(-1)); }
        public void CB_Debug_CanProgramStep(object sender, CanExecuteRoutedEventArgs e) { Set(e, Task != null && Task.CanStepRun(-1)); }
        public void CB_Debug_ProgramStepIn(object sender, ExecutedRoutedEventArgs e) { Run(e, () => Task?.StepIn(-1)); }
        public void CB_Debug_CanProgramStepIn(object sender, CanExecuteRoutedEventArgs e) { Set(e, Task != null && Task.CanStepRun(-1)); }
        public void CB_Debug_ProgramStepOut(object sender, ExecutedRoutedEventArgs e) { Run(e, () => Task?.Resume(-1)); }
        public void CB_Debug_CanProgramStepOut(object sender, CanExecuteRoutedEventArgs e) { Set(e, Task != null && Task.IsInStepMode(-1)); }
        public void CB_Debug_ProgramCompile(object sender, ExecutedRoutedEventArgs e) { Run(e, () => _view.Model?.Container?.Compile()); }
        public void CB_Debug_CanCompile(object sender, CanExecuteRoutedEventArgs e) { Set(e, _view.Model?.Container != null && !_view.Model.Container.IsBuilding); }

        #endregion
    }
}
