namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Configuration;

    /// <summary>
    /// Item value state reporting interface declaration.
    /// </summary>
    /// <typeparam name="T">The type of an item to manage.</typeparam>
    public interface IUIBuilderItemManager<T>
    {
        /// <summary>
        /// Gets the control display name which is specified in setup item or item itself.
        /// </summary>
        /// <param name="item">Setup item.</param>
        /// <param name="dataContext">The data context.</param>
        /// <returns>The display name.</returns>
        string GetItemDisplayName(UISetupParameterBase item, IUIBuilderDataContext<T> dataContext);

        /// <summary>
        /// Gets the control display name which is specified in configuration or item itself.
        /// </summary>
        /// <param name="setupItem">Setup item.</param>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The display name.</returns>
        string GetDisplayName(UISetupParameterBase setupItem, T item);

        /// <summary>
        /// Gets the item name value.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The item name value.</returns>
        string GetNameValue(T item);

        /// <summary>
        /// Gets the group display name.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The item's group display name.</returns>
        string GetGroupDisplayName(T item);

        /// <summary>
        /// Gets the item units.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The item units.</returns>
        string GetUnits(T item);

        /// <summary>
        /// Gets the item default value.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The item default value.</returns>
        string GetItemDefaultValue(T item);

        /// <summary>
        /// Gets the item value.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The item value.</returns>
        string GetItemValue(T item);

        /// <summary>
        /// Gets the item value path.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The item value path.</returns>
        string GetItemValuePath(T item);

        /// <summary>
        /// Gets the item raw value.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The item raw value.</returns>
        string GetItemRawValue(T item);

        /// <summary>
        /// Sets the item value.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <param name="newValue">The new value.</param>
        void SetItemValue(T item, string newValue);

        /// <summary>
        /// Determines whether the specified item is valid.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The <c>true</c> if the specified item is valid; otherwise <c>false</c>.</returns>
        bool IsValid(T item);

        /// <summary>
        /// Validates the items' states with Condition-s only.
        /// </summary>
        /// <param name="items">The collection of items with conditions to validate.</param>
        /// <returns>The <c>true</c> if the items are valid; otherwise <c>false</c>.</returns>
        /// <exception cref="ArgumentException">If the item has not configured conditions.</exception>
        bool ValidateStates(IEnumerable<T> items);

        /// <summary>
        /// Gets the minimum value of the item.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <param name="value">The output parameter to receive min value.</param>
        /// <returns><c>true</c> if the item has value constraints; otherwise <c>false</c>.</returns>
        bool GetMinValue(T item, out int value);

        /// <summary>
        /// Gets the maximum value of the item.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <param name="value">The output parameter to receive max value.</param>
        /// <returns><c>true</c> if the item has value constraints; otherwise <c>false</c>.</returns>
        bool GetMaxValue(T item, out int value);

        /// <summary>
        /// Gets the display value range.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <returns>The display range text.</returns>
        string GetDisplayRange(T item);

        /// <summary>
        /// Creates the binding to item using string convertor.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <param name="updateSourceTrigger">The update source trigger.</param>
        /// <param name="notifyOnSourceUpdated">If set to <c>true</c> notify on source updated.</param>
        /// <returns>The binding object.</returns>
        Binding CreateValueBinding(T item, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default, bool notifyOnSourceUpdated = false);

        /// <summary>
        /// Creates the binding to item's value holder.
        /// </summary>
        /// <param name="item">Setup item's value.</param>
        /// <param name="updateSourceTrigger">The update source trigger.</param>
        /// <returns>The binding object.</returns>
        Binding CreateBindingToValueHolder(T item, UpdateSourceTrigger updateSourceTrigger);

        /// <summary>
        /// Creates the value presentation control.
        /// </summary>
        /// <param name="binding">The configured binding.</param>
        /// <returns>Text box to present value.</returns>
        TextBox CreateTextBox(Binding binding);

        /// <summary>
        /// Gets the value holder.
        /// </summary>
        /// <param name="item">Setup item's value to get value holder's instance.</param>
        /// <param name="clone">If set to <c>true</c> clone the instance.</param>
        /// <returns>The value holder.</returns>
        object GetValueHolder(T item, bool clone);

        /// <summary>
        /// Attaches the value change handler.
        /// </summary>
        /// <param name="item">Dynamic item to attach to.</param>
        /// <param name="handler">The handler to attach.</param>
        void AttachValueChangeHandler(T item, PropertyChangedEventHandler handler);

        /// <summary>
        /// Detaches the value change handler.
        /// </summary>
        /// <param name="item">Dynamic item to detach handler.</param>
        /// <param name="handler">The handler to detach.</param>
        void DetachValueChangeHandler(T item, PropertyChangedEventHandler handler);

        /// <summary>
        /// Attaches the value state change handler.
        /// </summary>
        /// <param name="item">Setup item's value to attach handler.</param>
        /// <param name="handler">The handler to attach.</param>
        /// <remarks>Validation occurs when item value has changed. Condition is changed when dependded item is changed.</remarks>
        void AttachValueStateChangeHandler(T item, EventHandler handler);

        /// <summary>
        /// Detaches the value state change handler.
        /// </summary>
        /// <param name="item">Setup item's value to detach handler.</param>
        /// <param name="handler">The handler to detach.</param>
        /// <remarks>Validation occurs when item value has changed. Condition is changed when dependded item is changed.</remarks>
        void DetachValueStateChangeHandler(T item, EventHandler handler);

        /// <summary>
        /// Determines whether the specified value is changed on the value holder.
        /// </summary>
        /// <param name="e">The property changed event args.</param>
        /// <returns>The <c>true</c> if the specified value is changed; otherwise <c>false</c>.</returns>
        bool IsValueChanged(PropertyChangedEventArgs e);
    }
}
