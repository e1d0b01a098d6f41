/*
 * Defines keyboard-bound routed commands for switching the connection state and wires a large set
 * of routed commands to their handlers for every WPF Window. The static constructor does this
 * wiring and runs once, on the first access to any member of StaticCommands. Every binding is
 * registered at class level on Window, so a command raised anywhere inside any window can reach
 * these handlers as it bubbles up. Commands come from this class, from Commands, from
 * ItemTemplatesAndStyles and from the shared library's own StaticCommands; several commands share
 * one pair of Execute and CanExecute handlers.
 */
using System.Windows.Input;
using System.Windows;
using System.IO;
using System.Windows.Controls.Primitives;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Utils;
using ICSharpCode.AvalonEdit;
using System.Windows.Threading;


namespace Jalvador.MotionPerfect
{
        public static partial class StaticCommands
        {
        /// <summary>
        /// Two gestures are attached, Alt+Shift+C and Ctrl+Alt+C, so either chord raises the
        /// command. The first argument is the display text taken from StringTable; the second
        /// becomes the command's Name.
        /// </summary>
        public static RoutedUICommand Cmd_ChangeConnectionState_SyncMode { get; } = new RoutedUICommand(
           StringTable.CmdConnectInSyncMode,
           "Cmd_ChangeConnectionState_SyncMode",
           typeof(StaticCommands),
           new InputGestureCollection() {
                new KeyGesture(Key.C, ModifierKeys.Alt | ModifierKeys.Shift),
                new KeyGesture(Key.C, ModifierKeys.Alt | ModifierKeys.Control)
           });
        /// <summary>
        /// Same scheme as the sync-mode command, with T as the key: Alt+Shift+T or Ctrl+Alt+T.
        /// </summary>
        public static RoutedUICommand Cmd_ChangeConnectionState_ToolMode { get; } = new RoutedUICommand(
            StringTable.CmdConnectInToolMode,
            "Cmd_ChangeConnectionState_ToolMode",
            typeof(StaticCommands),
            new InputGestureCollection() {
                new KeyGesture(Key.T, ModifierKeys.Alt | ModifierKeys.Shift),
                new KeyGesture(Key.T, ModifierKeys.Alt | ModifierKeys.Control)
            });
        /// <summary>
        /// Same scheme with D: Alt+Shift+D or Ctrl+Alt+D.
        /// </summary>
        public static RoutedUICommand Cmd_ChangeConnectionState_DirectMode { get; } = new RoutedUICommand(
           StringTable.CmdConnectInDirectMode,
           "Cmd_ChangeConnectionState_DirectMode",
           typeof(StaticCommands),
           new InputGestureCollection() {
                new KeyGesture(Key.D, ModifierKeys.Alt | ModifierKeys.Shift),
                new KeyGesture(Key.D, ModifierKeys.Alt | ModifierKeys.Control)
           });
        /// <summary>
        /// Same scheme with U: Alt+Shift+U or Ctrl+Alt+U.
        /// </summary>
        public static RoutedUICommand Cmd_ChangeConnectionState_Disconnected { get; } = new RoutedUICommand(
           StringTable.CmdDisconnect,
           "Cmd_ChangeConnectionState_Disconnected",
           typeof(StaticCommands),
           new InputGestureCollection() {
                new KeyGesture(Key.U, ModifierKeys.Alt | ModifierKeys.Shift),
                new KeyGesture(Key.U, ModifierKeys.Alt | ModifierKeys.Control)
           });
        /// <summary>
        /// This is a plain RoutedCommand with no Text and no gestures, so any menu item using it
        /// must supply its own header and it has no shortcut.
        /// </summary>
        public static RoutedCommand Cmd_OpenIntelligentDrivesTool { get; } = new RoutedCommand("Cmd_OpenIntelligentDrivesTool", typeof(StaticCommands));
        
        /// <summary>
        /// This command has display text but no gestures, so it can only be invoked from UI
        /// elements bound to it.
        /// </summary>
        public static RoutedUICommand Cmd_ShowWhatsNew { get; } = new RoutedUICommand(StringTable.StrWhatsNew, "Cmd_ShowWhatsNew", typeof(StaticCommands));

        /// <summary>
        /// All static property initializers run before this body, so every command referenced below
        /// is already constructed when it is bound. If anything here throws, the type fails to
        /// initialize, and every later access to StaticCommands throws TypeInitializationException.
        /// </summary>
        static StaticCommands()
        {
            // Called before any binding is registered and, like the rest of this constructor, at
            // most once per application domain.
            FindAndReplaceManager.Instantiate();
            // Binding against typeof(Window) applies to every Window and every derived window
            // type. An element nearer the command source that handles the command first stops it
            // from reaching these handlers.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_SolutionManager, Cmd_SolutionManager_Execute, Cmd_SolutionManager_CanExecute));

            // Process commands have their own handlers, separate from the Program commands
            // registered below.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProcessContinue, Cmd_ProcessContinue_Execute, Cmd_ProcessContinue_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProcessStop, Cmd_ProcessStop_Execute, Cmd_ProcessStop_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProcessPauseOrStep, Cmd_ProcessPauseOrStep_Execute, Cmd_ProcessPauseOrStep_CanExecute));

            // The delete command belongs to Commands, while its handlers are members of this
            // class.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_ProgramDelete, Cmd_ProgramDelete_Execute, Cmd_ProgramDelete_CanExecute));
            // CommandBindingEx receives the same Execute handler in both execute slots and the
            // same CanExecute handler in both can-execute slots. Any logic change to a handler
            // therefore applies to both slots.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(Commands.Cmd_ProgramRun, Cmd_ProgramRun_Execute, Cmd_ProgramRun_Execute, Cmd_ProgramRun_CanExecute, Cmd_ProgramRun_CanExecute));
            // Commands.Cmd_ProgramStep is routed to the pause-or-step handlers, the same pair used
            // at the Cmd_ProgramPauseOrStep and tree-item step registrations. Editing those
            // handlers changes all three commands.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(Commands.Cmd_ProgramStep, Cmd_ProgramPauseOrStep_Execute, Cmd_ProgramPauseOrStep_Execute, Cmd_ProgramPauseOrStep_CanExecute, Cmd_ProgramPauseOrStep_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(Commands.Cmd_ProgramRunOnProcess, Cmd_ProgramRunOnProcess_Execute, Cmd_ProgramRunOnProcess_Execute, Cmd_ProgramRunOnProcess_CanExecute, Cmd_ProgramRunOnProcess_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(Commands.Cmd_ProgramStop, Cmd_ProgramStop_Execute, Cmd_ProgramStop_Execute, Cmd_ProgramStop_CanExecute, Cmd_ProgramStop_CanExecute));
            // Unlike the step command above, this is this class's own Cmd_ProgramPauseOrStep,
            // bound to the same pause-or-step handlers.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(Cmd_ProgramPauseOrStep, Cmd_ProgramPauseOrStep_Execute, Cmd_ProgramPauseOrStep_Execute, Cmd_ProgramPauseOrStep_CanExecute, Cmd_ProgramPauseOrStep_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(Commands.Cmd_ProgramCompile, Cmd_ProgramCompile_Execute, Cmd_ProgramCompile_Execute, Cmd_ProgramCompile_CanExecute, Cmd_ProgramCompile_CanExecute));
            // Motion stop uses an ordinary CommandBinding with a single handler pair.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_MotionStop, Cmd_MotionStop_Execute, Cmd_MotionStop_CanExecute));

            // The SharedLibrary commands are fully qualified because, inside this class, the bare
            // StaticCommands name resolves to this class and not to the shared library's class of
            // the same name.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Jalvador.SharedLibrary.StaticCommands.Cmd_ProgramsDeleteGroup, Cmd_ProgramsDeleteGroup_Execute, Cmd_ProgramsDeleteGroup_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Jalvador.SharedLibrary.StaticCommands.Cmd_ProgramLoad, Cmd_ProgramLoad_Execute, Cmd_ProgramLoad_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Jalvador.SharedLibrary.StaticCommands.Cmd_CreatePackageFromProgram, Cmd_CreatePackageFromProgram_Execute, Cmd_CreatePackageFromProgram_CanExecute));


            // The save-to-disk and project backup commands each get their own Execute and
            // CanExecute pair.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProgramSaveToDisk, Cmd_ProgramSaveToDisk_Execute, Cmd_ProgramSaveToDisk_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProjectBackupCreate, Cmd_ProjectBackupCreate_Execute, Cmd_ProjectBackupCreate_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProjectBackupDelete, Cmd_ProjectBackupDelete_Execute, Cmd_ProjectBackupDelete_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProjectBackupRename, Cmd_ProjectBackupRename_Execute, Cmd_ProjectBackupRename_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProjectBackupLoad, Cmd_ProjectBackupLoad_Execute, Cmd_ProjectBackupLoad_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProjectBackupDeleteAll, Cmd_ProjectBackupDeleteAll_Execute, Cmd_ProjectBackupDeleteAll_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProjectBackupManage, Cmd_ProjectBackupManage_Execute, Cmd_ProjectBackupManage_CanExecute));
            // The Execute handler here comes from Commands, while the CanExecute handler is this
            // class's own. Changes to when autorun is allowed therefore belong here, and changes
            // to what it does belong in Commands.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_ProgramAutorun, Commands.Cmd_ProgramAutorun_Execute, Cmd_ProgramAutorun_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_AppExit, Cmd_AppExit_Execute, Cmd_AppExit_CanExecute));

            // Each of these commands has its own Execute and CanExecute handler pair.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_RunPowerupPrograms, Cmd_RunPowerupPrograms_Execute, Cmd_RunPowerupPrograms_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_CANIOConfig, Cmd_CANIOConfig_Execute, Cmd_CANIOConfig_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_ReportAppProblem, Cmd_ReportAppProblem_Execute, Cmd_ReportAppProblem_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_ShowReleaseNotes, Cmd_ShowReleaseNotes_Execute, Cmd_ShowReleaseNotes_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_OpenWeb, Cmd_OpenWeb_Execute, Cmd_OpenWeb_CanExecute));

            // All four connection-state commands share Cmd_ChangeConnectionState_CanExecute, so
            // they are enabled or disabled by one rule, and each has its own Execute handler.
            // Changing the shared handler affects every connection command.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ChangeConnectionState_SyncMode, Cmd_ChangeConnectionState_SyncMode_Execute, Cmd_ChangeConnectionState_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ChangeConnectionState_ToolMode, Cmd_ChangeConnectionState_ToolMode_Execute, Cmd_ChangeConnectionState_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ChangeConnectionState_DirectMode, Cmd_ChangeConnectionState_DirectMode_Execute, Cmd_ChangeConnectionState_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ChangeConnectionState_Disconnected, Cmd_ChangeConnectionState_Disconnected_Execute, Cmd_ChangeConnectionState_CanExecute));
            // Although this command has no gestures or text, it still needs this binding to
            // execute.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_OpenIntelligentDrivesTool, Cmd_OpenIntelligentDrivesTool_Execute, Cmd_OpenIntelligentDrivesTool_CanExecute));
            // The editor command belongs to Commands and is handled here like the other Commands
            // entries.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_OpenEditor, Cmd_OpenEditor_Execute, Cmd_OpenEditor_CanExecute));

            // Rename, copy and debug of programs use separate handler pairs.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_ProgramRename, Cmd_ProgramRename_Execute, Cmd_ProgramRename_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_ProgramCopy, Cmd_ProgramCopy_Execute, Cmd_ProgramCopy_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_ProgramDebug, Cmd_ProgramDebug_Execute, Cmd_ProgramDebug_CanExecute));

            // Each tree-item command from ItemTemplatesAndStyles reuses the handlers of the
            // matching program command: run, run on process, step, stop and compile. A program
            // therefore behaves the same whether it is started from the tree or from the main
            // command.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(ItemTemplatesAndStyles.Cmd_TreeItemRun, Cmd_ProgramRun_Execute, Cmd_ProgramRun_Execute, Cmd_ProgramRun_CanExecute, Cmd_ProgramRun_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(ItemTemplatesAndStyles.Cmd_TreeItemRunOnProcess, Cmd_ProgramRunOnProcess_Execute, Cmd_ProgramRunOnProcess_Execute, Cmd_ProgramRunOnProcess_CanExecute, Cmd_ProgramRunOnProcess_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(ItemTemplatesAndStyles.Cmd_TreeItemStep, Cmd_ProgramPauseOrStep_Execute, Cmd_ProgramPauseOrStep_Execute, Cmd_ProgramPauseOrStep_CanExecute, Cmd_ProgramPauseOrStep_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(ItemTemplatesAndStyles.Cmd_TreeItemStop, Cmd_ProgramStop_Execute, Cmd_ProgramStop_Execute, Cmd_ProgramStop_CanExecute, Cmd_ProgramStop_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBindingEx(ItemTemplatesAndStyles.Cmd_TreeItemCompile, Cmd_ProgramCompile_Execute, Cmd_ProgramCompile_Execute, Cmd_ProgramCompile_CanExecute, Cmd_ProgramCompile_CanExecute));
            // The folder-open, system-error and item-group commands each have their own Execute
            // and CanExecute pair.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_OpenProjectFolderInExplorer, Cmd_OpenProjectFolderInExplorer_Execute, Cmd_OpenProjectFolderInExplorer_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_SystemErrorInfo, Cmd_SystemErrorInfo_Execute, Cmd_SystemErrorInfo_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Commands.Cmd_ChangeItemGroup, Cmd_ChangeItemGroup_Execute, Cmd_ChangeItemGroup_CanExecute));
            
            // This command is qualified with the shared library's namespace, so it is that
            // library's Cmd_RenameGroup.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Jalvador.SharedLibrary.StaticCommands.Cmd_RenameGroup, Cmd_RenameGroup_Execute, Cmd_RenameGroup_CanExecute));
            // Here the unqualified StaticCommands resolves to this class inside
            // Jalvador.MotionPerfect. The command bound is therefore this class's
            // Cmd_CreatePackageFromGroup, unlike the SharedLibrary command on the line above.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(StaticCommands.Cmd_CreatePackageFromGroup, Cmd_CreatePackageFromGroup_Execute, Cmd_CreatePackageFromGroup_CanExecute));

            // The three package commands (add, update and import-then-add) each have their own
            // handlers.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_AddPackage, Cmd_AddPackage_Execute, Cmd_AddPackage_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_UpdatePackage, Cmd_UpdatePackage_Execute, Cmd_UpdatePackage_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ImportAndAddPackage, Cmd_ImportAndAddPackage_Execute, Cmd_ImportAndAddPackage_CanExecute));
            // This is the last registration; it binds the handlers for the What's New command
            // declared above.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ShowWhatsNew, Cmd_ShowWhatsNew_Execute, Cmd_ShowWhatsNew_CanExecute));
        }
    }
}
