using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;
using Jalvador.PlugIns.IEC61131_3.Views.ProgramEditors;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.ToolBox;
using Windows.Native;
using static Jalvador.SharedLibrary.TextEditing.Snippets;
using Bookmark = Jalvador.PlugIns.IEC61131_3.Models.Bookmark;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Base of the views that host an editor window of the IEC engine (the W5Edit editors of FBD,
    /// LD, free ladder, SFC, ST, variables and spy lists). The view is not an element itself:
    /// Create gives the element that hosts the engine's window, of the class GetClassName names;
    /// everything the view does goes through text commands to that window (ExecuteCommand) and its
    /// messages come back through WndProc. Until the window exists (or where the engine is
    /// missing) the commands answer 0 and the view keeps the program text itself, so loading and
    /// saving still carry the model's text.
    /// </summary>
    public abstract class K5ItemViewBase : IItemView, IItemViewBase, IItemViewInternal, IDisposable, INotifyPropertyChanged, IXmlSerializable, IHelp
    {
        #region Fields

        private static int s_nextControlID = 0x4000;

        private IECObject _model;
        private IDocumentContainer _container;
        private FrameworkElement _owner;
        private K5WindowHost _host;
        private string _text = string.Empty;
        private bool _isModified;
        private bool _isReadOnly;
        private bool _isDebugMode;
        private bool _isGridVisible = true;
        private bool _valueInText;
        private int _zoomRatio = 100;
        private int _cellWidth;
        private int _cellHeight;
        private string _status = string.Empty;
        private bool _isDisposed;
        private IECToolboxContent _toolboxContent;
        private InstanceInfo _instanceData = InstanceInfo.EmptyInstanceData;
        private readonly Stack<CodeElement> _caretStack = new Stack<CodeElement>();
        private readonly LoadSaveSFCChildDelegate _sfcLoad;
        private readonly LoadSaveSFCChildDelegate _sfcSave;
        private readonly IFindReplaceScopeEntryCollection<FindReplaceScope> _supportedScopes = EditorFindReplaceScopeEntryCollection.AllScopes;
        private readonly IFindReplaceScopeEntryCollection<FindReplaceContentScope> _supportedContentScopes = FindReplaceContentScopeEntryCollection.AllScopesCode;

        protected List<object> _editCommands = new List<object>();
        protected List<object> _snippetCommands = new List<object>();
        protected List<object> _toolCommands = new List<object>();
        protected List<object> _debugCommands = new List<object>();
        protected List<object> _controlCommands = new List<object>();
        protected List<CommandBinding> _commandBindings = new List<CommandBinding>();
        protected CommandBinder _commandBinder;

        /// <summary>
        /// True while the view is in edit mode (not in the runtime monitoring mode).
        /// </summary>
        protected bool _editorMode = true;

        /// <summary>
        /// The view edits a step or transition of an SFC program (the SFC editor gives it).
        /// </summary>
        protected readonly bool _isSFCChildEditor;
        protected readonly IECObjectPOU_SFC.Level2Item _sfcChildType;
        protected readonly int _sfcChildID;
        protected readonly K5EditSFC _sfcParent;

        /// <summary>
        /// Language code of the body of an SFC step or transition (1 ST, 2 LD, 3 FBD, 4 free
        /// ladder); 0 for a program's own editor.
        /// </summary>
        protected readonly int _sfcChildLanguage;

        #endregion

        #region Constructors

        protected K5ItemViewBase(IECObject model)
            : this(model, EditorFindReplaceScopeEntryCollection.AllScopes, FindReplaceContentScopeEntryCollection.AllScopesCode)
        {
        }

        protected K5ItemViewBase(IECObject model, IFindReplaceScopeEntryCollection<FindReplaceScope> scopes, IFindReplaceScopeEntryCollection<FindReplaceContentScope> contentScopes)
        {
            _supportedScopes = scopes;
            _supportedContentScopes = contentScopes;
            _commandBinder = new CommandBinder(this);
            ID = new IntPtr(++s_nextControlID);
            if (model != null)
                SetProject(model.Container);
            Model = model;
        }

        /// <summary>
        /// The editor of a step or transition of an SFC program: its text is loaded and saved by
        /// the SFC editor's delegates.
        /// </summary>
        protected K5ItemViewBase(IECObjectPOU_SFC program, LoadSaveSFCChildDelegate sfcLoad, LoadSaveSFCChildDelegate sfcSave, K5EditSFC sfcParent,
                                 IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID, int language)
            : this(program)
        {
            _sfcLoad = sfcLoad;
            _sfcSave = sfcSave;
            _sfcParent = sfcParent;
            _sfcChildType = sfcChildType;
            _sfcChildID = sfcChildID;
            _sfcChildLanguage = language;
            _isSFCChildEditor = true;
        }

        #endregion

        #region The engine's window

        /// <summary>
        /// The engine's editor window; zero until it is created.
        /// </summary>
        public IntPtr Hwnd { get; private set; }

        /// <summary>
        /// The control ID of the window (its WM_COMMAND notifications carry it).
        /// </summary>
        public IntPtr ID { get; private set; }

        /// <summary>
        /// The window class the engine's DLL registers for this editor.
        /// </summary>
        protected abstract string GetClassName();

        protected virtual string GetWindowName()
        {
            return Model != null ? Model.DisplayName : string.Empty;
        }

        public abstract int ExecuteCommand(int argc, string[] argv);

        /// <summary>
        /// A command given by its name and arguments in line: ExecuteCommand(4, "InsertText",
        /// "0", "0", text) sends { "InsertText", "0", "0", text }.
        /// </summary>
        public int ExecuteCommand(int argc, string command, params string[] args)
        {
            string[] argv = new string[1 + (args?.Length ?? 0)];
            argv[0] = command;
            if (args != null)
                Array.Copy(args, 0, argv, 1, args.Length);
            return ExecuteCommand(argc, argv);
        }

        public abstract int ExecuteCommandPtr(int argc, IntPtr[] argv);

        /// <summary>
        /// Messages of the engine's window (its notifications to the parent).
        /// </summary>
        public virtual void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            const uint WM_COMMAND = 0x0111;
            const int EN_CHANGE = 0x0300;
            if (msg == WM_COMMAND && ((uint)(int)wParam >> 16) == EN_CHANGE && ((uint)(int)wParam & 0xFFFF) == (uint)ID.ToInt32())
                IsModified = true;
        }

        /// <summary>
        /// The window exists: the commands are set up and the text is given to it.
        /// </summary>
        protected virtual void OnControlCreated()
        {
            SetWindowText(_text);
            SetReadOnly(_isReadOnly, true);
        }

        protected virtual void InitCommands()
        {
            InitCommandBindings();
            InitCommonEditCommands();
            InitCommonDebugCommands();
        }

        /// <summary>
        /// Repaints the engine's window.
        /// </summary>
        protected void RedrawControl()
        {
            const uint WM_PAINT = 0x000F;
            if (Hwnd != IntPtr.Zero)
                User32.SendMessage(Hwnd, WM_PAINT, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Sets the read-only state of the engine's window; with force it is sent even when it
        /// did not change.
        /// </summary>
        public void SetReadOnly(bool readOnly, bool force)
        {
            if (_isReadOnly == readOnly && !force)
                return;
            _isReadOnly = readOnly;
            ExecuteCommand(2, new[] { "SetReadOnly", readOnly ? "1" : "0" });
            NotifyPropertyChanged("IsReadOnly");
        }

        /// <summary>
        /// Edit mode (true) or runtime monitoring mode (false).
        /// </summary>
        public bool IsEditMode
        {
            get { return _editorMode; }
            set
            {
                if (_editorMode != value)
                {
                    _editorMode = value;
                    NotifyPropertyChanged("IsEditMode");
                    UpdateControlState(true);
                }
            }
        }

        private void SetWindowText(string text)
        {
            const uint WM_SETTEXT = 0x000C;
            if (Hwnd == IntPtr.Zero)
                return;
            IntPtr buffer = Marshal.StringToHGlobalUni(text ?? string.Empty);
            try
            {
                User32.SendMessage(Hwnd, WM_SETTEXT, IntPtr.Zero, buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private string GetWindowText()
        {
            const uint WM_GETTEXTLENGTH = 0x000E;
            const uint WM_GETTEXT = 0x000D;
            if (Hwnd == IntPtr.Zero)
                return null;
            int length = User32.SendMessage(Hwnd, WM_GETTEXTLENGTH, IntPtr.Zero, IntPtr.Zero).ToInt32();
            IntPtr buffer = Marshal.AllocHGlobal((length + 1) * 2);
            try
            {
                User32.SendMessage(Hwnd, WM_GETTEXT, new IntPtr(length + 1), buffer);
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Hosts the engine's window in the WPF tree and hands its messages to the view.
        /// </summary>
        private class K5WindowHost : HwndHost
        {
            private const uint WS_CHILD = 0x40000000;
            private const uint WS_VISIBLE = 0x10000000;
            private const uint WS_CLIPCHILDREN = 0x02000000;
            private readonly K5ItemViewBase _view;

            public K5WindowHost(K5ItemViewBase view)
            {
                _view = view;
            }

            protected override HandleRef BuildWindowCore(HandleRef hwndParent)
            {
                IntPtr hwnd = IntPtr.Zero;
                try
                {
                    hwnd = User32.CreateWindowEx(0, _view.GetClassName(), _view.GetWindowName(), WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN,
                                                 0, 0, 100, 100, hwndParent.Handle, _view.ID, IntPtr.Zero, IntPtr.Zero);
                }
                catch (Exception)
                {
                    // The engine's DLL or the window class is missing: nothing is hosted.
                }
                _view.Hwnd = hwnd;
                if (hwnd != IntPtr.Zero)
                    _view.OnControlCreated();
                return new HandleRef(this, hwnd);
            }

            protected override void DestroyWindowCore(HandleRef hwnd)
            {
                if (hwnd.Handle != IntPtr.Zero)
                {
                    _view._text = _view.GetWindowText() ?? _view._text;
                    User32.DestroyWindow(hwnd.Handle);
                }
                _view.Hwnd = IntPtr.Zero;
            }

            protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                _view.WndProc((uint)msg, wParam, lParam);
                return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
            }
        }

        #endregion

        #region Model

        public IECObject Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    _model?.DetachView(this);
                    _model = value;
                    _model?.AttachView(this);
                    NotifyPropertyChanged("Model");
                }
            }
        }

        public virtual uint ItemID
        {
            get { return _model != null ? _model.ItemID : 0; }
            set
            {
                if (_model == null || _model.ItemID != value)
                    Model = _model?.Container?.FindProgram(value) ?? _model;
            }
        }

        public IDocumentContainer Container
        {
            get { return _container; }
            set { _container = value; NotifyPropertyChanged("Container"); }
        }

        public FrameworkElement Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public abstract CodeElement.Target Target { get; }

        public virtual void SetProject(IECContainer project)
        {
        }

        public virtual bool IsDefaultEditorFor(IECObject model)
        {
            return model != null && model == Model;
        }

        public virtual bool MatchSFCChildContext(SFCChildContext context)
        {
            return _isSFCChildEditor && context != null && context.ItemID == _sfcChildID && context.Parent == _sfcParent;
        }

        public virtual bool MatchCodeElement(CodeElement element)
        {
            if (element == null || Model == null)
                return false;
            if (_isSFCChildEditor)
                return element.IsSFCChild && element.SFCChildID == _sfcChildID && string.Compare(element.ProgramName, Model.ItemName, true) == 0;
            return !element.IsSFCChild && string.Compare(element.ProgramName, Model.ItemName, true) == 0;
        }

        #endregion

        #region Creation, contents

        public UIElement Create(FrameworkElement owner)
        {
            _owner = owner;
            if (_host == null)
            {
                _host = new K5WindowHost(this);
                InitCommands();
                foreach (CommandBinding binding in _commandBindings)
                {
                    if (owner != null && !owner.CommandBindings.Contains(binding))
                        owner.CommandBindings.Add(binding);
                }
            }
            return _host;
        }

        UIElement IItemViewInternal.Create(FrameworkElement owner)
        {
            return Create(owner);
        }

        void IItemViewInternal.LoadContents(bool force, bool isHidden)
        {
            LoadContents(force);
        }

        /// <summary>
        /// Reads the model's text into the view (an SFC step or transition through the SFC
        /// editor).
        /// </summary>
        public virtual void LoadContents(bool force = false)
        {
            if (IsModified && !force)
                return;
            if (_isSFCChildEditor && _sfcLoad != null)
                _sfcLoad(this);
            else
                LoadDefault(Model);
            IsModified = false;
        }

        /// <summary>
        /// Gives the view the text of a program, of a group of variables or of a spy list.
        /// </summary>
        protected virtual void LoadDefault(IECObject item)
        {
            if (item is IECObjectPOU)
                Text = (item as IECObjectPOU).Text;
            else if (item is IECObjectGroup)
                Text = (item as IECObjectGroup).Text;
            else if (item is IECObjectSpyList)
                Text = File.Exists((item as IECObjectSpyList).FileName) ? File.ReadAllText((item as IECObjectSpyList).FileName) : string.Empty;
        }

        public event CancelEventHandler SavingContents;

        /// <summary>
        /// Tells the listeners the view is about to be saved; false when one of them cancelled.
        /// </summary>
        protected bool RaiseSavingContents(CancelEventArgs args)
        {
            CancelEventArgs e = args ?? new CancelEventArgs();
            SavingContents?.Invoke(this, e);
            return !e.Cancel;
        }

        public virtual void SaveContents(CancelEventArgs args)
        {
            if (!IsModified || IsReadOnly)
                return;
            if (!RaiseSavingContents(args))
                return;
            OnSaveContents();
            Model?.Container?.SetDirty(string.Format("SaveContents({0})", Model.DisplayName));
        }

        /// <summary>
        /// Writes the view's text to its model (an SFC step or transition through the SFC editor).
        /// </summary>
        public virtual void OnSaveContents()
        {
            if (_isSFCChildEditor && _sfcSave != null)
                _sfcSave(this);
            else if (Model is IECObjectPOU)
                (Model as IECObjectPOU).Text = Text;
            else if (Model is IECObjectGroup)
                (Model as IECObjectGroup).UpdateVariables(Text, null);
            else if (Model is IECObjectSpyList)
                File.WriteAllText((Model as IECObjectSpyList).FileName, Text ?? string.Empty);
            IsModified = false;
        }

        public virtual string Text
        {
            get { return GetWindowText() ?? _text; }
            set
            {
                _text = value ?? string.Empty;
                SetWindowText(_text);
                NotifyPropertyChanged("Text");
            }
        }

        public virtual void ClearContents()
        {
            Text = string.Empty;
        }

        public virtual void Close()
        {
            if (Container != null)
                Container.Close();
            else
                Dispose();
        }

        public virtual bool CanClose
        {
            get { return true; }
        }

        #endregion

        #region State

        public virtual bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged("IsModified");
                }
            }
        }

        public virtual bool IsReadOnly
        {
            get { return _isReadOnly || (Model != null && (Model.IsLocked || Model.IsProtected)); }
        }

        public virtual bool IsDebugMode
        {
            get { return _isDebugMode; }
            set
            {
                if (_isDebugMode != value)
                {
                    _isDebugMode = value;
                    NotifyPropertyChanged("IsDebugMode");
                }
            }
        }

        public bool IsVisible
        {
            get { return _host != null && _host.IsVisible; }
        }

        public virtual string Status
        {
            get { return _status; }
            protected set
            {
                if (_status != value)
                {
                    _status = value ?? string.Empty;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        public virtual void UpdateControlState(bool force)
        {
            IECContainer container = Model?.Container;
            if (container is ContainerTask)
                UpdateControlStateForTask(container as ContainerTask, force);
            else if (container is ContainerLibrary)
                UpdateControlStateForLibrary(container as ContainerLibrary, force);
        }

        public virtual void UpdateControlStateForLibrary(ContainerLibrary lib, bool force)
        {
            SetReadOnly(lib == null || !lib.IsEditable || Model.IsLocked, force);
            IsDebugMode = false;
        }

        public virtual void UpdateControlStateForTask(ContainerTask task, bool force)
        {
            bool running = task != null && task.IsRunning;
            IsDebugMode = running;
            SetReadOnly(task == null || !task.IsEditable || Model.IsLocked || (running && !_editorMode), force);
        }

        public virtual void ApplyEditorSettings()
        {
            RedrawControl();
        }

        public virtual void ApplyStoredSettings()
        {
            ApplyEditorSettings();
        }

        public virtual void ForceEditMode(bool editorMode, bool deferredUpdate)
        {
            _editorMode = editorMode;
            if (!deferredUpdate)
                UpdateControlState(true);
        }

        public InstanceInfo InstanceData
        {
            get { return _instanceData; }
            set { _instanceData = value ?? InstanceInfo.EmptyInstanceData; NotifyPropertyChanged("InstanceData"); }
        }

        public virtual bool IsGridVisible
        {
            get { return _isGridVisible; }
            set
            {
                if (_isGridVisible != value)
                {
                    _isGridVisible = value;
                    ExecuteCommand(2, new[] { "ShowGrid", value ? "1" : "0" });
                    NotifyPropertyChanged("IsGridVisible");
                }
            }
        }

        public virtual bool StartingCommandExecution(DebugProgramCommandID command)
        {
            SaveContents(null);
            return true;
        }

        #endregion

        #region Commands

        public IEnumerable<object> EditCommands { get { return _editCommands; } }
        public IEnumerable<object> SnippetCommands { get { return _snippetCommands; } }
        public IEnumerable<object> ToolCommands { get { return _toolCommands; } }
        public IEnumerable<object> DebugCommands { get { return _debugCommands; } }
        public IEnumerable<object> ControlCommands { get { return _controlCommands; } }
        public IEnumerable<CommandBinding> CommandBindings { get { return _commandBindings; } }

        protected virtual void InitCommandBindings()
        {
            InitCommonEditCommandBindings();
            InitCommonDebugCommandBindings();
        }

        protected virtual void InitCommonEditCommandBindings()
        {
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Print, _commandBinder.CB_Edit_Print));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Cut, _commandBinder.CB_Edit_Cut, _commandBinder.CB_Edit_CanCut));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Copy, _commandBinder.CB_Edit_Copy, _commandBinder.CB_Edit_CanCopy));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Paste, _commandBinder.CB_Edit_Paste, _commandBinder.CB_Edit_CanPaste));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Undo, _commandBinder.CB_Edit_Undo, _commandBinder.CB_Edit_CanUndo));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Redo, _commandBinder.CB_Edit_Redo, _commandBinder.CB_Edit_CanRedo));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, _commandBinder.CB_Edit_SelectAll, _commandBinder.CB_Edit_CanSelectAll));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Delete, _commandBinder.CB_Edit_Delete, _commandBinder.CB_Edit_CanDelete));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ToggleBookmark, _commandBinder.CB_Edit_ToggleBookmark));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_GotoBookmarkForward, _commandBinder.CB_Edit_NextBookmark));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_GotoBookmarkBackward, _commandBinder.CB_Edit_PrevBookmark));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ClearBookmarks, _commandBinder.CB_Edit_ClearBookmarks));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_Save, _commandBinder.CB_Edit_Save, _commandBinder.CB_Edit_CanSave));
        }

        protected virtual void InitCommonDebugCommandBindings()
        {
            if (Model == null || !(Model.Container is ContainerTask))
                return;
            if (!_isSFCChildEditor)
                _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ToggleBreakPoint, _commandBinder.CB_Debug_ToggleBreakpoint));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_WatchVariable, _commandBinder.CB_Debug_AddWatch));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ClearBreakPoints, _commandBinder.CB_Debug_ClearBreakpoints));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramPause, _commandBinder.CB_Debug_ProgramPause, _commandBinder.CB_Debug_CanProgramPause));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramRun, _commandBinder.CB_Debug_ProgramRun, _commandBinder.CB_Debug_CanProgramRun));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramStop, _commandBinder.CB_Debug_ProgramStop, _commandBinder.CB_Debug_CanProgramStop));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramStep, _commandBinder.CB_Debug_ProgramStep, _commandBinder.CB_Debug_CanProgramStep));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramStepIn, _commandBinder.CB_Debug_ProgramStepIn, _commandBinder.CB_Debug_CanProgramStepIn));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramStepOut, _commandBinder.CB_Debug_ProgramStepOut, _commandBinder.CB_Debug_CanProgramStepOut));
            _commandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramCompile, _commandBinder.CB_Debug_ProgramCompile, _commandBinder.CB_Debug_CanCompile));
        }

        /// <summary>
        /// The edit commands every engine editor has; null entries separate groups.
        /// </summary>
        protected void InitCommonEditCommands()
        {
            _editCommands.Clear();
            _editCommands.Add(new ControlCommand_Edit_Save(this));
            _editCommands.Add(new ControlCommand_Edit_Print(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_Cut(this));
            _editCommands.Add(new ControlCommand_Edit_Copy(this));
            _editCommands.Add(new ControlCommand_Edit_Paste(this));
            _editCommands.Add(new ControlCommand_Edit_Delete(this));
            _editCommands.Add(new ControlCommand_Edit_Undo(this));
            _editCommands.Add(new ControlCommand_Edit_Redo(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Find(this, false));
            _editCommands.Add(new ControlCommand_Find(this, true));
            _editCommands.Add(new ControlCommand_Replace(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_ToggleBookmark(this));
            _editCommands.Add(new ControlCommand_Edit_PrevBookmark(this));
            _editCommands.Add(new ControlCommand_Edit_NextBookmark(this));
            _editCommands.Add(new ControlCommand_Edit_ClearBookmarks(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_SelectAll(this));
        }

        /// <summary>
        /// The debug commands of a task's editor (a library's editors have none); null entries
        /// separate groups. An SFC step or transition gets the breakpoint command for steps only.
        /// </summary>
        protected void InitCommonDebugCommands()
        {
            _debugCommands.Clear();
            if (Model == null || Model.Container.IsLibrary)
                return;
            _debugCommands.Add(new ControlCommand_Debug_Start(this));
            _debugCommands.Add(new ControlCommand_Debug_Step(this));
            _debugCommands.Add(new ControlCommand_Debug_StepIn(this));
            _debugCommands.Add(new ControlCommand_Debug_StepOut(this));
            _debugCommands.Add(new ControlCommand_Debug_StepCycle(this));
            _debugCommands.Add(new ControlCommand_Debug_Pause(this));
            _debugCommands.Add(new ControlCommand_Debug_Stop(this));
            _debugCommands.Add(new ControlCommand_Debug_ShowNextStatement(this));
            if (!_isSFCChildEditor || _sfcChildType != IECObjectPOU_SFC.Level2Item.L2I_TRAN_CODE)
                _debugCommands.Add(new ControlCommand_Debug_Bkp(this));
            _debugCommands.Add(null);
            _debugCommands.Add(new ControlCommand_Debug_OnlineChange(this));
        }

        public virtual ControlCommandContainer BuildContextMenuItems()
        {
            if (IsDebugMode && !_editorMode)
                return ContextMenuBuilder.BuildContextMenuItems(this, DebugCommands);
            return ContextMenuBuilder.BuildContextMenuItems(this, ControlCommands, ToolCommands, EditCommands);
        }

        /// <summary>
        /// The toolbox content the engine editors share; activated for this view on each use.
        /// </summary>
        protected IECToolboxContent DefaultToolBoxContent
        {
            get
            {
                if (_toolboxContent == null)
                    _toolboxContent = new IECToolboxContent();
                _toolboxContent.Activate(this);
                return _toolboxContent;
            }
        }

        public virtual ToolBoxCategory CreateControlToolBoxCategory()
        {
            return null;
        }

        #endregion

        #region Editing (the engine's commands)

        private bool Query(string command)
        {
            return ExecuteCommand(1, new[] { command }) != 0;
        }

        private void Do(string command)
        {
            if (ExecuteCommand(1, new[] { command }) != 0)
                IsModified = IsModified || !IsReadOnly;
        }

        public virtual bool CanPrint { get { return Hwnd != IntPtr.Zero; } }
        public virtual void Print() { ExecuteCommand(1, new[] { "Print" }); }
        public virtual bool CanCut { get { return !IsReadOnly && HasSelection; } }
        public virtual void Cut() { Do("Cut"); }
        public virtual bool CanCopy { get { return HasSelection; } }
        public virtual void Copy() { ExecuteCommand(1, new[] { "Copy" }); }
        public virtual bool CanPaste { get { return !IsReadOnly && Query("CanPaste"); } }
        public virtual void Paste() { Do("Paste"); }
        public virtual bool CanUndo { get { return !IsReadOnly && Query("CanUndo"); } }
        public virtual void Undo() { Do("Undo"); }
        public virtual bool CanRedo { get { return !IsReadOnly && Query("CanRedo"); } }
        public virtual void Redo() { Do("Redo"); }
        public virtual bool CanSelectAll { get { return Hwnd != IntPtr.Zero; } }
        public virtual void SelectAll() { ExecuteCommand(1, new[] { "SelectAll" }); }
        public virtual void SelectNone() { ExecuteCommand(1, new[] { "DeselectAll" }); }
        public virtual bool HasSelection { get { return Query("HasSelection"); } }
        public virtual void Delete() { Do("Delete"); }
        public virtual string SelectedText { get { return GetSelectedSymbol(); } }

        /// <summary>
        /// The name of the selected symbol (empty when none).
        /// </summary>
        public string GetSelectedSymbol()
        {
            IntPtr buffer = Marshal.AllocHGlobal(512);
            try
            {
                Marshal.WriteInt16(buffer, 0);
                IntPtr[] args = { Marshal.StringToHGlobalUni("GetSymbolName"), buffer, new IntPtr(255) };
                try
                {
                    ExecuteCommandPtr(args.Length, args);
                }
                finally
                {
                    Marshal.FreeHGlobal(args[0]);
                }
                return Marshal.PtrToStringUni(buffer) ?? string.Empty;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public virtual void InsertText(int x, int y, string text)
        {
            ExecuteCommand(4, new[] { "InsertText", x.ToString(), y.ToString(), text ?? string.Empty });
            IsModified = true;
        }

        public virtual void InsertText(string text)
        {
            ExecuteCommand(2, new[] { "InsertText", text ?? string.Empty });
            IsModified = true;
        }

        public virtual void InsertSnippet(int x, int y, SnippetSource snippet)
        {
            InsertText(x, y, snippet?.ToString() ?? string.Empty);
        }

        public virtual bool CanFindAllReferences { get { return !string.IsNullOrEmpty(GetSelectedSymbol()); } }

        public virtual void FindAllReferences()
        {
            string symbol = GetSelectedSymbol();
            if (!string.IsNullOrEmpty(symbol))
                MPSingletons.MainWindow.RunTryCatchBlock(() => this.FindAllSymbolReferences(symbol));
        }

        public virtual bool CanZoom { get { return Hwnd != IntPtr.Zero; } }

        public virtual int ZoomRatio
        {
            get { return _zoomRatio; }
            set
            {
                if (_zoomRatio != value)
                {
                    _zoomRatio = Math.Max(10, Math.Min(400, value));
                    ExecuteCommand(2, new[] { "SetZoom", _zoomRatio.ToString() });
                    NotifyPropertyChanged("ZoomRatio");
                }
            }
        }

        public virtual void ZoomIn() { ZoomRatio = ZoomRatio + 10; }
        public virtual void ZoomOut() { ZoomRatio = ZoomRatio - 10; }

        public virtual int CellWidth
        {
            get { return _cellWidth; }
            set { _cellWidth = value; NotifyPropertyChanged("CellWidth"); }
        }

        public virtual int CellHeight
        {
            get { return _cellHeight; }
            set { _cellHeight = value; NotifyPropertyChanged("CellHeight"); }
        }

        public virtual void EnableSyntax(bool enable) { ExecuteCommand(2, new[] { "EnableSyntax", enable ? "1" : "0" }); }

        public virtual bool CodeCollapsingSupported { get { return false; } }
        public virtual void CollapseAllSections() { }
        public virtual void ExpandAllSections() { }
        public virtual bool CanCommentSelection(bool comment) { return false; }
        public virtual void CommentSelection(bool comment) { }
        public virtual bool CanIndent() { return false; }
        public virtual void Indent() { }

        public virtual bool CanInsert { get { return !IsReadOnly; } }
        public virtual void Insert() { Do("Insert"); }

        public virtual bool CanSelectReplaceSymbol { get { return !IsReadOnly && Hwnd != IntPtr.Zero; } }
        public virtual void SelectReplaceSymbol(string text) { DisplayIntellisense(text, IntellisenseComponents.AllSymbols, string.Empty, Localizable.Cmd_SelectVar); }
        public virtual void InsertSymbol(string symbol) { InsertText(symbol); }

        public virtual void DefineInsertSymbol(string type, string name, bool generateCall)
        {
            InsertSymbol(name);
        }

        public virtual void DefineInsertSymbol()
        {
            DefineInsertSymbol(string.Empty, GetSelectedSymbol(), false);
        }

        public virtual bool CanChangeBlock { get { return !IsReadOnly && Hwnd != IntPtr.Zero; } }
        public virtual void ChangeBlock() { DisplayIntellisense(GetSelectedSymbol(), IntellisenseComponents.FunctionBlocks, string.Empty, Localizable.Cmd_SelectFunctionBlock); }
        public virtual void ChangeCurrentBlock(FunctionBlockInfo bi) { if (bi != null) ExecuteCommand(2, new[] { "SetCurBlock", bi.DisplayName }); }
        public virtual void SetDefaultBlock() { }

        public virtual bool CanSwapItemStyle() { return !IsReadOnly && HasSelection; }
        public virtual void SwapItemStyle() { Do("SwapStyle"); }

        public virtual void GoToCurrentSymbolDefinition()
        {
            string symbol = GetSelectedSymbol();
            if (string.IsNullOrEmpty(symbol) || Model?.Container == null)
                return;
            IECObjectVariable variable = Model.Container.FindVariableByPath(symbol, string.Empty);
            if (variable != null)
                ServiceManager.GetService<IECNavigator>()?.NavigateTo(variable);
            else if (Model.Container.FindProgram(symbol) != null)
                ServiceManager.GetService<IECNavigator>()?.NavigateTo(Model.Container.FindProgram(symbol));
        }

        public virtual bool CanRenameSymbol() { return !IsReadOnly && !string.IsNullOrEmpty(GetSelectedSymbol()); }

        public virtual void RenameSymbol(FrameworkElement sender)
        {
            string symbol = GetSelectedSymbol();
            IECObjectVariable variable = string.IsNullOrEmpty(symbol) ? null : Model?.Container?.FindVariableByPath(symbol, string.Empty);
            variable?.Rename(sender ?? Owner);
        }

        /// <summary>
        /// Shows the list of symbols to choose from and inserts the choice.
        /// </summary>
        protected void DisplayIntellisense(string selected, IntellisenseComponents mode, string preferredType, string title)
        {
            if (_isIntellisenseDisplayed || Model?.Container == null)
                return;
            _isIntellisenseDisplayed = true;
            IntellisenseEditorPopup popup = new IntellisenseEditorPopup(Model.Container.GetCachedBlocks(Model as IECObjectPOU), selected, this, mode,
                                                                        preferredType, OnIntellisenseClosed, title);
            PushCaret();
            POINT pt;
            GetSymbolPos(out pt);
            popup.PlacementTarget = Owner;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Absolute;
            popup.HorizontalOffset = pt.X;
            popup.VerticalOffset = pt.Y;
            popup.IsOpen = true;
        }

        private bool _isIntellisenseDisplayed;

        private bool OnIntellisenseClosed(bool editsApplied)
        {
            PopCaret(!editsApplied);
            Focus();
            _isIntellisenseDisplayed = false;
            return true;
        }

        #endregion

        #region Caret, bookmarks, breakpoints

        public virtual bool HasCaretInfo { get { return Hwnd != IntPtr.Zero; } }
        public virtual uint CaretLine { get { uint x = 0, y = 0; GetSelectionStart(ref x, ref y); return y; } }
        public virtual string CaretLineText { get { return Localizable.StrLn; } }
        public virtual uint CaretColumn { get { uint x = 0, y = 0; GetSelectionStart(ref x, ref y); return x; } }
        public virtual string CaretColumnText { get { return Localizable.StrChr; } }

        public virtual void GetSelectionStart(ref uint x, ref uint y)
        {
            x = (uint)ExecuteCommand(1, new[] { "GetCaretX" });
            y = (uint)ExecuteCommand(1, new[] { "GetCaretY" });
        }

        public virtual void GetSymbolPos(out POINT ptInScreen)
        {
            ptInScreen = new POINT();
            uint x = 0, y = 0;
            GetSelectionStart(ref x, ref y);
            ptInScreen.X = (int)x;
            ptInScreen.Y = (int)y;
            if (Hwnd != IntPtr.Zero)
                User32.ClientToScreen(Hwnd, ref ptInScreen);
        }

        /// <summary>
        /// The caret position as a code element of this view's program.
        /// </summary>
        public virtual void GetCaret(CodeElement caretInfo)
        {
            PopulateCodeElement(caretInfo);
            uint x = 0, y = 0;
            GetSelectionStart(ref x, ref y);
            caretInfo.SetLine((int)y, caretInfo.CodeLineBase);
            caretInfo.Col = (int)x;
        }

        public virtual void SetCaret(CodeElement caretInfo)
        {
            if (caretInfo != null)
                ExecuteCommand(3, new[] { "SetCaret", caretInfo.Col.ToString(), caretInfo.Line.ToString() });
        }

        /// <summary>
        /// Fills in what locates a code element in this view: its project, program and, for an
        /// SFC step or transition, the child.
        /// </summary>
        public virtual void PopulateCodeElement(CodeElement frr)
        {
            frr.ProjectName = Model?.Container?.DisplayName;
            frr.ProgramName = Model?.ItemName;
            frr.ElementTarget = Target;
            frr.IsSFCChild = _isSFCChildEditor;
            frr.SFCChildID = _sfcChildID;
        }

        public virtual void PushCaret()
        {
            CodeElement caret = new CodeElement(Model?.Container, 0);
            GetCaret(caret);
            _caretStack.Push(caret);
        }

        public virtual void PopCaret(bool restore)
        {
            if (_caretStack.Count == 0)
                return;
            CodeElement caret = _caretStack.Pop();
            if (restore)
                SetCaret(caret);
        }

        public virtual void PopCaret()
        {
            PopCaret(true);
        }

        protected virtual bool IsBookmark { get { return true; } }

        public virtual void ToggleBookmark()
        {
            if (Model?.Container == null || !IsBookmark)
                return;
            Bookmark bookmark = new Bookmark(Model.Container.Project, 0);
            GetCaret(bookmark);
            Bookmark existing = Model.Container.Bookmarks.FirstOrDefault(b => b.HasSameLocation(bookmark));
            if (existing != null)
                Model.Container.Bookmarks.Remove(existing);
            else
                Model.Container.Bookmarks.Add(bookmark);
            RestoreBookmarks();
        }

        private IEnumerable<Bookmark> MyBookmarks
        {
            get { return Model?.Container == null ? Enumerable.Empty<Bookmark>() : Model.Container.Bookmarks.Where(MatchCodeElement).OrderBy(b => b.Line).ThenBy(b => b.Col); }
        }

        public virtual void NavigateToNextBookmark()
        {
            uint line = CaretLine;
            Bookmark next = MyBookmarks.FirstOrDefault(b => b.Line > line) ?? MyBookmarks.FirstOrDefault();
            if (next != null)
                SetCaret(next);
        }

        public virtual void NavigateToPrevBookmark()
        {
            uint line = CaretLine;
            Bookmark previous = MyBookmarks.LastOrDefault(b => b.Line < line) ?? MyBookmarks.LastOrDefault();
            if (previous != null)
                SetCaret(previous);
        }

        public virtual void DeleteAllBookmarks()
        {
            if (Model?.Container == null)
                return;
            foreach (Bookmark bookmark in MyBookmarks.ToList())
                Model.Container.Bookmarks.Remove(bookmark);
            RestoreBookmarks();
        }

        public virtual void RestoreBookmarks()
        {
            ExecuteCommand(1, new[] { "ClearBookmarks" });
            foreach (Bookmark bookmark in MyBookmarks)
                ExecuteCommand(3, new[] { "SetBookmark", bookmark.Col.ToString(), bookmark.Line.ToString() });
        }

        public virtual void StoreBookmarks()
        {
        }

        public virtual void ToggleBreakpoint()
        {
            if (!(Model?.Container is ContainerTask))
                return;
            CodeElement caret = new CodeElement(Model.Container, 0);
            GetCaret(caret);
            ToggleBreakpointCore(caret);
            SyncBreakpoints();
        }

        protected virtual void ToggleBreakpointCore(CodeElement caretPos)
        {
            BreakpointManager manager = (Model?.Container as ContainerTask)?.BreakpointManager;
            if (manager == null)
                return;
            Breakpoint existing = manager.FindBreakpoint(caretPos);
            if (existing != null)
                manager.DeleteBreakpoint(existing);
            else
                manager.AddBreakpoint(caretPos, true);
        }

        protected virtual void SyncBreakpoints()
        {
        }

        public virtual void SetStepPos(string pos, string caller, string instance)
        {
            ExecuteCommand(2, new[] { "SetStepPos", pos ?? string.Empty });
        }

        public virtual void ResetStepPos()
        {
            ExecuteCommand(1, new[] { "ResetStepPos" });
        }

        public virtual void LocateError(string pos, bool selectWord = false)
        {
            ExecuteCommand(2, new[] { "LocateError", pos ?? string.Empty });
        }

        /// <summary>
        /// Adds the selected variable to a watch window (indexes 2 to 4 the numbered ones, any
        /// other the first).
        /// </summary>
        public virtual void AddWatchVariable(int watchIndex)
        {
            string controlID = watchIndex >= 2 && watchIndex <= 4 ? "tool_WatchVariablesControl_" + watchIndex : "tool_WatchVariablesControl";
            IMainWindow mainWindow = MPSingletons.MainWindow;
            IToolControl watchControl = mainWindow?.OpenToolWindow(controlID, true);
            if (!(watchControl?.Tool is IWatchTool))
                return;
            mainWindow.RunTryCatchBlock(() => (watchControl.Tool as IWatchTool).AddVariable(GetSelectedVariableFullName(true, "\\"), Model.Container.DisplayName));
        }

        /// <summary>
        /// "container\group\variable" of the selected symbol; the group is left out for the
        /// global, task and retain variables.
        /// </summary>
        private string GetSelectedVariableFullName(bool addContainerName, string pathSeparator)
        {
            string symbol = GetSelectedSymbol();
            IECObjectVariable variable = string.IsNullOrEmpty(symbol) ? null : Model?.Container?.FindVariableByPath(symbol, string.Empty);
            string groupName = variable == null || variable.Group == Model.Container.GlobalVariables || variable.Group == Model.Container.TaskVariables
                               || variable.Group == Model.Container.RetainVariables ? string.Empty : variable.Group.DisplayName;
            List<string> parts = new List<string>();
            if (addContainerName && Model?.Container != null)
                parts.Add(Model.Container.DisplayName);
            if (!string.IsNullOrEmpty(groupName))
                parts.Add(groupName);
            parts.Add(symbol);
            return string.Join(pathSeparator, parts);
        }

        public virtual void AddSpyListVariable(uint? spyListId)
        {
            string path = GetSelectedVariableFullName(false, "/");
            if (!string.IsNullOrWhiteSpace(path))
                this.AddVariableToSpyList(spyListId, path);
        }

        public virtual bool GetValueInText()
        {
            return _valueInText;
        }

        public virtual void SetValueInText(bool enable, bool rememberValue)
        {
            _valueInText = enable;
            ExecuteCommand(2, new[] { "ShowValues", enable ? "1" : "0" });
        }

        #endregion

        #region Find and replace

        public virtual List<IFindReplaceResult> FindAll(IFindReplaceTextParams frp, bool replaceAll)
        {
            List<IFindReplaceResult> results = new List<IFindReplaceResult>();
            string text = Text ?? string.Empty;
            if (frp == null || string.IsNullOrEmpty(frp.SearchString) || Model == null)
                return results;
            StringComparison comparison = frp.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                int at = lines[i].IndexOf(frp.SearchString, comparison);
                while (at >= 0)
                {
                    results.Add(Model.CreateFindReplaceResult(lines[i].TrimEnd('\r'), i, 0, at, frp.SearchString.Length, frp));
                    at = lines[i].IndexOf(frp.SearchString, at + frp.SearchString.Length, comparison);
                }
            }
            return results;
        }

        public virtual void ActivateSearch(IFindReplaceTextParams search) { }
        public virtual void DeactivateSearch() { }
        public virtual bool CanSearchBackwards { get { return false; } }
        public virtual bool CanReplace { get { return !IsReadOnly; } }
        public virtual string NewLineSeparator { get { return "\r\n"; } }
        public virtual IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes { get { return _supportedScopes; } }
        public virtual IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get { return _supportedContentScopes; } }
        public virtual void BeginNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter) { }
        public virtual void StopNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter) { }

        public virtual bool FindNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround = true)
        {
            result = FindAll(search, false).FirstOrDefault();
            return result != null;
        }

        /// <summary>
        /// Replaces the first match that find gives, in the text read from and written back to the
        /// engine's window; the view is then modified.
        /// </summary>
        public virtual bool ReplaceNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround = true)
        {
            result = null;
            if (!CanReplace || !FindNext(search, forward, out result, wrapAround))
                return false;
            Text = Replace(Text ?? string.Empty, search, 1);
            IsModified = true;
            return true;
        }

        /// <summary>
        /// Replaces every match that find gives, in the text read from and written back to the
        /// engine's window; the matches are added to results and the view is modified. The result is
        /// their number.
        /// </summary>
        public virtual int ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results)
        {
            if (!CanReplace)
                return 0;
            List<IFindReplaceResult> found = FindAll(search, true);
            if (found.Count == 0)
                return 0;
            Text = Replace(Text ?? string.Empty, search, found.Count);
            IsModified = true;
            results?.AddRange(found);
            return found.Count;
        }

        /// <summary>
        /// The text with its first count matches of the search replaced, matched as find does.
        /// </summary>
        private static string Replace(string text, IFindReplaceTextParams search, int count)
        {
            StringComparison comparison = search.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            string replaceWith = search.ReplaceString ?? string.Empty;
            int at = text.IndexOf(search.SearchString, comparison);
            for (int i = 0; i < count && at >= 0; i++)
            {
                text = text.Remove(at, search.SearchString.Length).Insert(at, replaceWith);
                at = text.IndexOf(search.SearchString, at + replaceWith.Length, comparison);
            }
            return text;
        }

        internal virtual int DoFindReplace(IFindReplaceTextParams search, bool forward, bool replace, bool replaceAll, bool wrapAround, bool selectionOnly, IntPtr result)
        {
            return 0;
        }

        public virtual void GoToBegginning()
        {
            SetCaret(new CodeElement(Model?.Container, 0));
        }

        #endregion

        #region Keyboard, focus

        public virtual void OnPreviewKeyDown(KeyEventArgs e)
        {
        }

        public virtual IInputElement GetDefaultFocusedElement()
        {
            return _host;
        }

        public void Focus()
        {
            _host?.Focus();
        }

        #endregion

        #region IHelp, IXmlSerializable

        public virtual string HelpKeyword
        {
            get { return "IEC"; }
        }

        public virtual XElement ToXml(string name)
        {
            return new XElement(name ?? "View",
                new XAttribute("ItemID", ItemID),
                new XAttribute("Zoom", ZoomRatio),
                new XAttribute("Grid", IsGridVisible));
        }

        public virtual void FromXml(XElement element)
        {
            if (element == null)
                return;
            ZoomRatio = (int?)element.Attribute("Zoom") ?? ZoomRatio;
            IsGridVisible = (bool?)element.Attribute("Grid") ?? IsGridVisible;
        }

        #endregion

        #region Notification, disposing

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Disposing;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            Disposing?.Invoke(this, EventArgs.Empty);
            OnDispose(true);
            _isDisposed = true;
        }

        protected virtual void OnDispose(bool isDisposing)
        {
            if (!isDisposing)
                return;
            _toolboxContent?.Deactivate(this);
            foreach (IDisposable command in _editCommands.Concat(_snippetCommands).Concat(_toolCommands).Concat(_debugCommands).Concat(_controlCommands).OfType<IDisposable>())
                command.Dispose();
            _editCommands.Clear();
            _snippetCommands.Clear();
            _toolCommands.Clear();
            _debugCommands.Clear();
            _controlCommands.Clear();
            _commandBindings.Clear();
            _host?.Dispose();
            _host = null;
            Model = null;
        }

        #endregion
    }
}
