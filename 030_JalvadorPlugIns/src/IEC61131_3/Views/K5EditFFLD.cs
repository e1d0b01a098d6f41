/*
 * Wraps the native free-form ladder editor window in a WPF item view. Nearly every query and edit
 * is a text command sent through the native K5ExecuteCommandW entry point against the control's
 * window handle, and a zero result means false, no handle yet, or a swallowed exception. Toolbar
 * and shortcut commands are built from the static string_cmds table: each CmdPair yields an insert
 * command, a mode (toggle) command, or both, and each polls the native editor for its enabled and
 * checked state. Caret, breakpoint and find/replace support convert between the shared CodeElement
 * and Breakpoint models and the native network/column encoding. Native commands only take effect
 * once the control exists, so settings and the initial select mode are applied in OnControlCreated
 * and the first UpdateControlState.
 */
namespace Jalvador.PlugIns.IEC61131_3.Views
{
    using System.Windows;
    using System.Runtime.InteropServices;
    using Jalvador.PlugIns.IEC61131_3.Models;
    using System.Drawing.Printing;
    using System.Windows.Input;
    using System;
    using Jalvador.SharedLibrary.ToolBox;
    using Jalvador.PlugIns.IEC61131_3.Themes;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    /// <summary>
    /// A code editor that hosts an IEC61131 FFLD program.
    /// <para>
    /// This editor is a GUI wrapper of W5EditFFLD.dll.</para>
    /// </summary>
    public class K5EditFFLD : K5ItemViewBase, Jalvador.SharedLibrary.IToolBoxContentProvider
    {
        #region Fields

        /// <summary>
        /// Minimal program text that stands for an empty editor; the Text getter and setter
        /// substitute it for null or empty strings, so callers never see or store an empty program.
        /// </summary>
        public const string EmptyText = "# info=FFL\r\n# endinfo";

        #region Modes

        /// <summary>
        /// Last mode requested through SetModeOn; it is recorded even if the native Check command
        /// fails, and it is never read back from the native editor.
        /// </summary>
        private int _currentMode;
        /// <summary>
        /// Mode and item ids are sent to the native editor as decimal strings by the Check,
        /// IsCheck, CanCheck, CANINSERTFFLDITEM and INSERTFFLDITEM commands, so each value must
        /// match the id the native editor expects.
        /// </summary>
        private const int FFLD_SELECT = 0;
        private const int FFLD_CONTACT = 1;
        private const int FFLD_CONTACT_INVERT = 2;
        private const int FFLD_CONTACT_P = 3;
        private const int FFLD_CONTACT_PINVERT = 4;
        private const int FFLD_CONTACT_N = 5;
        private const int FFLD_CONTACT_NINVERT = 6;
        private const int FFLD_COIL = 7;
        private const int FFLD_COIL_INVERT = 8;
        private const int FFLD_COIL_S = 9;
        private const int FFLD_COIL_R = 10;
        private const int FFLD_LINE_HORZ = 11;
        private const int FFLD_LINE_VERT = 12;
        private const int FFLD_LINE_COMBO = 13;
        private const int FFLD_FB = 14;
        private const int FFLD_DATAIN = 15;
        private const int FFLD_DATAIN_INVERT = 16;
        private const int FFLD_DATAOUT = 17;
        private const int FFLD_JUMP = 18;
        private const int FFLD_RETURN = 19;
        private const int FFLD_NETWORK = 20;
        private const int FFLD_ROW = 21;
        private const int FFLD_LINE_POINT = 25;
        private const int FFLD_COIL_P = 26;
        private const int FFLD_COIL_N = 27;
        private const int FFLD_CELLCOMMENT = 29;
        private const int FFLD_MAX = 30;
        #endregion

        #region Categories
        /// <summary>
        /// Toolbox category names handed to the toolbox components built in
        /// CreateControlToolBoxCategory; the contact and coil both go under CONTACTS.
        /// </summary>
        private const string CONTACTS = "Contacts";
        private const string COILS = "Coils";
        private const string LINES = "Lines";
        private const string BLOCKS = "Blocks";
        private const string DATA = "Data";
        private const string ELEMENTS = "Elements";
        #endregion
        #endregion
        #region Search
        /// Whole word only.
        private const int W5FINDFFLD_WHOLEWORD = 0x0001;
        /// Match case.
        private const int W5FINDFFLD_MATCHCASE = 0x0002;
        /// Find assignations only (for both coils and data outs).
        private const int W5FINDFFLD_ASSIGNATION = 0x0004;
        /// Don't restart after EOF is reached.
        private const int W5FINDFFLD_DONTLOOP = 0x0008;
        /// Search backwards.
        private const int W5FINDFFLD_BACKWARD = 0x0010;
        /// Find jumps only.
        private const int W5FINDFFLD_JUMP = 0x0020;
        /// Restore focus.
        private const int W5FINDFFLD_FOCUS = 0x0040;
        /// Find network labels.
        private const int W5FINDFFLD_NETLABEL = 0x0080;
        /// Find dataIn only.
        private const int W5FINDFFLD_DATAIN = 0x0100;
        /// Find dataOut only.
        private const int W5FINDFFLD_DATAOUT = 0x0200;
        /// Find coils.
        private const int W5FINDFFLD_COIL = 0x0400;
        /// Find contacts.
        private const int W5FINDFFLD_CONTACT = 0x0800;
        /// Find function block types.
        private const int W5FINDFFLD_FBTYPE = 0x1000;
        /// Find function block instances.
        private const int W5FINDFFLD_FBINSTANCE = 0x2000;
        /// Find labels and returns.
        private const int W5FINDFFLD_NETTAG = 0x4000;
        /// Find comments.
        private const int W5FINDFFLD_COMMENT = 0x8000;
        #endregion

        #region Native editor
        /// <summary>
        /// Returns a pointer to a UTF-16 class name owned by the native library; GetClassName turns
        /// it into a managed string.
        /// </summary>
        [DllImport("W5EditFFLD.dll", EntryPoint = "K5GetClassName", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr _GetClassName();

        /// <summary>
        /// Marshals each argument as a UTF-16 string. The native function reads argc entries of
        /// argv, so argc must not exceed the array length.
        /// </summary>
        [DllImport("W5EditFFLD.dll", EntryPoint = "K5ExecuteCommandW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int K5ExecuteCommand(IntPtr hWnd, int argc, string[] argv);

        /// <summary>
        /// Same native entry point as K5ExecuteCommand, but takes argument pointers the caller has
        /// allocated and must free itself, as DoFindReplace does.
        /// </summary>
        [DllImport("W5EditFFLD.dll", EntryPoint = "K5ExecuteCommandW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int K5ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv);
        #endregion

        #region Constructor and destructor
        /// <summary>
        /// Create an FFLD program view. 
        /// </summary>
        /// <param name="program">the program behind the view. </param>
        public K5EditFFLD(IECObjectPOU_FFLD program)
            : base(program)
        {
        }
        #endregion

        #region exported interface

        /// <summary>
        /// Program target
        /// </summary>
        public override CodeElement.Target Target
        {
            // Tells shared navigation and search code that locations in this view use the FFLD
            // program encoding of network plus column.
            get { return CodeElement.Target.Program_FFLD; }
        }

        protected override void OnControlCreated()
        {
            // The base call comes first so the native window exists; until then ExecuteCommand
            // returns 0 without reaching the native editor.
            base.OnControlCreated();

            SetDefaultBlock();
            // Settings are pushed only after the default block is set, because each setting is a
            // native command that needs the window handle.
            ApplyEditorSettings();
        }

        public override void ApplyEditorSettings()
        {
            // Each setting below is a two-argument native command: the setting name followed by
            // its value as text.
            base.ApplyEditorSettings();

            // Disable the confirmation messages (Retain, Out-of-scope variables etc.)
            ExecuteCommand(2, new string[] { "DISPLAYCONFIRMATION", "0" });

            // Turns on the underlining of global names in the ladder diagram.
            ExecuteCommand(2, new String[] { "UnderlineGlobal", "1" });

            // Passes the PromptForInstance setting's ToString text as the value, so changing that
            // setting's type changes what the native editor receives.
            ExecuteCommand(2, new String[] { "InsertVarAfterInsertFB", Properties.EditorSettings.Default.PromptForInstance.ToString() });

        }

        /// <summary>
        /// Create an FFLD editor for a child of an SFC program. 
        /// </summary>
        /// <param name="program">the program behind the view. </param>
        public K5EditFFLD(IECObjectPOU_SFC program, LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave, K5EditSFC sfcParent, IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID)
            : base(program, _sfcLoad, _sfcSave, sfcParent, sfcChildType, sfcChildID, 4)
        {
        }

        #region Accelerator support
        /// <summary>
        /// Runs the first command whose key gesture matches both the key and the exact modifier
        /// set, then marks the event handled. It returns true when something ran or the event was
        /// already handled, false when nothing matched; non-key gestures are skipped.
        /// </summary>
        private static bool TranslateAccelerator(System.Windows.Input.KeyEventArgs e, IEnumerable<IControlCommand> commands)
        {
            if (!e.Handled)
            {
                // Stops at the first match, so when two commands share a shortcut only the earlier
                // one in the sequence runs.
                foreach (var p in commands)
                {
                    if (p.Shortcuts != null)
                    {
                        foreach (InputGesture g in p.Shortcuts)
                        {
                            KeyGesture k = g as KeyGesture;
                            if (k != null && e.Key == k.Key && e.KeyboardDevice.Modifiers == k.Modifiers)
                            {
                                p.Execute(null);
                                e.Handled = true;
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            // An event already handled counts as consumed, so later command lists never run a
            // second command for the same key press.
            return true;
        }

        /// <summary>
        /// Tries edit, tool, debug, control and snippet commands in that order; once one list
        /// handles the key, the later TranslateAccelerator calls return at once because e.Handled
        /// is set.
        /// </summary>
        public override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (!e.Handled)
            {
                TranslateAccelerator(e, EditCommands.OfType<IControlCommand>());
                TranslateAccelerator(e, ToolCommands.OfType<IControlCommand>());
                TranslateAccelerator(e, DebugCommands.OfType<IControlCommand>());
                TranslateAccelerator(e, ControlCommands.OfType<IControlCommand>());
                TranslateAccelerator(e, SnippetCommands.OfType<IControlCommand>());
            }
            // The base handler always runs, even after a command consumed the key, and receives
            // the event with Handled already set.
            base.OnPreviewKeyDown(e);
        }
        #endregion

        public override string HelpKeyword
        {
            get
            {
                // With a symbol selected, help opens the page for that symbol, for example
                // "IEC/TON" when TON is selected; otherwise it opens the general FFLD editing
                // page.
                var instruction = GetSelectedSymbol();
                if (!string.IsNullOrEmpty(instruction))
                {
                    return "IEC/" + instruction;
                }
                return "IEC/Editing_FFLD_Programs";
            }
        }

        public override bool IsDefaultEditorFor(IECObject prog)
        {
            return prog is IECObjectPOU_FFLD;
        }

        /// <summary>
        /// Deliberately empty: this view does nothing to clear a selection.
        /// </summary>
        public override void SelectNone()
        {
        }

        /// <summary>
        /// Gets or sets the grid cell width of FFLD editor.
        /// </summary>
        public override int CellWidth
        {
            // Reads the value from the native editor on every get; returns 0 when there is no
            // window yet or the call fails.
            get { return ExecuteCommand(1, new string[] { "GetCellWidth" }); }
            set
            {
                // Compares with the live native value so an unchanged width sends no command.
                if (value != CellWidth)
                    ExecuteCommand(2, new string[] { "SetCellWidth", value.ToString() });
            }
        }
        /// <summary>
        /// Gets or sets the grid cell height of FFLD editor.
        /// </summary>
        public override int CellHeight
        {
            // Reads the value from the native editor on every get, returning 0 without a window.
            get { return ExecuteCommand(1, new string[] { "GetCellHeight" }); }
            set
            {
                // Sends SetCellHeight only when the value differs from what the native editor
                // reports now.
                if (value != CellHeight)
                    ExecuteCommand(2, new string[] { "SetCellHeight", value.ToString() });
            }
        }

        #endregion

        #region Code interop
        protected override void OnDispose(bool isDisposing)
        {
            base.OnDispose(isDisposing);
        }

        protected override string GetClassName()
        {
            // A null pointer from the native library yields an empty class name instead of an
            // exception.
            IntPtr ptr = _GetClassName();
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
                return Marshal.PtrToStringUni(ptr);
        }

        /// <summary>
        /// Any exception from the native call, including a missing DLL or entry point, is swallowed
        /// and reported as 0, the same value a native "false" returns.
        /// </summary>
        internal static int ExecuteCommand(IntPtr hWnd, int argc, string[] argv)
        {
            try
            {
                return K5ExecuteCommand(hWnd, argc, argv);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same exception handling as ExecuteCommand; the caller still owns and must free the
        /// argument pointers.
        /// </summary>
        internal static int ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv)
        {
            try
            {
                return K5ExecuteCommandPtr(hWnd, argc, argv);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public override int ExecuteCommand(int argc, string[] argv)
        {
            // Without a window handle no native call is made and the result is 0, so queries made
            // before creation read as false or zero.
            if (Hwnd != IntPtr.Zero)
                return ExecuteCommand(Hwnd, argc, argv);

            return 0;
        }

        public override int ExecuteCommandPtr(int argc, IntPtr[] argv)
        {
            // Returns 0 without calling native code when the window does not exist yet.
            if (Hwnd != IntPtr.Zero)
                return ExecuteCommandPtr(Hwnd, argc, argv);

            return 0;
        }

        #region Import/ Export

        /// <summary>
        /// Gets the code in editor.
        /// </summary>
        public override string Text
        {
            get
            {
                // The native text is read fresh each time, and an empty editor reports EmptyText.
                string code = base.Text;
                if (String.IsNullOrEmpty(code)) code = K5EditFFLD.EmptyText;
                return code;
            }

            set
            {
                // Normalizing first means that assigning null or "" to an empty editor compares
                // equal to its current text and sends nothing.
                if (String.IsNullOrEmpty(value)) value = K5EditFFLD.EmptyText;
                // Skips the native reload when the text is unchanged, leaving caret and undo state
                // alone.
                if (value != Text)
                {
                    base.Text = value;
                }
            }
        }


        #endregion

        public override void ClearContents()
        {
            // Goes through the Text setter, so nothing is sent when the editor already holds
            // EmptyText.
            Text = EmptyText;
        }
        #endregion

        #region Navigate

        /// <summary>
        /// Populate the project, program and caret location in <see cref="CodeElement"/> object .
        /// </summary>
        /// <param name="frr"></param>
        public override void PopulateCodeElement(CodeElement frr)
        {
            // Fills every location field a navigation target needs: project, program, caret, SFC
            // child identity and target kind.
            frr.ProjectName = Model.Container.DisplayName;
            frr.ProgramName = Model.ItemName;
            // GetCaret sets the line, column and network; the SFC fields set after it come from
            // this editor, not from the caret.
            GetCaret(frr);
            frr.IsSFCChild = _isSFCChildEditor;
            frr.SFCChildID = _sfcChildID;
            frr.SFCChildType = _sfcChildType;
            frr.ElementTarget = CodeElement.Target.Program_FFLD;
        }

        /// <summary>
        /// GETNETITEMSEL packs the selection into one int: the network in the high 16 bits and the
        /// column in the low 16 bits.
        /// </summary>
        public override void GetCaret(CodeElement caretInfo)
        {
            //store the item row and network at the same time.
            long result = ExecuteCommand(1, new string[] { "GETNETITEMSEL" });
            // Example: a result of 0x00030005 gives column 5 here and network 3 on the next line.
            uint col = (uint)(result & 0xffff);
            uint network = (uint)((result & 0xffff0000) >> 16);

            // The network number is stored as the CodeElement line, offset by the element's line
            // base.
            caretInfo.SetLine((int)network, caretInfo.CodeLineBase);
            caretInfo.Col = (int)col;
            long r = ExecuteCommand(1, new string[] { "GETNETSEL" });
            // GETNETSEL gives the selected network id, which breakpoint matching compares against.
            caretInfo.NetworkId = (int)r;
            // The native editor reports no header selection here, so the caret always counts as
            // inside a network body.
            caretInfo.IsInNetworkHeader = false;

        }

        /// <summary>
        /// Locate the caret to the specified location
        /// </summary>
        /// <param name="caretInfo"></param>
        public override void SetCaret(CodeElement caretInfo)
        {
            // A null caret is replaced with a location at network 0, column 0, so the caret moves
            // to the start of the program.
            if (caretInfo == null)
            {
                caretInfo = new CodeElement(Model.Container, 0);
                caretInfo.NetworkId = 0;
                caretInfo.Col = 0;
                caretInfo.SetLine(0, 0);
            }
            // Reuses the error-location navigation; false is passed as the second argument.
            LocateError(caretInfo.CodeLocation, false);
        }


        /// <summary>
        /// Syncs breakpoints between the browser window and the core code.
        /// </summary>
        protected override void SyncBreakpoints()
        {
            // The base sync runs first; the native list is then consulted only when a debug
            // manager exists and this is not an SFC child editor.
            base.SyncBreakpoints();
            if (Model.Container.DebugManager != null && !_isSFCChildEditor)
            {
                // GETBKPLIST returns a pointer to a native UTF-16 string, carried through the int
                // result, holding breakpoint locations separated by semicolons.
                long stringPtr = ExecuteCommand(1, new String[] { "GETBKPLIST" });
                string break_point_data = SharedLibrary.PtrToString.PtrToStringUnicode((IntPtr)stringPtr);
                List<Breakpoint> targetList = new List<Breakpoint>();
                if (!string.IsNullOrWhiteSpace(break_point_data))
                {
                    string[] bpArray = break_point_data.Split(new char[] { ';' });
                    Breakpoint bp = null;
                    // One Breakpoint is filled from consecutive segments until ParseCodeLocation
                    // succeeds; it is then kept and a fresh one started. Segments after the last
                    // success never produce a breakpoint.
                    foreach (var p in bpArray)
                    {
                        if (bp == null)
                        {
                            bp = new Breakpoint(Model.Container.DebugManager.BreakpointManager, Model.Container, 0);
                        }
                        if (CompilerNode.ParseCodeLocation(p, 0, bp))
                        {
                            targetList.Add(bp);
                            bp = null;
                        }
                    }
                }

                // ToList takes a snapshot because breakpoints may be deleted inside the loop. A
                // managed breakpoint is removed when no native entry has the same file
                // (case-insensitive), SFC child identity and network, and it belongs to this
                // editor.
                foreach (Breakpoint bkpManager in Model.Container.DebugManager.BreakpointManager.AllBreakpoints.ToList())
                {
                    if (targetList.FirstOrDefault(b => string.Compare(b.BkpFile, bkpManager.BkpFile, true) == 0
                            && b.IsSFCChild == bkpManager.IsSFCChild
                            && b.SFCChildID == bkpManager.SFCChildID
                            && b.SFCChildType == bkpManager.SFCChildType
                            && b.NetworkId == bkpManager.NetworkId) == null)
                    {
                        if (MatchCodeElement(bkpManager))
                            Model.Container.DebugManager.BreakpointManager.DeleteBreakpoint(bkpManager);
                    }
                }
            }
        }

        /// <summary>
        /// Breakpoints are per network. With none on the caret's network one is added; if any of
        /// them is enabled all are deleted; if all are disabled the first is kept and enabled and
        /// the rest deleted. Each branch runs only when its functionality key is available.
        /// </summary>
        protected override void ToggleBreakpointCore(CodeElement caretPos)
        {
            IECContainer s = Model.Container;
            if (s.DebugManager != null && s.DebugManager.BreakpointManager != null)
            {
                bool hasActive = false;
                List<Breakpoint> matches = new List<Breakpoint>();
                foreach (Breakpoint b in s.DebugManager.BreakpointManager.AllBreakpoints)
                {
                    if (MatchCodeElement(b) && b.NetworkId == caretPos.NetworkId)
                    {
                        if (b.IsBkpEnabled) hasActive = true;
                        matches.Add(b);
                    }
                }

                // The location passed to AddBreakpoint is rebuilt from this editor's own fields,
                // with line and column forced to 0 so only the network identifies it.
                CodeElement hackedCaret = new CodeElement(s, caretPos.CodeLineBase);
                PopulateCodeElement(hackedCaret);
                hackedCaret.SetLine(0, caretPos.CodeLineBase);
                hackedCaret.Col = 0;
                hackedCaret.NetworkId = caretPos.NetworkId;
                hackedCaret.IsInNetworkHeader = caretPos.IsInNetworkHeader;
                if (matches.Count == 0)
                {
                    if (IsFunctionalityEnable("MP.DebugBreakpoint.Toggle"))
                        s.DebugManager.BreakpointManager.AddBreakpoint(hackedCaret, true);
                }
                else if (hasActive)
                {
                    if (IsFunctionalityEnable("MP.DebugBreakpoint.Delete"))
                    {
                        foreach (var b in matches)
                        {
                            s.DebugManager.BreakpointManager.DeleteBreakpoint(b);
                        }
                    }
                }
                else
                {
                    if (IsFunctionalityEnable("MP.DebugBreakpoint.Enable_Disable"))
                    {
                        // Removes duplicates on the same network so that exactly one breakpoint
                        // remains after enabling.
                        foreach (var b in matches.Skip(1))
                        {
                            // keep the first
                            s.DebugManager.BreakpointManager.DeleteBreakpoint(b);
                        }
                        // matches is non-empty in this branch, so index 0 exists.
                        matches[0].IsBkpEnabled = true;
                    }
                }
            }
        }
        public override void ToggleBreakpoint()
        {
            // Reads the current caret, then clears column and line so the toggle acts on the whole
            // network that holds the caret.
            CodeElement caretPos = new CodeElement(Model.Container, 0);
            GetCaret(caretPos);
            caretPos.Col = 0;
            caretPos.SetLine(0, caretPos.CodeLineBase);
            ToggleBreakpointCore(caretPos);
        }

        /// <summary>
        /// Intercepts a command message from the native child and passes every other message to the
        /// base procedure.
        /// </summary>
        public override void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            bool handled = false;
            // 0x0111 is the Win32 WM_COMMAND message; its wParam carries the control id in the low
            // word and a notification code in the high word.
            if (msg == 0x0111)
            {
                uint param = (uint)(int)wParam;
                // Reacts only to notification 44 sent for this control's own ID; ChangeBlock
                // handles it and the base procedure does not see that message.
                if ((param & 0xffff) == ID.ToInt32() && (param >> 16) == 44)
                {
                    ChangeBlock();
                    handled = true;
                }
            }

            if (!handled)
            {
                base.WndProc(msg, wParam, lParam);
            }
        }

        #endregion

        #region properties for modes
        /// <summary>
        /// Mode queries go to the native editor each time, so the state shown follows the native
        /// editor rather than _currentMode.
        /// </summary>
        private bool IsModeOn(int mode)
        {
            // Zero, whether from a native false, a missing window or a swallowed exception, reads
            // as "mode off".
            return ExecuteCommand(2, new string[2] { "IsCheck", mode.ToString() }) != 0;
        }
        private bool CanTurnModeOn(int mode)
        {
            return ExecuteCommand(2, new string[2] { "CanCheck", mode.ToString() }) != 0;
        }

        /// <summary>
        /// The field is updated before the native Check command, whether or not that command
        /// succeeds.
        /// </summary>
        private void SetModeOn(int mode)
        {
            _currentMode = mode;
            ExecuteCommand(2, new string[2] { "Check", mode.ToString() });
        }

        private int CurrentMode
        {
            get { return _currentMode; }
            // Unlike SetModeOn, this setter also raises a change notification for bindings.
            set
            {
                SetModeOn(value);
                NotifyPropertyChanged("CurrentMode");
            }
        }

        /// <summary>
        /// Lets the first UpdateControlState put the editor into select mode exactly once.
        /// </summary>
        private bool _isFirstUpdate = true;
        public override void UpdateControlState(bool force)
        {
            base.UpdateControlState(force);
            if (_isFirstUpdate)
            {
                _isFirstUpdate = false;
                // Mode 0 is FFLD_SELECT, so a new editor starts in plain selection mode.
                SetModeOn(0);
            }
        }
        #endregion

        protected override void InitCommands()
        {
            // Bindings come first, then the shared edit commands, then the zoom and grid commands
            // added after them.
            InitCommandBindings();
            InitCommonEditCommands();
            this._editCommands.Add(new Commands.ControlCommand_ZoomIn(this));
            this._editCommands.Add(new Commands.ControlCommand_ZoomOut(this));
            this._editCommands.Add(new Commands.ControlCommand_Grid(this));
            InitCommonDebugCommands();
            // Any control commands added earlier are discarded so only the list built below is
            // present.
            this._controlCommands.Clear();
            this._controlCommands.Add(new Commands.ControlCommand_SelectVar(this, Properties.Localizable.Cmd_SelectVar, null, false));
            this._controlCommands.Add(new Commands.ControlCommand_DefineVar(this, Properties.Localizable.CmdDefineNewVar, false));
            this._controlCommands.Add(new Commands.ControlCommand_SelectFunctionBlock(this, false));
            this._controlCommands.Add(new Commands.ControlCommand_Edit_RenameSymbol(this, false));
            // Adding watches is not offered when the container is a library.
            if (!Model.Container.IsLibrary)
            {
                this._controlCommands.Add(new Commands.ControlCommand_Debug_AddWatch(this, false));
            }
            this._controlCommands.Add(new Commands.ControlCommand_Edit_GoToDefinition(this, false));
            this._controlCommands.Add(new Commands.ControlCommand_FindAllReferences(this, false));
            this._controlCommands.Add(new Commands.ControlCommand_Edit_ToggleItemStyle(this, false));
            // Each table entry yields an insert command when canInsert is set and a mode command
            // when canCheck is set; FFLD_SELECT and FFLD_LINE_POINT give only a mode command,
            // FFLD_ROW only an insert command.
            foreach (var cmd in string_cmds)
            {
                if (cmd.canInsert)
                {
                    this._controlCommands.Add(new ControlCommand_FFLD_Insert(this, cmd));
                }
                if (cmd.canCheck)
                {
                    this._controlCommands.Add(new ControlCommand_FFLD_Mode(this, cmd));
                }
            }
        }

        #region IToolBoxContentProvider

        public System.Windows.UIElement ToolBoxContent
        {
            // All ladder editors share the default toolbox content.
            get { return DefaultToolBoxContent.Content; }
        }

        public virtual String ToolBoxId
        {
            get
            {
                // Uses the runtime type name, so a subclass gets its own toolbox id without
                // overriding.
                return this.GetType().Name;
            }
        }
        /// <summary>
        /// Builds the ladder toolbox: contact, coil, block, jump, return and network items. Each
        /// non-block item carries a clipboard-style FFL snippet that is inserted when it is dropped
        /// on the editor.
        /// </summary>
        public override ToolBoxCategory CreateControlToolBoxCategory()
        {
            SharedLibrary.ObservableCollectionEx<IToolBoxComponent> newTools = new SharedLibrary.ObservableCollectionEx<IToolBoxComponent>();

            newTools.Add(new FreeFormLadderToolBoxComponent(Properties.Localizable.StrContact, CONTACTS, "5C9020E2-B750-4354-AA19-B7D96145D121",
                          "#info=FFL\r\nCell:XIC,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T =\r\nCell:SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n#endinfo",
                          Properties.Localizable.StrContact, IconSet.ffld_tb_contact, newTools));
            newTools.Add(new FreeFormLadderToolBoxComponent(Properties.Localizable.StrCoil, CONTACTS, "BC5C86BB-8126-48AE-8217-3C376A949508",
                          "#info=FFL\r\nCell:OTE,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T =\r\nCell:SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n#endinfo",
                          Properties.Localizable.StrCoil, IconSet.ffld_tb_coil, newTools));
            // The block item is built from the container's function and block list instead of a
            // fixed snippet.
            newTools.Add(new FFLDBlockToolBoxComponent(Model.Container));

            newTools.Add(new FreeFormLadderToolBoxComponent(Properties.Localizable.StrJump, ELEMENTS, "CF397E6B-7D9D-4CE8-9D89-7F65204F79A8",
                          "#info=FFL\r\nCell:JMP,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T =\r\nCell:SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n#endinfo",
                          Properties.Localizable.StrJump, IconSet.ffld_tb_jump, newTools));
            newTools.Add(new FreeFormLadderToolBoxComponent("Return", ELEMENTS, "6C2FBD58-5D04-4201-B28F-199BEFCB3F9D",
                          "#info=FFL\r\nCell:RET,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T = RETURN\r\nCell: SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n#endinfo",
                          "Return", IconSet.ffld_tb_return, newTools));
            newTools.Add(new FreeFormLadderToolBoxComponent("Network", ELEMENTS, "211B7D31-1970-4EFD-B327-B9CD11E5E964",
                        "#info=FFL\r\nNetwork:N = 1,Z = 11,I = 4,S = 1,C = 0,D = 0,T =\r\nLab:\r\nPragma:\r\nCell: SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 255\r\n#endinfo",
                        "Network", IconSet.ffld_tb_network, newTools));

            return new ToolBoxCategory(Properties.Localizable.StrLadderTools, newTools);

        }

        /// <summary>
        /// Deliberately empty: this editor keeps no toolbox state to reset.
        /// </summary>
        public void ResetToolBox()
        {
        }
        #endregion

        /// <summary>
        /// Reports a feature as available when there is no application or functionality manager, so
        /// standalone use keeps every breakpoint action.
        /// </summary>
        private static bool IsFunctionalityEnable(string key)
        {
            return SharedLibrary.MPSingletons.App == null || SharedLibrary.MPSingletons.App.FunctionalitiesManager == null
                || SharedLibrary.MPSingletons.App.FunctionalitiesManager.IsAvailable(key);
        }

        /// <summary>
        /// Turns a find/replace request into the native FindReplace command with six string
        /// arguments: command name, search text, replace text, mode, option flags and callback
        /// handle.
        /// </summary>
        internal override int DoFindReplace(
           SharedLibrary.IFindReplaceTextParams search,
            bool isFirstFind,
            bool searchForward,
            bool findOnly,
            bool replaceAll,
            bool bDontLoop,
            IntPtr cb)
        {
            int mode = 0;
            if (findOnly)
            {
                // Find-only uses mode 17 on the first search and 1 after it.
                mode = isFirstFind ? 17 : 1;
            }
            else
            {
                // Replacing in a read-only editor returns 0 without calling the native editor.
                if (IsReadOnly)
                {
                    return 0;
                }
                mode = replaceAll ? 4 : 2;
            }
            int options = 0;
            // With replace-all the backward flag is never set, whatever searchForward says.
            if (replaceAll)
            {
                options |= 0;
            }
            else if (!searchForward)
            {
                options |= W5FINDFFLD_BACKWARD;
            }
            if (search.MatchCase)
            {
                options |= W5FINDFFLD_MATCHCASE;
            }
            if (search.MatchWholeWord)
            {
                options |= W5FINDFFLD_WHOLEWORD;
            }
            if (bDontLoop)
            {
                options |= W5FINDFFLD_DONTLOOP;
            }
            // The focus flag is always sent.
            options |= W5FINDFFLD_FOCUS;

            // Every element kind is searched: jumps, labels and returns, network labels, data in
            // and out, contacts, coils, block instances and types, and comments.
            options |=
                W5FINDFFLD_JUMP
                | W5FINDFFLD_NETTAG
                | W5FINDFFLD_NETLABEL
                | W5FINDFFLD_DATAIN
                | W5FINDFFLD_DATAOUT
                | W5FINDFFLD_CONTACT
                | W5FINDFFLD_COIL
                | W5FINDFFLD_FBINSTANCE
                | W5FINDFFLD_FBTYPE
                | W5FINDFFLD_COMMENT;
            var ptrCommand = SharedLibrary.PtrToString.StringUnicodeToPtr("FindReplace");
            var ptrFind = SharedLibrary.PtrToString.StringUnicodeToPtr(search.SearchString);
            var ptrReplace = SharedLibrary.PtrToString.StringUnicodeToPtr(search.ReplaceString);
            var ptrMode = SharedLibrary.PtrToString.StringUnicodeToPtr(mode.ToString());
            var ptrOption = SharedLibrary.PtrToString.StringUnicodeToPtr(options.ToString());
            // The callback handle goes across as decimal text, or as an empty string when none is
            // given.
            var ptrCBView = SharedLibrary.PtrToString.StringUnicodeToPtr(cb == IntPtr.Zero ? string.Empty : cb.ToString());

            // The count of six must match the array length; the native result is returned
            // unchanged to the caller.
            var result = ExecuteCommandPtr(6, new IntPtr[] {ptrCommand,ptrFind,ptrReplace,ptrMode,ptrOption,ptrCBView });

            // Each pointer made by StringUnicodeToPtr is freed after the call; this runs only if
            // ExecuteCommandPtr returns, which it always does because it catches exceptions.
            SharedLibrary.PtrToString.DeletePtrMemory(ptrCommand);
            SharedLibrary.PtrToString.DeletePtrMemory(ptrFind);
            SharedLibrary.PtrToString.DeletePtrMemory(ptrReplace);
            SharedLibrary.PtrToString.DeletePtrMemory(ptrMode);
            SharedLibrary.PtrToString.DeletePtrMemory(ptrOption);
            SharedLibrary.PtrToString.DeletePtrMemory(ptrCBView);
            return result;
        }

        /// <summary>
        /// After a contact or coil is inserted: a tooltip over the editor telling how to give it
        /// its variable and how to turn the tip off, for five seconds, while the editor setting
        /// ShowContactCoilToolTip is on.
        /// </summary>
        public void ShowContactToolTipInfo()
        {
            // Nothing is shown when the setting is off or the view has no owner to place the tip
            // over.
            if (!Properties.EditorSettings.Default.ShowContactCoilToolTip || Owner == null)
                return;
            var toolTip = new SharedLibrary.TooltipPopup { StaysOpen = false };
            string message = Properties.Localizable.StrShowToolTipForCoilContact + Environment.NewLine + Properties.Localizable.StrToTurnOffTheToolTipPlease;
            // Queued at ApplicationIdle so the tip appears once the dispatcher has no
            // higher-priority work pending; it is placed at the mouse pointer and shown for five
            // seconds.
            Owner.Dispatcher.BeginInvoke(new Action(() => toolTip.Show(Owner, System.Windows.Controls.Primitives.PlacementMode.Mouse, message, TimeSpan.FromSeconds(5d))),
                                         System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// The delegate to be executed after contact or coil inserted
        /// </summary>
        private static Action<K5EditFFLD> contactCoilAction = (K5EditFFLD editor) => { editor.ShowContactToolTipInfo(); };
        /// <summary>
        /// One entry per ladder item the editor can insert or switch to. The two flags after the
        /// empty context-menu path are canCheck then canInsert, and the gesture list goes only to
        /// the insert command; contact and coil also show the tooltip after a successful insert.
        /// </summary>
        static CmdPair[] string_cmds = new CmdPair[]
        {
            new CmdPair(FFLD_SELECT,Properties.Localizable.FBDSelect,SharedLibrary.Themes.IconSet.EditSelectAll,string.Empty,true,false,null),
            new CmdPair(FFLD_CONTACT,Properties.Localizable.StrContact,IconSet.ffld_tb_contact,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.F4)},contactCoilAction),
            new CmdPair(FFLD_COIL, Properties.Localizable.StrCoil,IconSet.ffld_tb_coil,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.F7)},contactCoilAction),
            new CmdPair(FFLD_LINE_HORZ, Properties.Localizable.StrHorizontalLine,IconSet.ffld_tb_line_hor,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.Left, ModifierKeys.Control), new KeyGesture(Key.Right, ModifierKeys.Control)}),
            new CmdPair(FFLD_LINE_VERT,Properties.Localizable.StrVerticalLine,IconSet.ffld_tb_line_ver,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.Down,ModifierKeys.Control),new KeyGesture(Key.Up,ModifierKeys.Control)}),
            new CmdPair(FFLD_LINE_COMBO,Properties.Localizable.StrComboLine,IconSet.ffld_tb_line_combo,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.L,ModifierKeys.Control)}),
            new CmdPair(FFLD_FB,Properties.Localizable.StrBlock,IconSet.ffld_tb_block,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.F8)}),
            new CmdPair(FFLD_DATAIN,Properties.Localizable.StrDataIn,IconSet.ffld_tb_data_in,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.M,ModifierKeys.Control)}),
            new CmdPair(FFLD_DATAIN_INVERT,Properties.Localizable.StrInvertedDataIn,IconSet.ffld_tb_data_in_inverted,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.P,ModifierKeys.Control|ModifierKeys.Shift)}),
            new CmdPair(FFLD_DATAOUT,Properties.Localizable.StrDataOut,IconSet.ffld_tb_data_out,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.O,ModifierKeys.Control)}),
            new CmdPair(FFLD_JUMP,Properties.Localizable.StrJump,IconSet.ffld_tb_jump,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.F9,ModifierKeys.Control|ModifierKeys.Shift)}),
            new CmdPair(FFLD_RETURN,Properties.Localizable.StrReturn,IconSet.ffld_tb_return,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.Back,ModifierKeys.Control)}),
            new CmdPair(FFLD_NETWORK,Properties.Localizable.StrNetwork,IconSet.ffld_tb_network,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.N,ModifierKeys.Control)}),
            new CmdPair(FFLD_ROW,Properties.Localizable.StrRowTitle,IconSet.ffld_tb_row,string.Empty,false,true,
                new List<KeyGesture>(){new KeyGesture(Key.J,ModifierKeys.Control)}),
            new CmdPair(FFLD_LINE_POINT,Properties.Localizable.StrLinePoint,IconSet.ffld_tb_line_hor,string.Empty,true,false,null),
            new CmdPair(FFLD_CELLCOMMENT,Properties.Localizable.StrCellComment,IconSet.ffld_tb_comment,string.Empty,true,true,
                new List<KeyGesture>(){new KeyGesture(Key.T,ModifierKeys.Control)}),
        };

        /// <summary>
        /// Binds a native item id to its title, icon, flags, shortcuts and optional post-insert
        /// action, and forwards each query or action to the native editor for that id.
        /// </summary>
        private class CmdPair
        {
            readonly int id;  // cmd id in dll
            public readonly string title;
            public readonly ResourceKey imageKey;
            public readonly string ContextMenuPath = string.Empty;
            public readonly bool canCheck;  // is this a command that can be toggled
            public readonly bool canInsert;// is this a command used to insert items
            public readonly IEnumerable<KeyGesture> shortcut; // the shortcut
            readonly Action<K5EditFFLD> postAction;  // the action to be executed after execution
            /// <param name="_id">the command id in dll</param>
            /// <param name="_title">the description </param>
            /// <param name="_imageKey">the item image key</param>
            /// <param name="_postAction">The action to be executed after execution</param>
            public CmdPair(int _id, string _title, ResourceKey _imageKey, string _contextMenuPath, bool _canCheck, bool _canInsert,
                IEnumerable<KeyGesture> _shortcut, Action<K5EditFFLD> _postAction = null)
            {
                this.id = _id;
                this.title = _title;
                this.ContextMenuPath = _contextMenuPath;
                this.canCheck = _canCheck;
                this.canInsert = _canInsert;
                this.imageKey = _imageKey;
                this.shortcut = _shortcut;
                postAction = _postAction;
            }
            /// <summary>
            /// Return true if this item can be inserted to the editor.
            /// </summary>
            /// <param name="control"></param>
            /// <returns></returns>
            public bool IsEnabled(K5EditFFLD control)
            {
                // Asks the native editor whether this item can be inserted at the current
                // selection; a zero reply, including from no window, disables the command.
                return control.ExecuteCommand(2, new string[] { "CANINSERTFFLDITEM", id.ToString() }) != 0;
            }
            /// <summary>
            /// Return true if this item is checked
            /// </summary>
            /// <param name="control"></param>
            /// <returns></returns>
            public bool IsCheck(K5EditFFLD control)
            {
                // Checked state is read from the native editor, not from _currentMode.
                return control.IsModeOn(id);
            }

            public bool CanCheck(K5EditFFLD control)
            {
                return control.CanTurnModeOn(id);
            }

            /// <summary>
            ///  Turn on the mode that insert this item to the editor
            /// </summary>
            /// <param name="control"></param>
            public void Check(K5EditFFLD control)
            {
                // Goes through SetModeOn, so _currentMode is updated without the CurrentMode
                // change notification.
                control.SetModeOn(id);
            }
            /// <summary>
            /// Insert this item to the editor
            /// </summary>
            public bool Execute(K5EditFFLD control)
            {
                // The post-insert action runs only when the native insert reports success, so a
                // failed insert shows no tooltip.
                if (control.ExecuteCommand(2, new string[] { "INSERTFFLDITEM", id.ToString() }) != 0)
                {
                    if (postAction != null)
                        postAction(control);
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// The command to control insertion mode for ffld editor. e.g. contact mode
        /// </summary>
        private class ControlCommand_FFLD_Mode : Jalvador.PlugIns.IEC61131_3.Views.Commands.ControlCommand_Base<K5EditFFLD>
        {
            /// <summary>
            /// Cached values used only to raise property notifications when the native state
            /// actually changes.
            /// </summary>
            private bool _isEnabled;
            private bool _isChecked;
            CmdPair _pair;
            public ControlCommand_FFLD_Mode(K5EditFFLD control, CmdPair cmdPair)
                : base(control, cmdPair.title, cmdPair.imageKey, null)
            {
                // Mode commands appear in the toolbar but not in the context menu, and get no
                // shortcut (null is passed to the base).
                this.AppearsInContextMenu = false;
                this._pair = cmdPair;
                _isEnabled = IsEnabled;
                _isChecked = IsChecked;
                this.ContextMenuPath = _pair.ContextMenuPath;
            }

            public override bool IsCheckable
            {
                get { return true; }
            }
            public override bool IsEnabled
            {
                // Enabled state comes from CanCheck, not from CANINSERTFFLDITEM.
                get { return _pair.CanCheck(_control); }
            }
            public override bool IsChecked
            {

                get
                {
                    return _pair.IsCheck(_control);
                }
                set
                {
                    // Only switching a mode on is acted on; setting false is ignored, since
                    // turning a mode off happens by selecting another one.
                    if (value && IsChecked != value)
                    {
                        _pair.Check(_control);
                    }
                }
            }

            protected override void DoExecute()
            {
                this._pair.Check(this._control);
            }

            /// <summary>
            /// Re-queries the native editor on each state update and raises IsEnabled or IsChecked
            /// only when the value differs from the cache.
            /// </summary>
            protected override void OnUpdateState()
            {
                base.OnUpdateState();
                var newValue = IsEnabled;
                if (_isEnabled != newValue)
                {
                    _isEnabled = newValue;
                    NotifyPropertyChanged("IsEnabled");
                }
                newValue = IsChecked;
                if (_isChecked != newValue)
                {
                    _isChecked = newValue;
                    NotifyPropertyChanged("IsChecked");
                }
            }
        }
        /// <summary>
        /// The command to control insertion item such as function block,jump,comment etc.
        /// </summary>
        private class ControlCommand_FFLD_Insert : Jalvador.PlugIns.IEC61131_3.Views.Commands.ControlCommand_Base<K5EditFFLD>
        {
            /// <summary>
            /// Cached so IsEnabled is raised only when the native reply changes.
            /// </summary>
            private bool _isEnabled;
            CmdPair _pair;
            public ControlCommand_FFLD_Insert(K5EditFFLD control, CmdPair cmdPair)
                : base(control, cmdPair.title, cmdPair.imageKey, cmdPair.shortcut)
            {
                // Insert commands carry the table's shortcuts and stay out of the toolbar, where
                // the matching mode command appears instead.
                this.AppearsInToolBar = false;
                _pair = cmdPair;
                _isEnabled = IsEnabled;
                this.ContextMenuPath = _pair.ContextMenuPath;
            }
            public override bool IsEnabled
            {
                get { return _pair.IsEnabled(_control); }
            }
            protected override void DoExecute()
            {
                // The success result is discarded; a failed insert leaves the editor unchanged.
                _pair.Execute(_control);
            }
            protected override void OnUpdateState()
            {
                base.OnUpdateState();
                // Polls CANINSERTFFLDITEM each update and raises the notification only on change.
                var newValue = IsEnabled;
                if (_isEnabled != newValue)
                {
                    _isEnabled = newValue;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// The toolbox "Block" item: a function block component built from the container lookup
        /// below, shown under the localized block name and icon.
        /// </summary>
        private class FFLDBlockToolBoxComponent : FunctionBlockToolBoxComponent
        {
            /// <summary>
            /// Passes the container's lookup result for "&amp;" to the base component; it is not
            /// checked for null here.
            /// </summary>
            public FFLDBlockToolBoxComponent(IECContainer container)
                : base(container.GetFunctionOrBlock(null, "&"), null)
            {
            }
            public override String Name
            {
                get { return Properties.Localizable.StrBlock; }
            }

            public override String Comment
            {
                // Comment and Description both repeat the localized block name.
                get { return Name; }
            }

            public override String Description
            {
                get { return Name; }
            }

            public override  ResourceKey IconKey { 
                get{ return IconSet.ffld_tb_block;}
            }
        }
    }
}
