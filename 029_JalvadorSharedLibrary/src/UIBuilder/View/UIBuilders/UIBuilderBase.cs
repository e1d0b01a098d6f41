/*
 * Builds WPF setup screens from a tree of builders, and turns the conditions declared on setup
 * items into bindings that show, hide, enable or disable the generated elements. Build, Validate
 * and GetBuilderParameters each walk the child builder list in order, passing the same panel, data
 * context and size monitor to every child. ApplyDependencies resolves an item's dependence
 * conditions, either inline or shared through the conditions container. UIBuilderConditionsHelper
 * then splits them into OR-joined groups of AND-joined conditions. Each group becomes a plain
 * Binding, a Binding on a MultiValueProxy, or a MultiBinding, whose converters map item values to
 * bools or Visibility and combine them. A further nested converter maps drop-down option ids to
 * and from the values of other items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    /// <summary>
    /// Generic base for builders of items of type T. It holds the child builders, plus static
    /// helpers that subclasses call to create labels, containers and condition bindings.
    /// </summary>
    public abstract class UIBuilderBase<T> : IUIBuilder<T> where T : class
    {

        /// <summary>
        /// Reads, writes and names the items; the static helpers below cannot see this field, so
        /// callers pass the manager to them explicitly.
        /// </summary>
        protected IUIBuilderItemManager<T> _itemManager;

        /// <summary>
        /// Child builders, run in list order; the field is readonly but the list contents are not,
        /// and Children exposes this same list rather than a copy.
        /// </summary>
        protected readonly List<IUIBuilder<T>> _builders = new List<IUIBuilder<T>>();
        internal IEnumerable<IUIBuilder<T>> Children => _builders;

        protected UIBuilderContext Context { get; }
        protected IConditionsContainer ConditionsContainer { get; }

        public UIBuilderBase(UIBuilderContext context, IConditionsContainer conditions, IUIBuilderItemManager<T> itemManager)
        {
            this.Context = context;
            this.ConditionsContainer = conditions;
            _itemManager = itemManager;
        }
        /// <summary>
        /// Composite build: each child adds its own elements to the shared panel, so the children's
        /// visual order follows their order in _builders.
        /// </summary>
        public virtual void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            foreach (var builder in _builders)
            {
                // Subclasses can override these hooks to add elements around each child, for
                // example separators, because they run just before and just after that child
                // builds into the same panel.
                OnBuilderExecuting(builder, panel);
                builder.Build(panel, dataContext, sizeMonitor);
                OnBuilderExecuted(builder, panel);
            }
        }
        /// <summary>
        /// Default hooks do nothing, so Build with no overrides is a plain sequential walk.
        /// </summary>
        protected virtual void OnBuilderExecuting(IUIBuilder<T> builder, IAddChild pane)
        {
        }
        protected virtual void OnBuilderExecuted(IUIBuilder<T> builder, IAddChild pane)
        {
        }

        public virtual void Validate(IUIBuilderDataContext<T> dataContext)
        {
            // Validation is delegated to every child; with no children nothing is checked.
            _builders.ForEach(item=> item.Validate(dataContext));
        }

        public virtual IEnumerable<UISetupParameter> GetBuilderParameters()
        {
            // Returns a new list on each call, concatenating the children's parameters in child
            // order; an empty builder list gives an empty list.
            var result = new List<UISetupParameter>();
            _builders.ForEach(item => result.AddRange(item.GetBuilderParameters()));
            return result;
        }

        /// <summary>
        /// Adds a Label wrapping a TextBlock with the item's display name, and returns the Label so
        /// the caller can attach dependencies or position it.
        /// </summary>
        protected static FrameworkElement AddItemNameTextBlock(IAddChild panel, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManger, UISetupParameter bsParameter)
        {
            var itemDisplayName = itemManger.GetItemDisplayName(bsParameter, dataContext);
            var tb = new TextBlock() { Text = itemDisplayName, Visibility = Visibility.Visible };
            var l = new Label() { Content = tb };
            panel.AddChild(l);
            return l;
        }

        /// <summary>
        /// An invisible border (transparent, zero thickness) used as a wrapper element; Tag keeps
        /// the given object so it can be found from the element later.
        /// </summary>
        protected static Border CreateBorderContainer(object pn)
        {
            return new Border()
            {
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Tag = pn
            };
        }

        /// <summary>
        /// Both columns carry SharedSizeGroup names, so within a WPF shared size scope the label
        /// and value columns of every such grid get matching widths and line up.
        /// </summary>
        protected static Grid CreateLabelValueGrid()
        {
            return new Grid()
            {
                Visibility = Visibility.Visible,
                ColumnDefinitions ={ new ColumnDefinition{ SharedSizeGroup = "SharedSizeGroup_Label"},
                    new ColumnDefinition{ SharedSizeGroup = "SharedSizeGroup_Name"}
                }
            };
        }



        /// <summary>
        /// Binds each of the item's dependencies onto the given labels and values, and returns only
        /// the extra N/A labels created for AccessibleValueNA dependencies; an item with no
        /// dependencies yields an empty list.
        /// </summary>
        protected static IEnumerable<FrameworkElement> ApplyDependencies(UIBuilderContext uiBuilderContext, UISetupItem bsItem, IConditionsContainer conditionsContainer, IEnumerable<FrameworkElement> labels, IEnumerable<FrameworkElement> values, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManager)
        {
            var result = new List<FrameworkElement>();
            if (bsItem.Dependencies?.Any() == true)
            {
                foreach (UISetupItemDependence d in bsItem.Dependencies)
                {
                    // The dependence itself carries inline conditions; a non-blank
                    // ConditionsGroupId replaces them with a shared group from the container.
                    ConditionsGroupBase dependenceConditions = d;
                    if (!string.IsNullOrWhiteSpace(d.ConditionsGroupId))
                    {
                        dependenceConditions = conditionsContainer.GetConditions(d.ConditionsGroupId);
                    }

                    if (d.TypeOfDependency == UISetupItemDependence.DependenceType.Visible)
                    {
                        // Visible and Accessible apply to labels and values together, with null
                        // collections skipped, so a dependence can target only labels or only
                        // values.
                        var containers = new List<FrameworkElement>();
                        if (labels != null)
                        {
                            containers.AddRange(labels);
                        }
                        if (values != null)
                        {
                            containers.AddRange(values);
                        }

                        AddVisibleDependence(dependenceConditions, containers, dataContext, itemManager);
                    }
                    else if (d.TypeOfDependency == UISetupItemDependence.DependenceType.Accessible)
                    {
                        var containers = new List<FrameworkElement>();
                        if (labels != null)
                        {
                            containers.AddRange(labels);
                        }
                        if (values != null)
                        {
                            containers.AddRange(values);
                        }

                        AddAccessibleDependence(dependenceConditions, containers, dataContext, itemManager);

                    }
                    else if (d.TypeOfDependency == UISetupItemDependence.DependenceType.AccessibleValueNA)
                    {
                        // AccessibleValueNA treats labels and values differently and creates new
                        // elements, which is why only this branch adds to the result.
                        result.AddRange(AddAccessibleValueNADependence(dependenceConditions, labels, values, dataContext, itemManager));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Labels follow the condition for IsEnabled. The value is shown when the condition holds,
        /// and otherwise replaced by an N/A label in the same place; for example, with a condition
        /// on the value list ["1"] and an item value of "2", the value collapses and N/A appears.
        /// </summary>
        protected static IEnumerable<FrameworkElement> AddAccessibleValueNADependence(ConditionsGroupBase d, IEnumerable<FrameworkElement> labels, IEnumerable<FrameworkElement> values, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManager)
        {
            var result = new List<FrameworkElement>();
            AddAccessibleDependence(d, labels, dataContext, itemManager);
            AddVisibleDependence(d, values, dataContext, itemManager);
            // Only the first value element decides where N/A goes; its parent must implement
            // IAddChild, or no N/A label is added.
            var valueItem = values.FirstOrDefault();
            if (valueItem != null && valueItem.Parent != null)
            {
                var p = valueItem.Parent as IAddChild;
                if (p != null)
                {
                    var naLabel = GetNALabel();
                    result.Add(naLabel);
                    p.AddChild(naLabel);
                    // Puts N/A in the same grid cell and with the same margin as the value it
                    // replaces, so the two alternate in one slot.
                    UpdatePosition(valueItem.Parent as FrameworkElement, valueItem, naLabel);
                    // invert is true, so AddVisibleDependence flips each condition's NOT flag,
                    // and the N/A label has the opposite visibility to the value.
                    AddVisibleDependence(d, new[] {naLabel}, dataContext, itemManager, true);
                    // N/A shares the labels' enabled state, so it greys out along with them.
                    AddAccessibleDependence(d, new[] {naLabel}, dataContext, itemManager);
                }
            }

            return result;
        }

        private static Label GetNALabel()
        {
            return new Label()
            {
                Content = Localizable.StrNA,
                Visibility = Visibility.Visible
            };
        }

        /// <summary>
        /// Row and column are copied only when the parent is a Grid; the margin is copied for any
        /// parent.
        /// </summary>
        private static void UpdatePosition(FrameworkElement parent, FrameworkElement sourceItem, FrameworkElement targetItem)
        {
            if (parent is Grid)
            {
                Grid.SetColumn(targetItem, Grid.GetColumn(sourceItem));
                Grid.SetRow(targetItem, Grid.GetRow(sourceItem));
            }
            targetItem.Margin = sourceItem.Margin;
        }

        /// <summary>
        /// One-way binding to the item's value through the condition converter, with
        /// notify-data-error validation off, so a condition display never reports errors; a null
        /// item yields no binding.
        /// </summary>
        private static Binding CreateBindingForCondition(T pn, IValueConverter converter, IUIBuilderItemManager<T> itemManager)
        {
            if (pn != null)
            {
                var b = itemManager.CreateValueBinding(pn, UpdateSourceTrigger.Default, false);
                b.Converter = converter;
                b.Mode = BindingMode.OneWay;
                b.ValidatesOnNotifyDataErrors = false;
                return b;
            }
            return null;
        }

        /// <summary>
        /// Groups the conditions once, then builds a separate binding (and, where one is used, a
        /// separate proxy) for each container; a container gets no binding when the result is null,
        /// so its property keeps its current value.
        /// </summary>
        private static void AddDependence(ConditionsGroupBase d, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManager, IEnumerable<FrameworkElement> containers, Func<UISetupCondition, IValueConverter> converterFactory, Func<UISetupCondition.LogicalOperator, IMultiValueConverter> multiConverterFactory, DependencyProperty dp, bool invert = false)
        {
            IList<IList<UISetupCondition>> conditionsGroups = UIBuilderConditionsHelper.GroupConditions(d.Conditions);

            foreach (var container in containers)
            {
                // Built inside the loop, so no binding object is shared between containers.
                var binding = CreateBindingsForConditionsGroups(conditionsGroups, dataContext, itemManager,
                    converterFactory, multiConverterFactory, invert);
                if (binding != null)
                {
                    BindingOperations.SetBinding(container, dp, binding);
                }
            }
        }

        /// <summary>
        /// Combines groups with OR. A single group is returned as its AND binding, built with the
        /// caller's converters and invert flag.
        /// </summary>
        protected static BindingBase CreateBindingsForConditionsGroups(IList<IList<UISetupCondition>> conditionsGroups,
            IUIBuilderDataContext<T> dataContext,
            IUIBuilderItemManager<T> itemManager, Func<UISetupCondition, IValueConverter> converterFactory,
            Func<UISetupCondition.LogicalOperator, IMultiValueConverter> multiConverterFactory, bool invert = false)
        {
            // With exactly one group there is no OR to evaluate, so no MultiBinding is created.
            if (conditionsGroups.Count == 1) //AND
            {
                var conditions = conditionsGroups.First();
                return CreateBindingsForConditions(conditions, dataContext, itemManager,
                    converterFactory, multiConverterFactory, invert);
                
            }

            // Two or more groups, or none, become a MultiBinding whose OR converter comes from the
            // caller, so it yields Visibility or bool. An empty group list gives one with no child
            // bindings.
            var multiBinding = new MultiBinding()
            {
                Converter = multiConverterFactory(UISetupCondition.LogicalOperator.Or), Mode = BindingMode.OneWay
            };
            foreach (var conditions in conditionsGroups)
            {
                // Inner group bindings always yield bools from the plain AND/OR converters,
                // whatever the outer target type, because the outer converter expects bool inputs;
                // for conditions A(None), B(And), C(Or) this evaluates OR(AND(A,B), C).
                var binding = CreateBindingsForConditions(conditions, dataContext, itemManager,
                    c => new ListParametersValuesConverter(c.Values, c.NOT),
                    GetAndOrMultiValueConverter);
                multiBinding.Bindings.Add(binding);
            }
            return multiBinding;
        }

        /// <summary>
        /// Builds the binding for one AND group. A single condition binds directly with the
        /// caller's converter, which may already include the invert flag.
        /// </summary>
        protected static BindingBase CreateBindingsForConditions(IList<UISetupCondition> conditions,
            IUIBuilderDataContext<T> dataContext,
            IUIBuilderItemManager<T> itemManager, Func<UISetupCondition, IValueConverter> converterFactory,
            Func<UISetupCondition.LogicalOperator, IMultiValueConverter> multiConverterFactory, bool invert = false)
        {
            if (conditions.Count == 1)
            {
                var c = conditions.First();
                return CreateBindingForCondition(dataContext.GetItem(c), converterFactory(c), itemManager);
            }

            // Two or more AND-joined conditions are combined in one MultiValueProxy. The proxy
            // turns each item value into a bool and passes the array to the caller's And
            // converter. With invert, each bool is negated and the caller's Or converter is used
            // instead.
            var groupPns = new List<T>();
            var groupConverters = new List<IValueConverter>();
            foreach (var c in conditions)
            {
                var pn = dataContext.GetItem(c);
                groupPns.Add(pn);
                // c.NOT != invert is an XOR, so invert flips each condition's NOT flag: NOT=false
                // with invert=true gives a negated test.
                groupConverters.Add(new ListParametersValuesConverter(c.Values, c.NOT != invert));
            }

            // Switching to Or under invert follows De Morgan: not (a and b) equals (not a) or (not
            // b), so negated inputs joined by Or give the inverse of the group.
            var proxy = new MultiValueProxy(groupPns, itemManager, groupConverters,
                multiConverterFactory(invert ? UISetupCondition.LogicalOperator.Or : UISetupCondition.LogicalOperator.And));
            return new Binding("Value")
            {
                Source = proxy, Mode = BindingMode.OneWay, ValidatesOnNotifyDataErrors = false
            };
        }

        /// <summary>
        /// Binds IsEnabled, so the containers are enabled only when the conditions hold.
        /// </summary>
        protected static void AddAccessibleDependence(ConditionsGroupBase d, IEnumerable<FrameworkElement> containers, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManager)
        {
            AddDependence(d, dataContext, itemManager, containers, c => new ListParametersValuesConverter(c.Values, c.NOT), GetAndOrMultiValueConverter, UIElement.IsEnabledProperty);
        }

        protected static IMultiValueConverter GetAndOrMultiValueConverter(UISetupCondition.LogicalOperator lOperator)
        {
            // Any operator other than And, including None, maps to the OR converter.
            return lOperator == UISetupCondition.LogicalOperator.And ? (IMultiValueConverter) BooleanMultiConverter.ANDConverter : BooleanMultiConverter.ORConverter;
        }

        /// <summary>
        /// Binds Visibility, so the containers collapse when the conditions fail, or when they hold
        /// if invert is true.
        /// </summary>
        protected static void AddVisibleDependence(ConditionsGroupBase d, IEnumerable<FrameworkElement> containers, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManager, bool? invert = null)
        {
            // By default visibleInList = !NOT, so the element is shown when the value is in the
            // list. If the caller passes invert = true, it flips every condition's NOT flag.
            AddDependence(d, dataContext, itemManager, containers, c => new ListParametersValueToVisibleConverter(c.Values, !(c.NOT != (invert ?? false))), GetVisibilityMultiValueConverter, UIElement.VisibilityProperty, invert ?? false);
        }

        private static IMultiValueConverter GetVisibilityMultiValueConverter(UISetupCondition.LogicalOperator lOperator)
        {
            // Same selection as GetAndOrMultiValueConverter, but the converters yield Visible or
            // Collapsed instead of bools.
            return lOperator == UISetupCondition.LogicalOperator.And ? (IMultiValueConverter)BooleanMultiConverter.MultiBoolean2VisibleCollapsedConverter : BooleanMultiConverter.MultiBooleanOR2VisibleCollapsedConverter;
        }


        /// <summary>
        /// Bindable source for an AND group of several items: Value recomputes the combined result
        /// from the items' current values, and it raises a change only when one of those values
        /// changes.
        /// </summary>
        private class MultiValueProxy : NotifyPropertyChangedBase, IDisposable
        {
            private IUIBuilderItemManager<T> _itemManager;
            private readonly List<T> _items = new List<T>();
            /// <summary>
            /// Converter i applies to item i; the constructor receives them as parallel sequences.
            /// </summary>
            private readonly List<IValueConverter> _converters = new List<IValueConverter>();
            private IMultiValueConverter _multiValueConverter;

            public MultiValueProxy(IEnumerable<T> items, IUIBuilderItemManager<T> itemManager,
                IEnumerable<IValueConverter> converters, IMultiValueConverter multiValueConverter)
            {
                _items.AddRange(items);
                _itemManager = itemManager;
                _converters.AddRange(converters);
                _multiValueConverter = multiValueConverter;
                foreach (var item in _items)
                {
                    if (item is INotifyPropertyChanged p)
                    {
                        // Removing before adding leaves at most one handler per item, even if the
                        // same item appears twice in the list.
                        p.PropertyChanged -= OnItemPropertyChanged;
                        p.PropertyChanged += OnItemPropertyChanged;
                    }
                }
            }

            /// <summary>
            /// Detaches from every item and drops the references; Value must not be read
            /// afterwards, because the manager and converter are cleared.
            /// </summary>
            public void Dispose()
            {
                if (_items.Count > 0)
                {
                    foreach (var item in _items)
                    {
                        if (item is INotifyPropertyChanged p)
                        {
                            p.PropertyChanged -= OnItemPropertyChanged;
                        }
                    }
                    _items.Clear();
                }
                _itemManager = null;
                _converters.Clear();
                _multiValueConverter = null;
            }

            private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Other property changes on an item are ignored; only a change to the item's value
                // path refreshes Value.
                if (_itemManager.GetItemValuePath(sender as T) == e.PropertyName)
                {
                    NotifyPropertyChanged(nameof(Value));
                }
            }

            /// <summary>
            /// Not cached: each read converts every item value with its own converter, then
            /// combines the nullable bools with the multi-value converter.
            /// </summary>
            public object Value
            {
                get
                {
                    var values = new object[_items.Count];
                    for (int i = 0; i < _items.Count; i++)
                    {
                        // The cast gives null for any converter result that is not a bool.
                        values[i] = _converters[i].Convert(_itemManager.GetItemValue(_items[i]), typeof(bool), null, null) as bool?;
                    }
                    return _multiValueConverter.Convert(values, null, null, null);
                }
            }
        }

        /// <summary>
        /// DependencyObject that evaluates a MultiBinding into ProxyProperty, so the combined
        /// result exists without a visual target element.
        /// </summary>
        internal class MultiBindingProxy : DependencyObject, IDisposable
        {
            private MultiBinding _multiBinding;

            public static readonly DependencyProperty ProxyPropertyProperty = DependencyProperty.Register(
                "ProxyProperty", typeof(object), typeof(MultiBindingProxy),
                new PropertyMetadata(default(object), PropertyChangedCallback));

            public object ProxyProperty
            {
                get => GetValue(ProxyPropertyProperty);
                set => SetValue(ProxyPropertyProperty, value);
            }

            static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                if (d is MultiBindingProxy m)
                {
                    m.NotifyPropertyChanged(nameof(MultiBindingProxy.ProxyProperty));
                }
            }

            private void NotifyPropertyChanged([CallerMemberName] string caller = "")
            {
            }
            internal MultiBindingProxy(MultiBinding multiBinding)
            {
                _multiBinding = multiBinding;
                // TargetUpdated notifications are turned on before the binding is attached.
                _multiBinding.NotifyOnTargetUpdated = true;
                BindingOperations.SetBinding(this, ProxyPropertyProperty, _multiBinding);
            }

            public void Dispose()
            {
                BindingOperations.ClearBinding(this, ProxyPropertyProperty);
                _multiBinding = null;
            }
        }

        /// <summary>
        /// Tests whether a value's string form is in a list: with values ["1","2"] and invert
        /// false, the int 2 gives "2" and true, while 3 gives false.
        /// </summary>
        internal class ListParametersValuesConverter : IValueConverter
        {
            private readonly List<string> _values;
            private readonly bool _invert;

            public ListParametersValuesConverter(IEnumerable<string> values, bool invert)
            {
                _values = values.ToList();
                _invert = invert;
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // A null value counts as not in the list, so it returns false, or true when
                // inverted.
                if (value == null)
                {
                    return _invert;
                }

                // Non-string values are compared by ToString(), using ordinal, case-sensitive
                // string equality.
                var sValue = value as string ?? value.ToString();
                var result = _values.Exists(v => v == sValue);
                if (_invert)
                {
                    result = !result;
                }

                return result;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // One-way only; returning Binding.DoNothing leaves the source unchanged.
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// Maps list membership to Visibility; when visibleInList is false the mapping is reversed.
        /// </summary>
        private class ListParametersValueToVisibleConverter : IValueConverter
        {
            private readonly List<string> _values;
            private readonly bool _visibleInList;

            public ListParametersValueToVisibleConverter(IEnumerable<string> values, bool visibleInList = true )
            {
                _values = values.ToList();
                _visibleInList = visibleInList;
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value != null)
                {
                    var sValue = value as string ?? value.ToString();
                    if (_values.Exists(v => v == sValue))
                    {
                        return _visibleInList ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
                // Null values and values not in the list both end here; Collapsed, not Hidden, so
                // the hidden element takes no layout space.
                return _visibleInList ? Visibility.Collapsed: Visibility.Visible;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// Maps between a drop-down's option id and the values of other items: each option may name
        /// an item (the dictionary value) and, through ValueMap, the value that item holds when the
        /// option is selected.
        /// </summary>
        internal class DropDownValueMapConverter<P> : IValueConverter, IDisposable
        {
            private IDictionary<UISetupParameterValue, P> _values;
            private IUIBuilderItemManager<P> _itemManager;

            public DropDownValueMapConverter(IDictionary<UISetupParameterValue, P> values, IUIBuilderItemManager<P> itemManager)
            {
                _values = values;
                _itemManager = itemManager;
            }

            /// <summary>
            /// The bound value is ignored. The selected id is worked out from the mapped items'
            /// current values, in the dictionary's enumeration order, so the first option whose
            /// item value matches its ValueMap wins, ignoring case.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                try
                {
                    foreach (var pair in _values)
                    {
                        if (pair.Key.ValueMap != null)
                        {
                            var pn = pair.Value;
                            var sourceValue = _itemManager.GetItemValue(pn);
                            // Items with a null or empty value never match a mapping.
                            if (!string.IsNullOrEmpty(sourceValue))
                            {
                                if (string.Compare(sourceValue, pair.Key.ValueMap.Value, true) == 0)
                                {
                                    return pair.Key.Id;
                                }
                            }
                        }
                    }

                    // Falls back to the first option without a ValueMap. A default KeyValuePair
                    // has a null Key, so with no such option the result is DoNothing, as it is for
                    // any exception thrown above.
                    var defVal = _values.FirstOrDefault(item => item.Key.ValueMap == null);
                    if (defVal.Key != null)
                    {
                        return defVal.Key.Id;
                    }
                }
                catch (Exception)
                {
                }
                return Binding.DoNothing;
            }

            /// <summary>
            /// Applies a selection. The chosen option's item gets its mapped value; every other
            /// mapped option whose item currently holds its mapped value is reset to that item's
            /// default, if the default is not blank. For example, choosing Y after X sets Y's item
            /// to its mapped value and returns X's item to its default.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var strValue = value as string;
                foreach (var pair in _values)
                {
                    // Ids match ignoring case; a non-string selection becomes null and matches
                    // only a null id. Entries are processed in enumeration order, so if two
                    // options share an item the later write wins.
                    if (string.Compare(pair.Key.Id, strValue, true) == 0)
                    {
                        if (pair.Key.ValueMap != null)
                        {
                            _itemManager.SetItemValue(pair.Value, pair.Key.ValueMap.Value);
                        }
                    }
                    else if (pair.Key.ValueMap != null && pair.Value != null)
                    {
                        var sValue = _itemManager.GetItemValue(pair.Value);
                        var sDefValue = _itemManager.GetItemDefaultValue(pair.Value);
                        if ( string.Compare(pair.Key.ValueMap.Value, sValue, true) == 0 &&
                             !string.IsNullOrWhiteSpace(sDefValue))
                        {
                            _itemManager.SetItemValue(pair.Value, sDefValue);
                        }
                    }
                }

                // When the binding's parameter is an item, that item's value, after the writes
                // above, is what goes back to the source.
                if (parameter is P)
                {
                    var pn = (P) parameter;
                    return _itemManager.GetItemValue(pn);
                }
                return Binding.DoNothing;
            }

            public void Dispose()
            {
                _values = null;
                _itemManager = null;
            }
        }
    }

    public static class UIBuilderConditionsHelper
    {
        /// <summary>
        /// Splits a flat condition list into OR-joined groups: None or Or starts a new group, And
        /// joins the last group. For A(None), B(And), C(Or), D(And) the result is [[A,B],[C,D]].
        /// </summary>
        public static IList<IList<UISetupCondition>> GroupConditions(IEnumerable<UISetupCondition> conditions)
        {
            var result = new List<IList<UISetupCondition>>();
            foreach (var condition in conditions)
            {
                // A condition whose operator is none of None, Or or And is skipped.
                if (condition.Operator == UISetupCondition.LogicalOperator.None || condition.Operator == UISetupCondition.LogicalOperator.Or)
                {
                    var list = new List<UISetupCondition>();
                    list.Add(condition);
                    result.Add(list);
                }
                else if (condition.Operator == UISetupCondition.LogicalOperator.And)
                {
                    // A leading And condition has no group to join, so it starts the first group.
                    if (!result.Any())
                    {
                        var list = new List<UISetupCondition>();
                        list.Add(condition);
                        result.Add(list);
                    }
                    else
                    {
                        result.Last().Add(condition);
                    }
                }
            }

            return result;
        }
    }
}
