using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The form of the "declare a variable" popup of the IEC editors: the name (or, for a range,
    /// the name the indexes are appended to, "Axis" with 3..5 declaring Axis3, Axis4 and Axis5),
    /// the type, the group the variable goes to and its initial value. CreateVariables declares
    /// them in the group. A variable declared here has no binding of its own; its binding is
    /// given afterwards in the variables editor, so the binding space checks always pass.
    /// </summary>
    public class DeclareVariable : UserControl, INotifyPropertyChanged, IDisposable
    {
        private static readonly EditableRangeBatchVariables s_range = new EditableRangeBatchVariables();

        private readonly TextBox _name = new TextBox { MinWidth = 160 };
        private readonly ComboBox _type = new ComboBox { IsEditable = true, MinWidth = 160 };
        private readonly ComboBox _group = new ComboBox { MinWidth = 160, DisplayMemberPath = "DisplayName" };
        private readonly TextBox _initialValue = new TextBox { MinWidth = 160 };
        private readonly CheckBox _isRange = new CheckBox();
        private readonly StackPanel _rangePanel = new StackPanel { Orientation = Orientation.Horizontal };

        internal TextBoxWithUpDownLinearInt __rangeFrom = new TextBoxWithUpDownLinearInt { MinWidth = 60 };
        internal TextBoxWithUpDownLinearInt __rangeTo = new TextBoxWithUpDownLinearInt { MinWidth = 60 };

        private IECContainer _project;
        private SortedDictionary<string, TypeDefinition> _allTypes;
        private int _stringLength;
        private bool _isVariablesRange;

        public DeclareVariable()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddRow(grid, SharedLibrary.Properties.Localizable.StrName, _name);
            AddRow(grid, Localizable.StrType, _type);
            AddRow(grid, SharedLibrary.Properties.Localizable.StrGroup, _group);
            AddRow(grid, Localizable.StrInitialValue, _initialValue);
            _rangePanel.Children.Add(__rangeFrom);
            _rangePanel.Children.Add(new TextBlock { Text = " .. ", VerticalAlignment = VerticalAlignment.Center });
            _rangePanel.Children.Add(__rangeTo);
            StackPanel range = new StackPanel { Orientation = Orientation.Horizontal };
            range.Children.Add(_isRange);
            range.Children.Add(_rangePanel);
            AddRow(grid, SharedLibrary.Properties.Localizable.StrRange, range);
            Content = grid;

            __rangeFrom.SetBinding(TextBoxWithUpDownLinearInt.ValueProperty, new Binding("RangeFrom") { Source = s_range, Mode = BindingMode.TwoWay, ValidatesOnNotifyDataErrors = true });
            __rangeTo.SetBinding(TextBoxWithUpDownLinearInt.ValueProperty, new Binding("RangeTo") { Source = s_range, Mode = BindingMode.TwoWay, ValidatesOnNotifyDataErrors = true });
            s_range.PropertyChanged += OnRangeChanged;

            _name.TextChanged += (s, e) => NotifyPropertyChanged("DisplayName");
            _initialValue.TextChanged += (s, e) => NotifyPropertyChanged("InitialValue");
            _type.SelectionChanged += (s, e) => NotifyPropertyChanged("VariableType");
            _group.SelectionChanged += (s, e) => NotifyPropertyChanged("Group");
            _isRange.Checked += (s, e) => IsVariablesRange = true;
            _isRange.Unchecked += (s, e) => IsVariablesRange = false;
        }

        private static void AddRow(Grid grid, string label, UIElement element)
        {
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TextBlock text = new TextBlock { Text = label, Margin = new Thickness(2, 2, 6, 2), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(text, row);
            grid.Children.Add(text);
            FrameworkElement framework = element as FrameworkElement;
            if (framework != null)
                framework.Margin = new Thickness(2);
            Grid.SetRow(element, row);
            Grid.SetColumn(element, 1);
            grid.Children.Add(element);
        }

        private void OnRangeChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Range");
        }

        /// <summary>
        /// Fills the form: the name proposed, the types and groups to choose from, the type and
        /// group selected; the range part is shown only with enableDefineRange.
        /// </summary>
        public void Initialize(string name, SortedDictionary<string, TypeDefinition> allTypes, IEnumerable<IECObjectGroup> groups, string selectedType,
                               int stringLength, IECObjectGroup selectedGroup, IECContainer project, bool enableDefineRange)
        {
            _project = project;
            _allTypes = allTypes ?? new SortedDictionary<string, TypeDefinition>();
            _stringLength = stringLength;
            _name.Text = name ?? string.Empty;
            _type.ItemsSource = _allTypes.Keys.Where(t => !t.StartsWith("?")).ToList();
            _type.Text = selectedType ?? string.Empty;
            List<IECObjectGroup> groupList = (groups ?? Enumerable.Empty<IECObjectGroup>()).ToList();
            _group.ItemsSource = groupList;
            _group.SelectedItem = selectedGroup != null && groupList.Contains(selectedGroup) ? selectedGroup : groupList.FirstOrDefault();
            ((FrameworkElement)_isRange.Parent).Visibility = enableDefineRange ? Visibility.Visible : Visibility.Collapsed;
            IsVariablesRange = false;
        }

        #region Values

        public static EditableRangeBatchVariables Range
        {
            get { return s_range; }
        }

        public bool IsVariablesRange
        {
            get { return _isVariablesRange; }
            set
            {
                if (_isVariablesRange != value)
                {
                    _isVariablesRange = value;
                    _isRange.IsChecked = value;
                    _rangePanel.IsEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public UIElement NameBox
        {
            get { return _name; }
        }

        public string DisplayName
        {
            get { return _name.Text.Trim(); }
        }

        public string VariableType
        {
            get { return (_type.SelectedItem as string ?? _type.Text ?? string.Empty).Trim(); }
        }

        public string InitialValue
        {
            get { return _initialValue.Text.Trim(); }
        }

        public IECObjectGroup Group
        {
            get { return _group.SelectedItem as IECObjectGroup; }
        }

        public bool IsVariableCreated { get; set; }

        /// <summary>
        /// Size of one variable in bytes (a STRING its length).
        /// </summary>
        public int Size
        {
            get
            {
                GlobalDataManager globalData = _project?.Project?.GlobalData;
                if (globalData != null)
                    return globalData.CalculateSizeInBytes(VariableType, _stringLength.ToString(), string.Empty) / 8;
                ISystemDataType type = SystemDataTypes.GetTypeByName(VariableType);
                return type == null ? 0 : Math.Max(1, type.SizeInBits / 8);
            }
        }

        /// <summary>
        /// An error text when the type is missing or not a type of the project; empty otherwise.
        /// </summary>
        internal string ValidateVaribaleType()
        {
            if (string.IsNullOrWhiteSpace(VariableType))
                return Localizable.StrVariableTypeExpected;
            if (_allTypes != null && _allTypes.Count > 0 && !_allTypes.Keys.Any(t => string.Equals(t, VariableType, StringComparison.OrdinalIgnoreCase)))
                return string.Format(Localizable.StrUnknownVariableType_0_, VariableType);
            return string.Empty;
        }

        #endregion

        #region Declaring

        /// <summary>
        /// Declares the variable (each of the range) in the group, from the index given on.
        /// </summary>
        public List<IECObjectVariable> CreateVariables(int insertAt)
        {
            List<IECObjectVariable> created = new List<IECObjectVariable>();
            IECObjectGroup group = Group;
            if (group == null)
                return created;
            int index = insertAt;
            IEnumerable<string> names = IsVariablesRange
                ? Enumerable.Range(Range.RangeFrom, Range.RangeTo - Range.RangeFrom + 1).Select(i => DisplayName + i)
                : new[] { DisplayName };
            foreach (string name in names)
            {
                IECObjectVariable variable = group.CreateVariable(VariableType, _stringLength, false, false, name, index, null, string.Empty, false, string.Empty, InitialValue);
                if (variable != null)
                {
                    created.Add(variable);
                    if (index >= 0)
                        index++;
                }
            }
            return created;
        }

        /// <summary>
        /// The form holds no binding: nothing to give back before the variables are declared.
        /// </summary>
        internal void DeallocateBinding()
        {
        }

        /// <summary>
        /// The form holds no binding: nothing to take again after the variables are declared.
        /// </summary>
        internal void AllocateBinding()
        {
        }

        /// <summary>
        /// A variable without binding takes no binding space: always room.
        /// </summary>
        public Tuple<bool, string> HasFreeBindingSpace(int newSize, int oldSize, string errorMessage, bool showMessage = true)
        {
            return Tuple.Create(true, string.Empty);
        }

        #endregion

        #region Focus

        private void Deferred(Action action)
        {
            Dispatcher.BeginInvoke(action, DispatcherPriority.Input);
        }

        public void DeferredNameBeginEdit()
        {
            Deferred(() => { _name.Focus(); _name.SelectAll(); });
        }

        public void DeferredSelectTypeBeginEdit()
        {
            Deferred(() => { _type.Focus(); _type.IsDropDownOpen = true; });
        }

        internal void DeferredSetFocusToInitialValueControl()
        {
            Deferred(() => _initialValue.Focus());
        }

        internal void DeferredSetFocusToRangeFromControl()
        {
            Deferred(() => __rangeFrom.Focus());
        }

        internal void DeferredSetFocusToRangeToControl()
        {
            Deferred(() => __rangeTo.Focus());
        }

        internal void DeferredSetFocusToBindingControl()
        {
            Deferred(() => _group.Focus());
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            s_range.PropertyChanged -= OnRangeChanged;
        }
    }
}
