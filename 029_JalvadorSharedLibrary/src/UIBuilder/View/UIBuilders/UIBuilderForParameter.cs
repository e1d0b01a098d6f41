/*
 * Provides shared helpers for building WPF input for one setup parameter. AddTextBox creates a
 * text box bound to the item through the item manager, validates it with ParameterValidationRule
 * and hands it to AddUnits for placement. AddToolTip sets a parameter's tool tip either directly
 * or through a style trigger that follows its dependence conditions. BindingSource tracks which of
 * several ValueContainer choices is selected and writes only that choice's parameters back to the
 * data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Jalvador.SharedLibrary.Properties;
using System.Collections;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal abstract class UIBuilderForParameter<T> : UIBuilderForParameterBase<T> where T : class
    {
        public UIBuilderForParameter(UIBuilderContext context, UISetupParameter parameter, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManager) : base(context, parameter, conditionsContainer, itemManager)
        {
        }

        protected static FrameworkElement AddTextBox(IAddChild panel, UISetupParameter bsParameter, T item, IUIBuilderItemManager<T> itemManager)
        {
            // Both bindings update the source on LostFocus, so the item changes when the user
            // leaves the box rather than on every keystroke.
            Binding bindingLabel = itemManager.CreateBindingToValueHolder(item, UpdateSourceTrigger.LostFocus);

            TextBox valueInput = itemManager.CreateTextBox(bindingLabel);
            valueInput.Visibility = Visibility.Visible;
            
            Binding bindingValue = itemManager.CreateValueBinding(item, UpdateSourceTrigger.LostFocus, true); 
            
            // The validation settings and rule are added before SetBinding, since WPF does not
            // allow a Binding to be changed once it is in use.
            bindingValue.ValidatesOnDataErrors = true;
            bindingValue.NotifyOnValidationError = true;
            bindingValue.ValidationRules.Add(new ParameterValidationRule(item, itemManager));
            valueInput.SetBinding(TextBox.TextProperty, bindingValue);

            return AddUnits(panel, valueInput, bsParameter, item, itemManager);
        }

        protected static void AddToolTip(UISetupParameter bsParameter, System.Collections.Generic.IEnumerable<FrameworkElement> elements, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManager)
        {
            // Nothing is set when the tool tip text is missing or blank; the null-conditional
            // chain also covers a missing Presentation or ToolTip.
            if(!String.IsNullOrWhiteSpace(bsParameter.Presentation?.ToolTip?.Text))
            {
                if(bsParameter.Presentation.ToolTip.Dependence == null)
                {
                    foreach (FrameworkElement element in elements)
                    {
                        element.ToolTip = bsParameter.Presentation.ToolTip.Text;
                        // ShowOnDisabled lets the tool tip appear even when the element is
                        // disabled.
                        ToolTipService.SetShowOnDisabled(element, true);
                    }
                }
                else
                {
                    // With a dependence, the tool tip shows only while its conditions hold: the
                    // grouped conditions become one binding per element, and a DataTrigger sets
                    // the tool tip when that binding yields true.
                    IList<IList<UISetupCondition>> conditionGroups = UIBuilderConditionsHelper.GroupConditions(bsParameter.Presentation.ToolTip.Dependence.Conditions);

                    foreach (FrameworkElement element in elements)
                    {
                        BindingBase bindings = CreateBindingsForConditionsGroups(conditionGroups, dataContext, itemManager, c => new ListParametersValuesConverter(c.Values, c.NOT), GetAndOrMultiValueConverter);
                        DataTrigger toolTipTrigger = new DataTrigger() { Binding = bindings, Value = true };
                        toolTipTrigger.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, bsParameter.Presentation.ToolTip.Text));

                        Style toolTipStyle = new Style();
                        toolTipStyle.Triggers.Add(toolTipTrigger);
                        // The element's existing style is combined into the new one through
                        // MultiStyleMethods.Merge before the new style is assigned.
                        if (element.Style != null)
                            MultiStyleMethods.Merge(toolTipStyle, element.Style);
                        element.Style = toolTipStyle;
                        ToolTipService.SetShowOnDisabled(element, true);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps SelectedId in step with the IsSelected flags of the ValueContainer items. It
        /// listens to every item and, for an ObservableCollection, also to items added or removed
        /// later; SelectedId starts as the Id of the first item already selected.
        /// </summary>
        protected class BindingSource<V> : NotifyPropertyChangedBase, IDisposable
            where V : class
        {
            private IEnumerable<ValueContainer<V>> _values;
            internal IEnumerable<ValueContainer<V>> Values { get { return _values; } }

            private string _selectedId = string.Empty;
            public BindingSource(IEnumerable<ValueContainer<V>> values)
            {
                _values = values;

                ValueContainer<V> selectedValue = _values.FirstOrDefault(item => item.IsSelected);
                if(selectedValue != null)
                    _selectedId = selectedValue.Id;

                foreach (ValueContainer<V> item in _values)
                {
                    item.PropertyChanged += ValueContainer_PropertyChanged;
                }

                if (values is ObservableCollection<ValueContainer<V>> valuesOC)
                    valuesOC.CollectionChanged += Values_CollectionChanged;
            }

            private void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Removed items are unhooked and added ones hooked, so only current members can
                // change the selection.
                if (e.OldItems != null && e.OldItems.Count > 0)
                {
                    foreach (INotifyPropertyChanged item in e.OldItems)
                    {
                        item.PropertyChanged -= ValueContainer_PropertyChanged;
                    }
                }

                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    foreach (INotifyPropertyChanged item in e.NewItems)
                    {
                        item.PropertyChanged += ValueContainer_PropertyChanged;
                    }
                }
            }


            private void ValueContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Example: with A selected, selecting B sets SelectedId to B, and A then turning
                // unselected leaves it at B, because only deselecting the item whose Id is current
                // clears it to null. The final Id is B whichever of the two events arrives first.
                if(e.PropertyName == nameof(ValueContainer<V>.IsSelected) && sender is ValueContainer<V> value)
                {
                    if (value.IsSelected)
                        SelectedId = value.Id;
                    else if (value.Id == SelectedId)
                        SelectedId = null;
                }
            }

            public string SelectedId
            {
                get { return _selectedId; }
                set
                {
                    if (_selectedId != value)
                    {
                        _selectedId = value;
                        NotifyPropertyChanged(nameof(SelectedId));
                    }
                }
            }

            private void UpdateParameters()
            {
                ValueContainer<V> value = _values.FirstOrDefault(item => item.Id == SelectedId);
                value?.UpdateParameters();
            }

            public void WriteParameters(IUIBuilderDataContext<V> dataContext)
            {
                // Only the selected container writes its parameters; when no item matches
                // SelectedId nothing is written.
                ValueContainer<V> value = _values.FirstOrDefault(item => item.Id == SelectedId);
                value?.WriteParameters(dataContext);
            }

            public virtual void Dispose()
            {
                // The null check makes a second Dispose do nothing, since the first sets _values
                // to null.
                if(_values != null)
                {
                    foreach (ValueContainer<V> item in _values)
                    {
                        item.PropertyChanged -= ValueContainer_PropertyChanged;
                    }

                    if(_values is INotifyCollectionChanged collection)
                    {
                        collection.CollectionChanged -= Values_CollectionChanged;
                    }
                    
                    _values = null;
                }
            }
        }

        /// <summary>
        /// Validation rule for a parameter text box: the error text is the localized not-valid
        /// message, followed on a new line by the item's display range when one is given.
        /// </summary>
        protected class ParameterValidationRule : ValidationRule
        {
            private readonly T _item;
            private readonly IUIBuilderItemManager<T> _itemManager;
            private readonly string _errorMessage;

            public ParameterValidationRule(T item, IUIBuilderItemManager<T> itemManager)
            {
                _itemManager = itemManager;
                _item = item;
                _errorMessage = Localizable.StrValueNotValid;
                string displayRange = itemManager.GetDisplayRange(item);
                if (!string.IsNullOrWhiteSpace(displayRange))
                    _errorMessage += "\r\n" + displayRange;
            }

            public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
            {
                // The typed text is written into the item before the check, so the item holds it
                // even when IsValid then reports it invalid; a non-string value is passed as null.
                _itemManager.SetItemValue(_item, value as string);
                return new ValidationResult(_itemManager.IsValid(_item), _errorMessage);
            }
        }
    }
}
