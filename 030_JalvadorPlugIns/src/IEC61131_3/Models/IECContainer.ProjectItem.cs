using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.PlugIns.IEC61131_3;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	// The TyphonIO PLC object definition
	public abstract partial class IECContainer : IECObject, IProjectItem, INamedItem {
		// Function block structure info

		private ObservableCollection <FunctionBlockInfo> _udfbs = new ObservableCollection <FunctionBlockInfo>();
		private ObservableCollection <FunctionBlockInfo> _libFBs = new ObservableCollection <FunctionBlockInfo>();
		private ObservableCollection <FunctionBlockInfo> _structures = new ObservableCollection <FunctionBlockInfo>();
		private ObservableCollection <FunctionBlockInfo> _unions = new ObservableCollection <FunctionBlockInfo>();
		public List <IDocumentContainer> OpenEditors = new List <IDocumentContainer> ();

		internal string _name = String.Empty;
		private ObservableCollection<IECObjectSpyList> _spyLists = new ObservableCollection<IECObjectSpyList>();
		private ObservableCollection <IECObjectRecipe> _recipes = new ObservableCollection <IECObjectRecipe>();
		private ObservableCollection <IECObjectPOU> _programs = new ObservableCollection <IECObjectPOU>();
		private ObservableCollection <IECObjectGroup> _groups = new ObservableCollection <IECObjectGroup>();
		private ObservableCollection <IECObjectType> _types = new ObservableCollection <IECObjectType>();
		private Dictionary<string, IECObjectType> _quickFindTypes = new Dictionary<string, IECObjectType>();
		private ObservableCollection <Bookmark> _bookmarks = new ObservableCollection <Bookmark> ();
		private string _encryptionGroup = String.Empty;
		private bool _enableCrossNotifications = true;
		public readonly string[] TypePrefixes = new string []
		{
			"time#",
			"t#",
			"SINT#",
			"USINT#",
			"BYTE#",
			"INT#",
			"UINT#",
			"WORD#",
			"DINT#",
			"UDINT#",
			"DWORD#",
			"LINT#",
			"LWORD#",
			"ULINT#",
			"REAL#",
			"LREAL#",
		};

		List<BuildEntry> _buildResults = new List<BuildEntry>();

		Dictionary <String, DetailedTypeInfo> _cachedTypeInfo = new Dictionary<string, DetailedTypeInfo> ();
		Dictionary <String, object> _namedObjectsRegistry = new Dictionary<string, object> ();


		public IECContainer ( IProject project, ProgramStorage_t? storage,string name)
			: base (null, 0u, null, VirtualFolderItemType.Item) {

			// Register ourself with the project
			if (project != null) {
				ServiceManager.GetService <RuntimeContentsService> ().Register (this, project);
			}

			_name = name;
			Container = this;
			_mpProject = project;
			// A null storage falls back to the descriptor's default storage.
			Storage = storage ?? GetDescriptor ().DefaultStorage;
			OnlineID = 0u;

			// Allow ourselves to be synchronized with the program list.
			AddType += ProjectContentChanged;
			RemoveType += ProjectContentChanged;
			AddProgram += ProjectContentChanged;
			RemoveProgram += ProjectContentChanged;
			RemoveProgram += ProjectContainerRemoveProgram;
			AddGroup += ProjectContentChanged;
			RemoveGroup += ProjectContentChanged;
			AddFile += ProjectContentChanged;
			RemoveFile += ProjectContentChanged;
			Id = Guid.NewGuid ().ToString ();

			if (Project != null) {
				Project.PropertyChanged += Project_PropertyChanged;
			}

			//Types are the only collection that can get out of synch
			//Ensures this list stays in synch
			_types.CollectionChanged += OnTypesCollectionChanged;

			// The runtime is initialized once per process, by the first container built, not once
			// per container.
			if (!_copalpRuntimeInitialized) {
				InitCopalpRuntime ();
				_copalpRuntimeInitialized = true;
			}

			ApplyEditorSettings ();

			// The owning thread is the main window's thread when one exists; otherwise it is the
			// thread that built this container.
			if (Project != null && Project.MainWindow != null) {
				_ownerThread = Project.MainWindow.OwningThread;
			} else {
				_ownerThread = Thread.CurrentThread;
			}
		}

		/// <summary>
		/// Keeps the name-to-type lookup in step with the types collection, so lookups by display
		/// name avoid a linear scan of all types.
		/// </summary>
		private void OnTypesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch(e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					if (e.OldItems != null)
					{
						foreach (var oldType in e.OldItems.OfType<IECObjectType>())
						{
							foreach (var key in _quickFindTypes.Where(p => p.Value == oldType).Select(p => p.Key).ToList())
							{
								_quickFindTypes.Remove(key);
							}
						}
					}
					if (e.NewItems != null)
					{
						foreach (var newType in e.NewItems.OfType<IECObjectType>())
						{
							// The lookup is keyed by display name; a later type with the same
							// display name replaces the earlier entry instead of throwing.
							_quickFindTypes[newType.DisplayName] = newType;
						}
					}
					break;

				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					// A Reset event carries no item lists, so the lookup is rebuilt from the whole
					// types collection rather than patched.
					_quickFindTypes.Clear();
					foreach (var _type in _types)
					{
						_quickFindTypes[_type.DisplayName] = _type;
					}
					break;
			}

		}

		/// <summary>
		/// The returned object must be disposed to turn cross notifications back on; with
		/// setDirtyAtEnd true, the container is also marked dirty at the end.
		/// </summary>
		public IDisposable DisableNotifications(bool setDirtyAtEnd = false)
		{
			return new CrossNotificationStateDisabler(this, setDirtyAtEnd);
		}

		public bool IsCrossNotificationsEnabled
		{
			get
			{
				return _enableCrossNotifications;
			}
			private set
			{
				// Setting the same value twice raises nothing, so nested disable scopes that
				// restore an unchanged state cause no extra refresh.
				if(_enableCrossNotifications != value)
				{
					_enableCrossNotifications = value;
					NotifyPropertyChanged("IsCrossNotificationsEnabled");
					// The type-list properties are re-announced only when notifications come back
					// on, so listeners rebuild their type lists once after a batch of changes.
					if (value)
					{
						NotifyPropertyChanged("SupportedTypes");
						NotifyPropertyChanged("SupportedSimpleTypes");
						NotifyPropertyChanged("AvailableTypes");
						NotifyPropertyChanged("AvailableSimpleTypes");
					}
				}

			}
		}

		private void FindReplaceInSpyList(IFindReplaceTextParams search, bool replace, List<IFindReplaceResult> result, ICommunicationsContext operationContex)
		{
			IList<IECObjectSpyList> notOpenedSpyLists = new List<IECObjectSpyList>();
			foreach (var spyList in this.SpyLists)
			{
				bool wasOpen = false;
				foreach (var openedView in spyList.AttachedViews)
				{
					if (openedView is Jalvador.SharedLibrary.IFindReplaceTextProvider)
					{
						result.AddRange(openedView.FindAll(search, replace));
						wasOpen = true;
						// One searchable open view per list is enough, so a list shown in several
						// views gives its matches only once.
						break;
					}
				}

				if (!wasOpen)
				{
					notOpenedSpyLists.Add(spyList);
				}
			}

			// Lists without an open view are searched only for a global scope, because each needs
			// a hidden view built just for the search.
			if (search.Scope.Scope == FindReplaceScope.Global && notOpenedSpyLists.Any())
			{
				foreach (var notOpenedSpyList in notOpenedSpyLists)
				{
					// Cancellation is checked before each hidden view is built, since building and
					// loading a view is the costly step.
					if (operationContex != null && operationContex.Cancel)
					{
						return;
					}

					ItemViewControl itemViewControl = new ItemViewControl(notOpenedSpyList, null, false);
					Window invisibleWindow = null;
					try
					{
						invisibleWindow = new Window() { Content = itemViewControl };
						// The view is hosted in a hidden window so its content loads and can be
						// searched without being shown.
						InitializeInvisibleWindow(invisibleWindow);
						if (itemViewControl.View is Jalvador.SharedLibrary.IFindReplaceTextProvider)
						{
							// Lists that are not open are only searched, never replaced in,
							// whatever the replace flag says.
							result.AddRange(itemViewControl.View.FindAll(search, replaceAll: false));
						}
					}
					finally
					{
						itemViewControl.UnloadContent();
						itemViewControl = null;
						if (invisibleWindow != null)
						{
							invisibleWindow.Close();
							invisibleWindow = null;
						}
					}
				}
			}
		}

		private void FindReplaceAllCore(IFindReplaceTextParams search, bool replace, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
		{
			// With no operation context there is no cancellation and no progress logging; every
			// section is searched in turn.
			if (operationContext != null)
			{
				if (operationContext.Cancel)
				{
					return;
				}

				CancelableOperation.Progress.LogMessage(
					replace ? Jalvador.SharedLibrary.Properties.Localizable.StrReplacingIn : Jalvador.SharedLibrary.Properties.Localizable.StrSearchingIn,
						this.DisplayName
					);
				CancelableOperation.Progress.LogMessage(
					replace ? Properties.Localizable.StrReplacingInPrograms : Properties.Localizable.StrSearchingInPrograms,
						this.DisplayName
					);
				CancelableOperation.UpdateUI();
			}
			// Sections run in a fixed order: programs, recipes, variables, types, defines, then
			// watch lists. A cancel stops before the next section, and matches found so far are
			// kept.
			matches.AddRange(FindReplaceInPrograms (search, replace, null, operationContext));
			CancelableOperation.UpdateUI();

			if (operationContext != null)
			{
				if (operationContext.Cancel)
				{
					return;
				}

				CancelableOperation.Progress.LogMessage(
					replace ? Properties.Localizable.StrReplacingInRecipes : Properties.Localizable.StrSearchingInRecipes,
						this.DisplayName
					);
			}
			matches.AddRange(FindReplaceInRecipes (search, replace, operationContext));
			CancelableOperation.UpdateUI();

			if (operationContext != null)
			{
				if (operationContext.Cancel)
				{
					return;
				}

				CancelableOperation.Progress.LogMessage(
					replace ? Properties.Localizable.StrReplacingInVariables : Properties.Localizable.StrSearchingInVariables,
						this.DisplayName
					);
			}
			matches.AddRange(this.FindInVariables(search, operationContext));
			CancelableOperation.UpdateUI();

			if (operationContext != null)
			{
				if (operationContext.Cancel)
				{
					return;
				}

				CancelableOperation.Progress.LogMessage(
					replace ? Properties.Localizable.StrReplacingInTypes : Properties.Localizable.StrSearchingInTypes,
						this.DisplayName
					);
			}
			matches.AddRange(this.FindInTypes(search, operationContext));
			CancelableOperation.UpdateUI();

			if (operationContext != null)
			{
				if (operationContext.Cancel)
				{
					return;
				}

				CancelableOperation.Progress.LogMessage(
					replace ? Properties.Localizable.StrReplacingInDefines : Properties.Localizable.StrSearchingInDefines,
						this.DisplayName
					);
			}
			matches.AddRange (FindReplaceInDefines (search, replace, operationContext));
			CancelableOperation.UpdateUI();

			if (operationContext != null)
			{
				if (operationContext.Cancel)
				{
					return;
				}

				CancelableOperation.Progress.LogMessage(
					replace ? Properties.Localizable.StrReplacingInSpyList : Properties.Localizable.StrSearchingInSpyList,
						this.DisplayName
					);
			}
			matches.AddRange(FindReplaceInSpyList (search, replace, operationContext));
			CancelableOperation.UpdateUI();

		}

		/// <summary>
		/// Gets the localized display name of this plc.
		/// </summary>
		public override string DisplayName
		{
			get {
				return this._name;
			}
			set {
				// Assigning the current name does nothing. Any other name goes through the project
				// rename, which may reject or change it, so the new value may not be stored here
				// at once.
				if(this._name != value)
				{
					Rename(value);
				}
			}
		}

		protected void SetDisplayName(string displayName)
		{
			if (this._name != displayName)
			{
				this._name = displayName;
				// order is important as in case of projects opened from archives we save the changes in name so the name of the archive changes
				NotifyPropertyChanged( "DisplayName");
				NotifyPropertyChanged("ItemName");
				NotifyPropertyChanged("FileName");
			}
		}

		///<summary>
		/// Gets the unlocalized name of this plc.
		///</summary>
		public override string ItemName {
			get {
				return GetDescriptor().GetItemName(_name);
			}
		}
		public string FileName {
			get {
				return GetDescriptor().GetFileName(_name);
			}
		}

		public string FileNameAndPath {
			get {
				return this.Project.GetItemFileAndPath(this);
			}
		}

		public ProgramType_t Type {
			get {
				return GetDescriptor().Type;
			}
		}

		public ProgramStorage_t Storage { get; private set; }

		public void Rename(string newName)
		{
			// Without a project the rename is silently ignored.
			if(Project!=null)
				Project.RenameItem(this, newName);
		}

		public IProjectItemRemoteState RemoteState {
			get { return _remoteState; }
			set {
				// The handler is moved from the old state object to the new one, so changes on a
				// replaced state are no longer seen.
				if (_remoteState != value) {
					// Set up event handling for current IProjectItemRemoteState
					if (_remoteState != null)
						_remoteState.PropertyChanged -= RemoteState_PropertyChanged;

					_remoteState = value;
					// Set up event handling for new IProjectItemRemoteState
					if (_remoteState != null) {
						_remoteState.PropertyChanged += RemoteState_PropertyChanged;
						NotifyPropertyChanged("RemoteState");

						// A failed connection is reported to the user and not thrown, so the
						// setter always completes.
						try {
							ConnectIfNeeded (outputProgress: true);
						} catch (Exception e) {
							MPErrorReport.ReportError (Project.MainWindow as Window, Properties.Localizable.TitleError, e);
						}
					}
				}
			}
		}

		public virtual IProjectItemLocalState LocalState {
			get { return _localState; }
			set {
				if (_localState != value) {
					_localState = value;
					NotifyPropertyChanged("LocalState");
				}
			}
		}

		public IProject Project { get { return _mpProject; } }

		public virtual void LoadContent ()
		{
			// unpack content in case of malformed project
			this.CloseIECProject (clearEditMetadata:true);
			// Existing content is loaded only when nothing is loaded yet and extraction succeeds.
			if (!IsContentLoaded && ProjectIO.ExtractContent (this)) {
				LoadExisting (IECProjectPath);
			}
		}

		public void SaveContentTo(string path, bool contentsOnly = false)
		{
			try
			{
				// Content is packed before the metadata is saved. With contentsOnly true, the
				// metadata is left as it is.
				ProjectIO.PackContent(path, this);

				if(!contentsOnly)
				{
					SaveMetadata(path);
				}
			}
			catch (Exception e)
			{
				// Any packing or metadata failure is rethrown as a load-failed exception for this
				// item, with the original as inner exception.
				throw new ProjectItemLoadFailedException(this, e.Message, e);
			}
		}

		public virtual void EraseContent ()
		{
			// Without a project there is no folder to erase, so nothing happens.
			if (Project == null) return;
			var projectDir = ProjectFolder;

			// The metadata path is worked out before closing, since closing clears the edit data.
			var metadataPath = MetadataFilePath(projectDir);

			// This will kill the runtime (if running) and succesfully delete all files.
			CloseIECProject(clearEditMetadata: true);

			// Deleting the metadata file throws nothing, so erasing carries on if the file is
			// missing or locked.
			ProjectIO.DeleteFileObjectNoExceptions(metadataPath);

		}

		public void CopyContentFrom (IProjectItem source)
		{
			// Unused
		}

		public ushort EncryptionCRC {
			get { return _encryptionCRC; }
			set {
				if (_encryptionCRC != value) {
					_encryptionCRC = value;
					NotifyPropertyChanged("EncryptionCRC");
				}
			}
		}

		public string EncryptionGroup {
			get { return _encryptionGroup; }
			set {
				if (_encryptionGroup != value) {
					_encryptionGroup = value;
					NotifyPropertyChanged("EncryptionGroup");
				}
			}
		}

		public bool FileNeedsUpload {
			get { return _needsFileUpload; }
			set {
				if (value != _needsFileUpload) {
					_needsFileUpload = value;
					NotifyPropertyChanged("FileNeedsUpload");
				}
			}
		}

		public bool FileNeedsZipping {
			get { return _needsFileZipping; }
			set {
				if (value != _needsFileZipping) {
					_needsFileZipping = value;
					NotifyPropertyChanged("FileNeedsZipping");
				}
			}
		}

		public bool ContentModified {
			get { return _contentModified; }
			set {
				if (value != _contentModified) {
					_contentModified = value;
					NotifyPropertyChanged("ContentModified");
				}
			}
		}


		#region IProjectItem Implementation
		public IProjectItemDescriptor Descriptor { get { return InternalGetDescriptor () as IProjectItemDescriptor; } }

		IItemDescriptorBase IItemBase.Descriptor { get { return Descriptor; } }

		public void OnAddedByUser (FrameworkElement sender, ItemOrigin origin)
		{
			// This plc has been added to the project by the user (i.e. it wasn't present in the project when the project was loaded)
			// Load its content and merge its globals with those currently present in the project.

			if (!IsContentLoaded) {
				LoadContent ();
				// The false argument is passed on to the merge; the merge joins this container's
				// globals with those already in the project.
				GlobalVariablesManager.ManagerForProject (Project).MergeGlobals (this, false);
			}
		}

		public virtual bool IsExecutableType { get { return false; } }

		public virtual bool IsRunnableType { get { return false; } }

		public virtual bool IsItemEncrypted { get { return ProjectIO.IsSourceStripped (this); } }

		public void CloseOpenedContentEditors (UserCancelEventArgs args)
		{
			// With no content loaded there are no editors to close and no metadata to save.
			if (!IsContentLoaded) {
				return;
			}

			// Metadata is saved before editors close, while the editor state it records still
			// exists.
			SaveMetadata (null);
			var userPrompted = false;
			// With null args the editors close without a prompt; otherwise the user may be asked.
			CloseEditors (args == null, ref userPrompted);

			// If the user was asked, closing is cancelled for this container and the caller is
			// told a prompt took place.
			if (args != null && userPrompted) {
				args.UserPrompted = true;
				args.Cancel = true;	// ProjectController will not close this PLC
			}
		}

		public void PrepareForProjectCheck (UserCancelEventArgs args)
		{
			SaveMetadata (null);
			// Content is repacked into the item's folder only when marked for zipping and the item
			// has a file path.
			if (FileNeedsZipping) {
				string filePath = Project.GetItemFileAndPath (this);
				if (!string.IsNullOrEmpty (filePath)) {
					var folder = Path.GetDirectoryName (filePath);
					SaveContentTo (folder);
				}
			}
		}
		#endregion IProjectItem Implementation

		public IEnumerable<IItemBase> ChildItems
		{
			get { return Programs.OfType<IItemBase>(); }
		}

		public void RegisterName (string name, object scopedElement)
		{
			// Names are stored upper-cased, so lookups ignore case and registering the same name
			// again replaces the old object.
			_namedObjectsRegistry [name.ToUpperInvariant ()] = scopedElement;
		}

		public void UnregisterName (string name)
		{
			_namedObjectsRegistry.Remove (name.ToUpperInvariant ());
		}

		object FillNamedObjects(IECObjectGroup group, Dictionary<string, object> namedObjects, String nameToCheck)
		{
			// Each variable's upper-cased name maps to the variable; when names match ignoring
			// case, the last one wins.
			foreach (IECObjectVariable v in group.Variables) {
				namedObjects [v.DisplayName.ToUpperInvariant ()] = v;
			}

			object value = null;
			if (namedObjects.TryGetValue (nameToCheck.ToUpperInvariant (), out value)) {
				return value;
			}

			return null;

		}

		public virtual object FindName (string name)
		{
			// A null or empty name always returns null, without a lookup.
			if (!String.IsNullOrEmpty(name))
			{
				object value = null;

				if (_namedObjectsRegistry.TryGetValue (name.ToUpperInvariant (), out value)) {
					return value;
				}
			}

			return null;
		}


		#region Programs Group
		/// <summary>
		/// Gets the items of the root folder of this plc.
		/// </summary>
		public IEnumerable ProjectItems {
			get { return _folderRoot?.ProjectItems; }
		}

		/// <summary>
		/// Gets the sub-programs of this plc.
		/// </summary>
		public IEnumerable <IECObjectPOU> Programs {
			get { return _programs; }

		}

		public IEnumerable <IECObjectSpyList> SpyLists {
			get { return _spyLists; }
		}

		/// <summary>
		/// Gets the recipes of this plc.
		/// </summary>
		public IEnumerable <IECObjectRecipe> Recipes {
			get { return _recipes; }
		}

		/// <summary>
		/// Gets the variable groups of this plc.
		/// </summary>
		public IEnumerable <IECObjectGroup> Groups {
			get { return _groups; }
		}

		/// <summary>
		/// Gets the user defined data types of this plc.
		/// </summary>
		public IEnumerable <IECObjectType> Types {
			get { return _types; }
		}

		/// <summary>
		/// Gets the globals group of this plc.
		/// </summary>
		public IECObjectGroup GlobalVariables {
			get {
				// The first group found is cached, so a group renamed or removed later is still
				// returned. A missing group is not cached and is searched for again on the next
				// call.
				if(_globalGroup!=null)return _globalGroup;

				foreach (IECObjectGroup group in Groups) {
					// The comparison is ordinal and case-sensitive, so the group name must match
					// exactly.
					if (string.Compare (group.DisplayName, GlobalVariablesGroupName) == 0) {
						return _globalGroup=group;
					}
				}

				return null;
			}
		}
		public IECObjectGroup TaskVariables {
			get {
				if(_taskGroup!=null)return _taskGroup;

				foreach (IECObjectGroup group in Groups) {
					if (string.Compare (group.DisplayName, TaskVariablesGroupName) == 0) {
						return _taskGroup=group;
					}
				}

				return null;
			}
		}
		public IECObjectGroup RetainVariables {
			get {
				if(_retainGroup!=null)return _retainGroup;

				foreach (IECObjectGroup group in Groups) {
					if (string.Compare (group.DisplayName, RetainVariablesGroupName) == 0) {
						return _retainGroup=group;
					}
				}

				return null;
			}
		}
		/// <summary>
		/// Gets the name of the (global) variable group of this plc.
		/// </summary>
		public static string GlobalVariablesGroupName {
			get { return "(Controller)"; }
		}

		public static string TaskVariablesGroupName {
			get { return "(Global)"; }
		}
		public static string RetainVariablesGroupName {
			get { return "(Retain)"; }
		}

		#endregion Programs Group


		#region IECObject Imp
		/// <summary>
		/// Gets all the variables visible from this program.
		/// This includes the variables that belongs to this program and to the global variables groups.
		/// </summary>
		/// <param name="p">The program to return the visible variables from. Set to null to return all variables owned by this plc object.</param>
		/// <returns>List of the variables visible from this program.</returns>
		public IEnumerable <IECObjectVariable> AllVisibleFrom (IECObjectPOU p)
		{
			List <IECObjectVariable> variables = new List <IECObjectVariable>();

			// Add global variables
			if (GlobalVariables != null) {
				variables.AddRange (GlobalVariables.Variables);

			}
			if (TaskVariables != null) {
				variables.AddRange (TaskVariables.Variables);
			}
			if (RetainVariables != null) {
				variables.AddRange (RetainVariables.Variables);
			}
			// Add variables owned by p
			if (p != null) {
				// For a block written in SFC, variables are built from the detailed type info, not
				// from the program's own variable list.
				if (p.IsUDFB && p is IECObjectPOU_SFC )
				{
					DetailedTypeInfo info  = GetTypeDetailedInfo (p.ItemName);

					if (info.ChildrenNames != null) {
						for (int i = 0; i < info.ChildrenNames.Length; i++) {
							VariableTreeNode variable = new VariableTreeNode ();
							variable.SymbolName = variable.DisplayText = info.ChildrenNames[i];
							// Without child IDs every variable gets UInt32.MaxValue as its ID.
							// Only the Input and Output child kinds set the flags; any other kind
							// leaves both false.
							variables.Add (VariableTreeNode.WrapSystemTypeVariable (this.DbClient, this.ProjectID, p.ItemName, info.ChildrenTypes[i],
								info.ChildrenNames [i],this,
								info.ChildrenElementTypes [i] == DetailedTypeInfoChild.Input?true:false,
								info.ChildrenElementTypes [i] == DetailedTypeInfoChild.Output?true:false,
								info.ChildrenIDs != null ? (uint)info.ChildrenIDs [i] : UInt32.MaxValue, 255));
						}
					}
				}
				else
				{
					variables.AddRange (p.ProgramVariables);
				}
			}
			// Add variables from all sub-programs in this plc
			else {
				// With no program, the variables of every program are added, except actions.
				foreach (IECObjectPOU pp in this.Programs) {
					if (!pp.IsAction) {
						variables.AddRange (pp.ProgramVariables);
					}
				}
			}
			return variables;
		}
		#endregion IECObject Imp


		#region IECObject Conveniences

		/// <summary>
		/// The message window used in DBSrv communications for this plc.
		/// </summary>
		public MessageWindow MessageWindow { get { return _dbSrvClient; } }

		/// <summary>
		/// Returns the thread which owns the dispatching thread the window was created on
		/// </summary>
		public Thread OwnerThread
		{
			get
			{
				return _ownerThread;
			}
		}

		/// <summary>
		/// Returns the Dispatcher for the plc this document is attach to.
		/// <para/>The Dispatcher is the owner of the thread on which the plc is created.
		/// </summary>
		public Dispatcher Dispatcher
		{
			get
			{
				// This returns null if no dispatcher was ever created on the owner thread.
				return Dispatcher.FromThread(OwnerThread);
			}
		}
		#endregion IECObject Conveniences


		#region IECContainer Members

		/// <summary>
		/// Gets the dbClient number from the runtime's DB server.
		/// Used in various runtime-communications.
		/// </summary>
		public uint DbClient
		{
			get { return _dbClient; }
			protected set { _dbClient = value; }
		}
		/// <summary>
		/// This path points to the runtime folder of this project.
		/// </summary>
		public virtual String IECProjectPath {
			get {
				return ServiceManager.GetService<RuntimeContentsService>().GetRuntimeFolderFor(this);
			}
		}

		/// <summary>
		/// This needs a project, because the path comes from the project's file lookup.
		/// </summary>
		public string ProjectFolder { get { return Path.GetDirectoryName(FileNameAndPath); } }

		/// <summary>
		/// The ProjectId of the currently loaded project.
		/// </summary>
		public uint ProjectID {
			get {
				return this.ItemID;
			}
			private set { ItemID = value; }
		}


		#region Virtual Folders

		public VirtualFolder RootFolder { get { return _folderRoot; } }

		public VirtualFolder EnsureDefaultFolder (IECObject program)
		{
			// Based on program type, return the folder which should serve as default folder, for this program.

			if (program is IECObjectPOU) {
				var p = program as IECObjectPOU;
				return EnsureDefaultProgramFolder (p.IsSubProgram, p.IsUDFB);
			}
			if (program is IECObjectRecipe) {
				return EnsureFolderRecipies ();
			}
			if (program is IECObjectType) {
				return EnsureFolderDataTypes ();
			}

			if (program is IECObjectSpyList)
				return EnsureFolderSpyLists();

			// Objects of any other kind go in the root folder.
			return RootFolder;
		}

		public VirtualFolder EnsureDefaultProgramFolder (bool isSubProgram, bool isUdfb)
		{
			// Based on program type, return the folder which should serve as default folder, for this program.
			if (isSubProgram) {
				return EnsureFolderSubPrograms ();
			}

			if (isUdfb) {
				return EnsureFolderUDFBs ();
			}

			// If no other type is indicated, program should be added to root.
			return RootFolder;
		}

		/// <summary>
		/// The folder is created under the root with an empty name and UInt16.MaxValue only when no
		/// folder of this kind exists, so there is at most one per kind.
		/// </summary>
		VirtualFolder EnsureFolderSubPrograms ()
		{
			// Scan the root folder for the folder of the correct type/name
			foreach (VirtualFolder vf in _folderRoot.ProjectItems.OfType <VirtualFolder>()) {
				if (vf.FolderType == VirtualFolderItemType.FolderSubPrograms) {
					return vf;
				}
			}

			// Create the folder
			return CreateFolderObject (String.Empty, _folderRoot, VirtualFolderItemType.FolderSubPrograms, UInt16.MaxValue);
		}

		VirtualFolder EnsureFolderUDFBs ()
		{
			// Scan the root folder for the folder of the correct type/name
			foreach (VirtualFolder vf in _folderRoot.ProjectItems.OfType <VirtualFolder>()) {
				if (vf.FolderType == VirtualFolderItemType.FolderUDFBs) {
					return vf;
				}
			}

			// Create the folder
			return CreateFolderObject (String.Empty, _folderRoot, VirtualFolderItemType.FolderUDFBs, UInt16.MaxValue);
		}

		VirtualFolder EnsureFolderSpyLists()
		{
			// Find the folder
			foreach (VirtualFolder vf in _folderRoot.ProjectItems.OfType<VirtualFolder>())
			{
				if (vf.FolderType == VirtualFolderItemType.FolderSpyLists)
					return vf;
			}

			// Create a new one
			return CreateFolderObject(String.Empty, _folderRoot, VirtualFolderItemType.FolderSpyLists, UInt16.MaxValue);
		}

		VirtualFolder EnsureFolderRecipies ()
		{
			// Scan the root folder for the folder of the correct type/name
			foreach (VirtualFolder vf in _folderRoot.ProjectItems.OfType <VirtualFolder> ()) {
				if (vf.FolderType == VirtualFolderItemType.FolderRecipes) {
					return vf;
				}
			}

			// Create the folder
			return CreateFolderObject (String.Empty, _folderRoot, VirtualFolderItemType.FolderRecipes, UInt16.MaxValue);
		}

		VirtualFolder EnsureFolderDataTypes ()

		{
			// Scan the root folder for the folder of the correct type/name
			foreach (VirtualFolder vf in _folderRoot.ProjectItems.OfType <VirtualFolder>()) {
				if (vf.FolderType == VirtualFolderItemType.FolderDataTypes) {
					return vf;
				}
			}

			// Create the folder
			return CreateFolderObject (String.Empty, _folderRoot, VirtualFolderItemType.FolderDataTypes, UInt16.MaxValue);
		}

		public VirtualFolder FindFolder (string path, VirtualFolder backup)
		{
			// A path with no matching folder gives back the backup folder, which may itself be
			// null.
			return RootFolder.FindChild(path) ?? backup;
		}

		#endregion Virtual Folders

		public IECObjectGlobalDefines GlobalDefines {
			get { return _globalDefines; }
			protected set {
				if (_globalDefines != value) {
					_globalDefines = value;
					NotifyPropertyChanged ("GlobalDefines");
				}
			}
		}

		public IECObjectBindings GlobalBindings {
			get { return _bindings; }
			protected set {
				if (_bindings != value) {
					_bindings = value;
					NotifyPropertyChanged ("GlobalBindings");
				}
			}
		}


		#endregion


		/// <summary>
		/// Override of the IProtected implementation (a project is a container for other objects that are protected).
		/// A project itself, is NOT protected.
		/// </summary>
		public override bool IsProtected { get { return false; } }

		public bool IsReadOnly {
			get {
				// Read-only only when the edit scope is None; a partial scope is neither read-only
				// nor fully editable.
				return EditState == EditScope.None;
			}
		}

		public bool IsEditable {
			get {
				return EditState == EditScope.All;
			}
		}

		public virtual bool IsEditableItem {
			get { return false; }
		}

		public bool IsEditableType {
			get { return true; }
		}
	}
}
