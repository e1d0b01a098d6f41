using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The grid editor of IEC variables: a tree of groups (the global, task and retain variables
    /// of a project, its structures and unions, or one program's local variables) whose rows are
    /// the variables, each as "name : type := initial value (comment)". Its changes are undoable
    /// actions (EditVariableAction) kept on an undo and a redo stack; cut, copy and paste carry the
    /// variables' declarations through the clipboard.
    /// </summary>
    public class VariablesEditorContent : UserControl, INotifyPropertyChanged, IDisposable
    {
        public static readonly RoutedUICommand Cmd_Rename = new RoutedUICommand(Localizable.Cmd_Rename, "Cmd_Rename", typeof(VariablesEditorContent),
                                                                                 new InputGestureCollection { new KeyGesture(Key.F2) });

        private const string ClipboardFormat = "IEC61131_3.Variables";
        private const string s_keyColumns = "Columns";
        private const string s_keyShowBindings = "ShowBindings";
        private const string s_keyShowGridLines = "ShowGridLines";

        internal readonly TreeView __tree = new TreeView();

        private readonly Stack<EditVariableAction> _undo = new Stack<EditVariableAction>();
        private readonly Stack<EditVariableAction> _redo = new Stack<EditVariableAction>();
        private IECContainer _project;
        private IECObjectGroup _localGroup;
        private LocalVariablesEditor _owner;
        private bool _structuresOnly;
        private List<IECObjectVariable> _selectedVariables = new List<IECObjectVariable>();
        private List<IECObjectGroup> _selectedGroups = new List<IECObjectGroup>();
        private InstanceInfo _instanceData = InstanceInfo.EmptyInstanceData;
        private bool _showBindings = true;
        private bool _showGridLines = true;

        public VariablesEditorContent()
        {
            Content = __tree;
            __tree.SelectedItemChanged += OnTreeSelectionChanged;
            __tree.ItemTemplate = GroupTemplate();
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, (s, e) => Cut(), (s, e) => e.CanExecute = CanCut));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, (s, e) => Copy(), (s, e) => e.CanExecute = CanCopy));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => Paste(), (s, e) => e.CanExecute = CanPaste));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => Undo(), (s, e) => e.CanExecute = CanUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (s, e) => Redo(), (s, e) => e.CanExecute = CanRedo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, (s, e) => Delete(), (s, e) => e.CanExecute = CanDelete));
            CommandBindings.Add(new CommandBinding(Cmd_Rename, (s, e) => RenameSelected(), (s, e) => e.CanExecute = SelectedVariable != null && !IsReadOnly));
        }

        /// <summary>
        /// The editor of a project's structure and union types.
        /// </summary>
        public VariablesEditorContent(IECContainer project)
            : this()
        {
            _structuresOnly = true;
            Project = project;
        }

        #region Contents

        /// <summary>
        /// The tool window that shows the editor (its title follows the project).
        /// </summary>
        public ITool Tool { get; set; }

        /// <summary>
        /// The project whose groups are shown; setting it shows its global, task and retain
        /// variables (or its structures and unions).
        /// </summary>
        public IECContainer Project
        {
            get { return _project; }
            set
            {
                if (_project == value)
                    return;
                _project = value;
                _localGroup = null;
                _undo.Clear();
                _redo.Clear();
                Refresh();
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Shows one group (a program's local variables) for the local variables editor given.
        /// </summary>
        public void ShowVariablesFor(IECObjectGroup group, LocalVariablesEditor owner)
        {
            _owner = owner;
            _project = group?.Container;
            _localGroup = group;
            Refresh();
            NotifyPropertyChanged("Project");
        }

        public IECObjectGroup LocalGroup
        {
            get { return _localGroup; }
        }

        /// <summary>
        /// The groups shown.
        /// </summary>
        public IEnumerable<IECObjectGroup> Groups
        {
            get
            {
                if (_localGroup != null)
                    return new[] { _localGroup };
                if (_project == null || !_project.IsContentLoaded)
                    return Enumerable.Empty<IECObjectGroup>();
                if (_structuresOnly)
                    return _project.Groups.Where(g => g.IsStructureOrUnion).ToList();
                return new[] { _project.GlobalVariables, _project.TaskVariables, _project.RetainVariables }.Where(g => g != null).ToList();
            }
        }

        public bool IsReadOnly
        {
            get { return _project == null || !_project.IsEditable || _project.IsProtected; }
        }

        /// <summary>
        /// Builds the tree again from the groups.
        /// </summary>
        public void Refresh()
        {
            __tree.ItemsSource = Groups.ToList();
        }

        private DataTemplate GroupTemplate()
        {
            FrameworkElementFactory variable = new FrameworkElementFactory(typeof(TextBlock));
            variable.SetBinding(TextBlock.TextProperty, new Binding { Converter = new VariableTextConverter() });
            DataTemplate variableTemplate = new DataTemplate { VisualTree = variable };

            FrameworkElementFactory group = new FrameworkElementFactory(typeof(TextBlock));
            group.SetBinding(TextBlock.TextProperty, new Binding("DisplayName"));
            return new HierarchicalDataTemplate { ItemsSource = new Binding("Variables"), VisualTree = group, ItemTemplate = variableTemplate };
        }

        private class VariableTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                IECObjectVariable v = value as IECObjectVariable;
                if (v == null)
                    return string.Empty;
                StringBuilder text = new StringBuilder(v.DisplayName).Append(" : ").Append(v.VariableType);
                if (!string.IsNullOrEmpty(v.InitialValue))
                    text.Append(" := ").Append(v.InitialValue);
                if (!string.IsNullOrEmpty(v.Comment))
                    text.Append("  (* ").Append(v.Comment).Append(" *)");
                return text.ToString();
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region Options

        public InstanceInfo InstanceData
        {
            get { return _instanceData; }
            set { _instanceData = value ?? InstanceInfo.EmptyInstanceData; NotifyPropertyChanged(); }
        }

        public bool ShowBindings
        {
            get { return _showBindings; }
            set { if (_showBindings != value) { _showBindings = value; NotifyPropertyChanged(); } }
        }

        public bool ShowGridLines
        {
            get { return _showGridLines; }
            set { if (_showGridLines != value) { _showGridLines = value; NotifyPropertyChanged(); } }
        }

        public void StoreColumnProps(XElement content)
        {
            content?.Add(new XElement(s_keyColumns, new XAttribute(s_keyShowBindings, ShowBindings), new XAttribute(s_keyShowGridLines, ShowGridLines)));
        }

        public void RestoreColumnProps(XElement content)
        {
            XElement columns = content?.Element(s_keyColumns);
            if (columns == null)
                return;
            ShowBindings = (bool?)columns.Attribute(s_keyShowBindings) ?? ShowBindings;
            ShowGridLines = (bool?)columns.Attribute(s_keyShowGridLines) ?? ShowGridLines;
        }

        /// <summary>
        /// Shows the variables' runtime values again (the rows read them from the variables).
        /// </summary>
        public void UpdateRuntimeValues(bool forceNotifyRuntimeValueChanged)
        {
            if (forceNotifyRuntimeValueChanged)
                __tree.Items.Refresh();
        }

        #endregion

        #region Selection

        private void OnTreeSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            IECObjectVariable variable = e.NewValue as IECObjectVariable;
            IECObjectGroup group = e.NewValue as IECObjectGroup;
            _selectedVariables = variable != null ? new List<IECObjectVariable> { variable } : new List<IECObjectVariable>();
            _selectedGroups = group != null ? new List<IECObjectGroup> { group } : variable != null ? new List<IECObjectGroup> { variable.Group } : new List<IECObjectGroup>();
            NotifyPropertyChanged("SelectedVariables");
            NotifyPropertyChanged("SelectedGroups");
        }

        public IList<IECObjectVariable> SelectedVariables
        {
            get { return _selectedVariables; }
            set
            {
                _selectedVariables = value?.Where(v => v != null).ToList() ?? new List<IECObjectVariable>();
                _selectedGroups = _selectedVariables.Select(v => v.Group).Distinct().ToList();
                SelectInTree(_selectedVariables.FirstOrDefault());
                NotifyPropertyChanged();
            }
        }

        public IList<IECObjectGroup> SelectedGroups
        {
            get { return _selectedGroups; }
            set
            {
                _selectedGroups = value?.Where(g => g != null).ToList() ?? new List<IECObjectGroup>();
                _selectedVariables = new List<IECObjectVariable>();
                SelectInTree(_selectedGroups.FirstOrDefault());
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The first variable selected; setting it selects that variable alone (none for null).
        /// </summary>
        public IECObjectVariable SelectedVariable
        {
            get { return _selectedVariables.FirstOrDefault(); }
            set { SelectedVariables = value != null ? new List<IECObjectVariable> { value } : new List<IECObjectVariable>(); }
        }

        /// <summary>
        /// The first group selected, the local group when none is; setting it selects that group
        /// alone.
        /// </summary>
        public IECObjectGroup SelectedGroup
        {
            get { return _selectedGroups.FirstOrDefault() ?? _localGroup; }
            set { SelectedGroups = value != null ? new List<IECObjectGroup> { value } : new List<IECObjectGroup>(); }
        }

        /// <summary>
        /// Selects the local group (the variables of the program shown).
        /// </summary>
        public void SelectLocalGroup()
        {
            if (_localGroup != null)
                SelectedGroups = new List<IECObjectGroup> { _localGroup };
        }

        private void SelectInTree(object item)
        {
            if (item == null)
                return;
            object group = item is IECObjectVariable ? (object)(item as IECObjectVariable).Group : item;
            TreeViewItem groupItem = __tree.ItemContainerGenerator.ContainerFromItem(group) as TreeViewItem;
            if (groupItem == null)
                return;
            if (item == group)
            {
                groupItem.IsSelected = true;
                return;
            }
            groupItem.IsExpanded = true;
            groupItem.UpdateLayout();
            TreeViewItem variableItem = groupItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (variableItem != null)
            {
                variableItem.IsSelected = true;
                variableItem.BringIntoView();
            }
        }

        /// <summary>
        /// Gives the tree the focus once the layout is done.
        /// </summary>
        public void DefferedFocusTree()
        {
            Dispatcher.BeginInvoke(new Action(() => __tree.Focus()), DispatcherPriority.Input);
        }

        #endregion

        #region Editing

        /// <summary>
        /// Makes a change and keeps it for undo; a change that could not be made is dropped.
        /// </summary>
        public bool DoAction(EditVariableAction action)
        {
            if (action == null || !action.Do(this))
                return false;
            _undo.Push(action);
            _redo.Clear();
            Refresh();
            NotifyEditState();
            return true;
        }

        public bool CanUndo { get { return !IsReadOnly && _undo.Count > 0; } }

        public void Undo()
        {
            if (!CanUndo)
                return;
            EditVariableAction action = _undo.Pop();
            if (action.Undo(this))
                _redo.Push(action);
            Refresh();
            NotifyEditState();
        }

        public bool CanRedo { get { return !IsReadOnly && _redo.Count > 0; } }

        public void Redo()
        {
            if (!CanRedo)
                return;
            EditVariableAction action = _redo.Pop();
            if (action.Do(this))
                _undo.Push(action);
            Refresh();
            NotifyEditState();
        }

        public bool CanCopy { get { return _selectedVariables.Any(); } }

        /// <summary>
        /// Puts the selected variables' declarations on the clipboard.
        /// </summary>
        public void Copy()
        {
            if (!CanCopy)
                return;
            string text = string.Join(Environment.NewLine + "\u0001" + Environment.NewLine, _selectedVariables.Select(v => v.ToString()));
            DataObject data = new DataObject();
            data.SetData(ClipboardFormat, text);
            data.SetText(string.Join(Environment.NewLine, _selectedVariables.Select(v => v.DisplayName)));
            Clipboard.SetDataObject(data);
        }

        public bool CanCut { get { return CanCopy && CanDelete; } }

        public void Cut()
        {
            if (!CanCut)
                return;
            Copy();
            Delete();
        }

        public bool CanPaste
        {
            get { return !IsReadOnly && SelectedGroup != null && Clipboard.ContainsData(ClipboardFormat); }
        }

        /// <summary>
        /// Declares the variables on the clipboard in the selected group (after the selected
        /// variable), as one undoable insertion.
        /// </summary>
        public void Paste()
        {
            if (!CanPaste)
                return;
            string text = Clipboard.GetData(ClipboardFormat) as string;
            if (string.IsNullOrEmpty(text))
                return;
            IECObjectGroup group = SelectedGroup;
            List<EditVariablesAction_Insert.EditVariable> variables = new List<EditVariablesAction_Insert.EditVariable>();
            foreach (string serialized in text.Split(new[] { Environment.NewLine + "\u0001" + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                IECObjectVariable created = group.InsertFromSerialized(serialized, SelectedVariable != null ? group.GetIndexOf(SelectedVariable.ItemID) + 1 : -1);
                if (created != null)
                    variables.Add(new EditVariablesAction_Insert.EditVariable(created));
            }
            if (variables.Any())
                DoAction(new EditVariablesAction_Insert(variables, true));
        }

        public bool CanDelete { get { return !IsReadOnly && (_selectedVariables.Any() || _selectedGroups.Any(g => g.IsStructureOrUnion)); } }

        public void Delete()
        {
            if (!CanDelete)
                return;
            List<IECObjectGroup> types = _selectedVariables.Any() ? null : _selectedGroups.Where(g => g.IsStructureOrUnion).ToList();
            DoAction(new EditVariableAction_Delete(_selectedVariables.ToList(), types));
        }

        public bool CanInsert { get { return !IsReadOnly && SelectedGroup != null; } }

        /// <summary>
        /// Declares a new variable (BOOL, with a free name) in the selected group.
        /// </summary>
        public void Insert()
        {
            IECObjectGroup group = SelectedGroup;
            if (!CanInsert || group == null)
                return;
            string name = ServiceManager.GetService<IECNameGenerator>().GenerateNewVariableName("Var", group);
            IECObjectVariable created = group.CreateVariable("BOOL", 0, false, false, name, SelectedVariable != null ? group.GetIndexOf(SelectedVariable.ItemID) + 1 : -1, null);
            if (created != null)
                DoAction(new EditVariablesAction_Insert(new List<EditVariablesAction_Insert.EditVariable> { new EditVariablesAction_Insert.EditVariable(created) }, true));
        }

        public bool CanFindAllReferences { get { return SelectedVariable != null; } }

        public void FindAllReferences()
        {
            IECObjectVariable variable = SelectedVariable;
            if (variable == null || _project == null)
                return;
            SharedLibrary.SearchParams search = new SharedLibrary.SearchParams();
            search.MatchCase = true;
            search.MatchWholeWord = true;
            search.Scope = SharedLibrary.TextEditing.ProjectFindReplaceScopeEntry.EntireProject;
            search.ContentScope = SharedLibrary.TextEditing.FindReplaceContentScopeEntry.Code;
            search.SearchString = variable.DisplayName;
            search.TargetItemTypes = SharedLibrary.FindReplaceTextParams.DescriptorItems
                .Where(item => item.Descriptor.Tags.Contains("IEC_61131_3") || item.Descriptor.Tags.Contains("GLOBAL_DATA"))
                .Select(item => item.Descriptor).ToList();
            SharedLibrary.Commands.Cmd_FindAllInProject.Execute(search, MPSingletons.MainWindow?.Window);
        }

        private void RenameSelected()
        {
            SelectedVariable?.Rename(this);
            Refresh();
        }

        private void NotifyEditState()
        {
            NotifyPropertyChanged("CanUndo");
            NotifyPropertyChanged("CanRedo");
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            __tree.ItemsSource = null;
            _undo.Clear();
            _redo.Clear();
            _project = null;
            _localGroup = null;
            _owner = null;
        }
    }
}
