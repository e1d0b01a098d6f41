namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    using System;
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

    using Jalvador.SharedLibrary.UIBuilder.Configuration;

    /// <summary>
    /// The drop down builder
    /// </summary>
    /// <typeparam name="T">strongly-typed setup parameter type</typeparam>
    internal class DropDownBuilder<T> : UIBuilderForParameter<T> where T : class
    {
        #region Constants

        /// <summary>
        /// Data template for the combo box items, showing the item text
        /// </summary>
        private const string ItemTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" 
                                                   xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                                        <Label Padding=""0"" Margin=""0""><TextBlock Text=""{Binding Text}"" /></Label>
                                    </DataTemplate > ";

        #endregion

        #region Readonly fields

        /// <summary>
        /// List of parameters that are presented as drop down
        /// </summary>
        private readonly List<UISetupParameter> _parameters = new List<UISetupParameter>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownBuilder{T}" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="conditionsContainer">The conditions container.</param>
        /// <param name="itemManager">The item manager.</param>
        public DropDownBuilder(
            UIBuilderContext context,
            UISetupParameter parameter,
            IConditionsContainer conditionsContainer,
            IUIBuilderItemManager<T> itemManager)
            : base(context, parameter, conditionsContainer, itemManager)
        {
            // The first parameter is always the one passed to the constructor; later merge
            // parameters are appended after it, so index 0 is the primary parameter.
            this._parameters.Add(parameter);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds the parameter
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="dataContext">The data context.</param>
        /// <param name="sizeMonitor">The size monitor.</param>
        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            // One parameter binds straight to its item; more than one goes through a shared
            // binding source that writes all of them when a value is selected.
            if (this._parameters.Count == 1)
            {
                this.BuildSingleParameterDropDown(panel, dataContext);
                return;
            }

            this.BuildMultiParametersDropDown(panel, this._parameters, dataContext);
        }

        /// <summary>
        /// Validates the specified data context.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        public override void Validate(IUIBuilderDataContext<T> dataContext)
        {
            base.Validate(dataContext);

            // Additional parameters (more than one) validation
            if (this._parameters.Count > 1)
            {
                // Index 0 is the builder's own parameter and is already validated by the base
                // call, so only the merged ones from index 1 on are checked here.
                for (var index = 1; index < this._parameters.Count; index++)
                {
                    dataContext.Validate(this._parameters[index]);
                }
            }
        }

        /// <summary>
        /// Adds the merge parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void AddMergeParameter(UISetupParameter parameter)
        {
            // Each merged parameter makes this drop down multi-parameter; the order of addition is
            // kept and the first one stays the primary.
            this._parameters.Add(parameter);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The binding source of a drop down that sets several parameters at once.
        /// </summary>
        /// <typeparam name="P">strongly-typed parameter type</typeparam>
        protected class MultiParameterDropDownBindingSource<P> : BindingSource<P>, IValueConverter where P : class
        {
            /// <summary>
            /// The data context.
            /// </summary>
            private IUIBuilderDataContext<P> _context;

            /// <summary>
            /// The parameter cache of the strongly typed items
            /// </summary>
            private MultiParametersValuesSource<P> _valuesSource;

            /// <summary>
            /// Initializes a new instance of the <see cref="MultiParameterDropDownBindingSource{P}" /> class.
            /// </summary>
            /// <param name="valuesSource">The parameter.</param>
            /// <param name="context">The context.</param>
            internal MultiParameterDropDownBindingSource(MultiParametersValuesSource<P> valuesSource, IUIBuilderDataContext<P> context) 
                : base(valuesSource.Values)
            {
                this._context = context;
                this._valuesSource = valuesSource;

                // If the dynamic value is already selected at construction, it has to be in the
                // list before the combo binds, otherwise the selected id would match no item.
                if (this._valuesSource.DynamicValue.IsSelected)
                {
                    this.AddDynamicValue();
                }

                // These subscriptions are removed in Dispose; the binding source is registered for
                // disposal by the builder, which keeps this handler from holding the values source
                // alive.
                this._valuesSource.DynamicValue.PropertyChanged += this.DynamicValue_PropertyChanged;

                this.PropertyChanged += this.MultiParameterDropDownBindingSource_PropertyChanged;
            }

            /// <summary>
            /// The Dynamic Value Property changed event handler
            /// </summary>
            /// <param name="sender">the event sender</param>
            /// <param name="e">the event args</param>
            private void DynamicValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsSelected")
                {
                    // Only a change to selected is acted on; deselecting leaves the list and
                    // selection as they are.
                    if (this._valuesSource.DynamicValue.IsSelected)
                    {
                        this.AddDynamicValue();
                        this.SelectedId = this._valuesSource.DynamicValue.Id;
                    }
                }
            }

            /// <summary>
            /// The drop down PropertyChange event handler
            /// </summary>
            /// <param name="sender">the event sender</param>
            /// <param name="e">the event arguments</param>
            private void MultiParameterDropDownBindingSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(BindingSource<P>.SelectedId))
                {
                    // A null selection means the current parameter values match no listed item, so
                    // the dynamic value is added and refreshed to stand for them, and is selected
                    // only if it reports itself as matching.
                    if (this.SelectedId == null)
                    {
                        this.AddDynamicValue();
                        this._valuesSource.DynamicValue.RefreshValues();

                        if (this._valuesSource.DynamicValue.IsSelected)
                        {
                            this.SelectedId = this._valuesSource.DynamicValue.Id;
                        }
                    }
                }
            }

            /// <summary>
            /// Adds the dynamic value representing the root item.
            /// </summary>
            /// <returns>true if the dynamic value has been added</returns>
            private bool AddDynamicValue()
            {
                // Returns whether a dynamic value was actually added; it is not expected to be
                // added twice.
                return this._valuesSource.AddDynamicValue();
            }

            #region IValueConverter Implementation

            /// <summary>
            /// Converts a value. 
            /// </summary>
            /// <param name="value">The value produced by the binding source.</param>
            /// <param name="targetType">The type of the binding target property.</param>
            /// <param name="parameter">The converter parameter to use.</param>
            /// <param name="culture">The culture to use in the converter.</param>
            /// <returns>
            /// A converted value. If the method returns null, the valid null value is used.
            /// </returns>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The selected id passes through unchanged; this converter exists only to act on
                // the write-back path.
                return value;
            }

            /// <summary>
            /// Converts a value.
            /// </summary>
            /// <param name="value">The value that is produced by the binding target.</param>
            /// <param name="targetType">The type to convert to.</param>
            /// <param name="parameter">The converter parameter to use.</param>
            /// <param name="culture">The culture to use in the converter.</param>
            /// <returns>
            /// A converted value. If the method returns null, the valid null value is used.
            /// </returns>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var id = value as string;
                // Empty or whitespace ids, and ids not in the list, write nothing and are passed
                // back unchanged.
                if (!string.IsNullOrWhiteSpace(id))
                {
                    var item = this.Values.FirstOrDefault(val => val.Id == id);
                    if (item != null)
                    {
                        // Refresh of the dynamic value is suspended while several parameters are
                        // written, so it does not recompute after each partial write; it is
                        // refreshed once afterwards against the complete set.
                        using (this._valuesSource.DynamicValue.SuspendRefresh())
                        {
                            item.UpdateParameters();
                            item.WriteParameters(this._context);
                        }

                        this._valuesSource.DynamicValue.RefreshValues();
                    }
                }

                // The id is returned unchanged so the source still receives the selection even
                // though the parameters were already written above.
                return value;
            }

            #endregion

            #region IDisposable Implementation

            /// <summary>
            /// Disposes this instance.
            /// </summary>
            public override void Dispose()
            {
                this.PropertyChanged -= this.MultiParameterDropDownBindingSource_PropertyChanged;
                // The source is cleared before it is disposed, so a second Dispose call finds null
                // and does nothing.
                var source = this._valuesSource;
                this._valuesSource = null;

                if (source != null)
                {
                    source.DynamicValue.PropertyChanged -= this.DynamicValue_PropertyChanged;
                    source.Dispose();
                }

                this._context = null;

                base.Dispose();
            }

            #endregion
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds the multi parameters drop down.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="dataContext">The data context.</param>
        private void BuildMultiParametersDropDown(
            IAddChild panel,
            IList<UISetupParameter> parameters,
            IUIBuilderDataContext<T> dataContext)
        {
            // The first parameter supplies the label, dependencies and tooltip for the whole
            // combo; the rest are written only through the binding source.
            var parameter = parameters.First();
            var item = dataContext.GetItem(parameter);
            var bindingSource = new MultiParameterDropDownBindingSource<T>(
                new MultiParametersValuesSource<T>(parameters, dataContext, this._itemManager),
                dataContext);
            // The binding source holds event subscriptions, so it is disposed together with the
            // builder context.
            this.Context.RegisterForDispose(bindingSource);

            var combo = CreateComboBox(this.Context, parameter, item, this.ConditionsContainer, dataContext, this._itemManager, panel);

            // Items come from the binding source rather than the configuration, so the dynamic
            // value it adds shows up in the combo.
            combo.ItemsSource = bindingSource.Values;

            // Create data binding
            var binding =
                new Binding(nameof(BindingSource<T>.SelectedId))
                {
                    Source = bindingSource,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    NotifyOnSourceUpdated = true,
                    Converter = bindingSource
                };
            // The source also acts as the converter, so a selection made in the combo runs
            // ConvertBack, which writes all merged parameters.
            combo.SetBinding(Selector.SelectedValueProperty, binding);
        }

        /// <summary>
        /// Builds the single parameter drop down.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="dataContext">The data context.</param>
        private void BuildSingleParameterDropDown(IAddChild panel, IUIBuilderDataContext<T> dataContext)
        {
            var item = dataContext.GetItem(this.Parameter);
            if (item != null)
            {
                var combo = CreateComboBox(this.Context, this.Parameter, item, this.ConditionsContainer, dataContext, this._itemManager, panel);

                // Items are matched to the bound value by their Id through SelectedValuePath set
                // in CreateComboBox.
                combo.ItemsSource = this.Parameter.Values;
                // The tag carries the item and its data context for the SourceUpdated handler
                // below, which reads them back from the sender.
                combo.Tag = new Tuple<T, IUIBuilderDataContext<T>>(item, dataContext);

                // Create data binding
                var binding = this._itemManager.CreateValueBinding(item, UpdateSourceTrigger.PropertyChanged, true);

                // Check is this value map binding
                if (this.Parameter.Values.Any(item1 => item1.ValueMap != null))
                {
                    // Map each value to its mapped item
                    var convertorDictionary = new Dictionary<UISetupParameterValue, T>();
                    // Every value gets an entry, with default(T) when it has no map, so the
                    // converter can look up any selected value; a duplicate value would make Add
                    // throw.
                    foreach (var parameterValue in this.Parameter.Values)
                    {
                        convertorDictionary.Add(
                            parameterValue,
                            parameterValue.ValueMap == null ? default(T) : dataContext.GetItem(parameterValue));
                    }

                    var converter = new DropDownValueMapConverter<T>(convertorDictionary, this._itemManager);
                    // The converter is registered for disposal with the builder context.
                    this.Context.RegisterForDispose(converter);

                    binding.Converter = converter;
                    // The bound item is passed as converter parameter so the converter knows which
                    // item the mapped values are applied to.
                    binding.ConverterParameter = item;
                }

                combo.SetBinding(Selector.SelectedValueProperty, binding);

                // Subscribe to Source updated to write the value through dataContext
                Binding.AddSourceUpdatedHandler(combo, (sender, rgs) =>
                {
                    var frameworkElement = sender as FrameworkElement;
                    if (frameworkElement != null)
                    {
                        // Write only if item is valid
                        if (frameworkElement.Tag is Tuple<T, IUIBuilderDataContext<T>> element && this._itemManager.IsValid(element.Item1))
                        {
                            // Invalid edits stay in the item but are not written through the data
                            // context until they become valid.
                            element.Item2.WriteItems(new[] { element.Item1 });
                        }
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Creates the combo box.
        /// </summary>
        /// <param name="uiBuilderContext">The ui builder context.</param>
        /// <param name="bsParameter">The bs parameter.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="conditionsContainer">The conditions container.</param>
        /// <param name="dataContext">The data context.</param>
        /// <param name="itemManager">The item manager.</param>
        /// <param name="panel">The panel.</param>
        /// <returns>the created combo box</returns>
        private static ComboBox CreateComboBox(
            UIBuilderContext uiBuilderContext,
            UISetupParameter bsParameter,
            T parameter,
            IConditionsContainer conditionsContainer,
            IUIBuilderDataContext<T> dataContext,
            IUIBuilderItemManager<T> itemManager,
            IAddChild panel)
        {
            // The border and grid are added to the panel before the combo is created, so the combo
            // is already in the tree when dependencies and tooltip are applied.
            var container = CreateBorderContainer(parameter);
            var grid = CreateLabelValueGrid();

            container.Child = grid;
            panel.AddChild(container);

            // Create a name text block
            var nametb = AddItemNameTextBlock(grid, dataContext, itemManager, bsParameter);
            Grid.SetColumn(nametb, 0);

            var value = new ComboBox
            {
                SelectedValuePath = nameof(UISetupParameterValue.Id)
            };
            // The template is parsed anew for each combo box.
            SetItemTemplate(value);

            grid.Children.Add(value);

            Grid.SetColumn(value, 1);

            // Apply dependencies
            var dependables =
                ApplyDependencies(
                        uiBuilderContext,
                        bsParameter,
                        conditionsContainer,
                        new FrameworkElement[] { nametb },
                        new[] { value },
                        dataContext,
                        itemManager)
                    .ToList();
            // The name and value controls are appended after the dependent elements, so the
            // tooltip covers them as well.
            dependables.Add(nametb);
            dependables.Add(value);

            AddToolTip(bsParameter, dependables, dataContext, itemManager);

            return value;
        }

        /// <summary>
        /// Sets the item template.
        /// </summary>
        /// <param name="comboBox">The combo box.</param>
        private static void SetItemTemplate(ComboBox comboBox)
        {
            using (var stringReader = new StringReader(ItemTemplate))
            {
                // The XAML is parsed at run time; a malformed template makes Load throw, and a
                // result that is not a DataTemplate leaves the item template null.
                var template = XamlReader.Load(System.Xml.XmlReader.Create(stringReader)) as DataTemplate;

                comboBox.ItemTemplate = template;
            }
        }

        #region IUIBuilder<T> Members

        /// <summary>
        /// Gets the list of parameters per single builder
        /// </summary>
        /// <returns>List of parameters</returns>
        public override IEnumerable<UISetupParameter> GetBuilderParameters()
        {
            // Returns the live list, so every merged parameter counts as handled by this builder.
            return this._parameters;
        }

        #endregion
    }
}
