/*
 * Hosts the native FBD/LD diagram editor from W5EditFBD.dll inside a K5ItemViewBase view. Almost
 * every action becomes a string array sent with the view's window handle to the native entry point
 * K5ExecuteCommandW. The nested ControlCommand_Mode buttons ask the native editor whether each
 * drawing mode is on or allowed, and switch it through the CurrentMode property. That property
 * raises the change notification the buttons listen for. After the control is created, editor
 * settings are pushed to it, and the first UpdateControlState puts it in select mode. Text is
 * normalized so an empty diagram is always represented by EmptyText, and toolbox entries carry
 * fixed snippets in that same text format.
 */
namespace Jalvador.PlugIns.IEC61131_3.Views
{
    using Models;
    using static Models.CodeElement;
    using Properties;
    using SharedLibrary;
    using SharedLibrary.ToolBox;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using Themes;
    using Jalvador.PlugIns.IEC61131_3.Views.Commands;
    using Windows.Native;

    public class K5EditFBD : K5ItemViewBase, IToolBoxContentProvider
    {
        /// <summary>
        /// Returns a pointer to a UTF-16 class name owned by the native library; GetClassName
        /// copies it into a managed string.
        /// </summary>
        [DllImport("W5EditFBD.dll", EntryPoint = "K5GetClassName", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr _GetClassName();

        /// <summary>
        /// K5ExecuteCommand and K5ExecuteCommandPtr bind the same native export; this one marshals
        /// managed strings as Unicode, the Ptr variant passes pointers the caller has already
        /// prepared.
        /// </summary>
        [DllImport("W5EditFBD.dll", EntryPoint = "K5ExecuteCommandW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int K5ExecuteCommand(IntPtr hWnd, int argc, string[] argv);

        [DllImport("W5EditFBD.dll", EntryPoint = "K5ExecuteCommandW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int K5ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv);

        /// <summary>
        /// Text stored for an empty diagram; the Text accessors and ClearContents substitute it for
        /// null or empty content.
        /// </summary>
        public const string EmptyText = "#info=WSED1EDT\r\n#endinfo\r\n";
        /// <summary>
        /// Cleared by the first UpdateControlState so the forced switch to select mode happens once
        /// per instance.
        /// </summary>
        bool _isFirstUpdate = true;
        /// <summary>
        /// Updated only by SetModeOn; IsChecked on the mode buttons asks the native editor instead
        /// of reading this field.
        /// </summary>
        uint _currentMode;
        /// <summary>
        /// Mode numbers are sent as decimal strings in the Check, IsCheck and CanCheck commands,
        /// e.g. FBD_ADD_COIL becomes "12".
        /// </summary>
        const int FBD_SELECT = 0;
        const int FBD_ADD_FB = 1;
        const int FBD_ADD_VAR = 2;
        const int FBD_ADD_COMMENT = 3;
        const int FBD_ADD_ARC = 4;
        const int FBD_ADD_CORNER = 5;
        const int FBD_ADD_BREAK = 6;
        const int FBD_ADD_LABEL = 7;
        const int FBD_ADD_JUMP = 8;
        const int FBD_ADD_LEFTRAIL = 9;
        const int FBD_ADD_CONTACT = 10;
        const int FBD_ADD_OR = 11;
        const int FBD_ADD_COIL = 12;
        const int FBD_ADD_RIGHTRAIL = 13;
        const int FBD_ADDRULE = 15;
        const int SYM_VERT = 1;
        const int SYM_HORZ = 2;
        /// <summary>
        /// Names passed as the second argument of each FBDToolBoxComponent; left and right rails
        /// share RAIL.
        /// </summary>
        const string VARIABLE = "Variables";
        const string BLOCK = "Calling_a_function_block";
        const string COMMENT = "Comment";
        const string CORNER = "Corner";
        const string BREAK = "Break";
        const string LABEL = "Labels";
        const string JUMP = "Jumps_JMP_JMPC_JMPNC_JMPCN";
        const string RAIL = "Power_Rails";
        const string CONTACT = "Contacts";
        const string OR = "OR";
        const string COIL = "Coils";

        /// <summary>
        /// Uses the runtime type name, so a derived editor class gets its own toolbox id.
        /// </summary>
        public virtual string ToolBoxId
        {
            get { return this.GetType().Name; }
        }

        public K5EditFBD(IECObjectPOU_FBD program)
            : base(program)
        {
        }

        public override Target Target
        {
            get
            {
                return Target.Program_FBD;
            }
        }

        /// <summary>
        /// SetDefaultBlock and ApplyEditorSettings run only after the base handler has finished;
        /// both end in native commands, and ExecuteCommand sends nothing while Hwnd is zero.
        /// </summary>
        protected override void OnControlCreated()
        {
            base.OnControlCreated();
            SetDefaultBlock();
            ApplyEditorSettings();
        }

        /// <summary>
        /// Constructor for an FBD body owned by an SFC chart; the load/save delegates, parent
        /// editor and child type and id are handed to the base view.
        /// </summary>
        public K5EditFBD(IECObjectPOU_SFC program,
            LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave, K5EditSFC sfcParent,
            IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID)
            : base(program, _sfcLoad, _sfcSave, sfcParent, sfcChildType, sfcChildID, 3)
        {
        }

        /// <summary>
        /// Sends "IsCheck" with the mode; any nonzero reply means on. With no window or a failed
        /// call the wrappers return 0, so this reads as off.
        /// </summary>
        bool IsModeOn(uint mode)
        {
            string[] args = { "IsCheck", mode.ToString() };
            return ExecuteCommand(args.Length, args) != 0;
        }

        /// <summary>
        /// Same protocol with "CanCheck"; a 0 reply, including a failed or unsent call, disables
        /// the matching mode button.
        /// </summary>
        bool CanTurnModeOn(uint mode)
        {
            string[] args = { "CanCheck", mode.ToString() };
            return ExecuteCommand(args.Length, args) != 0;
        }

        /// <summary>
        /// The field is written before the command is sent, so it changes even when Hwnd is zero
        /// and nothing reaches the editor.
        /// </summary>
        void SetModeOn(uint mode)
        {
            string[] args = { "Check", mode.ToString() };
            _currentMode = mode;
            ExecuteCommand(args.Length, args);
        }

        /// <summary>
        /// The setter raises "CurrentMode", which every ControlCommand_Mode turns into an IsChecked
        /// notification so all mode buttons refresh together.
        /// </summary>
        uint CurrentMode
        {
            get
            {
                return _currentMode;
            }
            set
            {
                SetModeOn(value);
                NotifyPropertyChanged("CurrentMode");
            }
        }

        /// <summary>
        /// Called only by ControlCommand_ShowOrder; the native return value is ignored.
        /// </summary>
        private void ShowHideOrder()
        {
            ExecuteCommand(3, new string[] { "DISPLAYFBDORDER", "0", "0" });
        }

        /// <summary>
        /// Select mode is forced after the base update has run, and later calls only pass through
        /// to the base.
        /// </summary>
        public override void UpdateControlState(bool force)
        {
            base.UpdateControlState(force);
            if (_isFirstUpdate)
            {
                _isFirstUpdate = false;
                SetModeOn(FBD_SELECT);
            }
        }

        /// <summary>
        /// Claims only IECObjectPOU_FBD objects; SFC objects hosted through the second constructor
        /// are not reported here.
        /// </summary>
        public override bool IsDefaultEditorFor(IECObject prog)
        {
            return (prog is IECObjectPOU_FBD);
        }

        protected override void OnDispose(bool isDisposing)
        {
            base.OnDispose(isDisposing);
        }

        /// <summary>
        /// Sends message 0x0492 straight to the editor window with the default FB size in wParam,
        /// then four string commands whose values are built with ToString.
        /// </summary>
        public override void ApplyEditorSettings()
        {
            base.ApplyEditorSettings();
            User32.SendMessage(Hwnd, 0x0492, new IntPtr(EditorSettings.Default.FBD_DefaultFBSize), IntPtr.Zero);
            ExecuteCommand(2, new string[] { "SETAUTOREMOVEVARIABLE", EditorSettings.Default.AutoRemoveVars.ToString() });
            ExecuteCommand(2, new string[] { "UnderlineGlobal", "1" });
            ExecuteCommand(2, new string[] { "InsertVarAfterInsertFB", EditorSettings.Default.PromptForInstance.ToString() });
            ExecuteCommand(2, new string[] { "SetDefaultFBWidth", "-1" });
        }

        /// <summary>
        /// A null pointer from the native side yields an empty string rather than null.
        /// </summary>
        protected override string GetClassName()
        {
            IntPtr p = _GetClassName();
            if (p == IntPtr.Zero)
            {
                return string.Empty;
            }
            return Marshal.PtrToStringUni(p);
        }

        /// <summary>
        /// Any exception from the native call is swallowed, so a 0 result covers both a native 0
        /// and a call that could not be made.
        /// </summary>
        internal static int ExecuteCommand(IntPtr hWnd, int argc, string[] argv)
        {
            try
            {
                return K5ExecuteCommand(hWnd, argc, argv);
            }
            catch (Exception) { }
            return 0;
        }

        internal static int ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv)
        {
            try
            {
                return K5ExecuteCommandPtr(hWnd, argc, argv);
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// The instance overloads supply this view's own window handle and return 0 without calling
        /// native code while no window exists.
        /// </summary>
        public override int ExecuteCommand(int argc, string[] argv)
        {
            if (Hwnd != IntPtr.Zero)
            {
                return ExecuteCommand(Hwnd, argc, argv);
            }
            return 0;
        }

        public override int ExecuteCommandPtr(int argc, IntPtr[] argv)
        {
            if (Hwnd != IntPtr.Zero)
            {
                return ExecuteCommandPtr(Hwnd, argc, argv);
            }
            return 0;
        }

        /// <summary>
        /// With a selected symbol, e.g. "TON", the keyword is "IEC/TON"; with none, it falls back
        /// to the general FBD editing page.
        /// </summary>
        public override string HelpKeyword
        {
            get
            {
                string symb = GetSelectedSymbol();

                if (!string.IsNullOrEmpty(symb))
                    return "IEC/" + symb;
                else
                    return "IEC/Editing_FBD_Programs";
            }
        }

        /// <summary>
        /// Asks the native editor to drop its selection; the result is not checked.
        /// </summary>
        public override void SelectNone()
        {
            ExecuteCommand(1, new string[] { "DeselectAll" });
        }

        /// <summary>
        /// Handles one case itself: the focus notification wrapped in WM_COMMAND, where the high
        /// word of wParam is the notification code and the low word the control id. Example: wParam
        /// 0x00030065 gives code 3 and id 101, and is handled only if this view's ID is 101. All
        /// other messages go to the base.
        /// </summary>
        public override void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            const int NM_SETFOCUS = 3;

            // respond to the focus notification sent with WM_COMMAND.
            if (msg == 0x0111)
            {      // WM_COMMAND
                // Casting through int keeps the low 32 bits as an unsigned value, so the shift by
                // 16 reads the high word without sign extension.
                uint wparam = (uint)(int)wParam;
                if (wparam >> 16 == NM_SETFOCUS)
                {
                    // Control has recieved the focus
                    if ((wparam & 0xFFFF) == ID.ToInt32())
                    {
                        // Update status
                        if (HasSelection && !IsReadOnly)
                            Status = Localizable.StrShiftArrowToMoveSelection;
                        else
                            Status = string.Empty;
                        // Returning here keeps this notification from reaching base.WndProc.
                        return;
                    }
                }
            }

            base.WndProc(msg, wParam, lParam);
        }

        /// <summary>
        /// Registers edit, debug and control commands on the base collections; each
        /// ControlCommand_Mode is tied to one mode constant above.
        /// </summary>
        protected override void InitCommands()
        {
            InitCommandBindings();
            InitCommonEditCommands();
            _editCommands.Add(new ControlCommand_ZoomIn(this));
            _editCommands.Add(new ControlCommand_ZoomOut(this));
            _editCommands.Add(new ControlCommand_Grid(this));
            InitCommonDebugCommands();
            _controlCommands.Add(new ControlCommand_SelectVar(this, Localizable.Cmd_SelectVar, null, false));
            _controlCommands.Add(new ControlCommand_DefineVar(this, Localizable.CmdDefineNewVar, false));
            _controlCommands.Add(new ControlCommand_SelectFunctionBlock(this, false));
            _controlCommands.Add(new ControlCommand_Edit_RenameSymbol(this, false));

            // Add Watch is only offered when the containing project is not a library.
            if (!Model.Container.IsLibrary)
            {
                _controlCommands.Add(new ControlCommand_Debug_AddWatch(this, false));
            }
            _controlCommands.Add(new ControlCommand_Edit_GoToDefinition(this, false));
            _controlCommands.Add(new ControlCommand_FindAllReferences(this, false));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_SELECT, Localizable.FBDSelect, ControlCommand_Mode.image_Select));
            _controlCommands.Add(new ControlCommand_Edit_ToggleItemStyle(this, false));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_VAR, Localizable.FBDAddVar, ControlCommand_Mode.image_Var));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_FB, Localizable.FBDAddFB, ControlCommand_Mode.image_FB));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_ARC, Localizable.FBDInsertConnection, ControlCommand_Mode.image_Arc));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_CORNER, Localizable.FBDAddCorner, ControlCommand_Mode.image_Corner));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_CONTACT, Localizable.FBDAddContact, ControlCommand_Mode.image_Contact));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_COIL, Localizable.FBDAddCoil, ControlCommand_Mode.image_Coil));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_BREAK, Localizable.FBDAddBreak, ControlCommand_Mode.image_Break));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_COMMENT, Localizable.FBDAddComment, ControlCommand_Mode.image_Comment));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_LABEL, Localizable.FBDAddLabel, ControlCommand_Mode.image_Label));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_JUMP, Localizable.FBDAddJump, ControlCommand_Mode.image_Jump));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_LEFTRAIL, Localizable.FBDAddLeftRail, ControlCommand_Mode.image_LRail));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_RIGHTRAIL, Localizable.FBDAddRightRail, ControlCommand_Mode.image_RRail));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_OR, Localizable.FBDAddOr, ControlCommand_Mode.image_Or));
            _controlCommands.Add(new ControlCommand_ShowOrder(this));
            _controlCommands.Add(new ControlCommand_Mode(this, FBD_ADDRULE, Localizable.FBDAddRule, ControlCommand_Mode.image_Link));
        }

        /// <summary>
        /// The getter never yields null or empty. The setter normalizes the value first and writes
        /// the base text only when it differs from the normalized current text, so setting "" on an
        /// empty diagram does nothing.
        /// </summary>
        public override string Text
        {
            get
            {
                string editorText = base.Text;
                if (string.IsNullOrEmpty(editorText))
                {
                    editorText = EmptyText;
                }
                return editorText;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = EmptyText;
                }
                if (value != Text)
                {
                    base.Text = value;
                }
            }
        }

        /// <summary>
        /// Goes through the Text setter, so nothing is written when the diagram is already empty.
        /// </summary>
        public override void ClearContents()
        {
            Text = EmptyText;
        }

        public UIElement ToolBoxContent
        {
            get { return DefaultToolBoxContent.Content; }
        }

        /// <summary>
        /// Each component gets a label, a name constant, a fixed GUID, a one-element snippet in the
        /// same text format as EmptyText, a tooltip, an icon and the collection it belongs to. The
        /// two rails share the RAIL name but have different GUIDs and snippets.
        /// </summary>
        public override ToolBoxCategory CreateControlToolBoxCategory()
        {
            ObservableCollectionEx<IToolBoxComponent> tbcl = new ObservableCollectionEx<IToolBoxComponent>();

            // FBD
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrVariable, VARIABLE,
                "728A47D8-EA46-4139-9E52-B0894DA8B9B5",
                "#info=WSED1EDT\r\n@VAR:2,Y=N,P=(0,0),S=(8,1),C=(1,1)\r\n#endinfo",
                Localizable.StrVariable, IconSet.FBD_Variable_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrBlock, BLOCK,
                "E2B92991-0680-47F8-BBCA-41DBEC0D812C",
                "#info=WSED1EDT\r\n@BOX:44,Y=N,P=(7,6),S=(19,3),C=(2,1)\r\n#endinfo",
                Localizable.StrBlock, IconSet.FBD_Block_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrComment, COMMENT,
                "45CC4F1C-EED6-4AFF-B600-9BBFA6A98CF4",
                "#info=WSED1EDT\r\n@TXT:2,Y=C1081088,P=(0,0),S=(8,3),C=(1,1)\r\n#endinfo",
                Localizable.StrComment, IconSet.FBD_Comment_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrCorner, CORNER,
                "4B99E623-5E23-49E5-A7C5-2C42CB7D140D",
                "#info=WSED1EDT\r\n@BOX:13,Y=N,P=(0,0),S=(1,1),C=(1,1),X={\\div}\r\n#endinfo",
                Localizable.StrCorner, IconSet.FBD_Corner_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrBreak, BREAK,
                "7B4DAF57-D115-4D7F-A497-E4B9579312CD",
                "#info=WSED1EDT\r\n@BRK:17,Y=C1081088,P=(0,0),S=(45,1),C=(0,0)\r\n#endinfo",
                Localizable.StrBreak, IconSet.FBD_Break_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrLabel, LABEL,
                "EE61ABEC-915F-4492-825A-9460731D97A4",
                "#info=WSED1EDT\r\n@LAB:19,Y=N,P=(0,0),S=(8,1),C=(0,0)\r\n#endinfo",
                Localizable.StrLabel, IconSet.FBD_Label_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrJump, JUMP,
                "8E0D13E7-273B-45AF-AE9B-7A5FEA6F9BEE",
                "#info=WSED1EDT\r\n@JMP:22,Y=N,P=(0,0),S=(5,1),C=(1,1)\r\n#endinfo",
                Localizable.StrJump, IconSet.FBD_Jump_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrLeftRail, RAIL,
                "65E846A7-9061-4BFC-ABF6-6E53B596BFD7",
                "#info=WSED1EDT\r\n@LPR:24,Y=N,P=(0,0),S=(1,8),C=(0,1)\r\n#endinfo",
                Localizable.StrLeftRail, IconSet.FBD_LeftRail_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrContact, CONTACT,
                "D2F9947A-DD97-4B2E-858F-3D935E059BF3",
                "#info=WSED1EDT\r\n@CTD:31,Y=N,P=(0,0),S=(2,2),C=(1,1)\r\n#endinfo",
                Localizable.StrContact, IconSet.FBD_Contact_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrOR, OR,
                "404DA450-7716-45FC-939E-8994217E61F2",
                "#info=WSED1EDT\r\n@ORR:33,Y=N,P=(0,0),S=(1,8),C=(1,1)\r\n#endinfo",
                Localizable.StrOR, IconSet.FBD_OR_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrCoil, COIL,
                "7D7A52A5-7E8C-4866-83C1-30D9FCFDCE43",
                "#info=WSED1EDT\r\n@RLD:35,Y=N,P=(0,0),S=(2,2),C=(1,1)\r\n#endinfo",
                Localizable.StrCoil, IconSet.FBD_Coil_ToolBox, tbcl));
            tbcl.Add(new FBDToolBoxComponent(Localizable.StrRightRail, RAIL,
                "DE4AB5ED-1444-45AE-A1FA-B8DF8F8B43D2",
                "#info=WSED1EDT\r\n@RPR:38,Y=N,P=(0,0),S=(1,8),C=(1,0)\r\n#endinfo",
                Localizable.StrRightRail, IconSet.FBD_RightRail_ToolBox, tbcl));
            return new ToolBoxCategory(Localizable.StrFBDTools, tbcl);
        }

        public void ResetToolBox()
        { }

        /// <summary>
        /// Checkable toolbar command for one drawing mode; its checked and enabled states come from
        /// the native editor each time, and _wasOn and _wasEnabled only decide when OnUpdateState
        /// raises change notifications.
        /// </summary>
        class ControlCommand_Mode : ControlCommand_Base<K5EditFBD>
        {
            bool _wasOn;
            bool _wasEnabled;
            uint _mode;

            public static readonly ResourceKey image_Select = IconSet.tb_fbdbutselect;
            public static readonly ResourceKey image_FB = IconSet.tb_fbdbutblock;
            public static readonly ResourceKey image_Var = IconSet.tb_fbdbutvar;
            public static readonly ResourceKey image_Comment = IconSet.tb_fbdbutcomment;
            public static readonly ResourceKey image_Arc = IconSet.tb_fbdbutline;
            public static readonly ResourceKey image_Corner = IconSet.tb_fbdbutcorner;
            public static ResourceKey image_Break = IconSet.tb_fbdbutbreak;
            public static readonly ResourceKey image_Label = IconSet.tb_fbdbutlabel;
            public static readonly ResourceKey image_Jump = IconSet.tb_fbdbutjump;
            public static readonly ResourceKey image_LRail = IconSet.tb_fbdbutleftrail;
            public static readonly ResourceKey image_Contact = IconSet.tb_fbdbutcontact;
            public static readonly ResourceKey image_Or = IconSet.tb_fbdbutorrail;
            public static readonly ResourceKey image_Coil = IconSet.tb_fbdbutcoil;
            public static readonly ResourceKey image_RRail = IconSet.tb_fbdbutrightrail;
            public static readonly ResourceKey image_Link = IconSet.FBD_Link;

            /// <summary>
            /// _mode must be set before IsChecked and IsEnabled are read, since both query the
            /// native editor for that mode; if the window does not exist yet, both start as false.
            /// </summary>
            public ControlCommand_Mode(K5EditFBD control, uint mode, string text, ResourceKey imageKey)
                : base(control, text, imageKey, null)
            {
                _mode = mode;
                _wasOn = IsChecked;
                _wasEnabled = IsEnabled;
            }

            /// <summary>
            /// Reacts only to the editor's "CurrentMode" notification, raised when any mode button
            /// switches the mode.
            /// </summary>
            protected override void OnControlPropertyChanged(string name)
            {
                if (string.Compare(name, "CurrentMode") == 0)
                {
                    NotifyPropertyChanged("IsChecked");
                }
            }

            public uint Mode
            {
                get
                {
                    return _mode;
                }
            }

            public override bool IsEnabled
            {
                get
                {
                    // Needs both an editable container and a nonzero CanCheck reply, so it is
                    // false whenever the native call is not made.
                    return _control.Model.Container.IsEditable && _control.CanTurnModeOn(_mode);
                }
            }

            public override bool IsCheckable
            {
                get
                {
                    return true;
                }
            }

            public override bool IsChecked
            {
                get
                {
                    return _control.IsModeOn(_mode);
                }
                // The assigned value is ignored: setting false on a checked button executes and
                // selects the same mode again.
                set
                {
                    Execute(null);
                    NotifyPropertyChanged("IsChecked");
                }
            }

            /// <summary>
            /// Going through the CurrentMode setter, rather than SetModeOn, makes the change
            /// notification reach every mode button.
            /// </summary>
            protected override void DoExecute()
            {
                _control.CurrentMode = _mode;
            }

            /// <summary>
            /// Polls the native state on each update and notifies only on a change, so bindings are
            /// not refreshed needlessly.
            /// </summary>
            protected override void OnUpdateState()
            {
                base.OnUpdateState();
                bool isOn = _control.IsModeOn(_mode);
                if (isOn != _wasOn)
                {
                    _wasOn = isOn;
                    NotifyPropertyChanged("IsChecked");
                }
                // IsEnabled is evaluated twice when it changes, each time calling CanCheck in the
                // native editor.
                if (_wasEnabled != IsEnabled)
                {
                    _wasEnabled = IsEnabled;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Plain command that always runs ShowHideOrder; it is enabled even when the container is
        /// not editable and is never shown as checked.
        /// </summary>
        class ControlCommand_ShowOrder : ControlCommand_Base<K5EditFBD>
        {
            public ControlCommand_ShowOrder(K5EditFBD control)
            : base(control, Localizable.Cmd_ShowOrder, imageKey, null)
            { }

            public override bool IsEnabled
            {
                get
                {
                    return true;
                }
            }

            public override bool IsCheckable
            {
                get
                {
                    return false;
                }
            }

            protected override void DoExecute()
            {
                _control.ShowHideOrder();
            }

            /// <summary>
            /// Being a static field, it is initialized before any constructor passes it to the base
            /// command.
            /// </summary>
            static readonly ResourceKey imageKey = IconSet.FBD_Order;
        }
    }
}
