/*
 * Builds WPF editing controls for basic-setup parameters and keeps them in sync with parameter
 * values. A text box is bound both to the parameter's Value and, with validation, to its
 * DisplayValue text. It may sit beside a units label. Tooltips are either set directly or shown
 * only while grouped conditions hold, through a style data trigger. Edits commit when focus is
 * lost, on Return, or after an increase/decrease command, and the early commits happen only when
 * validation passes. The nested BindingSource follows which ValueContainer is selected and
 * detaches its handlers on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal abstract class UIBuilderForParameter : UIBuilderForParameterBase
    {
        public UIBuilderForParameter(UIBuilderContext context, BasicSetupParameter parameter)
            : base(context, parameter)
        {

        }

        /// <summary>
        /// Returns the element actually added to the panel: a horizontal StackPanel holding the
        /// text box and units label when the value has units, otherwise the text box itself, so
        /// callers such as AddToolTip act on the outer element.
        /// </summary>
        protected static FrameworkElement AddTextBox(System.Windows.Markup.IAddChild panel, BasicSetupParameter bsParameter, Parameter parameter)
        {
            var tb = new TextBoxValueWithUpDownLinear { Visibility = Visibility.Visible };
            // Two bindings share the control: the Value property binds to the parameter object,
            // while the Text property binds to DisplayValue on parameter.Value.
            tb.SetBinding(TextBoxValueWithUpDownLinear.ValueProperty, new Binding("Value") { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus, NotifyOnSourceUpdated = true, Source = parameter });
            var bnd = new Binding("DisplayValue") { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus, NotifyOnSourceUpdated = true, ValidatesOnDataErrors = true, NotifyOnValidationError = true, Source = parameter.Value };
            // The rule runs before the source is written, so text it rejects never reaches
            // DisplayValue and raises a validation error instead.
            bnd.ValidationRules.Add(new ParameterValidationRule(parameter.Value));
            tb.SetBinding(TextBoxValueWithUpDownLinear.TextProperty, bnd);

            // Both bindings update only on LostFocus, so without these handlers pressing Return or
            // using the up/down command would not commit the typed text.
            tb.PreviewKeyUp += TBox_PreviewKeyUp;
            tb.CommandIncreaseDecreaseExecuted += TBox_CommandIncreaseDecreaseExecuted;

            if (!string.IsNullOrWhiteSpace(parameter.Value.Units))
            {
                var panelStack = new StackPanel { Visibility = Visibility.Visible, Orientation = Orientation.Horizontal };
                panelStack.Children.Add(tb);
                var units = parameter.Value.Units;
                if (!string.IsNullOrWhiteSpace(bsParameter.Presentation.UnitsFormat))
                {
                    // UnitsFormat is a composite format with units as argument zero; for example
                    // "[{0}]" with units "rpm" yields "[rpm]", formatted with the invariant
                    // culture.
                    units = string.Format(System.Globalization.CultureInfo.InvariantCulture, bsParameter.Presentation.UnitsFormat, units);
                }
                panelStack.Children.Add(new Label { Content = new TextBlock { Text = units } });
                panel.AddChild(panelStack);
                return panelStack;
            }
            else
            {
                panel.AddChild(tb);
                return tb;
            }
        }

        /// <summary>
        /// Does nothing when the sender is not a TextBox.
        /// </summary>
        private static void TBox_CommandIncreaseDecreaseExecuted(object sender, EventArgs e)
        {
            if (sender is TextBox tb)
            {
                ForceUpdateSource(tb);
            }
        }

        private static void TBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key commits; other keys leave the LostFocus trigger in charge.
            if (sender is TextBox tb && e.Key == Key.Return)
            {
                ForceUpdateSource(tb);
            }
        }

        /// <summary>
        /// Runs the binding's validation rules first and pushes the text to the source only if they
        /// pass; when Text has no binding this is a no-op.
        /// </summary>
        private static void ForceUpdateSource(TextBox tb)
        {
            var bngExp = tb.GetBindingExpression(TextBox.TextProperty);
            if (bngExp != null && bngExp.ValidateWithoutUpdate())
            {
                bngExp.UpdateSource();
            }
        }

        /// <summary>
        /// Does nothing when Presentation, its ToolTip or the tooltip text is null or whitespace.
        /// </summary>
        protected static void AddToolTip(BasicSetupParameter bsParameter, IEnumerable<FrameworkElement> elements, Module module)
        {
            if (!string.IsNullOrWhiteSpace(bsParameter.Presentation?.ToolTip?.Text))
            {
                // Without a dependence the tooltip is fixed and always shown.
                if (bsParameter.Presentation.ToolTip.Dependence == null)
                {
                    foreach (var element in elements)
                    {
                        element.ToolTip = bsParameter.Presentation.ToolTip.Text;
                        ToolTipService.SetShowOnDisabled(element, true);
                    }
                }
                else
                {
                    // With a dependence, condition groups are ORed in a multi-binding, and the
                    // tooltip setter applies only while that result is true.
                    var groups = UIBuilderConditionsHelper.GroupConditions(bsParameter.Presentation.ToolTip.Dependence.Conditions);
                    foreach (var element in elements)
                    {
                        // Each element gets its own binding, trigger and style objects.
                        var conditionsBindings = CreateBindingsForConditionsGroups(groups, module, c => new ListParametersValuesConverter(c.Values), BooleanMultiConverter.ORConverter);
                        var dataTrigger = new DataTrigger { Binding = conditionsBindings, Value = true };
                        dataTrigger.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, bsParameter.Presentation.ToolTip.Text));

                        var enableStyle = new Style();
                        enableStyle.Triggers.Add(dataTrigger);
                        // The element's existing style is merged into the new one so its setters
                        // and triggers are kept when the style is replaced.
                        if (element.Style != null)
                        {
                            MultiStyleMethods.Merge(enableStyle, element.Style);
                        }
                        element.Style = enableStyle;
                        // Lets the tooltip appear even when the element is disabled.
                        ToolTipService.SetShowOnDisabled(element, true);
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the Id of the selected ValueContainer as a notifying SelectedId property; it
        /// starts as the first item with IsSelected, or an empty string if none is selected.
        /// </summary>
        protected class BindingSource : BaseLib.NotifyPropertyChangedBase, IDisposable
        {
            private IEnumerable<ValueContainer> _values;
            internal IEnumerable<ValueContainer> Values { get => _values; }

            private string _selctedId = string.Empty;
            public BindingSource(IEnumerable<ValueContainer> values)
            {
                _values = values;
                var val = _values.FirstOrDefault(item => item.IsSelected);
                if (val != null)
                {
                    _selctedId = val.Id;
                }
                foreach (var item in _values)
                {
                    item.PropertyChanged += ValueContainer_PropertyChanged;
                }
                // Only an ObservableCollection is watched for added and removed items; other
                // sequences are hooked once at construction.
                if (values is System.Collections.ObjectModel.ObservableCollection<ValueContainer> observableCollection)
                {
                    observableCollection.CollectionChanged += Values_CollectionChanged;
                }
            }

            private void Values_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // Handlers are moved off removed items and onto added ones so that exactly the
                // current items report selection changes.
                if (e.OldItems != null && e.OldItems.Count > 0)
                {
                    foreach (ValueContainer item in e.OldItems)
                    {
                        item.PropertyChanged -= ValueContainer_PropertyChanged;
                    }
                }
                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    foreach (ValueContainer item in e.NewItems)
                    {
                        item.PropertyChanged += ValueContainer_PropertyChanged;
                    }
                }
            }

            private void ValueContainer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(ValueContainer.IsSelected))
                {
                    if (sender is ValueContainer valueContainer)
                    {
                        // A deselected item clears SelectedId only if it is still the current one;
                        // for example, with A selected, B becoming selected sets SelectedId to B,
                        // and A's later deselection leaves it at B.
                        if (valueContainer.IsSelected)
                        {
                            SelectedId = valueContainer.Id;
                        }
                        else if (valueContainer.Id == SelectedId)
                        {
                            SelectedId = null;
                        }
                    }
                }
            }

            public string SelectedId
            {
                get => _selctedId; set
                {
                    // PropertyChanged is raised only on a real change, so setting the same Id
                    // twice notifies once.
                    if (_selctedId != value)
                    {
                        _selctedId = value;
                        NotifyPropertyChanged(nameof(SelectedId));
                    }
                }
            }

            private void UpdateParameters()
            {
                var val = _values.FirstOrDefault(item => item.Id == SelectedId);
                if (val != null)
                {
                    val.UpdateParameters();
                }
            }

            /// <summary>
            /// Writes only the container whose Id matches SelectedId; if none matches, for instance
            /// after SelectedId was cleared to null, nothing is written.
            /// </summary>
            public void WriteParameters(Module module)
            {
                var val = _values.FirstOrDefault(item => item.Id == SelectedId);
                if (val != null)
                {
                    val.WriteParameters(module);
                }
            }

            /// <summary>
            /// Unhooks every item and the collection, then drops the reference, so a second call
            /// does nothing.
            /// </summary>
            public virtual void Dispose()
            {
                if (_values != null)
                {
                    foreach (var item in _values)
                    {
                        item.PropertyChanged -= ValueContainer_PropertyChanged;
                    }
                    if (_values is System.Collections.ObjectModel.ObservableCollection<ValueContainer> observableCollection)
                    {
                        observableCollection.CollectionChanged -= Values_CollectionChanged;
                    }
                    _values = null;
                }
            }
        }

        /// <summary>
        /// Validates text by assigning it to the object returned by Clone() on the parameter value
        /// and reading IsValid from that object.
        /// </summary>
        protected class ParameterValidationRule : ValidationRule
        {
            private IParameterValue _value;
            private readonly string _errorMessage;
            public ParameterValidationRule(IParameterValue value)
            {
                _value = (value as ICloneable).Clone() as IParameterValue;
                _errorMessage = Properties.Localizable.StrValueNotValid;
                // The localized message gets the displayable value range appended on a new line
                // when one is available.
                if (!string.IsNullOrWhiteSpace(_value.DisplayValueRange))
                {
                    _errorMessage += "\r\n" + _value.DisplayValueRange;
                }
            }

            public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
            {
                // A value that is not a string is assigned as null.
                _value.DisplayValue = value as string;
                return new ValidationResult(_value.IsValid, _errorMessage);
            }
        }
    }
}
