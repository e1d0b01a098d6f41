/*
 * Hosts a native SFC chart editor window and drives it entirely through text commands sent to the
 * K5ExecuteCommandW entry of W5EditSFC.dll; each command returns an int that is a flag, an item
 * ID, a size or the address of a Unicode string. Steps and transitions in the chart own child
 * texts (step actions, N/P0/P1 qualifiers, notes, transition conditions and notes), and these are
 * opened in separate popup views whose editor type follows the language the native core reports.
 * Static command tables built once in the static constructor turn each Level2Item into the get/set
 * command used to move text between the core and a child view. Opened children are
 * reference-counted locks on their chart item. Every instance command is dropped, returning 0,
 * while Hwnd is still zero, so native calls only take effect once the control has been created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using System.Runtime.InteropServices;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.BaseLib;

using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Themes;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;

using Level2Item = Jalvador.PlugIns.IEC61131_3.Models.IECObjectPOU_SFC.Level2Item;

namespace Jalvador.PlugIns.IEC61131_3.Views
{ 
        /// <summary>
        /// SFC program view that adds chart-specific commands, child popup editors and a toolbox
        /// category on top of K5ItemViewBase.
        /// </summary>
        public class K5EditSFC : K5ItemViewBase, IToolBoxContentProvider
    {
        #region SFC : Miscellaneous
        #region SFC Constants
        public const int W5EDITSFCLV2_NONE = 0; // Normal
        public const int W5EDITSFCLV2_STIL = 1; // ST text
        public const int W5EDITSFCLV2_LD = 2;   // LD editor
        public const int W5EDITSFCLV2_FBD = 3;  // FBD editor
        public const int W5EDITSFCLV2_FFLD = 4; // FFLD editor

        // [SPECIAL] notification ID for notification level-1 (caption change etc) 
        public const int SFC_NOTIFLVL2 = 1 ;

        // MESSAGE ID passed by level-2 editor notify (displaying condition cannot be applied to other level-2 co) 
        public const int LV2_DEFAULT = 0 ;
        public const int LV2_NOTE = 1 ;
        public const int LV2_P1 = 2 ;
        public const int LV2_N = 3;
        public const int LV2_P0 = 4 ;
        #endregion

        #region SFC Dictionaries for interacting with C core
        /// <summary>
        /// These four tables are static, shared by every SFC view, and filled once by the static
        /// constructor; each maps a child level to the command name sent to the native core for
        /// that level.
        /// </summary>
        static Dictionary<Level2Item, string> _getCodeCommands = new Dictionary<Level2Item, string>();
        static Dictionary<Level2Item, string> _setCodeCommands = new Dictionary<Level2Item, string>();
        static Dictionary<Level2Item, string> _getLangCommands = new Dictionary<Level2Item, string>();
        static Dictionary<Level2Item, string> _setLangCommands = new Dictionary<Level2Item, string>();
        #endregion

        #region SFC PlugIn Entry Points 
        // Class name obteining for GDS
        [DllImport("W5EditSFC.dll", EntryPoint = "K5GetClassName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern IntPtr _GetClassName();
        #endregion
        #endregion

        /// <summary>
        /// Both imports bind the same native entry point: this one marshals managed strings as
        /// Unicode, while the Ptr variant below hands over pointers the caller has already
        /// prepared.
        /// </summary>
        [DllImport("W5EditSFC.dll", EntryPoint = "K5ExecuteCommandW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int K5ExecuteCommand(System.IntPtr hWnd, int argc, string[] argv);
        [DllImport("W5EditSFC.dll", EntryPoint = "K5ExecuteCommandW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int K5ExecuteCommandPtr(System.IntPtr hWnd, int argc, IntPtr[] argv);

        #region STEPS, TRANSITIONS, BRANCHES
        /// <summary>
        /// GetType() returns the runtime type, so a subclass reports its own class name as its
        /// toolbox ID without overriding this.
        /// </summary>
        public virtual string ToolBoxId { get { return GetType().Name; } }

        /// <summary>
        /// Category keys passed to each SFCToolBoxComponent in CreateControlToolBoxCategory; the
        /// three branch components share PARALLEL_BRANCHES.
        /// </summary>
        private const string STEPS = "SFC_Steps";
        private const string TRANSACTION = "SFC_Transitions";
        private const string JUMP = "Jump_to_a_SFC_step";
        private const string PARALLEL_BRANCHES = "SFC_parallel_branches";
        #endregion

        #region SFC child editors 

        /// <summary>
        /// This function checks the language type of the child on which the user is currently working. 
        /// </summary>
        /// <returns> Language ID 
        ///             ed5_lang_stil = 0,
        ///             ed5_lang_stil_text,
        ///             ed5_lang_ld,
        ///             ed5_lang_fbd,
        ///             ed5_lang_ffld
        /// </returns>
        public int GetItemLanguage(uint itemID, Level2Item itemLevel)
        {
            // A level missing from _getLangCommands makes the indexer throw KeyNotFoundException;
            // the catch turns that into 0, the same value returned when no window exists yet.
            try
            {
                // Default actions and notes map to an empty command string in this table; only N,
                // P0, P1 and transition code have a named language query.
                String command = _getLangCommands[itemLevel];
                return ExecuteCommand(2, new string[] { command, itemID.ToString() });
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Retrieve the text that is displayed when a given action block, transition object or notes object is displayed in the editor
        /// </summary>
        /// <param name="itemID">Item ID of the object to get text for</param>
        /// <param name="itemLevel">Sesironi level, determines the code invoked</param>
        /// <returns>A context object that is the SFCChildContext if successful, null if any part of this call failed</returns>
        private SFCChildContext GetChildContext(uint itemID, Level2Item itemLevel)
        {
            // The native call returns the address of the item's text, so a zero return means there
            // is no text to read.
            String command = _getCodeCommands[itemLevel];
            int strAddr = ExecuteCommand(2, new string[] { command, itemID.ToString() });

            // The int return is widened to a pointer before the null check; Marshal.PtrToStringUni
            // would return null for a zero pointer anyway, but the explicit check returns early.
            IntPtr ptr = new IntPtr(strAddr);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            string strValue = Marshal.PtrToStringUni(ptr);
            // Children with empty text are treated as absent; for example a step whose N qualifier
            // has no code yields null here and ListChildContetxs adds no context for it. The text
            // itself is only used for this test and is not stored.
            if (string.IsNullOrEmpty(strValue))
            {
                return null;
            }

            // The language is captured now so CreateViewFromContext can later pick the matching
            // editor type without asking the core again.
            int iLangType = GetItemLanguage(itemID, itemLevel);

            // The context records only identity (parent, item, level) and the language; the child
            // view reloads the text itself through LoadSFC_Child when it is created.
            return new SFCChildContext
            {
                Parent = this,
                ItemID = itemID,
                Level = itemLevel,
                LangType = iLangType
            };
        }
        #endregion

        #region Overrides - Event Handlers and Lifecycle

        public override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Every M key press is marked handled after the base class has processed it, so
            // handlers that check Handled further along the route ignore it.
            if(e.Key == Key.M)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region Hibernated Child Contexts 
        /// <summary>
        /// Lists all SFC child contexts
        /// </summary>
        public List<SFCChildContext> ListChildContetxs()
        {
            // With no native window there is no chart to walk, so an empty list is returned rather
            // than null.
            List<SFCChildContext> contexts = new List<SFCChildContext>();

            // Without this early return every command below would return 0 and the walk would
            // still push and pop the caret for nothing.
            if (Hwnd == IntPtr.Zero)
            {
                return contexts;
            }

            // The caret is saved before moving to the start and restored by PopCaret at the end,
            // so the user's selection is the same after the walk as before it.
            PushCaret();
            GoToBegginning();

            // The body runs for the item under the caret before moving, so the first item after
            // GoToBegginning is examined too; the loop ends only through the break below.
            do
            {
                string[] command = { "IsSelStep" };
                uint uiIsStep = (uint)ExecuteCommand(command.Length, command);

                command = new string[] { "IsSelTrans" };
                uint uiIsTrans = (uint)ExecuteCommand(command.Length, command);

                SFCChildContext context = null;

                // A nonzero IsSelStep result is used as the selected step's ID; if both queries
                // are nonzero the step branch wins and transition children are not collected for
                // that position. Step children are added in the order default, N, notes, P0, P1.
                if (uiIsStep != 0)
                {
                    context = GetChildContext(uiIsStep, Level2Item.L2I_STEP_DEFAULT);
                    if (context != null)
                    {
                        contexts.Add(context);
                    }

                    context = GetChildContext(uiIsStep, Level2Item.L2I_STEP_N);
                    if (context != null)
                    {
                        contexts.Add(context);
                    }

                    context = GetChildContext(uiIsStep, Level2Item.L2I_STEP_NOTES);
                    if (context != null)
                    {
                        contexts.Add(context);
                    }

                    context = GetChildContext(uiIsStep, Level2Item.L2I_STEP_P0);
                    if (context != null)
                    {
                        contexts.Add(context);
                    }

                    context = GetChildContext(uiIsStep, Level2Item.L2I_STEP_P1);
                    if (context != null)
                    {
                        contexts.Add(context);
                    }
                }
                else if (uiIsTrans != 0)
                {
                    // A transition contributes at most two contexts: its condition code and its
                    // notes.
                    context = GetChildContext(uiIsTrans, Level2Item.L2I_TRAN_CODE);
                    if (context != null)
                    {
                        contexts.Add(context);
                    }

                    context = GetChildContext(uiIsTrans, Level2Item.L2I_TRAN_NOTES);
                    if (context != null)
                    {
                        contexts.Add(context);
                    }
                }

                // The caret position is read before and after NextItem(false); without looping,
                // NextItem leaves the caret in place once the last item is reached, so an
                // unchanged location is the end-of-chart signal.
                CodeElement outerBefore = new CodeElement(Model.Container, 0);
                GetCaret(outerBefore);
                NextItem(false);
                CodeElement outerAfter = new CodeElement(Model.Container, 0);
                GetCaret(outerAfter);

                // Without this comparison the loop would never end, because nothing else breaks
                // out of the do/while.
                if (outerAfter.HasSameLocation(outerBefore))
                {
                    break;
                }
            }
            while (true);

            // Restores the caret saved by PushCaret; it must run after the loop so the user's
            // selection is not lost.
            PopCaret();

            return contexts;
        }

        /// <summary>
        /// Creates an editor view appropriate to the context passed.
        /// </summary>
        public static IItemView CreateViewFromContext(SFCChildContext context)
        {
            // A context at any level without a case here yields null.
            switch (context.Level)
            {
                case Level2Item.L2I_STEP_DEFAULT:
                    return context.Parent.CreatePopupEditor_Actions(context.ItemID);
                case Level2Item.L2I_STEP_N:
                    return context.Parent.CreatePopupEditor_N(context.ItemID, context.LangType);
                case Level2Item.L2I_STEP_NOTES:
                    return context.Parent.CreatePopupEditor_Notes(context.ItemID);
                case Level2Item.L2I_STEP_P0:
                    return context.Parent.CreatePopupEditor_P0(context.ItemID, context.LangType);
                case Level2Item.L2I_STEP_P1:
                    return context.Parent.CreatePopupEditor_P1(context.ItemID, context.LangType);
                case Level2Item.L2I_TRAN_CODE:
                    return context.Parent.CreatePopupEditor_Transition(context.ItemID, context.LangType);
                case Level2Item.L2I_TRAN_NOTES:
                    // Transition notes always get the text editor built by
                    // CreatePopupEditorCommon, so the context's language is not used for this
                    // level.
                    return context.Parent.CreatePopupEditorCommon(context.ItemID, Level2Item.L2I_TRAN_NOTES);
                default:
                    return null;
            }
        }

        #endregion

        /// <summary>
        /// Creates and initializes a new <see cref="K5EditSFC"/>.
        /// </summary>
        /// <param name="program">The parent program.</param>
        public K5EditSFC(IECObjectPOU_SFC program)
            : base(program)
        {
            // ChildViews is an auto-property initializer, which runs before the base constructor,
            // so the collection already exists here; any added or removed child view refreshes the
            // control state and with it CanClose.
            this.ChildViews.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ChildrenEditors_CollectionChanged);
        }

        public override CodeElement.Target Target { get { return CodeElement.Target.Program_SFC; } }

        /// <summary>
        /// Occurs when the control is created.
        /// </summary>
        protected override void OnControlCreated()
        {
            base.OnControlCreated();
            // This goes through the instance ExecuteCommand, which only reaches the native editor
            // once Hwnd is set, so it follows base.OnControlCreated rather than living in the
            // constructor.
            this.ExecuteCommand(2, new string[] { "SetSFCSettings2", "1" }); //W5EDITSFCLV2_STIL
            int width     = 0;
            int height    = 0;
            // The configured default SFC cell size is converted to a pixel width and height, then
            // pushed to the native editor through the CellWidth and CellHeight setters.
            EditorSettings.Default.GetCellSize_SFC(EditorSettings.Default.DefaultCellSize_SFC, out width, out height);
            this.CellWidth = width;
            this.CellHeight = height;
        }

        protected override void OnDispose(bool isDisposing)
        {
            base.OnDispose(isDisposing);
        }

        #region K5ItemViewBase Overrides

        private void ChildrenEditors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Rerunning UpdateControlState raises the CanClose notification, whose value depends
            // on ChildViews.Count.
            UpdateControlState(false);
        }

        /// <summary>
        /// Child popup views opened from this chart; while any exist CanClose is false and, outside
        /// debugging, the chart is made read-only.
        /// </summary>
        public ObservableCollection<IItemView> ChildViews { get; } = new ObservableCollection<IItemView>();

        /// <summary>
        /// Updates the state of the control.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        public override void UpdateControlState(bool force)
        {
            base.UpdateControlState(force);
            NotifyPropertyChanged("CanClose");
        }

        public override void UpdateControlStateForTask(ContainerTask task, bool force)
        {
            // InstanceData is captured before IsDebugMode changes so it can be reassigned below
            // when debug mode turns on.
            InstanceInfo dataInfo = InstanceData;
            // Forcing, or being in editor mode, first puts the view into a plain editable state;
            // in editor mode nothing else is evaluated, because of the return that follows.
            if (force || _editorMode)
            {
                this.IsDebugMode = false;
                this.SetReadOnly(false, true);
            }

            if (_editorMode)
            {
                return;
            }
            // Debug mode also requires the owner window to be visible; a hidden view running under
            // the debugger stays out of debug mode but is still read-only.
            bool isVisible = Owner != null && Owner.IsVisible;
            // A task with no debug manager leaves the chart read-only.
            if (task.DebugManager == null)
            {
                IsDebugMode = false;
                this.SetReadOnly(true, true);
            }
            else
            {
                // While the target is running the chart is always read-only; debug mode is on only
                // when the debugger is attached and the owner is visible.
                if (task.DebugManager != null && task.DebugManager.IsRunning)
                {
                    IsDebugMode = isVisible && (task.DebugManager.IsDebugging);
                    if (IsDebugMode)
                    {
                        InstanceData = dataInfo;
                    }
                    this.SetReadOnly(true, true);
                }
                else
                {
                    // When stopped, the chart is editable only if no child popup is open, which
                    // keeps the chart from being changed under an open child editor.
                    IsDebugMode = false;
                    this.SetReadOnly(this.ChildViews.Count > 0, true);
                }
            }
        }

        public override void UpdateControlStateForLibrary(ContainerLibrary lib, bool force)
        {
            this.IsDebugMode = false;
            // Library content is never in debug mode; a non-editable library forces read-only,
            // otherwise open child popups decide it as for tasks.
            if (!lib.IsEditable)
            {
                this.SetReadOnly(true, true);
            }
            else
            {
                this.SetReadOnly(this.ChildViews.Count > 0, true);
            }
        }

        /// <summary>
        /// Gets the name of the class.
        /// </summary>
        /// <returns></returns>
        protected override string GetClassName()
        {
            // The native editor returns a pointer to its window class name; a zero pointer becomes
            // an empty string instead of a null.
            IntPtr name = K5EditSFC._GetClassName();
            if (name == IntPtr.Zero)
            {
                return string.Empty;
            }
            return Marshal.PtrToStringUni(name);
        }

        #endregion

        #region API for W5EditSFC
        /// <summary>
        /// Executes the command passing the specified string arguments.
        /// </summary>
        /// <returns></returns>
        internal static int ExecuteCommand(IntPtr hWnd, int argc, string[] argv)
        {
            // Any exception from the native call, for example a missing DLL or entry point, is
            // swallowed and reported as 0, so callers can't tell a failure from a zero result.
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
        /// Same contract as ExecuteCommand, for callers that pass already-marshalled argument
        /// pointers; failures also come back as 0.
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

        #endregion

        #region SFC actions
        #region S5Function("W5EDITSFC_INTERFACE.Del_Insert")
        public override bool CanInsert
        {
            get
            {
                // The native result is read as a flag: any nonzero value means insertion is
                // allowed at the current caret position. The Insert command classes read this on
                // every IsEnabled query.
                return ExecuteCommand(1, new string[] { "CanInsert" }) != 0;
            }
        }
        /// <summary>
        /// Nonzero from CANENTERSELREF enables ControlCommand_EditReference; with no window it is
        /// 0, so the command is disabled.
        /// </summary>
        private bool CanEditReference()
        {
            return ExecuteCommand(1, new string[] { "CANENTERSELREF" }) != 0;
        }
        private bool CanRenumber()
        {
            return ExecuteCommand(1, new string[] { "CanRenumber" }) != 0;
        }

        /// <summary>
        /// S5Function("W5EDITSFC_INTERFACE.InsertSFC")
        /// </summary>
        private void InsertStep()
        {
            // Each insert command acts on the native editor's current selection; the return value
            // is ignored, so a refused or failed insert is silent.
            ExecuteCommand(1, new string[] { "InsertStep" });
        }

        /// <summary>
        /// S5Function("W5EDITSFC_INTERFACE.InsertSFC")
        /// </summary>
        private void InsertTrans()
        {
            ExecuteCommand(1, new string[] { "InsertTrans" });
        }

        /// <summary>
        /// S5Function("W5EDITSFC_INTERFACE.InsertSFC")
        /// </summary>
        private void InsertJump()
        {
            ExecuteCommand(1, new string[] { "InsertJump" });
        }

        /// <summary>
        /// S5Function("W5EDITSFC_INTERFACE.InsertSFC")
        /// </summary>
        private void InsertInitStep()
        {
            ExecuteCommand(1, new string[] { "InsertInitStep" });
        }

        /// <summary>
        /// S5Function("W5EDITSFC_INTERFACE.InsertSFC")
        /// </summary>
        private void InsertMainDiv()
        {
            ExecuteCommand(1, new string[] { "INSERTMAINDIV" });
        }

        /// <summary>
        /// S5Function("W5EDITSFC_INTERFACE.InsertSFC")
        /// </summary>
        private void InsertDiv()
        {
            ExecuteCommand(1, new string[] { "INSERTDIV" });
        }

        /// <summary>
        /// S5Function("W5EDITSFC_INTERFACE.InsertSFC")
        /// </summary>
        private void InsertCvg()
        {
            ExecuteCommand(1, new string[] { "INSERTCNV" });
        }

        /// <summary>
        /// S5Function("W5EDITSFC_INTERFACE.InsertSFC")
        /// </summary>
        private void InsertComment()
        {
            ExecuteCommand(1, new string[] { "INSERTCOMMENT" });
        }

        private void EditReference()
        {
            ExecuteCommand(1, new string[] { "ENTERSELREF" });
        }

        private void Renumber()
        {
            ExecuteCommand(1, new string[] { "Renumber" });
        }

        /// <summary>
        /// Navigates the graphical container caret to the next step or transition.  
        /// </summary>
        /// <param name="bLoop">If set to <c>true</c> the navigation will wrap to the top of SFC sheet once the bottom of
        /// the sheet is reached.
        /// </param>
        /// <returns>
        /// Returns a nonzero unsigned integer or uint if there was a step or transition that was next in the list.  If no
        /// steps or transitions were found after the caret this function will return a value of 0.
        /// </returns>
        private uint NextItem(bool bLoop)
        {

            // bool.ToString() sends the text "True" or "False" as the loop flag.
            string[] argv = { "NEXTPOSITEM", bLoop.ToString() };  //The first string in the argv array is the command sent to the plugin, the second string is the loop control flag
            return (uint)ExecuteCommand(2, argv);
        }

        /// <summary>Determines whether the passed type is a step or one of its "children" e.g. default, N, P0, or P1.</summary>
        /// <param name="itemType">The item type</param>
        /// <returns>True is any of the type of step is passed; otherwise, false</returns>
        public static bool IsItemStep(Level2Item itemType)
        {
            // Notes count as a step child here, so LockItem called from PopupChild takes a step
            // lock (LockStep) for step notes and a transition lock (LockTrans) for transition code
            // and notes.
            return
                itemType == Level2Item.L2I_STEP_DEFAULT ||
                itemType == Level2Item.L2I_STEP_N ||
                itemType == Level2Item.L2I_STEP_NOTES ||
                itemType == Level2Item.L2I_STEP_P0 ||
                itemType == Level2Item.L2I_STEP_P1;
        }
        #endregion
        #endregion

        #region SFC Hibernated Code 
        /// <summary>
        /// The helper that sends a commmand to the SFC editor using the appropriate W5 dlls.
        /// </summary>
        /// <param name="argc">The number of elements in the cmd args array</param>
        /// <param name="argv">A string array of command arguments that the editor will execute</param>
        /// <returns></returns>
        public override int ExecuteCommand(int argc, string[] argv)
        {
            // Hwnd is zero before the control is created and afterwards the native window handle;
            // every command routed through here returns 0 until it exists.
            if (Hwnd != IntPtr.Zero)
            {
                return ExecuteCommand(Hwnd, argc, argv);
            }
            return 0;
        }

        /// <summary>
        /// The helper that sends a commmand to the SFC editor using the appropriate W5 dlls.
        /// </summary>
        /// <param name="argc">The number of elements in the cmd args array</param>
        /// <param name="argv">A pointer array to command arguments that the editor will execute</param>
        /// <returns></returns>
        public override int ExecuteCommandPtr(int argc, IntPtr[] argv)
        {
            if (Hwnd != IntPtr.Zero)
            {
                return ExecuteCommandPtr(Hwnd, argc, argv);
            }
            return 0;
        }

        #region Hibernate - IItemView implementation
        public override string HelpKeyword
        {
            get
            {
                // For a selected symbol such as TON the keyword becomes "IEC/TON"; with no
                // selection, or an empty symbol, the general SFC editing page is used.
                string selectedElementName = this.GetSelectedSymbol();

                if (!string.IsNullOrEmpty(selectedElementName))
                {
                    return "IEC/" + selectedElementName;
                }
                else
                {
                    return "IEC/Editing_SFC_Programs";
                }
            }
        }
        /// <summary>
        /// The chart can be closed only when every child popup has been removed from ChildViews;
        /// the constructor's CollectionChanged hook keeps this value's notification current.
        /// </summary>
        public override bool CanClose { get { return ChildViews.Count == 0; } }
        public override void SelectNone()
        {
            // Nothing to do.
        }

        public override int CellWidth
        {
            get
            {
                return ExecuteCommand(1, new string[] { "GetCellWidth" });
            }
            set
            {
                // The getter queries the native editor, so the set command is only sent when the
                // size actually changes; before the window exists the getter returns 0.
                if (value != this.CellWidth)
                {
                    ExecuteCommand(2, new string[] { "SetCellWidth", value.ToString() });
                }
            }
        }
        public override int CellHeight
        {
            get
            {
                return ExecuteCommand(1, new string[] { "GetCellHeight" });
            }
            set
            {
                if (value != this.CellHeight)
                {
                    ExecuteCommand(2, new string[] { "SetCellHeight", value.ToString() });
                }
            }
        }

        public override void SaveContents(System.ComponentModel.CancelEventArgs args)
        {
            // Nothing is saved unless the view is modified and the Saving handlers did not cancel
            // through RaiseSavingContents.
            if (IsModified)
            {
                if (RaiseSavingContents(args))
                {
                    OnSaveContents();
                    // The container is marked dirty with a reason string naming this program so
                    // the project knows it has unsaved changes; IsModified is then re-announced
                    // for bindings.
                    Model.Container.SetDirty(String.Format("SaveContentsSFC({0})", Model != null ? Model.DisplayName : "null"));
                    NotifyPropertyChanged("IsModified");
                }
            }
        }

        public override bool IsDefaultEditorFor(IECObject prog)
        {
            return prog is IECObjectPOU_SFC;
        }
        #endregion

        #region Hibernate - "PopupChild" code relating to an item's parent SFC graph container 
        /// <summary>
        /// Lock reference counts keyed by item ID; an item is present only while at least one popup
        /// holds it, and the count is always at least 1.
        /// </summary>
        private Dictionary<int, int> _lockedItems = new Dictionary<int, int>();

        public void LockItem(bool isStep, int itemID, bool lockItem)
        {
            // The native LockStep or LockTrans command is sent only on the first lock and on the
            // last unlock; intermediate calls just change the count.
            if (lockItem)
            {
                // First lock of an item: the count starts at 1 and the native editor is told to
                // lock it.
                if (!_lockedItems.Keys.Contains(itemID))
                {
                    _lockedItems.Add(itemID, 1);
                    if (isStep)
                    {
                        ExecuteCommand(3, new string[] { "LockStep", "1", itemID.ToString() });
                    }
                    else
                    {
                        ExecuteCommand(3, new string[] { "LockTrans", "1", itemID.ToString() });
                    }
                }
                else
                {
                    // Already locked: for example, a second popup on step 5 raises the count from
                    // 1 to 2 without another native call.
                    _lockedItems[itemID] = _lockedItems[itemID] + 1;
                }
            }
            else if (_lockedItems.Keys.Contains(itemID))
            {
                // Unlocking an item that was never locked is ignored; otherwise the count drops,
                // and at zero the entry is removed and the native lock released. Example: count 2
                // becomes 1 with no call, then 1 becomes 0 and sends the unlock command with "0"
                // and "5".
                int i = _lockedItems[itemID] - 1;
                if (i == 0)
                {
                    _lockedItems.Remove(itemID);
                    if (isStep)
                    {
                        ExecuteCommand(3, new string[] { "LockStep", "0", itemID.ToString() });
                    }
                    else
                    {
                        ExecuteCommand(3, new string[] { "LockTrans", "0", itemID.ToString() });
                    }
                }
                else
                {
                    _lockedItems[itemID] = i;
                }
            }
        }

        public void CloseChildEditors()
        {
            // A snapshot of ChildViews is iterated so that closing a container, which may remove
            // its view from ChildViews, does not change the collection being enumerated.
            var childrenEditors = new List<IItemView>();

            childrenEditors.AddRange(ChildViews);

            // Only views hosted in an IDocumentContainer are closed; other child views are left
            // open.
            foreach (IItemView editor in childrenEditors)
            {
                IDocumentContainer container = editor.Container as IDocumentContainer;
                if (container != null)
                {
                    container.Close();
                }
            }
        }

        private static void LoadSFC_Child(K5EditSFC parent, IItemView editor, Level2Item item, uint id)
        {
            // The child view is bound to the parent's project and to the parent program's item ID,
            // not to the chart element ID, which is only used in the commands below.
            editor.SetProject(parent.Model.Container);
            editor.ItemID = parent.Model.ItemID;

            // The text is fetched with the level's get command and the chart element ID; a level
            // with no entry in _getCodeCommands throws here, as there is no catch.
            string command = _getCodeCommands[item];
            int stringAddr = parent.ExecuteCommand(2, new string[] { command, id.ToString() });

            // PtrToStringUni returns null for a zero address; that case and a null result both
            // become an empty text, so the editor never receives null.
            string strValue = Marshal.PtrToStringUni(new IntPtr(stringAddr));
            if (strValue == null)
            {
                strValue = (string.Empty);
            }

            editor.Text = strValue;

            // this is a notes type of editor so lets disable the syntax highliging
            if (item == Level2Item.L2I_STEP_NOTES || item == Level2Item.L2I_TRAN_NOTES)
            {
                // Notes are free text, so syntax highlighting is switched off for both step and
                // transition notes.
                editor.EnableSyntax(false);
            }

            // The default block is set and the state refreshed only after Text is assigned, so
            // both act on the loaded content.
            editor.SetDefaultBlock();
            editor.UpdateControlState(false);
        }

        private static void SaveSFC_Child(K5EditSFC parent, IItemView editor, Level2Item item, uint itemID)
        {
            // The child's whole text is written back with the level's set command and the chart
            // element ID.
            string command = _setCodeCommands[item];
            parent.ExecuteCommand(3, new string[] { command, itemID.ToString(), editor.Text });

            // Saving a child immediately saves the parent chart too, then the child is marked
            // unmodified, so a child is never left marked dirty after its text is pushed to the
            // core.
            parent.SaveContents(null);
            editor.IsModified = false;
        }
        #endregion
        #endregion

        #region SFC Constructor 
        /// <summary>
        /// Every one of the seven Level2Item values used in this view gets an entry in all four
        /// tables, so the lookups in GetItemLanguage, GetChildContext, LoadSFC_Child and
        /// SaveSFC_Child find a key for each of them.
        /// </summary>
        static K5EditSFC()
        {
            // THIS IS CRITICAL!!!!
            // the original code copy text from one editor to another editor "on the fly", allocating a new editor each time. Now, we have
            //  to maintain a new view which is kind of ugly as the string used on the original code no longer works. I build the command
            //  structures on the constractor that can be reused easily, not to be the case previously, where this code copy was duplicated 
            // for each call

            // command structures for interacting with the core for getting/setting the content of child nodes
            _getCodeCommands.Add(Level2Item.L2I_STEP_DEFAULT, "GETSTEPCODE_DEF");
            _getCodeCommands.Add(Level2Item.L2I_STEP_NOTES, "GETSTEPNOTE");
            _getCodeCommands.Add(Level2Item.L2I_STEP_P0, "GETSTEPCODE_P0");
            _getCodeCommands.Add(Level2Item.L2I_STEP_N, "GETSTEPCODE_N");
            _getCodeCommands.Add(Level2Item.L2I_STEP_P1, "GETSTEPCODE_P1");
            _getCodeCommands.Add(Level2Item.L2I_TRAN_CODE, "GETTRANSCODE");
            _getCodeCommands.Add(Level2Item.L2I_TRAN_NOTES, "GETTRANSNOTE");

            // Default actions and notes have no language query, so their language entries hold
            // empty strings alongside the named queries for N, P0, P1 and transition code.
            _getLangCommands.Add(Level2Item.L2I_STEP_DEFAULT, "");
            _getLangCommands.Add(Level2Item.L2I_STEP_NOTES, "");
            _getLangCommands.Add(Level2Item.L2I_STEP_P0, "GETSTEPLANGUAGEP0");
            _getLangCommands.Add(Level2Item.L2I_STEP_N, "GETSTEPLANGUAGEN");
            _getLangCommands.Add(Level2Item.L2I_STEP_P1, "GETSTEPLANGUAGEP1");
            _getLangCommands.Add(Level2Item.L2I_TRAN_CODE, "GETTRANSLANGUAGE");
            _getLangCommands.Add(Level2Item.L2I_TRAN_NOTES, "");

            _setCodeCommands.Add(Level2Item.L2I_STEP_DEFAULT, "SETSTEPCODE_DEF");
            _setCodeCommands.Add(Level2Item.L2I_STEP_NOTES, "SETSTEPNOTE");
            _setCodeCommands.Add(Level2Item.L2I_STEP_P0, "SETSTEPCODE_P0");
            _setCodeCommands.Add(Level2Item.L2I_STEP_N, "SETSTEPCODE_N");
            _setCodeCommands.Add(Level2Item.L2I_STEP_P1, "SETSTEPCODE_P1");
            _setCodeCommands.Add(Level2Item.L2I_TRAN_CODE, "SETTRANSCODE");
            _setCodeCommands.Add(Level2Item.L2I_TRAN_NOTES, "SETTRANSNOTE");

            _setLangCommands.Add(Level2Item.L2I_STEP_DEFAULT, "");
            _setLangCommands.Add(Level2Item.L2I_STEP_NOTES, "");
            _setLangCommands.Add(Level2Item.L2I_STEP_P0, "SETSTEPLANGUAGEP0");
            _setLangCommands.Add(Level2Item.L2I_STEP_N, "SETSTEPLANGUAGEN");
            _setLangCommands.Add(Level2Item.L2I_STEP_P1, "SETSTEPLANGUAGEP1");
            _setLangCommands.Add(Level2Item.L2I_TRAN_CODE, "SETTRANSLANGUAGE");
            _setLangCommands.Add(Level2Item.L2I_TRAN_NOTES, "");
        }

        /// <summary>
        /// Always builds a structured-text child view, whatever the item's language; the load and
        /// save lambdas capture id and level so the view reads and writes the same chart element
        /// later.
        /// </summary>
        private IItemView CreatePopupEditorCommon(uint id, Level2Item level)
        {
            return ViewFactory.CreateChildView<IECObjectPOU_ST>(
                        Model as IECObjectPOU_SFC,
                        editor => LoadSFC_Child(this, editor, level, id),
                        editor => SaveSFC_Child(this, editor, level, id),
                        this, level, (int)id);
        }

        private IItemView CreatePopupEditor_Actions(uint id)
        {
            return CreatePopupEditorCommon(id, Level2Item.L2I_STEP_DEFAULT);
        }

        private IItemView CreatePopupEditor_Notes(uint id)
        {
            return CreatePopupEditorCommon(id, Level2Item.L2I_STEP_NOTES);
        }

        /// <summary>
        /// Builds a fresh view of the editor type for newLang; it does not tell the native core
        /// about the new language.
        /// </summary>
        public IItemView ChangeItemLanguage(uint id, Level2Item level, int newLang)
        {
            return CreatePopupEditorCodeCommon(id, level, newLang);
        }

        private IItemView CreatePopupEditorCodeCommon(uint id, Level2Item level, int langType)
        {
            IItemView view = null;

            // Language IDs follow the list in GetItemLanguage's summary: 0 and 1 give an ST view,
            // 2 LD, 3 FBD and 4 FFLD; any other value leaves view null, and CreateViewFromContext
            // passes that null on.
            switch (langType)
            {
                case 0:
                case 1:
                    view = ViewFactory.CreateChildView<IECObjectPOU_ST>(
                        Model as IECObjectPOU_SFC,
                            editor => LoadSFC_Child(this, editor, level, id),
                            editor => SaveSFC_Child(this, editor, level, id),
                            this, level, (int)id);
                    break;

                case 2:
                    view = ViewFactory.CreateChildView<IECObjectPOU_LD>(
                        Model as IECObjectPOU_SFC,
                            editor => LoadSFC_Child(this, editor, level, id),
                            editor => SaveSFC_Child(this, editor, level, id),
                            this, level, (int)id);
                    break;

                case 4:
                    view = ViewFactory.CreateChildView<IECObjectPOU_FFLD>(
                        Model as IECObjectPOU_SFC,
                            editor => LoadSFC_Child(this, editor, level, id),
                            editor => SaveSFC_Child(this, editor, level, id),
                            this, level, (int)id);
                    break;

                case 3:
                    view = ViewFactory.CreateChildView<IECObjectPOU_FBD>(
                        Model as IECObjectPOU_SFC,
                            editor => LoadSFC_Child(this, editor, level, id),
                            editor => SaveSFC_Child(this, editor, level, id),
                            this, level, (int)id);
                    break;
            }
            return view;
        }

        private IItemView CreatePopupEditor_N(uint id, int langType)
        {
            return CreatePopupEditorCodeCommon(id, Level2Item.L2I_STEP_N, langType);
        }

        private IItemView CreatePopupEditor_P0(uint id, int langType)
        {
            return CreatePopupEditorCodeCommon(id, Level2Item.L2I_STEP_P0, langType);
        }

        private IItemView CreatePopupEditor_P1(uint id, int langType)
        {
            return CreatePopupEditorCodeCommon(id, Level2Item.L2I_STEP_P1, langType);
        }

        private IItemView CreatePopupEditor_Transition(uint id, int langType)
        {
            return CreatePopupEditorCodeCommon(id, Level2Item.L2I_TRAN_CODE, langType);
        }

        /// <summary>
        /// Provides an interface for popping up a child.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="id">The identifier.</param>
        public ItemViewHibernation PopupChild(Level2Item level, uint id)
        {
            // The language is read from the core at popup time, so the child opens in the language
            // currently stored for that element.
            SFCChildContext context = new SFCChildContext();
            context.Parent = this;
            context.Level = level;
            context.ItemID = id;
            context.LangType = GetItemLanguage(id, level);

            ItemViewHibernation item = new ItemViewHibernation();
            // ItemViewHibernation opens the window from the context, which leads back to
            // CreateViewFromContext to build the matching view.
            item.OpenItemWindow(context);

            // The lock is taken after the window is opened; it is released only from the view's
            // Disposing handler below, pairing one unlock with each opened view.
            this.LockItem(IsItemStep(level), (int)id, true);
            var control = item.ItemViewControl();
            if (control != null && control.View != null)
            {
                var view = control.View;
                // The handler captures level and id, so each popup releases exactly the lock it
                // took.
                if (view != null) view.Disposing += (s, e) => LockItem(IsItemStep(level), (int)id, false);
            }

            return item;
        }
        #endregion

        #region SFC IWndproc implementation
        public override void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            base.WndProc(msg, wParam, lParam);

            // Only WM_COMMAND messages carry the native editor's notifications; everything else is
            // left to the base class.
            if (msg == (uint)W5WndMessage.WM_COMMAND)
            {
                // wParam is split into its low 16 bits and high 16 bits; for example 0x00030064
                // gives 0x64 in wnotifcode and 3 in hwndCtl.
                int nValue = (int)wParam;
                uint wnotifcode = (uint)nValue & 0xffff;
                uint hwndCtl = (uint)nValue >> 16;

                // The low word must match this control's ID, so notifications from other controls
                // are ignored.
                if (wnotifcode == ID.ToInt32())
                {

                    // The selection is read before dispatching because every branch below opens a
                    // popup for the selected step or transition.
                    string[] command = { "IsSelStep" };
                    uint uiIsStep = (uint)ExecuteCommand(command.Length, command);

                    command = new string[] { "IsSelTrans" };
                    uint uiIsTrans = (uint)ExecuteCommand(command.Length, command);

                    switch ((W5EditLV2Flag)hwndCtl)
                    {
                        // A double-click opens the step's action code if a step is selected,
                        // otherwise the transition's condition; with neither selected nothing
                        // opens.
                        case W5EditLV2Flag.W5EDITLV2_LBUTTONDBLCLK:
                            {
                                if (uiIsStep != 0)
                                {
                                    PopupChild(Level2Item.L2I_STEP_DEFAULT, uiIsStep);
                                }
                                else if (uiIsTrans != 0)
                                {
                                    PopupChild(Level2Item.L2I_TRAN_CODE, uiIsTrans);
                                }
                                break;
                            }
                        // The right-button cases open a step child for the ID returned by
                        // IsSelStep, each mapped to its matching Level2Item.
                        case W5EditLV2Flag.W5EDITLV2_RBUTTON_NOTES:
                            {
                                PopupChild(Level2Item.L2I_STEP_NOTES, uiIsStep);
                                break;
                            }
                        case W5EditLV2Flag.W5EDITLV2_RBUTTON_P1:
                            {
                                PopupChild(Level2Item.L2I_STEP_P1, uiIsStep);
                                break;
                            }
                        case W5EditLV2Flag.W5EDITLV2_RBUTTON_N:
                            {
                                PopupChild(Level2Item.L2I_STEP_N, uiIsStep);
                                break;
                            }
                        case W5EditLV2Flag.W5EDITLV2_RBUTTON_P0:
                            {
                                PopupChild(Level2Item.L2I_STEP_P0, uiIsStep);
                                break;
                            }
                    }
                }
            }
        }
        #endregion

        #region Command Definition and Command classes
        /// <summary>
        /// Command bindings come first, then the shared edit and debug sets, so the SFC list below
        /// is built last and replaces the base control commands.
        /// </summary>
        protected override void InitCommands()
        {
            InitCommandBindings();

            #region Edit menu and toolbar commands
            this.InitCommonEditCommands();
            _editCommands.Add(new ControlCommand_ZoomIn(this));
            _editCommands.Add(new ControlCommand_ZoomOut(this));
            _editCommands.Add(new ControlCommand_Grid(this));
            #endregion Edit menu and toolbar commands

            #region Debug Menu Commands
            InitCommonDebugCommands();
            #endregion Debug Menu Commands

            #region Toolbar specific comands, Menu Items and Context Menu Commands

            // The base control commands are discarded so the SFC toolbar starts with the
            // item-style toggle followed only by the SFC commands.
            _controlCommands.Clear();  // CONV CPPCHANGE: This clears the collection from the base class
            _controlCommands.Add(new ControlCommand_Edit_ToggleItemStyle(this, false)); // CONV CPPCHANGE:  this is the first item on each toolbar 
            #region Sfc Editor InitCommands override

            _controlCommands.Add(new ControlCommand_InsStep(this));
            _controlCommands.Add(new ControlCommand_InsTrans(this));
            _controlCommands.Add(new ControlCommand_InsJump(this));
            _controlCommands.Add(new ControlCommand_InsInit(this));
            _controlCommands.Add(new ControlCommand_InsMainDiv(this));
            _controlCommands.Add(new ControlCommand_InsDiv(this));
            _controlCommands.Add(new ControlCommand_InsCvg(this));
            // null entries sit between the groups of commands; the order of the added entries is
            // the order in which they appear.
            _controlCommands.Add(null);
            _controlCommands.Add(new ControlCommand_InsComment(this));
            _controlCommands.Add(null);
            _controlCommands.Add(new ControlCommand_EditReference(this));
            _controlCommands.Add(new ControlCommand_Renumber(this));
            _controlCommands.Add(new ControlCommand_NextItem(this));
            _controlCommands.Add(null);
            // The open commands are hidden from the toolbar; the last flag is true for step
            // children, so they are enabled by a selected step, and false for the two transition
            // commands.
            _controlCommands.Add(new ControlCommand_OpenElement(this, Localizable.StrOpenAction,          IconSet.SFC_Open_Action,    Level2Item.L2I_STEP_DEFAULT, true));
            _controlCommands.Add(new ControlCommand_OpenElement(this, Localizable.StrOpenP1,              IconSet.SFC_Open_P1,        Level2Item.L2I_STEP_P1,      true));
            _controlCommands.Add(new ControlCommand_OpenElement(this, Localizable.StrOpenN,               IconSet.SFC_Open_N,         Level2Item.L2I_STEP_N,       true));
            _controlCommands.Add(new ControlCommand_OpenElement(this, Localizable.StrOpenP0,              IconSet.SFC_Open_P0,        Level2Item.L2I_STEP_P0,      true));
            _controlCommands.Add(new ControlCommand_OpenElement(this, Localizable.StrOpenStepNotes,       IconSet.SFC_Open_Notes,     Level2Item.L2I_STEP_NOTES,   true));
            _controlCommands.Add(new ControlCommand_OpenElement(this, Localizable.StrOpenCondition,       IconSet.SFC_Open_Condition, Level2Item.L2I_TRAN_CODE,    false));
            _controlCommands.Add(new ControlCommand_OpenElement(this, Localizable.StrOpenTransitionNotes, IconSet.SFC_Open_Notes,     Level2Item.L2I_TRAN_NOTES,   false));
            #endregion Sfc Editor InitCommands override
            #endregion Toolbar specific comands, Menu Items and Context Menu Commands
        }
        #endregion Command Definition and Command classes

        #region Command Classes
        #region ControlCommand_Insert()
        /// <summary>
        /// Base for toolbar commands whose enablement is a live query to the native editor; the
        /// cached flag only detects changes so IsEnabled is announced when it flips.
        /// </summary>
        private class ControlCommand_Insert : ControlCommand_Base<K5EditSFC>
        {
            private bool _canInsert;
            private bool _isChecked;
            public ControlCommand_Insert(K5EditSFC control, string text, ResourceKey imageKey)
                : this(control, text, imageKey, null)
            {
            }
            public ControlCommand_Insert(K5EditSFC control, string text, ResourceKey imageKey, IEnumerable<KeyGesture> shortcuts)
                : base(control, text, imageKey, shortcuts)
            {
                // The cached value is seeded from the live query so the first OnUpdateState call
                // raises no spurious notification.
                _canInsert = IsEnabled;
            }
            /// <summary>
            /// Each read queries the native editor, so the value is always current; subclasses
            /// replace it with their own query.
            /// </summary>
            public override bool IsEnabled { get { return _control.CanInsert; } }
            public override bool IsChecked
            {
                get { return _isChecked; }
                // Setting the checked state to true runs the command before the new state is
                // stored and announced; setting false only records the state.
                set
                {
                    if (value)
                    {
                        Execute(null);
                    }
                    _isChecked = value;
                    NotifyPropertyChanged("IsChecked");
                }
            }
            /// <summary>
            /// Does nothing on its own; each insert subclass overrides it with its native command.
            /// </summary>
            protected override void DoExecute() { }
            /// <summary>
            /// Called when command state is refreshed; IsEnabled is announced only when CanInsert
            /// differs from the last cached value.
            /// </summary>
            protected override void OnUpdateState()
            {
                bool canInsert = _control.CanInsert;
                if (_canInsert != canInsert)
                {
                    _canInsert = canInsert;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }
        #endregion

        #region ControlCommand_InsStep()
        private class ControlCommand_InsStep : ControlCommand_Insert
        {
            public ControlCommand_InsStep(K5EditSFC control)
                : base(control, Localizable.SFCInsertStep, imageKey)
            {
            }
            protected override void DoExecute() { _control.InsertStep(); }
            private static readonly ResourceKey imageKey = IconSet.tb_sfcbutstep;
        }
        #endregion

        #region ControlCommand_InsTrans()
        private class ControlCommand_InsTrans : ControlCommand_Insert
        {
            public ControlCommand_InsTrans(K5EditSFC control)
                : base(control, Localizable.SFCInsertTransition, imageKey)
            {
            }
            protected override void DoExecute() { _control.InsertTrans(); }
            private static readonly ResourceKey imageKey = IconSet.tb_sfcbuttrans;
        }
        #endregion

        #region ControlCommand_InsJump()
        private class ControlCommand_InsJump : ControlCommand_Insert
        {
            public ControlCommand_InsJump(K5EditSFC control)
                : base(control, Localizable.SFCInsertJump, imageKey)
            {
            }
            protected override void DoExecute() { _control.InsertJump(); }
            private static readonly ResourceKey imageKey = IconSet.tb_sfcbutjump;
        }
        #endregion

        #region ControlCommand_InsInit()
        private class ControlCommand_InsInit : ControlCommand_Insert
        {
            public ControlCommand_InsInit(K5EditSFC control)
                : base(control, Localizable.SFCInsertInitStep, imageKey)
            {
            }
            protected override void DoExecute() { _control.InsertInitStep(); }
            private static readonly ResourceKey imageKey = IconSet.tb_sfcbutinit;
        }
        #endregion

        #region ControlCommand_InsMainDiv()
        private class ControlCommand_InsMainDiv : ControlCommand_Insert
        {
            public ControlCommand_InsMainDiv(K5EditSFC control)
                : base(control, Localizable.SFC_InsertMainDiv, imageKey)
            {
            }
            protected override void DoExecute() { _control.InsertMainDiv(); }
            private static readonly ResourceKey imageKey = IconSet.tb_sfcbutmaincorner;
        }
        #endregion

        #region ControlCommand_InsDiv()
        private class ControlCommand_InsDiv : ControlCommand_Insert
        {
            public ControlCommand_InsDiv(K5EditSFC control)
                : base(control, Localizable.SFC_InsertDiv, imageKey)
            {
            }
            protected override void DoExecute() { _control.InsertDiv(); }
            private static readonly ResourceKey imageKey = IconSet.tb_sfcbutdiv;
        }
        #endregion

        #region ControlCommand_InsCvg()
        private class ControlCommand_InsCvg : ControlCommand_Insert
        {
            public ControlCommand_InsCvg(K5EditSFC control)
                : base(control, Localizable.SFC_InsertCvg, imageKey)
            {
            }
            protected override void DoExecute() { _control.InsertCvg(); }
            private static readonly ResourceKey imageKey = IconSet.tb_sfcbutconv;
        }
        #endregion

        #region ControlCommand_InsComment()
        private class ControlCommand_InsComment : ControlCommand_Insert
        {
            public ControlCommand_InsComment(K5EditSFC control)
                : base(control, Localizable.SFCInsertComment, imageKey)
            {
            }
            protected override void DoExecute() { _control.InsertComment(); }
            private static readonly ResourceKey imageKey = IconSet.tb_fbdbutcomment;
        }
        #endregion

        #region ControlCommand_EditReference()
        private class ControlCommand_EditReference : ControlCommand_Insert
        {
            private bool _canEditReference;
            /// <summary>
            /// Ctrl+Return triggers the reference edit as a shortcut.
            /// </summary>
            public ControlCommand_EditReference(K5EditSFC control) :
                base(control, Localizable.SFCEditReference, imageKey,
                new KeyGesture[] { new KeyGesture(Key.Return, ModifierKeys.Control) })
            {
                _canEditReference = IsEnabled;
            }
            /// <summary>
            /// Both IsEnabled and the change check use CanEditReference instead of CanInsert, so
            /// this command's state is independent of whether insertion is possible.
            /// </summary>
            public override bool IsEnabled { get { return _control.CanEditReference(); } }
            protected override void DoExecute() { _control.EditReference(); }
            protected override void OnUpdateState()
            {
                bool canEditReference = _control.CanEditReference();
                if (_canEditReference != canEditReference)
                {
                    _canEditReference = canEditReference;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
            private static readonly ResourceKey imageKey = IconSet.SFC_EditReference;
        }
        #endregion

        #region ControlCommand_OpenElement()
        /// <summary>
        /// Opens one kind of child popup for the selected step or transition; the destination level
        /// and the step/transition flag are fixed at construction.
        /// </summary>
        private class ControlCommand_OpenElement : ControlCommand_Base<K5EditSFC>
        {
            private bool _isStep;
            private Level2Item _destination;
            private bool _isEnabled;

            public ControlCommand_OpenElement(K5EditSFC control, string displayName, ResourceKey iconKey, Level2Item destination, bool isStep)
                : base(control, displayName, iconKey, null)
            {
                _isStep = isStep;
                _destination = destination;
                this.AppearsInToolBar = false;  //this means it will not be displayed in the toobar
            }
            public override bool IsEnabled { get { return _isEnabled; } }
            /// <summary>
            /// Unlike the insert commands, IsEnabled returns a cached flag, so it is only as fresh
            /// as the last OnUpdateState call; the previous value is kept to raise the notification
            /// only on change.
            /// </summary>
            protected override void OnUpdateState()
            {
                bool isEnabled = this.IsEnabled;
                uint uiCurrStep = 0;
                if (_isStep)
                {
                    string[] command = { "IsSelStep" };
                    uiCurrStep = (uint)_control.ExecuteCommand(command.Length, command);
                    _isEnabled = uiCurrStep != 0;
                }
                else
                {
                    string[] command = { "IsSelTrans" };
                    uint uiTransition = (uint)_control.ExecuteCommand(command.Length, command);
                    _isEnabled = uiTransition != 0;
                }

                if (_isEnabled != isEnabled)
                {
                    NotifyPropertyChanged("IsEnabled");
                }
            }
            /// <summary>
            /// The selection is queried again at execution time rather than trusting the cached
            /// enablement, in case it changed since the last update.
            /// </summary>
            protected override void DoExecute()
            {
                uint currId = 0;

                if (_isStep)
                {
                    string[] command = { "IsSelStep" };
                    currId = (uint)_control.ExecuteCommand(command.Length, command);

                }
                else
                {
                    string[] command = { "IsSelTrans" };
                    currId = (uint)_control.ExecuteCommand(command.Length, command);

                }

                // With nothing of the required kind selected the command does nothing, so
                // PopupChild is never called with ID 0 from here.
                if (currId != 0)
                {
                    _control.PopupChild(_destination, currId);
                }
            }
        }
        #endregion

        #region ControlCommand_Renumber()
        /// <summary>
        /// Same caching pattern as the insert commands, with CanRenumber as the live query.
        /// </summary>
        private class ControlCommand_Renumber : ControlCommand_Insert
        {
            private bool _canRenumber;
            public ControlCommand_Renumber(K5EditSFC control) :
                base(control, Localizable.SFCRenumber, imageKey)
            {
                _canRenumber = IsEnabled;
            }
            public override bool IsEnabled { get { return _control.CanRenumber(); } }
            protected override void DoExecute() { _control.Renumber(); }
            protected override void OnUpdateState()
            {
                bool canRenumber = _control.CanRenumber();
                if (_canRenumber != canRenumber)
                {
                    _canRenumber = canRenumber;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
            private static readonly ResourceKey imageKey = IconSet.SFC_Renumber;
        }
        #endregion

        #region ControlCommand_NextItem()
        /// <summary>
        /// Always enabled; steps the caret with looping on, so repeated use wraps from the last
        /// item back to the top instead of stopping like the walk in ListChildContetxs.
        /// </summary>
        private class ControlCommand_NextItem : ControlCommand_Base<K5EditSFC>
        {
            public ControlCommand_NextItem(K5EditSFC control) :
                base(control, Localizable.SFCNextItem, imageKey, null)
            {
            }
            public override bool IsEnabled { get { return true; } }
            protected override void DoExecute() { _control.NextItem(true); }
            private static readonly ResourceKey imageKey = IconSet.SFC_Next;
        }
        #endregion 
        #endregion

        #region SFC AppDomain implementation
        public UIElement ToolBoxContent
        {
            get
            {
                // The toolbox content is created once per view and reused afterwards.
                if (_sfcToolboxContent == null)
                {
                    _sfcToolboxContent = new SFCToolboxContent();
                }
                // Activate is called on every read, not just the first, so the content is re-bound
                // to this editor whenever the toolbox asks for it.
                _sfcToolboxContent.Activate(this);
                return _sfcToolboxContent.Content;
            }
        }
        private SFCToolboxContent _sfcToolboxContent;

        /// <summary>
        /// Creates the control tool box category.
        /// </summary>
        /// <returns></returns>
        public override ToolBoxCategory CreateControlToolBoxCategory()
        {
            // Seven components are built: step, initial step, transition, jump, two divergences
            // and a convergence; each gets a category key, a fixed identifier string and a chart
            // fragment in the native SFCCHART text format, and holds a reference to the shared
            // collection.
            ObservableCollectionEx<IToolBoxComponent> components = new ObservableCollectionEx<IToolBoxComponent>();

            // STEP
            components.Add(new SFCToolBoxComponent(Localizable.StrStep, STEPS, "E28DFE99-E249-4976-8BA0-3675BA41D371", "#info=SFCCHART\r\n@S4:0,0=4;\r\n#endinfo", Localizable.StrStep, IconSet.SFC_Step_ToolBox, components));

            // INITIAL STEP
            components.Add(new SFCToolBoxComponent(Localizable.StrInitStep, STEPS, "9AD2C146-FCE7-4C92-AD8B-D247E8B694D8", "#info=SFCCHART\r\n@I29:0,0=1;\r\n#endinfo", Localizable.StrInitStep, IconSet.SFC_InitStep_ToolBox, components));

            // TRANSITION
            components.Add(new SFCToolBoxComponent(Localizable.StrTransition, TRANSACTION, "49546AB5-25A2-41C3-BBF7-A8FE8EF86D8E", "#info=SFCCHART\r\n@T2:0,0=2;\r\n#endinfo", Localizable.StrTransition, IconSet.SFC_Transition_ToolBox, components));

            // JUMP
            components.Add(new SFCToolBoxComponent(Localizable.StrJump, JUMP, "04F93AE2-6CC4-430D-93F7-8562D155DAA4", "#info=SFCCHART\r\n@J7:0,0=0;\r\n#endinfo", Localizable.StrJump, IconSet.SFC_Jump_ToolBox, components));

            // BREANCH (DIVERGENCE 1)
            components.Add(new SFCToolBoxComponent(Localizable.StrDivergence, PARALLEL_BRANCHES, "4FA0BD34-ED89-4ACE-B78C-774423D2AFCF", "#info=SFCCHART\r\n@O10:0,0=0;\r\n#endinfo", Localizable.StrDivergence, IconSet.SFC_DivergenceTR_ToolBox, components));

            // BREANCH (DIVERGENCE 2)
            components.Add(new SFCToolBoxComponent(Localizable.StrDivergence, PARALLEL_BRANCHES, "47CAE8E2-99E7-4CD1-A31A-7BE4D7E2F4E1", "#info=SFCCHART\r\n@d13:0,0=0;\r\n#endinfo", Localizable.StrDivergence, IconSet.SFC_DivergenceLB_ToolBox, components));

            // BREANCH (CONVERGENCE)
            components.Add(new SFCToolBoxComponent(Localizable.StrConvergence, PARALLEL_BRANCHES, "9FB04483-217E-4B22-8377-2C185B7ECBD0", "#info=SFCCHART\r\n@c17:0,0=0;\r\n#endinfo", Localizable.StrConvergence, IconSet.SFC_Convergence_ToolBox, components));

            // The components are returned as a single category titled with the localized SFC tools
            // name.
            return new ToolBoxCategory(Localizable.StrSFCTools, components);
        }

        /// <summary>
        /// Part of IToolBoxContentProvider; this view keeps no toolbox state to reset, so the body
        /// is empty.
        /// </summary>
        public void ResetToolBox()
        {
        }

        #endregion
    }
}
