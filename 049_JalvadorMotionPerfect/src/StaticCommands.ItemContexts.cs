/*
 * Loads a batch of queued items from files into the open project and transfers them out through
 * the file-transfer calls, then offers two small contexts for renaming and copying remote items.
 * For each item, LoadItems first settles name conflicts with dialogs and name prompts. It then
 * takes one of three paths: project-item import with upload and encryption checks, a plain file
 * transfer for other descriptor types, or sub-item import when the descriptor is not an
 * IProjectItemDescriptor. A failure rolls back a half-added project item and reports the innermost
 * non-cancel error, then moves on to the next item. The fileTransferHelper field is created once
 * for the whole batch. RenameItemContext and CopyItemContext need their public fields set before
 * their methods are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.ProjectCheck;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public static partial class StaticCommands
    {
        private sealed partial class LoadItemsContext
        {
            /// <summary>
            /// Loads every queued item into the project and onto the controller.
            /// </summary>
            internal void LoadItems(ICommunicationsContext oc)
            {
                // Filled by CanImport with the reason an import is refused, and then used as the
                // message of the exception thrown for that item.
                string importError = null;

                foreach (ItemToLoad item in itemsToLoad)
                {
                    // Called once per item before any dialog or transfer for it.
                    CancelableOperation.UpdateUI();
                    // Stays false unless the conflict dialog picks Overwrite. It is passed to
                    // CanBeItemName, and its inverse is passed to ChooseItemName.
                    bool overwrite = false;

                    // Conflict handling runs only when a remote item already exists or the item
                    // has no descriptor. Other items go straight to the name check below.
                    if (item.RemoteState != null || item.Descriptor == null)
                    {
                        // An item with no descriptor may take any name when ChooseItemName prompts
                        // for one.
                        bool allowAnyName = item.Descriptor == null;
                        // Starting at Rename makes the loop below run at least once.
                        ProgramImportResolveAction.ActionType action = ProgramImportResolveAction.ActionType.Rename;

                        // The loop repeats while the outcome is Rename and ends on Cancel or
                        // Overwrite. For example, when an item has a descriptor and ChooseItemName
                        // succeeds while RemoteState is null, the action becomes Overwrite and the
                        // loop exits.
                        while (action == ProgramImportResolveAction.ActionType.Rename)
                        {
                            if (item.RemoteState != null)
                            {
                                var dlg = new TaskDialog();
                                MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Default);
                                dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                                dlg.Header = string.Format(LocalResources.StringTable.StrProgram0AlreadyExists, item.ItemName);
                                dlg.ParentWindowHandle = new WindowInteropHelper(mw).Handle;
                                dlg.TaskDialogButton = TaskDialogButton.OkCancel;
                                dlg.TaskDialogWindow.Owner = mw;

                                // The last argument is false only for FixedNameItemDescriptor
                                // items, which controls whether the panel offers renaming.
                                var resolveAction = new ProgramImportResolveAction(dlg.TaskDialogWindow, item.ItemName, item.Descriptor == null || !(item.Descriptor is FixedNameItemDescriptor));
                                dlg.Content = resolveAction;
                                dlg.Show();

                                // A closed or cancelled dialog, whose DialogResult is null or
                                // false, counts as Cancel. Otherwise the choice made in the panel
                                // is used.
                                if (!dlg.TaskDialogWindow.DialogResult.GetValueOrDefault())
                                    action = ProgramImportResolveAction.ActionType.Cancel;
                                else
                                    action = resolveAction.Action;
                            }

                            if (action == ProgramImportResolveAction.ActionType.Cancel)
                                break;

                            // Recorded before the null-descriptor override below, so an item
                            // without a descriptor can keep overwrite true while still being sent
                            // to renaming.
                            overwrite = action == ProgramImportResolveAction.ActionType.Overwrite;

                            // Without a descriptor, renaming is always forced.
                            if (item.Descriptor == null)
                                action = ProgramImportResolveAction.ActionType.Rename;

                            if (action == ProgramImportResolveAction.ActionType.Rename)
                            {
                                // If the name prompt is refused, the item is cancelled.
                                if (!item.ChooseItemName(sender as FrameworkElement, mw, false, allowAnyName, groupInfo))
                                    action = ProgramImportResolveAction.ActionType.Cancel;
                                else if (item.RemoteState == null && item.Descriptor != null)
                                    action = ProgramImportResolveAction.ActionType.Overwrite;
                            }
                        }

                        // A cancelled item is skipped entirely, and the remaining items are still
                        // processed.
                        if (action == ProgramImportResolveAction.ActionType.Cancel)
                            continue;
                    }

                    // A non-null result from CanBeItemName is an error text. The user is prompted
                    // once more for a name, and declining skips the item.
                    if (mw.Project.CanBeItemName(item.ItemName, item.Descriptor, overwrite) != null
                        && !item.ChooseItemName(sender as FrameworkElement, mw, !overwrite, false, groupInfo))
                        continue;

                    // These are declared outside the try block so the catch can dispose the handle
                    // and remove a partly loaded item.
                    IProjectItem projectItem = null;
                    bool deleteFileOnRemove = false;
                    bool isProjectItem = true;
                    IDisposable loadHandle = null;

                    try
                    {
                        // Loaded files of items that are not added to the project are registered
                        // in this list for the duration of the using scope.
                        using (var cleanupList = new FileCleanupList(true))
                        {
                            // A descriptor that is not an IProjectItemDescriptor takes the
                            // sub-item branch at the end.
                            var descriptor = item.Descriptor as IProjectItemDescriptor;

                            if (descriptor != null)
                            {
                                // Encrypted item types need a valid serial number. Without one the
                                // item is skipped after a message, and leaving with continue still
                                // disposes cleanupList.
                                if (descriptor.Type.IsEncrypted() && !mw.HasValidSerialNumber())
                                {
                                    MPMessageBox.Show(MPMessageBox.Outlook.Default, mw,
                                                      string.Format(LocalResources.StringTable.StrCannotLoad0, item.FileAndPath),
                                                      LocalResources.StringTable.StrCanNotLoadEncryptedItemWithoutSerialNumber,
                                                      TaskDialogButton.Ok, TaskDialogResult.Ok, true);
                                    continue;
                                }

                                // An item is added to the project only when the capability is
                                // enabled and the descriptor is a project item type. Otherwise its
                                // loaded file goes into cleanupList.
                                bool addToProject = (descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate)
                                                     || descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate))
                                                    && descriptor.IsProjectItemType();

                                if (item.RemoteState != null)
                                {
                                    // Finds the existing project item by its remote name so it can
                                    // be removed before reloading.
                                    projectItem = mw.Project.FindItemByName<IProjectItem>(item.RemoteState.ItemName);
                                    var runnable = item.RemoteState as IRunnableItem;

                                    // Anything but Yes throws OperationCanceledException. The
                                    // outer catch treats that as a cancel and reports nothing.
                                    if (runnable != null && runnable.IsRunning)
                                    {
                                        if (MPMessageBox.Show(MPMessageBox.Outlook.Default, mw, MainWindow.MotionPerfectVX,
                                                              string.Format(LocalResources.StringTable.StrProgram0IsRunningAskStopExecution, projectItem != null ? projectItem.DisplayName : item.RemoteState.ItemName),
                                                              TaskDialogButton.YesNo, TaskDialogResult.Ok, true) != TaskDialogResult.Yes)
                                            throw new OperationCanceledException();

                                        runnable.Stop(-1);
                                    }
                                }

                                // Created lazily on the first project-descriptor item. The flag
                                // covers the whole batch, not just this item: a batch with one
                                // HMI-type item and two others passes true.
                                if (fileTransferHelper == null)
                                {
                                    fileTransferHelper = c.CreateFileTransferHelper(itemsToLoad.Any(i =>
                                        (i.RemoteState != null && i.RemoteState.Type.IsHMIType())
                                        || (i.Descriptor is IProjectItemDescriptor && ((IProjectItemDescriptor)i.Descriptor).Type.IsHMIType())));
                                }

                                using (c.BeginTransfer(null, true, StorageMask.all))
                                {
                                    if (projectItem != null)
                                    {
                                        // Compares the paths case-insensitively, so the existing
                                        // file is deleted only when it is not the file being
                                        // imported. The same path in a different case gives 0 from
                                        // Compare and keeps the file.
                                        bool deleteFile = string.Compare(projectItem.FileNameAndPath, item.FileAndPath, true) != 0;
                                        projectItem.Project.RemoveItem(projectItem, deleteFile);
                                        // Cleared so that, if the import fails, the rollback does
                                        // not try to remove the old item that was already removed.
                                        projectItem = null;
                                    }
                                    else if (item.RemoteState != null)
                                    {
                                        // A remote item with no matching project item is removed
                                        // directly.
                                        c.RemoveItem(item.RemoteState);
                                    }
                                }

                                // Without an SD card this is default(ProgramStorage_t) wrapped in
                                // a nullable that has a value, not null.
                                ProgramStorage_t? storage = c.IsSDCardPresent ? item.Storage : default(ProgramStorage_t);

                                try
                                {
                                    // The refusal reason becomes a plain Exception, which the
                                    // catch below wraps in ApplicationException.
                                    if (!descriptor.CanImport(mw.Project, item.FileAndPath, out importError))
                                        throw new Exception(importError);

                                    if (descriptor.IsProjectItemType())
                                        mw.Project.CheckCanCreateProjectItem(item.ItemName, descriptor, storage, c);

                                    // The returned handle goes to PostLoad on success or is
                                    // disposed by the outer catch.
                                    loadHandle = descriptor.LoadProjectItem(mw.Project, item.ItemName, storage, item.FileAndPath, out projectItem);

                                    if (projectItem != null)
                                    {
                                        if (addToProject)
                                            mw.Project.AddItem(projectItem, groupInfo);

                                        string loadedFileName = projectItem.FileNameAndPath;

                                        if (!addToProject)
                                            cleanupList.Add(loadedFileName);

                                        // Used only by the rollback. It is true when the item was
                                        // added to the project and its loaded file differs from
                                        // the source file.
                                        deleteFileOnRemove = string.Compare(loadedFileName, item.FileAndPath, true) != 0 & addToProject;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A cancel during import skips the item without any report.
                                    if (ex.IsCancel())
                                        continue;

                                    // The outer catch reports the innermost exception, so the
                                    // import reason stays visible under ErrImportFile.
                                    throw new ApplicationException(LocalResources.StringTable.ErrImportFile, ex);
                                }

                                if (descriptor.IsProjectItemType())
                                {
                                    string encryptionGroup;
                                    ushort fileCRC;
                                    // The encryption group is assigned even when reading the file
                                    // data fails. The CRC is compared later only when it is
                                    // non-zero.
                                    bool hasItemData = TryGetProjectItemData(item.FileAndPath, out encryptionGroup, out fileCRC);
                                    // Project item types are expected to implement
                                    // IEncryptableItem. If one does not, the cast throws and the
                                    // outer catch reports the error and rolls back.
                                    var encryptable = (IEncryptableItem)projectItem;
                                    encryptable.EncryptionGroup = encryptionGroup;

                                    ProjectKeyRegistry keyRegistry = null;
                                    // An item counts as encrypted only when both the item flag and
                                    // its type say so.
                                    bool isEncrypted = encryptable.IsItemEncrypted && projectItem.Type.IsEncrypted();

                                    if (isEncrypted)
                                    {
                                        string prompt;

                                        if (hasItemData)
                                        {
                                            string groupName = encryptionGroup;
                                            // An empty or null group is shown to the user under
                                            // the default group label.
                                            if (string.IsNullOrEmpty(encryptionGroup))
                                                groupName = LocalResources.StringTable.StrDefaultGroup;

                                            prompt = string.Format(LocalResources.StringTable.StrImportItemKeyForGroup, groupName);
                                        }
                                        else
                                        {
                                            prompt = LocalResources.StringTable.StrImportItemKeyNoGroup;
                                        }

                                        keyRegistry = mw.PromptForProjectKey(new IProjectItem[] { projectItem },
                                                                             new string[] { encryptable.EncryptionGroup },
                                                                             DataFieldMode.ReadOnly,
                                                                             prompt);
                                        // A null registry means the key prompt was dismissed, and
                                        // this is handled as a cancel.
                                        if (keyRegistry == null)
                                            throw new OperationCanceledException();
                                    }

                                    // Encrypted items pass a default CheckOnUpload value. Other
                                    // items pass null.
                                    CheckOnUpload? checkOnUpload = isEncrypted ? default(CheckOnUpload) : (CheckOnUpload?)null;

                                    ProgramUploadCheck.UploadAndCheck(projectItem, false, checkOnUpload, c, mw, keyRegistry);

                                    if (isEncrypted)
                                    {
                                        ushort controllerCRC;

                                        // The CRC is read back after upload and stored on the
                                        // item. A failed read aborts the item with an error.
                                        if (!c.GetProgramCRC(projectItem.ItemName, out controllerCRC, oc))
                                            throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrCRCCalculationFailed);

                                        encryptable.EncryptionCRC = controllerCRC;

                                        // A file CRC of 0 skips the comparison. For example, file
                                        // CRC 0x1234 against read-back CRC 0x5678 asks the user,
                                        // and only a No answer cancels.
                                        if (fileCRC != 0 && fileCRC != controllerCRC
                                            && MPMessageBox.Show(MPMessageBox.Outlook.Default, mw, MainWindow.MotionPerfectVX,
                                                                 string.Format(LocalResources.StringTable.StrPotentialProblemWithProgramImportX, projectItem.DisplayName),
                                                                 TaskDialogButton.YesNo, TaskDialogResult.Ok, true) == TaskDialogResult.No)
                                            throw new OperationCanceledException();
                                    }

                                    PostLoad(projectItem, c, mw.Project, sender, loadHandle);
                                }
                                else
                                {
                                    // A missing storage falls back to the default storage value
                                    // for the transfer and its mask.
                                    ProgramStorage_t targetStorage = item.Storage.GetValueOrDefault();

                                    using (c.BeginTransfer(null, true, Controller.GetStorageMask(targetStorage)))
                                    {
                                        CancelableOperation.Progress.LogMessage(LocalResources.StringTable.MsgUploadingToController);
                                        c.TransferToController(item.FileAndPath, item.ItemName, descriptor.Type, targetStorage, default(ProgramDownloadType_t));
                                    }

                                    PostLoad(projectItem, c, mw.Project, sender, loadHandle);
                                }
                            }
                            else
                            {
                                // Cleared so that the rollback never tries to remove a sub-item as
                                // a project item.
                                isProjectItem = false;
                                ISubItem subItem = (item.Descriptor as ISubItemDescriptor).ImportSubItem(mw.Project, item.ItemName, item.FileAndPath, item.Storage, null);

                                if (subItem != null)
                                    subItem.OnAddedByUser(sender as FrameworkElement, ItemOrigin.Imported);
                            }

                            // The project file is saved after each successful item, not once at
                            // the end of the batch.
                            mw.ProjectSave(mw.Project, ProjectComponent.ProjectFile, false, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The handle is disposed before the item is removed.
                        if (loadHandle != null)
                        {
                            loadHandle.Dispose();
                            loadHandle = null;
                        }

                        if (projectItem != null & isProjectItem)
                        {
                            // Removes the item only if the project still holds this exact instance
                            // under its name, so a different item with the same name is left
                            // alone. A failed removal is logged and not rethrown.
                            if (mw.Project.FindItemByName<IProjectItem>(projectItem.ItemName) == projectItem)
                            {
                                try
                                {
                                    mw.Project.RemoveItem(projectItem, deleteFileOnRemove);
                                }
                                catch (Exception removeEx)
                                {
                                    Logger.LogMessage(LogMessageType.Error, removeEx.Message, removeEx, LogMessageSystemInfo.None);
                                }
                            }

                            projectItem = null;
                        }

                        // Cancels are checked on both the outer and the innermost exception. For
                        // ApplicationException(ErrImportFile) wrapping Exception(importError), the
                        // report shows the importError exception.
                        if (!ex.IsCancel())
                        {
                            Exception innermost = ex;
                            for (Exception inner = innermost; inner != null; inner = inner.InnerException)
                                innermost = inner;

                            if (!innermost.IsCancel())
                                MPErrorReport.ReportError(mw, string.Format(LocalResources.StringTable.StrCannotLoad0, item.ItemName), innermost);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the state for one rename. The caller fills in the public fields, checks the name
        /// with ValidateNewName, then calls RenameOnController.
        /// </summary>
        private sealed class RenameItemContext
        {
            public Controller controller;
            public IProjectItem projectItem;
            public IProjectItemDescriptor descriptor;
            public IProjectItemRemoteState remoteState;
            public string programName;

            /// <summary>
            /// Checks the new name of the item. Returns an error text or null.
            /// </summary>
            internal string ValidateNewName(object sender, string name)
            {
                // When renaming is allowed, returns CanBeItemName's error text or null, checked
                // without overwrite. Otherwise returns a cannot-rename message for the name.
                return projectItem.Descriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.UserCanRename)
                    ? projectItem.Project.CanBeItemName(name, descriptor, false)
                    : string.Format(LocalResources.StringTable.StrCannotRename_0, name);
            }

            internal void RenameOnController(SimpleCommunicationsContext oc)
            {
                controller.RenameItem(remoteState, programName, true);
            }
        }

        /// <summary>
        /// Holds the state for one copy. The fields must be set before CopyOnController is called.
        /// </summary>
        private sealed class CopyItemContext
        {
            public Controller controller;
            public IProjectItemRemoteState remoteState;
            public string programName;
            public ProgramStorage_t? programStorage;

            internal void CopyOnController(SimpleCommunicationsContext oc)
            {
                // programStorage must have a value here. Value throws InvalidOperationException
                // when it is null.
                controller.CopyItem(remoteState, programName, programStorage.Value, string.Empty);
            }
        }
    }
}
