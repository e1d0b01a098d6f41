/*
 * Represents an IEC 61131-3 library inside a project and keeps the project's ContainerTask items
 * in step with it. It never produces an executable. Instead, program add, remove and rename,
 * renaming or deleting the library, and removing its library markers all walk Project.Items for
 * ContainerTask and either refresh or clear their dependency on LibName. Library status is
 * recorded in two places: database property 10 and a K5.LIB marker file in IECProjectPath.
 * Building runs inside a cancelable UI operation with SetDirty requests suppressed. The class also
 * serves variable binding information and raises DataChanged for binding targets that qualify.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.ComponentModel;
using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Interfaces;
using System.Windows.Threading;
using Jalvador.CommunicationsLibrary;
using static Jalvador.SharedLibrary.GlobalDataManager;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Library container that also implements IVariableBindingInfoService, so binding editors can
    /// query its variables, batch their edits, and listen for changes through DataChanged.
    /// </summary>
    public class ContainerLibrary : IECContainer, IVariableBindingInfoService
    {
        /// <summary>
        /// True only while OnDelete runs; the finally block resets it even when the editable check
        /// throws. It is exposed through IsBeingDeleted.
        /// </summary>
        private bool _isBeingDeleted;
        public const string IECItemType = "IECLIB";

        public ContainerLibrary(IProject project, ProgramStorage_t? storage, string name)
            : base(project, storage, name)
        {
            // The library listens to its own program events, so any change to its set of programs
            // makes dependent tasks re-resolve it.
            AddProgram += OnProgramAdded;
            RemoveProgram += OnProgramRemoved;
            RenameProgram += OnProgramRenamed;
        }

        //the case where all projects must update, 
        //we need to update ourselves since other projects depend on us.
        private void OnProgramRenamed(IECObject sender, ProjectItemEventArgs args)
        {
            UpdateDependentProjects();
        }

        private void OnProgramRemoved(IECObject sender, ProjectItemEventArgs args)
        {
            UpdateDependentProjects();
        }

        private void OnProgramAdded(IECObject sender, ProjectItemEventArgs args)
        {
            UpdateDependentProjects();
        }

        public override IItemGroup Group
        {
            // The group is looked up, or created, for the current Project on every read. The
            // setter discards the value, so a library is always grouped under the IEC libraries
            // group.
            get { return ItemGroupIecLibraries.GetOrCreate(Project); }
            set { }
        }

        public static string FormatLibName(string libName)
        {
            // Example: FormatLibName("Motion") returns "|_Motion".
            return String.Format("|_{0}", libName);
        }
        public string LibName
        {
            // This formatted name is the key passed to ContainerTask.ClearLibraryDependencies.
            get { return FormatLibName(DisplayName); }
        }

        public static string ExtractLibName(string libPath)
        {
            if (string.IsNullOrEmpty(libPath))
                return String.Empty;
            // Strips leading and trailing '.', '|', '\\' and '_' characters, then whitespace.
            // "|_Motion" becomes "Motion". A name that itself ends in '_' or '.' loses those
            // characters too.
            return libPath.Trim('.', '|', '\\', '_').Trim();
        }

        public override EditScope EditState
        {
            get
            {
                // Starts fully editable. Any single running ContainerTask in the project drops the
                // result to None, and the rest of the loop cannot raise it back.
                EditScope retVal = EditScope.All;
                foreach (var item in Project.Items.OfType<ContainerTask>())
                {
                    if (item.IsRunning) retVal = EditScope.None;
                }
                return retVal;
            }
        }

        internal static readonly string FixedSuffix = ".IECLIB";
        internal static readonly string ControllerLibrarySuffic = ".IEL";


        public override bool IsCompiled
        {
            // A library always reports itself as compiled, and assignments are discarded.
            get { return true; }
            set { }
        }

        public override string GetExecutablePath(bool onlineChangeImage = false)
        {
            // Libraries have no executable image, so the path is empty whatever the argument.
            return string.Empty;
        }

        public override bool IsExecutableType
        {
            get { return false; }
        }

        public override bool IsRunnableType
        {
            get { return false; }
        }

        public override bool IsLibrary
        {
            get { return true; }
        }

        /// <summary>
        /// Marks the project as a library in both places: database property 10 is set to "LIB" if
        /// it is empty, and the legacy marker file K5.LIB is written if it is missing.
        /// metadataModified becomes true only when one of these actually changes, so an
        /// already-marked project is not flagged for upload again.
        /// </summary>
        private void SetLibraryAttribute()
        {
            bool metadataModified = false;
            if (string.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, ProjectID, 10)))
            {
                //mark the project as 'library'                
                DBSrv.SetProperty(DbClient, ProjectID, ProjectID, 10, "LIB");
                metadataModified = true;
            }
            try
            {
                // Any failure creating the marker file is swallowed. The database mark, if just
                // set, still stands and still flags the upload.
                string legacyLibraryMarkFile = Path.Combine(IECProjectPath, "K5.LIB");
                if (!File.Exists(legacyLibraryMarkFile))
                {
                    metadataModified = true;
                    using (StreamWriter sw = File.CreateText(legacyLibraryMarkFile))
                    {
                        sw.WriteLine("K5Lib");
                    }
                }
            }
            catch (Exception)
            {

            }

            NotifyPropertyChanged("SetLibraryAttribute");
            // The project is cleaned through Cmp before dependents are refreshed.
            Cmp.CleanProject(IECProjectPath);

            //now the project is converted to a library it may have become used by controller tasks
            UpdateDependentProjects();

            if (metadataModified)
            {
                //mark for upload            
                ContentModified = true;
                FileNeedsZipping = true;
                FileNeedsUpload = true;
                //the actual save will occur when model is saved
            }
        }

        /// <summary>
        /// Either marker is enough. The database property is checked first, and the file only when
        /// the property is empty.
        /// </summary>
        public bool HasLibraryAttribute()
        {
            if (!string.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, ProjectID, 10)))
            {
                return true;
            }
            return File.Exists(Path.Combine(IECProjectPath, "K5.LIB"));
        }

        /// <summary>
        /// Reverse of SetLibraryAttribute: clears property 10 to null and deletes K5.LIB, flagging
        /// an upload only if something changed. It then strips LibName from every editable
        /// ContainerTask. Unlike UpdateDependentProjects, it does not require loaded content and
        /// does not reload their libraries.
        /// </summary>
        public void RemoveLibraryAttributesUpdateUsers()
        {
            bool metadataModified = false;
            if (!string.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, ProjectID, 10)))
            {
                DBSrv.SetProperty(DbClient, ProjectID, ProjectID, 10, null);
                metadataModified = true;
            }
            try
            {
                string legacyLibraryMarkFile = Path.Combine(IECProjectPath, "K5.LIB");
                // A failure to delete the file is swallowed. In that case metadataModified keeps
                // whatever the database step set.
                if (File.Exists(legacyLibraryMarkFile))
                {
                    File.Delete(legacyLibraryMarkFile);
                    metadataModified = true;
                }
            }
            catch (Exception)
            {

            }
            if (metadataModified)
            {
                //mark for upload            
                ContentModified = true;
                FileNeedsZipping = true;
                FileNeedsUpload = true;
                //the actual save will occur when model is saved
            }

            //it is no longer a library, remove all references
            foreach (var item in Project.Items.OfType<ContainerTask>())
            {
                if (item.IsEditable)
                {
                    item.ClearLibraryDependencies(LibName);
                }
            }
        }

        public override string ItemType
        {
            get { return IECItemType; }
        }

        /// <summary>
        /// Creates the library content in order: ProjectIO writes the files, LoadExisting reads
        /// them back from IECProjectPath, globals are merged, predefined task settings are forced,
        /// the item is marked dirty and packed into ProjectFolder. Any failure is logged and
        /// rethrown as ProjectItemLoadFailedException, so true is returned only on success.
        /// </summary>
        public override bool CreateContent()
        {
            try
            {
                ProjectIO.CreateContent(this);

                LoadExisting(IECProjectPath);

                GlobalVariablesManager.ManagerForProject(Project).MergeGlobals(this, false);

                TaskSettings.ForcePredefinedSettings(this, true);

                // This calls the SetDirty override below, which also invalidates bindings and
                // marks dependent tasks dirty.
                SetDirty(String.Format("CreateContent({0})", DisplayName));
                ProjectIO.PackContent(ProjectFolder, this);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                throw new ProjectItemLoadFailedException(this, ex.Message, ex);
            }
            return true;
        }

        protected override void AddPredefinedObjects()
        {
            GlobalVariablesManager.ManagerForProject(Project).MergeGlobals(this, false);
        }

        /// <summary>
        /// Libraries write nothing into the project XML. Their bookmarks go to the separate
        /// metadata file through SaveMetadata.
        /// </summary>
        public override void SaveAsXml(XmlWriter sw)
        {

        }

        public override void LoadFromXml(XmlElement element)
        {

        }

        /// <summary>
        /// All the work is queued on the item's dispatcher; if Dispatcher is null, nothing happens.
        /// With action None it returns before any merge or compatibility check. SaveState variants
        /// save metadata to the default path. Cleanup variants clear the bookmarks before saving.
        /// Any other action only merges globals and runs the compatibility check.
        /// </summary>
        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            Dispatcher dispatcher = Dispatcher;
            dispatcher?.ExecuteInUIContext(() =>
            {
                if (action == ProjectItemSyncAction.None)
                    return;

                if (IsContentLoaded)
                {
                    GlobalVariablesManager.ManagerForProject(Project).MergeGlobals(this, false);
                }
                PerformCompatibilityCheck(c);
                switch (action)
                {
                    case ProjectItemSyncAction.SaveState:
                    case ProjectItemSyncAction.SaveStateAndOpen:
                        SaveMetadata(null);
                        break;
                    case ProjectItemSyncAction.Cleanup:
                    case ProjectItemSyncAction.CleanupAndOpen:
                        Bookmarks.Clear();
                        SaveMetadata(null);
                        break;
                }
            });
        }

        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
            // A protected library refuses removal before the item type is even checked.
            if (IsProtected)
            {
                throw new ApplicationException(Localizable.StrItemIsProtected);
            }
            IECObjectPOU program = item as IECObjectPOU;
            // Sub-items that are not IECObjectPOU are ignored without error.
            if (program != null)
            {
                DeleteProgram(program);
            }
        }

        public override void RenameContent(string newName)
        {
            // Renaming is refused while any task is running, and an empty or whitespace-only name
            // is rejected.
            if (!IsEditable) throw new ApplicationException(Localizable.IECRunningCantRenameProgram);
            if (newName == null || newName.Trim().Length == 0) throw new ArgumentException("newName");

            // The comparison ignores case, so renaming "Motion" to "MOTION" returns here and
            // changes nothing.
            if (string.Compare(DisplayName, newName, true) == 0) return;

            UserCancelEventArgs e = new UserCancelEventArgs();
            // The project check may set Cancel, in which case the rename stops before any state
            // changes.
            PrepareForProjectCheck(e);
            if (e.Cancel) return;


            // Every rename step runs inside a ProjectNameReferenceUpdater scope, which is disposed
            // even when the rename throws.
            using (new ProjectNameReferenceUpdater(this))
            {
                //save the original values in case the rename fails (i.e. if the file is locked)
                string oldName = ItemName;
                // The old paths are captured before the name changes, so the old files can be
                // deleted after a successful save.
                string oldFileNameAndPath = FileNameAndPath;
                string oldMetadataFilePathAndName = MetadataFilePath(null);

                SetDisplayName(newName);
                // The database project is renamed to IECProjectPath as read after SetDisplayName.
                DBSrv.RenameProject(DbClient, ItemID, IECProjectPath);

                //try to save the changed values and record any errors
                try
                {
                    ContentModified = true;
                    FileNeedsZipping = true;                                       
                    SaveContentTo(ProjectFolder, false);
                    // FileNeedsUpload is set only after SaveContentTo returns without throwing.
                    FileNeedsUpload = true;
                }
                catch (Exception ex)
                {
                    //save failed, revert values
                    SetDisplayName(oldName);
                    // The revert restores the old display name and database path. The old files
                    // have not been deleted yet, so they remain in place.
                    DBSrv.RenameProject(DbClient, ItemID, IECProjectPath);

                    throw new ApplicationException(String.Format(Localizable.FailedToRename_X, ex.Message), ex);
                }

                //delete the old files
                ProjectIO.DeleteFileObjectNoExceptions(oldFileNameAndPath);
                // Old files are removed only after the save succeeded, and errors during deletion
                // are ignored.
                ProjectIO.DeleteFileObjectNoExceptions(oldMetadataFilePathAndName);

                // Dependents are refreshed last, so they pick up LibName under the new name.
                UpdateDependentProjects();
            }
        }

        /// <summary>
        /// Refuses deletion while any task is running. If some ContainerTask depends on this
        /// library, an in-use message is shown. The message is informational only: execution
        /// continues to UpdateDependentProjects either way.
        /// </summary>
        public override void OnDelete()
        {
            try
            {
                // The flag is set before the editable check, so the finally block resets it on
                // every path.
                _isBeingDeleted = true;
                if (!IsEditable) throw new ApplicationException(Localizable.IECRunningCantDeleteProgram);
                bool foundLibrary = false;
                foreach (ContainerTask p in Project.Items.OfType<ContainerTask>())
                {
                    if (p.IsDependentUpon(this))
                    {
                        foundLibrary = true;
                        break;
                    }
                }
                if (foundLibrary)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.OK, Window.GetWindow(MainWindow as DependencyObject), Localizable.StrDelete, Localizable.StrThisProjectIsInUse, true);
                }
                UpdateDependentProjects();
            }
            finally
            {
                _isBeingDeleted = false;
            }
        }
        public bool IsBeingDeleted
        {
            get { return _isBeingDeleted; }
        }

        internal override IProjectItemDescriptor GetDescriptor()
        {
            return ServiceManager.GetService<LibraryDescriptor>();
        }

        /// <summary>
        /// A library ignores remote state changes.
        /// </summary>
        protected override void RemoteState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// A library has no library dependencies of its own (see GetLibraryDependencies), so there
        /// is nothing to update.
        /// </summary>
        public override void UpdateLibraries(bool force)
        {
        }

        protected override void OnProjectLoaded()
        {
            if (Project != null)
            {
                // Removing and re-adding registers the item exactly once and places it in the
                // group returned by Group.
                Project.RemoveGroupable(this);
                Project.AddGroupable(this);
            }
        }

        public override void UpdateControlState(IItemView control, bool force)
        {
            // Delegates to the view's library-specific handler, passing this library and the force
            // flag through unchanged.
            control.UpdateControlStateForLibrary(this, force);
        }

        /// <summary>
        /// Without a project path nothing is read. Bookmarks are loaded only from root elements
        /// named s_keyIECRoot. A missing file leaves them untouched, and parse errors are logged
        /// and swallowed.
        /// </summary>
        protected override void LoadMetadata()
        {
            if (string.IsNullOrEmpty(IECProjectPath))
                return;

            string filePath = MetadataFilePath(null);
            if (File.Exists(filePath))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filePath);
                    foreach (var e in doc.ChildNodes.OfType<XmlElement>())
                    {
                        if (s_keyIECRoot == e.Name)
                        {
                            LoadBookmarks(e);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file. The result is a single root element holding
        /// the bookmarks, written as UTF-8 without BOM and indented by 4. A null path means the
        /// default metadata location. Errors are logged, not thrown.
        /// </summary>
        protected override void SaveMetadata(string path)
        {
            try
            {
                using (FileStream fs = new FileStream(MetadataFilePath(path), FileMode.Create, FileAccess.ReadWrite))
                {
                    using (XmlTextWriter sw = new XmlTextWriter(fs, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding))
                    {
                        sw.Formatting = Formatting.Indented;
                        sw.Indentation = 4;
                        sw.WriteStartDocument();
                        sw.WriteStartElement(s_keyIECRoot);
                        SaveBookmarks(sw);
                        sw.WriteEndElement();
                        sw.WriteEndDocument();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        public override IEnumerable<ContainerLibrary> GetLibraryDependencies()
        {
            return Enumerable.Empty<ContainerLibrary>();
        }

        /// <summary>
        /// Re-entrancy guard for UpdateDependentProjects. A nested call made while the loop runs
        /// returns at once, so the dependents are walked only once per outer call.
        /// </summary>
        bool _updatingDependentProjects = false;
        /// <summary>
        /// Raised from OnRaiseEvent for binding targets that pass its group filter.
        /// </summary>
        public event EventHandler<BindingDataChangedArgs> DataChanged;

        internal override void UpdateDependentProjects()
        {
            if (!_updatingDependentProjects)
            {
                try
                {

                    _updatingDependentProjects = true;
                    foreach (var item in Project.Items.OfType<ContainerTask>())
                    {
                        // Only editable tasks with loaded content are refreshed; others are
                        // skipped here. Each one drops its reference to LibName and then reloads
                        // its libraries with force set.
                        if (item.IsEditable && item.IsContentLoaded)
                        {
                            item.ClearLibraryDependencies(LibName);
                            item.UpdateLibraries(true);
                        }
                    }
                }
                finally
                {
                    _updatingDependentProjects = false;
                }
            }
        }

        /// <summary>
        /// While _ignoreSetDirtyRequests is true, as during BuildProject, requests are counted in
        /// _setDirtyRequests and dropped. The first request that gets through resets the count to
        /// 0, marks the item dirty, re-evaluates library-wide bindings, and marks dependent tasks
        /// dirty.
        /// </summary>
        internal override void SetDirty(string source)
        {
            Logger.LogMessage(LogMessageType.Trace, string.Format("Set dirty for {0} from {1}.", DisplayName, source));

            if (_ignoreSetDirtyRequests)
            {
                _setDirtyRequests++;
                Logger.LogMessage(LogMessageType.Trace, string.Format("Set dirty for {0} from {1} ignored.", DisplayName, source));
                return;
            }
            _setDirtyRequests = 0;

            base.SetDirtyCore();
            //re-evaluate library wide bindings
            InvalidateBindings(true);

            MarkDependentProjectsDirty();
        }

        private void MarkDependentProjectsDirty()
        {
            // With cross notifications disabled, dependents are not touched at all.
            if (IsCrossNotificationsEnabled == false)
                return;

            foreach (var item in Project.Items.OfType<ContainerTask>())
            {
                // Only tasks that actually depend on this library are marked.
                // UpdateDependentProjects, by contrast, visits every editable, loaded task.
                if (item.IsEditable && item.IsContentLoaded && item.IsDependentUpon(this))
                {
                    item.SetDirty("MarkDependantProjectsDirty");
                }
            }
        }

        public override void ConnectIfNeeded(bool outputProgress)
        {

        }

        /// <summary>
        /// After clearing its own cache, the library clears the caches of loaded, editable
        /// dependents too, but only while cross notifications are enabled.
        /// </summary>
        public override void ClearCachedTypes()
        {
            base.ClearCachedTypes();
            if (IsCrossNotificationsEnabled)
            {
                foreach (var item in Project.Items.OfType<ContainerTask>())
                {
                    if (item.IsEditable && item.IsContentLoaded && item.IsDependentUpon(this))
                    {
                        item.ClearCachedTypes();
                    }
                }
            }
        }

        /// <summary>
        /// Merges globals with true, whereas the other call sites in this class pass false. It does
        /// nothing when content is not loaded.
        /// </summary>
        private void SyncGlobalData()
        {
            if (IsContentLoaded)
            {
                GlobalVariablesManager.ManagerForProject(Project)
                    .MergeGlobals(this, true);
            }
        }

        /// <summary>
        /// The whole build runs through CancelableOperation.ExecuteInUIContext. SetDirty requests
        /// are suppressed for its duration, and the previous setting is restored in finally, so
        /// nested use keeps the outer value.
        /// </summary>
        protected override void BuildProject(IECBuildOutputParser parser, bool forOnlineChange)
        {
            CancelableOperation.ExecuteInUIContext(_context =>
            {
                CancelableOperation.UpdateUI();
                CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrCompiling_0_, DisplayName));
                bool saved = _ignoreSetDirtyRequests;
                // SetDirty calls made during the sync, save and compile are counted and dropped
                // rather than re-dirtying the library and its dependents.
                _ignoreSetDirtyRequests = true;
                bool success = false;
                try
                {
                    using (DisableNotifications())
                    {
                        //If we're not doing an online change, update the global variables and save the content first
                        //If an online change is requested, we are intentionally not doing this.
                        if (!forOnlineChange)
                        {
                            CancelableOperation.UpdateUI();
                            CancelableOperation.Progress.LogMessage(Localizable.StrUpdatingDataTypesAndGlobalVariables_);
                            SyncGlobalData();

                            CancelableOperation.UpdateUI();
                            System.ComponentModel.CancelEventArgs saveCancelStatus = new System.ComponentModel.CancelEventArgs { Cancel = false };
                            SaveContents(null, saveCancelStatus);
                            if (saveCancelStatus.Cancel)
                            {
                                // A canceled save aborts the build through
                                // OperationCanceledException. The finally block still dispatches
                                // the event and restores the flag.
                                throw new OperationCanceledException();
                            }
                            // delay to be sure that K5prj is stored and won't be overwritten by Cmp.exe
                            Thread.Sleep(1000);
                        }
                        using (LogInterface log = new LogInterface(this))
                        {
                            // Compiler output is not written to the log window directly. It is
                            // collected line by line through the callback and fed to the parser
                            // after the build, in arrival order.
                            log.OutputAllowed = false;
                            // Cleared if any compatibility entry is rejected by AddDirectEntry.
                            // Example: one rejected entry makes output false, so the && at the
                            // build step short-circuits, Cmp.BuildDefault never runs, success
                            // stays false, and ParseOutput is skipped.
                            bool output = true;

                            IEnumerable<CompatibilityIssue> issues = CompatibilityCheck(Controller);
                            if (issues != null)
                            {
                                foreach (var issue in issues)
                                {
                                    BuildEntry entry = issue.CreateBuildEntry(this);
                                    if (entry != null)
                                    {
                                        output &= parser.AddDirectEntry(entry);
                                    }
                                }
                            }

                            List<string> compilerMessages = new List<string>();
                            log.LogLineCallback += (string logLine) =>
                            {
                                compilerMessages.Add(logLine);
                            };

                            CancelableOperation.UpdateUI();
                            CancelableOperation.Progress.LogMessage(Localizable.StrCompilingBindings_);
                            IECObjectBindings bindings = GlobalBindings;
                            if (bindings != null)
                            {
                                // Global bindings are synchronized before compiling, so the
                                // compiled code reflects current binding data.
                                bindings.Synchronize(false);
                            }

                            Debug.Assert(IsContentLoaded, "Error: Content is not loaded");
                            // Predefined settings are forced again right before compiling, as
                            // CheckProgram also does.
                            TaskSettings.ForcePredefinedSettings(this, true);

                            CancelableOperation.UpdateUI();
                            CancelableOperation.Progress.LogMessage(Localizable.StrCompilingCode_);
                            success = output && Cmp.BuildDefault(IECProjectPath, log.LogWindow);

                            foreach (string message in compilerMessages)
                            {
                                parser.AddLine(message);
                            }
                            if (output)
                            {
                                parser.ParseOutput(success);
                            }
                            IsCompiled = !parser.HasErrors;

                            // Only entries with non-empty Info are logged. Error maps to Error,
                            // Warning to Warning, and every other type to Info.
                            Collection<BuildEntry> loggedEntries = new Collection<BuildEntry>();
                            parser.FillEntries(loggedEntries);
                            foreach (BuildEntry entry in loggedEntries)
                            {
                                if (string.IsNullOrEmpty(entry.Info) == false)
                                {
                                    Logger.LogMessage(entry.Type == CompileCheckEntryType.Error ? LogMessageType.Error : (entry.Type == CompileCheckEntryType.Warning ? LogMessageType.Warning : LogMessageType.Info),
                                        entry.Info);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // A database event is dispatched on every exit, including cancellation and
                    // exceptions.
                    DBSrv.DispatchEvent(Container.DbClient, Container.ProjectID, 0x8000000Cu, 0);
                    _ignoreSetDirtyRequests = saved;
                    Logger.LogMessage(LogMessageType.Trace, string.Format(Localizable.StrFinishedCompiling_0_WithResult_1_, DisplayName, success));
                }
            }, 1000);
        }
        protected internal override bool CheckProgram(IECObjectPOU program, IECBuildOutputParser parser)
        {
            // Predefined settings are forced before the base check runs, matching what
            // BuildProject does before compiling.
            TaskSettings.ForcePredefinedSettings(this, true);
            return base.CheckProgram(program, parser);
        }

        /// <summary>
        /// Copies the base issues (a null result becomes an empty list) and adds a
        /// CI_ConvertLibrary issue when a controller is given, the library is editable, and either
        /// library marker is present. The returned list is never null.
        /// </summary>
        public override IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
        {
            IEnumerable<CompatibilityIssue> issues = base.CompatibilityCheck(controller);
            List<CompatibilityIssue> retVal = new List<CompatibilityIssue>();
            if (issues != null)
            {
                retVal.AddRange(issues);
            }
            if (controller != null && IsEditable)
            {
                if (HasLibraryAttribute() == true)
                {
                    retVal.Add(new CI_ConvertLibrary(this));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Runs only for editable, loaded content that still carries a library marker. Only a No
        /// answer removes the markers and updates users; a Yes leaves everything as it is.
        /// </summary>
        public void CheckForLegacyLibrary()
        {
            if (IsContentLoaded && IsEditable)
            {
                if (HasLibraryAttribute())
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.YesNo, MainWindow.Window,
                        Localizable.StrConvertLibrary,
                        String.Format(Localizable.StrLibrary_0_IsALegacyLibrary, ItemName),
                        TaskDialogButton.Yes, TaskDialogResult.No, true) == TaskDialogResult.No)
                    {
                        RemoveLibraryAttributesUpdateUsers();
                    }
                }
            }
        }

        protected override void OnRunningStateChangedCore(bool notifyAll)
        {
            base.OnRunningStateChangedCore(notifyAll);
            if (IsEditable)
            {
                // The check is queued asynchronously on the dispatcher rather than run inline. Any
                // exception is shown in an error report instead of escaping into the dispatcher.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        CheckForLegacyLibrary();
                    }
                    catch (Exception e)
                    {
                        MPErrorReport.ReportError(MainWindow.Window, Localizable.TitleError, e);
                    }
                }
                ));
            }
        }

        #region IVariableBindingInfoService Members

        /// <summary>
        /// Returns an empty sequence until content is loaded. Otherwise it gathers variables
        /// visible from the library root that have a binding of class Command, Status or
        /// UserBindable; all other binding classes are left out.
        /// </summary>
        public IEnumerable<VariableBindingInfo> GetBindings()
        {
            if (!IsContentLoaded)
            {
                return Enumerable.Empty<VariableBindingInfo>();
            }

            List<VariableBindingInfo> retVal = new List<VariableBindingInfo>();
            foreach (IECObjectVariable item in AllVisibleFrom(null))
            {
                if (item.HasBinding)
                {
                    if (item.Binding.VariableBindingClass == BindingClass.Command
                        || item.Binding.VariableBindingClass == BindingClass.Status
                        || item.Binding.VariableBindingClass == BindingClass.UserBindable)
                    {
                        retVal.Add(FillBindingInfo(item));
                    }
                }
            }

            return retVal;
        }

        public IDisposable BeginBatchBindingEditing()
        {
            return DisableNotifications(true);//don't change the container state, its only a binding transaction so no need to invalidate anything <g>
        }

        public IEnumerable<IBindingTarget> GetBindingTargets()
        {
            // Flattens the variables of every program into a single sequence of binding targets.
            return Programs.SelectMany(p => p.ProgramVariables);
        }

            #endregion
        /// <summary>
        /// DataChanged fires only when the target is neither a variable whose group is a structure
        /// or union, external, or UDFB group, nor such a group itself. Example: a member of a
        /// structure group raises nothing, while a plain program variable raises the event. Targets
        /// of any other type pass both checks and raise it.
        /// </summary>
        public override void OnRaiseEvent(IECObject bindingTarget, GlobalDataManager.ModificationType modificationType)
        {
            var asVariable = bindingTarget as IECObjectVariable;
            if (asVariable == null || (!asVariable.Group.IsStructureOrUnion && !asVariable.Group.IsExternal  && !asVariable.Group.IsUDFBGroup))
            {
                var asGRoup = bindingTarget as IECObjectGroup;
                if (asGRoup == null || (!asGRoup.IsStructureOrUnion && !asGRoup.IsExternal && !asGRoup.IsUDFBGroup))
                {

                    DataChanged?.Invoke(this, new BindingDataChangedArgs() { BindingTarget = bindingTarget, ModificationType = modificationType });
                }
            }
        }


    }
}
