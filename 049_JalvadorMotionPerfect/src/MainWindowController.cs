/*
 * Adds an item package to the open project after a chain of checks, and holds several main-window
 * dialog actions. ProjectAddPackage first saves the project and validates it, then checks for an
 * existing group with the package's Id. It obtains a project key when one is needed and extracts
 * the package to a temporary folder. Next it checks name, product, firmware, autorun and
 * global-data conflicts, asking the user to confirm where a conflict can be overridden. Inside a
 * controller transfer it creates a new package group, then loads, uploads and checks each entry;
 * on failure it removes the partial group and resyncs the project. ProjectUpdatePackage runs the
 * same running-program and key checks before handing off to UpdatePackageCore, and the remaining
 * methods drive the connection, history and layout windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
    public partial class MainWindow : TWindow, INotifyPropertyChanged, AvalonDock.Layout.ILayoutUpdateStrategy, IMainWindow, IComponentHost
    {
        /// <summary>
        /// Returns the newly created package group, or null when the user cancels, a check rejects
        /// the package, or loading fails and is rolled back. Passing packageUpdate as true skips
        /// the duplicate and other-version prompts, so an existing package group with the same Id
        /// is replaced without asking.
        /// </summary>
        public ItemGroupPackage ProjectAddPackage(ItemPackage package,
                                    ProjectKeyRegistry keys,
                                    bool packageUpdate)
        {
            // Filled by desc.CanImport with the reason an entry cannot be imported; that text
            // becomes the message of the exception thrown in the load loop.
            string problem = null;

            // Controller and Project are read once so that every step below works on the same
            // instances.
            Controller ctrl = Controller;
            Project prj = Project;

            #region Validate controller, project and package compatibility

            //If there is a project with items, check if it need saving
            if (prj != null && prj.IsProject)
            {
                // A failure while saving is only logged, and the method returns before the project
                // has been changed.
                try
                {
                    ProjectSaveIfDirty();
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    return null;    // Failed to prepare project for 
                }

                // ProjectPrepareForProjectCheck can set args.Cancel; a cancel stops the import
                // before anything is extracted.
                UserCancelEventArgs args = new UserCancelEventArgs();
                ProjectPrepareForProjectCheck(args, true);
                
                if (args.Cancel)
                    return null;
            }

            // Finds any group whose Id equals the package Id, whatever kind of group it is;
            // sg_exst is non-null only when that group is an ItemGroupPackage.
            var pkg_exst = prj.Groups.FirstOrDefault(g => g.Id == package.Id);
            var sg_exst = pkg_exst as ItemGroupPackage;

            // A matching group that is not an ItemGroupPackage is reported as a source group for
            // the package, and the import stops.
            if (pkg_exst != null)
            {
                if (sg_exst != null)
                {
                    // Without packageUpdate, an identical VersionString ends the import with an
                    // info message. A different version asks Yes/No with No as the default, and
                    // only Yes goes on, in which case sg_exst is removed later and replaced.
                    if (!packageUpdate)
                    {
                        if (package.VersionString == sg_exst.VersionString)
                        {
                            // If the versions are the same, then the exact same package was already imported
                            MPMessageBox.Show(MPMessageBox.Outlook.Info, this,
                                          Jalvador.MotionPerfect.LocalResources.StringTable.StrExistingPackageDetected,
                                          string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrThePackage0HasAlreadyBeenAddedToTheProject, package.DisplayNameAndVersion),
                                          true);
                            return null;
                        }
                        else if (Pelrorix.Windows.Controls.TaskDialogResult.Yes != MPMessageBox.Show(MPMessageBox.Outlook.Question, this,
                                          Jalvador.MotionPerfect.LocalResources.StringTable.StrExistingPackageDetected,
                                          string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrTheProjectAlreadyContainsAnotherVersionOf0Package___, pkg_exst.DisplayName),
                                          Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.No,
                                          true))
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this,
                                    Jalvador.MotionPerfect.LocalResources.StringTable.StrSourceGroupDetected,
                                    string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrItAppearsTheProjectContainsTheSourceGroupFor0Package___, pkg_exst.DisplayName),
                                    true);
                    return null;
                }
            }
            #endregion Validate controller, project and package compatibility

            // A key is requested only when the caller supplied none and the package needs one. The
            // controller must have a valid serial number first, and a null key from the prompt
            // means the user backed out.
            if (keys == null && package.RequiresProjectKey)
            {
                if (!HasValidSerialNumber())
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this,
                                    StringTable.StrEncryptedPackageContents,
                                    StringTable.StrPackageContainsEncryptedContents_ButControllerDoesNotHaveAValidSerialNumber_);
                    return null;
                }

                keys = PromptForProjectKey(package.Entries, new string[] { package.EncryptingAuthority },
                                            DataFieldMode.ReadOnly, StringTable.StrAProjectKeyIsNeededToImportItemsFromThePackage);
                if (keys == null)
                    return null;
            }

            // Read all project items
            string extractFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

            // The random temp folder is added to this cleanup list, whose disposal ends the using
            // block on every exit path, including the many early returns and exceptions below.
            using (DirectoryCleanupList extracted = new DirectoryCleanupList(true))
            {
                extracted.Add(extractFolder);

                package.ExtractContentsToFolder(extractFolder);
                               
                List<IProjectItem> exist = new List<IProjectItem>();
                // Any entry without a descriptor throws from here, before any project change, and
                // the exception leaves this method. Project items whose name matches an entry's
                // DisplayName case-insensitively, and which are not already in this package's
                // group, are collected as clashes.
                foreach (IItemPackageEntry entry in package.Entries)
                {
                    if (entry.Descriptor == null) // use only supported program types
                        throw new ApplicationException(StringTable.StrUnsupportedProjectItemTypeFoundInPackage);

                    IProjectItem ei = prj.Items.FirstOrDefault(pi => string.Equals(pi.ItemName, entry.DisplayName, StringComparison.OrdinalIgnoreCase)
                                                                && (pi.Group == null || pi.Group.Id != package.Id));
                    if (ei != null)
                        exist.Add(ei);
                }

                //Find item with the same names
                var exist_nm = from ei in (from ei in exist select new { ei, pkg = ei.Group as ItemGroupPackage })
                               where ei.pkg != null && ei.pkg.Id != package.Id
                               group ei.ei by ei.pkg into grp
                               select grp;

                // Clashes with another package are fatal. For example, items A and B from package
                // P and item C from package Q produce the lines "P: A, B" and "Q: C" in the error.
                if (exist_nm.Any())
                {
                    // There are project items which exist in other package.Some of such issues can be resolved - but files 
                    // could overwrite important info which would not be possible to restore.
                    StringBuilder sb = new StringBuilder(StringTable.StrPackageCanNotBeAddedToTheProjectDueToNameConflictsWithItemsFromTheFollowingPackages_);
                    foreach (var grp in exist_nm)
                    {
                        sb.AppendFormat("\n  - {0}: ", grp.Key.DisplayName);
                        bool comma = false;
                        foreach (IProjectItem item in grp)
                        {
                            // The flag puts ", " before every item name except the first one in
                            // each package's line.
                            if (comma)
                                sb.Append(", ");
                            comma = true;
                            sb.Append(item.ItemName);
                        }
                    }
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this,
                                    StringTable.StrPackageContentsConflict,
                                    sb.ToString());
                    return null;
                }

                // Check for compatibility issues
                StringBuilder conflicts = new StringBuilder();
                // A null SupportedProductIDs means any product is accepted, and a MinFwVersion
                // without a value means there is no firmware minimum. Either failure blocks the
                // import with no option to continue.
                bool gohead = true;
                if (package.SupportedProductIDs != null
                    && !package.SupportedProductIDs.Contains(ctrl.ProductId))
                {
                    conflicts.AppendLine(StringTable.StrPackageHasBeenDesignedForDifferentMCProduct);
                    gohead = false;
                }
                if (package.MinFwVersion.HasValue
                    && package.MinFwVersion.Value > ctrl.FirmwareVersion)
                {
                    conflicts.AppendLine(StringTable.StrPackageHasBeenDesignedForNewerFirmwareVersion);
                    gohead = false;
                }
                
                if (!gohead)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this,
                                StringTable.StrCanNotAddPackageToProject,
                                conflicts.ToString(),
                                true);
                    return null;
                }

                // The conflicts builder is still empty here, because any text in it would have
                // caused the return above. It now lists each clashing item that will be replaced,
                // and any line at all triggers a Yes/No question that defaults to No.
                foreach (IProjectItem item in exist)
                {
                    conflicts.AppendFormat(StringTable.Str_0_AlreadyExistsInTheProjectAndWillBeReplaced, item.ItemName);
                    conflicts.AppendLine();
                }
                if (conflicts.Length > 0)
                {
                    conflicts.AppendLine();
                    conflicts.AppendLine();
                    conflicts.Append(StringTable.StrAreYouSureYouWantToContinue_);
                    if (Pelrorix.Windows.Controls.TaskDialogResult.Yes != MPMessageBox.Show(MPMessageBox.Outlook.Question, this,
                                StringTable.StrFollowingConflictsWereFoundWhenAddingAPackageToTheProject_,
                                conflicts.ToString(),
                                Pelrorix.Windows.Controls.TaskDialogButton.YesNo,
                                Pelrorix.Windows.Controls.TaskDialogResult.No,
                                true))
                    {
                        return null;
                    }
                }

                // The list and builder are reused for a second pass over autorun clashes. An
                // autorun entry with a process number of 0 or more collides with any project
                // runnable item already set to autorun on that same process. For example, an entry
                // for process 2 and an existing item X set to autorun on 2 produce a warning that
                // X's autorun setting will be removed.
                exist.Clear();
                conflicts.Clear();
                foreach (IItemPackageEntry item in package.Entries) // use only supported program types
                {
                    if (item.IsAutorun && item.AutorunProcess >= 0)
                    {
                        IRunnableItem best = prj.Items.OfType<IRunnableItem>().FirstOrDefault(x => x.IsAutorun && x.AutorunProcess == item.AutorunProcess);
                        if (best != null)
                        {
                            exist.Add(best as IProjectItem);
                        }
                    }
                }
                foreach (IProjectItem item in exist)
                {
                    conflicts.AppendFormat(StringTable.Str_0_1_AutorunSettingWillBeRemoved, item.ItemName, ((IRunnableItem)item).AutorunProcess);
                    conflicts.AppendLine();
                }
                if (conflicts.Length > 0)
                {
                    conflicts.AppendLine();
                    conflicts.AppendLine();
                    conflicts.Append(StringTable.StrAreYouSureYouWantToContinue_);
                    if (Pelrorix.Windows.Controls.TaskDialogResult.Yes != MPMessageBox.Show(MPMessageBox.Outlook.Question, this,
                                StringTable.StrFollowingConflictsWereFoundWhenAddingAPackageToTheProject_,
                                conflicts.ToString(),
                                Pelrorix.Windows.Controls.TaskDialogButton.YesNo,
                                Pelrorix.Windows.Controls.TaskDialogResult.No,
                                true))
                    {
                        return null;
                    }
                }

                // PrepareMerge compares the package globals with the project's global data, and
                // only the items flagged IsIssue are shown to the user. The dialog's continue
                // option is disabled when any merge item already has Cancel as its selected
                // action.
                if (package.Globals != null)
                {
                    List<GlobalDataManager.MergeItem> glblresult = prj.GlobalData.PrepareMerge(package.Globals);

                    if (glblresult.Count > 0)
                    {
                        List<GlobalDataManager.MergeItem> problems = glblresult.Where(x => x.IsIssue).ToList();
                        if (problems.Count > 0)
                        {
                            var issuesctrl = new CompatibilityIssuesControl(problems, StringTable.StrGlobals);
                            issuesctrl.ItemResolutionTemplate = TryFindResource("dtGlobalMergeItemResolution") as DataTemplate;
                            issuesctrl.CanContinue = !glblresult.Any(x => x.SelectedAction == GlobalDataManager.MergeItem.Action.Cancel);

                            MPMessageBox.Show(MPSingletons.MainWindow.Window
                                , dlg =>
                                {
                                    dlg.outlook = MPMessageBox.Outlook.Question;
                                    dlg.header = string.Format(SharedLibrary.Properties.Localizable.TitleCompatibilityIssuesForProject, Jalvador.MotionPerfect.LocalResources.StringTable.StrGlobals);
                                    dlg.content = issuesctrl;
                                    dlg.button = Pelrorix.Windows.Controls.TaskDialogButton.OK;
                                    issuesctrl.InitializeHandlers(dlg.dlg.TaskDialogWindow);
                                });

                            // Global data is merged only when the user picks Resolve; any other
                            // choice aborts the import. This happens before the transfer try block
                            // below.
                            if (issuesctrl.Result == CompatibilityIssuesControl.UserChoice.Resolve)
                            {
                                prj.GlobalData.Merge(glblresult);
                            }
                            else
                                return null;
                        }
                    }
                }


                // The user must agree to stop running programs before the project and controller
                // are changed; the programs themselves are halted further down.
                if (!ConfirmStopRunningProgramsAndMotions(StringTable.StrUpdatePackage))
                    return null;

                //Remember layout to restore after all operations completed
                bool refreshProject = false;
                ItemGroupPackage newGroup = null;

                // The layout saver is created only when an existing package group is being
                // replaced. A null resource in a using statement is legal and simply not disposed.
                using (sg_exst != null ? new DesktopLayoutSaver(this) : null)
                {
                    if (ctrl.HasProgramsRunning)
                        ctrl.HaltRunningPrograms(true);

                    try
                    {
                        // PackageChanging is raised before any group change. The matching
                        // PackageChanged is raised in the finally block, but only when no failure
                        // set refreshProject.
                        prj.RaisePackageChanging(PackageSupportEventArgs.Actions.Add, package.Id);

                        // The old version's group is removed before the new group is created, so
                        // the two versions never coexist.
                        if (sg_exst != null)
                            prj.RemoveGroup(sg_exst, true);

                        // Now go through all the items and delete old updated items, build progress list, etc...
                        using (ctrl.BeginTransfer(null, true, StorageMask.all))
                        {
                            using (prj.DefferPurgeGroups(false))
                            {
                                // The new group is added before any item so that each loaded item
                                // is attached to it through selectItemGroupInfo. The rollback in
                                // the catch block finds the items to remove by comparing Group
                                // with newGroup.
                                newGroup = new ItemGroupPackage(package, prj);
                                prj.AddGroup(newGroup);
                                SelectItemGroupInfo selectItemGroupInfo = new SelectItemGroupInfo(false, newGroup);


                                foreach (IItemPackageEntry item in package.Entries) // use only supported program types
                                {
                                    IProjectItemDescriptor desc = item.Descriptor;

                                    IDisposable loader = null;
                                    try
                                    {   // Delete existing version of a program item
                                        // Any project item with the same ItemName, in any group,
                                        // is detached and removed first. This is where the items
                                        // named in the replace warning are dropped.
                                        IProjectItem found = prj.Items.FirstOrDefault(pi => string.Equals(pi.ItemName, item.ItemName, StringComparison.OrdinalIgnoreCase));
                                        if (found != null)
                                        {
                                            found.Group = null;
                                            prj.RemoveItem(found, true);
                                        }

                                        // Add project item from local file
                                        var storage = ctrl.IsSDCardPresent ? (ProgramStorage_t?)item.Storage : ProgramStorage_t.internalStorage;

                                        string fileName = System.IO.Path.Combine(extractFolder, item.FileName);

                                        // A refusal from the descriptor becomes an exception,
                                        // which sends control to the rollback and error report in
                                        // the catch block.
                                        if (!desc.CanImport(prj, fileName, out problem))
                                            throw new Exception(problem);

                                        prj.CheckCanCreateProjectItem(item.ItemName, desc, storage, ctrl);

                                        IProjectItem loaded = null;
                                        // The returned loader is kept open through content
                                        // loading. It is disposed right after OnAddedByUser or, if
                                        // an exception comes first, in the finally block.
                                        loader = desc.LoadProjectItem(prj, item.ItemName, storage, fileName, out loaded);

                                        if (loaded != null)
                                        {
                                            prj.AddItem(loaded, selectItemGroupInfo);
                                        }

                                        string grp = item.EncryptionGroup;
                                        ushort crc = item.EncryptionCRC;

                                        // The entry's encryption group and expected CRC are copied
                                        // onto the loaded item before the upload.
                                        loaded.EncryptionGroup = grp;
                                        loaded.EncryptionCRC = crc;

                                        // When both the entry and the loaded item are encrypted,
                                        // the upload uses the LoadEncrypted check, and the CRC is
                                        // then read back from the controller. A failed read
                                        // throws, and the controller's CRC replaces the copied
                                        // one. An expected CRC of 0 skips the comparison; any
                                        // other value must equal the uploaded CRC or the import
                                        // fails for that item.
                                        if (item.Type.IsEncrypted() && loaded.Type.IsEncrypted())
                                        {
                                            ProjectCheck.ProgramUploadCheck.UploadAndCheck(loaded, false, CheckOnUpload.LoadEncrypted,
                                                        ctrl, this, keys);
                                            ushort uploadcrc;
                                            if (!ctrl.GetProgramCRC(loaded.ItemName, out uploadcrc))
                                                throw new ApplicationException(SharedLibrary.Properties.Localizable.StrCRCCalculationFailed);
                                            
                                            loaded.EncryptionCRC = uploadcrc;

                                            if (crc != 0 && crc != uploadcrc)                                            
                                                throw new ApplicationException(String.Format(StringTable.StrProblemWithPackageImportX,loaded.DisplayName));                                            
                                        }
                                        else
                                        {
                                            // Items that are not encrypted are uploaded without a
                                            // special check mode.
                                            ProjectCheck.ProgramUploadCheck.UploadAndCheck(loaded, false, null, ctrl, this, keys);
                                        }


                                        if (loaded != null)
                                        {
                                            // The loader is disposed after the content is loaded
                                            // and the user-add handling has run, but before the
                                            // metadata is synchronized for upload.
                                            loaded.LoadContent();
                                            loaded.OnAddedByUser(this, ItemOrigin.Imported);

                                            if (loader != null)
                                            {
                                                loader.Dispose();
                                                loader = null;
                                            }

                                            loaded.SynchronizeMetadata(ctrl, ProjectItemSyncAction.PreUpload);

                                            // Process autorun
                                            if (item.IsAutorun && loaded.Type.IsRunnableType())
                                            {
                                                if (loaded is IRunnableItem)
                                                {
                                                    // Erase any autorun setting for specific task already configured on the controller
                                                    IRunnableItem best = prj.Items.OfType<IRunnableItem>().FirstOrDefault(x => x.IsAutorun && x.AutorunProcess == item.AutorunProcess);
                                                    if (best != null)
                                                    {
                                                        _controller.ClearAutorun(best.RemoteState as ProgramRemoteState);
                                                    }
                                                    _controller.SetAutorun((loaded as IRunnableItem).RemoteState as ProgramRemoteState, item.AutorunProcess);
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // Disposes the loader when an exception was thrown before
                                        // the normal disposal above.
                                        if (loader != null)
                                        {
                                            loader.Dispose();
                                            loader = null;
                                        }
                                    }
                                }
                                //Purge groups and let the controller renew it's state
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // Rollback: the item list is copied with ToArray because RemoveItem
                        // changes the collection while it is being enumerated. A failed removal is
                        // only logged so the remaining items are still removed, and then the new
                        // group itself is removed.
                        if (newGroup != null)
                        {
                            foreach (IProjectItem item in prj.Items.ToArray())
                            {
                                if (item.Group == newGroup)
                                {
                                    try
                                    {
                                        item.Group = null;
                                        prj.RemoveItem(item, true);
                                    }
                                    catch (Exception ex) // Failed to purge project group
                                    {
                                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                                    }
                                }
                            }
                            prj.RemoveGroup(newGroup, false);
                            newGroup = null;
                        }


                        // Cancellations are not reported. The loop walks InnerException down to
                        // the innermost exception, which is reported unless it is itself a cancel.
                        // For example, an ApplicationException wrapping a cancel produces no
                        // report.
                        if (!x.IsCancel())
                        {
                            Exception outer = x;
                            for (Exception ex = outer; ex != null; ex = ex.InnerException)
                            {
                                outer = ex;
                            }
                            if (!outer.IsCancel())
                                MPErrorReport.ReportError(this, StringTable.StrAddPackageFailed, outer);
                        }
                        // Any failure, a cancel included, suppresses the PackageChanged
                        // notification and forces the project check preparation and resync below.
                        refreshProject = true;
                    }
                    finally
                    {
                        // Notify that all changes have been done (although there might be some kind of failure)
                        if (!refreshProject)
                            prj.RaisePackageChanged(PackageSupportEventArgs.Actions.Add, package.Id);
                    }

                    if (refreshProject)
                    {
                        // The project is prepared and resynced after a failure, and the caller
                        // receives null.
                        ProjectPrepareForProjectCheck(null, true);

                        this.ResyncProject();
                        return null;
                    }

                    return newGroup;
                }
            }
        }
        /// <summary>
        /// Returns true at once when no programs are running. Otherwise it asks OK/Cancel, naming
        /// the controller's ConnectionInfo, and only OK returns true. It does not stop anything
        /// itself.
        /// </summary>
        public bool ConfirmStopRunningProgramsAndMotions(string strTitle)
        {
            Controller ctrl = Controller;
            if (ctrl.HasProgramsRunning)
            {
                string message = string.Format(StringTable.AskStopRunningProgramsOnControllerX, ctrl.ConnectionInfo);

                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this,
                                strTitle,
                                message, Pelrorix.Windows.Controls.TaskDialogButton.OKCancel) != Pelrorix.Windows.Controls.TaskDialogResult.OK)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// A package the controller does not support throws instead of showing a dialog. Unlike
        /// ProjectAddPackage, the running-program question comes before the key prompt, and the key
        /// is always prompted here rather than taken from a caller. The work is passed to
        /// UpdatePackageCore as a single pair of old group and new package, together with a text
        /// that names the package.
        /// </summary>
        public void ProjectUpdatePackage(ItemGroupPackage package, ItemPackage newVersionOfPackage)
        {
            if (!Controller.SupportsPackage(newVersionOfPackage))
                throw new ApplicationException(StringTable.StrSpecifiedPackageIsNotSupportedByController);

            if (!ConfirmStopRunningProgramsAndMotions(StringTable.StrUpdatePackage))
                return;

            ProjectKeyRegistry keys = null;
            if (newVersionOfPackage.RequiresProjectKey)
            {
                if (!HasValidSerialNumber())
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this,
                                    StringTable.StrEncryptedPackageContents,
                                    StringTable.StrPackageContainsEncryptedContents_ButControllerDoesNotHaveAValidSerialNumber_);
                    return;
                }
                
                keys = PromptForProjectKey(newVersionOfPackage.Entries, new string[] { newVersionOfPackage.EncryptingAuthority },
                                            DataFieldMode.ReadOnly, StringTable.StrAProjectKeyIsNeededToImportItemsFromThePackage);
                if (keys == null)
                    return;
            }

            UpdatePackageCore(new PackageUpdate[] { new PackageUpdate(package, new ItemPackage[] { newVersionOfPackage }) },
                                keys, string.Format(StringTable.StrBeforePackage_0_Update, package.DecoratedDisplayName));
        }

        #region Window Layout / Navigation methods
        /// <summary>
        /// tryToConnect is both input and output: the dialog's TryToConnect value is written back
        /// even when the dialog is cancelled. A null dialog result counts as false.
        /// </summary>
        public static bool EditConnectionSettings(Controller c, ref ConnectionState tryToConnect, IMainWindow owner)
        {
            WindowConnectToController wnd = new WindowConnectToController(c);
            wnd.TryToConnect = tryToConnect;

            bool? result = owner.ShowChildDialog(owner.Window, wnd,
                                false, WindowLocation.ParentTopRight);

            tryToConnect = wnd.TryToConnect;
            return result.GetValueOrDefault();
        }
        #endregion
        #region Work History
        /// <summary>
        /// A direct-connection entry closes the project and disconnects before it parses the
        /// connection string stored in Path. When parsing returns null, the previous settings are
        /// kept, and the controller is then set online. A project entry loads from its path onto
        /// the controller, and other entry types do nothing.
        /// </summary>
        private void ProjectLoadFromHistory(WorkHistoryEntry item)
        {
            if (item.EntryType == WorkHistoryEntry.Type.DirectConnection)
            {                
                ProjectClose(true);
                SetConnectionState(ConnectionState.Disconnected);

                ConnectionSettings conn = ConnectionSettings.CreateFromString(item.Path);
                if (conn != null)
                {
                    Controller.ConnectionSettings = conn;
                }
                SetConnectionState(ConnectionState.Online);
            }
            else if (item.EntryType == WorkHistoryEntry.Type.Project)
            {
                ProjectLoad(item.Path, true, true, ProjectCreateMethod.LoadOntoController);
            }
        }
        /// <summary>
        /// The window is offered only when the work history has items. After the user accepts, a
        /// null selection calls ProjectLoad with a null path, while a selected entry is loaded
        /// through ProjectLoadFromHistory.
        /// </summary>
        private void ShowLastWorkWindow()
        {
            if (WorkHistory.HasItems)
            {
                HistoryWindow wnd = new HistoryWindow(this);
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                if (ShowChildDialog(this, wnd, true, WindowLocation.ParentTopRight).GetValueOrDefault())
                {
                    if (wnd.SelectedItem == null)
                    {
                        ProjectLoad(null, true, true, ProjectCreateMethod.LoadOntoController);
                    }
                    else
                    {                        
                        ProjectLoadFromHistory(wnd.SelectedItem);                        
                    }
                    
                }
            }
        }
        /// <summary>
        /// Opens the layout manager only when the work history has items, and the dialog result is
        /// ignored.
        /// </summary>
        private void ShowLayoutManagerWindow()
        {
            if (WorkHistory.HasItems)
            {
                LayoutsWindow wnd = new LayoutsWindow(this);
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                ShowChildDialog(this, wnd, true, WindowLocation.ParentTopRight);
            }
        }
        #endregion
    }
}
