/*
 * Code-behind for a single shared resource dictionary used with robot definition project items. It
 * exposes two item styles by key and handles commands and mouse events on those items. Handlers
 * take the ROBOT_DEFINITIONS_ProjectItem from the sender's or the event's DataContext. Opening
 * goes through OpenEditor, which picks a text-mode or a guided hibernation depending on whether
 * the item is running. Copying asks for a name and storage, loads a new item from the source file,
 * adds it to the project, transfers it to the controller and saves the project, and removes the
 * new item again if an exception occurs.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Pelrorix.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

using Localizable = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
    public partial class ROBOT_DEFINITIONS_ResourceDictionary
    {
        public static ROBOT_DEFINITIONS_ResourceDictionary Instance => _instance;
        /// <summary>
        /// Created once, at type initialization. The private constructor means every caller shares
        /// this one instance and its resources.
        /// </summary>
        private static ROBOT_DEFINITIONS_ResourceDictionary _instance = new ROBOT_DEFINITIONS_ResourceDictionary();
        private ROBOT_DEFINITIONS_ResourceDictionary()
        {
            InitializeComponent();
        }

        #region Single click DataGridCell TextBox editing

        /// <summary>
        /// Starts editing on a single click only for text columns; cells of other column types keep
        /// the default click behaviour.
        /// </summary>
        void TextDataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell?.Column is DataGridTextColumn)
            {
                DataGridSingleClickExtensions.DataGridCell_PreviewMouseLeftButtonDown(null, sender, e);
            }
        }

        #endregion
        #region Styles

        #region StyleROBOT_DEFINITION

        /// <summary>
        /// Looked up by key on the shared instance. The as cast yields null if the resource is
        /// missing or is not a Style.
        /// </summary>
        public static Style StyleROBOT_DEFINITION { get { return Instance["sROBOT_DEFINITION_Item"] as Style; } }

        #endregion
        #region StyleROBOT_DEFINITION_InPackage

        public static Style StyleROBOT_DEFINITION_InPackage { get { return Instance["sROBOT_DEFINITION_ItemInPackage"] as Style; } }

        #endregion

        #endregion
        #region Commands

        #region Cmd_OpenEditor

        /// <summary>
        /// The command is enabled only when the clicked element's DataContext is a project item,
        /// that item belongs to a real project, and the GuidedEdit capability is on.
        /// </summary>
        void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var fe = e.OriginalSource as FrameworkElement;
            var target = fe?.DataContext as ROBOT_DEFINITIONS_ProjectItem;
            e.CanExecute = (e.CanExecute = target != null) && target.Project.IsProject
              && ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.GuidedEdit);
        }

        void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            OpenEditor(sender);
        }

        #endregion

        #region MouseDoubleClickHandler

        /// <summary>
        /// Double-clicks that start inside a Button are ignored, so clicking a button on the item
        /// does not also open the editor.
        /// </summary>
        void MouseDoubleClickHandler(object sender, MouseButtonEventArgs args)
        {
            if ((args.OriginalSource as DependencyObject).FindVisualParent<System.Windows.Controls.Button>() != null)
                return;

            if (ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.GuidedEdit))
            {
                OpenEditor(sender);
            }
            else
            {
                // Without GuidedEdit rights, a tooltip popup with the no-rights message appears
                // under the clicked element instead.
                ShowNoEditMsg(sender as UIElement, Jalvador.SharedLibrary.Properties.Localizable.ErrCannotOpenNoRights);
            }
        }

        #endregion

        void OpenEditor(object sender)
        {
            var target = sender.GetDataContext<ROBOT_DEFINITIONS_ProjectItem>();
            if (target != null && target.Project.IsProject)
            {
                var mainWindow = MPSingletons.MainWindow;

                try
                {
                    // A running item cannot be edited in guided mode. The user is asked whether to
                    // open it in text mode instead, and any answer but Yes leaves without opening
                    // anything.
                    if (target.IsRunning && MPMessageBox.Show(MPMessageBox.Outlook.Warning, mainWindow.Window, Localizable.StrError,
                                                string.Format(Localizable.StrUnableToEdit_0_FileInGuidedModeWhileRunning_n_nWouldYouLikeToOpenInTextModeInstead_,
                                                ROBOT_DEFINITIONS_ProjectItemDescriptor.SystemTaskName),
                                                TaskDialogButton.YesNo, TaskDialogResult.No, true) != TaskDialogResult.Yes)
                    {
                        return;
                    }

                    // A running item gets a text-editor hibernation; otherwise the guided editor's
                    // shared hibernation manager is used. A null result opens nothing.
                    var hibernation =  target.IsRunning ? 
                                        ROBOT_DEFINITIONS_GuidedEditorControl.TextEditorHibernationManager.CreateHibernation(target) :
                                        Singleton<ROBOT_DEFINITIONS_GuidedEditorControl.HibernationManager>.Instance.CreateHibernation(target);

                    if (hibernation != null)
                    {
                        mainWindow.OpenDocumentContent(hibernation);
                    }
                }
                catch (Exception exception)
                {
                    // Any failure while opening is logged with its exception and shown in a
                    // message box; it is not passed on to the caller.
                    Logger.LogMessage(LogMessageType.Error, exception.Message, exception);
                    SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Ignore,
                        mainWindow.Window, SharedLibrary.Properties.Localizable.StrError, exception.Message, true);
                }
            }
        }

        /// <summary>
        /// Shows the content in a popup below the target with the prohibited icon.
        /// </summary>
        internal static void ShowNoEditMsg(UIElement target, Object content)
        {
            new TooltipPopup().Show(target, PlacementMode.Bottom,
            new IconAndMessage(SharedLibrary.Themes.IconSet.ProhibitedIcon24, content));
        }

        #region Cmd_ProgramCopy

        void Cmd_ProgramCopy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var item = e.Parameter as ROBOT_DEFINITIONS_ProjectItem;
            if (item == null)
                return;
            var project = item.Project;
            if (project == null || !project.IsProject)
                return;
            var controller = MPSingletons.Controller;
            if (controller == null)
                return;

            var cancelArgs = new UserCancelEventArgs();
            // The item can veto the copy by setting Cancel during its project check.
            item.PrepareForProjectCheck(cancelArgs);
            if (cancelArgs.Cancel)
                return;

            var mainWindow = MPSingletons.MainWindow;

            var descr = ROBOT_DEFINITIONS_ProjectItemDescriptor.DefaultTextDescriptor;
            if (descr == null)
                return;

            string itemName = item.DisplayName;
            ProgramStorage_t? storage = item.Storage;

            // The same group info goes to the naming dialog and to AddItem, so the copy lands in
            // the group that the dialog settles on.
            var storageInfo = new SelectItemGroupInfo(true, item.Group);
            // The dialog can change both itemName and storage through ref. Its false result, for
            // example on cancel, ends the copy before anything is created.
            if (!mainWindow.SelectItemNameUI(sender.GetTreeViewItemHeaderFromContextMenu(),
                                                    String.Format(SharedLibrary.Properties.Localizable.StrCopy_0_, ROBOT_DEFINITIONS_ProjectItemDescriptor.SystemTaskName),
                                                    ref itemName, new[] { descr }, ref storage, true, storageInfo))
            {
                return;
            }

            IProjectItem newItem = null;
            try
            {
                // LoadProjectItem builds the new item from the source item's file. The returned
                // disposable is released only after the item has been added to the project.
                using (descr.LoadProjectItem(mainWindow.Project, itemName, storage, item.FileNameAndPath, out newItem))
                {
                    project.AddItem(newItem, storageInfo);
                }

#region Transfer to controller
                // The storage mask follows the new item's storage: internal storage maps to the
                // internalStorage mask, and anything else to Ram.
                using (controller.BeginTransfer(null, true, (newItem.Storage == ProgramStorage_t.internalStorage) ? StorageMask.internalStorage : StorageMask.Ram))
                {
                    var errorContext = new TransferToControllerContext(TransferToControllerFlags.SubListenDialogMask, null);
                    if (!controller.TransferToController(newItem, errorContext))
                    {
                        // A failed transfer is only logged, using the controller's error text when
                        // there is one; the copy stays in the project and the project is still
                        // saved.
                        Logger.LogMessage(LogMessageType.Error, (errorContext.error?.ErrorString) ?? string.Format(Localizable.StrFailedToTransfer_0_ToController, newItem.ItemName));
                    }
                }
#endregion

                if (project.IsProject)
                {
                    project.SaveContentToFile(project.FileName, ProjectComponent.ProjectFile, FolderCleanupMode.Minimal, false);
                }
            }
#region catch (Exception)
            catch (Exception exception)
            {
                Logger.LogMessage(LogMessageType.Error, exception.Message, exception);
                SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Ignore,
                    mainWindow.Window, SharedLibrary.Properties.Localizable.StrError, exception.Message, true);
                // The rollback runs only when the chosen name resolves to the new item, so an item
                // with that name that existed before is left alone. A failure during removal is
                // logged as a warning and otherwise ignored.
                if (project.FindItemByName<IProjectItem>(itemName) == newItem)
                {
                    try
                    {
                        project.RemoveItem(newItem, true);
                    }
                    catch (Exception ex)
                    { Logger.LogMessage(LogMessageType.Warning, ex.Message, ex); }
                }
            }
#endregion
        }

        void Cmd_ProgramCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Depends only on the Copy capability; the item itself is checked in the Executed
            // handler.
            e.CanExecute = ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.Copy);
        }

        #endregion

        /// <summary>
        /// Runs Validate on the project item bound to the clicked menu item. A menu item with no
        /// such DataContext does nothing.
        /// </summary>
        void OnValidate_Click(object sender, RoutedEventArgs e)
        {
            var target = (sender as MenuItem)?.DataContext as ROBOT_DEFINITIONS_ProjectItem;
            if (target != null)
            {
                target.Validate();
            }
        }

        #endregion
    }
}
