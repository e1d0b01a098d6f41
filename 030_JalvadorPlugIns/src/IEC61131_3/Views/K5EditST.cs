using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Models;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;
using Jalvador.SharedLibrary;
using static Jalvador.PlugIns.IEC61131_3.Models.CodeElement;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.TextEditing;
using ICSharpCode.AvalonEdit.Document;
using System.Windows.Threading;
using Windows.Native;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class K5EditST : K5ItemViewBase, IToolBoxContentProvider, IFindReplaceTextProvider
    {

        private const int WM_CTRL_VALUEINTEXT = 0x0400 + 133;

        /// <summary>
        /// Code snippets loaded from the embedded snippet definitions.
        /// </summary>
        private static Snippets _snippets;

        #region Edit control specific routines
        [DllImport("W5EditST.dll", EntryPoint = "K5GetClassName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern IntPtr _GetClassName();

        [DllImport("W5EditST.dll", EntryPoint = "K5ExecuteCommandW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int K5ExecuteCommand(IntPtr hWnd, int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1), In] string[] argv);

        [DllImport("W5EditST.dll", EntryPoint = "K5ExecuteCommandW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int K5ExecuteCommandPtr(IntPtr hWnd, int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysUInt, SizeParamIndex = 1), In] IntPtr[] argv);


        #endregion

        #region IToolBoxContentControl members

        public virtual string ToolBoxId
        {
            get
            {
                return GetType().Name;
            }
        }
        #endregion

        /// <summary>
        /// Remembered state of the value-in-text display.
        /// </summary>
        private bool _showValueInText = true;

        #region Constructors
        public K5EditST(IECObjectPOU_ST program)
          : base(program)
        {
        }

        public K5EditST(IECObjectPOU_IL program)
            : base(program)
        {
        }

        protected K5EditST(IECObjectGroup group)
            : base( group)
        {
        }

        public K5EditST(IECObjectPOU_SFC program, LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave, K5EditSFC sfcParent, IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID)
            : base(program, _sfcLoad, _sfcSave, sfcParent, sfcChildType, sfcChildID, 1)
        {
        }
        #endregion

        #region Overrides

        public override Target Target => Target.Program_ST;

        protected override void OnControlCreated()
        {
            base.OnControlCreated();
        }

        /// <summary>
        /// Function updates value-in-text depending on the edit-mode and debug-mode
        /// </summary>
        private void UpdateValueInText()
        {
            // Outside debug mode the values are always hidden, whatever the user chose; in debug
            // mode the remembered choice is applied again.
            if (!IsDebugMode)
            {
                // Hide all the symbol values
                SetValueInText(false, false);
                RedrawControl();
                return;
            }

            // Show symbol values depending on the value that was originally saved
            SetValueInText(_showValueInText, false);
            RedrawControl();
        }

        /// <summary>
        /// Function updates control state on the view activated events.
        /// </summary>
        /// <param name="force">Force updating the control.</param>
        public override void UpdateControlState(bool force)
        {
            base.UpdateControlState(force);

            UpdateValueInText();

            // The auto-complete hint is shown only when the text can be edited.
            Status = IsReadOnly ? string.Empty : Localizable.StrCtrlSpaceToShowAutoComplete;
        }

        public override void ApplyEditorSettings()
        {
            base.ApplyEditorSettings();

            // Set line numbers
            User32.SendMessage(Hwnd, 0x0400u + 147u, new IntPtr(((EditorSettings.Default.ShowLineNumbers != false) ? 1 : 0)), IntPtr.Zero);
        }

        /// <summary>
        /// Function sets the debug mode on the program.
        /// </summary>
        public override bool IsDebugMode
        {
            get { return base.IsDebugMode; }
            set
            {
                base.IsDebugMode = value;
                // The base setter must run first so that UpdateValueInText reads the new debug
                // state.
                UpdateValueInText();
            }
        }

        /// <summary>
        /// Function disposes the K5EDIT control.
        /// </summary>
        /// <param name="isDisposing">Flag identifying if the function caller is Dispose or Finalizer.</param>
        protected override void OnDispose(bool isDisposing)
        {
            base.OnDispose(isDisposing);
        }

        /// <summary>
        /// Function returns the string from GetClassName call.
        /// </summary>
        /// <returns></returns>
        protected override string GetClassName()
        {
            IntPtr p_class_name = _GetClassName();

            // A null pointer from the native DLL yields an empty class name instead of throwing.
            if (p_class_name == IntPtr.Zero)
            {
                return "";
            }
            else
            {
                return Marshal.PtrToStringUni(p_class_name);
            }
        }
        #endregion

        #region K2EditSTBase abstract methods
        /// <summary>
        /// Gets the help keyword associated with the current state of this model item.
        /// </summary>
        /// <value>The help keyword.</value>
        public override string HelpKeyword
        {
            get
            {
                string strWord = GetSelectedSymbol();
                if (!string.IsNullOrEmpty(strWord))
                {
                    return "IEC/" + strWord;
                }
                else
                {
                    // Without a selected symbol, the help topic depends on whether the model is an
                    // IL or an ST program.
                    if (Model as IECObjectPOU_IL != null)
                    {
                        return "IEC/Editing_IL_Programs";
                    }
                    else
                    {
                        return "IEC/Editing_ST_Programs";
                    }


                }
            }
        }

        /// <summary>
        /// Value-in-text is turned off before saving and restored afterwards, so the save is done
        /// with the values hidden. The flag passed is false so the remembered user preference is
        /// not overwritten by this temporary state.
        /// </summary>
        public override void OnSaveContents()
        {
            // When saving contents in edit we always hide value in text
            // but we remember the old state, so we could restore it
            bool bValueInText = GetValueInText();
            // This must run before the base save; moving it after the save would mean saving with
            // the live values still shown.
            SetValueInText(false, false);

            base.OnSaveContents();
            SetValueInText(bValueInText, false);
        }

        public override bool CanSelectReplaceSymbol
        {
            get { return Model.Container.IsEditable; }
        }

        /// <summary>
        /// Function displays the IntelliSense Auto Complete list with current symbol name and type name but without any components.
        /// </summary>
        public override void SelectReplaceSymbol(string text)
        {
            // Get the symbol name.
            string command;

            string strType;
            string strName;

            command = "GetSymbolName";
            // The native command returns a pointer to a UTF-16 string in its int result. A zero
            // result, which includes a failed call, gives a null string.
            strName = Marshal.PtrToStringUni(new IntPtr(ExecuteCommand(1, new string[] { command })));

            command = "GetTypeName";
            strType = Marshal.PtrToStringUni(new IntPtr(ExecuteCommand(1, new string[] { command })));

            // Text passed in by the caller takes priority over the symbol under the caret, and the
            // current type name narrows the list.
            DisplayIntellisense(string.IsNullOrEmpty(text) ? strName : text, IntellisenseComponents.AllSymbols, strType, Localizable.Cmd_SelectVar);
        }

        public override bool CanChangeBlock
        {
            get { return Model.Container.IsEditable; }
        }

        /// <summary>
        /// Function displays the auto complete for the Function Blocks.
        /// </summary>
        public override void ChangeBlock()
        {
            // get the symbol name
            string command = "GetSymbolName";
            string strName = Marshal.PtrToStringUni(new IntPtr(ExecuteCommand(1, new string[] { command })));

            DisplayIntellisense(strName, IntellisenseComponents.FunctionBlocks, "", Localizable.Cmd_SelectFunctionBlock);
        }

        public override string SelectedText
        {
            get
            {
                string command = "GetSelText";
                return Marshal.PtrToStringUni(new IntPtr(ExecuteCommand(1, new string[] { command })));
            }
        }

        public override void SelectNone()
        {
            // Selection is cleared by moving the caret to the start and then restoring it; the
            // caret is saved first so its position stays the same.
            if (HasSelection)
            {
                PushCaret();
                GoToBegginning();
                PopCaret();
            }
        }

        public override void ToggleBreakpoint()
        {
            CodeElement caretInfo = new CodeElement(Model.Container, CodeElement.Level.Line);
            GetCaret(caretInfo);

            ToggleBreakpointCore(caretInfo);
        }

        #region Updated/modified for the new implementation
        ////////////////////////////////////
        // Function: SetValueInText. Sets the value in text edit control
        public override void SetValueInText(bool set, bool rememberValue)
        {
            // The native command takes its flag as the text "1" or "0", not as a boolean string.
            string[]    argv = { "SetValueInText", set ? "1" : "0" };
            ExecuteCommand(argv.Length, argv);

            // Only calls made on the user's behalf pass true; internal hide and restore calls pass
            // false so the preference in _showValueInText survives them.
            if (rememberValue == true)
            {
                _showValueInText = set;
            }
        }
        ////////////////////////////////////
        // Function: GetValueInText. Returns the value of value-in-text flag
        public override bool GetValueInText()
        {
            int     bValue;
            string[]    argv = { "GetValueInText", "0", "0" };
            bValue = ExecuteCommand(argv.Length, argv);

            return (bValue != 0);
        }

        ////////////////////////////////////
        // Function: ExecuteCommand.  Calls the DLL with requested command
        internal static int ExecuteCommand(IntPtr hWnd, int argc, string[] argv)
        {
            int         retval;
            try
            {
                retval = K5ExecuteCommand(hWnd, argc, argv);
            }
            catch (Exception)
            {
                retval = 0;
            }
            return(retval);
        }

        internal static int ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv)
        {
            int         retval;
            try
            {
                retval = K5ExecuteCommandPtr(hWnd, argc, argv);
            }
            catch (Exception)
            {
                retval = 0;
            }
            return(retval);
        }
        #endregion
        ////////////////////////////////////
        // Function: EnableSyntax
        public override void EnableSyntax(bool enable)
        {
            // Unlike SetValueInText, this flag is passed as "True" or "False" from bool.ToString.
            string[] argv = { "ENABLESYNTAX", enable.ToString() };
            ExecuteCommand(argv.Length, argv);
        }
        /// <summary>
        /// Function executes the requested command towards the native dll.
        /// </summary>
        /// <param name="argc">Number of command parameters.</param>
        /// <param name="argv">Command parameters.</param>
        /// <returns>Result returned by the native command.</returns>
        public override int ExecuteCommand(int argc, string[] argv)
        {
            // The period of the editor was expired and non process this command
            if ((Hwnd != default(IntPtr)))
            {
                return ExecuteCommand(Hwnd, argc, argv);
            }
            return 0;
        }
        public override int ExecuteCommandPtr(int argc, IntPtr[] argv)
        {
            // The period of the editor was expired and non process this command
            if ((Hwnd != default(IntPtr)))
            {
                return ExecuteCommandPtr(Hwnd, argc, argv);
            }
            return 0;
        }

        ////////////////////////////////////
        // Function: InsertSymbol
        public override void InsertSymbol(string symbol)
        {
            string command = string.Empty;
            bool isFunctionBlock = false;
            // Functions first try to declare a new instance variable named "Inst_" followed by the
            // symbol, unique within the owning group. If that throws, or if the symbol is a
            // function block, a block call is inserted through the native "InsertFB" command
            // instead.
            if ((Model.Container.IsBlockOrFunction(Model as IECObjectPOU, symbol, out isFunctionBlock, true)))
            {
                if (!isFunctionBlock)
                {
                    try
                    {
                        // Create a new instance of the function
                        DefineInsertSymbol(symbol, ServiceManager.GetService<IECNameGenerator>().GenerateNewVariableName(string.Format("Inst_{0}", symbol), Model is IECObjectPOU ? (Model as IECObjectPOU).Group : Model.Container.FindGroup(Model.DisplayName)), true);
                        // Returning here skips the native insert, because the instance definition
                        // has already put the symbol in place.
                        return;
                    }
                    catch (Exception)
                    {
                        // Fall back to inserting the block call
                    }
                }
                command = "InsertFB";

            }
            else
            {
                command = "InsertSymbol";
            }

            // We use Custom command for inserting IEC symbol instead of just inserting text
            string[] argv = { command, symbol };
            ExecuteCommand(argv.Length, argv);

        }

        public override void GetCaret(CodeElement caretInfo)
        {
            // Call the base with project level, this will return 1 based line and 1 based col
            CodeElement elem = new CodeElement(caretInfo.Project, CodeElement.Level.Project);
            // The caret is read at project level, which gives 1-based line and column, and the
            // line is then rebased to the caller's CodeLineBase. The column is set to -1 because
            // only line-level information is kept.
            base.GetCaret(elem);
            caretInfo.SetLine(elem.GetLine(caretInfo.CodeLineBase), caretInfo.CodeLineBase);
            caretInfo.Col = -1;
        }

        public override void GetSelectionStart(ref uint x, ref uint y)
        {
            // The base call takes its arguments in the opposite order, so x and y are swapped here
            // on purpose; swapping them back would exchange line and column.
            base.GetSelectionStart(ref y, ref x);

            // Adjust for the additional space that is in the beginning of very line in the editor
            if (x > 0)
            {
                x -= 1;
            }
        }

        public override string CaretLineText => Localizable.StrLn;

        public override bool IsDefaultEditorFor(IECObject prog)
        {
            return ((prog as IECObjectPOU_ST) != null)
                || ((prog as IECObjectPOU_IL) != null);
        }

        public override void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            // Variable to indicate if the message was handled
            bool handled = false;

            switch (msg)
            {
                // Menu selection
                case MPrjWindows.WM_COMMAND:
                    // The pointer is narrowed through int first so the low 32 bits carry the
                    // command word; the low 16 bits hold the control ID and the high 16 bits the
                    // notification code. For example, 0x00050012 gives ID 0x12 and code 5.
                    uint wParamVal = (uint)(int)(wParam);
                    uint idFirstParam = wParamVal & 0xffff;
                    // Get first parameter of the WParam
                    int iWnd = base.ID.ToInt32();
                    // Only commands sent by this view's own edit control are handled; commands
                    // from other controls fall through to the default handling.
                    if (iWnd == idFirstParam)
                    {
                        // Get second parameter of the WParam
                        uint idSecondPrm = (wParamVal >> 16) & 0xffff;
                        if (idSecondPrm == (uint)EditSTMessage.MESSAGESELECTSYMBOL)
                        {
                            handled = true;
                            // Display selection box
                            SelectReplaceSymbol(string.Empty);
                        }
                    }
                    break;
            }

            // If the message was not handled continue with the default handling
            if (!handled)
            {
                // Any message not consumed above, including every message other than WM_COMMAND,
                // must still reach the base window procedure.
                base.WndProc(msg, wParam, lParam);
            }
        }

        /// <summary>
        /// Flag identifying if the commenting as allowed at the current caret position.
        /// </summary>
        /// <param name="comment">Flag identifying if the comment should be done or uncomment.</param>
        /// <returns> True - Comment is allowed; False - otherwise. </returns>
        public override bool CanCommentSelection(bool comment)
        {
            bool result = false;

            // Read-only views never allow commenting, and in that case the native check is skipped
            // entirely.
            if (IsReadOnly)
            {
                return result;
            }

            // Execute the native command for validating if the comment can be inserted into the program
            int execute;
            string[] argv = { comment ? "CanInsertComment" : "CanRemoveComment" };
            execute = ExecuteCommand(argv.Length, argv);

            result = (execute != 0) ? true : false;

            return result;
        }

        /// <summary>
        /// Function inserts comment at the caret position.
        /// </summary>
        public override void CommentSelection(bool comment)
        {
            string[]    argv = { comment ? "InsertComment" : "RemoveComment" };
            ExecuteCommand(argv.Length, argv);
        }

        /// <summary>
        /// Flag identifying if the text format is allowed at the current caret position.
        /// </summary>
        /// <returns> True - Text format is allowed; False - otherwise. </returns>
        public override bool CanIndent()
        {
            bool result = false;

            // Read-only views never allow indenting; otherwise the native control decides based on
            // the caret position.
            if (IsReadOnly)
            {
                return result;
            }

            // Execute the native command for validating if the text format can be inserted into the program
            int execute;
            string[] argv = { "CanIndent" };
            execute = ExecuteCommand(argv.Length, argv);

            result = (execute != 0) ? true : false;

            return result;
        }

        /// <summary>
        /// Function executes text format on the selected text.
        /// </summary>
        public override void Indent()
        {
            string[] argv = { "Indent" };
            ExecuteCommand(argv.Length, argv);
        }

        #endregion

        #region IItemView members
        protected override void InitCommonEditCommandBindings()
        {
            base.InitCommonEditCommandBindings();

            _commandBindings.Add(new CommandBinding(Jalvador.SharedLibrary.Commands.Cmd_SelectionComment, _commandBinder.CB_Edit_Comment, _commandBinder.CB_Edit_CanComment));
            _commandBindings.Add(new CommandBinding(Jalvador.SharedLibrary.Commands.Cmd_SelectionUnComment, _commandBinder.CB_Edit_Uncomment, _commandBinder.CB_Edit_CanUncomment));
            _commandBindings.Add(new CommandBinding(Jalvador.SharedLibrary.Commands.Cmd_TextFormat, _commandBinder.CB_Edit_Format, _commandBinder.CB_Edit_CanIndent));
        }

        protected override void InitCommands()
        {
            InitCommandBindings();

            // Init and add IItemViewCommand instances into the editor's menu...
            InitCommonEditCommands();
            _editCommands.Add(new ControlCommand_Comment(this));
            _editCommands.Add(new ControlCommand_Uncomment(this));
            _editCommands.Add(new ControlCommand_Format(this));

            // Add the new items to the Edit menu
            foreach (Snippets.SnippetSource snippet in Snippets.CodeSnippets)
            {
                _snippetCommands.Add(new ControlCommand_Snippet(this, snippet));
            }

            InitCommonDebugCommands();

            // Library containers get no value-in-text toggle or watch command, because these need
            // a debuggable program; the null entry adds a separator before the toggle.
            if (!Model.Container.IsLibrary)
            {
                _debugCommands.Add(null);
                _debugCommands.Add(new ControlCommand_ShowValueText(this));
            }

            // Init and Add IItemViewCommand instances to be used as fly-out toolbar... 
            _toolCommands.Add(new ControlCommand_SelectVar(this, Localizable.Cmd_SelectVar, null, true));
            _toolCommands.Add(new ControlCommand_DefineVar(this, Localizable.CmdDefineNewVar, true));
            _toolCommands.Add(new ControlCommand_SelectFunctionBlock(this, true));
            _toolCommands.Add(new ControlCommand_Edit_RenameSymbol(this, true));

            if (!Model.Container.IsLibrary)
            {
                _toolCommands.Add(new ControlCommand_Debug_AddWatch(this, true));
            }

            _toolCommands.Add(new ControlCommand_Edit_GoToDefinition(this, true));
            _toolCommands.Add(new ControlCommand_FindAllReferences(this, true));
        }
        #endregion

        #region IToolBoxContentProvider Members
        public UIElement ToolBoxContent
        {
            get { return DefaultToolBoxContent.Content; }
        }

        public override ToolBoxCategory CreateControlToolBoxCategory()
        {
            ObservableCollectionEx<IToolBoxComponent> tbComponents = new ObservableCollectionEx<IToolBoxComponent>();

            foreach (Snippets.SnippetSource snippet in Snippets.CodeSnippets)
            {
                tbComponents.Add(new STToolBoxComponent(snippet.Title, snippet.Shortcut, snippet.Id, snippet.Code, snippet.Title, snippet.ToolboxImageKey, tbComponents));
            }

            return new ToolBoxCategory(Localizable.StrSTTools, tbComponents);
        }

        public void ResetToolBox()
        {
        }
        #endregion

        /// <summary>
        /// Loads the snippets. Each snippet is saved in a code segment.
        /// </summary>
        private static void LoadSnippets()
        {
            var resourceDictionary = new ResourceDictionary { Source = new Uri(@"/IECProjectProvider.MPPlugIn;component/Views/Base/SnippetsResourceDictionary.xaml", UriKind.RelativeOrAbsolute) };
            // The snippet definitions come from an embedded XML resource in this assembly, and
            // their images come from the resource dictionary above.
            _snippets = new Snippets("Jalvador.PlugIns.IEC61131_3.XMLData.SnippetsDefinitions.xml", typeof(K5EditST).Assembly, MPSingletons.Controller, resourceDictionary, Localizable.ResourceManager);
        }

        /// <summary>
        /// Gets the code snippets, loading them on first use.
        /// </summary>
        /// <value>The snippets.</value>
        private static Snippets Snippets
        {
            get
            {
                // Snippets are loaded lazily on first access. This is not guarded against
                // concurrent first use, so it relies on being called from a single thread.
                if (_snippets == null)
                {
                    LoadSnippets();
                }

                return _snippets;
            }
        }

        public override IInputElement GetDefaultFocusedElement()
        {
            return ToolBoxContent;
        }
    }
}
