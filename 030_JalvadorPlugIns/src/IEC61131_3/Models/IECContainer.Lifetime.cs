/*
 * Manages an IEC container's life: preparing the native editor runtime, creating predefined I/O
 * variables, loading a project through the native database service, and saving it back. DoLoad
 * connects a client, opens the project, runs a compatibility check, loads items and subscribes to
 * the virtual-memory and table binding managers. Their BindingInvalidated handlers rebind affected
 * local variables behind a shared re-entrancy flag. The compatibility check gathers issues from
 * groups, programs, recipes, spy lists and bindings. Disposal closes the project, detaches from
 * the owning project and releases the folder root.
 */
namespace Jalvador.PlugIns.IEC61131_3.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Serialization;
    using Pelrorix.Windows;

    using Jalvador.PlugIns.IEC61131_3;
    using Jalvador.PlugIns.IEC61131_3.NativeAPI;
    using Jalvador.PlugIns.IEC61131_3.Views;
    using Jalvador.PlugIns.IEC61131_3.Services;

    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Global;
    using Jalvador.SharedLibrary.Global.Binding;
    using Jalvador.SharedLibrary.XSD;

    public abstract partial class IECContainer : IECObject
    {
        #region Lifetime management

        /// <summary>
        /// Produces a native window handle for a window that is never shown, so it can parent
        /// native dialogs. The current size, style, taskbar and activation settings are saved and
        /// restored after the handle exists. Border thickness, brushes, resize mode and position
        /// are not restored and keep their invisible values.
        /// </summary>
        internal static void InitializeInvisibleWindow(Window window)
        {
            // Snapshot of the values that are put back once EnsureHandle has created the handle.
            double width = window.Width;
            double height = window.Height;
            WindowStyle windowStyle = window.WindowStyle;
            bool showInTaskbar = window.ShowInTaskbar;
            bool showActivated = window.ShowActivated;

            // 1. Setting size to zero makes instance invisible but 
            // existing on desktop.
            window.Width = 0;
            // A zero size keeps the window from taking any screen area while the handle is
            // created.
            window.Height = 0;

            // 3. Remove window decoration
            window.WindowStyle = WindowStyle.None;

            // 4. Prevent instance displaing in TaskBar.
            window.ShowInTaskbar = false;

            // 5. Do not activate when shown.
            window.ShowActivated = false;

            // 6. Set border width to zero.
            window.BorderThickness = new Thickness(0.0);

            // 7. Set transparent colors to borders
            window.Background = window.Foreground
                = window.BorderBrush = Brushes.Transparent;

            // 8. Disable resizing
            window.ResizeMode = ResizeMode.NoResize;

            // 9. Move invisible window to corner of screen
            window.Left = -1;
            // Placing the window at (-1, -1) keeps its origin off the visible screen area.
            window.Top = -1;

            // 10. Force creation of the window handle.
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
            // EnsureHandle creates the Win32 handle without showing the window, which Show would
            // otherwise need.
            windowInteropHelper.EnsureHandle();

            // Return window to initial state.
            window.Width = width;
            window.Height = height;
            window.WindowStyle = windowStyle;
            window.ShowInTaskbar = showInTaskbar;
            window.ShowActivated = showActivated;
        }

        /// <summary>
        /// Configures the native editor libraries, then pushes one localized string for each
        /// TranslationStrings value into both native string tables.
        /// </summary>
        private void InitCopalpRuntime()
        {
            GDI.SetStyle(1);
            GDI.SetFFLDStyle(1);
            ApplyEditorSettings();

            // The loop runs over every enum member, so adding a member needs a resource entry of
            // the same name.
            foreach (NativeAPI.Const.TranslationStrings strID in Enum.GetValues(typeof(NativeAPI.Const.TranslationStrings)))
            {
                // ResourceManager.GetString returns null when no resource carries the enum name,
                // and that null goes to the native calls unchanged.
                string szTrans = Properties.Localizable.ResourceManager.GetString(strID.ToString());

                SetString((uint)strID, szTrans);
            }

        }

        /// <summary>
        /// Sends the same string id and text to both native string tables so they stay in step.
        /// </summary>
        private void SetString(uint iID, string szTrans)
        {
            K5EditSpyList.SetString(iID, szTrans);
            K5ResApi.SetString(iID, szTrans);
        }

        /// <summary>
        /// The base class is disposed first, then the IEC project is closed in both the disposing
        /// and finalizing paths. Managed cleanup happens only when isDisposing is true.
        /// </summary>
        protected override void OnDispose(bool isDisposing)
        {
            base.OnDispose(isDisposing);

            this.CloseIECProject(isDisposing);

            if (isDisposing)
            {
                // Unhooking the PropertyChanged handler stops the project from keeping this
                // container reachable and calling it after disposal.
                if (this.Project != null)
                {
                    this.Project.PropertyChanged -= Project_PropertyChanged;
                    this.Project.RemoveGroupable(this);
                }

                Jalvador.PlugIns.IEC61131_3.Services.ServiceManager.GetService<RuntimeContentsService>().Unregister(this);

                // _folderRoot is set to null after disposal so a second OnDispose call does not
                // dispose it again.
                if (_folderRoot != null)
                {
                    _folderRoot.Dispose();
                    _folderRoot = null;
                }
            }
        }

        /// <summary>
        /// Disposes every program, spy list, recipe and group, then empties the backing lists.
        /// Disposal runs first, while the items are still reachable through the public collections.
        /// </summary>
        protected void ResetContainers()
        {
            foreach (var item in this.Programs)
            {
                item.Dispose();
            }

            foreach (var item in this.SpyLists)
            {
                item.Dispose();
            }

            foreach (var item in this.Recipes)
            {
                item.Dispose();
            }

            foreach (var item in this.Groups)
            {
                item.Dispose();
            }

            _programs.Clear();
            _spyLists.Clear();
            _recipes.Clear();
            _groups.Clear();
        }

        protected virtual void AddPredefinedObjects()
        {
            VariableBindingIO binding = null;

            int index = 0;

            // xRDIs IN
            index = 0;
            VariableBindingIO.IOMode.GetMode(VariableBindingIO.IOModeID.DigitalRead, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, null));
            // Read, ReadWrite and Bidirectional banks all count as inputs here.
            foreach (IIOLine line in this.Controller.DigitalIOLines)
            {
                if ((line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.Read ||
                    line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.ReadWrite) || line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.Bidirectional)
                {
                    VariableBindingFactory factory = VariableBindingFactory.GetFactoryFor(BindingType.Digital_Input_Data, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, null));

                    int lineIndex = line.Index;
                    // The factory's default profile is used, and the binding is created against
                    // the project's global data.
                    binding = factory.CreateBinding(factory.ProfileName, this.Project.GlobalData) as VariableBindingIO;

                    index++;
                    binding.Index = lineIndex;
                    var vbl = this.TaskVariables.CreateVariable("BOOL", 0, false, false, string.Format("IN{0}", lineIndex), -1, binding, "", false, "", "", false, apiaccess_t.none, false);
                    // Input variables are read-only because their value comes from the hardware
                    // line.
                    vbl.IsReadOnly = true;
                }

                // The counter rises only for matching lines. With 20 readable lines, the break
                // comes after the 17th, when index becomes 17.
                if (index > 16)
                {
                    break;
                }
            }

            // xWRTs OP            
            index = 0;
            VariableBindingIO.IOMode.GetMode(VariableBindingIO.IOModeID.DigitalWrite, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, null));
            foreach (IIOLine line in this.Controller.DigitalIOLines)
            {
                // Write, ReadWrite and Bidirectional banks all count as outputs, so a
                // bidirectional line gets both an IN and an OP variable.
                if ((line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.Write ||
                    line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.ReadWrite) || line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.Bidirectional)
                {
                    VariableBindingFactory factory = VariableBindingFactory.GetFactoryFor(BindingType.Digital_Output_Data, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, null));

                    int lineIndex = line.Index;
                    binding = factory.CreateBinding(factory.ProfileName, this.Project.GlobalData) as VariableBindingIO;

                    index++;
                    binding.Index = lineIndex;
                    this.TaskVariables.CreateVariable("BOOL", 0, false, false, string.Format("OP{0}", lineIndex), -1, binding, "", false, "", "", false, apiaccess_t.none, false);
                }

                if (index > 16)
                {
                    break;
                }
            }

            // REGs AINTReg
            index = 0;
            VariableBindingIO.IOMode.GetMode(VariableBindingIO.IOModeID.AnalogueRead, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, null));
            foreach (IIOLine line in this.Controller.AnalogueIOLines)
            {
                if ((line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.Read ||
                    line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.ReadWrite) || line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.Bidirectional)
                {
                    VariableBindingFactory factory = VariableBindingFactory.GetFactoryFor(BindingType.Analogue_Input_Data, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, null));
                    int lineIndex = line.Index;
                    binding = factory.CreateBinding(factory.ProfileName, this.Project.GlobalData) as VariableBindingIO;
                    index++;
                    binding.Index = lineIndex;
                    // Analogue inputs are INT-typed and, like digital inputs, read-only.
                    var vbl = this.TaskVariables.CreateVariable("INT", 0, false, false, string.Format("AIN{0}", lineIndex), -1, binding, "", false, "", "", false, apiaccess_t.none, false);
                    vbl.IsReadOnly = true;
                }

                if (index > 16)
                {
                    break;
                }
            }

            // WRTs AINTWrt      
            index = 0;
            VariableBindingIO.IOMode.GetMode(VariableBindingIO.IOModeID.AnalogueWrite, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, null));
            foreach (IIOLine line in this.Controller.AnalogueIOLines)
            {
                if ((line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.Write ||
                    line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.ReadWrite) || line.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.Bidirectional)
                {
                    VariableBindingFactory factory = VariableBindingFactory.GetFactoryFor(BindingType.Analogue_output_Data, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, null));
                    int lineIndex = line.Index;
                    binding = factory.CreateBinding(factory.ProfileName, this.Project.GlobalData) as VariableBindingIO;
                    index++;
                    binding.Index = lineIndex;
                    // Analogue outputs stay writable, matching the digital OP variables.
                    this.TaskVariables.CreateVariable("INT", 0, false, false, string.Format("AOUT{0}", lineIndex), -1, binding, "", false, "", "", false, apiaccess_t.none, false);
                }

                if (index > 16)
                {
                    break;
                }
            }
            // After all four passes, the new task variables are merged into the project-wide
            // globals.
            GlobalVariablesManager.ManagerForProject(this.Project).MergeGlobals(this, false);
        }
        #endregion

        #region Files - save

        /// <summary>
        /// Saves in a fixed order: metadata, binding synchronisation, views, auto-protection, then
        /// the native database save. A view that sets args.Cancel ends the method before the
        /// database save, so ContentModified stays true. args may be null, in which case no view
        /// can cancel.
        /// </summary>
        public virtual void SaveContents(string path, System.ComponentModel.CancelEventArgs args)
        {
            this.SaveMetadata(path);

            if (this.GlobalBindings != null)
            {
                this.GlobalBindings.Synchronize(false);
            }

            // Notify view that item is about to be saved.
            foreach (var view in this.AttachedViews)
            {
                view.SaveContents(args);
                if (args != null && args.Cancel) return;
            }

            // Programs with an AutoProtect value are protected again on every save; external
            // programs are skipped.
            foreach (IECObjectPOU pou in this.Programs)
            {
                if (!string.IsNullOrEmpty(pou.AutoProtect) && !pou.IsExternal)
                {
                    this.ProtectProgram(pou, pou.AutoProtect, true);
                }
            }

            DBSrv.SaveProject(this.DbClient, this.ProjectID);

            // Cleared only after the database save returns; an exception from SaveProject leaves
            // the container marked as modified.
            this.ContentModified = false;
        }

        /// <summary>
        /// Replaces the bookmark list with the entries under every child element named
        /// s_keyBookmarks. Each element child becomes a new Bookmark, and entries the serializer
        /// rejects are dropped without error.
        /// </summary>
        protected void LoadBookmarks(XmlElement node)
        {
            this.Bookmarks.Clear();

            var bookmarkSerializer = ServiceManager.GetService<BookmarkSerializer>();

            foreach (XmlNode child in node.ChildNodes)
            {
                if (string.Compare(child.Name, s_keyBookmarks) == 0 && child is XmlElement)
                {
                    // Any element name is accepted as an entry, not only the "Bookmark" name
                    // SaveBookmarks writes.
                    foreach (XmlElement bmkEntryNode in (child as XmlElement).ChildNodes.OfType<XmlElement>())
                    {
                        var newBookmark = new Bookmark(this.Project, -1);

                        if (bookmarkSerializer.LoadFromXml(newBookmark, bmkEntryNode))
                        {
                            this.Bookmarks.Add(newBookmark);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one s_keyBookmarks element with a "Bookmark" child per entry, the inverse of
        /// LoadBookmarks.
        /// </summary>
        protected void SaveBookmarks(XmlWriter sw)
        {
            foreach (IItemViewBase iv in _attachedViews)
            {
                // Views store their current bookmarks first so positions held in open editors
                // reach the list written below.
                iv.StoreBookmarks();
            }

            var bookmarkSerializer = ServiceManager.GetService<BookmarkSerializer>();

            sw.WriteStartElement(IECContainer.s_keyBookmarks);

            foreach (var bmk in this.Bookmarks)
            {
                sw.WriteStartElement("Bookmark");
                bookmarkSerializer.SaveAsXml(bmk, sw);
                sw.WriteEndElement();
            }

            sw.WriteEndElement();
        }
        #endregion

        #region CompatibilityCheck
        /// <summary>
        /// Gathers issues from all parts of the container into one list. The result stays null when
        /// nothing reports an issue, so callers must check for null. Groups, programs and duplicate
        /// bindings are checked only for a non-null controller; recipes, spy lists and system types
        /// are checked even when controller is null.
        /// </summary>
        public override IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
        {
            List<CompatibilityIssue> result = null;

            if (controller != null)
            {
                foreach (var g in this.Groups)
                {
                    var monikerGroupIssues = g.CompatibilityCheck(controller);
                    if (monikerGroupIssues != null)
                    {
                        // The list is created lazily on the first issue, which keeps the null
                        // result for the no-issue case.
                        result = result ?? new List<CompatibilityIssue>();
                        result.AddRange(monikerGroupIssues);
                    }
                }

                foreach (var p in this.Programs)
                {
                    var monikerPouIssues = p.CompatibilityCheck(controller);
                    if (monikerPouIssues != null)
                    {
                        result = result ?? new List<CompatibilityIssue>();
                        result.AddRange(monikerPouIssues);
                    }
                }

                var duplicateIssues = this.CheckDuplicateBindings(controller);
                if (duplicateIssues != null)
                {
                    result = result ?? new List<CompatibilityIssue>();
                    result.AddRange(duplicateIssues);
                }
            }

            foreach (var r in this.Recipes)
            {
                var monikerRecipeIssues = r.CompatibilityCheck(controller);
                if (monikerRecipeIssues != null)
                {
                    result = result ?? new List<CompatibilityIssue>();
                    result.AddRange(monikerRecipeIssues);
                }

            }

            foreach (var s in this.SpyLists)
            {
                var monikerSpyIssues = s.CompatibilityCheck(controller);
                if (monikerSpyIssues != null)
                {
                    result = result ?? new List<CompatibilityIssue>();
                    result.AddRange(monikerSpyIssues);
                }
            }

            // ValidateSystemVariables never returns null, so Any() is called directly.
            var systemVariablesIssues = this.ValidateSystemVariables();
            if (systemVariablesIssues.Any())
            {
                result = result ?? new List<CompatibilityIssue>();
                result.AddRange(systemVariablesIssues);
            }

            return result;
        }

        /// <summary>
        /// Reports duplicated system type names only on the first call. The flag is set before the
        /// check, so later calls return an empty sequence even when duplicates exist. For example,
        /// two types named "X" yield one CI_DuplicatedSystemTypes listing "X".
        /// </summary>
        IEnumerable<CompatibilityIssue> ValidateSystemVariables()
        {
            // Should validate only once per application instance - not per product instance
            if (!_systemVariablesValidated)
            {
                _systemVariablesValidated = true;

                var duplicated = SystemDataTypes.AllTypes.GroupBy(k => k.Name).Where(item => item.Count() > 1).ToList();
                if (duplicated.Count > 0)
                {
                    return new[] { new CI_DuplicatedSystemTypes(duplicated.Select(item => item.Key)) };
                }
            }

            return Enumerable.Empty<CompatibilityIssue>();
        }

        /// <summary>
        /// Returns an empty sequence, never null, when content is not loaded or no duplicates are
        /// found.
        /// </summary>
        IEnumerable<CompatibilityIssue> CheckDuplicateBindings(IController controller)
        {
            if (!this.IsContentLoaded)
            {
                return Enumerable.Empty<CompatibilityIssue>();
            }

            SharedLibrary.CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.StrCheckingForDuplicateBindingsIn_0_, this.DisplayName));
            // Using IEC specific AllVisibleFrom
            var variables = this.AllVisibleFrom(null).Where(v => v.HasBinding);
            List<CompatibilityIssue> result = null;
            // Variables whose binding is uninitialized, IEC, or automatically placed are skipped;
            // only explicit addresses are tested against the binding manager of their type.
            foreach (IECObjectVariable variable in variables)
            {
                switch (SharedLibrary.Global.VariableBindingCheck.VariableFactoryToBindingType(variable.Binding.Factory))
                {
                    case BindingType.UNINITIALIZED:
                    case BindingType.IEC:
                        break;
                    default:
                        if (variable.Binding.IsAuto)
                        {
                            break;
                        }

                        IBindingManager manager = variable.Manager.Project.GetBindingManager(variable.Binding.VariableBindingType);
                        if (manager != null)
                        {
                            // The index collection built from this variable alone is passed with
                            // the binding and size to the manager's duplicate test.
                            var idxs = BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>() { variable });
                            if (manager.CheckForDuplicateAddresses(variable.Binding, variable.Size, idxs))
                            {
                                result = result ?? new List<CompatibilityIssue>();
                                var ci = new CI_BindingDuplication(variable, variable.Binding, null);
                                result.Add(ci);

                                // Only local variables get the issue text attached to their
                                // binding; global variables are reported in the result alone.
                                if (!variable.IsGlobal)
                                {
                                    variable.Binding.SetIssues(new List<string>() { ci.Description });
                                }
                            }
                        }
                        break;
                }
            }

            return result ?? Enumerable.Empty<CompatibilityIssue>();
        }

        /// <summary>
        /// Returns false when content is not loaded or when there are no issues. Otherwise the
        /// value returned by the issues dialog is passed back. Count() enumerates the issues
        /// sequence once more.
        /// </summary>
        public bool PerformCompatibilityCheck(IController controller)
        {
            if (!IsContentLoaded)
            {
                return false;
            }

            bool compatible = false;

            var issues = this.CompatibilityCheck(controller);
            if (issues != null && issues.Count() > 0)
            {
                compatible = CompatibilityIssuesControl.DisplayCompatibilityIssues(issues, this.DisplayName);
            }

            return compatible;
        }
        #endregion


        #region Methods
        /// <summary>
        /// Runs DoLoad on this object's dispatcher, marshalling with Invoke when called from
        /// another thread. DoLoad returns its exception instead of throwing it, so the failure
        /// reaches the caller on the calling thread.
        /// </summary>
        protected void LoadExisting(string projectPath)
        {
            var dispatcher = this.Dispatcher;
            var currentDispatcher = Dispatcher.CurrentDispatcher;
            Exception exception = null;
            if (currentDispatcher != dispatcher)
            {
                dispatcher.Invoke(() => exception = DoLoad(projectPath));
            }
            else
            {
                exception = DoLoad(projectPath);
            }

            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Opens the project through the native database service and returns any exception instead
        /// of throwing it. Object state is assigned only after both Connect and OpenProject
        /// succeed, so a failure before that leaves DbClient and ItemID untouched.
        /// </summary>
        protected Exception DoLoad(string projectPath)
        {
            Exception exception = null;

            DbSrvClient dbSrvClient = null;

            dbSrvClient = new DbSrvClient();
            try
            {
                // Only the folder part is tested for non-ASCII characters. For "C:\proj\a.prj" the
                // folder is "C:\proj". A path with no backslash, or one only at position 0, skips
                // the check.
                int n = projectPath.LastIndexOf('\\');
                if (n > 0)
                {
                    string projectFolder = projectPath.Substring(0, n);
                    foreach (char ch in projectFolder)
                    {
                        if (!ch.IsASCII())
                        {
                            throw new ProjectItemLoadFailedException(this, string.Format(Properties.Localizable.StrPathToProjectContainsNonASCIIChars, projectFolder));
                        }
                    }
                }

                dbSrvClient.DbClient = DBSrv.Connect(
                    dbSrvClient.Hwnd,
                    1584,
                    1,
                    0,
                    MakeClientID());

                // A zero client handle means the connection failed.
                if (dbSrvClient.DbClient == 0)
                {
                    throw new ProjectItemLoadFailedException(this, Properties.Localizable.ErrCanNotConnect);
                }

                uint projectID = DBSrv.OpenProject(dbSrvClient.DbClient, projectPath);

                // A zero project id means the project could not be opened.
                if (projectID == 0)
                {
                    throw new ProjectItemLoadFailedException(this, Properties.Localizable.ErrCantOpenIECProject);
                }

                this.DbClient = dbSrvClient.DbClient;
                dbSrvClient.Project = this;
                _dbSrvClient = dbSrvClient;

                this.OnlineID = 0;
                this.ItemID = projectID;

                // The check runs before the project items are loaded. Its result decides below
                // whether the container is marked dirty.
                bool compatible = this.PerformCompatibilityCheck(null);

                this.LoadProjectItems();
                this.OnProjectLoaded();

                if (compatible)
                {
                    this.SetDirty(string.Format("LoadProject({0})", this.DisplayName));
                }


                // For the virtual-memory manager, the lowest automatic local offset is reported,
                // and invalidation events are then handled by VrBM_BindingInvalidated.
                var vrBM = this.Project?.GetBindingManager(BindingType.VirtualMemory);
                if (vrBM != null)
                {
                    vrBM.VirtualMemoryManager.OnLoad(this.DisplayName, this.GetVRAutoVariablesOffset());
                    vrBM.BindingInvalidated += VrBM_BindingInvalidated;
                }

                // The table binding manager is handled the same way, using its own offset and
                // handler.
                var tblBM = this.Project?.GetBindingManager(BindingType.Table);
                if (tblBM != null)
                {
                    tblBM.VirtualMemoryManager.OnLoad(this.DisplayName, this.GetTableAutoVariablesOffset());
                    tblBM.BindingInvalidated += TableBM_BindingInvalidated;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            return exception;
        }

        /// <summary>
        /// Returns the lowest non-negative Index among local Virtual_Memory bindings, or -1 when
        /// none comes first. The scan stops at the first such binding with a negative index.
        /// Indexes 8, 4, -1, 2 give 4, because 2 is never reached.
        /// </summary>
        int GetVRAutoVariablesOffset()
        {
            int result = -1;
            bool looling = true;
            foreach (IECObjectVariable variable in AllVisibleFrom(null))
            {
                if (!variable.IsGlobal && variable.Binding.VariableBindingType == BindingType.Virtual_Memory)
                {
                    if (variable.Binding.Index < 0)
                    {
                        break;
                    }
                    else
                    {
                        // The flag takes the first valid index as the starting minimum, so the -1
                        // default is never compared.
                        if (looling)
                        {
                            result = variable.Binding.Index;
                            looling = false;
                        }

                        if (variable.Binding.Index < result)
                        {
                            result = variable.Binding.Index;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same scan as GetVRAutoVariablesOffset, for T_TABLE bindings; indexes 5, 3, 7 give 3.
        /// </summary>
        int GetTableAutoVariablesOffset()
        {
            int result = -1;
            bool looling = true;
            foreach (IECObjectVariable variable in AllVisibleFrom(null))
            {
                if (!variable.IsGlobal && variable.Binding.VariableBindingType == BindingType.T_TABLE)
                {
                    if (variable.Binding.Index < 0)
                    {
                        break;
                    }
                    else
                    {
                        if (looling)
                        {
                            result = variable.Binding.Index;
                            looling = false;
                        }

                        if (variable.Binding.Index < result)
                        {
                            result = variable.Binding.Index;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// When the virtual-memory manager invalidates bindings for this project, each local
        /// Virtual_Memory variable with a fixed index is rebound with Index -1.
        /// _isInBindingInvalidated is shared with TableBM_BindingInvalidated, so events raised
        /// while rebinding are ignored by both handlers.
        /// </summary>
        private void VrBM_BindingInvalidated(object sender, string e)
        {
            if (this._isInBindingInvalidated)
            {
                return;
            }

            try
            {
                this._isInBindingInvalidated = true;
                // e carries a project display name; events for another name are ignored, and the
                // finally block still clears the flag.
                if (this.DisplayName != e)
                {
                    // if current project name don't match event project name then it's other project
                    return;
                }
                // Rebinding changes variables, but dirty requests are suppressed inside this
                // scope, and the manager's virtual-memory procedure brackets all changes.
                using (this.IgnoreSetDirtyRequests(false))
                {
                    using ((sender as IBindingManager).StartVirtualMemoryProcedure())
                    {
                        foreach (IECObjectVariable variable in AllVisibleFrom(null))
                        {
                            if (!variable.IsGlobal && variable.Binding.VariableBindingType == BindingType.Virtual_Memory)
                            {
                                if (variable.Binding.Index >= 0)
                                {
                                    var newBinding = VariableBindingFactory.GetFactoryFor(BindingType.Virtual_Memory, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, variable))
                                        .CreateBinding(variable.Binding.ProfileName, this.Project.GlobalData);
                                    // A fresh binding of the same profile with Index -1 replaces
                                    // the fixed address; variables already at a negative index are
                                    // left alone.
                                    newBinding.Index = -1;
                                    newBinding.ApplyTo(variable);
                                }
                            }
                        }

                        return;
                    }
                }
            }
            finally
            {
                this._isInBindingInvalidated = false;
            }
        }

        /// <summary>
        /// Table counterpart of VrBM_BindingInvalidated: local T_TABLE variables with a fixed index
        /// get a fresh binding with Index -1, guarded by the same shared flag.
        /// </summary>
        private void TableBM_BindingInvalidated(object sender, string e)
        {
            if (this._isInBindingInvalidated)
            {
                return;
            }

            try
            {
                this._isInBindingInvalidated = true;

                if (this.DisplayName != e)
                {
                    // if current project name don't match event project name then it's other project
                    return;
                }

                using (this.IgnoreSetDirtyRequests(false))
                {
                    using ((sender as IBindingManager).StartVirtualMemoryProcedure())
                    {
                        foreach (IECObjectVariable variable in AllVisibleFrom(null))
                        {
                            if (!variable.IsGlobal && variable.Binding.VariableBindingType == BindingType.T_TABLE)
                            {
                                if (variable.Binding.Index >= 0)
                                {
                                    var newBinding = VariableBindingFactory.GetFactoryFor(BindingType.T_TABLE, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(this.Controller, variable))
                                        .CreateBinding(variable.Binding.ProfileName, this.Project.GlobalData);
                                    newBinding.Index = -1;
                                    newBinding.ApplyTo(variable);
                                }
                            }
                        }

                        return;
                    }
                }
            }
            finally
            {
                this._isInBindingInvalidated = false;
            }
        }

        /// <summary>
        /// Clears the array flag of every structure-typed array variable in the groups.
        /// </summary>
        public void ClearArraysOfStructs()
        {
            // Only the array flag is cleared; the variable itself stays in its group.
            foreach (var g in Groups)
            {
                foreach (var v in g.Variables)
                {
                    if (v.IsComplexType && v.IsArray)
                    {
                        v.IsArray = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes library dependencies from the project.
        /// </summary>
        /// <param name="libName">A full library name like "AAAA.DMF"; when empty, all libraries are removed.</param>
        public void ClearLibraryDependencies(string libName = null)
        {
            // A nested call made while clearing, for instance through the library editor or object
            // removal, returns at once.
            if (this._clearLibraryDependenciesReentrancy)
            {
                return;
            }

            try
            {
                this._clearLibraryDependenciesReentrancy = true;

                // A full name is reduced to its library name so it can be compared with the stored
                // property values; a null or empty name becomes empty, meaning all libraries.
                libName = string.IsNullOrEmpty(libName) ? string.Empty : ContainerLibrary.ExtractLibName(libName);
                // Property ids 128 through 256 inclusive, 129 slots, are read, and each slot whose
                // library name matches, or every slot when libName is empty, is set to null.
                for (uint projectSubItemTypeIndex = 128u; projectSubItemTypeIndex <= 256u; projectSubItemTypeIndex++)
                {
                    if (string.IsNullOrEmpty(libName) || 0 == string.Compare(ContainerLibrary.ExtractLibName(DBSrv.GetProperty(this.DbClient, this.ProjectID, this.ProjectID, projectSubItemTypeIndex)), libName))
                    {
                        DBSrv.SetProperty(this.DbClient, this.ProjectID, this.ProjectID, projectSubItemTypeIndex, null);
                    }
                }

                DBSrv.SetProperty(this.DbClient, this.ProjectID, this.ProjectID, 11u, "1");

                // The native library editor needs a parent window handle, so a hidden window with
                // a handle is created here without being shown.
                Window fakeWindow = new Window();
                InitializeInvisibleWindow(fakeWindow);
                WindowInteropHelper helper = new WindowInteropHelper(fakeWindow);
                DBOpt.EditLibraries(helper.Handle, this.IECProjectPath, 520u);

                // Imported library objects are removed with the same normalized name, where an
                // empty name again stands for all libraries.
                this.RemoveImprotedLibraryObjects(libName, false);
            }
            finally
            {
                this._clearLibraryDependenciesReentrancy = false;
            }
        }
        #endregion
    }
}
