/*
 * Hosts a native ladder-diagram editor window and drives it through command strings sent to
 * W5EditLD.dll. Nearly every query and action, such as cell size, command enablement and the
 * breakpoint list, goes through ExecuteCommand, which returns 0 when no window handle exists or
 * the native call throws. The Text property turns empty content into a minimal framed document in
 * both directions. Breakpoint code reconciles the native editor's list with the shared breakpoint
 * manager, and F9 toggling chooses between add, delete and re-enable for the caret line. The class
 * also registers editor commands, each mapped to a pair of native query and execute strings, and
 * supplies ladder snippets for the toolbox.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Themes;
using Jalvador.SharedLibrary;

using Jalvador.SharedLibrary.ToolBox;
#endregion

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Editor view for LD program bodies, used both standalone and as a child editor inside an SFC
    /// editor.
    /// </summary>
    public class K5EditLD : K5ItemViewBase, IToolBoxContentProvider
    {
        #region Constants
        /// <summary>
        /// Smallest valid editor content: an info header with BOF and EOF markers and nothing
        /// between them. Both the Text getter and setter use it in place of null or empty text.
        /// </summary>
        public const string EmptyText = "#info=LDEDIT\r\nBOF\r\nEOF\r\n#endinfo\r\n";

        /// <summary>
        /// Category keys that group the toolbox components built in CreateControlToolBoxCategory.
        /// </summary>
        private const string CONTACTS = "Contacts";
        private const string COILS = "Coils";
        private const string JUMP = "Jumps_JMP_JMPC_JMPNC_JMPCN";
        private const string HORIZONTAL_LINE = "HorizontalLine";
        #endregion

        #region P/Invoke
        /// <summary>
        /// Native export that returns a pointer to a Unicode string. GetClassName turns it into a
        /// managed string.
        /// </summary>
        [DllImport("W5EditLD.dll", EntryPoint = "K5GetClassName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern IntPtr _GetClassName();
        #endregion

        /// <summary>
        /// Uses the runtime type name, so a derived editor gets its own toolbox id without
        /// overriding.
        /// </summary>
        public virtual string ToolBoxId { get { return GetType().Name; } }

        /// <summary>
        /// Constructor for a standalone LD program. The SFC child constructor is further down.
        /// </summary>
        public K5EditLD(IECObjectPOU_LD program)
            : base(program)
        {
        }

        #region "- Properties -"
        public override CodeElement.Target Target => CodeElement.Target.Program_LD;

        /// <summary>
        /// Never returns null or empty: an empty base value is reported as EmptyText.
        /// </summary>
        public override string Text
        {
            get
            {
                string text = base.Text;
                if (String.IsNullOrEmpty(text))
                    text = EmptyText;
                return text;
            }
            set
            {
                bool nullOrEmpty = String.IsNullOrEmpty(value);
                if (nullOrEmpty)
                    value = EmptyText;

                // Compares against the normalised getter, so writes that change nothing are
                // skipped. Example: base holds "" and null is assigned; value becomes EmptyText,
                // the getter also returns EmptyText, and base.Text is not written.
                if (value != Text)
                    base.Text = value;
            }
        }
        #endregion

        #region "- Method -"
        /// <summary>
        /// The order matters: base creates the native window first, because the later calls go
        /// through ExecuteCommand and do nothing while Hwnd is zero.
        /// </summary>
        protected override void OnControlCreated()
        {
            base.OnControlCreated();
            SetDefaultBlock();
            ApplyEditorSettings();
        }

        public override void ApplyEditorSettings()
        {
            base.ApplyEditorSettings();
            // argc is 2 to match the two strings in argv. Each setting is sent as a name and value
            // pair, and the last value comes from the user's PromptForInstance setting.
            ExecuteCommand(2, new string[] { "AUTOREMOVEINST", "0" });
            ExecuteCommand(2, new string[] { "UnderlineGlobal", "1" });
            ExecuteCommand(2, new string[] { "InsertVarAfterInsertFB", EditorSettings.Default.PromptForInstance.ToString() });
        }
        #endregion

        #region SFC Editors
        /// <summary>
        /// Constructor for an LD body nested in an SFC program. The load and save delegates, the
        /// parent editor and the child type and id are passed to the base class.
        /// </summary>
        public K5EditLD(IECObjectPOU_SFC program, LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave, K5EditSFC sfcParent, IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID)
            : base(program, _sfcLoad, _sfcSave, sfcParent, sfcChildType, sfcChildID, 2) { }
        #endregion

        #region "== Key & Mouse Input =="

        /// <summary>
        /// F9 toggles a breakpoint on the caret line, but only when base handling has not already
        /// consumed the key.
        /// </summary>
        public override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!e.Handled)
            {
                #region Breakpoint
                if (e.Key == Key.F9)
                {
                    ToggleBreakpoint();
                    e.Handled = true;
                }
                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Uses the symbol under the selection for context help, or the general LD editing topic
        /// when nothing is selected.
        /// </summary>
        public override String HelpKeyword
        {
            get
            {
                String symbol = GetSelectedSymbol();
                return String.IsNullOrEmpty(symbol) ? "IEC/Editing_LD_Programs" : "IEC/" + symbol;
            }
        }

        /// <summary>
        /// LD program objects open in this editor by default; every other object type does not.
        /// </summary>
        public override bool IsDefaultEditorFor(IECObject prog) => prog is IECObjectPOU_LD;

        /// <summary>
        /// Deliberately does nothing for this editor.
        /// </summary>
        public override void SelectNone() { }

        #region ReportFont/CellSize
        /// <summary>
        /// Each read asks the native editor. The setter reads the current width first and sends
        /// SetCellWidth only when the value differs. Without a window the getter yields 0.
        /// </summary>
        public override int CellWidth
        {
            get => ExecuteCommand(1, new string[] { "GetCellWidth" });
            set
            {
                if (value != CellWidth)
                    ExecuteCommand(2, new string[] { "SetCellWidth", value.ToString() });
            }
        }

        /// <summary>
        /// Works like CellWidth, using the height commands.
        /// </summary>
        public override int CellHeight
        {
            get => ExecuteCommand(1, new string[] { "GetCellHeight" });
            set
            {
                if (value != CellHeight)
                    ExecuteCommand(2, new string[] { "SetCellHeight", value.ToString() });
            }
        }
        #endregion

        protected override void OnDispose(bool isDisposing)
        {
            base.OnDispose(isDisposing);
        }

        /// <summary>
        /// Returns an empty string when the native export returns a null pointer, and copies the
        /// Unicode text otherwise.
        /// </summary>
        protected override string GetClassName()
        {
            IntPtr result = _GetClassName();
            if (result == IntPtr.Zero)
                return "";
            else
                return Marshal.PtrToStringUni(result);
        }

        #region ExecuteCommand
        /// <summary>
        /// Execute the Editor's ExecuteCommand method with argc and argv values
        /// </summary>
        /// <param name="hWnd">pointer to Editor HWND</param>
        /// <param name="argc">The number of strings in the argv array</param>
        /// <param name="argv">An array of strings</param>
        /// <returns>method succeeded</returns>
        internal static int ExecuteCommand(IntPtr hWnd, int argc, string[] argv)
        {
            // Any exception from the native call is swallowed and 0 is returned, so callers cannot
            // tell a failure apart from a real 0 result.
            try
            {
                return K5ExecuteCommand(hWnd, argc, argv);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Instance overload: returns 0 without calling native code when the editor window has not
        /// been created.
        /// </summary>
        public override int ExecuteCommand(int argc, string[] argv)
        {
            if (Hwnd != IntPtr.Zero)
                return ExecuteCommand(Hwnd, argc, argv);
            return 0;
        }

        /// <summary>
        /// Marshals argv as an array of Unicode strings. K5ExecuteCommandPtr binds the same native
        /// entry point, but passes its arguments as raw pointers.
        /// </summary>
        [DllImport("W5EditLD.dll", EntryPoint = "K5ExecuteCommandW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int K5ExecuteCommand(IntPtr hWnd, int argc, string[] argv);

        /// <summary>
        /// Execute the Editor's ExecuteCommand method with argc and argv values
        /// </summary>
        /// <param name="hWnd">pointer to Editor HWND</param>
        /// <param name="argc">The number of strings in the argv array</param>
        /// <param name="argv">An array of strings</param>
        /// <returns>method succeeded</returns>
        internal static int ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv)
        {
            // Same swallow-and-return-0 behaviour as ExecuteCommand, for callers that already hold
            // native pointers for the arguments.
            try
            {
                return K5ExecuteCommandPtr(hWnd, argc, argv);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 without a window handle, like the string overload.
        /// </summary>
        public override int ExecuteCommandPtr(int argc, IntPtr[] argv)
        {
            if (Hwnd != IntPtr.Zero)
                return ExecuteCommandPtr(Hwnd, argc, argv);
            return 0;
        }

        [DllImport("W5EditLD.dll", EntryPoint = "K5ExecuteCommandW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int K5ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv);

        #endregion

        /// <summary>
        /// Goes through the Text setter, so the write is skipped when the content is already empty.
        /// </summary>
        public override void ClearContents()
        {
            Text = EmptyText;
        }

        /// <summary>
        /// Removes manager breakpoints for this editor that the native editor no longer reports. It
        /// runs only when a debug manager exists and this is not an SFC child editor.
        /// </summary>
        protected override void SyncBreakpoints()
        {
            base.SyncBreakpoints();
            if (Model.Container.DebugManager != null && !_isSFCChildEditor)
            {
                // GETBKPLIST returns its result as a pointer carried in the int return value. That
                // pointer is read as a Unicode string holding semicolon-separated code locations.
                string GetUpdatedList = PtrToString.PtrToStringUnicode((IntPtr)ExecuteCommand(1, new string[] { "GETBKPLIST" }));
                var bkpList = new List<Breakpoint>();
                if (!String.IsNullOrWhiteSpace(GetUpdatedList))
                {
                    var bkps = GetUpdatedList.Split(';');
                    // One Breakpoint object is reused until an entry parses successfully. A failed
                    // parse leaves it to be filled by the next entry, so only parsed locations end
                    // up in bkpList.
                    Breakpoint bkpManager = null;
                    foreach (var s in bkps)
                    {
                        if (bkpManager == null)
                            bkpManager = new Breakpoint(Model.Container.DebugManager.BreakpointManager, Model.Container, 0);
                        if (CompilerNode.ParseCodeLocation(s, 0, bkpManager))
                        {
                            bkpList.Add(bkpManager);
                            bkpManager = null;
                        }
                            
                    }
                }
                // ToList copies the collection first, because DeleteBreakpoint changes it during
                // the loop.
                foreach(Breakpoint bkpManager in Model.Container.DebugManager.BreakpointManager.AllBreakpoints.ToList())
                {
                    if (bkpList.FirstOrDefault(b => String.Compare(b.BkpFile, bkpManager.BkpFile, true) == 0 &&
                        b.IsSFCChild == bkpManager.IsSFCChild &&
                        b.SFCChildID == bkpManager.SFCChildID &&
                        b.SFCChildType == bkpManager.SFCChildType &&
                        b.GetLine(bkpManager.CodeLineBase) == bkpManager.GetLine(bkpManager.CodeLineBase)) == null &&
                        MatchCodeElement(bkpManager))
                        Model.Container.DebugManager.BreakpointManager.DeleteBreakpoint(bkpManager);
                }
            }
        }

        /// <summary>
        /// Collects this editor's breakpoints on the caret line. If any of them is enabled,
        /// existingBkp is set. The result then picks one of three actions, each gated by a
        /// functionality key.
        /// </summary>
        protected override void ToggleBreakpointCore(CodeElement caretPos)
        {
            var container = Model.Container;
            if (container.DebugManager != null && container.DebugManager.BreakpointManager != null)
            {
                bool existingBkp = false;
                List<Breakpoint> allTargetBkpManager = new List<Breakpoint>();
                foreach (Breakpoint bkpManager in container.DebugManager.BreakpointManager.AllBreakpoints)
                {
                    if (MatchCodeElement(bkpManager))
                    {
                        if (bkpManager.GetLine(caretPos.CodeLineBase) == caretPos.GetLine(caretPos.CodeLineBase))
                        {
                            if (bkpManager.IsBkpEnabled)
                                existingBkp = true;
                            allTargetBkpManager.Add(bkpManager);
                        }
                    }
                }

                // Builds a new element from the editor's identity plus the caret line and column.
                // It is used only when a breakpoint is added.
                CodeElement elementTarget = new CodeElement(container, caretPos.CodeLineBase);
                PopulateCodeElement(elementTarget);
                elementTarget.SetLine(caretPos.GetLine(caretPos.CodeLineBase), caretPos.CodeLineBase);
                elementTarget.Col = caretPos.Col;
                // No breakpoint on this line yet, so one is added.
                if (allTargetBkpManager.Count == 0)
                {
                    if (IsFunctionalityEnable("MP.DebugBreakpoint.Toggle"))
                        container.DebugManager.BreakpointManager.AddBreakpoint(elementTarget, true);
                }
                else if (existingBkp)
                {
                    if (IsFunctionalityEnable("MP.DebugBreakpoint.Delete"))
                    {
                        foreach (Breakpoint bkpManager in allTargetBkpManager)
                        {
                            container.DebugManager.BreakpointManager.DeleteBreakpoint(bkpManager);
                        }
                    }
                }
                else
                {
                    if (IsFunctionalityEnable("MP.DebugBreakpoint.Enable_Disable"))
                    {

                        foreach (Breakpoint bkpManager in allTargetBkpManager.Skip(1)) //skip the first one if there are multiple breakpoints in the same location
                        {
                            container.DebugManager.BreakpointManager.DeleteBreakpoint(bkpManager);
                        }
                        allTargetBkpManager[0].IsBkpEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The column is forced to 0 after reading the caret, so toggling works per line, whatever
        /// the caret column.
        /// </summary>
        public override void ToggleBreakpoint()
        {
            CodeElement codeEle = new CodeElement(Model.Container, 0);
            GetCaret(codeEle);
            codeEle.Col = 0;
            ToggleBreakpointCore(codeEle);
        }
        #region W32Windows Message Processing
        public override void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            base.WndProc(msg, wParam, lParam);
        }
        #endregion

        #region InitCommands

        /// <summary>
        /// Edit and debug commands come first; then the context commands are rebuilt.
        /// _controlCommands is cleared first, so calling this again does not add them twice.
        /// </summary>
        protected override void InitCommands()
        {
            InitCommandBindings();
            InitCommonEditCommands();
            _editCommands.Add(new Commands.ControlCommand_ZoomIn(this));
            _editCommands.Add(new Commands.ControlCommand_ZoomOut(this));
            _editCommands.Add(new Commands.ControlCommand_Grid(this));
            InitCommonDebugCommands();
            
            #region Control Commands
            _controlCommands.Clear();
            _controlCommands.Add(new Commands.ControlCommand_SelectVar(this, Localizable.Cmd_SelectVar));
            _controlCommands.Add(new Commands.ControlCommand_DefineVar(this, Localizable.CmdDefineNewVar));
            _controlCommands.Add(new Commands.ControlCommand_SelectFunctionBlock(this, false));
            _controlCommands.Add(new Commands.ControlCommand_Edit_RenameSymbol((IItemView)this, false));
            // Add Watch is left out for library containers.
            if(!Model.Container.IsLibrary)
                _controlCommands.Add(new Commands.ControlCommand_Debug_AddWatch((IItemView)this, false));
            _controlCommands.Add(new Commands.ControlCommand_Edit_GoToDefinition((IItemView)this, false));
            _controlCommands.Add(new Commands.ControlCommand_FindAllReferences(this, false));
            _controlCommands.Add(new Commands.ControlCommand_Edit_ToggleItemStyle(this, false));
            #endregion

            #region String commands
            // Adds one native-backed command per string_cmds entry, in table order.
            foreach (var pair in string_cmds)
                _controlCommands.Add(new ControlCommand_LD(this, pair));
            #endregion
        }

        /// <summary>
        /// Describes one native command: its display title, the query string that reports whether
        /// it is enabled, the string that runs it, an icon, a context menu path and optional
        /// shortcuts (null means none).
        /// </summary>
        class CmdPair
        {
            public string ContextMenuPath = String.Empty;
            public string stringIsEnabled, stringExecute, title;
            public ResourceKey imageKey;
            public IEnumerable<KeyGesture> shortcuts;

            public CmdPair(string _title, string _stringIsEnabled, string _stringExecute, ResourceKey _imageKey, string _contextMenuPath,
                IEnumerable<KeyGesture> _shortcuts)
            {
                title = _title;
                stringIsEnabled = _stringIsEnabled;
                stringExecute = _stringExecute;
                ContextMenuPath = _contextMenuPath;
                imageKey = _imageKey;
                shortcuts = _shortcuts;
            }
        }

        /// <summary>
        /// Table of the ladder insert and align commands. Both rung commands share the
        /// CANINSERTRUNG query, but each has its own execute string.
        /// </summary>
        static CmdPair[] string_cmds = new CmdPair[]{
            new CmdPair(Localizable.LDInsertContactBefore, "CANINSERTCONTACTBEFORE", "INSERTCONTACTBEFORE", IconSet.tb_ldbutcontact, String.Empty, null),
            new CmdPair(Localizable.LDInsertContactAfter, "CANINSERTCONTACTAFTER", "INSERTCONTACTAFTER", IconSet.tb_ldbutcontactafter, String.Empty,
                new List<KeyGesture>{new KeyGesture(Key.F4)}),
            new CmdPair(Localizable.LDInsertContactParallel, "CANINSERTCONTACTPARALLEL", "INSERTCONTACTPARALLEL", IconSet.tb_ldbutcontactpara, String.Empty,
                null),

            new CmdPair(Localizable.LDInsertRung, "CANINSERTRUNG", "INSERTRUNG", IconSet.tb_ldbutrung, String.Empty, null),
            new CmdPair(Localizable.LDInsertRungAfter, "CANINSERTRUNG", "INSERTRUNGAFTER", IconSet.tb_ldbutrungafter, String.Empty, null),

            new CmdPair(Localizable.LDInsertCoilBefore, "CANINSERTCOILBEFORE", "INSERTCOILBEFORE", IconSet.tb_ldbutcoilbefore, String.Empty, null),
            new CmdPair(Localizable.LDInsertCoilAfter, "CANINSERTCOILAFTER", "INSERTCOILAFTER", IconSet.tb_ldbutcoilafter, String.Empty,
                new List<KeyGesture>{new KeyGesture(Key.F9)}),
            new CmdPair(Localizable.LDInsertCoilParallel, "CANINSERTCOILPARALLEL", "INSERTCOILPARALLEL", IconSet.tb_ldbutcoilparallel, String.Empty, null),

            new CmdPair(Localizable.LDInsertFBBefore, "CANINSERTFBBEFORE", "INSERTFBBEFORE", IconSet.tb_ldbutfb, String.Empty, null),
            new CmdPair(Localizable.LDInsertFBAfter, "CANINSERTFBAFTER", "INSERTFBAFTER", IconSet.tb_ldbutfbafter, String.Empty,
                new List<KeyGesture>{new KeyGesture(Key.F8)}),
            new CmdPair(Localizable.LDInsertFBParallel, "CANINSERTFBPARALLEL", "INSERTFBPARALLEL", IconSet.tb_ldbutfbpara, String.Empty, null),

            new CmdPair(Localizable.LDInsertJump, "CANINSERTJUMP", "INSERTJUMP", IconSet.tb_ldbutjump, String.Empty,
                new List<KeyGesture>{new KeyGesture(Key.F9, ModifierKeys.Shift)}),

            new CmdPair(Localizable.LDInsertHorizontalLine, "CANINSERTHORZ", "INSERTHORZ", IconSet.tb_ldbuthorz, String.Empty,
                new List<KeyGesture>{new KeyGesture(Key.J, ModifierKeys.Control)}),

            new CmdPair(Localizable.LDInsertComment, "CANINSERTCOMMENT", "INSERTCOMMENT", IconSet.tb_ldbutcomment, String.Empty,null),

            new CmdPair(Localizable.LDAlignCoils, "CANALIGNCOILS", "ALIGNCOILS", IconSet.LD_AlignCoils, String.Empty, null),
            };


        /// <summary>
        /// Wraps one CmdPair as a command. A nonzero result from the native query means enabled;
        /// the execute result is ignored.
        /// </summary>
        class ControlCommand_LD : Commands.ControlCommand_Base<K5EditLD>
        {
            CmdPair _pair;
            bool _isEnabled;
            public ControlCommand_LD(K5EditLD control, CmdPair cmdPair) : base(control, cmdPair.title, cmdPair.imageKey, cmdPair.shortcuts)
            {
                _pair = cmdPair;
                // Caches the enabled state at construction. Without a native window the query
                // returns 0, so the cache starts false.
                _isEnabled = IsEnabled;
                ContextMenuPath = _pair.ContextMenuPath;
            }

            public override bool IsEnabled => _control.ExecuteCommand(1, new string[] { _pair.stringIsEnabled }) != 0;

            protected override void DoExecute()
            {
                _control.ExecuteCommand(1, new string[] { _pair.stringExecute });
            }

            /// <summary>
            /// Raises IsEnabled change notification only when the freshly queried state differs
            /// from the cached one, and then updates the cache.
            /// </summary>
            protected override void OnUpdateState()
            {
                base.OnUpdateState();
                bool isEnabled = IsEnabled;
                if(_isEnabled != isEnabled)
                {
                    _isEnabled = isEnabled;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }
        #endregion InitCommands

        #region Toolbox

        /// <summary>
        /// Uses the shared default toolbox content.
        /// </summary>
        public UIElement ToolBoxContent => DefaultToolBoxContent.Content;

        /// <summary>
        /// Builds the ladder toolbox category. Each component has a display name, a category key, a
        /// fixed id string, a snippet framed by BOF and EOF like EmptyText, a description and an
        /// icon. The components collection is also passed to each component.
        /// </summary>
        public override ToolBoxCategory CreateControlToolBoxCategory()
        {
            var components = new ObservableCollectionEx<IToolBoxComponent>();

            components.Add(new LadderToolBoxComponent(
                Localizable.StrContact,
                CONTACTS,
                "DD2F394B-3A0A-4C87-9420-13DF52B41C8E",
                "[0]BOF\r\nXIC [1,0] (**) (**)\r\nEOF",
                Localizable.StrContact,
                IconSet.FBD_Contact_ToolBox,
                components));

            components.Add(new LadderToolBoxComponent(
                Localizable.StrParallelContacts,
                CONTACTS,
                "3DD72617-C1CC-46D0-BDA1-5F2D35756F4B",
                "[0]BOF\r\nBST\r\nXIC [1,0] (**) (**)\r\nNXB\r\nXIC [1,1] (**) (**)\r\nBND\r\nEOF\r\n",
                Localizable.StrParallelContacts,
                IconSet.Ladder_ParallelContacts,
                components));

            components.Add(new LadderToolBoxComponent(
                Localizable.StrCoil,
                COILS,
                "1B268008-90D1-4CA0-9911-AB25E6A3BDCB",
                "[0]BOF\r\nSOR [0,0] (**) (**)\r\nOTE [1,0] (**) (**)\r\nEOR [0,0]\r\nEOF",
                Localizable.StrSimpleRungWithCoil,
                IconSet.FBD_Coil_ToolBox,
                components));

            components.Add(new LadderToolBoxComponent(
                Localizable.StrDoubleCoil,
                COILS,
                "786BF639-8093-4F82-841B-D2F0C7E64333",
                "[0]BOF\r\nSOR [0,0] (**) (**)\r\nXIL [1,0] (**) (**)\r\nBST\r\nOTE [2,0] (**) (**)\r\nNXB\r\nOTE [2,1] (**) (**)\r\nBND\r\nEOR [0,0]\r\nEOF",
                Localizable.StrSimpleRungDoubleCoil,
                IconSet.Ladder_DoubleCoil,
                components));

            components.Add(new LadderToolBoxComponent(
                Localizable.StrJump,
                JUMP,
                "C23A8F3A-0DD9-405F-91CF-CF7E33AB0796",
                "[0]BOF\r\nSOR [0,0] (**) (**)\r\nJMP [1,0] (**) (**)\r\nEOR [0,0]\r\nEOF",
                Localizable.StrJump,
                IconSet.FBD_Jump_ToolBox,
                components));

            components.Add(new LadderToolBoxComponent(
                Localizable.StrHorizontalLine,
                HORIZONTAL_LINE,
                "0B336581-6111-4CB7-9972-14F756491C9B",
                "[1]BOF\r\nXIL [1,1] (**) (**)\r\nEOF",
                Localizable.StrHorizontalLine,
                IconSet.Ladder_HorizontalLine,
                components));

            return new ToolBoxCategory(Localizable.StrLadderTools, components);
        }

        /// <summary>
        /// Deliberately does nothing for this editor.
        /// </summary>
        public void ResetToolBox()
        {
        }

        /// <summary>
        /// Treats a feature as available when the application or its functionalities manager is
        /// absent. Otherwise it asks the manager about the given key.
        /// </summary>
        private static bool IsFunctionalityEnable(string key)
            => MPSingletons.App is null || MPSingletons.App.FunctionalitiesManager is null || MPSingletons.App.FunctionalitiesManager.IsAvailable(key);
        #endregion Toolbox
    }
}
