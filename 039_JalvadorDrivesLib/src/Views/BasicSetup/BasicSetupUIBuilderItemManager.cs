/*
 * Adapts DriveValue objects (drive parameters, monitors and encoder info) to the generic UI
 * builder. It supplies their display names, values, units and ranges, WPF bindings, editor text
 * boxes and change notifications. Most members first test for Parameter and read Parameter's own
 * Value, and otherwise fall back to the base item's Value. Edits flow through bindings to the
 * value holder's DisplayValue, and the created text boxes push their text to the source on Enter
 * or after an up/down command. Value-change handlers attach to the value holder for any item, but
 * value-state handlers attach only to Parameter instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.UIBuilder.View.UIBuilders;
using Parameter = Jalvador.DrivesLib.Models.Parameter;

namespace Jalvador.DrivesLib.Views.BasicSetup
{
    public class BasicSetupUIBuilderItemManager : IUIBuilderItemManager<DriveValue>
    {
        #region IUIBuilderItemManager

        /// <summary>
        /// The drive item is fetched only when the parameter number must be shown or no text is
        /// configured. Text "Speed", ShowParameterNumber set and DisplayNO "P1.2" give "Speed
        /// (P1.2)". If the lookup returns nothing or a non-Parameter, no number is appended.
        /// </summary>
        public string GetItemDisplayName(UISetupParameterBase item,
            IUIBuilderDataContext<DriveValue> dataContext)
        {
            DriveValue parameter = null;
            var bsParameter = item as UISetupParameter;
            // && binds tighter than ||, so this means "a setup parameter that shows its number" or
            // "blank text".
            if (item is UISetupParameter setupParameter && setupParameter.Presentation.ShowParameterNumber ||
                string.IsNullOrWhiteSpace(item.Text))
            {
                parameter = dataContext.GetItem(item);
            }
            string displayName = GetDisplayName(item, parameter);
            if (bsParameter != null && bsParameter.Presentation.ShowParameterNumber)
            {
                if (parameter is Parameter param)
                {
                    displayName = displayName + " (" + param.DisplayNO + ")";
                }
            }
            return displayName;
        }

        /// <summary>
        /// Configured text wins even when it is empty or whitespace; only null falls back to the
        /// item's DisplayName. If both are null, the result is null.
        /// </summary>
        public string GetDisplayName(UISetupParameterBase setupItem, DriveValue item)
        {
            string itemText = setupItem.Text;
            if (itemText == null)
            {
                if (item == null)
                {
                    return null;
                }
                itemText = item.DisplayName;
            }
            return itemText;
        }

        /// <summary>
        /// Parameters are labelled by number and everything else by name, e.g. "P1.2=50" versus
        /// "Speed=50".
        /// </summary>
        public string GetNameValue(DriveValue item)
        {
            if (item is Parameter parameter)
            {
                return string.Format("{0}={1}", parameter.DisplayNO, parameter.Value.DisplayValue);
            }
            return string.Format("{0}={1}", item.DisplayName, item.Value.DisplayValue);
        }

        /// <summary>
        /// Parameters show their number in front of their name, e.g. "P1.2 Speed".
        /// </summary>
        public string GetGroupDisplayName(DriveValue item)
        {
            if (item is Parameter param)
            {
                return param.DisplayNO + " " + param.DisplayName;
            }
            return item.DisplayName;
        }

        public string GetUnits(DriveValue item)
        {
            if (item is Parameter param)
            {
                return param.Value.Units;
            }
            return item.Value.Units;
        }

        public string GetItemDefaultValue(DriveValue item)
        {
            Parameter param = item as Parameter;
            // Only parameters have a default; any other item gives null.
            return param?.Value.DisplayDefaultValue;
        }

        /// <summary>
        /// Both branches tolerate a null Value and give null; the second also tolerates a null
        /// item.
        /// </summary>
        public string GetItemValue(DriveValue item)
        {
            if (item is Parameter param)
            {
                return param.Value?.DisplayValue;
            }
            return item?.Value?.DisplayValue;
        }

        /// <summary>
        /// The property path from a DriveValue to its display text, for bindings whose source is
        /// the item itself.
        /// </summary>
        public string GetItemValuePath(DriveValue item)
        {
            return "Value.DisplayValue";
        }

        public string GetItemRawValue(DriveValue item)
        {
            if (item is Parameter param)
            {
                return param.Value?.RawValue;
            }
            return item?.Value?.RawValue;
        }

        /// <summary>
        /// No null checks: the item and its Value must exist.
        /// </summary>
        public void SetItemValue(DriveValue item, string newValue)
        {
            if (item is Parameter param)
            {
                param.Value.DisplayValue = newValue;
            }
            else
            {
                item.Value.DisplayValue = newValue;
            }
        }

        public bool IsValid(DriveValue item)
        {
            if (item is Parameter param)
            {
                return param.Value.IsValid;
            }
            return item.Value.IsValid;
        }

        /// <summary>
        /// True only when no item is still Fetching or Unknown. An empty sequence gives true.
        /// </summary>
        public bool ValidateStates(IEnumerable<DriveValue> items)
        {
            return !items.Any(item =>
            {
                if (item is Parameter param)
                {
                    return param.Value.State == ValueState.Fetching || param.Value.State == ValueState.Unknown;
                }
                return item.Value.State == ValueState.Fetching || item.Value.State == ValueState.Unknown;
            });
        }

        /// <summary>
        /// The binding points directly at the value holder's DisplayValue, unlike
        /// CreateBindingToValueHolder, which binds the item's Value.
        /// </summary>
        public Binding CreateValueBinding(DriveValue item,
            UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default, bool notifyOnSourceUpdated = false)
        {
            Binding b = new Binding("DisplayValue") {
                Source = ((item as Parameter)?.Value ?? item.Value),
                UpdateSourceTrigger = updateSourceTrigger,
                NotifyOnSourceUpdated = true
            };
            return b;
        }

        public Binding CreateBindingToValueHolder(DriveValue item, UpdateSourceTrigger updateSourceTrigger)
        {
            return new Binding("Value") { Source = item, UpdateSourceTrigger = updateSourceTrigger, NotifyOnSourceUpdated = true };
        }

        /// <summary>
        /// The returned box is wired to push its text to the source on Enter and after each
        /// increase or decrease command.
        /// </summary>
        public TextBox CreateTextBox(Binding binding)
        {
            TextBoxValueWithUpDownLinear valueHolderTextBox = new TextBoxValueWithUpDownLinear();
            valueHolderTextBox.SetBinding(TextBoxValueWithUpDownLinear.ValueProperty, binding);

            valueHolderTextBox.PreviewKeyUp += TBox_PreviewKeyUp;
            valueHolderTextBox.CommandIncreaseDecreaseExecuted += TBox_CommandIncreaseDecreaseExecuted;
            return valueHolderTextBox;
        }

        private static void TBox_CommandIncreaseDecreaseExecuted(object sender, EventArgs e)
        {
            if (sender is TextBox tb)
            {
                ForceUpdateSource(tb);
            }
        }

        private static void TBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (sender is TextBox tb && e.Key == Key.Return)
            {
                ForceUpdateSource(tb);
            }
        }

        /// <summary>
        /// Does nothing when the box has no binding on its Text property. Otherwise the source is
        /// updated only if ValidateWithoutUpdate passes the binding's validation rules, so text
        /// that fails validation never reaches the value.
        /// </summary>
        private static void ForceUpdateSource(TextBox tb)
        {
            BindingExpression expr = tb.GetBindingExpression(TextBox.TextProperty);
            if (expr != null)
            {
                if (expr.ValidateWithoutUpdate())
                {
                    expr.UpdateSource();
                }
            }
        }

        /// <summary>
        /// A minimum exists only for value info of type valueInfo_i whose minAsString parses as an
        /// int. "-10" gives -10 and true, while "1.5" gives 0 and false.
        /// </summary>
        public bool GetMinValue(DriveValue item, out int value)
        {
            value = 0;
            IValue tValue = (item as Parameter)?.Value ?? item.Value;
            if (tValue.Info.Item is Jalvador.SharedLibrary.XSD.valueInfo_i info && int.TryParse(info.minAsString, out int val))
            {
                value = val;
                return true;
            }
            return false;
        }

        public bool GetMaxValue(DriveValue item, out int value)
        {
            value = 0;
            IValue tValue = (item as Parameter)?.Value ?? item.Value;
            if (tValue.Info.Item is Jalvador.SharedLibrary.XSD.valueInfo_i info && int.TryParse(info.maxAsString, out int val))
            {
                value = val;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parameters supply their own range text. Other items get "[min - max]", e.g. "[0 - 100]",
        /// only when both bounds parse; otherwise the result is an empty string.
        /// </summary>
        public string GetDisplayRange(DriveValue item)
        {
            if (item is Parameter param)
            {
                return param.Value.DisplayValueRange;
            }
            int min;
            int max;
            if (GetMinValue(item, out min) &&
                GetMaxValue(item, out max))
            {
                return string.Format("[{0} - {1}]", min, max);
            }
            return string.Empty;
        }

        /// <summary>
        /// Only a Parameter's value holder is cloned. With clone false, or for any other item, the
        /// live holder is returned, so edits to it change the item directly.
        /// </summary>
        public object GetValueHolder(DriveValue item, bool clone)
        {
            if (clone)
            {
                if (item is Parameter param)
                {
                    return ((ICloneable)param.Value).Clone();
                }
            }
            return item.Value;
        }

        /// <summary>
        /// The handler is attached to the value holder. Detaching needs the same item and handler
        /// so that the same holder is unsubscribed.
        /// </summary>
        public void AttachValueChangeHandler(DriveValue item, PropertyChangedEventHandler handler)
        {
            ((INotifyPropertyChanged)((item as Parameter)?.Value ?? item.Value)).PropertyChanged += handler;
        }

        public void DetachValueChangeHandler(DriveValue item, PropertyChangedEventHandler handler)
        {
            ((INotifyPropertyChanged)((item as Parameter)?.Value ?? item.Value)).PropertyChanged -= handler;
        }

        /// <summary>
        /// Only Parameters raise value-state changes; for other items the handler is silently not
        /// attached.
        /// </summary>
        public void AttachValueStateChangeHandler(DriveValue item, EventHandler handler)
        {
            if(item is Parameter param)
            {
                param.ValueStateChanged += handler;
            }
        }

        public void DetachValueStateChangeHandler(DriveValue item, EventHandler handler)
        {
            if (item is Parameter param)
            {
                param.ValueStateChanged -= handler;
            }
        }

        /// <summary>
        /// Changes to any property other than DisplayValue are not treated as value changes.
        /// </summary>
        public bool IsValueChanged(PropertyChangedEventArgs e)
        {
            return e.PropertyName == nameof(IValue.DisplayValue);
        }
        #endregion
    }
}
