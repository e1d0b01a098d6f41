/*
 * Turns a module's basic-setup description into WPF controls through a tree of builders. Each
 * builder keeps its children in _builders and forwards Build, Validate and GetBuilderParameters to
 * them in list order. Items can carry dependencies whose conditions test module parameters'
 * display values. ValidateDependence first checks that those parameters exist, and
 * ApplyDependences then attaches one-way bindings that drive IsEnabled or Visibility of the
 * generated labels and values. UIBuilderConditionsHelper splits conditions into runs joined by
 * And, which map onto nested MultiBindings, while DropDownValueMapConverter links a drop-down's
 * selected entry to mapped parameter display values in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    /// <summary>
    /// Base for the builder tree; the child list and the two hooks around each child's build are
    /// what derived builders work with.
    /// </summary>
    internal abstract class UIBuilderBase : IUIBuilder
    {
        #region IUIBuilder Members

        /// <summary>
        /// Children build into the same panel in list order, so the order of _builders is the order
        /// their controls are added, and each child's build is bracketed by the two hooks.
        /// </summary>
        public virtual void Build(System.Windows.Markup.IAddChild panel, Module module)
        {
            foreach (var builder in _builders)
            {
                OnBuilderExecuting(builder, panel);
                builder.Build(panel, module);
                OnBuilderExecuted(builder, panel);
            }
        }

        /// <summary>
        /// Empty here; an override runs before each child adds its controls, and OnBuilderExecuted
        /// runs after it.
        /// </summary>
        protected virtual void OnBuilderExecuting(IUIBuilder builder, System.Windows.Markup.IAddChild pane)
        {
        }

        protected virtual void OnBuilderExecuted(IUIBuilder builder, System.Windows.Markup.IAddChild pane)
        {
        }

        /// <summary>
        /// Children are validated in order, and the first child that throws stops validation of the
        /// rest.
        /// </summary>
        public virtual void Validate(Module module)
        {
            _builders.ForEach(item => item.Validate(module));
        }

        /// <summary>
        /// Concatenates the children's parameters in child order; duplicates across children are
        /// kept as they are.
        /// </summary>
        public virtual IEnumerable<BasicSetupParameter> GetBuilderParameters()
        {
            var result = new List<BasicSetupParameter>();
            _builders.ForEach(item => result.AddRange(item.GetBuilderParameters()));
            return result;
        }
        #endregion

        #region Members

        /// <summary>
        /// Returns the live _builders list typed as IEnumerable, so builders added later still show
        /// through it.
        /// </summary>
        internal IEnumerable<IUIBuilder> Children
        {
            get
            {
                return _builders;
            }
        }

        /// <summary>
        /// Invisible wrapper with zero thickness and a transparent brush that keeps the given
        /// object in Tag.
        /// </summary>
        protected static Border CreateBorderContainer(object pn)
        {
            return new Border()
                {
                    BorderThickness = new Thickness(0),
                    BorderBrush = Brushes.Transparent,
                    Tag = pn
                };
        }
        
        /// <summary>
        /// Column widths are shared, through the SharedSizeGroup names, with every other grid using
        /// the same names under an ancestor that sets Grid.IsSharedSizeScope, so labels and values
        /// line up across separate grids.
        /// </summary>
        protected static Grid CreateLabelValueGrid()
        {
            return new Grid
            {
                Visibility = Visibility.Visible,
                ColumnDefinitions =
                                {
                                    new ColumnDefinition { SharedSizeGroup = "SharedSizeGroup_Label" },
                                    new ColumnDefinition { SharedSizeGroup = "SharedSizeGroup_Name" }
                                }
            };
        }

        #endregion  

        #region Constructors

        /// <summary>
        /// Stores the shared context; _builders starts empty and nothing here adds to it.
        /// </summary>
        public UIBuilderBase(UIBuilderContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Child builders, visited in insertion order by Build, Validate and GetBuilderParameters.
        /// </summary>
        protected readonly List<IUIBuilder> _builders = new List<IUIBuilder>();
        protected UIBuilderContext Context { get; private set; }

        #endregion
                
        #region Conditions & Dependencies

        /// <summary>
        /// A null or empty Dependencies collection passes with no check.
        /// </summary>
        protected void ValidateDependences(BasicSetupItem bsItem, Module module)
        {
            if (bsItem.Dependencies != null && bsItem.Dependencies.Any())
            {
                foreach (var dependency in bsItem.Dependencies)
                {
                    ValidateDependence(dependency, module);
                }
            }
        }

        /// <summary>
        /// Every condition of every group is visited, so grouping does not change what is checked:
        /// each must be a parameterValue test naming a parameter found in the module. The first
        /// failure throws UIBuilderValiadateionException, which carries the condition when the
        /// parameter is missing.
        /// </summary>
        protected void ValidateDependence(BasicSetupItemDependence d, Module module)
        {
            var conditionGroups = UIBuilderConditionsHelper.GroupConditions(d.Conditions);

            foreach (var conditionGroup in conditionGroups)
            {
                foreach (var condition in conditionGroup)
                {
                    if (condition.TypeOfCondition == BasicSetupCondition.ConditionType.parameterValue)
                    {
                        if (UIBuilderParametersHelper.GetParameter(condition.ObjectId, condition.ObjectIndex, module) == null)
                            throw new UIBuilderValiadateionException(condition, string.Format(Localizable.StrMissingParameterForCondition_0_1_, condition.ObjectId, condition.ObjectIndex));
                    }
                    else
                        throw new UIBuilderValiadateionException(string.Format(Localizable.StrNotSupportedTypeOfCondition_0_, condition.TypeOfCondition.ToString()));
                }
            }
        }

        /// <summary>
        /// Visible binds Visibility and Accessible binds IsEnabled on all labels and values
        /// together, while AccessibleValueNA may create N/A labels; only those new labels are
        /// returned, and other dependency types are ignored. An empty list comes back when no N/A
        /// label was made.
        /// </summary>
        protected static IEnumerable<FrameworkElement> ApplyDependences(BasicSetupItem bsItem, IEnumerable<FrameworkElement> labels, IEnumerable<FrameworkElement> values, Module module)
        {
            var result = new List<FrameworkElement>();
            if (bsItem.Dependencies != null && bsItem.Dependencies.Any())
            {
                foreach (var dependency in bsItem.Dependencies)
                {
                    if (dependency.TypeOfDependency == BasicSetupItemDependence.DependenceType.Visible)
                    {
                        // Labels and values are merged so one dependency governs both, and either
                        // collection may be null.
                        var containers = new List<FrameworkElement>();
                        if (labels != null)
                        {
                            containers.AddRange(labels);
                        }
                        if (values != null)
                        {
                            containers.AddRange(values);
                        }
                        AddVisibleDepenedence(dependency, containers, module: module);
                    }
                    else if (dependency.TypeOfDependency == BasicSetupItemDependence.DependenceType.Accessible)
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
                        AddAccessibleDepenedence(dependency, containers, module);
                    }
                    else if (dependency.TypeOfDependency == BasicSetupItemDependence.DependenceType.AccessibleValueNA)
                    {
                        result.AddRange(AddAccessibleValueNADepenedence(dependency, labels, values, module));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Labels are disabled and values hidden while the conditions are not met. An N/A label is
        /// then placed in the first value's parent at the same grid cell and margin. It gets
        /// inverted visibility, so it shows when the values collapse, and the same enabled binding
        /// as the labels.
        /// </summary>
        protected static IEnumerable<FrameworkElement> AddAccessibleValueNADepenedence(BasicSetupItemDependence d, IEnumerable<FrameworkElement> labels, IEnumerable<FrameworkElement> values, Module module)
        {
            var result = new List<FrameworkElement>();

            AddAccessibleDepenedence(d, labels, module);
            AddVisibleDepenedence(d, values, module);

            // Only the first value locates the parent and the position. If it is not yet in a
            // tree, or its parent cannot take children, no N/A label is made and the result stays
            // empty.
            FrameworkElement fe = values.FirstOrDefault();
            if (fe != null && fe.Parent != null)
            {
                var container = fe.Parent as System.Windows.Markup.IAddChild;
                if (container != null)
                {
                    var parentLabel = GetNALabel();
                    result.Add(parentLabel);
                    container.AddChild(parentLabel);

                    // Copying column, row and margin puts the N/A label over the value it stands
                    // in for.
                    UpdatePosition(container as FrameworkElement, fe, parentLabel);

                    // invert flips both the single-condition converter and the multi-group
                    // converter, so this label is visible when the values are collapsed.
                    AddVisibleDepenedence(d, new[] { parentLabel }, module, true);
                    AddAccessibleDepenedence(d, new[] { parentLabel }, module);
                }
            }
            return result;
        }

        private static Label GetNALabel()
        {
            return new Label()
            {
                Content = Jalvador.SharedLibrary.Properties.Localizable.StrNA,
                Visibility = Visibility.Visible
            };
        }

        /// <summary>
        /// Row and column are copied only for a Grid parent, since other panels ignore those
        /// attached properties; the margin is copied for any parent.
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
        /// One-way binding to the parameter value's DisplayValue through the given converter. A
        /// missing parameter gives null, which AddDependence skips when the dependency has a single
        /// condition.
        /// </summary>
        private static Binding CreateBindingForCondition(Parameter pn, IValueConverter converter)
        {
            if (pn != null)
            {
                return new Binding("DisplayValue")
                {
                    Source = pn.Value,
                    Converter = converter,
                    Mode = BindingMode.OneWay
                };
            }
            return null;
        }

        /// <summary>
        /// Groups the conditions once, then builds a fresh binding with its own converter instances
        /// for every container. It sets that binding on the given property, replacing any earlier
        /// binding there.
        /// </summary>
        private static void AddDependence(BasicSetupItemDependence d, Module module, IEnumerable<FrameworkElement> containers, Func<BasicSetupCondition, IValueConverter> converterFactory, IMultiValueConverter multiConverter, DependencyProperty dp)
        {
            var conditionsGroups = UIBuilderConditionsHelper.GroupConditions(d.Conditions);

            foreach (var container in containers)
            {
                var binding = CreateBindingsForConditionsGroups(conditionsGroups, module, converterFactory, multiConverter);

                if (binding != null)
                {
                    BindingOperations.SetBinding(container, dp, binding);
                }
            }
        }

        /// <summary>
        /// A single group uses the caller's converter directly. Several groups become a
        /// MultiBinding combined by multiConverter, and there each group yields a Boolean through
        /// ListParametersValuesConverter whatever converterFactory is. Example: A (Undefined), B
        /// (And) and C (Or) give groups [A,B] and [C], so the result is multiConverter over
        /// [AND(A,B), C].
        /// </summary>
        protected static BindingBase CreateBindingsForConditionsGroups(IList<IList<BasicSetupCondition>> conditionsGroups, Module module, Func<BasicSetupCondition, IValueConverter> converterFactory, IMultiValueConverter multiConverter)
        {
            if (conditionsGroups.Count == 1)
            {
                return CreateBindingsForConditions(conditionsGroups.First(), module, converterFactory);
            }
            else
            {
                var mb = new MultiBinding
                {
                    Converter = multiConverter,
                    Mode = BindingMode.OneWay
                };

                foreach (var conditionGroup in conditionsGroups)
                {
                    var binding = CreateBindingsForConditions(conditionGroup, module, c => new ListParametersValuesConverter(c.Values));
                    mb.Bindings.Add(binding);
                }

                return mb;
            }
        }

        /// <summary>
        /// A single condition uses converterFactory. Several conditions are joined by ANDConverter
        /// over Boolean bindings, and converterFactory is then not used.
        /// </summary>
        protected static BindingBase CreateBindingsForConditions(IList<BasicSetupCondition> conditions, Module module, Func<BasicSetupCondition, IValueConverter> converterFactory)
        {
            if (conditions.Count == 1)
            {
                var condition = conditions.First();
                var parameter = UIBuilderParametersHelper.GetParameter(condition.ObjectId, condition.ObjectIndex, module);
                return CreateBindingForCondition(parameter, converterFactory(condition));
            }
            else
            {
                var mb = new MultiBinding
                {
                    Converter = BooleanMultiConverter.ANDConverter,
                    Mode = BindingMode.OneWay
                };

                foreach (var condition in conditions)
                {
                    var parameter = UIBuilderParametersHelper.GetParameter(condition.ObjectId, condition.ObjectIndex, module);
                    mb.Bindings.Add(CreateBindingForCondition(parameter, new ListParametersValuesConverter(condition.Values)));
                }
                return mb;
            }
        }

        /// <summary>
        /// IsEnabled becomes true when the parameter's display value is in the condition's list,
        /// and groups are combined by ORConverter.
        /// </summary>
        protected static void AddAccessibleDepenedence(BasicSetupItemDependence d, IEnumerable<FrameworkElement> containers, Module module)
        {
            AddDependence(d, module, containers, c => new ListParametersValuesConverter(c.Values), BooleanMultiConverter.ORConverter, UIElement.IsEnabledProperty);
        }

        /// <summary>
        /// With invert, the single-condition converter reports Collapsed for listed values and
        /// MultiBooleanOR2CollapsedVisibleConverter replaces the default multi-group converter.
        /// </summary>
        protected static void AddVisibleDepenedence(BasicSetupItemDependence d, IEnumerable<FrameworkElement> containers, Module module, bool invert = false)
        {
            AddDependence(d, module, containers, c => new ListParametersValueToVisibleConverter(c.Values, !invert), invert ? BooleanMultiConverter.MultiBooleanOR2CollapsedVisibleConverter : BooleanMultiConverter.MultiBooleanOR2VisibleCollapsedConverter, UIElement.VisibilityProperty);
        }

        /// <summary>
        /// Returns true only for a non-blank string found in the list; Contains uses default string
        /// equality, so the match is case-sensitive.
        /// </summary>
        internal class ListParametersValuesConverter : IValueConverter
        {
            private readonly IEnumerable<string> _values;

            public ListParametersValuesConverter(IEnumerable<string> values)
            {
                _values = values;
            }

            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                string displayValue = value as string;
                // Example: with the list ["1","3"], the value "3" gives true, while "" or a
                // non-string value gives false.
                return displayValue != null && !string.IsNullOrWhiteSpace(displayValue) && _values.Contains(displayValue);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return Binding.DoNothing;
            }

            #endregion
        }

        /// <summary>
        /// Same list test, but it yields Visibility. With visibleInList true, a listed value shows
        /// and any other value collapses, blank or non-string ones included; false reverses both.
        /// </summary>
        private class ListParametersValueToVisibleConverter : IValueConverter
        {
            private readonly IEnumerable<string> _values;
            private bool _visibleInList;

            public ListParametersValueToVisibleConverter(IEnumerable<string> values, bool visibleInList = true)
            {
                _values = values;
                _visibleInList = visibleInList;
            }

            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                string displayValue = value as string;
                if (displayValue != null && !string.IsNullOrWhiteSpace(displayValue) && _values.Contains(displayValue))
                {
                    return _visibleInList ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    return _visibleInList ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return Binding.DoNothing;
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Converter for a drop-down whose entries each pair a setup value with a module parameter.
        /// An entry with a ValueMap is chosen when its parameter shows the mapped text, and
        /// selecting it writes that text back.
        /// </summary>
        internal class DropDownValueMapConverter : IValueConverter, IDisposable
        {
            private IDictionary<BasicSetupParameterValue, Parameter> _values;

            public DropDownValueMapConverter(IDictionary<BasicSetupParameterValue, Parameter> values)
            {
                _values = values;
            }

            #region IValueConverter Members

            /// <summary>
            /// Ignores the bound value and scans the entries in enumeration order: the first whose
            /// ValueMap text matches its parameter's DisplayValue, ignoring case, returns its Id.
            /// Otherwise the entry without a ValueMap serves as the default. With no match and no
            /// default, or on any exception, Binding.DoNothing leaves the target unchanged.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                try
                {
                    foreach (var pair in _values)
                    {
                        if (pair.Key.ValueMap != null)
                        {
                            var currentParameter = pair.Value;
                            if (!string.IsNullOrEmpty(currentParameter.Value.DisplayValue) && string.Compare(currentParameter.Value.DisplayValue, pair.Key.ValueMap.Value, true) == 0)
                            {
                                return pair.Key.Id;
                            }
                        }
                    }
                    // KeyValuePair is a struct, so a missing default shows up as a null Key rather
                    // than a null pair.
                    var defaultPair = _values.FirstOrDefault(item => item.Key.ValueMap == null);
                    if (defaultPair.Key != null)
                    {
                        return defaultPair.Key.Id;
                    }
                }
                catch (Exception)
                {
                    return Binding.DoNothing;
                }
                return Binding.DoNothing;
            }

            /// <summary>
            /// The entry whose Id matches the selection, ignoring case, writes its mapped text into
            /// its parameter. Any other entry whose parameter still shows that entry's own mapped
            /// text is reset to its non-blank default display value. The result is the DisplayValue
            /// of a Parameter passed as ConverterParameter, or DoNothing without one.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var newValue = value as string;
                foreach (var pair in _values)
                {
                    if (string.Compare(pair.Key.Id, newValue, true) == 0)
                    {
                        if (pair.Key.ValueMap != null)
                        {
                            pair.Value.Value.DisplayValue = pair.Key.ValueMap.Value;
                        }
                    }
                    else
                    {
                        //Checks if current not selected items displays the text for the preselected value from any "ValueMap" and clears it.
                        //Used for the cases with two pre-selectable (selectable from the begining) values, for example "Single / Multiple" ("Mode" of incremental encoder).
                        //In such cases we need to display the original value instead of some "stale" value from previouslt selected item.
                        //Eg. if previously "Multiple" was selected and then user selects "Single" back we need to change text for "Multiple" back to original value.
                        if (pair.Key.ValueMap != null && pair.Value != null &&
                            String.Compare(pair.Key.ValueMap.Value, pair.Value.Value.DisplayValue, true) == 0 &&
                            !String.IsNullOrWhiteSpace(pair.Value.Value.DisplayDefaultValue))
                        {
                            pair.Value.Value.DisplayValue = pair.Value.Value.DisplayDefaultValue;
                        }
                    }
                }
                var parameter1 = parameter as Parameter;
                if (parameter1 != null)
                    return parameter1.Value.DisplayValue;
                return Binding.DoNothing;
            }

            #endregion

            /// <summary>
            /// Drops the reference to the entry map; nothing else is released.
            /// </summary>
            public void Dispose()
            {
                _values = null;
            }
        }
    }

    /// <summary>
    /// Splits a flat condition list into groups. Undefined or Or starts a new group, And joins the
    /// latest group, and a condition with any other operator is skipped. Example: A (Undefined), B
    /// (And), C (Or), D (And) yields [[A,B],[C,D]].
    /// </summary>
    internal static class UIBuilderConditionsHelper
    {
        internal static IList<IList<BasicSetupCondition>> GroupConditions(IEnumerable<BasicSetupCondition> conditions)
        {
            var result = new List<IList<BasicSetupCondition>>();

            foreach (var condition in conditions)
            {
                if (condition.Operator == BasicSetupCondition.LogicalOperator.Undefined || condition.Operator == BasicSetupCondition.LogicalOperator.Or)
                {
                    var group = new List<BasicSetupCondition>();
                    group.Add(condition);
                    result.Add(group);
                }
                else if (condition.Operator == BasicSetupCondition.LogicalOperator.And)
                {
                    result.Last().Add(condition);
                }
            }
            return result;
        }
    }
}
