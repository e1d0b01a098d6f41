/*
 * Handles the delete, rename and copy-availability commands for project items, data types, item
 * groups and remote states held on a controller. Delete and rename both open a selector window
 * when their parameter is a controller; otherwise they resolve the parameter to items through the
 * same steps: a project item, else the first element of a list, else a remote state of a supported
 * type. Deletion asks for confirmation, then removes items one by one inside a cancelable UI
 * operation under a transfer scope, and saves the project once at the end. Rename either lets a
 * named item rename itself or prompts for a new name, then renames locally or on the controller.
 * All handlers work through MainWindow.Instance and its project and controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.BZip2;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using Pelrorix.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.CommunicationsLibrary;
using Jalvador.Themes;

using UserControl = System.Windows.Controls.UserControl;
using StringTable = Jalvador.MotionPerfect.LocalResources.StringTable;
using Localizable = Jalvador.SharedLibrary.Properties.Localizable;
using IconSet = Jalvador.SharedLibrary.Themes.IconSet;

namespace Jalvador.MotionPerfect
{
    public static partial class StaticCommands
    {
        #region Program commands

        #region Project delete

        /// <summary>
        /// Dispatches on the parameter type. A controller opens a selector, and data types go to
        /// the tree commands. Anything else is resolved to a list of items, confirmed through a
        /// task dialog and deleted.
        /// </summary>
        private static void Cmd_ProgramDelete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            if (e.Parameter is IController controllerFromParameter)
            {
                try
                {
                    // Items already selected in the active editor are passed as the preselection;
                    // when the active content is not an IProjectEditor, no preselection is passed.
                    IEnumerable<object> selection = null;
                    var pe = mw.ActiveContent as IProjectEditor;
                    if (pe is object)
                    {
                        selection = pe.GetSelectedItems();
                    }
                    // The window gets the delete command itself and Extended selection, so several
                    // items can be picked. The filter accepts an item only when it has no group or
                    // its group can be modified, and its descriptor enables UserCanDelete.
                    ProgramSelectorWnd win = new ProgramSelectorWnd(StringTable.TitleDelete, StringTable.StrSelectItemsToDelete, IconSet.Delete16, StringTable.StrDelete, Commands.Cmd_ProgramDelete, mw.Project, SelectionMode.Extended, (s, arg) =>
                    {
                        // The filter casts with as and then dereferences, so it expects every
                        // offered item to be an IProjectItem.
                        var item = arg.Item as IProjectItem;
                        // Cannot be modified if it's in a package
                        arg.Accepted = (item.Group is null || item.Group.CanBeModified) && item.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete);
                    }, selection);

                    mw.ShowChildDialog(sender as FrameworkElement, win);

                }
                catch (Exception ex3)
                {
                }
                // Nothing is deleted here; this path only shows the selector window.
                return;
            }
            else if (e.Parameter is DataType)
            {
                ProgramTreeCommands.DeleteDataTypeEditor_Execute(sender, e.Parameter);
                return;
            }
            else if (e.Parameter is IList && (e.Parameter as IList)[0] is DataType)
            {
                ProgramTreeCommands.DeleteDataTypeEditor_Execute(sender, e.Parameter);
                return;
            }

            // Stays empty for project items; it is set only when the parameter falls back to a
            // single remote state.
            string warningMessage = string.Empty;
            var pl = ProjectItemListFromParameter(e.Parameter);
            if (pl is null)
            {
                var rs = RemoteStateFromParameter(e.Parameter);
                if (rs is null)
                    return;

                // Wrapping the single remote state in a list lets one loop below handle both
                // cases.
                pl = new List<IProjectItemRemoteState> { rs };
                warningMessage = StringTable.StrProgramsMightBeUsingFileWarning;
            }

            var dialog = new TaskDialog();
            dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
            dialog.TaskDialogWindow.ShowInTaskbar = false;
            dialog.TaskDialogWindow.Owner = mw;
            dialog.Header = Localizable.TitleDeleteProgram_s_;
            MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Exclamation);
            dialog.Detail = null;
            // Giving the native handle of the main window makes the task dialog belong to that
            // window.
            dialog.ParentWindowHandle = new WindowInteropHelper(mw).Handle;
            dialog.TaskDialogButton = TaskDialogButton.Yes;
            dialog.DefaultResult = TaskDialogResult.Yes;
            // The action is both the dialog content and the source of RemoveLocalFiles, which the
            // loop reads later; an unset value counts as false through GetValueOrDefault.
            var deleteAction = new DeleteProgramAction(dialog.TaskDialogWindow, pl, warningMessage);
            dialog.Content = deleteAction;
            // Any result other than OK leaves without deleting, and also skips the config check at
            // the end.
            if (dialog.Show() != TaskDialogResult.OK)
                return;

            // Each iteration checks oc.Cancel, so a cancel stops the loop before the next item,
            // and items already removed stay removed.
            CancelableOperation.ExecuteInUIContext((oc) =>
            {
                // Set after any item that was neither skipped nor failed, so the project is saved
                // once after the loop rather than per item.
                bool saveProject = false;
                // A using declaration keeps this transfer scope open until the lambda ends, which
                // includes the project save below.
                using var _ = mw.Controller.BeginTransfer(null, true, StorageMask.internalStorage | StorageMask.internalStorage);
                int i = 0;
                // The returned token is handed back to PopState in the finally, so the progress
                // state is restored even when the loop throws.
                int progress = CancelableOperation.Progress.PushState();
                try
                {
                    while (i < pl.Count)
                    {
                        // Letting the UI run before each item is what makes a cancel request
                        // visible to the check that follows.
                        CancelableOperation.UIHelper.ShowUIAndContinue();
                        if (oc.Cancel)
                            break;

                        // The item is read before the try so the finally can compare it with the
                        // list slot afterwards.
                        object item = pl[i];
                        try
                        {
                            if (item is IProjectItem pi)
                            {
                                var project = pi.Project;
                                if (project is object)
                                {
                                    // Running or included items are reported and skipped. The
                                    // continue still passes through the finally, so the index
                                    // advances past the skipped item.
                                    if (pi is IRunnableItem && ((IRunnableItem)pi).IsRunning)
                                    {
                                        MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, mw, string.Format(StringTable.StrCannotDelete_0, pi.DisplayName), StringTable.StrCannotDeleteRunningProgram, true);
                                        continue;
                                    }
                                    else if (pi.RemoteState is RemoteStateBase && ((RemoteStateBase)pi.RemoteState).IsEditableType && !((RemoteStateBase)pi.RemoteState).IsEditable)
                                    {
                                        MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, mw, string.Format(StringTable.StrCannotDelete_0, pi.DisplayName), StringTable.StrCannotDeleteIncludedProgram, true);
                                        continue;
                                    }
                                    else if (pi.Group is not null && !pi.Group.CanBeModified)
                                    {
                                        // Package items throw instead of being skipped. The catch
                                        // below resyncs the project and stops the whole loop.
                                        throw new ApplicationException(StringTable.StrCanNotDeletePackageProgram);
                                    }
                                    project.RemoveItem(pi, deleteAction.RemoveLocalFiles.GetValueOrDefault(), false);
                                }
                            }
                            else if (item is ISubItem)
                            {
                                ((ISubItem)item).Parent.RemoveSubItem(((ISubItem)item), deleteAction.RemoveLocalFiles.GetValueOrDefault());
                            }
                            else if (item is IProjectItemRemoteState)
                            {
                                // Remote-only items go through the same running and included
                                // checks as project items, with the same messages.
                                IProjectItemRemoteState irs = (IProjectItemRemoteState)item;
                                if (irs is IRunnableItem && ((IRunnableItem)irs).IsRunning)
                                {
                                    MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, mw, string.Format(StringTable.StrCannotDelete_0, irs.DisplayName), StringTable.StrCannotDeleteRunningProgram, true);
                                    continue;
                                }
                                if (irs is RemoteStateBase && ((RemoteStateBase)irs).IsEditableType && !((RemoteStateBase)irs).IsEditable)
                                {
                                    MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, mw, string.Format(StringTable.StrCannotDelete_0, irs.DisplayName), StringTable.StrCannotDeleteIncludedProgram, true);
                                    continue;
                                }

                                // Delete the remote state program
                                using (var __ = mw.Controller.BeginTransfer(null, false, irs.Storage == 0 ? StorageMask.internalStorage : StorageMask.sdcardStorage))
                                {
                                    mw.Controller.RemoveItem(irs);
                                }
                            }
                            // Reached whenever no skip or exception happened, even for an item
                            // that matched none of the type branches or had no project.
                            saveProject = true;
                        }
                        catch (Exception ex3)
                        {
                            // The first failure resyncs the project and abandons the remaining
                            // items; saveProject may still be true from earlier items.
                            mw.ResyncProject(ex3);
                            break;
                        }
                        finally
                        {
                            // The index advances only if the slot still holds the same object. If
                            // removal also dropped the item from pl, the next item shifts into
                            // slot i. Example: with [A, B, C], removing A leaves pl[0] == B, so i
                            // stays 0 and B is handled next.
                            if (pl.Count > i && item == pl[i])
                                i++;
                        }
                    }
                }
                finally
                {
                    // Resets the status text whether the loop ends normally, by cancel, or by an
                    // exception.
                    CancelableOperation.Progress.LogMessage(Localizable.StrReady);
                    CancelableOperation.Progress.PopState(progress);
                }
                if (saveProject)
                {
                    try
                    {
                        // A failed save is only logged, not shown; the deletions are not undone.
                        mw.ProjectSave(mw.Project);
                    }
                    catch (Exception ex2)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex2.Message, ex2);
                    }
                }
            });
            // Runs after the operation whether or not anything was deleted.
            mw.Check_MC_CONFIG_ChangedAndRestart();
        }

        /// <summary>
        /// Routing stops here. A missing, unmodifiable or undeletable group disables the command;
        /// otherwise the sync-mode check decides.
        /// </summary>
        private static void Cmd_ProgramsDeleteGroup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.ContinueRouting = false;
            var ig = GetItemGroupFromDataContext(e.OriginalSource);
            if (ig is null || !ig.CanBeModified || !ig.CanBeDeleted)
            {
                e.CanExecute = false;
                return;
            }
            Jalvador.SharedLibrary.StaticCommands.Cmd_CanExecute_IfInSyncMode(sender, e);
        }

        /// <summary>
        /// Moves every member of the group into the group's parent, deletes the member data types,
        /// removes the group and saves the project.
        /// </summary>
        private static void Cmd_ProgramsDeleteGroup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var c = mw?.Controller;
            try
            {
                var ig = GetItemGroupFromDataContext(e.OriginalSource);
                var p = mw.Project;
                // Nothing happens unless the user answers Yes.
                if (mw is object && MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, mw, Localizable.StrDeleteGroup, Localizable.StrAreYouSureYouWantMoveAllProjectItemsOutOfTheGroupAndToDeleteIt_, TaskDialogButton.Yes, TaskDialogResult.Yes, true) == TaskDialogResult.Yes)
                {
                    if (p is object && ig is object && ig.CanBeModified)
                    {
                        var parentGroup = ig.Group;
                        // ToList takes a snapshot, because reassigning gi.Group changes ig.Items
                        // during the loop.
                        foreach (IGroupableItem gi in ig.Items.ToList())
                        {
                            gi.Group = parentGroup;
                            // A data type is first moved to the parent group and then deleted, so
                            // it is not left behind in the removed group.
                            if (gi is DataType)
                            {
                                // A new data type editor is created and disposed for each data
                                // type.
                                using var de = p.GlobalData.CreateDataTypeEditor();
                                de.DeleteDataType((DataType)gi, false);
                            }
                        }
                        p.RemoveGroup(ig, true);
                    }
                    // The save runs after a Yes even when the project, group or modifiability
                    // check above failed.
                    mw.ProjectSave(mw.Project);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in the save, is reported through MPErrorReport instead of
                // being rethrown.
                MPErrorReport.ReportError(sender, Localizable.StrError, ex);
            }
        }
        #endregion
        #region Project rename

        /// <summary>
        /// A controller parameter enables rename when the controller is connected and synchronized.
        /// Anything else must resolve to a remote state and descriptor that pass every check at the
        /// end.
        /// </summary>
        internal static void Cmd_ProgramRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var controllerFromParameter = e.Parameter as IController;
            if (controllerFromParameter is object)
            {
                e.CanExecute = controllerFromParameter.IsConnected && controllerFromParameter.IsSynchronized;
                return;
            }

            // Defaults to true, so CanRename gates only items that support rename. Such items
            // still need a resolvable remote state to enable the command.
            bool customCheck = true;
            if (e.Parameter is INamedItem && ((INamedItem)e.Parameter).IsSupportRename)
            {
                // Custom check if the item supports rename
                customCheck = ((INamedItem)e.Parameter).CanRename;
            }

            var item = ProjectItemFromParameter(e.Parameter);
            IProjectItemRemoteState rs = null;
            IProjectItemDescriptor descriptor = null;
            // Special case... for multi select foo list we need to check the first item
            if (item is null)
            {
                var items = e.Parameter as IList;
                if (items is not null && items.Count > 0)
                    item = items[0] as IProjectItem;
            }

            if (item is null)
            {
                rs = RemoteStateFromParameter(e.Parameter);
                // A remote state of an unsupported type is dropped, which later disables the
                // command.
                if (rs is not null && rs.Type.IsSupportedType())
                {
                    descriptor = rs.Descriptor;
                }
                else
                {
                    rs = null;
                }
            }
            else
            {
                rs = item.RemoteState;
                descriptor = item.Descriptor;
            }

            var rsb = rs as RemoteStateBase;
            var ir = rs as IRunnableItem;
            controllerFromParameter = rs?.Controller;
            // Enabled only if all of these hold: a controller with a main window, connected and
            // synchronized; a remote state and descriptor; the remote-rename capability; the item
            // is not locked as included; it is not running; and its group is absent or modifiable.
            // For example, a running program on a synchronized controller stays disabled.
            e.CanExecute = (controllerFromParameter is object && rs is object && descriptor is object && controllerFromParameter.MainWindow is object) && customCheck && controllerFromParameter.IsConnected && controllerFromParameter.IsSynchronized
                && descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.SupportsRemoteRenameViaNameProperty) && (rsb is null || !rsb.IsEditableType || rsb.IsEditable) && (ir is null || !ir.IsRunning)
                && (item?.Group is null || item.Group.CanBeModified);
        }

        internal static void Cmd_ProgramRename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a concrete Controller opens the selector; other IController implementations
            // fall through to the item path.
            var controller = e.Parameter as Controller;
            if (controller is object)
            {
                var mw = MainWindow.Instance;
                try
                {
                    IEnumerable<object> selection = null;
                    var pe = mw.ActiveContent as IProjectEditor;
                    if (pe is object)
                    {
                        selection = pe.GetSelectedItems();
                    }
                    // Single selection, with a filter that repeats the rename CanExecute
                    // conditions for each offered project item.
                    ProgramSelectorWnd win = new ProgramSelectorWnd(StringTable.TitleRenameItem, StringTable.StrSelectItemToRename, null, Localizable.StrRename, Commands.Cmd_ProgramRename, mw.Project, SelectionMode.Single, (s, arg) =>
                    {
                        var item = arg.Item as IProjectItem;
                        // Cannot be modified if it's in a package
                        var rsb = item?.RemoteState as RemoteStateBase;
                        var ir = item?.RemoteState as IRunnableItem;
                        var c = item?.Project?.Controller;
                        arg.Accepted = item.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.SupportsRemoteRenameViaNameProperty) && c is not null && c.IsConnected && c.IsSynchronized
                                         && (rsb is null || !rsb.IsEditableType || rsb.IsEditable) && (ir is null || !ir.IsRunning) && (item.Group is null || item.Group.CanBeModified);
                    }, selection);

                    mw.ShowChildDialog(sender as FrameworkElement, win);

                }
                catch (Exception ex3)
                {
                }
                return;
            }

            try
            {
                bool updated = false;
                var ni = e.Parameter as INamedItem;
                // An item that supports and allows rename renames itself, anchored to the source
                // element or the sender. The prompt below is then skipped, and the project is
                // saved.
                if (ni is not null && ni.IsSupportRename && ni.CanRename)
                {
                    ni.Rename(e.OriginalSource as FrameworkElement ?? sender as FrameworkElement);
                    updated = true;
                }
                if (!updated)
                {
                    var item = ProjectItemFromParameter(e.Parameter);
                    IProjectItemRemoteState rs = null;
                    IProjectItemDescriptor descriptor = null;
                    // Special case... for multi select foo list we need to check the first item
                    if (item is null)
                    {
                        var items = e.Parameter as IList;
                        if (items is not null && items.Count > 0)
                            item = items[0] as IProjectItem;
                    }

                    // Special type get the first item remote state found
                    if (item is null)
                    {
                        rs = RemoteStateFromParameter(e.Parameter);
                        if (rs is not null && rs.Type.IsSupportedType())
                        {
                            descriptor = rs.Descriptor;
                        }
                        else
                        {
                            rs = null;
                        }
                    }
                    else
                    {
                        // Package items throw instead of returning. The catch resyncs the project.
                        if (item.Group is not null && !item.Group.CanBeModified)
                            throw new ApplicationException(StringTable.StrCanNotRenamePackageProgram);

                        rs = item.RemoteState;
                        descriptor = item.Descriptor;
                    }

                    // Returns silently when nothing resolvable remains, for example a remote state
                    // of an unsupported type.
                    if (descriptor is null || rs is null)
                        return;

                    var rsb = rs as RemoteStateBase;
                    var ir = rs as IRunnableItem;
                    // Running and included items are refused with a message, as in delete.
                    if (ir is not null && ir.IsRunning)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, MainWindow.Instance, string.Format(StringTable.StrCannotRename_0, rs.DisplayName), StringTable.StrCannotRenameRunningProgram, true);
                        return;
                    }
                    else if (rsb is not null && rsb.IsEditableType && !rsb.IsEditable)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Exclamation, MainWindow.Instance, string.Format(StringTable.StrCannotRename_0, rs.DisplayName), StringTable.StrCannotRenameIncludedProgram, true);
                        return;
                    }

                    // The controller is taken from the remote state here, because the parameter
                    // was not a controller.
                    controller = rs.Controller as Controller;
                    string programName = rs.DisplayName;
                    // Storage is passed by reference, so the name dialog receives the item's
                    // current storage.
                    var storage = (ProgramStorage_t?)rs.Storage;
                    // A group choice is offered only for project-item types that have a local
                    // item, starting from that item's group.
                    var selectGroup = descriptor.IsProjectItemType() && item is object ? new SelectItemGroupInfo(false, item.Group) : null;
                    Jalvador.Themes.WindowLocation location = WindowLocation.MouseOver;
                    // The header part of a tree item is used as the anchor for the name prompt.
                    // When there is none, the source element is used and the prompt is centred
                    // instead.
                    var validationElement = (e.OriginalSource as TreeViewItem).GetTreeViewItemPartHeader();
                    if (validationElement is null)
                    {
                        validationElement = e.OriginalSource as FrameworkElement;
                        location = WindowLocation.Center;
                    }
                    // Returns true when the user accepts a name; programName then holds the new
                    // name. The validator returns the project's CanBeItemName result, or a
                    // cannot-rename message when the capability is not set.
                    if (controller.MainWindow.SelectItemNameUI(validationElement, StringTable.TitleRenameItem, ref programName, new List<IItemDescriptorBase>
                {
                    descriptor
                }, ref storage, false, selectGroup, location, (_, name) =>
                  {
                      return item.Descriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.SupportsRemoteRenameViaNameProperty) ? item.Project.CanBeItemName(name, descriptor, false) : string.Format(StringTable.StrCannotRename_0, name);
                  }))
                    {
                        // A local item is renamed through its project. A remote-only state is
                        // renamed on the controller in a background cancelable operation.
                        if (item is not null)
                        {
                            item.Project.RenameItem(item, programName);
                        }
                        else
                        {
                            CancelableOperation.ExecuteInThread((oc) => { controller.RenameItem(rs, programName, true); }, new SimpleCommunicationsContext());
                        }
                        updated = true;
                    }
                }
                // One save covers both the self-rename path and the prompt path.
                if (updated)
                    MainWindow.Instance.ProjectSave(MainWindow.Instance.Project);
            }
            catch (Exception ex)
            {
                (controller?.MainWindow ?? MainWindow.Instance).ResyncProject(ex);
            }
        }

        #endregion
        #region Project Copy

        /// <summary>
        /// Uses the same resolution as rename, but takes the controller from the item's project
        /// instead of its remote state. Encrypted items are excluded, and the descriptor must allow
        /// both download and user export.
        /// </summary>
        private static void Cmd_ProgramCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var controllerFromParameter = e.Parameter as IController;
            if (controllerFromParameter is object)
            {
                e.CanExecute = controllerFromParameter.IsConnected && controllerFromParameter.IsSynchronized;
                return;
            }

            var item = ProjectItemFromParameter(e.Parameter);
            IProjectItemRemoteState rs = null;
            IProjectItemDescriptor descriptor = null;
            // Special case... for multi select foo list we need to check the first item
            if (item is null)
            {
                var items = e.Parameter as IList;
                if (items is not null && items.Count > 0)
                    item = items[0] as IProjectItem;
            }
            if (item is null)
            {
                rs = RemoteStateFromParameter(e.Parameter);
                if (rs is not null && rs.Type.IsSupportedType())
                {
                    controllerFromParameter = rs.Controller;
                    descriptor = rs.Descriptor;
                }
                else
                {
                    rs = null;
                }
            }
            else
            {
                descriptor = item.Descriptor;
                rs = item.RemoteState;
                controllerFromParameter = item is object && item.Project is object ? item.Project.Controller : null;
            }
            // Example: a synchronized, unencrypted item whose descriptor sets CanDownload but does
            // not enable UserCanExport is still disabled.
            e.CanExecute = controllerFromParameter is object && rs is not null && descriptor is not null && controllerFromParameter.IsConnected && controllerFromParameter.IsSynchronized && !(item?.IsItemEncrypted ?? false)
                           && descriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.CanDownload) && descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanExport);
        }
        #endregion
        #endregion
    }
}
