/*
 * Supplies the styles and context menus used by the program, controller, data-type and variable
 * trees, and the routed commands that act on items in those trees. The style and menu properties
 * look up fixed keys in this dictionary's XAML resources. Most command handlers first resolve
 * their parameter to a controller-side remote state, taken either directly or from a project
 * item's RemoteState, and then check the controller's state before acting. The public static
 * CanExecute/Execute methods hold the logic so other code can call them, and the private handlers
 * only pass the routed-event arguments through. The program-conversion commands share one
 * sequence: pick a name, remove the existing item or transfer the program from the controller,
 * load and add the new item, upload and check it, then sync its metadata. The nested
 * ActiveDocumentTracker follows the main window's active document and walks its data path to
 * select the matching tree node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Global;
using Pelrorix.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Automation;
using Jalvador.MotionPerfect.Tools.GlobalData;
using Jalvador.SharedLibrary.Themes;
using Jalvador.Themes;
using IconSet = Jalvador.SharedLibrary.Themes.IconSet;

using Jalvador.MotionPerfect.ProjectCheck;
using Jalvador.MotionPerfect.Tools;
using Jalvador.MotionPerfect.Tools.UnifiedAPIAccessConfiguration;

namespace Jalvador.MotionPerfect {
	/// <summary>
	/// Interaction logic for ProgramTreeCommands.xaml
	/// </summary>
	public partial class ProgramTreeCommands : ResourceDictionary {
        /// <summary>
        /// Because of [ThreadStatic], each thread sees its own copy of this field, so every thread
        /// that reads Instance builds and keeps its own dictionary. WPF objects such as ContextMenu
        /// belong to the thread that created them, so per-thread copies keep the resources usable
        /// on the thread that asks for them.
        /// </summary>
        [ThreadStatic]
        private static ProgramTreeCommands _instance;

        /// <summary>
        /// Lazily creates the dictionary the first time the current thread asks for it. No locking
        /// is needed because the backing field is never shared between threads.
        /// </summary>
        public static ProgramTreeCommands Instance {
            get {
                if (_instance == null) {
                    _instance = new ProgramTreeCommands();
                }
                return _instance;
            }
        }

        /// <summary>
        /// InitializeComponent loads the XAML half of this dictionary. Every key lookup in the
        /// properties below depends on those resources being loaded.
        /// </summary>
        public ProgramTreeCommands() {
            InitializeComponent();
        }

        #region Programs styles

        #region Tree

        /// <summary>
        /// Each resource property indexes the dictionary by key and casts with `as`. A missing key,
        /// or a resource of another type, yields null instead of throwing, so callers must allow
        /// for null.
        /// </summary>
        public Style SyncModeItemGroupTreeViewItemStyle {
            get {
                return this["SyncModeItemGroupTreeViewItemStyle"] as Style;
            }
        }

        /// <summary>
        /// The resource key differs from the property name ("SyncModeGroupNormalItemContextMenu").
        /// Any rename in the XAML must match this string exactly, or the property silently returns
        /// null.
        /// </summary>
        public ContextMenu SyncModeItemGroupNormalContextMenu {
            get {
                return this["SyncModeGroupNormalItemContextMenu"] as ContextMenu;
            }
        }

        public ContextMenu SyncModeItemGroupPackageContextMenu {
            get {
                return this["SyncModeGroupPackageItemContextMenu"] as ContextMenu;
            }
        }

        /// <summary>
        /// This menu is stored under the key "SyncModeRobotProgramsContextMenu", which again
        /// differs from the property name.
        /// </summary>
        public ContextMenu SyncModeItemGroupRobotProjectContextMenu {
            get {
                return this["SyncModeRobotProgramsContextMenu"] as ContextMenu;
            }
        }

        public Style ToolModeItemGroupTreeViewItemStyle {
            get {
                return this["ToolModeItemGroupTreeViewItemStyle"] as Style;
            }
        }

        #endregion

        #region Controller

        public Style ControllerTreeRemoteItemsStyle {
            get {
                return this["ControllerTreeRemoteItemsStyle"] as Style;
            }
        }

        #endregion

        #region Robot Programs

        public Style RobotProgramItemStyle {
            get {
                return this["RobotProgramItemStyle"] as Style;
            }
        }

        #endregion

        #endregion

        #region DataType Styles

        public Style DataTypeItemStyle {
            get {
                return this["DataTypeTreeViewItemStyle"] as Style;
            }
        }

        #endregion

        #region Unified API Access Styles

        /// <summary>
        /// The value is read with `as Style`, so whatever is stored under this key is returned only
        /// if it actually is a Style. Otherwise this property yields null.
        /// </summary>
        public Style UnifiedAPIAccessItemStyle {
            get {
                return this["UnifiedAPIAccessHeaderTemplate"] as Style;
            }
        }

        #endregion

        #region Variables Styles

        public Style VariablesItemStyle {
            get {
                return this["VariablesTreeViewItemStyle"] as Style;
            }
        }

        #endregion

        #region Local commands

        /// <summary>
        /// The command objects are static, so they are shared by every thread, unlike the
        /// per-thread dictionary instance. Their display text comes from the localized string
        /// tables, and the owner type is this class.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramProperties = new RoutedUICommand(Localizable.StrProperties_, "Cmd_ProgramProperties", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_ConvertToText = new RoutedUICommand(StringTable.Cmd_ConvertToText, "Cmd_ConvertToText", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_ConvertToBin = new RoutedUICommand(StringTable.Cmd_ConvertToBin, "Cmd_ConvertToBin", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_OpenTempEditor = new RoutedUICommand(StringTable.StrOpen_ReadOnly, "Cmd_OpenTempEditor", typeof(ProgramTreeCommands));
        /// <summary>
        /// Several commands reuse the same caption (mhEdit, CmdRename, CmdCopy, CmdDelete). Only
        /// the command object tells them apart, so a binding must reference the right field and not
        /// rely on the text.
        /// </summary>
        public static RoutedUICommand Cmd_OpenDataType = new RoutedUICommand(StringTable.mhEdit, "Cmd_OpenDataType", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_RenameDataType = new RoutedUICommand(StringTable.CmdRename, "Cmd_RenameDataType", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_CopyDataType = new RoutedUICommand(StringTable.CmdCopy, "Cmd_CopyDataType", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_DeleteDataType = new RoutedUICommand(Localizable.CmdDelete, "Cmd_DeleteDataType", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_OpenVariable = new RoutedUICommand(StringTable.mhEdit, "Cmd_OpenVariable", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_RenameVariable = new RoutedUICommand(StringTable.CmdRename, "Cmd_RenameVariable", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_CopyVariable = new RoutedUICommand(StringTable.CmdCopy, "Cmd_CopyVariable", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_DeleteVariable = new RoutedUICommand(Localizable.CmdDelete, "Cmd_DeleteVariable", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_OpenRobotTreeWindow = new RoutedUICommand(StringTable.mhOpenRobotTreeWindow, "Cmd_OpenRobotTreeWindow", typeof(ProgramTreeCommands));
        public static RoutedUICommand Cmd_OpenUnifiedAPIAccess = new RoutedUICommand(StringTable.mhEdit, "Cmd_OpenUnifiedAPIAccess", typeof(ProgramTreeCommands));

        #region Handlers

        /// <summary>
        /// The parameter may be the remote state itself or a project item that carries one. Setting
        /// ContinueRouting to false stops the query from bubbling to outer bindings, so this answer
        /// is final for the element.
        /// </summary>
        private void Cmd_ProgramProperties_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            RemoteStateBase rs = e.Parameter as RemoteStateBase;
            if (rs == null) {
                IProjectItem proj = e.Parameter as IProjectItem;
                rs = proj == null ? null : proj.RemoteState as RemoteStateBase;
            }
            e.CanExecute = rs != null;
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Unlike the CanExecute handler, this keeps proj outside the fallback, because the
        /// properties window takes both values. proj is null when the parameter was already a
        /// RemoteStateBase. Nothing happens if there is no main window; otherwise the dialog is
        /// centred on the element that raised the command.
        /// </summary>
        private void Cmd_ProgramProperties_Execute(object sender, ExecutedRoutedEventArgs e) {
            RemoteStateBase rs = e.Parameter as RemoteStateBase;
            IProjectItem proj = e.Parameter as IProjectItem;
            if (rs == null) {
                rs = proj == null ? null : proj.RemoteState as RemoteStateBase;
            }

            if (rs != null) {
                MainWindow mwnd = MainWindow.Instance;
                if (mwnd != null) {
                    ProgramPropertiesWindow wnd = new ProgramPropertiesWindow(rs, proj);
                    mwnd.ShowChildDialog(sender as FrameworkElement, wnd, true, WindowLocation.CenterElement);
                }
            }
        }

        /// <summary>
        /// Enabled only when all five conditions hold: a remote state exists, its type is a text
        /// type, it lives in internal storage, and its controller is both connected and
        /// synchronized.
        /// </summary>
        private void Cmd_ConvertToText_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            RemoteStateBase rs = e.Parameter as RemoteStateBase;
            if (rs == null) {
                IProjectItem proj = e.Parameter as IProjectItem;
                rs = proj == null ? null : proj.RemoteState as RemoteStateBase;
            }

            e.CanExecute = rs != null && rs.Type.IsTextType() && rs.Storage == ProgramStorage_t.internalStorage &&
                    rs.Controller.IsConnected && rs.Controller.IsSynchronized;

            e.ContinueRouting = false;
        }

        /// <summary>
        /// Runs the same parameter resolution and controller checks as the CanExecute handler again
        /// before changing the project.
        /// </summary>
        private void Cmd_ConvertToText_Execute(object sender, ExecutedRoutedEventArgs e) {
            RemoteStateBase rs = e.Parameter as RemoteStateBase;
            if (rs == null) {
                IProjectItem proj = e.Parameter as IProjectItem;
                rs = proj == null ? null : proj.RemoteState as RemoteStateBase;
            }

            if (rs != null && rs.Type.IsTextType() &&
                    rs.Controller.IsConnected && rs.Controller.IsSynchronized) {
                MainWindow mwnd = MainWindow.Instance;
                if (mwnd != null) {
                    string name = rs.DisplayName;
                    // Both name and storage are passed by ref to the naming dialog, which may
                    // change them. The name starts as the program's display name and the storage
                    // starts as internal.
                    ProgramStorage_t? storage = ProgramStorage_t.internalStorage;
                    SelectItemGroupInfo groupInfo = new SelectItemGroupInfo(
                        true, // Select group
                        null // Initial group
                        );
                    if (rs.Type.IsTextType()) {
                        // The dialog offers only the text-file descriptor. A false result ends the
                        // command before any project change is made.
                        if (!mwnd.SelectItemNameUI(sender.GetTreeViewItemHeaderFromContextMenu(), StringTable.TitleSaveFileAs___, ref name, new List<IItemDescriptorBase>{
                                NativeProjectItemFactory._cidTXT}, ref storage, false, groupInfo, WindowLocation.CenterOwner, null)) {
                            return;
                        }
                    } else {
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Yellow, mwnd.Window, StringTable.TitleSaveProgramAsText,
                                StringTable.StrAreYouSureYouWantToSaveProgramAsText, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes) {
                            return;
                        }
                    }

                    // item is declared outside the try block so that the catch block can remove an
                    // item that was added before the failure.
                    IProjectItem item = null;
                    try {
                        // The full path is built from the name the user chose, not from the
                        // controller-side display name.
                        string filePath = mwnd.Project.GetProgramFullPath(name);
                        // Looks up an existing project item that wraps this exact remote state by
                        // reference. If one exists, it is removed with false as the second
                        // argument. Only when none exists is the program transferred from the
                        // controller into filePath, using its original name, type and storage.
                        item = mwnd.Project.Items.FirstOrDefault(i => i.RemoteState == rs);
                        if (item != null) {
                            mwnd.Project.RemoveItem(item, false);
                        } else {
                            rs.Controller.TransferFromController(filePath, rs.DisplayName, rs.Type, rs.Storage);
                        }

                        // The loader returns a disposable scope along with the new item. Inside it
                        // the steps run in a fixed order: add to the project, upload and check
                        // against the controller, load the content, then notify that the user
                        // added the item.
                        using (NativeProjectItemFactory._cidTXT.LoadProjectItem(mwnd.Project, name, storage, filePath, out item)) {
                            if (item != null) {
                                mwnd.Project.AddItem(item, new SelectItemGroupInfo(false, item.Group));
                                ProgramUploadCheck.UploadAndCheck(item, false, null, rs.Controller as Controller, mwnd, null);
                                item.LoadContent();
                                item.OnAddedByUser(sender as FrameworkElement, ItemOrigin.User);
                            }
                        }

                        // Metadata is synchronized only after the load scope has been disposed,
                        // and only the modified date is synced, from the same controller.
                        if (item != null) {
                            item.SynchronizeMetadata(rs.Controller, ProjectItemSyncAction.SynchronizeModifiedDate);
                        }
                    } catch (Exception exc) {
                        // On failure, any item already created is removed with true as the second
                        // argument. An error during that removal is only logged as a warning, so
                        // the original exception still reaches ResyncProject.
                        try {
                            if (item != null) {
                                mwnd.Project.RemoveItem(item, true);
                            }
                        } catch (Exception exc2) {
                            Logger.LogMessage(LogMessageType.Warning, exc2.Message, exc2);
                        }
                        mwnd.ResyncProject(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only for a non-text, non-encrypted program in internal storage on a connected
        /// and synchronized controller.
        /// </summary>
        private void Cmd_ConvertToBin_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            RemoteStateBase rs = e.Parameter as RemoteStateBase;
            if (rs == null) {
                IProjectItem proj = e.Parameter as IProjectItem;
                rs = proj == null ? null : proj.RemoteState as RemoteStateBase;
            }

            e.CanExecute = rs != null && !rs.Type.IsTextType() && !rs.Type.IsEncrypted() && rs.Storage == ProgramStorage_t.internalStorage &&
                rs.Controller.IsConnected && rs.Controller.IsSynchronized;
            // Even when the state checks pass, the command stays disabled unless a descriptor is
            // registered for this name with binary type and internal storage.
            if (e.CanExecute) {
                // Make sure the correct project item type is registered
                var descriptor = RegistryProjectItemDescriptors.FindDescriptor(rs.DisplayName, ProgramType_t.binary, ProgramStorage_t.internalStorage);
                if (descriptor == null) {
                    e.CanExecute = false;
                }
            }
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Follows the same remove-or-transfer, load, add, upload and sync sequence as the text
        /// conversion. It differs in two ways: it needs the registered binary descriptor, and it
        /// shows no confirmation box.
        /// </summary>
        private void Cmd_ConvertToBin_Execute(object sender, ExecutedRoutedEventArgs e) {
            RemoteStateBase rs = e.Parameter as RemoteStateBase;
            if (rs == null) {
                IProjectItem proj = e.Parameter as IProjectItem;
                rs = proj == null ? null : proj.RemoteState as RemoteStateBase;
            }

            if (rs != null && !rs.Type.IsTextType() && !rs.Type.IsEncrypted() &&
                    rs.Controller.IsConnected && rs.Controller.IsSynchronized) {
                // The descriptor is looked up by the original display name before the dialog runs.
                // It is then both the only choice in the dialog and the loader, even if the user
                // picks a different name.
                var descriptor = RegistryProjectItemDescriptors.FindDescriptor(rs.DisplayName, ProgramType_t.binary, ProgramStorage_t.internalStorage);
                if (descriptor == null) {
                    return;
                }
                MainWindow mwnd = MainWindow.Instance;
                if (mwnd != null) {
                    string name = rs.DisplayName;
                    ProgramStorage_t? storage = ProgramStorage_t.internalStorage;
                    SelectItemGroupInfo groupInfo = new SelectItemGroupInfo(
                        true, // Select group
                        null // Initial group
                        );

                    if (!mwnd.SelectItemNameUI(sender.GetTreeViewItemHeaderFromContextMenu(), StringTable.TitleSaveFileAs___, ref name, new List<IItemDescriptorBase>{
                            descriptor}, ref storage, false, groupInfo, WindowLocation.CenterOwner, null)) {
                        return;
                    }

                    IProjectItem item = null;
                    try {
                        string filePath = mwnd.Project.GetProgramFullPath(name);
                        item = mwnd.Project.Items.FirstOrDefault(i => i.RemoteState == rs);
                        if (item != null) {
                            mwnd.Project.RemoveItem(item, false);
                        } else {
                            rs.Controller.TransferFromController(filePath, rs.DisplayName, rs.Type, rs.Storage);
                        }

                        using (descriptor.LoadProjectItem(mwnd.Project, name, storage, filePath, out item)) {
                            if (item != null) {
                                mwnd.Project.AddItem(item, new SelectItemGroupInfo(false, item.Group));
                                ProgramUploadCheck.UploadAndCheck(item, false, null, rs.Controller as Controller, mwnd, null);
                                item.LoadContent();
                                item.OnAddedByUser(sender as FrameworkElement, ItemOrigin.User);
                            }
                        }

                        if (item != null) {
                            item.SynchronizeMetadata(rs.Controller, ProjectItemSyncAction.SynchronizeModifiedDate);
                        }
                    } catch (Exception exc) {
                        try {
                            if (item != null) {
                                mwnd.Project.RemoveItem(item, true);
                            }
                        } catch (Exception exc2) {
                            Logger.LogMessage(LogMessageType.Warning, exc2.Message, exc2);
                        }
                        mwnd.ResyncProject(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts any IProjectItemRemoteState, not only RemoteStateBase, or a project item's
        /// RemoteState. It requires a connected controller in channel mode and a text-type program,
        /// but not a synchronized controller.
        /// </summary>
        public static bool OpenTempEditor_CanExecute(object parameter) {
            IProjectItemRemoteState rs = parameter as IProjectItemRemoteState;
            if (rs == null) {
                IProjectItem proj = parameter as IProjectItem;
                rs = proj == null ? null : proj.RemoteState;
            }
            IController c = rs != null ? rs.Controller : null;

            return c != null && c.IsConnected && c.IsInChannelMode && rs != null && rs.Type.IsTextType();
        }
        /// <summary>
        /// Repeats the CanExecute checks, then opens a tool window whose reference name is built
        /// from the item name. For example, two requests for the same item name produce the same
        /// reference name.
        /// </summary>
        public static void OpenTempEditor_Execute(object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                IProjectItemRemoteState rs = parameter as IProjectItemRemoteState;
                if (rs == null) {
                    IProjectItem proj = parameter as IProjectItem;
                    rs = proj == null ? null : proj.RemoteState;
                }
                IController c = rs != null ? rs.Controller : null;
                if (c != null && c.IsConnected && c.IsInChannelMode && rs != null && rs.Type.IsTextType()) {
                    mwnd.OpenToolWindow(TempFileViewerControl.Factory.CreateRefName(rs.ItemName), true);
                }
            }
        }
        private void Cmd_OpenTempEditor_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.OpenTempEditor_Execute(e.Parameter);
        }
        private void Cmd_OpenTempEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.OpenTempEditor_CanExecute(e.Parameter);
        }
        /// <summary>
        /// Enabled for any DataType, with no read-only check, because this command only opens the
        /// editor.
        /// </summary>
        public static bool OpenDataTypeEditor_CanExecute(object parameter) {
            return parameter is DataType;
        }
        /// <summary>
        /// Opens the global data-types editor. It then navigates to the type only if the returned
        /// window implements INavigator&lt;IGlobalItem&gt;; otherwise the editor simply opens.
        /// </summary>
        public static void OpenDataTypeEditor_Execute(object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                DataType type = parameter as DataType;
                var toolWnd = mwnd.OpenToolWindow(GlobalDataTypesEditorControl.Factory, true);
                INavigator<IGlobalItem> nav = toolWnd as INavigator<IGlobalItem>;
                if (nav != null) {
                    nav.NavigateTo(type);
                }
            }
        }
        private void Cmd_OpenDataTypeEditor_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.OpenDataTypeEditor_Execute(e.Parameter);
        }
        private void Cmd_OpenDataTypeEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.OpenDataTypeEditor_CanExecute(e.Parameter);
        }

        /// <summary>
        /// `Manager?.IsReadOnly == false` is false both when the manager is read-only and when
        /// there is no manager, because null does not equal false. Both cases disable the command.
        /// </summary>
        public static bool RenameDataTypeEditor_CanExecute(object parameter) {
            DataType type = parameter as DataType;
            return type != null && type.Manager?.IsReadOnly == false;
        }
        /// <summary>
        /// There is no null check on type, so this relies on callers having passed CanExecute,
        /// which guarantees a DataType with a manager. Any exception from the dialog or the edit is
        /// reported against the sender.
        /// </summary>
        public static void RenameDataTypeEditor_Execute(object sender, object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                DataType type = parameter as DataType;
                try {
                    // Get name
                    string newName = RenameDlg.ShowRenameDlg(sender as FrameworkElement, type.DisplayName, (s, n) => {
                        string reason = string.Empty;
                        if (!GlobalDataManager.ValidateNewTypeName(n, type.Manager.Types.Except(new[] { type }), type.Manager.Project, false, out reason)) {
                            s.ShowNameProblemTooltip(reason);
                            return false;
                        }
                        return true;
                    }, mwnd, WindowLocation.CenterOwner);

                    // When the returned name equals the current one, no editor is created and
                    // nothing changes.
                    if (newName != type.DisplayName) {
                        // The editor object scopes the change and is disposed right after the
                        // rename.
                        using (var editor = type.Manager.CreateDataTypeEditor()) {
                            editor.RenameType(type, type.DisplayName, newName);
                        }
                    }
                } catch (Exception exc) {
                    MPErrorReport.ReportError(sender, Localizable.StrError, exc);
                }
            }
        }
        private void Cmd_RenameDataTypeEditor_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.RenameDataTypeEditor_Execute(sender, e.Parameter);
        }
        private void Cmd_RenameDataTypeEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.RenameDataTypeEditor_CanExecute(e.Parameter);
        }

        public static bool CopyDataTypeEditor_CanExecute(object parameter) {
            DataType type = parameter as DataType;
            return type != null && type.Manager?.IsReadOnly == false;
        }
        /// <summary>
        /// Reuses the rename dialog and validator to choose the copy's name. Because the validator
        /// excludes only the source type, entering the source's own name passes validation. For
        /// example, with a type "Axis", the answer "Axis" creates nothing, while "Axis2" is checked
        /// against the other types and then created.
        /// </summary>
        public static void CopyDataTypeEditor_Execute(object sender, object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                DataType type = parameter as DataType;
                try {
                    // Get name
                    string newName = RenameDlg.ShowRenameDlg(sender as FrameworkElement, type.DisplayName, (s, n) => {
                        string reason = string.Empty;
                        if (!GlobalDataManager.ValidateNewTypeName(n, type.Manager.Types.Except(new[] { type }), type.Manager.Project, false, out reason)) {
                            s.ShowNameProblemTooltip(reason);
                            return false;
                        }
                        return true;
                    }, mwnd, WindowLocation.CenterOwner);

                    if (newName != type.DisplayName) {
                        using (var editor = type.Manager.CreateDataTypeEditor()) {

                            // The new type is built from the source type's global-data form under
                            // the new name.
                            editor.CreateType(newName, type.ToGlobalData(), -1);
                        }
                    }
                } catch (Exception exc) {
                    // Unlike rename, this reports the error against the sender's window instead of
                    // the sender itself.
                    MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.StrError, exc);
                }
            }
        }
        private void Cmd_CopyDataTypeEditor_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.CopyDataTypeEditor_Execute(sender, e.Parameter);
        }
        private void Cmd_CopyDataTypeEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.CopyDataTypeEditor_CanExecute(e.Parameter);
        }

        /// <summary>
        /// The CanExecute check accepts only a single DataType, although the Execute method also
        /// handles a list.
        /// </summary>
        public static bool DeleteDataTypeEditor_CanExecute(object parameter) {
            DataType type = parameter as DataType;
            return type != null && type.Manager?.IsReadOnly == false;
        }
        /// <summary>
        /// Takes either one DataType or an IList whose first element is a DataType. Each form gets
        /// its own confirmation prompt, and any other parameter returns without a prompt. For
        /// example, a list starting with a string does nothing, even if later entries are
        /// DataTypes.
        /// </summary>
        public static void DeleteDataTypeEditor_Execute(object sender, object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                DataType deleteType = parameter as DataType;
                IList items = parameter as IList;
                if (deleteType != null) {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Blue, sender, StringTable.StrDeleteType,
                            string.Format(StringTable.StrAreYouSureYouWantToDeleteType_0_, deleteType.DisplayName),
                            TaskDialogButton.OkCancel, TaskDialogResult.Ok, true) != TaskDialogResult.Ok) {
                        return;
                    }
                } else if (items != null && items.Count > 0 && items[0] is DataType) {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Blue, sender, Localizable.StrDelete,
                            Localizable.StrAreYouSureYouWantToDeleteSelectedItems,
                            TaskDialogButton.OkCancel, TaskDialogResult.Ok, true) != TaskDialogResult.Ok) {
                        return;
                    }
                } else {
                    return;
                }
                try {

                    // Builds the work list. Entries of a list that are not DataTypes are dropped,
                    // so [TypeA, "x", TypeB] becomes [TypeA, TypeB].
                    IList<DataType> typesToDelete = new List<DataType>();
                    if (deleteType != null) {
                        typesToDelete.Add(deleteType);
                    } else {
                        for (int i=0; i<items.Count; ++i) {
                            if (items[i] is DataType) {
                                typesToDelete.Add(items[i] as DataType);
                            }
                        }
                    }
                    // Items are taken from the front one at a time, in the order given.
                    while (typesToDelete.Count > 0) {
                        DataType typeToDelete = typesToDelete.First();
                        typesToDelete.RemoveAt(0);
                        // A type that is no longer in its manager's collection when it is reached
                        // is passed over.
                        if (typeToDelete.Manager.Types.Contains(typeToDelete)) {
                            // A type is being deleted
                            var dependentTypes = typeToDelete.Manager.Types.Where(t => t.DependsOn(typeToDelete)).ToList();
                            // The manager asks for its own confirmation for each type, on top of
                            // the prompt above. Declining skips only that type; the loop goes on
                            // to the next one.
                            if (typeToDelete.Manager.ConfirmDelete(new List<DataType> { typeToDelete })) {
                                using (var editor = typeToDelete.Manager.CreateDataTypeEditor()) {
                                    editor.DeleteDataType(typeToDelete, default);
                                }
                            }
                        }
                    }
                } catch (Exception exc) {
                    MPErrorReport.ReportError(sender, Localizable.StrError, exc);
                }
            }
        }

        private void Cmd_DeleteDataTypeEditor_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.DeleteDataTypeEditor_Execute(sender, e.Parameter);
        }
        private void Cmd_DeleteDataTypeEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.DeleteDataTypeEditor_CanExecute(e.Parameter);
        }

        /// <summary>
        /// The variable commands mirror the data-type commands: Open is enabled for any Variable,
        /// while rename, copy and delete also need a manager that is not read-only.
        /// </summary>
        public static bool OpenVariableEditor_CanExecute(object parameter) {
            return parameter is Variable;
        }
        /// <summary>
        /// Navigation happens only if the opened variables editor implements
        /// INavigator&lt;Variable&gt;.
        /// </summary>
        public static void OpenVariableEditor_Execute(object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                Variable variable = parameter as Variable;
                var toolWnd = mwnd.OpenToolWindow(GlobalVariablesEditorControl.Factory, true);
                INavigator<Variable> nav = toolWnd as INavigator<Variable>;
                if (nav != null) {
                    nav.NavigateTo(variable);
                }
            }
        }
        private void Cmd_OpenVariableEditor_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.OpenVariableEditor_Execute(e.Parameter);
        }
        private void Cmd_OpenVariableEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.OpenVariableEditor_CanExecute(e.Parameter);
        }

        public static bool RenameVariableEditor_CanExecute(object parameter) {
            Variable variable = parameter as Variable;
            return variable != null && variable.Manager?.IsReadOnly == false;
        }
        /// <summary>
        /// Works like the data-type rename, but validates with ValidateNewName against the
        /// manager's other variables and passes true where the type validator passes false.
        /// </summary>
        public static void RenameVariableEditor_Execute(object sender, object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                Variable variable = parameter as Variable;
                try {
                    // Get name
                    string newName = RenameDlg.ShowRenameDlg(sender as FrameworkElement, variable.DisplayName, (s, n) => {
                        string reason = string.Empty;
                        if (!GlobalDataManager.ValidateNewName(n, variable.Manager.Variables.Except(new[] { variable }), variable.Manager.Project, true, out reason)) {
                            s.ShowNameProblemTooltip(reason);
                            return false;
                        }
                        return true;
                    }, mwnd, WindowLocation.CenterOwner);

                    if (newName != variable.DisplayName) {
                        using (var editor = variable.Manager.CreateVariableEditor()) {
                            editor.RenameVariable(variable, variable.DisplayName, newName);
                        }
                    }
                } catch (Exception exc) {
                    MPErrorReport.ReportError(sender, Localizable.StrError, exc);
                }
            }
        }
        private void Cmd_RenameVariableEditor_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.RenameVariableEditor_Execute(sender, e.Parameter);
        }
        private void Cmd_RenameVariableEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.RenameVariableEditor_CanExecute(e.Parameter);
        }

        public static bool CopyVariableEditor_CanExecute(object parameter) {
            Variable variable = parameter as Variable;
            return variable != null && variable.Manager?.IsReadOnly == false;
        }
        /// <summary>
        /// Uses the same dialog and validator as rename. Keeping the original name creates no copy.
        /// </summary>
        public static void CopyVariableEditor_Execute(object sender, object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                Variable variable = parameter as Variable;
                try {
                    // Get name
                    string newName = RenameDlg.ShowRenameDlg(sender as FrameworkElement, variable.DisplayName, (s, n) => {
                        string reason = string.Empty;
                        if (!GlobalDataManager.ValidateNewName(n, variable.Manager.Variables.Except(new[] { variable }), variable.Manager.Project, true, out reason)) {
                            s.ShowNameProblemTooltip(reason);
                            return false;
                        }
                        return true;
                    }, mwnd, WindowLocation.CenterOwner);

                    if (newName != variable.DisplayName) {
                        using (var editor = variable.Manager.CreateVariableEditor()) {

                            // The copy takes the new name and the type of the copied variable.
                            editor.CreateVariable(newName, variable.Type);
                        }
                    }
                } catch (Exception exc) {
                    MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.StrError, exc);
                }
            }
        }
        private void Cmd_CopyVariableEditor_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.CopyVariableEditor_Execute(sender, e.Parameter);
        }
        private void Cmd_CopyVariableEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.CopyVariableEditor_CanExecute(e.Parameter);
        }

        public static bool DeleteVariableEditor_CanExecute(object parameter) {
            Variable variable = parameter as Variable;
            return variable != null && variable.Manager?.IsReadOnly == false;
        }
        /// <summary>
        /// Handles a single variable only, with one confirmation box owned by the main window.
        /// There is no second ConfirmDelete step from the manager, unlike the data-type delete.
        /// </summary>
        public static void DeleteVariableEditor_Execute(object sender, object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                Variable variable = parameter as Variable;
                if (MPMessageBox.Show(MPMessageBox.Outlook.Blue, mwnd, StringTable.StrDeleteType,
                        string.Format(StringTable.StrAreYouSureYouWantToDeleteType_0_, variable.DisplayName),
                        TaskDialogButton.OkCancel, TaskDialogResult.Ok, true) != TaskDialogResult.Ok) {
                    return;
                }

                try {
                    using (var editor = variable.Manager.CreateVariableEditor()) {
                        editor.DeleteVariable(variable);
                    }
                } catch (Exception exc) {
                    MPErrorReport.ReportError(sender, Localizable.StrError, exc);
                }
            }
        }

        private void Cmd_DeleteVariableEditor_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.DeleteVariableEditor_Execute(sender, e.Parameter);
        }
        private void Cmd_DeleteVariableEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.DeleteVariableEditor_CanExecute(e.Parameter);
        }

        /// <summary>
        /// Opens the robot tree tool window. The CanExecute handler below only requires that a main
        /// window exists.
        /// </summary>
        private void Cmd_OpenRobotTreeWindow_Execute(object sender, ExecutedRoutedEventArgs e) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                mwnd.OpenToolWindow(RobotTreeControl.Factory.CreateToolName(), true);
            }
        }
        private void Cmd_OpenRobotTreeWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            MainWindow mwnd = MainWindow.Instance;
            e.CanExecute = mwnd != null;
        }

        /// <summary>
        /// Always enabled. Execute opens the configuration tool window whenever a main window
        /// exists.
        /// </summary>
        public static bool OpenUnifiedAPIAccess_CanExecute(object parameter) {
            return true;
        }

        public static void OpenUnifiedAPIAccess_Execute(object parameter) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd != null) {
                mwnd.OpenToolWindow(UnifiedAPIAccessConfigurationControl.Factory, true);
            }
        }

        private void Cmd_OpenUnifiedAPIAccess_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProgramTreeCommands.OpenUnifiedAPIAccess_Execute(e.Parameter);
        }
        private void Cmd_OpenUnifiedAPIAccess_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ProgramTreeCommands.OpenUnifiedAPIAccess_CanExecute(e.Parameter);
        }

        #endregion

        #endregion
        /// <summary>
        /// Only a double click (ClickCount 2) opens the editor; single clicks pass through
        /// untouched. OriginalSource is the element actually clicked, whose DataContext identifies
        /// the item. Marking the event handled stops further processing of that click.
        /// </summary>
        private void OnMouseLeftButtonDown_Program(object sender, MouseButtonEventArgs e) {
            if (e.ClickCount == 2) {
                OpenProgramEditorHelper(e.OriginalSource);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows a tooltip-style popup below the target, with a prohibited icon next to the given
        /// content. Each refusal in OpenProgramEditorHelper uses it.
        /// </summary>
        internal static void ShowNoEditMsg(UIElement target, object content) {
            TooltipPopup popup = new TooltipPopup();
            popup.Show(target, System.Windows.Controls.Primitives.PlacementMode.Bottom,
                    new IconAndMessage(IconSet.ProhibitedIcon24, content));
        }

        /// <summary>
        /// Uses the main window's controller, not the item's own. It resolves the clicked element's
        /// DataContext in this order: a project item directly; a remote state looked up on the
        /// controller by ItemName; or a running process looked up by its main module's display
        /// name.
        /// </summary>
        internal static void OpenProgramEditorHelper(object sender) {
            MainWindow mwnd = MainWindow.Instance;
            if (mwnd == null) return;
            Controller c = mwnd.Controller;
            FrameworkElement element = sender as FrameworkElement;
            if (element != null) {
                // Editing needs a connected, synchronized controller. Otherwise the else branch
                // explains why the program cannot be opened.
                if (c.IsConnected && c.IsSynchronized) {
                    try {
                        // -1 means "not opened for a running process". Only the RunningProcess
                        // branch sets a value of 0 or more, and that value later decides the
                        // editor's last argument and whether to navigate to the process.
                        int processID = -1;
                        IProjectItem proj = element.DataContext as IProjectItem;
                        if (proj == null) {
                            IProjectItemRemoteState rs = element.DataContext as IProjectItemRemoteState;
                            if (rs != null) {
                                proj = c.FindItemByName<IProjectItem>(rs.ItemName);
                                if (proj == null) {
                                    ShowNoEditMsg(element, StringTable.ErrCannotOpenThisItem);
                                    return;
                                }
                            } else {
                                // Running Process
                                RunningProcess process = element.DataContext as RunningProcess;
                                if (process == null) {
                                    ShowNoEditMsg(element, StringTable.ErrCannotOpenItemFromHere);
                                    return;
                                }
                                processID = process.ProcessID;
                                proj = c.FindItemByName<IProjectItem>(process.MainModule.DisplayName);
                            }
                        }
                        // The checks run in order and the first failure wins: encrypted, then not
                        // an editable type, then the DebuggerReadOnly capability not enabled. Each
                        // failure shows its own message.
                        if (proj.Type.IsEncrypted()) {
                            // Can't open now but may be able too later
                            ShowNoEditMsg(element, StringTable.ErrCannotEditEncryptedItems);
                        } else if (!proj.Type.IsEditableType()) {
                            ShowNoEditMsg(element, StringTable.ErrCannotOpenItemFromHere);
                        } else if (!proj.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.DebuggerReadOnly)) {
                            ShowNoEditMsg(element, StringTable.ErrCannotOpenNoRights);
                        } else {
                            // The last argument is true only when no process is involved. For a
                            // process, the returned editor is moved to the live process if it
                            // implements INavigator<IRunningProcess>.
                            IDocumentControl media = mwnd.OpenProgramEditor(proj, new DebuggerEditorOpenArgs(processID), null, processID < 0);
                            if (media != null && processID >= 0) {
                                INavigator<IRunningProcess> nav = media as INavigator<IRunningProcess>;
                                if (nav != null) {
                                    nav.NavigateTo(c.FindProcess(processID));
                                }
                            }
                        }
                    } catch (Exception) {
                    }
                } else {
                    string reason;
                    // Which message appears depends on the solution: with no project path, the
                    // message says the program lies outside a project; otherwise it says the
                    // controller is not synchronized.
                    if (!mwnd.SolutionItem.HasProjectPath) {
                        reason = StringTable.ErrCannotOpenProgramOutsideProject;
                    } else {
                        reason = Localizable.ErrCannotOpenProgramWhenNotSynchronized;
                    }
                    ShowNoEditMsg(element, reason);
                }
            }
        }

        /// <summary>
        /// Keeps the program tree's selection in step with the main window's active document. It
        /// holds two subscriptions: one to the window's ActiveDocumentChanged and one to the
        /// current container's ContentChanged. Dispose removes both and clears the references, and
        /// each method checks _mainWindow, so calls after Dispose do nothing.
        /// </summary>
        public class ActiveDocumentTracker : IDisposable {
            private TreeViewItem _root;
            private IMainWindow _mainWindow;
            private IDocumentContainer _activeDocument;

            public ActiveDocumentTracker(IMainWindow mainWindow, TreeViewItem root) {
                _mainWindow = mainWindow;
                _root = root;
                // Unsubscribing before subscribing keeps this handler attached at most once, even
                // if the same handler was already registered.
                _mainWindow.ActiveDocumentChanged -= OnMainWindowActiveDocumentChanged;
                _mainWindow.ActiveDocumentChanged += OnMainWindowActiveDocumentChanged;
            }

            public void Dispose() {
                if (_activeDocument != null) {
                    _activeDocument.ContentChanged -= OnDocumentContentChanged;
                    _activeDocument = null;
                }
                if (_mainWindow != null) {
                    _mainWindow.ActiveDocumentChanged -= OnMainWindowActiveDocumentChanged;
                    _mainWindow = null;
                }
                _root = null;
            }

            /// <summary>
            /// The active document's DataPath is a sequence of objects leading down to the edited
            /// item. Selection starts at the tree root and follows that path. Without a container,
            /// content or path, the current selection is left as it is.
            /// </summary>
            public void UpdateSelectedItem() {
                if (_mainWindow != null) {
                    IDocumentContainer curContainer = _mainWindow.ActiveDocument;
                    if (curContainer != null && curContainer.Content != null) {
                        IDocumentControl control = curContainer.Content;
                        if (control.DataPath != null) {
                            SelectProjectItem(_root, control.DataPath != null ? control.DataPath.GetEnumerator() : null);
                        }
                    }
                }
            }

            /// <summary>
            /// The old container's ContentChanged handler is removed first, so content changes in a
            /// document that is no longer active stop moving the selection. The new container is
            /// then hooked with the same remove-then-add pattern, and the selection is refreshed.
            /// </summary>
            private void OnMainWindowActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e) {
                if (_activeDocument != null) {
                    _activeDocument.ContentChanged -= OnDocumentContentChanged;
                    _activeDocument = null;
                }
                if (_mainWindow != null) {
                    IDocumentContainer newContainer = _mainWindow.ActiveDocument;
                    if (newContainer != null) {
                        newContainer.ContentChanged -= OnDocumentContentChanged;
                        newContainer.ContentChanged += OnDocumentContentChanged;
                        _activeDocument = newContainer;
                    }
                }
                UpdateSelectedItem();
            }

            private void OnDocumentContentChanged(object sender, EventArgs e) {
                UpdateSelectedItem();
            }

            /// <summary>
            /// Expands the node first so its child containers can be generated. When the path is
            /// used up, or its next element is null, this node is the target, so it is selected and
            /// scrolled into view.
            /// </summary>
            private void SelectProjectItem(TreeViewItem root, IEnumerator enumerator) {
                if (_mainWindow != null) {
                    root.IsExpanded = true;
                    if (enumerator == null || !enumerator.MoveNext() || enumerator.Current == null) {
                        root.IsSelected = true;
                        root.BringIntoView();
                    } else {
                        // Clears any existing multi-selection before the walk continues, so that
                        // only the final node ends up selected.
                        MultiSelectTreeViewItem multiSelect = root as MultiSelectTreeViewItem;
                        if (multiSelect != null) {
                            multiSelect.Manager.ResetSelection(true);
                        }
                        object item = enumerator.Current;
                        // The search is posted at ApplicationIdle so that the expansion above has
                        // been laid out and ContainerFromItem can find the children. If no child
                        // matches, the same enumerator is reused, which moves to the next path
                        // element at this level. For example, with the path [Group, Program] and a
                        // root whose children include Group: Group's container is expanded, then
                        // Program is found among its children, and its MoveNext returns false, so
                        // Program is selected.
                        root.Dispatcher.BeginInvoke(new Action(() => {
                            bool containerFound = false;
                            SelectProjectItemFrom(root, item, enumerator, out containerFound);
                            if (!containerFound) {
                                SelectProjectItem(root, enumerator);
                            }
                        }), DispatcherPriority.ApplicationIdle);
                    }
                }
            }

            /// <summary>
            /// Returns a boxed bool only when both values are item groups, comparing them by
            /// reference. In every other case it returns null. Callers test `as bool? == true`, so
            /// null and false both count as no match.
            /// </summary>
            private static object IsSameGroupContext(object dataContext, object item) {
                // Synchronous mode
                IItemGroup syncDataContextGroup = dataContext as IItemGroup;
                if (syncDataContextGroup != null) {
                    IItemGroup syncItemGroup = item as IItemGroup;
                    if (syncItemGroup != null) {
                        return syncDataContextGroup == syncItemGroup;
                    }
                }
                return null;
            }
            /// <summary>
            /// containerFound starts as true and becomes false only when neither this node nor any
            /// of its children matches the path element. That false result makes the caller try the
            /// next path element on the same node.
            /// </summary>
            private void SelectProjectItemFrom(TreeViewItem root, object item, IEnumerator enumerator, out bool containerFound) {
                containerFound = true;
                if (_mainWindow == null) {
                    return;
                }

                // A match on the node itself selects it and ends the walk; any remaining path
                // elements are not visited.
                if (root.DataContext == item) {
                    root.IsSelected = true;
                    root.BringIntoView();
                } else {
                    if (IsSameGroupContext(root.DataContext, item) as bool? == true) {
                        root.IsSelected = true;
                        root.BringIntoView();
                    } else {
                        object foundProjectItem = null;
                        foreach (object child in root.Items) {
                            if (child == item) {
                                foundProjectItem = child;
                                break;
                            } else {
                                if (IsSameGroupContext(child, item) as bool? == true) {
                                    foundProjectItem = child;
                                    break;
                                }
                            }
                        }
                        // A matching child whose container has not been generated still counts as
                        // found, so the walk stops without selecting anything.
                        if (foundProjectItem != null) {
                            if (root.ItemContainerGenerator.ContainerFromItem(foundProjectItem) is TreeViewItem container) {
                                SelectProjectItem(container, enumerator);
                            }
                            return;
                        }
                        containerFound = false;
                    }
                }
            }
        }

        private void OnPackageViewHelpFile_Click(object sender, RoutedEventArgs e) {
            IMainWindow mw = MPSingletons.MainWindow;
            // The help action applies only when the menu's data context is a package group; any
            // other group returns at once.
            IItemGroup group = (sender as MenuItem).DataContext as IItemGroup;
            ItemGroupPackage pkg = group as ItemGroupPackage;
            if (pkg == null) return;

            //If we do not wrap this in a try-catch block, and an exception occurs, we might never release the Singleton
            mw.RunTryCatchBlock(() => {
                // The package manager's BeginUse scope sits inside a using block, so it is
                // released on every exit path, including the early returns after an error message.
                ItemPackageManagerImpl packageManager = Jalvador.BaseLib.Singleton<ItemPackageManagerImpl>.Instance;
                using (packageManager.BeginUse()) {
                    // An installed package matches only if both its Id and its exact VersionString
                    // equal those of the tree's package. A missing match, or a package with no
                    // help file, shows a red message box instead of opening help.
                    var package = packageManager.GetPackagesById(pkg.Id, false).FirstOrDefault(p => p.VersionString == pkg.VersionString);
                    if (package == null) {
                        MPMessageBox.Show(MPMessageBox.Outlook.Red, mw.Window, StringTable.StrErrorViewingHelpFile,
                            StringTable.StrThePackageIsNotInstalledInMotionPerfectSoftware___, true);
                        return;
                    } else if (string.IsNullOrEmpty(package.HelpFile)) {
                        MPMessageBox.Show(MPMessageBox.Outlook.Red, mw.Window, StringTable.StrErrorViewingHelpFile,
                            StringTable.StrNoHelpFileWasProvidedWithThePackage___, true);
                        return;
                    }
                    Jalvador.MotionPerfect.PredefinedObjects.PredefinedObject.DisplayLocalizedHelpFile(package);
                    return;
                }
            });
        }
        /// <summary>
        /// The dialog is anchored to the context menu's PlacementTarget, the element the menu was
        /// opened on, and is shown only when both a main window and a package data context exist.
        /// </summary>
        private void OnPackageInfo_Click(object sender, RoutedEventArgs e) {
            IMainWindow mw = MPSingletons.MainWindow;
            MenuItem mi = sender as MenuItem;
            ContextMenu cm = mi?.Parent as ContextMenu;
            ItemGroupPackage pkg = mi.DataContext as ItemGroupPackage;
            if (mw != null && pkg != null) {
                mw.RunTryCatchBlock(() => {
                    PackageInfoWindow dlg = new PackageInfoWindow(pkg);
                    // RunTryCatchBlock wraps creating and showing the dialog, so a failure there
                    // does not escape the click handler.
                    mw.ShowChildDialog(cm?.PlacementTarget as FrameworkElement, dlg, true, WindowLocation.CenterOwner);
                });
            }
        }
    }
}
