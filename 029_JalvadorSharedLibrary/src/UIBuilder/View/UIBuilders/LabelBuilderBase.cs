/*
 * Defines the shared label builder base and a builder whose value is computed by a named script
 * function over other items. LabelFunctionBuilder lays out a bordered name/value grid like the
 * other label builders, but binds the value TextBlock to a FunctionLabelDataContext. That object
 * resolves each function input and subscribes to value changes on the resolved items. On each
 * change it re-evaluates the function through the context's script engine and publishes the result
 * as a string through property change notification. It registers itself with the UIBuilderContext
 * for disposal, and its Dispose detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    /// <summary>
    /// Adds nothing to UIBuilderForParameterBase; it only forwards the constructor arguments and is
    /// the common base of LabelBuilder and LabelFunctionBuilder.
    /// </summary>
    internal class LabelBuilderBase<T> : UIBuilderForParameterBase<T> where T : class
    {
        public LabelBuilderBase(UIBuilderContext context, UISetupParameter parameter, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManager) : base(context, parameter, conditionsContainer, itemManager)
        {
        }
    }

    internal class LabelFunctionBuilder<T> : LabelBuilderBase<T> where T : class
    {
        public LabelFunctionBuilder(UIBuilderContext context, UISetupParameter parameter, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManger) : base(context, parameter, conditionsContainer, itemManger)
        {
        }

        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            // CreateBorderContainer receives null because no single item backs this label; the
            // name comes from AddItemNameTextBlock, which uses the data context and the parameter.
            Border border = CreateBorderContainer(null);
            panel.AddChild(border);

            Grid grid = CreateLabelValueGrid();
            border.Child = grid;

            FrameworkElement nameLabel = AddItemNameTextBlock(grid, dataContext, _itemManager, Parameter);
            Grid.SetColumn(nameLabel, 0);

            FrameworkElement valueText = AddValuePresenter(grid, dataContext);
            Grid.SetColumn(valueText, 1);

            List<FrameworkElement> list = ApplyDependencies(Context, Parameter, ConditionsContainer, new FrameworkElement[] { nameLabel }, new FrameworkElement[] { valueText }, dataContext, _itemManager).ToList();
            list.Add(nameLabel);
            list.Add(valueText);
        }

        private FrameworkElement AddValuePresenter(IAddChild panel, IUIBuilderDataContext<T> dataContext)
        {
            TextBlock textBlock = new TextBlock
            {
                Visibility = Visibility.Visible
            };

            // A new data context is created for each built label; the binding's Source holds it,
            // and its constructor registers it with Context for disposal.
            FunctionLabelDataContext functionDataContext = new FunctionLabelDataContext(Context, Parameter, dataContext, _itemManager);
            Binding binding = new Binding(nameof(FunctionLabelDataContext.Value))
            {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                NotifyOnSourceUpdated = true,
                Source = functionDataContext
            };

            textBlock.SetBinding(TextBlock.TextProperty, binding);
            // Unlike the LabelBuilder value helpers, this method adds the TextBlock to the panel
            // itself, before the style is applied.
            panel.AddChild(textBlock);

            if (panel is FrameworkElement panelAsFrameworkElement)
            {
                textBlock.Style = panelAsFrameworkElement.TryFindResource("ValueTextBlock") as Style;
            }

            return textBlock;
        }

        internal class FunctionLabelDataContext : NotifyPropertyChangedBase, IDisposable
        {
            private UIBuilderContext _context;
            private UISetupParameter _basicSetupParameters;
            private IUIBuilderItemManager<T> _itemManager;

            /// <summary>
            /// The setter raises PropertyChanged only when the string actually differs, so a
            /// refresh that yields the same result does not update the bound TextBlock again.
            /// </summary>
            public string Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        NotifyPropertyChanged(nameof(Value));
                    }
                }
            }
            private string _value;
            private readonly List<T> _monitoredValues = new List<T>();
            /// <summary>
            /// Holds one entry per function parameter in declaration order, nulls included, while
            /// _monitoredValues holds only the resolved non-null items that carry a change handler.
            /// </summary>
            private readonly List<T?> _arguments = new List<T?>();

            internal FunctionLabelDataContext(UIBuilderContext context, UISetupParameter parameter, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManager)
            {
                _context = context;
                _context.RegisterForDispose(this);
                _basicSetupParameters = parameter;
                _itemManager = itemManager;

                // Inputs that cannot be resolved, or whose type is not Parameter, InfoEncoder or
                // Monitor, are not monitored and are passed to the function as null, so the later
                // arguments keep their positions.
                foreach (UISetupFunctionParameter functionParameter in parameter.Presentation.Function.Parameters)
                {
                    T? valueToMonitor = null;
                    switch (functionParameter.Type)
                    {
                        case UISetupParameterBase.ParameterType.Parameter:
                            valueToMonitor = dataContext.GetItem(functionParameter);
                            break;
                        case UISetupParameterBase.ParameterType.InfoEncoder:
                            valueToMonitor = dataContext.GetEncoder(functionParameter);
                            break;
                        case UISetupParameterBase.ParameterType.Monitor:
                            valueToMonitor = dataContext.GetMonitor(functionParameter);
                            break;
                    }

                    _arguments.Add(valueToMonitor);
                    if (valueToMonitor != null)
                    {
                        _itemManager.AttachValueChangeHandler(valueToMonitor, Value_PropertyChanged);
                        _monitoredValues.Add(valueToMonitor);
                    }
                }

                // Computes the initial value after all handlers are attached, so the label shows a
                // result before any input changes.
                RefreshValue();
            }

            private void Value_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                RefreshValue();
            }

            private void RefreshValue()
            {
                // When the item manager reports the monitored items' states as invalid, the label
                // is blanked and the function is not evaluated.
                if (!_itemManager.ValidateStates(_monitoredValues))
                {
                    Value = string.Empty;
                    return;
                }

                // Each argument is the item's raw value, or its display value when the raw value
                // is null, and unresolved inputs stay null. The query is lazy and ToArray
                // materializes it once for the call. For example, inputs [A, null, B] give
                // [raw(A), null, raw(B)], which keeps B in the third position.
                IEnumerable<string> parameters = _arguments.Select(item => item == null ? null : _itemManager.GetItemRawValue(item) ?? _itemManager.GetItemValue(item));
                object result = _context.ScripsEngine.EvaluateFunction(_basicSetupParameters.Presentation.Function.FunctionName, parameters.ToArray());

                // A null result is shown as an empty string; any other result is shown through
                // ToString.
                if (result != null)
                {
                    Value = result.ToString();
                }
                else
                {
                    Value = string.Empty;
                }
            }

            public void Dispose()
            {
                _context = null;
                _basicSetupParameters = null;
                // The list is copied and cleared before detaching, so a second Dispose call finds
                // nothing to detach and never touches the nulled _itemManager.
                List<T> list = _monitoredValues.ToList();
                _monitoredValues.Clear();
                list.ForEach(item => _itemManager.DetachValueChangeHandler(item, Value_PropertyChanged));
                _itemManager = null;
            }
        }
    }
}
