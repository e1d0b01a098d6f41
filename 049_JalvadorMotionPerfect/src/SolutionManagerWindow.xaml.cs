/*
 * Hosts the window that manages the current solution: its list of controllers, recently opened
 * solution files, and the option to auto-load a solution at startup. Static routed commands drive
 * the work: adding and removing controllers, opening and closing their main windows, and loading,
 * defaulting or saving the solution. Each command reaches the shared Solution.Instance and the
 * SolutionHistory singleton. The Loaded handler seeds the bindable flags from settings and
 * subscribes to solution changes. Closing writes the auto-load setting back and either resets the
 * solution or just hides the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Themes;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using IconSet = Jalvador.MotionPerfect.Themes.IconSet;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    public partial class SolutionManagerWindow : TWindow, INotifyPropertyChanged, IHelp
    {
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        public event PropertyChangedEventHandler PropertyChanged;

        #region IHelp
        public string HelpKeyword => "MotionPerfect/Solution_Manager";
        #endregion

        #region bindable properties
        /// <summary>
        /// Backs the startup check box. It is read from settings when the window loads and written
        /// back only through UpdateAutoLoadSolution.
        /// </summary>
        private bool _loadSolutionOnStartup;
        public bool LoadSolutionOnStartup
        {
            get => _loadSolutionOnStartup;
            set
            {
                if (_loadSolutionOnStartup != value)
                {
                    _loadSolutionOnStartup = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set by the Loaded handler. OnClosing skips persisting settings until this is true,
        /// because the bindable flags hold meaningful values only after Loaded has read them.
        /// </summary>
        private bool hasBeenLoaded = false;
        #endregion

        private bool _isDefaultSolution;
        public bool IsDefaultSolution
        {
            get => _isDefaultSolution;
            set
            {
                if (_isDefaultSolution != value)
                {
                    _isDefaultSolution = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// A null or empty name counts as the default solution, as does a case-insensitive match
        /// with the default absolute path.
        /// </summary>
        private static bool CheckIfDefaultSolution(string fileName) => string.IsNullOrEmpty(fileName) || String.Equals(fileName, Solution.s_DefaultSolutionAbsPath, StringComparison.CurrentCultureIgnoreCase);

        /// <summary>
        /// Skips default entries, keeps only file names and reverses the history order. A history
        /// of [A, default, B] is shown as [B, A].
        /// </summary>
        public IEnumerable<string> RecentSolutions => SolutionHistory.Instance.History.Where(s => !s.IsDefault).Select(s => s.FileName).Reverse();

        public SolutionManagerWindow()
        {
            // Runs after construction, once the window is shown. It compares the auto-load setting
            // with the current file name case-insensitively to decide the check box state.
            Loaded += (s, a) =>
            {
                hasBeenLoaded = true;
                var solution = Solution.Instance;
                LoadSolutionOnStartup = String.Equals(Properties.Settings.Default.AutoLoadSolution, solution.FileName, StringComparison.CurrentCultureIgnoreCase);
                IsDefaultSolution = CheckIfDefaultSolution(solution.FileName);
                solution.PropertyChanged += OnSolution_PropertyChanged;
            };
            InitializeComponent();
        }

        /// <summary>
        /// Keeps IsDefaultSolution in step when the solution's FileName changes, for example after
        /// Save As or a load.
        /// </summary>
        private void OnSolution_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FileName")
            {
                IsDefaultSolution = CheckIfDefaultSolution((Solution.Instance).FileName);
            }
        }

        /// <summary>
        /// Persists the auto-load choice first. If Solution.NoOpenWindows is true, the solution is
        /// reset and the close goes ahead. Otherwise the close is cancelled and the window is only
        /// hidden, so it can be shown again.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            var solution = Solution.Instance;
            if (hasBeenLoaded)
            {
                UpdateAutoLoadSolution(solution);
            }
            if (solution.NoOpenWindows)
            {
                solution.Reset();
            }
            else
            {
                Hide();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The default solution always clears the setting. Otherwise the current file name is
        /// stored only when LoadSolutionOnStartup is checked. When it is unchecked, the stored
        /// value is left as it was. Settings are written to disk only if something changed.
        /// </summary>
        private void UpdateAutoLoadSolution(Solution solution)
        {
            if (IsDefaultSolution)
                Properties.Settings.Default.AutoLoadSolution = null;
            else if (LoadSolutionOnStartup)
                Properties.Settings.Default.AutoLoadSolution = solution.FileName;

            if (Properties.Settings.Default.IsDirty)
                Properties.Settings.Default.Save();
        }

        #region Commands

        public static RoutedUICommand Cmd_AddController = new RoutedUICommand();
        /// <summary>
        /// Loops until the user picks a connection that is not already in the solution. Each retry
        /// reopens the dialog pre-filled with the last settings and connection state. A solution
        /// that is not yet a saved solution needs the user to agree to save it, and then a
        /// successful Save As, before a controller is created.
        /// </summary>
        private void Cmd_AddController_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var solution = Solution.Instance;
            ConnectionState state = ConnectionState.ConnSync;
            ConnectionSettings settings = null;
            bool isDuplicate = false;
            do
            {
                if (!solution.IsSolution)
                {
                    // Asked on every pass of the loop. Any answer other than CommandButton1
                    // abandons the whole add.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, this, StringTable.StrMultipleControllers,
                             StringTable.StrNeedToSaveAsSolution, TaskDialogButton.Cancel, TaskDialogResult.CommandButton1,
                             true) != TaskDialogResult.CommandButton1)
                        return;
                }

                var win = new WindowConnectToController(settings, false) { Owner = this };
                if (win.Icon == null)
                    win.Icon = ImageHelper.LoadCurrentImageFromResources(IconSet.Application);

                win.TryToConnect = state;

                if (!win.ShowDialog().GetValueOrDefault())
                    return;

                // On a duplicate, CommandButton1 in the warning aborts. Any other result loops
                // back to the connection dialog.
                isDuplicate = solution.CheckDuplicateConnection(win.Settings);
                if (isDuplicate)
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, this, StringTable.TitleDuplicatedConnection,
                             StringTable.StrSuchConnectionAlreadyExistsInTheSolution, TaskDialogButton.Cancel, TaskDialogResult.None,
                             true) == TaskDialogResult.CommandButton1)
                        return;
                }
                // The dialog may change the connect state, so it is carried into both the next
                // retry and the new controller's StartupState.
                state = win.TryToConnect;
                settings = win.Settings;
            } while (isDuplicate);

            // Creating the item is skipped if Save As is cancelled or fails. No controller is
            // added to an unnamed solution.
            if (!solution.IsSolution)
            {
                if (!SaveSolutionAs())
                    return;
            }
            // create a controller
            var vm = solution.CreateItem();
            vm.ApplyConnectionSettings(settings);
            vm.Item.StartupState = state;
            vm.Item.OpenMainWindow(false);

            solution.Save();
        }
        private void Cmd_AddController_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled. ContinueRouting false keeps the query from bubbling to parent
            // elements.
            e.CanExecute = true;
            e.ContinueRouting = false;
        }

        public static RoutedUICommand Cmd_RemoveController = new RoutedUICommand();
        private void Cmd_RemoveController_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, this, StringTable.TitleRemoveControllers,
                       StringTable.StrDoYouWantToRemoveSelectedControllers, 
                       TaskDialogButton.Cancel, TaskDialogResult.None,
                       true) != TaskDialogResult.CommandButton1)
                return;

            // Stops only when SelectedItems is empty, so it re-reads index 0 on each pass instead
            // of enumerating a collection that shrinks while items are disposed.
            while (__ProjectList.SelectedItems.Count > 0)
            {
                var item = __ProjectList.SelectedItems[0] as SolutionItemWrapper;
                item.Dispose();
            }
            e.Handled = true;
            Solution.Instance.Save();
        }
        private void Cmd_RemoveController_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs at least one selected item and not every item selected. With 3 items,
            // selecting 1 or 2 enables the command, but selecting all 3 does not, so at least one
            // controller always remains.
            e.CanExecute = __ProjectList.SelectedItems.Count > 0 && __ProjectList.SelectedItems.Count != __ProjectList.Items.Count;
            e.ContinueRouting = false;
        }

        public static RoutedUICommand Cmd_OpenControllerWindow = new RoutedUICommand();
        private void Cmd_OpenControllerWindow_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens a main window only for selected items whose MainWindow is null. The item's
            // ExecuteInMyContext runs the check and the open.
            foreach (SolutionItemWrapper wrapper in __ProjectList.SelectedItems)
            {
                wrapper.Item.ExecuteInMyContext(si =>
                {
                    if (si.MainWindow == null)
                        si.OpenMainWindow(true);
                });
            }
            e.Handled = true;
        }
        private void Cmd_OpenControllerWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled while at least one selected item lacks a main window.
            e.CanExecute = __ProjectList.SelectedItems.OfType<SolutionItemWrapper>().Count(siw => !siw.Item_HasMainWindow) > 0;
            e.ContinueRouting = false;
        }

        public static RoutedUICommand Cmd_CloseControllerWindow = new RoutedUICommand();
        /// <summary>
        /// True from the start of a close command until its deferred wait loop finishes, so
        /// repeated invocations during the wait are ignored.
        /// </summary>
        private bool _closeOperationInProgress = false;

        private void Cmd_CloseControllerWindow_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_closeOperationInProgress)
            {
                // Already executing; ignore to avoid re-entrancy.
                return;
            }

            _closeOperationInProgress = true;

            // Ask each selected item to close its main window
            foreach (SolutionItemWrapper wrapper in __ProjectList.SelectedItems)
            {
                wrapper.Item.CloseMainWindow();
            }

            // Mark the RoutedUIEvent as Handled to stop the routing
            e.Handled = true;
            // Waits in a deferred dispatcher callback instead of blocking here, so the close
            // requests above can first be processed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Polls every 100 ms for at most 5000 ms, which is at most 50 passes, while
                    // any selected item still reports a main window.
                    var remainingTimeoutMS = 5000; // Set a reasonable timeout
                    var loopTimeout = 100; // Set a reasonable loop check time

                    // wait for remote window to close while yielding for redraw
                    while (remainingTimeoutMS > 0 && HasSelectedItemsWithMainWindow())
                    {
                        // Allow other windows to process and update their states
                        Thread.Sleep(loopTimeout); // Short pause to give other processes time to run

                        // Queues a Background-priority callback that ends the frame. PushFrame
                        // then pumps pending higher-priority work, such as rendering and
                        // window-close messages, until that callback runs.
                        var frame = new DispatcherFrame();
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => { frame.Continue = false; }));
                        Dispatcher.PushFrame(frame); // This ensures that the UI has a chance to update before the loop continues

                        remainingTimeoutMS -= loopTimeout;
                    }
                    // Forces the CanExecute handlers to re-evaluate, since window state changed
                    // outside normal input events.
                    CommandManager.InvalidateRequerySuggested();
                }
                finally
                {
                    // Cleared in finally so an exception in the wait cannot leave the command
                    // permanently ignored.
                    _closeOperationInProgress = false;
                }
            }));
        }
        private void Cmd_CloseControllerWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasSelectedItemsWithMainWindow();
            e.ContinueRouting = false;
        }

        private bool HasSelectedItemsWithMainWindow()
        {
            return __ProjectList.SelectedItems.OfType<SolutionItemWrapper>().Count(siw => siw.Item_HasMainWindow) > 0;
        }
        #endregion

        #region Solution Manager
        public static RoutedUICommand Cmd_DefaultSolution = new RoutedUICommand();

        private void Cmd_DefaultSolution_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // A null name makes LoadSolutionCore treat the request as loading the default
            // solution.
            LoadSolutionCore(null);
            e.Handled = true;
        }

        public static RoutedUICommand Cmd_OpenSolution = new RoutedUICommand();
        private void Cmd_OpenSolution_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // CheckFileExists is false, so a name that does not exist is passed on to
            // LoadSolutionCore, which reports any load error.
            var dlg = new FileOpenDialog(".mpv3sol")
            {
                FileName = "",
                Filter = Solution.s_MPSolutionFileDlgWildcards,
                DefaultExt = ".mpv3sol",
                CheckFileExists = false
            };
            if (dlg.ShowDialog(Window.GetWindow(this)).GetValueOrDefault())
            {
                LoadSolutionCore(dlg.FileName);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Returns true only when the user chose a name and the save succeeded. The new file is
        /// then added to history and the recent-solutions binding is refreshed. Exceptions are
        /// reported to the user and yield false.
        /// </summary>
        private bool SaveSolutionAs()
        {
            try
            {
                var solution = Solution.Instance;
                if (solution.SaveChooseName())
                {
                    SolutionHistory.Instance.AddSolution(new SolutionHistoryItem(solution.FileName));
                    NotifyPropertyChanged(nameof(RecentSolutions));
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this, StringTable.StrSolutionSaveError, ex);
                return false;
            }
        }
        public static RoutedUICommand Cmd_SaveSolutionAs = new RoutedUICommand();
        private void Cmd_SaveSolutionAs_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            SaveSolutionAs();
            e.Handled = true;
        }
        #endregion

        #region Control events
        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnHistoryItemClicked(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement item)
            {
                // History entries are bound as file name strings, so the item's DataContext gives
                // the path to load. Null or empty values are ignored.
                var fileName = item.DataContext?.ToString();
                if (!string.IsNullOrEmpty(fileName))
                {
                    LoadSolutionCore(fileName);
                }
            }
        }
        #endregion

        #region internals
        /// <summary>
        /// An empty name asks about the default solution, and any other name is inserted into the
        /// confirmation text. Only CommandButton1 counts as consent.
        /// </summary>
        private bool WarnUserBeforeLoading(string selectedSolution)
        {
            var confirm = 
                MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.TitleChangeSolution,
                    String.IsNullOrEmpty(selectedSolution) ? 
                        StringTable.StrAreYouSureYouWantToLoadDefaultSolution :
                        String.Format(StringTable.StrAreYouSureYouWantToLoadSolution_0_, selectedSolution), 
                    TaskDialogButton.Cancel, TaskDialogResult.CommandButton1,
                        true);
            return (confirm == TaskDialogResult.CommandButton1);
        }

        /// <summary>
        /// Saves the current solution before asking, so declining still leaves it saved. A null,
        /// empty or default path loads the default solution, and any other name goes through
        /// AppSolution.LoadSolution. A failed load is reported but still counts as finished, so the
        /// auto-load setting is updated and windows are opened. If an exception is thrown, no
        /// windows are opened.
        /// </summary>
        private void LoadSolutionCore(string fileName)
        {
            var app = Application.Current as AppSolution;
            var solution = Solution.Instance;
            var openAllWindows = false;
            try
            {
                solution.Save();
                if (!WarnUserBeforeLoading(fileName))
                    return;

                // load new solution
                String error = String.Empty;
                if (CheckIfDefaultSolution(fileName))
                    app.LoadDefaultSolution();
                else if (!app.LoadSolution(fileName, out error))
                {
                    MPErrorReport.ReportError(this, StringTable.StrSolutionLoadError, String.Format(StringTable.StrSolutionLoadFailed_0_LoadingDefault, error));
                }
                UpdateAutoLoadSolution(solution);
                NotifyPropertyChanged(nameof(RecentSolutions));
                openAllWindows = true;
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this, StringTable.StrSolutionLoadError, ex);
            }
            // Main windows are opened only after a completed attempt and only when the resulting
            // solution has items.
            if (openAllWindows && !solution.IsEmpty)
            {
                solution.OpenAllMainWindows();
            }
        }
        #endregion
    }
}
