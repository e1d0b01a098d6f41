/*
 * Shows the breakpoints held by a per-control BreakpointManager in a list and offers commands to
 * delete all, delete the selection, flip enabled state and jump to source. The nested MyTool
 * attaches the manager to the main window when the tool wakes and detaches it on hibernate. The
 * nested factory registers four functionality keys, and when a configuration is applied
 * InstallUIComponents adds a Build/Run main-menu item for three of them. Each CanExecute handler
 * combines list state with functionality checks from IsFunctionalityEnable, and each action runs
 * inside MainWindow.Instance.RunTryCatchBlock.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for BreakpointsControl.xaml
    /// </summary>
    public partial class BreakpointsControl : UserControl, IToolControl, IHelp
    {
        public static double MinimumWidth = 300;
        /// <summary>
        /// Docks by content width with a fixed height of 150. It must stay declared above Factory,
        /// because static initializers run in text order and Factory would otherwise receive null.
        /// </summary>
        static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Width) { fheight = 150 };
        public static BreakpointsToolFactory Factory { get; } = new BreakpointsToolFactory(_defaultPosition);
        private BreakpointsControl.MyTool _tool;
        /// <summary>
        /// Serves as the DataContext; MyTool binds it to the main window on wake and unbinds it on
        /// hibernate.
        /// </summary>
        private BreakpointManager _bkpManager = new BreakpointManager();

        /// <summary>
        /// These keys name the menu items under "MainWindow.Menu.Build/Run", and
        /// InstallUIComponents and CreateDescription both use them, so the two must stay in step.
        /// </summary>
        const string MenuBuildBreakpointsKey = "MainWindow.Menu.Build/Run.Breakpoints";
        const string MenuBuildBreakpointToggleKey = "MainWindow.Menu.Build/Run.BreakpointToggle";
        const string MenuBuildBreakpointEnableKey = "MainWindow.Menu.Build/Run.BreakpointEnable";

        /// <summary>
        /// Commands are created without text or gestures; each has an Execute and CanExecute
        /// handler below.
        /// </summary>
        public static RoutedUICommand Cmd_RemoveAllBreakPoints = new RoutedUICommand();
        public static RoutedUICommand Cmd_RemoveBreakPoints = new RoutedUICommand();
        public static RoutedUICommand Cmd_EnableBreakPoints = new RoutedUICommand();
        public static RoutedUICommand Cmd_GotoSourceCode = new RoutedUICommand();

        /// <summary>
        /// Keys into BreakpointsResourceDictionary.Instance, read through MyResources.
        /// </summary>
        const string MenuItemResourceKey = "miBreakpoints";
        const string MenuItemBreakpointToggleResourceKey = "miBreakpointToggle";
        const string MenuItemBreakpointEnableResourceKey = "miBreakpointEnable";
        private static ResourceDictionary MyResources => BreakpointsResourceDictionary.Instance;

        private class MyTool : Tool<BreakpointsControl>
        {
            public MyTool(BreakpointsControl control) : base(control, BreakpointsControl.Factory)
            {
                Title = StringTable.BreakpointsWindow;
            }

            /// <summary>
            /// Base wake-up runs first, then the manager is attached; OnHibernate undoes this in
            /// reverse order, detaching before the base hibernates.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                _control._bkpManager.BindTo(Jalvador.MotionPerfect.MainWindow.Instance);
            }

            protected override void OnHibernate()
            {
                _control._bkpManager.BindTo(null);
                base.OnHibernate();
            }
        }

        public BreakpointsControl()
        {
            // The tool is built before InitializeComponent; its constructor only sets the title,
            // so the list does not yet exist.
            _tool = new BreakpointsControl.MyTool(this);
            InitializeComponent();

            // sort by displayed location
            __listBreakpoints.Items.SortDescriptions.Add(new SortDescription("DisplayLocation", ListSortDirection.Ascending));

            // The sort description added above stays on the list's items whatever arrives once the
            // manager becomes the binding source.
            this.DataContext = _bkpManager;
        }

        /// <summary>
        /// Maps three of the four registered keys to menu items; "MP.DebugBreakpoint.Delete" gets
        /// none here and only gates the delete commands, and unknown keys do nothing. The menu
        /// resource is fetched lazily through the lambda.
        /// </summary>
        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            if (fConfiguration.Key == "MP.DebugBreakpoint.Manager")
            {
                // main menu
                Factory.AddUICreator("MainWindow.Menu.Build/Run",
                    BreakpointsControl.MenuBuildBreakpointsKey,
                    () => MyResources[MenuItemResourceKey], fConfiguration, settings);
            }
            else if (fConfiguration.Key == "MP.DebugBreakpoint.Toggle")
            {
                // main menu
                Factory.AddUICreator("MainWindow.Menu.Build/Run",
                    BreakpointsControl.MenuBuildBreakpointToggleKey,
                    () => MyResources[MenuItemBreakpointToggleResourceKey], fConfiguration, settings);
            }
            else if (fConfiguration.Key == "MP.DebugBreakpoint.Enable_Disable")
            {
                // main menu
                Factory.AddUICreator("MainWindow.Menu.Build/Run",
                    BreakpointsControl.MenuBuildBreakpointEnableKey,
                    () => MyResources[MenuItemBreakpointEnableResourceKey], fConfiguration, settings);
            }
        }

        #region IToolControl and IHelp members
        public ITool Tool { get { return _tool; } }
        /// <summary>
        /// Null means the tool names no element to receive focus.
        /// </summary>
        public IInputElement DefaultFocusedElement { get { return null; } }

        public string HelpKeyword { get { return "MotionPerfect/Program_Editor"; } }
        #endregion

        

        /// <summary>
        /// Can the command be executed?
        /// </summary>
        private bool HasSelectedItem
        {
            get
            {
                // CanExecute can be queried before InitializeComponent has assigned the list, so a
                // missing list counts as no selection.
                if (__listBreakpoints == null)
                    return false;
                return __listBreakpoints.SelectedItems.Count > 0;
            }
        }

        #region Commands

        #region Cmd_RemoveAllBreakPoints

        private void Cmd_RemoveAllBreakPoints_Execute(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.RunTryCatchBlock(() =>
            {
                _bkpManager.DeleteAllBreakpoints();
            });
        }

        private void Cmd_RemoveAllBreakPoints_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs at least one breakpoint and an available Delete functionality, whether or not
            // anything is selected.
            e.CanExecute = _bkpManager.HasAnyBreakpoints && this.CanDeleteBreakpoints;
        }

        #endregion

        #region Cmd_RemoveBreakPoints

        private void Cmd_RemoveBreakPoints_Execute(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.RunTryCatchBlock(() =>
            {
                if (__listBreakpoints.SelectedItems.Count > 0)
                {
                    // The selection is copied first so the deletion loop works on a fixed snapshot
                    // even if deleting alters the list's selection.
                    var bpList = new System.Collections.Generic.List<IBreakpoint>();
                    foreach (var bkp in __listBreakpoints.SelectedItems)
                    {
                        bpList.Add(bkp as IBreakpoint);
                    }
                    // Each breakpoint is deleted through its own provider. For three selected
                    // items this makes three DeleteBreakpoint calls, each removing index 0 until
                    // the copy is empty.
                    while (bpList.Count > 0)
                    {
                        var bkp = bpList[0];
                        bkp.BkpProvider.DeleteBreakpoint(bkp);
                        bpList.Remove(bkp);
                    }
                    // Selects the first remaining breakpoint so the selection-based commands stay
                    // usable; when none are left nothing is selected.
                    if (__listBreakpoints.HasItems==true)
                    {
                        __listBreakpoints.SelectedIndex = 0;
                    }
                }
            });
        }

        private void Cmd_RemoveBreakPoints_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.HasSelectedItem && this.CanDeleteBreakpoints;
        }

        #endregion

        #region Cmd_EnableBreakPoints

        private void Cmd_EnableBreakPoints_Execute(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.RunTryCatchBlock(() =>
            {
                if (__listBreakpoints.SelectedItems.Count > 0)
                {
                    var bpList = new System.Collections.Generic.List<IBreakpoint>();
                    foreach (var bkp in __listBreakpoints.SelectedItems)
                    {
                        bpList.Add(bkp as IBreakpoint);
                    }
                    // The first selected item decides the new state for all of them. For [enabled,
                    // disabled, enabled] every item becomes disabled, and for [disabled, enabled]
                    // every item becomes enabled.
                    bool enableBreakpoints = !bpList[0].IsBkpEnabled;
                    foreach (var bkp in bpList)
                    {
                        bkp.IsBkpEnabled = enableBreakpoints;
                    }
                }
            });
        }

        private void Cmd_EnableBreakPoints_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.HasSelectedItem && this.CanEnalbeOrDisableBreakpoints;
        }
        #endregion

        #region Cmd_GotoSourceCode

        private void Cmd_GotoSourceCode_Execute(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.RunTryCatchBlock(() =>
            {
                if (__listBreakpoints.SelectedItems.Count > 0)
                {
                    // With several items selected, only the first is navigated to.
                    MainWindow.Instance.NavigateTo(__listBreakpoints.SelectedItems[0] as IBreakpoint);
                }
            });
        }

        private void Cmd_GotoSourceCode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.HasSelectedItem;
        }

        /// <summary>
        /// Does the same as the go-to-source command, but it is reached without the CanExecute
        /// check, so it tests the selection itself.
        /// </summary>
        private void ListBox_MouseDblClick(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.RunTryCatchBlock(() =>
            {
                if (__listBreakpoints.SelectedItems.Count > 0)
                {
                    MainWindow.Instance.NavigateTo(__listBreakpoints.SelectedItems[0] as IBreakpoint);
                }
            });
        }

        #endregion


        #endregion

        /// <summary>
        /// update the data bindings to all the check boxes. Have to specifically do it on this control
        /// as it is a menu item in a listbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEnabledCheck_Changed(object sender, RoutedEventArgs e)
        {
            // The sender is the checkbox in one list row, and its DataContext is that row's
            // breakpoint.
            CheckBox chb = sender as CheckBox;
            if (chb != null)
            {
                IBreakpoint bp = chb.DataContext as IBreakpoint;
                if (bp != null)
                {
                    MainWindow.Instance.RunTryCatchBlock(() =>
                    {
                        // An indeterminate (null) IsChecked is written as false.
                        bp.IsBkpEnabled = chb.IsChecked.GetValueOrDefault();
                    });
                }

                // Re-reads the bound source so the checkbox shows the breakpoint's real
                // IsBkpEnabled, even if the setter kept another value or threw inside
                // RunTryCatchBlock.
                var binding = chb.GetBindingExpression(CheckBox.IsCheckedProperty);
                if (binding != null)
                {
                    binding.UpdateTarget();
                }
            }
        }
        private static bool IsFunctionalityEnable(string key)
        {
            // With no functionalities manager, every key is treated as available.
            return (App.Current.FunctionalitiesManager == null) || App.Current.FunctionalitiesManager.IsAvailable(key);
        }

        /// <summary>
        /// These keys must match the ones registered in BreakpointsToolFactory.
        /// </summary>
        public bool CanEnalbeOrDisableBreakpoints { get { return IsFunctionalityEnable("MP.DebugBreakpoint.Enable_Disable"); } }
        public bool CanDeleteBreakpoints { get { return IsFunctionalityEnable("MP.DebugBreakpoint.Delete"); } }

        /// <summary>
        /// Registers the four breakpoint functionalities, each with the same string as title and
        /// description, an icon and a path under the breakpoints window.
        /// </summary>
        public class BreakpointsToolFactory : ToolFactory<BreakpointsControl>
        {
            public BreakpointsToolFactory(ToolPositionSettings defaultPosition) : base(defaultPosition)
            {
                RegisterFunctionality(
                    "MP.DebugBreakpoint.Toggle",
                    StringTable.mhToggleBreakpoint,
                    StringTable.mhToggleBreakpoint,
                    IconSet.ProgramBreakpointToggleIcon,
                    GetBreakpointPath());

                RegisterFunctionality(
                    "MP.DebugBreakpoint.Delete",
                    StringTable.StrDeleteBreakpoints,
                    StringTable.StrDeleteBreakpoints,
                    Themes.IconSet.ProgramBreakpointsRemoveAllIcon,
                    GetBreakpointPath());

                RegisterFunctionality(
                    "MP.DebugBreakpoint.Enable_Disable",
                    StringTable.StrEnable_Disable_Breakpoints,
                    StringTable.StrEnable_Disable_Breakpoints,
                    Themes.IconSet.ProgramBreakpointEnableIcon,
                    GetBreakpointPath());

                RegisterFunctionality(
                    "MP.DebugBreakpoint.Manager",
                    StringTable.StrBreakpointsManager,
                    StringTable.StrBreakpointsManager,
                    IconSet.ProgramBreakpointsIcon,
                    GetBreakpointPath());
            }

            /// <summary>
            /// A new path is built on every call, so each registration gets its own instance.
            /// </summary>
            private static FunctionalityPath GetBreakpointPath()
            {
                // clone the path so that we don't affect the global functionalities path
                return FunctionalityPath.Build.Clone(new FunctionalityPath(StringTable.BreakpointsWindow, IconSet.ProgramBreakpointsIcon));
            }

            protected override void OnApplyConfiguration(string key)
            {
                // Item1 is the configuration and Item2 the accessibility check; a null result
                // means the key has no settings and no menu item is installed.
                var settings = GetFunctionalitySettings(key);
                if (settings != null)
                {
                    InstallUIComponents(settings.Item1, settings.Item2);
                }
            }

            /// <summary>
            /// For "MP.DebugBreakpoint.Delete" or any other unlisted key this returns an item with
            /// no UI component. If the resource is not a MenuItem, the as-cast passes null.
            /// </summary>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var item = new FunctionalityItem();
                if (functionalityKey == "MP.DebugBreakpoint.Manager")
                {
                    item.AddUIComponent(MenuBuildBreakpointsKey, null, MyResources[MenuItemResourceKey] as MenuItem, "MainWindow.Menu.Build/Run");
                }
                else if (functionalityKey == "MP.DebugBreakpoint.Toggle")
                {
                    item.AddUIComponent(MenuBuildBreakpointToggleKey, null, MyResources[MenuItemBreakpointToggleResourceKey] as MenuItem, "MainWindow.Menu.Build/Run");
                }
                else if (functionalityKey == "MP.DebugBreakpoint.Enable_Disable")
                {
                    item.AddUIComponent(MenuBuildBreakpointEnableKey, null, MyResources[MenuItemBreakpointEnableResourceKey] as MenuItem, "MainWindow.Menu.Build/Run");
                }
                return item;
            }
        }
    }
}
