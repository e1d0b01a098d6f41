/*
 * Part of the abstract base for IEC project containers. It declares the abstract load, save,
 * build, metadata and library members that subclasses implement, and holds per-project state such
 * as the database client, debug manager, project folder, type caches and reentrancy flags. It also
 * implements drag and drop of POUs, recipes, spy lists and types between containers. Drag-over
 * only picks the effect; a drop moves items, either by changing their folder or by exporting them
 * to a temporary file, importing that here and removing the source. The find and replace methods
 * either run a lambda directly on a supplied operation context or hand it to
 * CancelableOperation.ExecuteInUIContext. They swallow exceptions and return whatever results were
 * gathered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using Jalvador.Themes;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using static Jalvador.SharedLibrary.GlobalDataManager;

#pragma warning disable 612
#pragma warning disable 618

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Base class for all the objects in an IEC project.
    /// </summary>
    public abstract partial class IECContainer : IECObject, SharedLibrary.IProjectItem, SharedLibrary.IEncryptableItem, SharedLibrary.IGroupableItem, System.Windows.Markup.INameScope, SharedLibrary.Interfaces.IFindReplaceProvider, SharedLibrary.IDragDropSource, SharedLibrary.IDragDropDataSource
    {
        /// <summary>
        /// Per-user local state of this project item; it is not read or written in the members
        /// shown here.
        /// </summary>
        private SharedLibrary.IProjectItemLocalState _localState;

        /// <summary>
        /// Identifies a list of child items of type IECObject in the metadata file.
        /// </summary>
        public const string s_keyIECRoot = "Metadata";

        /// <summary>
        /// Identifies a list of breakpoints in the metadata file.
        /// The list is made up of child StringExtendeds.
        /// </summary>
        public const string s_keyBookmarks = "Bookmarks";

        internal partial class DbSrvClient
        {
            /// <summary>
            /// Every finalization of a DbSrvClient raises a debug assertion, so in debug builds
            /// reaching the finalizer is treated as a leak signal. Debug.Assert is compiled out of
            /// release builds, where the finalizer does nothing visible.
            /// </summary>
            ~DbSrvClient()
            {
                // let's try to make it very obvious when this happens so
                // that we can track down the root cause for this inconvenience
                System.Diagnostics.Debug.Assert(false, "Memory leak detected, please try to reproduce this crash and report it, then exit application to avoid system crashes..");
            }
        };

        /// <summary>
        /// Instance of the nested DbSrvClient class above; any instance that gets finalized
        /// triggers its assertion.
        /// </summary>
        internal DbSrvClient _dbSrvClient;
        private System.Threading.Thread _ownerThread;
        /// <summary>
        /// The Manager incharge of debugging for this project.
        /// This member will be a null pointer when the project is not connected for debugging.
        /// </summary>
        private OnlineManager _debugManager = null;

        /// <summary>
        /// The folder which stores the metadata, cache, library and external library cache for this IEC Project.
        /// Also known as Project Folder.
        /// </summary>
        private VirtualFolder _folderRoot;

        uint _dbClient;

        private SharedLibrary.IProject _mpProject;

        // Remote targets and connections
        private SharedLibrary.IProjectItemRemoteState _remoteState;

        /// <summary>
        /// The files included in the project are encrypted as part of the build. This member stores the unencrypted CRC of 
        /// the files and is used to detect changes in the project files.
        /// </summary>
        private ushort _encryptionCRC = 0;

        private bool _needsFileUpload;

        private bool _needsFileZipping;

        private bool _contentModified;

        /// <summary>
        /// Global defines for an IECProject.
        /// </summary>
        private IECObjectGlobalDefines _globalDefines = null;

        /// <summary>
        /// HW Bindings for an IECProject.
        /// </summary>
        private IECObjectBindings _bindings;

        /// <summary>
        /// A virtual Global group for an IECProject.
        /// </summary>
        private IECObjectGroup _globalGroup;

        /// <summary>
        /// A virtual Task group for an IECProject.
        /// </summary>
        private IECObjectGroup _taskGroup;

        /// <summary>
        /// A virtual RETAIN group for an IECProject.
        /// </summary>
        private IECObjectGroup _retainGroup;

        private const string CRYPT_FILE_OK = "OK";

        protected bool _ignoreSetDirtyRequests;
        protected int _setDirtyRequests;

        /// <summary>
        /// The type caches and the completion list below start out null; the members shown here
        /// never fill or read them.
        /// </summary>
        SortedDictionary<string, TypeDefinition> _cachedSupportedTypes = null;
        SortedDictionary<string, TypeDefinition> _cachedSupportedSimpleTypes = null;
        List<string> _cachedAvailableTypes = null;
        List<string> _cachedAvailableSimpleTypes = null;


        private ITypeCompletionList _cachedCompletionList;
        #region SharedLibrary.IDocumentContainer

        protected bool _updatingLibraries;

        private bool _isInBindingInvalidated;
        private bool _clearLibraryDependenciesReentrancy;
        private bool _removeImportedObjectsReentrancy;

        /// <summary>
        /// The abstract members below are what each concrete container must supply: naming, XML
        /// persistence, content creation, view updates, metadata sync, grouping, deletion, build
        /// and library handling.
        /// </summary>
        public abstract void RenameContent(string newName);

        public abstract void SaveAsXml(XmlWriter sw);

        public abstract void LoadFromXml(XmlElement element);

        public abstract bool CreateContent();

        public abstract void UpdateControlState(IItemView control, bool force);

        public abstract void SynchronizeMetadata(SharedLibrary.IController c, SharedLibrary.ProjectItemSyncAction action);

        /// <summary>
        /// Grouping logic is different for IEC objects, and is associated with Programs only.
        /// A group is created with the Program that use it, instead of the project. The group is
        /// created in the containing IEC project
        /// </summary>
        public abstract SharedLibrary.IItemGroup Group { get; set; }

        public abstract void OnDelete();

        /// <summary>
        /// Removes child item from container / deletes localfiles if deleteLocalFiles is true
        /// </summary>
        public abstract void RemoveSubItem(SharedLibrary.ISubItem item, bool deleteLocalFiles);

        #endregion
        #region Url's and Paths

        public abstract EditScope EditState { get; }

        /// <returns>
        /// path to the build file of this project configuration
        /// </returns>
        public abstract string GetExecutablePath(bool onlineChangeImage = false);

        #endregion

        /// <summary>
        /// The drag-and-drop code uses this to refuse recipe and spy list drops onto a library
        /// container.
        /// </summary>
        public abstract bool IsLibrary { get; }

        internal abstract SharedLibrary.IProjectItemDescriptor GetDescriptor();
        internal abstract void SetDirty(string source);
        internal abstract void UpdateDependentProjects();

        protected abstract void BuildProject(IECBuildOutputParser parser, bool forOnlineChange);

        public abstract IEnumerable<ContainerLibrary> GetLibraryDependencies();

        protected abstract void RemoteState_PropertyChanged(object sender, PropertyChangedEventArgs e);

        public abstract void ConnectIfNeeded(bool outputProgress);

        protected abstract void LoadMetadata();

        protected abstract void SaveMetadata(string path);

        public abstract void UpdateLibraries(bool force);

        protected abstract void OnProjectLoaded();

        #region SharedLibrary.IGroupableItem
        /// <summary>
        /// Wraps this container in a DataObject under the IGroupableItem type format and starts a
        /// WPF drag that only offers Move. DragDrop.DoDragDrop blocks until the drag ends.
        /// </summary>
        public void DoDragDrop(DependencyObject source)
        {
            DataObject data = new DataObject(typeof(SharedLibrary.IGroupableItem), this);
            DragDrop.DoDragDrop(source, data, DragDropEffects.Move);
        }

        /// <summary>
        /// Registers this container under the same IGroupableItem format on a data object the
        /// caller supplies, and reports Move as the only allowed effect.
        /// </summary>
        public DragDropEffects FillDragData(System.Windows.IDataObject dataObject)
        {
            dataObject.SetData(typeof(SharedLibrary.IGroupableItem), this);
            return DragDropEffects.Move;
        }
      
        #endregion

        #region IECContainer : SharedLibrary.IDragDropTarget
        /// <summary>
        /// Reads the payload stored under the format of T. A single T becomes a one-element
        /// sequence, and any other IEnumerable is filtered down to its T elements. It returns true
        /// only when at least one T was found. For example, a list holding a POU and a recipe,
        /// queried as IECObjectPOU, yields just the POU.
        /// </summary>
        private bool GetData<T>(System.Windows.IDataObject data, out System.Collections.Generic.IEnumerable<T> items)
           where T : IECObject
        {
            items = Enumerable.Empty<T>();

            object o = data.GetData(typeof(T));
            if (o is T)
                items = new T[] { (T)o };
            else if (o is System.Collections.IEnumerable)
                items = Enumerable.OfType<T>((System.Collections.IEnumerable)o);

            // OfType is lazy, so this check and the caller's later foreach each enumerate the
            // payload.
            return Enumerable.Any<T>(items);
        }
        /// <summary>
        /// Uses the root folder as the target. Within the same container, an item dragged onto the
        /// container itself is accepted only if it is not already in the root folder.
        /// </summary>
        public override void DoDragOver(System.Windows.DragEventArgs e)
        {
            DoDragOver(e, this.RootFolder);
        }

        /// <summary>
        /// Updates the Drag Drop effect and Cursor property of the event arg specified.
        /// </summary>
        public void DoDragOver(System.Windows.DragEventArgs e, Models.VirtualFolder target)
        {
            // Starts from None so that a payload matching no category, or only matching items that
            // fail the tests, refuses the drop.
            e.Effects = DragDropEffects.None;
            // A protected container rejects every drop; this early return leaves e.Handled
            // unchanged.
            if (this.IsProtected)
                return;

            // POU Drop
            {
                IEnumerable<IECObjectPOU> items;
                if (this.GetData(e.Data, out items))
                    foreach (var p in items)
                    {
                        if (p.Container.IsProtected)
                            continue;
                        
                        // A POU is acceptable if it comes from another container, or if it stays
                        // in this container but the target folder differs. Example: a POU here in
                        // folder A, dragged to folder A, gives no effect; dragged to folder B, it
                        // gives Move. With a null target, a POU from this container is never
                        // acceptable.
                        if (p.Container != this || (target != null && target != p.Folder))
                        {
                            e.Effects = DragDropEffects.Move;
                            break;
                        }
                    }
            }

            // Later categories are tested only while no earlier category has produced an effect,
            // so the first match decides.
            if (e.Effects == DragDropEffects.None)
            {
                IEnumerable<IECObjectRecipe> items;
                if (this.GetData(e.Data, out items))
                    foreach (var p in items)
                    {
                        // Recipes are accepted only from an unprotected other container, and never
                        // into a library.
                        if (!p.Container.IsProtected && p.Container != this && !this.IsLibrary)
                        {
                            e.Effects = DragDropEffects.Move;
                            break;
                        }
                    }
            }

            if (e.Effects == DragDropEffects.None)
            {
                IEnumerable<IECObjectSpyList> items;
                if (this.GetData(e.Data, out items))
                    foreach (var p in items)
                    {
                        // Spy lists use the same rule as recipes: another unprotected container,
                        // and not a library target.
                        if (!p.Container.IsProtected && p.Container != this && !this.IsLibrary )
                        {
                            e.Effects = DragDropEffects.Move;
                            break;
                        }
                    }
            }

            if (e.Effects == DragDropEffects.None)
            {
                IEnumerable<IECObjectType> items;
                if (this.GetData(e.Data, out items))
                    foreach (var t in items)
                    {
                        if (t.Container.IsProtected)
                            continue;

                        // Types use the same rule as POUs: a different container, or a different
                        // folder within this one.
                        if (t.Container != this || (target != null && target != t.Folder))
                        {
                            e.Effects = DragDropEffects.Move;
                            break;
                        }
                    }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Drops onto the container itself land in its root folder, the same target DoDragOver(e)
        /// uses.
        /// </summary>
        public override void DoDrop(System.Windows.DragEventArgs e)
        {
            this.DoDrop(e, this.RootFolder);
        }

        /// <summary>
        /// Drop an object onto this container.
        /// </summary>
        /// <param name="e">Drag drop event arguments.</param>
        /// <param name="target">Target virtual folder for the drop operation.</param>
        public void DoDrop(System.Windows.DragEventArgs e, Models.VirtualFolder target)
        {
            // Protected containers ignore drops entirely and leave e.Handled unset. Unlike
            // drag-over, every category below is processed, not only the first that matches.
            if (this.IsProtected)
                return;

            // POU Drop
            {
                IEnumerable<IECObjectPOU> items;
                if (this.GetData(e.Data, out items))
                    foreach (var p in items)
                    {
                        if (p.Container.IsProtected)
                            continue;

                        // Same acceptance test as in DoDragOver, so the drop moves exactly the
                        // POUs the drag-over approved.
                        if (p.Container != this || (target != null && target != p.Folder))
                        {
                            // Reaching here with the same container means the test passed only
                            // because target is non-null and differs from the POU's folder, so
                            // target is never null in this branch.
                            if (p.Container == this)
                            {
                                // Moving from same container, simply change the folder
                                try
                                {
                                    // The target folder is created before the POU is assigned to
                                    // it; any failure is logged and the loop moves on to the next
                                    // POU.
                                    target.Create();
                                    p.Folder = target;
                                }
                                catch(Exception ex)
                                {
                                    SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
                                }
                            }                          
                            else
                            {
                                // A cross-container move goes through a temporary file: export
                                // from the source, import into this container, then remove the
                                // source.
                                string tempDeviceData = null;

                                try
                                {
                                    using (var cleanupList = new SharedLibrary.FileCleanupList(true))
                                    {
                                        // Each temporary file gets a random name with the .icedd
                                        // extension and is added to the cleanup list, which is
                                        // disposed when the using block ends.
                                        tempDeviceData = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), "icedd"));
                                        cleanupList.Add(tempDeviceData);

                                        // Export to a temporary file
                                        p.ExportToFile(tempDeviceData);

                                        // Import from file
                                        IECObjectPOU newPou = this.ImportProgram(e.OriginalSource as System.Windows.FrameworkElement, WindowLocation.ParentWindow, tempDeviceData, p.ItemName, p.Descriptor);

                                        // Delete from source
                                        if (newPou != null)
                                        {
                                            // Also move/copy actions, if any
                                            if (p.Actions != null && p.Actions.Any())
                                            {
                                                // Iterates a snapshot because each action is removed
                                                // from the project inside the loop.
                                                foreach (var a in p.Actions.ToList())
                                                {
                                                    // Each action gets its own temporary file. The
                                                    // action's import result is not checked, so the
                                                    // action is removed from the source once its import
                                                    // returns.
                                                    tempDeviceData = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), "icedd"));
                                                    cleanupList.Add(tempDeviceData);

                                                    // Export to a temporary file
                                                    a.ExportToFile(tempDeviceData);

                                                    // Import from file
                                                    this.ImportProgram(e.OriginalSource as System.Windows.FrameworkElement, WindowLocation.ParentWindow, tempDeviceData, a.ItemName, a.Descriptor);

                                                    // close any opened editor for action being moved
                                                    foreach (var v in a.AttachedViews.ToList())
                                                    {
                                                        // A view that fails to close is logged as a warning
                                                        // and does not stop the move.
                                                        try
                                                        {
                                                            v.Close();
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Warning, ex.Message, ex);
                                                        }
                                                    }

                                                    a.RemoveFromProject();
                                                }
                                            }

                                            // close any opened editor for program being moved
                                            foreach (var v in p.AttachedViews.ToList())
                                            {
                                                try
                                                {
                                                    v.Close();
                                                }
                                                catch(Exception ex)
                                                {
                                                    SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Warning, ex.Message, ex);
                                                }
                                            }

                                            // The source POU is removed only after its actions
                                            // have been moved and its editors closed.
                                            p.RemoveFromProject();

                                            // The imported POU is placed in the target folder only
                                            // when a target was given; otherwise it stays wherever
                                            // the import put it.
                                            if (target != null)
                                            {
                                                target.Create();
                                                newPou.Folder = target;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure in the export, import or removal is logged as an
                                    // error, and the loop continues with the next dropped POU.
                                    SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
                                }
                            }
                        }
                    }
            }

            // Recipe Drop
            {
                IEnumerable<IECObjectRecipe> items;
                if (this.GetData(e.Data, out items))
                    foreach (var r in items)
                    {
                        // Recipes from protected containers, or recipes dropped onto a library,
                        // are skipped.
                        if (!r.Container.IsProtected && !this.IsLibrary)
                        {
                            string tempDeviceData = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), "icedd"));
                            try
                            {
                                // The source container exports the recipe to a temporary file,
                                // which is imported here with ";" as the separator argument. The
                                // source recipe is deleted only when the import returns a non-null
                                // result.
                                r.Container.ExportRecipe(r, tempDeviceData);
                                if (this.ImportRecipe(e.OriginalSource as System.Windows.FrameworkElement, tempDeviceData, r.DisplayName, ";") != null) 
                                    r.Container.DeleteRecipe(r);
                            }
                            catch (Exception ex)
                            {
                                SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
                            }
                            finally
                            {
                                // The finally block deletes the temporary file whether the export
                                // and import succeeded or threw.
                                System.IO.File.Delete(tempDeviceData);
                            }
                        }
                    }
            }

            // Type Drop
            {
                IEnumerable<IECObjectType> items;
                if (this.GetData(e.Data, out items))
                    foreach (var t in items)
                    {
                        if (t.Container.IsProtected)
                            continue;

                        // Only the same-container case has a branch below; types from another
                        // container pass this test but are left unchanged.
                        if (t.Container != this || (target != null && target != t.Folder))
                        {
                            if (t.Container == this)
                            {
                                // Moving from same container, simply change the folder
                                try
                                {
                                    target.Create();
                                    t.Folder = target;
                                }
                                catch (Exception ex)
                                {
                                    SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
                                }
                            }
                        }
                    }
            }
            // Marked handled only after every category has been processed.
            e.Handled = true;
        }
        #endregion

        #region IECContainer : SharedLibrary.Interfaces.IFindReplaceProvider
        /// <summary>
        /// If the variable's group name matches a user type, the variable belongs to that type's
        /// definition, so the result points at the type instead. Otherwise the result names the
        /// project, the program or group, and the variable.
        /// </summary>
        public static void PopulateVariable(IECObjectVariable v, CodeElement frr)
        {
            var type = v.Container.FindUserType(v.Group.DisplayName);
            if (type != null)
            {
                PopulateType(type, frr);
            }
            else
            {
                frr.ProjectName = v.Container.DisplayName;
                frr.ProgramName = v.Group.DisplayNameForUI;
                frr.VariableName = v.DisplayName;
                // Line and column are set to -1 rather than to a text location, because the match
                // comes from the variable's fields, not from source text.
                frr.SetLine(-1, -1);
                frr.Col = -1;
                frr.ElementTarget = CodeElement.Target.Variable;
                frr.DocumentIconKey = VariableIconConverter.KeyFromObject(v);
            }
        }

        /// <summary>
        /// Fills a result that points at a type: the project name, the type's name in the program
        /// slot, line and column -1, and an icon key taken from the type.
        /// </summary>
        public static void PopulateType(IECObjectType type, CodeElement frr)
        {
            frr.ProjectName = type.Container.DisplayName;
            frr.ProgramName = type.DisplayName;
            frr.SetLine(-1, -1);
            frr.Col = -1;
            frr.ElementTarget = CodeElement.Target.Type;
            frr.DocumentIconKey = ProgramTypeToIconConverter.KeyFromValue(type, null);
        }

        /// <summary>
        /// Searches each child context of an SFC editor. A child that already has a matching open
        /// view is searched through that view; otherwise a temporary editor is hosted in a hidden
        /// window, searched, then unloaded and closed.
        /// </summary>
        private List<SharedLibrary.Interfaces.IFindReplaceResult> FindSFCChildren(K5EditSFC editor, bool replaceAll, IFindReplaceTextParams frp)
        {
            List<SharedLibrary.Interfaces.IFindReplaceResult> results = new List<SharedLibrary.Interfaces.IFindReplaceResult>();

            foreach (var childContext in editor.ListChildContetxs())
            {
                // UpdateUI is called once per child context, between searches.
                SharedLibrary.CancelableOperation.UpdateUI();

                bool found = false;
                foreach (Views.IItemView v in editor.ChildViews)
                {
                    // Stops at the first child view matching the context; that view is searched
                    // only if it provides text find and replace.
                    if (v.MatchSFCChildContext(childContext))
                    {
                        found = true;
                        if (v is IFindReplaceTextProvider)
                            results.AddRange(v.FindAll(frp, replaceAll));
                        break;

                    }
                }
                // editors which are not attached
                if (!found)
                {
                    // Editors built here exist only for this search, and are unloaded and their
                    // window closed straight after.
                    ItemViewControl editorHost = new ItemViewControl(childContext, null);
                    System.Windows.Window invisibleWindow = new System.Windows.Window() { Content = editorHost};
                    InitializeInvisibleWindow(invisibleWindow);

                    if (editorHost.View is IFindReplaceTextProvider)
                        results.AddRange(editorHost.View.FindAll(frp, replaceAll));

                    editorHost.UnloadContent();
                    editorHost = null;
                    invisibleWindow.Close();
                }
            }

            return results;
        }

        /// <summary>
        /// Searches the POUs and Actions for a specified text.
        /// If replaceAll=true, then it also replaces all the text.
        /// </summary>
        /// <param name="frp">The properties of text to find / replace.</param>
        /// <param name="replaceAll">If true, also replaces all the matching text found.</param>
        /// <param name="filter">Optional filter for the programs to search.</param>
        /// <param name="operationContext"></param>
        /// <returns></returns>
        public List<SharedLibrary.Interfaces.IFindReplaceResult> FindReplaceInPrograms(SharedLibrary.IFindReplaceTextParams frp, bool replaceAll, ReplaceFilterDelegate filter, CommunicationsLibrary.ICommunicationsContext operationContext)
        {
            List<SharedLibrary.Interfaces.IFindReplaceResult> result = new List<SharedLibrary.Interfaces.IFindReplaceResult>();

            try
            {
                // Walks _programs by index and checks oc.Cancel before each program, so cancelling
                // stops the search between programs.
                var uiThreadAction = new System.Action<ICommunicationsContext>((oc) =>
                {
                    System.Windows.Window hostWindow = null;

                    var timestamp = DateTime.Now;
                    for (int i = 0; i < _programs.Count; i++)
                    {
                        if (oc.Cancel)
                            return;

                        var p = _programs[i];

                        // UI updates are throttled to about once per second. Example: at 0.3 s per
                        // program, roughly every fourth program triggers UpdateUI.
                        if ((DateTime.Now - timestamp).TotalSeconds >= 1.0)
                        {
                            SharedLibrary.CancelableOperation.UpdateUI();
                            timestamp = DateTime.Now;
                        }

                        // Protected and external programs are never searched, and the optional
                        // filter can exclude more.
                        if (p.IsProtected || p.IsExternal)
                            continue;
                        if (filter != null && !filter(p))
                            continue;

                        bool attached = false;
                        foreach (Views.IItemViewBase editor in p.AttachedViews)
                        {
                            // Only the first attached view that is this program's default editor
                            // and a text provider is searched. For SFC editors its child contexts
                            // are searched too.
                            if (editor.IsDefaultEditorFor(p) && editor is IFindReplaceTextProvider)
                            {
                                result.AddRange(editor.FindAll(frp, replaceAll));

                                //SFC Body content replace in attached editors
                                if (editor is Views.K5EditSFC)
                                    result.AddRange(this.FindSFCChildren(editor as Views.K5EditSFC,replaceAll, frp));

                                attached = true;
                                break;
                            }
                        }
                        // Programs without an open editor are searched only when the scope is not
                        // Current, or when no scope is given. In Current scope only programs with
                        // an open default editor are searched.
                        if (frp == null || frp.Scope == null || frp.Scope.Scope != SharedLibrary.Interfaces.FindReplaceScope.Current)
                        {
                            if (!attached)
                            {
                                // Programs without an open editor are loaded into a temporary
                                // ItemViewControl just for this search.
                                ItemViewControl editorHost = new ItemViewControl(p, null, true);

                                // One hidden window is created lazily and reused for every
                                // unattached program, then closed after the loop.
                                if (hostWindow == null)
                                {
                                    hostWindow = new System.Windows.Window();
                                    InitializeInvisibleWindow(hostWindow);
                                }

                                hostWindow.Content = editorHost;

                                if (editorHost.View is IFindReplaceTextProvider)
                                    result.AddRange(editorHost.View.FindAll(frp, replaceAll));

                                Views.K5EditSFC v = editorHost.View as Views.K5EditSFC;
                                if (v != null)
                                    result.AddRange(this.FindSFCChildren(v, replaceAll, frp));

                                // Modified content, for example after a replace, is saved before
                                // the editor is unloaded, so replacements in programs that are not
                                // open still reach the stored contents.
                                if (editorHost.View.IsModified)
                                    editorHost.View.SaveContents(null);

                                // The host window's content is cleared before the editor is
                                // unloaded, so the reused window never holds an unloaded editor.
                                hostWindow.Content = null;
                                editorHost.UnloadContent();
                                editorHost = null;
                            }
                        }
                    }
                    if (hostWindow != null)
                    {
                        hostWindow.Close();
                        hostWindow = null;
                    }
                });

                // With a supplied context the lambda runs directly on the calling thread; without
                // one it goes through ExecuteInUIContext.
                if (operationContext != null)
                    uiThreadAction(operationContext);
                else
                    SharedLibrary.CancelableOperation.ExecuteInUIContext(uiThreadAction, 200);
            }
            catch (SharedLibrary.CancelableOperationException)
            {
            }
            catch (Exception )
            {
            }
            // Cancellation and all other exceptions are swallowed, so callers receive only the
            // results gathered before the failure.
            return result;
        }

        /// <summary>
        /// we just want to find a value in xref instead of searching through all ecs
        /// </summary>
        /// <param name="searchFor"></param>
        /// <param name="replaceWith"></param>
        internal void ReplaceInFiles(string searchFor, string replaceWith, uint groupId = 0)
        {
            // Project content is saved to the project folder before the native cross-reference
            // replace runs over the project files. Every attached view then reloads so it shows
            // what is now on disk.
            PrepareForProjectCheck(null);
            SaveContentTo(Container.ProjectFolder, false);
            NativeAPI.XRef.XRef_AutoReplaceInFiles(IntPtr.Zero, Container.IECProjectPath, searchFor, replaceWith, IntPtr.Zero, IntPtr.Zero, 8u, groupId);
            foreach (var v in AttachedViews)
                v.LoadContents(true);
        }

        /// <summary>
        /// Searches the recipes for a specified text.
        /// </summary>
        /// <param name="frp">The properties of text to find / replace.</param>
        /// <param name="replaceAll">If true, also replaces all the matching text found.</param>
        /// <param name="operationContext"></param>
        /// <returns></returns>
        public List<SharedLibrary.Interfaces.IFindReplaceResult> FindReplaceInRecipes(SharedLibrary.IFindReplaceTextParams frp, bool replaceAll, CommunicationsLibrary.ICommunicationsContext operationContext)
        {
            List<SharedLibrary.Interfaces.IFindReplaceResult> result = new List<SharedLibrary.Interfaces.IFindReplaceResult>();

            try
            {
                var uiThreadAction = new System.Action<ICommunicationsContext>((oc) =>
                    {
                        foreach (var r in this.Recipes)
                        {
                            SharedLibrary.CancelableOperation.UpdateUI();
                            // A recipe is searched when the scope is not Current, or when one of
                            // the open editors has that recipe as its DataContext.
                            if ((frp.Scope.Scope != SharedLibrary.Interfaces.FindReplaceScope.Current) || OpenEditors.Any(dc => dc.DataContext == r))
                                result.AddRange(r.FindAll(frp, replaceAll, null));
                        }
                    });

                if (operationContext != null)
                    uiThreadAction(operationContext);
                else
                    SharedLibrary.CancelableOperation.ExecuteInUIContext(uiThreadAction, 200);
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Find only, with no replacement. Each type produces at most one result, whichever of its
        /// searchable strings matches first.
        /// </summary>
        public List<SharedLibrary.Interfaces.IFindReplaceResult> FindInTypes(SharedLibrary.IFindReplaceTextParams frp, CommunicationsLibrary.ICommunicationsContext operationContext)
        {
            List<SharedLibrary.Interfaces.IFindReplaceResult> result = new List<SharedLibrary.Interfaces.IFindReplaceResult>();

            try
            {
                foreach (var type in Types)
                {
                    // Cancelling returns the results found so far.
                    if (operationContext != null && operationContext.Cancel)
                        return result;
                    if (type.IsExternal)
                        continue;
                    // In Current scope only types open in an editor are searched.
                    if (frp.Scope.Scope == SharedLibrary.Interfaces.FindReplaceScope.Current && !OpenEditors.Any(dc => dc.DataContext == type))
                        continue;

                    List<string> searchLines = new List<string>();
                    searchLines.Add(type.DisplayName);
                    // For a complex type, the members of the group that shares the type's name are
                    // searched too: each member's name, type, attributes and comment.
                    if (type is IECObjectComplexType)
                    {
                        var group = type.Container.FindGroup(type.DisplayName);
                        if (group != null)
                        {
                            foreach (var v in group.Variables)
                            {
                                searchLines.Add(v.DisplayName);
                                searchLines.Add(v.VariableType);
                                searchLines.Add(v.Attributes);
                                searchLines.Add(v.Comment);
                            }
                        }
                    }
                    if (type is IECObjectBitField)
                        foreach (var b in (type as IECObjectBitField).Bits)
                            searchLines.Add(b.Name);
                    if (type is IECObjectEnum)
                        foreach (var v in (type as IECObjectEnum).EnumValues)
                            searchLines.Add(v);

                    foreach (var s in searchLines)
                    {
                        bool match = false;
                        // Whole-word mode compares the full string, case-insensitively unless
                        // MatchCase is set; otherwise it does an ordinal substring search.
                        // Example: searching for "Motor" as a whole word matches "motor" without
                        // MatchCase but not "MotorSpeed"; a substring search matches both.
                        if (frp.MatchWholeWord)
                            match = string.Compare(s, frp.SearchString, !frp.MatchCase) == 0;
                        else
                            match = s.IndexOf(frp.SearchString, frp.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) != -1;

                        if (match)
                        {
                            FindReplaceResult r = new FindReplaceResult(frp.SearchString, this.Project, -1, -1);
                            PopulateType(type, r);
                            r.Status = SharedLibrary.Interfaces.FindReplaceResultStatus.Found;
                            result.Add(r);
                            // Stops at the first matching string, so a type appears at most once
                            // in the results.
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Searches the variables of ordinary program groups, skipping structure or union groups,
        /// external groups and global groups. Each variable yields at most one result.
        /// </summary>
        public List<SharedLibrary.Interfaces.IFindReplaceResult> FindInVariables(SharedLibrary.IFindReplaceTextParams frp, CommunicationsLibrary.ICommunicationsContext operationContext)
        {
            List<SharedLibrary.Interfaces.IFindReplaceResult> result = new List<SharedLibrary.Interfaces.IFindReplaceResult>();

            try
            {
                foreach (var g in this.Groups)
                {
                    if (operationContext != null && operationContext.Cancel)
                        return result;
                    if (!g.IsStructureOrUnion && !g.IsExternal && !g.IsGlobal)
                    {
                        // In Current scope a group is searched only if it has an attached view.
                        if (frp.Scope.Scope != SharedLibrary.Interfaces.FindReplaceScope.Current || g.AttachedViews.Any())
                        {
                            foreach (var v in g.Variables)
                            {
                                // Five strings per variable are compared: name, type, the
                                // binding's string form, attributes and comment. They use the same
                                // whole-word and substring rules as FindInTypes.
                                string[] searchLines =
                                {
                                    v.DisplayName,
                                    v.VariableType,
                                    v.Binding.ToString(),
                                    v.Attributes, // could be default value, or something else (POINTER_TO ...)
                                    v.Comment,
                                };

                                foreach (var s in searchLines)
                                {
                                    bool match = false;
                                    if (frp.MatchWholeWord)
                                        match = string.Compare(s, frp.SearchString, !frp.MatchCase) == 0;
                                    else
                                        match = s.IndexOf(frp.SearchString, frp.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) != -1;

                                    if (match)
                                    {
                                        FindReplaceResult r = new FindReplaceResult(frp.SearchString, this.Project, -1, -1);
                                        PopulateVariable(v, r);
                                        r.Status = SharedLibrary.Interfaces.FindReplaceResultStatus.Found;
                                        result.Add(r);
                                        break; // a match is a match :)
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Searches the IEC global defines for a specified text.
        /// If replaceAll=true, then it also replaces all the text.
        /// </summary>
        /// <param name="frp">The properties of text to find / replace.</param>
        /// <param name="replaceAll">If true, also replaces all the matching text found.</param>
        /// <param name="operationContext"></param>
        /// <returns></returns>
        public List<SharedLibrary.Interfaces.IFindReplaceResult> FindReplaceInDefines(SharedLibrary.IFindReplaceTextParams frp, bool replaceAll, CommunicationsLibrary.ICommunicationsContext operationContext)
        {
            List<SharedLibrary.Interfaces.IFindReplaceResult> result = new List<SharedLibrary.Interfaces.IFindReplaceResult>();

            try
            {
                var uiThreadAction = new System.Action<ICommunicationsContext>((oc) =>
                {
                    // Nothing is found when the container has no global defines; otherwise the
                    // search is delegated to them.
                    if (this.GlobalDefines != null)
                        result.AddRange(this.GlobalDefines.FindAll(frp, replaceAll));
                });

                if (operationContext != null)
                    uiThreadAction(operationContext);
                else
                    SharedLibrary.CancelableOperation.ExecuteInUIContext(uiThreadAction, 200);
            }
            catch (Exception)
            {
            }
            return result;

        }

        /// <summary>
        /// Flag values: Groups (0x3) includes the InGroups bit (0x1), so (Groups &amp; InGroups) !=
        /// 0 holds.
        /// </summary>
        public enum ReplaceFilterEnum
        {
            InGroups = 0x1,
            Groups = 0x3
        } ;

        /// <summary>
        /// Finds all matching occurrences in the project and creates a list of Find Replace results.
        /// </summary>
        /// <param name="frp">Find / Replace parameters.</param>
        /// <param name="matches">A collection of FindReplaceResult to populate all the matches in.</param>
        public void FindAll(SharedLibrary.IFindReplaceTextParams frp, List<SharedLibrary.Interfaces.IFindReplaceResult> matches, CommunicationsLibrary.ICommunicationsContext operationContext)
        {
            // Find goes through the same core routine as ReplaceAll, with replacement turned off.
            FindReplaceAllCore(frp, false, matches, operationContext);
        }

        /// <summary>
        /// If true then this item can be replaced.
        /// </summary>
        public bool CanReplace
        {
            get
            {
                // Replacement is allowed exactly when the container is editable.
                return this.IsEditable;
            }
        }

        /// <summary>
        /// Replaces all instances of matching text in the editor with the specified text.
        /// </summary>
        /// <param name="search">The properties of text to find / replace.</param>
        /// <param name="matches">A collection of FindReplaceResult to populate all the matches in.</param>
        public void ReplaceAll(SharedLibrary.IFindReplaceTextParams search, List<SharedLibrary.Interfaces.IFindReplaceResult> matches, CommunicationsLibrary.ICommunicationsContext operationContext)
        {
            // Nothing is replaced in a non-editable container, or when the operation was cancelled
            // before the call.
            if (!this.CanReplace)
                return;
            if (operationContext != null && operationContext.Cancel)
                return;
            FindReplaceAllCore(search, true, matches, operationContext);
        }
        #endregion

        /// <summary>
        /// Runs the four-argument spy list overload inside the same run-directly-or-in-UI-context
        /// wrapper as the other searches, and swallows exceptions.
        /// </summary>
        private IEnumerable<SharedLibrary.Interfaces.IFindReplaceResult> FindReplaceInSpyList(SharedLibrary.IFindReplaceTextParams search, bool replace, CommunicationsLibrary.ICommunicationsContext operationContext)
        {
            List<SharedLibrary.Interfaces.IFindReplaceResult> result = new List<SharedLibrary.Interfaces.IFindReplaceResult>();
            try
            {

                var uiThreadAction = new System.Action<ICommunicationsContext>((oc) =>
                {
                    // UpdateUI is called once, before the spy list search.
                    SharedLibrary.CancelableOperation.UpdateUI();
                    this.FindReplaceInSpyList(search, replace, result, operationContext);
                });

                if (operationContext != null)
                    uiThreadAction(operationContext);
                else
                    SharedLibrary.CancelableOperation.ExecuteInUIContext(uiThreadAction, 200);
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
