/*
 * Provides the text editor view for a group's variable declarations, loading the group's text into
 * the editor and saving edited text back through the group's variable import. It keeps a flag for
 * showing live runtime values beside declarations, tied to debug mode and to the selected caller
 * and instance. When debug mode or the instance changes, the flag is switched off and on again so
 * runtime updates restart for the new state. Inserting a symbol either adds a BOOL line into the
 * fitting STRUCT, UNION or VAR block, or first shows a cached menu of input, output and private
 * blocks for sub-program and UDFB groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    class JalvadorEditVars : JalvadorViewST
    {
        public static readonly RoutedUICommand Cmd_InsertInput = new RoutedUICommand(Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Cmd_AddInput, "Cmd_InsertInput", typeof(JalvadorEditVars));
        public static readonly RoutedUICommand Cmd_InsertOutput = new RoutedUICommand(Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Cmd_AddOutput, "Cmd_InsertOutput", typeof(JalvadorEditVars));
        public static readonly RoutedUICommand Cmd_InsertPrivate = new RoutedUICommand(Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Cmd_AddPrivate, "Cmd_InsertPrivate", typeof(JalvadorEditVars));
        public static readonly RoutedUICommand Cmd_InsertSettings = new RoutedUICommand(Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Cmd_InsertSettings, "Cmd_InsertSettings", typeof(JalvadorEditVars));

        public JalvadorEditVars(IECObjectGroup context)
            : base(context, new VariablesTextEditorContext())
        {
        }

        public override CodeElement.Target Target
        {
            get
            {
                return CodeElement.Target.Variable;
            }
        }

        public IECObjectGroup Group
        {
            get
            {
                return Model as IECObjectGroup;
            }
        }
        /// <summary>
        /// Current on/off state of the runtime value display; only SetValueInText changes it, and
        /// StartRuntimeValueUpdate checks it.
        /// </summary>
        private bool _showValueInTextEnabled;

        /// <summary>
        /// The pos argument is not used; the step marker is cleared and the caller and instance are
        /// stored through the InstanceData setter, which restarts the value display for the new
        /// instance.
        /// </summary>
        public override void SetStepPos(string pos, string caller, string instance)
        {
            __Editor.ResetStepPos();
            this.InstanceData = new InstanceInfo(caller, instance);
        }

        public override bool IsDefaultEditorFor(IECObject prog)
        {
            return prog is IECObjectGroup;
        }

        /// <summary>
        /// The null entries sit between the save command, the clipboard and undo group, and
        /// select-all.
        /// </summary>
        protected override void InitCommands()
        {
            base.InitCommands();
            _editCommands.Add(new ControlCommand_Edit_Save(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_Cut(this));
            _editCommands.Add(new ControlCommand_Edit_Copy(this));
            _editCommands.Add(new ControlCommand_Edit_Paste(this));
            _editCommands.Add(new ControlCommand_Edit_Undo(this));
            _editCommands.Add(new ControlCommand_Edit_Redo(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_SelectAll(this));
        }

        /// <summary>
        /// Remembered display preference, written only when SetValueInText is called with
        /// rememberValue true, and reapplied by UpdateValueInText each time debug mode turns on.
        /// </summary>
        bool _showValueInTextDefaultValue = true;
        /// <summary>
        /// A null value is replaced by the empty instance so the comparison and the base property
        /// never get null.
        /// </summary>
        public override InstanceInfo InstanceData
        {
            get
            {
                return base.InstanceData;
            }
            set
            {
                if (value == null)
                {
                    value = InstanceInfo.EmptyInstanceData;
                }
                // Setting the same instance again does nothing, so runtime updates are not
                // restarted needlessly.
                if (!value.IsSameAs(this.InstanceData))
                {
                    // The display is turned off before the swap so updates stop for the old
                    // instance, then restored to its earlier state; if it was on, updates start
                    // again for the new instance. If it was off, it stays off but false becomes
                    // the remembered preference.
                    bool welineLastState = GetValueInText();
                    if (welineLastState)
                    {
                        SetValueInText(false, false);
                    }
                    base.InstanceData = value;
                    SetValueInText(welineLastState, true);
                }
            }
        }

        public override bool GetValueInText()
        {
            return _showValueInTextEnabled;
        }
        /// <summary>
        /// Runtime updates are restarted only when the state really changes and the view is in
        /// debug mode. The preference is saved even when the state is unchanged, so callers can
        /// record a choice without toggling anything.
        /// </summary>
        public override void SetValueInText(bool set, bool rememberValue)
        {
            if (set != _showValueInTextEnabled)
            {
                _showValueInTextEnabled = set;

                if (IsDebugMode)
                {
                    StopRuntimeValueUpdate();
                    if (set)
                    {
                        StartRuntimeValueUpdate();
                    }
                }
            }
            if (rememberValue)
            {
                _showValueInTextDefaultValue = set;
            }
        }

        /// <summary>
        /// Keeps the base class from starting runtime updates while the value display is switched
        /// off.
        /// </summary>
        protected override void StartRuntimeValueUpdate()
        {
            if (!_showValueInTextEnabled)
            {
                return;
            }

            base.StartRuntimeValueUpdate();
        }

        /// <summary>
        /// Leaving debug mode hides values without forgetting the preference; entering it restores
        /// that preference, which starts as true.
        /// </summary>
        void UpdateValueInText()
        {
            if (!IsDebugMode)
            {
                SetValueInText(set: false, rememberValue: false);
                return;
            }
            SetValueInText(set: _showValueInTextDefaultValue, rememberValue: false);
        }

        public override bool IsDebugMode
        {
            get { return base.IsDebugMode; }
            set
            {
                if (base.IsDebugMode != value)
                {
                    base.IsDebugMode = value;
                    UpdateValueInText();
                }
            }
        }

        /// <summary>
        /// Each insertion lengthens the text, so later declaration offsets are shifted by the
        /// running total. Example: if the first name ends at offset 13 and its display adds 5
        /// characters, a name ending at 30 in the parsed text gets its display at 35.
        /// </summary>
        protected override void InsertRuntimeValueDisplays()
        {
            int currentCount = 0;
            foreach (STParser.Scope scope in STParser.ParseVariables(this.Text, this.Group?.Container?.Project, this.Group))
            {
                foreach (STParser.Definition def in scope.Variables)
                {
                    // Arrays are skipped; displays are added only for variables whose type is
                    // simple or an enum.
                    if (def.IsArray)
                    {
                        continue;
                    }

                    string type = STParser.getProperty_Type(def.Type);
                    if (Group.Container.IsSimpleType(type) || Group.Container.IsEnum(type))
                    {
                        string varName = STParser.getProperty_Name(def.Name);

                        IK5RuntimeObject rtObj = null;
                        // Variables of a plain group are looked up on the group itself; a UDFB
                        // group's values exist only per instance, so they are found among the
                        // sub-items of the instance's variable tree node.
                        if (!Group.IsUDFBGroup)
                        {
                            rtObj = Group.FindVariable(varName);
                        }
                        else
                        {
                            // With no instance chosen there is nothing to read values from for a
                            // UDFB group.
                            if(string.IsNullOrEmpty(this.InstanceData.Instance))
                            {
                                continue;
                            }

                            VariableTreeNode node = Model.Container.FindVariableTreeNode(this.InstanceData.Instance, string.Empty);
                            if (node != null && node.SubItems != null)
                            {
                                rtObj = node.SubItems.FirstOrDefault(item => item.MatchSymbolName(varName));
                            }
                        }

                        // The running offset grows only when the editor reports an inserted
                        // display.
                        if (rtObj != null && rtObj.HasRuntimeValue)
                        {
                            int insertLength = 0;
                            if (__Editor.AddRuntimeValue(currentCount + def.Name.SegmentPos + varName.Length, this.Group.Container, rtObj, out insertLength) != null)
                            {
                                currentCount += insertLength;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Because | binds tighter than &amp;&amp;, text is loaded when a group exists and either
        /// it was not loaded yet or force is set.
        /// </summary>
        protected override void LoadContentsCore(bool resetUndoStack, bool force, bool redraw, bool isHidden = false)
        {
            if (Group != null && !_isContentLoaded | force)
            {
                _isLoadingContents = true;
                // Indenting and edit tracking are off while the text is set, so loading the stored
                // text is not treated as a user edit; tracking goes back to its earlier state.
                __Editor.EnableIndent = false;

                bool temp = __Editor.TrackEditChanges;
                __Editor.TrackEditChanges = false;
                Text = Group.Text;
                __Editor.TrackEditChanges = temp;

                __Editor.EnableIndent = true;
                IsModified = false;
                if (resetUndoStack)
                {
                    __Editor.Document.UndoStack.ClearAll();
                }
                _isLoadingContents = false;

                __Editor.IsReadOnly = IsReadOnly;
                _isContentLoaded = true;
                // A hidden load skips the background parse.
                if(!isHidden)
                {
                    __Editor.Context.BkgroundParse(redraw);
                }
            }
        }

        /// <summary>
        /// The edited text and the warnings list go to the group's import together with the user
        /// setting for renaming variables in files.
        /// </summary>
        protected override void SaveContentsCore(string text, List<ParserException> warnings)
        {
            Group.ImportVariables(text, warnings, Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.RenameVariablesInFiles);
        }
        public override void InsertSymbol(string symbol)
        {
            if (!IsReadOnly && Group != null)
            {
                // For sub-program and UDFB groups with the prompt setting on, a menu opens at the
                // mouse; its items insert into VAR_INPUT, VAR_OUTPUT or VAR blocks under a
                // generated name, so the given symbol is not used on this path.
                if ((Group.IsSubProgGroup || Group.IsUDFBGroup) && 
                    Jalvador.PlugIns.IEC61131_3.Properties.EditorSettings.Default.PromptForIOVar)
                {
                        ContextMenu menu = BuildSubProgramContextMenu();
                        menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                        menu.PlacementTarget = this;
                        menu.DataContext = Group;
                        menu.IsOpen = true;
                }
                else
                {
                    // Structures get STRUCT blocks, unions get UNION blocks, and all other groups
                    // get plain VAR blocks.
                    bool structVar = Group != null && Group.IsStructure;
                    bool unionVar = Group != null && Group.IsUnion;

                    if (structVar)
                    {
                        DirectTextInsert("STRUCT", "END_STRUCT", symbol);
                    }
                    else if (unionVar)
                    {
                        DirectTextInsert("UNION", "END_UNION", symbol);
                    }
                    else
                    {
                        DirectTextInsert("VAR", "END_VAR", symbol);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a line "name : BOOL ;" to the first block whose open keyword matches openTag, or
        /// appends a whole new block. An empty symbol gets a name generated from "NewVar".
        /// </summary>
        void DirectTextInsert(string openTag, string closeTag, string symbol)
        {
            string varName = string.IsNullOrEmpty(symbol) ? ServiceManager.GetService<IECNameGenerator>().
                GenerateNewVariableName("NewVar", null) : symbol;
            string text = Text;

            string varLine = string.Format("{0} : BOOL ;\r\n", varName);
            string newText = string.Format("{0}\r\n", openTag) + varLine + closeTag;

            __Editor.Context.ResetLastCaretPosition();

            // Empty or whitespace-only text is replaced by a new block alone.
            if (string.IsNullOrWhiteSpace(text))
            {
                __Editor.Document.Text = newText;
            }
            else
            {
                int start = 0;
                int keywordPos = -1;
                int keywordLength = 0;
                bool ignored = false;

                string word;
                // Walks the text word by word until a word equals openTag, ignoring case, or no
                // word is left. Because the whole word must match, "VAR_INPUT" is not taken for
                // "VAR".
                while (start < text.Length)
                {
                    word = STParser.EatWord(text, start, text.Length - start, out keywordPos, out keywordLength, out ignored, new Func<string, int, int, int>(STParser.IsNonVarToken));
                    if (String.IsNullOrEmpty(word) || string.Compare(word, openTag, true) == 0)
                    {
                        break;
                    }

                    start = keywordPos + keywordLength;
                    keywordPos = -1;
                    keywordLength = 0;                    
                }

                // keywordPos stays -1 when the loop runs out of text, since it is reset after each
                // word.
                if (keywordPos < 0)
                {   // no header found
                    __Editor.Document.Text = text + "\r\n" + newText;
                }
                else
                {
                    // The first closeTag after the header is taken. Example: "VAR\r\nA : BOOL
                    // ;\r\nEND_VAR" with symbol X gives "X : BOOL ;\r\n" inserted just before
                    // END_VAR.
                    int pos = text.IndexOf(closeTag, keywordPos + openTag.Length, StringComparison.InvariantCultureIgnoreCase);
                    if(pos < 0)
                    {
                        // A block without a matching close tag is kept and a new block is added at
                        // the end.
                        __Editor.Document.Text = text + "\r\n" + newText;
                    }
                    else
                    {
                        __Editor.Document.Text = text.Insert(pos, varLine);
                    }
                }
            }
        }

        ContextMenu _subProgramContextMenu = null;
        /// <summary>
        /// The menu is built on first use and then reused for every later prompt.
        /// </summary>
        ContextMenu BuildSubProgramContextMenu()
        {
            if (_subProgramContextMenu != null)
            {
                return _subProgramContextMenu;
            }

            ContextMenu contextMenu = new ContextMenu();

            // input variables
            MenuItem menuItem = new MenuItem() { Command = Cmd_InsertInput};
            // The three block items share one CanExecute handler, so they turn off together when
            // the group cannot be edited.
            menuItem.CommandBindings.Add(new CommandBinding(Cmd_InsertInput, Cmd_InsertInput_Execute, Cmd_InsertToSubCommon_CanExecute));
            contextMenu.Items.Add(menuItem);
            // output variables
            menuItem = new MenuItem() { Command = Cmd_InsertOutput };
            menuItem.CommandBindings.Add(new CommandBinding(Cmd_InsertOutput, Cmd_InsertOutput_Execute, Cmd_InsertToSubCommon_CanExecute));
            contextMenu.Items.Add(menuItem);
            // private variables
            menuItem = new MenuItem() { Command = Cmd_InsertPrivate };
            menuItem.CommandBindings.Add(new CommandBinding(Cmd_InsertPrivate, Cmd_InsertPrivate_Execute, Cmd_InsertToSubCommon_CanExecute));
            contextMenu.Items.Add(menuItem);

            contextMenu.Items.Add(new Separator());

            // setting
            menuItem = new MenuItem() { Command = Cmd_InsertSettings};
            menuItem.CommandBindings.Add(new CommandBinding(Cmd_InsertSettings, Cmd_InsertSettings_Execute));
            contextMenu.Items.Add(menuItem);

            _subProgramContextMenu = contextMenu;
            return _subProgramContextMenu;
        }

        void Cmd_InsertInput_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Group != null)
            {
                DirectTextInsert("VAR_INPUT", "END_VAR", string.Empty);
            }
        }

        void Cmd_InsertOutput_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Group != null)
            {
                DirectTextInsert("VAR_OUTPUT", "END_VAR", string.Empty);
            }
        }

        void Cmd_InsertPrivate_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Group != null)
            {
                DirectTextInsert("VAR", "END_VAR", string.Empty);
            }
        }

        void Cmd_InsertSettings_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Opening the variable settings page runs inside the main window's try-catch helper.
            MainWindowExtensions.RunTryCatchBlock(
                MPSingletons.MainWindow,
                delegate()
                {
                    MPSingletons.MainWindow.DisplaySettingsPage<PageSettings_Variables>();
                });
        }

        /// <summary>
        /// Enabled only for an editable container and a sub-program or UDFB group.
        /// </summary>
        void Cmd_InsertToSubCommon_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Group != null && Group.Container.IsEditable && (Group.IsSubProgGroup || Group.IsUDFBGroup);
        }
    }
}
