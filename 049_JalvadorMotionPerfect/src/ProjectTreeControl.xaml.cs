/*
 * Hosts the project tree as a dockable tool window. The nested factory registers a Window menu
 * entry for it. The nested MyTool follows the tool's wake and hibernate cycle: it binds the
 * project's items and groups, tracks the active document, refreshes running programs at each
 * periodic update and saves which nodes are expanded. The control sends its commands to
 * StaticCommands with the selected item and passes the mouse wheel to the outer scroll viewer.
 * Drag and drop goes to DragDropHelper first and then to DragDropManager; the backups node never
 * accepts a drop.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.MotionPerfect
{
    public partial class ProjectTreeControl : System.Windows.Controls.UserControl, IToolControl, IHelp, ITreeViewControl
    {
        /// <summary>
        /// Returns the MyTool built in the constructor, which carries the wake, hibernate and
        /// serialization lifecycle.
        /// </summary>
        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            // Null names no element inside the control for initial focus.
            get { return null; }
        }

        public string HelpKeyword
        {
            get { return "MotionPerfect/Project_Tree"; }
        }

        #region Tool Factory

        public class ProjectTreeToolFactory : ToolFactory<ProjectTreeControl>
        {
            public ProjectTreeToolFactory(ToolPositionSettings defaultPosition, ConnectionState requiredState)
                : base(defaultPosition, requiredState, Jalvador.SharedLibrary.Functionalities.KnownFunctionalities.FileExplorer)
            {
                // The same localized string is passed as both the name and the description, and
                // the entry is placed under the Window path.
                this.RegisterFunctionality(this.CreateToolName(),
                                           MotionPerfect.LocalResources.StringTable.mhProjectTreeWindow, MotionPerfect.LocalResources.StringTable.mhProjectTreeWindow, null,
                                           SharedLibrary.Functionalities.FunctionalityPath.Window);
            }

            /// <summary>
            /// Without stored settings for the key, InstallUIComponents is not called and no menu
            /// creator is registered.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                var entry = GetFunctionalitySettings(key);
                if (entry != null) InstallUIComponents(entry.Item1, entry.Item2);
            }

            protected override SharedLibrary.Functionalities.FunctionalityItem CreateDescription(string functionalityKey)
            {
                SharedLibrary.Functionalities.FunctionalityItem description = new SharedLibrary.Functionalities.FunctionalityItem();

                // The resource is cast with 'as', so a resource that is not a MenuItem reaches
                // AddUIComponent as null.
                description.AddUIComponent(MenuWindowProjectTreeKey, null, MyResources[MenuItemresourceKey] as MenuItem, "MainWindow.Menu.Window");

                return description;
            }
        }

        /// <summary>
        /// Static initializers run in text order, so this field must stay above Factory; otherwise
        /// Factory would be built with a null position.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Left);
        public static ProjectTreeToolFactory Factory { get; } = new ProjectTreeToolFactory(_defaultPosition, ConnectionState.Disconnected);

        #endregion

        #region Private Data

        private class MyTool : ToolWithPeriodicUpdate<ProjectTreeControl>
        {
            /// <summary>
            /// Saves and restores IsExpanded for both root nodes, found by their field names; ToXml
            /// and FromXML share this table.
            /// </summary>
            private static Jalvador.SharedLibrary.UIStateSerialize.Info[] UIStateInfo =
            {
                 new Jalvador.SharedLibrary.UIStateSerialize.Info("__tviItems", TreeViewItem.IsExpandedProperty)
                ,new Jalvador.SharedLibrary.UIStateSerialize.Info("__tviBackups", TreeViewItem.IsExpandedProperty)
            };
            private ProgramTreeCommands.ActiveDocumentTracker _documentTracker;
            private IDisposable _itemsSource;

            public MyTool(ProjectTreeControl control)
                : base(control, ProjectTreeControl.Factory)
            {
                this.Title = MotionPerfect.LocalResources.StringTable.TitleProject;
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                // Grouping changes and renames are only observed for a real project. ItemsSource
                // is only replaced in that case as well.
                var proj = MainWindow.Project as Project;
                if (proj != null && proj.IsProject)
                {
                    // Removing each handler before adding it keeps a single subscription when the
                    // tool wakes more than once.
                    proj.GroupingChanged -= OnProj_GroupingChanged;
                    proj.GroupingChanged += OnProj_GroupingChanged;

                    proj.ProjectItemRenamed -= OnProj_ProjectItemRenamed;
                    proj.ProjectItemRenamed += OnProj_ProjectItemRenamed;
                }

                if (proj != null && proj.IsProject)
                {
                    ItemsSource = new ProjectItemsCollectionView(proj.Items, proj.Groups);
                }

                // Each wake makes a fresh tracker over the items node, so the previous one is
                // disposed first.
                _documentTracker?.Dispose();
                _documentTracker = new ProgramTreeCommands.ActiveDocumentTracker(this.MainWindow, _control.__tviItems);
                _documentTracker.UpdateSelectedItem();
            }

            protected override void OnHibernate()
            {
                var proj = MainWindow.Project as Project;
                if (proj != null)
                {
                    proj.GroupingChanged -= OnProj_GroupingChanged;
                    proj.ProjectItemRenamed -= OnProj_ProjectItemRenamed;
                }

                // Assigning null disposes the current collection view through the setter.
                ItemsSource = null;
                base.OnHibernate();
            }

            protected override void Dispose()
            {
                // The field is cleared before Dispose is called, so handlers running during
                // disposal see no tracker.
                var tracker = _documentTracker;
                _documentTracker = null;
                tracker?.Dispose();

                base.Dispose();
            }

            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                bool result = base.ToXml(xeContent, userSettings);
                // Returns true for user settings even when the base wrote nothing.
                if (userSettings)
                {
                    xeContent.Add(Jalvador.SharedLibrary.UIStateSerialize.UIStateToXML(_control, UIStateInfo));
                    result = true;
                }
                return result;
            }

            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
                // With user settings only the expansion state is restored. The else covers only
                // the next line, so the 250 ms rate is set only on non-user loads.
                if (userSettings)
                {
                    Jalvador.SharedLibrary.UIStateSerialize.UIStateFromXML(_control, xeToolContent, UIStateInfo);
                }
                else
                base.PeriodicUpdateRateMS = 250; // 4Hz
            }

            public override void AsyncUpdate(bool fullUpdate)
            {
                // This is the asynchronous version.
                if (Dispatcher.CurrentDispatcher == _control.Dispatcher)
                {
                    try
                    {
                        ObservableProcessCollection.UpdateRunningPrograms(_control.__tviItems);
                    }
                    catch (Exception x)
                    {
                        SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, string.Format(MotionPerfect.LocalResources.StringTable.ErrPeriodicUpdateErrorX, x.Message), x);
                    }
                }
            }

            public Object ItemsSource
            {
                get
                {
                    return _itemsSource;
                }
                // Only the IDisposable side of the value is kept, so a value that is not
                // disposable is stored as null. The old value is disposed before the new one is
                // stored. The change notice is raised only when the reference actually differs.
                private set
                {
                    if (_itemsSource != value)
                    {
                        if (_itemsSource != null)
                        {
                            _itemsSource.Dispose();
                        }
                        _itemsSource = (value as IDisposable);
                        NotifyPropertyChanged("ItemsSource");
                    }
                }
            }

            private void OnProj_GroupingChanged(object sender, EventArgs e)
            {
                // A regrouping can rebuild the tree nodes, so the active document's node is
                // selected again.
                if (_documentTracker != null)
                {
                    _documentTracker.UpdateSelectedItem();
                }
            }

            private void OnProj_ProjectItemRenamed(IProject project, ProjectItemRenamedEventArgs args)
            {
                // Expansion state is captured before the nested frame runs and restored when the
                // using block ends.
                using (TreeViewHelper.KeepUIState(_control.__treeView, _control.__tviItems))
                {
                    // The Background-priority callback ends the nested frame only after
                    // higher-priority dispatcher work has run. That lets the renamed list refresh
                    // before the state is restored.
                    DispatcherFrame df = new DispatcherFrame();
                    // Pause to allow the list to refresh
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(
                        delegate()
                        { df.Continue = false; }
                        ), DispatcherPriority.Background);
                    Dispatcher.PushFrame(df);
                }
            }
        }

        private const string MenuWindowProjectTreeKey = "MainWindow.Menu.Window.ProjectTree";
        private const string MenuItemresourceKey = "miProjectTree";

        // IToolControl implementation

        private ProjectTreeControl.MyTool _tool;

        private Jalvador.SharedLibrary.DragDropHelper _dragDropHelper;

        /// <summary>
        /// Nodes that refuse drops; the constructor fills it with the backups node.
        /// </summary>
        private readonly TreeViewItem[] _noDragDropOn;

        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            // The menu item is created lazily by the callback and is taken from the shared
            // resource dictionary.
            Factory.AddUICreator("MainWindow.Menu.Window", MenuWindowProjectTreeKey,
                         () =>
                         {
                             return MyResources[MenuItemresourceKey];
                         },
                         fConfiguration, settings);
        }

        #endregion

        #region Constructor

        public ProjectTreeControl()
        {
            // Set up the drag and drop handling;
            _dragDropHelper = new DragDropHelper(this);

            _tool = new MyTool(this);

            InitializeComponent();

            __treeView.MouseRightButtonDown += UIExtensions.FocusOnRightButtonDown<TreeViewItem>;  // so we give it keboard focus.

            // Backups are ordered by their Time property, newest first.
            this.__tviBackups.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Time", System.ComponentModel.ListSortDirection.Descending));

            // Set up the drag and drop tar location info
            _noDragDropOn = new TreeViewItem[] { __tviBackups };
        }

        private static ResourceDictionary MyResources { get { return ProjectTreeResourceDictionary.Instance; } }

        #endregion

        #region Handlers 

        private void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // An explicit command parameter wins over the tree selection. The debug and pause
            // commands below use only the selection.
            e.CanExecute = StaticCommands.OpenEditor_CanExecute(e.Parameter == null ? __treeView.SelectedItem : e.Parameter);
        }

        private void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.OpenEditor_Execute(this, e.Parameter == null ? __treeView.SelectedItem : e.Parameter);
        }

        private void Cmd_ProgramDebug_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = StaticCommands.ProgramDebug_CanExecute(__treeView.SelectedItem);
        }

        private void Cmd_ProgramDebug_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.ProgramDebug_Execute(this, __treeView.SelectedItem);
        }

        private void Cmd_ProgramPause_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = StaticCommands.ProgramPauseOrStep_CanExecute(__treeView.SelectedItem);
        }

        private void Cmd_ProgramPause_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.ProgramPauseOrStep_Execute(__treeView.SelectedItem);
        }

        private void __scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // handledEventsToo is true, so wheel events the tree has already handled still reach
            // the redirect.
            __treeView.AddHandler(MouseWheelEvent, new RoutedEventHandler(__treeView_MouseWheel), true);
        }

        private void __treeView_MouseWheel(object sender, RoutedEventArgs e)
        {
            // Redirect
            double value = ((MouseWheelEventArgs)e).Delta;
            // A positive Delta (wheel turned up) lowers the offset. For example, Delta 120 at
            // offset 300 scrolls to 180.
            double pos = __scrollViewer.VerticalOffset - value;
            __scrollViewer.ScrollToVerticalOffset(pos);
        }

        private void BackupDoubleClick_Handler(object sender, MouseButtonEventArgs args)
        {
            // Only a left double-click restores. A DataContext that is not a ProjectBackup is
            // passed on as null.
            if (args.ChangedButton == MouseButton.Left)
            {
                // Attempt to restore.
                StaticCommands.ProjectRestoreBackup((sender as FrameworkElement)?.DataContext as ProjectBackup);
            }
        }

        private void OnTreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragDropHelper.OnMouseDown(e.OriginalSource as FrameworkElement, e);
        }

        private void OnTreeViewPreviewMouseMove(object sender, MouseEventArgs e)
        {
            _dragDropHelper.OnMouseMove(e.OriginalSource as FrameworkElement, e);
        }

        public TreeViewItem GetNode(string name)
        {
            // Maps a root node's field name to the node itself and returns null for any other
            // name.
            switch (name)
            {
                case nameof(__tviBackups): return __tviBackups;
                case nameof(__tviItems): return __tviItems;
                default: return null;
            }
        }

        private void OnTreeView_DragOver(object sender, DragEventArgs e)
        {
            // Starting with None means every early exit shows a refused drop.
            e.Effects = DragDropEffects.None;
            if (!(e.OriginalSource is FrameworkElement s)) { e.Handled = true; return; }

            TreeViewItem tvi = TreeViewHelper.FindTreeViewItem(s);
            if (tvi == null || _noDragDropOn.Contains(tvi)) { e.Handled = true; return; }

            // The helper gets the first chance. If it marks the event handled, the effects it set
            // are kept.
            _dragDropHelper.OnDragOver(tvi, e);
            if (e.Handled) return;

            IGroupableItem gi = e.Data.GetData(typeof(IGroupableItem)) as IGroupableItem;
            if (gi == null) { e.Handled = true; return; }

            bool canDrop = false;
            // Dropping on the items root passes a null target, which stands for the top level.
            if (this.__tviItems == tvi)
            {
                canDrop = DragDropManager.CanDrop(null, gi);
            }
            else
            {
                canDrop = DragDropManager.CanDrop(tvi.DataContext, gi);
            }

            if (canDrop)
            {
                // Indicate successful dropping.
                e.Effects = DragDropEffects.Move;
            }

            e.Handled = true;
        }

        private void OnTreeView_Drop(object sender, DragEventArgs e)
        {
            // Checks the same cases as DragOver. Paths that return early leave the event
            // unhandled.
            if (!(e.OriginalSource is DependencyObject s)) return;
            TreeViewItem tvi = TreeViewHelper.FindTreeViewItem(s);
            if (tvi == null || _noDragDropOn.Contains(tvi)) return;

            _dragDropHelper.DoDrop(tvi, e);
            if (e.Handled) return;

            IGroupableItem gi = e.Data.GetData(typeof(IGroupableItem)) as IGroupableItem;
            if (gi == null) return;
            if (this.__tviItems == tvi)
            {
                // The root node again maps to a null target; any other node passes its
                // DataContext.
                DragDropManager.Drop(null, gi, _tool.MainWindow.ProjectManager);
            }
            else
            {
                DragDropManager.Drop(tvi.DataContext, gi, _tool.MainWindow.ProjectManager);
            }

            e.Handled = true;
        }

        #endregion
    }
}
