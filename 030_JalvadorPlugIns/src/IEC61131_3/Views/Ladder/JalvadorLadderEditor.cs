using System;
using System.ComponentModel;
using System.Text;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Themes;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Views.ProgramEditors;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Commands;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Interfaces;
using static Jalvador.SharedLibrary.TextEditing.Snippets;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.SharedLibrary.XSD;
using Jalvador.Themes;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;
using Jalvador.PlugIns.IEC61131_3.Views.Ladder.Commands;
using Jalvador.PlugIns.IEC61131_3.Views.Ladder;
using Jalvador.LadderEditorCore.Models;
using Block = Jalvador.LadderEditorCore.Models.Block;
using BreakpointEventArgs = Jalvador.PlugIns.IEC61131_3.Models.BreakpointEventArgs;

using Bookmark = Jalvador.PlugIns.IEC61131_3.Models.Bookmark;
using IconSet = Jalvador.PlugIns.IEC61131_3.Themes.IconSet;
namespace Jalvador.PlugIns.IEC61131_3.Views.Ladder
{
	/// <summary>
	/// JalvadorLadderEditor allows user to edit a FFLD program
	/// </summary>
	public partial class JalvadorLadderEditor : UserControl, INotifyPropertyChanged, IItemView, IItemViewBase, IDisposable, IXmlSerializable, IHelp, IFindReplaceTextProvider, IProgramEditorErrorPresenter, IItemViewInternal, ILadderEditorHost, IToolBoxContentProvider
	{
		// Name of toolbox categories
		private const string CONTACTS = "Contacts";
		private const string ELEMENTS = "Elements";

		// The model used by the FFLD Editor
		IECObject							_model;
		// The model container
		IECContainer						_modelContainer;

		// Editor used for all edition operations
		private ILadderEditor	_editor;
		// Commands are created as needed
		CommandBinder _commandBinder = null;

		FrameworkElement _owner = null;

		private IECObjectPOU_SFC.Level2Item _sfcChildType = IECObjectPOU_SFC.Level2Item.L2I_INVALID;
		private int _sfcChildID = -1;
		private K5EditSFC _sfcParent = null;
		private int _sfcLangType = 0;
		private LoadSaveSFCChildDelegate _sfcChildLoadContents = null;
		private LoadSaveSFCChildDelegate _sfcChildSaveContents = null;

		private IECToolboxContent _toolboxContent;
		private bool _isForcedEditMode;
		private bool _loadingContents;
		private bool _syncingBreakpoints;
		private bool _isIntellisenseDisplayed;
		private System.Windows.Threading.DispatcherTimer __timer;

		private Stack<CodeElement> _caretStack = new Stack<CodeElement>();
		private List<IProcessVariable> _subscribedValues = new List<IProcessVariable>();
		private Dictionary<string, IProcessVariable> _stateValueProviders = new Dictionary<string, IProcessVariable>();

		#region Command Lists
		private List<object> _editCommands = new List<object>();
		private List<object> _snippetCommands = new List<object>();
		private List<object> _toolCommands = new List<object>();
		private List<object> _debugCommands = new List<object>();
		private List<object> _controlCommands = new List<object>();
        #endregion

        #region IItemView properties
        /// <summary>
        /// The document container associated to this view
        /// </summary>
        IDocumentContainer _container = null;

		private InstanceInfo _instanceData = InstanceInfo.EmptyInstanceData;
        #endregion

        #region PropertyChanged notifications
        public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

        #region IItemView implementatino

        public IECObject Model
		{
			get => _model;
			set
			{
				if (_model != value)
				{
					if (_model != null)
						_model.DetachView(this);

					_model = value;

					NotifyPropertyChanged();
					NotifyPropertyChanged(nameof(ItemID));

					if (_model != null)
						_model.AttachView(this);
				}
				// We set the DataContext always, so if the model was recreated (Eg: Reload from disk)
				// the new object is used
				DataContext = _model;
			}
		}

		public uint ItemID
		{
			get => Model?.ItemID ?? 0;
			set
			{
				// IDs are resolved through the project, so a container must be set before ItemID
				// can be assigned.
				if (_modelContainer == null)
					throw new InvalidOperationException(Localizable.StrCanNotSetIDWithoutAValidProject);

				if (value != ItemID)
					Model = _modelContainer.FindProgram(value);
			}
		}
        #endregion

        public void SetProject(IECContainer modelContainer)
        {
            _modelContainer = modelContainer;
        }

        public JalvadorLadderEditor(IECObject model)
        {
            IsVisibleChanged += OnOwnerIsVisibleChanged;
            _commandBinder = new CommandBinder(this);
            if (model != null)
                SetProject(model.Container);
            Model = model;
            // Model must be set before the editor is built; LoadContents and the container
            // subscriptions below read Model without a null check.
            InitializeComponent();

            Func<ILadderEditor> editorFactory = ((IComponentHost)MPSingletons.App).FindInstalledComponent("App.LadderEditor", null) as Func<ILadderEditor>;
            _editor = editorFactory();

            _editor.Host = this;
            _editor.CellTextEdit += OnEditorCellTextEdit;
            _editor.EditCompleted += OnEditorEditComplete;
            _editor.BlockTypeEdit += OnEditorBlockTypeEdit;
            _editor.PropertyChanged += OnEditorPropertyChanged;
            _editor.BlockNavigate += OnEditorBlockNavigate;

            Content = _editor;
            LoadContents(true);
            Model.Container.PropertyChanged += OnContainerPropertyChanged;

            IDebuggingManager debugManager = Model.Container.DebugManager;
            if (debugManager != null && debugManager.BreakpointManager != null)
            {
                debugManager.BreakpointManager.BreakpointChanged += BreakpointManager_BreakpointChanged;
            }

            // Loading can mark the editor as modified, so the flag is cleared before the
            // breakpoint sync and first state update.
            _editor.IsModified = false;

            SyncBreakpoints(false);

            UpdateControlState(true);
        }

        /// <summary>
        /// Field initializers of a ThreadStatic field run only on the thread that first loads the
        /// type; on any other thread this field starts as null, and DefaultToolBoxContent creates it.
        /// </summary>
        [ThreadStatic]
        protected static Dictionary<string, IECToolboxContent> s_toolboxContentPerEditorType = new Dictionary<string, IECToolboxContent>();

		public virtual string HelpKeyword
		{
			get
			{
				string retVal = string.Empty;
				string symbol = string.Empty;
				IECObjectVariable var = FindSelectedVariable(out symbol);
				if (var != null)
					retVal = var.VariableType;
				else
					retVal = GetTypeName();

				if(string.IsNullOrEmpty(retVal))
					retVal = symbol;

				StringBuilder sb = new StringBuilder("IEC", 32);

				if (!string.IsNullOrEmpty(retVal))
				{
					sb.Append("/");
					sb.Append(retVal);
				}
				sb.Append("/");
				sb.Append("Editing_FFLD_Programs");

                return sb.ToString();
			}
		}
		private void OnEditorBlockNavigate(object sender, BlockNavigateEventArgs e)
		{
			string instanceFullName = e.BlockInstance;
			IECObjectVariable var = Model.Container.FindVariableByPath(instanceFullName, (Model as IECObjectPOU)?.Group?.DisplayName, false);

			if (var != null)
				instanceFullName = var.VariablePath;

			//Try to find the program to go to
			IECObjectPOU blockProgram = Model.Container.FindProgram(e.BlockType);
			if (blockProgram != null)
			{
				IDocumentControl documentControl = Model.Container.MainWindow.OpenDefaultEditor(blockProgram, true);
				if(documentControl != null)
                {
                    if (documentControl is ItemViewControl viewControl)
                        viewControl.View.SetStepPos(string.Empty, Model.ItemName, instanceFullName);
				}
			}
		}
		private void OnEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IsModified) && !_loadingContents)
			{
				NotifyPropertyChanged(nameof(IsModified));
				if (IsModified)
					Model.Container.SetDirty(Model.DisplayName);
			}
		}

		private void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Model.Container.IsEditable))
				UpdateControlState(false);
		}

		public JalvadorLadderEditor(IECObjectPOU_SFC program, LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave, K5EditSFC sfcParent, IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID)
            : this(program)
        {
            _sfcChildLoadContents = _sfcLoad;
            _sfcChildSaveContents = _sfcSave;
            _sfcParent = sfcParent;
            _sfcChildID = sfcChildID;
            _sfcChildType = sfcChildType;
        }

		/// <summary>
		/// Breakpoint manager listener
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BreakpointManager_BreakpointChanged(object sender, BreakpointEventArgs e)
		{
			// Breakpoint file names are compared case-insensitively against this program's display
			// name.
			if (string.Compare(e.Breakpoint.BkpFile, Model.DisplayName, true) == 0)
				SyncBreakpoints(false);
		}
		
		/// <summary>
		/// Indicate if the current version of MP is compatible with FFLD
		/// </summary>
		public static bool IsSupported
		{
			get
			{
				return ((IComponentHost)MPSingletons.App).FindInstalledComponent("App.LadderEditor", null) != null;
			}
		}
        
		#region IItemView - Properties

		/// <summary>
		/// Obtains an enum indicating what this view is for (an SFC child or the body of a program)
		/// </summary>
		public CodeElement.Target Target
		{
			get { return CodeElement.Target.Program; }
		}

		/// <summary>
		/// The document container (or null) associated to this view
		/// </summary>
		public IDocumentContainer Container
		{
			get { return _container; }
			set
			{
				if (_container != value)
				{
					_container = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Indicate if this edit view supports being closed independently
		/// </summary>
		public bool CanClose => true;

		/// <summary>
		/// Indicate if the control is in debug mode
		/// </summary>
		public bool IsDebugMode
		{
			get => _editor.IsDebugMode;
            set
			{
				if (IsDebugMode != value)
				{
					_editor.IsDebugMode = value;
					// Stepping is refreshed only when debug mode turns on, so live values appear
					// straight away.
					if(value)
					{
						//Will reset the steper, if not stepping it forces the process of updating positions
						//which will check for runtime values, etc
                        Model.Container.DebugManager.UpdateStepPosition(this, false);
					}
					NotifyPropertyChanged();
					NotifyPropertyChanged(nameof(IsReadOnly));
					NotifyPropertyChanged(nameof(CanInsert));
					NotifyPropertyChanged(nameof(CanSelectReplaceSymbol));
					NotifyPropertyChanged(nameof(CanReplace));
				}
				// The undo stack is cleared on every set while read-only, even when the value did
				// not change.
				if(IsReadOnly)
					_editor.ResetUndoStack();
			}
		}

		/// <summary>
		/// Indicate if the control is in read-only mode
		/// </summary>
		public bool IsReadOnly => IsDebugMode;

		/// <summary>
		/// Indicate if changes were made in the document since was last saved
		/// </summary>
		public bool IsModified
		{
			get  => _editor.IsModified;
			set
			{
				if (IsModified != value)
				{
					_editor.IsModified = value;
                    NotifyPropertyChanged();
                }
			}
		}

		public bool CanPrint => _editor.CanPrint;

        /// <summary>
        /// Indicates if text can be cut from the editor
        /// </summary>
        public bool CanCut => !IsReadOnly && _editor.CanCut;

        /// <summary>
        /// Indicates if text can be copied from the editor (there is a selection)
        /// </summary>
        public bool CanCopy => _editor.CanCopy;
		/// <summary>
		/// Indicates if the contents of the clipboard can be paste into the editor
		/// </summary>
		public bool CanPaste => !IsReadOnly && _editor.CanPaste;
		/// <summary>
		/// Indicates if an undo operation can be performed on current document
		/// </summary>
		public bool CanUndo => !IsReadOnly && _editor.CanUndo;
		/// <summary>
		/// Indicates if a redo operation can be performed on the current document
		/// </summary>
		public bool CanRedo => !IsReadOnly && _editor.CanRedo;
		/// <summary>
		/// Indicate if this item supports selecting all text
		/// </summary>
		public bool HasSelection => _editor.HasSelection;

		/// <summary>
		/// Indicates if support text selection
		/// </summary>
		public bool CanSelectAll => _editor.CanSelectAll;
		/// <summary>
		/// Indicates if Zoom In/Zoom Out are supported by this document
		/// </summary>
		public bool CanZoom => _editor.CanZoom;
		/// <summary>
		/// The current zoom used for this document, if both x and y are supported
		/// the value returned should be the percentage of horizontal zoom
		/// </summary>
		public int ZoomRatio
		{
			get => _editor.ZoomRatio;

            set
			{
				if (ZoomRatio != value)
				{
					_editor.ZoomRatio = value;
					NotifyPropertyChanged();
                }
			}
		}

		public bool CanFindAllReferences => SelectedText != null;

		/// <summary>
		/// The ladder editor has no support for cell height
		/// </summary>
		public int CellHeight { get => 100; set { } }

		/// <summary>
		/// The ladder editor has no support for cell width
		/// </summary>
		public int CellWidth { get => 100; set { } }

		/// <summary>
		/// Indicates if the document supports re-arranging of code into sections
		/// </summary>
		public bool CodeCollapsingSupported => _editor.CodeCollapsingSupported;
		/// <summary>
		/// Indicates the text contents of the current editor
		/// </summary>
		public string Text
		{
			get => _editor.Text;
            set
			{
				if (Text != value)
				{
					_editor.ProgramName = Model.DisplayName;
					_editor.Text = value;
					NotifyPropertyChanged();
				}
			}
		}
		#endregion

		#region IItemView implementation

		/// <summary>
		/// Obtains the owner of this view
		/// </summary>
		public FrameworkElement Owner
		{
			get { return _owner; }
			set
			{
				if (_owner != value)
				{
					_owner = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Indicates the list of commands used by this item
		/// </summary>
		public IEnumerable<object> EditCommands => _editCommands;

        /// <summary>
        /// Indicates the list of user code snippets supported by this item
        /// </summary>
        public IEnumerable<object> SnippetCommands => _snippetCommands;

        /// <summary>
        /// Indicates the list of tool commands on this view
        /// </summary>
        public IEnumerable<object> ToolCommands => _toolCommands;

        /// <summary>
        /// Indicates the list of commands to be displayed in the Program control menu, on debug mode
        /// </summary>
        public IEnumerable<object> DebugCommands => _debugCommands;

        /// <summary>
        /// Indicates the list of commands to be displayed in the Program control menu, on edit mode
        /// </summary>
        public IEnumerable<object> ControlCommands => _controlCommands;

        /// <summary>
        /// Retrieves the status string for this view
        /// </summary>
        public string Status => string.Empty;

        /// <summary>
        /// Indicates if the view owns caret literal commands
        /// </summary>
        public bool HasCaretInfo => false;

		/// <summary>
		/// Returns the line number for the current document
		/// </summary>
		public uint CaretLine => 0;

		/// <summary>
		/// Returns the line number for the current document as text
		/// </summary>
		public string CaretLineText => string.Empty;

		/// <summary>
		/// Indicates the current column
		/// </summary>
		public uint CaretColumn => 0;

		/// <summary>
		/// Returns the column number for the current document as text
		/// </summary>
		public string CaretColumnText => string.Empty;

		/// <summary>
		/// Indicates if the current editor can accept receive insert operations
		/// </summary>
		public bool CanInsert => !IsReadOnly;

		/// <summary>
		/// Report if the current editor supports insert or select symbols
		/// </summary>
		public bool CanSelectReplaceSymbol => !IsReadOnly;

		/// <summary>
		/// Report if the current editor supports changing its block (SFC step box)
		/// </summary>
		public bool CanChangeBlock => !IsReadOnly;

		/// <summary>
		/// Obtains the instance data associated to this view
		/// </summary>
		public virtual InstanceInfo InstanceData
		{
			get => _instanceData;
			set
			{
				//Replace if null, we always want to fixed value
				if (value == null)
					value = InstanceInfo.EmptyInstanceData;

				if (!value.IsSameAs(InstanceData))
				{
					// A fresh copy is stored, so later changes to the caller's object do not alter
					// this view's instance data.
					_instanceData = new InstanceInfo(value?.Caller, value?.Instance);

					NotifyPropertyChanged();

					// Turning debug mode off and back on resets the stepper, so runtime values
					// refresh for the new instance.
					if (IsDebugMode)
					{
						//Will reset the steper, if not stepping it forces the process of updating positions
						//which will check for runtime values, etc
						IsDebugMode = false;
						IsDebugMode = true;
					}
				}
			}
		}

		public bool IsGridVisible
		{
			get => _editor.ShowGridLines;
            set
			{
				if (IsGridVisible != value)
				{
					_editor.ShowGridLines = value;
					NotifyPropertyChanged();
				}
			}
		}
        #endregion

        #region IFindReplaceTextProvider
        /// <summary>
        /// Report of the editor supports replace next and all
        /// </summary>
        public bool CanReplace => !IsReadOnly;

		/// <summary>
		/// Report if this provider can search backwards.
		/// </summary>
		public bool CanSearchBackwards => true;

        /// <summary>
        /// Obtains the search scopes supported in this editor
        /// </summary>
        /// <remarks>
        /// If null is returned, this provider does not support any scope selection,
        /// and does not limit any search option.
        /// </remarks>
        public IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes => null;
        /// <summary>
        /// Obtains the search content scopes supported in this editor
        /// </summary>
        /// <remarks>
        /// This value can be retrieved before BeginSearch method is called.
        /// If the value is not null, the search provider is already set up with the current UI state for a
        /// new search.
        /// If the value is null, The search provider defers to another provider to pop up UI to keep the content
        /// source selection to UI, User Interface should select the appropriate UI provider and call BeginSearch
        /// so this provider can set up and return its supported content scope if any.
        /// </remarks>
        public IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes => null;

		/// <summary>
		/// Obtains the text selected on the editor
		/// </summary>
		public string SelectedText => _editor.SelectedText;

		public string NewLineSeparator => System.Environment.NewLine;

		public bool DisplayWarnings { get => false; set { } }
		#endregion

		#region IItemView

		/// <summary>
		/// This is used by the control to notify that it is about to save contents to disk
		/// because the user performed a save action
		/// 
		/// Controls must return True if the saving is to be canceled
		/// </summary>
		public event CancelEventHandler SavingContents;
		private bool RaiseSavingContents()
		{
			CancelEventArgs saveArgs = new CancelEventArgs();
			if (SavingContents != null)
				SavingContents(this, saveArgs);

			return saveArgs.Cancel;
		}

		/// <summary>
		/// This event is to notify editors when we're disposing an control
		/// </summary>
		public event EventHandler Disposing;
		private void RaiseDisposing()
		{
			if (Disposing != null)
				Disposing(this, EventArgs.Empty);
		}

        /// <summary>
        /// Obtains a collection of command bindings for this view
        /// </summary>
        IEnumerable<CommandBinding> IItemView.CommandBindings => Enumerable.Empty<CommandBinding>();

        /// <summary>
        /// Obtains if the view is currently being displayed to the user
        /// </summary>
        bool IItemViewBase.IsVisible => IsVisible;

		private void OnOwnerIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(nameof(IsVisible));
		}

        #endregion

        #region IFindReplaceTextProvider

        /// <summary>
        /// Activates the match navigation for this provider
        /// </summary>
        /// <param name="search">Search parameters to activate</param>
        public void ActivateSearch(IFindReplaceTextParams search)
		{
		}

		#endregion

		/// <summary>
		/// Requests that a watch variable be added.
		/// </summary>
		/// <param name="watchIndex">Index of the watch window. 2 to 4 select the second to fourth watch, any other value the first watch</param>
		public virtual void AddWatchVariable(int watchIndex)
		{
			string toolName = "tool_WatchVariablesControl";
			// Indexes 2 to 4 choose the matching watch window; any other value uses the first.
			switch (watchIndex)
			{
				case 2:
					toolName = "tool_WatchVariablesControl_2";
					break;
				case 3:
					toolName = "tool_WatchVariablesControl_3";
					break;
				case 4:
					toolName = "tool_WatchVariablesControl_4";
					break;
			}
			IMainWindow window = MPSingletons.MainWindow;
			IToolControl watchControl = window.OpenToolWindow(toolName, true);
			// The tool window can return null or a tool of another kind; nothing is added unless
			// it is an IWatchTool.
			if (watchControl == null || watchControl.Tool == null || watchControl.Tool is IWatchTool == false)
				return;

			window.RunTryCatchBlock(delegate()
			{
				string name = GetSelectedVariableFullName();
				(watchControl.Tool as IWatchTool).AddVariable(name, Model.Container.DisplayName);
			});
		}

		/// <summary>
		/// Obtains a variable referenced on a given code location
		/// </summary>
		/// <param name="symbol">The name of the variable, if not found is empty</param>
		/// <returns>The variable information or null if not found</returns>
		public IECObjectVariable FindSelectedVariable(out string symbol)
		{
			symbol = GetSymbolName();
			if (!string.IsNullOrWhiteSpace(symbol) && Model is IECObjectPOU pouModel)
				return pouModel.FindVariable(symbol);


			return null;
		}

		/// <summary>
		/// Obtain the variable name at the current caret position
		/// </summary>
		/// <param name="addContainerName"></param>
		/// <param name="pathSeparator"></param>
		/// <returns></returns>
		private string GetSelectedVariableFullName(bool addContainerName = true, string pathSeparator = @"\")
		{
			string name = string.Empty;
			string group = string.Empty;

			IECObjectVariable var = FindSelectedVariable(out name);
			if (var != null)
			{
				// Global, task and retain variables get no group segment, so their path is
				// Container\Name, while local ones become Container\Group\Name.
				group = var.Group != Model.Container.GlobalVariables && var.Group != Model.Container.TaskVariables && var.Group != Model.Container.RetainVariables ?
						var.Group.DisplayName : string.Empty;
			}

			StringBuilder fullName = new StringBuilder();
			if (addContainerName)
				fullName.Append(Model.Container.DisplayName);

			if (!string.IsNullOrEmpty(group))
			{
				if (fullName.Length > 0)
					fullName.Append(pathSeparator);
				fullName.Append(group);
			}

			// A separator goes in only after a non-empty prefix; with no container and no group,
			// the result is just the bare name.
			if (fullName.Length > 0)
				fullName.Append(pathSeparator);

			fullName.Append(name);

			return fullName.ToString();
		}

		/// <summary>
		/// Requests that a spy list variable be added
		/// </summary>
		public virtual void AddSpyListVariable(uint? spyListId)
		{
			string fullName = GetSelectedVariableFullName(false, "/");
			if (!string.IsNullOrWhiteSpace(fullName))
			{
				this.AddVariableToSpyList(spyListId, fullName);
			}
		}


		/// <summary>
		/// Applies editor settings
		/// </summary>
		public void ApplyEditorSettings()
		{
		}

		/// <summary>
		/// Perform initial configuration of notifying on active match navigation change
		/// </summary>
		/// <param name="presenter"></param>
		public void BeginNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
		{
		}

		/// <summary>
		/// Create command items for context menu
		/// </summary>
		public ControlCommandContainer BuildContextMenuItems()
		{
			if (IsDebugMode)
				return ContextMenuBuilder.BuildContextMenuItems(this, DebugCommands);

			return ContextMenuBuilder.BuildContextMenuItems(this, ControlCommands, ToolCommands, EditCommands);
		}

		/// <summary>
		/// Translate shortcuts in UIElement for tabbed document processing. This is
		/// used to support accessing commands when editors have focus.
		/// </summary>
		protected override void OnPreviewMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
		{
			if (!e.Handled)
			{
				//Try our commands first
				TranslateAccelerator(e, EditCommands.OfType<IControlCommand>());
				TranslateAccelerator(e, ToolCommands.OfType<IControlCommand>());
				TranslateAccelerator(e, DebugCommands.OfType<IControlCommand>());
				TranslateAccelerator(e, ControlCommands.OfType<IControlCommand>());
				TranslateAccelerator(e, SnippetCommands.OfType<IControlCommand>());
			}

			base.OnPreviewMouseWheel(e);
		}

		/// <summary>
		/// Translate shortcuts in UIElement for tabbed document processing. This is
		/// used to support accessing commands when editors have focus.
		/// </summary>
		protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			if (!e.Handled)
			{
				// In debug mode a plain Space edits the runtime value of the symbol under the
				// mouse. The other shortcuts are checked only if that call did not handle the key.
				if (e.Key == Key.Space && Keyboard.Modifiers.HasFlag(ModifierKeys.None) && IsDebugMode)
				{
					e.Handled = this.EditRuntimeValue(GetSymbolName(), Mouse.GetPosition(this));
				}

				if (!e.Handled)
				{
					//Try our commands first
					TranslateAccelerator(e, EditCommands.OfType<IControlCommand>());
					TranslateAccelerator(e, ToolCommands.OfType<IControlCommand>());
					TranslateAccelerator(e, DebugCommands.OfType<IControlCommand>());
					TranslateAccelerator(e, ControlCommands.OfType<IControlCommand>());
					TranslateAccelerator(e, SnippetCommands.OfType<IControlCommand>());
				}
			}

			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Returns true as soon as one gesture matches, or when the event was already handled; the
		/// first matching command in list order wins.
		/// </summary>
		private static bool TranslateAccelerator(InputEventArgs e, IEnumerable<IControlCommand> commands)
		{
			if (!e.Handled)
			{
				foreach (IControlCommand cmd in commands)
				{
					if (cmd.Shortcuts == null)
						continue;

					foreach (InputGesture gesture in cmd.Shortcuts)
					{
						if (gesture is KeyGesture kg)
						{
							// Modifiers must match exactly, so Ctrl+Shift+F does not fire a Ctrl+F
							// command.
							if (e is KeyEventArgs ke && ke.Key == kg.Key && ke.KeyboardDevice.Modifiers == kg.Modifiers)
							{
								cmd.Execute(null, e);
								e.Handled = true;
								return true;
							}
						}
						else if (gesture is MouseGesture mg)
						{
							if (e is MouseEventArgs me && mg.Matches(e.Source, e))
							{
								cmd.Execute(null, e);
								e.Handled = true;
								return true;
							}
						}
					}
				}
			}
			else
				return true;

			return false;
		}

		public bool CanCommentSelection(bool comment)
		{
			return _editor.CanCommentSelection(comment);
		}

		public bool CanIndent()
		{
			return false;
		}

		/// <summary>
		/// Indicates wether renaming can be performed with the current text caret
		/// </summary>
		public bool CanRenameSymbol()
		{
			return !IsReadOnly;
		}

		/// <summary>
		/// Indicates if the renaming command is currently allowed
		/// </summary>
		public bool CanSwapItemStyle()
		{
			return !IsReadOnly && _editor.CanSwapItemStyle();
		}

		///<inheritdoc/>
		public void ChangeBlock()
		{
			string symbol = GetTypeName();
			if (!string.IsNullOrEmpty(symbol))
				DisplayIntellisense(symbol, IntellisenseComponents.FunctionBlocks, string.Empty, Localizable.Cmd_SelectFunctionBlock, Mouse.GetPosition(this));
		}

		public void ChangeCurrentBlock(FunctionBlockInfo bi)
		{
			// The instance name is saved first and written back only for instantiable blocks,
			// since changing the block type may affect the instance.
			var block = _editor.GetContentAt(_editor.Caret) as Block;
			if (block != null)
			{
				string instance = block.Instance;
				block.BlockType = bi.IsInstanciable ? BlockType.FunctionBlock : BlockType.Function;
				block.Type = bi.DisplayName;
				if (bi.IsInstanciable)
					block.Instance = instance;
			}
		}

		public void ClearContents()
		{
			_editor.ClearContents();
		}

		public void Close() => Container?.Close();
        
		public void CollapseAllSections()
		{
			_editor.CollapseAllSections();
		}

		public void CommentSelection(bool comment)
		{
			_editor.CommentSelection(comment);
		}

		public void Copy()
		{
			_editor.Copy();
		}

		/// <summary>
		/// Allows initialization of the content control with data from owner
		/// </summary>
		/// <param name="owner">The owner of the item</param>
		public UIElement Create(FrameworkElement owner)
		{
			InitCommands();
			Owner = owner;
			return this;
		}

		/// <summary>
		/// Initialize Editor commands
		/// </summary>
		private void InitCommands()
		{
			_editCommands.Clear();

			_editCommands.Add(new ControlCommand_Edit_Save(this));
			_editCommands.Add(new ControlCommand_Edit_Print(this));
			// A null entry in a command list is a separator.
			_editCommands.Add(null);
			_editCommands.Add(new ControlCommand_Edit_Cut(this));
			_editCommands.Add(new ControlCommand_Edit_Copy(this));
			_editCommands.Add(new ControlCommand_Edit_Paste(this));
			_editCommands.Add(new ControlCommand_Edit_Undo(this));
			_editCommands.Add(new ControlCommand_Edit_Redo(this));
			_editCommands.Add(new ControlCommand_Edit_Delete(this, false));
			_editCommands.Add(null);
			_editCommands.Add(new ControlCommand_Find(this, false));
			_editCommands.Add(new ControlCommand_Find(this, true));
			_editCommands.Add(new ControlCommand_Replace(this));
			_editCommands.Add(null);
			_editCommands.Add(new ControlCommand_Edit_ToggleBookmark(this));
			_editCommands.Add(new ControlCommand_Edit_ClearBookmarks(this));
			_editCommands.Add(new Cmd_LadderZoomIn(this));
			_editCommands.Add(new Cmd_LadderZoomOut(this));
			_editCommands.Add(new ControlCommand_Grid(this));
			_editCommands.Add(new ControlCommand_ShowCommentLines(this));

			_controlCommands.Clear();
			_controlCommands.Add(new ControlCommand_SelectVar(this, Localizable.Cmd_SelectVar, null, false));
			_controlCommands.Add(new ControlCommand_DefineVar(this, Localizable.CmdDefineNewVar, false));
			_controlCommands.Add(new ControlCommand_SelectFunctionBlock(this, false));
			_controlCommands.Add(new ControlCommand_Edit_RenameSymbol(this, false));

			// Library containers get no watch command and, below, no debug commands at all.
			if (!Model.Container.IsLibrary)
				_controlCommands.Add(new ControlCommand_Debug_AddWatch(this, false));

			_controlCommands.Add(new ControlCommand_Edit_GoToDefinition(this, false));
			_controlCommands.Add(new ControlCommand_FindAllReferences(this, false));

			_controlCommands.Add(new ControlCommand_Edit_ToggleItemStyle(this, true));

			_debugCommands.Clear();
			if (!Model.Container.IsLibrary)
			{
				_debugCommands.Add(new ControlCommand_Debug_Start(this));
				_debugCommands.Add(new ControlCommand_Debug_Step(this));
				_debugCommands.Add(new ControlCommand_Debug_StepIn(this));
				_debugCommands.Add(new ControlCommand_Debug_StepOut(this));
				_debugCommands.Add(new ControlCommand_Debug_StepCycle(this));
				_debugCommands.Add(new ControlCommand_Debug_Pause(this));
				_debugCommands.Add(new ControlCommand_Debug_Stop(this));
				_debugCommands.Add(new ControlCommand_Debug_ShowNextStatement(this));
				// Breakpoint commands are offered for program bodies and for SFC step children of
				// the N, P0 and P1 kinds only; other SFC children get no breakpoint commands.
				if (_sfcParent == null ||
					_sfcChildType == IECObjectPOU_SFC.Level2Item.L2I_STEP_N ||
					_sfcChildType == IECObjectPOU_SFC.Level2Item.L2I_STEP_P0 ||
					_sfcChildType == IECObjectPOU_SFC.Level2Item.L2I_STEP_P1)
				{
					_debugCommands.Add(new ControlCommand_Debug_Bkp(this));
					_debugCommands.Add(new ControlCommand_ShowBreakpoints(this));
				}
				_debugCommands.Add(new ControlCommand_Debug_AddWatch(this, true));
				_debugCommands.Add(new ControlCommand_Edit_GoToDefinition(this, true));
				_debugCommands.Add(new ControlCommand_FindAllReferences(this, true));
				_debugCommands.Add(null);
                _debugCommands.Add(new ControlCommand_Debug_OnlineChange(this));
				_debugCommands.Add(null);
				_debugCommands.Add(new ControlCommand_ShowValueText(this));
			}
		}

		protected IECToolboxContent DefaultToolBoxContent
		{
			get
			{
				// One toolbox content is shared by every editor with the same ToolBoxId. The cache
				// field is ThreadStatic, so each UI thread keeps its own dictionary.
				if (_toolboxContent == null)
                {
					// The cast to IToolBoxContentProvider always succeeds here; the GetType().Name
					// fallback is reached only when ToolBoxId itself is null.
					string toolBoxId = (this as IToolBoxContentProvider)?.ToolBoxId ?? this.GetType().Name;
					if (s_toolboxContentPerEditorType == null)
						s_toolboxContentPerEditorType = new Dictionary<string, IECToolboxContent>();
					if (!s_toolboxContentPerEditorType.TryGetValue(toolBoxId, out _toolboxContent))
						_toolboxContent = s_toolboxContentPerEditorType[toolBoxId] = new IECToolboxContent();
                }

				_toolboxContent.Activate(this);
				return _toolboxContent;
			}
		}

		/// <summary>
		/// Obtains the toolbox UIElement for this editor
		/// </summary>
		public UIElement ToolBoxContent => DefaultToolBoxContent.Content;

		public virtual string ToolBoxId => GetType().Name;

		public ToolBoxCategory CreateControlToolBoxCategory()
		{
			ObservableCollectionEx<IToolBoxComponent> components = new ObservableCollectionEx<IToolBoxComponent>();
			//First toolbox element section - Instructions
			components.Add(new FreeFormLadderToolBoxComponent(Localizable.StrContact, CONTACTS, "5C9020E2-B750-4354-AA19-B7D96145D121", "#info=FFL\r\n" +
										"Cell:XIC,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T =\r\n" +
										"Cell:SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n" +
										"#endinfo", Localizable.StrContact, IconSet.ffld_tb_contact, components));

			components.Add(new FreeFormLadderToolBoxComponent(Localizable.StrCoil, CONTACTS, "BC5C86BB-8126-48AE-8217-3C376A949508", "#info=FFL\r\n" +
										"Cell:OTE,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T =\r\n" +
										"Cell:SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n" +
										"#endinfo", Localizable.StrCoil, IconSet.ffld_tb_coil, components));

			//Second toolbox element - Functions
			components.Add(new BeldevioLadderBlockToolBoxComponent(Model.Container));
			//Third toolbox element - Drawing and Control

			components.Add(new FreeFormLadderToolBoxComponent(Localizable.StrJump, ELEMENTS, "CF397E6B-7D9D-4CE8-9D89-7F65204F79A8", "#info=FFL\r\n" +
										"Cell:JMP,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T =\r\n" +
										"Cell:SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n" +
										"#endinfo", Localizable.StrJump, IconSet.ffld_tb_jump, components));

			components.Add(new FreeFormLadderToolBoxComponent("Return", ELEMENTS, "6C2FBD58-5D04-4201-B28F-199BEFCB3F9D", "#info=FFL\r\n" +
										"Cell:RET,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T = RETURN\r\n" +
										"Cell: SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n" +
										"#endinfo", "Return", IconSet.ffld_tb_return, components));

			components.Add(new FreeFormLadderToolBoxComponent("Network", ELEMENTS, "211B7D31-1970-4EFD-B327-B9CD11E5E964", "#info=FFL\r\n" +
										"Network:N = 1,Z = 11,I = 4,S = 1,C = 0,D = 0,T =\r\n" +
										"Lab:\r\n" +
										"Pragma:\r\n" +
										"Cell: SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 255\r\n" +
										"#endinfo", "Network", IconSet.ffld_tb_network, components));

			return new ToolBoxCategory(Localizable.StrLadderTools, components);
		}


		public void ResetToolBox()
		{
		}

		public void Cut()
		{
			_editor.Cut();
		}

		public void DeactivateSearch()
		{
		}

		/// <summary>
		/// Defines an insert tag at the current owner position
		/// </summary>
		public void DefineInsertSymbol(string type, string name, bool generateCall)
		{
			var existingTypes = Model.Container.SupportedTypes;

			List<IECObjectGroup> groups = new List<IECObjectGroup>();
			IECObjectGroup localGroup = null;

			groups.Add(localGroup = Model.Container.TaskVariables);
			groups.Add(Model.Container.RetainVariables);
			groups.Add(Model.Container.GlobalVariables);


			// The program's own group is added last and, when present, becomes the default group
			// instead of task variables.
			var g = (Model as IECObjectPOU)?.Group;
			if (g != null)
			{
				groups.Add(localGroup = g);
			}

			// attempt to parse text from current point
			string varName = name;
			string symbol = GetSymbolName();
			if (string.IsNullOrEmpty(varName))
				varName = symbol;
			if (string.IsNullOrEmpty(varName))
				varName = ServiceManager.GetService<IECNameGenerator>().GenerateNewVariableName("NewVar", g);

			string varType = type;
			// When no type is given, a non-blank symbol under the caret defaults to BOOL.
			// Otherwise BOOL is used unless the element type is known and is not ANY.
			if (string.IsNullOrEmpty(type))
			{
				if (!string.IsNullOrWhiteSpace(symbol))
				{
					try
					{
						varType = "BOOL";
					}
					catch (Exception ex) //Don't let invalid symbol names crash us
					{
						Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
					}
				}
				if (string.IsNullOrWhiteSpace(varType))
				{
					varType = "BOOL";
					string typeName = GetTypeName();
					if (!string.IsNullOrEmpty(typeName) && typeName != "ANY")
						varType = typeName;
				}
			}

			var importDlg = new InsertVariablePopup(Localizable.CmdDefineNewVar, varName, string.Empty, existingTypes, groups,
													varType, 255,
													localGroup, Model.Container, false, -1,false);
			if (generateCall)
			{
				importDlg.VarInserted += OnVarInsertedInsertSymbol;
				// The handler is detached when the popup closes, and also inside the handler, so a
				// popup never holds onto this view.
				importDlg.Closed += (o, ei) => importDlg.VarInserted -= OnVarInsertedInsertSymbol;
			}
			else
			{
				importDlg.VarInserted += OnVarInsertedInsertText;
				importDlg.Closed += (o, ei) => importDlg.VarInserted -= OnVarInsertedInsertText;
			}
			Point p = Mouse.GetPosition(this);
			importDlg.PlacementTarget = _editor as UIElement;
			importDlg.Placement = PlacementMode.Relative;
			importDlg.IsOpen = true;
			importDlg.HorizontalOffset = p.X;
			importDlg.VerticalOffset = p.Y;
		}

		private void OnVarInsertedInsertSymbol(object sender, InsertVariablePopup.InsertVariableEventArgs args)
		{
			if (sender is InsertVariablePopup popup)
				popup.VarInserted -= OnVarInsertedInsertSymbol;

			InsertSymbol(args.VarName);
		}

		private void OnVarInsertedInsertText(object sender, InsertVariablePopup.InsertVariableEventArgs args)
		{
			if (sender is InsertVariablePopup popup)
				popup.VarInserted -= OnVarInsertedInsertText;

			InsertText(args.VarName);
		}

		/// <summary>
		/// Defines an insert symbol at the current caret position
		/// </summary>
		public void DefineInsertSymbol()
		{
			string current = GetSymbolName();
			DefineInsertSymbol(string.Empty, current, false);
		}

		public void Delete()
		{
			_editor.Delete();
		}

		public void DeleteAllBookmarks()
		{
			var container = Model.Container;
			if (container != null && container.Bookmarks != null)
			{
				// ToList takes a snapshot because bookmarks are removed while the loop runs. Only
				// header bookmarks that belong to this view are removed here.
				foreach (var bkm in container.Bookmarks.ToList())
				{
					if (MatchCodeElement(bkm))
					{
						if (bkm.IsInNetworkHeader)
							container.Bookmarks.Remove(bkm);
					}
				}

				_editor.DeleteAllBookmarks();
			}
		}

		#region IDisposable implementation
		public void Dispose()
		{
			List<List<object>> allCommands = new List<List<object>>
			{
				_controlCommands,
				_editCommands,
				_snippetCommands,
				_debugCommands
			};

			foreach (List<object> commands in allCommands)
			{
				foreach (IControlCommand cmd in commands.OfType<IControlCommand>())
				{
					cmd.Dispose();
				}

				commands.Clear();
			}

			// Event handlers are detached here so the container, breakpoint manager and editor do
			// not keep this view alive.
			if (Model != null)
			{
				Model.DetachView(this);

				Model.Container.PropertyChanged -= OnContainerPropertyChanged;

				IDebuggingManager debugManager = Model.Container.DebugManager;
				if (debugManager != null && debugManager.BreakpointManager != null)
				{
					debugManager.BreakpointManager.BreakpointChanged -= BreakpointManager_BreakpointChanged;
				}

				// The view removes itself from its SFC parent's child views before the model
				// reference is dropped.
				_sfcParent?.ChildViews.Remove(this);
				_sfcParent = null;
				Model = null;
			}

			if (__timer != null)
			{
				__timer.Stop();
				__timer.Tick -= UpdateRuntimeValues;
				__timer = null;
			}

			if(_editor != null)
            {
				_editor.BlockNavigate -= OnEditorBlockNavigate;
				_editor.PropertyChanged -= OnEditorPropertyChanged;
				_editor.CellTextEdit -= OnEditorCellTextEdit;
				_editor.BlockTypeEdit -= OnEditorBlockTypeEdit;
				_editor.EditCompleted -= OnEditorEditComplete;
			}
		}
		#endregion

		public void EnableSyntax(bool enable)
		{
		}

		public void ExpandAllSections()
		{
			_editor.ExpandAllSections();
		}

		#region FindReplace
		/////<inheritdoc/>
		public List<IFindReplaceResult> FindAll(IFindReplaceTextParams frp, bool replaceAll)
		{
			List<IFindReplaceResult> matches = new List<IFindReplaceResult>();

			using (new LogInterface(Model.Container))
			{
				// Replacement is switched off whenever replaceAll is false or the editor is
				// read-only; in those cases the visitor only collects matches.
				CellTextFindReplace frpVisitor = new CellTextFindReplace(frp.SearchString, frp.ReplaceString, !replaceAll || IsReadOnly, 
																		 frp.MatchCase, frp.MatchWholeWord);

				foreach (var network in _editor.Networks)
				{
					foreach(var row in network.Cells)
                    {
						foreach(var col in row.Value)
                        {
							foreach(var cell in col.Value)
                            {
								var matchSegments = cell.ProgramElement.AcceptVisitor(frpVisitor);
								if(matchSegments != null)
                                {
									foreach(var segment in matchSegments)
									{
										FindReplaceResult match = new FindReplaceResult(frp.SearchString, Model.Container.Project, -1, -1);

										PopulateCodeElement(match);
										// Network orders count from 0 in the editor, while result
										// and code element IDs count from 1.
										match.NetworkId = network.Network.Order + 1;
										match.Col = cell.ProgramElement.Column;
										match.SetLine(cell.ProgramElement.Row, GetCodeBaseFromLanguage());

										match.DocumentIconKey = ProgramTypeToIconConverter.KeyFromValue(Model);
										match.Status = replaceAll ? FindReplaceResultStatus.Replaced : FindReplaceResultStatus.None;
										matches.Add(match);
									}
                                }
							}
						}
					}
					// This save runs once for each network, inside the network loop.
					if (!IsReadOnly && replaceAll)
					{
						// User does not want replace if the program is read-only.
						// An error should have happened if the user attempted to do this.
						SaveContents(null);
					}
				}
			}

			return matches;
		}

		/// <summary>
		/// An internal helper function to the FindNext and ReplaceNext methods.
		/// </summary>
		/// <param name="frp">Parameters for Find</param>
		/// <param name="forward"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		private bool DoFindReplaceNext(IFindReplaceTextParams frp, bool forward, out IFindReplaceResult result, bool replace)
		{
			result = null;
			CellTextFindReplace frpVisitor = new CellTextFindReplace(frp.SearchString, frp.ReplaceString, !replace, 
																	 frp.MatchCase, frp.MatchWholeWord);
			Jalvador.LadderEditorCore.Interfaces.NavigationPosition caret;

			// With no selection the search takes the first hit in scan order and selects it, so
			// the next call goes through the wrap-around branch that starts after the caret.
			if (!_editor.HasSelection)
			{
				foreach (var network in (forward ? _editor.Networks : _editor.Networks.Reverse()))
				{	
					foreach (var row in forward ? network.Cells : network.Cells.Reverse())
					{
						foreach (var col in forward ? row.Value : row.Value.Reverse())
						{
							foreach (var cell in col.Value)
							{
								var segments = cell.ProgramElement.AcceptVisitor(frpVisitor);
								if (segments != null)
								{
									FindReplaceResult match = new FindReplaceResult(frp.SearchString, Model.Container.Project, -1, -1);

									PopulateCodeElement(match);
									match.NetworkId = network.Network.Order + 1;
									match.Col = cell.ProgramElement.Column;
									match.SetLine(cell.ProgramElement.Row, GetCodeBaseFromLanguage());

									match.DocumentIconKey = ProgramTypeToIconConverter.KeyFromValue(Model);
									match.Status = FindReplaceResultStatus.None;
									result = match;
									_editor.SelectNone();
									_editor.Caret = new Jalvador.LadderEditorCore.Interfaces.NavigationPosition(network.Network.Order, cell.VisualRow, cell.VisualColumn);
									return true;
								}
							}
						}
					}
				}
			}
			else
			{
				caret = _editor.Caret;
				// A selection triggers two passes. Pass 0 scans from the column after the caret;
				// pass 1 restarts from the first column to wrap around, and returns false once it
				// reaches the caret again so the search never loops forever.
				for (int i = 0; i < 2; i++)
				{
					bool foundActiveNetwork = false;
					foreach (var network in (forward ? _editor.Networks : _editor.Networks.Reverse()))
                    {
						foreach (var row in forward ? network.Cells : network.Cells.Reverse())
						{
							foreach (var col in forward ? row.Value : row.Value.Reverse())
							{
								// The caret column itself is skipped through the continue, so the
								// cell holding the current match is not found a second time.
								if (!foundActiveNetwork)
								{
									var cell = col.Value.FirstOrDefault();
									if (cell != null && network.Network.Order == caret.NetworkOrder && cell.VisualRow == caret.Row && cell.VisualColumn == caret.Column)
									{
										if (i == 1)
											return false;

										foundActiveNetwork = true;
										continue;
									}
								}
								if (foundActiveNetwork || i > 0)
								{
									foreach (var cell in col.Value)
									{
										var segment = cell.ProgramElement.AcceptVisitor(frpVisitor);
										if (segment != null)
										{
											caret = new Jalvador.LadderEditorCore.Interfaces.NavigationPosition(network.Network.Order, cell.VisualRow, cell.VisualColumn);
											_editor.SelectNone();
											_editor.Caret = caret;
											FindReplaceResult match = new FindReplaceResult(frp.SearchString, Model.Container.Project, -1, -1);

											PopulateCodeElement(match);
											match.NetworkId = network.Network.Order + 1;
											match.Col = cell.ProgramElement.Column;
											match.SetLine(cell.ProgramElement.Row, GetCodeBaseFromLanguage());

											match.DocumentIconKey = ProgramTypeToIconConverter.KeyFromValue(Model);
											match.Status = FindReplaceResultStatus.None;
											result = match;
											return true;
										}
									}
								}
							}
						}
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Initiates a find next request
        /// </summary>
        /// <param name="frp">Find Parameters</param>
        /// <param name="forward">If find should occur forward</param>
        /// <param name="result">Find result</param>
        /// <param name="wrapAround">If search should wrap around</param>
        /// <returns></returns>
        public bool FindNext(IFindReplaceTextParams frp, bool forward, out IFindReplaceResult result, bool wrapAround = true)
		{
			return DoFindReplaceNext(frp, forward, out result, false);
		}

        /// <summary>
        /// Initiates a replace all request
        /// </summary>
        /// <param name="frp">Find/Replace Parameters</param>
        /// <param name="results">Found/Replaced Results</param>
        /// <returns></returns>
        public int ReplaceAll(IFindReplaceTextParams frp, List<IFindReplaceResult> results)
		{
			int nFound = 0;
			using (new LogInterface(Model.Container))
			{
				CellTextFindReplace frpVisitor = new CellTextFindReplace(frp.SearchString, frp.ReplaceString, false, 
																		 frp.MatchCase, frp.MatchWholeWord);
				foreach (var network in _editor.Networks)
				{
					foreach (var row in network.Cells)
					{
						foreach (var col in row.Value)
						{
							foreach (var cell in col.Value)
							{
								var matchSegments = cell.ProgramElement.AcceptVisitor(frpVisitor);
                                if (matchSegments != null)
								{
									foreach (var segment in matchSegments)
									{
										FindReplaceResult match = new FindReplaceResult(frp.SearchString, Model.Container.Project, -1, -1);

										PopulateCodeElement(match);
										match.NetworkId = network.Network.Order + 1;
										match.Col = cell.ProgramElement.Column;
										match.SetLine(cell.ProgramElement.Row, GetCodeBaseFromLanguage());

										match.DocumentIconKey = ProgramTypeToIconConverter.KeyFromValue(Model);
										match.Status = FindReplaceResultStatus.Replaced;
										results.Add(match);
										nFound++;
									}
								}
							}
						}
					}
				}
			}
			return nFound;
		}

        /// <summary>
        /// Initiates a replace next request
        /// </summary>
        /// <param name="frp">Find/Replace Parameters</param>
        /// <param name="forward">If find should occur forward</param>
        /// <param name="result">Find result</param>
        /// <param name="wrapAround">If search should wrap around</param>
        /// <returns></returns>
        public bool ReplaceNext(IFindReplaceTextParams frp, bool forward, out IFindReplaceResult result, bool wrapAround = true)
		{
			return DoFindReplaceNext(frp, forward, out result, true);
		}
        #endregion

        #region FFLD Toolbar management functions

        /// <summary>
        /// Forces the FFLD editor to be on edit mode, even if the project is not on Edit Mode
        /// This setting does not have any effect if the item is already on Edit Mode (Offline mode)
        /// </summary>
        public void ForceEditMode(bool editorMode, bool deferredUpdate)
		{
            if (editorMode != _isForcedEditMode)
			{
                _isForcedEditMode = editorMode;
            }

			if (!deferredUpdate)
				UpdateControlState(true);
			else
				DeferredUpdateControl();
        }

        public void DeferredUpdateControl()
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				try
				{
					UpdateControlState(true);
				}
				catch(Exception ex)
				{
					Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
				}
			}), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        public IInputElement GetDefaultFocusedElement()
        {
            return _editor as IInputElement;
        }

        /// <summary>
        /// Get the FFLD editor into the proper state to switch to value display mode
        /// </summary>
        public bool GetValueInText()
        {
            return _editor.GetValueInText();
        }

        public void GoToCurrentSymbolDefinition()
		{
			MPSingletons.MainWindow.RunTryCatchBlock(delegate()
			{
				string symbol = GetSymbolName();
				if (string.IsNullOrWhiteSpace(symbol))
					symbol = GetTypeName();

				if (string.IsNullOrEmpty(symbol))
					return;

				this.GoToSymbolDefinition(symbol);
			});
		}

		public void Indent()
		{
		}

		public void Insert()
		{
		}

		/// <summary>
		/// Inserts a snippet in the specified grid
		/// </summary>
		/// <param name="snippet">The Snippet to insert</param>
		public void InsertSnippet(int x, int y, SnippetSource snippet)
		{
			_editor.InsertSnippet(x, y, snippet);
		}

		/// <summary>
		/// Selects the text in the current caret position and replaces it
		/// </summary>
		/// <param name="symbol">An empty string if no symbol to replace, or the actual text</param>
		public void InsertSymbol(string symbol)
		{
			_editor.InsertSymbol(symbol);
		}

		/// <summary>
		/// Inserts the specified text in the specified grid
		/// </summary>
		/// <param name="text">Text to insert</param>
		public void InsertText(int x, int y, string text)
		{
			_editor.InsertText(x, y, text);
		}

		/// <summary>
		/// Inserts the specific text in the current caret position
		/// </summary>
		/// <param name="text">Text to insert</param>
		public void InsertText(string text)
		{
			_editor.InsertText(text);
		}

		public bool IsDefaultEditorFor(IECObject model)
		{
			return model is IECObjectPOU_FFLD;
		}

		/// <summary>
		/// Indicates table control the program contents so it can paint its symbols
		/// </summary>
		public void LoadContents(bool force = false)
		{
			try
			{
				// While this flag is set, OnEditorPropertyChanged does not mark the project dirty,
				// so loading text never counts as a user edit.
				_loadingContents = true;
				if (_sfcChildLoadContents != null)
					_sfcChildLoadContents(this);
				else
					Text = (Model as IECObjectPOU).Text;

				IsModified = false;
			}
			finally
			{
				_loadingContents = false;
			}
		}

		/// <summary>
		/// This overload does not set _loadingContents, so the IsModified change it causes can
		/// reach the container as a dirty notification.
		/// </summary>
		public void LoadContents(bool force = false, bool isHidden = false)
		{
			if (_sfcChildLoadContents != null)
				_sfcChildLoadContents(this);
			else
				Text = (Model as IECObjectPOU).Text;

			IsModified = false;
		}

		/// <summary>
		/// Select the text of the line specified within an editor.
		/// </summary>
		/// <param name="pos">The location to match for the codeline</param>
		/// <param name="selectWord">Ignored</param>
		public void LocateError(string pos, bool selectWord = false)
		{
            CodeElement ce = new CodeElement(Model.Container, GetCodeBaseFromLanguage());
            CompilerNode.ParseCodeLocation(pos, GetCodeBaseFromLanguage(), ce);
            SetCaret(ce);
		}

		public bool MatchCodeElement(CodeElement element)
		{
			// A code element belongs to this view only if the program name matches and the SFC
			// child ID and type match too. _sfcChildID is -1 for a plain program body, which must
			// line up with IsSFCChild being false.
			return element.IsSFCChild == (_sfcChildID != -1) &&
				   element.ProgramName == Model.ItemName &&
				   element.SFCChildID == _sfcChildID &&
				   element.SFCChildType == _sfcChildType;
		}

		public bool MatchSFCChildContext(SFCChildContext context)
		{
			return false;
		}

		public void NavigateToNextBookmark()
		{
			_editor.NavigateToNextBookmark();
		}

		public void NavigateToPrevBookmark()
		{
			_editor.NavigateToPrevBookmark();
		}

		public void Paste()
		{
			_editor.Paste();
		}

		public void PushCaret()
		{
			CodeElement cei = new CodeElement(Model.Container, GetCodeBaseFromLanguage());

			GetCaret(cei);
			_caretStack.Push(cei);
		}

		public void PopCaret(bool restore)
		{
			if (_caretStack.Count > 0)
			{
				CodeElement oldCaret = _caretStack.Pop();
				if (restore)
					SetCaret(oldCaret);
			}
		}

		public void PopCaret()
		{
			if (_caretStack.Count > 0)
			{
				_caretStack.Pop();
			}
		}

		public void Print()
		{
			_editor.Print();
		}

		public void Redo()
		{
			_editor.Redo();
		}

		/// <summary>
		/// Opens a dialog box to rename the symbol at the current caret position
		/// </summary>
		public void RenameSymbol(FrameworkElement sender)
		{
			if (IsReadOnly)
				return;

			string symbol = string.Empty;
			IECObjectVariable var = FindSelectedVariable(out symbol);
			if (var != null)
			{
				string newName = RenameDlg.ShowRenameDlg(sender, var.DisplayName, (s, n) =>
				{
					string error = ServiceManager.GetService<IECNameGenerator>().ValidateNewVariableName(var, n, var.Container, var.Group);
					if (!string.IsNullOrEmpty(error))
					{
						s.ShowNameProblemTooltip(error);
						return false;
					}
					return true;
				}, var.MainWindow, WindowLocation.Centered);

				try
				{
					var.DisplayName = newName;
				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(var.MainWindow.Window, Localizable.StrError, ex);
				}
			}
		}

		private class SymbolNameRetriever : IElementVisitor<string>
		{
			public string VisitBlock(Block block)
			{
				return block.Instance;
			}

			public string VisitBranch(Branch branch)
			{
				return string.Empty;
			}

			public string VisitCoil(Coil coil)
			{
				return coil.Text;
			}

			public string VisitComment(Comment comment)
			{
				return string.Empty;
			}

			public string VisitContact(Contact contact)
			{
				return contact.Text;
			}

			public string VisitData(Data data)
			{
				return data.Text;
			}

			public string VisitJump(Jump jump)
			{
				return string.Empty;
			}

			public string VisitLine(Line line)
			{
				return string.Empty;
			}

			public string VisitNetwork(Network network)
			{
				return string.Empty;
			}

			public string VisitRail(Rail rail)
			{
				return string.Empty;
			}
		}

		public string GetSymbolName()
		{
			var cell = _editor.GetContentAt(_editor.Caret);
			if (cell == null)
				return string.Empty;

			return cell.AcceptVisitor(new SymbolNameRetriever());
		}

		private class TypeNameRetriever : IElementVisitor<string>
		{
			ILadderEditorHost _host;
			public TypeNameRetriever(ILadderEditorHost host)
			{
				_host = host;
			}
			public string VisitBlock(Block block)
			{
				return block.Type;
			}

			public string VisitBranch(Branch branch)
			{
				return string.Empty;
			}

			public string VisitCoil(Coil coil)
			{
				return _host.GetVariableType(coil.Text);
			}

			public string VisitComment(Comment comment)
			{
				return string.Empty;
			}

			public string VisitContact(Contact contact)
			{
				return _host.GetVariableType(contact.Text);
			}

			public string VisitData(Data data)
			{
				return _host.GetVariableType(data.Text);
			}

			public string VisitJump(Jump jump)
			{
				return string.Empty;
			}

			public string VisitLine(Line line)
			{
				return string.Empty;
			}

			public string VisitNetwork(Network network)
			{
				return string.Empty;
			}

			public string VisitRail(Rail rail)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Obtains the type of the selected element, if applicable
		/// </summary>
		/// <returns></returns>
		public string GetTypeName()
		{
			var cell = _editor.GetContentAt(_editor.Caret);
			if (cell == null)
				return string.Empty;

			return cell.AcceptVisitor(new TypeNameRetriever(_editor.Host));
		}

		/// <summary>
		/// Resets the steping pointer
		/// </summary>
		public void ResetStepPos()
		{
			_editor.ResetStepPos();
		}

		public void RestoreBookmarks()
		{
			_editor.RestoreBookmarks();
		}

		/// <summary>
		/// Causes the editor to commit changes to the editor model 
		/// </summary>
		public void SaveContents(CancelEventArgs args)
		{
			string text = Text;
			// Saving also runs when IsModified is false if the editor text differs from the model
			// text, for example after a replace has changed the cells.
			if (IsModified || (Model as IECObjectPOU).Text != text)
			{
				// The model is unlocked only for the write and then returned to its earlier lock
				// state.
				bool wasLocked = Model.IsLocked;
				Model.IsLocked = false;
				if (_sfcChildSaveContents != null)
					_sfcChildSaveContents(this);
				else
					(Model as IECObjectPOU).Text = text;

				Model.IsLocked = wasLocked;
				IsModified = false;
			}
		}

		public void SelectAll()
		{
			_editor.SelectAll();
		}

		public void SelectNone()
		{
			_editor.SelectNone();
		}

		/// <summary>
		/// Opens the symbol selection dialog with the current caret location
		/// </summary>
		public void SelectReplaceSymbol(string text)
		{
			string symbol = GetSymbolName();
			string typeName = GetTypeName();
			DisplayIntellisense(string.IsNullOrEmpty(text) ? symbol : text, IntellisenseComponents.AllSymbols, typeName, Localizable.Cmd_SelectVar, Mouse.GetPosition(this));
		}

		/// <summary>
		/// Finds all references of the symbol specified and lists them in the Find and Replace window
		/// </summary>
		public void FindAllReferences()
		{
			MPSingletons.MainWindow.RunTryCatchBlock(delegate()
			{
				string symbol = GetSymbolName();
				this.FindAllSymbolReferences(symbol, false, true);
			});
		}

		/// <summary>
		/// Updates the results of a build 
		/// </summary>
		/// <param name="errors">The build errors</param>
		public void SetCompilerErrors(IEnumerable<ProgramError> errors)
		{
			if (errors != null && errors.Any())
				_editor.SetCompilerErrors(errors.Where(e => e.DocumentLocation != null).Select(e => CreateNavigationPositionFrom(e)));
			else
				_editor.SetCompilerErrors(null);
		}

		/// <summary>
		/// Updates the results of a build 
		/// </summary>
		/// <param name="warnings">The build warnings</param>
		public void SetCompilerWarnings(IEnumerable<ProgramWarning> warnings)
		{
			if (warnings != null && warnings.Any())
				_editor.SetCompilerWarnings(warnings.Where(w => w.DocumentLocation != null).Select(w => CreateNavigationPositionFrom(w)));
			else
				_editor.SetCompilerWarnings(null);
		}

		private KeyValuePair<Jalvador.LadderEditorCore.Interfaces.NavigationPosition, string>? CreateNavigationPositionFrom(ProgramError e)
		{
			// Locations that fail to parse become null entries in the sequence passed to the
			// editor.
			if (e.DocumentLocation != null)
			{
				CodeElement ce = new CodeElement(Model.Container, GetCodeBaseFromLanguage());
				if (CompilerNode.ParseCodeLocation(e.DocumentLocation.ToString(), GetCodeBaseFromLanguage(), ce))
				{
					// Compiler locations give 1-based network IDs, so ID 3 becomes order 2. Rows
					// are read through the language code base so both conventions line up with the
					// grid.
					return new KeyValuePair<Jalvador.LadderEditorCore.Interfaces.NavigationPosition, string>(new Jalvador.LadderEditorCore.Interfaces.NavigationPosition(ce.NetworkId - 1, ce.GetLine(GetCodeBaseFromLanguage()), ce.Col), e.Text);
				}
			}
			return null;
		}

		private KeyValuePair<Jalvador.LadderEditorCore.Interfaces.NavigationPosition, string>? CreateNavigationPositionFrom(ProgramWarning w)
		{
			if (w.DocumentLocation != null)
			{
				CodeElement ce = new CodeElement(Model.Container, GetCodeBaseFromLanguage());
				if (CompilerNode.ParseCodeLocation(w.DocumentLocation.ToString(), GetCodeBaseFromLanguage(), ce))
				{
					return new KeyValuePair<Jalvador.LadderEditorCore.Interfaces.NavigationPosition, string>(new Jalvador.LadderEditorCore.Interfaces.NavigationPosition(ce.NetworkId - 1, ce.GetLine(GetCodeBaseFromLanguage()), ce.Col), w.Text);
				}
			}
			return null;
		}
		/// <summary>
		/// Set the insert context with default contact
		/// </summary>
		public void SetDefaultBlock()
		{
		}

		/// <summary>
		/// Select the active line to flag current execution location
		/// </summary>
		/// <param name="pos">Location to match for the codeline to step to</param>
		public void SetStepPos(string pos, string caller, string instance)
		{
			// The old step marker is cleared first. The instance is then set, which can restart
			// debug mode, and the caret moves last.
			ResetStepPos();
			CodeElement ce = new CodeElement(Model.Container, GetCodeBaseFromLanguage());
			CompilerNode.ParseCodeLocation(pos, GetCodeBaseFromLanguage(), ce);
			_editor.SetStepPos(ce.NetworkId, instance);
			InstanceData = new InstanceInfo(caller, instance);

			// this will select the text on the location
			LocateError(pos);
		}

		public void SetValueInText(bool enable, bool rememberValue)
		{
			_editor.SetValueInText(enable, rememberValue);
		}

		public bool StartingCommandExecution(DebugProgramCommandID command)
		{
			return true;
		}

		public void StopNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
		{
		}

		/// <summary>
		/// Store bookmarks
		/// </summary>
		public void StoreBookmarks()
		{
		}

		/// <summary>
		/// Swap the style between FBD and FFLD
		/// </summary>
		public void SwapItemStyle()
		{
			_editor.SwapItemStyle();
		}

		/// <summary>
		/// Toggles a bookmark at the current carat location
		/// </summary>
		public void ToggleBookmark()
		{
			int cb = GetCodeBaseFromLanguage();
			CodeElement currentLocation = new CodeElement(Model.Container, cb);
			GetCaret(currentLocation);

			IECContainer container = Model.Container;
			if (container != null && container.Bookmarks != null)
			{
				bool foundInNetworkHeader = false;
				List<Bookmark> bookmarksInNetwork = new List<Bookmark>();

				// 1. find out which bookmarks are present in this network
				foreach (Bookmark bkm in container.Bookmarks)
				{
					if (MatchCodeElement(bkm) &&
						bkm.NetworkId == currentLocation.NetworkId)
					{
						if (bkm.IsInNetworkHeader)
							foundInNetworkHeader = true;
						bookmarksInNetwork.Add(bkm);
					}
				}

				// use an empty bookmark to obtain common stuff, and then copy/modify the stuff we need
				var emptyTic = new CodeElement(container, currentLocation.CodeLineBase);
				// The template takes its program identity from the current view, then moves to
				// line 0, column 0 of the caret's network.
				PopulateCodeElement(emptyTic);
				emptyTic.SetLine(0, currentLocation.CodeLineBase);
				emptyTic.Col = 0;
				emptyTic.NetworkId = currentLocation.NetworkId;
				emptyTic.IsInNetworkHeader = currentLocation.IsInNetworkHeader;

				// The bookmark cycle mirrors the breakpoint cycle. A bookmark sits on the network
				// header, and any header bookmark removes them all. If the network holds only
				// non-header bookmarks, the first one is kept and moved to the header.
				if (bookmarksInNetwork.Count == 0)
				{
					Bookmark newBkm = new Bookmark(container.Project, currentLocation.CodeLineBase) { NetworkId = currentLocation.NetworkId, IsInNetworkHeader = true, ProgramName = emptyTic.ProgramName};
					container.Bookmarks.Add(newBkm);
					_editor.ToggleBookmark(true, newBkm.NetworkId);
				}
				else if (foundInNetworkHeader)
				{
					foreach (Bookmark bkm in bookmarksInNetwork)
					{
						container.Bookmarks.Remove(bkm);
						_editor.ToggleBookmark(false, bkm.NetworkId);
					}
				}
				else
				{
					// delete all again
					foreach (Bookmark bkm in bookmarksInNetwork.Skip(1))
					{
						container.Bookmarks.Remove(bkm);
						_editor.ToggleBookmark(false, bkm.NetworkId);
					}

					// and re-enable the first one
					bookmarksInNetwork[0].IsInNetworkHeader = true;
				}
			}
		}

		/// <summary>
		/// Besides filling in identity fields, this copies the current caret; callers that need a
		/// network-level location overwrite line and column afterwards.
		/// </summary>
		public void PopulateCodeElement(CodeElement frr)
		{
			frr.ProjectName = Model.Container.DisplayName;
			frr.ProgramName = Model.DisplayName;
			GetCaret(frr);
			frr.IsSFCChild = (_sfcChildID != -1);
			frr.SFCChildID = _sfcChildID;
			frr.SFCChildType = _sfcChildType;
			frr.ElementTarget = CodeElement.Target.Program_FFLD;
		}

		/// <summary>
		/// Obtains the current position of the caret in this editor
		/// </summary>
		/// <param name="caretInfo">Information about the current position
		/// of the caret</param>
		public void GetCaret(CodeElement caretInfo)
		{
			var pos = _editor.Caret;
			// Grids are counted from 0.  
			// Networks are counted from 1
			pos = _editor.VisualToLogical(pos);
            caretInfo.NetworkId = pos.NetworkOrder + 1;
            caretInfo.SetLine(pos.Row, caretInfo.CodeLineBase);
            caretInfo.Col = pos.Column;
			caretInfo.IsInNetworkHeader = false;
		}
		public void SetCaret(CodeElement caretInfo)
		{
			if (caretInfo == null)
			{
				//Just don't crash if something goes wrong on code elements validity
				//Just goto 1,1
				caretInfo = new CodeElement(Model.Container, 0)
				{
					NetworkId = 1,
					Col = 0
				};
				caretInfo.SetLine(0, 0);
			}

			int row = caretInfo.GetLine(GetCodeBaseFromLanguage());
			int col = caretInfo.Col;
			
			// This undoes GetCaret: NetworkId 1 becomes order 0, and the logical position is
			// converted back to visual before the caret is set.
			var cp = new Jalvador.LadderEditorCore.Interfaces.NavigationPosition(caretInfo.NetworkId - 1, row, col);
			cp = _editor.LogicalToVisual(cp);
			_editor.Caret = cp;
		}

		/// <summary>
		/// Synchonizes breakpoint elements between this editor and the breakpoint
		/// manager for the current container
		/// </summary>
		private void SyncBreakpoints(bool forceClear)
		{
			// SyncBreakpoints can call DeleteBreakpoint, which can raise BreakpointChanged and
			// come back here. This flag makes that nested call return at once.
			if (_syncingBreakpoints)
				return;

			_syncingBreakpoints = true;

			try
			{
				// The editor markers are cleared first, so step 2 treats any manager breakpoint
				// this editor could not show as stale and deletes it.
				_editor.RemoveAllBreakpoints();

				IDebuggingManager debugMgr = Model.Container.DebugManager;
				if (debugMgr != null && debugMgr.BreakpointManager != null)
				{
					if (!forceClear)
					{
						// 1. Find the breakpoints we need on our form, and set them
						foreach (Breakpoint bkm in debugMgr.BreakpointManager.AllBreakpoints.OfType<Breakpoint>())
						{
							if (MatchCodeElement(bkm))
							{
								_editor.SetBreakpoint(bkm.NetworkId, bkm.IsBkpEnabled);
							}
						}
					}

					// 2. If editor has breakpoints not in the manager, delete them here
					foreach (Breakpoint bkm in debugMgr.BreakpointManager.AllBreakpoints.ToList())
					{
						if (MatchCodeElement(bkm))
						{
							if (_editor.HasBreakpoint(bkm.NetworkId) == false)
								debugMgr.BreakpointManager.DeleteBreakpoint(bkm);
						}
					}
				}
			}
			finally
			{
				_syncingBreakpoints = false;
			}
		}

		/// <summary>
		/// Obtains the code line base used by the language of the edited program
		/// </summary>
		private int GetCodeBaseFromLanguage()
		{
			int codeBase = 0;
			if (_sfcChildID == -1)
			{
				if (Model is IECObjectPOU pou && pou.Descriptor is POUDescriptor descriptor)
					codeBase = descriptor.ProgramLanguageCodeLineBase;
			}
			else
				codeBase = _sfcLangType == 1 ? 1 : 0;

			return codeBase;
		}

        public void ToggleBreakpoint()
        {
			int cb = GetCodeBaseFromLanguage();
			CodeElement currentLocation = new CodeElement(Model.Container, cb);
			GetCaret(currentLocation);

            IECContainer container = Model.Container;
			if (container.DebugManager?.BreakpointManager != null)
			{
				bool foundActiveBreakpoint = false;
				List<Breakpoint> bkpInNetwork = new List<Breakpoint>();

				// 1. find out which breakpoints are present in this network
				foreach (Breakpoint bkm in container.DebugManager.BreakpointManager.AllBreakpoints)
				{
					if (MatchCodeElement(bkm) &&
						bkm.NetworkId == currentLocation.NetworkId)
					{
						if (bkm.IsBkpEnabled)
							foundActiveBreakpoint = true;
						bkpInNetwork.Add(bkm);
					}
				}

				// use an empty bookmark to obtain common stuff, and then copy/modify the stuff we need
				var newCei = new CodeElement(container, currentLocation.CodeLineBase);
				PopulateCodeElement(newCei);
				newCei.SetLine(0, currentLocation.CodeLineBase);
				newCei.Col = 0;
				newCei.NetworkId = currentLocation.NetworkId;
				newCei.IsInNetworkHeader = currentLocation.IsInNetworkHeader;

				// Toggle cycle for a network: no breakpoint adds an enabled one; any enabled one
				// removes every breakpoint there; otherwise the duplicates are dropped and the
				// first one is re-enabled.
				if (bkpInNetwork.Count == 0)
				{
					container.DebugManager.BreakpointManager.AddBreakpoint(newCei, true);
				}
				else if (foundActiveBreakpoint)
				{
					foreach (Breakpoint bkm in bkpInNetwork)
					{
						container.DebugManager.BreakpointManager.DeleteBreakpoint(bkm);
					}
				}
				else
				{
					// delete all again
					foreach (Breakpoint bkm in bkpInNetwork.Skip(1))
					{
						container.DebugManager.BreakpointManager.DeleteBreakpoint(bkm);
					}

					// and re-enable the first one
					bkpInNetwork[0].IsBkpEnabled = true;
				}
			}
        }
        #endregion

        public XElement ToXml(string elementName)
		{
			var xmlizable = _editor as IXmlSerializable;
			if (xmlizable != null)
				return xmlizable.ToXml(elementName);

			return null;
		}

		public void FromXml(XElement element)
		{
			var xmlizable = _editor as IXmlSerializable;
			if (xmlizable != null)
				xmlizable.FromXml(element);
		}

		/// <summary>
		/// Perform an undo operation
		/// </summary>
		public void Undo()
		{
			_editor.Undo();
		}

		/// <summary>
		/// Adjusts the display state of all controls according to the current
		/// state of the container of the item 
		/// </summary>
		public void UpdateControlState(bool force)
		{
			Model.Container.UpdateControlState(this, force);
		}

		public void UpdateControlStateForLibrary(ContainerLibrary lib, bool force)
		{
			_editor.IsEditable = lib.IsEditable;
		}

		public void UpdateControlStateForTask(ContainerTask task, bool force)
		{
			_editor.IsEditable = task.IsEditable;
			// A forced edit mode keeps the editor out of debug mode even while the task is
			// debugging.
			IsDebugMode = !_isForcedEditMode && task.IsDebugging;
		}

		/// <summary>
		/// Zoom in the diagram
		/// </summary>
		public void ZoomIn()
		{
			_editor.ZoomIn();
		}

		/// <summary>
		/// Zoom out the diagram
		/// </summary>
		public void ZoomOut()
		{
			_editor.ZoomOut();
		}

		public void WheelZoomInOut(MouseWheelEventArgs args)
        {
			_editor.WheelZoomInOut(args);
        }

		void IItemView.Focus()
		{
			IInputElement element = GetDefaultFocusedElement();
			if (element != null)
				element.Focus();
		}

		#region Ladder editor host

		private void OnEditorCellTextEdit(object sender, CellEditEventArgs e)
		{
			Cell cell = e.Data;
			if (cell != null)
			{
				CellTextEditorService editorService = new CellTextEditorService(this, e.Location, false);
				cell.AcceptVisitor<bool>(editorService);
			}
		}

		private void OnEditorBlockTypeEdit(object sender, CellEditEventArgs e)
		{
			Cell cell = e.Data;
			if (cell != null)
			{
				CellTextEditorService editorService = new CellTextEditorService(this, e.Location, true);
				cell.AcceptVisitor<bool>(editorService);
			}
		}

		private void OnEditorEditComplete(object sender, EventArgs e)
		{
			IsModified = true;
		}

		/// <summary>
		/// Opens the intellisense popup at the specified location
		/// </summary>
		public void DisplayIntellisense(string selectedBlock, IntellisenseComponents mode, string preferredSymbolType, string title, Point location)
		{
			// Only one intellisense popup can be open at a time. OnIntellisenseClosed clears this
			// flag and restores the caret saved by PushCaret when edits were not applied.
			if (_isIntellisenseDisplayed)
				return;

			_isIntellisenseDisplayed = true;
			Popup popup = new IntellisenseEditorPopup(Model.Container.GetCachedBlocks(Model as IECObjectPOU), selectedBlock, this, mode, preferredSymbolType, OnIntellisenseClosed, title);
			PushCaret();
			popup.PlacementTarget = _editor as UIElement;
			popup.Placement = PlacementMode.Relative;
			popup.IsOpen = true;
			popup.HorizontalOffset = location.X;
			popup.VerticalOffset = location.Y;
		}

		/// <summary>
		/// Obtains the labels of all networks, except the one specified
		/// </summary>
		public IEnumerable<string> GetProgramLabels(Network networkToSkip)
		{
			return _editor.Networks.Where(x => x.Network != networkToSkip && !string.IsNullOrEmpty(x.Network.Label))
								   .Select(x => x.Network.Label)
								   .ToList();
		}

		/// <summary>
		/// Only the first active presentation source is used; with none, the point is returned
		/// unchanged.
		/// </summary>
		private Point PixelsToLogicalUnits(Point pt)
		{
			PresentationSource source = null;
			System.Collections.IEnumerator sources = PresentationSource.CurrentSources.GetEnumerator();
			if (sources != null && sources.MoveNext())
				source = sources.Current as PresentationSource;

			if (source != null)
				return source.CompositionTarget.TransformFromDevice.Transform(pt);

			return pt;
		}

		private bool OnIntellisenseClosed(bool editsApplied)
		{
			// The caret is restored only when the popup closed without applying edits; either way
			// the saved entry is popped.
			PopCaret(!editsApplied);
			Focus();
			_isIntellisenseDisplayed = false;
			return true;
		}

		public bool IsBlock(string symbol)
		{
			return Model.Container.GetFunctionOrBlock(Model as IECObjectPOU, symbol) != null;
		}

		ResourceKey ILadderEditorHost.GetBlockIcon(string symbol)
		{
			return Model.Container.GetFunctionOrBlock(Model as IECObjectPOU, symbol)?.IconKey;
		}

		public ResourceKey GetElementIcon(AddElementMask element)
		{
			switch (element)
			{
				case AddElementMask.Contact:
					return IconSet.ffld_tb_contact;
				case AddElementMask.Coil:
					return IconSet.ffld_tb_coil;
				case AddElementMask.Block:
					return IconSet.ffld_tb_block;
				case AddElementMask.STBlock:
					return IconSet.tb_stbutif;
				case AddElementMask.ParallelContact:
					return IconSet.tb_ldbutcontactpara;
				case AddElementMask.ParallelBlock:
					return IconSet.tb_ldbutfbpara;
				case AddElementMask.VerticalLine:
					return IconSet.ffld_tb_line_ver;
				case AddElementMask.InputData:
					return IconSet.ffld_tb_data_in;
				case AddElementMask.OutputData:
					return IconSet.ffld_tb_data_out;
				case AddElementMask.Jump:
					return IconSet.ffld_tb_jump;
				case AddElementMask.Return:
					return IconSet.ffld_tb_return;
				case AddElementMask.NetworkBefore:
				case AddElementMask.NetworkAfter:
					return IconSet.ffld_tb_network;
				case AddElementMask.RowBefore:
				case AddElementMask.RowAfter:
					return IconSet.ffld_tb_row;
				case AddElementMask.Delete:
					return Jalvador.SharedLibrary.Themes.IconSet.Delete16;
				case AddElementMask.Paste:
					return Jalvador.SharedLibrary.Themes.IconSet.EditPasteIcon;
				default:
					return null;
			}
		}

		IEnumerable<BlockIOInfo> ILadderEditorHost.GetBlockIOs(string symbol)
		{
			// An empty or unknown symbol falls back to a bare EN/ENO block with one BOOL input and
			// one BOOL output.
			if (string.IsNullOrEmpty(symbol))
			{
				return new[]
				{
					new BlockIOInfo { Kind = BlockIOKind.Input, Name = "EN", Type = "BOOL" },
					new BlockIOInfo { Kind = BlockIOKind.Output, Name = "ENO", Type = "BOOL" }
				};
			}

			FunctionBlockInfo blockInfo = Model.Container.GetFunctionOrBlock(Model as IECObjectPOU, symbol);
			if (blockInfo == null)
			{
				return new[]
				{
					new BlockIOInfo { Kind = BlockIOKind.Input, Name = "EN", Type = "BOOL" },
					new BlockIOInfo { Kind = BlockIOKind.Output, Name = "ENO", Type = "BOOL" }
				};
			}

			return blockInfo.BlockIOInfo;
		}

		bool ILadderEditorHost.BlockNeedsInstance(string symbol)
		{
			bool isFunction = false;
			// Returns true only for a known function block, never for a plain function, since only
			// blocks need an instance.
			if (!Model.Container.IsBlockOrFunction(Model as IECObjectPOU, symbol, out isFunction, true))
				return false;

			return !isFunction;
		}

		string ILadderEditorHost.DefineVariable(string type, string existingName)
		{
			if (EditorSettings.Default.AutoDeclareVarInstance)
			{
				// When auto-declare is on, an existing name is returned as is and nothing is
				// declared.
				if (!string.IsNullOrEmpty(existingName))
					return existingName;

				// Instance names are tried in order: for type TON this gives Inst_TON, then
				// Inst_TON_1, Inst_TON_2, and so on until a name is free.
				int index = 0;
				IECObjectPOU pou = Model as IECObjectPOU;
				if (pou == null)
					return string.Empty;

				string instanceName = string.Format("Inst_{0}", type);
				while (pou.FindVariable(instanceName) != null)
				{
					index++;
					instanceName = string.Format("Inst_{0}_{1}", type, index);
				}

				pou.Group.CreateVariable(type, 0, false, false, instanceName, -1, null, "", false, "", "", false, default(apiaccess_t), false);
				return instanceName;
			}

			return existingName;
		}

		string ILadderEditorHost.GetVariableType(string symbol)
		{
			if (string.IsNullOrEmpty(symbol))
				return string.Empty;

			// The program's own scope is searched first, then the symbol is tried as a full path.
			IECObjectVariable var = Model.Container.FindVariable(Model.DisplayName, symbol);
			if (var != null)
				return var.VariableType;

			var = Model.Container.FindVariableByPath(symbol, string.Empty, false);
			return var?.VariableType;
		}

		string ILadderEditorHost.GetVariableComment(string symbol)
		{
			if (string.IsNullOrEmpty(symbol))
				return string.Empty;

			IECObjectVariable var = Model.Container.FindVariable(Model.DisplayName, symbol);
			if (var != null)
				return var.Comment;

			var = Model.Container.FindVariableByPath(symbol, string.Empty, false);
			return var?.Comment;
		}

		string ILadderEditorHost.GetVariableBinding(string symbol)
		{
			if (string.IsNullOrEmpty(symbol))
				return string.Empty;

			IECObjectVariable var = Model.Container.FindVariable(Model.DisplayName, symbol);
			if (var != null)
				return var.Binding.ToString();

			var = Model.Container.FindVariableByPath(symbol, string.Empty, false);
			return var?.Binding?.ToString();
		}

		public void ReleaseValueProvider(IProcessVariable valueProvider)
		{
			// The provider is removed from the cache by its VariablePath, which is why the path
			// must match the key it was cached under.
			_stateValueProviders.Remove(valueProvider.VariablePath);
			_subscribedValues.Remove(valueProvider);
			StopUpdateTimer();
		}

		IProcessVariable ILadderEditorHost.CreateValueProvider(string text)
		{
			IEnumerable<IECObjectVariable> visibleVariables = Model.Container.AllVisibleFrom(Model as IECObjectPOU);
			IProcessVariableFactory factory = new ProcessVariableFactory(this, visibleVariables);
			ArrayIndexProviderBuilder arrayIndexBuilder = new ArrayIndexProviderBuilder(factory);
			List<JalvadorEditST.RuntimeValueInfo> infos = new List<JalvadorEditST.RuntimeValueInfo>();
			IProcessVariable result = null;

			// Parsing runs on a worker with a 500 ms limit. The provider for the last value found
			// in the text is returned, and it is null if nothing parsed in time.
			CancelableOperation.ExecuteInThread<Jalvador.CommunicationsLibrary.SimpleCommunicationsContext>(oc =>
			{
				JalvadorEditST.DoInsertVariablesRuntimeValues(factory, arrayIndexBuilder, new LiteralParser(Model.Container), text, 0, text.Length - 1, 0, infos, oc);
				result = infos.LastOrDefault()?.value;
			}, new Jalvador.CommunicationsLibrary.SimpleCommunicationsContext(), 500);

			if (result != null)
			{
				_subscribedValues.Add(result);
				StartUpdateTimer();
			}

			return result;
		}

		IProcessVariable ILadderEditorHost.CreateStateValueProvider(string stateObjectName)
		{
			if (Model?.Container?.DebugManager == null)
				return null;

			IProcessVariable provider = null;
			// State providers are cached by object name, so repeated requests share one
			// subscription.
			if (_stateValueProviders.TryGetValue(stateObjectName, out provider))
				return provider;

			provider = _stateValueProviders[stateObjectName] = new CellStateValueProvider(stateObjectName,
																string.IsNullOrEmpty(InstanceData?.Instance) ? Model.ItemName : InstanceData.Instance,
																Model.Container.DebugManager);
			_subscribedValues.Add(provider);
			StartUpdateTimer();
			return provider;
		}

		IProcessVariable ILadderEditorHost.CreateConstValueProvider(string constValue)
		{
			return new ConstValueProvider(constValue);
		}

		/// <summary>
		/// One 250 ms dispatcher timer serves all subscribed values. It is created lazily and
		/// started only when at least one value is subscribed.
		/// </summary>
		private void StartUpdateTimer()
		{
			if (_subscribedValues.Any())
			{
				if (__timer == null)
				{
					__timer = new System.Windows.Threading.DispatcherTimer();
					__timer.Tick += UpdateRuntimeValues;
					__timer.Interval = TimeSpan.FromMilliseconds(250);
				}

				if (!__timer.IsEnabled)
					__timer.Start();
			}
		}

		private void StopUpdateTimer()
		{
			// The timer is dropped only after the last subscription is released; a later
			// StartUpdateTimer creates a new one.
			if (__timer != null && !_subscribedValues.Any())
			{
				__timer.Stop();
				__timer = null;
			}
		}

		private void UpdateRuntimeValues(object sender, EventArgs e)
		{
			try
			{
				foreach (IProcessVariable value in _subscribedValues)
				{
					((IUpdatableRuntimeValue)value).UpdateRuntimeValue(null, true, InstanceData?.Instance);
				}
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
			}
		}

		private void UserControl_PreviewDragOver(object sender, DragEventArgs e)
		{
		}

		public void ApplyStoredSettings()
		{
		}

		#endregion

        private class BeldevioLadderBlockToolBoxComponent : FunctionBlockToolBoxComponent
		{
			/// <summary>
			/// A custom ladder block toolbox component
			/// </summary>
			/// <param name="container">The container to which we belong</param>
			public BeldevioLadderBlockToolBoxComponent(IECContainer container) :
				base(container.GetFunctionOrBlock(null, "&"), null)
			{
			}
			///<inheritdoc/>
			public override string Name => Localizable.StrBlock;

			///<inheritdoc/>
			public override string Comment => Name;

			///<inheritdoc/>
			public override string Description => Name;

			///<inheritdoc/>
			public override ResourceKey IconKey => IconSet.ffld_tb_block;
		}

		private class ControlCommand_ShowCommentLines : ControlCommand_Base<JalvadorLadderEditor>
		{
			public ControlCommand_ShowCommentLines(JalvadorLadderEditor control)
				: base(control, Localizable.StrShowComment, null, null)
			{
				AppearsInToolBar = true;
				AppearsInContextMenu = false;
			}
			public override bool IsCheckable => true;

			public override bool IsChecked
			{
				get
				{
					return _control._editor.ProgramView.ShowOnlyFirstRowOfComment;
				}
				set
				{
					_control._editor.ProgramView.ShowOnlyFirstRowOfComment = value;
				}
			}
		}

		/// <summary>
		/// Finds, and optionally replaces, text in the cells of a ladder program
		/// </summary>
		private class CellTextFindReplace : IElementVisitor<IEnumerable<TextSegment>>
		{
			string _search;
			string _replace;
			bool _findOnly = true;
			bool _matchCase;
			bool _matchWholeWord;

			public CellTextFindReplace(string search, string replace, bool findOnly, bool matchCase, bool matchWholeWord)
			{
				_search = search;
				_replace = replace;
				_findOnly = findOnly;
				_matchCase = matchCase;
				_matchWholeWord = matchWholeWord;
			}

			private IEnumerable<TextSegment> GenericSearch(Cell cell)
			{
				if (string.IsNullOrEmpty(_search))
					return null;

				if (_matchWholeWord)
				{
					// Whole-word mode compares the entire cell text, not words inside it: "Motor"
					// matches a cell reading "Motor" but not one reading "Motor1 AND Motor".
					if (string.Compare(cell.Text, _search, _matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0)
					{
						TextSegment match = new TextSegment(cell.Text, 0, cell.Text.Length);
						if (!_findOnly)
							cell.Text = _replace;
						return new[] { match };
					}
				}
				else
				{
					string replaceText = string.Empty;
					var ret = DoFindReplace(cell.Text, out replaceText);
					if (ret != null && !_findOnly)
					{
						cell.Text = replaceText;
					}

					return ret;
				}
				return null;
			}
			
			private IEnumerable<TextSegment> DoFindReplace(string originalText, out string replaceText)
			{
				replaceText = null;
				
				if (string.IsNullOrEmpty(originalText))
					return null;

				List<TextSegment> matches = new List<TextSegment>();

				int pos = 0;
				// - Searches for every occurrence embedded in a single text segment
				// - 'replaceText' is only returned when a replacement is made, if find only it returns null
				while (pos < originalText.Length && (pos = originalText.IndexOf(_search, pos, !_matchCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)) >= 0)
				{
					// Add this to the match list
					matches.Add(new TextSegment(originalText, pos, _search.Length));
					pos+=_search.Length;
				}
				// replaceText stays null on find-only or when nothing matched, so callers must
				// check the returned segments before writing replaceText back into a cell.
				if (!_findOnly && matches.Any())
				{					
					// Update the text!
					var sb = new StringBuilder();
					// The rebuild copies the text between consecutive matches and puts _replace in
					// place of each match; for "a.b.a" with search "a" and replace "x" this gives
					// "x.b.x". It relies on the matches being in ascending, non-overlapping order.
					pos = 0;
					foreach (var match in matches)
					{
						if (pos < match.SegmentPos)
							sb.Append(originalText.Substring(pos, match.SegmentPos - pos));
						sb.Append(_replace);
						pos = match.SegmentPos + match.SegmentLength;
					}
					if (pos < originalText.Length)
						sb.Append(originalText.Substring(pos));
					replaceText = sb.ToString();
				}
				return matches.Any() ? matches : null;
			}

			public IEnumerable<TextSegment> VisitBlock(Block block)
			{
				if (string.IsNullOrEmpty(_search))
					return null;

				if (_matchWholeWord)
				{
					List<TextSegment> matches = new List<TextSegment>();
					// STCode, Type and Instance are checked independently, so one block can yield
					// up to three segments and have each of them replaced in the same pass.
					if (string.Compare(block.STCode, _search, _matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0)
					{
						matches.Add(new TextSegment(block.STCode, 0, block.STCode.Length));
						if (!_findOnly) block.STCode = _replace;
					}
					if (string.Compare(block.Type, _search, _matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0)
					{
						matches.Add(new TextSegment(block.Type, 0, block.Type.Length));
						if (!_findOnly) block.Type = _replace;
					}
					if (string.Compare(block.Instance, _search, _matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0)
					{
						matches.Add(new TextSegment(block.Instance, 0, block.Instance.Length));
						if (!_findOnly) block.Instance = _replace;
					}
					return matches.Any() ? matches : null;
				}
				else
				{
					List<TextSegment> matches = new List<TextSegment>();
					string textSearchResult = string.Empty;
					var ret = DoFindReplace(block.STCode, out textSearchResult);
					if (ret != null)
                    {
						if (!_findOnly) block.STCode = textSearchResult;
						matches.AddRange(ret);
					}
					ret = DoFindReplace(block.Type, out textSearchResult);
					if (ret != null)
					{
						if (!_findOnly) block.Type = textSearchResult;
						matches.AddRange(ret);
					}
					ret = DoFindReplace(block.Instance, out textSearchResult);
					if (ret != null)
					{
						if (!_findOnly) block.Instance = textSearchResult;
						matches.AddRange(ret);
					}
					return matches.Any() ? matches : null;
				}
			}

			public IEnumerable<TextSegment> VisitBranch(Branch branch)
			{
				return null;
			}

			public IEnumerable<TextSegment> VisitCoil(Coil coil)
			{
				return GenericSearch(coil);
			}

			public IEnumerable<TextSegment> VisitComment(Comment comment)
			{
				return GenericSearch(comment);
			}

			public IEnumerable<TextSegment> VisitContact(Contact contact)
			{
				return GenericSearch(contact);
			}

			public IEnumerable<TextSegment> VisitData(Data data)
			{
				return GenericSearch(data);
			}

			public IEnumerable<TextSegment> VisitJump(Jump jump)
			{
				return GenericSearch(jump);
			}

			public IEnumerable<TextSegment> VisitLine(Line line)
			{
				return null;
			}

			/// <summary>
			/// Unused.  Instead iterate over the cells and inspect each.
			/// </summary>
			/// <param name="network"></param>
			/// <returns></returns>
			public IEnumerable<TextSegment> VisitNetwork(Network network)
			{
				List<TextSegment> results = new List<TextSegment>();
				foreach (var cell in network.Cells)
				{
					var cellResults = cell.AcceptVisitor(this);
					if (cellResults != null)
						results.AddRange(cellResults);
				}

				return results.Any() ? results : null;
			}

			public IEnumerable<TextSegment> VisitRail(Rail rail)
			{
				return null;
			}
		}
	}
}
