using System.Windows.Input;

namespace Jalvador.MotionPerfect
{
     public static partial class StaticCommands
    {
        /// <summary>
        /// Shared command instances: the static fields are what XAML bindings and handlers
        /// reference, and a command's gestures only fire where a CommandBinding for that same
        /// instance is in scope.
        /// </summary>
        public static RoutedUICommand Cmd_SolutionManager = new RoutedUICommand("Solution Manager", "Cmd_SolutionManager", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F6) });

        public static RoutedUICommand Cmd_ProcessContinue = new RoutedUICommand("Continue", "Cmd_ProcessContinue", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F8) });

        /// <summary>
        /// Same F8 key as Continue; the Shift modifier is what routes the press here instead.
        /// </summary>
        public static RoutedUICommand Cmd_ProcessPauseOrStep = new RoutedUICommand("Pause/Step", "Cmd_ProcessPauseOrStep", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F8, ModifierKeys.Shift) });

        public static RoutedUICommand Cmd_ProcessStop = new RoutedUICommand("Stop", "Cmd_ProcessStop", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F3) });

        public static RoutedUICommand Cmd_ProgramPauseOrStep = new RoutedUICommand("Pause/Step", "Cmd_ProgramPauseOrStep", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F7) });

        public static RoutedUICommand Cmd_ProgramSaveToDisk = new RoutedUICommand("Save Changes To Disk", "Cmd_ProgramSaveToDisk", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F2) });

        /// <summary>
        /// Key.Divide is the numeric keypad slash, so this gesture needs a keypad; the
        /// main-keyboard slash does not raise it.
        /// </summary>
        public static RoutedUICommand Cmd_MotionStop = new RoutedUICommand("Stop", "Cmd_MotionStop", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.Divide, ModifierKeys.Control | ModifierKeys.Shift) });

        public static RoutedUICommand Cmd_ProjectBackupCreate = new RoutedUICommand("Create Project Backup", "Cmd_ProjectBackupCreate", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupDelete = new RoutedUICommand("Delete Project Backup", "Cmd_ProjectBackupDelete", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupDeleteAll = new RoutedUICommand("Delete All Backups", "Cmd_ProjectBackupDeleteAll", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupManage = new RoutedUICommand("Manage Project Backups", "Cmd_ProjectBackupManage", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupRename = new RoutedUICommand("Rename Project Backup", "Cmd_ProjectBackupRename", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProjectBackupLoad = new RoutedUICommand("Load Project Backup", "Cmd_ProjectBackupLoad", typeof(MainWindow));

        /// <summary>
        /// Both Alt+E and Alt+F4 raise this command.
        /// </summary>
        public static RoutedUICommand Cmd_AppExit = new RoutedUICommand("Exit", "Cmd_AppExit", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.E, ModifierKeys.Alt),
            new KeyGesture(Key.F4, ModifierKeys.Alt)});

        /// <summary>
        /// Built with the parameterless constructor, so Text and Name are empty and no gesture is
        /// bound; menu items using it must supply their own header.
        /// </summary>
        public static RoutedUICommand Cmd_RunPowerupPrograms = new RoutedUICommand();

        public static RoutedUICommand Cmd_CANIOConfig = new RoutedUICommand("Open CANIO Device Configuration", "Cmd_CANIOConfig", typeof(MainWindow));

        public static RoutedUICommand Cmd_OpenProjectFolderInExplorer = new RoutedUICommand();

        public static RoutedUICommand Cmd_SystemErrorInfo = new RoutedUICommand("System Error Information", "Cmd_SystemErrorInfo", typeof(MainWindow));

        public static RoutedUICommand Cmd_CreatePackageFromGroup = new RoutedUICommand("Create Package from group", "Cmd_CreatePackageFromGroup", typeof(MainWindow));

        #region Package Management 

        /// <summary>
        /// These are readonly, unlike the fields above, so they cannot be swapped after
        /// initialisation.
        /// </summary>
        public static readonly RoutedCommand Cmd_AddPackage = new RoutedCommand("Cmd_AddPackage", typeof(MainWindow));

        /// <summary>
        /// Text equals the name, so a menu item taking its header from the command shows
        /// "Cmd_UpdatePackage" unless it sets its own.
        /// </summary>
        public static readonly RoutedUICommand Cmd_UpdatePackage = new RoutedUICommand("Cmd_UpdatePackage", "Cmd_UpdatePackage", typeof(MainWindow));

        public static readonly RoutedCommand Cmd_ImportAndAddPackage = new RoutedCommand("Cmd_ImportAndAddPackage", typeof(MainWindow));

        #endregion
    }
}
