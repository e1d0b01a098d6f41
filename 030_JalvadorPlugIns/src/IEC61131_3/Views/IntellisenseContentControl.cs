using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The content of the symbol chooser popup: a search box, the options of what is listed, and
    /// the list of the symbols the editor may insert (its program's variables, the function blocks
    /// given, the IEC keywords and the enumerated constants), filtered by the search text. Choosing
    /// one inserts it in the editor and closes the popup. The options start from the stored
    /// settings; what the mode of the chooser does not offer is hidden and cannot be shown.
    /// </summary>
    public class IntellisenseContentControl : UserControl, INotifyPropertyChanged
    {
        private readonly List<VariableTreeNode> _blocks;
        private readonly IItemView _control;
        private readonly IntellisenseComponents _mode;
        private readonly IntellisenseEditorPopup _popup;
        private readonly ObservableCollection<VariableTreeNode> _items = new ObservableCollection<VariableTreeNode>();
        private readonly TextBox _editBox = new TextBox();
        private readonly ListBox _list = new ListBox();
        private bool _showLocalVarsOnly;
        private bool _hideFBInstances;
        private bool _hideConstants;
        private bool _hideKeywords;
        private bool _hideFunctions;
        private bool _showDetails;
        private bool _caseSensitiveSearch;

        public IntellisenseContentControl(List<VariableTreeNode> blocks, string selectedSymbol, IItemView control, IntellisenseComponents mode,
                                          string preferredSymbolType, IntellisenseEditorPopup popup, string title)
        {
            _blocks = blocks ?? new List<VariableTreeNode>();
            _control = control;
            _mode = mode;
            _popup = popup;
            PreferredSymbolType = preferredSymbolType ?? string.Empty;
            Title = title;

            _caseSensitiveSearch = Settings.Default.CaseSensitiveSearch;
            _showLocalVarsOnly = Settings.Default.ShowLocalVarsOnly;
            _hideFBInstances = Settings.Default.HideFBInstances;
            _showDetails = Settings.Default.ShowDetails;
            _hideConstants = HideConstantsForced || Settings.Default.HideConstants;
            _hideKeywords = HideKeywordsForced || Settings.Default.HideKeywords;
            _hideFunctions = HideFunctionsForced || Settings.Default.HideFunctions;

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_editBox, Dock.Top);
            panel.Children.Add(_editBox);
            WrapPanel options = new WrapPanel();
            options.Children.Add(Option(Localizable.StrShowGlobalAndRetain, "ShowLocalVarsOnly", true));
            options.Children.Add(Option("Aa", "CaseSensitiveSearch", false));
            DockPanel.SetDock(options, Dock.Top);
            panel.Children.Add(options);
            _list.ItemsSource = _items;
            _list.DisplayMemberPath = "SymbolName";
            _list.MouseDoubleClick += (s, e) => _popup?.ApplyAndClose(_list.SelectedItem as VariableTreeNode);
            panel.Children.Add(_list);
            Content = panel;

            _editBox.Text = selectedSymbol ?? string.Empty;
            _editBox.TextChanged += (s, e) => Refresh();
            _editBox.PreviewKeyDown += OnEditBoxKeyDown;
            Refresh();
        }

        private CheckBox Option(string text, string property, bool inverted)
        {
            CheckBox box = new CheckBox { Content = text, Margin = new Thickness(2) };
            Binding binding = new Binding(property) { Source = this, Mode = BindingMode.TwoWay };
            if (inverted)
                binding.Converter = new InvertConverter();
            box.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding);
            return box;
        }

        private class InvertConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { return !(bool)value; }
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { return !(bool)value; }
        }

        public string Title { get; private set; }

        public string PreferredSymbolType { get; private set; }

        public TextBox EditBox
        {
            get { return _editBox; }
        }

        public IEnumerable<VariableTreeNode> Items
        {
            get { return _items; }
        }

        #region Options

        public bool ShowLocalVarsOnly
        {
            get { return _showLocalVarsOnly; }
            set { Set(ref _showLocalVarsOnly, value, "ShowLocalVarsOnly"); }
        }

        public bool HideFBInstances
        {
            get { return _hideFBInstances; }
            set { Set(ref _hideFBInstances, value, "HideFBInstances"); }
        }

        public bool HideConstants
        {
            get { return _hideConstants; }
            set { if (!HideConstantsForced) Set(ref _hideConstants, value, "HideConstants"); }
        }

        public bool HideKeywords
        {
            get { return _hideKeywords; }
            set { if (!HideKeywordsForced) Set(ref _hideKeywords, value, "HideKeywords"); }
        }

        public bool HideFunctions
        {
            get { return _hideFunctions; }
            set { if (!HideFunctionsForced) Set(ref _hideFunctions, value, "HideFunctions"); }
        }

        public bool HideConstantsForced
        {
            get { return (_mode & IntellisenseComponents.Constants) != IntellisenseComponents.Constants; }
        }

        public bool HideKeywordsForced
        {
            get { return (_mode & IntellisenseComponents.Keywords) != IntellisenseComponents.Keywords; }
        }

        public bool HideFunctionsForced
        {
            get { return (_mode & (IntellisenseComponents.Functions | IntellisenseComponents.FunctionBlocks)) == 0; }
        }

        public bool ShowDetails
        {
            get { return _showDetails; }
            set { Set(ref _showDetails, value, "ShowDetails"); }
        }

        public bool CaseSensitiveSearch
        {
            get { return _caseSensitiveSearch; }
            set { Set(ref _caseSensitiveSearch, value, "CaseSensitiveSearch"); }
        }

        private void Set(ref bool field, bool value, string name)
        {
            if (field == value)
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            Refresh();
        }

        #endregion

        #region List

        /// <summary>
        /// Builds the list again for the search text and the options.
        /// </summary>
        public void Refresh()
        {
            string filter = _editBox.Text ?? string.Empty;
            StringComparison comparison = CaseSensitiveSearch ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            _items.Clear();
            foreach (VariableTreeNode node in Candidates().Where(n => n.SymbolName != null && n.SymbolName.IndexOf(filter, comparison) >= 0)
                                                          .OrderBy(n => n.SymbolName, StringComparer.OrdinalIgnoreCase))
                _items.Add(node);
            _list.SelectedItem = _items.FirstOrDefault(n => string.Equals(n.SymbolName, filter, comparison)) ?? _items.FirstOrDefault();
        }

        private IEnumerable<VariableTreeNode> Candidates()
        {
            IECObject model = _control?.Model;
            IECContainer container = model?.Container;
            bool variables = (_mode & IntellisenseComponents.Variables) == IntellisenseComponents.Variables;
            if (variables && container != null)
            {
                IECObjectPOU program = model as IECObjectPOU;
                IEnumerable<IECObjectVariable> visible = container.AllVisibleFrom(program);
                if (ShowLocalVarsOnly && program?.Group != null)
                    visible = visible.Where(v => v.Group == program.Group);
                foreach (IECObjectVariable variable in visible)
                {
                    if (HideFBInstances && container.IsComplexType(variable.VariableType) && !container.IsUDFBorStruct(variable.VariableType))
                        continue;
                    if (!string.IsNullOrEmpty(PreferredSymbolType) && !string.Equals(variable.VariableType, PreferredSymbolType, StringComparison.OrdinalIgnoreCase))
                        continue;
                    yield return new VariableTreeNode(variable, true, true);
                }
            }
            if (!HideFunctions)
            {
                foreach (VariableTreeNode block in _blocks)
                    yield return block;
            }
            if (!HideKeywords)
            {
                foreach (string keyword in CompilerNode.IECKeywords)
                    yield return Leaf(keyword);
            }
            if (!HideConstants && container != null)
            {
                foreach (VariableTreeNode constants in container.GetEnumeratedConstants(true))
                {
                    foreach (VariableTreeNode constant in constants.SubItems)
                        yield return constant;
                }
            }
        }

        private static VariableTreeNode Leaf(string name)
        {
            VariableTreeNode node = new VariableTreeNode();
            node.SymbolName = node.DisplayText = name;
            return node;
        }

        private void OnEditBoxKeyDown(object sender, KeyEventArgs e)
        {
            int index = _list.SelectedIndex;
            if (e.Key == Key.Down && index + 1 < _items.Count)
                _list.SelectedIndex = index + 1;
            else if (e.Key == Key.Up && index > 0)
                _list.SelectedIndex = index - 1;
            else
                return;
            _list.ScrollIntoView(_list.SelectedItem);
            e.Handled = true;
        }

        /// <summary>
        /// Inserts the node chosen (the selected one when null; the search text when nothing is
        /// selected) in the editor and closes the popup; false when nothing was inserted, and then
        /// closing may be tried again.
        /// </summary>
        public bool SelectAndClose(VariableTreeNode node, ref bool isClosing)
        {
            node = node ?? _list.SelectedItem as VariableTreeNode;
            string symbol = node != null ? VariableTreeNode.PathToElement(node, true) : _editBox.Text;
            if (string.IsNullOrWhiteSpace(symbol) || _control == null)
            {
                isClosing = false;
                return false;
            }
            _control.InsertSymbol(symbol);
            _popup?.ForceClose(false);
            return true;
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
