/*
 * Builds a labelled WPF ComboBox for a basic-setup parameter and wires it so that a selection is
 * written to the module. With one parameter, the combo's selected Id is bound to the parameter
 * value's DisplayValue, optionally through a value-map converter. A source-updated handler then
 * writes the parameter once its value is valid. Parameters added through AddMergeParameter before
 * Build turn it into a combined drop-down whose entries come from a MultiParametersValuesSource. A
 * nested binding source acts as both source and converter, and its ConvertBack writes every
 * parameter of the chosen entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class DropDownBuilder : UIBuilderForParameter
    {
        /// <summary>
        /// XAML for each drop-down item: the item's Text shown in a label with no padding or
        /// margin.
        /// </summary>
        private const string ItemTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" 
                                                   xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                                        <Label Padding=""0"" Margin=""0""><TextBlock Text=""{Binding Text}"" /></Label>
                                    </DataTemplate > ";

        /// <summary>
        /// The constructor's parameter is at index 0; merged parameters follow in call order.
        /// </summary>
        private readonly List<BasicSetupParameter> _parameters = new List<BasicSetupParameter>();

        public DropDownBuilder(UIBuilderContext context, BasicSetupParameter parameter) : base(context, parameter)
        {
            _parameters.Add(parameter);
        }

        public override void Build(IAddChild panel, Module module)
        {
            // A builder with no merged parameters binds straight to the parameter value; otherwise
            // the combined path is used.
            if (_parameters.Count == 1)
            {
                BuildSingleParameterDropDown(panel, module);
            }
            else
            {
                BuildMultiParametersDropDown(panel, _parameters, module);
            }
        }

        public override void Validate(Module module)
        {
            base.Validate(module);

            if (_parameters.Count > 1)
            {
                // The loop starts at 1, so only merged parameters are checked here; the first one
                // is not passed to ValidateParameter in this method.
                for (int i = 1; i < _parameters.Count; i++)
                {
                    ValidateParameter(_parameters[i], module);
                }
            }
        }

        /// <summary>
        /// Affects the UI only if called before Build, which reads the list's count at that time.
        /// </summary>
        public void AddMergeParameter(BasicSetupParameter parameter)
        {
            _parameters.Add(parameter);
        }

        private void BuildMultiParametersDropDown(IAddChild panel, IList<BasicSetupParameter> parameters, Module module)
        {
            // The first parameter supplies the label, border and tooltip for the whole combined
            // drop-down.
            BasicSetupParameter firstParameter = parameters.First();
            Parameter param = UIBuilderParametersHelper.GetParameter(firstParameter.Id, firstParameter.Index, module);

            MultiParameterDropDownBindingSource bindingSource = new MultiParameterDropDownBindingSource(new MultiParametersValuesSource(parameters, module), module);
            // Handed to the context's dispose registration; its Dispose removes the event handlers
            // and disposes the values source.
            Context.RegisterForDispose(bindingSource);

            ComboBox comboBox = CreateComboBox(firstParameter, param, module, panel);
            comboBox.ItemsSource = bindingSource.Values;

            // SelectedValue is the chosen item's Id; pushing it back goes through ConvertBack,
            // which writes the entry's parameters before SelectedId is set.
            Binding binding = new Binding(nameof(MultiParameterDropDownBindingSource.SelectedId))
            {
                Source = bindingSource,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                NotifyOnSourceUpdated = true,
                Converter = bindingSource
            };
            comboBox.SetBinding(Selector.SelectedValueProperty, binding);
        }

        private void BuildSingleParameterDropDown(IAddChild panel, Module module)
        {
            Parameter parameter = UIBuilderParametersHelper.GetParameter(Parameter.Id, Parameter.Index, module);

            // If the module has no matching parameter, nothing is added to the panel.
            if (parameter != null)
            {
                ComboBox comboBox = CreateComboBox(Parameter, parameter, module, panel);

                comboBox.ItemsSource = Parameter.Values;
                // The Tag carries the parameter and module, so the source-updated handler below
                // reads them from the sender.
                comboBox.Tag = new Tuple<Parameter, Module>(parameter, module);

                // The combo compares each item's Id with the parameter's DisplayValue to find the
                // selected item; choosing an item writes its Id back into DisplayValue.
                Binding binding = new Binding("DisplayValue")
                {
                    Source = parameter.Value,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    NotifyOnSourceUpdated = true,
                };

                // When any item maps to another parameter, every item gets an entry, with null for
                // items without a map; Dictionary.Add throws if the same item instance appears
                // twice.
                if (Parameter.Values.Any(item => item.ValueMap != null))
                {
                    Dictionary<BasicSetupParameterValue, Parameter> conditionValues = new Dictionary<BasicSetupParameterValue, Parameter>();

                    foreach (BasicSetupParameterValue item in Parameter.Values)
                    {
                        conditionValues.Add(item, item.ValueMap != null ? UIBuilderParametersHelper.GetParameter(item.ValueMap.Id, item.ValueMap.Index, module) : null);
                    }

                    UIBuilderBase.DropDownValueMapConverter converter = new UIBuilderBase.DropDownValueMapConverter(conditionValues);
                    Context.RegisterForDispose(converter);

                    binding.Converter = converter;
                    binding.ConverterParameter = parameter;
                }
                comboBox.SetBinding(Selector.SelectedValueProperty, binding);

                // Runs after the binding has pushed a selection into the parameter value, because
                // NotifyOnSourceUpdated is set; invalid values stay in memory and are not written
                // to the module.
                Binding.AddSourceUpdatedHandler(comboBox, (sender, rgs) =>
                {
                    if (sender is FrameworkElement frameworkElement)
                    {
                        if ((frameworkElement.Tag is Tuple<Parameter, Module> param) && param.Item1.Value.IsValid)
                        {
                            UIBuilderParametersHelper.WriteParameters(param.Item2, new Parameter[] { param.Item1 });
                        }
                    }
                });
            }
        }

        private static ComboBox CreateComboBox(BasicSetupParameter bsParameter, Parameter parameter, Module module, IAddChild panel)
        {
            // The border is added to the panel before its contents are filled in; column 0 holds
            // the name and column 1 holds the combo.
            Border border = UIBuilderBase.CreateBorderContainer(parameter);
            Grid grid = UIBuilderBase.CreateLabelValueGrid();
            border.Child = grid;
            panel.AddChild(border);

            FrameworkElement nameElement = UIBuilderParametersHelper.AddParameterNameTextBlock(grid, bsParameter, parameter);
            Grid.SetColumn(nameElement, 0);

            ComboBox comboBox = new ComboBox()
            {
                SelectedValuePath = nameof(BasicSetupParameterValue.Id)
            };
            SetItemTemplate(comboBox);
            grid.Children.Add(comboBox);
            Grid.SetColumn(comboBox, 1);
            // Elements returned for the dependences get the tooltip too, together with the name
            // element and the combo.
            List<FrameworkElement> elements = UIBuilderBase.ApplyDependences(bsParameter, new FrameworkElement[] { nameElement }, new ComboBox[] { comboBox }, module).ToList();
            elements.Add(nameElement);
            elements.Add(comboBox);
            UIBuilderForParameter.AddToolTip(bsParameter, elements, module);

            return comboBox;
        }

        private static void SetItemTemplate(ComboBox comboBox)
        {
            // The string is parsed anew for each combo box, so no template instance is shared
            // between them.
            using (TextReader reader = new StringReader(ItemTemplate))
            {
                DataTemplate template = XamlReader.Load(XmlReader.Create(reader)) as DataTemplate;
                comboBox.ItemTemplate = template;
            }
        }

        public override IEnumerable<BasicSetupParameter> GetBuilderParameters()
        {
            // Returns the builder's own list, not a copy, so later merges show up in it.
            return _parameters;
        }
        
        /// <summary>
        /// Exposes the combined entries and the selected entry Id to the combo, and doubles as the
        /// binding's converter so that selection changes write parameters. It adds the values
        /// source's dynamic entry whenever that entry becomes selected or the selection is cleared.
        /// </summary>
        protected class MultiParameterDropDownBindingSource : BindingSource, IValueConverter
        {
            private Module _module;
            private MultiParametersValuesSource _valuesSource;

            internal MultiParameterDropDownBindingSource(MultiParametersValuesSource valuesSource, Module module) : base(valuesSource.Values)
            {
                _module = module;
                _valuesSource = valuesSource;

                // If the current parameter values already select the dynamic entry, it is added
                // before the combo first reads the list.
                if (_valuesSource.DynamicValue.IsSelected)
                {
                    AddDynamicValue();
                }
                _valuesSource.DynamicValue.PropertyChanged += DynamicValue_PropertyChanged;
                PropertyChanged += MultiParameterDropDownBindingSource_PropertyChanged;
            }

            private void DynamicValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Reacts only when the dynamic entry turns selected, not when it is deselected,
                // and then moves the combo's selection to it.
                if ((e.PropertyName == nameof(_valuesSource.DynamicValue.IsSelected)) && _valuesSource.DynamicValue.IsSelected)
                {
                    AddDynamicValue();
                    SelectedId = _valuesSource.DynamicValue.Id;
                }
            }

            private void MultiParameterDropDownBindingSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // A null SelectedId means no entry is selected; the dynamic entry is added,
                // refreshed, and selected again if its state says so.
                if ((e.PropertyName == nameof(SelectedId)) && (SelectedId == null))
                {
                    AddDynamicValue();
                    _valuesSource.DynamicValue.RefreshValues();

                    if (_valuesSource.DynamicValue.IsSelected)
                    {
                        SelectedId = _valuesSource.DynamicValue.Id;
                    }
                }
            }

            private bool AddDynamicValue()
            {
                return _valuesSource.AddDynamicValue();
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Passes the Id through unchanged; the writing happens in ConvertBack.
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Null, empty or whitespace Ids, and Ids matching no entry, are passed through
                // without writing anything.
                if (value is string id && !string.IsNullOrWhiteSpace(id))
                {
                    ValueContainer valueContainer = Values.FirstOrDefault(item => item.Id == id);
                    
                    if (valueContainer != null)
                    {
                        // Refreshing of the dynamic entry is suspended while the entry's
                        // parameters are updated and written, then run once afterwards, so it sees
                        // only the complete set of new values.
                        using (_valuesSource.DynamicValue.SuspendRefres())
                        {
                            valueContainer.UpdateParameters();
                            valueContainer.WriteParameters(_module);
                        }
                        _valuesSource.DynamicValue.RefreshValues();
                    }
                }
                // Returning the Id unchanged lets the binding store it as SelectedId.
                return value;
            }

            public override void Dispose()
            {
                PropertyChanged -= MultiParameterDropDownBindingSource_PropertyChanged;
                // The field is cleared before the work, so a second Dispose finds null and skips
                // the values source.
                var valuesSource = _valuesSource;
                _valuesSource = null;
                if (valuesSource != null)
                {
                    valuesSource.DynamicValue.PropertyChanged -= DynamicValue_PropertyChanged;
                    valuesSource.Dispose();
                }
                _module = null;
                base.Dispose();
            }
        }
    }
}
