/*
 * Declares the main window's routed commands and handles them. Some commands are created here with
 * their texts and key gestures; others reuse the instances that the shared editor command sets
 * already declare. Each command has a CanExecute/Execute handler pair. CanExecute turns the
 * command parameter (a project item, a tree element whose DataContext holds one, a controller-side
 * state, a list or a running process) into the object it needs, then checks it together with the
 * controller's connection and mode. Execute resolves the same parameter again and runs the action
 * inside MainWindow.Instance.RunTryCatchBlock. The public non-routed twins, such as
 * ProgramRun_CanExecute, let other code apply the same checks and actions without routed event
 * arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
     public static partial class StaticCommands
    {
        /// <summary>
        /// The owner type is MainWindow for every command created here, and the gesture collection
        /// gives each key binding its default shortcut; F6 opens the solution manager.
        /// </summary>
        public static RoutedUICommand Cmd_SolutionManager = new RoutedUICommand("Solution Manager", "Cmd_SolutionManager", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F6) });

        /// <summary>
        /// Process-level continue (F8) and pause/step (Shift+F8) act on one RunningProcess passed
        /// as the parameter, not on a whole program.
        /// </summary>
        public static RoutedUICommand Cmd_ProcessContinue = new RoutedUICommand("Continue", "Cmd_ProcessContinue", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F8) });

        public static RoutedUICommand Cmd_ProcessPauseOrStep = new RoutedUICommand("Pause/Step", "Cmd_ProcessPauseOrStep", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F8, ModifierKeys.Shift) });

        public static RoutedUICommand Cmd_ProcessStop = new RoutedUICommand("Stop", "Cmd_ProcessStop", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F3) });

        /// <summary>
        /// Program-level pause/step has its own key (F7), separate from the process-level Shift+F8.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramPauseOrStep = new RoutedUICommand("Pause/Step", "Cmd_ProgramPauseOrStep", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F7) });

        public static RoutedUICommand Cmd_ProgramSaveToDisk = new RoutedUICommand("Save Changes To Disk", "Cmd_ProgramSaveToDisk", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F2) });

        /// <summary>
        /// Key.Divide is the numeric keypad's divide key, so this gesture needs Ctrl+Shift plus
        /// keypad slash.
        /// </summary>
        public static RoutedUICommand Cmd_MotionStop = new RoutedUICommand("Stop", "Cmd_MotionStop", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.Divide, ModifierKeys.Control | ModifierKeys.Shift) });

        /// <summary>
        /// The project backup commands below carry no key gesture, so only elements that name them
        /// in XAML or code raise them.
        /// </summary>
        public static RoutedUICommand Cmd_ProjectBackupCreate = new RoutedUICommand("Create Project Backup", "Cmd_ProjectBackupCreate", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupDelete = new RoutedUICommand("Delete Project Backup", "Cmd_ProjectBackupDelete", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupDeleteAll = new RoutedUICommand("Delete All Backups", "Cmd_ProjectBackupDeleteAll", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupManage = new RoutedUICommand("Manage Project Backups", "Cmd_ProjectBackupManage", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupRename = new RoutedUICommand("Rename Project Backup", "Cmd_ProjectBackupRename", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupLoad = new RoutedUICommand("Load Project Backup", "Cmd_ProjectBackupLoad", typeof(MainWindow));

        /// <summary>
        /// Two gestures share the exit command: Alt+E and Alt+F4.
        /// </summary>
        public static RoutedUICommand Cmd_AppExit = new RoutedUICommand("Exit", "Cmd_AppExit", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.E, ModifierKeys.Alt),
            new KeyGesture(Key.F4, ModifierKeys.Alt)});

        /// <summary>
        /// Built with the parameterless constructor, so this command has an empty text and name and
        /// no owner type, unlike the ones above.
        /// </summary>
        public static RoutedUICommand Cmd_RunPowerupPrograms = new RoutedUICommand();

        public static RoutedUICommand Cmd_CANIOConfig = new RoutedUICommand("Open CANIO Device Configuration", "Cmd_CANIOConfig", typeof(MainWindow));

        public static RoutedUICommand Cmd_OpenProjectFolderInExplorer = new RoutedUICommand();

        public static RoutedUICommand Cmd_SystemErrorInfo = new RoutedUICommand("System Error Information", "Cmd_SystemErrorInfo", typeof(MainWindow));

        public static RoutedUICommand Cmd_CreatePackageFromGroup = new RoutedUICommand("Create Package from group", "Cmd_CreatePackageFromGroup", typeof(MainWindow));

        #region Package Management 

        /// <summary>
        /// Plain RoutedCommand, not RoutedUICommand, so it carries no Text for menus to show.
        /// </summary>
        public static readonly RoutedCommand Cmd_AddPackage = new RoutedCommand("Cmd_AddPackage", typeof(MainWindow));

        /// <summary>
        /// The display text here is the same string as the command name.
        /// </summary>
        public static readonly RoutedUICommand Cmd_UpdatePackage = new RoutedUICommand("Cmd_UpdatePackage", "Cmd_UpdatePackage", typeof(MainWindow));

        public static readonly RoutedCommand Cmd_ImportAndAddPackage = new RoutedCommand("Cmd_ImportAndAddPackage", typeof(MainWindow));

        #endregion

        #region Program editor commands

        /// <summary>
        /// The commands ProgramEditorControl binds are the shared instances (with their texts and
        /// gestures) that menus, toolbars and keys raise, so the editor's bindings catch them.
        /// </summary>
        public static RoutedUICommand Cmd_ToggleBookmark = Commands.Cmd_ToggleBookmark;

        public static RoutedUICommand Cmd_GotoBookmarkForward = Commands.Cmd_GotoBookmarkForward;

        public static RoutedUICommand Cmd_GotoBookmarkBackward = Commands.Cmd_GotoBookmarkBackward;

        public static RoutedUICommand Cmd_ClearBookmarks = Commands.Cmd_ClearBookmarks;

        /// <summary>
        /// The names differ in case here (Breakpoint against BreakPoint), but the field holds the
        /// shared instance, so bindings on either name catch the same command.
        /// </summary>
        public static RoutedUICommand Cmd_ToggleBreakpoint = Commands.Cmd_ToggleBreakPoint;

        public static RoutedUICommand Cmd_ToggleBreakpointEnabled = Commands.Cmd_ToggleBreakPointEnabled;

        public static RoutedUICommand Cmd_ClearBreakpoints = Commands.Cmd_ClearBreakPoints;

        public static RoutedUICommand Cmd_ProgramCompile = Commands.Cmd_ProgramCompile;

        /// <summary>
        /// The editor's Run (F5) continues the process it shows when one is paused there.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramRunOrContinue = Commands.Cmd_ProgramRun;

        public static RoutedUICommand Cmd_ProgramPause = Commands.Cmd_ProgramPause;

        public static RoutedUICommand Cmd_ProgramStop = Commands.Cmd_ProgramStop;

        public static RoutedUICommand Cmd_ProgramStepIn = Commands.Cmd_ProgramStepIn;

        public static RoutedUICommand Cmd_ProgramSetLine = Commands.Cmd_ProgramSetLine;

        public static RoutedUICommand Cmd_ProgramStartFromLine = Commands.Cmd_ProgramStartFromLine;

        /// <summary>
        /// Unlike its neighbours, this one comes from MainWindow and not from the shared Commands
        /// class.
        /// </summary>
        public static RoutedUICommand Cmd_WatchVariable = MainWindow.Cmd_WatchVariable;

        public static RoutedUICommand Cmd_TextFormat = Commands.Cmd_TextFormat;

        public static RoutedUICommand Cmd_SelectionComment = Commands.Cmd_SelectionComment;

        public static RoutedUICommand Cmd_SelectionUnComment = Commands.Cmd_SelectionUnComment;

        public static RoutedUICommand Cmd_MatchScope = Commands.Cmd_MatchScope;

        public static RoutedUICommand Cmd_PrintDirect = Commands.Cmd_PrintDirect;

        public static RoutedUICommand Cmd_PrintPageSetup = Commands.Cmd_PrintPageSetup;

        public static RoutedUICommand Cmd_SelectNone = Commands.Cmd_SelectNone;

        public static RoutedUICommand Cmd_SwitchToAlternateEditor = Commands.Cmd_SwitchToAlternateEditor;

        /// <summary>
        /// These three are RoutedCommand, not RoutedUICommand, matching the type of the shared
        /// fields they copy.
        /// </summary>
        public static RoutedCommand Cmd_InsertControllerData = Commands.Cmd_InsertControllerData;

        public static RoutedCommand Cmd_CollapseAllSections = Commands.Cmd_CollapseAllSections;

        public static RoutedCommand Cmd_ExpandAllSections = Commands.Cmd_ExpandAllSections;

        /// <summary>
        /// Fully qualified because the shared library has a StaticCommands class with the same name
        /// as this one.
        /// </summary>
        public static RoutedUICommand Cmd_OpenToolbox = Jalvador.SharedLibrary.StaticCommands.Cmd_OpenToolbox;

        #endregion

        #region Parameter helpers

        /// <summary>
        /// The project item a command parameter names: the item itself, or the data of a tree
        /// element.
        /// </summary>
        private static IProjectItem ProjectItemFromParameter(object parameter)
        {
            // The parameter's own type is tried first, then the DataContext of a FrameworkElement;
            // any other parameter, including null, gives null.
            return parameter as IProjectItem ?? (parameter as FrameworkElement)?.DataContext as IProjectItem;
        }

        /// <summary>
        /// The project items (or sub items) a command parameter names, or null when it names none.
        /// </summary>
        private static IList ProjectItemListFromParameter(object parameter)
        {
            // A single project item wins over the other cases and is wrapped in a new one-element
            // list, so every caller receives an IList.
            var item = ProjectItemFromParameter(parameter);
            if (item != null)
                return new List<IProjectItem> { item };
            // A lone sub item is wrapped in the same way, into a List of ISubItem.
            if (parameter is ISubItem)
                return new List<ISubItem> { (ISubItem)parameter };
            // A list is returned as the same instance, not a copy, and only when it is non-empty
            // and every element is a project item or sub item; for example, two items plus a
            // string give null, and so does an empty list.
            var list = parameter as IList;
            if (list != null && list.Count > 0 && list.Cast<object>().All(o => o is IProjectItem || o is ISubItem))
                return list;
            return null;
        }

        /// <summary>
        /// The controller-side state a command parameter names: the state itself, that of a
        /// project item, or the first state of a list.
        /// </summary>
        private static IProjectItemRemoteState RemoteStateFromParameter(object parameter)
        {
            // The order is the state itself, then the RemoteState of the item named by the
            // parameter, then the first remote state found inside a list; a list holding only
            // project items yields null here.
            var rs = parameter as IProjectItemRemoteState ?? ProjectItemFromParameter(parameter)?.RemoteState;
            if (rs == null && parameter is IList)
                rs = ((IList)parameter).OfType<IProjectItemRemoteState>().FirstOrDefault();
            return rs;
        }

        /// <summary>
        /// The group shown by the element a command came from.
        /// </summary>
        private static IItemGroup GetItemGroupFromDataContext(object obj)
        {
            // Only a FrameworkElement's DataContext is looked at; any other source yields null.
            return (obj as FrameworkElement)?.DataContext as IItemGroup;
        }

        /// <summary>
        /// The runnable program a parameter names (a program's project item runs through its
        /// controller-side state).
        /// </summary>
        private static IRunnableItem RunnableFromParameter(object parameter)
        {
            // A direct runnable parameter is used as it is; otherwise the remote state found for
            // the parameter must itself be runnable.
            return parameter as IRunnableItem ?? RemoteStateFromParameter(parameter) as IRunnableItem;
        }

        /// <summary>
        /// Every program and process CanExecute below goes through this check: the controller must
        /// be connected and in channel mode.
        /// </summary>
        private static bool IsControllerReady(IRunnableItem program)
        {
            // When the program has no remote state, or that state has no controller, the main
            // window's controller is checked instead.
            var controller = program?.RemoteState?.Controller ?? MainWindow.Instance?.Controller;
            return controller != null && controller.IsConnected && controller.IsInChannelMode;
        }

        #endregion

        #region Solution and process commands

        /// <summary>
        /// A controller's main window lives in the controller's AppDomain, where the solution is
        /// reached through its proxy (AppSolution runs in the solution's AppDomain only).
        /// </summary>
        private static void Cmd_SolutionManager_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only the presence of the solution proxy is checked; whether its main window exists
            // is tested later, on its own dispatcher.
            e.CanExecute = Solution.Instance != null;
        }

        /// <summary>
        /// Brings the solution manager (the solution's main window) to front, in the solution's
        /// AppDomain.
        /// </summary>
        private static void Cmd_SolutionManager_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The lambda runs through the proxy's ExecuteInMyContext, which is where
            // AppSolution.Current is read.
            Solution.Instance.ExecuteInMyContext(solution =>
            {
                AppSolution app = AppSolution.Current;
                // The window work is queued with BeginInvoke onto the application's dispatcher, so
                // this handler returns and sets Handled before the window appears.
                app.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If the solution has no main window at that moment, the queued call does
                    // nothing.
                    if (app.MainWindow == null)
                        return;
                    // Show makes a hidden window visible; Activate then brings it to the front.
                    app.MainWindow.Show();
                    app.MainWindow.Activate();
                }));
            });
            e.Handled = true;
        }

        /// <summary>
        /// Only a RunningProcess parameter gives a program: its MainModule must be runnable.
        /// Otherwise the result is null and processID is -1.
        /// </summary>
        private static IRunnableItem ProcessProgram(object parameter, out int processID)
        {
            var process = parameter as RunningProcess;
            processID = process != null ? process.ProcessID : -1;
            return process?.MainModule as IRunnableItem;
        }

        private static void Cmd_ProcessContinue_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            int processID;
            var program = ProcessProgram(e.Parameter, out processID);
            // The cast to IRunningProcess is reached only after program is non-null, which needs a
            // RunningProcess parameter; continue is offered only while that process is in step
            // mode.
            e.CanExecute = program != null && IsControllerReady(program) && ((IRunningProcess)e.Parameter).InStepMode;
            // ContinueRouting false keeps outer bindings from answering this query in place of
            // this one; the other CanExecute handlers that set it do so for the same reason.
            e.ContinueRouting = false;
        }

        private static void Cmd_ProcessContinue_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            int processID;
            var program = ProcessProgram(e.Parameter, out processID);
            // Execute relies on CanExecute having passed: program is used without a null check,
            // and the resume targets the one process ID taken from the parameter.
            MainWindow.Instance.RunTryCatchBlock(() => program.Resume(processID));
            e.Handled = true;
        }

        private static void Cmd_ProcessStop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            int processID;
            var program = ProcessProgram(e.Parameter, out processID);
            // Stop is allowed for any process that is not dead, whether it is running or paused in
            // step mode.
            e.CanExecute = program != null && IsControllerReady(program) && !((IRunningProcess)e.Parameter).IsDead;
            e.ContinueRouting = false;
        }

        private static void Cmd_ProcessStop_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            int processID;
            var program = ProcessProgram(e.Parameter, out processID);
            MainWindow.Instance.RunTryCatchBlock(() => program.Stop(processID));
            e.Handled = true;
        }

        private static void Cmd_ProcessPauseOrStep_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            int processID;
            var program = ProcessProgram(e.Parameter, out processID);
            // The program decides, for this process ID, whether it can pause or step right now.
            e.CanExecute = program != null && IsControllerReady(program) && program.CanStepRun(processID);
            e.ContinueRouting = false;
        }

        /// <summary>
        /// A running process is paused into step mode; one in step mode steps one line.
        /// </summary>
        private static void Cmd_ProcessPauseOrStep_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            int processID;
            var program = ProcessProgram(e.Parameter, out processID);
            // The same StepRun call either pauses or steps, depending on the state the process is
            // in.
            MainWindow.Instance.RunTryCatchBlock(() => program.StepRun(processID));
            e.Handled = true;
        }

        #endregion

        #region Program commands (run, step, stop, compile)

        /// <summary>
        /// Three cases are checked in order: a controller parameter, then a list of items or sub
        /// items, then a remote state.
        /// </summary>
        private static void Cmd_ProgramDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.ContinueRouting = false;
            if (e.Parameter is IController controller)
            {
                // A controller parameter must be connected and synchronized.
                e.CanExecute = controller.IsConnected && controller.IsSynchronized;
                return;
            }
            var items = ProjectItemListFromParameter(e.Parameter);
            if (items != null)
            {
                // Each project item in the list needs either no group or a modifiable one, and its
                // type must allow user delete; sub items pass unchecked. For example, [program in
                // a read-only group, sub item] gives false.
                e.CanExecute = items.Cast<object>().All(o => !(o is IProjectItem) || ((((IProjectItem)o).Group == null || ((IProjectItem)o).Group.CanBeModified)
                                                            && ((IProjectItem)o).Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete)));
                return;
            }
            var rs = RemoteStateFromParameter(e.Parameter);
            // The fallback only needs the remote state's controller to be connected.
            e.CanExecute = rs != null && rs.Controller != null && rs.Controller.IsConnected;
        }

        public static bool ProgramRun_CanExecute(object parameter)
        {
            var program = RunnableFromParameter(parameter);
            // A running program is offered again only when it allows more than one run; for
            // example, IsRunning true and CanBeRunMoreThanOnce false gives false.
            return program != null && IsControllerReady(program) && (!program.IsRunning || program.CanBeRunMoreThanOnce);
        }

        /// <summary>
        /// Runs the program on the next free process (-1).
        /// </summary>
        public static void ProgramRun_Execute(object sender, object parameter)
        {
            var program = RunnableFromParameter(parameter);
            MainWindow.Instance.RunTryCatchBlock(() => program.Run(-1));
        }

        private static void Cmd_ProgramRun_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The routed handler only wraps the public check, so menus and other callers that use
            // ProgramRun_CanExecute directly get the same answer.
            e.CanExecute = ProgramRun_CanExecute(e.Parameter);
            e.ContinueRouting = false;
        }

        private static void Cmd_ProgramRun_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ProgramRun_Execute(sender, e.Parameter);
            e.Handled = true;
        }

        public static bool ProgramPauseOrStep_CanExecute(object parameter)
        {
            var program = RunnableFromParameter(parameter);
            // -1 asks the program whether it can pause or step without naming a process.
            return program != null && IsControllerReady(program) && program.CanStepRun(-1);
        }

        public static void ProgramPauseOrStep_Execute(object parameter)
        {
            var program = RunnableFromParameter(parameter);
            // As with the process-level command, this one call pauses a running program or steps
            // one that is already paused.
            MainWindow.Instance.RunTryCatchBlock(() => program.StepRun(-1));
        }

        private static void Cmd_ProgramPauseOrStep_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ProgramPauseOrStep_CanExecute(e.Parameter);
            e.ContinueRouting = false;
        }

        private static void Cmd_ProgramPauseOrStep_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ProgramPauseOrStep_Execute(e.Parameter);
            e.Handled = true;
        }

        private static void Cmd_ProgramRunOnProcess_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Running on a chosen process has the same precondition as a plain run.
            e.CanExecute = ProgramRun_CanExecute(e.Parameter);
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Asks for the process (RunOnProcessWindow) the program then runs on.
        /// </summary>
        private static void Cmd_ProgramRunOnProcess_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var program = RunnableFromParameter(e.Parameter);
            // The RW_RUNONPROCESS mode selects the window's run-on-process form for this program.
            mw.RunTryCatchBlock(() => mw.ShowRunnableCfgWindow(program, RunnableCFGWindow.RW_RUNONPROCESS, null));
            e.Handled = true;
        }

        private static void Cmd_ProgramStop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var program = RunnableFromParameter(e.Parameter);
            // Stop is offered only while the program is running, unlike process stop, which also
            // allows paused processes.
            e.CanExecute = program != null && IsControllerReady(program) && program.IsRunning;
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Stops every process the program runs on (-1).
        /// </summary>
        private static void Cmd_ProgramStop_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var program = RunnableFromParameter(e.Parameter);
            MainWindow.Instance.RunTryCatchBlock(() => program.Stop(-1));
            e.Handled = true;
        }

        public static bool ProgramCompile_CanExecute(object parameter)
        {
            var program = RunnableFromParameter(parameter);
            // Compiling is refused while the program runs.
            return program != null && IsControllerReady(program) && !program.IsRunning;
        }

        /// <summary>
        /// Compiles the program on the controller; a failed compile throws ApplicationException.
        /// </summary>
        public static void ProgramCompile_Execute(object parameter)
        {
            var program = RunnableFromParameter(parameter);
            // A false result from Compile becomes an exception whose message is the localized
            // error prefix and the program's display name; callers of this public method get the
            // exception themselves, while the routed handler wraps it in RunTryCatchBlock.
            if (!program.Compile())
                throw new ApplicationException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrError + ": {0}", program.DisplayName));
        }

        private static void Cmd_ProgramCompile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ProgramCompile_CanExecute(e.Parameter);
            e.ContinueRouting = false;
        }

        private static void Cmd_ProgramCompile_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow.Instance.RunTryCatchBlock(() => ProgramCompile_Execute(e.Parameter));
            e.Handled = true;
        }

        private static void Cmd_ProgramAutorun_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The decision, routing flags included, is left entirely to the shared Commands
            // handler.
            Commands.Cmd_ProgramAutorun_CanExecute(sender, e);
        }

        #endregion

        #region Editor commands

        private static void Cmd_ProgramSaveToDisk_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command acts on the main window's active content, not on the parameter, and
            // needs a modified document that is not locked.
            var document = MainWindow.Instance?.ActiveContent as IDocumentEditor;
            e.CanExecute = document != null && document.IsModified && !document.IsLocked;
        }

        /// <summary>
        /// When the active content is not a document editor, the null-conditional call skips the
        /// save, but the command is still marked handled.
        /// </summary>
        private static void Cmd_ProgramSaveToDisk_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            (MainWindow.Instance.ActiveContent as IDocumentEditor)?.SaveDocument(true);
            e.Handled = true;
        }

        private static IItemBase EditableItemFromParameter(object parameter)
        {
            // An item named by the parameter or its element's DataContext is preferred; otherwise
            // the parameter itself must be an IItemBase.
            return (IItemBase)ProjectItemFromParameter(parameter) ?? parameter as IItemBase;
        }

        public static bool OpenEditor_CanExecute(object parameter)
        {
            var item = EditableItemFromParameter(parameter);
            // The main window must exist too, because Execute opens the editor through it.
            return item != null && MainWindow.Instance != null;
        }

        public static void OpenEditor_Execute(object sender, object parameter)
        {
            var mw = MainWindow.Instance;
            var item = EditableItemFromParameter(parameter);
            // The item's default editor is chosen by MainWindow.OpenDefaultEditor, not by this
            // code.
            mw.RunTryCatchBlock(() => mw.OpenDefaultEditor(item));
        }

        private static void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = OpenEditor_CanExecute(e.Parameter);
        }

        private static void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            OpenEditor_Execute(sender, e.Parameter);
            e.Handled = true;
        }

        public static bool ProgramDebug_CanExecute(object parameter)
        {
            var program = RunnableFromParameter(parameter);
            // Debugging needs a compiled program on a ready controller.
            return program != null && IsControllerReady(program) && program.IsCompiled;
        }

        /// <summary>
        /// Opens the program's editor for debugging (any process).
        /// </summary>
        public static void ProgramDebug_Execute(object sender, object parameter)
        {
            var mw = MainWindow.Instance;
            // When neither the parameter nor its element names an editable item, the runnable
            // found through the remote state is used, if it is also an IItemBase.
            var item = EditableItemFromParameter(parameter) ?? RunnableFromParameter(parameter) as IItemBase;
            // The editor is opened with debugger arguments for process -1, and its container is
            // activated only when an editor comes back.
            mw.RunTryCatchBlock(() => mw.OpenProgramEditor(item, new DebuggerEditorOpenArgs(-1), null, false)?.Container?.Activate());
        }

        private static void Cmd_ProgramDebug_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ProgramDebug_CanExecute(e.Parameter);
        }

        private static void Cmd_ProgramDebug_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ProgramDebug_Execute(sender, e.Parameter);
            e.Handled = true;
        }

        #endregion

        #region Tools

        private static void Cmd_OpenIntelligentDrivesTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The drives tool needs a controller on the main window and the tool factory's
            // CanOpen.
            e.CanExecute = MainWindow.Instance?.Controller != null && IntelligentDrivesControl.Factory.CanOpen;
        }

        private static void Cmd_OpenIntelligentDrivesTool_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            // The tool window is opened through its factory, as the What's New tool is below.
            mw.RunTryCatchBlock(() => mw.OpenToolWindow(IntelligentDrivesControl.Factory, true));
            e.Handled = true;
        }

        private static void Cmd_ShowWhatsNew_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MainWindow.Instance != null;
        }

        private static void Cmd_ShowWhatsNew_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            mw.RunTryCatchBlock(() => mw.OpenToolWindow(WhatsNewToolControl.Factory, true));
            e.Handled = true;
        }

        private static void Cmd_SystemErrorInfo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A controller given as the parameter is checked first; otherwise the main window's
            // controller is used, and it must be connected.
            var controller = e.Parameter as IController ?? MainWindow.Instance?.Controller;
            e.CanExecute = controller != null && controller.IsConnected;
        }

        /// <summary>
        /// Shows the controller's system error flags (they follow the controller while shown).
        /// </summary>
        private static void Cmd_SystemErrorInfo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            // The same controller choice as CanExecute, so the information shown belongs to the
            // controller that was checked.
            var controller = e.Parameter as IController ?? mw.Controller;
            // The message box hosts a SystemErrorControl built on that controller, with the
            // localized system error title.
            mw.RunTryCatchBlock(() => MPMessageBox.Show(MPMessageBox.Outlook.Information, mw, LocalResources.StringTable.StrSystemError, new SystemErrorControl(controller), true));
            e.Handled = true;
        }

        private static void Cmd_CreatePackageFromProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var item = ProjectItemFromParameter(e.Parameter);
            // The program must belong to a project, must not be encrypted, and the project must be
            // in sync mode.
            e.CanExecute = item != null && item.Project != null && !item.IsItemEncrypted && IfProjectInSyncMode();
        }

        /// <summary>
        /// Runs the export-package wizard for one program.
        /// </summary>
        private static void Cmd_CreatePackageFromProgram_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var item = ProjectItemFromParameter(e.Parameter);
            mw.RunTryCatchBlock(() =>
            {
                // The using block disposes the wizard after its dialog closes; a cancel exception
                // is passed to isSilent so RunTryCatchBlock can tell it from a real failure.
                using (var wizard = ExportPackageWizard.CreateWizard(mw, item.Project, item))
                    mw.ShowChildDialog(sender as FrameworkElement, wizard);
            }, isSilent: ex => ex.IsCancel());
            e.Handled = true;
        }

        private static void Cmd_CreatePackageFromGroup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only a normal group qualifies, taken from the parameter or from the DataContext of
            // the element that raised the command; package groups and other group types give
            // false.
            var group = (e.Parameter as ItemGroupNormal) ?? GetItemGroupFromDataContext(e.OriginalSource) as ItemGroupNormal;
            e.CanExecute = group != null && IfProjectInSyncMode();
        }

        /// <summary>
        /// Runs the export-package wizard for a group of programs.
        /// </summary>
        private static void Cmd_CreatePackageFromGroup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var group = (e.Parameter as ItemGroupNormal) ?? GetItemGroupFromDataContext(e.OriginalSource) as ItemGroupNormal;
            mw.RunTryCatchBlock(() =>
            {
                // The wizard gets the main window's project, whereas the single-program variant
                // passes the item's own project.
                using (var wizard = ExportPackageWizard.CreateWizard(mw, mw.Project, group))
                    mw.ShowChildDialog(sender as FrameworkElement, wizard);
            }, isSilent: ex => ex.IsCancel());
            e.Handled = true;
        }

        private static IItemGroup GroupFromParameter(ExecutedRoutedEventArgs e)
        {
            // The same lookup that the rename CanExecute does inline: the parameter first, then
            // the source element's DataContext.
            return e.Parameter as IItemGroup ?? GetItemGroupFromDataContext(e.OriginalSource);
        }

        private static void Cmd_RenameGroup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var group = e.Parameter as IItemGroup ?? GetItemGroupFromDataContext(e.OriginalSource);
            // The group must be an ItemGroupBase because Execute casts to it to set DisplayName;
            // it must also allow both renaming and changes.
            e.CanExecute = group is ItemGroupBase && group.CanBeRenamed && group.CanBeModified;
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Asks for the group's new name; it must differ from the names of the groups beside it.
        /// </summary>
        private static void Cmd_RenameGroup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var group = GroupFromParameter(e);
            // The element that raised the command is preferred over the handler's sender when the
            // dialog is placed.
            var element = e.OriginalSource as FrameworkElement ?? sender as FrameworkElement;
            mw.RunTryCatchBlock(() =>
            {
                // The sibling groups come from the parent group; a group without a parent is
                // compared with none.
                var siblings = group.Group != null ? group.Group.Items.OfType<IItemGroup>() : Enumerable.Empty<IItemGroup>();
                // The dialog accepts a name only when CheckIfNameIsValid returns null for it.
                string newName = RenameDlg.ShowRenameDlg(element, group.DisplayName,
                    (dlg, name) => ItemGroupBase.CheckIfNameIsValid(name, siblings, group) == null, LocalResources.StringTable.StrChangeGroupName);
                // An empty result or the unchanged name leaves the group and the project file as
                // they are.
                if (!string.IsNullOrEmpty(newName) && newName != group.DisplayName)
                {
                    ((ItemGroupBase)group).DisplayName = newName;
                    // The project is saved right after the rename, so the new name is written to
                    // disk.
                    mw.ProjectSave(mw.Project);
                }
            });
            e.Handled = true;
        }

        private static void Cmd_ChangeItemGroup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var item = ProjectItemFromParameter(e.Parameter);
            // The item must belong to a project, and its current group, if any, must be
            // modifiable.
            e.CanExecute = item != null && item.Project != null && (item.Group == null || item.Group.CanBeModified);
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Asks for the group the item belongs to (the name stays) and moves it there.
        /// </summary>
        private static void Cmd_ChangeItemGroup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var item = ProjectItemFromParameter(e.Parameter);
            var element = e.OriginalSource as FrameworkElement ?? sender as FrameworkElement;
            mw.RunTryCatchBlock(() =>
            {
                // Name and storage are passed by reference, but only the group chosen in groupInfo
                // is applied afterwards.
                string name = item.ItemName;
                CommunicationsLibrary.ProgramStorage_t? storage = item.Storage;
                var groupInfo = new SelectItemGroupInfo(true, item.Group);
                // The validator accepts the item's current name (null means valid) and asks the
                // project about any other name; a false result from the dialog leaves everything
                // unchanged.
                if (!mw.SelectItemNameUI(element, item.DisplayName, ref name, new List<IItemDescriptorBase> { item.Descriptor }, ref storage, false, groupInfo,
                                         Jalvador.Themes.WindowLocation.CenterOwner, (_, n) => n == item.ItemName ? null : item.Project.CanBeItemName(n, item.Descriptor, false)))
                    return;
                // The project is saved only when the chosen group differs from the current one.
                if (groupInfo.ItemGroup != item.Group)
                {
                    item.Group = groupInfo.ItemGroup;
                    mw.ProjectSave(mw.Project);
                }
            });
            e.Handled = true;
        }

        #region Package commands

        private static bool IfProjectInSyncMode()
        {
            var mw = MainWindow.Instance;
            // Sync mode here means the main window has a project and a controller, and that
            // controller is synchronized; every package command depends on it.
            return mw != null && mw.Project != null && mw.Controller != null && mw.Controller.IsSynchronized;
        }

        private static void Cmd_AddPackage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IfProjectInSyncMode();
        }

        /// <summary>
        /// Picks an installed package and adds it to the project.
        /// </summary>
        private static void Cmd_AddPackage_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            mw.RunTryCatchBlock(() =>
            {
                var wnd = new ItemPackageSelectWindow(mw.Controller, mw.Project);
                // The package is added only when the dialog returns true and a package is
                // selected.
                if (mw.ShowChildDialog(sender as FrameworkElement, wnd) == true && wnd.SelectedPackage != null)
                    mw.ProjectAddPackage(wnd.SelectedPackage.Package, null, false);
            }, isSilent: ex => ex.IsCancel());
            e.Handled = true;
        }

        private static void Cmd_UpdatePackage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only a package group qualifies, taken from the parameter or from the source
            // element's DataContext.
            var package = e.Parameter as ItemGroupPackage ?? GetItemGroupFromDataContext(e.OriginalSource) as ItemGroupPackage;
            e.CanExecute = package != null && IfProjectInSyncMode();
        }

        /// <summary>
        /// Picks another version of the project's package and updates the project to it.
        /// </summary>
        private static void Cmd_UpdatePackage_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var package = e.Parameter as ItemGroupPackage ?? GetItemGroupFromDataContext(e.OriginalSource) as ItemGroupPackage;
            mw.RunTryCatchBlock(() =>
            {
                // This constructor receives the package that is being updated, unlike the add
                // window, and the selected package then replaces it in the project.
                var wnd = new ItemPackageSelectWindow(package, mw.Controller, mw.Project);
                if (mw.ShowChildDialog(sender as FrameworkElement, wnd) == true && wnd.SelectedPackage != null)
                    mw.ProjectUpdatePackage(package, wnd.SelectedPackage.Package);
            }, isSilent: ex => ex.IsCancel());
            e.Handled = true;
        }

        private static void Cmd_ImportAndAddPackage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IfProjectInSyncMode();
        }

        /// <summary>
        /// Imports package files into the installed packages and adds the imported ones to the
        /// project.
        /// </summary>
        private static void Cmd_ImportAndAddPackage_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            mw.RunTryCatchBlock(() =>
            {
                // Import runs inside the manager's BeginUse scope, which is disposed as soon as
                // ImportPackage returns.
                var packageManager = BaseLib.Singleton<ItemPackageManagerImpl>.Instance;
                List<ItemPackage> imported;
                List<ItemPackage> existing;
                // Either output list may be null and is then treated as empty; for example, three
                // files with two new packages and one already installed lead to three
                // ProjectAddPackage calls.
                using (packageManager.BeginUse())
                    packageManager.ImportPackage(mw, out imported, out existing);
                // Packages that were installed already are added as they are.
                foreach (var package in (imported ?? new List<ItemPackage>()).Concat(existing ?? new List<ItemPackage>()))
                    mw.ProjectAddPackage(package, null, false);
            }, isSilent: ex => ex.IsCancel());
            e.Handled = true;
        }

        #endregion

        private static void Cmd_OpenProjectFolderInExplorer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var project = MainWindow.Instance?.Project;
            // The project needs a non-empty file name, and IsProject must be true.
            e.CanExecute = project != null && project.IsProject && !string.IsNullOrEmpty(project.FileName);
        }

        /// <summary>
        /// Opens the project's folder in Explorer with the project file selected.
        /// </summary>
        private static void Cmd_OpenProjectFolderInExplorer_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            // The path is quoted after /select, so a path containing spaces stays one argument and
            // Explorer opens the folder with that file selected.
            mw.RunTryCatchBlock(() => Process.Start("explorer.exe", "/select,\"" + mw.Project.FileName + "\""));
            e.Handled = true;
        }

        #endregion
    }
}
