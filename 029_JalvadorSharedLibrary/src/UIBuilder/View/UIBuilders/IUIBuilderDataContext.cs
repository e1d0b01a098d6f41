namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    using System;
    using System.Collections.Generic;
    using Configuration;

    /// <summary>
    /// Defines items manage methods.
    /// </summary>
    /// <typeparam name="T">Type of item to build.</typeparam>
    public interface IUIBuilderDataContext<T> : IDisposable
    {
        /// <summary>
        /// Gets the item from data context.
        /// </summary>
        /// <param name="parameter">Parameter to get item for.</param>
        /// <returns>Item from data context.</returns>
        T GetItem(UISetupParameterBase parameter);

        /// <summary>
        /// Gets the item from data context.
        /// </summary>
        /// <param name="condition">Condition to get item for.</param>
        /// <returns>Item from data context.</returns>
        T GetItem(UISetupCondition condition);

        /// <summary>
        /// Gets the item from data context.
        /// </summary>
        /// <param name="parameterValue">Parameter value to get item for.</param>
        /// <returns>Item from data context.</returns>
        T GetItem(UISetupParameterValue parameterValue);

        /// <summary>
        /// Gets the item from data context.
        /// </summary>
        /// <param name="functionParameter">Function parameter to get item for.</param>
        /// <returns>Item from data context.</returns>
        T GetItem(UISetupFunctionParameter functionParameter);

        /// <summary>
        /// Gets the item from data context.
        /// </summary>
        /// <param name="parameter">Parameter to get item for.</param>
        /// <returns>Item from data context.</returns>
        T GetMonitor(UISetupParameterBase parameter);

        /// <summary>
        /// Gets the item from data context.
        /// </summary>
        /// <param name="functionParameter">Function parameter to get item for.</param>
        /// <returns>Item from data context.</returns>
        T GetMonitor(UISetupFunctionParameter functionParameter);

        /// <summary>
        /// Gets the item from data context.
        /// </summary>
        /// <param name="parameter">Parameter to get item for.</param>
        /// <returns>Item from data context.</returns>
        T GetEncoder(UISetupParameterBase parameter);

        /// <summary>
        /// Gets the item from data context.
        /// </summary>
        /// <param name="condition">Condition to get item for.</param>
        /// <returns>Item from data context.</returns>
        T GetEncoder(UISetupCondition condition);

        /// <summary>
        /// Gets the item from data context.
        /// </summary>
        /// <param name="functionParameter">Function parameter to get item for.</param>
        /// <returns>Item from data context.</returns>
        T GetEncoder(UISetupFunctionParameter functionParameter);

        /// <summary>
        /// Writes the items to data context.
        /// </summary>
        /// <param name="items">Items to write.</param>
        void WriteItems(IEnumerable<T> items);

        /// <summary>
        /// Validates the specified item on data context.
        /// </summary>
        /// <param name="item">Item to validate.</param>
        void Validate(UISetupParameter item);
    }
}
