/*
 * Drives a symbol-picker popup where the user builds a dotted symbol path, either by typing it in
 * a text box or by choosing a node in a tree. There are three modes: project variables, function
 * blocks and structured-text keywords. Each mode supplies the tree items and turns a node into
 * path text, and each validates the result, applies it on close and opens help for the selection.
 * Typing flows through OnTextChanged, SetFullPath and UpdateSelectedItem, which finds the closest
 * tree item and may auto-complete the text. A tree selection flows back through OnSelectedItem to
 * rewrite the text box. The flags _isInTextChanged and _isChangingSelection stop these two paths
 * from re-triggering each other, and SelectAndClose commits the result through the current mode
 * before closing the parent popup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Localizable = Jalvador.PlugIns.IECProjectProvider.Properties.Localizable;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
	/// <summary>
	/// Interaction logic for IntellisenseContentControl.xaml
	/// </summary>
	public partial class IntellisenseContentControl : UserControl, INotifyPropertyChanged
    {
        #region IntellisenseMode
        /// <summary>
        /// Base class for the popup's modes. The constructor picks a mode by comparing its Title
        /// with a requested source name, so the Title text must match exactly. The tree binds to
        /// Items, and the control calls the abstract members with itself as the data argument.
        /// </summary>
        public abstract class IntellisenseMode : NotifyPropertyChangedBase
        {
            #region Properties
            //Will be set up by derived classes
            public string Title { get; protected set; }

            /// <summary>
            /// Root nodes of this mode's tree, also used as the top level in path matching and in
            /// name lookups during validation.
            /// </summary>
            private List<VariableTreeNode> _items;
            public List<VariableTreeNode> Items
            {
                get
                {
                    return _items;
                }
                set
                {
                    // Change notification fires only when a different list reference is assigned;
                    // adding to or removing from the same list raises nothing here.
                    if (_items != value)
                    {
                        _items = value;
                        NotifyPropertyChanged("Items");
                    }
                }
            }
            #endregion

            #region IntellisenseMode Abstracts
            /// <summary>
            /// apply is true when the user commits a choice and false when the popup is dismissed
            /// without one.
            /// </summary>
            public abstract void OnClose(IntellisenseContentControl data, bool apply);
            /// <summary>
            /// A false result makes SelectAndClose return false and leave the popup open.
            /// </summary>
            public abstract bool Validate(IntellisenseContentControl data);
            public abstract void LaunchHelp(IECHelp helpFile, IntellisenseContentControl data);
            /// <summary>
            /// The returned text goes into the text box and is also the candidate that
            /// auto-completion compares against what the user typed.
            /// </summary>
            public abstract string FullPathFromItem(VariableTreeNode node, IntellisenseContentControl data);
            /// <summary>
            /// The three modes below return 1 for variables, 2 for functions and 3 for keywords.
            /// </summary>
            public abstract uint ID { get; }
            #endregion
        }
        #endregion

        #region Static declarations
        /// <summary>
        /// Mode listing the project's variables, with two flags that hide nodes, and with
        /// array-aware path text that carries element indices.
        /// </summary>
        public class IntellisenseMode_Variables : IntellisenseMode
        {
            #region Static Properties
            public static string ModeTitle
            {
                get { return Localizable.StrSourceVariablesAll; }
            }
            #endregion

            #region Constructor
            public IntellisenseMode_Variables(IECProject project, ProjectItemProgram context, IEnumerable<FunctionBlockInfo> blocks, bool prependVariableGroup)
            {
                // prependVariableGroup is passed as true by this control when the edited element
                // has no program context.
                Items = VariableTreeNode.GenerateFor(project, context, prependVariableGroup);
                Title = ModeTitle;
            }
            #endregion

            #region IntellisenseMode Members
            /// <summary>
            /// Backing field; the setter re-runs visibility filtering whenever the value changes.
            /// </summary>
            bool _showLocalVarsOnly;
            public bool ShowLocalVarsOnly
            {
                get
                {
                    return _showLocalVarsOnly;
                }
                set
                {
                    if (_showLocalVarsOnly != value)
                    {
                        _showLocalVarsOnly = value;
                        NotifyPropertyChanged("ShowLocalVarsOnly");
                        UpdateVariablesVisibility();
                    }
                }
            }

            /// <summary>
            /// Backing field; the setter re-runs visibility filtering whenever the value changes.
            /// </summary>
            bool _hideFBInstances;
            public bool HideFBInstances
            {
                get
                {
                    return _hideFBInstances;
                }
                set
                {
                    if (_hideFBInstances != value)
                    {
                        _hideFBInstances = value;
                        NotifyPropertyChanged("HideFBInstances");
                        UpdateVariablesVisibility();
                    }
                }
            }
            
            /// <summary>
            /// Only top-level items whose Tag is a ProjectItemVar are touched; others keep their
            /// current visibility. Each such item is first made visible, then either rule can hide
            /// it. For example, a global function block instance is hidden when either flag is set,
            /// and shown again once both flags are cleared.
            /// </summary>
            private void UpdateVariablesVisibility()
            {
                foreach (var item in Items)
                {
                    var varItem = item.Tag as ProjectItemVar;
                    if (varItem != null)
                    {
                        item.IsVisible = true;
                        //first check if this variables is FB instance, and if we need to hide these
                        if (varItem.IsComplexType && HideFBInstances)
                        {
                            item.IsVisible = false;
                        }
                        //next check if it is a local variable and if we need to show only local vars
                        //no #ifdef's for global&retain variables here. They are supposedly agnostic of ProjectType
                        if (!varItem.IsLocal && ShowLocalVarsOnly)
                        {
                            item.IsVisible = false;
                        }
                    }
                }
            }

            /// <summary>
            /// The help topic is the selected variable's type name. It stays empty when nothing is
            /// selected or the node is not a variable.
            /// </summary>
            public override void LaunchHelp(IECHelp helpFile, IntellisenseContentControl data)
            {
                string varType = string.Empty;
                var item = data.__treeItems.SelectedItem as VariableTreeNode;
                if (item != null)
                {
                    var info = item.Tag as ProjectItemVar;
                    if (info != null)
                    {
                        varType = info.VariableType;
                    }
                }
                
                helpFile.LaunchProgrammingHelp(varType);
            }

            /// <summary>
            /// On apply, the typed or selected path is inserted into the control. On cancel this
            /// mode does nothing, so the control's selection and focus are left as they are.
            /// </summary>
            public override void OnClose(IntellisenseContentControl data, bool apply)
            {
                if (apply)
                {
                    data.Control.Execute_InsertSymbol(data.FullPath);
                }
            }

            /// <summary>
            /// Returns false only when the user cancels the create-variable prompt. Every other
            /// outcome, including a failed creation, returns true.
            /// </summary>
            public override bool Validate(IntellisenseContentControl data)
            {
                // The prompt is considered only for a single segment such as "Speed";
                // "Motor.Speed" splits into two elements and skips all checks.
                string[] elements = data.FullPath.Split(new char[] { '.' });
                string token = elements[0];
                token = token.Trim();

                if (elements.Length == 1 &&
                    !string.IsNullOrEmpty(token) &&
                    data._context != null)
                {
                    // A name the program can already access needs no prompt.
                    if (!data._context.CanAccessVariable(token))
                    {
                        bool isSymbolOk = false;
                        // Known constants, keywords and names already among the top-level items
                        // pass. An unknown name prompts only when isSymbolOk reports it as an
                        // acceptable symbol; otherwise it falls through to return true.
                        if (!IsVariableConstantOrKeyword(token, data, out isSymbolOk))
                        {
                            if (isSymbolOk)
                            {
                                //ask if the user wants to add a variable for this token
                                List<String> allTypes = data._parentProject.AllAvailableTypes;
                                // The group choices are the current program, the global group and
                                // the retain group, in that order.
                                List<String> groups = new List<string>() { data._context.DisplayName, Localizable.StrGroupNameGlobal, Localizable.StrGroupNameRetain };
                                // Defaults to "BOOL" unless the constructor found a preferred
                                // type.
                                string selectedType = data._preferredSymbolType; // could be empty
                                string selectedGroup = data._context.DisplayName;

                                var content = new PromptCreateVarContent(allTypes, groups, selectedType, selectedGroup, data._context.IECProject);

                                TaskDialogResult result = MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(data._parent), string.Format(Localizable.StrThisSymbolExistsPrompt, token),
                                        content, TaskDialogButton.YesNoCancel, TaskDialogResult.Yes, true);
                                
                                if (result == TaskDialogResult.Yes)
                                {
                                    //here we actually create a variable named elements[0] to be used in the expression
                                    ProjectItemGroup group = null;
                                    // The chosen display name is mapped back to a group object:
                                    // the global label means TaskVariables, the retain label means
                                    // RetainVariables, and anything else is looked up by display
                                    // name among the project groups.
                                    if (content.SelectedGroup == Localizable.StrGroupNameGlobal)
                                    {
                                        group = data._parentProject.TaskVariables;
                                    }
                                    else if (content.SelectedGroup == Localizable.StrGroupNameRetain)
                                    {
                                        group = data._parentProject.RetainVariables;
                                    }
                                    else
                                    {
                                        group = data._parentProject.Groups.FirstOrDefault(g => g.DisplayName == content.SelectedGroup);
                                    }
                                    try
                                    {
                                        // The input and output flags from the dialog are used only
                                        // when it reports a UDFB or sub-program context; otherwise
                                        // both are false.
                                        ProjectItemVar added = new ProjectItemVar(data._parentProject, group, token, content.SelectedType,
                                            content.IsUDFBOrSub ? content.IsInput : false,
                                            content.IsUDFBOrSub ? content.IsOutput : false, false);
                                        group.AddVariable(added);
                                    }
                                    catch (Exception e)
                                    {
                                        // A failure is reported in a dialog, and control then
                                        // reaches the final return true, so the popup still
                                        // closes.
                                        MPErrorReport.ReportError(Window.GetWindow(data._parent), Localizable.TitleError, e);
                                    }
                                }
                                else if (result == TaskDialogResult.No)
                                {
                                    //just continue
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                return true;
            }

            //Here we either extract the element's index from the FullPath expression ('FullPath' string property in 'data' parameter), 
            //or generate zero based array of zero's of appropriate size. 
            private string ElementArrayIndeces(VariableTreeNode node, IntellisenseContentControl data)
            {
                // Finds the index text for an array node. The node's Level is used as an index
                // into the typed path's segments. For a path "Arr[2,3].x" and a node at level 0,
                // the segment is "Arr[2,3]" and "2,3" is returned. With no usable text, one "0" is
                // written per array dimension, so a two-dimensional array gives "0,0".
                string[] elements = data.FullPath.Split(new char[] { '.' });
                if (node.Level < elements.Length)
                {
                    string token = elements[node.Level].Trim();
                    if (!string.IsNullOrEmpty(token))
                    {
                        Match m = s_regexArrayIndeces.Match(token);
                        if (m.Success)
                        {
                            Group g = m.Groups["Indeces"];
                            if (g != null)
                            {
                                return g.Value;
                            }
                        }
                    }
                }

                StringBuilder builder = new StringBuilder();
                bool isFirst = true;
                foreach (var dim in ProjectItemVar.GetArrayDimensions((node.Tag as ProjectItemVar).ArrayMultyDimension))
                {
                    if (!isFirst) { builder.Append(","); } else { isFirst = false; }
                    builder.Append("0");
                }
                return builder.ToString();
            }
            
            //Here we return full path to node of a node in a tree view (full element name), used for array elements
            private string PathToElement(VariableTreeNode node, IntellisenseContentControl data)
            {
                // Builds the path from the root down by recursion, so a parent "Fb1" with child
                // "Out" gives "Fb1.Out". An array node named "Arr" becomes "Arr[i]", with its
                // indices taken from the typed text or filled with zeros.
                StringBuilder builder = new StringBuilder(node.SymbolName);
                if (node.IsArray)
                {
                    builder.Append("["); builder.Append(ElementArrayIndeces(node, data)); builder.Append("]");
                }
                if (node.Parent != null)
                {
                    return PathToElement(node.Parent, data) + "." + builder.ToString();
                }
                else
                {
                    return builder.ToString();
                }
            }

            /// <summary>
            /// Unlike the other modes, the path here carries array indices.
            /// </summary>
            public override string FullPathFromItem(VariableTreeNode node, IntellisenseContentControl data)
            {
                //return a variable name and an array element if applicable
                return PathToElement(node, data);
            }

            public override uint ID
            {
		        get
		        {
			        return 1;
		        }
	        }
            #endregion
            
            #region Helper methods
			/// <summary>
			/// Splits a segment into a name and the text between brackets. For " Arr [1,2] " it
			/// captures Name "Arr " and Indeces "1,2". Indeces uses \S+, so "Arr[1, 2]" does not
			/// match and zeros are used instead.
			/// </summary>
			private static Regex s_regexArrayIndeces = 
				new Regex("^\\s*(?<Name>\\S+\\s*)\\[(?<Indeces>\\S+)\\]\\s*", 
					RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

            /// <summary>
            /// isSymbolOK starts as true, so an empty token returns false with it still true.
            /// Otherwise the compiler check decides first and sets the flag. Then the token is
            /// matched case-insensitively against the names of the top-level items only, so nested
            /// members are not found.
            /// </summary>
            private bool IsVariableConstantOrKeyword(string token, IntellisenseContentControl data, out bool isSymbolOK)
            {
                isSymbolOK = true;

                if (string.IsNullOrEmpty(token))
                {
                    return false;
                }

                if (CompilerNode.IsConstantOrKeyword(token, out isSymbolOK))
                {
                    return true;
                }

                foreach (VariableTreeNode item in this.Items)
                {
                    if (string.Compare(item.SymbolName, token, true) == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            #endregion
        }
        #endregion

        #region Static declarations
        /// <summary>
        /// Mode listing the available function blocks, used to replace the block in the edited
        /// control rather than to insert text.
        /// </summary>
        public class IntellisenseMode_Functions : IntellisenseMode
        {
            #region Static Properties
            public static string ModeTitle
            {
                get { return Localizable.StrSourceFunctions; }
            }
            #endregion
            
            #region Constructor
            /// <summary>
            /// Struct entries are skipped. The rest are sorted by display text with
            /// string.CompareTo, which orders by the current culture.
            /// </summary>
            public IntellisenseMode_Functions(List<FunctionBlockInfo> blocks)
            {
				List<VariableTreeNode> nodes = new List<VariableTreeNode>();
                foreach (FunctionBlockInfo block in blocks)
                {
                    if (!block.IsStruct)
                    {
                        nodes.Add(new VariableTreeNode(block));
                    }
                }

				Comparison<VariableTreeNode> c = (VariableTreeNode a, VariableTreeNode b) => { return a.DisplayText.CompareTo(b.DisplayText);};
                nodes.Sort(c);

				this.Items = nodes;
				this.Title = ModeTitle;
            }
            #endregion
            
            #region IntellisenseMode Members
            /// <summary>
            /// The help topic is the selected block's display name, or empty when the selection is
            /// not a block.
            /// </summary>
            public override void LaunchHelp(IECHelp helpFile, IntellisenseContentControl data)
            {
                string selectedKeyword = string.Empty;
                var item = data.__treeItems.SelectedItem as VariableTreeNode;
                if (item != null)
                {
                    var info = item.Tag as FunctionBlockInfo;
                    if (info != null)
                    {
                        selectedKeyword = info.DisplayName;
                    }
                }
                helpFile.LaunchProgrammingHelp(selectedKeyword);
            }

            /// <summary>
            /// Applying passes the selected block to ChangeBlock on the control. The path text is
            /// not used in this mode. Focus returns to the control whether or not anything was
            /// applied.
            /// </summary>
            public override void OnClose(IntellisenseContentControl data, bool apply)
            {
                if (apply)
                {
                    //apply selected item, otherwise just close the popup
                    object treeItem = data.__treeItems.SelectedItem;

                    var item = treeItem as VariableTreeNode;
                    if (item != null)
                    {
                        var info = item.Tag as FunctionBlockInfo;
                        //we have function block selected for applying
                        if (info != null && data.Control != null)
                        {
                            info.ChangeBlock(data.Control);
                        }
                    }
                }
                data.Control.Focus();
            }

            public override bool Validate(IntellisenseContentControl data)
            {
                // Nothing is checked, so SelectAndClose always proceeds in this mode.
                return true;//not needed for this mode anyway
            }

            //Returns all descendants levels of a selected item separated by '.' symbol
            public override string FullPathFromItem(VariableTreeNode node, IntellisenseContentControl data)
            {
                // Uses the shared path builder, which adds no array indices.
                return VariableTreeNode.PathToElement(node);
            }

            public override uint ID
            {
		        get
		        {
			        return 2;
		        }
	        }
            #endregion
        }
		#endregion Static declarations

        #region Static declarations
        //Structured Text Keywords
        public class IntellisenseMode_Keywords : IntellisenseMode
        {
            #region Static Properties
            public static string ModeTitle
            {
                get { return Localizable.StrSourceKeywords; }
            }
            #endregion

            #region Constructor
            public IntellisenseMode_Keywords()
            {
                // One node is created per compiler keyword, with its description, and the list is
                // sorted by display text in the same way as the function list.
                List<VariableTreeNode> nodes = new List<VariableTreeNode>();
                foreach (string key in CompilerNode.IECKeywords)
                {
                    nodes.Add(new VariableTreeNode(key, Keywords.GetKeywordDescription(key)));
                }

                Comparison<VariableTreeNode> c = (VariableTreeNode a, VariableTreeNode b) => { return a.DisplayText.CompareTo(b.DisplayText);};
                nodes.Sort(c);

                this.Items = nodes;
                this.Title = ModeTitle;
            }
            #endregion

            #region IntellisenseMode Members
            public override void LaunchHelp(IECHelp helpFile, IntellisenseContentControl data)
            {
                string selectedKeyword = string.Empty;
                var item = data.__treeItems.SelectedItem as VariableTreeNode;
                if (item != null)
                {
                    // A keyword node's Tag is read as a string to get the help topic.
                    var info = item.Tag as string;
                    if (info != null)
                    {
                        selectedKeyword = info;
                    }
                }
                helpFile.LaunchProgrammingHelp(selectedKeyword);
            }

            /// <summary>
            /// Applying inserts the path into the control. Cancelling clears the control's
            /// selection and returns focus to it.
            /// </summary>
            public override void OnClose(IntellisenseContentControl data, bool apply)
            {
                if (apply)
                {
                    data.Control.Execute_InsertSymbol(data.FullPath);
                }
                else
                {
                    data.Control.SelectNone();
                    data.Control.Focus();
                }
            }

            public override bool Validate(IntellisenseContentControl data)
            {
                return true;//not needed for this mode anyway
            }

            //Returns all descendants levels of a selected item separated by '.' symbol
            public override string FullPathFromItem(VariableTreeNode node, IntellisenseContentControl data)
            {
                return VariableTreeNode.PathToElement(node);
            }
            //no local variables awareness for this intellisense mode
            public override uint ID
            {
		        get
		        {
			        return 3;
		        }
	        }
            #endregion
        }
        #endregion

        #region Members
        //Non visual members
        private ObservableCollection<IntellisenseMode> _modes = new ObservableCollection<IntellisenseMode>();
        /// <summary>
        /// Read-only view of the three modes created by the main constructor; the parameterless
        /// constructor leaves it empty.
        /// </summary>
        public IEnumerable<IntellisenseMode> Modes
        {
            get { return _modes; }
        }

        private IntellisenseMode _currentMode;
        /// <summary>
        /// Changing the mode re-matches the current path against the new mode's items, but only
        /// once the control is loaded. Before that, the constructor does the first sync itself.
        /// </summary>
        public IntellisenseMode CurrentMode
        {
            get
            {
                return _currentMode;
            }
            set
            {
                if (_currentMode != value)
                {
                    _currentMode = value;
                    NotifyPropertyChanged("CurrentMode");
                    if (this.IsLoaded)
                    {
                        UpdateSelectedItem(false, true);
                    }
                }
            }
        }

		/// <summary>
		/// Set to the project of the control being edited by the main constructor.
		/// </summary>
		public IECProject Root { get; set; }

        Jalvador.PlugIns.IECProjectProvider.Controls.K5ControlBase _control;
        public Jalvador.PlugIns.IECProjectProvider.Controls.K5ControlBase Control
        {
            get { return this._control; }
            private set { this._control = value; }
        }

        /// <summary>
        /// Current path text, always trimmed and never null. It is written only through
        /// SetFullPath, so change notification and tree sync always follow.
        /// </summary>
        private string _fullPath = string.Empty;
        public string FullPath
        {
            get
            {
                return _fullPath;
            }
        }

        /// <summary>
        /// Exposes the text box so the hosting popup can reach it.
        /// </summary>
        public UIElement EditBox
        {
            get
            {
                return this.__text;
            }
        }

        /// <summary>
        /// Text shown for the selected node, chosen in this order: a non-empty string Tag, the
        /// function block's own info, a formatted variable summary, and finally a "no info"
        /// message. OnSelectedItem raises its change notification on every selection change.
        /// </summary>
        public string DetailedInfo
        {
            get
            {
                var item = __treeItems.SelectedItem as VariableTreeNode;
                if (item != null)
                {
                    string userInfo = item.Tag as string;
					if (!string.IsNullOrEmpty(userInfo))
					{
						return userInfo;
					}

                    //check for function block info first
                    var func = item.Tag as FunctionBlockInfo;
                    if (func != null)
                    {
                        return func.DetailedInfo;
                    }
                    //then check for variable info or keyword info
                    
                    var varInfo = item.Tag as ProjectItemVar;
                    if (varInfo != null)
                    {
                        StringBuilder builder = new StringBuilder();

                        builder.Append(string.Format(Localizable.FmtVariableDetailedInfo,
                            varInfo.DisplayName,
                            varInfo.VariableType,
                            varInfo.IsTask ? Localizable.StrGroupNameGlobal : varInfo.IsRetain ? Localizable.StrGroupNameRetain : varInfo.Group.DisplayName));
                        if (varInfo.IsArray)
                        {
                            builder.Append(Localizable.FmtVariableIsArray);
                        }
                        if (varInfo.IsInput)
                        {
                            builder.Append(Localizable.FmtVariableIsInput);
                        }
                        if (varInfo.IsOutput)
                        {
                            builder.Append(Localizable.FmtVariableIsOutput);
                        }

                        return builder.ToString();
                    }

                }
                return Localizable.StrNoDetailedInfoAvailable;
            }
        }
        #endregion

        #region Private members
        private IECProject _parentProject;
        private ProjectItemProgram _context;
        private IntellisenseEditorPopup _parent;
        /// <summary>
        /// Type suggested when creating a variable; the constructor replaces it only when it
        /// resolves a non-empty type.
        /// </summary>
        private string _preferredSymbolType = "BOOL";
        //Flags
        private bool _isInTextChanged;
        /// <summary>
        /// Set while the code itself selects a tree item, so OnSelectedItem does not rewrite the
        /// text box in response.
        /// </summary>
        private bool _isChangingSelection;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the control with no modes, project or parent; only the data context and XAML are
        /// set up.
        /// </summary>
        public IntellisenseContentControl()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// The order matters. The path is stored before InitializeComponent, so its tree sync
        /// returns at once because the control is not loaded yet. The modes are built and one is
        /// chosen by title. If no title equals itemsSourceName, CurrentMode stays null.
        /// </summary>
        public IntellisenseContentControl(List<FunctionBlockInfo> blocks, string selectedSymbol, K5ControlBase control, string itemsSourceName, string preferredSymbolType, IntellisenseEditorPopup parent)
        {
            _parent = parent;
            Control = control;
            _parentProject = control.Context.IECProject;
            _context = control.Context as ProjectItemProgram;
            
            // The passed type is accepted if any project type matches it case-insensitively, and
            // it keeps its original casing. If nothing matches, the selected symbol is looked up
            // in the program's group, then the global group, then the retain group, and the first
            // variable found supplies its type. If none is found the value becomes empty.
            if (!string.IsNullOrEmpty(preferredSymbolType))
            {
                var typesList = _parentProject.AllAvailableTypes;
                var type = typesList.FirstOrDefault(t => (string.Compare(t, preferredSymbolType, true) == 0));
                if (string.IsNullOrEmpty(type))
                {
                    //the preferred type is not valid object, try to take variable type from global variables or variables of current program
                    preferredSymbolType = string.Empty;
                    // There is no program group to search when the context is not a program.
                    string contextGroup = _context != null ? _context.DisplayName : null;
                    var variableGroups = new List<ProjectItemGroup>() 
                                        { contextGroup != null ? _parentProject.FindGroup(contextGroup) : null, 
                                          _parentProject.TaskVariables, 
                                          _parentProject.RetainVariables };
                    foreach (var group in variableGroups)
                    {
                        if (group != null)
                        {
                            var variable = group.FindVariable(selectedSymbol);
                            if (variable != null)
                            {
                                preferredSymbolType = variable.VariableType;
                                break;
                            }
                        }
                    }
                }
            }

            // An empty result keeps the "BOOL" default.
            _preferredSymbolType = !string.IsNullOrEmpty(preferredSymbolType) ? preferredSymbolType : this._preferredSymbolType;
            SetFullPath(selectedSymbol, false, false);
			Root = _parentProject;
            this.DataContext = this;

            // The variables tree groups its entries by variable group when there is no program
            // context.
            this._modes.Add(new IntellisenseMode_Variables(_parentProject, _context, blocks, (null == _context)));
			this._modes.Add(new IntellisenseMode_Functions(blocks));
            this._modes.Add(new IntellisenseMode_Keywords());

            foreach (var item in _modes)
            {
                if (item.Title == itemsSourceName)
                {
                    CurrentMode = item;
                    break;
                }
            }
            InitializeComponent();//now we can initialize all XAML visual members
            // Top-level containers are left as they are; only their descendants are collapsed.
            CollapseAll();
            UpdateSelectedItem(false, true);

            // Deferred through the dispatcher so it runs later on the UI thread, after this
            // constructor returns. The text is written with _isInTextChanged raised, so it does
            // not start a new search or auto-complete, and the caret goes to the end with no
            // selection. The tree is then synced again, and the flag is put back to its earlier
            // value rather than cleared.
            this.Dispatcher.BeginInvoke( (Action) (() =>
            {
                //Final move of the caret in text box
                int caretPosition = string.IsNullOrEmpty(this.FullPath) ? 0 : this.FullPath.Length;

                int selStart = -1;
                int selLength = -1;

                bool isInTextChangedOrigFlag = this._isInTextChanged;
                this._isInTextChanged = true;
                SetTextInTextBox(this.FullPath, caretPosition, selStart, selLength, true);
                //force srolling the text box to caret location
                UpdateSelectedItem(false, true);
                this._isInTextChanged = isInTextChangedOrigFlag;
            } ));
        }
        #endregion

        #region Public methods
		/// <summary>
		/// Commits either the given node's path or, when e is null, the raw typed text. If the
		/// mode's Validate fails, it returns false and the popup stays open. Otherwise the mode
		/// applies the result and the parent popup is forced closed.
		/// </summary>
		public bool SelectAndClose (VariableTreeNode e)
		{
			if (e != null)
			{
				SetFullPath(CurrentMode.FullPathFromItem(e, this), false, false);
			}
			else
			{
				// what the user typed
				SetFullPath(__text.Text, false, false);
			}

			if (!CurrentMode.Validate(this))
			{
				return false;
			}

			CurrentMode.OnClose(this, true);
			_parent.ForceClose (false);

			return true;
		}
        #endregion

        #region Private methods

        /// <summary>
        /// Only double-clicks on elements bound to a VariableTreeNode are handled. They are marked
        /// handled and passed to the parent popup's apply-and-close.
        /// </summary>
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as FrameworkElement;
            if (!(item.DataContext is VariableTreeNode))
            {
                return;
            }
            if (item != null)
            {
                e.Handled = true;
				_parent.ApplyAndClose (item.DataContext as VariableTreeNode);
            }
        }

        private void OnLaunchHelp(object sender, RoutedEventArgs e)
        {
            // Help goes through the current mode, which decides the topic from the selected node.
            CurrentMode.LaunchHelp(IECResourceDictionary.IECHelp, this);
        }

        /// <summary>
        /// Clears the selection throughout the generated tree. Items whose containers have not been
        /// generated return null from ContainerFromItem, so their subtrees are skipped.
        /// </summary>
        private void DeselectAll()
        {
            foreach (var item in __treeItems.Items)
            {
                TreeViewItem container = __treeItems.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null)
                {
                    DeselectAll(container);
                }
            }
        }
        /// <summary>
        /// Depth-first walk that clears IsSelected on this container and every generated
        /// descendant.
        /// </summary>
        private void DeselectAll(TreeViewItem root)
        {
            if (root.IsSelected)
            {
                root.IsSelected = false;
            }
            foreach (var item in root.Items)
            {
                TreeViewItem container = root.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null)
                {
                    DeselectAll(container);
                }
            }
        }

        private void CollapseAll()
        {
            foreach (var item in __treeItems.Items)
            {
                TreeViewItem container = __treeItems.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null)
                {
                    CollapseAll(container);
                }
            }
        }
        /// <summary>
        /// Collapses the deepest levels first by recursing before setting IsExpanded on each child
        /// container.
        /// </summary>
        private void CollapseAll(TreeViewItem root)
        {
            foreach (var item in root.Items)
            {
                TreeViewItem container = root.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null)
                {
                    CollapseAll(container);
                    container.IsExpanded = false;
                }
            }
        }
        
        /// <summary>
        /// Walks the tree one path segment per level and returns the deepest container it can
        /// reach. It consumes the path list by removing tokens from the front.
        /// </summary>
        private TreeViewItem FindTreeViewItem(List<string> path, IEnumerable<VariableTreeNode> currentSource, TreeViewItem currentParentItem)
        {
            if (path.Count == 0)
            {
                return null;
            }

            VariableTreeNode currentSourceItem = null;

            string searchToken = string.Empty;
            // Skips leading empty segments, so ["", "", "x"] searches for "x". A path of only
            // empty segments returns null.
            while (string.IsNullOrEmpty(searchToken))
            {
                searchToken = path[0];
                path.RemoveAt(0);

                if (path.Count == 0)
                {
                    break;
                }
            }
            
            if (string.IsNullOrEmpty(searchToken))
            {
                return null;
            }
            
            if (currentSource != null)
            {
                foreach (VariableTreeNode item in currentSource)
                {
                    // A case-insensitive exact name match ends the scan at once.
                    if (string.Compare(item.SymbolName, searchToken, true) == 0)
                    {
                        currentSourceItem = item;
                        break;
                    }
                    else
                    {
                        // Without an exact match, the item with the highest WeightedStringMatch
                        // score above zero wins. The comparison is strict, so on a tie the earlier
                        // item is kept. For example, "mot" could pick "Motor" over "Mode".
                        double matchForCurrent = 0.0;
                        if (currentSourceItem != null)
                        {
                            matchForCurrent = WeightedStringMatch.Match(searchToken, currentSourceItem.SymbolName, false);
                        }
                        double matchForItem = WeightedStringMatch.Match(searchToken, item.SymbolName, false);
                        
                        if (matchForItem > matchForCurrent && matchForItem > 0.0)
                        {
                            currentSourceItem = item;
                        }
                    }
                }
            }

            if (currentSourceItem != null)
            {
                TreeViewItem currentContainer = null;
                if (currentParentItem != null)
                {
                    // The parent is expanded before its child container is requested. If that
                    // container has not been generated yet, ContainerFromItem gives null and the
                    // search stops at the parent.
                    currentParentItem.IsExpanded = true;
                    currentContainer = currentParentItem.ItemContainerGenerator.ContainerFromItem(currentSourceItem) as TreeViewItem;
                }
                else
                {
                    // At the top level, containers come from the __root element's generator rather
                    // than from a tree item.
                    currentContainer = this.__root.ItemContainerGenerator.ContainerFromItem(currentSourceItem) as TreeViewItem;
                }

                TreeViewItem bestMatchContainer = null;
                if (currentContainer != null)
                {
                    bestMatchContainer = FindTreeViewItem(path, currentSourceItem.SubItems, currentContainer);
                }

                // When a deeper segment finds nothing, the container at this level is returned so
                // the best partial match is still shown.
                if (bestMatchContainer != null)
                {
                    return bestMatchContainer;
                }
                else
                {
                    return currentContainer;
                }
            }
            //else nothing to do
            return null;
        }

        private void SetFullPath(string value, bool autoComplete, bool selectTreeItem)
        {
            // Null or empty input becomes an empty string, and anything else is trimmed before it
            // is stored and the tree is synced.
            _fullPath = !string.IsNullOrEmpty(value) ? value.Trim() : string.Empty;
            NotifyPropertyChanged("FullPath");
            UpdateSelectedItem(autoComplete, selectTreeItem);
        }

        /// <summary>
        /// A negative selectionStart skips selection, leaving only the caret move. focus controls
        /// whether the text box takes keyboard focus.
        /// </summary>
        private void SetTextInTextBox(string text, int caretPosition, int selectionStart, int selectionLength, bool focus)
        {
            this.__text.Text = text;
            this.__text.CaretIndex = caretPosition;
            if (selectionStart >= 0)
            {
                this.__text.Select(selectionStart, selectionLength);
            }
            if (focus)
            {
                this.__text.Focus();
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handles user typing. The guard flag makes writes done by this class, including
        /// auto-completion inside this call, return early. The finally block clears the flag even
        /// if syncing throws.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isInTextChanged)
            {//avoid recursions, just in case
                return;
            }
            try
            {
				_isInTextChanged = true;
	            bool isRemoved = false;
	            bool isAdded = false;
	            // Auto-complete is on unless the edit only removed text. Typing a character, or
	            // replacing a selection, turns it on; a backspace alone turns it off, so deleted
	            // text is not completed back at once.
	            foreach (TextChange change in e.Changes)
	            {//detect actual text change
		            if (change.RemovedLength > 0)
		            {
			            isRemoved = true;
		            }
		            if (change.AddedLength > 0)
		            {
			            isAdded = true;
		            }
	            }
	            //always sor selection after the full path is set from the text box
	            SetFullPath(__text.Text, !isRemoved ? true : isAdded, true/*select*/);
            }
            finally
            {
                _isInTextChanged = false;
            }
        }

        //Updates all relevant text controls according to the content of the current popup and current mode of navigation
        private void UpdateSelectedItem(bool autoComplete, bool selectTreeItem)
        {
            // Does nothing before the control is loaded, because tree containers cannot be looked
            // up until then.
            if (!this.IsLoaded)
            {
                return;
            }
            if (selectTreeItem)
            {
                //This  is to de-select all tree view items before selecting another item
                DeselectAll();
            }

            if (!string.IsNullOrEmpty(FullPath))
            {
                bool isFullPathChanged = false; 
                string[] elements = FullPath.Split(new char[] { '.' });
                for (int i = 0; i < elements.Length; i++)
                {
                    string trimmed = elements[i].Trim();
                    // Any segment with surrounding whitespace turns auto-completion off. For
                    // example "Motor. Sp" still selects a match but does not complete the text.
                    if (trimmed != elements[i])
                    {
                        isFullPathChanged = true;
                        elements[i] = trimmed;
                    }
                }
                if (isFullPathChanged)
                {
                    autoComplete = false;
                }
                if (selectTreeItem || autoComplete)
                {
                    TreeViewItem treeViewItem = FindTreeViewItem(elements.ToList<string>(), CurrentMode.Items, null);
                    if (treeViewItem != null)
                    {
                        // The match is scrolled into view even when it is not selected, as happens
                        // when only auto-completion was requested.
                        treeViewItem.BringIntoView();
                        
                        if (!treeViewItem.IsSelected)
                        {
                            if (selectTreeItem)
                            {
                                // The selection is made with _isChangingSelection raised so
                                // OnSelectedItem does not overwrite the text the user is typing.
                                bool isChangingSelectionOrigFlag = _isChangingSelection;
                                _isChangingSelection = true;
                                treeViewItem.IsSelected = true;
                                _isChangingSelection = isChangingSelectionOrigFlag;
                            }
                        }

                        //process AutoComplete only if treeview item has been selected
                        if (autoComplete)
                        {
                            var item = treeViewItem.DataContext as VariableTreeNode;
                            // The matched node's full path is the completion candidate for the
                            // typed text.
                            string autoCompleteValue = CurrentMode.FullPathFromItem(item, this);
                            //Final move of the caret in text box
                            if (this.__text.Text.Length < autoCompleteValue.Length &&
                                autoCompleteValue.StartsWith(this.__text.Text, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Completes only when the candidate is longer than the typed text
                                // and starts with it, ignoring case. Typing "Mo" with candidate
                                // "Motor" sets the text to "Motor", puts the caret at 2 and
                                // selects "tor", so the next keystroke replaces the suggested
                                // tail.
                                int caretPosition = this.__text.Text.Length;
                                SetFullPath(autoCompleteValue, false, false);
                                SetTextInTextBox(this.FullPath, caretPosition, caretPosition, this.FullPath.Length - caretPosition, true);
                            }
                        }
                    }
                }
            }
        }

        private void OnSelectedItem(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The details scroller returns to the top, and DetailedInfo is refreshed before the
            // guard check, so the details follow every selection, even one made by code.
            if (this.__scrollerText != null)
            {
                this.__scrollerText.ScrollToHome();
            }
            NotifyPropertyChanged("DetailedInfo");
            if (_isChangingSelection)
            {//Exit this method if this is a by-product processing
                return;
            }
            // Handles a selection made by the user. The text box is rewritten from the node's path
            // with the caret at the end, no selection and no change of focus. _isInTextChanged is
            // raised around the write so the text change does not start a search that would alter
            // the selection again.
            _isChangingSelection = true;
            var item = __treeItems.SelectedItem as VariableTreeNode;
            if (item != null)
            {
                SetFullPath(CurrentMode.FullPathFromItem(item, this), false, false);

                bool isInTextChangedOrigFlag = this._isInTextChanged;
                this._isInTextChanged = true;
                SetTextInTextBox(this.FullPath, this.FullPath.Length, -1, -1, false);
                this._isInTextChanged = isInTextChangedOrigFlag;
            }
            // The guard is cleared rather than restored, because this point is only reached when
            // it was false on entry.
            _isChangingSelection = false;
        }
        #endregion

        #region PropertyChanged event implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the control's own bindable properties, such as FullPath,
        /// CurrentMode and DetailedInfo.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
