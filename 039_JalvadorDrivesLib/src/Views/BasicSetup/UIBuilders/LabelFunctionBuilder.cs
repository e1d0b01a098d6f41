/*
 * Shows a read-only value computed by a named script function from other values. Build lays out a
 * bordered two-column row with the parameter's name and a TextBlock bound to a
 * FunctionLableDataContext. That context resolves each function argument reference to a value
 * object and subscribes to it. It recomputes its text through the context's script engine whenever
 * a source's RawValue or State changes. The context registers itself with the UIBuilderContext for
 * disposal, and its Dispose detaches those handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class LabelFunctionBuilder : LabelBuilderBase
    {
        public LabelFunctionBuilder(UIBuilderContext context, BasicSetupParameter parameter)
            : base(context, parameter)
        {
        }

        #region IUIBuilder Implementation

        public override void Build(IAddChild panel, Module module)
        {
            var container = CreateBorderContainer();
            panel.AddChild(container);

            var table = CreateLabelValueGrid();
            container.Child = table;

            // The null third argument is passed unchanged to the shared parameter-name helper.
            var label = UIBuilderParametersHelper.AddParameterNameTextBlock(table, this.Parameter, null);
            Grid.SetColumn(label, 0);

            var value = AddValuePresenter(table, module);
            Grid.SetColumn(value, 1);

            // Unlike LabelBuilder, the name element is passed as a FrameworkElement array.
            var presenters = ApplyDependences(this.Parameter, new FrameworkElement[] { label }, new FrameworkElement[] { value }, module).ToList();
            presenters.Add(label);
            presenters.Add(value);
        }

        #endregion

        #region UIBuilder Impementation

        private FrameworkElement AddValuePresenter(IAddChild panel, Module module)
        {
            var textBlock = new TextBlock() { Visibility = Visibility.Visible };

            // A new data context is created for each built row; it subscribes to its source values
            // as it is constructed.
            var dataContext = new FunctionLableDataContext(this.Context, Parameter, module);

            var binding = new Binding("Value")
            {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                NotifyOnSourceUpdated = true,
                Source = dataContext
            };

            // The binding reads Value from the data context, which raises property change
            // notifications, so the text refreshes when RefreshValue assigns a new string.
            textBlock.SetBinding(TextBlock.TextProperty, binding);

            panel.AddChild(textBlock);

            // Here the style is set after the TextBlock is added; a missing resource leaves it
            // without a style.
            if (panel is FrameworkElement frameworkElement)
                textBlock.Style = frameworkElement.TryFindResource("ValueTextBlock") as Style;

            return textBlock;
        }
        #endregion

        #region FunctionLableDataContext

        internal class FunctionLableDataContext : NotifyPropertyChangedBase, IDisposable
        {
            private UIBuilderContext _context;
            private BasicSetupParameter _basicSetupParametes;

            private string _value;

            /// <summary>
            /// Notifies only on an actual change, so recomputing the same result does not push an
            /// update to the TextBlock.
            /// </summary>
            public string Value { get { return this._value; } set { if (this._value != value) { this._value = value; NotifyPropertyChanged(nameof(Value)); } } }

            /// <summary>
            /// Resolved source values in the order of the function's references; unresolved
            /// references are left out, so with three references where the second cannot be found,
            /// the function gets two arguments.
            /// </summary>
            private readonly List<IValue> _monitoredValues = new List<IValue>();

            internal FunctionLableDataContext(UIBuilderContext context, BasicSetupParameter parameter, Module module)
            {
                this._context = context;
                // Registration hands this object to the context's dispose list, so its event
                // subscriptions end when that list is disposed.
                this._context.RegisterForDispose(this);
                this._basicSetupParametes = parameter;

                // An empty or whitespace ObjectIndex means index 0; otherwise it must parse as a
                // number, and parse failures throw from this constructor.
                foreach (var reference in parameter.Presentation.Function.Parameters)
                {
                    IValue value = null;

                    switch (reference.Type)
                    {
                        case BasicSetupParameterBase.ParameterType.Parameter:
                            // Parameter references pass ObjectId as text and a signed index, while
                            // encoder and monitor references parse both as unsigned numbers.
                            value = UIBuilderParametersHelper.GetParameter(reference.ObjectId,
                                    String.IsNullOrWhiteSpace(reference.ObjectIndex) == true ? 0 : Int32.Parse(reference.ObjectIndex),
                                    module)?.Value;
                            break;

                        case BasicSetupParameterBase.ParameterType.InfoEncoder:
                            value = UIBuilderEncoderHelper.GetEncoderInfo(UInt32.Parse(reference.ObjectId),
                                    String.IsNullOrWhiteSpace(reference.ObjectIndex) == true ? 0 : UInt32.Parse(reference.ObjectIndex),
                                    module)?.Value;
                            break;

                        case BasicSetupParameterBase.ParameterType.Monitor:
                            value = UIBuilderMonitorHelper.GetMonitor(UInt32.Parse(reference.ObjectId),
                                    String.IsNullOrWhiteSpace(reference.ObjectIndex) == true ? 0 : UInt32.Parse(reference.ObjectIndex),
                                    module)?.Value;
                            break;
                    }

                    // Monitor parameter changes
                    if (value != null)
                    {
                        // Only found values are subscribed and kept; a reference type not listed
                        // above also leaves value null and is skipped.
                        value.PropertyChanged += Value_PropertyChanged;
                        _monitoredValues.Add(value);
                    }
                }

                // Computes the first text once before any change arrives, so the row has a value
                // as soon as it is bound.
                RefreshValue();
            }

            private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only RawValue and State changes trigger a recompute; a change to DisplayValue
                // alone does not.
                if (e.PropertyName == nameof(IValue.RawValue) || e.PropertyName == nameof(IValue.State))
                {
                    RefreshValue();
                }
            }

            private void RefreshValue()
            {
                // Check if we are fetching, register for value changes
                if (this._monitoredValues.Any(item => item.State == ValueState.Fetching || item.State == ValueState.Unknown))
                {
                    // While any source is still fetching or unknown, the row shows an empty string
                    // instead of calling the function with incomplete data.
                    Value = "";
                }
                else
                {
                    // Each argument is the RawValue, or DisplayValue when RawValue is null. With
                    // no resolved sources, Any is false and the function is called with an empty
                    // array.
                    var values = this._monitoredValues.Select(item => item.RawValue != null ? item.RawValue : item.DisplayValue);
                    var returnedValue = this._context.ScripsEngine.EvaluateFunction(this._basicSetupParametes.Presentation.Function.FunctionName, values.ToArray());

                    // A null result from the script engine shows as an empty string; anything else
                    // is shown through ToString.
                    if (returnedValue != null)
                        Value = returnedValue.ToString();
                    else
                        Value = "";
                }
            }

            #region IDispose implementation

            public void Dispose()
            {
                this._context = null;
                this._basicSetupParametes = null;

                // Clear list and remove any event handlers
                var values = this._monitoredValues.ToList();
                // The list is copied and cleared first, then handlers are removed from the copy,
                // so the field is empty before any handler is detached.
                this._monitoredValues.Clear();
                values.ForEach(item => item.PropertyChanged -= Value_PropertyChanged);
            }

            #endregion
        }
        #endregion
    }    
}
