namespace Jalvador.PlugIns.RecipeSupport
{
    /// <summary>
    /// Provides resource dictionaries for the program item editors.
    /// </summary>
    public partial class RecipeItemResourceDictionary
    {

        /// <summary>
        /// Whether the command is enabled to open the selected program item and
        /// opens the program item editor.
        /// </summary>
        public static readonly System.Windows.Input.RoutedUICommand Cmd_OpenItem = new System.Windows.Input.RoutedUICommand(SharedLibrary.Properties.Localizable.StrOpen, "Cmd_OpenItem", typeof(RecipeItemResourceDictionary));

        /// <summary>
        /// Whether the command is enabled to delete the selected program item and
        /// deletes the item.
        /// </summary>
        public static readonly System.Windows.Input.RoutedUICommand Cmd_DeleteItem = new System.Windows.Input.RoutedUICommand(SharedLibrary.Properties.Localizable.CmdDelete, "Cmd_DeleteItem", typeof(RecipeItemResourceDictionary));

        /// <summary>
        /// Whether the command is enabled to rename the selected program item and renames the program item.
        /// </summary>
        public static readonly System.Windows.Input.RoutedUICommand Cmd_RenameItem = new System.Windows.Input.RoutedUICommand(SharedLibrary.Properties.Localizable.StrRename, "Cmd_RenameItem", typeof(RecipeItemResourceDictionary));

        /// <summary>
        /// Each UI thread gets its own dictionary, because WPF resources such as styles and context
        /// menus belong to the dispatcher that created them.
        /// </summary>
        [System.ThreadStatic]
        private static RecipeItemResourceDictionary _instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecipeItemResourceDictionary"/> class.
        /// </summary>
        public RecipeItemResourceDictionary()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the current <see cref="RecipeItemResourceDictionary"/>.
        /// </summary>
        public static RecipeItemResourceDictionary Instance
        {
            get
            {
                // Created lazily on first access from a given thread. Later reads on that thread
                // return the same dictionary, so its styles are shared.
                if (_instance == null)
                {
                    _instance = new RecipeItemResourceDictionary();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Style used for the program item tree view items.
        /// </summary>
        public static System.Windows.Style RecipeTreeViewItemStyle
        {
            // Returns null, not an exception, if the key is missing or the resource is not a
            // Style.
            get => RecipeItemResourceDictionary.Instance["ItemStyle"] as System.Windows.Style;
        }

        /// <summary>
        /// Style used for the program item tree view items that are within a package.
        /// </summary>
        public static System.Windows.Style RecipeTreeViewItemStyleInPackage
        {
            get => RecipeItemResourceDictionary.Instance["ItemStyleInPackage"] as System.Windows.Style;
        }

        #region Command handling

        /// <summary>
        /// Executing the open item command, from the context-menu command or via double-clicking
        /// the program item tree view item. Opens the program item editor.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Cmd_OpenItem_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) => OpenItem(sender);

        /// <summary>
        /// Opening needs a FrameworkElement whose DataContext is a RecipeItem. Any other
        /// DataContext does nothing, but a sender that is not a FrameworkElement throws.
        /// </summary>
        private static void OpenItem(object sender)
        {
            if ((sender as System.Windows.FrameworkElement).DataContext is RecipeItem item)
            {
                RecipeItemEditor.RequestOpenEditor(item.Project.MainWindow, item);
            }
        }

        /// <summary>
        /// Determines whether the selected program item can be opened.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Cmd_OpenItem_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var fe = sender as System.Windows.FrameworkElement;

            // Opening needs both a RecipeItem under the element and the CanOpen capability on the
            // recipe item type. Handled stops the query from routing further up the tree.
            e.CanExecute = fe != null && fe.DataContext is RecipeItem && RecipeItemFactory._recipeItemDescriptor.IsCapabilityEnabled(SharedLibrary.ProjectItemTypeCapabilities.UserCanEdit);
            e.Handled = true;
        }

        /// <summary>
        /// Launches the open item command when the user doulb-clicks a program item in the tree view.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void MouseDoubleClickHandler(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click without open rights shows a tooltip next to the tree item instead of
            // failing silently.
            if (RecipeItemFactory._recipeItemDescriptor.IsCapabilityEnabled(SharedLibrary.ProjectItemTypeCapabilities.UserCanEdit))
            {
                // Uses OriginalSource, not sender, so the DataContext comes from the element that
                // was actually clicked.
                OpenItem(e.OriginalSource);
            }
            else
            {
                ShowNoEditMsg(sender as System.Windows.UIElement, SharedLibrary.Properties.Localizable.ErrCannotOpenNoRights);
            }
        }

        /// <summary>
        /// Shows the no edit MSG.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="content">The content.</param>
        internal static void ShowNoEditMsg(System.Windows.UIElement target, object content) => new SharedLibrary.TooltipPopup().Show(target, System.Windows.Controls.Primitives.PlacementMode.Bottom, new SharedLibrary.IconAndMessage(SharedLibrary.Themes.IconSet.ProhibitedIcon24, content));

        /// <summary>
        /// Command handler for deleting the selected program item.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Cmd_DeleteItem_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if ((sender as System.Windows.FrameworkElement).DataContext is RecipeItem item)
            {
                // The deletion asks for confirmation in a red Yes/No dialog with No as the
                // default, so pressing Enter does not delete.
                var dlg = new Pelrorix.Windows.Controls.TaskDialog();

                dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                dlg.TaskDialogWindow.ShowInTaskbar = false;
                dlg.Header = SharedLibrary.Properties.Localizable.StrDeleteItem;
                SharedLibrary.MPMessageBox.SetOutlook(dlg, SharedLibrary.MPMessageBox.Outlook.Red);
                dlg.Detail = null;
                // Owner and ParentWindow are both set to the window that holds the sender, so the
                // dialog stays above it.
                dlg.TaskDialogWindow.Owner = dlg.ParentWindow = System.Windows.Window.GetWindow(sender as System.Windows.DependencyObject);
                dlg.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.YesNo;
                dlg.DefaultResult = Pelrorix.Windows.Controls.TaskDialogResult.No;

                // The action is the dialog content, which lets the user choose whether local files
                // are removed too; an unanswered choice counts as false.
                var action = new SharedLibrary.DeleteProgramAction(dlg.TaskDialogWindow, new object[] { item });

                dlg.Content = action;

                // Closing the dialog or choosing No leaves the project untouched.
                if (dlg.Show() != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                {
                    return;
                }

                try
                {
                    (item.Project as SharedLibrary.IProject)?.RemoveItem(item, action.RemoveLocalFiles.GetValueOrDefault());

                    // The RobotPrograms component is saved right after the removal, and only for a
                    // real project, so the file on disk matches the tree.
                    SharedLibrary.IProject project = item.Project;
                    if (project.IsProject)
                    {
                        project.SaveContentToFile(project.FileName, SharedLibrary.ProjectComponent.ProjectFile, SharedLibrary.FolderCleanupMode.Minimal, false);
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure during removal or saving is logged and not rethrown, so the UI
                    // carries on.
                    SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Command handler for detecting whether delection of the selected program item is allowed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Cmd_DeleteItem_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) => e.CanExecute = RecipeItemFactory._recipeItemDescriptor.IsCapabilityEnabled(SharedLibrary.ProjectItemTypeCapabilities.UserCanDelete);

        /// <summary>
        /// Command handler for renaming the program item.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Cmd_RenameItem_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Rename runs only when the item supports renaming and is renamable at that moment.
            // This repeats the CanExecute check, since state may have changed.
            if (sender is System.Windows.FrameworkElement fe && fe.DataContext is SharedLibrary.INamedItem nItem)
            {
                if (nItem.IsSupportRename && nItem.CanRename)
                {
                    nItem.Rename(SharedLibrary.UIExtensions.GetTreeViewItemHeaderFromContextMenu(fe));
                }
            }
        }

        /// <summary>
        /// Command handler for determining whether renaming the selected program item is allowed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Cmd_RenameItem_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        => e.CanExecute = sender is System.Windows.FrameworkElement fe && fe.DataContext is SharedLibrary.INamedItem nItem && nItem.IsSupportRename && nItem.CanRename;

        #endregion
    }
}
